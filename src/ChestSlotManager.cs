/*
 * Holds a fixed set of four chest slots. A slot whose chest is GameInventory.Chest.Count is empty,
 * and a nonzero timer is the time at which the chest becomes ready, compared against the current
 * Unix epoch time from UnbiasedTime. AddItem fills the first empty slot, UseItem empties one, and
 * the query methods scan slots in index order. Serialize and Deserialize convert the slots to and
 * from a ';'-joined string, with each slot written as chest and timer joined by '_', and update
 * NetworkSyncable state when exchanging with a sync source.
 */
using System;
using System.Text;
using UnityEngine;

public class ChestSlotManager
{
	public const int MAX_SLOTS = 4;
	private const char SERIALIZATION_ATTRIBUTE_SEPARATOR = ';';

	private ChestSlot[] m_chestSlots = new ChestSlot[MAX_SLOTS];

	public ChestSlotManager()
	{
		Reset();
	}

	public void Reset()
	{
		for(int i = 0;i < m_chestSlots.Length;i++)
		{
			// Chest.Count is the empty marker that IsValid checks.
			m_chestSlots[i] = new ChestSlot(GameInventory.Chest.Count, 0);
		}
	}

	public ChestSlot GetItem(int nSlot)
	{
		if (IsSlotValid(nSlot))
		{
			return m_chestSlots[nSlot];
		}

		return null;
	}

	/// <summary>
	/// Returns the slot index used, or -1 when every slot is full, in which case nothing is stored.
	/// A timer of 0 leaves the chest unstarted.
	/// </summary>
	public int AddItem(GameInventory.Chest eChest, uint nTimer = 0)
	{
		int nFreeSlot = GetFirstAvailableSlotIndex();
		if (nFreeSlot != -1)
		{
			var chestSlot = m_chestSlots[nFreeSlot];
			chestSlot.eChest = eChest;
			chestSlot.nTimer = nTimer;
			chestSlot.bNew  = true;
		}

		return nFreeSlot;
	}

	public GameInventory.Chest UseItem(int nSlot)
	{
		var chestSlot = GetItem(nSlot);
		if (chestSlot != null)
		{
			var eUsedChest = chestSlot.eChest;
			chestSlot.Clear();
			return eUsedChest;
		}

		// Count is returned for an out-of-range slot, matching the empty marker.
		return GameInventory.Chest.Count;
	}

	public bool IsSlotValid(int nSlot)
	{
		return nSlot >= 0 && nSlot < m_chestSlots.Length;
	}

	public int GetFirstAvailableSlotIndex()
	{
		for(int i = 0;i < m_chestSlots.Length;i++)
		{
			if (!m_chestSlots[i].IsValid())
			{
				return i;
			}
		}

		return -1;
	}

	public int GetFirstValidSlotIndex()
	{
		for(int i = 0;i < m_chestSlots.Length;i++)
		{
			if (m_chestSlots[i].IsValid())
			{
				return i;
			}
		}
		
		return -1;
	}

	/// <summary>
	/// Compares each occupied slot's configured wait from GetTimeWait, not its remaining timer. The
	/// strict comparison keeps the lowest index on ties, and -1 means no slot is occupied.
	/// </summary>
	public int GetShortestValidSlotIndex()
	{
		var gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;

		uint nLowestTimeWait = uint.MaxValue;
		int nLowestTimeWaitIndex = -1;

		for (int i = 0; i < m_chestSlots.Length; i++)
		{
			if (m_chestSlots[i].IsValid())
			{
				uint nChestWaitTime = gameSingleton.chestRewardManager.GetTimeWait(m_chestSlots[i].eChest, i);
				if (nChestWaitTime < nLowestTimeWait)
				{
					nLowestTimeWaitIndex = i;
					nLowestTimeWait = nChestWaitTime;
				}
			}
		}

		return nLowestTimeWaitIndex;
	}

	public bool HasAnyAvailableSlot()
	{
		return GetFirstAvailableSlotIndex() != -1;
	}

	public int GetStartedSlotCount()
	{
		int nSlot = 0;
		
		for(int i = 0;i < m_chestSlots.Length;i++)
		{
			var chestSlot = m_chestSlots[i];
			if (chestSlot.IsStarted())
			{
				nSlot++;
			}
		}

		return nSlot;
	}

	public int GetUsedSlotCount()
	{
		int nSlot = 0;
		
		for(int i = 0;i < m_chestSlots.Length;++i)
		{
			var chestSlot = m_chestSlots[i];
			if (chestSlot.IsValid())
			{
				nSlot++;
			}
		}
		
		return nSlot;
	}

	/// <summary>
	/// Returns the first slot, in index order, whose timer is set and still in the future.
	/// GetWaitingTimeLeft uses this slot, which need not be the soonest one.
	/// </summary>
	public int GetWaitingSlotIndex()
	{
		uint nTimeNow = (uint)(UnbiasedTime.Instance.GetTimeSinceUnixEpochTime());
		for (int i = 0; i < m_chestSlots.Length; i++)
		{
			var chestSlot = m_chestSlots[i];
			if (chestSlot.IsWaiting(nTimeNow))
			{
				return i;
			}
		}
		
		return -1;
	}

	public int GetReadySlotIndex()
	{
		uint nTimeNow = (uint)(UnbiasedTime.Instance.GetTimeSinceUnixEpochTime());
		for (int i = 0; i < m_chestSlots.Length; i++)
		{
			var chestSlot = m_chestSlots[i];
			if (chestSlot.IsReady(nTimeNow))
			{
				return i;
			}
		}
		
		return -1;
	}

	public int GetReadySlotCount()
	{
		int nCount = 0;
		uint nTimeNow = (uint)(UnbiasedTime.Instance.GetTimeSinceUnixEpochTime());
		for (int i = 0; i < m_chestSlots.Length; i++)
		{
			var chestSlot = m_chestSlots[i];
			if (chestSlot.IsReady(nTimeNow))
			{
				++nCount;
			}
		}
		
		return nCount;
	}

	public uint GetWaitingTimeLeft()
	{
		int nLowestTimeToOpenIndex = GetWaitingSlotIndex();
		if (nLowestTimeToOpenIndex != -1)
		{
			// Stored ready time minus a fresh reading of the current time.
			return m_chestSlots[nLowestTimeToOpenIndex].nTimer - (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();
		}

		return 0;
	}

	public bool HasAnyWaitingSlot()
	{
		return GetWaitingSlotIndex() != -1;
	}

	/// <summary>
	/// Example: chest 2 with timer 0 followed by three empty slots writes "2_0;-1_0;-1_0;-1_0" when
	/// bToSync is true; otherwise each slot also appends its sync state. Any exception is logged
	/// and yields an empty string.
	/// </summary>
	public string Serialize(bool bToSync)
	{
		try
		{
			StringBuilder sbData = new StringBuilder();

			for(int i = 0;i < m_chestSlots.Length;++i)
			{
				if (i > 0)
				{
					sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
				}
				
				m_chestSlots[i].Serialize(sbData, bToSync);
			}
			
			return sbData.ToString();
		}
		catch (Exception e)
		{
			Debug.LogError("Serializing CSManager " + e.Message);
			return string.Empty;
		}
	}

	public void Deserialize(string sData, bool bFromSync)
	{
		try
		{
			if (string.IsNullOrEmpty(sData))
			{
				return;
			}

			if (!bFromSync)
			{
				// Reset chest slots from the beginning in case the slot count has changed between profile versions.
				Reset();
			}

			string[] sChestsSlotDatas = sData.Split(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			if (sChestsSlotDatas.Length > 0)
			{
				// Entries beyond the slot count are ignored. Missing or empty entries leave their
				// slots unchanged, which means empty after the Reset above.
				int nSlotCount = Mathf.Min(sChestsSlotDatas.Length, m_chestSlots.Length);
				for (int i = 0; i < nSlotCount; i++)
				{
					var sChestsSlotData = sChestsSlotDatas[i];
					
					if (string.IsNullOrEmpty(sChestsSlotData))
					{
						continue;
					}

					m_chestSlots[i].Deserialize(sChestsSlotData, bFromSync);
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError("ChestSlot " + e.Message + "\n\nData-" + sData);
		}
	}

	public class ChestSlot : NetworkSyncable
	{
		public const char  SERIALIZATION_ATTRIBUTE_SEPARATOR = '_';

		GameInventory.Chest m_eChest;
		uint m_nTimer;
		bool m_bNew;

		public ChestSlot(GameInventory.Chest eChest, uint nTimer)
		{
			m_eChest = eChest;
			m_nTimer = nTimer;
			m_bNew = false;
		}

		public ChestSlot(string sData, bool bFromSync)
		{
			Deserialize(sData, bFromSync);
		}

		public GameInventory.Chest eChest
		{
			get { return m_eChest; }
			set
			{
				if (m_eChest != value)
				{
					m_eChest = value;
					SetSyncDirty();
				}
			}
		}

		public uint nTimer
		{
			get { return m_nTimer; }
			set
			{
				if (m_nTimer != value)
				{
					m_nTimer = value;
					SetSyncDirty();
				}
			}
		}

		public bool bNew
		{
			get { return m_bNew; }
			// Setting bNew does not mark the slot dirty, and bNew is not serialized.
			set { m_bNew = value; }
		}

		public bool IsValid()
		{
			return eChest != GameInventory.Chest.Count;
		}

		/// <summary>
		/// Writes the fields directly and marks dirty unconditionally; bNew keeps its value.
		/// </summary>
		public void Clear()
		{
			m_eChest = GameInventory.Chest.Count;
			m_nTimer = 0;
			SetSyncDirty();
		}

		public bool IsStarted()
		{
			return IsValid() && m_nTimer != 0;
		}
		
		public bool IsWaiting(uint nTimeNow)
		{
			return IsStarted() && nTimeNow < m_nTimer;
		}

		/// <summary>
		/// Ready once the current time reaches the stored timer. An unstarted slot with timer 0 is
		/// neither waiting nor ready.
		/// </summary>
		public bool IsReady(uint nTimeNow)
		{
			return IsStarted() && !(nTimeNow < m_nTimer);
		}

		public void Serialize(StringBuilder sbData, bool bToSync)
		{
			sbData.Append(IsValid() ? ((int)m_eChest).ToString() : "-1");
			sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbData.Append(m_nTimer.ToString());
			
			if (bToSync)
			{
				SetSyncInProgress();
			}
			else
			{
				sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
				
				SerializeSyncState(sbData);
			}
		}
		
		public string Serialize(bool bToSync)
		{
			StringBuilder sbData = new StringBuilder();
			
			Serialize(sbData, bToSync);
			
			return sbData.ToString();
		}

		public void Deserialize(string sData, bool bFromSync)
		{
			// For sync data, when SetSyncDone returns true, the incoming values are not applied.
			if (bFromSync && SetSyncDone())
			{
				return;
			}
			
			string[] sAttributes = sData.Split(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			if (sAttributes.Length >= 2)
			{
				int nChest = lwParseTools.ParseIntSafe(sAttributes[0], 0);
				// The -1 written for an empty slot maps back to Chest.Count, and unparsable fields
				// fall back to 0. The third field, sync state, is only read for local data.
				m_eChest = (GameInventory.Chest)(nChest == -1 ? (int)GameInventory.Chest.Count : nChest);
				m_nTimer = lwParseTools.ParseUIntSafe(sAttributes[1], 0);
				if (!bFromSync && sAttributes.Length >= 3)
				{
					DeserializeSyncState(sAttributes[2]);
				}
			}
		}

	}
}

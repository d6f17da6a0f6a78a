/*
 * Keeps equipped items as an array of item sets, one per EquipType, each mapping slot numbers to
 * slots that hold one GameInventory item plus sync state from NetworkSyncable. Changing a slot's
 * item calls SetSyncDirty. A sync-mode Serialize then writes only dirty slots and calls
 * SetSyncInProgress on them, and a sync-mode Deserialize calls SetSyncDone on slots it already
 * holds instead of reloading them. Local serialization writes every slot with its sync state, and
 * local deserialization resets first. Separators nest: ';' between sets, ':' after a set index,
 * '|' between slots, '_' after a slot index, '!' before a slot's sync state.
 */
using UnityEngine;
using System; 
using System.Text;
using System.Collections.Generic;
public class GameEquipment
{
	/// <summary>
	/// m_gameItem stays null until SetGameItem or Deserialize fills it.
	/// </summary>
	public class ItemSlot : NetworkSyncable
	{
		private GameInventory.GameItem m_gameItem;
		
		public GameInventory.GameItem gameItem {
			get {
				return m_gameItem;
			}
		}
		
		public bool SetGameItem(GameInventory.GameItem gameItem)
		{
			// The item is replaced, and SetSyncDirty called, only when the comparison reports a
			// difference. Setting an equal item leaves the sync state untouched.
			bool bChanged = !GameInventory.GameItem.Equals(m_gameItem, gameItem);
			if (bChanged == true)
			{
				m_gameItem = gameItem;
				SetSyncDirty();
			}
			
			return bChanged;
		}

		public ItemSlot()
		{
		}

		public ItemSlot(string sData, bool bFromSync)
		{
			Deserialize(sData, bFromSync);
		}


		private const char SERIALIZATION_SEPARATOR = '!';
		
		/// <summary>
		/// Sync output is the bare item string. Local output appends '!' and the sync state, giving
		/// item!state.
		/// </summary>
		public void Serialize(StringBuilder sb, bool bToSync)
		{
			sb.Append(m_gameItem.Serialize());
			
			if (bToSync==true)
			{
				SetSyncInProgress();
			}
			else
			{
				sb.Append(GameEquipment.ItemSlot.SERIALIZATION_SEPARATOR);
				SerializeSyncState(sb);
			}
		}

		public string Serialize(bool bToSync)
		{
			StringBuilder sbToSerialize = new StringBuilder();
			this.Serialize(sbToSerialize, bToSync);

			return sbToSerialize.ToString();
		}

		public void Deserialize(string sData, bool bFromSync)
		{
			// SetSyncDone is called only for sync input. When it returns true, the payload is
			// ignored and the held item is kept.
			if (bFromSync == true && SetSyncDone() == true)
			{
				return;
			}
			
			string[] sData2Array = sData.Split(GameEquipment.ItemSlot.SERIALIZATION_SEPARATOR);
			
			if (sData2Array.Length >= 1)
			{
				m_gameItem = new GameInventory.GameItem(sData2Array[0]); 	
				// Sync data carries no '!' part, so sync state is read back only from local data.
				if (!bFromSync && sData2Array.Length >= 2)
				{
					DeserializeSyncState(sData2Array[1]);
				}
			}
		}
	}
	
	public class ItemSet
	{
		#region Fields
		/// <summary>
		/// Maps slot number to slot; the numbers need not be contiguous.
		/// </summary>
		private Dictionary<int, ItemSlot> m_itemsDic = new Dictionary<int, ItemSlot>();

		#endregion

		#region Lifecycle

		public ItemSet()
		{
			Reset();
		}
		#endregion
		
		public void Reset()
		{
			m_itemsDic.Clear();
		}

		public ItemSlot GetSlot(int nSlot)
		{
			ItemSlot itemSlot = null;
			m_itemsDic.TryGetValue(nSlot, out itemSlot);
			return itemSlot;
		}
		
		/// <summary>
		/// Creates the slot on first use. A fresh slot holds null, so passing null adds the slot
		/// but returns false.
		/// </summary>
		public bool SetSlot(int nSlot, GameInventory.GameItem gameItem)
		{
			ItemSlot itemSlot = this.GetSlot(nSlot);
			if (itemSlot == null)
			{
				itemSlot = new ItemSlot();
				m_itemsDic.Add(nSlot, itemSlot);
			}
			
			bool bChanged = itemSlot.SetGameItem(gameItem);
			return bChanged;
		}
		
		public int GetCount()
		{
			return m_itemsDic.Count;
		}

		/// <summary>
		/// Returns the live dictionary itself, so edits made by the caller change this set
		/// directly.
		/// </summary>
		public Dictionary<int, ItemSlot> GetDictionary()
		{
			return m_itemsDic;
		}
		
		public List<GameInventory.GameItem> GetItemList()
		{
			List<GameInventory.GameItem> itemList = new List<GameInventory.GameItem>();
			foreach (var kp in m_itemsDic)
			{
				itemList.Add(kp.Value.gameItem);
			}
			return itemList;
		}
		
		/// <summary>
		/// Starts from 0, so an empty set and a set holding only slot 0 both give 0, and negative
		/// keys never win. Keys {2, 5} give 5.
		/// </summary>
		public int GetMaxSlot()
		{
			int nMaxKey = 0;
			foreach (var kp in m_itemsDic)
			{
				int nKey = kp.Key;
				if (nKey > nMaxKey)
				{
					nMaxKey = nKey;
				}
			}
			
			return nMaxKey;
		}
		
		private const char MULTIPLE_SLOT_SEPARATOR 	= '|';
		private const char SLOT_INDEX_SEPARATOR 	= '_';
		
		/// <summary>
		/// Writes key_item entries joined by '|'. In sync mode clean slots are skipped, and
		/// bSeparator keeps the first written entry free of a leading '|'. For example, dirty slots
		/// 0 and 3 give 0_A|3_B.
		/// </summary>
		public void Serialize(StringBuilder sb, bool bToSync)
		{
			bool bSeparator = true;
			foreach (var kpItems in m_itemsDic)
			{
			
				ItemSlot itemSlot = kpItems.Value;
				if (bToSync == true && itemSlot.IsSyncDirty() == false)
				{
					continue;
				}

				if (bSeparator == true) 
				{
					bSeparator = false;
				}
				else
				{
					sb.Append(MULTIPLE_SLOT_SEPARATOR);
				}

				sb.Append(kpItems.Key.ToString());
				sb.Append(SLOT_INDEX_SEPARATOR);

				itemSlot.Serialize(sb, bToSync);
			}
		}
		/// <summary>
		/// Walks the text one '|' entry at a time. For 0_A|3_B, the first pass reads index 0 and
		/// item A. The next pass starts after the '|' at position 3, finds no further '|', and runs
		/// to the end for index 3 and item B. An empty string makes one pass that finds no '_' and
		/// adds nothing.
		/// </summary>
		public void Deserialize(string sData, bool bFromSync)	
		{
			int nMultipleSlotIndex 		= -1;
			int nOldMultipleSlotIndex 	= 0;
			int nMaxMultipleSlotIndex 	= sData.Length;
			
			// Local loads start from an empty set so that Add cannot meet old keys; sync loads
			// keep the existing slots.
			if (bFromSync == false)
			{
				Reset();
			}
			
			do
			{
				nMultipleSlotIndex = sData.IndexOf(MULTIPLE_SLOT_SEPARATOR, nOldMultipleSlotIndex);	
				if(nMultipleSlotIndex == -1)
				{
					nMultipleSlotIndex = nMaxMultipleSlotIndex;
				}
		
				int nSeparatorSlotIndex = sData.IndexOf(SLOT_INDEX_SEPARATOR, nOldMultipleSlotIndex);
				if (nSeparatorSlotIndex != -1)
				{
					string sSlotIndex = sData.Substring(nOldMultipleSlotIndex, nSeparatorSlotIndex - nOldMultipleSlotIndex);
					// An index that does not parse becomes slot 0.
					int nSlotIndex = lwParseTools.ParseIntSafe(sSlotIndex, 0);
					
					// In sync mode a slot that already exists only gets SetSyncDone and keeps its
					// item; every other entry becomes a new slot. Dictionary.Add throws when the
					// same index appears twice in one string.
					ItemSlot slotToSync = bFromSync ? GetSlot(nSlotIndex) : null;
					if (slotToSync == null)
					{
						string sItem = sData.Substring(nSeparatorSlotIndex + 1, (nMultipleSlotIndex - nSeparatorSlotIndex - 1));
						ItemSlot itemSlot = new ItemSlot(sItem, bFromSync);
						m_itemsDic.Add(nSlotIndex, itemSlot);
					}
					else
					{
						slotToSync.SetSyncDone();
					}
				}
				nOldMultipleSlotIndex = nMultipleSlotIndex + 1;
			}
			while (nMultipleSlotIndex < nMaxMultipleSlotIndex);
		}
	}

	public enum EquipType
	{
		None = 0,
		Count
	}
	
	/// <summary>
	/// Holds one ItemSet per EquipType value. With only None defined, Count is 1 and the array
	/// holds a single set at index 0.
	/// </summary>
	private ItemSet[] m_itemArray;

	// constructor
	public GameEquipment()
	{
		Reset();
	}
	
	/// <summary>
	/// Replaces the whole array with fresh empty sets, dropping every slot and its sync state.
	/// </summary>
	public void Reset()
	{
		m_itemArray = new ItemSet[(int)EquipType.Count];
		for (var index = 0; index < m_itemArray.Length; ++index)
		{
			m_itemArray[index] = new ItemSet();
		}
	}
	
	public void SetupFromParams()
	{
	}
	
	/// <summary>
	/// A start of 0 empties the set. Otherwise slots from GetCount()-1 down to nStartIndex receive
	/// a None item, created if absent; with four slots and a start of 2, slots 3 and 2 are set.
	/// </summary>
	public void Clear(EquipType eType, int nStartIndex = 0)
	{
		int nIndex = (int)eType;
		if (m_itemArray != null 
			&& nIndex < m_itemArray.Length 
			&& m_itemArray[nIndex] != null)
		{
			if (nStartIndex == 0)
			{
				m_itemArray[nIndex].Reset();
			}
			else
			{
				for (int nSlot = m_itemArray[nIndex].GetCount() - 1; nSlot >= nStartIndex; --nSlot)
				{
					m_itemArray[nIndex].SetSlot(nSlot, new GameInventory.GameItem(GameInventory.ItemType.None, 0, 0, GameInventory.ItemSource.Unknown));
				}
			}
		}
	}
	
	public GameInventory.GameItem GetGameItem(EquipType eType, int nSlot)
	{
		GameEquipment.ItemSlot itemSlot = this.GetSlot(eType, nSlot);
		return (itemSlot != null ? itemSlot.gameItem : null);
	}
	
	/// <summary>
	/// eType must lie within 0..Count-1. Otherwise GetItemSet returns null and this call, like the
	/// other per-type accessors, throws NullReferenceException.
	/// </summary>
	public GameEquipment.ItemSlot GetSlot(EquipType eType, int nSlot)
	{
		return GetItemSet(eType).GetSlot(nSlot);
	}
	
	public void SetSlotSynced(EquipType eType, int nSlot)
	{
		GameEquipment.ItemSlot itemSlot = this.GetSlot(eType, nSlot);
		if (itemSlot != null)
		{
			itemSlot.SetSyncDone();
		}
	}
	public bool SetSlot(EquipType eType, int nSlot, GameInventory.GameItem gameItem)
	{	
		return GetItemSet(eType).SetSlot(nSlot, gameItem);
	}
	
	/// <summary>
	/// Stores a None item instead of removing the entry, so the slot still counts in GetCount and
	/// GetMaxSlot and is still serialized.
	/// </summary>
	public bool UnsetSlot(EquipType eType, int nSlot)
	{	
		return GetItemSet(eType).SetSlot(nSlot, new GameInventory.GameItem(GameInventory.ItemType.None, 0, 0, GameInventory.ItemSource.Unknown));
	}

	public List<GameInventory.GameItem> GetItemList(EquipType eType)	
	{
		return GetItemSet(eType).GetItemList();
	}

	public Dictionary<int, ItemSlot> GetItemDictionary(EquipType eType)	
	{
		return GetItemSet(eType).GetDictionary();
	}
	
	public int GetMaxSlot(EquipType eType)
	{
		return GetItemSet(eType).GetMaxSlot();
	}

	/// <summary>
	/// Emits index:set for each non-empty set, joined by ';', for example
	/// 0:1_&lt;item&gt;!&lt;state&gt;. A set with slots is still written when sync mode skips all
	/// of them, which gives 0:. Any exception is logged and an empty string returned.
	/// </summary>
	public string Serialize(bool bToSync)
	{
		StringBuilder sbToSerialize = new StringBuilder();
		try 
		{
			bool bSeparator = true;
			for (int nSetIndex = 0; nSetIndex < m_itemArray.Length; ++nSetIndex)
			{
			
				ItemSet itemSet = m_itemArray[nSetIndex];
				if (itemSet.GetCount() <= 0)
				{
					continue;
				}
				
				if (bSeparator == true) 
				{
					bSeparator = false;
				}
				else
				{
					sbToSerialize.Append(';');
				}
				sbToSerialize.Append(nSetIndex);
				sbToSerialize.Append(':');
				itemSet.Serialize(sbToSerialize, bToSync);
			}
			
			return sbToSerialize.ToString();
		}
		catch (Exception e) 
		{
			Debug.LogError("Serializing GameEquipment " + e.Message);
		}
		return string.Empty;
	}
	
	public void Deserialize(string sData, bool bFromSync)
	{
		// Null or empty input returns before Reset, so the current equipment is kept.
		if (string.IsNullOrEmpty(sData))
		{
			return;
		}
		
		try
		{			
			int	nSetIndex 		= -1;
			int nOldIndex 		= 0;
			int nDataLength 	= sData.Length;

			if (bFromSync == false)
			{
				Reset();
			}
			
			do 
			{
				nSetIndex = sData.IndexOf(';', nOldIndex);
				if(nSetIndex == -1)
				{
					nSetIndex = nDataLength;
				}
		
				int nSeparatorIndex = sData.IndexOf(':', nOldIndex);
				if (nSeparatorIndex != -1)
				{
					string sType = sData.Substring(nOldIndex, nSeparatorIndex - nOldIndex);
					// A type that does not parse becomes 0. An out-of-range type gets a null set
					// from GetItemSet and is skipped.
					EquipType eType = (EquipType)lwParseTools.ParseIntSafe(sType, 0);

					string sItems = sData.Substring(nSeparatorIndex + 1, nSetIndex - nSeparatorIndex - 1);
					
					ItemSet itemSet = GetItemSet(eType);
					if (itemSet != null)
					{
						itemSet.Deserialize(sItems, bFromSync);
					}
				}

				nOldIndex = nSetIndex + 1;
			}
			while (nSetIndex < nDataLength);
		}
		catch(Exception e)
		{
			// Sets parsed before the exception keep their contents; the log includes the full
			// input.
			Debug.LogError("Equipment deserialize " + e.Message + "\n\nData-" + sData);
		}
	}
	
	private ItemSet GetItemSet(EquipType eType)
	{
		int eTypeColumn = (int)eType; 
		if (eTypeColumn >= 0 && eTypeColumn < (int)EquipType.Count)
		{
			return m_itemArray[eTypeColumn];
		}
		return null;
	}
}

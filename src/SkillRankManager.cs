/*
 * SkillRankData reads three ranges and a list of ratio-keyed multiplier items from XML, and turns
 * a player skill and grid difficulty into a point change for each result class. SkillRankManager
 * loads that data and a rank/perk config asset in LoadDefinitions, and caches the inventory's
 * Skill item at index 0. UpdatePlayerSkill picks a delta and writes it to the inventory; the
 * inventory callback then updates the cache, either at once or through a queue that
 * DequeueOperations releases later. Setup must run first to create the queue and register
 * callbacks, and Destroy unregisters them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SkillRankData
{
	/// <summary>
	/// Four, one per SkillClass value; GetSkillPoints sizes its result by it, so each item's
	/// fMultipliers needs at least this many entries.
	/// </summary>
	public static readonly int SkillClassCount = System.Enum.GetValues(typeof(SkillClass)).Length;
	
	public enum SkillClass
	{
		Fail = 0,
		Bronze,
		Silver,
		Gold
	}
	
	private Vec2i m_v2PlayerSkillRange;
	private Vec2i m_v2GridDifficultyRange;
	private Vec2i m_v2SkillPointsRange;
	
	public int nPointsMin
	{
		get { return m_v2PlayerSkillRange.x; }
	}
	
	public int nPointsMax
	{
		get { return m_v2PlayerSkillRange.y; }
	}
	
	public class SkillItem
	{
		public float fRatio;
		public float[] fMultipliers;
		
		public SkillItem()
		{ }
		
		public void Read(lwXmlReader xr)
		{
			fRatio = xr.GetAttributeFloat("fRatio", 0.0f);
			fMultipliers = SelreniaTools.ParseXmlFloatArray(xr, "fMultipliers");
		}
	}
	
	List<SkillItem> m_skillItems;
	
	public SkillRankData()
	{
		m_skillItems = new List<SkillItem>();
	}
	
	public SkillRankData(Vec2i v2PlayerSkillRange, Vec2i v2GridDifficultyRange, Vec2i v2SkillPointsRange, List<SkillItem> skillItems)
	{
		this.m_v2PlayerSkillRange = v2PlayerSkillRange;
		this.m_v2GridDifficultyRange = v2GridDifficultyRange;
		this.m_v2SkillPointsRange = v2SkillPointsRange;
		this.m_skillItems = skillItems;
	}
	
	/// <summary>
	/// Scans the whole document; PARAMS attributes set the three ranges, and each ITEMS block
	/// replaces the item list.
	/// </summary>
	public void Read(lwXmlReader xr)
	{
		while (xr.Read())
		{
			if (xr.IsNodeElement() && xr.Name == "PARAMS")
			{
				ParseXmlSkillParams(xr);
			}
			
			if (xr.IsNodeElement() && xr.Name == "ITEMS")
			{
				ParseXmlSkillItems(xr);
			}
		}
	}
	
	// returns an array of skill point values for each grade
	public int[] GetSkillPoints(uint nPlayerSkill, uint nGridDifficulty)
	{
		// Zero-initialized, so when either range maximum is 0 or no items are loaded, every entry
		// is 0 before clamping.
		int[] skillPointArray = new int[SkillClassCount];

		if (m_v2PlayerSkillRange.y != 0 && m_v2GridDifficultyRange.y != 0)
		{
			if (nPlayerSkill < m_v2PlayerSkillRange.x)
			{
				nPlayerSkill = (uint)m_v2PlayerSkillRange.x;
			}
			
			if (nGridDifficulty < m_v2GridDifficultyRange.x)
			{
				nGridDifficulty = (uint)m_v2GridDifficultyRange.x;
			}
			
			// Inputs are raised to each range minimum but not capped at the maximum, so normalized
			// values can exceed 1.
			float fSkillNormalized = (float)nPlayerSkill / (float)m_v2PlayerSkillRange.y;
			float fGridSolverNormalized = (float)nGridDifficulty / (float)m_v2GridDifficultyRange.y;
			
			// difficulty ratio of grid by skill
			float fDifficultyRatio = fGridSolverNormalized / fSkillNormalized;

			if (m_skillItems.Count > 0)
			{
				int i = 0;
				// Selects the last item whose fRatio is at or below the ratio, treating items as
				// sorted ascending; item 0 is the fallback and its own fRatio is never compared.
				while (i + 1 < m_skillItems.Count)
				{
					if (m_skillItems[i + 1].fRatio > fDifficultyRatio)
					{
						break;
					}
					
					++i;
				}
				
				float[] multipliers = m_skillItems[i].fMultipliers;
				
				// Example: skill 500 of 1000 and difficulty 60 of 100 give a ratio of 0.6 / 0.5 =
				// 1.2; with multipliers {10, 20, 1.5, 2}, Fail = -1 - 8 = -9, Bronze = 1 + 24 =
				// 25, Silver = 1 + 37 = 38 and Gold = 1 + 76 = 77, each cast truncating.
				skillPointArray[(int)SkillClass.Fail] = -1 - (int)(multipliers[(int)SkillClass.Fail] / fDifficultyRatio);
				skillPointArray[(int)SkillClass.Bronze] = 1 + (int)(multipliers[(int)SkillClass.Bronze] * fDifficultyRatio);
				// Silver and Gold scale the previous grade's value rather than the ratio, so the
				// grades rise in a chain.
				skillPointArray[(int)SkillClass.Silver] = 1 + (int)(multipliers[(int)SkillClass.Silver] * skillPointArray[(int)SkillClass.Bronze]);
				skillPointArray[(int)SkillClass.Gold] = 1 + (int)(multipliers[(int)SkillClass.Gold] * skillPointArray[(int)SkillClass.Silver]);
			}
		}

		for (int i = 0; i < skillPointArray.Length; ++i)
		{
			// Every grade, including the negative Fail value, ends up inside nSkillPointsRange.
			skillPointArray[i] = Mathf.Clamp(skillPointArray[i], m_v2SkillPointsRange.x, m_v2SkillPointsRange.y);
		}

		return skillPointArray;
	}

	void ParseXmlSkillParams(lwXmlReader xr)
	{
		m_v2PlayerSkillRange = SelreniaTools.ParseXmlVec2i(xr, "nPlayerSkillRange");
		m_v2GridDifficultyRange = SelreniaTools.ParseXmlVec2i(xr, "nGridDifficultyRange");
		m_v2SkillPointsRange = SelreniaTools.ParseXmlVec2i(xr, "nSkillPointsRange");
	}
	
	void ParseXmlSkillItems(lwXmlReader xr)
	{
		m_skillItems.Clear();
		
		// Consumes nodes up to the closing ITEMS tag, so the outer Read loop resumes after the
		// block.
		while (xr.Read() && !(xr.NodeType == lwXmlReader.lwXmlNodeType.EndElement && xr.Name == "ITEMS"))
		{
			if (xr.IsNodeElement() && xr.Name == "ITEM")
			{
				SkillItem skillItem = new SkillItem();
				skillItem.Read(xr);
				m_skillItems.Add(skillItem);
			}
		}
	}
}

public class SkillRankManager : ILoadLevelDesignFile
{
	public delegate void OnSkillPointsUpdated(int oldSkillPoints, int newSkillPoints);

	public OnSkillPointsUpdated onSkillPointsUpdatedEvent;
	
	SkillRankConfig m_config;
	SkillRankData m_data = new SkillRankData();
	
	/// <summary>
	/// Cached copy of the inventory's Skill item at index 0; Setup seeds it, and only
	/// OnInventoryChanged, DequeueOperations and OnNetworkEvent change it afterwards.
	/// </summary>
	int m_nSkillPointAmount;

	/// <summary>
	/// When true, inventory changes are queued instead of applied, so the cache and the event stay
	/// at the old value until DequeueOperations.
	/// </summary>
	bool m_bQueueing;
	
	struct Operation
	{
		public int nStartValue;
		public int nDiffValue;
	}
	
	Queue<Operation> m_operationQueue;

	public GameEnums.LevelDesignDocument eDesignDocument
	{
		get { return GameEnums.LevelDesignDocument.SkillRanks; }
	}
	
	public int nPointsMin
	{
		get { return m_data.nPointsMin; }
	}
	
	public int nPointsMax
	{
		get { return m_data.nPointsMax; }
	}

	public void Setup()
	{
		m_bQueueing = false;
		m_operationQueue = new Queue<Operation>();

		GameSingleton gameSingleton = GameSingleton.instance;
		
		gameSingleton.inventory.AddCallback(new GameInventory.ItemValueChangedCallback(OnInventoryChanged));
		gameSingleton.network.AddResultCallback(new NetworkManager.NetResultCallback(OnNetworkEvent));
		
		m_nSkillPointAmount = gameSingleton.inventory.GetItemValue(GameInventory.ItemType.Skill, 0);
	}

	public void Destroy()
	{
		if (GameSingleton.IsInstanceValid())
		{
			GameSingleton gameSingleton = GameSingleton.instance;

			if (gameSingleton.network != null)
			{
				gameSingleton.network.RemoveResultCallback(new NetworkManager.NetResultCallback(OnNetworkEvent));
			}

			if (gameSingleton.inventory != null)
			{
				gameSingleton.inventory.RemoveCallback(new GameInventory.ItemValueChangedCallback(OnInventoryChanged));
			}
		}

		m_operationQueue = null;
	}
	
	public void LoadDefinitions(string sData)
	{
		lwXmlReader xr = new lwXmlReader();
		if (xr.Init(sData))
		{
			m_data.Read(xr);
			xr.Close();
		}

		// Rank and perk queries below read this asset, so they need LoadDefinitions to have run.
		m_config = lwAssetHolder.GetArrayAssetElement<SkillRankConfig>("LevelDesign_Assets", 0);
	}

	public int GetCurrentSkill()
	{
		return m_nSkillPointAmount;
	}

	public int[] GetSkillPoints(uint nPlayerSkill, uint nGridDifficulty)
	{
		return m_data.GetSkillPoints(nPlayerSkill, nGridDifficulty);
	}
	
	public int UpdatePlayerSkill(SkillRankData.SkillClass eSkillClass)
	{
		int nGridDifficulty = GameSingleton.instance.shuffleManager.currentGridSolverHeader.m_nDifficulty;
		int nCurrentSkill = GetCurrentSkill();
		int[] sillPointArray = GetSkillPoints((uint)nCurrentSkill, (uint)nGridDifficulty);
		int nSkillPointsDiff = sillPointArray[(int)eSkillClass];
		// The total is clamped to the player skill range, so the applied delta can be smaller: at
		// 990 with a maximum of 1000, a Gold value of 77 applies only 10.
		int nNewSkill = Mathf.Clamp(nCurrentSkill + nSkillPointsDiff, nPointsMin, nPointsMax);
		
		return AddPlayerSkill(nNewSkill - nCurrentSkill);
	}
	
	/// <summary>
	/// Returns the requested delta, and zero makes no inventory call; the cache changes only when
	/// the inventory reports back through OnInventoryChanged.
	/// </summary>
	public int AddPlayerSkill(int nSkillPoints)
	{
		if (nSkillPoints == 0)
		{
			return 0;
		}

		GameSingleton gameSingleton = GameSingleton.instance;

		GameInventory.GameItem gameItem = new GameInventory.GameItem(
			GameInventory.ItemType.Skill, 0, 
			Mathf.Abs(nSkillPoints), GameInventory.ItemSource.LevelEnd);

		if (nSkillPoints > 0)
		{
			gameSingleton.inventory.AddItem(gameItem, true);
			gameSingleton.offlineActions.AddItemAdd(gameItem);
		}
		else
		{
			gameSingleton.inventory.RemoveItem(gameItem, true);
			gameSingleton.offlineActions.AddItemRemove(gameItem);
		}

		return nSkillPoints;
	}
	
	public int nRankCount
	{
		get { return m_config.rankCount; }
	}
	
	public int GetRankIndex(int nSkillPoints)
	{
		return m_config.GetRankIndex(nSkillPoints);
	}
	
	public string GetRankName(int nRankIndex)
	{
		return m_config.GetRankName(nRankIndex);
	}
	
	public int GetPerkCount(int nRankIndex)
	{
		return m_config.GetPerkCount(nRankIndex);
	}
	
	public string GetPerkDescription(int nRankIndex, int nPerkIndex)
	{
		return m_config.GetPerkDescription(nRankIndex, nPerkIndex);
	}
	
	public int GetPerkTypeValue(SkillRankConfig.PerkActionType ePerkActionType, int nRankIndex)
	{
		return m_config.GetPerkTypeValue(ePerkActionType, nRankIndex);
	}
	
	public int GetCurrentPerkTypeValue(SkillRankConfig.PerkActionType ePerkActionType)
	{
		return m_config.GetPerkTypeValue(ePerkActionType, m_config.GetRankIndex(m_nSkillPointAmount));
	}
	
	public void GetRankRange(int nRankIndex, out int nRangeMin, out int nRangeMax)
	{
		m_config.GetRankRange(nRankIndex, out nRangeMin, out nRangeMax);
		nRangeMin = Mathf.Max(m_data.nPointsMin, nRangeMin);
		nRangeMax = Mathf.Clamp(nRangeMax, nRangeMin, m_data.nPointsMax);
	}

	public void StartQueueing()
	{
		m_bQueueing = true;
	}

	public void StopQueueing()
	{
		m_bQueueing = false;
	}

	public void DequeueOperations(int nCount = int.MaxValue)
	{
		// Applies at most nCount queued deltas in order; each adds its difference to the cache
		// rather than setting an absolute value, and the event gets the recorded start value as
		// the old total.
		for (int i = 0; i < nCount && m_operationQueue.Count > 0; ++i) 
		{
			Operation operation = m_operationQueue.Dequeue();

			m_nSkillPointAmount += operation.nDiffValue;

			if (onSkillPointsUpdatedEvent != null)
			{
				onSkillPointsUpdatedEvent(operation.nStartValue, m_nSkillPointAmount);
			}
		}
	}

	void OnInventoryChanged(GameInventory.ItemType eType, int nIndex, int nValue, int nOldValue, bool bAdd)
	{
		if (eType == GameInventory.ItemType.Skill && nIndex == 0)
		{
			if (m_bQueueing)
			{
				// Stores the difference, so a change from 100 to 125 becomes +25, and later
				// dequeuing stacks on whatever the cache then holds.
				m_operationQueue.Enqueue(new Operation() { 
					nStartValue = nOldValue,
					nDiffValue = nValue - nOldValue
				});
			}
			else
			{
				m_nSkillPointAmount = nValue;

				if (onSkillPointsUpdatedEvent != null)
				{
					onSkillPointsUpdatedEvent(nOldValue, nValue);
				}
			}
		}
	}

	void OnNetworkEvent(NetworkManager.NetMessage msg)
	{
		switch (msg.eMethod)
		{
			case NetworkManager.RequestMethod.UserSetFacebook:
			{
				if (!msg.HasError())
				{
					// After a successful UserSetFacebook response the total is reread from the
					// inventory, and the event fires with equal old and new values.
					m_nSkillPointAmount = GameSingleton.instance.inventory.GetItemValue(GameInventory.ItemType.Skill, 0);
					
					if (onSkillPointsUpdatedEvent != null)
					{
						onSkillPointsUpdatedEvent(m_nSkillPointAmount, m_nSkillPointAmount);
					}
				}

				break;
			}
		}
	}
}

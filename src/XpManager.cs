/*
 * Turns player XP, kept as Experience items in the game inventory, into levels, rank titles and
 * level-up rewards, using level definitions parsed from design XML. Index 0 of the Experience item
 * holds the XP, index 1 the current level, and m_levelDefs[L] holds the XP needed to leave level
 * L. LoadDefinitions parses the data, makes sure the player has at least level 1, restores the
 * title and re-grants missing unlock rewards. OnXPAdded records each gain in a queue of display
 * operations, and DequeueOperation reads them back later and can queue the LevelUp popup. An XP
 * booster stores an expiry time in Unix seconds and is saved with Serialize and Deserialize.
 */
using UnityEngine;
using System.Collections.Generic;

//--------------------------------------------------------------
//	XP mgnt
//--------------------------------------------------------------
public class XpManager : ILoadLevelDesignFile
{
	public class PlayerLevelDefinition
	{
		int m_nLevel;
		int m_nXp;
		string m_sRankTitleId = null;
		GameInventory.GameItem[] m_rewardItems = new GameInventory.GameItem[0];

		public PlayerLevelDefinition(int nLevel, int nXp, string sRankTitleId)
		{
			m_nLevel = nLevel;
			m_nXp = nXp;
			m_sRankTitleId = sRankTitleId;
			m_rewardItems = new GameInventory.GameItem[0];
		}

		public PlayerLevelDefinition(lwXmlReader xr)
		{
			Read(xr);
		}

		public int nLevel { get { return m_nLevel; } }

		public int nXP { get { return m_nXp; } }

		public string sRankTitleId { get { return m_sRankTitleId; } }

		public GameInventory.GameItem[] rewardItems { get { return m_rewardItems; } }

		public bool IsReached(int nCurrentXp)
		{
			return nCurrentXp >= m_nXp;
		}

		public void SetRewards(GameInventory.GameItem[] newRewardItems)
		{
			m_rewardItems = newRewardItems;
		}

		/// <summary>
		/// Reads child REWARD elements for as long as they follow one another. Every reward is
		/// tagged as coming from a player level-up.
		/// </summary>
		public void Read(lwXmlReader xr)
		{
			m_nLevel = xr.GetAttributeInt("nLevel", 0);
			m_nXp = xr.GetAttributeInt("nXP", 0);
			m_sRankTitleId = xr.GetAttribute("sRankTitleId");
			
			List<GameInventory.GameItem> itemList = new List<GameInventory.GameItem>();
			
			if( !xr.HasEndElement() )
			{
				while( xr.Read() && xr.IsNodeElement() && xr.Name == "REWARD" )
				{
					GameInventory.GameItem ge = new GameInventory.GameItem(xr);
					ge.eSource = GameInventory.ItemSource.PlayerLevelUp;
					itemList.Add(ge);
				}
			}
			
			m_rewardItems = itemList.ToArray();
		}
	}

	public struct XpOperation
	{
		public int nXPAmountBefore;
		public int nXPAdded;
		public int nXPToDisplay;
		public bool bHasReachedLevelUp;
	}

	//---------------------------------------------------------

	List<PlayerLevelDefinition> m_levelDefs = new List<PlayerLevelDefinition>();
	int[] m_xpGainedPerRarityCard;
	string m_sCurrentTitleId = string.Empty;

	// Refs on singleton
	GameInventory	m_gameInventory = null;
	
	uint m_xpBoosterTimer = 0;

	Queue<XpOperation> m_xpOperationQueue;

	//---------------------------------------------------------

	public XpManager()
	{
		// One XP value per card quality, indexed by the enum's integer value. The array starts at
		// zero and is filled by XPRARITY entries.
		m_xpGainedPerRarityCard = new int[4];
		for (int i=0; i<m_xpGainedPerRarityCard.Length; i++)
		{
			m_xpGainedPerRarityCard[i] = 0;
		}

		m_xpOperationQueue = new Queue<XpOperation>();
	}

	public string sCurrentTitleId
	{
		get
		{
			return m_sCurrentTitleId;
		}
	}

	public void Init( GameInventory gameInventory )
	{
		m_gameInventory = gameInventory;
	}

	public void Reset()
	{
		Init(m_gameInventory);
	}

	//---------------------------------------------------------
	/// ILoadLevelDesignFile 
	public GameEnums.LevelDesignDocument	eDesignDocument		{ get { return 	GameEnums.LevelDesignDocument.XPLevels; } }
	
	public void LoadDefinitions(string sData)
	{
		GameSingleton gs = lwSingletonMonoBehaviour < GameSingleton >.instance;

		// rewards
		m_levelDefs.Clear();

		//	"Player levels" level design
		lwXmlReader   _xmlReader  = new lwXmlReader();
		if ( _xmlReader.Init(sData) )
		{
			while( _xmlReader.Read() )
			{
				if ( _xmlReader.IsNodeElement() && _xmlReader.Name == "LEVELDEF" )
				{
					PlayerLevelDefinition playerLevelDef = new PlayerLevelDefinition(_xmlReader);
					m_levelDefs.Add(playerLevelDef); 
				}

				if ( _xmlReader.IsNodeElement() && _xmlReader.Name == "XPRARITY" )
				{
					CardAsset.Quality eRarity = CardAsset.Quality.Common;
					string sValue = _xmlReader.GetAttribute("eRarity", eRarity.ToString());
					eRarity = lwParseTools.ParseEnumSafe<CardAsset.Quality>(sValue, CardAsset.Quality.Common);
					int nValue = _xmlReader.GetAttributeInt("nValue", 0);
					m_xpGainedPerRarityCard[(int)eRarity] = nValue;
				}
			}
		}

		// force level up once
		int nCurrentLevel = GetCurrentLevel();
		if ( nCurrentLevel == 0)
		{
			LevelUp();
		}

		// find last title index
		for (int i= nCurrentLevel - 1; i >= 0; i--)
		{
			if ( i >= m_levelDefs.Count)
			{
				continue;
			}

			if ( !string.IsNullOrEmpty( m_levelDefs[i].sRankTitleId ) )
			{
				m_sCurrentTitleId = m_levelDefs[i].sRankTitleId;
				break;
			}
		}
		
		// check level up, by security
		if ( CanLevelUp() )
		{
			PopupManager.ShowConditions showConditions = new PopupManager.ShowConditions(GameState.StateMask.AllStates, 0);
			gs.popupManager.AddPopupToQueue(GameEnums.MenuPrefab.LevelUp, this, showConditions);
		}
		
		// check unlockable rewards
		GameInventory.GameItem[] rewards = CheckUnlockableRewardsUntilLevel(nCurrentLevel);
		if (rewards != null)
		{
			gs.GiveRewards(ref rewards, "LevelUp", "LevelUpReward_" + nCurrentLevel, "LevelUp", false, nCurrentLevel > 0);
		}
	}

	public int GetXpGainedForQuality( CardAsset.Quality eRarityCard )
	{
		int nIndex = (int) eRarityCard;
		if ( nIndex >= m_xpGainedPerRarityCard.Length)
		{
			return 0;
		}

		return m_xpGainedPerRarityCard[nIndex];
	}
		
	/// <summary>
	/// Gives progress within the current level. For example, with definition XP values [0, 100,
	/// 250], level 2 and 175 XP, the result is (175 - 100) / (250 - 100) = 0.5. At or beyond the
	/// last definition it returns 1.
	/// </summary>
	public float GetEarnedRatioXP( int nXP = -1 )
	{		
		int nInLevel = GetCurrentLevel();
		if ( nInLevel >= m_levelDefs.Count)
		{
			return 1;
		}

		if ( nXP == -1)
		{
			nXP = GetCurrentXp();
		}
		
		return (float)(nXP - m_levelDefs[nInLevel - 1].nXP) / (float)(m_levelDefs[nInLevel].nXP-m_levelDefs[nInLevel - 1].nXP);
	}
	
	public XpManager.PlayerLevelDefinition GetNextPlayerLevelDefinition()
	{
		int nLevel = GetCurrentLevel();
		if ( nLevel >= m_levelDefs.Count)
		{
			return null;
		}

		return m_levelDefs[nLevel];
	}

	public int GetLevelXp( int nLevel )
	{
		return m_levelDefs[nLevel].nXP;
	}

	public GameInventory.GameItem[] GetLevelRewards( int nLevel )
	{
		return m_levelDefs[nLevel].rewardItems;
	}
	
	public int GetNextXPLevel()
	{
		int nLevel = GetCurrentLevel();
		if ( nLevel >= m_levelDefs.Count)
		{
			return 0;
		}
		
		return m_levelDefs[nLevel].nXP;
	}

	public int GetItemTypeUnlockLevel( GameInventory.ItemType eType, int nIndex)
	{
		for (int i=0; i<m_levelDefs.Count; i++)
		{
			GameInventory.GameItem[] rewards = m_levelDefs[i].rewardItems;
			for (int j=0; j<rewards.Length; j++)
			{
				if ( rewards[j].eType == eType
					 && rewards[j].nIndex == nIndex
					 && rewards[j].nValue > 0 )
				{
					// Definition i is the one reached when leaving level i, so the unlock level is
					// i + 1. Zero means no level grants the item.
					return i+1;
				}
			}
		}

		return 0; // never
	}

	/// <summary>
	/// Expects the XP to be in the inventory already, so the previous amount is the current XP
	/// minus the gain. An active booster adds nValue a second time to the inventory.
	/// </summary>
	public bool OnXPAdded( int nValue )
	{
		int nXPGained = nValue;

		// check if any booster is active
		if ( m_xpBoosterTimer > 0 && m_xpBoosterTimer > (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime() )
		{
			m_gameInventory.AddItemValue(GameInventory.ItemType.Experience, 0, nValue, GameInventory.ItemSource.Unknown, false);
			nXPGained += nValue;
		}

		bool bHasReachedLevelUp = CanLevelUp();

		int nXpOld = GetCurrentXp() - nXPGained;
		int nXPToDisplay = nXPGained;
		if (bHasReachedLevelUp)
		{
			// On a level-up, the displayed gain only reaches the next level's threshold. For
			// example, with 80 XP before and a threshold of 100, it is 20.
			nXPToDisplay = GetNextXPLevel() - nXpOld;
		}

		// XP operation to display
		XpOperation newOperation;
		newOperation.nXPAmountBefore = nXpOld;
		newOperation.nXPAdded = nXPToDisplay;
		newOperation.nXPToDisplay = nXPGained;
		newOperation.bHasReachedLevelUp = bHasReachedLevelUp;
		m_xpOperationQueue.Enqueue(newOperation);

		return bHasReachedLevelUp;
	}

	public XpOperation DequeueOperation(bool bUseLevelUpPopup = true)
	{
		// Queue.Dequeue throws when the queue is empty, so every call must match an earlier
		// OnXPAdded.
		XpOperation operation = m_xpOperationQueue.Dequeue();
		if (operation.bHasReachedLevelUp && bUseLevelUpPopup)
		{
			PopupManager.ShowConditions showConditions = new PopupManager.ShowConditions(GameState.StateMask.AllStates, 0);
			lwSingletonMonoBehaviour<GameSingleton>.instance.popupManager.AddPopupToQueue(GameEnums.MenuPrefab.LevelUp, this, showConditions);
		}
		
		return operation;
	}

	public void OnXPBoosterGiven(int nValue)
	{
		uint uiCurrentTimestamp = (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();

		// An unset or expired booster starts from now; an active one is extended. For example,
		// with the time now at 1000 and an expiry of 1500, a booster of 600 gives 2100.
		if ( m_xpBoosterTimer == 0 || m_xpBoosterTimer < uiCurrentTimestamp )
		{
			m_xpBoosterTimer = uiCurrentTimestamp + (uint)nValue;
		}
		else
		{
			m_xpBoosterTimer += (uint)nValue;
		}

		m_gameInventory.RemoveItemValue(GameInventory.ItemType.Experience, 2, nValue, false);
	}

	/// <summary>
	/// Counts how many definitions come before the first unreached one. For example, with
	/// thresholds [0, 100, 250], 120 XP gives 2, and any XP at or above 250 gives 3.
	/// </summary>
	public int GetLevelForXp( int nXp )
	{
		for (int i=0; i<m_levelDefs.Count; i++)
		{
			if ( !m_levelDefs[i].IsReached(nXp) )
			{
				return i;
			}
		}

		return m_levelDefs.Count;
	}

	//---------------------------------------------------------
	
	public void LevelUp()
	{
		GameSingleton gs = lwSingletonMonoBehaviour < GameSingleton >.instance;
		
		// next level
		int nLevel = GetCurrentLevel();
		
		// Give rewards
		GameInventory.GameItem[] rewards = m_levelDefs[nLevel].rewardItems;
		gs.GiveRewards(ref rewards, "LevelUp", "LevelUpReward_" + nLevel , "LevelUp", false, nLevel > 0);
		
		if ( !string.IsNullOrEmpty(m_levelDefs[nLevel].sRankTitleId) )
		{
			m_sCurrentTitleId = m_levelDefs[nLevel].sRankTitleId;
		}
		
		// new level
		GameInventory.GameItem Gem1 = new GameInventory.GameItem(GameInventory.ItemType.Experience, 1, 1, GameInventory.ItemSource.PlayerLevelUp);
		m_gameInventory.AddItem(Gem1, true);

		// Offline action add new level
		if ( nLevel > 0 )
		{
			gs.offlineActions.AddItemAdd(Gem1);

			if (gs.tracking != null)
			{
				gs.tracking.EventPlayerLevelUp(nLevel + 1);	
			}
			
			if ( gs.network!=null )
			{			
				gs.network.UserLevelUp( nLevel+1, rewards );
			}
		}
		
		// check if we can automatically add new level again
		if( CanLevelUp() )
		{
			PopupManager.ShowConditions showConditions = new PopupManager.ShowConditions(GameState.StateMask.AllStates, 0);
			gs.popupManager.AddPopupToQueue(GameEnums.MenuPrefab.LevelUp, this, showConditions);
		}
	}
	
	//---------------------------------------------------------
	
	public bool CanLevelUp()
	{
		int nInLevel = GetCurrentLevel();
		
		if (nInLevel < m_levelDefs.Count && m_levelDefs[nInLevel].IsReached(GetCurrentXp()) )
		{
			return true;
		}
		
		return false;
	}
	
	//---------------------------------------------------------
	
	public int GetCurrentLevel()
	{
		// Without an inventory, the level is 1 and the XP is 0.
		if( m_gameInventory != null )
		{
			return m_gameInventory.GetItemValue(GameInventory.ItemType.Experience, 1);
		}
		
		return 1;
	}
	
	public int GetCurrentXp()
	{
		if( m_gameInventory != null )
		{
			return m_gameInventory.GetItemValue(GameInventory.ItemType.Experience, 0);
		}
		
		return 0;
	}

	public GameInventory.GameItem[] CheckUnlockableRewardsUntilLevel( int nLevel )
	{
		if( m_gameInventory != null )
		{
			List<GameInventory.GameItem> rewards = null;

			// Covers the definitions for levels 0 to nLevel - 1. It returns null when nothing is
			// missing or when there is no inventory.
			for (int i=0; i<nLevel; i++)
			{
				GameInventory.GameItem[] items = GetLevelRewards(i);

				for (int j=0; j<items.Length; j++)
				{
					switch( items[j].eType )
					{
					// unlockable rewards
					case GameInventory.ItemType.TierCard:
					case GameInventory.ItemType.DeckSlot:
					{
						int nItemValue = m_gameInventory.GetItemValue(items[j].eType, items[j].nIndex);
						if ( nItemValue <= 0)
						{
							if ( rewards == null)
							{
								rewards = new List<GameInventory.GameItem>(1);
							}
							
							rewards.Add(items[j]);
						}
					}
					break;
					}
				}
			}
			
			if (rewards != null)
			{
				return rewards.ToArray();
			}
		}
		return null;
	}

	//---------------------------------------------------------

	public string Serialize()
	{
		return m_xpBoosterTimer.ToString();
	}
	
	/// <summary>
	/// A null or empty string leaves the current timer unchanged. Parse errors are logged instead
	/// of thrown.
	/// </summary>
	public void Deserialize(string sData)
	{
		try
		{
			if ( string.IsNullOrEmpty(sData) )
			{
				return;
			}
			
			// Timestamp in seconds
			m_xpBoosterTimer = lwParseTools.ParseUIntSafe(sData, 0);
		}
		catch (System.Exception e)
		{
			Debug.LogError("xpManager " + e.Message + "\n\nData-" + sData);			
		}
	}
}

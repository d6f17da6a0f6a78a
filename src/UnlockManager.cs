/*
 * Loads unlock definitions from an XML string and, in CheckUnlocks, tests each rule against the
 * save, card and inventory state. Met rules whose first reward the player doesn't yet own have all
 * their rewards granted in one batch. Outside the first game, that batch is also reported to the
 * network.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnlockManager : ILoadLevelDesignFile
{
	private UnlockData m_data = new UnlockData();

	public GameEnums.LevelDesignDocument eDesignDocument { get { return GameEnums.LevelDesignDocument.Unlocks; } }
	public void LoadDefinitions(string sData)
	{
		lwXmlReader xr = new lwXmlReader();
		if(xr.Init(sData))
		{
			m_data.Read(xr);
			xr.Close();
		}
	}

	public GameInventory.GameItem[] CheckUnlocks()
	{
		GameSingleton game = GameSingleton.instance;
		List<GameInventory.GameItem> giftItems = null;

		// A value of -1 means not fetched yet, so the total is read at most once per call.
		int numCardUnlocked = -1;

		List<UnlockData.UnlockItem> unlockItems = m_data.unlockItems;
		for(int i=0,imax=unlockItems.Count; i<imax; ++i)
		{
			UnlockData.UnlockItem unlockItem = unlockItems[i];
			bool bConditionOk = false;
			
			switch(unlockItem.eConditionType)
			{
			case UnlockData.UnlockCondition.FirstLaunch:
				{
					bConditionOk = (unlockItem.nConditionValue != 0 && game.save.m_bGameFirst); 
				}
				break;
			case UnlockData.UnlockCondition.UniqueCardsTotal:
				{
					if(numCardUnlocked == -1)
					{
						numCardUnlocked = game.cardManager.GetUnlockedCardsCount();
					}
					bConditionOk = numCardUnlocked >= unlockItem.nConditionValue;
				}
				break;
			case UnlockData.UnlockCondition.UniqueCardsInTier:
				{
					// nConditionParam is one-based and the tier argument zero-based: param 1
					// checks tier 0.
					int nCount = game.cardManager.GetUnlockedCardsCountInTier(unlockItem.nConditionParam-1);
					bConditionOk = nCount >= unlockItem.nConditionValue;
				}
				break;
			}

			if(bConditionOk && unlockItem.rewardItems.Count > 0)
			{
				GameInventory.GameItem firstItem = unlockItem.rewardItems[0];
				// An inventory value of 0 for the first reward marks the unlock as not yet given;
				// the rest of its rewards are not checked.
				if(game.inventory.GetItemValue(firstItem.eType, firstItem.nIndex) == 0)
				{
					if(giftItems == null)
					{
						giftItems = new List<GameInventory.GameItem>(unlockItem.rewardItems);
					}
					else
					{
						giftItems.AddRange(unlockItem.rewardItems);
					}
				}
			}
		}

		if(giftItems != null)
		{
			GameInventory.GameItem[] itemsToGive = giftItems.ToArray();
			// The array is passed by ref, so what is returned and sent to the network is whatever
			// GiveRewards leaves in it.
			game.GiveRewards(ref itemsToGive, "Unlock", null, "Unlock", false, !game.save.m_bGameFirst);
			
			if(game.network != null && !game.save.m_bGameFirst)
			{
				game.network.UserUnlockItems(itemsToGive);
			}

			return itemsToGive;
		}

		return new GameInventory.GameItem[0];
	}

	/// <summary>
	/// Returns the first matching rule's value, or -1 when no rule has this condition and
	/// parameter.
	/// </summary>
	public int GetItemValue(UnlockData.UnlockCondition eCondition, int nParam)
	{
		List<UnlockData.UnlockItem> unlockItems = m_data.unlockItems;
		for(int i=0,imax=unlockItems.Count; i<imax; ++i)
		{
			if(unlockItems[i].eConditionType == eCondition && unlockItems[i].nConditionParam == nParam)
			{
				return unlockItems[i].nConditionValue;
			}
		}
		return -1;
	}


}

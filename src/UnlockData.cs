/*
 * Parses unlock rules from XML: each UNLOCK element becomes an UnlockItem holding a condition
 * type, value and parameter plus its REWARD items, kept in a list that UnlockManager reads.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnlockData
{
	public enum UnlockCondition
	{
		FirstLaunch,
		UniqueCardsTotal,
		UniqueCardsInTier,
		Count,
	};
	
	private List<UnlockItem> m_unlockItems = null;

	public List<UnlockItem> unlockItems { get { return m_unlockItems; } }

	public UnlockData()
	{
		m_unlockItems = new List<UnlockItem>();
	}
	public UnlockData(List<UnlockItem> unlockItems)
	{
		m_unlockItems = unlockItems;
	}

	public void Read(lwXmlReader xr)
	{
		while(xr.Read())
		{
			if(xr.IsNodeElement() && xr.Name == "UNLOCKS")
			{
				ParseXmlUnlockItems(xr);
			}
		}
	}
	/// <summary>
	/// Clears the list first, so when Read meets several UNLOCKS blocks only the last one's items
	/// remain.
	/// </summary>
	private void ParseXmlUnlockItems(lwXmlReader xr)
	{
		m_unlockItems.Clear();
		while(xr.Read())
		{
			if(xr.NodeType == lwXmlReader.lwXmlNodeType.EndElement && xr.Name == "UNLOCKS")
				break;

			if(xr.IsNodeElement() && xr.Name == "UNLOCK")
			{
				UnlockItem item = new UnlockItem();
				item.Read(xr);
				m_unlockItems.Add(item);
			}
		}
	}

	public class UnlockItem
	{
		public UnlockCondition eConditionType;
		public int nConditionValue;
		public int nConditionParam;

		public List<GameInventory.GameItem> rewardItems;

		public UnlockItem()
		{

		}

		public void Read(lwXmlReader xr)
		{
			// The Count fallback matches no case in UnlockManager's checks.
			eConditionType = xr.GetAttributeEnum("eConditionType", UnlockCondition.Count);
			nConditionValue = xr.GetAttributeInt("nConditionValue", 0);
			nConditionParam = xr.GetAttributeInt("nConditionParam", 0);

			rewardItems = new List<GameInventory.GameItem>();
			// Rewards are read as consecutive REWARD elements, each tagged as coming from an
			// unlock; the first node that is not one ends the list.
			if(xr.HasEndElement() == false)
			{
				while(xr.Read() &&
					xr.IsNodeElement() && xr.Name == "REWARD")
				{
					GameInventory.GameItem item = new GameInventory.GameItem(xr);
					item.eSource = GameInventory.ItemSource.Unlock;
					rewardItems.Add(item);
				}
			}
		}
	}
}

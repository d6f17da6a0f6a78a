/*
 * Describes one tutorial chest read from XML: its type, timer, flags and reward items, plus a slot
 * number that is the only state saved and restored. The slot field doubles as status, with
 * NOT_AFFECTED_SLOT for a chest not yet placed and OPENED_SLOT once opened.
 */
using UnityEngine;
using System.Collections.Generic;

public class MetaTutoChest
{
    //========================================================================================
	// Constants
	//========================================================================================
	public	const int					NOT_AFFECTED_SLOT			= 7;
	public	const int					OPENED_SLOT					= 9;

	//========================================================================================
	// Variables
	//========================================================================================
	public	GameInventory.Chest			m_eChestType;
	public	uint						m_nTimer;
	public	bool						m_bFree;
	public	bool						m_bFirst;
	public	bool						m_bUpgradable;
	public	GameInventory.GameItem[]	m_gameItems;
	/// <summary>
	/// Any value other than the two sentinel constants is a slot the chest occupies.
	/// </summary>
	private int							m_nNumSlot					= NOT_AFFECTED_SLOT;

	public					MetaTutoChest(lwXmlReader xr)
	{
		m_eChestType = xr.GetAttributeEnum<GameInventory.Chest>("eType", GameInventory.Chest.Tutorial);
		m_nTimer	 = xr.GetAttributeUint("nTimer", 0);
		m_bFree		 = xr.GetAttributeBool("bFree", false);
		m_bFirst	 = xr.GetAttributeBool("bFirst", false);
		m_bUpgradable= xr.GetAttributeBool("bUpgradable", false);
		// Items come from a subtree reader, so only this chest's child elements are read.
		ReadItemsFromXml(xr.ReadSubtree());

		m_nNumSlot	 = NOT_AFFECTED_SLOT;
	}

	//========================================================================================
	// Properties
	//========================================================================================
	public bool		bOpened		{ get { return m_nNumSlot == OPENED_SLOT; } }
	public bool		bAffected	{ get { return m_nNumSlot != NOT_AFFECTED_SLOT && !bOpened; } }
	public int		nNumSlot	{ get { return m_nNumSlot; } }

	//========================================================================================
	// Public methods
	//========================================================================================
	public void		SetOpened()		{ m_nNumSlot = 9; }
	/// <summary>
	/// No range check is made: any int is stored, and 7 or 9 turn the chest back into unassigned or
	/// opened.
	/// </summary>
	public void		SetNumSlot(int nSlot){ m_nNumSlot = nSlot; }

	//----------------------------------------------------------

	public int GetItemCount(GameInventory.ItemType eType)
	{
		int nCount = 0;
		// Sums nValue across matching items; for Card the perk bonus is added even when the chest
		// has no cards. Example: items Card 3, Card 2, Coins 50 with a perk value of 1 give 6
		// cards.
		if (m_gameItems != null)
		{
			for (int i = 0; i < m_gameItems.Length; i++)
			{
				if (m_gameItems[i].eType == eType)
				{
					nCount += m_gameItems[i].nValue;
				}
			}
		}

        // Bonus compute : for each perk possessed of type BonusCardsPerChest, increase the bonus count
        if (eType == GameInventory.ItemType.Card)
        {
            int nBonusPerChest = GameSingleton.instance.skillRankManager.GetCurrentPerkTypeValue(SkillRankConfig.PerkActionType.BonusCardsPerChest);
            nCount += nBonusPerChest;
        }

		return nCount;
	}

	//----------------------------------------------------------

	public string Serialize()
	{
		// Writes the slot number as decimal text for MetaTuto.Serialize.
		return m_nNumSlot.ToString();
	}

	//----------------------------------------------------------

	public void Deserialize(string sData)
	{
		// Text that does not parse leaves the chest unassigned.
		m_nNumSlot = lwParseTools.ParseIntSafe(sData, NOT_AFFECTED_SLOT);
	}

	//========================================================================================
	// Private methods
	//========================================================================================
	private void ReadItemsFromXml(lwXmlReader xr)
	{
		List<GameInventory.GameItem> gameItems	= new List<GameInventory.GameItem>();
		while (xr.Read())
		{
			if (!xr.IsNodeElement())
				continue;
			if (xr.Name == "ITEM")
			{
				GameInventory.GameItem pItem = new GameInventory.GameItem(xr);
				pItem.eSource = GameInventory.ItemSource.Tutorial;
				gameItems.Add(pItem);
			}
		}
		xr.Close();
		// A chest without ITEM children gets an empty array, not null.
		m_gameItems	= gameItems.ToArray();
	}
}

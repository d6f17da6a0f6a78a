/*
 * Builds chest contents from level-design XML. LoadDefinitions fills two tables: item sets for
 * each chest, keyed by tier, and card rarity odds, keyed by tier. Every query reads these tables
 * through the latest unlocked tier reported by the card manager. GetRewards rolls an actual reward
 * list: tutorial chests come from the tutorial manager, and other chests turn each configured item
 * into cards or amounts, after which a skill perk adds bonus card copies and the list is sorted
 * and merged. GetCardProbas, GetItemValueRange and GetTimeWait read the same tables for display
 * and timing without rolling anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ChestRewardManager : ILoadLevelDesignFile
{
	public GameEnums.LevelDesignDocument eDesignDocument
	{
		get { return GameEnums.LevelDesignDocument.ChestRewards; }
	}

	/// <summary>
	/// Both tables are cleared first because the parsers use Dictionary.Add, which would throw on
	/// keys left from an earlier load. Each parser reads up to its section's end element, so this
	/// outer loop resumes after that section.
	/// </summary>
	public void LoadDefinitions(string sData)
	{
		m_cardRarityDic.Clear ();
		m_chestRewardDic.Clear ();

		var xr = new lwXmlReader();
		if (xr.Init(sData))
		{
			while (xr.Read())
			{
				if (xr.IsNodeElement() && xr.Name == "CARDS_RARITY")
				{
					ParseXmlCardRarities(xr);
				}

				if (xr.IsNodeElement() && xr.Name == "CHEST_REWARD")
				{
					ParseXmlChestRewards(xr);
				}
			}

			xr.Close();
		}
	}

	/// <summary>
	/// Returns null when the chest, its item set for the current tier, or that tier's rarity odds
	/// are missing. nSlot is only used for tutorial chests.
	/// </summary>
	public GameInventory.GameItem[] GetRewards(GameInventory.Chest eChest, int nSlot = -1)
	{
		var gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;

		if (gameSingleton.tutoManager.bTutoOn && eChest == GameInventory.Chest.Tutorial)
		{
			var chest = gameSingleton.tutoManager.GetTutoChestBySlot(nSlot);
			if (chest != null)
			{
				return chest.m_gameItems;
			}

			// Fallback when the tutorial manager has no chest for the slot: a single Currency item
			// with index 1 and value 10.
			return new GameInventory.GameItem[] { new GameInventory.GameItem(GameInventory.ItemType.Currency, 1, 10, GameInventory.ItemSource.Chest) };
		}

		var chestReward = GetChestReward(eChest);
		if (chestReward == null)
		{
			return null;
		}

		// Pick the one corresponding to the latest unlocked tier.
		int nTier = gameSingleton.cardManager.GetLatestUnlockedTierIndex();
		ChestItemSet chestItemSet = null;
		chestReward.chestItemSetDic.TryGetValue(nTier, out chestItemSet);
		if (chestItemSet == null)
		{
			return null;
		}

		CardRarity tierRarity = null;
		m_cardRarityDic.TryGetValue(nTier, out tierRarity);
		if (tierRarity == null)
		{
			return null;
		}

		// The threshold array is indexed by tier and clamped to its last entry, so tiers past its
		// end reuse the final value. Once the saved count of opened chests reaches the threshold,
		// the first filtered card pick is steered toward a card with zero occurrences; below it,
		// picks are steered toward cards already owned.
		var minChestsForNewCards = GameParams.MIN_CHESTS_FOR_NEW_CARDS;
		int nMinChestsCount = minChestsForNewCards.Length;
		int nIndex = nTier < nMinChestsCount ? nTier : nMinChestsCount - 1;
		int nMinChests = minChestsForNewCards[nIndex];

		var cardRule = gameSingleton.save.m_nOpenChests >= nMinChests
			? CardRule.ForceNew
			: CardRule.ForceExisting;

		CardModel[] allCards;
		if (eChest == GameInventory.Chest.TierBundle)
		{
			// Only the newest tier cards are available for the Tier Bundle.
			allCards = gameSingleton.cardManager.GetCardsFromLastUnlockedTier();
		}
		else
		{
			// All the cards from all the unlocked tiers are available for all the other chests.
			allCards = gameSingleton.cardManager.GetCardsFromUnlockedTiers();
		}
		// Working copy so that each random-rarity pick is removed and cannot be drawn twice within
		// this chest; fixed-rarity items still filter the full array.
		List<CardModel> allCardsList = new List<CardModel>(allCards);

		List<GameInventory.GameItem> gameItemList = new List<GameInventory.GameItem>();

		for (int i = 0; i < chestItemSet.chestItems.Count; ++i)
		{
			var chestItem = chestItemSet.chestItems[i];

			if (chestItem.gameItem.eType == GameInventory.ItemType.Card)
			{
				int nItemValue = chestItem.gameItem.nValue;

				List<GameInventory.GameItem> cardItemList = new List<GameInventory.GameItem> ();

				var cardRarity = (GameInventory.Card)chestItem.gameItem.nIndex;
				if (cardRarity == GameInventory.Card.Random)
				{
					for (int j = 0; j < nItemValue; ++j)
					{
						// Rarity roll: each occurrence value is scaled by 1000 and accumulated, so
						// the values read as percentages over 0..99999. Example with 70;20;8;2: a
						// roll of 85000 fails the 70000 bound and passes 90000, giving index 1. A
						// roll past the total keeps the last index, 3.
						int nRarityRandom = UnityEngine.Random.Range(0, 100000);
						int nRarityRandomMin = 0;
						cardRarity = GameInventory.Card.Common;
						for (int k = 0; k < tierRarity.fOccurrences.Length; ++k)
						{
							cardRarity = (GameInventory.Card)k;
							nRarityRandomMin += (int)(tierRarity.fOccurrences[k] * 1000);

							if (nRarityRandom < nRarityRandomMin)
							{
								break;
							}
						}
						
						// cardRule is passed by ref, so once one new card has been forced, the
						// rule becomes ForceExisting and later picks in this chest prefer owned
						// cards.
						List<CardModel> randomCardList = FilterCardsByRarity(cardRarity, allCardsList.ToArray(), ref cardRule);	
						if (randomCardList.Count > 0)
						{
							int nRandomIndex = UnityEngine.Random.Range(0, randomCardList.Count);
							CardModel cardModel = randomCardList[nRandomIndex];

							cardItemList.Add(new GameInventory.GameItem(GameInventory.ItemType.Card, (int)cardModel.GetId(), 1, GameInventory.ItemSource.Chest));

							allCardsList.Remove(cardModel);
						}						
					}
				}
				else
				{
					var randomCardList = FilterCardsByRarity(cardRarity, allCards, ref cardRule);

					if (randomCardList.Count > 0)
					{
						// With a configured value of 0, the fractional part of fParam is the
						// chance of one card. For example, fParam 0.3 gives a card 30% of the
						// time, and fParam 0 gives none.
						int cardCount = nItemValue;
						if (cardCount == 0 && chestItem.fParam > 0)
						{
							float fRemainder = chestItem.fParam - Mathf.Floor(chestItem.fParam);
							if (UnityEngine.Random.value < fRemainder)
							{
								cardCount++;
							}
						}

						lwRndArray rndCards = new lwRndArray((uint)randomCardList.Count);

						for (int j = 0; j < cardCount; ++j)
						{
							CardModel cardModel = randomCardList[(int)rndCards.ChooseValue()];

							cardItemList.Add(new GameInventory.GameItem(GameInventory.ItemType.Card, (int)cardModel.GetId(), 1, GameInventory.ItemSource.Chest));
						}
					}
				}

				if (cardItemList.Count > 0)
				{
					// For a nonzero value, (int)fParam minus nValue extra copies go to randomly
					// chosen picked cards, plus one more with the fractional part as its chance.
					// For example, nValue 3 and fParam 5.5 add 2 copies and a 50% chance of a
					// third. The count uses the configured value, not the number of cards actually
					// picked.
					if (nItemValue > 0)
					{
						int nPlusAddition = (int)chestItem.fParam - nItemValue;

						for (int nAddition = 0; nAddition < nPlusAddition; nAddition++)
						{
							int nRandomIndex = UnityEngine.Random.Range(0, cardItemList.Count);
							// The item is modified through the list indexer, so GameItem is a
							// reference type and the increment changes the stored item.
							cardItemList[nRandomIndex].nValue++;
						}

						float fPlusAddition = chestItem.fParam - Mathf.Floor(chestItem.fParam);
						if (fPlusAddition > 0 && UnityEngine.Random.value < fPlusAddition)
						{
							int nRandomIndex = UnityEngine.Random.Range(0, cardItemList.Count);
							cardItemList[nRandomIndex].nValue++;
						}
					}

					gameItemList.AddRange(cardItemList);
				}
			}
			else
			{
				bool bAdd = true;

				// Add the second Ticket only if Multi is unlocked.
				if (chestItem.gameItem.eType == GameInventory.ItemType.Ticket && chestItem.gameItem.nIndex == 0)
				{
					bAdd = gameSingleton.tutoManager.IsMultiUnlocked();
				}

				if (bAdd)
				{
					// Integer Random.Range excludes its max, so the +1 makes the amount run from
					// nValue to (int)fParam inclusive; for example, nValue 10 and fParam 20 yield
					// 10 to 20.
					int nRandomAmmount = UnityEngine.Random.Range(chestItem.gameItem.nValue, (int)chestItem.fParam + 1);
					gameItemList.Add(new GameInventory.GameItem(chestItem.gameItem.eType, chestItem.gameItem.nIndex, nRandomAmmount, chestItem.gameItem.eSource));
				}
			}
		}

		//Apply Skill Upgrade
		int nBonusCardsPerChest = gameSingleton.skillRankManager.GetCurrentPerkTypeValue(SkillRankConfig.PerkActionType.BonusCardsPerChest);
		// The perk adds that many single copies to cards already in the list. The array holds the
		// same item references, so the increments land in gameItemList. Nothing is added when the
		// chest rolled no cards.
		if (nBonusCardsPerChest > 0)
		{
			// Only use cards, discarding Coins, Gems, etc.
			GameInventory.GameItem[] gameItems = gameItemList.FindAll((item) => item.eType == GameInventory.ItemType.Card).ToArray ();

			// Add probabilities, related to nValue, bc the chest was already rolled.
			int[] nRelativeProba = new int[gameItems.Length];
			int nTotalRelativeProba = 0;
			for (int idx = 0; idx < gameItems.Length; ++idx)
			{
				int nCardId = gameItems [idx].nIndex;
				
				var cardModel = gameSingleton.cardManager.GetCardModel((uint)nCardId);
				if (cardModel.eQuality == CardAsset.Quality.Legendary)
				{
					// Legendary cards should be selected with a proba of 0.
					nRelativeProba [idx] = 0;
				}
				else
				{
					nRelativeProba [idx] = gameItems [idx].nValue;
				}

				nTotalRelativeProba += nRelativeProba [idx];
			}

			// Edge-case: When all the cards are legendary, each card should have the same proba.
			if (nTotalRelativeProba == 0)
			{
				for (int idx = 0; idx < nRelativeProba.Length; ++idx)
				{
					nRelativeProba [idx] = 1;
				}

				nTotalRelativeProba = nRelativeProba.Length;
			}

			// Add a card for each skill upgrade
			for (int idx = 0; idx < nBonusCardsPerChest && gameItems.Length > 0; ++idx)
			{
				// Pick a card...
				int nUnknownIndex = UnityEngine.Random.Range (0, nTotalRelativeProba);
				// Weighted pick by cumulative scan: the loop stops at the first index whose
				// running sum exceeds the roll, then steps back one. Example with weights 2,0,3
				// (total 5) and a roll of 3: the sums go 2, 2, 5 and the loop ends at index 3, so
				// index 2 gets the copy. A roll of 1 never enters the loop and picks index 0.
				int nSumProba = nRelativeProba [0];

				int nGameItemIndex = 1;
				for (; nUnknownIndex >= nSumProba && nGameItemIndex < nRelativeProba.Length; ++nGameItemIndex)
				{
					nSumProba += nRelativeProba [nGameItemIndex];				
				}

				nGameItemIndex--;

				gameItems [nGameItemIndex].nValue++;
			}
		}

		// Sorting groups items by type, then by card quality, then by index before MergeList is
		// applied to the list.
		gameItemList.Sort(GameItemCompare);
		GameInventory.GameItem.MergeList(gameItemList);

		return gameItemList.ToArray();
	}

	/// <summary>
	/// For the current tier, adds each fixed-rarity card item's nValue into nRarities at its rarity
	/// index. It also adds (int)fParam into nTotal for every Random card item and for every
	/// fixed-rarity card item whose quality is unlocked. Returns false, with zeroed outputs, when
	/// the chest or its tier set is missing.
	/// </summary>
	public bool GetCardProbas(GameInventory.Chest eChest, out int nTotal, out int[] nRarities)
	{
		nTotal = 0;
		nRarities = new int[5];
		for (int i = 0; i < nRarities.Length; ++i)
		{
			nRarities[i] = 0;
		}

		var chestReward = GetChestReward(eChest);
		if (chestReward == null)
		{
			return false;
		}

		var cardManager = lwSingletonMonoBehaviour<GameSingleton>.instance.cardManager;

		// Pick the one corresponding to the latest unlocked tier.
		int nTier = cardManager.GetLatestUnlockedTierIndex();
		ChestItemSet chestItemSet = null;
		chestReward.chestItemSetDic.TryGetValue(nTier, out chestItemSet);
		if (chestItemSet == null)
		{
			return false;
		}

		for (int i = 0; i < chestItemSet.chestItems.Count; ++i)
		{
			var chestItem = chestItemSet.chestItems[i];
			if (chestItem.gameItem.eType == GameInventory.ItemType.Card)
			{
				var cardRarity = (GameInventory.Card)chestItem.gameItem.nIndex;

				bool bIsRandom = cardRarity == GameInventory.Card.Random;
				if (bIsRandom || cardManager.HasUnlockedCardQuality((CardAsset.Quality)cardRarity))
				{
					int nItemValue = chestItem.gameItem.nValue;

					if (!bIsRandom)
					{
						nRarities[(int)cardRarity] += nItemValue;
					}

					nTotal += (int)chestItem.fParam;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Takes nValue and (int)fParam from the first item in the current tier's set that matches both
	/// type and index, or (0,0) when none matches. For Random cards, the bonus-card perk is added
	/// to both ends even when no item matched.
	/// </summary>
	public Vec2i GetItemValueRange(GameInventory.Chest eChest, GameInventory.ItemType eItemType, int nItemIndex)
	{
		var range = Vec2i.zero;

		var chestReward = GetChestReward(eChest);
		if (chestReward == null)
		{
			return range;
		}

		var gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;

		// Pick the one corresponding to the latest unlocked tier.
		int nTier = gameSingleton.cardManager.GetLatestUnlockedTierIndex();
		ChestItemSet chestItemSet = null;
		
		if (!chestReward.chestItemSetDic.TryGetValue(nTier, out chestItemSet))
		{
			return range;
		}
		
		for (int i = 0; i < chestItemSet.chestItems.Count; ++i)
		{
			var chestItem = chestItemSet.chestItems[i];
			if (chestItem.gameItem.eType == eItemType && chestItem.gameItem.nIndex == nItemIndex)
			{
				range.x = chestItem.gameItem.nValue;
				range.y = (int)chestItem.fParam;
				break;
			}
		}

		if (eItemType == GameInventory.ItemType.Card && nItemIndex == (int)GameInventory.Card.Random)
		{
			int nUpgradeValue = gameSingleton.skillRankManager.GetCurrentPerkTypeValue (SkillRankConfig.PerkActionType.BonusCardsPerChest);

			range.x += nUpgradeValue;
			range.y += nUpgradeValue;
		}

		return range;
	}

	public uint GetTimeWait(GameInventory.Chest eChest, int nSlot)
	{
		var gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;

		if (gameSingleton.tutoManager.bTutoOn && eChest == GameInventory.Chest.Tutorial)
		{
			var chest = gameSingleton.tutoManager.GetTutoChestBySlot(nSlot);
			return chest != null ? chest.m_nTimer : 0;
		}

		var chestReward = GetChestReward(eChest);
		if (chestReward == null)
		{
			return 0;
		}

		// The perk value is multiplied by 60 and subtracted from the configured wait, clamped at
		// zero. For example, nTimeWait 3600 with a perk of 10 gives 3600 - 600 = 3000.
		uint nTimeReduction = (uint)(gameSingleton.skillRankManager.GetCurrentPerkTypeValue(SkillRankConfig.PerkActionType.BonusTimePerChestOpening) * 60);
		
		// Can't be negative
		if (chestReward.nTimeWait <= nTimeReduction)
		{
			return 0;
		}

		return chestReward.nTimeWait - nTimeReduction;
	}

	/// <summary>
	/// Orders by item type, then cards by quality, then by index; only the sign of each subtraction
	/// matters to the sort.
	/// </summary>
	private int GameItemCompare(GameInventory.GameItem a, GameInventory.GameItem b)
	{
		if (a.eType == b.eType)
		{
			if (a.eType == GameInventory.ItemType.Card)
			{
				var cardManager = lwSingletonMonoBehaviour<GameSingleton>.instance.cardManager;

				var aQuality = cardManager.GetCardModel((uint)a.nIndex).eQuality;
				var bQuality = cardManager.GetCardModel((uint)b.nIndex).eQuality;

				if (aQuality != bQuality)
				{
					return (int)aQuality - (int)bQuality;
				}
				
				return a.nIndex - b.nIndex;
			}
			else
			{
				return a.nIndex - b.nIndex;
			}
		}

		return (int)a.eType - (int)b.eType;
	}

	private ChestReward GetChestReward(GameInventory.Chest eChest)
	{
		ChestReward chestReward = null;
		m_chestRewardDic.TryGetValue((int)eChest, out chestReward);
		return chestReward;
	}

	/// <summary>
	/// Reads ITEM children until the CARDS_RARITY end tag. A missing nTierId becomes 0, and a
	/// repeated tier id throws from Dictionary.Add.
	/// </summary>
	private void ParseXmlCardRarities(lwXmlReader xr)
	{
		while (xr.Read() && !(xr.NodeType == lwXmlReader.lwXmlNodeType.EndElement && xr.Name == "CARDS_RARITY"))
		{
			if (xr.IsNodeElement() && xr.Name == "ITEM")
			{
				int nTierId = xr.GetAttributeInt("nTierId", 0);

				CardRarity cardRarity = new CardRarity();
				cardRarity.Read(xr);
				
				m_cardRarityDic.Add(nTierId, cardRarity);
			}
		}
	}

	/// <summary>
	/// Same pattern for CHEST children, keyed by nId, with the chest reading its own TIER children.
	/// </summary>
	private void ParseXmlChestRewards(lwXmlReader xr)
	{
		while (xr.Read() && !(xr.NodeType == lwXmlReader.lwXmlNodeType.EndElement && xr.Name == "CHEST_REWARD"))
		{
			if (xr.IsNodeElement() && xr.Name == "CHEST")
			{
				int nChestId = xr.GetAttributeInt("nId", 0);

				ChestReward chestReward = new ChestReward();
				chestReward.Read(xr, "CHEST");
				m_chestRewardDic.Add(nChestId, chestReward);
			}
		}
	}

	/// <summary>
	/// Collects cards whose quality matches eCard under the rule. None takes all matches, and
	/// ForceExisting takes matches with occurrences. ForceNew stops at the first match with zero
	/// occurrences and switches the caller's rule to ForceExisting. If nothing passes the rule, it
	/// retries with None through a local variable, so the retry leaves the caller's rule unchanged.
	/// An empty result therefore means the array has no card of that quality.
	/// </summary>
	private List<CardModel> FilterCardsByRarity(GameInventory.Card eCard, CardModel[] cardModels, ref CardRule eCardRule)
	{
		List<CardModel> randomCardList = new List<CardModel>();
		
		for (int i = 0; i < cardModels.Length; ++i)
		{
			CardModel cardModel = cardModels[i];
			
			if ((int)cardModel.eQuality == (int)eCard)
			{
				bool bIsNew = (cardModel.nOccurrencesCount == 0);
				
				if (eCardRule == CardRule.None || 
				    (eCardRule == CardRule.ForceNew && bIsNew) ||
				    (eCardRule == CardRule.ForceExisting && cardModel.nOccurrencesCount > 0))
				{
					randomCardList.Add(cardModel);


					if (eCardRule == CardRule.ForceNew)
					{
						eCardRule = CardRule.ForceExisting;
						break;
					}
				}
			}
		}
		
		// If the list is empty, try again without the rule.
		if (randomCardList.Count == 0 && eCardRule != CardRule.None)
		{
			CardRule cardRuleDummy = CardRule.None;
			return FilterCardsByRarity(eCard, cardModels, ref cardRuleDummy);
		}

		return randomCardList;
	}

	/// <summary>
	/// gameItem holds the type, index and base value read from XML. fParam is either an upper bound
	/// or a fractional chance, depending on how GetRewards uses the item.
	/// </summary>
	public class ChestItem
	{
		public GameInventory.GameItem gameItem;
		public float fParam;

		public ChestItem() {}

		public void Read(lwXmlReader xr)
		{
			gameItem = new GameInventory.GameItem(xr);
			gameItem.eSource = GameInventory.ItemSource.Chest;
			fParam = xr.GetAttributeFloat("fParam", 0f);
		}
	}

	public class ChestItemSet
	{
		public List<ChestItem> chestItems;

		public ChestItemSet() {}

		public void Read(lwXmlReader xr, string sNode)
		{
			chestItems = new List<ChestItem>();

			while (xr.Read() && !(xr.NodeType == lwXmlReader.lwXmlNodeType.EndElement && xr.Name == sNode))
			{
				if (xr.IsNodeElement() && xr.Name == "ITEM")
				{
					ChestItem chestItem = new ChestItem();
					chestItem.Read(xr);
					chestItems.Add(chestItem);
				}
			}
		}
	}

	/// <summary>
	/// nTimeWait comes from the chest element's attribute; each TIER child becomes an item set
	/// keyed by its nId, read until the end of sNode.
	/// </summary>
	public class ChestReward
	{
		public uint nTimeWait;
		public Dictionary<int, ChestItemSet> chestItemSetDic;

		public ChestReward() {}

		public void Read(lwXmlReader xr, string sNode)
		{
			nTimeWait = xr.GetAttributeUint("nTimeWait", 0);
			chestItemSetDic = new Dictionary<int, ChestItemSet>();

			while (xr.Read() && !(xr.NodeType == lwXmlReader.lwXmlNodeType.EndElement && xr.Name == sNode))
			{
				if (xr.IsNodeElement() && xr.Name == "TIER")
				{
					int nId = xr.GetAttributeInt("nId", 0);
	
					ChestItemSet chestItemSet = new ChestItemSet();
					chestItemSet.Read(xr, "TIER");
					chestItemSetDic.Add(nId, chestItemSet);
				}
			}
		}
	}

	public class CardRarity
	{
		public float[] fOccurrences;
		
		public CardRarity() {}
		
		/// <summary>
		/// Needs at least four ';'-separated values; with fewer, all four stay at zero, and extra
		/// values are ignored. With all zeros, every random rarity roll in GetRewards lands on the
		/// last rarity.
		/// </summary>
		public void Read(lwXmlReader xr)
		{
			string sOccurrences = xr.GetAttribute("sOccurences");
			string[] sOccurrenceValues = sOccurrences.Split(';');
			fOccurrences = new float[4];

			if (sOccurrenceValues.Length >= fOccurrences.Length)
			{
				for (int nIndex = 0; nIndex < fOccurrences.Length; ++nIndex)
				{
					fOccurrences[nIndex] = lwParseTools.ParseFloatSafe(sOccurrenceValues[nIndex], 0);
				}
			}
			else
			{
				for (int nIndex = 0; nIndex < fOccurrences.Length; ++nIndex)
				{
					fOccurrences[nIndex] = 0;
				}
			}
		}
	}

	public enum CardRule
	{
		None,
		ForceNew,
		ForceExisting
	}
	
	/// <summary>
	/// Keyed by (int)GameInventory.Chest.
	/// </summary>
	private Dictionary<int, ChestReward> m_chestRewardDic = new Dictionary<int, ChestReward>();
	/// <summary>
	/// Keyed by tier id, matched against the latest unlocked tier index.
	/// </summary>
	private Dictionary<int, CardRarity> m_cardRarityDic = new Dictionary<int, CardRarity>();
}

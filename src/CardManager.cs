/*
 * Keeps the card collection state: tier models built from tier assets, a fixed row of deck slots
 * holding favorite card ids, and two notification values. Card progress enters through
 * AddCardOccurrence, which raises the tier's new-card bit, fires the new-card callbacks and
 * recounts upgradable cards. The query methods walk the tiers in index order and the cards of each
 * tier in array order. Saved state is split into three strings (unlocked card data, slots and
 * tiers), each read back by the matching Deserialize method. The constructor needs the
 * GameSingleton instance, because it subscribes to the inventory so that buying a deck slot
 * unlocks it.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

//----------------------------------------------------------------------------------------------------------------------------
public class CardManager
{
    // Constants
    public delegate void NewCardCallback(uint nCardId);
    public const string TIER_ARRAY_NAME = "Tiers";
    /// <summary>
    /// Sentinel meaning "no card". GetHighScore(out) returns it when no card has a score, and it is
    /// sent to the network when a slot is unlocked.
    /// </summary>
    public const uint NO_CARD_ID = 0xffffffff;
    
    /// <summary>
    /// Separates the cards written by SerializeInfos. A card's own serialized text must not contain
    /// this character, or DeserializeInfos would split that card apart.
    /// </summary>
    private const char SERIALIZATION_CARD_SEPARATOR = '#';
    /// <summary>
    /// Slots and tiers both use '|'. Each is written to its own string, so sharing the character
    /// does not mix them.
    /// </summary>
    private const char SERIALIZATION_SLOT_SEPARATOR = '|';
    private const char SERIALIZATION_TIER_SEPARATOR = '|';

    // New card callback
	NewCardCallback m_newCardCallback = null; 

    // Notifications
    int m_nNewCardNotif;
    /// <summary>
    /// Unlike m_nNewCardNotif, which holds one bit per tier, this is a plain count of upgradable
    /// cards that AddCardOccurrence rebuilds.
    /// </summary>
    int m_nCardUpgradeNotif;

	// tier assets and datas
	TierAsset[] m_tierAssets = null;
	/// <summary>
	/// Parallel to m_tierAssets: model i is built from asset i and given index i, so a tier's index
	/// and its array position agree throughout the class.
	/// </summary>
	TierModel[] m_tierModels = null;
	
	// card slot models
	CardSlotModel[] m_slots = null;

	//----------------------------------------------------------
	public CardManager(TierAsset[] tierAssets)
	{
		// load tier assets
		ReloadTierAsset(tierAssets);

        // setup available slots
        uint nSlotCount = GameConstants.CARD_DECK_SLOT_COUNT;
        // The slot count comes from a game constant, not from saved data. DeserializeSlots fits
        // the saved pieces into this fixed array.
        m_slots = new CardSlotModel[nSlotCount];
        for (int i = 0; i < nSlotCount; i++)
        {
            m_slots[i] = new CardSlotModel();
        }

        // subscribe callbacks
        lwSingletonMonoBehaviour<GameSingleton>.instance.inventory.AddCallback(OnInventoryItemValueChanged);
	}

    //----------------------------------------------------------
    // Bits of nNewCardNotif other than the one bit per tier
    public static class NewCardNotif
    {
        /// <summary>
        /// Tier notifications use bit 1 &lt;&lt; tierIndex, so this flag stays apart from them only
        /// while tier indexes stay below 30.
        /// </summary>
        public const int NewSlot = 1 << 30;
    }

    //----------------------------------------------------------
    public int nNewCardNotif
    {
        get { return m_nNewCardNotif; }
        set { m_nNewCardNotif = value; }
    }

    //----------------------------------------------------------
    public int nCardUpgradeNotif
    {
        get { return m_nCardUpgradeNotif; }
        set { m_nCardUpgradeNotif = value; }
    }

    //----------------------------------------------------------
    public int nTierCount
    {
        // Reflects the last ReloadTierAsset call. The constructor runs that call first, so the
        // array is set before any query.
        get { return m_tierModels.Length; }
    }

    //----------------------------------------------------------
    public void AddNewCardCallback(NewCardCallback cbk)
    {
        // This is a multicast delegate. Adding the same handler twice makes it run twice per new
        // card, and each removal takes away one copy.
        m_newCardCallback += cbk;
    }

    //----------------------------------------------------------
    public void RemoveNewCardCallback(NewCardCallback cbk)
    {
        m_newCardCallback -= cbk;
    }

	//----------------------------------------------------------
	public void ReloadTierAsset(TierAsset[] tierAssets)
	{
		// Rebuilds both arrays from scratch with new TierModel objects. Progress held by the
		// previous models is no longer referenced here, so card data must be loaded again through
		// the Deserialize methods.
		int nTierCount = tierAssets.Length;
		m_tierAssets = new TierAsset[nTierCount];
		m_tierModels = new TierModel[nTierCount];

		for (int i = 0; i < nTierCount; ++i)
		{
			// Copies the references into a fresh array, so later changes to the caller's array do
			// not reach this manager.
			m_tierAssets[i] = tierAssets[i];
			m_tierModels[i] = new TierModel(m_tierAssets[i], i);
		}
	}

    //----------------------------------------------------------
    public void ResetNotifications()
    {
        // Clears the per-tier new-card bits and the upgradable count. The count is rebuilt only
        // the next time AddCardOccurrence makes a card upgradable.
        m_nNewCardNotif = 0;
        m_nCardUpgradeNotif = 0;
    }
	
	//----------------------------------------------------------
    public void ResetInfos()
	{
		// reset each tiers
		for (int i = 0; i < m_tierModels.Length; ++i)
			m_tierModels[i].Reset();
	}
    
    //----------------------------------------------------------
    public void ResetSlots()
    {
        // reset slots
        for (int i = 0; i < m_slots.Length; ++i)
            m_slots[i].Reset();
    }

    //----------------------------------------------------------
    public void LevelAllCardsToMax()
    {
    }

    //----------------------------------------------------------
    public void AddUnlockedTiersCardsOccurrences(int nOccurrences)
    {
    }

    //----------------------------------------------------------
    /**
     * @return true if new card notification pops
     */
    public bool AddCardOccurrence(uint nCardId, int nValue)
    {
        // Returns true only when this call moves the card from locked to unlocked. An unknown id,
        // or a card that was already unlocked, returns false.
        bool bNewCard = false;

        CardModel card = GetCardModel(nCardId);
        if (card != null)
        {
            // Both states are read before AddOccurrences so that the transitions can be detected
            // afterwards.
            bool bWasLocked = card.bIsLocked;
            bool bWasUpgradable = card.HasEnoughOccurrencesToLevelUp();

            card.AddOccurrences(nValue);

            // is a new card
            if (bWasLocked && !card.bIsLocked)
            {
                // Flags the card's tier. For a card in tier 2 this ORs in 1 << 2 = 4, which
                // HasTierNewCards tests later.
                m_nNewCardNotif |= (1 << (card.nTierIndex));
                // Callbacks run after the bit is set, so a handler reading nNewCardNotif already
                // sees the tier flagged.
                if (m_newCardCallback != null)
                    m_newCardCallback(nCardId);

                bNewCard = true;
            }

            // recount all upgradable cards
            if (!bWasUpgradable && card.HasEnoughOccurrencesToLevelUp())
            {
                // The recount runs only when this card crosses into upgradable. It scans every
                // card of every tier, locked tiers included, and replaces the old value instead of
                // incrementing it.
                m_nCardUpgradeNotif = 0;

                for (int t = 0; t < m_tierModels.Length; ++t)
                {
                    for (int i = 0; i < m_tierModels[t].cards.Length; ++i)
                    {
                        if (m_tierModels[t].cards[i].HasEnoughOccurrencesToLevelUp())
                            ++m_nCardUpgradeNotif;
                    }
                }
            }
        }

        return bNewCard;
    }

    //------------------------------------------------------------------------------
    public void SetFavoriteCard(CardModel card, int nSlotId)
    {
        // nSlotId must be a valid slot index and card must be non-null. The slot's lock state is
        // not checked here.
        m_slots[nSlotId].nCardId = card.GetId();
    }

    //------------------------------------------------------------------------------
    public CardModel GetFavoriteCard(int nSlotId = 0)
    {
        // The stored id is resolved through the full card search, so an id that matches no card
        // yields null.
        uint cardId = m_slots[nSlotId].nCardId;
        return GetCardModel(cardId);
    }

    //------------------------------------------------------------------------------
    public bool IsTierLocked(int nTierIndex)
    {
        // Indexes the array directly, so an out-of-range nTierIndex throws, unlike
        // GetCardsFromTier, which returns null.
        return m_tierModels[nTierIndex].IsLocked();
    }

    //------------------------------------------------------------------------------
    public int[] GetIndexesOfUnlockedTiers()
    {
        List<int> aIndexes = new List<int>();
        for (int i = 0; i < m_tierModels.Length; ++i)
        {
            if (IsTierLocked(i) == false)
                aIndexes.Add(i);
        }

        return aIndexes.ToArray();
    }

    //------------------------------------------------------------------------------
    public int GetLatestUnlockedTierIndex()
    {
        // Counts unlocked tiers from the front and stops at the first locked one, so an unlocked
        // tier after a gap is never reached. Example: unlocked, unlocked, locked stops at 2 and
        // returns 1.
        int nTierIndex = 0;
        while (nTierIndex < m_tierModels.Length)
        {
            if (IsTierLocked(nTierIndex))
                break;

            ++nTierIndex;
        }

        // The clamp covers the edges. With tier 0 locked the loop ends at 0, and -1 becomes 0.
        // With all 3 tiers unlocked it ends at 3, and 2 is returned.
        return Mathf.Clamp(nTierIndex - 1, 0, m_tierModels.Length - 1);
    }

    //------------------------------------------------------------------------------
    public TierModel GetLatestUnlockedTierModel()
    {
        return m_tierModels[GetLatestUnlockedTierIndex()];
    }

    //------------------------------------------------------------------------------
    public string GetTierLocalizedName(int tierIndex)
    {
        lwLanguageManager langMgr = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;
        string sLocalizedName = m_tierModels[tierIndex].sNameLocalizationKey;
        // The text is upper-cased first. %VALUE% is already upper case, so it still matches and is
        // replaced by the 1-based tier number: index 2 gives "3".
        string sTierLocalizedName = langMgr.GetString(sLocalizedName).ToUpper();
        sTierLocalizedName = sTierLocalizedName.Replace("%VALUE%", (tierIndex + 1).ToString());

        return sTierLocalizedName;
    }

    //------------------------------------------------------------------------------
    public CardModel[] GetAllCards()
    {
        // Builds a new array on each call that holds the same card objects, in tier order and then
        // card order.
        List<CardModel> cards = new List<CardModel>();
        for (int i = 0; i < m_tierModels.Length; ++i)
        {
            cards.AddRange(m_tierModels[i].cards);
        }

        return cards.ToArray();
    }

    //------------------------------------------------------------------------------
    public int GetCardsCount()
    {
        int count = 0;
        for (int i = 0; i < m_tierModels.Length; ++i)
        {
            // Counts every card, locked or not, in every tier.
            count += m_tierModels[i].cards.Length;
        }

        return count;
    }

    //------------------------------------------------------------------------------
    public CardModel[] GetCardsFromUnlockedTiers()
    {
        // Only the tier's lock is checked, so locked cards inside unlocked tiers are included.
        // GetUnlockedCards also filters on each card's lock.
        List<CardModel> cards = new List<CardModel>();
        for (int i = 0; i < m_tierModels.Length; ++i)
        {
            TierModel tier = m_tierModels[i];
            if (tier.IsLocked() == false)
                cards.AddRange(tier.cards);
        }

        return cards.ToArray();
    }

    //-----------------------------------------------------------------------------
    public CardModel[] GetCardsFromLastUnlockedTier()
    {
        // Falls back to tier 0 when no tier is unlocked, through the clamp in
        // GetLatestUnlockedTierIndex.
        return GetLatestUnlockedTierModel().cards;
    }

    //-----------------------------------------------------------------------------
    public CardModel[] GetCardsFromTier(int tierIndex)
    {
        // An out-of-range index returns null instead of throwing, so callers must check the
        // result.
        if (tierIndex >= 0 && tierIndex < m_tierModels.Length)
            return m_tierModels[tierIndex].cards;

        return null;
    }

    //-----------------------------------------------------------------------------
    public CardModel[] GetCardsFromUnlockedTiersAndQuality(CardAsset.Quality eQuality)
    {
        List<CardModel> cards = new List<CardModel>();
        for (int i = 0; i < m_tierModels.Length; ++i)
        {
            TierModel tier = m_tierModels[i];
            if (tier.IsLocked() == false)
            {
                for (int j = 0; j < tier.cards.Length; ++j)
                {
                    // As in GetCardsFromUnlockedTiers, only the tier lock is tested, so locked
                    // cards of the requested quality are included.
                    if (tier.cards[j].eQuality == eQuality)
                        cards.Add(tier.cards[j]);
                }
            }
        }

        return cards.ToArray();
    }

    //-----------------------------------------------------------------------------
    public CardModel[] GetUnlockedCards(uint nCardIdExluded = 0)
    {
        // Keeps a card only when both its tier and the card itself are unlocked.
        List<CardModel> cards = new List<CardModel>();
        for (int i = 0, iCount = m_tierModels.Length; i < iCount; ++i)
        {
            TierModel tier = m_tierModels[i];
            if (tier.IsLocked())
                continue;

            for (int j = 0, jCount = tier.cards.Length; j < jCount; ++j)
            {
                CardModel card = tier.cards[j];
                if (card.bIsLocked)
                    continue;

                // Only cards whose id equals nCardIdExluded are left out; every other id passes.
                if (card.GetId() != nCardIdExluded)
                    cards.Add(card);
            }
        }

        return cards.ToArray();
    }
    //-----------------------------------------------------------------------------
    public int GetUnlockedCardsCount()
    {
        // Sums the per-tier counts; locked tiers add 0 through GetUnlockedCardsCountInTier.
        int nTotalCount = 0;
        for (int i = 0; i < m_tierModels.Length; ++i)
        {
            nTotalCount += GetUnlockedCardsCountInTier(i);
        }

        return nTotalCount;
    }
    //-----------------------------------------------------------------------------
    public int GetUnlockedCardsCountInTier(int nTierIndex)
    {
        int nCount = 0;
        TierModel tier = m_tierModels[nTierIndex];
        // A locked tier counts 0 even if some of its cards are unlocked. GetTierCardsUnlockedCount
        // below does not look at the tier lock.
        if (tier.IsLocked() == false)
        {
            for (int j = 0; j < tier.cards.Length; ++j)
            {
                CardModel card = tier.cards[j];
                if (card.bIsLocked == false)
                    ++nCount;
            }
        }

        return nCount;
    }
	//-----------------------------------------------------------------------------
	public CardModel[] GetTierCardModels(int nTierIndex)
	{
		return m_tierModels[nTierIndex].cards;
	}

	//-----------------------------------------------------------------------------
	public int GetTierCardCount(int nTierIndex)
	{
		return m_tierModels[nTierIndex].cards.Length;
	}

	//-----------------------------------------------------------------------------
    public int GetTierCardsUnlockedCount(int nTierIndex)
    {
        // Counts unlocked cards whether or not the tier itself is locked.
        CardModel[] cards = m_tierModels[nTierIndex].cards;
        int count = 0;
        for (int i = 0; i < cards.Length; ++i)
        {
            if (cards[i].bIsLocked == false)
                ++count;
        }

        return count;
    }

    //------------------------------------------------------------------------------
    public CardModel GetCardModel(uint nCardId)
    {
        // Linear search over all tiers in which the first matching id wins, so an id present in
        // two tiers resolves to the earlier one.
        for (int i = 0; i < m_tierModels.Length; ++i)
        {
            CardModel[] cards = m_tierModels[i].cards;
            for (int j = 0; j < cards.Length; ++j)
            {
                if (cards[j].GetId() == nCardId)
                    return cards[j];                        
            }
        }

        return null;
    }

    //------------------------------------------------------------------------------
    public CardModel GetCardFromCollectionIdx(int nCollectionIdx)
    {
        // Same linear walk as GetCardModel, matching on the card's grid collection index instead
        // of its id; returns null when none matches.
        for (int t = 0, tCount = m_tierModels.Length; t < tCount; ++t)
        {
            TierModel tier = m_tierModels[t];

            for (int i = 0, iCount = tier.cards.Length; i < iCount; ++i)
            {
                CardModel card = tier.cards[i];
                if (card.nGridCollectionIdx == nCollectionIdx)
                    return card;
            }
        }

        return null;
    }

    //------------------------------------------------------------------------------
    public int GetMaxUpgradableCardOccurrences()
    {
        int nMaxCount = 0;
        // Scans tier 0 only. The result is the largest occurrence count among its unlocked cards
        // that can level up, or 0 if none can.
        CardModel[] cards = m_tierModels[0].cards;
        for (int i = 0; i < cards.Length; ++i)
        {
            if (cards[i].bIsLocked == false && cards[i].HasEnoughOccurrencesToLevelUp() && cards[i].nOccurrencesCount > nMaxCount)
                nMaxCount = cards[i].nOccurrencesCount;
        }

        return nMaxCount;
    }

    //------------------------------------------------------------------------------
    public CardModel GetCardModel(int nTierIndex, int nCardIndex)
    {
        // Both indexes are range-checked, so bad input yields null rather than an exception;
        // GetCardFromString relies on this.
        if (nTierIndex < 0 || nTierIndex >= m_tierModels.Length)
            return null;

        CardModel[] cards = m_tierModels[nTierIndex].cards;
        if (nCardIndex < 0 || nCardIndex >= cards.Length)
            return null;

        return cards[nCardIndex];        
    }

    //------------------------------------------------------------------------------
    public CardSlotModel GetSlotModel(uint nSlotId)
    {
        // No bounds check here, so an nSlotId past the slot count throws.
        return m_slots[nSlotId];
    }

    //-------------------------------------------------------------------------------
    public int GetUnlockedSlotCount()
    {
        // The context flag unlockAll makes every slot count as unlocked, here and in
        // GetFavoriteCardCount.
        bool bUnlockAll = lwSingletonMonoBehaviour<GameSingleton>.instance.context.unlockAll;

        int nEnable = 0;
        for (int i = 0; i < m_slots.Length; ++i)
        {
            if (m_slots[i].bLocked == false || bUnlockAll)
                ++nEnable;
        }

        return nEnable;
    }

    //------------------------------------------------------------------------------
    public bool IsCardFavorite(CardModel cardModel)
    {
        if (cardModel == null)
            return false;

        // Compares card references against each slot's card, locked slots included.
        for (int i = 0; i < m_slots.Length; ++i)
        {
            if (GetFavoriteCard(i) == cardModel)
                return true;
        }

        return false;
    }

    //------------------------------------------------------------------------------
    public int GetFavoriteCardCount()
    {
        GameSingleton gameInst = lwSingletonMonoBehaviour<GameSingleton>.instance;

        int nCount = 0;
        for (int i = 0; i < m_slots.Length; ++i)
        {
            // Counts only slots that are unlocked (or every slot under unlockAll) and that have a
            // card set.
            if (m_slots[i].bLocked == false || gameInst.context.unlockAll)
            {
                if (m_slots[i].IsCardSet())
                    ++nCount;
            }
        }

        return nCount;
    }

    //------------------------------------------------------------------------------
    public CardModel GetHighScore()
    {
        CardModel card = null;
        uint nHighScore = 0;

        for (int i = 0; i < m_tierModels.Length; ++i)
        {
            CardModel[] tierCards = m_tierModels[i].cards;
            for (int j = 0; j < tierCards.Length; ++j)
            {
                // Uses strict greater-than, so a tie keeps the earlier card in tier order. A card
                // whose best score is 0 is never chosen, so when every score is 0 the result is
                // null.
                if (tierCards[j].levelStats.m_nScoreBest > nHighScore)
                {
                    card = tierCards[j];
                    nHighScore = card.levelStats.m_nScoreBest;
                }
            }
        }

        return card;
    }

    //------------------------------------------------------------------------------
    public int GetHighScore(out uint nCardId)
    {
        // These defaults remain when no card has a score: the id stays NO_CARD_ID and 0 is
        // returned.
        nCardId = NO_CARD_ID;
        
        uint nHighScore = 0;
        CardModel card = GetHighScore();
        if (card != null)
        {
            nHighScore = card.levelStats.m_nScoreBest;
            nCardId = card.GetId();
        }

        return (int)nHighScore;
    }

    //------------------------------------------------------------------------------
    public int GetScore(uint nCardId)
    {
       CardModel card = GetCardModel(nCardId);
       // -1 marks an unknown id, distinct from a real best score of 0.
       if (card == null)
           return -1;

       return (int)card.levelStats.m_nScoreBest;
    }

    //------------------------------------------------------------------------------
    public CardModel GetUpgradableCard()
    {
        CardModel cardResult = null;

        // find upgradable cards in first tier
        CardModel[] cards = m_tierModels[0].cards;
        // Only tier 0 is searched; upgradable cards in later tiers are never returned.
        for (int i = 0; i < cards.Length; ++i)
        {
            // must be unlocked and upgradable
            CardModel card = cards[i];
            // Among upgradable unlocked cards in tier 0, a Common card is returned at once.
            // Otherwise the card with the lowest Quality value wins, and the first one found keeps
            // a tie.
            if (card.bIsLocked == false && card.HasEnoughOccurrencesToLevelUp())
            {
                // higher priority
                if (card.eQuality == CardAsset.Quality.Common)
                    return card;

                // default priority
                if (cardResult == null || card.eQuality < cardResult.eQuality)
                    cardResult = card;                
            }
        }

        return cardResult;
    }

    //------------------------------------------------------------------------------
    public CardModel GetFirstUnlockedCard()
    {
        // Returns the first unlocked card of tier 0 in array order, or null; other tiers are not
        // searched.
        CardModel[] cards = m_tierModels[0].cards;
        for (int i = 0; i < cards.Length; ++i)
        {
            if (cards[i].bIsLocked == false)
                return cards[i];
        }

        return null;
    }

    //------------------------------------------------------------------------------
    public bool HasUnlockedCardQuality(CardAsset.Quality eQuality)
    {
        for (int t = 0; t < m_tierModels.Length; ++t)
        {
            CardModel[] cards = m_tierModels[t].cards;
            for (int i = 0; i < cards.Length; ++i)
            {
                // Tests the tier's lock, not the card's, so a locked card in an unlocked tier
                // still counts for its quality.
                if (m_tierModels[t].IsLocked() == false && cards[i].eQuality == eQuality)
                    return true;
            }
        }

        return false;
    }

    //------------------------------------------------------------------------------
    public bool HasTierNewCards(int nTierIndex)
    {
        // Tests the tier's bit. For tier 3 the mask is 8, and the result is true only if bit 3 of
        // m_nNewCardNotif is set.
        return (m_nNewCardNotif & (1 << nTierIndex)) == (1 << nTierIndex);        
    }

    //------------------------------------------------------------------------------
    public int GetTierCardsUpgradableCount(int nTierIndex)
    {
        int upgradableCount = 0;
        // Checks neither tier nor card lock, and uses the same test that AddCardOccurrence uses to
        // rebuild the total.
        CardModel[] cards = m_tierModels[nTierIndex].cards;
        for (int i = 0; i < cards.Length; ++i)
        {
            if (cards[i].HasEnoughOccurrencesToLevelUp())
            {
                ++upgradableCount;
            }
        }

        return upgradableCount;
    }

    //------------------------------------------------------------------------------
    public Dictionary<string, object> GetUnlockDictionary()
    {
        // The lists gather every unlocked card id, while the HashSets gather distinct attributes
        // of those cards, so a value shared by many cards appears once.
        List<uint> aUnlockedCards = new List<uint>();
        List<uint> aUnplayedCards = new List<uint>();
        HashSet<string> aUnlockedGridSizes = new HashSet<string>();
        HashSet<int> aUnlockedGameBricks = new HashSet<int>();
        HashSet<int> aUnlockedPowerups = new HashSet<int>();
        HashSet<int> aUnlockedRarities = new HashSet<int>();
        HashSet<int> aUnlockedDifficulties = new HashSet<int>();

        for (int i = 0; i < m_tierModels.Length; ++i)
        {
            foreach (CardModel card in m_tierModels[i].cards)
            {
                if (card.bIsLocked == false)
                {
                    aUnlockedCards.Add(card.GetId());

                    // Unlocked cards whose best score is still 0 are also listed under
                    // "aHsCardIds".
                    if (card.levelStats.m_nScoreBest == 0)
                        aUnplayedCards.Add(card.GetId());

                    aUnlockedGridSizes.Add(card.sGridSize);

                    aUnlockedRarities.Add((int)card.eQuality);
                    aUnlockedDifficulties.Add((int)card.eDifficultyDisplayed);

                    // game bricks
                    int nGameBrickCount = card.nGameBrickCount;
                    for (int j = 0; j < nGameBrickCount; ++j)
                    {
                        GameEnums.GridBrick brick = card.gameBricks[j].eType;
                        // Shape bricks are left out of the game-brick set.
                        if (brick != GameEnums.GridBrick.Shape)
                            aUnlockedGameBricks.Add((int)brick);
                    }

                    // current game powerups only
                    int nPowerupCount = card.GetCurrentPowerCount(0);
                    // Types are read with the same 0 argument used for the count, so both calls
                    // refer to the same power list.
                    for (int p = 0; p < nPowerupCount; ++p)
                    {
                        aUnlockedPowerups.Add((int)card.GetCurrentPowerType(p, 0));
                    }
                }
            }
        }

        // CopyTo fills each array in HashSet enumeration order, which is not sorted.
        string[] gridSizes = new string[aUnlockedGridSizes.Count];
        aUnlockedGridSizes.CopyTo(gridSizes);

        int[] rarities = new int[aUnlockedRarities.Count];
        aUnlockedRarities.CopyTo(rarities);

        int[] difficulties = new int[aUnlockedDifficulties.Count];
        aUnlockedDifficulties.CopyTo(difficulties);

        int[] gameBricks = new int[aUnlockedGameBricks.Count];
        aUnlockedGameBricks.CopyTo(gameBricks);

        int[] powerups = new int[aUnlockedPowerups.Count];
        aUnlockedPowerups.CopyTo(powerups);

        List<int> gridBricksEnum = new List<int>();
        // Of the collected game bricks, only Freeze and Bomb are also reported under
        // "aGridBricks", in the order listed here.
        GameEnums.GridBrick[] gridBrickFiltered = { GameEnums.GridBrick.Freeze, GameEnums.GridBrick.Bomb };
        for (int i = 0; i < gridBrickFiltered.Length; ++i)
        {
            int nBrickType = (int)gridBrickFiltered[i];
            if (aUnlockedGameBricks.Contains(nBrickType))
                gridBricksEnum.Add(nBrickType);
        }

        // Values mix List and array types depending on the key. "nTierIndex" is the same index
        // that GetLatestUnlockedTierIndex returns.
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("aCardIds", aUnlockedCards);
        dict.Add("aHsCardIds", aUnplayedCards);
        dict.Add("aGridSizes", gridSizes);
        dict.Add("aGameBricks", gameBricks);
        dict.Add("aGridBricks", gridBricksEnum);
        dict.Add("aPowerups", powerups);
        dict.Add("aRarities", rarities);
        dict.Add("aDifficulties", difficulties);
        dict.Add("nTierIndex", GetLatestUnlockedTierIndex());

        return dict;
    }
	
    //------------------------------------------------------------------------------
    public string SerializeInfos()
	{
        // Any exception while writing is logged and yields an empty string, which DeserializeInfos
        // treats as no unlocked cards.
        try
        {
            // save all cards informations
            StringBuilder seriBuilder = new StringBuilder();
            bool bIsFirstCard = true;
            for (int i = 0; i < m_tierModels.Length; ++i)
            {
                foreach (CardModel card in m_tierModels[i].cards)
                {
                    // Only unlocked cards are written. Locked cards come back in their reset state
                    // on load, because DeserializeInfos resets every card before reading.
                    if (card.bIsLocked == false)
                    {
                        // The flag puts the separator only between cards, so two unlocked cards A
                        // and B produce "A#B" with no leading or trailing '#'.
                        if (bIsFirstCard)
                        {
                            bIsFirstCard = false;
                        }
                        else
                        {
                            seriBuilder.Append(SERIALIZATION_CARD_SEPARATOR);
                        }
                        card.Serialize(seriBuilder);
                    }
                }
            }

            return seriBuilder.ToString();
        }
        catch (Exception e)
        {
            Debug.LogError("Serializing CardManager " + e.Message);
            return string.Empty;
        }
	}

    //------------------------------------------------------------------------------
    public string SerializeSlots()
    {
        try
        {
            // save all cards informations
            StringBuilder seriBuilder = new StringBuilder();

            // cards deck
            for (int i = 0; i < m_slots.Length; ++i)
            {
                CardSlotModel slot = m_slots[i];
                if (slot != null)
                {
                    // A slot's position in the string is its slot index: DeserializeSlots assigns
                    // the i-th piece to slot i.
                    if (i > 0) seriBuilder.Append(SERIALIZATION_SLOT_SEPARATOR);
                    slot.Serialize(seriBuilder);
                }
            }

            return seriBuilder.ToString();
        }
        catch (Exception e)
        {
            Debug.LogError("Serializing CardManager Slots " + e.Message);
            return string.Empty;
        }
    }

    //------------------------------------------------------------------------------
    public string SerializeTiers()
    {
        try
        {
            StringBuilder sBuilder = new StringBuilder();

            // cards tiers list
            for (int i = 0; i < m_tierModels.Length; ++i)
            {
                // Every tier is written, locked or not, one piece per tier index in order.
                if (i > 0) sBuilder.Append(SERIALIZATION_TIER_SEPARATOR);
                m_tierModels[i].Serialize(sBuilder);
            }

            return sBuilder.ToString();
        }
        catch (Exception e)
        {

            Debug.LogError("Serializing CardManager Tiers" + e.Message);
            return string.Empty;
        }
    }

	//------------------------------------------------------------------------------
	public void DeserializeInfos(string sData)
	{
        try
        {
            // reset all cards
            ResetInfos();

            // The reset comes before this check, so null or empty data leaves every card reset.
            // The early return also skips the collection refresh below.
            if (string.IsNullOrEmpty(sData))
            {
                return;
            }

            // retreive all cards informations
            string[] aCardStrings = sData.Split(SERIALIZATION_CARD_SEPARATOR);
            for (int i = 0; i < aCardStrings.Length; ++i)
            {
                // create a card model from string
                CardModel serializedCard = new CardModel(aCardStrings[i]);
                // find it in cards tiers and fill it's information
                CardModel card = GetCardModel(serializedCard.nSerializedCardId);
                // An entry whose serialized id matches no current card is dropped silently.
                if (card != null)
                    card.SetupFromCardModel(serializedCard);
            }

            // refresh collection

            if (lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid())
                lwSingletonMonoBehaviour<GameSingleton>.instance.CardsDataRefreshed();
        }
        catch (Exception e)
        {
            // When this catch runs, cards set up before the exception keep their loaded values and
            // the rest stay reset; the raw data is logged.
            Debug.LogError("CardManager DeserializeInfo " + e.Message + "\n\nData-" + sData);
        }
	}

    //------------------------------------------------------------------------------
    public void DeserializeSlots(string sData)
    {
        try
        {
            // reset slots
            ResetSlots();

            // retreive all slot models
            string[] aSlotStrings = sData.Split(SERIALIZATION_SLOT_SEPARATOR);
            // Pieces beyond the slot count are ignored, and slots with no matching piece stay in
            // their reset state.
            for (int i = 0; i < aSlotStrings.Length && i < m_slots.Length; ++i)
            {
                m_slots[i].Deserialize(aSlotStrings[i]);
            }
        }
        catch (Exception e)
        {
            // A null sData makes Split throw inside the try, so the slots stay reset and the error
            // is logged.
            Debug.LogError("CardManager Slots " + e.Message + "\n\nData-" + sData);
        }
    }

    //------------------------------------------------------------------------------
    public void DeserializeTiers(string sData)
    {
        try
        {
            // retreive all tier models
            string[] aTierStrings = sData.Split(SERIALIZATION_TIER_SEPARATOR);
            // Tiers are not reset first, so tiers past the last piece in sData keep whatever state
            // they already had.
            for (int i = 0; i < aTierStrings.Length && i < m_tierModels.Length; ++i)
            {
                // Deserialize
                m_tierModels[i].Deserialize(aTierStrings[i]);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("CardManager Tiers " + e.Message + "\n\nData-" + sData);
        }
    }

	//------------------------------------------------------------------------------
	public CardModel GetCardFromString(string sId)
	{
		CardModel card = null;

        // id length is tier (2) + card (2)
        if (!string.IsNullOrEmpty(sId) && sId.Length == 4)
		{
            // retreive tier
			string sTier = sId.Substring(0, 2);
            // retreive card
			string sCard = sId.Substring(2);

			// An id is four digits: two for the 1-based tier and two for the 1-based card. "0203"
			// gives tier 2, card 3, which become indexes 1 and 2. "0003" fails the > 0 check and
			// returns null.
			int nTier = 0;
			int nCard = 0;

            // validate tier + card
			if(int.TryParse(sTier, out nTier) && int.TryParse(sCard, out nCard) && nTier > 0 && nCard > 0)
			{
                // Adjust indexes
				nTier--;
				// GetCardModel range-checks these indexes, so a well-formed id beyond the existing
				// tiers or cards still yields null.
				nCard--;

                // find card
				card = GetCardModel(nTier, nCard);
			}
		}

        return card;
	}

    //------------------------------------------------------------------------------
    public void AddDefaultCards()
    {
        GameSingleton gameInst = lwSingletonMonoBehaviour<GameSingleton>.instance;

        // Runs only when the tutorial is off and tier 0 has no unlocked card, so calling it again
        // after the first grant does nothing.
        if (gameInst.tutoManager.bTutoOn == false && GetTierCardsUnlockedCount(0) == 0)
        {
            // Give some initial cards (non tuto)
            AddCardOccurrence(0, 1);
            AddCardOccurrence(1, 1);
            AddCardOccurrence(3, 1);
            AddCardOccurrence(4, 1);
            AddCardOccurrence(6, 1);

            // Each grant above goes through AddCardOccurrence, so new-card bits and callbacks fire
            // before this save.
            gameInst.Save(GameSave.Context.AddDefaultCards);
        }
    }

    //------------------------------------------------------------------------------
    private void OnInventoryItemValueChanged(GameInventory.ItemType eType, int nIndex, int nValue, int nOldValue, bool bAdd)
    {
        // Only increases are handled; removals and changes that do not raise the value are
        // ignored.
        if (bAdd == false || nValue <= nOldValue)
            return;

        switch (eType)
        {
            case GameInventory.ItemType.DeckSlot:
                // An index past the slot array is ignored.
                if (nIndex < m_slots.Length)
                {
                    m_slots[nIndex].bLocked = false;

                    // After unlocking, the network update is sent with the slot index, false and
                    // NO_CARD_ID as the slot's card id.
                    lwSingletonMonoBehaviour<GameSingleton>.instance.network.CardSlotUpdate(nIndex, false, CardManager.NO_CARD_ID);
                }
                break;
        }
    }
}

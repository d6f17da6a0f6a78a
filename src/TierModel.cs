/*
 * Holds one tier: it creates a CardModel for each card asset in the TierAsset, passing its own
 * tier index and each card's position. The scoring and currency getters forward to the asset for a
 * given card quality. Locked state is read from the player's inventory. Two tier-wide flags are
 * saved as a comma-separated pair.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TierModel
{
    /// <summary>
    /// Separates the two flags in Serialize and Deserialize.
    /// </summary>
    private const char SERIALIZATION_ATTRIBUTE_SEPARATOR = ',';
    private TierAsset m_tierAsset;
    private CardModel[] m_cards;
    private int m_nTierIndex;

    private bool m_bAllCardsUnlocked;
    private bool m_bAllCardsReachedMax;

    
    public string sNameLocalizationKey { get { return m_tierAsset.sNameLocalizationKey; } }
    public CardModel[] cards { get { return m_cards; } }
    public int nTierIndex { get { return m_nTierIndex; } }

    public TierModel(TierAsset asset, int nTierIndex)
    {
        m_tierAsset = asset;
        m_nTierIndex = nTierIndex;
        // The card array length is fixed by the asset's card count at construction.
        m_cards = new CardModel[m_tierAsset.nCardsCount];

        for (int nCard = 0; nCard < m_cards.Length; nCard++)
        {
            CardAsset cardAsset = m_tierAsset.GetCard(nCard);
            m_cards[nCard] = new CardModel(cardAsset, nTierIndex, nCard);
        }
    }

    /// <summary>
    /// Resets each card's progress; the two tier flags are left unchanged.
    /// </summary>
    public void Reset()
    {
        for (int nCard = 0; nCard < m_cards.Length; nCard++)
        {
            m_cards[nCard].Reset();
        }
    }

    public bool IsLocked()
    {
        // Tier card items are looked up at tier index + 1, so tier 0 reads item 1; the tier is
        // locked while that value is zero or less.
        return (lwSingletonMonoBehaviour<GameSingleton>.instance.inventory.GetItemValue(GameInventory.ItemType.TierCard, m_nTierIndex + 1) <= 0);
    }
    public int GetVirtualCurrencyPowerUp(CardAsset.Quality eCardQuality)
    {
        return m_tierAsset.GetVirtualCurrencyPowerUp(eCardQuality);
    }
    public int GetVirtualCurrencyLevelWin(CardAsset.Quality eCardQuality)
    {
        return m_tierAsset.GetVirtualCurrencyLevelWin(eCardQuality);
    }

    public int GetScoreAllowedErrors(CardAsset.Quality eCardQuality)
    {
        return m_tierAsset.GetScoreAllowedErrors(eCardQuality);
    }
    public int GetScorePrefilledErrorMalus(CardAsset.Quality eCardQuality)
    {
        return m_tierAsset.GetScorePrefilledErrorMalus(eCardQuality);
    }
    public int GetScoreErrorPenaltyPoints(CardAsset.Quality eCardQuality)
    {
        return m_tierAsset.GetScoreErrorPenaltyPoints(eCardQuality);
    }
    public int GetScoreLineEndPoints(CardAsset.Quality eCardQuality)
    {
        return m_tierAsset.GetScoreLineEndPoints(eCardQuality);
    }
    public int GetScoreColorEndPoints(CardAsset.Quality eCardQuality)
    {
        return m_tierAsset.GetScoreColorEndPoints(eCardQuality);
    }
    
    /// <summary>
    /// Writes "1" or "0" for each flag, for example "1,0" when all cards are unlocked but not all
    /// are at max.
    /// </summary>
    public void Serialize(System.Text.StringBuilder sbData)
    {
        sbData.Append(m_bAllCardsUnlocked ? "1" : "0");
        sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
        sbData.Append(m_bAllCardsReachedMax ? "1" : "0");
    }
    public void Deserialize(string sData)
    {
        // Null or empty data keeps the current flags.
        if (string.IsNullOrEmpty(sData))
            return;

        string[] saDataAttributes = sData.Split(SERIALIZATION_ATTRIBUTE_SEPARATOR);
        if (saDataAttributes.Length >= 2)
        {
            // Any text other than "0" counts as true, so "1,x" sets both flags. With fewer than
            // two fields neither flag changes.
            m_bAllCardsUnlocked = saDataAttributes[0] != "0";
            m_bAllCardsReachedMax = saDataAttributes[1] != "0";
        }
    }
}

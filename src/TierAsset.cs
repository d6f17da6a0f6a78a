/*
 * Describes one tier: a localized name key, its list of cards, and integer tables keyed by
 * CardAsset.Quality for currency rewards and scoring values. Each getter indexes one of these
 * tables with a card quality, so a caller holding a card's quality reads the matching reward or
 * score parameter from this tier.
 */
using System;
using UnityEngine;


[CreateAssetMenu(fileName="new Tier", menuName="Selrenia/Tier/Tier")]
public class TierAsset : ScriptableObject
{
    [SerializeField] private string     m_sNameLocalizedKey;
	[SerializeField] private CardAsset[] m_cards;

    //////////////
    // Gameplay rewards & values
    [Serializable]
    private class IntValuePerRarity : lwEnumArray<CardAsset.Quality, int> { }
    [Serializable]
    private class IntArrayPerRarity : lwEnumArray<CardAsset.Quality, IntArray> { }

    /// <summary>
    /// Each table holds one integer per CardAsset.Quality value: two currency rewards, then five
    /// scoring values read by the GetScore methods.
    /// </summary>
    [SerializeField] private IntValuePerRarity m_virtualCurrencyLevelWinValues;
    [SerializeField] private IntValuePerRarity m_virtualCurrencyPowerUpValues;
    [SerializeField] private IntValuePerRarity m_scoreAllowedErrorsValues;
    [SerializeField] private IntValuePerRarity m_scorePrefilledErrorMalusValues;
    [SerializeField] private IntValuePerRarity m_scoreErrorPenaltyPointsValues;
    [SerializeField] private IntValuePerRarity m_scoreLineEndPointsValues;
    [SerializeField] private IntValuePerRarity m_scoreColorEndPointsValues;

    //////////////////////////////////////////////////////////////////////////
    public string sNameLocalizationKey
	{
		get{ return m_sNameLocalizedKey; }
	}

	public int nCardsCount
	{
		// A null card array counts as zero cards, so iteration up to nCardsCount is safe on an
		// empty tier.
		get{ return m_cards == null ? 0 : m_cards.Length; }
	}

	public CardAsset GetCard( int nIndex )
	{
		// Valid indices run from 0 to nCardsCount - 1, and only the array's own range check
		// applies.
		return m_cards[nIndex];
	}

    //////////////////////////////////////////////////////////////////////////
    /// Virtual currency rewards
    public int GetVirtualCurrencyPowerUp(CardAsset.Quality eCardQuality )
    {
        // Currency granted for a power-up, looked up by the card's quality.
        return m_virtualCurrencyPowerUpValues[eCardQuality];
    }
    public int GetVirtualCurrencyLevelWin(CardAsset.Quality eCardQuality )
    {
        // Currency granted for winning a level, looked up by the card's quality.
        return m_virtualCurrencyLevelWinValues[eCardQuality];
    }

    public int GetScoreAllowedErrors( CardAsset.Quality eCardQuality )
    {
        // The scoring getters below each read a separate per-quality table, so changing one
        // quality's value leaves the others untouched.
        return m_scoreAllowedErrorsValues[eCardQuality];
    }
    public int GetScorePrefilledErrorMalus( CardAsset.Quality eCardQuality )
    {
        return m_scorePrefilledErrorMalusValues[eCardQuality];
    }
    public int GetScoreErrorPenaltyPoints( CardAsset.Quality eCardQuality )
    {
        return m_scoreErrorPenaltyPointsValues[eCardQuality];
    }
    public int GetScoreLineEndPoints( CardAsset.Quality eCardQuality )
    {
        return m_scoreLineEndPointsValues[eCardQuality];
    }
    public int GetScoreColorEndPoints( CardAsset.Quality eCardQuality )
    {
        return m_scoreColorEndPointsValues[eCardQuality];
    }
}

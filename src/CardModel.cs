/*
 * Wraps one CardAsset together with the player's progress on it: level, occurrence count, new
 * flag, shuffle counter, level stats and last won grid index. Most members forward to the asset,
 * and the GetCurrent methods add an optional offset to the current level first, so an offset of 1
 * reads the values of the next level. AddOccurrences adds occurrences and LevelUp spends them, and
 * each fires its callback when one is set. Progress round-trips through an underscore-separated
 * string. A card built from that string holds no asset, but its progress fields and
 * nSerializedCardId can be copied onto an asset-backed card with SetupFromCardModel.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class CardModel : System.IComparable
{
    /// <summary>
    /// Callback type for m_onLevelUpCbk, invoked at the end of LevelUp.
    /// </summary>
    public delegate void OnLevelUp();

    /// <summary>
    /// Callback type for m_onOccurrencesChangedCbk, invoked on every AddOccurrences call, including
    /// the negative one made by LevelUp.
    /// </summary>
    public delegate void OnOccurrencesChanged();

    /// <summary>
    /// Deserialize splits on this character, so no serialized value may contain it. In particular,
    /// LevelStatsData.Serialize must not write '_', or every later attribute would shift position.
    /// </summary>
    private const char SERIALIZATION_ATTRIBUTE_SEPARATOR = '_';

    public OnLevelUp onLevelUp { get { return m_onLevelUpCbk; } set { m_onLevelUpCbk = value; } }
    public OnOccurrencesChanged onOccurrencesChanged { get { return m_onOccurrencesChangedCbk; } set { m_onOccurrencesChangedCbk = value; } }

    public string cardAssetName { get { return m_cardAsset.GetName(); } }
    public int nGameBrickCount { get { return m_cardAsset.nGameBrickCount; } }
    public CardAsset.GameBrickData[] gameBricks { get { return m_cardAsset.gameBricks; } }
    public CardAsset.Quality eQuality { get { return m_cardAsset.eQuality; } }
    /// <summary>
    /// True only when the level equals nMaxLevel exactly.
    /// </summary>
    public bool bHasReachedMaxLevel { get { return m_nLevel == m_cardAsset.nMaxLevel; } }
    /// <summary>
    /// A card counts as unlocked once it has any occurrence, even at level 0, or once its level is
    /// above 0.
    /// </summary>
    public bool bIsLocked { get { return (m_nLevel == 0) && (m_nOccurrenceCount == 0); } }
    public string sNameLocalizedKey { get { return m_cardAsset.sNameLocalizedKey; } }
    /// <summary>
    /// Packs the asset's minimum and maximum difficulty into one Vec2i.
    /// </summary>
    public Vec2i v2Difficulty { get { return new Vec2i(m_cardAsset.nDifficultyMin, m_cardAsset.nDifficultyMax); } }
    public Vec2i v2GridSize { get { return m_cardAsset.v2GridSize; } }
    public string sGridSize { get { return m_cardAsset.sGridSize; } }
    public CardAsset.GridAngle eGridAngle { get { return m_cardAsset.eGridAngle; } }
    public int nMaxLevel { get { return m_cardAsset.nMaxLevel; } }
    public int nBasePoints { get { return m_cardAsset.nBasePoints; } }
    public int nGridCollectionIdx { get { return m_cardAsset.nCollectionIdx; } }

    /// <summary>
    /// Id read from serialized data. Only Deserialize sets it, and Reset does not clear it. GetId
    /// reads the id from the asset instead.
    /// </summary>
    public uint nSerializedCardId { get { return m_nCardId; } }

    public int nLevel { get { return m_nLevel; } set { m_nLevel = value; } }
    public int nOccurrencesCount { get { return m_nOccurrenceCount; } }
    public bool bNew { get { return m_bNew; } set { m_bNew = value; } }
    public int nShuffleCounter { get { return m_nShuffleCounter; } set { m_nShuffleCounter = value; } }
    public LevelStatsData levelStats { get { return m_levelStats; } }
    public int nLastWonGridIndex { get { return m_nLastWonGridIndex; } set { m_nLastWonGridIndex = value; } }

    public int nTierIndex { get { return m_nTierIndex; } }
    public int nCardIndex { get { return m_nCardIndex; } }

    public string sDifficultyTextId { get { return GameParams.localizationKeys.GetCardDifficultyLocalizedKey(m_cardAsset.nDifficultyDisplay); } }
    public CardAsset.DifficultyDisplay eDifficultyDisplayed { get { return m_cardAsset.nDifficultyDisplay; } }
    /// <summary>
    /// Groups the difficulty display values into three bands: Novice to Specialist is 0, Expert to
    /// Grandmaster is 1, Virtuoso and Genious are 2. Any other value falls to default and gives 0.
    /// </summary>
    public int nDifficultyDisplayIndex
    {
        get
        {
            switch (m_cardAsset.nDifficultyDisplay)
            {
                case CardAsset.DifficultyDisplay.Novice:
                case CardAsset.DifficultyDisplay.Adept:
                case CardAsset.DifficultyDisplay.Specialist:
                default:
                    return 0;
                case CardAsset.DifficultyDisplay.Expert:
                case CardAsset.DifficultyDisplay.Master:
                case CardAsset.DifficultyDisplay.Grandmaster:
                    return 1;
                case CardAsset.DifficultyDisplay.Virtuoso:
                case CardAsset.DifficultyDisplay.Genious:
                    return 2;
            }
        }
    }


    /// <summary>
    /// Reset runs before the indexes are stored, so a new card starts at level 0 with no
    /// occurrences, marked new, and m_nLastWonGridIndex at -1.
    /// </summary>
    public CardModel(CardAsset cardAsset, int nTierIndex, int nCardIndex)
    {
        m_cardAsset = cardAsset;
        Reset();

        m_nTierIndex = nTierIndex;
        m_nCardIndex = nCardIndex;
    }

    /// <summary>
    /// Deserialize calls Reset, which builds the level stats; m_cardAsset stays null and both
    /// indexes stay 0.
    /// </summary>
    public CardModel(string sData)
    {
        Deserialize(sData);
    }

    /// <summary>
    /// Builds a fresh card on the same asset and indexes. Because the constructor calls Reset, the
    /// clone carries no level, occurrences, stats or callbacks from this card.
    /// </summary>
    public CardModel Clone()
    {
        return new CardModel(m_cardAsset, m_nTierIndex, m_nCardIndex);
    }

    // Compare two cards
    public int CompareTo(System.Object obj)
    {
        // Returning 1 ranks any card after null, so nulls sort first; a non-card object is ranked
        // the same way below.
        if (obj == null)
            return 1;

        CardModel otherCard = obj as CardModel;

        if (otherCard != null)
        {
            // Compare the card quality
            int comp = (int)m_cardAsset.eQuality - (int)otherCard.eQuality;

            // Lower quality values sort first. On a tie the name keys break it, for example key
            // "A" against "B" gives a negative result and "A" comes first.
            if (comp == 0)
            {
                // Alphabetic sorting of name key if card quality is equal
                comp = m_cardAsset.sNameLocalizedKey.CompareTo(otherCard.sNameLocalizedKey);
            }
            return comp;
        }
        else
            return 1;   // We compare with something that is not a card...
    }

    /// <summary>
    /// Every GetCurrent method reads the asset at m_nLevel + nOffset. For example, at level 2 with
    /// nOffset 1 this returns the cards required for level 3.
    /// </summary>
    public int GetCurrentCardsRequired(int nOffset = 0)
    {
        return m_cardAsset.GetLevelCardsRequired(m_nLevel + nOffset);
    }

    public int GetCurrentVirtualCost(int nOffset = 0)
    {
        return m_cardAsset.GetLevelVirtualCost(m_nLevel + nOffset);
    }
    public int GetCurrentPlayerXPGain(int nOffset = 0)
    {
        return m_cardAsset.GetLevelPlayerXPGain(m_nLevel + nOffset);
    }
    public float GetCurrentScoreGoalFactor(LevelGoals.Kind scoreGoalKind, int nOffset = 0)
    {
        return m_cardAsset.GetLevelScoreGoalFactor(m_nLevel + nOffset, scoreGoalKind);
    }
    public float[] GetCurrentRewardPercents(int nOffset = 0)
    {
        return m_cardAsset.GetLevelRewardPercents(m_nLevel + nOffset);
    }
    /// <summary>
    /// Takes the asset's per-level reward array and picks the entries whose indexes are the Chest
    /// enum values Starter, Common, Rare, Epic and Legendary, in that order. The result always has
    /// five entries.
    /// </summary>
    public List<float> GetCurrentChestRewardPercents(int nOffset = 0)
    {
        float[] fRewardPercents = GetCurrentRewardPercents(nOffset);

        GameInventory.Chest[] chestIndexes = new GameInventory.Chest[] {
            GameInventory.Chest.Starter,
            GameInventory.Chest.Common,
            GameInventory.Chest.Rare,
            GameInventory.Chest.Epic,
            GameInventory.Chest.Legendary,
        };

        List<float> chestPercents = new List<float>();
        for (int nChestPercent = 0; nChestPercent < chestIndexes.Length; nChestPercent++)
        {
            chestPercents.Add(fRewardPercents[(int)chestIndexes[nChestPercent]]);
        }
        return chestPercents;
    }
    /// <summary>
    /// Same lookup as GetCurrentChestRewardPercents, but for the three bag chest slots, so the list
    /// always has three entries.
    /// </summary>
    public List<float> GetCurrentBagRewardPercents(int nOffset = 0)
    {
        float[] fRewardPercents = GetCurrentRewardPercents(nOffset);

        GameInventory.Chest[] bagIndexes = new GameInventory.Chest[] {
            GameInventory.Chest.Bag,
            GameInventory.Chest.Bag2,
            GameInventory.Chest.Bag3,
        };

        List<float> chestPercents = new List<float>();
        for (int nChestPercent = 0; nChestPercent < bagIndexes.Length; nChestPercent++)
        {
            chestPercents.Add(fRewardPercents[(int)bagIndexes[nChestPercent]]);
        }
        return chestPercents;
    }
    public int GetCurrentPowerPace(int nOffset = 0)
    {
        return m_cardAsset.GetLevelPowerPace(m_nLevel + nOffset);
    }
    /// <summary>
    /// Unlike the GetCurrent methods, the GetLevel methods take an absolute level and ignore
    /// m_nLevel.
    /// </summary>
    public int GetLevelPowerPace(int nLevel)
    {
        return m_cardAsset.GetLevelPowerPace(nLevel);
    }
    public int GetCurrentCellPoints(int nOffset = 0)
    {
        return m_cardAsset.GetLevelCellPoints(m_nLevel + nOffset);
    }
    public int[] GetCurrentScorePointsCellPoints(int nOffset = 0)
    {
        return m_cardAsset.GetLevelScorePointsCellPoints(m_nLevel + nOffset);
    }
    public int[] GetLevelScorePointsCellPoints(int nLevel)
    {
        return m_cardAsset.GetLevelScorePointsCellPoints(nLevel);
    }
    public float GetCurrentBonusDuration(int nOffset = 0)
    {
        return m_cardAsset.GetLevelBonusDuration(m_nLevel + nOffset);
    }
    public int GetCurrentPowerCount(int nOffset = 0)
    {
        return m_cardAsset.GetLevelPowerCount(m_nLevel + nOffset);
    }
    public int GetLevelPowerCount(int nLevel)
    {
        return m_cardAsset.GetLevelPowerCount(nLevel);
    }
    public GameEnums.Power GetCurrentPowerType(int nPowerIndex, int nOffset = 0)
    {
        return m_cardAsset.GetLevelPowerType(m_nLevel + nOffset, nPowerIndex);
    }
    public GameEnums.Power GetLevelPowerType(int nLevel, int nPowerIndex)
    {
        return m_cardAsset.GetLevelPowerType(nLevel, nPowerIndex);
    }
    public PowerUpParameters GetCurrentPowerParameters(int nPowerIndex, int nOffset = 0)
    {
        return m_cardAsset.GetPowerParameters(m_nLevel + nOffset, nPowerIndex);
    }

    public T GetCurrentPowerParameters<T>(int nPowerIndex, int nOffset = 0) where T : PowerUpParameters
    {
        return m_cardAsset.GetPowerParameters(m_nLevel + nOffset, nPowerIndex) as T;
    }
    public T GetLevelPowerParameters<T>(int nLevel, int nPowerIndex) where T : PowerUpParameters
    {
        return m_cardAsset.GetPowerParameters(nLevel, nPowerIndex) as T;
    }

    /// <summary>
    /// Name of the lwAssetHolder array whose elements are indexed by GameEnums.Power values.
    /// </summary>
    private static readonly string ms_assetPowerButtonContentArrayName = "PowerUpButtonContent";
    /// <summary>
    /// Returns null in three cases: the power index is at or past the current power count, the
    /// power's enum value is past the asset array length, or the array element is null. The icon
    /// comes from the current level with no offset, and it is set on the first Image in the
    /// prefab's children, inactive ones included.
    /// </summary>
    public GameObject InstantiatePowerButtonContent(int nPowerIndex)
    {
        if (nPowerIndex >= GetCurrentPowerCount(0))
        {
            return null;
        }

        GameEnums.Power ePower = GetCurrentPowerType(nPowerIndex);
        GameObject prefab = (int)ePower < lwAssetHolder.GetAssetArrayCount(ms_assetPowerButtonContentArrayName, false) ? lwAssetHolder.GetArrayAssetElement<GameObject>(ms_assetPowerButtonContentArrayName, (int)ePower) : null;
        GameObject content = prefab == null ? null : Object.Instantiate<GameObject>(prefab);

        if (content != null)
        {
            Image icon = content.GetComponentInChildren<Image>(true);
            icon.sprite = m_cardAsset.GetSpritePowerIcon(m_nLevel, nPowerIndex, false);
        }

        return content;
    }

    /// <summary>
    /// Always reads the icon at the current level; there is no offset parameter.
    /// </summary>
    public Sprite GetCurrentPowerIcon(int nPowerIndex, bool bOff = false)
    {
        return m_cardAsset.GetSpritePowerIcon(m_nLevel, nPowerIndex, bOff);
    }

    public string GetCurrentPowerTooltip(int nIndex, int nOffset = 0)
    {
        return m_cardAsset.GetPowerTooltip(m_nLevel + nOffset, nIndex);
    }

    public bool HasCurrentPower(GameEnums.Power ePower, int nOffset = 0)
    {
        return m_cardAsset.HasPower(m_nLevel + nOffset, ePower);
    }

    public bool IsCurrentPowerRevealRandom(int nOffset = 0)
    {
        return m_cardAsset.IsPowerRevealRandom(m_nLevel + nOffset);
    }

    public bool HasGridBrick(GameEnums.GridBrick eBrick)
    {
        return m_cardAsset.HasGridBrick(eBrick);
    }

    public lwEnumFlag<GameEnums.GridBrick> GetGridBrickFlags()
    {
        return m_cardAsset.GetGridBrickFlags();
    }

    public string GetGridBrickParams(GameEnums.GridBrick eBrick)
    {
        return m_cardAsset.GetGridBrickParams(eBrick);
    }

    /// <summary>
    /// Only Timed and Turning bricks add an option; every other brick type is skipped. A fresh
    /// dictionary is created on each call.
    /// </summary>
    public void FillOptions(out Level.OptionDataDictionary options)
    {
        options = new Level.OptionDataDictionary();
        for (int nIndex = 0; nIndex < nGameBrickCount; ++nIndex)
        {
            GameEnums.GridBrick eGridBrick = gameBricks[nIndex].eType;
            switch (eGridBrick)
            {
                case GameEnums.GridBrick.Timed:
                    {
                        options.AddData(Level.Options.Timed);
                        break;
                    }
                case GameEnums.GridBrick.Turning:
                    {
                        options.AddData(Level.Options.Turning);
                        break;
                    }
            }
        }
    }
    // Returns true if the card had no occurrence before
    public bool AddOccurrences(int nAddValue = 1)
    {
        // The wasLocked result is taken before the change, so a call with a negative value that
        // empties the count still returns false.
        bool bWasLocked = (m_nOccurrenceCount == 0);
        // nAddValue may be negative; LevelUp uses this to spend occurrences.
        m_nOccurrenceCount += nAddValue;
        if (m_onOccurrencesChangedCbk != null)
        {
            m_onOccurrencesChangedCbk();
        }
        return bWasLocked;
    }

    /// <summary>
    /// Jumps straight to max level and clears occurrences without firing either callback.
    /// </summary>
    public void LevelUpToMax()
    {
        m_nLevel = m_cardAsset.nMaxLevel;
        m_nOccurrenceCount = 0;
    }

    /// <summary>
    /// Passing false skips the currency check, so only the occurrence requirement is tested.
    /// </summary>
    public bool CanLevelUp(bool bTakeCareOfCurrency = true)
    {
        return HasEnoughOccurrencesToLevelUp() && (!bTakeCareOfCurrency || HasEnoughCurrencyToLevelUp());
    } 
    public bool HasEnoughOccurrencesToLevelUp()
    {
        // Compares against the requirement of the next level. For example, at level 2 the count
        // must reach the cards required for level 3.
        return (m_nLevel < m_cardAsset.nMaxLevel) && (m_nOccurrenceCount >= GetCurrentCardsRequired(1));
    }
    public bool HasEnoughCurrencyToLevelUp()
    {
        // Reads the player's virtual currency from the GameSingleton inventory and checks it
        // against the next level's virtual cost.
        return (m_nLevel < m_cardAsset.nMaxLevel) && (lwSingletonMonoBehaviour<GameSingleton>.instance.inventory.GetItemValue(GameInventory.ItemType.Currency, (int)GameInventory.Currency.Virtual) >= GetCurrentVirtualCost(1));
    }
    /// <summary>
    /// A positive result is the amount still missing. For example, a cost of 500 with 320 held
    /// gives 180; zero or less means the player can afford it.
    /// </summary>
    public int GetCurrencyToLevelUpDelta()
    {
        return (GetCurrentVirtualCost(1) - lwSingletonMonoBehaviour<GameSingleton>.instance.inventory.GetItemValue(GameInventory.ItemType.Currency, (int)GameInventory.Currency.Virtual));
    }

    /// <summary>
    /// Nothing here checks CanLevelUp, and no currency is deducted. The level is raised first, so
    /// GetCurrentCardsRequired(0) reads the new level's requirement, the same value
    /// HasEnoughOccurrencesToLevelUp checked. For example, level 2 with 10 occurrences and a
    /// level-3 requirement of 4 ends at level 3 with 6 occurrences. The occurrences callback fires
    /// before the level-up callback.
    /// </summary>
    public void LevelUp(bool bTakeCareOfCurrency = true)
    {
        m_nLevel++;
        AddOccurrences(-GetCurrentCardsRequired(0));
        if (m_onLevelUpCbk != null)
        {
            m_onLevelUpCbk();
        }
    }

    /// <summary>
    /// Clears only progress. The asset, m_nCardId, the tier and card indexes and the callbacks are
    /// kept. m_nLastWonGridIndex uses -1 for no won grid.
    /// </summary>
    public void Reset()
    {
        m_nLevel = 0;
        m_nOccurrenceCount = 0;
        m_bNew = true;
        m_nShuffleCounter = 0;
        m_levelStats = new LevelStatsData();
        m_nLastWonGridIndex = -1;
    }

    /// <summary>
    /// Reads the id from the asset, so it needs an asset-backed card; nSerializedCardId holds the
    /// parsed id.
    /// </summary>
    public uint GetId()
    {
        return m_cardAsset.nId;
    }

    public string GetDimensionsAsString()
    {
        return m_cardAsset.sGridSize;
    }

    /// <summary>
    /// Copies progress only; the asset, indexes and callbacks of this card stay as they are.
    /// </summary>
    public void SetupFromCardModel(CardModel cardModel)
    {
        m_nLevel = cardModel.nLevel;
        m_nOccurrenceCount = cardModel.nOccurrencesCount;
        m_bNew = cardModel.bNew;
        m_nShuffleCounter = cardModel.nShuffleCounter;
        m_levelStats = cardModel.levelStats;
        m_nLastWonGridIndex = cardModel.nLastWonGridIndex;
    }

    /// <summary>
    /// Writes id_level_occurrences_newflag_shuffle_stats_lastwon. The new flag is written as '1' or
    /// '0', and the stats text is whatever LevelStatsData writes.
    /// </summary>
    public void Serialize(System.Text.StringBuilder sb)
    {
        sb.Append(GetId().ToString());          // Card Id
        sb.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
        sb.Append(m_nLevel.ToString());         // Card Level
        sb.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
        sb.Append(m_nOccurrenceCount.ToString());   // Card Occurrences
        sb.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
        sb.Append(m_bNew ? '1' : '0');             // New flag
        sb.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
        sb.Append(m_nShuffleCounter.ToString());
        sb.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
        m_levelStats.Serialize(sb);
        sb.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
        sb.Append(m_nLastWonGridIndex.ToString());
    }

    public string Serialize()
    {
        StringBuilder sb = new System.Text.StringBuilder();
        Serialize(sb);
        return sb.ToString();
    }

    // Deserialize what has been serialized by Serialize(StringBuilder sb)
    public void Deserialize(string sData)
    {
        // Reset runs first, so short or unreadable data leaves the card with default progress.
        Reset();

        string[] attributes = sData.Split(SERIALIZATION_ATTRIBUTE_SEPARATOR);
        // With fewer than six fields nothing is read, and m_nCardId keeps its previous value.
        if (attributes.Length >= 6)
        {
            // Each field falls back to a default when it fails to parse: 0 for most, and -1 for
            // the last won grid index.
            m_nCardId = lwParseTools.ParseUIntSafe(attributes[0], 0u);
            m_nLevel = lwParseTools.ParseIntSafe(attributes[1], 0);
            m_nOccurrenceCount = lwParseTools.ParseIntSafe(attributes[2], 0);
            // Any non-zero number counts as new, not only 1.
            m_bNew = lwParseTools.ParseIntSafe(attributes[3], 0) != 0;
            m_nShuffleCounter = lwParseTools.ParseIntSafe(attributes[4], 0);
            m_levelStats.Deserialize(attributes[5]);
            // The seventh field is optional; without it the last won grid index stays at the -1
            // set by Reset.
            if (attributes.Length >= 7)
            {
                m_nLastWonGridIndex = lwParseTools.ParseIntSafe(attributes[6], -1);
            }
        }
    }

    /// <summary>
    /// Null on cards built from a string.
    /// </summary>
    private CardAsset m_cardAsset;
    private uint m_nCardId;
    private int m_nLevel;
    private int m_nOccurrenceCount;
    private bool m_bNew;
    private int m_nShuffleCounter;
    private LevelStatsData m_levelStats;
    private int m_nLastWonGridIndex;
    private OnLevelUp m_onLevelUpCbk;
    private OnOccurrencesChanged m_onOccurrencesChangedCbk;
    private int m_nTierIndex;
    private int m_nCardIndex;
}

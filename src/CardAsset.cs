/*
 * Describes a collectible card: its id, quality, grid dimensions and angle, difficulty range, the
 * grid bricks it places, and per-level progression data. Level 0 is the base level: its points per
 * cell give nBasePoints, and the cards, cost and XP queries treat it as free. Each power entry
 * stores a type and a parameter string. GetPowerParameters builds a fresh parameter object from
 * these on every call, and the icon, reveal and tooltip helpers all go through it. Power icons and
 * the collection index are fetched from named asset arrays through lwAssetHolder.
 */
using System;
using UnityEngine;
using System.Runtime.CompilerServices;

[CreateAssetMenu(fileName = "new Card", menuName = "Selrenia/Tier/Card")]
public class CardAsset : ScriptableObject 
{
	#region Enums
	public enum Quality
	{
		Common,
		Rare,
		Epic,
		Legendary,
	}

	public enum DifficultyDisplay
	{
		Novice,
		Adept,
		Specialist,
		Expert,
		Master,
		Grandmaster,
		Virtuoso,
		Genious,
	}

	public enum GridAngle
	{
		Angle0,
		Angle90,
		Angle180,
		Angle270,
	}
	#endregion

	#region Accessors
	public UInt32					nId					{ get { return m_nId; } }
	public CardAsset.Quality		eQuality			{ get { return m_eQuality; } }
	public Vec2i					v2GridSize			{ get { return new Vec2i(m_nGridWidth, m_nGridHeight); } }
	public String 					sGridSize			{ get { return m_nGridWidth + "x" + m_nGridHeight; } }
	public Int32					nGridWidth			{ get { return m_nGridWidth; } }
	public Int32					nGridHeight			{ get { return m_nGridHeight; } }
	public CardAsset.GridAngle		eGridAngle			{ get { return m_eGridAngle; } }
	public Int32					nDifficultyMin		{ get { return m_nDifficultyMin; } }
	public Int32					nDifficultyMax		{ get { return m_nDifficultyMax; } }
	public CardAsset.DifficultyDisplay nDifficultyDisplay { get { return m_nDifficultyDisplay; } }
	public Int32					nGameBrickCount		{ get { return m_gameBricks.Length; } }
	public GameBrickData[]			gameBricks			{ get { return m_gameBricks; } }
	/// <summary>
	/// This is the last valid index of the levels array, so a card with 4 level entries has max
	/// level 3.
	/// </summary>
	public Int32					nMaxLevel			{ get { return m_levelsData.Length - 1; } }
	public Int32					nBasePoints			{ get { return m_levelsData [0].nPointsPerCell; } }
	public String					sNameLocalizedKey	{ get { return m_sNameLocalizedKey; } }
	public string					sDescriptionLocalizedKey { get { return m_sDescriptionLocalizedKey; } }
	/// <summary>
	/// Looked up through lwAssetHolder on every access, using the collection name against the array
	/// named by ASSET_ARRAY_COLLECTION; the result is not cached.
	/// </summary>
	public Int32					nCollectionIdx		{ get { return lwAssetHolder.GetAssetArrayElementIndex(ASSET_ARRAY_COLLECTION, m_sCollectionName); } }
	#endregion
    #region Public methods
	//--------------------------------------------------------------------------------------------------
	/// <summary>
	/// The name of the card, equals the name of the asset without the "Card_" prefix.
	/// </summary>
	/// <returns>The card displayed name.</returns>
	public String GetName()
	{
		// String.Replace removes every occurrence of "Card_", not only a leading one.
		return name.Replace("Card_", String.Empty);
	}

	//--------------------------------------------------------------------------------------------------
	public Sprite GetSpritePowerIcon(Int32 nLevel, Int32 nPowerIndex, Boolean bOff = false)
	{
		// Returns null when there is no level data, the level or power index is past the end, or
		// the level has no power array.
		if (m_levelsData == null || nLevel >= m_levelsData.Length || m_levelsData[nLevel].powers == null 
			|| nPowerIndex < 0 || nPowerIndex >= m_levelsData[nLevel].powers.Length)
		{
			return null;
		}
				
		GameEnums.Power ePower = m_levelsData[nLevel].powers[nPowerIndex].eType;
		Boolean bIsReveal = ePower == GameEnums.Power.Reveal;
		// Reveal powers use icon arrays 2 (on) and 3 (off); other powers use 0 and 1, and bOff
		// adds one. For example, a non-reveal power with bOff set reads array 1.
		int nIconID = bIsReveal == true ? 2 : 0;
		
		if (bOff)
			++nIconID;

		SpriteArray arrSprites = lwAssetHolder.GetArrayAssetElement<SpriteArray>(ASSET_ARRAY_NAME_ICONS, nIconID);
		
		// Inside the chosen array, reveal icons are indexed by the reveal direction from the
		// deserialized parameters, and other powers by their enum value.
		int nIndexOfIcon = bIsReveal == true ? (Int32)((PowerUpRevealParameters)GetPowerParameters(nLevel, nPowerIndex)).eDirection : (Int32)ePower;
		return arrSprites[nIndexOfIcon];
	}

	//--------------------------------------------------------------------------------------------------
	public Int32 GetLevelCardsRequired(Int32 nLevel)
	{
		// Level 0 needs no cards. A level past the last entry returns Int32.MaxValue as a
		// requirement that no smaller count meets.
		if(nLevel == 0)
			return 0;

		if(nLevel < m_levelsData.Length)
		{
			return m_levelsData[nLevel].nCardsRequired;
		}
		else
		{
			return Int32.MaxValue;
		}
	}

	//--------------------------------------------------------------------------------------------------
	public Int32 GetLevelVirtualCost(Int32 nLevel)
	{
		// Same pattern as the card requirement: level 0 is free and levels past the end cost
		// Int32.MaxValue.
		if(nLevel == 0)
			return 0;

		if(nLevel < m_levelsData.Length)
		{
			return m_levelsData[nLevel].nVirtualCost;
		}
		else
		{
			return Int32.MaxValue;
		}
	}

	//--------------------------------------------------------------------------------------------------
	public Int32 GetLevelPlayerXPGain(Int32 nLevel)
	{
		// Unlike the cost getters, both level 0 and levels past the end give 0 XP.
		if(nLevel == 0)
			return 0;

		if(nLevel < m_levelsData.Length)
		{
			return m_levelsData[nLevel].nPlayerXPGain;
		}
		else
		{
			return 0;
		}
	}

	//--------------------------------------------------------------------------------------------------
	public Int32 GetLevelCellPoints(Int32 nLevel)
	{
		// This getter and the ones below index m_levelsData directly with no bounds check, so an
		// out-of-range level throws IndexOutOfRangeException.
		return m_levelsData[nLevel].nPointsPerCell;
	}

	//--------------------------------------------------------------------------------------------------
	public Int32[] GetLevelScorePointsCellPoints(Int32 nLevel)
	{
		return m_levelsData[nLevel].nScorePointsCellPoints;
	}

	//--------------------------------------------------------------------------------------------------
	public Single GetLevelBonusDuration(Int32 nLevel)
	{
		return m_levelsData[nLevel].fLevelBonusDuration;
	}

	//--------------------------------------------------------------------------------------------------
	public Single GetLevelScoreGoalFactor(Int32 nLevel, LevelGoals.Kind scoreGoalKind)
	{
		return m_levelsData[nLevel].fScoreGoalFactors[scoreGoalKind];
	}

	//--------------------------------------------------------------------------------------------------
	public Single[] GetLevelRewardPercents(Int32 nLevel)
	{
		return m_levelsData[nLevel].fChestPercents;
	}

	//--------------------------------------------------------------------------------------------------
	public Int32 GetLevelPowerCount(Int32 nLevel)
	{
		return m_levelsData[nLevel].powers.Length;
	}

	//--------------------------------------------------------------------------------------------------
	public Int32 GetLevelPowerPace(Int32 nLevel)
	{
		return m_levelsData[nLevel].nPowersPace;
	}

	//--------------------------------------------------------------------------------------------------
	public GameEnums.Power GetLevelPowerType(int nLevel, int nIndex)
	{
		return m_levelsData[nLevel].powers[nIndex].eType;
	}

	//--------------------------------------------------------------------------------------------------
	public T GetPowerParameters<T>(Int32 nLevel, Int32 nIndex) where T : PowerUpParameters
	{
		return GetPowerParameters(nLevel, nIndex) as T;
	}

	//--------------------------------------------------------------------------------------------------
	public PowerUpParameters GetPowerParameters(Int32 nLevel, Int32 nIndex)
	{
		// A new parameter object is created for the power type and filled from its sParams string
		// on every call. Each caller gets its own instance, and changes to it do not alter the
		// stored string.
		PowerUpParameters parameters	= PowerUpParameters.Instantiate(m_levelsData[nLevel].powers[nIndex].eType);
		parameters.Deserialize(m_levelsData[nLevel].powers[nIndex].sParams);

		return parameters;
	}

	//--------------------------------------------------------------------------------------------------
	public Boolean HasPower(Int32 nLevel, GameEnums.Power ePower)
	{
		// Returns as soon as the first power of the requested type is found.
		for(Int32 nPower = 0; nPower < m_levelsData[nLevel].powers.Length; ++nPower)
		{
			if(m_levelsData[nLevel].powers[nPower].eType == ePower)
			{
				return true;
			}
		}

		return false;
	}

	//--------------------------------------------------------------------------------------------------
	public Boolean IsPowerRevealRandom(Int32 nLevel)
	{
		for(Int32 nPower = 0; nPower < m_levelsData[nLevel].powers.Length; ++nPower)
		{
			// Only the first Reveal power in the level decides the result; any later Reveal
			// entries are not examined.
			if(m_levelsData[nLevel].powers[nPower].eType == GameEnums.Power.Reveal)
			{
				PowerUpRevealParameters parameters	= GetPowerParameters(nLevel, nPower) as PowerUpRevealParameters;
				return parameters.eDirection == PowerUpRevealParameters.Direction.Random;
			}
		}

		return false;
	}

	//--------------------------------------------------------------------------------------------------
	public String GetPowerTooltip(Int32 nLevel, Int32 nIndex)
	{
		PowerUpParameters parameters	= GetPowerParameters(nLevel, nIndex);
		// The tooltip text depends on the card's quality as well as on the deserialized power
		// parameters.
		return parameters.GetTooltipText(m_eQuality, false);
	}

	//--------------------------------------------------------------------------------------------------
	public Boolean HasGridBrick(GameEnums.GridBrick eBrick)
	{
		// A null brick array is treated as having no bricks.
		if (m_gameBricks != null)
		{
			for (int i = 0; i < m_gameBricks.Length; ++i)
			{
				if (m_gameBricks[i].eType == eBrick)
				{
					return true;
				}
			}
		}

		return false;
	}

	//--------------------------------------------------------------------------------------------------
	public lwEnumFlag<GameEnums.GridBrick> GetGridBrickFlags()
	{
		lwEnumFlag<GameEnums.GridBrick> MyFlags = new lwEnumFlag<GameEnums.GridBrick> ();
		if (m_gameBricks != null)
		{
			for (int i = 0; i < m_gameBricks.Length; ++i)
			{
				// Sets one flag per brick type present; duplicate entries of the same type just
				// set the same flag again.
				MyFlags [m_gameBricks [i].eType] = true;
			}
		}

		return MyFlags;
	}
	//--------------------------------------------------------------------------------------------------
	public String GetGridBrickParams(GameEnums.GridBrick eBrick)
	{
		// Returns the parameter string of the first brick of the given type, or null when there
		// are no bricks or none matches.
		if (m_gameBricks == null)
		{
			return null;
		}

		for (int i = 0; i < m_gameBricks.Length; ++i)
		{
			if (m_gameBricks[i].eType == eBrick)
			{
				return m_gameBricks[i].sParams;
			}
		}

		return null;
	}
	#endregion

	#region Private types
	/// <summary>
	/// A brick entry: its type plus a parameter string, which GetGridBrickParams returns unchanged.
	/// </summary>
	[System.Serializable]
	public struct GameBrickData
	{
		[SerializeField]	public GameEnums.GridBrick		eType;
		[SerializeField]	public String					sParams;
	}
	//--------------------------------------------------------------------------------------------------
	[System.Serializable]
	public struct PowerData
	{
		[SerializeField]	public GameEnums.Power			eType;
		[SerializeField]	public String					sParams;
	}

	//--------------------------------------------------------------------------------------------------
	[System.Serializable]
	public class LevelData
	{
		#region Private types
		//--------------------------------------------------------------------------------------------------
		[System.Serializable]
		public class SerializableScoreGoalFactor : lwEnumArray<LevelGoals.Kind, Single>
		{
		}

		#endregion
		#region Private members
		[SerializeField]	public Int32				nCardsRequired;
		[SerializeField]	public Int32				nVirtualCost;
		[SerializeField]	public Int32				nPlayerXPGain;
		[SerializeField]	public Int32				nPointsPerCell;
		[SerializeField]	public Int32[]				nScorePointsCellPoints;
		[SerializeField]	public Single				fLevelBonusDuration;
		[SerializeField]	public SerializableScoreGoalFactor fScoreGoalFactors;
		[SerializeField]	public PowerData[]			powers;
		[SerializeField]	public Int32				nPowersPace;
		[SerializeField]	public Single[]				fChestPercents;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates the goal-factor table so that a newly made level entry never has a null
		/// fScoreGoalFactors.
		/// </summary>
		public LevelData()
		{
			fScoreGoalFactors		= new SerializableScoreGoalFactor();
		}
		#endregion
	}
	#endregion

	#region Private members
	[SerializeField] private UInt32						m_nId;
	[SerializeField] private CardAsset.Quality			m_eQuality;
	[SerializeField] private Int32						m_nGridWidth;
	[SerializeField] private Int32						m_nGridHeight;
	[SerializeField] private CardAsset.GridAngle		m_eGridAngle;
	[SerializeField] private Int32						m_nDifficultyMin;
	[SerializeField] private Int32						m_nDifficultyMax;
	[SerializeField] private CardAsset.DifficultyDisplay m_nDifficultyDisplay;
	[SerializeField] private GameBrickData[]			m_gameBricks;
	[SerializeField] private LevelData[]				m_levelsData;
	[SerializeField] private String						m_sNameLocalizedKey;
	[SerializeField] private String						m_sDescriptionLocalizedKey;
    [SerializeField] private String                     m_sCollectionName;
	#endregion

    #region Constant
    /// <summary>
    /// Names of the lwAssetHolder asset arrays used for power icons and for the grid collection
    /// index.
    /// </summary>
    public const String		ASSET_ARRAY_NAME_ICONS	= "PowerUpIcons";
	public const String		ASSET_ARRAY_COLLECTION	= "GridCollection";
	#endregion

}

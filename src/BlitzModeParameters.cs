/*
 * Holds the tuning data for a timed mode in which grids follow one another: the start and continue
 * durations, a difficulty curve, and per-level lists of grid sizes along with a time bonus and an
 * error penalty. Every query takes a zero-based grid index. Indices past the configured levels
 * fall back to the last level entry, so that entry governs every later grid. Difficulty comes only
 * from the curve and does not depend on the level array.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BlitzModeParams", menuName = "Selrenia/Blitz Mode/Blitz Mode parameters")]
public class BlitzModeParameters : ScriptableObject
{
	#region Accessors
	public float initDuration			{ get { return m_initDuration; } }
	public float continueDuration		{ get { return m_continueDuration; } } 
	#endregion

	#region Public methods
	/// <summary>
	/// Picks one size at random from the level's list. If there are no levels, or the chosen level
	/// has no sizes, it logs an error and returns a 5x5 grid so the caller still gets usable
	/// dimensions.
	/// </summary>
	public void GetLevelSize(int gridIndex, out int width, out int height)
	{
		LevelSize[] availableSizes	= null;

		if(gridIndex < m_levels.Length)
		{
			availableSizes			= m_levels[gridIndex].levelSizes;
		}
		else if(m_levels.Length > 0)
		{
			availableSizes			= m_levels[m_levels.Length - 1].levelSizes;
		}

		if((availableSizes == null) || (availableSizes.Length == 0))
		{
			Debug.LogError("No sizes defined for grid index '" + gridIndex + "' in Blitz Mode parameters asset '" + name + "'.");
			width		= 5;
			height		= 5;
			return;
		}

		// The integer overload of Random.Range excludes its maximum, so with 3 sizes the index is
		// 0, 1 or 2 and every entry can be picked.
		int	nRandomizedIndex	= Random.Range(0, availableSizes.Length);
		width					= availableSizes[nRandomizedIndex].columnCount;
		height					= availableSizes[nRandomizedIndex].rowCount;
	}

	public void GetDifficultyDomain(int gridIndex, out float minDifficulty, out float maxDifficulty)
	{
		// The curve is sampled at gridIndex + 1, so the first grid (index 0) reads the curve at x
		// = 1.
		float	fDifficulty				= m_difficultyCurve.Evaluate(gridIndex + 1);
		// The precision acts as a fraction of the curve value. For example, difficulty 10 with
		// precision 0.2 gives an offset of 2 and a domain of [8, 12]. Only the lower bound is
		// clamped, at zero.
		float	offset					= fDifficulty * m_difficultyPrecision;
		minDifficulty					= Mathf.Max(0f, fDifficulty - offset);
		maxDifficulty					= fDifficulty + offset;
	}

	public float GetBonusDurationOnGridCompleted(int gridIndex)
	{
		if(m_levels.Length == 0)
			return 0f;

		// Mathf.Min caps the index at the last level, so grid 7 with 3 levels reads level 2.
		return m_levels[Mathf.Min(gridIndex, m_levels.Length-1)].m_bonusDuration;
	}

	public float GetMalusDurationOnError(int gridIndex)
	{
		if(m_levels.Length == 0)
			return 0f;

		return m_levels[Mathf.Min(gridIndex, m_levels.Length-1)].m_malusDurationPerError;
	}
	#endregion

	#region Private types
	[System.Serializable]
	private struct LevelSize
	{
		[SerializeField] public int columnCount;
		[SerializeField] public int rowCount;
	}

	[System.Serializable]
	private struct LevelData
	{
		[SerializeField] public LevelSize[]	levelSizes;
		[SerializeField] public float		m_bonusDuration;
		[SerializeField] public float		m_malusDurationPerError;
	}
	#endregion

	#region Private members
	[SerializeField] private float			m_initDuration;
	[SerializeField] private float			m_continueDuration;
	[SerializeField] private AnimationCurve m_difficultyCurve;
	[SerializeField] private float			m_difficultyPrecision;	// max difference of difficulty compared to reference value (in percentage)
	[SerializeField] private LevelData[]	m_levels;
	#endregion
}

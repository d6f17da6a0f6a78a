/*
 * Holds grid search criteria (size, color count range, difficulty range, difficulty bricks, and
 * required and forbidden tactics) and forwards all of them to the grid collection manager's
 * criteria search together with the indexes and callback. Without a valid game singleton, the
 * callback is answered at once with a null model, so a caller always hears back.
 */
using UnityEngine;

[CreateAssetMenu(fileName="new GridRandomSearchParameters", menuName="Selrenia/Shuffle Feature/Grid Random Search")]
public sealed class GridRandomSearchParameters : GridSearchParameters
{
	[SerializeField]
	private int m_gridWidth = 8;
	[SerializeField]
	private int m_gridHeight = 8;
	[SerializeField]
	private int m_minimalColorCount = 0;
	[SerializeField]
	private int m_maximalColorCount = 7;
	[SerializeField]
	private int m_minimalDifficulty = 0;
	[SerializeField]
	private int m_maximalDifficulty = 250;
	/// <summary>
	/// Stored as a plain int and cast to DifficultyBrickFlag only at search time, so the bits set
	/// here must follow that flag type's layout; the default of zero sets no bits.
	/// </summary>
	[SerializeField]
	private int m_requestedDifficultyBricks = 0;
	[SerializeField]
	private lwEnumFlag<Solver.Tactic> m_requestedTactics;
	[SerializeField]
	private lwEnumFlag<Solver.Tactic> m_forbiddenTactics;

	public override void FindGridModel(int nGridCollectionIndex, int nGridIndex, GridCollectionManager.GridModelFoundCbk onGridModelFoundCbk)
	{
		if (lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid())
		{
			lwSingletonMonoBehaviour<GameSingleton>.instance.gridCollectionManager.SearchWithCriteria(nGridCollectionIndex, nGridIndex, m_gridWidth, m_gridHeight, m_minimalColorCount, m_maximalColorCount, m_minimalDifficulty, m_maximalDifficulty, (DifficultyBrickFlag)m_requestedDifficultyBricks, m_requestedTactics, m_forbiddenTactics, onGridModelFoundCbk, true);
        }
		else if (onGridModelFoundCbk != null)
		{
			onGridModelFoundCbk(nGridCollectionIndex, nGridIndex, null);
		}
	}
}

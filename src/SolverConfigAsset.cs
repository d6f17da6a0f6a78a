/*
 * Holds the solver's tuning values in an asset edited in the inspector. It covers memory hierarchy
 * depth, last-move sequence weights, merge level, difficulty settings, per-tactic points and
 * message keys, and tactic pools grouped by pool list. Enum-indexed arrays keep one value per
 * tactic or per pool list, and the public members mostly give read access to the serialized
 * fields.
 */
using UnityEngine;

/// <summary>
/// Slover config asset.
///
/// Use this to config your solver
/// </summary>
[CreateAssetMenu(fileName = "new SolverConfig", menuName = "Selrenia/Solver/Solver configuration")]
public class SolverConfigAsset : ScriptableObject {

	/// <summary>
	/// These concrete subclasses close the generic enum containers so the fields can be serialized
	/// and edited in the inspector.
	/// </summary>
	[System.Serializable] class SavedTacticMask : lwEnumFlag<Solver.Tactic> { }
	[System.Serializable] class TacticsPointArray : lwEnumArray<Solver.Tactic, float> { }
	[System.Serializable] class PoolListArray : lwEnumArray<Solver.TacticPoolList, PoolList> { }
	[System.Serializable] class TacticSmartMessageArray : lwEnumArray<Solver.Tactic, string> { }

	[System.Serializable] class PoolList {
		[SerializeField] public Pool[] m_pools;
		/// <summary>
		/// A new list starts with a single pool that holds all tactics.
		/// </summary>
		public PoolList() {
			m_pools = new Pool[1];
			m_pools[0] = new Pool(Solver.Constants.allTactics);
		}

		/// <summary>
		/// Searches from the last pool down, so a tactic found in several pools gets the highest
		/// index, and an absent one gets -1. With pools [A,B] and [B], B gives 1, A gives 0 and C
		/// gives -1.
		/// </summary>
		public int GetPoolId(Solver.Tactic tactic) {
			int idxPool;

			for (idxPool = (m_pools.Length - 1); idxPool >= 0; --idxPool) {
				if (m_pools[idxPool].HasTactic(tactic) == true) {
					break;
				}
			}

			return idxPool;
		}

		/// <summary>
		/// Returns copies, one row per pool, so changing the result does not alter the asset's
		/// arrays.
		/// </summary>
		public Solver.Tactic[][] GetTactics() {
			var result = new Solver.Tactic[m_pools.Length][];

			for (int idxPool = 0; idxPool < m_pools.Length; ++idxPool) {
				result[idxPool] = new Solver.Tactic[m_pools[idxPool].m_tactics.Length];
				System.Array.Copy(m_pools[idxPool].m_tactics, result[idxPool], result[idxPool].Length);
			}

			return (result);
		}
	}

	[System.Serializable] class Pool {
		[SerializeField] public Solver.Tactic[] m_tactics;

		public Pool(lwEnumFlag<Solver.Tactic> tacticMask) {
			m_tactics = tacticMask.ToFlags();
		}

		/// <summary>
		/// IndexOf returns -1 when the tactic is missing, so only the lower bound decides the
		/// result.
		/// </summary>
		public bool HasTactic(Solver.Tactic tactic) {
			int tacticId = System.Array.IndexOf(m_tactics, tactic);
			return ((tacticId >= 0) && (tacticId < m_tactics.Length));
		}
	}

	[System.Serializable] public class DifficultyData {
		[SerializeField] Solver.Difficulty.Method m_method;
		[SerializeField] bool m_reduceOperations;

		public DifficultyData() { }

		public Solver.Difficulty.Method method {
			get { return ( m_method ); }
		}

		public bool reduceOperations {
			get { return ( m_reduceOperations ); }
		}
	}

	[SerializeField, Range(1, 7)] int m_maxMemoryHierarchy = 1;

	public int maxMemoryHierarchy { get { return (m_maxMemoryHierarchy); } }

	[SerializeField] bool m_useLastColorAutoFill;

	public bool useLastColorAutoFill { get { return (m_useLastColorAutoFill); } }

	[SerializeField] bool m_useLastMoveToSortSequences;
	[SerializeField, Range(1f, 5f)] float m_lastMoveSameSequenceWeight;
	[SerializeField, Range(1f, 5f)] float m_lastMoveOrthogonalSequenceWeight;
	public bool useLastMoveToSortSequences { get { return (m_useLastMoveToSortSequences); } }
	public float lastMoveSameSequenceWeight { get { return (m_lastMoveSameSequenceWeight); } }
	public float lastMoveOrthogonalSequenceWeight { get { return (m_lastMoveOrthogonalSequenceWeight); } }

	[SerializeField] Solver.MergeLevel m_mergeLevel;
	[SerializeField] TacticsPointArray m_tacticPoints;
	[SerializeField, Range(0, 1)] float m_splitByDeadCellReduction;
	[SerializeField, Range(0, 1)] float m_splitByDeadCell1SubForMaxClue;
	[SerializeField] PoolListArray m_poolLists;

	public float splitByDeadCellReduction { get { return (m_splitByDeadCellReduction); } }
	public float splitByDeadCell1SubForMaxClue { get { return (m_splitByDeadCell1SubForMaxClue); } }
	public Solver.MergeLevel mergeLevel { get { return (m_mergeLevel); } }
	/// <summary>
	/// Compares the enum's integer values: with a configured level of 2, levels 0 to 2 return true
	/// and 3 returns false.
	/// </summary>
	public bool ShouldTryMerge(Solver.MergeLevel merge) { return ((int)merge <= (int)m_mergeLevel); }
	public float GetTacticPoints(Solver.Tactic tactic) { return (m_tacticPoints[tactic]); }

	[SerializeField] string m_smartMessagePrefix;
	[SerializeField] TacticSmartMessageArray m_smartMessageKeys;

	[SerializeField] DifficultyData m_difficultyData;

	public DifficultyData difficulty { get { return ( m_difficultyData ); } }

	/// <summary>
	/// The extreme starting values are replaced by the first tactic's points; if tacticCount were
	/// 0, the outputs would stay float.MaxValue and float.MinValue.
	/// </summary>
	public void GetTacticMinMaxPoints(out float minPoints, out float maxPoints) {
		minPoints = float.MaxValue;
		maxPoints = float.MinValue;
		for (int idxTactic = 0; idxTactic < Solver.Constants.tacticCount; ++idxTactic) {
			minPoints = Mathf.Min(minPoints, m_tacticPoints[idxTactic]);
			maxPoints = Mathf.Max(maxPoints, m_tacticPoints[idxTactic]);
		}
	}

	/// <summary>
	/// Number of pools in the chosen list, which matches the row count of GetTacticPools.
	/// </summary>
	public int GetTacticPoolCount(Solver.TacticPoolList poolList) { return m_poolLists[poolList].m_pools.Length; }

	public int GetTacticPoolId(Solver.TacticPoolList poolList, Solver.Tactic tactic) { return (m_poolLists[poolList].GetPoolId(tactic)); }

	public Solver.Tactic[][] GetTacticPools(Solver.TacticPoolList poolList) { return (m_poolLists[poolList].GetTactics()); }

	/// <summary>
	/// A missing or empty key for the tactic yields an empty string rather than the bare prefix.
	/// </summary>
	public string GetMessageFeedBack(Solver.Tactic tactic) {
	 	return ( string.IsNullOrEmpty(m_smartMessageKeys[tactic]) ? string.Empty : m_smartMessagePrefix + m_smartMessageKeys[tactic] );
	}
}

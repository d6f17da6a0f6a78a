/*
 * Defines solver settings: numbered options, the tactics a solver can apply, tactic pool lists and
 * merge levels.
 */
namespace Solver
{
	public enum Option
	{
		IgnoreBombPreference = 0,
		IgnoreOtherColors = 1,
		IgnoreLastColor = 2,
	}

	public enum Tactic
	{
		// Clever propagation
		SplitByDeadCell = 0,
		SplitByClueDone = 1,
		SplitByClueNotDone = 2,
		SplitByFillDeduction = 3,
		SplitByCross = 4,
		SplitByReduction = 5,

		/// <summary>
		/// Tactic values are grouped by hundreds: splitting from 0, crossing from 100, filling from
		/// 200 and computation at 300.
		/// </summary>
		CrossAll = 100,
		CrossBlockNeighbors = 101,
		CrossOutOfRange = 102,
		CrossOutOfRangeOneClue = 103,
		CrossAllWhenCluesAreDone = 104,
		CrossBetween = 105,

		FillAll = 200,
		DeltaZero2c = 201,
		DeltaZero34c = 202,
		DeltaOne1c = 203,
		DeltaOne2c = 204,
		DeltaOne3c = 205,
		DeltaTwoMore1c = 206,
		DeltaTwo2c = 207,
		FillInside = 208,
		ExtendStuck = 209,
		ExtendDist = 210,
		OtherColorsDead = 211,
		BrokenLineOnTwoSequences = 212,
		BrokenLineOnTwoColors = 213,
		AbsurdBlockExtension = 214,

		// Computation
		MentalDraw = 300,
	}

	public enum TacticPoolList
	{
		Normal,
	}

	public enum MergeLevel
	{
		None,
		SameTactic,
	}
}

/*
 * Builds a "puzzle_played" event summarising one finished puzzle. It records the grid and
 * difficulty, the reward, the item involved, two boosts with their use counts, and the result,
 * duration, mistakes and score. The constructor passes the name to the base class and copies
 * twenty-four arguments into serialized fields. Unlike the other puzzle events here, its parameter
 * order differs from its field order in one place.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamLevelPlayedEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected string					grid_size;
	[SerializeField]
	protected int						difficulty_rate;
	[SerializeField]
	protected string					difficulty_brick_1;
	[SerializeField]
	protected string					difficulty_brick_2;
	[SerializeField]
	protected string					difficulty_brick_3;
	[SerializeField]
	protected string					reward;
	[SerializeField]
	protected bool						chestslots_full;
	/// <summary>
	/// The item id is an int here and in the other puzzle events. The item in/out events use a
	/// string.
	/// </summary>
	[SerializeField]
	protected int						item_id;
	[SerializeField]
	protected string					item_name;
	[SerializeField]
	protected string					item_quality;
	[SerializeField]
	protected int						item_level;
	[SerializeField]
	protected string					boost_1;
	[SerializeField]
	protected string					boost_2;
	[SerializeField]
	protected int						boost_1_used;
	[SerializeField]
	protected int						boost_2_used;
	/// <summary>
	/// Result is declared before duration, but the constructor takes duration first.
	/// </summary>
	[SerializeField]
	protected int						level_result;
	[SerializeField]
	protected int						level_duration;
	[SerializeField]
	protected int						level_mistakes;
	[SerializeField]
	protected int						level_score;
	[SerializeField]
	protected string					map_id;
	[SerializeField]
	protected int						total_tries;
	[SerializeField]
	protected bool						tutorial;
	[SerializeField]
	protected bool						favorite;
	[SerializeField]
	protected int						puzzle_progress;

	/// <summary>
	/// Parameters follow field order except that nLevelDuration comes before nLevelResult. For
	/// example, a call passing (…, 95, 1, …) stores level_duration = 95 and level_result = 1. Both
	/// are ints, so a swap would not be caught at compile time.
	/// </summary>
	public EventStreamLevelPlayedEvent(string sGridSize, int nDifficultyRate, string sDifficultyBrick1, string sDifficultyBrick2, string sDifficultyBrick3, string sReward, bool bChestSlotsFull, int nItemId, string sItemName, string sItemQuality, int nItemLevel, string sBoost1, string sBoost2, int nBoost1Used, int nBoost2Used, int nLevelDuration, int nLevelResult, int nLevelMistakes, int nLevelScore, string sMapId, int nTotalTries, bool bTutorial, bool bFavorite, int nPuzzleProgress) : base("puzzle_played")
	{
		grid_size = sGridSize;
		difficulty_rate = nDifficultyRate;
		difficulty_brick_1 = sDifficultyBrick1;
		difficulty_brick_2 = sDifficultyBrick2;
		difficulty_brick_3 = sDifficultyBrick3;
		reward = sReward;
		chestslots_full = bChestSlotsFull;
		item_id = nItemId;
		item_name = sItemName;
		item_quality = sItemQuality;
		item_level = nItemLevel;
		boost_1 = sBoost1;
		boost_2 = sBoost2;
		boost_1_used = nBoost1Used;
		boost_2_used = nBoost2Used;
		level_duration = nLevelDuration;
		level_result = nLevelResult;
		level_mistakes = nLevelMistakes;
		level_score = nLevelScore;
		map_id = sMapId;
		total_tries = nTotalTries;
		tutorial = bTutorial;
		favorite = bFavorite;
		puzzle_progress = nPuzzleProgress;
	}
}

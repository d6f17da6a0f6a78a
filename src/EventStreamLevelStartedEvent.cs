/*
 * Builds a "puzzle_started" event at the start of a puzzle. The constructor passes that name to
 * the base class and copies nineteen arguments in field order. It shares the grid, difficulty,
 * reward, item, boost, map, tutorial, favorite and progress fields with the played event. It drops
 * the outcome fields and adds a retry count.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamLevelStartedEvent : EventStreamBasicEvent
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
	protected string					map_id;
	[SerializeField]
	protected int						total_tries;
	/// <summary>
	/// Only the started event carries a retry count. The played event instead carries result,
	/// duration, mistakes and score.
	/// </summary>
	[SerializeField]
	protected int						level_retried;
	[SerializeField]
	protected bool						tutorial;
	[SerializeField]
	protected bool						favorite;
	[SerializeField]
	protected int						puzzle_progress;

	/// <summary>
	/// Unlike the played event, parameter order matches field order throughout, from grid size to
	/// puzzle progress.
	/// </summary>
	public EventStreamLevelStartedEvent(string sGridSize, int nDifficultyRate, string sDifficultyBrick1, string sDifficultyBrick2, string sDifficultyBrick3, string sReward, bool bChestSlotsFull, int nItemId, string sItemName, string sItemQuality, int nItemLevel, string sBoost1, string sBoost2, string sMapId, int nTotalTries, int nLevelRetried, bool bTutorial, bool bFavorite, int nPuzzleProgress) : base("puzzle_started")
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
		map_id = sMapId;
		total_tries = nTotalTries;
		level_retried = nLevelRetried;
		tutorial = bTutorial;
		favorite = bFavorite;
		puzzle_progress = nPuzzleProgress;
	}
}

/*
 * Builds a "shuffle" event while a puzzle is in progress. The constructor passes that name to the
 * base class and copies eighteen arguments in field order. They describe the shuffle and how many
 * shuffles are left, plus the same grid, difficulty, reward, boost, item, favorite, progress and
 * map context the puzzle start and play events carry. It has no tutorial flag or try count.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamShuffleEvent : EventStreamBasicEvent
{
	/// <summary>
	/// Despite the name, the shuffle type is a bool, so only two kinds can be recorded.
	/// </summary>
	[SerializeField]
	protected bool						shuffle_type;
	[SerializeField]
	protected bool						chestslots_full;
	[SerializeField]
	protected int						shuffles_left;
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
	protected string					boost_1;
	[SerializeField]
	protected string					boost_2;
	[SerializeField]
	protected int						item_id;
	[SerializeField]
	protected string					item_name;
	[SerializeField]
	protected string					item_quality;
	[SerializeField]
	protected int						item_level;
	[SerializeField]
	protected bool						favorite;
	[SerializeField]
	protected int						puzzle_progress;
	/// <summary>
	/// The map id comes last here, while the started and played events place it before the try
	/// count.
	/// </summary>
	[SerializeField]
	protected string					map_id;

	/// <summary>
	/// The parameter order matches field order. Three adjacent difficulty brick strings and two
	/// boost strings can be swapped without a compile error.
	/// </summary>
	public EventStreamShuffleEvent(bool bShuffleType, bool bChestSlotsFull, int nShufflesLeft, string sGridSize, int nDifficultyRate, string sDifficultyBrick1, string sDifficultyBrick2, string sDifficultyBrick3, string sReward, string sBoost1, string sBoost2, int nItemId, string sItemName, string sItemQuality, int nItemLevel, bool bFavorite, int nPuzzleProgress, string sMapId) : base("shuffle")
	{
		shuffle_type = bShuffleType;
		chestslots_full = bChestSlotsFull;
		shuffles_left = nShufflesLeft;
		grid_size = sGridSize;
		difficulty_rate = nDifficultyRate;
		difficulty_brick_1 = sDifficultyBrick1;
		difficulty_brick_2 = sDifficultyBrick2;
		difficulty_brick_3 = sDifficultyBrick3;
		reward = sReward;
		boost_1 = sBoost1;
		boost_2 = sBoost2;
		item_id = nItemId;
		item_name = sItemName;
		item_quality = sItemQuality;
		item_level = nItemLevel;
		favorite = bFavorite;
		puzzle_progress = nPuzzleProgress;
		map_id = sMapId;
	}
}

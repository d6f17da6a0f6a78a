/*
 * Holds a rank range and the items rewarded for placing within it.
 */
using System.Collections.Generic;

public class LeaderboardRewardModel
{
    public int m_nStartRank;
    public int m_nEndRank;
    public List<GameInventory.GameItem> m_itemRewards = new List<GameInventory.GameItem>();
}

/*
 * Builds an unclaimed leaderboard reward from a parsed dictionary: each integer is read by key
 * with 0 as default, and every aRewards entry becomes an inventory item.
 */
using System.Collections.Generic;

public class LeaderboardUnclaimedRewards
{
    public int m_nLeaderboardId;
    public int m_nPoolId;
    public int m_nTreasureHuntId;
    public int m_nPlayerRank;
    public int m_nStartRank;
    public int m_nEndRank;
    public List<GameInventory.GameItem> m_itemRewards = new List<GameInventory.GameItem>();

    public LeaderboardUnclaimedRewards(Dictionary<string, object> dicLeaderboard)
    {
        m_nLeaderboardId = lwDicTools.GetValueInt32(dicLeaderboard, "nLeaderboardId", 0);
        m_nPoolId = lwDicTools.GetValueInt32(dicLeaderboard, "nPoolId", 0);
        m_nTreasureHuntId = lwDicTools.GetValueInt32(dicLeaderboard, "nTreasureHuntId", 0);
        // The player's own rank comes from key nRank and is separate from the reward range bounds.
        m_nPlayerRank = lwDicTools.GetValueInt32(dicLeaderboard, "nRank", 0);
        m_nStartRank = lwDicTools.GetValueInt32(dicLeaderboard, "nStartRank", 0);
        m_nEndRank = lwDicTools.GetValueInt32(dicLeaderboard, "nEndRank", 0);

        List<object> aRewards = lwDicTools.GetValueList(dicLeaderboard, "aRewards");
        m_itemRewards.Clear();
        // Entries are cast with 'as', so a non-dictionary entry reaches the GameItem constructor
        // as null.
        for (int i = 0; i < aRewards.Count; i++)
        {
            m_itemRewards.Add(new GameInventory.GameItem(aRewards[i] as Dictionary<string, object>));
        }
    }
}

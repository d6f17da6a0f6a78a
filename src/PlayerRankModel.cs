/*
 * Holds one player's leaderboard entry: identity, rank, overall high score with its card, and
 * per-card scores. Update merges fresh data and returns whether anything shown changed, and the
 * constructor runs it once on empty fields. SortCardScore orders an array by score on one card and
 * passes that card to the comparer through a static field, so the comparer always reads whichever
 * card was set last.
 */
using System;
using System.Collections.Generic;

public class PlayerRankModel
{

	private int m_nUserId;
	private string m_sFacebookId;
	private string m_sName;
    /// <summary>
    /// -1 marks no rank or score yet; uint.MaxValue marks no card.
    /// </summary>
    private int m_nRank = -1;
    private int m_nHighScore = -1;
    private uint m_nHighScoreCardId = uint.MaxValue;
    private Dictionary<uint, int> m_scoresDic = null;
    public int m_nCardLevel; // Used for the Card Level ranking, we only take the best card level reported by the players

    public enum Type : int
    {
        Friend = 0,
        World = 1,
        TreasureHuntScore = 2
    }

	public PlayerRankModel(int nUserId, string sFacebookId, string sName, int nRank, uint nCardId, int nScore, bool bHighscore)
	{
		Update(nUserId, sFacebookId, sName, nRank, nCardId, nScore, bHighscore);
	}


	public int nUserId
	{
		get { return m_nUserId;	}
	}

	public string sName
	{
		get { return m_sName; }
		set { m_sName = value; }
	}

	public int nRank
	{
		get { return m_nRank; }
		set { m_nRank = value; }
	}

    public int nHighScore
    {
        get { return m_nHighScore; }
    }

    public uint nHighScoreCardId
    {
        get { return m_nHighScoreCardId; }
    }

	public string sFacebookId
	{
		get { return m_sFacebookId; }
	}

	public static int CompareHighScore(PlayerRankModel lhs, PlayerRankModel rhs)
	{
        // Descending order: with lhs 500 and rhs 300 this returns -200, so the higher score sorts
        // first.
        return rhs.nHighScore - lhs.nHighScore;
    }

    public static void SortCardScore(PlayerRankModel[] models, uint nCardId)
    {
        s_nCompareCardId = nCardId;
        Array.Sort(models, CompareCardScore);
    }

	public bool Update(int nUserId, string sFacebookId, string sName, int nRank, uint nCardId, int nScore, bool bHighscore)
	{
		bool bDataChange = false;

        if (m_nUserId != nUserId || m_sFacebookId != sFacebookId || m_sName != sName)
            bDataChange = true;

        m_nUserId = nUserId;
        m_sFacebookId = sFacebookId;
        m_sName = sName;

        // Update keeps the larger rank value and ignores a smaller one, though the nRank setter
        // can still lower it.
        if (nRank > m_nRank)
            m_nRank = nRank;

        if (bHighscore)
        {
            // A high score replaces the stored one only if none is stored yet or it is strictly
            // higher, and the change flag rises only when the score or card differs.
            if (m_nHighScore < 0 || nScore > m_nHighScore)
            {
				if (m_nHighScore != nScore || m_nHighScoreCardId != nCardId)
					bDataChange = true;

				m_nHighScore = nScore;
                m_nHighScoreCardId = nCardId;
            }
        }
        else
        {
            if (nScore > 0)
            {
                int nCardScore = 0;

				// A missing card reads as 0, so an equal score is not rewritten; scores of 0 or
				// less never reach this point.
				if (m_scoresDic == null)
					m_scoresDic = new Dictionary<uint, int>();
				else
					m_scoresDic.TryGetValue(nCardId, out nCardScore);

				if (nCardScore != nScore)
				{
					m_scoresDic[nCardId] = nScore;
					bDataChange = true;
				}
			}
        }

		return bDataChange;
	}

	public void RefreshSelfHighScore()
	{
		m_nHighScore = GameSingleton.instance.cardManager.GetHighScore(out m_nHighScoreCardId);
	}

	public SocialManager.Friend GetFriendDefinition()
	{
		return GameSingleton.instance.social.friendsPlayingAndMe.GetById(m_sFacebookId);
	}

    public bool HasScore(uint nCardId)
    {
        return m_scoresDic != null && m_scoresDic.ContainsKey(nCardId);
    }

    public int GetScore(uint nCardId)
    {
        // For the local user the score comes live from the card manager instead of the dictionary;
        // -1 means no score.
        if (nUserId == GameSingleton.instance.network.nUserId)
            return (int)GameSingleton.instance.cardManager.GetCardModel(nCardId).levelStats.m_nScoreBest;

        if (m_scoresDic != null)
        {
            int nScore;
            if (m_scoresDic.TryGetValue(nCardId, out nScore))
                return nScore;
        }

        return -1;
    }

    private static int CompareCardScore(PlayerRankModel lhs, PlayerRankModel rhs)
    {
        return rhs.GetScore(s_nCompareCardId) - lhs.GetScore(s_nCompareCardId);
    }

    private static uint s_nCompareCardId;
}

/*
 * Shows a newly reached leaderboard rank as plain text.
 */
using UnityEngine;
using TMPro;

public class LeaderboardWinMenu : MonoBehaviour
{
    public TextMeshProUGUI m_rankText = null;

    public void Init(uint nNewRank)
    {
        m_rankText.text = nNewRank.ToString();
    }
}

/*
 * Leaderboard info popup that either counts down to the world leaderboard's end or shows an ended
 * message, and claims pending rewards when it closes. Init stores the LeaderboardUnclaimedRewards
 * it is given. A non-null value selects the ended layout, and ClosePopup later sends a network
 * claim for that value's leaderboard and pool id.
 */
using UnityEngine;
using TMPro;

public class LeaderboardInfoMenu : GameMenu
{
	[SerializeField]                TextMeshProUGUI m_txtTitle      = null;
	[SerializeField]                CountdownTimer  m_timerTimeLeft = null;

	[SerializeField]                TextMeshProUGUI m_txtEnded      = null;
	[SerializeField]                TextMeshProUGUI m_txtDesc       = null;

	[Header("Localization")]
	[SerializeField]                string m_soonTitle                  = null;
	[SerializeField]                string m_contentMessage             = null;
	[SerializeField]                string m_noRewardTitleEndMessage    = null;
	[SerializeField]                string m_seeYouMessage              = null;
	[SerializeField]                string m_timeLeftMessage            = null;



	public override void ClosePopup(bool bDestroyMenu, bool bPlayDeclineSound = true)
	{
		// The claim is sent before the base close, so it goes out whether or not the menu is
		// destroyed.
		if (m_leaderboardUnclaimedRewards != null)
		{
			m_pGame.network.LeaderboardClaimRewards(m_leaderboardUnclaimedRewards.m_nLeaderboardId, m_leaderboardUnclaimedRewards.m_nPoolId);
		}
		base.ClosePopup(bDestroyMenu, bPlayDeclineSound);
	}

	public override void Init(object param)
	{
		Init((LeaderboardUnclaimedRewards)param);
	}

	void Init(LeaderboardUnclaimedRewards leaderboardUnclaimedRewards)
	{
		lwLanguageManager lang = m_pGame.langManager;

		m_leaderboardUnclaimedRewards = leaderboardUnclaimedRewards;

		bool bApplyEnded = leaderboardUnclaimedRewards != null;
		m_timerTimeLeft.gameObject.SetActive(!bApplyEnded);
		m_txtEnded.gameObject.SetActive(bApplyEnded);

		// The countdown branch needs no pending rewards and an end time below uint.MaxValue - 100.
		// In every other case the ended title and farewell text are shown.
		if (!bApplyEnded && m_pGame.leaderboard.nWorldLeaderboardEndTime < uint.MaxValue - 100)
		{
			m_txtTitle.text = lang.GetString(m_soonTitle);
			m_timerTimeLeft.Init(m_pGame.leaderboard.nWorldLeaderboardEndTime, m_timeLeftMessage);
			m_txtDesc.text = lang.GetString(m_contentMessage);
		}
		else
		{
			m_txtTitle.text = lang.GetString(m_noRewardTitleEndMessage);
			m_txtDesc.text = lang.GetString(m_seeYouMessage);
		}
	}


	LeaderboardUnclaimedRewards	m_leaderboardUnclaimedRewards = null;
}

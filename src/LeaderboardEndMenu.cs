/*
 * Popup for a batch of unclaimed leaderboard rewards. It shows the reward items and the player's
 * rank. That rank is shown alone when the batch covers one rank, or as a "TOP n" band when it
 * covers a range. It also shows a localized rank description and a title that depends on whether
 * the batch comes from a treasure hunt. The generic Init(object) casts its parameter to
 * LeaderboardUnclaimedRewards, so any other type throws. Claiming takes two presses: the first
 * asks the leaderboard to claim the next rewards, and the second closes the popup.
 */
using System;
using TMPro;
using UnityEngine;

public class LeaderboardEndMenu : GameMenu
{
	[SerializeField] TextMeshProUGUI m_txtTitle = null;
	[SerializeField] TextMeshProUGUI m_txtSingleRank = null;
	[SerializeField] TextMeshProUGUI m_txtWideRank = null;
	[SerializeField] TextMeshProUGUI m_txtRankDesc = null;
	[SerializeField] RectTransform m_rtRewards = null;

	[Header("Localization")]
	public string m_sIdWeeklyResults;
	public string m_sIdTreasureHuntResults;

	[SerializeField, Header("Localization")] string m_sRankTextId = "TXT_LEADERBOARD_CLAIM_REWARDS";

	LeaderboardUnclaimedRewards m_unclaimedRewards = null;
	bool bInsistingPlayer = false;

	#region Initialisation and functions
	public override void Init(object param)
	{
		Init((LeaderboardUnclaimedRewards)param);
	}

	public void OnClaimReward()
	{
		if (!bInsistingPlayer)
		{
			m_pGame.leaderboard.ClaimNextRewards();
			bInsistingPlayer = true;
		}
		else
		{
			ClosePopup();
		}
	}

	protected override void Start()
	{
		base.Start();
		SelreniaTools.SetSorting(gameObject, "Overlay", 0, false);
	}

	void Init(LeaderboardUnclaimedRewards leaderboardUnclaimedRewards)
	{
		m_unclaimedRewards = leaderboardUnclaimedRewards;

		RewardsMenu.DisplayMyRewards(m_unclaimedRewards.m_itemRewards, m_rtRewards);

		bool bRankSingular = m_unclaimedRewards.m_nStartRank == m_unclaimedRewards.m_nEndRank;

		// For a range, such as start 11 and end 50, the band's end rank shows as "TOP\n50". When
		// start equals end, the player's own rank is shown instead.
		int nTopRank = bRankSingular ? leaderboardUnclaimedRewards.m_nPlayerRank : leaderboardUnclaimedRewards.m_nEndRank;

		m_txtSingleRank.gameObject.SetActive(bRankSingular);
		m_txtWideRank.gameObject.SetActive( !bRankSingular );

		//Ranked pot.
		if (bRankSingular)
		{
			m_txtSingleRank.text = SelreniaTools.GetRankText(nTopRank, true);
		}
		else
		{
			m_txtWideRank.text = "TOP\n" + nTopRank.ToString();
		}

		m_txtRankDesc.text = m_pGame.langManager.GetString(m_sRankTextId).Replace("%VALUE%", "<color=green>" + SelreniaTools.GetRankText(leaderboardUnclaimedRewards.m_nPlayerRank, false) + "</color>");

		// A treasure hunt id of 0 marks weekly results.
		if (leaderboardUnclaimedRewards.m_nTreasureHuntId == 0)
		{
			m_txtTitle.text = m_pGame.langManager.GetString( m_sIdWeeklyResults );
		}
		else
		{
			m_txtTitle.text = m_pGame.langManager.GetString( m_sIdTreasureHuntResults );
		}
	}
	#endregion
}

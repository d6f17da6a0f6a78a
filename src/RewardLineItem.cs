/*
 * Shows a reward tier's rank label: a single rank when start equals end, otherwise "start - end",
 * with each bound formatted by the shared rank text helper.
 */
using UnityEngine;
using TMPro;

public class RewardLineItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_txtRankRange = null;
    [SerializeField] private RectTransform m_rtRewards = null;
    public float fAnchor = 1.0f;

    public RectTransform rtRewards { get { return m_rtRewards; } }

	public void Init(LeaderboardRewardModel model)
	{
		if (model.m_nStartRank == model.m_nEndRank)
		{	// All items have same rank
			m_txtRankRange.text = SelreniaTools.GetRankText(model.m_nStartRank, true);
		}
		else
		{	// Items have different rank
			m_txtRankRange.text = SelreniaTools.GetRankText(model.m_nStartRank, true) + " - " + SelreniaTools.GetRankText(model.m_nEndRank, true);
		}
	}
}

/*
 * Builds leaderboard reward displays. Start creates one line prefab per reward tier under the
 * scroll view and fills each line through DisplayAllRewards. DisplayRewards places one icon per
 * positive reward item in a horizontal row around an anchor. The static DisplayMyRewards reuses
 * the same layout with a fixed anchor and width.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static GameInventory;
using System.Collections.Generic;
using System.Collections;

using ItemDefinition = GameInventory.GameItem;

public class RewardsMenu : MonoBehaviour
{
    public enum RewardType
    {
        Shuffles = 0,
        Coins,
        Gems,
        Chests
    }

	[SerializeField] private ScrollRect m_scrollRectRewards = null;
    /// <summary>
    /// Icon width for the tier lines; DisplayMyRewards uses 210 instead.
    /// </summary>
    [SerializeField] public float m_fRewardWidth = 160;

	public void Enable (bool bEnable)
	{
		gameObject.SetActive (bEnable);
	}

    public static void DisplayMyRewards(List<ItemDefinition> rankRewards, RectTransform rtParent)
    {
        DisplayRewards(rankRewards, rtParent, 0.5f, 210);
    }

	private static void DisplayRewards(List<ItemDefinition> rankRewards, RectTransform rtParent, float fAnchor, float fRewardWidth)
	{
		int nRewardCount = 0;
		if (rankRewards != null)
		{
			for (int k = 0; k < rankRewards.Count; k++)
			{
				if (rankRewards[k].nValue > 0)
				{
					nRewardCount++;
				}
			}
		}

		// Offset of the first icon. With anchor 0.5, three positive rewards and width 210, it is
		// 0.5 × 2 × 210 = 210, so icons sit at 210, 0 and -210.
		float fBasePos = (1f - fAnchor) * (nRewardCount - 1) * fRewardWidth;

		if (rankRewards == null)
		{
			return;
		}

		for (int k = 0; k < rankRewards.Count; k++)
		{
			if (rankRewards[k].nValue <= 0)
			{
				continue;
			}
			
			GameEnums.LeaderboardRewards eType;
			// Currency index 0 maps to coins and other indices to gems; shuffles and any unknown
			// type map to shuffles. The resulting enum value picks the prefab.
			switch(rankRewards[k].eType)
			{
				case ItemType.Currency:
					eType = (rankRewards[k].nIndex == 0) ? GameEnums.LeaderboardRewards.Coins : GameEnums.LeaderboardRewards.Gems;
					break;
				case ItemType.Chest:
					eType = GameEnums.LeaderboardRewards.Chests;
					break;
				case ItemType.Shuffle:
				default:
					eType = GameEnums.LeaderboardRewards.Shuffles;
					break;
			}

			RectTransform rt_Reward = (RectTransform)Instantiate(lwAssetHolder.GetArrayAssetElement<RectTransform>("LeaderboardRewards", (int)eType));
			rt_Reward.SetParent(rtParent);
            rt_Reward.pivot = new Vector2(fAnchor, 0.5f);
            rt_Reward.anchorMin = new Vector2(fAnchor, 0);
            rt_Reward.anchorMax = new Vector2(fAnchor, 1);
			rt_Reward.anchoredPosition = new Vector2(fBasePos - fRewardWidth * k, 0);
            rt_Reward.sizeDelta = new Vector2(fRewardWidth, 0);
            rt_Reward.localScale = Vector3.one;

			TextMeshProUGUI txtReward = rt_Reward.GetComponentInChildren<TextMeshProUGUI>(false);
			// The font scales with icon width, giving 52.5 at a width of 210.
			txtReward.fontSize = fRewardWidth * 0.25f;
			txtReward.text = "x" + rankRewards[k].nValue.ToString(); 

            if (rankRewards[k].eType == ItemType.Chest)
            {
                Image imgReward = rt_Reward.GetComponentInChildren<Image>(false);
                SpriteArray spriteArray = lwAssetHolder.GetArrayAssetElement<SpriteArray>("FullCrate");
                // For chests, the icon sprite is chosen by the item's index from the crate
                // sprites.
                imgReward.sprite = spriteArray[rankRewards[k].nIndex];
            }
		}
	}

    private void Start()
    {
        GameSingleton game = GameSingleton.instance;
        List<LeaderboardRewardModel> rankRewards = game.leaderboard.m_rewardInfos;

        // The whole reward list is hidden when no reward data exists or the leaderboard feature is
        // off.
        if ((rankRewards == null) || (!game.HasLeaderBoardFeatureEnabled()))
        {
            m_scrollRectRewards.gameObject.SetActive(false);
            return;
        }

        m_scrollRectRewards.gameObject.SetActive(true);
        int element = lwAssetHolder.GetAssetArrayCount("LeaderboardRewardLines", false);

        for (int k = 0; k < rankRewards.Count; k++)
        {
            RewardLineItem item = Instantiate(lwAssetHolder.GetArrayAssetElement<RewardLineItem>("LeaderboardRewardLines", Mathf.Min(k, element - 1)));
            item.transform.SetParent(m_scrollRectRewards.content);
            DisplayAllRewards(rankRewards[k], item);
        }

        // Wait for all UI elements to be redimensionned correctly
        StartCoroutine(LateStart());
    }

    private IEnumerator LateStart()
    {
        // Wait for all UI elements to be redimensionned correctly
        yield return null;
        // A value of 1 scrolls the view to its top.
        m_scrollRectRewards.verticalNormalizedPosition = 1;
    }

    private void DisplayAllRewards(LeaderboardRewardModel rewardModel, RewardLineItem lineItem)
    {
        // A null tier hides its line instead of filling it.
        if (rewardModel == null)
        {
            lineItem.gameObject.SetActive(false);
            return;
        }

        lineItem.Init(rewardModel);
        DisplayRewards(rewardModel.m_itemRewards, lineItem.rtRewards, lineItem.fAnchor, m_fRewardWidth);
    }
}

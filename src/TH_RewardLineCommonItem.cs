/*
 * Fills a reward line for a reward counted in items. It shows the remaining count and the player's
 * found count in localized texts with %VALUE% replaced. It also shows the reward value and
 * recolours the line once every item is found. Init replaces the base version without calling it,
 * so the description text and the base found-by-player styling are not applied here.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

//----------------------------------------------------------------------------

public class TH_RewardLineCommonItem : TH_RewardLineItem
{
	[SerializeField] private TextMeshProUGUI			m_foundItemsText				= null;
	[SerializeField] private TextMeshProUGUI			m_remainingText					= null;

	//	INIT
	//----------------------------------------
	public override void Init( Sprite rewardImg, TreasureReward reward )
	{
		m_rewardImg.sprite		= rewardImg;

		string	sTxt1			= lwSingleton<lwLanguageManager>.instance.GetString( GameParams.localizationKeys.sRemainingItemValueTextId );
		// Remaining = total minus found, e.g. 10 total and 7 found gives "3".
		string	sTxt2			= ( reward.m_nTotalCount - reward.m_nTotalFound ).ToString();

		// The colour tag is left open, so it colours everything after it in the text.
		if ( reward.IsAllFound() )	sTxt2 = "<color=#0fffa6>" + sTxt2;

		sTxt1					= sTxt1.Replace( "%VALUE%", sTxt2 );
		m_remainingText.text	= sTxt1;


		sTxt1					= lwSingleton<lwLanguageManager>.instance.GetString( GameParams.localizationKeys.sFoundItemValueTextId );
		sTxt2					= reward.m_nTotalFoundByPlayer.ToString();
		// The player's count is highlighted as soon as they found at least one item.
		if ( reward.m_nTotalFoundByPlayer > 0 )	sTxt2 = "<color=#0fffa6>" + sTxt2;

		sTxt1					= sTxt1.Replace( "%VALUE%", sTxt2 );
		m_foundItemsText.text	= sTxt1;

		bool	bAllFound		= reward.IsAllFound();
		string	sRewardValue	= reward.GetRewardStringValue();
		if ( bAllFound )
		{
			sRewardValue			= "<color=#3c328e>" + sRewardValue;
			m_rewardGradient.SetActive( false );
			m_arrowBkg.color		= TH_RewardLineItem.m_foundArrowBkgColor;
		}

		m_rewardValue.text		= sRewardValue;
	}
}

/*
 * Fills the treasure hunt reward menu. It shows the big chest value and description. Then it adds
 * one line for each treasure type from 1 to 17 that has a main reward, under the scroll view's
 * content. Types 1 to 3 use line prefab 0 and the others use prefab 1. The icon for type n is
 * mainRewards[n].
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

//------------------------------------------------------------------------------

public class TreasureHuntRewardMenu : GameMenu
{
	//	MEMBERS
	//--------------------------
	[SerializeField]	private		ScrollRect					m_scrollRectRewards		= null;
	[SerializeField]	private		TextMeshProUGUI				m_bigChestValue			= null;
	[SerializeField]	private		lwLocalizedTextMP			m_bigChestDesc			= null;

	private				TreasureHuntController					m_thController			= null;




	//	INIT
	//--------------------------
	public void Init( TreasureHuntController thController, Sprite[] mainRewards )
	{
		m_thController					= thController;

		TreasureReward		reward		= m_thController.GetTreasureMainReward( TreasureType.BigChest );
		m_bigChestValue.text			= reward.GetRewardStringValue();
		m_bigChestDesc.SetTextId( reward.GetRewardDescTextId() );

		for ( int n = 1; n < 18; ++n )
		{
			// Types 1, 2 and 3 are the common ones and get the count-based line.
			bool					 bRewardCommon	= n <= 3;
			TreasureReward			reward1		= m_thController.GetTreasureMainReward( (TreasureType)n );
			// Types without a reward get no line, so the list can have gaps.
			if ( reward1 != null )
			{
				TH_RewardLineItem	prefab		= lwAssetHolder.GetArrayAssetElement<TH_RewardLineItem>( "TreasureHuntRewardLines", bRewardCommon ? 0 : 1 );
				TH_RewardLineItem	rewardItem	= Instantiate( prefab );
				// mainRewards is indexed by type number, so it needs an entry at each index used,
				// up to 17.
				rewardItem.Init( mainRewards[ n ], reward1 );
				rewardItem.transform.SetParent( m_scrollRectRewards.content );
			}
		}

		// 1 is the top of the list.
		m_scrollRectRewards.verticalNormalizedPosition	= 1;
	}
}

/*
 * Shows whether a treasure reward is still to find. A found reward, or one forced to found, gets
 * an empty text and a grey icon and background. Otherwise the reward's value is shown in white.
 * SetStatus stores the reward and the flag and then refreshes; with a null reward and no force
 * flag, nothing changes.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

//----------------------------------------------------------------------------

public class TreasureHuntRewardStatus : MonoBehaviour
{
	//	CONST
	//----------------------------------------
	private static readonly Color	FOUND_COLOR		= new Color( 0.588f, 0.588f, 0.588f );
	private static readonly Color	NOT_FOUND_COLOR	= new Color( 1.0f, 1.0f, 1.0f );

	private TreasureReward			_mReward		= null;		//	Reference for update on player found

	//	MEMBERS
	//----------------------------------------
	[SerializeField] private TextMeshProUGUI			m_txtStatus			= null;
	[SerializeField] private Image						m_iconReward		= null;
	[SerializeField] private Image						m_bkgReward			= null;

	private	bool										m_bForceFound		= false;




	//	SET STATUS
	//----------------------------------------
	public void SetStatus( TreasureReward reward, bool bForceFound = false)
	{
		_mReward							= reward;
		m_bForceFound						= bForceFound;

		RefreshStatus();
	}

	private void RefreshStatus()
	{
		if ( _mReward != null || m_bForceFound )
		{
			// With a null reward this branch is reached only when forced, and the || stops before
			// the reward is used.
			if ( m_bForceFound || _mReward.IsAllFound() )
			{
				m_txtStatus.text			= string.Empty;
				m_iconReward.color			= FOUND_COLOR;
				m_bkgReward.color			= FOUND_COLOR;
			}
			else
			{
				// Shows the reward's value, not the count of items left.
				m_txtStatus.text			= _mReward.m_reward.nValue.ToString();
				m_iconReward.color			= NOT_FOUND_COLOR;
				m_bkgReward.color			= NOT_FOUND_COLOR;
			}
		}
	}
}

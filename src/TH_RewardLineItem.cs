/*
 * Base script for one reward line. Init sets the icon, description id and value text. Once every
 * item is found, it hides the gradient and recolours the line. Lines found entirely by the player
 * get the highlighted colours, an optional glow and the localized found-item text. Lines finished
 * by others get darker colours and a violet found text. Subclasses override Init and read these
 * protected fields and colours.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

//----------------------------------------------------------------------------

public class TH_RewardLineItem : MonoBehaviour
{
	//	CONST
	//----------------------------------------
	protected const string			VIOLET_TEXT						= "#3c328e";

	//	MEMBERS
	//----------------------------------------
	[SerializeField] protected Image				m_rewardImg				= null;
	[SerializeField] protected TextMeshProUGUI		m_rewardValue			= null;
	[SerializeField] protected lwLocalizedTextMP	m_rewardDesc			= null;
	[SerializeField] protected Image				m_rewardValueBkg		= null;
	[SerializeField] protected GameObject			m_rewardFoundGlow		= null;
	[SerializeField] protected GameObject			m_rewardGradient		= null;
	[SerializeField] protected Image				m_arrowBkg				= null;
	[SerializeField] protected Image				m_itemBkg				= null;

	//	COLORS
	//----------------------------------------
	protected static readonly Color m_highlitedItemBkg				= new Color( 0.235f, 0.196f, 0.6f	);
	/// <summary>
	/// Three-argument Color keeps alpha at 1; channels are 0–1, not 0–255.
	/// </summary>
	protected static readonly Color m_foundValueBkgColor			= new Color( 0.098f, 0.055f, 0.29f	);
	protected static readonly Color	m_foundByMeValueBkgColor		= new Color( 0.035f, 0.623f, 0.353f	);
	protected static readonly Color m_foundArrowBkgColor			= new Color( 0.078f, 0.031f, 0.204f	);
	protected static readonly Color m_foundByMeArrowBkgColor		= new Color( 0.141f, 0.055f, 0.376f	);



	//	INIT
	//----------------------------------------
	public virtual void Init( Sprite rewardImg, TreasureReward reward )
	{
		m_rewardImg.sprite		= rewardImg;
		m_rewardDesc.SetTextId( reward.GetRewardDescTextId() );

		bool	bAllFound		= reward.IsAllFound();
		bool	bAllFoundByMe	= reward.IsAllFoundByPlayer();
		string	sRewardValue	= reward.GetRewardStringValue();
		if ( bAllFound )
		{
			m_rewardGradient.SetActive( false );

			// The player branch needs both every item found and every item found by the player.
			if ( bAllFoundByMe )
			{
				m_arrowBkg.color		= m_foundByMeArrowBkgColor;
				m_itemBkg.color			= m_highlitedItemBkg;
				// Glow and value background are optional on the prefab and are null-checked; the
				// other fields are used without checks.
				if ( m_rewardFoundGlow != null )	m_rewardFoundGlow.SetActive( true );
				if ( m_rewardValueBkg != null )		m_rewardValueBkg.color = m_foundByMeValueBkgColor;

				// The reward's own value string is dropped and replaced by the localized text.
				sRewardValue			= lwSingleton<lwLanguageManager>.instance.GetString( GameParams.localizationKeys.sFoundItemTextId );
			}
			else
			{
				m_arrowBkg.color		= m_foundArrowBkgColor;
				if ( m_rewardValueBkg != null )		m_rewardValueBkg.color = m_foundValueBkgColor;

				// The violet tag stays open, so the whole found text is coloured.
				sRewardValue			= "<color=#3c328e>" + lwSingleton<lwLanguageManager>.instance.GetString( GameParams.localizationKeys.sFoundTextId );
			}
		}

		m_rewardValue.text		= sRewardValue;
	}
}

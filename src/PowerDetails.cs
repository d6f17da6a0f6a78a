/*
 * Shows one power of a card as its icon at native size, together with either a background image or
 * a boost-point label, never both. Init stores the card and power index. RefreshDetails then fills
 * an optional TooltippableRect on the same object with the power's tooltip text for the card's
 * quality, and hands it an event trigger.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class PowerDetails : MonoBehaviour {
	//--- Constants ---------------------------
	public const float		MARGIN		= 8.0f;
	public const float		HEIGHT		= 80.0f;
	public const float		SPACING		= 2.0f;


	//--- Attributs --------------------------
	[SerializeField] private Image			m_imgBkg	= null;
	[SerializeField] private Image			m_imgPower	= null;
	[SerializeField] private TextMeshProUGUI m_txtPoints = null;

	private CardModel						m_cardModel;
	private int								m_nPowerCardIndex;

	//----------------------------------------


	//--- Methods ---
	public void Init(CardModel cardModel, int nPowerCardIndex, bool bShowBackground, bool bAddTooltipSpeedDetails, int nBoostPoint, 
					 EventTrigger loseEventsCatcher = null)
	{
		m_cardModel			= cardModel;
		m_nPowerCardIndex	= nPowerCardIndex;

		// One flag toggles the two in opposite directions, so exactly one is active. The points
		// text is set even while hidden.
		m_imgBkg.gameObject.SetActive(bShowBackground);
		m_txtPoints.gameObject.SetActive(!bShowBackground);
		m_txtPoints.text	= nBoostPoint.ToString();

		m_imgPower.sprite	= m_cardModel.GetCurrentPowerIcon(m_nPowerCardIndex, false);
		m_imgPower.SetNativeSize();

		RefreshDetails(bAddTooltipSpeedDetails, loseEventsCatcher);
	}
	private void RefreshDetails(bool bAddSpeed, EventTrigger loseEventsCatcher) {
		TooltippableRect tooltippableRect = GetComponent<TooltippableRect>();
		// Without a TooltippableRect the power has no tooltip, and the event catcher passed in is
		// ignored.
		if (tooltippableRect != null) {
			PowerUpParameters powerUpParams = m_cardModel.GetCurrentPowerParameters(m_nPowerCardIndex, 0);
			tooltippableRect.ForceDescription(powerUpParams.GetTooltipText(m_cardModel.eQuality, bAddSpeed));
			tooltippableRect.SetLoseEventsCatcher(loseEventsCatcher);
		}
	}
}

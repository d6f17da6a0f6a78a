/*
 * Card view for one roulette slot. Awake creates a CardGridView under m_rtCard, and Init fills
 * that view with a card model, so Init depends on Awake having run.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[AddComponentMenu("Scripts/UI/Launch Menu/UI Roulette slot element")]
public class UIRouletteSlotElement : UIBehaviour
{
	[SerializeField]
	private RectTransform m_rtCard; // Force CardGridView orientation

	private CardGridView m_cardGrid;

	public void Init(CardModel card)
	{
		m_cardGrid.Init(card, false, 296);
	}

	public void ShowHideBlurredVersion(bool bShow)
	{
	}

    protected override void Awake()
    {
	    base.Awake();
	    m_cardGrid = CardGridView.Create(m_rtCard, 1f);
	    ShowHideBlurredVersion(false);
	}
}

/*
 * Drives the horizontal strip of tier knobs and keeps it in step with the collection menu's
 * current tier. A scroll state of None, Manual or Automatic decides who moves the strip. While the
 * user drags, OnScrollChanged maps the scroll position to the nearest tier and asks the menu to
 * select it, and Refresh does not move the strip. Otherwise Refresh centres the current knob by
 * animating the normalized position through ScrollTo. Init creates one knob per tier. LateStart
 * waits for a horizontal layout and an active canvas and scroll rect, then sizes the content for
 * all knobs and scrolls to the start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class TierScrollView : MonoBehaviour {
	private enum ScrollType {
		None,
		Manual,
		Automatic,
	}
	private const float					LIST_PADDING = 20.0f;
	private const float					KNOB_SPACING = 30.0f;
	private readonly Vector2			KNOB_SIZE = new Vector2(150.0f, 170.0f);

	[SerializeField] private CanvasLayoutSelfController	m_layoutCtrl			= null;
	[SerializeField] private ScrollRect					m_scrollRectKnobs		= null;
	


	//--- Attributs ----------------------
	private bool						m_bIsLayoutReady;
	private Coroutine					m_tierScrollerRoutine;
	private ScrollType					m_eScrollType;

	private CardCollectionMenu			m_collectionMenu;
	private TierKnobView[]				m_knobs;





	//--- Methods ---
	public void OnScrollBegin() {
		// Manual stops Refresh and ScrollTo from moving the strip until OnScrollEnd.
		m_eScrollType = ScrollType.Manual;
	}
	public void OnScrollEnd() {
		m_eScrollType = ScrollType.None;
		// Passing -1 re-centres on the menu's current tier, which the drag may have changed.
		Refresh(-1);
	}
	public void OnScrollChanged() {
		if (m_eScrollType != ScrollType.Manual)
			return;

		float fViewportWidth	= m_scrollRectKnobs.GetComponent<RectTransform>().rect.width * 0.5f;
		float fExtremeWidth		= fViewportWidth - m_knobs[0].GetComponent<RectTransform>().sizeDelta.x * 0.5f - LIST_PADDING - KNOB_SPACING;
		// These map the raw normalized position onto a narrower range. An extreme offset of 0.25
		// gives a length of 0.8, so a raw 0 maps to 0.1 and a raw 1 maps to 0.9.
		float fExtremeOffset	= 2.0f * fExtremeWidth / m_scrollRectKnobs.content.sizeDelta.x;

		float fScrollerLength	= 1.0f / (1.0f + fExtremeOffset);
		float fScrollerPos		= m_scrollRectKnobs.horizontalNormalizedPosition * fScrollerLength + (1.0f - fScrollerLength) * 0.5f;
		// Positions outside 0 to 1 are ignored, leaving the selection unchanged.
		if (fScrollerPos < 0.0f || fScrollerPos > 1.0f)
			return;

		// Tiers are spaced evenly over 0 to 1. With 5 tiers the step is 0.25, so a position of 0.6
		// rounds to tier 2.
		float fKnobPosDelta		= 1.0f / (m_knobs.Length-1);
		int nCurrTier			= Mathf.RoundToInt(fScrollerPos / fKnobPosDelta);
		if (nCurrTier != m_collectionMenu.nCurrentTier)
			m_collectionMenu.SelectTier(nCurrTier, false, false);
	}

	public void Init(CardCollectionMenu collectionMenu) {
		m_collectionMenu = collectionMenu;

		int nTierCount = GameSingleton.instance.cardManager.nTierCount;
		m_knobs = new TierKnobView[nTierCount];
		for (int i = 0; i < nTierCount; i++) {
			TierKnobView knob = Instantiate(lwAssetHolder.GetArrayAssetElement<TierKnobView>("CardCollection", 3));
			knob.Init(collectionMenu, i);
			m_knobs[i] = knob;

			// Knobs are placed left to right starting at x 50, at a 180-unit pitch (150 width plus
			// 30 spacing).
			lwTools.SetParent(knob.GetComponent<RectTransform>(), m_scrollRectKnobs.content, new Vector2(50.0f + (KNOB_SIZE.x + KNOB_SPACING) * i, 0.0f), Vector3.one);
		}
	}

	/// <summary>
	/// Stops the running scroll animation, waits fDelay seconds (0.15 by default), then refreshes
	/// with the given tier.
	/// </summary>
	public IEnumerator RefreshDelayed(int nCurrentTier, float fDelay = 0.15f) {
		if (m_tierScrollerRoutine != null)
			StopCoroutine(m_tierScrollerRoutine);
		m_tierScrollerRoutine = null;
		StopCoroutine("RefreshDelayed");

		yield return new WaitForSeconds(fDelay);

		Refresh(nCurrentTier);
	}

	public void Unlock(int nTierIndex) {
		m_knobs[nTierIndex].Refresh();
	}

	public void Refresh(int nCurrentTier = -1) {
		// A negative tier keeps the knob selection as it is and only re-centres on the menu's
		// current tier. A given tier also updates which knob is selected.
		if (nCurrentTier < 0)
			nCurrentTier = m_collectionMenu.nCurrentTier;
		else {
			for (int i = 0; i < m_knobs.Length; i++)
				m_knobs[i].Select(i == nCurrentTier);
		}

		// While the user is dragging, the selection still updates but the strip is not moved.
		if (m_eScrollType == ScrollType.Manual)
			return;

		RectTransform rtKnob		= m_knobs[nCurrentTier].GetComponent<RectTransform>();
		float fViewportWidth		= m_scrollRectKnobs.GetComponent<RectTransform>().rect.width;
		// The target puts the knob's centre at the viewport centre. A knob at 410, 150 wide, in an
		// 800 viewport gives 85, which over a content width of 1000 becomes 0.085.
		float fPosX					= rtKnob.anchoredPosition.x + rtKnob.sizeDelta.x * 0.5f - fViewportWidth * 0.5f;
		fPosX						/= m_scrollRectKnobs.content.sizeDelta.x;

		ScrollTo(fPosX);
	}
	public void RefreshKnobs() {
		for (int i = 0; i < m_knobs.Length; i++)
			m_knobs[i].Refresh();
	}

	private void ScrollTo(float fNormPos) {
		if (m_eScrollType == ScrollType.Manual)
			return;

		// The completion callback resets the state to None only if it is still Automatic, so a
		// drag that starts mid-animation keeps Manual.
		m_eScrollType = ScrollType.Automatic;

		if (m_tierScrollerRoutine != null) {
			StopCoroutine(m_tierScrollerRoutine);
		}
		
		// Velocity is zeroed so scroll inertia does not fight the 0.2-second lerp from the current
		// position.
		m_scrollRectKnobs.velocity	= Vector2.zero;
		fNormPos					= Mathf.Clamp01(fNormPos);
		float fRefPosX				= m_scrollRectKnobs.horizontalNormalizedPosition;
		m_tierScrollerRoutine		= StartCoroutine(SelreniaTools.LerpRoutine(fRefPosX, fNormPos, 0.2f, false, (fValue) => { m_scrollRectKnobs.horizontalNormalizedPosition = fValue; }, () => {
			if (m_eScrollType == ScrollType.Automatic)
				m_eScrollType = ScrollType.None; }));
	}

	private void Awake() {
		m_layoutCtrl.AddLayoutReadyCallback(OnLayoutReady);
	}

	private void Start() {
		StartCoroutine(LateStart());
	}
	private IEnumerator LateStart() {
		// Waits for a horizontal layout, since OnLayoutReady ignores vertical ones.
		while (!m_bIsLayoutReady) {
			yield return null;
		}

		Canvas canvas = GetComponentInParent<Canvas>();
		while (!canvas.isActiveAndEnabled || !m_scrollRectKnobs.isActiveAndEnabled) {
			yield return null;
		}
		// One more frame passes after both are active before the content rect is read.
		yield return null;

		int nTierCount										= GameSingleton.instance.cardManager.nTierCount;
		// Sets the content's left offset from its current width, 180 units per tier and 100 more,
		// then scrolls to the start.
		m_scrollRectKnobs.content.offsetMin					= new Vector2(-100 - (KNOB_SIZE.x + KNOB_SPACING) * nTierCount + m_scrollRectKnobs.content.rect.size.x, m_scrollRectKnobs.content.offsetMin.y);
		m_scrollRectKnobs.horizontalNormalizedPosition		= 0.0f;
	}

	private void OnDestroy() {
		// Unregisters from the layout controller so it no longer calls back into this destroyed
		// view.
		if (m_layoutCtrl != null) {
			m_layoutCtrl.RemoveLayoutReadyCallback(OnLayoutReady);
			m_layoutCtrl = null;
		}
	}

	private void OnLayoutReady(bool bVertical) {
		if (!bVertical)
			m_bIsLayoutReady = true;
	}
}

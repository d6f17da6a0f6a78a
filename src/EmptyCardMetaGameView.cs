/*
 * Holds a fixed slot in the collection grid and borrows a CardMetagameView from a shared pool only
 * while the slot overlaps the scroll container. The view goes back to the pool when the slot
 * scrolls out. Init stores the card id, callbacks and pool, and records the slot's starting
 * anchored position, so Awake must already have cached the RectTransform. OnScrollChanged, called
 * by the owning tier on each scroll, shifts the slot horizontally from that default position,
 * tests overlap and calls Show. Show also clears a card's new flag once it is far enough in view,
 * and saves that change.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class EmptyCardMetaGameView : MonoBehaviour {
	//--- Attributs --------------------------------------


	private CardCollectionMenu			m_menu					= null;
	private uint						m_nCardId				= 0;
	private CardView.OnClickCallback	m_cbkClick				= null;
	private lwObjectPool				m_cardMetagameViewPool	= null;
	private GameObject					m_goCardMetagameView	= null;
	private CardMetagameView			m_cardMetagameView		= null;
	private System.Action				m_cbkLevelUpComplete;
	private RectTransform				m_rtSelf				= null;
	private Vector2						m_vDefaultPos;
	private float						m_fPosExtremity;

	//--- Properties --------------------------------------

	public uint nCardId {
		get { return m_nCardId; }
	}
	public CardMetagameView cardMetagameView { get { return m_cardMetagameView; } }

	//--- Methods -----------------------------------------


	public void Init(CardCollectionMenu menu, uint nCardId, lwObjectPool cardMetagameViewPool, float fPosExtremity, CardView.OnClickCallback cbkClick = null, System.Action cbkLevelUpComplete = null) {
		m_menu					= menu;
		m_nCardId				= nCardId;
		m_cbkClick				= cbkClick;
		m_cbkLevelUpComplete	= cbkLevelUpComplete;
		m_cardMetagameViewPool	= cardMetagameViewPool;
		// Stored as a magnitude; OnScrollChanged divides by it, and a zero extremity (single-column
		// tier) is treated as the midpoint ratio.
		m_fPosExtremity			= Mathf.Abs(fPosExtremity);

		// This baseline is what OnScrollChanged resets to on every call, so horizontal shifts
		// never accumulate across scroll events.
		m_vDefaultPos = m_rtSelf.anchoredPosition;
	}
	public void Show(bool bShow, RectTransform rContainer = null) {
		// Whether a pooled object is held is the shown state. Show only borrows or returns a view
		// when the requested state differs from it.
		bool bShown = (m_goCardMetagameView != null);
		if (bShow != bShown) {
			if (bShow) {
				m_goCardMetagameView = m_cardMetagameViewPool.GetInstance();
				lwTools.SetParent(m_goCardMetagameView.transform, transform, Vector3.zero, Vector3.one);
				m_cardMetagameView = m_goCardMetagameView.GetComponent<CardMetagameView>();
				m_cardMetagameView.Init(m_menu, m_nCardId, CardMetagameView.Context.Collection, m_cbkClick, m_cbkLevelUpComplete);
			}
			else {
				m_cardMetagameView.Pool(false);
				m_cardMetagameViewPool.PoolObject(m_goCardMetagameView);
				m_goCardMetagameView = null;
				m_cardMetagameView = null;
			}
		}
		else if (bShow && m_cardMetagameView != null && rContainer != null) {
			CardModel cardModel = m_cardMetagameView.model;
			if (cardModel.bNew && !cardModel.bIsLocked) {
				// Overlap is tested here with a margin of minus the slot's width, a different
				// margin from the zero OnScrollChanged uses to decide showing.
				if (SelreniaTools.Overlap(rContainer, m_rtSelf, -m_rtSelf.sizeDelta.x)) {
					GameSingleton gameSingleton	= GameSingleton.instance;
					// The seen state is cleared locally, queued as an offline card update, sent
					// over the network and saved, and then the view redraws its new-state display.
					cardModel.bNew				= false;
					gameSingleton.offlineActions.AddCardUpdate(cardModel);
					gameSingleton.network.CardInfoUpdate(cardModel, null, null);
					gameSingleton.Save(GameSave.Context.EmptyCardMetagameView);
					m_cardMetagameView.RefreshNewState();
				}
			}
		}
	}

	public void OnScrollChanged(RectTransform rContainer, float fPosScaleOffset) {
		// The shift scales with the slot's own default x and the absolute scale offset, so slots
		// nearer the tier centre move less.
		float fExtOffset	= m_vDefaultPos.x * Mathf.Abs(fPosScaleOffset);
		m_rtSelf.anchoredPosition = m_vDefaultPos;

		float	fPosMax		= m_fPosExtremity;
		float	fPosX		= m_vDefaultPos.x + fPosMax;
		// With an extremity of 495, a slot at x -495 gets ratio 0 and one at 495 gets ratio 1. A
		// negative scale offset flips this, so a slot at -495 shifts by -495 times the offset
		// magnitude while one at 495 stays put.
		float	fRatio		= (fPosMax > 0.0f) ? 0.5f * fPosX / fPosMax : 0.5f;
		if (fPosScaleOffset < 0.0f)
			fRatio = 1.0f - fRatio;
		m_rtSelf.anchoredPosition += new Vector2(fExtOffset * fRatio, 0.0f);

		bool bShow	= SelreniaTools.Overlap(rContainer, m_rtSelf, 0.0f);
		Show(bShow, rContainer);
	}


	//--- MonoBehaviour implementation ---
	private void Awake() {
		// Init reads this cached transform, so Awake must run before Init.
		m_rtSelf = lwTools.GetComponentSafe<RectTransform>(gameObject);
	}


	private void OnDestroy() {
		m_cbkClick = null;

		// A borrowed view is handed back to the pool before this slot goes away.
		if (m_goCardMetagameView != null) {
			m_cardMetagameView.Pool(true);
			m_cardMetagameViewPool.PoolObject(m_goCardMetagameView);
			m_goCardMetagameView	= null;
			m_cardMetagameView		= null;
		}
		m_cardMetagameViewPool	= null;
		m_cbkLevelUpComplete	= null;
	}
}

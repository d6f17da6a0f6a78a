/*
 * Builds one tier of the card collection as a two-row grid of EmptyCardMetaGameView slots, then
 * stretches, shifts and fades the tier as the collection scrolls. Init sorts the tier's card
 * models, creates one slot per card, sizes the tier from its column count and records its default
 * x position. Awake must run first, because Init uses the cached RectTransform. On each scroll,
 * OnScrollChanged widens the focused tier by the scale offset and returns the offset that half its
 * growth produces. Tiers before the focused index add the passed offset to their position and
 * tiers after subtract it. Tiers out of view go transparent and hide their cards; visible ones
 * update their separator and every slot.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TierCollectionView : MonoBehaviour {
	public const float					TIER_PADDING	= 150.0f;
	private const int					LINE_COUNT		= 2;


	/// <summary>
	/// Card size plus padding (330 by 552), the step between grid cells. It is set in the static
	/// constructor so both fields it depends on are already initialised.
	/// </summary>
	public static readonly Vector2		CARD_LAYOUT_SIZE;
	private static readonly Vector2		CARD_PADDING = new Vector2(0.0f, 62.0f);
	private static readonly Vector2		CARD_SIZE = new Vector2(330.0f, 490.0f);

	[SerializeField] private RectTransform	m_rtCards		= null;
	[SerializeField] private Image			m_imgSeparator	= null;

	//--- Attributs ------------------------------------------------------------

	private EmptyCardMetaGameView[]		m_emptyCardViewArray		= null;
	private int							m_nTierIndex				= 0;
	private float						m_fDefaultWidth				= -1.0f;	// -1.0f means not inited
	private CanvasGroup					m_canvasGroup				= null;
	private RectTransform				m_rtSelf					= null;
	private float						m_fDefaultPos;
	

	//--- Properties ---
	public bool bLocked {
		get {
			return GameSingleton.instance.cardManager.IsTierLocked(m_nTierIndex);
		}
	}
	public EmptyCardMetaGameView[] emptyCardsView {
		get { return m_emptyCardViewArray; }
	}
	public int nCardCount {
		get { return m_emptyCardViewArray.Length; }
	}
	public float fDefaultPos {
		get { return m_fDefaultPos; }
	}
	public float fDefaultWidth {
		get { return m_fDefaultWidth; }
	}
	public float fCurrentWidth {
		get { return m_rtSelf.sizeDelta.x; }
	}

	//--- Methods ---

	static TierCollectionView() {
		CARD_LAYOUT_SIZE = CARD_SIZE + CARD_PADDING;
	}
	public void Init(CardCollectionMenu menu, lwObjectPool cardMetagameViewPool, int nTierIndex, CardView.OnClickCallback cardClickCbk) {
		GameSingleton	gameSingleton	= GameSingleton.instance;
		CardManager		cardManager		= gameSingleton.cardManager;
		
		m_nTierIndex	= nTierIndex;
		name			= "Tier" + (m_nTierIndex+1);

		CardModel[] cardModels = cardManager.GetTierCardModels(m_nTierIndex);
		// Array.Sort uses CardModel's own ordering, which fixes the grid slot each card lands in.
		Array.Sort(cardModels);
		
		// Create and add cards
		InitCards(menu, cardMetagameViewPool, cardModels, cardClickCbk);

		// This is the baseline that UpdateTierWidth offsets from on every scroll.
		m_fDefaultPos	= m_rtSelf.anchoredPosition.x;
	}
	/// <summary>
	/// Returns null both for an unknown id and for a known card whose slot currently holds no
	/// pooled view.
	/// </summary>
	public CardMetagameView GetCardView(uint nCardId) {
		for (int i = 0; i < m_emptyCardViewArray.Length; i++) {
			if (m_emptyCardViewArray[i].nCardId == nCardId)
				return m_emptyCardViewArray[i].cardMetagameView;
		}

		return null;
	}

	/// <summary>
	/// Out-of-range indices return null. The model comes from the card manager, so this works even
	/// while the slot shows no view.
	/// </summary>
	public CardModel GetCardModel(int nIndex) {
		if (nIndex < 0 || nIndex >= m_emptyCardViewArray.Length)
			return null;

		CardManager cardManager	= GameSingleton.instance.cardManager;
		return cardManager.GetCardModel(m_emptyCardViewArray[nIndex].nCardId);
	}
	public int GetCardIndex(uint nCardId) {
		for (int i = 0; i < m_emptyCardViewArray.Length; i++) {
			if (m_emptyCardViewArray[i].nCardId == nCardId)
				return i;
		}

		return -1;
	}

	public RectTransform GetCardTransform(uint nCardId) {
		for (int i = 0; i < m_emptyCardViewArray.Length; i++) {
			if (m_emptyCardViewArray[i].nCardId == nCardId)
				return m_emptyCardViewArray[i].GetComponent<RectTransform>();
		}
		return null;
	}

	public float OnScrollChanged(RectTransform rContainer, float fPosScaleOffset, int nFocusedTierIndex, float fPosOffset) {
		// Update transform
		UpdateTierWidth(fPosScaleOffset, nFocusedTierIndex, fPosOffset);
		if (nFocusedTierIndex == m_nTierIndex)
			fPosOffset = (m_fDefaultWidth - m_rtSelf.sizeDelta.x) * 0.5f;

		// Update group alpha (visible or not)
		bool bShow = SelreniaTools.Overlap(rContainer, m_rtSelf, 100.0f);
		m_canvasGroup.alpha = bShow ? 1.0f : 0.0f;

		// Update cards
		if (!bShow)
			HideAllCards();
		else {
			UpdateSeparator(fPosScaleOffset, nFocusedTierIndex == m_nTierIndex);

			for (int i = 0; i < m_emptyCardViewArray.Length; i++)
				m_emptyCardViewArray[i].OnScrollChanged(rContainer, (nFocusedTierIndex == m_nTierIndex) ? fPosScaleOffset : 0.0f);
		}

		// The focused tier returns its computed offset; other tiers return the one passed in.
		return fPosOffset;
	}

	public void HideAllCards() {
		for (int i = 0; i < m_emptyCardViewArray.Length; i++)
			m_emptyCardViewArray[i].Show(false);
	}


	//--- MonoBehaviour implementation ---
	private void Awake() {
		m_canvasGroup = GetComponent<CanvasGroup>();
		if (m_canvasGroup == null)
			m_canvasGroup = gameObject.AddComponent<CanvasGroup>();
		m_rtSelf = GetComponent<RectTransform>();
	}

	private void InitCards(CardCollectionMenu menu, lwObjectPool cardMetagameViewPool, CardModel[] cardModels, CardView.OnClickCallback cardClickCbk) {
		int nCardCount				= cardModels.Length;
		m_emptyCardViewArray		= new EmptyCardMetaGameView[nCardCount];
		float fPosExtremity			= 0.0f;
		// Columns are rounded up: 7 cards give 4 columns, and the last column holds a single card
		// on the top row.
		int nColumns				= Mathf.CeilToInt(1.0f * nCardCount / LINE_COUNT);
		// Iterating from the last card means fPosExtremity is taken from it before any slot's
		// Init, and every slot receives that same value.
		for (int i = nCardCount - 1; i >= 0; i--) {
			Vec2i coord	= new Vec2i(i % nColumns, i / nColumns);
			// The grid is centred on the container. With 4 columns, x runs -495, -165, 165, 495,
			// and the two rows sit at y 276 and -276.
			Vector2 vPos = new Vector2(-CARD_LAYOUT_SIZE.x * 0.5f * (nColumns - 1) + CARD_LAYOUT_SIZE.x * coord.x, 
									   CARD_LAYOUT_SIZE.y * 0.5f * (LINE_COUNT - 1) - CARD_LAYOUT_SIZE.y * coord.y);
			if (i == nCardCount-1)
				fPosExtremity = vPos.x;
			
			// Create card
			GameObject		goCard		= new GameObject();
			goCard.layer				= LayerMask.NameToLayer("UI");
			EmptyCardMetaGameView	card = goCard.AddComponent<EmptyCardMetaGameView>();
			RectTransform	rtCard		= card.GetComponent<RectTransform>();
			rtCard.sizeDelta			= CARD_SIZE;
			
			// Set layout
			lwTools.SetParent(rtCard, m_rtCards, vPos, Vector3.one);
			
			card.Init(menu, cardModels[i].GetId(), cardMetagameViewPool, fPosExtremity, cardClickCbk);
			m_emptyCardViewArray[i]	= card;
		}
		
		// Set tier width
		m_fDefaultWidth = CARD_LAYOUT_SIZE.x * nColumns + TIER_PADDING;
		m_rtSelf.sizeDelta = new Vector2(m_fDefaultWidth, 0.0f);
	}

	private void OnDestroy() {
		m_emptyCardViewArray = null;
	}

	private void UpdateTierWidth(float fPosScaleOffset, int nFocusedTierIndex, float fPosOffset) {
		if (nFocusedTierIndex == m_nTierIndex) {
			// The focused tier grows by the absolute scale offset and moves from its default
			// position by minus half of that growth.
			m_rtSelf.sizeDelta = new Vector2(m_fDefaultWidth * (1.0f + Mathf.Abs(fPosScaleOffset)), 0.0f);
			fPosOffset = (m_fDefaultWidth - m_rtSelf.sizeDelta.x) * 0.5f;
			m_rtSelf.anchoredPosition = new Vector2(m_fDefaultPos + fPosOffset, 0.0f);
		}
		else {
			m_rtSelf.sizeDelta = new Vector2(m_fDefaultWidth, 0.0f);
			// Tiers before the focused one add the offset and later tiers subtract it. With the
			// -147 example, earlier tiers move left by 147 and later ones right by 147.
			if (m_nTierIndex < nFocusedTierIndex)
				m_rtSelf.anchoredPosition = new Vector2(m_fDefaultPos + fPosOffset, 0.0f);
			else
				m_rtSelf.anchoredPosition = new Vector2(m_fDefaultPos - fPosOffset, 0.0f);
		}
	}
	private void UpdateSeparator(float fPosScaleOffset, bool bFocused) {
		RectTransform rt		= m_imgSeparator.rectTransform;
		float fPosCentered		= m_fDefaultWidth * 0.5f;
		
		// The separator stays centred for a focused tier with a negative offset, or an unfocused
		// tier with a zero or positive one.
		if ((bFocused && fPosScaleOffset < 0.0f) || (!bFocused && fPosScaleOffset >=0.0f))
			rt.anchoredPosition = new Vector2(fPosCentered, rt.anchoredPosition.y);
		else {

			// Otherwise it moves by a quarter of the tier width times the offset: width 1470 and
			// offset 0.2 put it at 735 plus 73.5.
			float fOffset = fPosCentered * fPosScaleOffset;
			rt.anchoredPosition	= new Vector2(fPosCentered + fOffset * 0.5f, rt.anchoredPosition.y);
		}
	}

	private void AddCardsChild(ref RectTransform rtChild, string sName) {
		RectTransform rtCards = m_rtCards.GetComponent<RectTransform>();
		GameObject	goChild	= new GameObject(sName);
		rtChild = goChild.AddComponent<RectTransform>();
		lwTools.SetParent(rtChild, rtCards, Vector2.zero, Vector3.one);
		rtChild.SetAsFirstSibling();
	}
}

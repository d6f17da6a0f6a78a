/*
 * Shows the items won from a chest one at a time, then gathers them into a recap row. Init hides
 * the parent's popups, picks a blister visual from the chest kind and orders the items. It then
 * shows the first item. OnItemBeingDiscovered plays the current item's sound. OnItemProcessed
 * moves the item's view into the recap and advances to the next item. Both read
 * m_currentRewardItemIndex, which indexes m_sortedRewardItems and m_sortedCardRectTransforms
 * alike. Taps fire OnSkip on the flagged child animators. ClosePopup hands the unsorted items to
 * the close callback and, unless told not to, restores the hidden popups.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

[AddComponentMenu("UI/Menus/Open Reward Menu")]
public class OpenRewardMenu : GameMenu
{
    /// <summary>
    /// Awake attaches the tap handler to this rect. The CanvasGroup found on it or on a parent then
    /// decides, through its interactable flag, whether taps count.
    /// </summary>
    [SerializeField, Header("Open Reward Menu")] private RectTransform m_tapToContinueRect;
    [SerializeField] private RectTransform m_blisterParentTransform;
    [SerializeField] private TextMeshProUGUI m_blisterNameText;
    /// <summary>
    /// Localization keys indexed by Blister; Init passes the chosen key to langManager.GetString
    /// for the blister title.
    /// </summary>
    [SerializeField] private BlisterNameArray m_blisterNames;
    [SerializeField] private RectTransform m_cardParentTransform;
    [SerializeField] private RectTransform m_cardParentRecapTransform;
    /// <summary>
    /// Per item type prefab that wraps each item in the recap row; a null entry makes
    /// OnItemProcessed build a bare GameObject with only a RectTransform instead.
    /// </summary>
    [SerializeField] private RecapRootPrefabArray m_cardRecapRootPrefab;
    /// <summary>
    /// Applied both to the recap root's localScale and to its LayoutElement sizes, so the layout
    /// reserves the scaled footprint; a 200x300 card at 0.5 reserves 100x150.
    /// </summary>
    [SerializeField] private float m_cardRecapScale;
    [SerializeField] private TextMeshProUGUI m_remainingItemCountText;
    [SerializeField] private TextMeshProUGUI m_cardOccurencesText;
    [SerializeField] private Image m_cardBackImage;
    [SerializeField] private CardBackArray m_cardBacks;
    /// <summary>
    /// Each entry pairs an animator with a flag mask; only the parameters in that mask are ever set
    /// on that animator.
    /// </summary>
    [SerializeField, HideInInspector] private AnimatorData[] m_childrenAnimators;

    private CanvasGroup m_tapToContinueCanvasGroup;
    private OnClose m_closeCallback;

    // datas
    private GameInventory.GameItem[] m_rewardedItems;
    /// <summary>
    /// Display order of the rewards; the very array passed to Init in upgrade FTUE, otherwise a
    /// copy ordered by RewardItemComparer.
    /// </summary>
    private GameInventory.GameItem[] m_sortedRewardItems;
    /// <summary>
    /// After the last OnItemProcessed this equals the item count, one past the end, which
    /// UpdateUIOnNewItem treats as the finished state.
    /// </summary>
    private int m_currentRewardItemIndex;
    /// <summary>
    /// One view per item, stored when the item becomes current so OnItemProcessed can reparent it
    /// into the recap.
    /// </summary>
    private RectTransform[] m_sortedCardRectTransforms;
    private bool m_bUseUpgradeFTUE;
    /// <summary>
    /// When set, closing leaves the parent popup root hidden and sibling popups transparent, and
    /// CloseMenu skips handing back head and foot menu needs.
    /// </summary>
    private bool m_bDontClose; 

	// Animator parameters hashes
	static private readonly int ms_remainingItemCountAnimationInteger = Animator.StringToHash("RemainingItemCount");
    static private readonly int ms_onSkipAnimationTrigger = Animator.StringToHash("OnSkip");
    static private readonly int ms_isCardNewAnimationBoolean = Animator.StringToHash("IsCardNew");
    static private readonly int ms_onNextCardAnimationTrigger = Animator.StringToHash("OnNextCard");
    static private readonly int ms_onUpgradeFTUEAnimationTrigger = Animator.StringToHash("OnUpgradeFTUE");

    // public

    public delegate void OnClose(GameInventory.GameItem[] rewardedItems);

    /// <summary>
    /// Fades every popup of the parent to alpha 0 and hides the parent's popup root; ClosePopup
    /// undoes both unless bDontClose. With an empty rewardedItems, UpdateUIOnNewItem starts in the
    /// finished state, since 0 - 0 - 1 = -1 remaining.
    /// </summary>
    public void Init(GameInventory.Chest eChest, GameInventory.GameItem[] rewardedItems, bool bUpgradeFTUE, OnClose closeCallback = null, bool bDontClose = false)
    {
        m_bDontClose = bDontClose;
        
        for (int i = m_parentMenu.nPopupCount - 1; i >= 0; --i) 
        {		
            GameMenu menu = m_parentMenu.GetPopup(i);
            // Popups without a root or without a CanvasGroup on it are left as they are.
            if (menu.m_rtPopupRoot != null) 
            {
                CanvasGroup canvasGroup = menu.m_rtPopupRoot.GetComponent<CanvasGroup>();
                if(canvasGroup != null)
                    canvasGroup.alpha = 0;
            }
        }		
        m_parentMenu.m_rtPopupRoot.gameObject.SetActive(false);

        m_closeCallback = closeCallback;

        m_rewardedItems = rewardedItems;
        m_bUseUpgradeFTUE = bUpgradeFTUE;

        // Instantiate Blister
        Blister eBlister;
        // Both bundle chests reuse the Epic blister, and any chest kind not listed falls back to
        // Common.
        switch (eChest)
        {
            case GameInventory.Chest.StarterBundle:     eBlister = Blister.Epic    ; break;
            case GameInventory.Chest.TierBundle:        eBlister = Blister.Epic    ; break;

            case GameInventory.Chest.Common:            eBlister = Blister.Common; break;
            case GameInventory.Chest.Rare:              eBlister = Blister.Rare; break;
            case GameInventory.Chest.Epic:              eBlister = Blister.Epic; break;
            case GameInventory.Chest.Legendary:         eBlister = Blister.Legendary; break;
            case GameInventory.Chest.Starter:           eBlister = Blister.Starter; break;
            case GameInventory.Chest.Tutorial:          eBlister = Blister.Tutorial; break;

            case GameInventory.Chest.SingleCard:        eBlister = Blister.SingleCard; break;

            default: eBlister = Blister.Common; break;
        }
        m_blisterNameText.text = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager.GetString(m_blisterNames[eBlister]);
        // The asset is picked by the enum's integer value, so Blister's order must match the
        // "OpenRewardMenu_Blister" asset array.
        GameObject blisterAsset = lwAssetHolder.GetArrayAssetElement<GameObject>("OpenRewardMenu_Blister", (int)eBlister);
        GameObject blisterGO = GameObject.Instantiate(blisterAsset);
        RectTransform blisterRect = blisterGO.GetComponent<RectTransform>();
        blisterRect.SetParent(m_blisterParentTransform, false);

        // Sort Rwards
        if (m_bUseUpgradeFTUE)
        {
            // In upgrade FTUE the items are shown in the order given, with no sorting.
            m_sortedRewardItems = rewardedItems;
        }
        else
        {
            // Ordered by RewardItemComparer: currency first, then tickets, then cards by quality.
            lwMultiSet<GameInventory.GameItem> sortedRewardItemsSet = new lwMultiSet<GameInventory.GameItem>(rewardedItems.Length, rewardedItems, new RewardItemComparer());
            m_sortedRewardItems = sortedRewardItemsSet.ToArray();
        }

        // One slot per item, filled by UpdateUIOnNewItem as each item becomes current.
        m_sortedCardRectTransforms = new RectTransform[m_sortedRewardItems.Length];

        // Init UI
        m_currentRewardItemIndex = 0;
        UpdateUIOnNewItem();
    }

    /// <summary>
    /// Card items play a sound chosen by the card's quality; ticket and other items play nothing.
    /// The current index must still point at a valid item, so this has to be called before
    /// OnItemProcessed advances it.
    /// </summary>
    public void OnItemBeingDiscovered()
    {
        GameInventory.ItemType eItemType = m_sortedRewardItems[m_currentRewardItemIndex].eType;
        switch(eItemType)
        {
            case GameInventory.ItemType.Currency:
            {
                m_pGame.sound.PlayMenuUI(SoundManager.Menu.ChestStandardReward);
            }
            break;

            case GameInventory.ItemType.Card:
            {
                CardModel cardModel = m_pGame.cardManager.GetCardModel((uint)m_sortedRewardItems[m_currentRewardItemIndex].nIndex);
                m_pGame.sound.PlayOpeningSequenceChest(cardModel.eQuality);
            }
            break;
        }
    }

    /// <summary>
    /// The order of steps matters. The recap move uses the current index. The index is then
    /// incremented, and UpdateUIOnNewItem builds the next view from it. OnNextCard fires last, so
    /// animators already hold the new RemainingItemCount and IsCardNew values when they react.
    /// </summary>
    public void OnItemProcessed()
    {
		if (m_sortedCardRectTransforms[m_currentRewardItemIndex] != null)
		{
			// The size is read from sizeDelta before reparenting, so it is the card's own unscaled
			// size times the recap scale.
			Vector2 scaledSize = m_sortedCardRectTransforms[m_currentRewardItemIndex].sizeDelta * m_cardRecapScale;
			GameInventory.ItemType eItemType = m_sortedRewardItems[m_currentRewardItemIndex].eType;

			GameObject recapPrefab;
			if(m_cardRecapRootPrefab[eItemType] == null)
            {
                recapPrefab = new GameObject();
                recapPrefab.AddComponent<RectTransform>();
            }
            else
            {
                recapPrefab = GameObject.Instantiate(m_cardRecapRootPrefab[eItemType]);
            }
			// The object name is one-based, so index 0 becomes "Reward 1".
			recapPrefab.name = $"Reward {m_currentRewardItemIndex + 1}";

            RectTransform root = recapPrefab.GetComponent<RectTransform>();
			root.SetParent(m_cardParentRecapTransform, false);
			root.localScale = Vector3.one * m_cardRecapScale;

			// localScale does not change the size a layout group sees. Min and preferred sizes are
			// therefore both set to the scaled size so the row reserves exactly that space.
			LayoutElement layoutElement = recapPrefab.AddComponent<LayoutElement>();
			layoutElement.minWidth = scaledSize.x;
			layoutElement.minHeight = scaledSize.y;
			layoutElement.preferredWidth = scaledSize.x;
			layoutElement.preferredHeight = scaledSize.y;

			m_sortedCardRectTransforms[m_currentRewardItemIndex].SetParent(root, false);
			// As first child, the card is drawn beneath any other children of the recap prefab,
			// because earlier siblings render first in uGUI.
			m_sortedCardRectTransforms[m_currentRewardItemIndex].SetAsFirstSibling();
		}

        ++m_currentRewardItemIndex;
        UpdateUIOnNewItem();

		for (int nAnimatorIndex = 0; nAnimatorIndex < m_childrenAnimators.Length; ++nAnimatorIndex)
		{
			if ((m_childrenAnimators[nAnimatorIndex].parameters & AnimatorParameter.OnNextCard) != 0)
			{
				m_childrenAnimators[nAnimatorIndex].animator.SetTrigger(ms_onNextCardAnimationTrigger);
			}
		}
    }

    /// <summary>
    /// Destroys the menu and passes WarnListenersOnClose to the base close. Unless m_bDontClose is
    /// set, it then re-shows the parent root and sets every parent popup's CanvasGroup back to
    /// alpha 1, mirroring Init.
    /// </summary>
    public void ClosePopup()
    {
        ClosePopup(true, WarnListenersOnClose);
        
        if (!m_bDontClose) 
        {
            m_parentMenu.m_rtPopupRoot.gameObject.SetActive(true);
            
            for (int i = 0; i < m_parentMenu.nPopupCount; ++i) 
            {		
                GameMenu menu = m_parentMenu.GetPopup(i);
                if (menu.m_rtPopupRoot != null) 
                {
                    CanvasGroup canvasGroup = menu.m_rtPopupRoot.GetComponent<CanvasGroup>();
                    if(canvasGroup != null)
                        canvasGroup.alpha = 1;
                }
            }		
        }
    }

    // GameMenu

    protected override void CloseMenu(bool bDestroyMenu, System.Action action = null, float fDelayAfterFade = 0)
    {
        PlayPopupAnimation(false);

        // Head and foot menu needs are handed back only when this popup asked for them and the
        // parent did not; both sides are then cleared.
        if (m_bIsPopup && (m_parentMenu != null) && (!m_bDontClose) )
        {
            if (!m_parentMenu.m_bShowHeadMenu && m_bShowHeadMenu)
            {
                m_parentMenu.SetPopupNeedHeadMenu(false);
                m_bShowHeadMenu = false;
            }

            if (!m_parentMenu.m_bShowFootMenu && m_bShowFootMenu)
            {
                m_parentMenu.SetPopupNeedFootMenu(false);
                m_bShowFootMenu = false;
            }

            if (m_parentMenu.m_rtPopupRoot != null)
            {
				m_parentMenu.m_rtPopupRoot.gameObject.SetActive(true);
            }
        }

        // Both branches fade over FADE_DURATION and pass action and delay through.
        if (bDestroyMenu)
            DestroyMeWithFadeOut(GameConstants.FADE_DURATION, action, fDelayAfterFade);
        else
            DeactiveMeWithFadeOut(GameConstants.FADE_DURATION, action, fDelayAfterFade);

        // The base close callback fires right away, not after the fade.
        if (m_closeCbk != null)
            m_closeCbk();

        // Only a non-popup use outside the core loop moves the popup queue on.
        if (!m_bIsPopup && !m_pGame.state.IsInState(GameState.StateType.CORELOOP))
        {
            m_pGame.popupManager.DisplayNextPopup();
        }   
    }

    /// <summary>
    /// Clears OnUpgradeFTUE on the flagged animators; UpdateUIOnNewItem sets it again to
    /// m_bUseUpgradeFTUE when the next item is shown.
    /// </summary>
    public void OnClickUpgradeFTUE()
    {
        for (int nAnimatorIndex = 0; nAnimatorIndex < m_childrenAnimators.Length; ++nAnimatorIndex)
        {
            if ((m_childrenAnimators[nAnimatorIndex].parameters & AnimatorParameter.OnUpgradeFTUE) != 0)
            {
                // The parameter is driven as a bool, here and in UpdateUIOnNewItem alike.
                m_childrenAnimators[nAnimatorIndex].animator.SetBool(ms_onUpgradeFTUEAnimationTrigger, false);
            }
        }
    }

    // MonoBehaviour

    protected override void Awake()
    {
        base.Awake();
        // GetComponentInParent also checks this object itself; a null result makes OnPointerClick
        // accept every tap.
        m_tapToContinueCanvasGroup = m_tapToContinueRect.GetComponentInParent<CanvasGroup>();

        EventTrigger trigger = m_tapToContinueRect.gameObject.AddComponent<EventTrigger>();
        var pointerClick = new EventTrigger.Entry();
        pointerClick.eventID = EventTriggerType.PointerClick;
        pointerClick.callback.AddListener(OnPointerClick);
        // Assigning a new list replaces any triggers already on the EventTrigger, leaving the
        // click entry as the only one.
        trigger.triggers = new List<EventTrigger.Entry>() { pointerClick };
    }

    void OnEnable()
    {
        // OnDisable re-enables both menus, and its ambiance call passes 1 where this one passes
        // 0.25.
        m_pGame.headMenu.Enable(false);
        m_pGame.footMenu.Enable(false);

        m_pGame.sound.PlayMenuUI(SoundManager.Menu.ChestOpening);
        m_pGame.sound.ChangeAmbianceVolume(0.25f, 2.5f);
    }

    void OnDisable()
    {
        // The singleton is checked first because OnDisable also runs during teardown, when game
        // objects may already be gone.
        if (lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid())
        {
            if (m_pGame.headMenu != null)
            {
                m_pGame.headMenu.Enable(true);
            }
            if (m_pGame.footMenu != null)
            {
                m_pGame.footMenu.Enable(true);
                // Collection and quest notifications are refreshed since the rewards may have
                // changed them.
                m_pGame.footMenu.UpdateCollectionNotifications();
                m_pGame.footMenu.UpdateQuestsNotification();

                // The EndOpenCrate tutorial step is tested only while the tutorial is on and
                // shuffle is still locked.
                if (m_pGame.tutoManager.bTutoOn)
                {
                    if (m_pGame.tutoManager.bShuffleUnlocked == false)
                    {
                        m_pGame.TestMetaTutoStep(MetaTutoStep.Context.EndOpenCrate);
                    }
                }
            }
            if (m_pGame.currencyMgr != null)
            {
                // Force dequeue of remaining rewards
                m_pGame.currencyMgr.DequeueOperations(int.MaxValue);
            }

            if (m_pGame.sound != null)
                m_pGame.sound.ChangeAmbianceVolume(1, 2.5f);
        }
    }

    // Private - UI

    private void UpdateUIOnNewItem()
    {
        // Items left after the current one: with 5 items, index 0 gives 4 and index 4 gives 0.
        // Index 5, after the last item, gives -1, and no item is read.
        int nRemainingCount = m_sortedRewardItems.Length - m_currentRewardItemIndex - 1;
        GameInventory.ItemType eItemType = nRemainingCount >= 0 ? m_sortedRewardItems[m_currentRewardItemIndex].eType : GameInventory.ItemType.None;
        // A card model is looked up only for card items, so it stays null for every other type and
        // for the finished state.
        CardModel cardModel = (nRemainingCount >= 0 && eItemType == GameInventory.ItemType.Card) ? m_pGame.cardManager.GetCardModel((uint)m_sortedRewardItems[m_currentRewardItemIndex].nIndex) : null;
        bool bIsNewCard = false;

        // Currency is also the back used for the finished state and for any card quality or item
        // type not listed.
        CardBack eCardBack;
        switch (eItemType)
        {
            case GameInventory.ItemType.Currency: eCardBack = CardBack.Currency; break;
            case GameInventory.ItemType.Card:
                {
                    switch(cardModel.eQuality)
                    {
                        case CardAsset.Quality.Common: eCardBack = CardBack.CardCommon; break;
                        case CardAsset.Quality.Rare: eCardBack = CardBack.CardRare; break;
                        case CardAsset.Quality.Epic: eCardBack = CardBack.CardEpic; break;
                        case CardAsset.Quality.Legendary: eCardBack = CardBack.CardLegendary; break;
                        default: eCardBack = CardBack.Currency; break;
                    }

                }
                break;
            case GameInventory.ItemType.Ticket: eCardBack = CardBack.Ticket; break;
            case GameInventory.ItemType.None: eCardBack = CardBack.Currency; break;
            default: eCardBack = CardBack.Currency; break;
        }

        // Only builds a view while an item is current; the finished state keeps the previous views
        // and only updates texts and animators.
        if (nRemainingCount >= 0)
        {
            RectTransform cardRectTransform;
            // Instantiate Card
            switch (eItemType)
            {
                case GameInventory.ItemType.Currency:
                    // Currency and ticket views both use the CardCoins component, initialised with
                    // the item's nValue amount; they differ only in prefab.
                    GameObject cardCoinAsset = lwAssetHolder.GetArrayAssetElement<GameObject>("CardCollection", (int)CardCollectionMenu.CardCollectionElementPrefabAsset.CardCoins);
                    GameObject cardCoinInstantiated = GameObject.Instantiate(cardCoinAsset);
                    cardRectTransform = cardCoinInstantiated.GetComponent<RectTransform>();
                    CardCoins cardCoin = cardCoinInstantiated.GetComponent<CardCoins>();
                    cardCoin.Init(m_sortedRewardItems[m_currentRewardItemIndex].nValue);
                    break;

                case GameInventory.ItemType.Card:
                    CardMetagameView cardViewAsset = lwAssetHolder.GetArrayAssetElement<CardMetagameView>("CardCollection", (int)CardCollectionMenu.CardCollectionElementPrefabAsset.ClassicCard);
                    CardMetagameView cardViewInstantiated = GameObject.Instantiate(cardViewAsset);
                    // Card views are built from the card id in the Reward context.
                    cardViewInstantiated.Init(null, cardModel.GetId(), CardMetagameView.Context.Reward);
                    cardRectTransform = cardViewInstantiated.GetComponent<RectTransform>();
                    break;

                case GameInventory.ItemType.Ticket:
                    GameObject cardTicketAsset = lwAssetHolder.GetArrayAssetElement<GameObject>("CardCollection", (int)CardCollectionMenu.CardCollectionElementPrefabAsset.CardTickets);
                    GameObject cardTicketInstantiated = GameObject.Instantiate(cardTicketAsset);
                    cardRectTransform = cardTicketInstantiated.GetComponent<RectTransform>();
                    CardCoins cardTicket = cardTicketInstantiated.GetComponent<CardCoins>();
                    cardTicket.Init(m_sortedRewardItems[m_currentRewardItemIndex].nValue);
                    break;

                default: cardRectTransform = null; break;
            }

			m_sortedCardRectTransforms[m_currentRewardItemIndex] = cardRectTransform;
			m_sortedCardRectTransforms[m_currentRewardItemIndex].SetParent(m_cardParentTransform, false);
            m_sortedCardRectTransforms[m_currentRewardItemIndex].localPosition = Vector3.zero;
            m_sortedCardRectTransforms[m_currentRewardItemIndex].localScale = Vector3.one;
        }
	    
        // Clamped so the finished state shows 0 rather than -1.
        m_remainingItemCountText.text = Mathf.Max(0, nRemainingCount).ToString();  

        // The "xN" occurrence count is shown only for cards.
        if ((eItemType == GameInventory.ItemType.Currency) || (eItemType == GameInventory.ItemType.Ticket) || (nRemainingCount < 0))
        {
            m_cardOccurencesText.enabled = false;
        }
        else
        {
            int nRewardCountForCurrentCard = m_sortedRewardItems[m_currentRewardItemIndex].nValue;
            m_cardOccurencesText.text = string.Format("x{0}", nRewardCountForCurrentCard);
            m_cardOccurencesText.enabled = true;
            // A card counts as new when this reward's count equals the model's nOccurrencesCount.
            // For example, getting 2 with nOccurrencesCount 2 is new, while getting 2 with 5 is
            // not.
            bIsNewCard = cardModel != null && nRewardCountForCurrentCard == cardModel.nOccurrencesCount;
        }

        m_cardBackImage.sprite = m_cardBacks[eCardBack];
        for (int nAnimatorIndex = 0; nAnimatorIndex < m_childrenAnimators.Length; ++nAnimatorIndex)
        {
            if ((m_childrenAnimators[nAnimatorIndex].parameters & AnimatorParameter.RemainingItemCount) != 0)
            {
                // The finished state sends -1 to these animators.
                m_childrenAnimators[nAnimatorIndex].animator.SetInteger(ms_remainingItemCountAnimationInteger, nRemainingCount);
            }
            
            if ((m_childrenAnimators[nAnimatorIndex].parameters & AnimatorParameter.IsCardNew) != 0)
            {
                m_childrenAnimators[nAnimatorIndex].animator.SetBool(ms_isCardNewAnimationBoolean, bIsNewCard);
            }

            if ((m_childrenAnimators[nAnimatorIndex].parameters & AnimatorParameter.OnUpgradeFTUE) != 0)
            {
                m_childrenAnimators[nAnimatorIndex].animator.SetBool(ms_onUpgradeFTUEAnimationTrigger, m_bUseUpgradeFTUE);
            }
        }
    }

    /// <summary>
    /// Taps are ignored while the CanvasGroup is non-interactable. In upgrade FTUE, taps on the
    /// last item are refused; with 3 items, index 2 is rejected.
    /// </summary>
    private void OnPointerClick(BaseEventData baseEventData)
    {
        if ((m_tapToContinueCanvasGroup == null) || (m_tapToContinueCanvasGroup.interactable))
        {
            if (m_bUseUpgradeFTUE && (m_currentRewardItemIndex >= m_sortedRewardItems.Length - 1))
            {
                Debug.Log("OnPointerClick skip rejected");
                return;
            }

            for (int nAnimatorIndex = 0; nAnimatorIndex < m_childrenAnimators.Length; ++nAnimatorIndex)
            {
                if ((m_childrenAnimators[nAnimatorIndex].parameters & AnimatorParameter.OnSkip) != 0)
                {
                    m_childrenAnimators[nAnimatorIndex].animator.SetTrigger(ms_onSkipAnimationTrigger);
                }
            }
        }
    }

    /// <summary>
    /// The callback gets the unsorted array given to Init. Both references are cleared afterwards,
    /// so a second call does nothing.
    /// </summary>
    private void WarnListenersOnClose()
    {
        if (m_closeCallback != null)
        {
            m_closeCallback(m_rewardedItems);
        }

        m_rewardedItems = null;
        m_closeCallback = null;
    }

    private class RewardItemComparer : IComparer<GameInventory.GameItem>
    {
        /// <summary>
        /// Preference order by position. A type not listed gets IndexOf -1 and so sorts before
        /// Currency.
        /// </summary>
        private static readonly GameInventory.ItemType[] ms_itemTypePreferences = new GameInventory.ItemType[3]
        {
            GameInventory.ItemType.Currency,
            GameInventory.ItemType.Ticket,
            GameInventory.ItemType.Card,
        };

        int IComparer<GameInventory.GameItem>.Compare(GameInventory.GameItem lhs, GameInventory.GameItem rhs)
        {
            GameInventory.ItemType eLhsType = lhs.eType;
            GameInventory.ItemType eRhsType = rhs.eType;

            // Same-type items compare by nIndex for currency and tickets and by quality for cards;
            // any other shared type counts as equal.
            if (eLhsType == eRhsType)
            {
                switch (eLhsType)
                {
                    case GameInventory.ItemType.Currency: return Comparer<int>.Default.Compare(lhs.nIndex, rhs.nIndex);
                    case GameInventory.ItemType.Ticket: return Comparer<int>.Default.Compare(lhs.nIndex, rhs.nIndex);
                    case GameInventory.ItemType.Card:
                        {
                            CardManager cardManager = lwSingletonMonoBehaviour<GameSingleton>.instance.cardManager;
                            CardModel lhsCard = cardManager.GetCardModel((uint)lhs.nIndex);
                            CardModel rhsCard = cardManager.GetCardModel((uint)rhs.nIndex);
                            return Comparer<CardAsset.Quality>.Default.Compare(lhsCard.eQuality, rhsCard.eQuality);
                        }

                    default: return 0;
                }
            }

            int nLhsIndex = System.Array.IndexOf(ms_itemTypePreferences, eLhsType);
            int nRhsIndex = System.Array.IndexOf(ms_itemTypePreferences, eRhsType);
            // The result is the gap between positions, so Currency against Card gives 0 - 2 = -2,
            // and currency comes first.
            return nLhsIndex - nRhsIndex;
        }
    }

    // private - types

    [System.Serializable]
    private class CardBackArray : lwEnumArray<CardBack, Sprite> { }

    [System.Serializable]
    private class BlisterNameArray : lwEnumArray<Blister, string> { }

    [System.Serializable]
    private class RecapRootPrefabArray : lwEnumArray<GameInventory.ItemType, GameObject> { }

    [System.Serializable]
	private struct AnimatorData
	{
		[SerializeField] public Animator animator;
		/// <summary>
		/// Flags chosen here decide which parameters this animator receives.
		/// </summary>
		[SerializeField, lwMaskField] public AnimatorParameter parameters;
	}

	/// <summary>
	/// Bit 1 is not assigned to any parameter.
	/// </summary>
	[System.Flags]
    private enum AnimatorParameter
    {
        RemainingItemCount = (1 << 0),
        OnSkip = (1 << 2),
        IsCardNew = (1 << 3),
        OnNextCard = (1 << 4),
        OnUpgradeFTUE = (1 << 5),
    }

    /// <summary>
    /// Values index both m_blisterNames and the blister asset array, so adding or reordering
    /// entries must be matched in both.
    /// </summary>
    private enum Blister
    {
        Common,
        Rare,
        Epic,
        Legendary,
        Starter,
        Tutorial,
        SingleCard,
    }

    /// <summary>
    /// Values index m_cardBacks, chosen in UpdateUIOnNewItem.
    /// </summary>
    private enum CardBack
    {
        Currency,
        Ticket,
        CardCommon,
        CardRare,
        CardEpic,
        CardLegendary,
    }
}

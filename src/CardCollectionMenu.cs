/*
 * Drives the card collection screen: a horizontally scrolling row of tier views, a swipe gesture
 * that moves between tiers, and a chain of tutorial coroutines. Start builds every tier side by
 * side, then WakeUpMenu picks a tutorial and starts LateStart, which waits for the horizontal
 * layout and active canvases before setting m_bHasStarted. Update and the tutorial coroutines wait
 * for that flag. SelectTier narrows the scroll range to one tier at a time through
 * UpdateScrollRange. m_eTutoType is shared state: while it is not Count, CheckTutorials does
 * nothing and CanDisplayPopup refuses popups.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CardCollectionMenu : GameMenu
{
    [SerializeField] private Animator m_animatorTierLock = null;
    [SerializeField] private TMPro.TextMeshProUGUI m_txtTierLock = null;
    [SerializeField] private TMPro.TextMeshProUGUI m_txtPrevTierLock = null;
    [SerializeField] private TMPro.TextMeshProUGUI m_txtTierLockCardCount = null;

    [SerializeField] private Animator m_animatorTitle = null;
    [SerializeField] private TMPro.TextMeshProUGUI m_txtCardCount = null;
    [SerializeField] private TMPro.TextMeshProUGUI m_txtTierTitle = null;
    [SerializeField] private TMPro.TextMeshProUGUI m_txtTierPrevTitle = null;
    [SerializeField] private Image m_imgTitleFlare = null;

    [SerializeField] private ScrollRect m_scrollRectTiers = null;
    [SerializeField] private TierScrollView m_tierScrollView = null;
    [SerializeField] private Image m_imgOverlay = null;

    [SerializeField] private CanvasLayoutSelfController m_layoutCtrl = null;

    /// <summary>
    /// One view per card-manager tier, filled by CreateTiers and laid out left to right in index
    /// order.
    /// </summary>
    private TierCollectionView[] m_tiers = null;
    private RectTransform m_rtScroll = null;
    /// <summary>
    /// Upper bound on concurrent glitter effects granted by AddGlitter.
    /// </summary>
    private const int MAX_GLITTERS = 3;
    /// <summary>
    /// Fraction of the scroll view width a tier must be dragged past its edge before OnEndDrag
    /// switches tier; with a 1000 px view that is 50 px.
    /// </summary>
    private const float TIER_SWIPE_THRESHOLD = 0.05f;
    
    private CardModel m_tutoCard = null;
    private int m_nCurrentTier = 0;
    /// <summary>
    /// Count of glitters currently granted; AddGlitter raises it and RemoveGlitter lowers it.
    /// </summary>
    private int m_nCurrentGlitterCount = 0;

    /// <summary>
    /// Set by LateStart once layout and canvases are live; Update and every tutorial coroutine wait
    /// on it.
    /// </summary>
    private bool m_bHasStarted = false;
    private bool m_bIsLayoutReady = false;
    private bool m_bAreTiersReady = false;

    /// <summary>
    /// Smoothed scale target computed in Update from the horizontal scroll speed.
    /// </summary>
    private float m_fCurrentPosScale = 1.0f;
    private float m_fPosScaleVelocity = 0.0f;

    public int nCurrentTier { get { return m_nCurrentTier; } }

    [Header("Localization")]
    [SerializeField] private string m_tutoUpgradeAnimationMessage = null;
    [SerializeField] private string m_tutoBackToHomeMessage = null;
    [SerializeField] private string m_tierUnlockMessage = null;

    /// <summary>
    /// True while a card popup opened by OnCardClick is showing; blocks the tier unlock animation
    /// from OnInventoryItemChanged.
    /// </summary>
    private bool m_bIsCardMenuOpened = false;
    /// <summary>
    /// Count is the "no tutorial running" value; the coroutines set a real value first and reset it
    /// to Count when they finish.
    /// </summary>
    private TutorialType m_eTutoType = TutorialType.Count;
    private Coroutine m_tutoRoutine = null;
    

    public override void SetInteractive(bool bInteractive)
    {
        // Runs after the base call so that its blocksRaycasts value is the one that stays.
        base.SetInteractive(bInteractive);
        // Every touches will be forwarded to the scroll, so we deactivate
        this.m_canvasGroup.blocksRaycasts = false;
    }

    public override void SleepMenu()
    {
        base.SleepMenu();

        // A tutorial coroutine left running would keep acting on a sleeping menu, so it is stopped
        // here.
        if (m_tutoRoutine != null)
        {
            StopCoroutine(m_tutoRoutine);
            m_tutoRoutine = null;
        }

        this.StopTutoHomeFinger();

        // Pairs with the AddCallback in LateStart so each wake adds one callback and each sleep
        // removes it.
        m_pGame.inventory.RemoveCallback(OnInventoryItemChanged);
        // Force tooltip close
        m_pGame.ForceCloseCurrentTooltip();

        // Resetting to Count lets CheckTutorials choose a tutorial again on the next wake.
        m_eTutoType = TutorialType.Count;
    }

    public override void WakeUpMenu()
    {
        base.WakeUpMenu();

        // The upgrade tutorial branch in CheckTutorials needs m_tutoCard, so it must be chosen
        // before CheckTutorials runs.
        if (m_pGame.tutoManager.bTutoOn && !m_pGame.tutoManager.bCardUpgraded)
            m_tutoCard = m_pGame.cardManager.GetUpgradableCard();

        m_scrollRectTiers.enabled = true;

        CheckTutorials();

        StartCoroutine(LateStart());

        RefreshKnobs();

        // StartCoroutine runs a coroutine up to its first yield, so any tutorial started by
        // CheckTutorials has already set m_eTutoType here; the home finger shows only when none
        // was chosen and shuffle is still locked.
        if (m_eTutoType == TutorialType.Count && !m_pGame.tutoManager.bShuffleUnlocked)
            ShowTutoHomeFinger(5f);
    }

    /// <summary>
    /// Called by ScrollRect
    /// </summary>
    public void OnScrollChanged()
    {
    }

    /// <summary>
    /// Called by EventTrigger
    /// </summary>
    public void OnBeginDrag()
    {
    }

    /// <summary>
    /// Called by EventTrigger
    /// </summary>
    public void OnEndDrag()
    {
        // Check swipe
        if (nCurrentTier > 0 && m_scrollRectTiers.content.anchoredPosition.x > 0f)
        {
            // Goes back a tier when the leftward fling is faster than 1.2 view widths per second,
            // or when content is pulled right past the threshold; with a 1000 px view, 1200 px/s
            // or 50 px is enough.
            if (m_scrollRectTiers.velocity.x > m_rtScroll.rect.width * 1.2f || m_scrollRectTiers.content.anchoredPosition.x > m_rtScroll.rect.width * TIER_SWIPE_THRESHOLD)
                SelectTier(m_nCurrentTier - 1);
        }
        else if (nCurrentTier < m_tiers.Length - 1 && m_rtScroll.rect.width - m_scrollRectTiers.viewport.anchoredPosition.x - m_scrollRectTiers.content.anchoredPosition.x > m_tiers[m_nCurrentTier + 1].GetComponent<RectTransform>().anchoredPosition.x)
        {
            // Same test for the next tier, mirrored. The branch only applies once the viewport's
            // right edge reaches the next tier's x. Content x plus its width (tier width minus
            // view width) going more than 5% of the view width below zero counts as an overscroll.
            if (-m_scrollRectTiers.velocity.x > m_rtScroll.rect.width * 1.2f || m_scrollRectTiers.content.anchoredPosition.x + m_scrollRectTiers.content.sizeDelta.x < -m_rtScroll.rect.width * TIER_SWIPE_THRESHOLD)
                SelectTier(m_nCurrentTier + 1);
        }
    }

    public void TierUnlocked()
    {
        StartCoroutine(UnlockTierAnimation2());
    }

    public void SelectTier(int nTierIndex, bool bDelayedScroller = false, bool bForce = false)
    {
        // bForce lets callers redo layout for the tier already shown, as LateStart and
        // UnlockTierAnimation need.
        if (m_nCurrentTier == nTierIndex && !bForce)
            return;

        // UpdateScrollRange stores the clamped index first; UpdateTitle and UpdateTierScroller
        // read m_nCurrentTier and so depend on this order.
        UpdateScrollRange(nTierIndex);
        UpdateTitle();
        UpdateTierLock(nTierIndex);
        UpdateTierScroller(bDelayedScroller);

        // Reset alpha as it's the next tier that revealed new cards
        m_tiers[nTierIndex].HideAllCards();

        if (m_pGame.cardManager.HasTierNewCards(nTierIndex))
        {
            // Subtracts this tier's bit from the notification mask; for tier 2 that is 1 << 2 = 4.
            // It runs only when HasTierNewCards reports new cards.
            m_pGame.cardManager.nNewCardNotif -= 1 << (nTierIndex & 31);
            m_pGame.Save(GameSave.Context.SelectTier);
            m_pGame.footMenu.UpdateCollectionNotifications();
        }
    }

    public void RefreshKnobs()
    {
        m_tierScrollView.RefreshKnobs();
    }

    /// <summary>
    /// Returns false once MAX_GLITTERS are active, so at most three are granted until RemoveGlitter
    /// lowers the count.
    /// </summary>
    public bool AddGlitter()
    {
        if (m_nCurrentGlitterCount >= MAX_GLITTERS)
            return false;

        m_nCurrentGlitterCount++;

        return true;
    }

    public void RemoveGlitter(int nCount = 1)
    {
        // Negative counts are ignored so the count cannot be raised through this method.
        if (nCount < 0)
            return;

        m_nCurrentGlitterCount -= nCount;
    }

    /// <summary>
    /// Walks nIndexOffset positions from a card, crossing tier borders, and skips locked cards. It
    /// returns null for a null or unknown card, when the walk passes the last tier, when it reaches
    /// a locked tier going forward, or when it passes tier 0 going back.
    /// </summary>
    public CardModel GetCardModel(CardModel currentCardModel, int nIndexOffset)
    {
        if (currentCardModel == null)
            return null;

        CardModel newCardModel = null;

        for (int i = 0; i < m_tiers.Length; i ++)
        {
            // A negative index means the card is not in this tier, so the next tier is searched.
            int nCardIndex = m_tiers[i].GetCardIndex(currentCardModel.GetId());

            if (nCardIndex < 0)
                continue;

            nCardIndex += nIndexOffset;

            newCardModel = m_tiers[i].GetCardModel(nCardIndex);

            while (newCardModel == null)
            {
                if (nIndexOffset > 0)
                {
                    if (++i >= m_tiers.Length || m_tiers[i].bLocked)
                        return null;
                    
                    // Moving forward re-bases the index on the next tier. If tier 0 holds 10
                    // cards, index 9 plus 1 gives 10, and this looks up index 0 in tier 1.
                    int nMod = (nCardIndex - m_tiers[i - 1].nCardCount);
                    newCardModel = m_tiers[i].GetCardModel(nMod);
                }
                else if (nIndexOffset < 0)
                {
                    if (--i < 0)
                        return null;
                    
                    // Moving back adds the earlier tier's count. Index 0 minus 1 in tier 1 gives
                    // -1, which becomes 9 in a tier of 10 cards.
                    int nMod = (nCardIndex + m_tiers[i].nCardCount);
                    newCardModel = m_tiers[i].GetCardModel(nMod);
                }
                else
                {
                    return null;
                }
            }

            break;
        }

        if (newCardModel == null)
            return null;
        
        if (!newCardModel.bIsLocked)
            return newCardModel;

        // A locked result steps again in the same direction one card at a time, clamped to -1 or
        // 1, until an unlocked card or null is found.
        return GetCardModel(newCardModel, Mathf.Clamp(nIndexOffset, -1, 1));
    }

    protected override void Awake()
    {
        base.Awake();
        // Cached once; swipe thresholds, Update and the scroll-range maths all measure against
        // this rect.
        m_rtScroll = m_scrollRectTiers.GetComponent<RectTransform>();
        m_layoutCtrl.AddLayoutReadyCallback(OnLayoutReady);
        Init();
    }

    protected override void Start()
    {
        base.Start();
        // Tiers must exist before WakeUpMenu, because its LateStart calls SelectTier, which
        // indexes m_tiers.
        CreateTiers();

        if (bNeedWakeUp)
            WakeUpMenu();
    }

    protected override void OnDestroy()
    {
        // Cleanup is skipped when m_pGame was never set, since both the inventory and tooltip
        // calls go through it.
        if (m_pGame != null)
        {
            if (m_layoutCtrl != null)
            {
                m_layoutCtrl.RemoveLayoutReadyCallback(OnLayoutReady);
                m_layoutCtrl = null;
            }
            m_pGame.inventory.RemoveCallback(OnInventoryItemChanged);
            m_pGame.ForceCloseCurrentTooltip();
        }
        base.OnDestroy();
    }

    protected override void Update()
    {
        base.Update();

        // Tiers must exist and LateStart must have finished before per-frame tier updates run.
        if (!m_bHasStarted || !m_bAreTiersReady)
            return;

        // Scroll speed is scaled down and capped. 800 px/s gives 0.08, while 3000 px/s gives 0.3,
        // which is clamped to 0.15.
        float fVelocity = Mathf.Clamp(m_scrollRectTiers.velocity.x / 10000.0f, -0.15f, 0.15f);
        float fPosScaleTarget = 1.0f + Mathf.Abs(fVelocity);
        m_fCurrentPosScale = Mathf.SmoothDamp(m_fCurrentPosScale, fPosScaleTarget, ref m_fPosScaleVelocity, 0.20f);

        // The current tier updates first and returns an offset that every other tier then
        // receives.
        float fOffset = m_tiers[m_nCurrentTier].OnScrollChanged(m_rtScroll, fVelocity, m_nCurrentTier, 0f);
        for (int i = 0; i < m_tiers.Length; i++)
        {
            if (i != m_nCurrentTier && m_tiers[i] != null)
                m_tiers[i].OnScrollChanged(m_rtScroll, fVelocity, m_nCurrentTier, fOffset);
        }
    }

    private void OnLayoutReady(bool bVertical)
    {
        // Only a horizontal layout counts as ready; LateStart waits on this flag.
        if (!bVertical)
            m_bIsLayoutReady = true;
    }

    public override bool CanDisplayPopup()
    {
        // Popups are allowed only when no tutorial coroutine is running.
        return m_eTutoType == TutorialType.Count;
    }

    /// <summary>
    /// Runs at most one tutorial step per call, in a fixed order: collection seen, lucky stack,
    /// card upgrade, tier unlock. When a step can be marked done without an animation, it is saved
    /// and the method calls itself to check the next step.
    /// </summary>
    private void CheckTutorials()
    {
        // While a tutorial coroutine is running, its own end calls this method again.
        if (m_eTutoType != TutorialType.Count || m_pGame == null)
            return;

        if (m_pGame.tutoManager.bTutoOn && !m_pGame.tutoManager.bCollectionSeen)
        {
            m_pGame.tutoManager.bCollectionSeen = true;
            m_pGame.tutoManager.SaveAndSend(GameSave.Context.CollectionSeen);
            CheckTutorials();
        }
        else if (m_pGame.tutoManager.bTutoOn && !m_pGame.tutoManager.bLuckyStackUnlocked && m_pGame.inventory.GetItemValue(GameInventory.ItemType.DeckSlot, 0) > 0)
        {
            // The lucky stack step is skipped, not animated, when a favourite card already exists
            // or the feature is disabled.
            if (m_pGame.cardManager.GetFavoriteCardCount() > 0 || !m_pGame.context.bAllowLuckyFeature)
            {
                m_pGame.tutoManager.bLuckyStackUnlocked = true;
                m_pGame.tutoManager.SaveAndSend(GameSave.Context.LuckyStackUnlocked);
                CheckTutorials();
            }
            else
            {
                // Only one tutorial routine is kept; an older one is stopped before its handle is
                // replaced.
                if (m_tutoRoutine != null)
                    StopCoroutine(m_tutoRoutine);
                m_tutoRoutine = StartCoroutine(LuckyStackAnimation());
            }
        }
        else if (m_pGame.tutoManager.bTutoOn && !m_pGame.tutoManager.bCardUpgraded && m_tutoCard != null)
        {
            if (m_pGame.tutoManager.bShuffleUnlocked)
            {
                m_pGame.tutoManager.bCardUpgraded = true;
                m_pGame.tutoManager.SaveAndSend(GameSave.Context.CardUpgraded);
                CheckTutorials();
            }
            else
            {
                if (m_tutoRoutine != null)
                    StopCoroutine(m_tutoRoutine);
                m_tutoRoutine = StartCoroutine(CardUpgradeAnimation());
            }
        }
        else if (m_pGame.tutoManager.bTutoOn && m_pGame.save.m_bNewTierUnlocked)
        {
            if (m_tutoRoutine != null)
                StopCoroutine(m_tutoRoutine);
            m_tutoRoutine = StartCoroutine(UnlockTierAnimation());
        }
        else
        {
            m_imgOverlay.gameObject.SetActive(false);

            // On return from a card played from the collection, the popup for that card is opened
            // again using the id stored by PlayCardAsync.
            if (m_pGame.context.bIsInQuickPlay)
            {
                m_pGame.context.currentMenu.OpenCardPopup(m_pGame.cardManager.GetCardModel(m_pGame.context.nQuickPlayCardId), OnPlayCard, OnCardMenuClosed, true);
            }
        }
    }

    /// <summary>
    /// Runs after each wake-up. It waits for the horizontal layout and active canvases, opens the
    /// curtains, then waits one more frame before setting m_bHasStarted and selecting tier 0.
    /// </summary>
    private System.Collections.IEnumerator LateStart()
    {
        // Removed again in SleepMenu and OnDestroy.
        m_pGame.inventory.AddCallback(OnInventoryItemChanged);

        m_txtCardCount.text = m_pGame.cardManager.GetUnlockedCardsCount() + "/" + "<size=38>" + m_pGame.cardManager.GetCardsCount() + "</size>";

        while (!m_bIsLayoutReady)
            yield return null;

        while (!m_canvas.isActiveAndEnabled || !m_scrollRectTiers.isActiveAndEnabled)
            yield return null;

        m_pGame.curtains.Open(CurtainsTransition.TargetScene.Menu);

        m_pGame.StopSample(WatchTimers.Context.CardCollection);

        yield return null;

        m_bHasStarted = true;

        // Forced because m_nCurrentTier may already be 0, in which case a plain call would return
        // without laying out the tier.
        SelectTier(0, false, true);
        if (m_pGame.tutoManager.bCollectionSeen || !m_pGame.tutoManager.bTutoOn)
            ScrollToStartPosition();
    }

    private void CreateTiers()
    {
        // Running x position: each tier is placed at the sum of the widths before it. With 1200 px
        // tiers, they sit at 0, 1200 and 2400.
        Vector2 v2Offset = Vector2.zero;

        int nTierCount = m_pGame.cardManager.nTierCount;

        m_tiers = new TierCollectionView[nTierCount];

        for (int i = 0; i < nTierCount; i++)
        {
            TierCollectionView tier = Instantiate(lwAssetHolder.GetArrayAssetElement<TierCollectionView>("CardCollection", 1));  // tier
            RectTransform tierRt = tier.GetComponent<RectTransform>();
            lwTools.SetParent(tierRt, m_scrollRectTiers.content, v2Offset, Vector3.one);

            tier.Init(this, m_pGame.poolManager.GetPool(PoolManager.PoolType.CardMetagame), i, OnCardClick);
            m_tiers[i] = tier;

            v2Offset.x += m_tiers[i].GetComponent<RectTransform>().sizeDelta.x;
        }

        // Update starts ticking tiers from here, and m_tierScrollView is set up only once every
        // tier exists.
        m_bAreTiersReady = true;
        m_tierScrollView.Init(this);
    }

    private void OnInventoryItemChanged(GameInventory.ItemType eType, int nIndex, int nValue, int nOldValue, bool bAdd)
    {
        // Only increases from an add trigger anything; removals and equal or lower values are
        // ignored.
        if (!bAdd || nValue <= nOldValue)
            return;

        switch (eType)
        {
            case GameInventory.ItemType.TierCard:
                // When a card popup is open, the unlock animation is not started from here.
                if (!m_bIsCardMenuOpened)
                    StartCoroutine(UnlockTierAnimation());
                break;
            case GameInventory.ItemType.DeckSlot:
                break;
        }
    }

    private System.Collections.IEnumerator LuckyStackAnimation()
    {
        // Setting the type first blocks CheckTutorials and popups until this routine resets it.
        m_eTutoType = TutorialType.Lucky;

        while (!m_bHasStarted)
            yield return null;

        m_pGame.tutoManager.bLuckyStackUnlocked = true;
        m_pGame.tutoManager.SaveAndSend(GameSave.Context.LuckyStackAnimation);

        TutoGoBackHome();

        m_eTutoType = TutorialType.Count;
        CheckTutorials();
    }

    private System.Collections.IEnumerator CardUpgradeAnimation()
    {
        m_eTutoType = TutorialType.Upgrade;

        // The overlay is hidden before the early exit, so the menu is left clear even when there
        // is no card.
        m_imgOverlay.gameObject.SetActive(false);

        if (m_tutoCard == null)
            yield break;

        lwLanguageManager lg = m_pGame.langManager;

        // Input stays off until the menu has started, one second has passed, and the tooltip has
        // been shown for half a second.
        m_pGame.SetEventSystemEnabled(false);

        while (!m_bHasStarted)
            yield return null;

        yield return new WaitForSeconds(1.0f);

        // Stops the row from scrolling while the finger points at the card; OnCardMenuClosed turns
        // scrolling back on.
        m_scrollRectTiers.enabled = false;

        string sText = lg.GetString(m_tutoUpgradeAnimationMessage);

        Tooltip tooltip = m_pGame.GetTooltip(Tooltip.Type.Tutorial);
        tooltip.m_parameters.rtTargets.Add(GetCardTransform(m_tutoCard));
        tooltip.m_parameters.sText = sText;
        // The tap reaches the card beneath the tooltip, so tapping opens CardDetailsMenu, which
        // the next loop waits for.
        tooltip.m_parameters.bInputPassedToTarget = true;
        tooltip.m_parameters.bTapToClose = false;
        tooltip.m_parameters.eFingerType = Tooltip.FingerType.Right;
        tooltip.ShowWithoutThumbnail();

        yield return new WaitForSeconds(0.5f);

        m_pGame.SetEventSystemEnabled(true);

        while (m_pGame.context.currentMenu.GetPopup<CardDetailsMenu>() == null)
            yield return null;

        tooltip.ForceClose();

        // Waits until the details popup is gone or has left its tutorial mode before moving to the
        // home hint.
        while (m_pGame.context.currentMenu.GetPopup<CardDetailsMenu>() != null && m_pGame.context.currentMenu.GetPopup<CardDetailsMenu>().bIsInTutorial)
            yield return null;

        m_tutoCard = null;

        m_eTutoType = TutorialType.Count;
        CheckTutorials();
        // Input is blocked for one second before the home tooltip appears.
        m_pGame.SetEventSystemEnabled(false);

        yield return new WaitForSeconds(1.0f);

        m_pGame.SetEventSystemEnabled(true);

        TutoGoBackHome();
    }

    private System.Collections.IEnumerator UnlockTierAnimation()
    {
        m_eTutoType = TutorialType.TierUnlock;

        while (!m_bHasStarted)
            yield return null;

        int nTargetTierIndex = m_pGame.cardManager.GetLatestUnlockedTierIndex();

        m_imgOverlay.gameObject.SetActive(true);
        SelreniaTools.SetSorting(m_imgOverlay.gameObject, "Overlay", 0);

        yield return new WaitForSeconds(1.5f);

        // Waits until every open popup has closed, after the 1.5 s pause.
        while (nPopupCount > 0)
            yield return null;

        // The flag is cleared and saved before the scroll plays, so CheckTutorials will not start
        // this animation again.
        m_pGame.save.m_bNewTierUnlocked = false;
        m_pGame.Save(GameSave.Context.UnlockTierAnimation);

        TierCollectionView tier = m_tiers[nTargetTierIndex];
        RectTransform rtTier = tier.GetComponent<RectTransform>();
        float fStartPos = m_scrollRectTiers.content.anchoredPosition.x;
        // Content x that centres the target tier in the view, measured from the viewport offset
        // set by UpdateScrollRange.
        float fEndPos = -m_scrollRectTiers.viewport.anchoredPosition.x - rtTier.anchoredPosition.x - rtTier.sizeDelta.x * 0.5f + m_rtScroll.rect.width * 0.5f;

        float fDuration = 1.5f;

        float fStartTime = Time.time;

        bool bLocked = false;

        // Unrestricted movement lets the content move outside the current tier's range without
        // elastic pull-back during the tween.
        m_scrollRectTiers.movementType = ScrollRect.MovementType.Unrestricted;
        while (Time.time < fDuration + fStartTime)
        {
            float fRatio = (Time.time - fStartTime) / fDuration;

            m_scrollRectTiers.content.anchoredPosition = new Vector2(Mathf.SmoothStep(fStartPos, fEndPos, fRatio), 0.0f);

            // Halfway through, the lock is shown on the target tier; with m_eTutoType at
            // TierUnlock, UpdateTierLock treats any tier above 0 as locked.
            if (!bLocked && fRatio > 0.5f)
            {
                m_animatorTierLock.SetBool("Locked", true);
                UpdateTierLock(nTargetTierIndex);
                bLocked = true;
            }

            yield return null;
        }

        SelectTier(nTargetTierIndex, false, true);
        m_scrollRectTiers.movementType = ScrollRect.MovementType.Elastic;

        // After SelectTier narrows the range to the new tier, this centres it again in that range;
        // velocity is cleared so no fling carries on.
        m_scrollRectTiers.content.anchoredPosition = new Vector2((m_rtScroll.rect.width - rtTier.sizeDelta.x) * 0.5f, 0.0f);
        m_scrollRectTiers.velocity = Vector2.zero;
        yield return new WaitForSeconds(0.3f);
        m_animatorTierLock.SetTrigger("Unlock");

        m_eTutoType = TutorialType.Count;
    }

    /// <summary>
    /// Fades the overlay out over two seconds after the lock has been opened. The original alpha is
    /// restored once the overlay is hidden, so the next UnlockTierAnimation shows it at full
    /// strength.
    /// </summary>
    private System.Collections.IEnumerator UnlockTierAnimation2()
    {
        m_eTutoType = TutorialType.TierUnlock;

        m_animatorTierLock.SetBool("Locked", false);

        // nCurrentTier is the tier that UnlockTierAnimation selected.
        m_tierScrollView.Unlock(nCurrentTier);

        Color color = m_imgOverlay.color;

        float fStart = m_imgOverlay.color.a;
        float fEnd = 0.0f;
        float fDuration = 2.0f;
        float fStartTime = Time.time;

        while (Time.time < fDuration + fStartTime)
        {
            float fRatio = (Time.time - fStartTime) / fDuration;

            m_imgOverlay.color = new Color(color.r, color.g, color.b, Mathf.Lerp(fStart, fEnd, fRatio));

            yield return null;
        }

        // The last frame's ratio is below 1, so the alpha is set back explicitly.
        m_imgOverlay.color = new Color(color.r, color.g, color.b, fStart);
        m_imgOverlay.gameObject.SetActive(false);
        m_eTutoType = TutorialType.Count;
    }

    private System.Collections.IEnumerator ScrollTo(float fEnd, float fDuration)
    {
        float fStart = m_scrollRectTiers.horizontalNormalizedPosition;

        float fStartTime = Time.time;

        while (Time.time < fDuration + fStartTime)
        {
            float fRatio = (Time.time - fStartTime) / fDuration;

            m_scrollRectTiers.horizontalNormalizedPosition = Mathf.SmoothStep(fStart, fEnd, fRatio);

            yield return null;
        }

        // Snaps to the exact end value, because the last loop frame stops short of ratio 1.
        m_scrollRectTiers.horizontalNormalizedPosition = fEnd;
    }

    private void OnCardClick(CardView cardView)
    {
        m_bIsCardMenuOpened = true;

        m_pGame.context.currentMenu.OpenCardPopup(cardView.model, OnPlayCard, OnCardMenuClosed, true);

        // If the clicked card is partly outside the view, the content is shifted so the card fits,
        // plus a 50 px margin on the same side. A 30 px offset becomes 80 px.
        Vector2 v2Offset = SelreniaTools.OffsetToBeContained(m_rtScroll, cardView.GetComponent<RectTransform>());
        if (v2Offset.x != 0.0f)
        {
            v2Offset.x += Mathf.Sign(v2Offset.x) * 50.0f;

            m_scrollRectTiers.content.anchoredPosition -= v2Offset;
        }
    }

    private void OnPlayCard(CardModel card)
    {
        // Playing from the collection is allowed only when the context enables it.
        if (!m_pGame.context.bCanPlayGridFromCollection)
            return;

        m_pGame.sound.PlayMenuUI(SoundManager.Menu.ColFavoriteBtn);
        StartCoroutine(PlayCardAsync(card));
    }

    private void OnCardMenuClosed(CardModel cardModel)
    {
        m_bIsCardMenuOpened = false;

        CheckTutorials();

        m_scrollRectTiers.enabled = true;
    }

    private System.Collections.IEnumerator PlayCardAsync(CardModel cardModel)
    {
        int gridIndex;
        // Picks a random grid from the card's grid collection. gridIndex is sent with the level so
        // the exact grid is recorded in the context.
        GridModel gridModel = lwSingletonMonoBehaviour<GameSingleton>.instance.gridCollectionManager.GetRandomGrid(cardModel.nGridCollectionIdx, out gridIndex);
        // The grid angle enum is turned into degrees in steps of 90, so a value of 2 rotates by
        // 180.
        gridModel.RotateAndFlip((int)cardModel.eGridAngle * 90);
        Level.OptionDataDictionary levelOptions;
        cardModel.FillOptions(out levelOptions);
        LevelModel levelModel = new LevelModel();
        levelModel.Init(gridModel);
        levelModel.optionsDataDictionary = levelOptions;
        m_pGame.context.SetCurrentLevelModel(levelModel, cardModel, cardModel.nGridCollectionIdx, gridIndex);

        // Waits one frame after the level is set before hiding the head menu and starting stats.
        yield return null;

        m_pGame.headMenu.PlayState(HeadMenu.AnimState.Hide);

        m_pGame.stats.StartLevel(false, m_pGame.GetScorePrefillPoints());

        // Saved so that CheckTutorials can reopen this card's popup when the collection is shown
        // again in quick play.
        m_pGame.context.nQuickPlayCardId = cardModel.GetId();
        m_pGame.Save(GameSave.Context.PlayCardAsync);

        // The game state changes only after the curtains finish closing.
        m_pGame.curtains.Close(CurtainsTransition.TargetScene.Game, () =>
        {
            m_pGame.ChangeState(GameState.StateType.CORELOOP);
        }, true);
    }

    private void ScrollToStartPosition()
    {
        m_scrollRectTiers.horizontalNormalizedPosition = GetScrollStartPosition();

        OnScrollChanged();
    }

    private float GetScrollStartPosition()
    {
        // Normalised scroll position is pixels divided by the scrollable span. Content 3000 px
        // wide in a 1000 px view gives a span of 2000 px.
        float fScrollSize = m_scrollRectTiers.content.rect.width - m_rtScroll.rect.width;

        if (m_tutoCard == null || !m_pGame.tutoManager.bTutoOn)
            return 75.0f / fScrollSize;

        RectTransform tierRt = m_tiers[m_tutoCard.nTierIndex].GetComponent<RectTransform>();
        RectTransform cardRt = GetCardTransform(m_tutoCard);
        // Targets the horizontal centre of the tutorial card in collection space, clamped into the
        // 0 to 1 range.
        return Mathf.Clamp01((tierRt.anchoredPosition.x + cardRt.anchoredPosition.x + TierCollectionView.CARD_LAYOUT_SIZE.x * 0.5f) / fScrollSize);
    }

    private RectTransform GetCardTransform(CardModel cardModel)
    {
        if (cardModel == null)
            return null;

        // Returns the transform from the first tier that holds the card's id, or null if none
        // does.
        for (int i = 0; i < m_tiers.Length; i++)
        {
            RectTransform rtCard = m_tiers[i].GetCardTransform(cardModel.GetId());
            if (rtCard != null)
                return rtCard;
        }

        return null;
    }

    /// <summary>
    /// Narrows scrolling to one tier. Content width becomes the tier width minus the view width,
    /// and the viewport is moved left by the tier's default position.
    /// </summary>
    private void UpdateScrollRange(int nNewTierIndex)
    {
        int nOldTierIndex = m_nCurrentTier;
        m_nCurrentTier = Mathf.Clamp(nNewTierIndex, 0, m_tiers.Length - 1);

        TierCollectionView newTier = m_tiers[m_nCurrentTier];
        m_scrollRectTiers.content.sizeDelta = new Vector2(newTier.fDefaultWidth - m_rtScroll.rect.width, 0.0f);
        m_scrollRectTiers.viewport.anchoredPosition = new Vector2(-newTier.fDefaultPos, 0.0f);

        // When the tier changes, content x is shifted by the width of the lower-indexed of the two
        // tiers. Going from tier 0 (1200 px wide) to tier 1 adds 1200; going back subtracts it.
        if (m_nCurrentTier != nOldTierIndex)
        {
            int nIndex = Mathf.Min(m_nCurrentTier, nOldTierIndex);
            if (nIndex < 0)
                nIndex = 0;
            Vector2 v2Offset = new Vector2(m_tiers[nIndex].fDefaultWidth, 0.0f);
            if (m_nCurrentTier < nOldTierIndex)
                v2Offset = -v2Offset;
            m_scrollRectTiers.content.anchoredPosition += v2Offset;
        }
    }

    private void UpdateTitle()
    {
        // The old title is kept in the second text so the "Update" animation can move from the old
        // title to the new one.
        m_txtTierPrevTitle.text = m_txtTierTitle.text;
        m_txtTierTitle.text = m_pGame.cardManager.GetTierLocalizedName(m_nCurrentTier);
        m_imgTitleFlare.rectTransform.sizeDelta = new Vector2(m_txtTierTitle.preferredWidth + 100.0f, m_imgTitleFlare.rectTransform.sizeDelta.y);

        m_animatorTitle.SetTrigger("Update");
    }

    private void UpdateTierLock(int nTierIndex)
    {
        // Tier 0 is never shown as locked, and during the tier unlock tutorial every higher tier
        // is shown as locked.
        bool bLocked = nTierIndex > 0 && (m_eTutoType == TutorialType.TierUnlock || m_pGame.cardManager.IsTierLocked(nTierIndex));

        m_animatorTierLock.SetBool("Locked", bLocked);

        if (bLocked)
        {
            // Requirement is the number of unique cards needed, counted against the previous tier.
            // The message fills %VALUE% with it and drops %LEVEL%.
            int nTotal = m_pGame.unlockManager.GetItemValue(UnlockData.UnlockCondition.UniqueCardsInTier, nTierIndex);
            m_txtTierLock.text = m_pGame.langManager.GetString(m_tierUnlockMessage);
            m_txtTierLock.text = m_txtTierLock.text.Replace("%VALUE%", nTotal.ToString());
            m_txtTierLock.text = m_txtTierLock.text.Replace("%LEVEL%", string.Empty);
            m_txtPrevTierLock.text = nTierIndex.ToString(); // Level
            // For tier 2 this shows the cards unlocked in tier 1 over the requirement for tier 2.
            m_txtTierLockCardCount.text = "<#52C6FC>" + m_pGame.cardManager.GetTierCardsUnlockedCount(nTierIndex - 1) + "</color>/" + nTotal;
        }
    }

    private void UpdateTierScroller(bool bDelayed)
    {
        // The delayed refresh runs as a coroutine on the scroller itself, 0.15 s later.
        if (bDelayed)
            m_tierScrollView.StartCoroutine(m_tierScrollView.RefreshDelayed(m_nCurrentTier, 0.15f));
        else
            m_tierScrollView.Refresh(m_nCurrentTier);
    }

    /// <summary>
    /// Points a tutorial finger at the footer home button. Taps go through to the button, and the
    /// tooltip cannot be closed by tapping it.
    /// </summary>
    private void TutoGoBackHome()
    {
        Tooltip toolTip = m_pGame.GetTooltip(Tooltip.Type.Tutorial);
        toolTip.m_parameters.rtTargets.Add(m_pGame.footMenu.rtHomeButton);
        toolTip.m_parameters.sText = m_pGame.langManager.GetString(m_tutoBackToHomeMessage);
        toolTip.m_parameters.bInputPassedToTarget = true;
        toolTip.m_parameters.bTapToClose = false;
        toolTip.m_parameters.eFingerType = Tooltip.FingerType.Right;
        toolTip.m_parameters.fBackgroundAlpha = 0.5f;
        toolTip.ShowWithoutThumbnail();
    }
    
    /// <summary>
    /// Count is the "no tutorial" value stored in m_eTutoType.
    /// </summary>
    public enum TutorialType
    {
        FirstTime,
        Lucky,
        Upgrade,
        TierUnlock,
        Count,
    };

    // Indices into the "CardCollection" asset array; 1, 2, 3, 5, 6, 9 and 10 are read by number
    // (tier, power details, tier knob, card grid, upgrade node, infos, rankings), 0 is the card.
    public enum CardCollectionElementPrefabAsset
    {
        ClassicCard = 0,
        CardCoins = 4,
        CardTickets = 7,
    };

    public enum SpecialAssetType
    {
        CardGlitter = 8,
    };
}

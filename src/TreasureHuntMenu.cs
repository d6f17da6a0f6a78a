/*
 * Runs the treasure hunt menu screen around three display states (overview map, zoomed grid and no
 * grid), which SetState applies by toggling the map roots, the no-grid text animator, the back
 * button and the arrows. Update drives a timed cross-fade from a WinMenu after a game, polls the
 * controller's map data each frame and manages the wait-unlock overlay while multiplayer is
 * locked. Grid changes run through the ChangeGridAnimation coroutine, which waits on flags that
 * the OnGrid* callbacks clear. Rewards flow through PrepareRewards, InitRewardsAnimation and
 * PlayRevealRewardAnimation; GotoRewardSlotRoutine moves each reward into slot m_nTreasureShown,
 * and EndRewards cross-fades back to the buttons. Tutorial hooks map string parameters to rects,
 * wait conditions and enable states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#region ACTUAL_CLASS

public class TreasureHuntMenu : GameMenu, IPointerClickHandler
{
    public const string GREEN_TEXT = "#0fffa6";
    #region Inspector Fields

    [SerializeField]
    private RectTransform m_bigMapRT;

    [SerializeField]
    private RectTransform m_bigMapRootRT;

    [SerializeField]
    private RawImage m_bigMapImage;

    /// <summary>
    /// Zoomed grid size in cards. Other code reads it through nZoomedCardWidth and
    /// nZoomedCardHeight.
    /// </summary>
    [SerializeField]
    private int m_nZoomedCardWidth = 4;

    [SerializeField]
    private int m_nZoomedCardHeight = 4;

    [SerializeField]
    private RectTransform m_zoomedContenRT;

    [SerializeField]
    private RectTransform m_zoomedScrollRT;

    /// <summary>
    /// Curves for the zoom transition, exposed read-only. This class never evaluates them; it only
    /// restores the end state in OnEndZoomAnim and OnEndDeZoomAnim.
    /// </summary>
    [SerializeField]
    private AnimationCurve m_zoom_zoomSpeed;

    [SerializeField]
    private AnimationCurve m_zoom_bigMapFadeOut;

    [SerializeField]
    private AnimationCurve m_zoom_zoomedMapFadeIn;

    [SerializeField]
    private Texture2D m_selectionShapeTexture;

    [SerializeField]
    private Texture2D m_selectionShapeAnimatedTexture;

    [SerializeField]
    private AnimationCurve m_selectionAnimationAlphaCurve;

    [SerializeField]
    private AnimationCurve m_selectionAnimationUvCurve;

    [SerializeField]
    private AnimationCurve m_onSelectionAnimationBumpCurve;

    [SerializeField]
    private AnimationCurve m_onSelectionAnimationBumpNewShapeCurve;

    [SerializeField]
    private GameObject[] m_arrows;

    [SerializeField]
    private GameObject m_goDezoomed;

    [SerializeField]
    private GameObject m_goZoomed;

    [SerializeField]
    private GameObject m_goRoot;

    [SerializeField]
    private UIShuffleButtonComponent m_shuffleButton;

    [SerializeField]
    private TreasureHuntRewardStatus[] m_thRewardStatuses;

    [SerializeField]
    private TH_TextInfos m_thInfos;

    [SerializeField]
    private RectTransform m_rtCardRoot;

    [SerializeField]
    private RectTransform m_rtCardViewRoot;

    [SerializeField]
    private GameObject m_goCardWipe;

    [SerializeField]
    private GameObject m_goCardFX;

    [SerializeField]
    private GameObject m_shuffleBkg;

    [SerializeField]
    private Animator m_shuffleAnimator;

    /// <summary>
    /// Size adjustment exposed through v2CardSizeOffset. The default shrinks a card by 50 on x and
    /// 20 on y.
    /// </summary>
    [SerializeField]
    private Vector2 m_v2CardSizeOffset = new Vector2(-50, -20);

    [SerializeField]
    private TextMeshProUGUI m_priceText;

    [SerializeField]
    private Button m_btnBack;

    [SerializeField]
    private Button m_btnPlay;

    /// <summary>
    /// Update writes this alpha during the post-game fade, from m_fadeInAlphaCurve at ratio elapsed
    /// / m_fFadeInDuration. With the default 2 s duration, 0.5 s elapsed gives ratio 0.25.
    /// </summary>
    [SerializeField]
    private CanvasGroup m_rootCanvasGroup ;
    [SerializeField]
    private AnimationCurve m_fadeInAlphaCurve = new AnimationCurve();
    [SerializeField]
    private float m_fFadeInDuration = 2f;

    /// <summary>
    /// Scaled uniformly on x and y by m_mapZoomScaleCurve, at the same ratio as the fade-in alpha.
    /// </summary>
    [SerializeField]
    private RectTransform m_mapRootTransform;
    [SerializeField]
    private AnimationCurve m_mapZoomScaleCurve = new AnimationCurve();

    [SerializeField]
    private GameObject m_bottomMenu;

    [SerializeField]
    private GameObject m_header;

    /// <summary>
    /// A value of zero means no post-game fade is running. LaunchCrossFadeAfterGame sets it to
    /// Time.time, and Update resets it to 0 when the fade ends. OnScrollChanged also tells the view
    /// whether it is zero.
    /// </summary>
    private float m_fStartFadeTime;

    /// <summary>
    /// Reward slots indexed by m_nTreasureShown. PrepareRewards resets that index to 0, and each
    /// finished GotoRewardSlotRoutine advances it by one, so the reveal count must not exceed the
    /// array length.
    /// </summary>
    [SerializeField]
    private UnityEngine.UI.Image[] m_rewardIcons = new UnityEngine.UI.Image[9];

    /// <summary>
    /// Time for the revealed reward to fly to its slot in GotoRewardSlotRoutine.
    /// </summary>
    [SerializeField]
    private float m_fEndRewardAnimationDuration = 2.0f;

    public float m_fMapRevealCellTime = 0.2f;


    [SerializeField]
    private GameObject m_bottomButtonsRoot;

    [SerializeField]
    private GameObject m_bottomRewardsRoot;

    /// <summary>
    /// ChangeGridAnimation waits on m_bWaitForTextAnim and m_bWaitForGridAnim. Only
    /// OnGridTxtAppear/OnGridTxtDisappear and OnGridAppear/OnGridDisappear clear these flags, so
    /// the animator's clips must end by reaching those methods.
    /// </summary>
    [SerializeField]
    private Animator m_noGridAnimator;
    /// <summary>
    /// Parameter names are hashed once into static fields, so trigger calls do not hash strings
    /// each time.
    /// </summary>
    private static readonly int ANIM_TRIGGER_GRID_APPEAR = Animator.StringToHash("AppearGrid");
    private static readonly int ANIM_TRIGGER_GRID_DISAPPEAR = Animator.StringToHash("DisappearGrid");
    private static readonly int ANIM_TRIGGER_NOGRIDTXT_DISPLAY = Animator.StringToHash("DisplayTxt");
    private static readonly int ANIM_TRIGGER_NOGRIDTXT_HIDE = Animator.StringToHash("HideTxt");
    private static readonly int ANIM_TRIGGER_ALREADY_NEW_GRID = Animator.StringToHash("HasAlreadyNewGrid");
    private static readonly int ANIM_TRIGGER_DISPLAY_CLICK_TEXT = Animator.StringToHash("Display");

    private static readonly int ANIM_REWARD_HASREWARD = Animator.StringToHash("HasReward");
    private static readonly int ANIM_REWARD_SINGLECARD = Animator.StringToHash("SingleCard");
    private static readonly int ANIM_REWARD_REVEAL = Animator.StringToHash("Reveal");
    private static readonly int ANIM_REWARD_HIDE = Animator.StringToHash("Hide");

    [SerializeField]
    private GameObject m_commonRewardTitle;
    [SerializeField]
    private GameObject m_treasureRewardTitle;

    [SerializeField]
    private TextMeshProUGUI m_rewardContentText;
    [SerializeField]
    private GameObject m_rewardContentObject;

    [SerializeField]
    private Animator m_remanescenceAnimator;

    [SerializeField]
    private GameObject m_nothingFoundText;

    [SerializeField]
    private RectTransform m_rtSingleCard;
    [SerializeField]
    private Image m_imgSingleCardBack;
    [SerializeField]
    private RawImage m_imgSingleCard;

    /// <summary>
    /// Non-generic subclass so the Inspector can serialize the quality-to-sprite table.
    /// PlayRevealRewardAnimation indexes it with a card's CardAsset.Quality to pick the card back.
    /// </summary>
    [Serializable]
    public class CardQualityBackArray : lwEnumArray<CardAsset.Quality, Sprite>
    {
    }
    [SerializeField]
    private CardQualityBackArray m_cardBackArray;

    #endregion

    [SerializeField]
    private GameObject m_comingSoon;

    /// <summary>
    /// Set to 0 by PrepareRewards and LaunchCrossFadeAfterGame, faded back by CrossFadeButtons, and
    /// forced to 0 or 1 by ShowArrow.
    /// </summary>
    [SerializeField]
    private CanvasGroup m_arrowsCanvasGroup;

    [SerializeField]
    private ScrollRect m_scrollRect;

    [SerializeField]
    private lwLocalizedTextMP m_title;

    [SerializeField]
    private TextMeshProUGUI m_subTitle;

    public RectTransform bigMapRT
    {
        get { return m_bigMapRT; }
    }

    public RectTransform bigMapRootRT
    {
        get { return m_bigMapRootRT; }
    }

    public RectTransform zoomedContenRT
    {
        get { return m_zoomedContenRT; }
    }

    public RectTransform zoomedScrollRT
    {
        get { return m_zoomedScrollRT; }
    }

    public int nZoomedCardWidth
    {
        get { return m_nZoomedCardWidth; }
    }

    public int nZoomedCardHeight
    {
        get { return m_nZoomedCardHeight; }
    }

    public UIShuffleButtonComponent shuffleButton
    {
        get { return m_shuffleButton; }
    }

    public Button playButton
    {
        get { return m_btnPlay; }
    }

    public AnimationCurve zoom_zoomSpeed
    {
        get { return m_zoom_zoomSpeed; }
    }

    public AnimationCurve zoom_bigMapFadeOut
    {
        get { return m_zoom_bigMapFadeOut; }
    }

    public AnimationCurve zoom_zoomedMapFadeIn
    {
        get { return m_zoom_zoomedMapFadeIn; }
    }

    public Texture2D selectionShapeTexture
    {
        get { return m_selectionShapeTexture; }
    }

    public Texture2D selectionShapeAnimatedTexture
    {
        get { return m_selectionShapeAnimatedTexture; }
    }

    public AnimationCurve selectionAnimationAlphaCurve
    {
        get { return m_selectionAnimationAlphaCurve; }
    }

    public AnimationCurve selectionAnimationUvCurve
    {
        get { return m_selectionAnimationUvCurve; }
    }

    public AnimationCurve onSelectionAnimationBumpCurve
    {
        get { return m_onSelectionAnimationBumpCurve; }
    }

    public AnimationCurve onSelectionAnimationBumpNewShapeCurve
    {
        get { return m_onSelectionAnimationBumpNewShapeCurve; }
    }

    public RectTransform rtCardRoot
    {
        get { return m_rtCardRoot; }
    }

    public RectTransform rtCardViewRoot
    {
        get { return m_rtCardViewRoot; }
    }

    public GameObject goCardWipe
    {
        get { return m_goCardWipe; }
    }

    public GameObject goCardFX
    {
        get { return m_goCardFX; }
    }

    public GameObject shuffleBkg
    {
        get { return m_shuffleBkg; }
    }

    public Button btnBack
    {
        get { return m_btnBack; }
    }

    public Button btnPlay
    {
        get { return m_btnPlay; }
    }

    public Animator shuffleAnimator
    {
        get { return m_shuffleAnimator; }
    }

    public Vector2 v2CardSizeOffset
    {
        get { return m_v2CardSizeOffset; }
    }

    /// <summary>
    /// Cleared by OnEndZoomAnim and OnEndDeZoomAnim. Raising it is left to callers of the public
    /// setter.
    /// </summary>
    private bool m_bIsAnimationRunning = false;

    public bool isAnimationRunning
    {
        get { return m_bIsAnimationRunning; }
        set { m_bIsAnimationRunning = value; }
    }

    private TreasureHuntController m_thController;

    /// <summary>
    /// Before Awake runs, this holds the enum default, Overview. The first SetState(NoGrid)
    /// therefore counts as a state change and fires the no-grid text display trigger.
    /// </summary>
    private TreasureHuntState m_huntState;

    public bool bIsSleeping
    {
        get { return m_bSleeping; }
    }

    public ScrollRect scrollRect
    {
        get { return m_scrollRect; }
    }

    /// <summary>
    /// WakeUpMenu runs its full refresh only when this is true, so that path requires SleepMenu to
    /// have run first. SetState also hides both map roots while it is true.
    /// </summary>
    private bool m_bSleeping;

    /// <summary>
    /// WakeUpMenu reads this to hide the head and foot menus when returning from a game, then
    /// resets it to false.
    /// </summary>
    public bool m_bFromInGame;

    /// <summary>
    /// Set when a shuffle is requested. The tutorial reads it through the "NewShuffle" wait
    /// parameter.
    /// </summary>
    private bool m_bUseShuffle;

    /// <summary>
    /// Overlay instantiated in WakeUpMenu while multiplayer is locked. OnWaitUnlockedDisappear
    /// destroys it and sets the field back to null.
    /// </summary>
    private TH_WaitUnlock m_thWaitUnlock;

    protected override void Awake()
    {
        base.Awake();

        // The controller must already exist on the GameSingleton, since nearly every method here
        // dereferences it without a check.
        m_thController = lwSingletonMonoBehaviour<GameSingleton>.instance.treasureHuntController;
        
        SetState(TreasureHuntState.NoGrid);
        m_shuffleBkg.SetActive(false);
        // PrepareRewards resets the slots and reward animator, but it also shows the rewards bar
        // and hides the buttons. The next two lines put the normal button bar back.
        PrepareRewards();

        m_bottomButtonsRoot.SetActive(true);
        m_bottomRewardsRoot.SetActive(false);

        if(m_pGame.tutoManager.bTutoOn)
            m_pGame.tutoManager.ResetMenuTuto(TutoManager.MenuTutoType.TreasureHunt);

    }
    /// <summary>
    /// Hides the ticket counter, propagates sleep to the overlay and the info panel, and hides the
    /// zoomed scroll view. It sets m_bFirstUpdate so the tutorial manager sees a first frame again
    /// on the next Update.
    /// </summary>
    public override void SleepMenu()
    {
        base.SleepMenu();

        m_pGame.headMenu.ticketCounter.ShowCounter(false);

        m_bSleeping = true;

        if (m_thWaitUnlock != null)
            m_thWaitUnlock.SetSleep(m_bSleeping);

        m_zoomedScrollRT.gameObject.SetActive(false);
        m_thInfos.SetSleep(m_bSleeping);

        m_bFirstUpdate = true;

        SelreniaTools.SetAnimParamTrigger(m_remanescenceAnimator, ANIM_TRIGGER_DISPLAY_CLICK_TEXT);
        m_remanescenceAnimator.gameObject.SetActive(false);
    }
    protected override void Update()
    {
        base.Update();

        // m_bFirstUpdate is true only on the first frame after Awake or SleepMenu. When the menu
        // tutorial reports completion, the end-of-tutorial meta step is tested.
        if (m_pGame.tutoManager.ExecuteMenuTuto(TutoManager.MenuTutoType.TreasureHunt, this, m_bFirstUpdate))
        {
            m_pGame.TestMetaTutoStep(MetaTutoStep.Context.EndTreasureHuntTuto, true, CurtainsTransition.AnimType.Swipe);
        }
        m_bFirstUpdate = false;

        // Post-game fade. If the fade started at t = 10 with a 2 s duration, then at t = 11 the
        // ratio is 0.5. From t = 12 onward the elapsed time clamps to 2, the ratio to 1, and bEnd
        // becomes true.
        if (!m_bSleeping && m_fStartFadeTime > 0f)
        {
            float fElapsedTime = Time.time - m_fStartFadeTime;
            bool bEnd = fElapsedTime >= m_fFadeInDuration;
            if (bEnd)
                fElapsedTime = m_fFadeInDuration;

            float fRatio = fElapsedTime / m_fFadeInDuration;

            m_rootCanvasGroup.alpha = m_fadeInAlphaCurve.Evaluate(fRatio);

            // The win menu fades as the complement of this menu: a root alpha of 0.3 gives the win
            // menu 0.7.
            if(m_winMenu != null)
                m_winMenu.canvasGroup.alpha = 1-m_rootCanvasGroup.alpha;

            float fScale = m_mapZoomScaleCurve.Evaluate(fRatio);
            m_mapRootTransform.localScale = new Vector3(fScale, fScale, 1);

            if(bEnd)
            {
                // Resetting the start time stops this block on later frames. The win menu gets
                // OnNext once and its reference is dropped, so the hand-off cannot repeat.
                m_fStartFadeTime = 0;
                if(m_winMenu != null)
                {
                    m_winMenu.OnNext(CurtainsTransition.AnimType.Wipe);
                    m_winMenu = null;
                }
            }
        }

        if (!m_bSleeping && m_thController != null)
            m_thController.CheckMapData();

        // Once multiplayer unlocks, the overlay's disappear is started only once thanks to the
        // bIsDisappearing guard, and OnWaitUnlockedDisappear runs at the end. While still locked,
        // a server-side availability with no countdown yet fetches the remaining time. A zero
        // result is not applied, so it is asked again next frame.
        if (!m_bSleeping && m_thWaitUnlock != null)
        {
            if (m_pGame.tutoManager.IsMultiUnlocked() && !m_thWaitUnlock.bIsDisappearing)
                m_thWaitUnlock.Disappear(OnWaitUnlockedDisappear);
            else if(m_pGame.save.m_bMultiAvailableFromServer && !m_thWaitUnlock.HasRemainingTime())
            {
                uint nTime = m_pGame.save.GetRemainingTimeBeforeTHUnlock();
                if(nTime > 0)
                    m_thWaitUnlock.SetRemainingTime(nTime);
            }
        }
    }

    /// <summary>
    /// Zooming needs multiplayer unlocked and the wait-unlock overlay gone. The overlay reference
    /// is nulled only in OnWaitUnlockedDisappear.
    /// </summary>
    public bool CanZoomOnMap()
    {
        return m_pGame.tutoManager.IsMultiUnlocked() && m_thWaitUnlock == null;
    }

    /// <summary>
    /// Destroys and forgets the overlay, then reapplies the current state so the map roots become
    /// visible. It then opens the unlock popup, whose close starts the treasure hunt menu tutorial.
    /// </summary>
    private void OnWaitUnlockedDisappear()
    {
        Destroy(m_thWaitUnlock.gameObject);
        m_thWaitUnlock = null;
        SetState(m_huntState);

        OpenPopup<GenericInfoPopup>(GameEnums.MenuPrefab.TH_Unlock, 
            (GenericInfoPopup genericInfoPopup) =>
        {
            genericInfoPopup.SetCloseCallback(OnUnlockMultiPopupClose);
        });
    }

    private void OnUnlockMultiPopupClose()
    {
        m_pGame.tutoManager.ValidMetaTutoConditions(MetaTutoType.LaunchMenu, "TreasureHuntUnlock");
        m_pGame.tutoManager.StartMenuTuto(TutoManager.MenuTutoType.TreasureHunt,"TreasureHuntShow");
    }

    /// <summary>
    /// Re-registers this menu on the controller on every call. The state refresh, popups and
    /// counters run only when waking from sleep; the ranking and leaderboard requests and the
    /// locked-overlay setup run on every call.
    /// </summary>
    public override void WakeUpMenu()
    {
        m_thController.SetMenu(this);

        if (m_bSleeping)
        {
            // Assigned before base.WakeUpMenu is called. Returning from a game hides both the head
            // and foot bars.
            m_bShowFootMenu = !m_bFromInGame;
            m_bShowHeadMenu = !m_bFromInGame;
            
            base.WakeUpMenu();
            m_bSleeping = false;

            if (m_thWaitUnlock != null && m_pGame.tutoManager.IsMultiUnlocked())
                Destroy(m_thWaitUnlock.gameObject);

            if (m_thWaitUnlock != null)
                m_thWaitUnlock.SetSleep(m_bSleeping);

            m_zoomedScrollRT.gameObject.SetActive(true);
            m_thInfos.SetSleep(m_bSleeping);

            SetState(m_huntState);
            m_pGame.curtains.Open(CurtainsTransition.TargetScene.Menu);

            m_pGame.StopSample(WatchTimers.Context.TreasureHunt);

            m_pGame.shop.GetItems(ShopManager.ContextType.MultiplayerGame);

            // Daily rewards are offered only when multiplayer is unlocked, the tutorial name is
            // not set, and the menu is not returning from a game. The explore text then follows
            // either the daily popup's close or comes immediately.
            if (m_pGame.tutoManager.IsMultiUnlocked() && !m_pGame.tutoManager.bIsTreasureHuntTutoNameSet && !m_bFromInGame)
            {
                if(m_pGame.dailyRewardManager.HasDailyRewards())
                {
                    List<GameInventory.GameItem> dailyItems = m_pGame.dailyRewardManager.GetAndClearDailyItems();

                    OpenPopup<DailyPopup>(GameEnums.MenuPrefab.TH_DailyReward, 
                        (DailyPopup dailyPopup) =>
                    {
                        dailyPopup.Init(dailyItems);
                        dailyPopup.SetCloseCallback(DisplayExploreText);
                    });

                    m_pGame.footMenu.UpdateMultiNotification();
                }
                else
                {
                    DisplayExploreText();
                }
            }

            m_pGame.headMenu.ticketCounter.ShowCounter(true);

            // Coming back from a game resets the controller's current ask time before the view
            // refresh, but only once the controller has finished init.
            if (m_thController.IsInitDone())
            {
                if (m_bFromInGame)
                {
                    m_thController.ResetTimeAskCurrent();
                }

                m_thController.view.Refresh();
            }
        
            // Passing false means this refresh never starts the grid change animation.
            Refresh(false);
        }
        
        m_pGame.network.TreasureHuntGetRanking();

        
        m_pGame.network.TreasureHuntLeaderboardAskRewards();

        m_nothingFoundText.SetActive(false);

        m_bFromInGame = false;

        // While locked, a full-screen overlay is created once. Anchors 0..1 with a zero sizeDelta
        // stretch it over the canvas group, and SetAsLastSibling draws it above the other
        // children.
        if (!m_pGame.tutoManager.IsMultiUnlocked())
        {
            if (m_thWaitUnlock == null)
            {
                GameObject go = Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>("TreasureHuntWaitUnlock"));
                RectTransform goRT = go.GetComponent<RectTransform>();

                goRT.SetParent(m_canvasGroup.transform);
                goRT.localScale = Vector3.one;
                goRT.localPosition = Vector3.zero;
                goRT.anchorMin = Vector2.zero;
                goRT.anchorMax = Vector2.one;
                goRT.pivot = new Vector2(0.5f, 0.5f);
                goRT.sizeDelta = Vector2.zero;
                goRT.SetAsLastSibling();

                m_thWaitUnlock = go.GetComponent<TH_WaitUnlock>();
            }

            // The countdown is filled only when the server reports availability. Otherwise, Update
            // retries each frame.
            if (m_pGame.save.m_bMultiAvailableFromServer)
            {
                m_thWaitUnlock.SetRemainingTime(m_pGame.save.GetRemainingTimeBeforeTHUnlock());
            }
        }
    }

  
    /// <summary>
    /// Maps tutorial highlight names to rects. Unknown names return null, and bAbortTuto is never
    /// modified. "Treasure" points at the first reward status and "CardRoot" returns two rects.
    /// </summary>
    public override RectTransform[] GetRectTransformArrayFromParam(string sParam, ref bool bAbortTuto)
    {
        RectTransform[] rtArrayRes = null;

        switch (sParam)
        {
            case "Treasure":
                rtArrayRes = new RectTransform[] { m_thRewardStatuses[0].gameObject.GetComponent<RectTransform>() };
                break;

            case "TreasureMap":
                rtArrayRes = new RectTransform[] { bigMapRT };
                break;

            case "CardRoot":
                rtArrayRes = new RectTransform[] { rtCardRoot, rtCardViewRoot };
                break;

            case "ZoomedGrid":
                rtArrayRes = new RectTransform[] { zoomedScrollRT };
                break;

            case "Shuffle":
                rtArrayRes = new RectTransform[] { shuffleButton.GetButtonRect() };
                break;

            case "Play":
                rtArrayRes = new RectTransform[] { playButton.GetComponent<RectTransform>() };
                break;
        }

        return rtArrayRes;
    }

    /// <summary>
    /// A tutorial may start only when a grid exists and no grid change coroutine is running.
    /// </summary>
    public override bool CanStartMenuTuto()
    {
        return base.CanStartMenuTuto() && m_thController.bHasCurrentGrid && !m_bIsChangingGrid;
    }

    public override bool CanDisplayPopup()
    {
        return !m_pGame.tutoManager.bIsInTreasureHuntTuto && m_btnPlay.interactable;
    }

    /// <summary>
    /// Unknown parameters return true. The named ones report the zoom state, card display, new
    /// selection, shuffle end or shuffle request.
    /// </summary>
    public override bool GetWaitingStateFromParam(string sParam)
    {
        bool bWait = true;

        switch (sParam)
        {
            case "GotoZoomedView":
                bWait = m_huntState == TreasureHuntState.Zoomed;
                break;

            case "CardShown":
                bWait = m_thController.bCardShown;
                break;

            case "NewSelection":
                bWait = m_thController.bHaveSelectedNewCard;
                break;

            case "ShuffleOver":
                bWait = !m_thController.shuffleController.view.bIsShuffling;
                break;

            case "NewShuffle":
                bWait = m_bUseShuffle;
                break;
        }

        return bWait;
    }

    /// <summary>
    /// For a Shuffle step, an empty parameter stops card waiting and grants one free shuffle,
    /// inventory index 0, which is the index OnShuffle checks first. Otherwise the parameter is
    /// split on '|': for example "12|..." forces card 12 for the next OnShuffle and passes all
    /// fields to the controller. Int32.Parse throws if the first field is not an integer. Every
    /// path returns true.
    /// </summary>
    public override bool ExecuteTutoMenuStep(MetaTutoMenu.MenuStepType eType, string sParam)
    {
        switch (eType)
        {
            case MetaTutoMenu.MenuStepType.Shuffle:
                if (string.IsNullOrEmpty(sParam))
                {
                    m_thController.StopCardWaiting();
                    m_pGame.inventory.AddItemValue(GameInventory.ItemType.Shuffle, 0, 1, GameInventory.ItemSource.Tutorial, true);
                }
                else
                {
                    string[] sSplit = sParam.Split('|');
                    m_nForcedCardId = Int32.Parse(sSplit[0]);
                    m_thController.SetCheatInfo(sSplit);
                }
                break;
        }
        return true;
    }

    /// <summary>
    /// Only "Play" is recognised. Other names are ignored.
    /// </summary>
    public override void SetEnableFromParam(string sParam, bool bEnable)
    {
        switch (sParam)
        {
            case "Play":
                m_btnPlay.interactable = bEnable;
                break;
        }
    }

    /// <summary>
    /// The animator object is always activated. The click text trigger fires only in the Overview
    /// state.
    /// </summary>
    private void DisplayExploreText()
    {
        m_remanescenceAnimator.gameObject.SetActive(true);
        if (m_huntState == TreasureHuntState.Overview)
        {
            SelreniaTools.SetAnimParamTrigger(m_remanescenceAnimator, ANIM_TRIGGER_DISPLAY_CLICK_TEXT);
        }
    }



    /// <summary>
    /// cardModel is ignored. Only the new-shape flag reaches the controller.
    /// </summary>
    public void RefreshDifficulty(CardModel cardModel, bool bNewShape = false)
    {
        m_thController.RefreshSelection(bNewShape);
    }
    /// <summary>
    /// Ignored while a grid change is running. m_thRewardStatuses must hold at least four entries,
    /// one per treasure type 0..3; null entries are skipped. With a grid, leaving NoGrid switches
    /// to Overview and sets the shader's _Ratio to the grid width, and unsent controller messages
    /// are appended to the info panel. The final SetState reapplies the current state's visibility.
    /// </summary>
    public void Refresh(bool bHasChangedTH = false)
    {
        if(m_bIsChangingGrid)
            return;
            
        if (bHasChangedTH)
        {
            StartCoroutine(ChangeGridAnimation());
        }
        else if (m_thController.bHasCurrentGrid)
        {
            if (m_huntState == TreasureHuntState.NoGrid)
            {
                SetState(TreasureHuntState.Overview);
                m_bigMapImage.materialForRendering.SetFloat("_Ratio",(float)m_thController.nGridWidth);
            }

            for (int i = 0; i <= 3; i++)
            {
                if (m_thRewardStatuses[i] != null)
                {
                    m_thRewardStatuses[i].SetStatus(m_thController.GetTreasureMainReward((TreasureType)i));
                }
            }

            List<TreasureHuntMessage> msgs = m_thController.GetUnsentMessages();

            for (int i = 0; i < msgs.Count; i++)
            {
                m_thInfos.AddMessage(msgs[i].GetMessage(m_pGame.langManager));
            }

        }
        else
        {
            for (int i = 0; i <= 3; i++)
            {
                if (m_thRewardStatuses[i] != null)
                {
                    m_thRewardStatuses[i].SetStatus(null, true);
                }
            }
        }

        SetState(m_huntState);
    }

    private bool m_bFirstUpdate = true;
    /// <summary>
    /// -1 means no forced card. ExecuteTutoMenuStep sets it, and OnShuffle consumes it.
    /// </summary>
    private int m_nForcedCardId = -1;

    /// <summary>
    /// True while ChangeGridAnimation runs. It blocks Refresh, blocks tutorial start, and makes
    /// OnEndDeZoomAnim land on Overview even without a grid.
    /// </summary>
    private bool m_bIsChangingGrid = false;
    private bool m_bWaitForTextAnim = false;
    private bool m_bWaitForGridAnim = false;

    /// <summary>
    /// Clears the reward statuses, then resets both no-grid text triggers so a stale one cannot
    /// fire during the sequence.
    /// </summary>
    private IEnumerator ChangeGridAnimation()
    {
        m_bIsChangingGrid = true;

        if (m_huntState != TreasureHuntState.NoGrid)
        {
            for (int i = 0; i <= 3; i++)
            {
                if (m_thRewardStatuses[i] != null)
                {
                    m_thRewardStatuses[i].SetStatus(null, true);
                }
            }
        }

        m_noGridAnimator.ResetTrigger(ANIM_TRIGGER_NOGRIDTXT_HIDE);
        m_noGridAnimator.ResetTrigger(ANIM_TRIGGER_NOGRIDTXT_DISPLAY);

        // When zoomed, this asks the controller to dezoom and waits frame by frame.
        // OnEndDeZoomAnim then sets Overview, because m_bIsChangingGrid is true, so the overview
        // branch below still runs.
        if (m_huntState == TreasureHuntState.Zoomed)
        {
            m_thController.GoBackToOverview();

            while(m_huntState == TreasureHuntState.Zoomed)
            {
                yield return null;
            }
        }

        // Sampled after the zoom-out so both branches below agree on whether a grid exists.
        bool bHasNewGrid = m_thController.bHasCurrentGrid;
        bool bSkipGridTextAppear = false;

        if (m_huntState == TreasureHuntState.Overview)
        {
            m_noGridAnimator.SetBool(ANIM_TRIGGER_ALREADY_NEW_GRID, bHasNewGrid);
            bSkipGridTextAppear = bHasNewGrid;
            m_bWaitForTextAnim = true;
            m_bWaitForGridAnim = true;

            SelreniaTools.SetAnimParamTrigger(m_noGridAnimator, ANIM_TRIGGER_GRID_DISAPPEAR);

            // With bSkipGridTextAppear true, the condition reduces to m_bWaitForGridAnim, so the
            // loop waits only for the grid animation. With it false, the condition reduces to
            // m_bWaitForTextAnim, so the loop waits only for the text animation.
            while((bSkipGridTextAppear || m_bWaitForTextAnim) && (!bSkipGridTextAppear || m_bWaitForGridAnim))
            {
                yield return null;
            }
        }

        if (bHasNewGrid)
        {
            // The appear trigger and its wait are skipped when the overview branch already knew
            // about the new grid.
            if (!bSkipGridTextAppear)
            {
                m_bWaitForTextAnim = true;
                SelreniaTools.SetAnimParamTrigger(m_noGridAnimator, ANIM_TRIGGER_GRID_APPEAR);
                while (m_bWaitForTextAnim)
                {
                    yield return null;
                }
            }

            m_thController.view.Refresh();

            // Statuses reappear 0.2 s apart, so four statuses take about 0.8 s.
            for (int i = 0; i <= 3; i++)
            {
                if (m_thRewardStatuses[i] != null)
                {
                    m_thRewardStatuses[i].SetStatus(m_thController.GetTreasureMainReward((TreasureType)i));
                }

                yield return new WaitForSeconds(0.2f);
            }
        }

        // The flag is cleared before SetState so later Refresh and dezoom calls behave normally
        // again.
        m_bIsChangingGrid = false;

        SetState(bHasNewGrid ? TreasureHuntState.Overview : TreasureHuntState.NoGrid);
    }

    private void OnGridDisappear()
    {
        m_bWaitForGridAnim = false;
    }

    private void OnGridAppear()
    {
        m_bWaitForGridAnim = false;
    }

    private void OnGridTxtAppear()
    {
        m_bWaitForTextAnim = false;
    }

    private void OnGridTxtDisappear()
    {
        m_bWaitForTextAnim = false;
    }

    /// <summary>
    /// Does nothing when no image is assigned. The shader's _Ratio gets the grid width, as in
    /// Refresh.
    /// </summary>
    public void SetBigMapTexture(Texture2D tex)
    {
        if (m_bigMapImage != null)
        {
            m_bigMapImage.texture = tex;
            m_bigMapImage.materialForRendering.SetFloat("_Ratio", (float)m_thController.nGridWidth);
        }
    }

    /// <summary>
    /// Activates the dezoomed root and sets both its CanvasGroup alpha and the map material's
    /// _Alpha. m_goDezoomed must carry a CanvasGroup.
    /// </summary>
    public void SetBigMapAlpha(float fAlpha)
    {
        m_goDezoomed.SetActive(true);
        m_goDezoomed.GetComponent<CanvasGroup>().alpha = fAlpha;
        m_bigMapImage.materialForRendering.SetFloat("_Alpha", fAlpha);
    }

    /// <summary>
    /// m_goZoomed must carry a CanvasGroup.
    /// </summary>
    public void SetZoomedMapAlpha(float fAlpha)
    {
        m_goZoomed.SetActive(true);
        m_goZoomed.GetComponent<CanvasGroup>().alpha = fAlpha;
    }

    /// <summary>
    /// Restores full alpha and unit scale on the big map before entering Zoomed, tells the shuffle
    /// controller, and releases the animation flag.
    /// </summary>
    public void OnEndZoomAnim()
    {
        SetBigMapAlpha(1f);

        m_bigMapRootRT.localScale = Vector3.one;

        SetState(TreasureHuntState.Zoomed);

        m_thController.shuffleController.OnEndZoomAnimation();

        m_bIsAnimationRunning = false;
    }

    private WinMenu m_winMenu;
    /// <summary>
    /// Moves this menu to last sibling so it draws over the win menu. Setting the start time makes
    /// Update run the fade. Hiding the bottom menu and header leaves them for CrossFadeButtons to
    /// bring back.
    /// </summary>
    public void LaunchCrossFadeAfterGame(WinMenu wm)
    {
        m_winMenu = wm;
        m_arrowsCanvasGroup.alpha = 0f;
        base.transform.SetAsLastSibling();
        m_fStartFadeTime = Time.time;
        m_bottomMenu.SetActive(false);
        m_header.SetActive(false);
    }

    /// <summary>
    /// Lands on NoGrid only when no grid exists and no grid change is running. During a change,
    /// ChangeGridAnimation decides the final state.
    /// </summary>
    public void OnEndDeZoomAnim()
    {
        SetBigMapAlpha(1f);

        m_bigMapRootRT.localScale = Vector3.one;

        TreasureHuntState destinationState = TreasureHuntState.Overview;
        if (!m_bIsChangingGrid&&!m_thController.bHasCurrentGrid)
        {
            destinationState = TreasureHuntState.NoGrid;
        }

        SetState(destinationState);

        m_bIsAnimationRunning = false;
    }

    /// <summary>
    /// Every call reapplies all visibility, so callers also use it as a refresh with the unchanged
    /// state. Map roots show only when multiplayer is unlocked and the menu is awake, with the
    /// zoomed root only in Zoomed.
    /// </summary>
    private void SetState(TreasureHuntState state)
    {
        TreasureHuntState previousState = m_huntState;
        m_huntState = state;
        m_goDezoomed.SetActive(m_pGame.tutoManager.IsMultiUnlocked() && !m_bSleeping && state != TreasureHuntState.Zoomed);
        m_goZoomed.SetActive(m_pGame.tutoManager.IsMultiUnlocked() && !m_bSleeping && state == TreasureHuntState.Zoomed);

        // The hide trigger fires only when actually leaving NoGrid.
        if(previousState != state && previousState == TreasureHuntState.NoGrid)
        {
            SelreniaTools.SetAnimParamTrigger(m_noGridAnimator, ANIM_TRIGGER_NOGRIDTXT_HIDE);
        }

        if (state == TreasureHuntState.NoGrid)
        {
            if (previousState != state)
            {
                SelreniaTools.SetAnimParamTrigger(m_noGridAnimator, ANIM_TRIGGER_NOGRIDTXT_DISPLAY);
            }

            // Title and description are set on every NoGrid call. Without a login, the network
            // error text is shown and the description is emptied.
            m_noGridTitle.SetTextId(m_pGame.network.bLoggedIn ? GameParams.localizationKeys.sThNoGridTitle : GameParams.localizationKeys.sNetErrorTextId);
            m_noGridDesc.SetTextId(m_pGame.network.bLoggedIn ? GameParams.localizationKeys.sThNoGridDesc : string.Empty);
        }

        m_pGame.footMenu.TemporaryHideSpecialOffer(state == TreasureHuntState.Zoomed);

        // In NoGrid, the big map's renderer is made transparent instead of being deactivated.
        m_bigMapRT.GetComponent<CanvasRenderer>().SetAlpha((m_pGame.tutoManager.IsMultiUnlocked() && !m_bSleeping && state == TreasureHuntState.NoGrid) ? 0f : 1f);
        m_btnBack.gameObject.SetActive(state == TreasureHuntState.Zoomed);
        ShowArrow(state == TreasureHuntState.Zoomed);

        m_goRoot.SetActive(m_pGame.tutoManager.IsMultiUnlocked());
        m_comingSoon.SetActive(!m_pGame.tutoManager.IsMultiUnlocked());

        if(m_thWaitUnlock != null)
            m_thWaitUnlock.gameObject.SetActive(!m_pGame.tutoManager.IsMultiUnlocked());
    }

    public void ShowArrow(bool bShown)
    {
        m_arrowsCanvasGroup.alpha = bShown?1:0;
        if(m_arrows != null)
        {
            for(int i=0; i < m_arrows.Length; i++)
            {
                m_arrows[i].SetActive(bShown);
            }
        }
    }

    /// <summary>
    /// Disables the head and foot menus and resets the slot index to 0. It swaps the bottom bar to
    /// the rewards root, hides every slot, clears the title, and leaves the reward animator active
    /// with its image hidden.
    /// </summary>
    public void PrepareRewards()
    {
        m_pGame.footMenu.Enable(false);
        m_pGame.headMenu.Enable(false);

        m_nTreasureShown = 0;
        m_bottomMenu.SetActive(true);
        m_bottomButtonsRoot.SetActive(false);
        m_bottomRewardsRoot.SetActive(true);
        for(int i=0; i < m_rewardIcons.Length; i++)
        {
            m_rewardIcons[i].gameObject.SetActive(false);
        }

        m_arrowsCanvasGroup.alpha = 0f;

        m_title.SetTextId(string.Empty);
        m_title.gameObject.SetActive(false);
        m_commonRewardTitle.SetActive(false);
        m_treasureRewardTitle.SetActive(false);

        m_animatedRewardImage.gameObject.SetActive(false);
        m_animatedReward.gameObject.SetActive(true);
        m_animatedReward.enabled = true;
    }

    public void EndRewards(bool bCrossFade = true)
    {
        StartCoroutine(CrossFadeButtons(bCrossFade));
    }

    [SerializeField]
    private float m_fCrossFadeButtonsDufation = 1.5f;
    [SerializeField]
    private AnimationCurve m_endRewardFadeButtonsCurve;
    /// <summary>
    /// Re-enables input and brings the bottom menu and header back. With cross-fade, the buttons,
    /// header and arrows follow the curve while the rewards take the complement; for example, a
    /// curve value of 0.6 gives the rewards 0.4.
    /// </summary>
    private IEnumerator CrossFadeButtons(bool bCrossFade = true)
    {
        m_pGame.SetEventSystemEnabled(true);
        m_bottomMenu.SetActive(true);
        m_bottomButtonsRoot.SetActive(true);
        m_header.SetActive(true);
        CanvasGroup cgButtons = m_bottomButtonsRoot.GetComponent<CanvasGroup>();
        CanvasGroup cgRewards = m_bottomRewardsRoot.GetComponent<CanvasGroup>();
        CanvasGroup cgHeader = m_header.GetComponent<CanvasGroup>();

        if (bCrossFade)
        {
            float fStartTime = Time.time;
            cgButtons.alpha = 0f;
            cgHeader.alpha = 0f;
            while (Time.time < fStartTime + m_fCrossFadeButtonsDufation)
            {
                float fElapsedTime = Time.time - fStartTime;
                float fAlpha = m_endRewardFadeButtonsCurve.Evaluate(fElapsedTime / m_fCrossFadeButtonsDufation);
                cgButtons.alpha = fAlpha;
                cgHeader.alpha = fAlpha;
                m_arrowsCanvasGroup.alpha = fAlpha;
                cgRewards.alpha = 1f - fAlpha;
                yield return null;
            }
        }

        // The rewards root is hidden before its alpha returns to 1, so the next PrepareRewards
        // starts opaque.
        cgButtons.alpha = 1f;
        m_bottomRewardsRoot.SetActive(false);
        cgRewards.alpha = 1f;
        m_arrowsCanvasGroup.alpha = 1f;

        // Card textures captured in PlayRevealRewardAnimation end up on these slot RawImages and
        // are destroyed here. Each slot is reset to its icon image and hidden.
        for(int i=0; i < m_rewardIcons.Length; i++)
        {
            Image img = m_rewardIcons[i];
            GameObject slot = img.gameObject;
            RawImage ri = slot.GetComponentInChildren<RawImage>(true);
            if(ri.texture != null)
            {
                GameObject.DestroyObject(ri.texture);
                ri.texture = null;
            }

            img.enabled = true;
            ri.gameObject.SetActive(false);
            slot.SetActive(false);
        }

        // The controller hears of the end before the queued skill rank and currency operations are
        // flushed.
        m_thController.EndOfRewardSequence();

        // dequeue after in menu event
        m_pGame.skillRankManager.DequeueOperations(int.MaxValue);
        m_pGame.currencyMgr.DequeueOperations(int.MaxValue);

    }

    [SerializeField]
    private GameObject[] m_specialTreasureFx = new GameObject[2];

    /// <summary>
    /// Zero rewards show the no-reward title and the nothing-found text. One reward shows the
    /// singular subtitle. With three, %COUNT% becomes "3".
    /// </summary>
    public void InitRewardsAnimation(int nCount)
    {
        m_title.gameObject.SetActive(true);
        m_title.SetTextId(nCount>0?GameParams.localizationKeys.sRewardTitleTextId:GameParams.localizationKeys.sNoRewardTitleTextId);
        string subtitle = string.Empty;
        if(nCount > 1)
        {
            subtitle = m_pGame.langManager.GetString(GameParams.localizationKeys.sRewardSubTitleTextId).Replace("%COUNT%",nCount.ToString());
        }
        else if(nCount == 1)
        {
            subtitle = m_pGame.langManager.GetString(GameParams.localizationKeys.sRewardSubTitleSingularTextId);
        }
        m_subTitle.text = subtitle;

        SelreniaTools.SetAnimParamBool(m_animatedReward, ANIM_REWARD_HASREWARD, nCount>0);
        m_nothingFoundText.SetActive(nCount == 0);
    }

    public void PlayRevealRewardAnimation(TreasureHuntController.TreasureDef treasure)
    {
        bool bIsSpecial = false;
        bool bIsCard = false;
        string cstText = string.Empty;
        // Special treasures get the treasure title and FX. Coin, gem and ticket types show "+
        // value" with sprite 0, 1 or 2 from the first game item. Card types use the captured card
        // image.
        switch(treasure.m_eTreasureType)
        {
            case TreasureType.BigChest:
            case TreasureType.Jackpot:
            case TreasureType.Nibble:
            case TreasureType.Personal:
                bIsSpecial = true;
                break;

            case TreasureType.SmallCoin:
            case TreasureType.MiddleCoin:
            case TreasureType.BigCoin:
                cstText = "+ " + treasure.m_gameItems[0].nValue + " <sprite=0>";
                break;

            case TreasureType.SmallGem:
            case TreasureType.MiddleGem:
            case TreasureType.BigGem:
                cstText = "+ " + treasure.m_gameItems[0].nValue + " <sprite=1>";
                break;

            case TreasureType.SmallTicket:
            case TreasureType.MiddleTicket:
            case TreasureType.BigTicket:
                cstText = "+ " + treasure.m_gameItems[0].nValue + " <sprite=2>";
                break;

            case TreasureType.CommonCard:
            case TreasureType.RareCard:
            case TreasureType.EpidCard:
                bIsCard = true;
                break;
        }

        lwLocalizedTextMP title = bIsSpecial?m_treasureRewardTitle.GetComponentInChildren<lwLocalizedTextMP>():m_commonRewardTitle.GetComponentInChildren<lwLocalizedTextMP>();
        m_commonRewardTitle.SetActive(!bIsSpecial);
        m_treasureRewardTitle.SetActive(bIsSpecial);
        for(int i=0; i < m_specialTreasureFx.Length; i++)
            m_specialTreasureFx[i].SetActive(bIsSpecial);

        Sprite rewardSprite = GetRewardSprite(treasure.m_eTreasureType);
        m_animatedRewardImage.sprite = rewardSprite;
        m_rewardIcons[m_nTreasureShown].sprite = rewardSprite;
        title.SetTextId(GameParams.localizationKeys.GetTreasureTypeNameTextId(treasure.m_eTreasureType));
        m_rewardContentText.SetText(cstText);
        m_rewardContentObject.SetActive(!string.IsNullOrEmpty(cstText));
        // Cleared here so GotoRewardSlotRoutine can tell from a null texture that the reward was
        // not a card.
        m_imgSingleCard.texture = null;

        m_animatedRewardImage.enabled = !bIsCard;

        m_rtSingleCard.gameObject.SetActive(bIsCard);
        if(bIsCard)
        {
            // The card id comes from the first game item's nIndex, and the back sprite from the
            // card's quality. A temporary card view is captured into an ARGB32 texture matching
            // its sizeDelta, truncated to int (for example 300 x 420), then destroyed. The texture
            // later moves to the slot.
            CardModel c = m_pGame.cardManager.GetCardModel((uint)treasure.m_gameItems[0].nIndex);
            m_imgSingleCardBack.sprite = m_cardBackArray[c.eQuality];
            CardMetagameView cardMetagameView = m_thController.shuffleController.view.CreateCardMetagameView(c.GetId(), m_imgSingleCard.rectTransform, null);
            RectTransform rtCard = cardMetagameView.GetComponent<RectTransform>();
            Texture2D texCard = new Texture2D((int)rtCard.sizeDelta.x, (int)rtCard.sizeDelta.y, TextureFormat.ARGB32, false);
            Debug.Log("Created texture for single card : " + (int)rtCard.sizeDelta.x + " x " + (int)rtCard.sizeDelta.y);

            m_thController.shuffleController.view.CaptureCard(cardMetagameView, texCard, null);

            m_imgSingleCard.texture = texCard;
            GameObject.DestroyObject(cardMetagameView.gameObject);
        }

        m_animatedRewardImage.gameObject.SetActive(true);

        SelreniaTools.SetAnimParamBool(m_animatedReward, ANIM_REWARD_SINGLECARD, bIsCard);
        SelreniaTools.SetAnimParamTrigger(m_animatedReward, ANIM_REWARD_REVEAL);
        // Both flags are reset before the routine starts, so leftovers from the previous reward
        // cannot skip this one.
        m_bRewardAnimationEnded = false;
        m_bSkipRewardAnimation = false;
        StartCoroutine(GotoRewardSlotRoutine(m_rewardIcons[m_nTreasureShown].rectTransform));
    }

    [SerializeField]
    private Animator m_animatedReward;
    [SerializeField]
    private Image m_animatedRewardImage;

    [SerializeField]
    private AnimationCurve m_endRewardPositionCurve;
    private bool m_bRewardAnimationEnded = false;
    private bool m_bSkipRewardAnimation = false;
    /// <summary>
    /// Ends the first phase of GotoRewardSlotRoutine.
    /// </summary>
    public void OnRewardAnimationEnd()
    {
        m_bRewardAnimationEnded = true;
    }

    /// <summary>
    /// The first phase waits for OnRewardAnimationEnd or any key press. A key press here also skips
    /// the flight, since the second loop checks the same flag.
    /// </summary>
    private IEnumerator GotoRewardSlotRoutine(RectTransform rtDestination)
    {
        RectTransform rtReward = m_animatedRewardImage.rectTransform;

        while (!m_bRewardAnimationEnded && !m_bSkipRewardAnimation)
        {
            if (Input.anyKeyDown)
            {
                m_bSkipRewardAnimation = true;
            }
            yield return null;
        }

        for(int i=0; i < m_specialTreasureFx.Length; i++)
            m_specialTreasureFx[i].SetActive(false);

        float fStartTime = Time.time;
        Vector3 vStartPos = rtReward.position;
        Vector3 vStartScale = rtReward.localScale;

        // The animator is disabled during the flight so it does not overwrite the transform.
        // Position and scale lerp by the curve value: from (0,0) to (100,50) at ratio 0.5 gives
        // (50,25).
        m_animatedReward.enabled = false;
        while (Time.time < fStartTime + m_fEndRewardAnimationDuration && !m_bSkipRewardAnimation)
        {
            float fElapsedTime = Time.time - fStartTime;
            float fRatio = m_endRewardPositionCurve.Evaluate(fElapsedTime / m_fEndRewardAnimationDuration);
            Vector3 vPos = vStartPos + (rtDestination.position - vStartPos) * fRatio;
            Vector3 vScale = vStartScale + (rtDestination.localScale - vStartScale) * fRatio;
            rtReward.position = vPos;
            rtReward.localScale = vScale;

            if (Input.anyKeyDown)
            {
                m_bSkipRewardAnimation = true;
            }
            yield return null;
        }

        // Snapping to the destination covers both a skipped flight and the last frame's rounding.
        rtReward.position = rtDestination.position;
        rtReward.localScale = rtDestination.localScale;
        m_animatedRewardImage.gameObject.SetActive(false);
        GameObject slot = m_rewardIcons[m_nTreasureShown].gameObject;
        slot.SetActive(true);
        RawImage ri = slot.GetComponentInChildren<RawImage>(true);
        Image img = m_rewardIcons[m_nTreasureShown];

        // A card reward moves its texture into the slot's RawImage and hides the icon.
        // m_imgSingleCard no longer holds it, and CrossFadeButtons later destroys it.
        if(m_imgSingleCard.texture != null)
        {
            ri.texture = m_imgSingleCard.texture;
            ri.gameObject.SetActive(true);
            m_imgSingleCard.texture = null;
            img.enabled = false;
        }
        else
        {
            img.enabled = true;
            ri.gameObject.SetActive(false);
        }


        // The index advances only after the slot is filled, and the controller is notified
        // afterwards, so it sees the updated count.
        m_nTreasureShown++;

        m_thController.OnRewardAnimationEnd();

        SelreniaTools.SetAnimParamTrigger(m_animatedReward, ANIM_REWARD_HIDE);
        m_animatedReward.enabled = true;
    }

    /// <summary>
    /// Turns HasReward off and fires Reveal, so the animator follows its no-reward path.
    /// </summary>
    public void StopRewardAnimation()
    {
        SelreniaTools.SetAnimParamBool(m_animatedReward, ANIM_REWARD_HASREWARD, false);
        SelreniaTools.SetAnimParamTrigger(m_animatedReward, ANIM_REWARD_REVEAL);
    }

    public void OnComeBackToOverview()
    {
        m_thController.GoBackToOverview();

        m_bShowFootMenu = true;
        m_bShowHeadMenu = true;
    }

    /// <summary>
    /// Needs shop info; the cost is the first spend item. If the player owns less than that cost,
    /// the ticket not-enough menu opens. Otherwise, Play is disabled before the cell starts so a
    /// second press cannot start it twice.
    /// </summary>
    public void OnPlay()
    {
        m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn);
        if (m_thController.shopInfo == null)
            return;
        GameInventory.GameItem itemSpend = m_thController.shopInfo.itemsSpend[0];
        int nOwned = m_pGame.inventory.GetItemValue(itemSpend.eType, itemSpend.nIndex);
        if (nOwned < itemSpend.nValue)
        {
            m_pGame.OpenNotEnoughMenu(GameInventory.ItemType.Ticket, itemSpend.nIndex, m_thController.shopInfo);
        }
        else
        {
            m_btnPlay.interactable = false;
            m_thController.StartCurrentCell();
        }
    }

    /// <summary>
    /// Popups open only after the controller has finished init.
    /// </summary>
    public void OnRewards()
    {
        if (!m_thController.IsInitDone())
            return;

        OpenPopup<TreasureHuntRewardMenu>(GameEnums.MenuPrefab.TreasureHuntRewards,
            (TreasureHuntRewardMenu menu) =>
        {
            menu.Init(m_thController, m_mainRewardsSprite);
        });
    }

    public void OnLeaderboard()
    {
        if (!m_thController.IsInitDone())
            return;

        OpenPopup<LeaderboardMenu>(GameEnums.MenuPrefab.Leaderboard,
            (LeaderboardMenu menu) =>
        {
            menu.Init(PlayerRankModel.Type.TreasureHuntScore);
        });
    }

    [SerializeField]
    private Sprite[] m_mainRewardsSprite;
    /// <summary>
    /// The enum value is used as the index. Negative or out-of-range values, or a missing array,
    /// return null.
    /// </summary>
    public Sprite GetRewardSprite(TreasureType treasureType)
    {
        int nIndex = (int)treasureType;
        if(nIndex >= 0 && m_mainRewardsSprite != null && m_mainRewardsSprite.Length > nIndex)
            return m_mainRewardsSprite[nIndex];
        return null;
    }

    /// <summary>
    /// Map clicks reach the controller only outside Zoomed, with a grid, and with no popup open. It
    /// receives the screen position.
    /// </summary>
    public void OnPointerClick(PointerEventData dat)
    {
        if (m_huntState != TreasureHuntState.Zoomed && m_thController.bHasCurrentGrid && nPopupCount == 0)
            m_thController.OnPointerClick(dat.position);
    }

    /// <summary>
    /// The scroll vector is ignored. The view is told whether no post-game fade is running.
    /// </summary>
    public void OnScrollChanged(Vector2 v)
    {
        m_thController.view.OnScrollChanged(m_fStartFadeTime == 0f, -1);
    }

    private int m_nTreasureShown = 0;
    /// <summary>
    /// Showing the bars happens even when the shuffle is refused. A forced tutorial card is
    /// consumed without spending a shuffle or playing the sound. Otherwise the free shuffle (index
    /// 0) is used first, then the premium one (index 1): with 0 free and 2 premium, a premium
    /// shuffle starts. With neither, the shuffle shop opens.
    /// </summary>
    public void OnShuffle()
    {
        m_bShowFootMenu = true;
        m_bShowHeadMenu = true;

        if (m_shuffleButton.isShuffleButtonAnimating || m_thController.shuffleController.view.bIsShuffling || m_thController.bMapLocked)
            return;

        m_bUseShuffle = true;

        if (m_nForcedCardId != -1)
        {
            m_thController.shuffleController.SetCard(m_nForcedCardId, true);
            m_nForcedCardId = -1;
            return;
        }
        int nIndex = m_pGame.inventory.GetItemValue(GameInventory.ItemType.Shuffle, 0);
        m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn);

        if (nIndex > 0)
        {
            m_thController.shuffleController.LaunchShuffle(GameInventory.Shuffle.Free);
        }
        else
        {
            nIndex = m_pGame.inventory.GetItemValue(GameInventory.ItemType.Shuffle, 1);
            if (nIndex > 0)
            {
                m_thController.shuffleController.LaunchShuffle(GameInventory.Shuffle.Premium);
            }
            else
            {
                m_pGame.OpenShuffleShop();
            }
        }
    }
    
    /// <summary>
    /// Re-enables Back, Play and the shuffle button, and asks the controller to refresh the
    /// selection as a new shape.
    /// </summary>
    public void EndOfShuffleAnimation()
    {
        m_shuffleButton.SetShuffleButtonActive(true);
        m_btnBack.interactable = true;
        m_btnPlay.interactable = true;
        m_thController.RefreshSelection(true);

        m_bShowFootMenu = true;
        m_bShowHeadMenu = true;
    }

    public void OnBkgClick()
    {
        m_thController.shuffleController.view.OnClickCard(null);
    }

    /// <summary>
    /// Needs both the controller and its shop info. A cost of 3 shows "3" followed by the Ticket
    /// sprite tag.
    /// </summary>
    public void RefreshGamePrice()
    {
        if (m_thController!=null&&m_thController.shopInfo!=null)
        {
            GameInventory.GameItem itemSpend = m_thController.shopInfo.itemsSpend[0];
            m_priceText.text = itemSpend.nValue + " <sprite name=\"Ticket\">";
        }
    }

    #region ANIM CALLBACKS
    
    /// <summary>
    /// These callbacks only forward to the shuffle view.
    /// </summary>
    public void OnEndShowWipeIn()
    {
        m_thController.shuffleController.view.OnEndShowWipeIn();
    }

    public void OnEndHideWipeIn()
    {
        m_thController.shuffleController.view.OnEndHideWipeIn();
    }

    public void OnEndShuffleAppear()
    {
        m_thController.shuffleController.view.OnEndShuffleAppear();
    }

    public void OnEndShuffleCardInSlot()
    {
        m_thController.shuffleController.view.OnEndShuffleCardInSlot();
    }

    public void OnEndShuffleCardOut()
    {
        m_thController.shuffleController.view.OnEndShuffleCardOut();
    }
    
    #endregion

    [SerializeField]
    private lwLocalizedTextMP m_noGridTitle;
    [SerializeField]
    private lwLocalizedTextMP m_noGridDesc;

    public enum ArrowDirection
    {
        Up,
        Right,
        Down,
        Left
    }

    /// <summary>
    /// Overview is the enum default, so an unset m_huntState reads as Overview.
    /// </summary>
    private enum TreasureHuntState
    {
        Overview,
        Zoomed,
        NoGrid
    }
}


#endregion

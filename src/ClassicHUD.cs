/*
 * Builds the in-game HUD out of a table of prefabs and routes its buttons, tutorial requests and
 * end-of-level sequence to the base HUD's event system. Awake hides the HUD, registers the cheat
 * callback and creates the sorting-layer dictionaries. OnInitialization then decides, per table
 * entry, whether to instantiate it, and OnHudElemInstantiated stores each new instance in its
 * matching field by enum index. OnStart initialises those pieces and fades the canvas group in.
 * Later code null-checks these fields, because several pieces exist only in some levels or are
 * created on demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// View of the HUD (gauge, score counter...).
/// </summary>
public sealed class ClassicHUD : HUD
{
    /// <summary>
    /// Each value is used as an index into m_prefabs.m_prefabs and back, so the order must match
    /// the prefab table; Count is never instantiated.
    /// </summary>
    public enum HudPrefab
    {
        MagneticOverload,
        SelectionShape,
        TextPopup,
        ChangeColorFeedback,
        ScoreCounter,
        GoalBar,
        TimeCounter,
        Card,
        SoftCurrencyBonus,
        TimeCounterEnd,
        TutoStepCounter,
        LastColorScore,

        Count
    }
    /// <summary>
    /// Count doubles as the "no part" value: it is the parse fallback in ShowButtonFrontOfMask,
    /// SetToFrontBack skips it, and GetTutoPartTransform returns an empty list for it.
    /// </summary>
    public enum HudTutoPart
    {
        ColorButton,
        PowerUps,
        Pause,
        Score,
        CounterCell,
        GoalBar,

        Count
    }

    public enum RemainingState
    {
        LastColor,
        GridExplosion,
        GridOut,
    }

    public struct ColorEventData
    {
        public byte color;
        public bool userRequest;
    }

    /// <summary>
    /// UI buttons pass these values as ints to OnButtonPush. Power1 and Power2 must stay adjacent,
    /// because OnPowerTriggered computes Power1 + index.
    /// </summary>
    public enum HudButtons
    {
        Pause,
        Color,
        Reveal,
        Power1,
        Power2,
        Count,
    }
    #region Public API
    // Public members
    /// <summary>
    /// All the prefabs used, defines deriving HudTutosPart
    /// </summary>
    public PrefabRefs m_prefabs;

    /// <summary>
    /// Handed to the grid's FX manager in OnGridViewSet.
    /// </summary>
    public GameObject m_tutoLayout;

    /// <summary>
    /// Mask of the tutorial.
    /// </summary>
    public TutorialMaskManager m_tutoMask;

    /// <summary>
    /// TouchScreenPopupFeedback.
    /// </summary>
    public GameObject m_goTouchScreen;

    /// <summary>
    /// Panel for all the HUD.
    /// </summary>
    public Image m_blackPanel;

    /// <summary>
    /// Prefab of the particle used when you win.
    /// </summary>
    public ParticleSystem m_winParticlePrefab;

    /// <summary>
    /// GameObject containing all the footer elements.
    /// </summary>
    public GameObject m_goFooter;

    /// <summary>
    /// Shield Beacon point position.
    /// </summary>
    public RectTransform m_shieldBeaconTransform;
    #endregion // Public API

    #region Serialized members
    [SerializeField]
    private RectTransform m_feedbackTransform;
    [SerializeField]
    private TextMeshProUGUI m_txtCellPoint;
    [SerializeField]
    private TextMeshProUGUI m_txtMultiplierPoint;
    [SerializeField]
    private TextMeshProUGUI m_txtLastColorPoint;
    [SerializeField]
    private GameObject m_goFlareLastColorPoint;
    [SerializeField]
    private Button m_btnReveal;
    [SerializeField]
    private RectTransform m_rtMultiplier;
    [SerializeField]
    private GameObject m_goBoardHeader;
    [SerializeField]
    private GameObject m_goSlotsHeader;
    [SerializeField]
    private Animator m_chestSlotAnimator;
    [SerializeField]
    private CanvasGroup m_hudCanvasGroup;
    [Header("Tuto")]
    [SerializeField]
    private GameObject m_goTutoProgress;
    [SerializeField]
    private RectTransform m_powerModeTransform;
    #endregion // Serialized members

    #region Private members
    private MagneticOverload m_magneticOverload = null;
    private SelectionShape m_selectionShape = null;
    private ClassicGoalBar m_goalBar;
    private TextPopup m_textPopup;
    private CardCoreloopView m_card;
    private ShieldIconView m_shieldIcon = null;
    private ShieldGauge m_shieldGauge = null;
    private ChangeColorFeedback m_changeColorFeedback;
    private ClassicTimeCounter m_classicTimeCounter;
    private TutoStepCounterView m_tutoStepCounter;
    private LastColorScoreView m_lastColorScore;
    private Coroutine m_blackPanelRoutine = null;
    private ClassicScoreCounter m_scoreCounter;
    private bool m_bIsPowerUpTuto = false;
    private Coroutine m_cycleAlphaRoutine = null;
    private ScoreMultiplierGauge m_multiplierGauge;

    /// <summary>
    /// Trail renderers which have been overridden during a mask, to be reset after
    /// </summary>
    private Dictionary<TrailRenderer, int> m_trailRendererToResetAfterTutoMask = null;
    /// <summary>
    /// Same role as the trail dictionary, for ParticlePlayground renderers. Both dictionaries are
    /// created in Awake and set to null in DestroyHudParts.
    /// </summary>
    private Dictionary<ParticlePlayground.PlaygroundParticlesC, int> m_playgroundParticlesToResetAfterTutoMask = null;

    #endregion // Private members

    #region Public fields
    /// <summary>
    /// Get the points textpopup.
    /// </summary>
    public TextPopup textPopup { get { return m_textPopup; } }
    /// <summary>
    /// Get the card view.
    /// </summary>
    public CardCoreloopView card { get { return m_card; } }
    /// <summary>
    /// Get the goalBar.
    /// </summary>
    public ClassicGoalBar goalBar { get { return m_goalBar; } }
    /// <summary>
    /// Get the m_bIsPowerUpTuto.
    /// </summary>
    public bool isPowerUpTuto
    {
        set { m_bIsPowerUpTuto = value; }
        get { return m_bIsPowerUpTuto; }
    }
    /// <summary>
    /// Is the current ScoreCounter activated ?
    /// </summary>
    public bool bIsScoreEnabled { get { return m_scoreCounter != null; } }

    public Vector3 v3FeedbackPos { get { return m_feedbackTransform.position; } }
    public TextMeshProUGUI txtCellPoint { get { return m_txtCellPoint; } }
    public TextMeshProUGUI txtMultiplierPoint { get { return m_txtMultiplierPoint; } }
    public TextMeshProUGUI txtLastColorPoint { get { return m_txtLastColorPoint; } }
    public GameObject goFlareLastColorPoint {  get { return m_goFlareLastColorPoint; } }
    public ClassicTimeCounter timeCounter { get { return m_classicTimeCounter; } }
    public Animator chestSlotAnimator { get { return m_chestSlotAnimator; } }
    public LastColorScoreView lastColorScore { get { return m_lastColorScore; } }
    public ShieldIconView shieldIcon { get { return m_shieldIcon; } }
    public ScoreMultiplierGauge multiplier { get { return m_multiplierGauge; } }
    #endregion // Public fields

    #region Public Methods
    /// <summary>
    /// Sets the remaining state of the goal bar and the score counter.
    /// </summary>
    public void SetRemainingState(RemainingState eState)
    {
        // Either piece may be absent in a given level, so each one is forwarded to independently.
        if( m_goalBar != null )
        {
            m_goalBar.SetRemainingState(eState);
        }
        if( m_scoreCounter != null )
        {
            m_scoreCounter.SetRemainingState(eState);
        }
    }

    /// <summary>
    /// Changes score element parent, so that it could be animated
    /// </summary>
    public void AttachScoreToWinMenu(RectTransform parentTransform)
    {
        if (m_scoreCounter != null)
            m_scoreCounter.AttachScoreToWinMenu(parentTransform);
    }

    /// <summary>
    /// Changes score goal reached elements parent, so that it could be animated
    /// </summary>
    public void AttachScoreGoalReachedToWinMenu(RectTransform textParentTransform, RectTransform iconParentTransform)
    {
        if (m_goalBar != null)
            m_goalBar.AttachScoreGoalReachedToWinMenu(textParentTransform, iconParentTransform);
    }

    /// <summary>
    /// Enables power mode prefab for tuto
    /// </summary>
    public void EnablePowerMode(bool enable)
    {
        // Enabling adds a mask with no extrude shapes and a 0.2 s fade; disabling only hides the
        // mask, with the same fade.
        m_powerModeTransform.gameObject.SetActive(enable);
        if (enable)
            AddMask(null, 0.2f);
        else
            EnableTutoMask(false, 0.2f);
    }
    #endregion // Public methods


    #region Public methods override
    /// <summary>
    /// Destroy the HUD pieces.
    /// </summary>
    public override void DestroyHudParts ()
    {
        base.DestroyHudParts();
        // Components that ShowButtonFrontOfMask has already modified are destroyed with the parts,
        // so the stored original layers are dropped too.
        m_trailRendererToResetAfterTutoMask = null;
        m_playgroundParticlesToResetAfterTutoMask = null;

        // The references are not set to null here. Unity's overloaded equality makes a destroyed
        // object compare equal to null, so later null checks treat these parts as gone once
        // destruction takes effect.
        if ( m_magneticOverload != null )
        {
            Destroy(m_magneticOverload.gameObject);
        }
        if ( m_selectionShape != null )
        {
            Destroy(m_selectionShape.gameObject);
        }
        if( m_textPopup != null)
        {
            Destroy(m_textPopup.gameObject);
        }
        if( m_changeColorFeedback != null)
        {
            Destroy(m_changeColorFeedback.gameObject);
        }
        if(m_card != null)
        {
            Destroy(m_card.gameObject);
        }
        if(m_goalBar != null)
        {
            Destroy(m_goalBar.gameObject);
        }
        if(m_classicTimeCounter != null)
        {
            Destroy(m_classicTimeCounter.gameObject);
        }
        if(m_tutoStepCounter != null)
        {
            Destroy(m_tutoStepCounter.gameObject);
        }
        if(m_scoreCounter != null)
        {
            Destroy(m_scoreCounter.gameObject);
        }
        if(m_lastColorScore != null)
        {
            Destroy(m_lastColorScore.gameObject);
        }
    }

	/**
	 * \brief Awake is all called on all game objects
	 */
	protected override void Awake()
	{
		base.Awake();

        //disable black panel
        m_blackPanel.gameObject.SetActive(false);
        
        // Paired with RemoveCheatCodeCbk in OnDestroy.
        GameSingleton.AddCheatCodeCbk(OnCheatCode);

        //CanvasGroup
        m_hudCanvasGroup.alpha = 0f;
        m_cycleAlphaRoutine = null;

        // Must exist before any ShowButtonFrontOfMask call, which reads and writes both
        // dictionaries without a null check.
        m_trailRendererToResetAfterTutoMask = new Dictionary<TrailRenderer, int>();
        m_playgroundParticlesToResetAfterTutoMask = new Dictionary<ParticlePlayground.PlaygroundParticlesC, int>();
    }

    /// <summary>
    /// Called on destroy
    /// </summary>
    protected override void OnDestroy()
    {
        m_prefabs = null;
        m_tutoLayout = null;
        m_tutoMask = null;
        m_goTouchScreen = null;
        m_blackPanel = null;
        m_winParticlePrefab = null;
        m_goFooter = null;
        m_shieldBeaconTransform = null;
        m_feedbackTransform = null;
        m_txtCellPoint = null;
        m_txtMultiplierPoint = null;
        m_txtLastColorPoint = null;
        m_btnReveal = null;

        m_magneticOverload = null;
        m_selectionShape = null;
        m_goalBar = null;
        m_textPopup = null;
        m_card = null;
        m_shieldIcon = null;
        m_shieldGauge = null;
        m_changeColorFeedback = null;
        // Unregisters the callback that OnHudElemInstantiated added when the time counter was
        // created, before the reference is dropped.
        if ( m_classicTimeCounter != null )
        {
            m_classicTimeCounter.RemoveOnLastSecondChangedCallback( ShowTimeCounterEnd );
        }
        m_classicTimeCounter = null;
        m_tutoStepCounter = null;
        m_blackPanelRoutine = null;
        m_scoreCounter = null;
        m_multiplierGauge = null;

        GameSingleton.RemoveCheatCodeCbk(OnCheatCode);

        base.OnDestroy();
    }
	
	/**
	 * \brief Called when GridAgent was initialized
	 */
    protected override void OnInitialization()
    {
        GameSingleton lc_singleton = GameSingleton.instance;
        TutoManager lc_tutoManager = lc_singleton.tutoManager;
        // The floating point texts start hidden.
        m_txtCellPoint.gameObject.SetActive(false);
        m_txtMultiplierPoint.gameObject.SetActive(false);
        m_txtLastColorPoint.gameObject.SetActive(false);

        // The loop runs over the table length, not HudPrefab.Count. Entries that no case handles
        // (TimeCounter, SoftCurrencyBonus, TimeCounterEnd, LastColorScore) keep whatever
        // bDontInstantiate value the asset already holds.
        int lc_nPrefabsNumber = m_prefabs.m_prefabs.Length;
        for ( int i = 0; i < lc_nPrefabsNumber; ++i )
        {
            HudPrefab lc_prefab = (HudPrefab)i;
            PrefabData prefabData = m_prefabs.m_prefabs[i];
            switch ( lc_prefab )
            {
                // MagneticOverload, SelectionShape and TextPopup are never created up front; they
                // appear only through InstantiateHudPrefab, as in PlayOverloadEffectRoutine.
                case HudPrefab.MagneticOverload:
                    {
                        prefabData.bDontInstantiate = true;
                    }
                    break;
                case HudPrefab.Card:
                    // The card with the power-ups exists only when the tutorial manager says the
                    // PowerUps part is needed. Without it, OnStart hides the footer.
                    prefabData.bDontInstantiate = ! lc_tutoManager.NeedHudTutoPart(HudTutoPart.PowerUps);
                    break;
                case HudPrefab.SelectionShape:
                    prefabData.bDontInstantiate = true;
                    break;
                case HudPrefab.TextPopup:
                    prefabData.bDontInstantiate = true;
                    break;
                case HudPrefab.ChangeColorFeedback:
                    prefabData.bDontInstantiate = false;
                    break;
                case HudPrefab.GoalBar:
                    prefabData.bDontInstantiate = !lc_tutoManager.NeedHudTutoPart(HudTutoPart.GoalBar);
                    // The slots header is shown exactly when the goal bar is instantiated.
                    m_goSlotsHeader.SetActive(!prefabData.bDontInstantiate);
                    break;
                case HudPrefab.ScoreCounter:
                    prefabData.bDontInstantiate = !lc_tutoManager.NeedHudTutoPart(HudTutoPart.Score);
                    break;
                case HudPrefab.TutoStepCounter:
                    // The step counter exists only in tutorial levels. The board header gets the
                    // opposite state: it is visible when the step counter is not.
                    prefabData.bDontInstantiate = !lc_singleton.context.bTutoLevel;
                    if (m_goBoardHeader != null)
                    m_goBoardHeader.SetActive(prefabData.bDontInstantiate);
                    break;
            }
        }
        // Each instance created here goes to OnHudElemInstantiated with its table index, which is
        // how the private fields get filled.
        m_prefabs.InstantiatePrefabs(OnHudElemInstantiated);

        //instantiate multiplier gauge
        m_multiplierGauge = Instantiate(lwAssetHolder.GetArrayAssetElement<ScoreMultiplierGauge>("PowerUpExtras", 4));
        lwTools.SetParent(m_multiplierGauge.GetComponent<RectTransform>(), m_rtMultiplier, Vector2.zero, Vector3.one);

        m_goTutoProgress.SetActive(false);
        
        //Init elements
        SetElementStartState();
    }
	
	/**
	 * \brief Start is called on the frame when a script is enabled just before any of the Update methods is called the first time. 
	 */
    protected override void OnStart()
    {
        GameSingleton lc_singleton = GameSingleton.instance;
        TutoManager lc_tutoManager = lc_singleton.tutoManager;
		//Init elements
        SetElementStartState();

        if (m_changeColorFeedback != null)
        {
            m_changeColorFeedback.gameObject.SetActive(false);
        }
        if ( m_card != null )
        {
            // The card reports power taps through OnPowerTriggered, which turns them into
            // Power1/Power2 button pushes.
            m_card.Init(lc_singleton.context.currentCardModel, OnPowerTriggered);
        }
        else
        {
            m_goFooter.SetActive(false);
        }
        if ( lc_tutoManager.NeedHudTutoPart(HudTutoPart.Pause) )
        {
            pauseButton.gameObject.SetActive(true);
        }
        else
        {

            pauseButton.gameObject.SetActive(false);
        }

        //CanvasGroup
        StartCoroutine(SelreniaTools.FadeCanvasGroupRoutine(m_hudCanvasGroup, 0.2f, 0.2f, 0f, 1f));
    }
	
	/**
	 * \brief On stop
	 */
	protected override void OnStop()
	{
	}
	
	/**
	 * \brief On error, notifies the multiplier gauge
	 */
    protected override void OnError()
    {
        if( m_multiplierGauge != null )
        {
            m_multiplierGauge.OnError();
        }
    }
	
	/**
	 * \brief On colorselected
	 */
    protected override void OnColorChanged(int colorIndex, Color color, bool bShowFeedback)
	{
        if (bShowFeedback)
        {
            // SelectColor returns the feedback instance to keep using, and that value replaces the
            // field.
            m_changeColorFeedback = m_changeColorFeedback.SelectColor(colorIndex, color);
        }
	}
	
	/**
	 * \brief On gridview set
	 */
    protected override void OnGridViewSet(GridView gridView)
    {
        gridView.fxManagerView.SetTutoLayout(m_tutoLayout);
    }

    /// <summary>
    /// Instantiates an HUD prefab.
    /// </summary>
    public GameObject InstantiateHudPrefab(HudPrefab prefab)
    {
        // The new instance also passes through OnHudElemInstantiated, so fields such as
        // m_classicTimeCounter or m_magneticOverload are set this way.
        return m_prefabs.InstantiatePrefab((int)prefab, OnHudElemInstantiated);
    }

    /// <summary>
    /// Called to delete an HUD Prefab(instance of HUDTutoView script)
    /// </summary>
	public void DeleteHudPrefab(HudPrefab prefab)
    {
        // OnHudElemDeleted clears the field only for TextPopup, SelectionShape and
        // MagneticOverload.
        m_prefabs.DeletePrefab((int)prefab, OnHudElemDeleted);
    }

    /// <summary>
    /// Inits the continue menu.
    /// </summary>
    public void InitContinueMenu(ContinueMenu.InitParams initParams, bool bInTuto)
    {
        GameContext context = GameSingleton.instance.context;
        GameMenu menu = context.currentMenu;
        if(menu != null)
        {
            // Quick play opens the practice variant of the continue popup. If there is no current
            // menu, no popup opens.
            GameEnums.MenuPrefab prefab = context.bIsInQuickPlay ? GameEnums.MenuPrefab.ContinuePractice : GameEnums.MenuPrefab.Continue;
            menu.OpenPopup<ContinueMenu>(prefab, (ContinueMenu a_menu) => 
            {
                a_menu.Init(this, initParams, bInTuto, false);
            }, "Popup");
        }
    }

    /// <summary>
    /// Inits the win menu.
    /// </summary>
    public void InitWinMenu()
    {
        GameMenu menu = GameSingleton.instance.context.currentMenu;
        if (menu != null)
        {
            menu.OpenPopup<WinMenu>(GameEnums.MenuPrefab.Win, (WinMenu winMenu) => winMenu.Init(this), "Popup");
        }
    }
    /// <summary>
    /// Inits the lose menu
    /// </summary>
    public void InitLoseMenu(LevelModel model)
    {
        GameMenu menu = GameSingleton.instance.context.currentMenu;
        if(menu != null)
        {
            menu.OpenPopup<LoseMenu>(GameEnums.MenuPrefab.Lose, (LoseMenu loseMenu) => loseMenu.Init(this, model), "Popup");
        }
    }
    /// <summary>
    /// Called when a drag comes from HUD
    /// </summary>
	public override void SetDragDlg(OnDragEvents dlg)
	{
		base.SetDragDlg(dlg);
        // The card receives the same drag delegate as the base HUD, so drags that start on
        // power-ups reach the same handler.
        if(m_card != null)
        {
            m_card.SetDragDlg(dlg);
        }
	}

    /// <summary>
    /// Callback when a button has been pushed
    /// </summary>
    public void OnButtonPush(int nButtonId)
    {
        HudButtons btn = (HudButtons)nButtonId;
        // Count and a null payload are the defaults. An id that matches no case still triggers an
        // event, with these values.
        HUD.Events eEvent = HUD.Events.Count;
        object oUserData = null;
        switch ( btn )
        {
            case HudButtons.Pause:
                {
                    eEvent = HUD.Events.Pause;
                }
                break;
            case HudButtons.Color:
                {
                    eEvent = HUD.Events.Color;
                }
                break;
            case HudButtons.Reveal:
                {
                    eEvent = HUD.Events.Reveal;
                }
                break;
            case HudButtons.Power1:
                {
                    eEvent = HUD.Events.PowerUpTriggered;
                    // The payload is the power slot index, boxed as an int: 0 for Power1 and 1 for
                    // Power2.
                    oUserData = 0;
                }
                break;
            case HudButtons.Power2:
                {
                    eEvent = HUD.Events.PowerUpTriggered;
                    oUserData = 1;
                }
                break;
        }
        TriggerEvent(eEvent, oUserData);
    }
    /// <summary>
    /// Send a callback when a text popup is closed
    /// </summary>
    public void OnCloseTextPopup()
    {
        TriggerEvent(Events.CloseTextPopup, null);
    }

    /// <summary>
    /// Adds a mask.
    /// </summary>
    public void AddMask(ExtrudeStruct[] extrudeArray, float fMaskFadeTime)
    {
        // The mask is built first and then faded in over fMaskFadeTime.
        m_tutoMask.CreateMask(extrudeArray, GameEnums.MaskMaterial.Black);
        EnableTutoMask(true, fMaskFadeTime);
    }

    /// <summary>
    /// Enables the mask.
    /// </summary>
    public void EnableTutoMask(bool bEnable, float fMaskFadeTime = 0f)
    {
        // The change is applied only when the requested state differs from the tutorial manager's
        // isMaskPresent flag, so a repeat call with the same state does nothing.
        if (lwSingletonMonoBehaviour<GameSingleton>.instance.tutoManager.isMaskPresent != bEnable)
        {
            m_tutoMask.SetActive(bEnable, fMaskFadeTime);
        }
    }

    /// <summary>
    /// Show a given button in front of the mask.
    /// </summary>
    public void ShowButtonFrontOfMask(string sBtn, bool bRevert = false)
    {
        // Lets tutorial data name a part by string, with Count as the fallback value. For Count
        // the part list is empty, so the call then changes nothing.
        HudTutoPart part = lwParseTools.ParseEnumSafe<HudTutoPart>(sBtn, HudTutoPart.Count);
        ShowButtonFrontOfMask(part, bRevert);
    }
    /// <summary>
    /// Show a given button in front of the mask.
    /// </summary>
    public void ShowButtonFrontOfMask(HudTutoPart btn, bool bRevert = false, string sSortingLayerNameFX = "PopupFx", int nSortingOrderFX = 0)
    {
        List<Transform> partTransformList = GetTutoPartTransform(btn);
        int nTransformNb = partTransformList.Count;
        for ( int i = 0; i < nTransformNb; i++ )
        {
            Transform partTransform = partTransformList[i];
            if ( partTransform != null )
            {
                // Revert restores the sorting layer ID recorded for each trail and particle
                // renderer below the part and then removes the extra sorting. Renderers with no
                // recorded entry are left as they are.
                if ( bRevert )
                {
                    TrailRenderer[] modifiedTrails = partTransform.gameObject.GetComponentsInChildren<TrailRenderer>(true);
                    for (int j = 0; j < modifiedTrails.Length; j++)
                    {
                        int sortingLayerID;
                        if (m_trailRendererToResetAfterTutoMask.TryGetValue(modifiedTrails[j], out sortingLayerID))
                        {
                            modifiedTrails[j].sortingLayerID = sortingLayerID;
                        }
                    }
                    ParticlePlayground.PlaygroundParticlesC[] modifiedParticles = partTransform.gameObject.GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>(true);
                    for (int j = 0; j < modifiedParticles.Length; j++)
                    {
                        int sortingLayerID;
                        if (m_playgroundParticlesToResetAfterTutoMask.TryGetValue(modifiedParticles[j], out sortingLayerID))
                        {
                            modifiedParticles[j].particleSystemRenderer2.sortingLayerID = sortingLayerID;
                        }
                    }

                    SelreniaTools.RemoveSorting(partTransform.gameObject);
                }
                else
                {
                    ParticlePlayground.PlaygroundParticlesC[] modifiedParticles = partTransform.gameObject.GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>(true);
                    for (int j = 0; j < modifiedParticles.Length; j++)
                    {
                        // The original layer is recorded only the first time a renderer is seen,
                        // so repeated calls do not overwrite it with the temporary FX layer.
                        // Entries are not removed on revert, so the first recorded layer is the
                        // one that is restored.
                        if (!m_playgroundParticlesToResetAfterTutoMask.ContainsKey(modifiedParticles[j]))
                        {
                            m_playgroundParticlesToResetAfterTutoMask.Add(modifiedParticles[j], modifiedParticles[j].particleSystemRenderer2.sortingLayerID);
                        }
                        modifiedParticles[j].particleSystemRenderer2.sortingLayerName = sSortingLayerNameFX;
                        modifiedParticles[j].particleSystemRenderer2.sortingOrder = nSortingOrderFX;
                    }
                    TrailRenderer[] modifiedTrails = partTransform.gameObject.GetComponentsInChildren<TrailRenderer>(true);
                    for (int j = 0; j < modifiedTrails.Length; j++)
                    {
                        if (!m_trailRendererToResetAfterTutoMask.ContainsKey(modifiedTrails[j]))
                        {
                            m_trailRendererToResetAfterTutoMask.Add(modifiedTrails[j], modifiedTrails[j].sortingLayerID);
                        }
                        modifiedTrails[j].sortingLayerName = sSortingLayerNameFX;
                        modifiedTrails[j].sortingOrder = nSortingOrderFX;
                    }
                    // Besides the FX renderers, the part itself is moved to the "Tutorial" sorting
                    // layer with order 1, which lifts it above the mask.
                    SelreniaTools.SetSorting(partTransform.gameObject, "Tutorial", 1, true);
                }
            }
        }
    }

    /// <summary>
    /// Sets to front/back.
    /// </summary>
    public void SetToFrontBack(List<HudTutoPart> partList, bool bFront)
	{
        if (partList != null)
        {
            for (int i = 0; i < partList.Count; ++i)
            {
                // Count entries are skipped, so a list may use it as a placeholder.
                if(partList[i] != HudTutoPart.Count)
                {
                    SetToFrontBack(partList[i], bFront);
                }
            }
        }
	}
    /// <summary>
    /// Sets to front/back.
    /// </summary>
    public void SetToFrontBack(HudTutoPart part, bool bFront)
    {
        List<Transform> partTransformList = GetTutoPartTransform(part);
        int nTransformNb = partTransformList.Count;
        for ( int i = 0; i < nTransformNb; i++ )
        {
            // Each transform of the part is moved to the front or back using the "Menu" layer. An
            // empty part list does nothing.
            MoveToFrontTool.SetToFrontBack(partTransformList[i], bFront, "Menu");
        }
    }
    private void OnPowerTriggered(int nPowerIdx)
    {
        // Maps the card's power index to a button id: 0 gives Power1 (3) and 1 gives Power2 (4).
        OnButtonPush((int)HudButtons.Power1 + nPowerIdx);
    }
    /// <summary>
    /// Gets the transforms associated to the corresponding part of the HUD.
    /// </summary>
    private List<Transform> GetTutoPartTransform(HudTutoPart part)
    {
        // A fresh list on each call. Pause and GoalBar have no case here and give an empty list,
        // as does Count.
        List<Transform> partList = new List<Transform>();
        switch (part)
        {
            case HudTutoPart.ColorButton:
                {
                    if (colorStackMng != null)
                    {
                        partList.Add(colorStackMng.GetStackTransform());
                    }
                }
                break;
            case HudTutoPart.PowerUps:
                {
                    if (m_card != null)
                    {
                        // A negative index means no power-up is selected, so every power-up view
                        // is returned; otherwise only the selected one is.
                        int nPowerUpIdxSelected = m_card.GetPowerUpIdxSelected();
                        if (nPowerUpIdxSelected >= 0)
                        {
                            partList.Add(m_card.GetTransformPowerUpView(nPowerUpIdxSelected));
                        }
                        else
                        {
                            for (int i = 0; i < m_card.nPowerCount; i++)
                            {
                                partList.Add(m_card.GetTransformPowerUpView(i));
                            }
                        }
                    }
                }
                break;
            case HudTutoPart.Score:
                {
                    if (m_goalBar != null)
                    {
                        partList.Add(m_goalBar.transform);
                    }
                    if (m_goSlotsHeader != null)
                    {
                        partList.Add(m_goSlotsHeader.transform);
                    }
                    if (m_scoreCounter != null)
                    {
                        partList.Add(m_scoreCounter.transform);
                    }
                }
                break;
            case HudTutoPart.CounterCell:
                {
                    // Unlike the other cases, cellCounterWhileDrawing is used without a null
                    // check.
                    partList.Add(cellCounterWhileDrawing.transform);
                }
                break;
        }
        return partList;
    }

    public Vector3 GetButtonPos(HudTutoPart btn, string sParam)
    {
        switch (btn)
        {
            case HudTutoPart.ColorButton:
                {
                    if (colorStackMng != null)
                    {
                        // An empty or null parameter picks finger position 1. Any other text goes
                        // through int.Parse, which throws FormatException on non-numeric input.
                        return colorStackMng.GetFingerPos(string.IsNullOrEmpty(sParam) ? 1 : int.Parse(sParam));
                    }
                }
                break;
            case HudTutoPart.PowerUps:
                // Always the first power-up view. Every other part, and ColorButton without a
                // colour stack, falls through to Vector3.zero.
                return m_card.GetTransformPowerUpView(0).position;
        }
        return Vector3.zero;
    }
    /// <summary>
    /// Updates shield charges
    /// </summary>
    public void UpdateShield(int nCharges, bool bError)
    {
        // The multiplier gauge is updated first, on every call, before the icon and shield gauge
        // logic.
        m_multiplierGauge.UpdateShield(nCharges, bError);

        if ( m_shieldIcon == null )
        {
            // With no icon and zero charges, the method returns here, so the shield gauge block
            // below is also skipped.
            if ( nCharges == 0 )
            {
                return;
            }
            // Created lazily on the first call with a nonzero charge count, from element 0 of
            // "PowerUpExtras", under the shield beacon. When it breaks, OnShieldIconBroken
            // destroys it, so a later charge recreates it.
            m_shieldIcon = Instantiate(lwAssetHolder.GetArrayAssetElement<ShieldIconView>("PowerUpExtras", 0));
            lwTools.SetParent(m_shieldIcon.GetComponent<RectTransform>(), m_shieldBeaconTransform, Vector2.zero, Vector3.one);
            m_shieldIcon.Init(nCharges, OnShieldIconBroken);
        }
        else
        {
            if ( bError )
            {
                m_shieldIcon.OnError(nCharges);
            }
            else
            {
                m_shieldIcon.SetCharges(nCharges);
            }
        }

        if (m_shieldGauge == null)
        {
            if (nCharges == 0)
            {
                return;
            }
            m_shieldGauge = Instantiate(lwAssetHolder.GetArrayAssetElement<ShieldGauge>("PowerUpExtras", 1));
            // The gauge is attached to the goal bar at a 30-unit x offset, so m_goalBar must exist
            // at this point.
            lwTools.SetParent(m_shieldGauge.GetComponent<RectTransform>(), m_goalBar.GetComponent<RectTransform>(), new Vector2(30f, 0f), Vector3.one);
            m_shieldGauge.Init(OnShieldGaugeBroken);
        }
        else
        {

            if (bError)
            {

                // An existing gauge reacts only to errors; the flag tells it whether the charges
                // are used up (zero or fewer). Plain charge changes do not touch it.
                m_shieldGauge.OnError(nCharges <= 0);
            }
        }
    }

    /// <summary>
    /// Shows the touch screen popup.
    /// </summary>
    public void ShowTouchScreenPopup()
    {
        m_goTouchScreen.SetActive(true);
        TextPopup popup = m_goTouchScreen.GetComponent<TextPopup>();
        // A pulse already running is stopped first, so two loops never write the same text colour
        // at once.
        if (m_cycleAlphaRoutine != null)
        {
            StopCoroutine(m_cycleAlphaRoutine);
        }
        m_cycleAlphaRoutine = StartCoroutine(CycleAlphaRoutine(popup.m_text));
    }

    /// <summary>
    /// Hides the touch screen popup.
    /// </summary>
    public void HideTouchScreenPopup()
    {
        m_goTouchScreen.SetActive(false);
    }

    /// <summary>
    /// Fades the black Panel.
    /// </summary>
    public void FadeBlackPanel(bool bShow, Action action = null)
    {

        if (m_blackPanelRoutine != null)
        {
            
            // A fade already in progress is cancelled before the new one starts. The action runs
            // after the 0.2 s fade.
            StopCoroutine(m_blackPanelRoutine);
        }
        m_blackPanelRoutine = StartCoroutine(FadeBlackPanelRoutine(bShow, .2f, action));
    }

    public override void OnTransitionEvent(LevelTransitionManager.EventType eventType, object data)
    {
        base.OnTransitionEvent(eventType, data);
        switch (eventType)
        {
            case LevelTransitionManager.EventType.INTRO:
                {
                    TutoManager lc_tutoManager = GameSingleton.instance.tutoManager;
                    LevelModel lc_levelModel = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelModel;
                    if (lc_levelModel != null)
                    {
                        // The "no grey" congratulation plays when the grid's brick flags have no
                        // grey cells, unless a tutorial behaviour forces greyed cells.
                        bool bIsNoGreyGrid = lc_levelModel.gridModel.brickFlag.HasFlagNoGreyCells() && !lc_tutoManager.IsTutoBehavior(TutoManager.BooleanBehavior.TUTO_FORCE_GREYEDCELL);
                        bool bIsTimeLimited = lc_levelModel.HasOptionsDefined(Level.Options.Timed);

                        if (bIsNoGreyGrid)
                        {
                            PlayTextCongrats(TextCongrats.Context.NoGrey, 1f);
                        }

                        if (bIsTimeLimited)
                        {
                            // Timed levels get their time counter here rather than at
                            // initialisation. Creating it registers ShowTimeCounterEnd for the
                            // last seconds.
                            InstantiateHudPrefab(HudPrefab.TimeCounter);
                        }
                    }
                }
                break;
            case LevelTransitionManager.EventType.STOP_PLAYING:
                // For this event the payload must be a LastColorAsset; the cast throws if another
                // type is passed.
                LastColorAsset config = (LastColorAsset)data;
                StartCoroutine(PlayGridExplosionRoutine(config.fDelayBeforeGridFadeOut, config.fLastColorGridFxDuration));
                break;
        }
    }

    /// <summary>
    /// Sets the tuto progress counter value.
    /// </summary>
    public void SetTutoProgressCounterValue(float fProgressCounterValue)
    {
        // The integer part of the value is the step, and the full value gives the step state. For
        // 2.5 the step is 2 and the state comes from ConvertProgressIntoState(2.5). Negative
        // values are ignored.
        if (m_tutoStepCounter != null && fProgressCounterValue >= 0f)
        {
            m_tutoStepCounter.SetStep((int)fProgressCounterValue, TutoStepElemView.ConvertProgressIntoState(fProgressCounterValue));
        }
    }
    /// <summary>
    /// Gets the tuto progress counter ratio.
    /// </summary>
    public float GetTutoProgressCounterRatio(float fProgressCounterValue)
    {
        if (m_tutoStepCounter != null && fProgressCounterValue >= 0f)
        {
            return m_tutoStepCounter.GetRatio((int)fProgressCounterValue, TutoStepElemView.ConvertProgressIntoState(fProgressCounterValue));
        }
        // With no step counter or a negative value, the ratio is 0.
        return 0f;
    }

    public void DisablePowerUpTooltips()
    {
        if(card != null)
        {
            card.DisableTooltips();
        }
    }

    #region Selection Shape
    /// <summary>
    /// Init the selection tool.
    /// </summary>
    public void InitSelectionShape(int nCellSize, int nShapeId, Vector2 vSize, List<Vector2> shape)
    {
        // Does nothing until a SelectionShape has been created through InstantiateHudPrefab.
        if ( m_selectionShape != null )
        {
            m_selectionShape.InitShape(nCellSize, nShapeId, vSize, shape);
        }
    }

    /// <summary>
    /// Updates the selection shape.
    /// </summary>
    public void UpdateSelectionShape(int nCellSize, Vector2 vGridStart, Vector2 vShapeCenter, int nArrowMask)
    {
        if ( m_selectionShape != null )
        {
            m_selectionShape.UpdateShape(nCellSize, vGridStart, vShapeCenter, nArrowMask);
        }
    }
    #endregion  // Selection Shape

    #region Time Counter
    public void ShowTimeCounterEnd(int nNumSecond)
    {
        GameObject instance = InstantiateHudPrefab(HudPrefab.TimeCounterEnd);
        // For nNumSecond = 3 the text reads 3" (a double quote marks seconds); the popup is
        // destroyed after 1 s.
        instance.GetComponentInChildren <TextMeshProUGUI>().text = nNumSecond + "\"";
        StartCoroutine(SelreniaTools.Delay(1f, ()=>Destroy(instance)));
    }
    #endregion
    /// <summary>
    /// Plays the HUD end animation.
    /// </summary>
    public void PlayHudEndAnimation(bool bRestoreElements)
    {
        lwSingletonMonoBehaviour<GameSingleton>.instance.ForceCloseCurrentTooltip();

        DisablePowerUpTooltips();

        //Get parents and siblings indexes
        Transform trHeaderParent = headerTransform.parent;
        Transform trFooterParent = m_goFooter.transform.parent;

        int nHeaderSiblingIndex = headerTransform.GetSiblingIndex();
        int nFooterSiblingIndex = m_goFooter.transform.GetSiblingIndex();

        Vector3 v3HeaderPos = headerTransform.localPosition;
        Vector3 v3FooterPos = m_goFooter.transform.localPosition;

        //Instantiate anim prefab
        GameObject goHeaderAnim = Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>("MenuWinLose", 3));
        goHeaderAnim.transform.SetParent(headerTransform.parent);

        GameObject goFooterAnim = Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>("MenuWinLose", 4));
        goFooterAnim.transform.SetParent(m_goFooter.transform.parent);

        //Move footer into animation
        m_goFooter.transform.SetParent(goFooterAnim.transform);

        //add canvas group to colorstack
        CanvasGroup stackCanvasGroup = colorStackMng.gameObject.AddComponent<CanvasGroup>();
             
        //Stop goal fx
        if( m_goalBar != null )
        {
            m_goalBar.EnableGoalGaugeFullFx(false);
        }

        //Stop Shield Gauge fx
        if( m_shieldGauge != null )
        {
            m_shieldGauge.gameObject.SetActive(false);
        }

        //multiplier gauge
        m_rtMultiplier.gameObject.SetActive(false);

        //Canvasgroup fade
        StartCoroutine(SelreniaTools.FadeCanvasGroupRoutine(stackCanvasGroup, 0.5f, 0f, 1f, 0f));

        //invoke delay
        StartCoroutine(SelreniaTools.Delay(2f, () =>
        {
            //hide HUD
            m_hudCanvasGroup.alpha = 0f;

            //restore elements
            if (bRestoreElements)
            {
                //Reset parents
                headerTransform.SetParent(trHeaderParent);
                m_goFooter.transform.SetParent(trFooterParent);

                //Reset sibling indexes
                headerTransform.SetSiblingIndex(nHeaderSiblingIndex);
                m_goFooter.transform.SetSiblingIndex(nFooterSiblingIndex);

                //Reset positions
                headerTransform.localPosition = v3HeaderPos;
                m_goFooter.transform.localPosition = v3FooterPos;

                //Reactivate shield gauge
                if (m_shieldGauge != null)
                {
                    m_shieldGauge.gameObject.SetActive(true);
                }

                //multiplier gauge
                m_rtMultiplier.gameObject.SetActive(true);

                //reactivate goal gauge fx
                if (m_goalBar != null)
                {
                    m_goalBar.EnableGoalGaugeFullFx(true);
                }

                Destroy(stackCanvasGroup);
            }
            else
            {
                //destroy elements
                DestroyHudParts();
            }
            
            Destroy(goHeaderAnim);
            Destroy(goFooterAnim);
        }));
    }

    public void AddMoreTime(float fTime)
    {
        GameObject go = Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>("Continue", 1));
        // For fTime = 10 the text reads +10". It is centred on the HUD and destroyed after 2 s.
        go.GetComponentInChildren<TextMeshProUGUI>().text = "+" + fTime + "\"";
        go.transform.SetParent(transform);
        go.transform.localPosition = Vector3.zero;
        StartCoroutine(SelreniaTools.Delay(2f, ()=> Destroy(go)));

    }
    #endregion // Public methods override

    #region Private Methods
    /// <summary>
    /// Plays the grid explosion, fades the grid out and plays the HUD end animation (coroutine)
    /// </summary>
    private IEnumerator PlayGridExplosionRoutine(float fDuration, float fLastColorGridFxDuration)
    {
        // Order of events: explosion state, the grid explosion plus the last-colour grid FX (which
        // stops itself through its callback), a wait of fDuration, the grid-out state, a 0.25 s
        // grid fade, then a matching 0.25 s wait.
        SetRemainingState(RemainingState.GridExplosion);

        gridView.PlayGridExplosion(0.5f, 0f, 20f, Vector3.zero, GridView.ExplodeType.Wipe, 0f, 1f, false, true);

        gridView.fxManagerView.PlayLastColorGrid(fx => gridView.fxManagerView.StopLastColorGrid(), gridView.gridCenter, gridView.gridSize, gridView.turningAngle, fLastColorGridFxDuration);

        yield return new WaitForSeconds(fDuration);
        SetRemainingState(RemainingState.GridOut);

        gridView.FadeOut(0.25f, true, false);

        yield return new WaitForSeconds(0.25f);
        // No restore: for fDuration = 1.5 the end animation starts at 1.75 s and the HUD parts are
        // destroyed 2 s after that.
        PlayHudEndAnimation(false);
    }

    /// <summary>
    /// Plays yoyo magnetic overload animation
    /// </summary>
    public void PlayOverloadEffect(Action dlg)
    {
        StartCoroutine(PlayOverloadEffectRoutine(dlg));
    }

    /// <summary>
    /// Plays yoyo magnetic overload animation (coroutine)
    /// </summary>
    private IEnumerator PlayOverloadEffectRoutine(Action dlg)
    {
        // The instance reaches m_magneticOverload through OnHudElemInstantiated. If the field is
        // still null, the animation is skipped, but dlg is still called.
        InstantiateHudPrefab(HudPrefab.MagneticOverload);
        if (m_magneticOverload != null)
        {
            yield return StartCoroutine(m_magneticOverload.PlayOverloadAnimation());
        }
        if (dlg != null)
        {
            dlg();
        }
    }

    /// <summary>
    /// Runs until stopped. The alpha swings between 0.2 and 1.0 (0.6 ± 0.4) with a period of 2π/10,
    /// about 0.63 s; the RGB values are kept.
    /// </summary>
    IEnumerator CycleAlphaRoutine(TextMeshProUGUI text)
    {
        Color col = text.color;
        while(true)
        {
            col.a = Mathf.Cos(Time.time * 10) * 0.4f + 0.6f;
            text.color = col;
            yield return null;
        }
    }

    IEnumerator FadeBlackPanelRoutine(bool bFadeIn, float fDuration, Action action = null)
    {
        // The panel's current alpha is the target. A fade in goes from 0 up to it, a fade out from
        // it down to 0. For alpha 0.6, a fade in runs 0 → 0.6.
        float fAlpha = m_blackPanel.color.a;
        if (bFadeIn)
        {
            // The panel is activated before a fade in, and deactivated only after a fade out has
            // finished.
            m_blackPanel.gameObject.SetActive(true);
        }
        yield return StartCoroutine(SelreniaTools.FadeImageRoutine(m_blackPanel, fDuration, 0f, bFadeIn ? 0f : fAlpha, bFadeIn ? fAlpha : 0f));
        if (!bFadeIn)
        {
            m_blackPanel.gameObject.SetActive(false);
        }

        if (action != null)
        {
            action();
        }
        // The alpha is written back afterwards, so the next fade uses the same target. Color.black
        // * fAlpha gives (0, 0, 0, fAlpha).
        m_blackPanel.color = Color.black * fAlpha;
    }

    private void OnHudElemInstantiated(int nNumElem, GameObject instance)
    {
        // nNumElem is the table index, read back as a HudPrefab value.
        HudPrefab lc_prefab = (HudPrefab)nNumElem;
        switch ( lc_prefab )
        {
            case HudPrefab.MagneticOverload:
                {
                    m_magneticOverload = instance.GetComponent<MagneticOverload>();
                }
                break;
            case HudPrefab.SelectionShape:
                {
                    m_selectionShape = instance.GetComponent<SelectionShape>();
                    ConfirmPopup confirmSelect = instance.GetComponentInChildren<ConfirmPopup>();
                    // Confirming or cancelling the selection sends a ConfirmSelection event
                    // through OnConfirmSelectionDlg.
                    confirmSelect.SetCloseBtnDlg(OnConfirmSelectionDlg);
                    m_selectionShape.Enable(false);
                    // The shape starts disabled and is sized to the grid rectangle, so gridView
                    // must already be set when it is created.
                    m_selectionShape.Init(gridView.GetGridRect());
                }
                break;
	        case HudPrefab.TextPopup:
                {
                    m_textPopup = instance.GetComponent<TextPopup>();
                }
		        break;
            case HudPrefab.ChangeColorFeedback:
                {
                    m_changeColorFeedback = instance.GetComponent<ChangeColorFeedback>();
                    // Puts the colour-change feedback on the "Menu" sorting layer with order 0.
                    SelreniaTools.SetSorting(m_changeColorFeedback.gameObject, "Menu", 0, false);
                }
                break;
            case HudPrefab.Card:
                {
                    m_card = instance.GetComponent<CardCoreloopView>();
                }
                break;
            case HudPrefab.GoalBar:
                {
                    m_goalBar = instance.GetComponent<ClassicGoalBar>();
                    // OnScoreAdded is given to the goal bar so that added score plays an FX at the
                    // bar's handle.
                    m_goalBar.Init(this, OnScoreAdded);
                }
                break;
            case HudPrefab.TimeCounter:
                {
                    m_classicTimeCounter = instance.GetComponent<ClassicTimeCounter>();
                    m_classicTimeCounter.AddOnLastSecondChangedCallback(ShowTimeCounterEnd);
                }
                break;
            case HudPrefab.TutoStepCounter:
                {
                    m_tutoStepCounter = instance.GetComponent<TutoStepCounterView>();
                    // Receives m_goalBar as it is at this moment, which is set only if the GoalBar
                    // element's callback has already run.
                    m_tutoStepCounter.Init(m_goalBar, GameSingleton.instance.tutoManager.nMetaTutoStepCount);
                }
                break;
            case HudPrefab.ScoreCounter:
                {
                    m_scoreCounter = instance.GetComponent<ClassicScoreCounter>();
                }
                break;
            case HudPrefab.LastColorScore:
                {
                    m_lastColorScore = instance.GetComponent<LastColorScoreView>();
                    // The last-colour score starts hidden.
                    m_lastColorScore.SetVisible(false, 1f);
                }
                break;
        }
    }

    private void OnHudElemDeleted(int nNumElem, GameObject instance)
    {
        HudPrefab lc_prefab = (HudPrefab)nNumElem;
        switch (lc_prefab)
        {
            case HudPrefab.TextPopup:
                {
                    m_textPopup = null;
                }
                break;
            case HudPrefab.SelectionShape:
                {
                    m_selectionShape = null;
                }
                break;
            case HudPrefab.MagneticOverload:
                {
                    m_magneticOverload = null;
                }
                break;
        }
    }

    /// <summary>
    /// Set the element states more easily
    /// </summary>
    private void SetElementStartState()
    {
        if (m_textPopup != null)
        {
            // The text popup starts disabled with empty text, and its close button sends a
            // CloseTextPopup event.
            m_textPopup.SetEnable(false, string.Empty, false, TextPopup.PopupType.Classic);
            m_textPopup.SetCloseBtnDlg(OnCloseTextPopup);
        }
        // Hides the mask without a fade, and only when the tutorial manager reports one present.
        EnableTutoMask(false, 0f);
        if (m_blackPanel != null)
        {
            m_blackPanel.gameObject.SetActive(false);
        }
    }
	
	/// <summary>
	/// Send a callback when confirm/cancel the selection.
	/// </summary>
	private void OnConfirmSelectionDlg(bool bValid)
    {
        TriggerEvent(Events.ConfirmSelection, bValid);
    }

    /// <summary>
    /// Call back when shield icon has been broken
    /// </summary>
    private void OnShieldIconBroken()
    {
        if( m_shieldIcon == null )
        {
            return;
        }
        // The icon's break callback destroys it and clears the field, so the next UpdateShield
        // with charges builds a new one.
        Destroy(m_shieldIcon.gameObject);
        m_shieldIcon = null;
    }

    /// <summary>
    /// Call back when shield gauge has been broken
    /// </summary>
    private void OnShieldGaugeBroken()
    {
        if( m_shieldGauge == null)
        {
            return;
        }
        Destroy(m_shieldGauge.gameObject);
        m_shieldGauge = null;
    }

    /// <summary>
    /// OnScore added
    /// </summary>
    private void OnScoreAdded(int nSize)
    {
        //play fx
        GameEnums.ViewFxPrefab prefab = GameEnums.ViewFxPrefab.Count;
        // Sizes 0, 1 and 2 pick the small, medium and big FX. Any other size leaves Count, which
        // is still passed to PlayScoreFX.
        switch (nSize)
        {
            case 0: prefab = GameEnums.ViewFxPrefab.ScoreGaugeFxSmall;
                break;
            case 1: prefab = GameEnums.ViewFxPrefab.ScoreGaugeFxMed;
                break;
            case 2: prefab = GameEnums.ViewFxPrefab.ScoreGaugeFxBig;
                break;
        }
        gridView.fxManagerView.PlayScoreFX(prefab, m_goalBar.trHandle.position);
    }

    private void OnCheatCode(int nCheatCode)
    {
        GameEnums.CheatCodesList lc_cheatCode = (GameEnums.CheatCodesList)nCheatCode;
        switch (lc_cheatCode)
        {
            case GameEnums.CheatCodesList.REVEAL:
                {
                    // The REVEAL cheat toggles the reveal button on or off each time it is
                    // received.
                    m_btnReveal.gameObject.SetActive(!m_btnReveal.gameObject.activeSelf);
                }
                break;
        }
    }
    #endregion // Private Methods
}

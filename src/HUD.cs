/*
 * Defines the base ingame HUD, which leaves layout and feedback to subclasses through abstract
 * hooks. Initialize must come first: it instantiates the colour stack, the cell counter and the
 * congratulation text from prefabs, and later calls dereference these. SetGridInfo or RestartGrid
 * mark the HUD not ready until the START_PLAYING transition event. Events pass through
 * TriggerEvent, where the tutorial manager can veto them, to the single delegate set by
 * SetEventDlg. The class also opens and closes the pause popup and maps its buttons back to
 * events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/*! \class HUD
 * \brief class to manage the ingame HUD
 */
public abstract class HUD : UIBehaviour
{
    public enum Events
    {
        Go = 0,
        Pause,
        Color,
        Menu,
        Restart,
        Resume,
        GameOver,
        PowerUpTriggered,
        PowerUpReadyToUse,
        Hint,
        HintSelection,
        Freeze,
        Shield,
        NextLevel,
        CloseTextPopup,
        ConfirmSelection,
        CancelSelection,
        Refill,
        GridShowed,
        PopupIn,
        PopupOut,
        Reveal,
        AskForContinue,
        Continue,
        MoreBombTurns,
        MoreTime,
        Count,
    };

    public enum DragEvents
    {
        Select = 0,
        Start,
        Drag,
        End,
        Count,
    };
    [System.Serializable]
    private class ChildResourceCollection : lwEnumArray<ChildResourceId, PrefabData>
    {}

    public delegate void OnHudEvents(Events evt, object data);
    /// <summary>
    /// Returns a bool, unlike OnHudEvents, and is handed unchanged to the colour stack through
    /// SetDragDlg.
    /// </summary>
    public delegate bool OnDragEvents(DragEvents evt, object data);

    /// <summary>
    /// Initialize walks every value of this enum, so each value needs an entry in m_childResources
    /// and a case in that switch.
    /// </summary>
    private enum ChildResourceId
    {
        ColorStackManager = 0,
        CellCounterWhileDrawing,
        TextCongrats
    }

    [SerializeField]
    [Header("Prefabs")]
    private ChildResourceCollection m_childResources;

    [SerializeField]
    [Header("Children references")]
    private RectTransform m_headerTransform;
    [SerializeField]
    private Button m_pauseButton;
    
    private bool m_isHudReady;
    private OnHudEvents m_onEventDlg;
    private GridView m_gridView;
    private PauseMenu m_pauseMenu;

    //Children
    private ColorStackManager m_colorStackManager;
    private CounterCell m_cellCounterWhileDrawing;
    private TextCongrats m_textCongrats;

    public bool isHudReady
    {
        get
        {
            return m_isHudReady;
        }
    }

    public RectTransform headerTransform
    {
        get
        {
            return m_headerTransform;
        }
    }

    public Button pauseButton
    {
        get
        {
            return m_pauseButton;
        }
    }

    public CounterCell cellCounterWhileDrawing
    {
        get
        {
            return m_cellCounterWhileDrawing;
        }
    }

    public ColorStackManager colorStackMng
    {
        get
        {
            return m_colorStackManager;
        }
    }

    //  Initialization function
    public void Initialize()
    {
        SelreniaTools.SetSorting(gameObject, "Menu", 0, true);

        // Enum.GetValues returns a ChildResourceId[] here, so the cast succeeds and the loop
        // visits all three ids in order.
        ChildResourceId[] eIds = System.Enum.GetValues(typeof(ChildResourceId)) as ChildResourceId[];
        foreach(ChildResourceId eChildId in eIds)
        {
            GameObject goNewChild = m_childResources[eChildId].Instantiate();
            switch(eChildId)
            {
                case ChildResourceId.ColorStackManager:
                    m_colorStackManager = goNewChild.GetComponent<ColorStackManager>();
                    break;
                case ChildResourceId.CellCounterWhileDrawing:
                    m_cellCounterWhileDrawing = goNewChild.GetComponent<CounterCell>();
                    break;
                case ChildResourceId.TextCongrats:
                    m_textCongrats = goNewChild.GetComponent<TextCongrats>();
                    // Unlike the HUD root, the last argument here is false.
                    SelreniaTools.SetSorting(m_textCongrats.gameObject, "Menu", 0, false);
                    break;
            }
        }

        // Called once every child exists, so subclasses can use the child references.
        OnInitialization();

        //Set Objects disabled at start
        m_cellCounterWhileDrawing.SetEnable(false);
    }

    //  Set the selected grid to the hud
    public void SetGridInfo(GridModel gridModel, Palette palette, ConstantColorPalette constantColorPalette, GridView gridView)
    {
        // Stays false until OnTransitionEvent gets START_PLAYING.
        m_isHudReady = false;

        // The colour stack reports through OnHudEvent directly, so its events skip the tutorial
        // filter in TriggerEvent.
        if(m_colorStackManager != null)
            m_colorStackManager.Init(gridModel, palette, constantColorPalette, OnHudEvent);

        m_gridView = gridView;
        OnGridViewSet(gridView);
    }

    //  Restart the selected grid (GridModel) to the hud
    public void RestartGrid(GridModel grid, Palette palette, ConstantColorPalette constantColors)
    {
        m_isHudReady = false;

        if(m_colorStackManager != null)
            m_colorStackManager.RestartGrid(grid, palette, constantColors);
    }

    // Restart
    public void Restart()
    {
        if(m_colorStackManager != null)
            m_colorStackManager.Restart();
    }

    //  Set the event delegate
    public void SetEventDlg(OnHudEvents dlg)
    {
        m_onEventDlg = dlg;
    }

    //  Set the drag delegate
    public virtual void SetDragDlg(OnDragEvents dlg)
    {
        if(m_colorStackManager != null)
            m_colorStackManager.SetDragDlg(dlg);
    }

    //  Set the Pause state
    public void TriggerPause(bool bPause)
    {
        OpenClosePausePanel(bPause);
    }

    //  Send event to the manager
    public void TriggerEvent(Events evt, object data = null)
    {
        // For tuto filtring
        bool bAcceptEvent = true;
        // The tutorial manager may clear bAcceptEvent through ref, and a rejected event is logged
        // and dropped.
        lwSingletonMonoBehaviour<GameSingleton>.instance.tutoManager.TestHudBtn(ref bAcceptEvent, evt);
        if(!bAcceptEvent) { Debug.Log("TriggerEvent rejected! " + evt); return; }
        OnHudEvent(evt, data);
    }

    public void Prepare()
    {
        //Sort HUD Gameobject
        this.transform.SetAsLastSibling();

        // Subclass start logic runs first, and then the drawing counter and the congratulation
        // text are hidden.
        OnStart();

        m_cellCounterWhileDrawing.SetEnable(false);
        m_textCongrats.gameObject.SetActive(false);
    }

    public void Clean()
    {
        m_textCongrats.Hide();

        OnStop();
    }

    public virtual void OnTransitionEvent(LevelTransitionManager.EventType eventType, object data)
    {
        switch(eventType)
        {
        case LevelTransitionManager.EventType.START_PLAYING:
            m_isHudReady = true;
            // Readiness is set before Go is sent, so handlers for Go already see isHudReady as
            // true.
            TriggerEvent(Events.Go);
            break;

        case LevelTransitionManager.EventType.GRID_SHOWED:
            TriggerEvent(Events.GridShowed);
            break;
        }
    }

    public void SelectColor(int nColorId, Palette palette, bool bLastColor, bool bFirstColorSelected, bool bUpdateStack)
    {
        // Assumes Initialize created the colour stack, since unlike the other colour-stack calls
        // it does not check for null.
        if(bUpdateStack) m_colorStackManager.SelectColor(nColorId);
        if(bLastColor) m_colorStackManager.SetLastColorAnimation(true);

        // Feedback is shown only for a colour that is neither the first selected nor the last; for
        // example, first = false and last = false gives true, and either one set gives false.
        bool bObjectivesDisplayed = !bFirstColorSelected && !bLastColor;

        Color colorLight = palette.GetColor(nColorId);

        OnColorChanged(nColorId, colorLight, bObjectivesDisplayed);
    }

    public TextCongrats PlayTextCongrats(TextCongrats.Context eContext, float fDuration = 1.0f)
    {
        m_textCongrats.gameObject.SetActive(true);
        // Reset and SetContext run before ShowAndHide, so an earlier run does not leak into this
        // one.
        m_textCongrats.Reset();
        m_textCongrats.SetContext(eContext);
        m_textCongrats.ShowAndHide(fDuration);
        // The instance is returned so the caller can act on it further.
        return m_textCongrats;
    }

    public void PlayError()
    {
        OnError();
    }

    public virtual void DestroyHudParts()
    {
        //do nothing by default
    }

    protected abstract void OnInitialization();
    protected abstract void OnStart();
    protected abstract void OnStop();
    protected abstract void OnError();
    protected abstract void OnColorChanged(int colorIndex, Color color, bool bShowFeedback);
    protected abstract void OnGridViewSet(GridView gridView);


    protected GridView gridView
    {
        get
        {
            return m_gridView;
        }
    }

    /********************************/

    protected override void Awake()
    {
        base.Awake();

        // Every reference starts null, because Initialize and the later setup calls fill them in.
        m_isHudReady = false;
        m_onEventDlg = null;
        m_gridView = null;
        m_pauseMenu = null;

        //Children
        m_colorStackManager = null;
        m_cellCounterWhileDrawing = null;
        m_textCongrats = null;
    }
    protected override void OnDestroy()
    {
        m_gridView = null;
        m_pauseMenu = null;

        //Children
        m_colorStackManager = null;
        m_cellCounterWhileDrawing = null;
        m_textCongrats = null;

        base.OnDestroy();
    }

    void OnApplicationPause(bool bPaused)
    {
        //Send Pause event here because we loose window focus when opening the native picker and we don't want it to trigger the pausing management
        if(bPaused)
        {
            GameSingleton gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
            // Pause is sent only after the tutorial's first steps, while CancelSelection is always
            // sent, and both still go through the tutorial filter.
            if(gameSingleton.tutoManager.bFirstStepsDone)
                TriggerEvent(Events.Pause);

            TriggerEvent(Events.CancelSelection);
        }
    }


    private void OnHudEvent(Events evt, object data)
    {
        // Without a delegate, events are dropped silently.
        if(m_onEventDlg != null)
            m_onEventDlg(evt, data);
    }

    private void OpenClosePausePanel(bool bOpen)
    {
        if(bOpen)
        {
            GameMenu menu = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentMenu;
            // Without a current menu nothing opens, and m_pauseMenu stays null, so a later close
            // does nothing.
            if(menu != null)
                menu.OpenPopup<PauseMenu>(GameEnums.MenuPrefab.Pause, (PauseMenu pauseMenu) =>
                {
                    // The popup is stored only once the open callback runs, so closing before then
                    // does nothing.
                    m_pauseMenu = pauseMenu;
                    m_pauseMenu.Init(OnMenuPauseButton);
                }, "Popup");
        }
        else if(m_pauseMenu != null)
        {
            // The reference is cleared only when the close callback runs.
            m_pauseMenu.ClosePopup(true, () => { m_pauseMenu = null; }, 0f);
        }
    }

    private void OnMenuPauseButton(PauseMenu.ButtonId buttonId)
    {
        switch(buttonId)
        {
            // Each button adds its own payload: a transition type for Menu, a retry result for
            // Restart, and nothing for Resume.
            case PauseMenu.ButtonId.Menu: TriggerEvent(Events.Menu, CurtainsTransition.AnimType.Wipe); break;
            case PauseMenu.ButtonId.Restart: TriggerEvent(Events.Restart, GameContext.GameResult.Retry); break;
            case PauseMenu.ButtonId.Resume: TriggerEvent(Events.Resume); break;
        }
    }
}

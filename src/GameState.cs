/*
 * Drives the game's top-level screen flow. Awake builds a table that maps each StateType to an
 * action, and an array holds one object per state, indexed by the state's value. Most actions
 * create the state's menu prefab, or wake it if it already exists. ChangeState records the
 * previous state, destroys or sleeps the current state's object, then runs the new state's action.
 * With the context's fast-transition flag set, menus are kept alive between visits, and a
 * coroutine builds and sleeps the five menu screens one per frame before setting bIsInit.
 * LaunchFirstState sets the first real state; ChangeState then relies on the current state being a
 * valid index into the array.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameState : MonoBehaviour
{
    /// <summary>
    /// The order of values matters: each one indexes m_goMenuArray and is shifted into a StateMask
    /// bit. Count is both the array length and the "no state yet" value.
    /// </summary>
    public enum StateType
    {
        MAIN_MENU = 0,
        CREDITS,
        CORELOOP,
        MAKER,
        QUIT,
        LAUNCH,
        COLLECTION,
        SHOP,
        QUESTS,
        TREASUREHUNT,

        Count
    };
    /// <summary>
    /// Each flag is one bit at its state's index; for example, Launch is 1 &lt;&lt; 5 = 32.
    /// AllStates is 0, and IsCurrentStateInMask treats it as matching every state rather than none.
    /// </summary>
    [Flags]
    public enum StateMask
    {
        AllStates       = 0,
        MainMenu        = 1 << (int)StateType.MAIN_MENU,
        Coreloop        = 1 << (int)StateType.CORELOOP,
        Launch          = 1 << (int)StateType.LAUNCH,
        Collection      = 1 << (int)StateType.COLLECTION,
        Shop            = 1 << (int)StateType.SHOP,
        Quests          = 1 << (int)StateType.QUESTS,
        Multi           = 1 << (int)StateType.TREASUREHUNT,
    }

    /// <summary>
    /// Count means no state has been entered yet; LaunchFirstState and ChangeState overwrite it.
    /// </summary>
    StateType m_eCurrentState = StateType.Count;
    StateType m_ePreviousState = StateType.Count;
    /// <summary>
    /// One slot per StateType holds the root object created for that state. A slot is null until
    /// the state is first entered, and again after the object is destroyed.
    /// </summary>
    GameObject[] m_goMenuArray;
    private GameSingleton m_game;
    public StateType currentState { get { return m_eCurrentState; } }
    public StateType previousState { get { return m_ePreviousState; } }
    /// <summary>
    /// False while the fast-transition preload coroutine runs; true once it finishes, or at once
    /// when no preload is needed.
    /// </summary>
    private bool m_bIsInit = false;
    public bool bIsInit { get { return m_bIsInit; } }

    /// <summary>
    /// Filled in Awake; LaunchFirstState and ChangeState invoke the entry for the target state.
    /// </summary>
    readonly Dictionary<StateType, Action> m_methodPerState = new Dictionary<StateType, Action>();
	
    private void Awake()
    {
        // GameSingleton.instance is read once here and reused by every later call in this class.
        m_game = GameSingleton.instance;

        m_methodPerState[StateType.MAIN_MENU] = this.MainMenu;
        m_methodPerState[StateType.CREDITS] = this.Credits;
        m_methodPerState[StateType.CORELOOP] = this.CoreLoop;
        m_methodPerState[StateType.MAKER] = null;
        m_methodPerState[StateType.QUIT] = this.Quit;
        m_methodPerState[StateType.LAUNCH] = this.LaunchMenu;
        m_methodPerState[StateType.COLLECTION] = this.Collection;
        m_methodPerState[StateType.SHOP] = this.Shop;
        m_methodPerState[StateType.QUESTS] = this.Quests;
        m_methodPerState[StateType.TREASUREHUNT] = this.TreasureHunt;
        // Sized by Count, so every real state has a slot.
        m_goMenuArray = new GameObject[(int)StateType.Count];
    }

    private void Start()
    {
        // Init reads m_game.context, so it runs after Awake has cached m_game.
        Init();
    }

    private void OnDestroy()
    {
        m_game = null;
    }

    private void Init()
    {
        // With fast transitions, menus are preloaded and kept asleep between visits. Otherwise
        // they are created on demand and Init is done at once.
        if(m_game.context.bFastTransition)
        {
            m_bIsInit = false;

            StartCoroutine(InitAllMenusRoutine());
        }
        else
        {
            m_bIsInit = true;
        }
    }

    private System.Collections.IEnumerator InitAllMenusRoutine()
    {
        for (int i = 0; i < (int)StateType.Count; i++)
        {
            StateType eType = (StateType)i;

            // Only the five menu states built through CreateOrWakeUpMenu are preloaded; main menu,
            // credits, core loop, maker and quit are skipped by the continue.
            switch(eType)
            {
                case StateType.LAUNCH:
                case StateType.COLLECTION:
                case StateType.SHOP:
                case StateType.QUESTS:
                case StateType.TREASUREHUNT:
                    break;
                default:
                    continue;
            }

            // Waits one frame before each menu, spreading instantiation over frames; the first
            // menu is built on the frame after the coroutine starts.
            yield return null;

            // The state's own action instantiates its menu, and SleepMenu then puts it to sleep at
            // once with bNeedWakeUp cleared.
            m_methodPerState[eType]();
            SleepMenu(eType);
        }

        m_bIsInit = true;
    }

    /// <summary>
    /// Destroys every stored state object and clears all slots, so the next visit to any state
    /// instantiates a fresh object.
    /// </summary>
    private void Reset()
    {
        for(int i = 0; i < m_goMenuArray.Length; i++)
        {
            GameObject goMenu = m_goMenuArray[i];
            if(goMenu != null)
            {
                DestroyImmediate(goMenu);
            }

            m_goMenuArray[i] = null;
        }
    }
	
    public bool IsCurrentStateInMask(StateMask eStateMask)
    {
        if (eStateMask == StateMask.AllStates)
        {
            return true;
        }

        // Turns the current state into its bit, e.g. SHOP (7) gives 128, then tests whether it
        // overlaps the mask.
        StateMask eCurrentStateMask = (StateMask)(1 << (int)m_eCurrentState);

        return (eCurrentStateMask & eStateMask) > 0;
    }

    public void LaunchFirstState(StateType eFirstState)
    {
        // An out-of-range request falls back to the main menu.
        if (eFirstState >= StateType.Count)
        {
            m_eCurrentState = StateType.MAIN_MENU;
        }
        else
        {
            m_eCurrentState = eFirstState;
        }

        // This tests the requested value, not the stored one: an out-of-range request is
        // redirected to the main menu but still removes the splash screen, with 0.5 passed.
        if(eFirstState != StateType.MAIN_MENU)
        {
            m_game.curtains.RemoveSplashScreen(0.5f);
        }

        m_methodPerState[m_eCurrentState]();
    }

    public bool IsInState(StateType state)
    {
        return (m_eCurrentState == state);
    }

    public void ChangeState(StateType eStateType)
    {
        if (eStateType >= StateType.Count)
        {
            Debug.LogWarning("NextState is null !!! Go To MainMenu !!!");
            eStateType = StateType.MAIN_MENU;
        }

        // Returning to the main menu destroys all stored menus and reruns Init, which restarts the
        // preload coroutine when fast transitions are on.
        if(eStateType == StateType.MAIN_MENU)
        {
            Reset();
            Init();
        }

        // Saved before teardown so that CoreLoop can compare previousState against CORELOOP.
        m_ePreviousState = m_eCurrentState;

        // Must run while m_eCurrentState still names the old state, because it uses that value to
        // index the array.
        DestroyCurrentState(eStateType);

        m_eCurrentState = eStateType;
        m_methodPerState[m_eCurrentState]();
    }
	
    protected void DestroyCurrentState(StateType eNextState = StateType.Count)
    {
        GameObject goControler = m_goMenuArray[(int)m_eCurrentState];

        if(goControler != null)
        {
            // Without fast transitions, each state object is destroyed when its state is left.
            // With them, only the core loop is destroyed, and other menus are put to sleep so that
            // CreateOrWakeUpMenu can later wake them.
            if(!m_game.context.bFastTransition || m_eCurrentState == StateType.CORELOOP)
            {
                DestroyImmediate(goControler);
                m_goMenuArray[(int)m_eCurrentState] = null;
            }
            else
            {
                GameMenu gameMenu = goControler.GetComponent<GameMenu>();
                if(gameMenu != null)
                {
                    gameMenu.SleepMenu();
                }
            }
        }
    }

    public void MainMenu ()
    {        
        StartCoroutine(WaitCurtainsAndLaunchMenu());
    }

    public System.Collections.IEnumerator WaitCurtainsAndLaunchMenu()
    {
        // Waits frame by frame until the curtains finish fake loading before any first-game setup
        // runs.
        while(m_game.curtains.isFakeLoading)
        {
            yield return null;
        }

        if (m_game.save.m_bGameFirst)
        {
            // On the first game without the tutorial, shuffle is unlocked, default cards are added
            // and a shuffle is awaited. With the tutorial on, only the flag is cleared and saved.
            if (!m_game.tutoManager.bTutoOn)
            {
                m_game.tutoManager.UnlockShuffle();
                m_game.cardManager.AddDefaultCards();
                yield return m_game.shuffleManager.Shuffle(false);
            }

            m_game.save.m_bGameFirst = false;
            m_game.Save(GameSave.Context.GameFirst);
        }

        m_game.TestMetaTutoStep(MetaTutoStep.Context.WaitCurtainsAndLaunchMenu, false);
    }

    public void LaunchMenu()
    {
        CreateOrWakeUpMenu(StateType.LAUNCH, GameEnums.MenuPrefab.Launch, WatchTimers.Context.LaunchMenu);
    }

    public void Collection()
    {
        CreateOrWakeUpMenu(StateType.COLLECTION, GameEnums.MenuPrefab.CardCollection, WatchTimers.Context.CardCollection);
    }

    public void Shop()
    {
        CreateOrWakeUpMenu(StateType.SHOP, GameEnums.MenuPrefab.ShopMenu, WatchTimers.Context.ShopMenu);
    }

    public void Quests()
    {
        CreateOrWakeUpMenu(StateType.QUESTS, GameEnums.MenuPrefab.Quests, WatchTimers.Context.Quests);
    }

    public void TreasureHunt()
    {
        CreateOrWakeUpMenu(StateType.TREASUREHUNT, GameEnums.MenuPrefab.TreasureHunt, WatchTimers.Context.TreasureHunt);
    }

    public void Credits()
    {
        CreateOrWakeUpMenu(StateType.CREDITS, GameEnums.MenuPrefab.Credits);
    }

    public void CoreLoop()
    {     
        // Passes true when coming from another state and false when CORELOOP is entered again from
        // itself.
        m_game.sound.SetCoreLoopAmbianceSound(previousState != StateType.CORELOOP);

        // When the game was launched straight into the core loop, tutorials are skipped and a
        // random level is fetched. Entry then happens later, in OnGridModelFound.
        if(m_game.InitialStateName == StateType.CORELOOP)
        {
            m_game.tutoManager.SkipAllTutos();
            GameContext context = m_game.context;
            context.SetCurrentLevelModel(null);

            if (context.currentLevelModel == null)
            {
                SelreniaTools.GetRandomLevel(OnGridModelFound);
            }
        }
        else
        {
            EnterCoreLoop();
        }
    }

    /// <summary>
    /// Callback for the random level lookup. It wraps the grid in a new LevelModel, stores it in
    /// the context with its collection and grid index, then enters the core loop.
    /// </summary>
    private void OnGridModelFound(int nCollection, int nGridIndex, GridModel gridModel)
    {
        LevelModel levelModel = new LevelModel();
        levelModel.Init(gridModel);

        m_game.context.SetCurrentLevelModel(levelModel, null, nCollection, nGridIndex, false, true);

        EnterCoreLoop();
    }

    private void EnterCoreLoop()
    {
        CreateOrWakeUpMenu(StateType.CORELOOP, GameEnums.CoreLoopPrefabs.GameManager, WatchTimers.Context.Coreloop);
    }

    public void Quit()
    {
        Debug.LogError("End of the game");
        Application.Quit();
    }

    /// <summary>
    /// Flags each existing menu, asleep or awake, to refresh its data; slots without a GameMenu
    /// component are skipped.
    /// </summary>
    public void MenusNeedDataRefresh()
    {
        for (int i = 0; i < m_goMenuArray.Length; i++)
        {
            GameObject goMenu = m_goMenuArray[i];
            if (goMenu != null)
            {
                GameMenu gameMenu = goMenu.GetComponent<GameMenu>();
                if(gameMenu != null)
                {
                    gameMenu.bNeedDataRefresh = true;
                }
            }
        }
    }

    /// <summary>
    /// Menu states load their prefab from the "Menus" asset array; the overload below loads the
    /// core loop from "CoreLoop".
    /// </summary>
    void CreateOrWakeUpMenu(StateType eState, GameEnums.MenuPrefab eMenu, WatchTimers.Context eWatchTimer = WatchTimers.Context.Count)
    {
        CreateOrWakeUpMenu((int)eState, "Menus", (int)eMenu, eWatchTimer);
    }

    void CreateOrWakeUpMenu(StateType eState, GameEnums.CoreLoopPrefabs eMenu, WatchTimers.Context eWatchTimer = WatchTimers.Context.Count)
    {
        CreateOrWakeUpMenu((int)eState, "CoreLoop", (int)eMenu, eWatchTimer);
    }

    /// <summary>
    /// Starts the timing sample unless eWatchTimer is Count. On first use it instantiates the
    /// prefab at nIdx of the named asset array into the state's slot; otherwise it wakes the stored
    /// object's GameMenu.
    /// </summary>
    void CreateOrWakeUpMenu(int nState, string sAssetArray, int nIdx, WatchTimers.Context eWatchTimer = WatchTimers.Context.Count)
    {
        if (eWatchTimer != WatchTimers.Context.Count)
        {
            m_game.StartSample(eWatchTimer);
        }

        GameObject goControler = m_goMenuArray[nState];
        if(goControler == null)
        {
            m_goMenuArray[nState] = (Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>(sAssetArray, nIdx)) as GameObject);
        }
        else
        {
            GameMenu gameMenu = goControler.GetComponent<GameMenu>();
            if(gameMenu != null)
            {
                gameMenu.WakeUpMenu();
            }
        }
    }

    /// <summary>
    /// A Count state is ignored. Otherwise bNeedWakeUp is cleared before the state's GameMenu is
    /// put to sleep.
    /// </summary>
    void SleepMenu(StateType eState)
    {
        if(eState != StateType.Count)
        {
            GameObject goMenu = m_goMenuArray[(int)eState];
            if(goMenu != null)
            {
                GameMenu gameMenu = goMenu.GetComponent<GameMenu>();
                if(gameMenu != null)
                {
                    gameMenu.bNeedWakeUp = false;
                    gameMenu.SleepMenu();
                }
            }
        }
    }

    public GameMenu GetMenu(StateType eState)
    {
        return m_goMenuArray[(int)eState].GetComponent<GameMenu>();
    }
}

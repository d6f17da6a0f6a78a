/*
 * Holds the single long-lived game object that owns the gameplay managers, menus, cameras and
 * debug tools, and exposes them to the rest of the game through read-only properties. Start runs
 * one of two coroutines. InitMinimum loads only params, inventory, equipment, objectives, save,
 * currency and texts. Init builds everything in a fixed order, loads the save, waits for tutorial
 * data and for the first server update, and only then launches the first GameState and sets
 * bInitDone. Saving is deferred: Save records a context and raises a flag that Update flushes once
 * per frame. Meta tutorial steps, asset bundle and AB test group refreshes, cheat codes, reward
 * granting and score lookups all pass through here, sharing counters for loading overlays and
 * event system disabling.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.Text;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//==============================================================
/// <summary>
/// Any variable or function related to
// the global gameplay become accesible.
/// </summary>
public class GameSingleton : lwSingletonMonoBehaviour<GameSingleton>
{
	// FIELDS
	public GameState.StateType InitialStateName;

	/// <summary>
	/// Skin handed to the debug overlays that cheat codes create: version, FPS, texture memory and
	/// compat info.
	/// </summary>
	public GUISkin m_guiSkin;

	/// <summary>
	/// Font and its material are applied to the text of the INFO cheat overlay after it is created.
	/// </summary>
	public TMPro.TMP_FontAsset m_defaultFont;
	public Material m_defaultFontMaterial;

	/// <summary>
	/// When non-empty, Init resets the player's AB groups, forces this one and then calls
	/// UpdateABTestGroups. CheatResetUser reapplies it, and the TUTO_X cheat rewrites or clears it.
	/// </summary>
	public string m_sDebugABTestGroup;

	//-------------------------------------------
	// Param enums
	//-------------------------------------------

	private GameState			m_gameState 			= null;
	/// <summary>
	/// The managers below stay null until Init (or InitMinimum, for a subset) creates them, so
	/// their accessors return null before that. OnDestroy nulls them again.
	/// </summary>
	private GameSave			m_gameSave 				= null;
	private GameContext			m_gameContext 			= null;
	private GameInventory		m_gameInventory			= null;
	private GameEquipment		m_gameEquipment			= null;
	private CardManager			m_cardManager			= null;
	private ShopItemManager		m_shopItemManager		= null;
	private ABTestGroups		m_abTestGroups			= null;
	private lwLanguageManager	m_langManager			= null;
	private NetworkManager		m_networkManager		= null;
	private NetworkStatus		m_networkStatus			= null;
	private SocialManager 		m_socialManager			= null;
	private PaymentManager		m_paymentManager		= null;
	private ShopManager			m_shopManager			= null;
	private TrackingManager 	m_trackingManager		= null;
	private OfflineActionManager m_offlineActionManager	= null;
	private OnlineEventManager	m_onlineEventManager	= null;
	private ObjectiveManager	m_objectiveManager		= null;
	private SoundManager		m_soundManager			= null;
	private TutoManager			m_tutoManager			= null;
	private NotifManager		m_notifManager			= null;
	private EventSystem			m_eventSystem			= null;
	private CurtainsTransition	m_curtains				= null;
	private ObjectiveNotifier	m_objectiveNotifier		= null;
	private CurrencyManager		m_currencyManager		= null;
	private XpManager			m_xpManager				= null;
	private PopupManager		m_popupManager			= null;
	private LeaderboardManager	m_leaderboardManager		= null;
	private GridCollectionManager m_gridCollectionManager	= null;
	private HeadMenu			m_headMenu				= null;
	private FootMenu			m_footMenu				= null;
	private LoadingMenu			m_loadingMenu			= null;
	private Camera				m_mainCamera			= null;
	private Camera				m_fxCamera				= null;
	private PoolManager			m_poolManager			= null;
	private FxManagerView		m_fxManagerView			= null;
	/// <summary>
	/// Number of ShowLoading calls not yet matched by HideLoading; the loading overlay is wanted
	/// only while this is above zero.
	/// </summary>
	private int					m_nLoadingCounter		= 0;
	/// <summary>
	/// Set only as the very last step of Init. Update and OnApplicationPause do nothing until it is
	/// true, and Start will not run Init a second time once it is set.
	/// </summary>
	private bool				m_bInitDone				= false;
	
	/// <summary>
	/// Read by the static Add/Remove cheat code helpers, which do nothing while it is null.
	/// OnDestroy unregisters both cheat callbacks from it.
	/// </summary>
	private lwCheatCodes		m_cheatCodes			= null;
	/// <summary>
	/// Debug overlay components from here down to m_memory are added and destroyed by their
	/// matching OnCheatCode cases; a null field means that overlay is currently hidden.
	/// </summary>
	private lwFPS				m_fps					= null;
	private lwShowVersion		m_showVersion			= null;
	private lwShowSize			m_showSize				= null;
	private lwTextureMemory		m_memory				= null;
	private WatchTimers			m_timers				= null;

	private ShuffleManager 		m_shuffleManager		= null;
	private DifficultyRangeManager m_difficultyRangeManager= null;
	private ChestRewardManager m_chestRewardManager		= null;
	private ChestSlotManager 	m_chestSlotManager		= null;
	private ShuffleRuleManager 	m_shuffleRuleManager	= null;
	private SkillRankManager 	m_skillRankManager		= null;
	private UnlockManager 		m_unlockManager			= null;
	private GameStats			m_gameStats				= null;
	private DifficultyAdapter	m_difficultyAdapter		= null;

	/// <summary>
	/// Added by the COMPAT_XX special cheat code each time that code is parsed successfully.
	/// </summary>
	private ShwoCompatInfo		m_compatInfo			= null;

	/// <summary>
	/// The one shared tooltip instance; GetTooltip reuses it or replaces it when a different
	/// tooltip type is requested.
	/// </summary>
	private Tooltip				m_tooltip				= null;

	private ConstantColorPalette m_constantColorPalette	= null;
	
	private Canvas 				m_canvasNeuronBkg		= null;
	private BrainNetworkView	m_brainNetwork			= null;
	/// <summary>
	/// Assigned from outside through the shopMenu setter. OpenShop scrolls it, and GiveRewards
	/// notifies it when a new tier is unlocked.
	/// </summary>
	private ShopMenu			m_shopMenu				= null;

	/// <summary>
	/// Created in Awake rather than in Init, so it already exists when Init later calls its Init
	/// method.
	/// </summary>
	private AdsManager			m_adsManager			= null;

	private TreasureHuntController m_treasureHuntController = null;

	private DailyRewardManager m_dailyRewardManager		= null;
	private ErrorManager		m_errorManager			= null;

	/// <summary>
	/// Deferred save request. Save sets it, and Update writes the save once and clears it, so
	/// several Save calls in one frame produce a single write.
	/// </summary>
	private bool				m_bNeedSave				= false;
	/// <summary>
	/// Count means that no Save call has happened yet in this session.
	/// </summary>
	private GameSave.Context	m_eLastSaveContext		= GameSave.Context.Count;

	/// <summary>
	/// Defaults to 0.5625 (9/16, for example 1080 by 1920) until Awake replaces it with the real
	/// width divided by height. For example, 1080 by 2340 gives about 0.4615.
	/// </summary>
	private float				m_fScreenRatio 			= 0.5625f;
	private static Dictionary<string,int> 
						s_dictCategoryOccCounter 		= null;
	private static Dictionary<string,int> 
						s_dictTotalOccCounter 			= null;
	private static UnityAction	s_engineCallback 		= null;

	/// <summary>
	/// Init overwrites this from the save's first-game flag. While it is true, Init blocks before
	/// creating GameState until StopWaitingForFirstServerUpdate clears it.
	/// </summary>
	private bool m_bWaitForFirstServerUpdate 			= true;
	/// <summary>
	/// Retries left for a failed login or test-group request during the first-server wait. After
	/// three retries the wait is released with LoginError.
	/// </summary>
	private int m_nLoginTryCount 						= 3;

	/// <summary>
	/// Set by the tutorial XML read callback in Init. Init and UpdateAssetBundlesRoutine wait on it
	/// when the tutorial is on.
	/// </summary>
	private bool 				m_bInitTutoDone 		= false;

	/// <summary>
	/// Both this flag and m_bAssetBundleUpdated must become true before the first-server wait ends.
	/// Each is set by StopWaitingForFirstServerUpdate according to its context.
	/// </summary>
	private bool 				m_bABTestGroupsUpdated 	= false;
	private bool 				m_bAssetBundleUpdated 	= false;

	/// <summary>
	/// Nesting count of SetEventSystemEnabled(false) calls. The event system is enabled only when
	/// this count is zero, and GoBackToMainMenu forces it back to zero.
	/// </summary>
	private int m_nEventSystemDisableCounter 			= 0;

	//-------------------------------------------
	// Accessors
	//-------------------------------------------
	public GameState state
	{
		get
		{
			return m_gameState;
		}
	}

	public GameSave save
	{
		get
		{
			return m_gameSave;
		}
	}
			
	public GameContext context
	{
		get
		{
			return m_gameContext;
		}
	}	

	public GameInventory inventory
	{
		get
		{
			return m_gameInventory;
		}
	}

	public GameEquipment equipment
	{
		get
		{
			return m_gameEquipment;
		}
	}

	public CardManager cardManager
	{
		get
		{
			return m_cardManager;
		}
	}

	public ShopItemManager shopItemManager
	{
		get
		{
			return m_shopItemManager;
		}
	}

	public lwLanguageManager langManager
	{
		get
		{
			return m_langManager;
		}
	}

	public NetworkManager network
	{
		get
		{
			return m_networkManager;
		}
	}

	public NetworkStatus networkStatus
	{
		get
		{
			return m_networkStatus;
		}
	}

	public SocialManager social
	{
		get
		{
			return m_socialManager;
		}
	}

	public PaymentManager payment
	{
		get
		{
			return m_paymentManager;
		}
	}
	
	public ShopManager shop
	{
		get
		{
			return m_shopManager;
		}
	}
	
	public TrackingManager tracking
	{
		get
		{
			return m_trackingManager;
		}
	}
	
	public OfflineActionManager offlineActions
	{
		get
		{
			return m_offlineActionManager;
		}
	}
	
	public OnlineEventManager onlineEvents
	{
		get
		{
			return m_onlineEventManager;
		}
	}
	
	public ObjectiveManager objectives
	{
		get
		{
			return m_objectiveManager;
		}
	}
	
	public SoundManager sound
	{
		get
		{
			return m_soundManager;
		}
	}
	
	public TutoManager tutoManager
	{
		get
		{
			return m_tutoManager;
		}
	}
	
	public NotifManager notifManager
	{
		get
		{
			return m_notifManager;
		}
	}
	
	public Camera mainCamera
	{
		get
		{
			return m_mainCamera;
		}
	}

	public Camera fxCamera
	{
		get
		{
			return m_fxCamera;
		}
	}
	
	public PoolManager poolManager
	{
		get
		{
			return m_poolManager;
		}
	}

	public FxManagerView fxManagerView
	{
		get
		{
			return m_fxManagerView;
		}
	}
	
	public CurtainsTransition curtains
	{
		get
		{
			return m_curtains;
		}
	}
	
	public ObjectiveNotifier objectiveNotifier
	{
		get
		{
			return m_objectiveNotifier;
		}
	}

	public CurrencyManager currencyMgr
	{
		get
		{
			return m_currencyManager;
		}
	}

	public XpManager xpManager
	{
		get
		{
			return m_xpManager;
		}
	}
	
	public PopupManager popupManager
	{
		get
		{
			return m_popupManager;
		}
	}

	public LeaderboardManager leaderboard
	{
		get
		{
			return m_leaderboardManager;
		}
	}
	
	public GridCollectionManager gridCollectionManager
	{
		get
		{
			return m_gridCollectionManager;
		}
	}

	public HeadMenu headMenu
	{
		get
		{
			return m_headMenu;
		}
	}

	public FootMenu footMenu
	{
		get
		{
			return m_footMenu;
		}
	}

	public ABTestGroups abTestGroups
	{
		get
		{
			return m_abTestGroups;
		}
	}
	
	public GameStats stats
	{
		get
		{
			return m_gameStats;
		}
	}

	public DifficultyAdapter difficultyAdapter
	{
		get
		{
			return m_difficultyAdapter;
		}
	}

	/// <summary>
	/// Callers can poll this to know when every manager built by Init exists and the first state
	/// has been launched.
	/// </summary>
	public bool bInitDone
	{
		get
		{
			return m_bInitDone;
		}
	}
	
	/// <summary>
	/// The only accessor with a setter, because the shop menu instance is created elsewhere and
	/// registers itself here.
	/// </summary>
	public ShopMenu shopMenu
	{
		get
		{
			return m_shopMenu;
		}
		set
		{
			m_shopMenu = value;
		}
	}

	public AdsManager adsManager
	{
		get
		{
			return m_adsManager;
		}
	}

	public TreasureHuntController treasureHuntController
	{
		get
		{
			return m_treasureHuntController;
		}
	}

	public DailyRewardManager dailyRewardManager
	{
		get
		{
			return m_dailyRewardManager;
		}
	}

	public float fScreenRatio
	{
		get
		{
			return m_fScreenRatio;
		}
	}

	/// <summary>
	/// Returns a constant false. Save skips saving only when this is true.
	/// </summary>
	public bool bTestingGrid
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// True while UpdateAssetBundlesRoutine is running. It prevents overlapping runs;
	/// UpdateABTestGroupsRoutine waits on it, and the TEST_AB cheat returns early while it is set.
	/// </summary>
	private bool m_bUpdatingAssetBundle = false;
	public bool bUpdatingAssetBundle
	{
		get
		{
			return m_bUpdatingAssetBundle;
		}
	}

	public ShuffleManager shuffleManager
	{
		get
		{
			return m_shuffleManager;
		}
	}

	public DifficultyRangeManager difficultyRangeManager
	{
		get
		{
			return m_difficultyRangeManager;
		}
	}
	public ChestRewardManager chestRewardManager
	{
		get
		{
			return m_chestRewardManager;
		}
	}

	public ChestSlotManager chestSlotManager
	{
		get
		{
			return m_chestSlotManager;
		}
	}

	public ShuffleRuleManager shuffleRuleManager
	{
		get
		{
			return m_shuffleRuleManager;
		}
	}

	public SkillRankManager skillRankManager
	{
		get
		{
			return m_skillRankManager;
		}
	}
	
	public UnlockManager unlockManager
	{
		get
		{
			return m_unlockManager;
		}
	}

	public ShwoCompatInfo compatInfo
	{
		get
		{
			return m_compatInfo;
		}
	}

	public ConstantColorPalette constantColorPalette
	{
		get
		{
			return m_constantColorPalette;
		}
	}

	public Canvas canvasNeuronBkg
	{
		get
		{
			return m_canvasNeuronBkg;
		}
	}

	public BrainNetworkView brainNetwork
	{
		get
		{
			return m_brainNetwork;
		}
	}

	public ErrorManager errorManager
	{
		get
		{
			return m_errorManager;
		}
	}

	/// <summary>
	/// The context passed to the most recent Save call, or Count if Save has not been called.
	/// </summary>
	public GameSave.Context eSaveContext
	{
		get
		{
			return m_eLastSaveContext;
		}
	}

	/// <summary>
	/// Last error, assert or exception message captured by onLogMessage, formatted as
	/// message|stack|type.
	/// </summary>
	private string m_sLastDebugLog;
	public string sLastDebugLog
	{
		get
		{
			return m_sLastDebugLog;
		}
	}

	//-------------------------------------------
	// Tools functions
	//-------------------------------------------
	public bool TestMetaTutoStep( MetaTutoStep.Context eContext, bool bIncrementState = true, CurtainsTransition.AnimType curtainsAnimType = CurtainsTransition.AnimType.Swipe )
	{
		// Once the whole meta tutorial is finished, no step is looked up at all. The game is
		// routed to CORELOOP in quick play and to LAUNCH otherwise, and the method reports false.
		if( m_tutoManager.IsMetaTutorialFinished() )
		{
			OnMetaTutoStepApplied( null , m_gameContext.bIsInQuickPlay ? GameState.StateType.CORELOOP : GameState.StateType.LAUNCH , curtainsAnimType );
			return false;
		}

		// A launch tutorial in progress blocks only incrementing tests. A test with
		// bIncrementState false still goes on to the lookup below.
		if( m_tutoManager.bIsInLaunchTuto && bIncrementState )
		{
			Debug.LogWarning( "TestMetaTutoStep called during launch tuto! " + m_tutoManager.sLaunchTutoName );
			return false;
		}

		// LAUNCH is only the fallback target. When a step is found, ApplyMetaTutoStepInternal
		// replaces it with the step's own game state.
		GameState.StateType eNextState = GameState.StateType.LAUNCH;
		bool bConditionFailed;

		// When the context does not match, the method returns false. When the step's own condition
		// failed, the tutorial advances one step and the test is retried recursively with
		// incrementing on, until a step passes or the context no longer applies.
		if( !m_tutoManager.CanTestMetaTutoContext( eContext, bIncrementState, out bConditionFailed ) )
		{
			if( bConditionFailed )
			{
				m_tutoManager.NextMetaStep();
				TestMetaTutoStep( eContext, true, curtainsAnimType );
			}

			return false;
		}
		
		string sParam;
		int nRotationAngle;

		// Fills the level name and rotation used by grid steps. It may also change bIncrementState
		// through ref, and that final value is what this method returns when a step is applied.
		MetaTutoStep nextMetaTutoStep = m_tutoManager.GetNextMetaTutoStep( out sParam, out nRotationAngle, eContext, ref bIncrementState );
		if( nextMetaTutoStep != null )
		{
			// Clear the current level when start a new meta tuto step to remove the leftover grid from the last meta tuto launched
			if( m_gameContext.bTutoLevel )
				m_gameContext.SetCurrentLevelModel( null, null );

			// Application runs as a coroutine, so this method returns before the step finishes.
			// OnMetaTutoStepApplied is invoked at the coroutine's end to perform any state change.
			ApplyMetaTutoStep( nextMetaTutoStep, null, OnMetaTutoStepApplied, sParam, nRotationAngle, eNextState, eContext, curtainsAnimType );
		}
		else
		{
			// With no step, the state change logic still runs with a null step, which makes it
			// target the Menu scene.
			OnMetaTutoStepApplied( nextMetaTutoStep, eNextState, curtainsAnimType );
			return false;
		}

		// Reaching here means a step was found and applied; the result tells the caller whether
		// the step counter advanced.
		return bIncrementState;
	}

	/// <summary>
	/// Runs after a meta tutorial step has been applied (or when there is none) and turns the
	/// chosen target state into a curtained or direct state change.
	/// </summary>
	private void OnMetaTutoStepApplied( MetaTutoStep currentStep, GameState.StateType eNextState, CurtainsTransition.AnimType curtainsAnimType ) 
	{
		// Count is the "stay where you are" marker that failed or self-handled steps return from
		// ApplyMetaTutoStepInternal, usually because a nested TestMetaTutoStep already took over.
		if( eNextState == GameState.StateType.Count )
			return;

		// Close current tooltip on state change
		if( eNextState != m_gameState.currentState )
			ForceCloseCurrentTooltip();

		// Already in the right state. Skip change state
		if( m_gameState.currentState != eNextState
			// The corereloop state is always restarted even if we are already in this state
			|| eNextState == GameState.StateType.CORELOOP )
		{
			// Grid tutorial steps target the Game scene. Every other step, and a null step,
			// targets the Menu scene.
			CurtainsTransition.TargetScene 	nextScene;

			if( currentStep != null )
				nextScene = currentStep.eType == MetaTutoType.GridTuto ?
						CurtainsTransition.TargetScene.Game : CurtainsTransition.TargetScene.Menu;
			else
				nextScene = CurtainsTransition.TargetScene.Menu;

			// Wipe overrides the requested animation when entering the game scene or when no state
			// exists yet, which is the first start.
			if( nextScene == CurtainsTransition.TargetScene.Game || m_gameState.currentState == GameState.StateType.Count )
				curtainsAnimType = CurtainsTransition.AnimType.Wipe;

			// Background loading is used for two transitions only: entering CORELOOP from another
			// state, and reaching LAUNCH from no state or from CORELOOP. For example, CORELOOP to
			// LAUNCH gives true, while MAIN_MENU to LAUNCH gives false.
			bool bUseBgLoading = false;

			// exit from coreloop
			if( 		( eNextState == GameState.StateType.CORELOOP && m_gameState.currentState != GameState.StateType.CORELOOP )
					// first start 
					|| 	( eNextState == GameState.StateType.LAUNCH && ( m_gameState.currentState == GameState.StateType.Count || m_gameState.currentState == GameState.StateType.CORELOOP ) )
				)
				bUseBgLoading = true;
			
			// Ask for state change
			if( eNextState != GameState.StateType.Count )
			{
				// During the first tutorial grids the state changes at once with no curtains,
				// unless background loading is needed. Otherwise the curtains close first and
				// ChangeState runs in their completion callback.
				if( m_gameContext.bTutoLevel && !m_tutoManager.bFirstStepsDone && !bUseBgLoading )
					ChangeState( eNextState );
				else
					m_curtains.Close( nextScene, () => ChangeState( eNextState ), bUseBgLoading, 0, curtainsAnimType );
			}
		}
	}

	public void ApplyMetaTutoStep( MetaTutoStep currentStep 
									, string sTrackingExtraName = null
									, Action<MetaTutoStep, GameState.StateType, CurtainsTransition.AnimType> onApplyMetaTutoStepCbk = null
									, string 	sLevelName = null, int 	rotationAngle = 0
									, GameState.StateType eNextState = GameState.StateType.LAUNCH
									, MetaTutoStep.Context eContext = MetaTutoStep.Context.Count
									, CurtainsTransition.AnimType curtainsAnimType = CurtainsTransition.AnimType.Count )
	{
		// Wraps the coroutine so callers can trigger a step without holding an IEnumerator. The
		// parameters pass through unchanged.
		StartCoroutine( ApplyMetaTutoStepInternal( currentStep, sTrackingExtraName, onApplyMetaTutoStepCbk, sLevelName, rotationAngle, eNextState, eContext, curtainsAnimType ) );
	}

	/// <summary>
	/// Checks the optional precondition stored on a meta tutorial step. It returns false only when
	/// the condition is explicitly not met, so unknown condition types pass.
	/// </summary>
	private bool TestMetaTutoStepCondition( MetaTutoStep currentStep )
	{
		switch( currentStep.eConditionType )
		{
			case MetaTutoStep.ConditionType.MinPreviousErrorCount:
				// A missing or unparsable parameter becomes -1, which disables the check. For
				// example, with param "3" and stats initialised, 1 previous error fails the
				// condition and 4 errors pass it. Uninitialised stats pass too.
				int nMinPreviousErrorCount = lwParseTools.ParseIntSafe( currentStep.sConditionParam, -1 );
				if( nMinPreviousErrorCount >= 0 && m_gameStats.IsInit() && m_gameStats.nErrorCount < nMinPreviousErrorCount )
					return false;
				break;
			case MetaTutoStep.ConditionType.CollectionSeen:
				// Boolean conditions need an exact match with the tutorial manager's flag, so a
				// param of "false" requires that the collection has not been seen yet.
				bool bCollectionSeen = lwParseTools.ParseBoolSafe( currentStep.sConditionParam );
				if( m_tutoManager.bCollectionSeen != bCollectionSeen )
					return false;
				break;
			case MetaTutoStep.ConditionType.ShuffleUnlocked:
				bool bShuffleUnlocked = lwParseTools.ParseBoolSafe( currentStep.sConditionParam );
				if( m_tutoManager.bShuffleUnlocked != bShuffleUnlocked )
					return false;
				break;
		}

		return true;
	}

	/// <summary>
	/// Performs the work of one meta tutorial step by type, adjusts the target state, and finally
	/// hands step, state and animation to the callback. The Flag case exits without calling it.
	/// </summary>
	private IEnumerator ApplyMetaTutoStepInternal( 	MetaTutoStep currentStep
													, string sTrackingExtraName = null
													, Action<MetaTutoStep, GameState.StateType, CurtainsTransition.AnimType> onApplyMetaTutoStepCbk = null
													, string 	sLevelName = null, int 	rotationAngle = 0
													, GameState.StateType eNextState = GameState.StateType.LAUNCH
													, MetaTutoStep.Context eContext = MetaTutoStep.Context.Count
													, CurtainsTransition.AnimType curtainsAnimType = CurtainsTransition.AnimType.Count 
													)
	{
		// A null step skips all work and only forwards the given target state to the callback.
		if( currentStep != null )
		{
			string sParam = currentStep.sParam;
			bool bParamValid = !String.IsNullOrEmpty( sParam );

			// The step's own game state becomes the default target. Individual cases below can
			// override it, with Count meaning no state change.
			eNextState = currentStep.GetGameStateType();
			switch( currentStep.eType )
			{
				case MetaTutoType.GridTuto:
					// On a failed condition, the tutorial named by the step's param is skipped and
					// the next step is tested under LaunchGridFailed. Count then stops the
					// callback from changing state a second time.
					if( !TestMetaTutoStepCondition( currentStep ) )
					{
						m_tutoManager.SkipTuto( sParam );
						TestMetaTutoStep( MetaTutoStep.Context.LaunchGridFailed, true, curtainsAnimType );
						eNextState = GameState.StateType.Count;
						break;
					}

					bool bSearchDone = false;
					GridModel gridModel = null;

					// Input is blocked while the grid search runs asynchronously. The matching
					// enable call follows the wait, which keeps the disable counter balanced.
					SetEventSystemEnabled( false );
					// The search result may arrive in a later frame, so the flag set in the
					// callback is polled once per frame below.
					m_gridCollectionManager.SearchWithName( sLevelName, delegate( int nGridCollectionIdx, int nGridIdx, GridModel gridModelFound )
					{
						gridModel = gridModelFound;
						bSearchDone = true;
					});

					// wait for end of research
					while( !bSearchDone )
						yield return null;

					SetEventSystemEnabled( true );

					if ( gridModel != null )
					{
						// The grid is rotated or flipped by the angle the tutorial supplied before
						// it is wrapped in a level model.
						gridModel.RotateAndFlip( rotationAngle );

						LevelModel levelModel = new LevelModel();
						levelModel.Init( gridModel );
						levelModel.sLevelName = sLevelName;
						levelModel.sTutoName = sParam;

						// Prefill points are computed from whatever card model is current at this
						// moment, before the new level is installed.
						m_gameStats.AddLevel( true, GetScorePrefillPoints() );
						// The level is paired with the shuffle manager's current card. The -1
						// values mean that no collection or grid index is attached.
						m_gameContext.SetCurrentLevelModel( levelModel, m_shuffleManager.cardModel, -1, -1, true );

						// A step count of zero or less is stored as -1.
						tutoManager.nMetaTutoStepCount = currentStep.nStepCount > 0 ? currentStep.nStepCount : -1;

						currentStep.CheckTracking( sTrackingExtraName );
					}
					else
					{
						// When the grid is missing, the error is logged and the target falls back
						// to LAUNCH instead of the step's state.
						Debug.LogError( "Grid of FTUE " + sLevelName + " not found !!!" );
						eNextState = GameState.StateType.LAUNCH;
					}
					break;

				case MetaTutoType.OpenChest:
					// The chest slot number comes from the step's param.
					int nSlot = lwParseTools.ParseIntSafe( sParam );
					GameInventory.Chest eChest = chestSlotManager.UseItem( nSlot );
					// A Count chest means the slot held nothing, and OpenChestMenu returns false
					// when no menu or state can show the popup. Both lead to a retry under
					// OpenChestFailed, while the target state stays the step's own.
					if( eChest == GameInventory.Chest.Count || !OpenChestMenu( nSlot, eChest ) )
					{
						TestMetaTutoStep( MetaTutoStep.Context.OpenChestFailed, true, curtainsAnimType );
					}
					else
						currentStep.CheckTracking( sTrackingExtraName );
					break;

				case MetaTutoType.LaunchMenu:
					// A failed launch-menu condition moves on to the next step and keeps the
					// current state.
					if( !TestMetaTutoStepCondition( currentStep ) )
					{
						TestMetaTutoStep( MetaTutoStep.Context.LaunchMenuFailed, true, curtainsAnimType );
						eNextState = GameState.StateType.Count;
						break;
					}

					// The last argument tells the tutorial whether a completion callback will
					// follow. A pending shuffle is cleared when the step carries a param and left
					// unchanged otherwise.
					m_tutoManager.StartMenuTuto( TutoManager.MenuTutoType.Launch, sParam, onApplyMetaTutoStepCbk != null );
					m_shuffleManager.bPending = m_shuffleManager.bPending && !bParamValid;

					currentStep.CheckTracking( sTrackingExtraName );
					break;
				
				case MetaTutoType.TreasureHuntMenu:
					if( !TestMetaTutoStepCondition( currentStep ) )
					{
						TestMetaTutoStep( MetaTutoStep.Context.TreasureHuntMenuFailed, true, curtainsAnimType );
						// Unlike the other failure branches, a failed treasure hunt condition
						// still moves the game to the TREASUREHUNT state.
						eNextState = GameState.StateType.TREASUREHUNT;
						break;
					}

					m_tutoManager.StartMenuTuto( TutoManager.MenuTutoType.TreasureHunt, sParam, onApplyMetaTutoStepCbk != null );

					currentStep.CheckTracking( sTrackingExtraName );
					break;

				case MetaTutoType.ForceShuffle:
					if( bParamValid )
					{
						// If the launch menu is already showing, the shuffle animation starts now.
						// Otherwise a static flag is set on LaunchMenu instead.
						if( m_gameContext.currentMenu is LaunchMenu )
						{
							LaunchMenu launchMenu = (LaunchMenu)m_gameContext.currentMenu;
							launchMenu.LaunchShuffleAnimation();

						}
						else
						{
							LaunchMenu.s_bAutoLaunchShuffleAnimation = true;
						}

						currentStep.CheckTracking( sTrackingExtraName );
					}
					else
					{
						TestMetaTutoStep( MetaTutoStep.Context.ForceShuffleFailed, true, curtainsAnimType );
						eNextState = GameState.StateType.Count;
					}
					break;

				case MetaTutoType.ForceCard:
					// Forces both the card and the chest type, clears any pending shuffle, unlocks
					// the card if needed and saves. It then chains to the next step under
					// EndForceCard, and the target state stays the step's own.
					m_shuffleManager.ForceCardModel( sParam );
					m_shuffleManager.ForceChosenChestType( currentStep.eChestType );

					m_shuffleManager.bPending = false;

					CheckUnlockCard( m_shuffleManager.cardModel );

					currentStep.CheckTracking( sTrackingExtraName );
			
					Save( GameSave.Context.ForceCard );
					TestMetaTutoStep( MetaTutoStep.Context.EndForceCard, true, curtainsAnimType );
					break;

				case MetaTutoType.OpenPopup:
					if( bParamValid )
					{
						// Only two popup names are acted on. Any other valid name does nothing
						// here, but tracking still runs below.
						switch( sParam )
						{
							// The connect popup is queued only when the player is not already
							// linked, and only launch states may show it.
							case "FacebookConnect":
								if(!IsLoggedInWithFacebook())
								{
									PopupManager.ShowConditions showConditions = new PopupManager.ShowConditions( GameState.StateMask.Launch );
									m_popupManager.AddPopupToQueue( GameEnums.MenuPrefab.FacebookConnect, currentStep, showConditions );
								}
								break;

							// When the feature is enabled, the popup is queued for every state.
							// Otherwise the step's conditions are validated at once and saved,
							// because no popup will do it.
							case "LeaderboardUnlock":
								if( HasLeaderBoardFeatureEnabled() )
								{
									PopupManager.ShowConditions showConditions = new PopupManager.ShowConditions( GameState.StateMask.AllStates );
									m_popupManager.AddPopupToQueue( GameEnums.MenuPrefab.LeaderboardUnlock, currentStep, showConditions );
								}
								else
								{
									m_tutoManager.ValidMetaTutoConditions( currentStep );
									Save( GameSave.Context.HasLeaderBoardFeatureEnabled );
								}
							break;
						}

						currentStep.CheckTracking( sTrackingExtraName );
					}
					else
					{
						TestMetaTutoStep( MetaTutoStep.Context.OpenPopupFailed, true, curtainsAnimType );
						eNextState = GameState.StateType.Count;
					}
					break;

				case MetaTutoType.Flag:
					// The next step is tested before tracking runs. A FirstSteps flag also sends
					// the tutorial-basics tracking event.
					TestMetaTutoStep( MetaTutoStep.Context.Flag, true, curtainsAnimType );

					currentStep.CheckTracking( sTrackingExtraName );

					TutoManager.FlagType eFlagType = lwParseTools.ParseEnumSafe<TutoManager.FlagType>(sParam);
					if( eFlagType == TutoManager.FlagType.FirstSteps )
					{
						m_trackingManager.EventTutorialBasics();
					}

					// Ends the coroutine before the callback, so a Flag step never changes state
					// itself.
					yield break;

				case MetaTutoType.WaitState:
					// The end of the treasure hunt tutorial keeps the current state. The
					// curtains-and-launch context goes to LAUNCH, and every other context goes to
					// MAIN_MENU.
					if( eContext == MetaTutoStep.Context.EndTreasureHuntTuto )
					{
						eNextState = GameState.StateType.Count;
					}
					else
					{
						eNextState = eContext == MetaTutoStep.Context.WaitCurtainsAndLaunchMenu ?
							GameState.StateType.LAUNCH :
							GameState.StateType.MAIN_MENU ;
					}

					break;

				case MetaTutoType.StartTreasureHuntTimer:
					// Zero means the unlock timer has not been started, so repeated steps never
					// restart it. For example, param "3600" sets the unlock time to the current
					// epoch time plus 3600.
					if( m_gameSave.m_nTreasureHuntUnlockTime == 0 )
					{
						uint nTimer = lwParseTools.ParseUIntSafe( sParam );

						m_gameSave.m_nTreasureHuntUnlockTime = lwTools.GetTimeSinceUnixEpoch() + nTimer;

						Save( GameSave.Context.TreasureHuntUnlockTime );
					}
					break;
			}
		}

		// The callback receives the target state as modified by the case above.
		if( onApplyMetaTutoStepCbk != null )
		{
			onApplyMetaTutoStepCbk( currentStep, eNextState, curtainsAnimType );
		}
	}

	public int GetPopupCount()
	{
		// Returns zero when there is no context or no current menu.
		if( m_gameContext != null && m_gameContext.currentMenu != null )
			return m_gameContext.currentMenu.nPopupCount;

		return 0;
	}

	/// <summary>
	/// Either bar may not exist yet, so each one is updated independently.
	/// </summary>
	public void SetHeaderFooterInteractable( bool bInteractable )
	{
		if( m_footMenu != null )
			m_footMenu.SetInteractable( bInteractable );

		if( m_headMenu != null )
			m_headMenu.SetInteractable( bInteractable );
	}

	//------------------------------------------------
	// MonoBehaviour overrides
	//------------------------------------------------
	private void Awake()
	{
		// Replaces the default ratio with the real screen's width divided by height.
		m_fScreenRatio = (float)Screen.width/(float)Screen.height;
		
		lwAssetHolder.bAssetBundleUseExtension = true;
		// Only one touch is processed at a time across the whole game.
		Input.multiTouchEnabled = false;

		// Registered in Awake, so errors raised during Init are already captured into
		// m_sLastDebugLog.
		Application.logMessageReceived += onLogMessage;

		SearchInstance();

		// Constructed here but initialised later in Init.
		m_adsManager = new AdsManager();
	}

	protected override void Update()
	{
		// The base update runs even before init is done; everything after the guard needs the
		// managers built by Init.
		base.Update();

		if( m_bInitDone == false )
			return;

		// Flushes at most one deferred save per frame, however many Save calls preceded it.
		if( m_bNeedSave && m_gameSave != null )
		{
			m_gameSave.InternalSave();
			m_bNeedSave = false;
		}

		// try to update player state when it's back from home 
		if( m_dailyRewardManager != null
			&& m_dailyRewardManager.IsNewDailyRewardAvailable() )
		{
			// Sends a login request on each frame in which a new daily reward is reported
			// available.
			m_networkManager.UserLogin();
		}

		// On Android, Unity reports the back button as the Escape key, so this handles both.
		if( Input.GetKeyDown( KeyCode.Escape ) )
		{
			OnBackButton();
		}
	}

	/// <summary>
	/// At most one action runs per back press, checked in this priority order: tooltip, popup, quit
	/// confirmation, return to home.
	/// </summary>
	private void OnBackButton()
	{
		// Close tooltip priority
		if( HasTooltip() && m_tutoManager != null && m_tutoManager.IsAllMetaTutoFinished() )
		{
			// Tooltips are closed by back only after every meta tutorial is finished, so tutorial
			// tooltips cannot be dismissed this way.
			GetCurrentTooltip().ForceClose();
		}
		else if( GetPopupCount() > 0 && m_gameState != null && m_gameState.currentState != GameState.StateType.CORELOOP )
		{
			// Remove current popup
			GameMenu currentMenu = m_gameContext.currentMenu;
			// Outside the core loop, the current menu handles back itself while it shows popups.
			if( currentMenu != null )
				currentMenu.OnBackButton();
		}
		else if( m_gameContext != null && m_gameContext.currentMenu != null && m_gameContext.currentMenu is LaunchMenu
			&& m_tutoManager != null && !m_tutoManager.bIsLaunchTutoNameSet )
		{
			// If in menu Launch, open popup quit game
			m_gameContext.currentMenu.OpenPopup<GenericConfirmPopup>( GameEnums.MenuPrefab.GenericConfirmPopup, delegate(GenericConfirmPopup menu)
			{
				// Confirming quits the application; closing the popup any other way just returns
				// to the launch menu.
				menu.Init();
				menu.SetTitle( langManager.GetString(GameParams.localizationKeys.popupConfirmQuitMessage) );
				
				menu.buttonYes.onClick.AddListener( delegate()
				{
					Application.Quit();
				} );

			}, "Popup" );
		}
		else if( m_gameContext.currentMenu != null && !(m_gameContext.currentMenu is CoreloopMenu)
			&& m_tutoManager != null && m_tutoManager.IsMetaTutorialFinished() && !m_tutoManager.bIsInTreasureHuntTuto
			&& m_footMenu != null )
		{
			// If in shop or collection, back to launch menu
			m_footMenu.togHome.isOn = true;
		}
	}

	/// <summary>
	/// Tears down only when this object is the registered singleton, so destroying a duplicate
	/// leaves the live instance and its managers intact.
	/// </summary>
	private void OnDestroy()
	{
		if( lwSingletonMonoBehaviour<GameSingleton>.IsInstanceEqualTo( this ) )
		{
			m_langManager = null;

			// Persistent Unity objects created in Init are destroyed explicitly, since
			// DontDestroyOnLoad keeps them past scene changes.
			if( m_eventSystem != null )
			{
				GameObject.Destroy( m_eventSystem.gameObject );
				m_eventSystem = null;
			}

			if( m_errorManager != null )
			{
				GameObject.Destroy( m_errorManager.gameObject );
				m_errorManager = null;
			}

			// Managers that expose Destroy are released through it before their fields are nulled.
			if( m_leaderboardManager != null )
			{
				m_leaderboardManager.Destroy();
				m_leaderboardManager = null;
			}

			if( m_skillRankManager != null )
			{
				m_skillRankManager.Destroy();
				m_skillRankManager = null;
			}

			if( m_shopManager != null )
			{
				m_shopManager.Destroy();
				m_shopManager = null;
			}

			if( m_paymentManager != null )
			{
				m_paymentManager.Destroy();
				m_paymentManager = null;
			}

			// Callbacks into this object are removed before the references are dropped, so those
			// managers stop calling back into a destroyed instance.
			if( m_objectiveManager != null )
			{
				m_objectiveManager.RemoveCallback( OnObjectiveCompleted );
				m_objectiveManager = null;
			}

			if( m_gameInventory != null )
			{
				m_gameInventory.RemoveCallback( OnInventoryItemValueChanged );
				m_gameInventory = null;
			}

			if( m_networkManager != null )
			{
				m_networkManager.RemoveResultCallback( OnNetworkEvent );
				m_networkManager = null;
			}

			if( m_onlineEventManager != null )
			{
				m_onlineEventManager.RemoveCallback( OnOnlineEvent );
				m_onlineEventManager = null;
			}

			// The remaining managers are only dereferenced.
			m_timers = null;
			m_gameSave = null;
			m_gameState = null;
			m_gameContext = null;

			m_gameEquipment = null;
			m_cardManager = null;
			m_shopItemManager = null;
			
			m_networkStatus = null;

			m_socialManager = null;
			m_trackingManager = null;
			m_offlineActionManager = null;
			m_soundManager = null;
			m_tutoManager = null;
			m_notifManager = null;
			m_curtains = null;

			m_poolManager = null;
			m_fxManagerView = null;
			
			m_objectiveNotifier = null;
			m_abTestGroups = null;
			m_gameStats = null;
			m_difficultyAdapter = null;
			
			m_shuffleManager = null;
			m_difficultyRangeManager = null;
			m_chestRewardManager = null;
			m_chestSlotManager = null;
			m_shuffleRuleManager = null;

			m_unlockManager = null;
			m_xpManager = null;
			m_popupManager = null;

			m_constantColorPalette = null;
			m_canvasNeuronBkg = null;
			m_brainNetwork = null;

			if( m_treasureHuntController != null )
			{
				m_treasureHuntController.Destroy();
				m_treasureHuntController = null;
			}

			m_dailyRewardManager = null;
			
			// Both cheat callbacks registered elsewhere are removed before dropping the reference.
			if( m_cheatCodes != null )
			{
				m_cheatCodes.RemoveCheatCodeCbk( OnCheatCode );
				m_cheatCodes.RemoveSpecialCheatCodeCbk( OnSpecialCheatCode );
				m_cheatCodes = null;
			}

			// Releases the singleton slot last, after every teardown above.
			FreeInstance();
		}
	}
	
	protected override void Start()
	{
		base.Start();

		// Count as the initial state selects the minimal setup, which creates no GameState, menus
		// or network.
		if( InitialStateName == GameState.StateType.Count )
		{
			StartCoroutine( InitMinimum() );
		}
		else
		{
			// Skips Init if it has already completed.
			if( m_bInitDone == false )
				StartCoroutine( Init() );
		}
	}

	/// <summary>
	/// Builds only the data side: params, inventory, equipment, objectives, save, currency and
	/// language. There are no cameras, menus, network or GameState.
	/// </summary>
	private IEnumerator InitMinimum()
	{
		lwAssetHolder.Init( false );

		// Params are loaded first because SetupFromParams on inventory and equipment reads them.
		yield return LoadGameParams( true );

		// Init inventory
		m_gameInventory = new GameInventory();
		m_gameInventory.SetupFromParams();

		// Init equipment
		m_gameEquipment = new GameEquipment();
		m_gameEquipment.SetupFromParams();

		// Init objectives
		m_objectiveManager = new ObjectiveManager();
		yield return LoadDataManager( m_objectiveManager, true );
		m_objectiveManager.AddCallback( OnObjectiveCompleted );

		// Setup game save
		m_gameSave = new GameSave( this );

		m_currencyManager = gameObject.AddComponent<CurrencyManager>();
		// The null network manager means currency is set up for offline use only.
		m_currencyManager.Setup( m_gameInventory, null );
		
		// Locale
		m_langManager = lwSingleton<lwLanguageManager>.instance;
		AddTextFilesIntoLanguageManager();
		// The saved language is applied after the text files are registered.
		m_langManager.SetLanguage( m_gameSave.m_nLanguage );
	}

	private void AddTextFilesIntoLanguageManager()
	{
		// For each known language, a text file named Texts_ plus its culture is added only if such
		// an asset exists. For example, a culture of "fr-FR" looks up "Texts_fr-FR".
		for( int i = 0; i < m_langManager.nLanguageCount; ++i )
		{
			string sLanguageCulture = m_langManager[i].m_sLanguageCulture;
			string sLanguageTextFileName = string.Format( "Texts_{0}", sLanguageCulture );
			if( lwAssetHolder.IsArrayAssetExist( sLanguageTextFileName ) )
			{
				m_langManager.AddTextFile( sLanguageCulture, sLanguageTextFileName );
			}
		}
	}

	/// <summary>
	/// Builds every subsystem in dependency order, yielding between heavy steps. It loads and
	/// patches the save, waits for tutorial data and, on a first game, for the first server update,
	/// then starts GameState and sets m_bInitDone.
	/// </summary>
	private IEnumerator Init()
	{		
		// Keeps the device screen from dimming while the game runs.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		//to give priority to the loading stuff
		lwAssetHolder.Init( true );

		StartSample( WatchTimers.Context.GameInit );

		//--------------------------------------
		// create camera
		m_mainCamera = Instantiate( lwAssetHolder.GetArrayAssetElement<Camera>( "Camera", 0 ) );
		// The camera must survive scene changes, like the other Init objects marked
		// DontDestroyOnLoad.
		DontDestroyOnLoad( m_mainCamera );
		// The camera is pushed 1000 units back along Z.
		m_mainCamera.transform.position = Vector3.back * 1000.0f;
			
		//--------------------------------------
		// Locale

		m_langManager = lwSingleton<lwLanguageManager>.instance;
		AddTextFilesIntoLanguageManager();
		// Uses the default language until the save is loaded and the saved language is applied
		// further down.
		m_langManager.SetDefaultLanguage();

		//--------------------------------------
		// add event system
		
		m_eventSystem = Instantiate( lwAssetHolder.GetArrayAssetElement<EventSystem>( "EventSystem", 0 ) );
		// The event system persists across scenes. SetEventSystemEnabled and GoBackToMainMenu
		// toggle its enabled flag.
		DontDestroyOnLoad( m_eventSystem.gameObject );
		
		GameObject goCurtains = Instantiate( lwAssetHolder.GetArrayAssetElement<GameObject>( "Transitions", 0 ) );
		DontDestroyOnLoad( goCurtains );
		// The curtains component is taken from the instantiated transitions prefab and drives
		// every curtained state change.
		m_curtains = goCurtains.GetComponent<CurtainsTransition>();

		//--------------------------------------
		// create pool
		m_poolManager = Instantiate( lwAssetHolder.GetArrayAssetElement<PoolManager>( "PoolManager", 0 ) );
		DontDestroyOnLoad( m_poolManager );

		// FX Manager
		GameObject goFxManager = new GameObject( "FX Manager" );
		// A plain game object is created at runtime to host the FX manager view.
		m_fxManagerView = goFxManager.AddComponent<FxManagerView>();

		// Params
		yield return LoadGameParams( true );
		
		// Init AB test groups
		m_abTestGroups = new ABTestGroups();
		// AB groups are loaded after params and before the save. Their player groups feed the
		// asset variant names and the tutorial read.
		m_abTestGroups.Load();
	
		//--------------------------------------
		// Init manager

		// create inventory, equipement and managers
		// Init inventory
		m_gameInventory = new GameInventory();
		m_gameInventory.SetupFromParams();

		// Init equipment
		m_gameEquipment = new GameEquipment();
		m_gameEquipment.SetupFromParams();

		// Load tier assets
		TierAsset[] tierAssets = null;
		// Tier assets load before CardManager because its constructor takes them.
		yield return LoadTierAssets( delegate( TierAsset[] value ) { tierAssets = value; } );

		// Init card manager
		m_cardManager = new CardManager( tierAssets );
		
		// Init difficulty range manager
		m_difficultyRangeManager = new DifficultyRangeManager();
		// Each level design manager is created, then filled from its design document before the
		// next one starts.
		yield return LoadDataManager( m_difficultyRangeManager, true );
		
		// Init shuffle manager
		m_shuffleManager = new ShuffleManager();

		// Init shuffle rule manager
		m_shuffleRuleManager = new ShuffleRuleManager();
		yield return LoadDataManager( m_shuffleRuleManager, true );

		// Init chest reward manager
		m_chestRewardManager = new ChestRewardManager();
		yield return LoadDataManager( m_chestRewardManager, true );
		
		// Init skill manager
		m_skillRankManager = new SkillRankManager();
		yield return LoadDataManager( m_skillRankManager, true );

		// Init unlock manager
		m_unlockManager = new UnlockManager();
		yield return LoadDataManager( m_unlockManager, true );

		// Init chest slot manager
		m_chestSlotManager = new ChestSlotManager();
		// Created without a design document load; the yield spreads work across frames.
		yield return null;

		// Init objectives
		m_objectiveManager = new ObjectiveManager();
		yield return LoadDataManager( m_objectiveManager, true );
		// Quest completions feed back into objectives through OnObjectiveCompleted.
		m_objectiveManager.AddCallback( OnObjectiveCompleted );

		// Error manager prefab persisted like the camera and event system.
		m_errorManager = Instantiate( lwAssetHolder.GetArrayAssetElement<ErrorManager>( "ErrorManager", 0 ) );
		DontDestroyOnLoad( m_errorManager.gameObject );

		yield return null;

		// Tuto
		m_tutoManager = gameObject.AddComponent<TutoManager>();
		// TutoManager and CurrencyManager are components on this object, so they share its
		// lifetime.
		yield return null;

		m_currencyManager = gameObject.AddComponent<CurrencyManager>();
		yield return null;

		// offline & online actions
		m_offlineActionManager = new OfflineActionManager();
		m_onlineEventManager = gameObject.AddComponent<OnlineEventManager>();
		// Every online event triggers a deferred save through OnOnlineEvent.
		m_onlineEventManager.AddCallback( OnOnlineEvent );

		// Setup game save
		m_gameSave = new GameSave( this );

		// These managers exist before the save is loaded, although some of their data is loaded
		// only later.
		m_difficultyAdapter = new DifficultyAdapter();

		m_xpManager = new XpManager();

		m_popupManager = new PopupManager();
		
		m_shopManager = new ShopManager();

		// Two empty frames follow before reading the save.
		yield return null;
				
		yield return null;

		//--------------------------------------
		// read personal save
		try { m_gameSave.Load(); }
		catch( Exception e )
		{
			// A failing load is logged and the save is still flagged as loaded, so start-up
			// continues with whatever the save holds.
			Debug.LogError( "Load exception! " + e );
			// Without this flag set, the rest of start-up would treat the save as still unloaded.
			m_gameSave.m_bLoaded = true;
		}

		// Each cold start counts as one session; OnApplicationPause adds the others on resume.
		m_gameSave.m_playerStatsData.AddSession();
		// Fix for old save
		m_unlockManager.CheckUnlocks();

		// Force a debug AB test group
		if( !string.IsNullOrEmpty( m_sDebugABTestGroup ) )
		{
			// A debug group replaces every server-assigned group before the asset variant names
			// are taken from the list.
			m_abTestGroups.ResetPlayerGroups();
			m_abTestGroups.SetPlayerInGroup( m_sDebugABTestGroup );
		}

		// Init AH asset names
		lwAssetHolder.sAssetVariantNames = m_abTestGroups.sPlayerGroupList;

		// Only a first game waits for the server's asset bundle and AB test group updates before
		// showing the first state.
		m_bWaitForFirstServerUpdate = m_gameSave.m_bGameFirst;

		//--------------------------------------
		// Launch Server communication
		m_networkManager = gameObject.AddComponent<NetworkManager>();
	
		//--------------------------------------
		m_skillRankManager.Setup();
		// Currency is set up again, now with the network manager created just above.
		m_currencyManager.Setup( m_gameInventory, m_networkManager );
		
		m_xpManager.Init( m_gameInventory );
		// XP gets the inventory first, then its design data.
		yield return LoadDataManager( m_xpManager, true );
		yield return LoadDataManager( m_difficultyAdapter, true );		
		yield return null;
		
		//--------------------------------------
		// default scores
		m_gameStats = new GameStats();
		
		// Init card notifications
		m_gameInventory.AddCallback( OnInventoryItemValueChanged );


		//--------------------------------------
		// languages
		m_langManager.SetLanguage( m_gameSave.m_nLanguage );

		// Texts are reloaded after the saved language has been selected.
		yield return ReloadTexts( true );
		
		//--------------------------------------
		// Adjust camera
		SelreniaTools.AdjustCanvasCameraFromScreenRatio( null, m_mainCamera );

		// The depth places the main camera above the background-neurons canvas created below.
		m_mainCamera.depth = 1; // To always render above background neurons

		// Fx manager camera
		m_fxCamera = m_mainCamera.transform.GetChild( 0 ).GetComponent<Camera>();
		// The FX camera is the main camera's first child and is adjusted the same way.
		SelreniaTools.AdjustCanvasCameraFromScreenRatio( null, m_fxCamera );

		//--------------------------------------
		m_gameContext = new GameContext();
	
		GameObject goSounds = new GameObject( "SoundManager" );
		m_soundManager = goSounds.AddComponent<SoundManager>();
		// Any sound initialisation exception is swallowed, and the saved volumes are then not
		// applied.
		try
		{
			m_soundManager.Init();
			m_soundManager.SetVolumeSFX( m_gameSave.m_fVolSfx );
			m_soundManager.SetVolumeAMB( m_gameSave.m_fVolMusic );
		}
		catch( Exception )
		{
		}
		
		//--------------------------------------
		// Network status
		m_networkStatus = gameObject.AddComponent<NetworkStatus>();
		// Network status watches the network manager created above.
		m_networkStatus.Init( m_networkManager );

		//--------------------------------------
		m_treasureHuntController = new TreasureHuntController();

		//--------------------------------------
		m_socialManager = gameObject.AddComponent<SocialManager>();
		m_socialManager.Init();

		//--------------------------------------
		m_leaderboardManager = new LeaderboardManager();
		m_leaderboardManager.Init();
		yield return LoadDataManager( m_leaderboardManager, true );

		//--------------------------------------
		m_gridCollectionManager = gameObject.AddComponent<GridCollectionManager>();

		//--------------------------------------
		// Payment / Tracking
		m_paymentManager = new PaymentManager();
		// Payment and tracking must exist before the shop, whose Init takes both.
		m_paymentManager.Create();

		m_trackingManager = gameObject.AddComponent<TrackingManager>();
		// Funnel events carry numeric step ids with readable names; these mark the start of
		// loading.
		m_trackingManager.EventFunnel( 200100, "app_loads" );
		m_trackingManager.EventPlayStart();
		m_trackingManager.EventSystem();

		m_shopManager.Init( m_networkManager, m_paymentManager, m_trackingManager );
		// The shop list is captured before the design file loads and is merged back afterwards
		// when it is non-empty.
		string sShopList = m_shopManager.GetShopList();
		yield return LoadDataManager( m_shopManager, true );
		if( !string.IsNullOrEmpty( sShopList ) )
		{
			m_shopManager.DeserializeAndCompleteShopList( sShopList, false );
		}

		//--------------------------------------
		m_shopItemManager = new ShopItemManager();

		//--------------------------------------
		m_dailyRewardManager = new DailyRewardManager();

		// The tutorial XML is read with the player's AB groups. Its callback records the default
		// tutorial version on a first login and sets m_bInitTutoDone, which the waits below depend
		// on.
		yield return m_tutoManager.ReadTutoXml( false
				, delegate( string sVersion )
				{
					LogBundle( "Init m_tutoManager with version " + sVersion);
					// First login, init the save tuto version with the default one
					if( string.IsNullOrEmpty( m_gameSave.m_sTutoVersion ) )
						m_gameSave.m_sTutoVersion = sVersion;
					// Else after the first login versions match

					m_bInitTutoDone = true;
				 }, true, m_abTestGroups.sPlayerGroupList );

		// Login starts here, and its results reach OnNetworkEvent, which drives the login retries
		// and the first-server wait.
		m_networkManager.UserLogin();
		m_networkManager.AddResultCallback( OnNetworkEvent );
		
		//--------------------------------------
		// random generator initialisation
		lwRndHandler.Init();

		// Disable effect timer
		lwEffectMgr.SetUseOfRealTime( false );

		//--------------------------------------
		// Popup manager
		m_popupManager.Init( this );

		//--------------------------------------
		// Notifs
		m_notifManager = new NotifManager();
		// Notifications are enabled according to the saved setting.
		m_notifManager.Init( m_gameSave.m_bNotifications );

		//--------------------------------------
		// Ads
		m_adsManager.Init();

		//--------------------------------------
		// Menus
		//--------------------------------------
		
		// Create Head menu
		GameObject goHeadMenu = Instantiate( lwAssetHolder.GetArrayAssetElement<GameObject>( "Menus", 15 ) );
		// Head, foot and neuron-background prefabs are taken by fixed index from the Menus asset
		// array.
		m_headMenu = goHeadMenu.GetComponent<HeadMenu>();
		
		yield return null;
		
		// Create Foot menu
		GameObject goFootMenu = Instantiate( lwAssetHolder.GetArrayAssetElement<GameObject>( "Menus", 20 ) );
		m_footMenu = goFootMenu.GetComponent<FootMenu>();
				
		yield return null;
		
		//--------------------------------------

		ReloadColorPaleete();

		GameObject goCanvasNeuron = Instantiate( lwAssetHolder.GetArrayAssetElement<GameObject>( "Menus", 40 ) );
		
		m_canvasNeuronBkg = goCanvasNeuron.GetComponent<Canvas>();
		// The neuron background canvas renders through the main camera, which draws above it
		// because of its depth.
		m_canvasNeuronBkg.worldCamera = m_mainCamera;
		m_brainNetwork = goCanvasNeuron.GetComponentInChildren<BrainNetworkView>();

		// A debug AB group forces an AB group refresh now, which also releases the
		// ABTestGroupUpdated half of the first-server wait.
		if( !string.IsNullOrEmpty( m_sDebugABTestGroup ) )
		{
			UpdateABTestGroups();
		}


		StopSample( WatchTimers.Context.GameInit );

		// Second funnel step, sent once every subsystem has been created.
		m_trackingManager.EventFunnel( 200200, "app_loaded_successfully" );
		m_trackingManager.EventAppLoaded();

		// A value of -1 tells Unity to use the platform's default frame rate.
		Application.targetFrameRate = -1;

		// The fixed physics step is set to one second.
		Time.fixedDeltaTime = 1.0f;

		// Wait for end of the tuto xml loading
		if( m_tutoManager.bTutoOn )
			while( !m_bInitTutoDone )
				yield return null;

		// The first-server wait ends only when both the asset bundle and AB group updates report
		// through StopWaitingForFirstServerUpdate, or when login fails for good.
		if( m_bWaitForFirstServerUpdate )
		{
			while( m_bWaitForFirstServerUpdate )
				yield return null;
		}

		// GameState is added last, after every manager it may use exists, and is given frames
		// until it reports ready.
		m_gameState = gameObject.AddComponent<GameState>();
		while(m_gameState.bIsInit == false)
			yield return null;
		
		// End of the init, goto launch menu
		m_gameState.LaunchFirstState( InitialStateName );

		// From this point Update flushes saves and handles the back button, and OnApplicationPause
		// tracks sessions.
		m_bInitDone = true;
	}

	/// <summary>
	/// Reasons for releasing part or all of the first-server wait.
	/// </summary>
	private enum StopWaitingContext
	{
		/// <summary>
		/// A login that fails for good releases both halves at once, so start-up cannot hang
		/// without the server.
		/// </summary>
		LoginError,
		DontUseAssetBundle,
		BadAssetBundleURL,
		AssetBundleUpdated,
		ABTestGroupUpdated,
	}

	/// <summary>
	/// Sets the flag or flags that match the reason, then ends the wait only when both are set. For
	/// example, AssetBundleUpdated alone keeps waiting until ABTestGroupUpdated or LoginError also
	/// arrives.
	/// </summary>
	private void StopWaitingForFirstServerUpdate( StopWaitingContext eContext )
	{
		switch( eContext )
		{
			case StopWaitingContext.LoginError:
				m_bAssetBundleUpdated = true;
				m_bABTestGroupsUpdated = true;
				break;

			case StopWaitingContext.DontUseAssetBundle:
			case StopWaitingContext.BadAssetBundleURL:
			case StopWaitingContext.AssetBundleUpdated:
				m_bAssetBundleUpdated = true;
				break;

			case StopWaitingContext.ABTestGroupUpdated:
				m_bABTestGroupsUpdated = true;
				break;
		}

		if( m_bAssetBundleUpdated && m_bABTestGroupsUpdated )
			m_bWaitForFirstServerUpdate = false;
	}

	private IEnumerator LoadTierAssets( Action<TierAsset[]> onTierAssetLoadedCbk )
	{
		// The array is sized from the Tiers asset count, and each element is filled in order.
		int nTierCount = lwAssetHolder.GetAssetArrayCount( "Tiers", false );
		TierAsset[] tierAssets = new TierAsset[ nTierCount ];

		TierAsset tierAsset;
		for( int nTier = 0; nTier < nTierCount; ++ nTier )
		{
			// Reset before each load, so a tier that fails to load leaves a null slot instead of
			// the previous tier.
			tierAsset = null;
			yield return lwAssetHolder.GetArrayAssetElement<TierAsset>( "Tiers", nTier
				, delegate ( TierAsset value ) { tierAsset = value; }, true, false );

			tierAssets[ nTier ] = tierAsset;
		}

		// Hands the finished array to the callback, since a coroutine cannot return a value.
		if( onTierAssetLoadedCbk != null )
			onTierAssetLoadedCbk( tierAssets );
	}

	private IEnumerator LoadGameParams( bool bJustCache = false, string[] sGroupList = null )
	{
		string sXml = String.Empty;

		// Reads the GameParams document from the LevelDesign array and waits until the text
		// arrives.
		yield return StartCoroutine( SelreniaTools.LoadText( "LevelDesign", (int)GameEnums.LevelDesignDocument.GameParams, delegate( string value ) { sXml = value; }, bJustCache) );
		
		// The optional group list is passed to the params reader along with the XML.
		GameParams.ReadString( sXml, sGroupList );
	}

	/// <summary>
	/// Each manager names its own design document. The text is loaded, then given to
	/// LoadDefinitions.
	/// </summary>
	private IEnumerator LoadDataManager( ILoadLevelDesignFile manager, bool bJustCache = false )
	{
		string sData = String.Empty;

		// Load from Documents directory
		yield return SelreniaTools.LoadText( "LevelDesign", (int)manager.eDesignDocument, delegate( string value ) { sData = value; }, bJustCache);

		manager.LoadDefinitions( sData );
	}

	public void ReloadColorPaleete()
	{
		// The palette index comes from the save's colour profile, so this needs the save to be
		// loaded.
		m_constantColorPalette = lwAssetHolder.GetArrayAssetElement<ConstantColorPalette>( "ConstantColorPalette", m_gameSave.m_nColorProfile );
	}

	private IEnumerator ReloadTexts(bool bJustCache = false) 
	{
		// The bJustCache argument is not used here; texts are reloaded and one frame is yielded.
		m_langManager.ReloadTexts();
		yield return null;
	}
	
	void OnApplicationPause( bool bPaused )
	{
		// Pause events that arrive before Init finishes are ignored, because the managers may not
		// exist yet.
		if( m_bInitDone == false )
			return;
		
		if( bPaused )
		{
			m_trackingManager.EventPlayEnd( true );

			// Local notifications are scheduled only when the player enabled them.
			if( m_gameSave.m_bNotifications )
				m_notifManager.Setup();
		}
		else
		{
			// Each resume counts as a new session, and the notifications scheduled at pause are
			// cancelled.
			m_gameSave.m_playerStatsData.AddSession();
			m_trackingManager.IncreaseSessionCount();
			m_trackingManager.EventPlayStart();

			m_notifManager.CancelAll();

			// Online events are fetched again after returning.
			m_networkManager.UserGetEvents();

			// The asset bundle update is only flagged here; it runs on the next ChangeState.
			m_gameContext.bNeedToUpdateAssetBundle = true;
		}
	}

	private void onLogMessage( string sMessage, string sStackTrace, LogType eLogType )
	{
		// Only error, assert and exception messages are kept; other log types pass through
		// untouched.
		switch( eLogType )
		{
			case LogType.Error:
			case LogType.Assert:
			case LogType.Exception:
				m_sLastDebugLog = sMessage + "|" + sStackTrace + "|" + eLogType;
				// The log is sent to the server only once logged in. Earlier errors stay only in
				// m_sLastDebugLog.
				if( m_networkManager != null && m_networkManager.bLoggedIn )
				{
					m_networkManager.DebugAddLog( sMessage, sStackTrace, eLogType );
				}

				break;
		}
	}


	//----------------------------------------
	// Public function
	//----------------------------------------

	public void SetCurrentMenu( GameMenu menu )
	{
		// Replaces the current menu without checking the previous one.
		m_gameContext.currentMenu = menu;
	}

	public void RemoveMenu( GameMenu menu )
	{
		// Clears the current menu only when it is the same menu, so a late removal of an older
		// menu cannot wipe a newer current one.
		if( m_gameContext != null
			&& menu == m_gameContext.currentMenu )
		{
			m_gameContext.currentMenu = null;
		}
	}

	/// <summary>
	/// Stores the level type, then switches to the core loop state through ChangeState.
	/// </summary>
	public void EnterCoreloop( GameContext.GameLevelType 	gameLevel = GameContext.GameLevelType.Count )
	{
		m_gameContext.eGameLevelType = gameLevel;
		ChangeState( GameState.StateType.CORELOOP );
	}

	public void ChangeState( GameState.StateType state )
	{
		// A pending asset bundle update, flagged by a resume, starts here in the background, and
		// the flag is cleared so it runs only once.
		if( m_gameContext.bNeedToUpdateAssetBundle )
		{
			UpdateAssetBundles();
			m_gameContext.bNeedToUpdateAssetBundle = false;
		}

		m_gameState.ChangeState( state );
	}
	
	/// <summary>
	/// Popups are reset before the state change so their closing animations do not play.
	/// </summary>
	public void GoBackToMainMenu( float fDelay = 0.0f )
	{
		// Remove popups before changing state to remove animations
		m_popupManager.Reset();

		// Clears the current level and stops all ambient sounds before leaving.
		m_gameContext.SetCurrentLevelModel( null, null );
		m_soundManager.StopAmbAll();

		// Forces the event system back on, discarding any unbalanced disable calls made by the
		// screen being left.
		m_nEventSystemDisableCounter = 0;
		m_eventSystem.enabled = true;
		// A positive delay postpones the state change through a coroutine; zero changes state at
		// once.
		if( fDelay > 0.0f )
			StartCoroutine( SelreniaTools.Delay( fDelay, delegate () { ChangeState( GameState.StateType.MAIN_MENU ); } ) );
		else
			ChangeState( GameState.StateType.MAIN_MENU );
	}

	public bool CheckShowNewVersionPopup()
	{
		// The popup is only scheduled here, and the flag is returned so callers know one is
		// coming.
		if( m_gameContext.mustShowNewVersion )
		{
			StartCoroutine( ShowNewVersionPopupRoutine() );
		}

		return m_gameContext.mustShowNewVersion;
	}

	public IEnumerator ShowNewVersionPopupRoutine()
	{
		Canvas canvas = null;
		// Polls once per frame until any canvas exists, since the popup cannot be shown without
		// one.
		while( canvas == null )
		{
			canvas = FindObjectOfType<Canvas>();
			yield return null;
		}

		GameMenu menu = m_gameContext.currentMenu;
		if( menu != null )
		{
			// Opens menu index 6 of the Menus array as an overlay on the current menu, if there is
			// one.
			yield return menu.OpenPopupRoutine<NewVersionMenu>( "Menus", 6, delegate( NewVersionMenu newMenu ) 
			{
				newMenu.Init( false );
			}, "Overlay" );
		}
	}
	
	public bool HasItems( GameInventory.GameItem[] gameItems )
	{
		return m_gameInventory.HasItems( gameItems );
	}

	public void OpenNotEnoughMenu( GameInventory.ItemType eType, int nSubType, ShopManager.ShopInfo itemInfo, string sAdditionalData = "" )
	{
		GameMenu currentMenu = context.currentMenu;
		// Without a current menu nothing is shown.
		if( currentMenu != null )
		{
			currentMenu.OpenPopup<NotEnoughMenu>( GameEnums.MenuPrefab.NotEnough, delegate( NotEnoughMenu notEnoughMenu )
			{
				notEnoughMenu.Init( eType, nSubType, itemInfo, sAdditionalData );
			}, "Popup" );
		}
	}

	public void OpenGemsShop()
	{
		// Gem and coin shortcuts open the shop on their pack sections.
		OpenShop( ShopManager.ContextType.RealPacks );
	}

	public void OpenCoinsShop()
	{
		OpenShop( ShopManager.ContextType.SoftPacks );
	}


	public void OpenShuffleShop()
	{
		// Opens nothing until shuffle is unlocked; when unlocked, it always opens as a popup.
		bool bUnlocked = tutoManager.bShuffleUnlocked;

		if( bUnlocked )
			OpenShop( ShopManager.ContextType.Shuffle, true );
	}

	public void OpenTicketShop()
	{
 		OpenShop( ShopManager.ContextType.MultiplayerTicket );
	}

	private void OpenShop( ShopManager.ContextType context, bool bForceAsPopup = false)
	{
		// Outside the core loop, and unless a popup is forced, the foot menu switches to the shop
		// tab, which then scrolls to the context.
		if( bForceAsPopup == false
			&& state.IsCurrentStateInMask( GameState.StateMask.Coreloop ) == false )
		{
			footMenu.togShop.isOn = true;
			m_shopMenu.ScrollTo( context );
		}
		else
		{
			// The shuffle context uses its own popup prefab; every other context uses the generic
			// shop popup.
			GameEnums.MenuPrefab eMenuPrefab = GameEnums.MenuPrefab.ShopPopup;
			switch( context )
			{
				case ShopManager.ContextType.Shuffle:
					eMenuPrefab = GameEnums.MenuPrefab.ShopPopupShuffle;
					break;
			}

			// Needs a current menu, since the popup opens on it.
			m_gameContext.currentMenu.OpenPopup<ShopPopupMenu>( eMenuPrefab, delegate( ShopPopupMenu popupMenu )
			{
				popupMenu.Init( context );
			}, "Popup" );
		}
	}
	
	public void ShowLoading( float fDelay = 0.0f, float fDuration = 0.0f, string sDebug = "" )
	{
		// Calls nest: three ShowLoading calls need three HideLoading calls before the overlay
		// closes.
		m_nLoadingCounter++;

		// Only the first call opens the overlay, and only when none is already open.
		if( m_nLoadingCounter == 1 && m_loadingMenu == null )
		{
			GameMenu currentMenu = m_gameContext.currentMenu;
			if( currentMenu != null )
			{
				currentMenu.OpenPopup<LoadingMenu>( GameEnums.MenuPrefab.Loading, delegate( LoadingMenu loadingMenu )
				{
					m_loadingMenu = loadingMenu;
					loadingMenu.Init( fDelay, fDuration, sDebug );

					// Covers a HideLoading that arrived while the popup was still opening, when
					// the counter was already zero but m_loadingMenu was not set yet.
					if( m_nLoadingCounter == 0 )
						HideLoading();
				}, "Overlay" );
			}
		}
	}

	public void HideLoading()
	{
		// Extra HideLoading calls cannot push the counter below zero.
		if( m_nLoadingCounter > 0 )
			m_nLoadingCounter--;

		if( m_nLoadingCounter == 0 && m_loadingMenu != null )
		{
			m_loadingMenu.ClosePopup();
			m_loadingMenu = null;
		}
	}

	public void StartSample( WatchTimers.Context context )
	{
		// Timing samples are recorded only when m_timers is set.
		if( m_timers != null )
			m_timers.StartSample( context );
	}

	public void StopSample( WatchTimers.Context context )
	{
		if( m_timers != null )
			m_timers.StopSample( context );
	}

	public void UpdateAssetBundles()
	{
		// Starts a new update only if none is running; otherwise the request is dropped.
		if( m_bUpdatingAssetBundle == false )
			StartCoroutine( UpdateAssetBundlesRoutine() );
	}

	public string GetAssetBundlesURL()
	{
		string sURL = m_networkManager.sAssetbundleUrl;
		// A save flag, toggled by the TEST_AB cheat, replaces the server-provided address with a
		// fixed test address.
		if( m_gameSave.m_bTestAssetBundles )
		{
			sURL = "http://dev-assets.example/selrenia/assets/Tests/Android";
		}
		return sURL;
	}

	/// <summary>
	/// Reinitialises the asset holder from bundles, then reloads everything that reads bundle data,
	/// in order: params, texts, tier assets, card data, tutorial (during the first-server wait
	/// only), then the design managers. It ends by reporting AssetBundleUpdated.
	/// </summary>
	private IEnumerator UpdateAssetBundlesRoutine()
	{
		LogBundle( "Enter UpdateAssetBundlesRoutine" );
		m_bUpdatingAssetBundle = true;
		
		// The tutorial must be loaded first, because the reload below may replace it.
		if( m_tutoManager.bTutoOn )
			while( !m_bInitTutoDone )
				yield return null;

		string sURL = GetAssetBundlesURL();
		LogBundle( "URL=" + sURL );

		// With no address the update is abandoned, but it still counts as done for the
		// first-server wait.
		if( String.IsNullOrEmpty( sURL ) )
		{
			m_bUpdatingAssetBundle = false;
			StopWaitingForFirstServerUpdate( StopWaitingContext.BadAssetBundleURL);

			yield break;
		}

		LogBundle("InitWithAssetBundles");
		yield return lwAssetHolder.InitWithAssetBundles( sURL, sURL );
		
		LogBundle("CacheAllAssetBundles");
		// Every bundle is cached before the data that depends on it is read.
		yield return lwAssetHolder.CacheAllAssetBundles();

		LogBundle("State=" + lwAssetHolder.State);

		LogBundle("LoadGameParams");
		yield return LoadGameParams();

		LogBundle("ReloadTexts");
		yield return ReloadTexts();

		LogBundle("LoadTierAssets");
		TierAsset[] tierAssets = null;
		// Tier assets are loaded again from the refreshed bundles.
		yield return LoadTierAssets( delegate( TierAsset[] value ) { tierAssets = value; } );

		// Reload card infos with re-instantiated TierAssets
		String sInfos = m_cardManager.SerializeInfos();
		// Card infos and tiers are serialised before the tier assets are swapped and restored
		// afterwards, so player card progress carries over to the new TierAsset instances.
		String sTiers = m_cardManager.SerializeTiers();

		m_cardManager.ReloadTierAsset( tierAssets );

		m_cardManager.DeserializeInfos( sInfos );
		m_cardManager.DeserializeTiers( sTiers );

		// No need to update the tuto after the first loading
		if( m_bWaitForFirstServerUpdate )
		{
			LogBundle("Check Tuto version in save " + m_gameSave.m_sTutoVersion + " bFirstStepsDone " + m_tutoManager.bFirstStepsDone );
			yield return StartCoroutine( m_tutoManager.Reload( m_gameSave.m_sTutoVersion
				, delegate( string sVersion ) 
				{
					LogBundle( "Tuto is re-loaded with version " + sVersion );
					m_gameSave.m_sTutoVersion = sVersion;
					
					Save( GameSave.Context.UpdateAssetBundlesRoutine );
				}, m_abTestGroups.sPlayerGroupList ) );
		}

		// Tutorial params are refreshed after the GameParams reload.
		m_tutoManager.UpdateGameParams();

		// Design managers are reloaded from the refreshed bundles in this order.
		yield return LoadDataManager( m_shuffleRuleManager, true );
		yield return LoadDataManager( m_chestRewardManager, true );
		yield return LoadDataManager( m_skillRankManager, true );
		yield return LoadDataManager( m_unlockManager, true );
		yield return LoadDataManager( m_xpManager, true );
		yield return LoadDataManager( m_difficultyRangeManager, true );
		
		// Reports completion before clearing the running flag; the flag clears only at the end of
		// the routine.
		StopWaitingForFirstServerUpdate( StopWaitingContext.AssetBundleUpdated);
		m_bUpdatingAssetBundle = false;
	}
		
	public void UpdateABTestGroups()
	{
		// Each call starts a new routine.
		StartCoroutine( UpdateABTestGroupsRoutine() );
	}

	private IEnumerator UpdateABTestGroupsRoutine()
	{
		// Wait until the last assetbundle update is finish
		while( m_bUpdatingAssetBundle )
			yield return null;

		// Wait 1 frame cress te asset holder components to be cleared
		yield return null;

		// The asset holder restarts with the current player groups as variant names, then params
		// are read for those groups.
		lwAssetHolder.sAssetVariantNames = m_abTestGroups.sPlayerGroupList;
		lwAssetHolder.Init( true );
				
		yield return LoadGameParams( false, m_abTestGroups.sPlayerGroupList );

		// The tutorial is reread only when the player's groups differ from the ones the tutorial
		// was read with, and only during the first-server wait.
		bool bPlayerGroupChanged = 
			!m_tutoManager.AreTheSamePlayerGroups( m_abTestGroups.sPlayerGroupList );

		if( bPlayerGroupChanged && m_bWaitForFirstServerUpdate == true )
		{
			yield return m_tutoManager.ReadTutoXml( false, null, false, m_abTestGroups.sPlayerGroupList );
		}

		Save( GameSave.Context.UpdateABTestGroupsRoutine );
		// Reports the AB-group half of the first-server wait as done.
		StopWaitingForFirstServerUpdate( StopWaitingContext.ABTestGroupUpdated);
	}

	public static void AddCheatCodeCbk( lwCheatCodes.CheatCodeDelegate cbk )
	{
		// These static helpers do nothing without a live instance and a cheat code object.
		if( IsInstanceValid() && instance.m_cheatCodes != null )
			instance.m_cheatCodes.AddCheatCodeCbk( cbk );
	}

	public static void RemoveCheatCodeCbk( lwCheatCodes.CheatCodeDelegate cbk )
	{
		if( IsInstanceValid() && instance.m_cheatCodes != null )
			instance.m_cheatCodes.RemoveCheatCodeCbk( cbk );
	}

	public static void AddSpecialCheatCodeCbk( lwCheatCodes.SpecialCheatCodeDelegate cbk )
	{
		if( IsInstanceValid() && instance.m_cheatCodes != null )
			instance.m_cheatCodes.AddSpecialCheatCodeCbk( cbk );
	}

	public static void RemoveSpecialCheatCodeCbk( lwCheatCodes.SpecialCheatCodeDelegate cbk )
	{
		if( IsInstanceValid() && instance.m_cheatCodes != null )
			instance.m_cheatCodes.RemoveSpecialCheatCodeCbk( cbk );
	}
	
	public void LogBundle( String sLog )
	{
	}

	/// <summary>
	/// Runs a cheat code by number, exactly as if it had been typed.
	/// </summary>
	public void SimulateCheatCode( int nCode )
	{
		OnCheatCode( nCode );
	}

	// bool param is to enable the event (button) system, true increases the counter (setting to false) and false decreases the counter (setting true)
	public void SetEventSystemEnabled( bool bEnabled )
	{
		// For example, two disables followed by one enable leave the counter at 1 and input still
		// blocked. The count never drops below zero.
		if(bEnabled)
		{
			if(m_nEventSystemDisableCounter > 0)
				m_nEventSystemDisableCounter--;
		}
		else
		{
			m_nEventSystemDisableCounter++;
		}

		if(m_eventSystem != null)
		{
			// The counter is updated even when no event system exists yet; the enabled flag is
			// applied once one exists.
			m_eventSystem.enabled = (m_nEventSystemDisableCounter == 0);
		}
	}

	/// <summary>
	/// Returns false when no event system exists.
	/// </summary>
	public bool IsEventSystemEnabled()
	{
		if( m_eventSystem != null )
			return m_eventSystem.enabled;
		return false;
	}

	public bool ShouldDisplayRateMyAppPopup()
	{
		// The prompt is never shown during the meta tutorial or after the player has rated.
		if( !tutoManager.IsMetaTutorialFinished() 
			|| save.m_bHasRatedTheGame 
			)
			return false;

		// The threshold is set lazily on the first eligible check. For example, with 10 grids
		// played and a first-appearance param of 5, the prompt becomes due once 15 grids have been
		// played.
		if( save.m_nNextGameCountForNextRatePrompt == 0 )
			save.m_nNextGameCountForNextRatePrompt = save.m_playerStatsData.m_nGridsPlayed + GameParams.RATE_MY_APP_POPUP_FIRST_APPEARANCE;
		return save.m_playerStatsData.m_nGridsPlayed >= save.m_nNextGameCountForNextRatePrompt;
	}

	//----------------------------------------
	// Private functions
	//----------------------------------------
	
	private void OnInventoryItemValueChanged( GameInventory.ItemType eType, int nIndex, int nValue, int nOldValue, bool bAdd )
	{
		// Only real gains count. For example, 30 to 45 with bAdd gives 15; removals, zero changes
		// and non-add updates return at once.
		int nDelta = nValue - nOldValue;
		if( nDelta <= 0 || !bAdd )
			return;

		// Currency gains advance CollectCurrency objectives by the gained amount.
		switch( eType )
		{
			case GameInventory.ItemType.Currency:
				m_objectiveManager.AddProgressValue( ObjectiveManager.ObjectiveType.CollectCurrency, nDelta, (GameInventory.Currency)nIndex );
				break;

			case GameInventory.ItemType.Experience:
				// Experience index 0 forwards the gain, while index 2 forwards the new total value
				// rather than the delta.
				switch( nIndex )
				{
					case 0:
						m_xpManager.OnXPAdded( nDelta );
						break;

					case 2:
						m_xpManager.OnXPBoosterGiven( nValue );
						break;
				}
				break;

			case GameInventory.ItemType.Card:
				// Card gains only refresh the collection badges on the foot menu.
				m_footMenu.UpdateCollectionNotifications();
				break;
		}
	}

	//--------------------------------------------------------------------------
	// Objectives
	//--------------------------------------------------------------------------

	private void OnObjectiveCompleted( ObjectiveManager.Progress progress )
	{
		// Progress without a definition is ignored, with no tracking.
		if( progress.definition != null )
		{
			m_trackingManager.EventObjectiveCompleted( progress.definition.eCategory, progress.sId, progress.nValue );

			// A finished quest also counts as one WinMission win for that quest id.
			switch( progress.definition.eCategory )
			{
				case ObjectiveManager.ObjectiveCategory.Quest:
					m_objectiveManager.AddProgressValue( ObjectiveManager.ObjectiveType.WinMission, 1, progress.sId );
					break;

			}
		}
	}

	//--------------------------------------------------------------------------
	// Networks
	//--------------------------------------------------------------------------

	private void OnNetworkEvent( NetworkManager.NetMessage msg )
	{
		switch( msg.eMethod )
		{
			case NetworkManager.RequestMethod.UserLogin:
			case NetworkManager.RequestMethod.UserGetTestGroups:
				// Login and test-group failures are retried only during the first-server wait;
				// later failures are ignored here.
				if( msg.HasError() && m_bWaitForFirstServerUpdate )
				{
					if( m_nLoginTryCount > 0 )
					{
						// Each retry waits one second. With the starting count of 3, the fourth
						// failure releases the wait with LoginError.
						StartCoroutine( SelreniaTools.Delay( 1.0f, delegate () { m_networkManager.UserLogin(); } ) );
						m_nLoginTryCount--;
					}
					else
					{
						StopWaitingForFirstServerUpdate( StopWaitingContext.LoginError );
					}
				}
				break;

			case NetworkManager.RequestMethod.UserSetFacebook:
				object parameter;
				// A successful link removes the queued connect popup, and its stored parameter is
				// the meta tutorial step that queued it.
				if( !msg.HasError() 
					&& m_popupManager != null 
					&& m_popupManager.RemoveSpecificPopup( GameEnums.MenuPrefab.FacebookConnect, out parameter ) )
				{
					// Manual validation of meta tuto step
					
					MetaTutoStep metaTuto = (MetaTutoStep) parameter;
					// The step is validated manually here, and a save is requested only if
					// validation succeeds.
					if( m_tutoManager.ValidMetaTutoConditions( metaTuto ) )
					{
						Save( GameSave.Context.OnUserSetFacebook );
					}
				}
				break;

			case NetworkManager.RequestMethod.UserSetTestGroups:
				// Joining this specific test group turns notifications on and registers for them.
				if( !msg.HasError() && m_abTestGroups != null && m_abTestGroups.IsPlayerInGroup( "NotifStartup|1" ) )
				{
					m_gameSave.m_bNotifications = true;
					m_notifManager.Register();
				}
				break;

			case NetworkManager.RequestMethod.BagGetItems:
				if( msg.HasError() == false )
				{
					// The server's inventory is compared with the local one and the report is
					// shown in a debug overlay, black when they match and red when they differ.
					// The overlay's close callback destroys it.
					GameInventory serverInventory = new GameInventory();
					serverInventory.Deserialize( msg.GetParamString("sInventory") );
					string sRet;
					
					bool bCheck = m_gameInventory.Compare( serverInventory, out sRet );
					
					lwDebugGUI debug = gameObject.AddComponent<lwDebugGUI>();
					Rect rect = new Rect( 0, 0, 800.0f, 500.0f );
					Color color = ( bCheck == true ? Color.black : Color.red );
					debug.Init( sRet, 0, 5, m_gameContext.currentMenu.canvasGroup.transform, rect, color, -1, delegate() { Destroy( debug ); } );
				}
				break;
		}
	}

	/// <summary>
	/// Every online event requests a deferred save.
	/// </summary>
	private void OnOnlineEvent( OnlineEventManager.EventData eventData )
	{
		Save( GameSave.Context.OnOnlineEvent );
	}

	//--------------------------------------------------------------------------
	// Cheat codes
	//--------------------------------------------------------------------------

	private void OnCheatCode( int nCode )
	{
		// Short status for the final log line; codes that do not set it log an empty status.
		string sCode = string.Empty;

		GameEnums.CheatCodesList eCheatCode = (GameEnums.CheatCodesList) nCode;
		switch(eCheatCode)
		{
			//-----------------------------------------
			case GameEnums.CheatCodesList.VERSION:
				// Overlay cheats toggle: the first call adds the component and logs OK, the next
				// destroys it and logs NONE.
				if( m_showVersion == null )
				{
					m_showVersion = gameObject.AddComponent<lwShowVersion>();
					m_showVersion.m_skin = m_guiSkin;
					// The overlay is placed in the top-right corner, 305 pixels from the right
					// edge.
					m_showVersion.m_rectGui = new Rect( Screen.width - 305, 5, 300, 40 );

					sCode = "OK";
				}
				else
				{
					Destroy( m_showVersion );
					m_showVersion = null;

					sCode = "NONE";
				}
			break;

			//-----------------------------------------
			case GameEnums.CheatCodesList.FPS:
				if( m_fps == null )
				{
					m_fps = gameObject.AddComponent<lwFPS>();
					m_fps.m_skin = m_guiSkin;
					m_fps.m_rectGui = new Rect( 5, 5, 200, 40 );

					sCode = "OK";
				}
				else
				{
					Destroy( m_fps );
					m_fps = null;

					sCode = "NONE";
				}
			break;

			//-----------------------------------------
			case GameEnums.CheatCodesList.SIZE:
				if( m_showSize == null )
				{
					m_showSize = gameObject.AddComponent<lwShowSize>();								
		
					sCode = "OK";
				}
				else
				{
					Destroy( m_showSize );
					m_showSize = null;

					sCode = "NONE";
				}

			break;
			
			//-----------------------------------------
			case GameEnums.CheatCodesList.INFO:

				string sInfos = SelreniaTools.GetBuildInfos();
				
				// The build info overlay attaches to the current menu's canvas, so this needs a
				// current menu.
				lwDebugGUI debugText = m_gameContext.currentMenu.canvas.gameObject.AddComponent<lwDebugGUI>();
				Rect rectDebug = new Rect( 0, 0, 1000, 1000 );
				Color colorDebug = Color.white;
				// The overlay removes itself through its completion callback.
				debugText.Init( sInfos, 0.0f, 3.0f, null, rectDebug, colorDebug, 60.0f, delegate() { Destroy( debugText ); } );
				debugText.text.font = m_defaultFont;
				debugText.text.fontSharedMaterial = m_defaultFontMaterial;

			break;
			
			//-----------------------------------------
			case GameEnums.CheatCodesList.MEMORY:
				if( m_memory == null )
				{
					m_memory = gameObject.AddComponent<lwTextureMemory>();
					m_memory.m_skin = m_guiSkin;
					// The memory overlay takes the top 95% of the screen, with its button in the
					// bottom 5%.
					m_memory.m_rectTextGui = new Rect( 0, 0, Screen.width, Screen.height * 0.95f );
					m_memory.m_rectButtonGui = new Rect( 0, Screen.height * 0.95f, Screen.width, Screen.height * 0.05f );
					
					sCode = "OK";
				}
				else
				{
					Destroy( m_memory );
					m_memory = null;
				
					sCode = "NONE";
				}
			break;
			
			case GameEnums.CheatCodesList.TEXT:
			
				StartCoroutine( ReloadTexts() );
				
			break;
		
			case GameEnums.CheatCodesList.RESET:
			
				StartCoroutine( CheatResetUser() );
			
			break;
			
			case GameEnums.CheatCodesList.SAVE:
			
				Save( GameSave.Context.CheatCodesListSAVE );
		
			break;
			
			case GameEnums.CheatCodesList.CLEAN_AB:
				// Clears the cached bundles, then deletes the asset holder's cached XML under the
				// persistent data path if it exists.
				lwAssetHolder.CleanCacheAssetBundles( true, false );
				String sCacheAH = Application.persistentDataPath + "/AssetHolder/AssetHolder.xml";
				Debug.Log( "Delete sCacheAH " + sCacheAH );
				if( File.Exists( sCacheAH ) )
				{
					File.Delete( sCacheAH );
				}
			break;

			case GameEnums.CheatCodesList.TEST_AB:
			{
				// Refused while a bundle update runs, so the test address is never swapped
				// mid-update.
				if( m_bUpdatingAssetBundle )
					return;

				// Cleans the cache, flips the test-bundle flag, saves, toggles unlock-all and then
				// starts a fresh bundle update from the chosen address.
				OnCheatCode((int)GameEnums.CheatCodesList.CLEAN_AB);
				// Clean AB
				lwAssetHolder.CleanCacheAssetBundles( true, true );

				m_gameSave.m_bTestAssetBundles = !m_gameSave.m_bTestAssetBundles;

				// Save
				Save( GameSave.Context.CheatCodesListTEST_AB );
				
				OnCheatCode((int)GameEnums.CheatCodesList.UNLOCK_ALL);

				UpdateAssetBundles();
			}
			break;

			case GameEnums.CheatCodesList.WIN:
			break;
			
			case GameEnums.CheatCodesList.UNLOCK_ALL:

				// Toggles unlock-all. Setting the flag after the context reset keeps the new
				// value, then card progress is reset, all cards go to max level and treasure hunt
				// restarts.
				bool bUnlockAll = !m_gameContext.unlockAll;
				sCode = bUnlockAll.ToString();

				m_gameContext.Reset();
				m_gameContext.unlockAll = bUnlockAll;

				m_cardManager.ResetNotifications();
				m_cardManager.ResetInfos();
				m_cardManager.LevelAllCardsToMax();
				m_cardManager.ResetSlots();

				m_treasureHuntController.Destroy();
				m_treasureHuntController = new TreasureHuntController();

				// Returning to the main menu rebuilds the screens with the new unlock state.
				GoBackToMainMenu();
			break;

			case GameEnums.CheatCodesList.TUTO_CLEAR:
				StartCoroutine( CheatClearTuto() );
			break;
			
			case GameEnums.CheatCodesList.TUTO_SKIP:
				// Skips every tutorial, resets the context, re-enables the header and footer, and
				// returns to the main menu.
				m_tutoManager.SkipAllTutos(true,false,false,true);
				m_gameContext.Reset();
				SetHeaderFooterInteractable(true);
				GoBackToMainMenu();
			break;
			
			case GameEnums.CheatCodesList.AUTO_GREY:
				// Simple toggles on the game context: locked cells, simulation mode and the other
				// flags below.
				m_gameContext.bLockedCells = !m_gameContext.bLockedCells;
			break;
			
			case GameEnums.CheatCodesList.SIMUL:
				m_gameContext.isInSimulation = !m_gameContext.isInSimulation;
			break;

			case GameEnums.CheatCodesList.TIME_5:
			
				// Toggles between normal and 5x speed. Coming from the 0.1 slow mode, this returns
				// to 1 rather than 5.
				if( Time.timeScale == 1.0f )
					Time.timeScale = 5.0f;
				else
					Time.timeScale = 1.0f;

				sCode = Time.timeScale.ToString();
			break;
			
			
			
			case GameEnums.CheatCodesList.SLOW:
			
				if( Time.timeScale == 1.0f )
					Time.timeScale = 0.1f;
				else
					Time.timeScale = 1.0f;
				
				sCode = Time.timeScale.ToString();
					
			break;
			
			case GameEnums.CheatCodesList.OFFLINE:

				// Points requests at the offline endpoint when connected and back at the normal
				// one otherwise, and logs the connection state it saw.
				if( m_networkStatus.bConnected )
					m_networkManager.SetServerUrl( "https://api.game-server.example/offline.php" );
				else
					m_networkManager.SetServerUrl( "https://api.game-server.example/request.php" );

				sCode = "Currently connected : " + m_networkStatus.bConnected;

			break;

			case GameEnums.CheatCodesList.CAPTURE:

				// Turning capture on hides the UI and loads simulation script "001". Turning it
				// off shows the UI again and toggles locked cells.
				m_gameContext.bCaptureDuringSimu = !m_gameContext.bCaptureDuringSimu;
				sCode = m_gameContext.bCaptureDuringSimu.ToString();

				if( m_gameContext.bCaptureDuringSimu == true )
				{
					OnCheatCode( (int)GameEnums.CheatCodesList.UI ); // disable UI
					OnSpecialCheatCode( GameEnums.SpecialCheatCodesList.SIMU_XXX, "001" );
				}
				else
				{
					OnCheatCode( (int)GameEnums.CheatCodesList.UI ); // enable UI
					OnCheatCode( (int)GameEnums.CheatCodesList.AUTO_GREY ); // disable auto grey
				}

			break;
			
			case GameEnums.CheatCodesList.INVENTORY:
				// The server answer is handled in OnNetworkEvent, which shows the inventory
				// comparison.
				m_networkManager.BagGetItems();
			break;
			
			case GameEnums.CheatCodesList.MEM_SNAP:
				lwMemoryTracker.SnapshotReferenceMemoryState();
			break;
			
			case GameEnums.CheatCodesList.MEM_COMPARE:
				lwMemoryTracker.CompareMemoryStateToSnapshot( true, true );
			break;
			
			//-----------------------------------------
			case GameEnums.CheatCodesList.TIMECHEST:
				// Set the level to wait for a chest to 30 sec.
				if( m_chestSlotManager.HasAnyWaitingSlot() )
				{
					// Only the first waiting slot is changed: its timer is set to 30 from now, and
					// the server is told the same.
					int nSlot = m_chestSlotManager.GetWaitingSlotIndex();
					ChestSlotManager.ChestSlot cs = m_chestSlotManager.GetItem(nSlot);
					cs.nTimer = lwTools.GetTimeSinceUnixEpoch() + 30;
					m_networkManager.ChestSlotUpdate( nSlot, cs, 30 );
					Save( GameSave.Context.CheatCodesListTIMECHEST );
				}
			break;

			//-----------------------------------------
			case GameEnums.CheatCodesList.BONUS_SOLVER:
				m_gameContext.bForceSolverToPlaceBonus = !m_gameContext.bForceSolverToPlaceBonus;
				sCode = m_gameContext.bForceSolverToPlaceBonus.ToString();
				break;

			//-----------------------------------------
			case GameEnums.CheatCodesList.CHECK_CARDS:
				// Runs a shuffle for every card, one after another.
				StartCoroutine( CheatCheckCards() );
			break;

			//-----------------------------------------
			case GameEnums.CheatCodesList.UI:
				// The header and footer graphics follow the network status GUI flag, so both
				// change together.
				m_networkStatus.bDisplayGUI = !m_networkStatus.bDisplayGUI;
				SetRenderersEnabled( headMenu, m_networkStatus.bDisplayGUI );
				SetRenderersEnabled( footMenu, m_networkStatus.bDisplayGUI );
				break;

			//-----------------------------------------
			case GameEnums.CheatCodesList.SMART_MSG:
				m_gameContext.bAllowSmartMessage = !m_gameContext.bAllowSmartMessage;
				sCode = m_gameContext.bAllowSmartMessage.ToString();
				break;

			//-----------------------------------------
			case GameEnums.CheatCodesList.LEADERBOARD:
				// Opens the leaderboard cheat popup on the current menu, so this needs a current
				// menu.
				m_gameContext.currentMenu.OpenPopup<LeaderboardCheatMenu>( GameEnums.Leaderboard.WorldCheatPopup, delegate( LeaderboardCheatMenu menu )
				{
					menu.Init( m_leaderboardManager );
				}, "Popup" );
				break;

			// A lot of monkey touchs to test robustness
			case GameEnums.CheatCodesList.MONKEY:
				// The click simulator is reused if already attached, and its earlier run is
				// stopped before a new one starts.
				ClickSimulator monkey = gameObject.GetComponent<ClickSimulator>();
				if( monkey == null )
					monkey = gameObject.AddComponent<ClickSimulator>();

				monkey.StopAllCoroutines();
				monkey.LaunchTest();
				break;

			// Fast transition for TA testing
			case GameEnums.CheatCodesList.FAST_MENUS:

				m_gameContext.bFastTransition = !m_gameContext.bFastTransition;
				sCode = m_gameContext.bFastTransition.ToString();

				break;

			// Save during load - grid scores - tuto step
			case GameEnums.CheatCodesList.TUTO_BUG:
				// TUTO_BUG and TUTO_DEBUG set opposite pairs of save debug flags, then save.
				m_gameSave.m_bDebugSaveDuringLoad = true;
				m_gameSave.m_bDebugVerifySave = false;

				Save( GameSave.Context.CheatCodesListTUTO_BUG );
				break;
			
			// Verify save - grid scores - tuto step
			case GameEnums.CheatCodesList.TUTO_DEBUG:
				m_gameSave.m_bDebugSaveDuringLoad = false;
				m_gameSave.m_bDebugVerifySave = true;

				Save( GameSave.Context.CheatCodesListTUTO_DEBUG );
				break;
		}

		// Every code logs its enum name, even those that did nothing.
		Debug.Log( "CC " + eCheatCode.ToString() + " " + sCode );
	}
	
	/// <summary>
	/// Resets every player-facing system to a new player, reloads XP and shop definitions, saves,
	/// logs out socially, resets the user on the server, toggles unlock-all and frees memory.
	/// </summary>
	private IEnumerator CheatResetUser()
	{
		// The context is reset first, and inventory and equipment are rebuilt from params after
		// their resets.
		m_gameContext.Reset();
		m_gameInventory.Reset();
		m_gameInventory.SetupFromParams();

		m_tutoManager.Reset();
	
		m_gameEquipment.Reset();
		m_gameEquipment.SetupFromParams();
	
		m_objectiveManager.ResetProgress();
		
		m_gameSave.Reset( false );
		
		m_currencyManager.UpdateAmountFromInventory(true);
		
		m_gameStats.Reset();
		m_cardManager.ResetNotifications();
		m_cardManager.ResetInfos();
		m_cardManager.ResetSlots();
		// After clearing card state, the default cards are granted again.
		m_cardManager.AddDefaultCards();
	
		m_chestSlotManager.Reset();

		m_xpManager.Reset();
		
		// Reset shuffle
		m_shuffleManager.ResetStatus( true );
		m_shuffleManager.ResetHistory();

		// The debug AB group, if any, is reapplied after clearing the player's groups.
		m_abTestGroups.ResetPlayerGroups();
		if( !string.IsNullOrEmpty( m_sDebugABTestGroup ) )
		{
			m_abTestGroups.SetPlayerInGroup( m_sDebugABTestGroup );
		}

		// XP and shop definitions are reloaded once the XP manager has been reset.
		yield return LoadDataManager( m_xpManager, true );
		
		// Reload Shop
		yield return LoadDataManager( m_shopManager, true );
		
		m_leaderboardManager.Reset();
		m_offlineActionManager.Reset();
		m_errorManager.Reset();

		// Only requests a deferred save, which Update writes on a later frame.
		Save( GameSave.Context.CheatResetUser );
		
		m_socialManager.Logout();
		
		m_networkManager.UserReset();
		
		ForceCloseCurrentTooltip();
		
		// Toggling unlock-all last also returns to the main menu, which rebuilds the screens on
		// the reset data.
		OnCheatCode( (int)GameEnums.CheatCodesList.UNLOCK_ALL );
		
		m_headMenu.Reset();

		m_shopManager.Reset();
		
		// A forced garbage collection and an asset unload follow the many dropped objects.
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
	}
	
	private IEnumerator CheatClearTuto()
	{
		// Reloads the tutorial from its default version. The callback clears the treasure hunt
		// unlock time and records the version only if the save has none.
		yield return m_tutoManager.Reload( null, delegate ( string sVersion ) 
		{
			m_gameSave.m_nTreasureHuntUnlockTime = 0;

			if( string.IsNullOrEmpty( m_gameSave.m_sTutoVersion ) )
				m_gameSave.m_sTutoVersion = sVersion;
		}, m_abTestGroups.sPlayerGroupList );

		// Returns to the main menu after one second.
		GoBackToMainMenu( 1.0f );
	}

	private IEnumerator CheatLaunchGrid( int nCollection, int nGridIndex )
	{
		bool bGridGot = false;
		GridModel gridModel = null;

		// The callback may return different collection and grid indices, which replace the
		// requested ones before use.
		m_gridCollectionManager.GetGridModel( nCollection, nGridIndex, delegate ( int nNewCollection, int nNewGridIndex, GridModel gridModelFound )
		{
			nCollection = nNewCollection;
			nGridIndex = nNewGridIndex;
			gridModel = gridModelFound;
			bGridGot = true;
		} );

		// wait for end of research
		while( !bGridGot )
			yield return null;

		// No grid found means nothing happens.
		if( gridModel != null )
		{
			// The card of the grid's collection is forced, and its options shape the forced level.
			CardModel card = m_cardManager.GetCardFromCollectionIdx( nCollection );
			ForceCardFromString( card.GetId().ToString() );
			m_shuffleManager.ForceCardModel( card );
			
			Level.OptionDataDictionary options;
			card.FillOptions(out options);

			LevelModel level = m_shuffleManager.ForceGridModel( gridModel, options, nCollection, nGridIndex );
			m_gameContext.SetCurrentLevelModel( level, null, nCollection, nGridIndex );

			// On the launch menu the pending shuffle is cleared and the animation starts
			// immediately.
			if( m_gameContext.currentMenu is LaunchMenu )
			{
				LaunchMenu menu = (LaunchMenu)m_gameContext.currentMenu;
				m_shuffleManager.bPending = false;
				menu.LaunchShuffleAnimation();
			}
		}
	}

	private IEnumerator CheatCheckCards()
	{
		CardModel[] cardModels = m_cardManager.GetAllCards();
		// Each card is forced, then shuffled; the next card waits for the previous shuffle to
		// finish.
		foreach( CardModel cardModel in cardModels )
		{
			uint nId = cardModel.GetId();
			ForceCardFromString( nId.ToString() );
			Debug.Log( "CheatCheckCards id:" + nId + " name:" + m_langManager.GetString( cardModel.sNameLocalizedKey ) );
			yield return m_shuffleManager.Shuffle( false );
		}
	}

	private void OnItemCheatCode( GameInventory.ItemType eType, int nIndex, string sValue )
	{
		// The cheat sets an absolute amount. For example, 100 owned and "150" typed adds 50, "60"
		// removes 40 and "100" changes nothing.
		int nParsedValue = lwParseTools.ParseIntSafe( sValue );

		int nTargetValue = m_gameInventory.GetItemValue( eType, nIndex );

		// Add or remove item before telling the server
		if( nParsedValue > nTargetValue )
			m_gameInventory.AddItemValue( eType, nIndex, nParsedValue - nTargetValue, GameInventory.ItemSource.QACheat );
		else if( nParsedValue < nTargetValue )
			m_gameInventory.RemoveItemValue( eType, nIndex, nTargetValue - nParsedValue );

		// The server receives the per-source values after the local change, then a save is
		// requested.
		m_networkManager.BagSetItem( eType, nIndex, m_gameInventory.GetItemValuesPerSource( eType, nIndex ) );

		Save( GameSave.Context.OnItemCheatCode );
	}

	private bool OnSpecialCheatCode( string sLeft, string sRight )
	{
		// The typed left and right parts are converted to a code. Only recognised and successfully
		// applied codes are logged.
		GameEnums.SpecialCheatCodesList eCheatCode = SelreniaTools.ConvertSpecialCheatCode( sLeft, sRight );
		bool bValid = OnSpecialCheatCode( eCheatCode, sRight );
		if( bValid )
		{
			Debug.Log( "CC " + sLeft.ToUpper() + " " + sRight );
		}
		return bValid;
	}

	/// <summary>
	/// Applies a special cheat code with its argument and returns true only when the argument was
	/// usable.
	/// </summary>
	private bool OnSpecialCheatCode( GameEnums.SpecialCheatCodesList eCheatCode, string sRight )
	{
		switch( eCheatCode )
		{
			case GameEnums.SpecialCheatCodesList.L_XXX:
				switch( sRight )
				{
					// "00e" selects the special end tutorial; any other integer is passed on as a
					// level number.
					case "00e":
						return OnLevelCheatCode(-1);

					default:
						int nIndex;
						if( int.TryParse( sRight, out nIndex ) )
							return OnLevelCheatCode(nIndex);
						break;
				}
				break;

			case GameEnums.SpecialCheatCodesList.SIMU_XXX:

				// Simu /\
				m_gameContext.LoadSimuScript( sRight );
				
				return true;
				
			case GameEnums.SpecialCheatCodesList.CHEST_X:
				int nChest;
				// Only chest values 1 to 11 are accepted. The chest goes into a new slot whose
				// timer is sent as 30.
				if( int.TryParse( sRight, out nChest ) && nChest > 0 && nChest < 12 )
				{
					int nSlot = m_chestSlotManager.AddItem( (GameInventory.Chest)nChest );
					m_networkManager.ChestSlotUpdate( nSlot, m_chestSlotManager.GetItem(nSlot), 30 );
					Save( GameSave.Context.SpecialCheatCodesListCHEST_X );
					return true;
				}		
				break;

			case GameEnums.SpecialCheatCodesList.GRID_XXXXX:
				// The first two characters are the collection and the rest the grid index. For
				// example, "03012" gives collection 3 and grid 12.
				string sCollection = sRight.Substring( 0, 2 );
				string sGridIndex = sRight.Substring( 2 );

				int nCollection = 0;
				int nGridIndex = 0;
				if( int.TryParse( sCollection, out nCollection )
					&& int.TryParse( sGridIndex, out nGridIndex ) )
				{
					StartCoroutine( CheatLaunchGrid( nCollection, nGridIndex ) );
					return true;
				}

				break;

			case GameEnums.SpecialCheatCodesList.CARDS_X:
				int nValue;
				if( int.TryParse( sRight, out nValue ) )
				{
					// The value is a power of ten. For example, "3" adds 1000 occurrences to the
					// cards of unlocked tiers, and "0" adds 1.
					int nOcc = 1;
					for( int i = 0; i < nValue; ++i )
						nOcc *= 10;
						
					m_cardManager.AddUnlockedTiersCardsOccurrences( nOcc );
					m_unlockManager.CheckUnlocks();

					return true;
				}

				break;

			case GameEnums.SpecialCheatCodesList.GIVECARD_XXXXXX:

				// The first two characters are the card id and the next four the occurrence count.
				// For example, "051234" gives card 5 with 1234 occurrences.
				uint nCardId = uint.Parse( sRight.Substring( 0, 2 ) );
				int nCardOccurrence = int.Parse( sRight.Substring( 2, 4 ) );

				// Add a specific card with an occurence value
				m_cardManager.AddCardOccurrence( nCardId, nCardOccurrence );
				m_unlockManager.CheckUnlocks();

				return true;

			case GameEnums.SpecialCheatCodesList.COMPAT_XX:
				int nCompat;
				if( int.TryParse( sRight, out nCompat ) )
				{
					// Sets the compat level and adds a compat overlay. It then resets the user,
					// clears the tutorial, toggles locked cells, shows build info, adds one
					// occurrence to unlocked cards and starts a shuffle.
					m_gameContext.nCompatLevel = nCompat;

					m_compatInfo = gameObject.AddComponent<ShwoCompatInfo>();
					m_compatInfo.SetInfo( nCompat );
					m_compatInfo.m_skin = m_guiSkin;

					OnCheatCode( (int)GameEnums.CheatCodesList.RESET );
					OnCheatCode( (int)GameEnums.CheatCodesList.TUTO_CLEAR );
					OnCheatCode( (int)GameEnums.CheatCodesList.AUTO_GREY );
					
					OnCheatCode( (int)GameEnums.CheatCodesList.INFO );

					OnSpecialCheatCode( GameEnums.SpecialCheatCodesList.CARDS_X, "0" );
					StartCoroutine( m_shuffleManager.Shuffle( false ) );

					return true;
				}		
				break;

			case GameEnums.SpecialCheatCodesList.MAXFPS_XX:
				int nMaxFPS = -1;
				if( int.TryParse( sRight, out nMaxFPS ) )
				{
					// Any parsed integer becomes the target frame rate, including -1 for the
					// platform default.
					Application.targetFrameRate = nMaxFPS;
					return true;
				}
				break;

			case GameEnums.SpecialCheatCodesList.LANG_XX:
				// Takes a two-letter ISO 639-1 code, stores the resulting language index in the
				// save and saves.
				m_langManager.SetLanguage( lwCountryCode.GetSystemLanguageFromISO6391( sRight ) );
				m_gameSave.m_nLanguage = m_langManager.nCurrentLanguageIndex;

				Save( GameSave.Context.SpecialCheatCodesListLANG_XX );
				return true;

			case GameEnums.SpecialCheatCodesList.GEMS_XXXX:
				// The currency, shuffle and skill cheats all set absolute amounts through
				// OnItemCheatCode, at the index shown.
				OnItemCheatCode( GameInventory.ItemType.Currency, 0, sRight );
				return true;

			case GameEnums.SpecialCheatCodesList.COINS_XXXX:
				OnItemCheatCode( GameInventory.ItemType.Currency, 1, sRight );
				return true;

			case GameEnums.SpecialCheatCodesList.FSPIN_XXXX:
				OnItemCheatCode( GameInventory.ItemType.Shuffle, 0, sRight );
				return true;

			case GameEnums.SpecialCheatCodesList.PSPIN_XXXX:
				OnItemCheatCode( GameInventory.ItemType.Shuffle, 1, sRight );
				return true;

			case GameEnums.SpecialCheatCodesList.SKILL_XXXX:
				OnItemCheatCode( GameInventory.ItemType.Skill, 0, sRight );
				return true;

			case GameEnums.SpecialCheatCodesList.XP_XXXX:
				int nXpAddValue;
				if( int.TryParse( sRight, out nXpAddValue ) )
				{
					// XP points are added locally, then both the level and points entries are sent
					// to the server.
					GameInventory.ItemType eType = GameInventory.ItemType.Experience;
					int nIndex = (int)GameInventory.Experience.Level;
					int nXpIndex = (int)GameInventory.Experience.Points;

					// Add XP from the inventory
					GameInventory.GameItem gameItem = new GameInventory.GameItem( eType, nXpIndex, nXpAddValue, GameInventory.ItemSource.QACheat );
					m_gameInventory.AddItem( gameItem );
					m_networkManager.BagSetItem( eType, nIndex, m_gameInventory.GetItemValuesPerSource( eType, nIndex ) );

					m_networkManager.BagSetItem( eType, nXpIndex, m_gameInventory.GetItemValuesPerSource( eType, nXpIndex ) );

					// Add XP from the manager
					m_xpManager.DequeueOperation();
					// The queued XP operation is processed and a save is requested.
					Save( GameSave.Context.SpecialCheatCodesListXP_XXXX );
					return true;
				}

				break;

			case GameEnums.SpecialCheatCodesList.XPLVL_XX:
				int nTargetLevel;
				if( int.TryParse( sRight, out nTargetLevel ) )
				{
					// The target is clamped to 1..44. If the player is already at or above it, the
					// user is reset and the tutorial cleared first.
					nTargetLevel = Mathf.Clamp( nTargetLevel, 1, 44 );

					m_xpManager.Reset();

					int nXpToAdd;
					GameInventory.ItemType eItemType = GameInventory.ItemType.Experience;
					int nLevelUpIndex = (int)GameInventory.Experience.Level;
					int nItemIndex = (int)GameInventory.Experience.Points;
					int nLevel = m_xpManager.GetCurrentLevel();

					// Reset first if already glt
					if( nLevel >= nTargetLevel )
					{
						OnCheatCode( (int)GameEnums.CheatCodesList.RESET );
						OnCheatCode( (int)GameEnums.CheatCodesList.TUTO_CLEAR );
						nLevel = m_xpManager.GetCurrentLevel();
					}

					// Each loop adds exactly the XP needed for the next level, grants that level's
					// rewards and adds one level. For example, needing 200 XP on the final step
					// adds 300, half again, so the last level is not left at its boundary.
					while( nLevel < nTargetLevel )
					{
						// get the required amount of xp
						nXpToAdd = m_xpManager.GetNextXPLevel() - m_xpManager.GetCurrentXp();

						if( nLevel == nTargetLevel - 1 )
							nXpToAdd += nXpToAdd / 2;

						// Add xp to the inventory if needed
						if( nXpToAdd > 0 )
						{
							GameInventory.GameItem gameItem = new GameInventory.GameItem( eItemType, nItemIndex, nXpToAdd, GameInventory.ItemSource.QACheat );
							m_gameInventory.AddItem( gameItem );

							// Dequeue Xp values without network update
							m_xpManager.DequeueOperation( false );
						}

						// apply all the rewards
						GameInventory.GameItem[] rewards = m_xpManager.GetLevelRewards( nLevel );
						// Level rewards are granted with queueing on, as a real level-up would do.
						GiveRewards( ref rewards, "LevelUp", "LevelUpReward_" + nLevel, "LevelUp", false, true );

						GameInventory.GameItem levelUpBonus = new GameInventory.GameItem( GameInventory.ItemType.Experience
							, (int)GameInventory.Experience.Level, 1, GameInventory.ItemSource.PlayerLevelUp );
						m_gameInventory.AddItem( levelUpBonus );

						++nLevel;
					}

					// After the loop the server gets the level and points entries, the first four
					// deck slots and the first nine tier-card entries.
					m_networkManager.BagSetItem( eItemType, nLevelUpIndex, m_gameInventory.GetItemValuesPerSource( eItemType, nLevelUpIndex ) );
					m_networkManager.BagSetItem( eItemType, nItemIndex, m_gameInventory.GetItemValuesPerSource( eItemType, nItemIndex ) );

					for( int nDeckSlotIndex=0; nDeckSlotIndex < 4; ++nDeckSlotIndex )
						m_networkManager.BagSetItem( GameInventory.ItemType.DeckSlot, nDeckSlotIndex, m_gameInventory.GetItemValuesPerSource( GameInventory.ItemType.DeckSlot, nDeckSlotIndex ) );

					for( int nCardTierIndex = 0; nCardTierIndex < 9; ++nCardTierIndex )
						m_networkManager.BagSetItem( GameInventory.ItemType.TierCard, nCardTierIndex, m_gameInventory.GetItemValuesPerSource( GameInventory.ItemType.TierCard, nCardTierIndex ) );

					return true;
				}
				break;

			case GameEnums.SpecialCheatCodesList.TUTO_X:
				int nCheatTutoTest;
				if( int.TryParse( sRight, out nCheatTutoTest ) )
				{
					// A value of 2 or more selects group "ABTestTuto|" followed by value minus
					// one; for example 3 gives "ABTestTuto|2". Lower values clear the debug group.
					if( nCheatTutoTest >= 2 )
					{
						m_sDebugABTestGroup = "ABTestTuto|" + (nCheatTutoTest - 1);
					}
					else
					{
						m_sDebugABTestGroup = null;
					}

					m_tutoManager.bTutoOn = true;

					// The tutorial is switched on and the user is reset, which reapplies the new
					// debug group.
					OnCheatCode( (int)GameEnums.CheatCodesList.RESET );

					return true;
				}
				break;

			case GameEnums.SpecialCheatCodesList.POW_X:
				int nPowerTrigger;
				// Only 0, 1 and 2 are accepted as power trigger types.
				if( int.TryParse( sRight, out nPowerTrigger ) && nPowerTrigger >= 0 && nPowerTrigger < 3 )
				{
					GameParams.POWER_TRIGGER_TYPE = (GameEnums.PowerTriggertype)nPowerTrigger;
					return true;
				}
				break;

			case GameEnums.SpecialCheatCodesList.QUEST_X:
				int nQuestWin;
				// The player types a 1-based quest number, which is converted to a 0-based index.
				if( int.TryParse( sRight, out nQuestWin) && nQuestWin > 0 )
				{
					m_objectiveManager.CompleteQuest( nQuestWin - 1 );
					return true;
				}
				break;

		}

		// Unrecognised codes and unusable arguments all end here as invalid.
		return false;
	}

	//---------------------------------------------------------------------------
	// Tooltips
	//---------------------------------------------------------------------------

	public void ForceCloseCurrentTooltip()
	{
		// Does nothing when no tooltip exists.
		if( m_tooltip != null )
			m_tooltip.ForceClose();
	}

	public bool HasTooltip()
	{
		return m_tooltip != null;
	}

	public bool IsTooltipVisible()
	{
		// True only when a tooltip exists and its object is active in the hierarchy.
		return m_tooltip != null && m_tooltip.gameObject.activeInHierarchy;
	}

	public Tooltip GetCurrentTooltip()
	{
		return m_tooltip;
	}

	public Tooltip GetTooltip( Tooltip.Type eType = Tooltip.Type.Normal )
	{
		// An existing tooltip of another type is destroyed with its whole root object. One of the
		// same type is reset and reused.
		if( m_tooltip != null )
		{
			// Check if tooltip type has changed
			if( m_tooltip.m_type != eType )
			{
				// Destroyed immediately, so the null check below recreates the tooltip in the same
				// call.
				DestroyImmediate( m_tooltip.transform.root.gameObject );
				m_tooltip = null;
			}
			else
			{
				m_tooltip.ResetParameters();
			}
		}

		if( m_tooltip == null )
		{
			// Create tooltip instance from prefab
			GameObject goTooltip = (GameObject)Instantiate( lwAssetHolder.GetArrayAssetElement<GameObject>( "Tooltip", (int)eType ) );
			// The prefab is chosen by the tooltip type's integer value in the Tooltip asset array.
			m_tooltip = goTooltip.GetComponentInChildren<Tooltip>();
		}

		return m_tooltip;
	}

	private bool OnLevelCheatCode( int nLevel )
	{
		// Levels below -1 are rejected; -1 selects the end tutorial.
		if( nLevel < -1 )
			return false;

		// The user is reset before jumping to the tutorial.
		OnCheatCode( (int)GameEnums.CheatCodesList.RESET );
		
		Debug.Log( "CC Level " + nLevel );
		String sTutoName = "TUTO_";
		if( nLevel >= 0 )
		{
			// Levels above 20 are capped and padded to three digits. For example, 7 becomes
			// "TUTO_007" and 25 becomes "TUTO_020".
			int nFakedLevel = Mathf.Min( nLevel, 20 );
			sTutoName += String.Format( "{0:D3}", nFakedLevel );
		}
		else
			sTutoName += "00E";
		
		// Jumps straight to the single named tutorial.
		m_tutoManager.SkipToTutorials( new String[]{ sTutoName }, true );

		return true;
	}

	//---------------------------------------------------------------------------
	// Utils
	private void SetRenderersEnabled( Component component, bool bEnabled )
	{
		if( component != null )
		{
			// Every Graphic under the component is toggled, along with any Animator on the same
			// object. A null component is ignored.
			Graphic[] graphics = component.GetComponentsInChildren<Graphic>();
			foreach( Graphic graphic in graphics )
			{
				graphic.enabled = bEnabled;

				Animator animator = graphic.GetComponent<Animator>();
				if( animator != null )
					animator.enabled = bEnabled;
			}
		}
	}

	public bool ForceCardFromString( string sId, GameInventory.Chest eChest = GameInventory.Chest.Count
							  , bool bInTuto = false, bool bUpdateScore = true )
	{
		// An empty id forces only the chest type and returns false. A valid id that matches no
		// card returns false with no change.
		if( !string.IsNullOrEmpty( sId ) )
		{
			uint nId = lwParseTools.ParseUIntSafe(sId);

			// A locked card is unlocked before its tier is checked.
			CardModel CardModel = m_cardManager.GetCardModel( nId );
			if( CardModel != null )
			{
				// fix for cheat code
				CheckUnlockCard( CardModel );

				// ftue: allow to unlock cards in fake locker when already unlocked cards
				if( m_gameInventory.GetItemValue( GameInventory.ItemType.TierCard, CardModel.nTierIndex + 1 ) == 0 )
				{
					// The tier-card index is the card's tier index plus one. For example, a tier-0
					// card checks and grants entry 1 if it is empty, then syncs that entry with
					// the server.
					GameInventory.ItemType eTypeCard = GameInventory.ItemType.TierCard;
					int nIndexCard = CardModel.nTierIndex + 1;
					GameInventory.GameItem card = new GameInventory.GameItem( eTypeCard, nIndexCard, 1
										, GameInventory.ItemSource.QACheat );
					m_gameInventory.AddItem( card, false );
					m_networkManager.BagSetItem( eTypeCard, nIndexCard, m_gameInventory.GetItemValuesPerSource( eTypeCard, nIndexCard ) );
				}

				// Unlocks are rechecked before the card is queued as the pending shuffle, then a
				// save is requested.
				m_unlockManager.CheckUnlocks();
				m_shuffleManager.SetShufflePending( CardModel, eChest, bInTuto, bUpdateScore );
				Save( GameSave.Context.ForceCardFromString );

				return true;
			}
		}
		else
		{
			m_shuffleManager.ForceChosenChestType( eChest );
		}

		return false;
	}


	/// <summary>
	/// Grants a chest's rewards, clears its slot on the server and saves. It then opens the reward
	/// popup, returning false when no menu or state exists to show it.
	/// </summary>
	public bool OpenChestMenu( int nSlot, GameInventory.Chest eChestType, System.Action onCrateMenuOpenedCbk = null, OpenRewardMenu.OnClose onCrateMenuClosedCbk = null )
	{
		// set the chest type for the UI
		GameInventory.Chest eChestDisplay = GetChestDisplay( eChestType, nSlot );

		// Get the chest rewards
		GameInventory.GameItem[] gameItems = m_chestRewardManager.GetRewards( eChestType, nSlot );

		// Only tutorial chests can be upgradable; the value is read before the tutorial chest is
		// removed.
		bool 	bUpgradableFTUE = false;

		// If chest came from tuto
		if( eChestType == GameInventory.Chest.Tutorial )
		{
			bUpgradableFTUE = m_tutoManager.GetTutoChestBySlot( nSlot ).m_bUpgradable;

			// Remove tuto chest
			m_tutoManager.OpenTutoChest( nSlot );
		}

		// Give items to player
		GiveRewards( ref gameItems, "Chest", string.Empty, "ChestReward_" + eChestType, false, true );

		// Increment open chest count
		m_gameSave.m_nOpenChests++;

		// Updating Chest deck
		ChestSlotManager.ChestSlot cs = m_chestSlotManager.GetItem( nSlot );
		// The rewards are granted and saved before the popup check below, so a false return still
		// consumes the chest.
		m_networkManager.ChestSlotClear( nSlot, cs, gameItems );

		Save( GameSave.Context.OpenChestMenu );

		// Can't open a popup outside a menu
		if( m_gameContext.currentMenu == null || m_gameState.currentState == GameState.StateType.Count )
			return false;

		// Open crate menu in a popin
		m_gameContext.currentMenu.OpenPopup<OpenRewardMenu>( GameEnums.MenuPrefab.OpenReward, delegate( OpenRewardMenu menu )
		{
			// The opened callback runs after the menu has been initialised with the display chest
			// and rewards.
			menu.Init( eChestDisplay, gameItems, bUpgradableFTUE, onCrateMenuClosedCbk );
			
					// call onCbk before validate
					if ( onCrateMenuOpenedCbk != null )
						onCrateMenuOpenedCbk();
				}, "Popup" );

		return true;
	}

	/// <summary>
	/// Give multiple rewards to the player
	/// </summary>
	public string GiveRewards( ref GameInventory.GameItem[] gameItems, string sContextId, string sItemId, string sItemReason, bool bShop, bool bQueueing )
	{
		// A null reward array returns null and grants nothing.
		if( gameItems == null )
			return null;

		// With queueing on, currency display changes are batched between StartQueueing and
		// StopQueueing.
		if( m_currencyManager != null 
			&& bQueueing )
		{
			m_currencyManager.StartQueueing();
		}

		// Grants each item and tracks it, then checks unlocks. Each newly unlocked tier adds one
		// random lowest-quality card to the array passed in by ref, so callers see the extra
		// rewards.
		bool bNewTierGiven = false;
		string sTrackingMessage = null;
		for( int i = 0; i < gameItems.Length; ++i )
		{
			GameInventory.GameItem gameItem = gameItems[i];

			if( gameItem.eType == GameInventory.ItemType.Card )
			{
				uint nId = (uint)gameItem.nIndex;
				// Card rewards add occurrences. Practice tickets are granted only when the card
				// manager reports success.
				if( m_cardManager.AddCardOccurrence( nId, gameItem.nValue ) )
				{
					// Add practice tickets
					AddCardPracticeTickets( nId, sContextId, GameInventory.ItemSource.Chest );
				}
			}
			else
			{
				// ftue: new tier unlocked! congrats!
				if( gameItem.eType == GameInventory.ItemType.TierCard )
				{
					// A positive tier-card reward above index 1 marks a newly unlocked tier in the
					// save, with a timestamp.
					if( gameItem.nIndex > 1 )
					{
						if( gameItem.nValue > 0 )
						{
							// New tier unlocked!
							m_gameSave.m_bNewTierUnlocked = true;
							m_gameSave.m_nLastTierUnlockTimestamp = (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();
							bNewTierGiven = true;
						}
					}
				}

				if( !bShop && gameItem.eType == GameInventory.ItemType.Currency
					&& gameItem.nIndex == (int) GameInventory.Currency.Virtual
					&& m_gameInventory.IsCoinsDoublerOwned() )
				{
					// The doubler applies only to virtual currency that does not come from the
					// shop. For example, 50 coins become 100.
					gameItem.nValue = gameItem.nValue * 2;
				}

				m_gameInventory.AddItem( gameItem );
			}

			// Queued, non-shop grants are also recorded in the offline action queue.
			if( bQueueing && !bShop )
			{
				// Regular case, add item to the offline manager queue
				m_offlineActionManager.AddItemAdd( gameItem );
			}

			// Log item given
			if( m_trackingManager != null )
			{
				// Each tracking call receives the previous tracking message and returns the new
				// one; the final message is returned to the caller.
				sTrackingMessage = m_trackingManager.EventItemIn( sContextId, sItemId, gameItem, sItemReason, sTrackingMessage );
			}
		}

		if( m_currencyManager != null && bQueueing )
		{
			m_currencyManager.StopQueueing();
		}

		// Unlock checking:
		GameInventory.GameItem[] tierRewards = m_unlockManager.CheckUnlocks();
		// CheckUnlocks returns the rewards for unlocked tiers, and non-tier entries among them are
		// skipped.
		for( int nReward = 0; nReward < tierRewards.Length; ++nReward )
		{
			if( tierRewards[ nReward ].eType == GameInventory.ItemType.TierCard )
			{
				// Tier-card indexes are one above tier indexes, hence the minus one.
				CardModel[] cardModels = cardManager.GetCardsFromTier( tierRewards[ nReward ].nIndex - 1 );
				if( cardModels == null )
					continue;

				List<CardModel> cardModelsEqualToFirst = new List<CardModel>();
				// The scan starts at Legendary and keeps every card of the lowest quality seen so
				// far.
				CardAsset.Quality nLowerQuality = CardAsset.Quality.Legendary;
				// Grab lowest card quality and list of cards with lowest quality
				for( int nCard = 0; nCard < cardModels.Length; ++nCard )
				{
					// For example, qualities Rare, Common, Common leave two Common cards, and one
					// of them is picked at random.
					if( cardModels[ nCard ].eQuality == nLowerQuality )
					{
						cardModelsEqualToFirst.Add( cardModels[ nCard ] );
					}
					else if( cardModels[ nCard ].eQuality < nLowerQuality )
					{
						cardModelsEqualToFirst.Clear();
						nLowerQuality = cardModels[ nCard ].eQuality;
						cardModelsEqualToFirst.Add( cardModels[ nCard ] );
					}
				}

				// Chose a card from the lowest card quality
				int nRandomIndex = UnityEngine.Random.Range( 0, cardModelsEqualToFirst.Count );
				CardModel cardModelReward = cardModelsEqualToFirst[ nRandomIndex ];
				uint nCardId = cardModelReward.GetId();

				// Add the card to the rewards array because it's not done in this way
				Array.Resize( ref gameItems, gameItems.Length + 1 );
				// The granted card is appended to the caller's array with source Unlock, and its
				// practice tickets follow.
				gameItems[ gameItems.Length - 1 ] = new GameInventory.GameItem( GameInventory.ItemType.Card, (int)nCardId, 1, GameInventory.ItemSource.Unlock );
				if( m_cardManager.AddCardOccurrence( nCardId, 1 ) )
				{
					// Add practice tickets
					AddCardPracticeTickets( nCardId, sContextId, GameInventory.ItemSource.Chest );
				}
			}
		}

		// special offer if bundle was given
		if( bNewTierGiven )
		{
			// A new tier enables the bundle special offer and informs the shop menu; an error is
			// logged if no shop menu is registered.
			if( m_footMenu != null )
				m_footMenu.EnableSpecialOffer( ShopManager.SpecialOfferType.Bundle, true );

			if( shopMenu != null )
				shopMenu.OnTierUnlocked();
			else
				Debug.LogError( "shopMenu is null & can't call OnTierUnlocked!" );
		}

		return sTrackingMessage;
	}

	//---------------------------------------------------------------------------
	// Show popup
	public void ShowWarningPopup( string sTxtId )
	{
		// Without a current menu, no warning popup is shown.
		if( m_gameContext.currentMenu == null )
			return;

		m_gameContext.currentMenu.OpenPopup<GenericInfoPopup>( GameEnums.MenuPrefab.GenericInfoPopup, delegate( GenericInfoPopup menu )
		{
			menu.SetTitle( m_langManager.GetString( sTxtId ) );
		}, "Popup" );
	}

	//---------------------------------------------------------------------------
	// Generic card/tier function for UI & fx
	public bool GetCurrentTierAndRarity( out TierModel tierModel, out CardAsset.Quality eCardQuality )
	{
		// Defaults are null and Common. The method returns true only when a current card model
		// exists, in which case its quality is reported.
		tierModel = null;
		eCardQuality = CardAsset.Quality.Common;

		if( m_cardManager != null )
		{
			tierModel = m_cardManager.GetLatestUnlockedTierModel();

			if( m_gameContext.currentCardModel != null )
			{
				eCardQuality = m_gameContext.currentCardModel.eQuality;

				return true;
			}
		}

		return false;
	}

	public int GetScoreAllowedErrors()
	{
		TierModel tierModel;
		CardAsset.Quality eCardQuality;
		// Each score getter returns 0 when there is no current card.
		if( GetCurrentTierAndRarity( out tierModel, out eCardQuality ) )
		{
			return tierModel.GetScoreAllowedErrors( eCardQuality );
		}

		return 0;
	}

	public int GetScorePrefilledErrorMalus()
	{
		TierModel tierModel;
		CardAsset.Quality eCardQuality;
		if( GetCurrentTierAndRarity( out tierModel, out eCardQuality ) )
		{
			return tierModel.GetScorePrefilledErrorMalus( eCardQuality );
		}

		return 0;
	}

	public int GetScoreErrorPenaltyPoints()
	{
		TierModel tierModel;
		CardAsset.Quality eCardQuality;
		if( GetCurrentTierAndRarity( out tierModel, out eCardQuality ) )
		{
			// The penalty is scaled by the current card's cell points. For example, 3 penalty
			// points with 20 cell points gives 60.
			int nCellPoints = m_gameContext.currentCardModel.GetCurrentCellPoints();
			return tierModel.GetScoreErrorPenaltyPoints( eCardQuality ) * nCellPoints;
		}

		return 0;
	}

	public int GetScoreLineEndPoints()
	{
		TierModel tierModel;
		CardAsset.Quality eCardQuality;
		if( GetCurrentTierAndRarity( out tierModel, out eCardQuality ) )
		{
			return tierModel.GetScoreLineEndPoints( eCardQuality );
		}

		return 0;
	}

	public int GetScoreColorEndPoints()
	{
		TierModel tierModel;
		CardAsset.Quality eCardQuality;
		if( GetCurrentTierAndRarity( out tierModel, out eCardQuality ) )
		{
			return tierModel.GetScoreColorEndPoints( eCardQuality );
		}

		return 0;
	}

	public int[] GetScorePointsCellPoints(bool bBaseValue = false)
	{
		int[] anCellPoints = null;

		// The base value reads the card's level 0 points; otherwise its current points are used.
		if( m_gameContext.currentCardModel != null )
		{
			if(bBaseValue)
				anCellPoints = m_gameContext.currentCardModel.GetLevelScorePointsCellPoints( 0 );
			else
				anCellPoints = m_gameContext.currentCardModel.GetCurrentScorePointsCellPoints();
		}

		if( anCellPoints != null && anCellPoints.Length > 0 )
			return anCellPoints;

		// With no card or an empty array, the fixed default 50, 100, 150 is returned.
		return new int[] { 50, 100, 150 };
	}

	public int GetScorePrefillPoints()
	{
		TierModel tierModel;
		CardAsset.Quality eCardQuality;
		if( GetCurrentTierAndRarity( out tierModel, out eCardQuality ) )
		{
			int nPrefillPenalty = tierModel.GetScorePrefilledErrorMalus( eCardQuality );
			int nErrorPenalty = tierModel.GetScoreErrorPenaltyPoints( eCardQuality );
			int nCurrentCellPoints = m_gameContext.currentCardModel.GetCurrentCellPoints();

			// The three factors are multiplied together. For example, a malus of 2, an error
			// penalty of 10 and 5 cell points give 100.
			return nPrefillPenalty * nErrorPenalty * nCurrentCellPoints;
		}

		return 0;
	}

	public GameInventory.Chest GetChestDisplay( GameInventory.Chest eChest, int nSlot )
	{
		if( eChest == GameInventory.Chest.Tutorial )
		{
			// For tutorial chests, a slot of 0 or more looks up that slot's tutorial chest, and a
			// negative slot uses the current one. Its configured type is shown when found.
			MetaTutoChest metaTutoChest = nSlot >= 0 ? m_tutoManager.GetTutoChestBySlot( nSlot ) : m_tutoManager.GetCurrentTutoChest();
			if( metaTutoChest != null )
				return metaTutoChest.m_eChestType;
		}

		return eChest;
	}

	public void Save( GameSave.Context eContext )
	{
		// Requests are ignored while bTestingGrid is true.
		if( bTestingGrid )
			return;

		// Only records the request; Update writes the save on the next frame after init.
		m_eLastSaveContext = eContext;
		m_bNeedSave = true;
	}

	public bool IsLoggedInWithFacebook()
	{
		// Needs both an active social login and a stored id in the save.
		return m_socialManager.bLoggedIn && !string.IsNullOrEmpty( m_gameSave.m_sFacebookId );
	}
	
	//---------------------------------------------------------------------------
	// Leaderboard
	public bool HasLeaderBoardFeatureEnabled()
	{
		return true;
	}
	
	/// <summary>
	/// A no-op until GameState exists.
	/// </summary>
	public void CardsDataRefreshed()
	{
		// Refresh current menu if we are on card grid
		if( m_gameState != null )
			m_gameState.MenusNeedDataRefresh();
	}
	
	/// <summary>
	/// Unlocks a locked card by adding one occurrence, grants its practice tickets when that
	/// succeeds, and queues and sends the card update with those tickets.
	/// </summary>
	private void CheckUnlockCard( CardModel cardModel )
	{
		// in case it is dropped by the chest
		if( cardModel != null && cardModel.bIsLocked )
		{
			GameInventory.GameItem[] practiceReward = null;
			// The practice tickets are queued offline and sent together with the card info update.
			if( cardModel.AddOccurrences( 1 ) )
			{
				GameInventory.GameItem practiceTickets = AddCardPracticeTickets( cardModel.GetId(), "Tutorial", GameInventory.ItemSource.Tutorial );
				practiceReward = new GameInventory.GameItem[] { practiceTickets };

				// save practice tickets in offline manager
				m_offlineActionManager.AddItemAdd( practiceTickets );
			}

			m_offlineActionManager.AddCardUpdate( cardModel );
			m_networkManager.CardInfoUpdate( cardModel, null, practiceReward );
		}
	}

	private GameInventory.GameItem AddCardPracticeTickets( uint nCardId, string sContextId, GameInventory.ItemSource eSource )
	{
		// Grants the starting number of practice tickets for the card, tracks them and adds them
		// to the inventory, then returns the item so callers can queue or send it.
		GameInventory.GameItem practiceTickets = new GameInventory.GameItem( GameInventory.ItemType.CardPractice, (int)nCardId, GameParams.CARD_PRACTICES_START, eSource );
		if( m_trackingManager != null )
		{
			m_trackingManager.EventItemIn( sContextId, null, practiceTickets, eSource.ToString(), null);
		}

		m_gameInventory.AddItem( practiceTickets );
		return practiceTickets;
	}
}

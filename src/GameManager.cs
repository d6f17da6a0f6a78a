// GameManager.cs

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using UnityEngine;
using UnityEngine.UI;


using TMPro;

/// <summary>
/// Runs one play session of the colour grid. It builds the level model, view and controller, turns
/// controller events into view, score and sound updates through OnGameEvent, and runs the timed
/// sequences as coroutines: drawing, errors, power launches, grid rotation, last colour and end of
/// game. Many of these coroutines wait on the shared busy flags and counters below before they
/// touch the grid, so their effective order comes from those flags rather than from the order in
/// which they were started.
/// </summary>
public class GameManager : lwBaseBehaviour
{
	/// <summary>
	/// Signature handed to LevelController so it can turn a pointer position into grid coordinates.
	/// GetCellGridFromPos is the instance passed in InitGameRoutine.
	/// </summary>
	public delegate Vector2 GetCellGridFromPosDlg( Vector3 vWorldPos );

	/// <summary>
	/// Tells GetBonusFreeCellId which caller it serves. Points and Power choose the locked-cell
	/// rule, and RandomReveal merges its two searches into a single callback.
	/// </summary>
	public enum BonusFreeCellType
	{
		Points,
		Power,
		RandomReveal,

		/// <summary>
		/// Sentinel that follows the real values; no branch shown here tests it.
		/// </summary>
		Count
	}

/////////////////////////////
//		Constants
/////////////////////////////
	private const float FTUE_MASK_FADE_TIME = 0.5f;

	// The game manager
	private GameSingleton			m_pGame					= null;

	// Game Instances
	private LevelModel				m_levelModel			= null;
	/// <summary>
	/// Built in InitGameRoutine once the model and view exist; OnDestroy calls its Destroy and
	/// clears it. Most handlers reach the GridController through it without a null check, so they
	/// rely on initialisation having finished.
	/// </summary>
	private LevelController			m_levelController		= null;
	/// <summary>
	/// Either reused from the context's currentLevelView or instantiated from the first View
	/// prefab. It is stored back into the context, so a later start of the level can pick up the
	/// same view.
	/// </summary>
	private LevelView				m_levelView				= null;

	// Texts (not optimized)
	private GameTextManager			m_textManager			= null;

	// Turning Grid 
	private RotationParameters		m_turningGridWarningParameters = null;
	/// <summary>
	/// Timing and angle curve for the full quarter turn, while m_turningGridWarningParameters
	/// drives the smaller warning turn. Both stay null on levels without the Turning option.
	/// </summary>
	private RotationParameters		m_turningGridParameters = null;
	/// <summary>
	/// Parent of the rotation effects, placed under the grid view. InternalRotateTrailFxRoutine
	/// spins this root around the grid centre rather than moving each effect on its own.
	/// </summary>
	private GameObject				m_turningGridFxRoot		= null;
	/// <summary>
	/// Four effect instances, one per grid corner. Indices 2 and 3 are switched off when
	/// ComputeGridRotationFxPositions finds no matching third or fourth corner.
	/// </summary>
	private GameObject[]			m_turningGridFxs		= null;
	/// <summary>
	/// Every TrailRenderer found under the effect root. They stay disabled except between the
	/// StartTrail and StopTrail rotation events.
	/// </summary>
	private TrailRenderer[]			m_turningTrailRenderers	= null;

	// Power Up Params
	private PowerUpManager			m_powerUpManager		= null;

	// Points Params
	private PointsCellManager		m_pointsCellManager		= null;

	// Power Params
	private PowerCellManager		m_powerCellManager		= null;

	// Cells params
	private CellErrorAnim			m_cellErrorAnim			= null;

	// Coroutines
	private Coroutine				m_gameDurationUpdateRoutine = null;
	/// <summary>
	/// Non-null while UpdateScoreMultiplierDurationRoutine runs. SetScoreMultiplier starts a new
	/// routine only when this is null, and the routine clears it when it exits.
	/// </summary>
	private Coroutine				m_scoreMultiplierRoutine	= null;

	// Sounds
	private SoundItem				m_soundMultiplierLoop	= null;

	// Last Color params
	private LastColorAsset			m_lastColorParams		= null;

	// Cheat Code stuffs
	private int						m_nCheatScore			= -1;

	// Game logic
	private uint					m_nMoveCounter			= 0;

	// For all kind games: Malus Incoming Couounter
	private int						m_nMalusIncoming		= 0;

	// Count power's animation in progress
	private int						m_nLaunchingPowerUpsCount = 0;

	// Count drawing step
	private int						m_nDrawingActionCount	= 0;

	// Only process the endgame's billard shot
	private bool					m_isProcessingEndGame	= false;

	// During random reveal, disable input
	private bool					m_bIsRevealingRandomCells = false;

	// Is Pattern Breaking in progress
	private bool					m_bIsBreakingPattern	= false;

	// Is Turning grid in progress
	private bool					m_bIsRotatingGrid		= false;

	// Is in Last color mode
	private bool					m_bIsInLastColorAnimation = false;
	/// <summary>
	/// Read on every frame by UpdateGameDurationRoutine to decide whether running out of time
	/// should ask the player to continue.
	/// </summary>
	private bool					m_bIsATimedLevel		= false;

	/// <summary>
	/// Handle of the latest full rotation. Mutual exclusion between rotations goes through
	/// m_bIsRotatingGrid, not through this handle.
	/// </summary>
	private Coroutine				m_rotateGridRoutine		= null;
	/// <summary>
	/// Handle of the pending warning rotation, kept so RotateGridRoutine can stop it before the
	/// real turn starts.
	/// </summary>
	private Coroutine				m_preRotateGridRoutine	= null;

	// TUTO FTUE
	public TutoManager.GridInfo GetGridInfo()
	{
		// Packs references to the live grid objects for the tutorial manager, which gets this
		// method as its grid info delegate in AttachTutoDelegate. The two manager fields may be
		// null on levels where they were never created.
		TutoManager.GridInfo gridInfo = new TutoManager.GridInfo()
		{
			m_gridModel			= m_levelModel.gridModel,
			m_gridController	= m_levelController.gridController,
			m_pointsCellManager	= m_pointsCellManager,
			m_powerCellManager	= m_powerCellManager,
		};

		return gridInfo;
	}

	// TUTO FTUE
	public string GetPixPath( uint nCateg, uint nPixTheme )
	{
		// Both values are padded to two digits, theme first: theme 3 with category 12 gives
		// PixelArts/pixelarts_03_12.tex.
		return string.Format("PixelArts/pixelarts_{0:D2}_{1:D2}.tex", nPixTheme, nCateg);
	}

	// TUTO FTUE => Shouldn't be there !
	public void SetScoreMultiplier( int scoreMultiplier, float duration )
	{
		// Durations add up: collecting a 5 second multiplier while 3 seconds remain leaves 8
		// seconds.
		m_pGame.stats.bonusScoreMultiplierRemainingDuration += duration;
		// A multiplier of 1 means none is active, so the new value replaces it; otherwise the
		// values add. From 1, taking x2 gives 2; taking x3 while at 2 gives 5.
		m_pGame.stats.bonusScoreMultiplier = (m_pGame.stats.bonusScoreMultiplier == 1) ? scoreMultiplier : m_pGame.stats.bonusScoreMultiplier + scoreMultiplier;

		// Only one countdown runs at a time. Further calls just lengthen the shared remaining
		// duration that the running countdown reads.
		if( m_scoreMultiplierRoutine == null )
		{
			m_scoreMultiplierRoutine = StartCoroutine( UpdateScoreMultiplierDurationRoutine() );
		}
	}

	public bool IsLaunchingPowerUps()
	{
		// The counter rises at the start of MoveOnGridRoutine and falls at its end, so this stays
		// true while any power icon is still travelling. Brick, bonus, rotation and end-of-game
		// routines wait on it before they change the grid.
		return ( m_nLaunchingPowerUpsCount > 0 );
	}

	public bool IsDrawing()
	{
		// True while a draw animation started by MakeDraw is still within its computed play time.
		// LastColorModeRoutine waits for the count to reach zero.
		return ( m_nDrawingActionCount > 0 );
	}

	/// <summary>
	/// Registers both cheat code callbacks and caches the game singleton and the last colour
	/// settings before Start runs. OnDestroy removes the same two callbacks.
	/// </summary>
	private void Awake()
	{
		// Listen
		GameSingleton.AddCheatCodeCbk					( OnCheatCode );
		GameSingleton.AddSpecialCheatCodeCbk			( OnSpecialCheatCode );

		m_pGame							= lwSingletonMonoBehaviour<GameSingleton>.instance;

		// The first LastColor asset supplies every delay and state list used by the last colour
		// and end-of-game sequences.
		m_lastColorParams				= lwAssetHolder.GetArrayAssetElement<LastColorAsset>( "LastColor", 0 );
		
	}

	/// <summary>
	/// Start is a coroutine, so the whole initialisation can wait across frames.
	/// </summary>
	private IEnumerator	Start()
	{
		// Stats are started for the level only when nothing has initialised them yet; stats that
		// already exist are left as they are.
		if( !m_pGame.stats.IsInit() )
		{
			m_pGame.stats.StartLevel( m_pGame.context.bTutoLevel, m_pGame.GetScorePrefillPoints() );
		}
		
		yield return InitGameRoutine();
	}


	/// <summary>
	/// Invoked by name from CheckSimulatedLevel. The tutorial manager is told first, then automatic
	/// solver inputs are fed to the grid.
	/// </summary>
	private void SimulateWin()
	{
		m_pGame.tutoManager.SimulateWin();
		SimulateWinGame();
	}

	/// <summary>
	/// Sets up one level in a fixed order. It copies the model; starts the tutorial and the timer;
	/// creates or reuses the view; builds the rotation effects, the controller and the bonus
	/// managers. It then plays the intro, builds the HUD, wires the input delegates, and finally
	/// starts the game and the first power sequence. Each later step uses objects built by an
	/// earlier one.
	/// </summary>
	private IEnumerator InitGameRoutine()
	{
		GameContext context = m_pGame.context;
		// We can skip all
		m_isProcessingEndGame			= false;

		while( context.currentLevelModel == null ) yield return null;

		// Start of the load time reported with EventLevelLoaded once StartGame has run. The wait
		// for a level model just above is not included.
		float fTime = Time.realtimeSinceStartup;
		// First Create a editable copy
		m_levelModel					= new LevelModel( context.currentLevelModel );

		// Cached once per start. MakeDraw and LastColorModeRoutine check the option on the model
		// directly instead.
		m_bIsATimedLevel				= m_levelModel.HasOptionsDefined( Level.Options.Timed );

		// Check First steps
		bool bFirstStepsDone			= m_pGame.tutoManager.bFirstStepsDone;

		// Both stay null unless a tutorial is on. Together they later choose between a tutorial
		// animation, a new feature popup and the plain curtain opening.
		TutoGrid.NewFeatureData    pNewFeatureData = null;
		string sTutoAnimationName = null;

		// Launch tuto if Necessary
		if( m_pGame.tutoManager.bTutoOn )
		{
			m_pGame.tutoManager.	CheckTutoOnEnterCoreloop();

			pNewFeatureData =	m_pGame.tutoManager.GetNewFeatureData();
			sTutoAnimationName = m_pGame.tutoManager.GetAnimationName();

			// Change Level Goal if the force score exists
		 	int nTutoScoreGoal = m_pGame.tutoManager.GetForcedScorGoal();
			 // A negative value means no forced goal. The three goals are the forced goal plus
			 // prefill points, then 1.5 times and 2 times that sum. A forced 1000 with 200 prefill
			 // gives 1200, 1800 and 2400.
			 if( nTutoScoreGoal >= 0 )
			 {
				 nTutoScoreGoal += m_pGame.GetScorePrefillPoints();
				 m_pGame.context.ForceLevelScoreGoal( nTutoScoreGoal , Mathf.RoundToInt(nTutoScoreGoal * 1.5f), nTutoScoreGoal * 2);
			 }
		}

		// Launch Time counter
		if( m_gameDurationUpdateRoutine != null ) StopCoroutine( m_gameDurationUpdateRoutine );
		// Any previous timer routine is stopped first, so only one of them accumulates duration.
		m_gameDurationUpdateRoutine				= StartCoroutine( UpdateGameDurationRoutine() );

		// Generate Cell View Params
		GameParams.RandomizeCellViewParameters();

		// Reset moveCounter
		m_nMoveCounter							= 0;

		// The copy was made above, so this fallback runs only if that constructor left the field
		// null; an empty model is then initialised instead.
		if( m_levelModel == null )
		{
			// First Create a editable copy
			m_levelModel						= new LevelModel();
			m_levelModel.Init( null );
		}
		else
		{
			// Change Palette
			if( m_levelView != null )
			{
				// When the instance already holds a view, that view gets the current palette
				// before the grid restarts.
				m_levelView.RegeneratePalette( m_pGame.constantColorPalette, m_pGame.context.paletteColorArray );
			}

			// Check tuto behavior
			CheckForceGreyByTuto();
		}

		// The grid model is restarted on every entry, whether the level model is new or reused.
		GridModel gridModel						= m_levelModel.gridModel;
		// Restart GridModel
		gridModel.Restart();

		// Reuse previous view
		m_levelView								= m_pGame.context.currentLevelView;

		// With no view left by a previous play, one is created from the first View prefab and
		// initialised. Otherwise only the HUD grid is rebuilt against the restarted model.
		if( m_levelView == null )
		{
			// Create the View
			GameObject gridViewPrefab			= lwAssetHolder.GetArrayAssetElement<GameObject>( "View", 0 );
			m_levelView							= GameObject.Instantiate<GameObject>(gridViewPrefab).GetComponent<LevelView>();

			// Init the View
			m_levelView.Init					( m_levelModel, m_pGame.constantColorPalette, m_pGame.context.paletteColorArray );
		}
		else
		{
			// Restart HUD
			m_levelView.hud.RestartGrid( gridModel,
	                                     m_levelView.currentPaletteModel,
	                                     m_pGame.constantColorPalette );
		}

		// Storing the view in the context lets the next start of this level reuse it; OnDestroy
		// clears it again.
		m_pGame.context.currentLevelView		= m_levelView;

		// Init Turning Animation Params
		if( m_levelModel.HasOptionsDefined( Level.Options.Turning ) )
		{
			// Only turning levels load the rotation assets and build the effects. The else branch
			// nulls these fields so that later code can test them for null.
			m_turningGridWarningParameters      = lwAssetHolder.GetArrayAssetElement<RotationParameters>( "GridPreRotation", 0 );
			m_turningGridParameters			    = lwAssetHolder.GetArrayAssetElement<RotationParameters>( "GridRotation", 0 );

			GameObject gridRotationFxPrefab		= lwAssetHolder.GetArrayAssetElement<GameObject>( "View", 20 );
			m_turningGridFxRoot                 = new GameObject("TurningFxRoot ");

			// The root is parented without keeping its world position and then zeroed, so it
			// follows the grid view's transform exactly.
			m_turningGridFxRoot.transform.SetParent( m_levelView.gridView.transform, false );
			m_turningGridFxRoot.transform.localPosition = Vector3.zero;
			m_turningGridFxRoot.transform.localRotation = Quaternion.identity;
			m_turningGridFxRoot.transform.localScale = Vector3.one;

			// One effect per grid corner. InternalRotateTrailFxRoutine addresses indices 0 to 3
			// directly, so the length has to stay four.
			m_turningGridFxs					= new GameObject[4];

			int fxIndex = 0;

			while( fxIndex < m_turningGridFxs.Length )
			{
				m_turningGridFxs[ fxIndex ] = (GameObject)Instantiate( gridRotationFxPrefab );
				m_turningGridFxs[ fxIndex ].transform.SetParent( m_turningGridFxRoot.transform, false );
				m_turningGridFxs[ fxIndex ].transform.localPosition = Vector3.zero;
				m_turningGridFxs[ fxIndex ].transform.localRotation = Quaternion.identity;
				m_turningGridFxs[ fxIndex ].transform.localScale = Vector3.one;

				++fxIndex;
			}

			// The true flag includes inactive children, so trails under effects that are later
			// switched off are still collected.
			m_turningTrailRenderers				= m_turningGridFxRoot.GetComponentsInChildren<TrailRenderer>( true );

			int nTrailRendererCount = m_turningTrailRenderers.Length;
			int trailRendererIndex = 0;

			// Trails start disabled, so nothing is drawn until a StartTrail rotation event.
			while( trailRendererIndex < nTrailRendererCount )
			{
				m_turningTrailRenderers[ trailRendererIndex ].enabled = false;
				++trailRendererIndex;
			}
		}
		else
		{
			m_turningGridWarningParameters = null;
			m_turningGridParameters		= null;
			m_turningGridFxs				= null;
			m_turningTrailRenderers			= null;
		}

		// Create cell error anim
		GameObject cellErrorAnimationPrefab			= lwAssetHolder.GetArrayAssetElement<GameObject>( "View", 21 );
		// A fresh error animation is created on each start. It is moved under the HUD once the HUD
		// exists, further down.
		m_cellErrorAnim								= GameObject.Instantiate<GameObject>(cellErrorAnimationPrefab).GetComponent<CellErrorAnim>();

		// Set Color Palette for Restart&Next
		m_pGame.context.paletteColorArray			= m_levelView.currentPaletteModel.colorsCopy;

		// Fade Login
		CanvasGroup canvasGroup						= m_levelView.GetComponent<CanvasGroup>();
		// A view without a CanvasGroup simply appears. Otherwise its alpha starts at zero and
		// fades in.
		if( canvasGroup != null )
		{
			// First hide
			canvasGroup.alpha						= 0.0f;
			SelreniaTools.FadeIn( canvasGroup, GameConstants.FADE_DURATION );
		}

		// Can do last color
		bool bTutoForceLastColor					= m_pGame.tutoManager.IsTutoBehavior( TutoManager.BooleanBehavior.TUTO_FORCE_LAST_COLOR );
		// When it is set, Last Color Animation cues the Game Win popup. No Game Win popup, no Last Color Animation.
		bool bTutoNoLastColor						= m_pGame.tutoManager.IsTutoBehavior( TutoManager.BooleanBehavior.TUTO_NO_LAST_COLOR );

		// Last colour runs once the first steps are done, or when a tutorial forces it, and never
		// when a tutorial forbids it. For example, first steps not done, force flag set and
		// no-last-colour flag clear gives true.
		bool bCanLaunchLastColor					= ( bFirstStepsDone || bTutoForceLastColor )
													&& ! bTutoNoLastColor;

		// Grey cells are turned off only on tutorial levels whose tutorial does not ask for them.
		bool bTutoNoGrey							= context.bTutoLevel && !m_pGame.tutoManager.IsTutoBehavior( TutoManager.BooleanBehavior.TUTO_GREYEDCELL );

		// Create the Controller
		m_levelController							= new LevelController( m_levelModel,
		                                                                   m_levelView,
		                                                                   bTutoNoGrey,
		                                                                   bCanLaunchLastColor,
		                                                                   new GetCellGridFromPosDlg(GetCellGridFromPos),
		                                                                   new LevelController.EventDelegate(OnGameEvent) );

		// Add Power Up
		if( bFirstStepsDone )
		{
			// Choose Card
			if( ! m_pGame.context.bIsInQuickPlay )
			{
				// Ensure a chest is selected
				if( m_pGame.shuffleManager.eChosenChestType == GameInventory.Chest.Count )
				{
					// Count marks that no chest was chosen. Bag is then used as the default, so
					// the reward code in FinishGame always has a type to switch on.
					m_pGame.shuffleManager.ForceChosenChestType( GameInventory.Chest.Bag );
				}

				if( m_pGame.shuffleManager.cardModel == null && ! m_pGame.bTestingGrid )
				{
					// Outside grid tests, a missing card model is replaced by forcing the card
					// with id 1, so later card lookups have a model to read.
					m_pGame.shuffleManager.ForceCardModel( 1 );
				}

				// On tutorial levels with no meta tutorial win chest, a shuffle is forced on the
				// current card and chest type, using the fixed arguments listed.
				if( context.bTutoLevel && m_pGame.tutoManager.eMetaTutoWinChest == GameInventory.Chest.Count )
				{
					m_pGame.tutoManager.ForceShuffle( m_pGame.shuffleManager.cardModel.GetId().ToString(), 
						                              m_pGame.shuffleManager.eChosenChestType, 
													  10, 
					                                  null, 
													  true, 
													  true );
				}
			}

			// Use the current Card View
			bool bUsePowerUps = ( lwSingletonMonoBehaviour<GameSingleton>.instance.context.gameMode == GameContext.GameMode.Classic )
									&& ( !context.bTutoLevel || m_pGame.tutoManager.NeedHudTutoPart(ClassicHUD.HudTutoPart.PowerUps) )
									// Some time old Level are not updated, the check the card !
									&& m_pGame.context.currentCardModel != null;

			// Power ups need classic mode, a current card, and either no tutorial or a tutorial
			// that shows the power up HUD part. Otherwise m_powerUpManager and m_powerCellManager
			// stay null, and every power path skips through its null check.
			if( bUsePowerUps )
			{
				// The power up manager receives the reveal and power-to-points callbacks. The
				// power cell manager receives the free-cell finder and the controller's fill
				// callback, which ties power effects back to this class.
				m_powerUpManager					= new PowerUpManager( RevealCells, ConvertPowersIntoPoints );
				m_powerCellManager					= new PowerCellManager( m_pGame.context.currentCardModel, m_powerUpManager, GetPowerBonusFreeCellId, m_levelController.gridController.OnPowerUpFilled );
				m_powerCellManager.Init				( gridModel.cellArray, m_levelView.gridView.cellArray );
			}

			// Add points
			PointsCellManager.Type eType			= ( m_pGame.tutoManager.IsTutoBehavior( TutoManager.BooleanBehavior.TUTO_NO_BONUS ) ?
														PointsCellManager.Type.Disable :
														PointsCellManager.Type.Standard );
			// Check for specific case, nothing forbidden  !
			if( eType == PointsCellManager.Type.Standard && m_pGame.tutoManager.IsTutoBehavior( TutoManager.BooleanBehavior.TUTO_BONUS_CYCLE_REDUCED ) )
			{
				// A reduced bonus cycle tutorial selects the Tutorial type, which also makes
				// GetBonusFreeCellId refuse locked cells.
				eType								= PointsCellManager.Type.Tutorial;
			}

			// The points manager is built only once the first steps are done. Before that, every
			// points path is skipped through its null check.
			m_pointsCellManager						= new PointsCellManager( GetPointBonusFreeCellId,
																			 eType,
																			 m_pGame.context.levelGoals,
			                                                                 m_pGame.tutoManager.GetForcedBonusCellData() );
			m_pointsCellManager.Init				( gridModel.cellArray, m_levelView.gridView.cellArray );
		}

		// Wait next Frame
		yield return null;

		// Track Load Timer
		m_pGame.StopSample		( WatchTimers.Context.Coreloop );

		// Chose the Intro Animation
		bool bNewFeature		= ( pNewFeatureData != null && ! string.IsNullOrEmpty( pNewFeatureData.m_sPrefabName ) );
		// A tutorial animation takes priority over a new feature popup. With neither, the curtains
		// simply open below.
		bool bTutoAnimation		= ! string.IsNullOrEmpty( sTutoAnimationName );
		if( bTutoAnimation )
		{
			m_pGame.tutoManager.LaunchTutoAnimation( sTutoAnimationName, m_levelView.transform );

			// Continues only once the animation reports that it has started.
			while( ! m_pGame.tutoManager.tutoAnimation.bIsAnimationStarted )
			{
				yield return null;
			}
		}
		else if( bNewFeature )
		{
			// Cleared by the popup's close callback; the routine blocks until then.
			bool bWait = true;
			m_pGame.context.currentMenu.OpenPopup<NewFeatureMenu>( GameEnums.MenuPrefab.NewFeature,
				menu => {
					menu.Init( pNewFeatureData, () => 
					{ 
						bWait = false; 
					} );

					if( ! string.IsNullOrEmpty( pNewFeatureData.m_sTrackingName ) )
					{
						m_pGame.tracking.EventFunnel( pNewFeatureData.m_nTrackingStep, pNewFeatureData.m_sTrackingName );
					}
				}, "Popup" );

			// The curtains open behind the popup, so the popup is shown over the game.
			m_pGame.curtains.Open( CurtainsTransition.TargetScene.Game );

			while( bWait ) yield return null;
		}

		// Wait the Hud
		if( ! bNewFeature )
		{
			// Without a popup the curtains are opened here; with one they were already opened
			// above, so they are never opened twice.
			m_pGame.curtains.Open( CurtainsTransition.TargetScene.Game );
		}

		// Start Sequence
		m_levelController.ShowGrid( 0 );
		// Wait end of curtain opening
		while( ! m_pGame.curtains.isOpened && !bTutoAnimation) yield return null;

		// Create HUD
		m_levelView.CreateHUD();
		yield return null;	// wait hud prefab creation to compute its bounding

		// Wait end of Grid & Colors animation 
		while( ! m_levelView.gridView.fxManagerView.bIsReady ) yield return null;

		// Prepare Hud for animation
		m_levelController.PrepareHUD();

		// Set events
		m_levelView.hud.SetEventDlg( new HUD.OnHudEvents(m_levelController.gridController.OnHudEvent) );
		// HUD events and drags go straight to the grid controller. LastColorModeRoutine later
		// removes the drag delegate.
		m_levelView.hud.SetDragDlg( new HUD.OnDragEvents(m_levelController.gridController.OnDragEvent) );

		// Test INIT TUTO
		AttachTutoDelegate();

		// Force Power Fill
		float fStartFillPower = m_pGame.tutoManager.GetForcedPowerFill();
		// A negative forced fill means none. Only manual selection refills each power slot and its
		// card gauge to that value; the other trigger types ignore it.
		if( m_powerCellManager != null && fStartFillPower >= 0 )
		{
			switch( GameParams.POWER_TRIGGER_TYPE )
			{
				case GameEnums.PowerTriggertype.Automatic:
				case GameEnums.PowerTriggertype.ManualRandom:
					break;
				case GameEnums.PowerTriggertype.ManualSelection:
				{
					var card = m_levelView.GetHud<ClassicHUD>().card;
					if( card != null )
					{
						for( int i = 0; i < m_powerCellManager.nPowerCount; ++i )
						{
							m_powerCellManager.RefillCycleCell( i, fStartFillPower );
							card.SetProgress( fStartFillPower, false, 0, i );
						}
					}
					break;
				}
			}
		}

		// Start the HUD
		if( m_powerUpManager != null )
		{
			// The power up manager needs the HUD to show its state, so it is attached only after
			// the HUD exists.
			m_powerUpManager.SetHud( m_levelView.GetHud<ClassicHUD>() );
		}

		// Fix cell error parent
		m_cellErrorAnim.transform.SetParent( m_levelView.hud.transform, false );

		// Init Text Manager
		if( lwSingletonMonoBehaviour<GameSingleton>.instance.context.gameMode == GameContext.GameMode.Classic )
		{
			// Floating score texts need the classic HUD styles. In other modes m_textManager stays
			// null.
			m_textManager = new GameObject("TextManager").AddComponent<GameTextManager>();
			lwTools.SetParent( m_textManager.transform, transform, Vector3.zero, Vector3.one );
			ClassicHUD classicHud = m_levelView.GetHud<ClassicHUD>();
			m_textManager.Init( classicHud.transform );
			m_textManager.AddStyle( "Score", classicHud.txtCellPoint );
			m_textManager.AddStyle( "Multiplier", classicHud.txtMultiplierPoint );
			m_textManager.AddStyle( "LastColor", classicHud.txtLastColorPoint );
		}

		// Start
		m_levelController.StartGame();

		// End Load Sample
		m_pGame.tracking.EventLevelLoaded( Time.realtimeSinceStartup - fTime );

		// Hide Main Menu
		m_pGame.headMenu.PlayState( HeadMenu.AnimState.Hide );
		// Menus are hidden here and again on the START event, so they end up hidden whichever
		// comes first.
		m_pGame.footMenu.Enable( false );

        // Half a second passes before the starting power cells are placed.
        yield return new WaitForSeconds( 0.5f );

		// Animate Power Sequence
		if( m_powerCellManager != null )
		{
			// Check first
			switch( GameParams.POWER_TRIGGER_TYPE )
			{
				// Only automatic and manual random triggering place starting power cells. Manual
				// selection ends the routine here.
				case GameEnums.PowerTriggertype.Automatic:
				case GameEnums.PowerTriggertype.ManualRandom:
					break;
				default:
					yield break;
			}

			// When at least one start cell was placed, the controller launches the first power,
			// which raises LAUNCH_FIRST_POWER for the card.
			m_powerCellManager.AddStartCells( MoveOnGridRoutine,
			                                  OnPowerArrived,
			                                  nCellList =>
			                                  {
													// Wait Start
													if( nCellList.Count > 0 )
													{
														m_levelController.gridController.LaunchFirstPower();
													}
												},
			                                  m_pGame.tutoManager.GetForcedPowerCellId() );
		}
	}

	/// <summary>
	/// A tutorial flag can force locked, grey cells to be computed on the model, even where the
	/// level would normally show none.
	/// </summary>
	private void CheckForceGreyByTuto()
	{
		//////////////
		// Some Tuto Specials
		//////////////
		if( m_pGame.tutoManager.IsTutoBehavior( TutoManager.BooleanBehavior.TUTO_FORCE_GREYEDCELL ) )
		{
			m_levelModel.gridModel.ComputeLockedCells();
		}
	}

	/// <summary>
	/// Converts a screen position into grid coordinates through viewport and canvas space. Returns
	/// zero while no view exists.
	/// </summary>
	private Vector2	GetCellGridFromPos( Vector3 vMousePos )
	{
		Vector2 vCellGrid				= Vector2.zero;

		if( m_levelView != null )
		{
			Vector2 v2VPPos				= SelreniaTools.MouseToViewPortPosition( vMousePos );
			Vector2 pos					= m_levelView.ViewportToCanvasPosition( v2VPPos );
			vCellGrid					= m_levelView.gridView.GetCellGridFromPos( pos );
		}

		return vCellGrid;
	}

	/// <summary>
	/// Teardown runs once, keyed on m_pGame, which is nulled at the end. Coroutines stop first so
	/// none of them touches the objects destroyed below.
	/// </summary>
	protected override void OnDestroy()
	{
		if( m_pGame != null )
		{
			StopAllCoroutines();

			m_cellErrorAnim = null;

			if( m_levelController != null )
			{
				m_levelController.Destroy();
				m_levelController = null;
			}

			DetachTutoDelegate();

			m_levelModel = null;

			m_turningGridWarningParameters					= null;
			m_turningGridParameters = null;

			/////////////////
			// Stop sounds
			/////////////////
			if( m_soundMultiplierLoop != null ) 
			{
				// The looping multiplier sound would otherwise keep playing after the scene ends.
				m_soundMultiplierLoop.Stop();
				m_soundMultiplierLoop = null;
			}


			// UnListen
			GameSingleton.RemoveCheatCodeCbk						( OnCheatCode );
			GameSingleton.RemoveSpecialCheatCodeCbk					( OnSpecialCheatCode );

			if( m_pGame.context != null )
			{
				// Clearing the stored view stops the next InitGameRoutine from reusing a view that
				// is destroyed here.
				m_pGame.context.currentLevelView = null;
			}

			m_lastColorParams					= null;

			if( m_levelView != null )
			{
				// Clue objects are pooled and cells regrouped before the grid object itself is
				// destroyed.
				if( m_levelView.gridView != null )
				{
					// Destroy All Zones
					m_levelView.gridView.PoolClueObjects();
					m_levelView.gridView.cellArray.RegroupCells( true );

					Destroy( m_levelView.gridView.gameObject );
				}

				m_levelView.DestroyHUD();
				Destroy( m_levelView.gameObject );
				m_levelView		= null;
			}

			m_pGame = null;
		}

		base.OnDestroy();
	}

	/////////////////////////////////////////
	// Tuto
	/////////////////////////////////////////
	private void AttachTutoDelegate()
	{
		// Links the tutorial manager both ways. The grid controller asks it to approve HUD
		// buttons, level events and cell selections, and it sends tutorial events and grid info
		// requests back here.
		var tutoManager							= m_pGame.tutoManager;
		GridController gridCtrl					= m_levelController.gridController;

		gridCtrl.AddTestHudBtnDlg(				new GridController.TestHudBtn( tutoManager.TestHudBtn ) );
		gridCtrl.AddTestLevelEventDlg(			new GridController.TestLevelEvent( tutoManager.TutoTestLevelEvent ) );
		gridCtrl.AddTestSelectedCellDlg(		new GridController.TestSelectedCell( tutoManager.TutoTestSelectedCell ) );

		tutoManager.SetTutoEventDelegate( OnTutorialEvent );

		tutoManager.SetGridInfoDelegate( GetGridInfo );
	}

	private void DetachTutoDelegate()
	{
		// The singleton may already be gone during shutdown, so it is checked before anything is
		// read from it.
		if( lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid() )
		{
			var tutoManager = m_pGame.tutoManager;
			if( tutoManager != null )
			{
				tutoManager.SetTutoEventDelegate( null );

				tutoManager.SetGridInfoDelegate( null );

				if( m_levelController != null )
				{
					GridController gc = m_levelController.gridController;
					if( gc != null )
					{
						gc.RemoveTestHudBtnDlg( tutoManager.TestHudBtn );
						gc.RemoveTestLevelEventDlg( tutoManager.TutoTestLevelEvent );
						gc.RemoveTestSelectedCellDlg( tutoManager.TutoTestSelectedCell );
					}
				}
			}
		}
	}


	/// <summary>
	/// Routes tutorial step events: start applies a step's visual data, end and cancel revert it,
	/// and the last two events highlight a clue or set the score.
	/// </summary>
	private void OnTutorialEvent( TutoManager.TutorialEvent nEvent, string sTutoId, int nNumStep, object data )
	{
		// Timer steps carry no grid change, so they return before the model and view are read.
		if( nEvent == TutoManager.TutorialEvent.STEP_TIMER )
		{
			return;
		}

		GridModel	pGridModel = m_levelModel.gridModel;
		GridView	pGridView = m_levelView.gridView;

		switch( nEvent )
		{
			case TutoManager.TutorialEvent.STEP_START:
				{
					EnterTutoStep( data, pGridModel, pGridView );
				}
				break;

			case TutoManager.TutorialEvent.STEP_END:
				{
					ExitTutoStep( data, pGridModel, pGridView );
				}
				break;

			case TutoManager.TutorialEvent.STEP_CANCEL:
				{
					CancelTutoStep( data, pGridModel, pGridView );
				}
				break;

			case TutoManager.TutorialEvent.HIGHLIGHT_CLUE:
					// HIGHLIGHT_CLUE expects a clue coordinate and ADJUST_SCORE an int; data of
					// any other type throws at the cast.
					GridView.ClueCoordonate highlightValue = (GridView.ClueCoordonate)data;
					pGridView.HighlightClue( highlightValue );
					break;

			case TutoManager.TutorialEvent.ADJUST_SCORE:
					m_pGame.stats.SetScore( (int)data );
					break;
		}
	}



	/// <summary>
	/// True while the tutorial mask is shown or the grid view shows tutorial content for this
	/// colour. EnterTutoStep uses it to skip steps meant to show on their own.
	/// </summary>
	bool IsTutoShowingMaskOrHighlight( byte nColor )
	{
		if( m_levelView.GetHud<ClassicHUD>().m_tutoMask.isActiveAndEnabled )
		{
			return true;
		}
		return m_levelView.gridView.IsTutoShowingSomething( nColor );
	}

	/// <summary>
	/// Central switch for controller events. Each case casts its data to the type that event
	/// carries and then updates the view, HUD, stats or sound. Tutorial step views, EnterTutoStep
	/// and RevertVisualData also call it directly to pause, resume or trigger powers.
	/// </summary>
	private void OnGameEvent( LevelController.LevelEvent nEvent, object data )
	{
		// Quit occurs when ok hit during game OVER .!. There is no more gridView !
		if( nEvent == LevelController.LevelEvent.QUIT || m_levelView == null || m_levelView.gridView == null )
		{
			// QUIT and a missing grid view both return before any view member is read.
			return;
		}

		// Every case below reads these locals. gridCtrl is null only if the controller is gone,
		// yet most cases use it without a check.
		GridController gridCtrl  = m_levelController != null ? m_levelController.gridController : null;
		GridModel gridModel		= m_levelModel.gridModel;
		CellArrayModel cellModel= gridModel.cellArray;
		Palette pal				= m_levelView.currentPaletteModel;
		GridView gridView		= m_levelView.gridView;
		CellArrayView cellsView	= gridView.cellArray;

		switch( nEvent )
		{
			case LevelController.LevelEvent.COLR:	// Need For TUTO !
			{
				// Change the Color
				GridController.ColorChangeData	colorEvent = (GridController.ColorChangeData)data;

				// A colour change refreshes the grid, the HUD stack, error marks, locked cells and
				// power targets for the new colour, since each of these views shows only the
				// current colour's state.
				gridView.SelectColor		( colorEvent.nColorId, pal, colorEvent.bEndColor );
				m_levelView.hud.SelectColor	( colorEvent.nColorId, pal, colorEvent.bLastColor, colorEvent.bFirstColorSelected, colorEvent.bUpdateStack );

				cellsView.UpdateErrorOnCells		( cellModel, colorEvent.nColorId, pal );

				cellsView.UpdateLockedCells			( cellModel.GetLockedListForColor( colorEvent.nColorId ), m_levelView.bIsHudReady );
				cellsView.UpdatePowerUpTargetCells	( cellModel, gridCtrl.nCurrentColor, gridCtrl.bIsInPowerSelection );
				if( gridCtrl.bIsInPowerSelection )
				{
					cellsView.UpdatePowerUpText( gridView.turningAngle );
				}

				gridView.ManageTuto(GridView.TutoViewEvent.ChangeColor, colorEvent.nColorId);

				// Only player-made changes count toward the no-colour-change objective and play
				// the change sound.
				if( colorEvent.bFromInput )
				{
					m_pGame.stats.nRequestedColorChangedCount++;
					m_pGame.sound.PlayIngame( SoundManager.Ingame.ChangeColor, false, true );
				}
			}
			break;

			case LevelController.LevelEvent.SLCT:
				MakeSelect( data );
				break;

			case LevelController.LevelEvent.DRAW:
				MakeDraw( data );
				break;

			case LevelController.LevelEvent.ERROR:
				MakeError( data );
				break;

			case LevelController.LevelEvent.CLUE_END:
			{
				GridController.EndHintData	endHintData = (GridController.EndHintData)data;

				StartCoroutine		( ClueEndRoutine( endHintData ) );
			}
			break;

			// A completed row or column scores line end points in classic mode. Its sound is kept
			// out of last colour mode, where many lines finish at once.
			case LevelController.LevelEvent.ROWS:
			case LevelController.LevelEvent.COLS:
				if( m_pGame.context.gameMode == GameContext.GameMode.Classic )
				{
					DisplayAndAddScore( m_pGame.GetScoreLineEndPoints(), Color.white );
				}


				if( gridCtrl != null && ! gridCtrl.bIsInLastColor )
				{
					// play it out of last color !
					m_pGame.sound.PlayIngameColRowComplete();
				}

				break;

			case LevelController.LevelEvent.COLR_END:
			{
				GridController.ColorEndData endColorData	= (GridController.ColorEndData)data;
				
				// An empty colour id skips the stack update but still scores the colour end points
				// in classic mode.
				if( endColorData.nColorId != GameConstants.COLOR_EMPTY )
				{
					var vWorldPos = (Vector3)cellsView.GetCellPosition( endColorData.nCell );
					m_levelView.hud.colorStackMng.SetNumColorDone( endColorData.nColorId, vWorldPos, endColorData.bAutoChangeColor );
					if( gridCtrl != null && ! gridCtrl.bIsInLastColor )
					{
						// play it out of last color !
						m_pGame.sound.PlayIngameColorComplete();
					}
				}

				if( m_pGame.context.gameMode == GameContext.GameMode.Classic )
				{
					DisplayAndAddScore( m_pGame.GetScoreColorEndPoints(), Color.white );
				}
			}
			break;

			case LevelController.LevelEvent.COUNTER_CHANGE:
				{
					GridController.CounterData counterData = (GridController.CounterData)data;

					Vector2 v2CounterPos = Vector2.zero;

					// Premiere version => "Au dessus du cell counter"
					if( counterData.bViewPortPos )
					{
						// Viewport positions go through the same mouse-to-canvas conversion as
						// GetCellGridFromPos; other positions are used as they are.
						Vector2 vpPos = SelreniaTools.MouseToViewPortPosition( counterData.vPos );
						Vector2 canvasPos = m_levelView.ViewportToCanvasPosition( vpPos );
						v2CounterPos = canvasPos;
					}
					else
					{
						v2CounterPos = counterData.vPos;
					}

					Vector2 v2DrawPos = v2CounterPos;

					// The counter is drawn two cell heights above the point: with 40-unit cells,
					// that is 80 units higher.
					v2DrawPos = v2CounterPos + Vector2.up * (m_levelView.gridView.cellSize * 2);
					Color color		= pal.GetColor( counterData.nColorId );
					m_levelView.hud.cellCounterWhileDrawing.UpdateCounter( counterData.bEnable, counterData.nValue, v2DrawPos, color );
				}
				break;

			case LevelController.LevelEvent.LOCK:
			{
				// Locks are applied only after the draw animation, in UpdateLockRoutine.
				GridController.LockData	lockedData = (GridController.LockData)data;

				// Update HintCost
				StartCoroutine( UpdateLockRoutine( lockedData ) );
			}
			break;

			case LevelController.LevelEvent.SLCT_FIRST_CELL:
			{
				GridController.SelectFirstCellData SelectFirstCellData = (GridController.SelectFirstCellData)data;

				cellsView.SetFirstCell( SelectFirstCellData.nCellId );
			}
			break;

			case LevelController.LevelEvent.GAME_OVER:
			{
				// Call next level
				if( m_pGame.bTestingGrid )
				{
					// Grid tests move on to the next level; normal play goes to the menu and
					// passes the event data along.
					gridCtrl.OnHudEvent( HUD.Events.NextLevel, null );
				}
				else
				{
					gridCtrl.OnHudEvent( HUD.Events.Menu, data );
				}

				break;
			}

			case LevelController.LevelEvent.WIN:
				// WIN may arrive more than once. The flag makes FinishGame run once per start, and
				// it also ends the multiplier countdown.
				if( ! m_isProcessingEndGame )
				{
					m_isProcessingEndGame = true;

					// Last Color animation
					StartCoroutine( FinishGame() );
				}
				break;

			case LevelController.LevelEvent.WIN_PATTERN:
				// BreakPatternRoutine waits until the grid is idle on its own.
				StartCoroutine( BreakPatternRoutine() );
				break;

			case LevelController.LevelEvent.ASK_FOR_CONTINUE:
			{
				// Power tooltips and both kinds of input are turned off before the continue menu
				// opens, so no move lands behind it.
				ClassicHUD hud = m_levelView.GetHud<ClassicHUD>();
				hud.DisablePowerUpTooltips();
				gridCtrl.EnableInputs(false);
				gridCtrl.EnablePowerUpInput(false);

				// Event send when player could continue
				m_pGame.network.LevelHalt( m_pGame.shuffleManager.nCardId, m_pGame.stats.GetRetryCount() );

				ContinueMenu.InitParams initParams = (ContinueMenu.InitParams)data;
				hud.InitContinueMenu( initParams, m_pGame.context.bTutoLevel );
			}
			break;

			case LevelController.LevelEvent.MORE_BOMB_TURNS:
			{
				// Bomb turns are added on the model first, and its result then drives the view.
				int nTurnCount = (int)data;
				var addedBombPowerDatas = gridModel.AddMoreBombTurns( nTurnCount );
				gridView.AddMoreBombTurns( addedBombPowerDatas, nTurnCount );
			}
			break;

			case LevelController.LevelEvent.MORE_TIME:

				float fTimeAdded = (float)data;
				m_levelView.GetHud<ClassicHUD>().AddMoreTime( fTimeAdded );

				break;

			case LevelController.LevelEvent.PAUSE:
				// Only opening a pause plays feedback. A false value, as EnterTutoStep sends, does
				// nothing here.
				bool bPauseOpen = (bool)data;
				if( bPauseOpen )
				{
					// Alert input refuse
					m_levelView.hud.TriggerPause( true );
					m_pGame.sound.PlayInGameUI( SoundManager.IngameUI.Pause, false, true );
				}
				break;

			case LevelController.LevelEvent.RESUME:
				// Resuming re-enables both kinds of input. The HUD pause is cleared only when the
				// data is true.
				gridCtrl.EnableInputs(true);
				gridCtrl.EnablePowerUpInput( true );

				bool bHudResume = (bool)data;
				if( bHudResume )
				{
					// Only way to resume inputs
					m_levelView.hud.TriggerPause( false );
				}

				m_pGame.sound.PlayInGameUI( SoundManager.IngameUI.Resume, false, true );

				// this is for computerized tests (not available in game)
				CheckSimulatedLevel();

				break;

			case LevelController.LevelEvent.SHOW_GRID:
				// Launch it + disable input
				m_levelView.gridView.ShowGridAnimation( true );
				m_levelView.gridView.SelectColor( 0, m_levelView.currentPaletteModel, false );

				break;

			case LevelController.LevelEvent.PREPARE_HUD:
				// Hide for Grid animation 
				m_levelView.hud.Prepare();
				break;

			case LevelController.LevelEvent.START:
				m_pGame.context.GameStart( m_levelModel );

				// Hide Menus
				m_pGame.headMenu.PlayState( HeadMenu.AnimState.Hide );
				m_pGame.footMenu.Enable( false );

				// Intro Animation !
				m_levelView.transitionManager.StartIntro( m_levelView.gridView, m_levelModel.gridModel.vSize );
				break;

			case LevelController.LevelEvent.RESTART:
				m_levelView.hud.TriggerPause( false );
				// The data arrives boxed as an int, so it is unboxed to int first and then cast to
				// the result enum.
				GameContext.GameResult eResult = (GameContext.GameResult)(int)data;
				// Retry explodes the grid and reloads the whole state after one second. Any other
				// result restarts in place through Restart.
				if( eResult == GameContext.GameResult.Retry )
				{
					StartCoroutine( RetryRoutine( 1f ) );
				}
				else
				{
					Restart( eResult );
				}
				break;

			case LevelController.LevelEvent.RESTART_INTRO:
				// Restart Grid to hide glow (and other FX later);
				StartCoroutine( RestartGridIntroRoutine( (float)data ) );
				break;

			case LevelController.LevelEvent.GRID_SHOWED:
				cellsView.UpdateLockedCells( cellModel.GetLockedListForColor( gridCtrl.nCurrentColor ), true );
				cellsView.UpdatePowerUpTargetCells	( cellModel, gridCtrl.nCurrentColor, gridCtrl.bIsInPowerSelection );
				break;

			case LevelController.LevelEvent.START_INPUTS:
				// In simulation the simulator drives the game, so player inputs stay off.
				if( CheckSimulatedLevel() == false )
				{
					// Restore Inputs of User and Hud
					gridCtrl.EnableInputs(true);
				}

				// Some Backgrounds Animation may be released after game FTUE
				if( m_pGame.tutoManager.bFirstStepsDone )
				{
					m_levelView.SetBkgAnimIngame( true );
				}

				break;

			case LevelController.LevelEvent.TOUCH_ON:
				gridView.ManageTuto(GridView.TutoViewEvent.TouchOn, null);

				break;

			case LevelController.LevelEvent.TOUCH_OFF:
				gridView.ManageTuto(GridView.TutoViewEvent.TouchOff, null);

				break;

			case LevelController.LevelEvent.TOUCH_CELL:
			{
				var cell = (CellModel)data;
				// Touching a cell that has a pattern plays the pattern effect; other cells do
				// nothing here.
				if( cell.HasPattern( ))
				{
					StartCoroutine( DrawCellOnPatternAnimationRoutine( cell.nId, gridCtrl.nCurrentColor ));
				}
			}
			break;

			case LevelController.LevelEvent.MENU:
				// Count means the game was left mid-play, so it is recorded as Abort and stopped.
				// A Lose result is stopped as well. Other results are not stopped here.
				if( m_pGame.stats.eResult == GameContext.GameResult.Count )
				{
					// Notifiy Coreloop Abort
					m_pGame.stats.eResult = GameContext.GameResult.Abort;
					m_pGame.context.GameStop();
				}
				else if( m_pGame.stats.eResult == GameContext.GameResult.Lose )
				{
					m_pGame.context.GameStop();
				}

				m_pGame.sound.PlayInGameUI( SoundManager.IngameUI.ReturnHome, false, true );

				// Notify
				QuitGame( GameContext.GameAction.Menu, (data != null) ? (CurtainsTransition.AnimType) data : CurtainsTransition.AnimType.Wipe );

				break;

			case LevelController.LevelEvent.NEXT_LEVEL:
				QuitGame( GameContext.GameAction.Next, CurtainsTransition.AnimType.Swipe );
				m_pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn, false, true );
				break;

			case LevelController.LevelEvent.SELECTION_SHAPE:
				var selectionData = (GridController.SelectShapeData)data;
				// While the selection is enabled, the shape is moved using the grid's top-left
				// corner and cell size. Otherwise its prefab is removed.
				if( selectionData.bEnable )
				{
					Vector2 originPoint = m_levelView.gridView.gridTopLeftPos;
					int cellSize = m_levelView.gridView.cellSize;
					m_levelView.GetHud<ClassicHUD>().UpdateSelectionShape( cellSize, originPoint, selectionData.vCenter, selectionData.xArrowMask );
				}
				else
				{
					m_levelView.GetHud<ClassicHUD>().DeleteHudPrefab( ClassicHUD.HudPrefab.SelectionShape );
				}
				break;

			case LevelController.LevelEvent.SELECTION_SHAPE_INIT:
				var selectionInitData = (GridController.SelectShapeInitData)data;
				m_levelView.GetHud<ClassicHUD>().InstantiateHudPrefab( ClassicHUD.HudPrefab.SelectionShape );
				m_levelView.GetHud<ClassicHUD>().InitSelectionShape( m_levelView.gridView.cellSize, selectionInitData.nShapeId, selectionInitData.vSize, selectionInitData.shape );
				break;

			case LevelController.LevelEvent.POPUP_IN:
				break;

			case LevelController.LevelEvent.POPUP_OUT:
				break;

			case LevelController.LevelEvent.REVEAL:
				// First asks for one free cell with the stricter flags. If none is found, the
				// search is repeated with the last two flags set, and the first cell found is
				// revealed.
				if( ! gridCtrl.bIsInLastColor )
				{
					List<int> freeCells = cellModel.GetRandomFreeCells( gridCtrl.nCurrentColor, 1, false, false, false );
					// If exploding cell has already been drawn, we need to make a non-optimal random reveal.
					if( freeCells.Count == 0 )
					{
						freeCells = cellModel.GetRandomFreeCells( gridCtrl.nCurrentColor, 1, false, true, true );
					}
					if( freeCells.Count > 0 )
					{
						var cellId = freeCells[ 0 ];
						CellModel cell = cellModel.GetCellModel( cellId );
						gridCtrl.RevealCell( cell, false, false );
					}
				}
				break;

			case LevelController.LevelEvent.LAST_COLOR_MODE:
				StartCoroutine( LastColorModeRoutine() );
				break;

			case LevelController.LevelEvent.WELL_DONE_MODE:
				// The congratulation text is shown only while the grid is visible.
				if( m_levelView.gridView.bIsVisible )
				{
					m_levelView.hud.PlayTextCongrats( TextCongrats.Context.WellDone );
				}

				break;

			case LevelController.LevelEvent.LAUNCH_FIRST_POWER:
			{
				var card = m_levelView.GetHud<ClassicHUD>().card;
				if( card != null && m_powerCellManager != null )
				{
					for( int i = 0; i < m_powerCellManager.nPowerCount; ++i )
					{
						card.OnLaunchPower( i );
					}
				}
			}
			break;

			case LevelController.LevelEvent.TRIGGER_POWER:
			{
				// Power triggers are ignored in last colour mode, which converts remaining powers
				// into score.
				if( gridCtrl.bIsInLastColor )
				{
					// Ignore click
					return;
				}
				ClassicHUD hud = m_levelView.GetHud<ClassicHUD>();
				var powerIdx = (int)data;
				switch( GameParams.POWER_TRIGGER_TYPE )
				{
					case GameEnums.PowerTriggertype.Automatic:
						break;
					case GameEnums.PowerTriggertype.ManualRandom:
						TriggerPower( powerIdx );
						break;
					case GameEnums.PowerTriggertype.ManualSelection:
						// Manual selection needs a chargeable power and no rotation in progress.
						// Selection is toggled unless this power is already selected while
						// dragging, and power selection mode then follows whether any power stays
						// selected. Otherwise the power icon bounces.
						if( m_powerCellManager.CanTriggerPower( powerIdx ) && ! m_bIsRotatingGrid )
						{
							bool bPrevDragging = gridCtrl.bIsDragging;
							int powerIdxSelected = hud.card.GetPowerUpIdxSelected();

							// drop power tuto mask under frame
							hud.ShowButtonFrontOfMask(  ClassicHUD.HudTutoPart.PowerUps, true, "PopupFx", 0 );

							if( ! bPrevDragging || powerIdxSelected != powerIdx )
							{
								hud.card.ToggleSelection( powerIdx );
							}
							int nNewPowerIdxSelected = m_levelView.GetHud<ClassicHUD>().card.GetPowerUpIdxSelected();
							gridCtrl.SetPowerSelectionMode( nNewPowerIdxSelected >= 0 );

							// restore power frame mask
							hud.ShowButtonFrontOfMask(  ClassicHUD.HudTutoPart.PowerUps, false, "Tutorial", 1 );
						}
						else
						{
							// BOUNCE power icon
							hud.card.BouncePower( powerIdx );
						}
						break;
				}
			}
			break;

			case LevelController.LevelEvent.SELECT_POWER_CELL:
			{
				var card = m_levelView.GetHud<ClassicHUD>().card;
				int powerIndex = card.GetPowerUpIdxSelected();
				bool bForceLaunch = false;
				var cellId = (int)data;
				// A cell id of zero or more places the selected power there and runs the arrival
				// update with force, so it also works in last colour. A negative id means no cell,
				// and the card gauge is emptied with the force launch flag. Either way the
				// selection is cleared and one charge cycle is consumed.
				if( cellId >= 0)
				{
					m_powerCellManager.CreatePowerCell( cellId, powerIndex );
					OnPowerArrivedWithForce( cellId, true ); // Update Cell Color
				}
				else
				{
					bForceLaunch = true;
				}

				card.SetProgressEmpty( 0.2f, powerIndex, bForceLaunch );
				card.ToggleSelection( powerIndex ); // Unselect 
				m_powerCellManager.SubPowerCycleCell( powerIndex );
			}
			break;
			
			case LevelController.LevelEvent.SELECT_POWER_MODE:
			{
				bool bIsInPowerSelection =  (bool)data;

				// z-index masked
				List<TutoGridStep.MaskObjectData> masks = new List<TutoGridStep.MaskObjectData>();
				// The grid, colour buttons and power buttons are raised above the tutorial mask
				// while selecting, and lowered again on leaving.
				masks.Add( new TutoGridStep.MaskObjectData(TutoGridStep.TutoMaskElement.Grid, null, 1.5f) );
				masks.Add( new TutoGridStep.MaskObjectData(TutoGridStep.TutoMaskElement.Button, "ColorButton", 1.5f) );
				masks.Add( new TutoGridStep.MaskObjectData(TutoGridStep.TutoMaskElement.Button, "PowerUps", 1.5f) );
				ComputeTutoMaskSortingElements( masks, !bIsInPowerSelection );

				// Effective UI tu make in power selection mode
				m_levelView.GetHud<ClassicHUD>().EnablePowerMode( bIsInPowerSelection );
				gridView.cellArray.UpdatePowerUpTargetCells( cellModel, gridCtrl.nCurrentColor, bIsInPowerSelection );
				if( bIsInPowerSelection )
				{
					gridView.cellArray.UpdatePowerUpText( gridView.turningAngle );
				}
			}
			break;

			case LevelController.LevelEvent.POWER_FILLED:
			break;

			case LevelController.LevelEvent.FEEDBACK:
			{
				// Solver feedback messages are skipped on tutorial levels.
				if( !m_pGame.context.bTutoLevel )
				{
					ShowSmartMessage(data as Solver.MoveResult);
				}
			}
			break;
		}
	}


	/////////////////////////////////////////
	// Route GridController Events 
	/////////////////////////////////////////
	internal void MakeSelect( object data )
	{
		// Applies a selection update. Balls of unselected cells return, new cells are selected,
		// the previously hovered cell fades out through the effect copy of the selector, and power
		// icons under newly selected or unselected cells show or hide their roll-over preview.
		GridView gridView = m_levelView.gridView;
		CellArrayView cellsView = gridView.cellArray;
		GridController.CellSelectionData CellSelectionDatas = (GridController.CellSelectionData)data;

		Color c = m_levelView.currentPaletteModel.GetColor( CellSelectionDatas.nColorIdx );
		// Color balls returning 'till origin
		cellsView.SelectCells( false, CellSelectionDatas.unselectList, c );

		// Select Cells
		cellsView.SelectCells( true, CellSelectionDatas.selectList, c );

		// Update the selection
		int nLastId = gridView.cellSelectionView.nSelectedCellId;
		CellSelectionView.ColorState eColorState = gridView.cellSelectionView.eColorState;
		// A negative id means nothing was hovered, so there is no previous selector to fade.
		if( nLastId >= 0 )
		{
			gridView.cellSelectionViewFx.SelectCell( nLastId, CellSelectionDatas.nColorIdx, c );
			gridView.cellSelectionViewFx.SetColorState( eColorState );
			gridView.cellSelectionViewFx.Fade( 0.15f );
		}
			
		gridView.cellSelectionView.SelectCell( CellSelectionDatas.nOverCell, CellSelectionDatas.nColorIdx, c );
		if( CellSelectionDatas.nOverCell >= 0 )
		{
			gridView.cellSelectionView.SetColorState( CellSelectionDatas.m_eColorState );
		}

		/////////
		// Handling Specific Power up over mouse
		GridModel gridModel					= m_levelModel.gridModel;

		// Get Turning flags
		GridView.ClueViewInitFlags viewFlag = gridView.turningFlags;

		// Select
		if( CellSelectionDatas.selectList != null )
		{
			for( int i = 0; i < CellSelectionDatas.selectList.Count; i++ )
			{
				int nCell				= CellSelectionDatas.selectList[ i ];

				CellView cell			= gridView.cellArray.GetCell( nCell );
				// Only active power views react; cells without a power are skipped.
				if( cell.powerView != null && cell.powerView.gameObject.activeSelf )
				{
					cell.powerView.RollOverPower( true, nCell, gridModel, cellsView, viewFlag );
				}
			}
		}

		// Unselect
		if( CellSelectionDatas.unselectList != null )
		{
			for( int i = 0; i < CellSelectionDatas.unselectList.Count; i++ )
			{
				int nCell				= CellSelectionDatas.unselectList[ i ];

				CellView cell			= gridView.cellArray.GetCell( nCell );
				if( cell.powerView != null && cell.powerView.gameObject.activeSelf )
				{
					cell.powerView.RollOverPower( false, nCell, gridModel, cellsView, viewFlag );
				}
			}
		}
	}

	/// <summary>
	/// Turns a draw event into model changes, stats, animations and score. The model is drawn
	/// first; counts and busy flags then use the cells really drawn; bonus and brick managers
	/// update next. Animations and score coroutines start last, sharing the delay timePlayAnimation
	/// so their effects land after the balls arrive.
	/// </summary>
	internal void MakeDraw( object data )
	{
		GridController gridCtrl     = m_levelController != null ? m_levelController.gridController : null;
		GridModel gridModel			= m_levelModel.gridModel;
		CellArrayModel cellsModel	= gridModel.cellArray;
		Palette pal					= m_levelView.currentPaletteModel;
		GridView gridView			= m_levelView.gridView;
		CellArrayView cellsView		= gridView.cellArray;
		List<CellArrayModel.CellModifiedSpecialState>	modifList	= null;

		GridController.DrawnData drawnData = (GridController.DrawnData)data;

		int nForceDrawCount = 0;
		// Counts the requested cells that were not already refused. If every cell was refused
		// there is nothing to draw.
		for( int i = 0; i < drawnData.drawnList.Count; i++ )
		{
			if( !drawnData.drawnList[ i ].bRefuse )
			{
				nForceDrawCount++;
			}
		}

		// Nothing to draw balls to!
		if( nForceDrawCount <= 0 )
		{
			return;
		}

		Color c = pal.GetColor( drawnData.nColorId );

		// First ids
		List<int> cellIds			= drawnData.GetDrawnIdList( false );

		// Selected Cells
		List<int> selectedIds = drawnData.GetDrawnIdList( true );

		// Score and move counters advance only for scoring draws outside last colour; the turning
		// check at the end relies on this.
		bool bComputeScore = drawnData.bUpdateScore && !gridCtrl.bIsInLastColor;

		if( bComputeScore == true )
		{
			m_nMoveCounter++;
			m_pGame.stats.moveCount++;
		}

		List<BonusCellManager<int>.CellData> cellBonusList = null;

		// Draw balls & explosions + update cell values
		List<int>		reallyDrawnIds	= new List<int>();
		// The model reports the cells that really changed in reallyDrawnIds and returns the
		// special-state changes. Every later step uses this list, not the request.
		modifList = cellsModel.DrawnCells( cellIds.ToArray(), 
										   drawnData.nColorId, 
										   ! gridCtrl.bIsInLastColor,
										   ref reallyDrawnIds,
										   drawnData.bForceDraw );

		/////////////////////////
		// Score Management
		int nDrawnCount					= reallyDrawnIds.Count;

		// Nothing was actually drawn, so there are no stats, animations or score.
		if( nDrawnCount <= 0 )
		{
			return;
		}

		// Compute Reveal bricks
		int freezeKills = 0;
		int bombKills = 0;

		for( int k = 0; k < modifList.Count; k++ )
		{
			// A new state of Count means the special state was removed. Removed freeze cells and
			// game over bombs are tallied for the stats.
			if( modifList[ k ].specialState == GameEnums.CellSpecialState.Count)
			{
				switch( modifList[ k ].previousSpecialState )
				{
					case GameEnums.CellSpecialState.Freeze:
						++freezeKills;
						break;

					case GameEnums.CellSpecialState.GameOverBomb:
						++bombKills;
						break;
				}
			}
		}

		// Update Stats
		if( drawnData.bUpdateStats )
		{
			m_pGame.stats.UpdateSpecialStateSolve( GameEnums.CellSpecialState.Freeze, freezeKills );
			m_pGame.stats.UpdateSpecialStateSolve( GameEnums.CellSpecialState.GameOverBomb, bombKills );

			m_pGame.stats.cellsFilledCount += nDrawnCount;
		}

		// Drawn cells stay busy until PlayDrawAnimRoutine's final callback, which keeps reveals
		// and other draws off them meanwhile.
		gridCtrl.SetCellsBusy( reallyDrawnIds, true );
		gridCtrl.SetUserCells( reallyDrawnIds, drawnData.bPlayerAction );

		// Compute Drawing Timing here : 
		float fCellDelay				= drawnData.fDelayBetweenCells;
		// For example, 8 cells with a 0.05 s delay give 0.5 s. The same delay holds back the
		// brick, bonus and power updates and the score text.
		float timePlayAnimation			= fCellDelay * nDrawnCount + 0.1f;	// To ensure seeing the last cell animation finished

		////////////////////////////
		// Don't have any delay at the end of last color
		////////////////////////////
		if( gridCtrl.bIsInLastColor )
		{
			fCellDelay					= 0;
			timePlayAnimation			= 0;
		}

		if( timePlayAnimation > 0 )
		{
			// The drawing counter rises for the animation time and falls in the delayed callback;
			// IsDrawing reports it.
			++m_nDrawingActionCount;
			Action action				= () => { --m_nDrawingActionCount;	};
			StartCoroutine( SelreniaTools.Delay( timePlayAnimation, action ) );
		}

		// Requested cells the model did not draw are marked refused, so the stack animation sends
		// their tiles back instead of destroying them.
		for( int i = drawnData.drawnList.Count, j = 0; j < i; j++ )
		{
			GridController.DrawnCellData drawnCellData = drawnData.drawnList[ j ];

			if( ! drawnCellData.bRefuse )
			{
				int cellId = drawnCellData.nCellId;

				if( ! reallyDrawnIds.Contains( cellId ) )
				{
					drawnCellData.bRefuse = true;
				}
			}
		}
		
		// Clear bonus cell
		if( m_powerCellManager != null && ! gridCtrl.bIsInLastColor )
		{
			// Power cells under drawn cells are taken out of the manager now and handed to
			// CheckPowerCellRoutine for their view update.
			cellBonusList = new List<BonusCellManager<int>.CellData>();
			// Check first draw on points cell
			for( int i = 0; i < nDrawnCount; ++i )
			{
				int cellId = reallyDrawnIds[i];

				BonusCellManager<int>.CellData powerData = m_powerCellManager.RetrieveCell(cellId);
				if( powerData != null )
				{
					cellBonusList.Add(powerData);
				}
			}
		}

		// Update Points Bonus
		if( m_pointsCellManager != null && ! gridCtrl.bIsInLastColor )
		{
			for( int i = 0; i < nDrawnCount; ++i )
			{
				int cellId = reallyDrawnIds[i];

				// Each drawn bonus cell is removed from the points manager and its view cleared.
				// Points add score by rarity, but only for scoring draws. Multipliers start or
				// extend a multiplier. Extras give bonus time on timed levels and soft currency
				// otherwise.
				var bonusData = m_pointsCellManager.RetrieveCell(cellId);
				if( bonusData != null )
				{
					// Remove view
					cellsView.UpdatePointsCell( bonusData, BonusCellManager<GameEnums.BonusType>.CellAction.Draw );
					switch( bonusData.eType )
					{
						case GameEnums.BonusType.Points:
						{
							int nBasePointss = m_pointsCellManager.nPointValues[bonusData.nRarity];
							if( drawnData.bUpdateScore )
							{
								m_pGame.stats.AddScore( nBasePointss, true );
							}
							m_pGame.stats.collectedBonusesCount += 1;

							break;

						}
						case GameEnums.BonusType.Multipliers:
						{
							// Without a current card the bonus lasts one second.
							float bonusDuration = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentCardModel == null ?
								1 : lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentCardModel.GetCurrentBonusDuration( 0 );

							SetScoreMultiplier( m_pointsCellManager.nMultiplierValues[bonusData.nRarity], bonusDuration );
							m_pGame.stats.collectedBonusesCount += 1;
							break;

						}
						case GameEnums.BonusType.Extra:
							if( m_levelModel.HasOptionsDefined( Level.Options.Timed ) )
							{
								m_pGame.stats.nBonusTime += GameParams.TIMED_LEVEL.bonusTimeValue;
							}
							else
							{
								m_pGame.stats.nSoftCurrencyCount += GameParams.GRID_BONUS.softCurrencyValue;
							}
							break;
					}
				}
			}
		}

		// Update Bricks
		if( modifList != null && ! gridCtrl.bIsInLastColor )
		{
			// Show View on bricks. Update State Counter is done before
			cellsView.UpdateSpecialState( modifList, gridView );

			// Launch point on destroyed Freeze cells
			if( bComputeScore )
			{
				// Counter-driven brick updates happen only after scoring draws.
				StartCoroutine( CheckBricksRoutine( timePlayAnimation, modifList ) );
			}
		}
			
		// Points returning 'till grid
		if( drawnData.bPlayerMove && m_pointsCellManager != null )
		{
			// Only player moves advance the points bonus cycle.
			StartCoroutine( CheckBonusPointRoutine( timePlayAnimation, nDrawnCount ) );
		}

		// Power Use during Power Selection !
		if( m_powerCellManager != null )
		{
			StartCoroutine( CheckPowerCellRoutine( timePlayAnimation,
				                                   drawnData.bPlayerMove,
				                                   nDrawnCount,
				                                   cellBonusList ) );
		}
		
		// Add Some delay
		StartCoroutine( PlayDrawAnimRoutine( reallyDrawnIds, modifList, c, gridCtrl.bIsInLastColor, fCellDelay, () => 
		{
			// Busy flags are released only after the animation plus a one second tail.
			gridCtrl.SetCellsBusy( reallyDrawnIds, false );
		} ) );


		/////////
		// Update the completion percent first
		float rate = cellsModel.GetCompletionRatio();
		// Completion is updated right away, regardless of the animation delay.
		gridView.SetCompletionRatio( rate );

		/////////
		// Update the selection
		gridView.HighlightClue( null );

		// Normal draws fly tiles from the cells into the colour stack. Forced draws, and draws
		// that do not update the colour count, are painted directly and the stack count is
		// recomputed.
		if( drawnData.bUpdateColorCount && ! drawnData.bForceDraw )
		{
			// Select Color
			cellsView.SelectCells( false, selectedIds, c );

			// Balls Animation from cells on Stack
			PlayTileStackAnimation( m_levelView.hud.colorStackMng, drawnData.nColorId, drawnData.drawnList, fCellDelay );
		}
		else
		{
			// Force Draw Balls
			cellsView.DrawnCells( reallyDrawnIds, c );

			// Update Stack Count
			m_levelView.hud.colorStackMng.UpdateStackCount( gridModel );
		}

		if( drawnData.bUpdateScore && lwSingletonMonoBehaviour<GameSingleton>.instance.context.gameMode == GameContext.GameMode.Classic )
		{
			// Score is credited at the last drawn cell, 100 units up, after the animation delay.
			AddCellsScore( nDrawnCount, reallyDrawnIds[nDrawnCount - 1], Vector2.up * 100f, timePlayAnimation, 60, 1f, gridCtrl.bIsInLastColor, drawnData.bForceDraw );
		}

		if( drawnData.bUpdateHelpDisplay )
		{
			m_pGame.save.m_fHelpDisplayDelta += GameParams.HELP_DISPLAY.fGoodMove;
		}

		if( m_levelModel.HasOptionsDefined( Level.Options.Turning ) )
		{
			if( ! gridCtrl.bIsInLastColor && drawnData.bUpdateScore )
			{
				Level.TurningOptionData turningData = m_levelModel.optionsDataDictionary.GetData<Level.TurningOptionData>();
				// With a period of 5, move 4 starts the warning turn and move 5 the real turn,
				// then moves 9 and 10. A period of 1 turns on every move with no warning.
				if( turningData != null && m_nMoveCounter % turningData.nMoveCountPeriod == 0 )
				{
					m_rotateGridRoutine = StartCoroutine( RotateGridRoutine( timePlayAnimation, 0.03f ) );
				} 
				else if( turningData != null && turningData.nMoveCountPeriod > 1 && m_nMoveCounter % turningData.nMoveCountPeriod == turningData.nMoveCountPeriod - 1 )
				{
					m_preRotateGridRoutine = StartCoroutine( PreRotateGrid( timePlayAnimation, 0.03f ) );
				}
			}
		}
	}

	/// <summary>
	/// Adds the score through stats, which may apply the active multiplier, and shows the value
	/// stats returns rather than the value passed in.
	/// </summary>
	private void DisplayAndAddScore(int nScore, Color color, Vector2? v2Pos = null, bool bLastColor = false, bool applyMultiplier = true, float fFontSize = 60f)
	{
		nScore = m_pGame.stats.AddScore(nScore, applyMultiplier);
		DisplayScorePoints(nScore, color, v2Pos, fFontSize, bLastColor: bLastColor);
	}

	private void ShowSmartMessage(Solver.MoveResult moveResult)
	{
		// Only successful moves show feedback. Among the tactics used, the one worth the most
		// points picks the message key; on equal points the earlier one stays. Without a message
		// key there is no popup and no sound.
		if (moveResult.status == Solver.MoveResult.Status.Success)
		{
			var tacticsUsed = moveResult.GetUsedTactics();
			Solver.Tactic tacticHighestValue = Solver.Tactic.FillAll;
			float valueHighest = -1f;
			for (int i = 0; i < tacticsUsed.Length; i ++)
			{
				float pointsValue = Solver.API.config.GetTacticPoints(tacticsUsed[i]);
				if ((valueHighest == -1f )|| (pointsValue > valueHighest))
				{
					valueHighest = pointsValue;
					tacticHighestValue = tacticsUsed[i];
				}			
			}

			var messageKey = Solver.API.config.GetMessageFeedBack(tacticHighestValue);
			if (!string.IsNullOrEmpty(messageKey))
			{
				var message = m_pGame.langManager.GetString(messageKey);
				m_levelView.gridView.PlayFeedBackAnim(
					m_levelView.GetHud<ClassicHUD>().v3FeedbackPos, 
					message
				);
				m_pGame.sound.PlayIngame(SoundManager.Ingame.PositivePopupDisplayed, false, true);
			}
		}
	}

	internal void MakeError( System.Object data )
	{
		GridController.ErrorData errorData = (GridController.ErrorData)data;

		StartCoroutine( MakeErrorRoutine( errorData ) );
	}

	/////////////////////////////////////////
	// Use By Tuto : TEST LAST COLOR TUTO !
	/////////////////////////////////////////
	internal IEnumerator MakeErrorRoutine( GridController.ErrorData errorData )
	{
		// Plays an error on a cell. It marks the model, waits for the cells drawn before the
		// error, and updates stats and tutorial error counters. It clears bonus cells and decides
		// whether the error counts. Then come the animation, special-state updates, bombs, penalty
		// and sound.
		GridController gridCtrl     = m_levelController != null ? m_levelController.gridController : null;
		GridModel gridModel			= m_levelModel.gridModel;
		CellArrayModel cellsModel	= gridModel.cellArray;
		Palette pal					= m_levelView.currentPaletteModel;
		GridView gridView			= m_levelView.gridView;
		CellArrayView cellsView		= gridView.cellArray;

		CellModel cellModel			= cellsModel.GetCellModel( errorData.nCellId );
		byte nCellColor				= cellModel.colorIndex;
		Color cellColor				= pal.GetColor( nCellColor );
		Vector2 v2Pos				= cellsView.GetCellPosition( errorData.nCellId );
		bool bIsBonusCellError		= false;
		
		////////////////////////////
		// CAREFUL !!
		// For the tuto, need to force error during pahttern blink != solution 
		// => Do it if there is a cell Model
		////////////////////////////
		if( cellModel != null )
		{
			cellModel.SetError( errorData.nColorId, true );
		}
		
		// For example, 4 cells before the error with a 0.05 s tile delay wait 0.3 s, so the miss
		// plays after those balls land.
		float timePlayMiss			= GameParams.DELAY_BETWEEN_DRAWING_TILES * errorData.nCellsBeforeError + 0.1f;
		
		// Comportement change if Power cell Drawing !
		yield return new WaitForSeconds( timePlayMiss );
		
		// Update statistics
		m_pGame.stats.nErrorCount++;
		
		// Check Tuto
		ErrorManager pManager        = m_pGame.errorManager;
		// Count means the error has no type. Outside power selection, the error tutorial triggers
		// when the manager allows it, or whenever shuffle is still locked, and that type's counter
		// is then reset.
		if( pManager != null && errorData.errorType != GameEnums.ErrorType.Count )
		{
			pManager.AddErrorType(errorData.errorType, errorData.errorTypeData);

			if (!errorData.bIsInPowerSelection)// Force error !
			{
				if (pManager.CanTriggerErrorTutoType(errorData.errorType) || !m_pGame.tutoManager.bShuffleUnlocked )
				{
					gridCtrl.TriggerErrorType(errorData.errorType);
					pManager.ResetCounterType(errorData.errorType);
				}
			}
		}

		// Check Bonus
		if( m_powerCellManager != null)
		{
			bIsBonusCellError = m_powerCellManager.ErrorOnCell(errorData.nCellId);
		}
		if( m_pointsCellManager != null)
		{
			// With bDisableAllBonusOnError set, the id -1 is passed instead of the cell id.
			bIsBonusCellError |= m_pointsCellManager.ErrorOnCell(m_pGame.context.bDisableAllBonusOnError ? -1 : errorData.nCellId);
		}

		// Update Power Up Charges ( update inside )
		if( m_powerUpManager != null && ! errorData.bIsInPowerSelection )
		{
			// The error stays valid only if both the power up manager and the incoming data say
			// so.
			errorData.bValidError = m_powerUpManager.MakeError() && errorData.bValidError;
		}

		// Ignore any error during power mode ;)
		errorData.bValidError = errorData.bValidError && ! errorData.bIsInPowerSelection;

		// A cell with no colour gets error marks and a grid shake. A coloured cell under a valid
		// error is drawn anyway, unless reveal after errors is turned off.
		if ( nCellColor == GameConstants.COLOR_EMPTY )
		{
			// Redraw picross using last inited values. No Animation.
			cellsView.UpdateErrorOnCells( cellsModel, errorData.nColorId, pal );

			// Shake grid
			StartCoroutine( SelreniaTools.ShakeRoutine( gridView.transform, GameParams.CELL_ERROR.fShakeDuration, GameParams.CELL_ERROR.fShakeAmplitude, 0.05f ) );
		}
		else if( errorData.bValidError
		         && cellModel != null
		         && ! m_pGame.context.bDontRevealAfterError )
		{
			// Force draw the cell anyway
			cellModel.DrawCell( true );
		}

		// Animate miss balls
		int nCellSize				= gridView.cellSize;
		Vector2 v2Size				= new Vector2( nCellSize, nCellSize );

		ShowCellError( v2Pos, v2Size, cellColor, gridView.transform, evt =>
			{
				// With reveal after errors off, the end of the fill only refreshes error marks,
				// and only if the error's colour is still current. Every other event goes to
				// OnCellErrorDone.
				if( m_pGame.context.bDontRevealAfterError && evt == CellErrorAnim.CellErrorEvent.END_FILL )
				{
					// Redraw picross using last inited values. No Animation.
					if( gridCtrl.nCurrentColor == errorData.nColorId )
					{
						cellsView.UpdateErrorOnCells( cellsModel, errorData.nColorId, pal );
					}
				}
				else
				{
					OnCellErrorDone( evt, gridCtrl, gridView, gridModel, cellModel);
				}
			} );

		if( errorData.bValidError )
		{
			// Player HUD error fx on haptic
			m_levelView.hud.PlayError();
		}

		// Heat Map
		m_pGame.save.m_fHelpDisplayDelta += GameParams.HELP_DISPLAY.fBadMove;
		// Miss Anim
		gridView.PlayMissAnim( errorData.nCellId, pal.GetColor( errorData.nColorId ), gridCtrl.bIsInPowerSelection );
		// Stop hints animation
		gridView.HighlightClue( null );

        #region Tuto Tweak - Spawn malus/specials before bomb explosion

           // compute brick warning and malus cell before bombs explosion process

			List<CellArrayModel.CellModifiedSpecialState> modifList = new List<CellArrayModel.CellModifiedSpecialState>();
			// Error-triggered special states are updated before the counter pass, and the two bomb
			// lists are merged into one.
			List<CellArrayModel.SpecialStateMalus> nMissBombsList = cellsModel.UpdateSpecialStateErrorOnCell( ref modifList, cellModel.nId );

			nMissBombsList.AddRange( cellsModel.UpdateSpecialStateCounter( ref modifList ) );

			// Update Cell View
			if( modifList != null && modifList.Count > 0 )
			{
				cellsView.UpdateSpecialState( modifList, gridView );
			}
            #endregion

		// Play bomb
		bool bPlayBomb				= nMissBombsList.Count > 0;
		if( bPlayBomb )
		{
			PlayBomb( nMissBombsList );
		}

		// A valid error costs the penalty in classic mode and plays either the bonus-lost or the
		// miss sound. An error that does not count, outside power selection and with no bomb,
		// shows the protection text instead.
		if( errorData.bValidError )
		{
			if( lwSingletonMonoBehaviour<GameSingleton>.instance.context.gameMode == GameContext.GameMode.Classic )
			{
				DisplayAndAddScore(
					-m_pGame.GetScoreErrorPenaltyPoints(),
					new Color(1f, 0f, 0.2f)
				);
			}


			if( bIsBonusCellError )
			{
				m_pGame.sound.PlayBoost( SoundManager.Boost.BoostDisppeared, false, true );
			}
			else
			{
				m_pGame.sound.PlayIngame( SoundManager.Ingame.CellMiss, false, true );
			}
		}
		else if( ! bPlayBomb && ! errorData.bIsInPowerSelection )
		{
			DisplayShieldProtection( v2Pos );
		}


		// Update Generators that may have been removed
		UpdateGenerators();
	}

	/// <summary>
	/// Locks are applied after the draw animation, waiting the tile delay times the valid cell
	/// count plus 0.1 s. The model always takes them; the view takes them only when the locked
	/// colour is current.
	/// </summary>
	private IEnumerator UpdateLockRoutine( GridController.LockData lockedData )
	{
		// Add Some delay
		float timePlayanim		= lockedData.fDelayBetweenCells * lockedData.nValidCellCount + 0.1f;
		yield return new WaitForSeconds( timePlayanim );

		GridController gridCtrl = m_levelController.gridController;
		GridModel gridModel		= m_levelModel.gridModel;
		GridView gridView		= m_levelView.gridView;

		// Still Need to call : if there is new locked states
		gridModel.cellArray.LockGridColorFromList( lockedData.nColorId, lockedData.lockList );

		if( gridCtrl.nCurrentColor == lockedData.nColorId )
		{
			gridView.cellArray.LockCells( lockedData.lockList );
		}
	}

	private IEnumerator ClueEndRoutine( GridController.EndHintData endHintData )
	{
		float timePlayAnim = endHintData.fDelayBetweenCells * endHintData.nValidCellCount + 0.1f;
		if( endHintData.bIsAnError )
		{
			// An error ending the clue waits one extra second.
			timePlayAnim++;
		}

		yield return new WaitForSeconds( timePlayAnim );

		// Tuto : need for solved Column / Row Msg ( Tuto First Line ) to appear after all cell restoring.
		// Other solved row of same level can be hide before queue.
		while( m_pGame.tutoManager.bIsPopupPresent )
			yield return null;

		Palette pal				= m_levelView.currentPaletteModel;
		GridView gridView		= m_levelView.gridView;

		gridView.SetHintFinish( endHintData.nColorId,
							    endHintData.bIsRow,
								endHintData.nSeqId,
								endHintData.nClueMask,
								endHintData.nClueCount,
								pal.GetColor( endHintData.nColorId ),
								true,
								endHintData.bIsCurrentColor );

		gridView.ManageTuto(GridView.TutoViewEvent.ClueEnd, endHintData);

		gridView.ResetCluesBounce( endHintData.nColorId,
								   endHintData.bIsRow,
								   endHintData.nSeqId,
								   endHintData.nClueMask,
								   endHintData.nClueCount );
	}

	/// <summary>
	/// Runs the counter pass on special states after a scoring draw, once the grid is idle: inputs
	/// on, no power in flight and no random reveal. It then triggers bombs, generators and optional
	/// pattern damage.
	/// </summary>
	private IEnumerator CheckBricksRoutine( float fDelay, List<CellArrayModel.CellModifiedSpecialState> modifList )
	{
		// Wait playanim
		if( fDelay > 0 )
		{
			yield return new WaitForSeconds( fDelay );
		}
			

		GridController gridCtrl				= m_levelController.gridController;
		while( ! gridCtrl.areInputsEnabled
			|| IsLaunchingPowerUps() 
			|| m_bIsRevealingRandomCells )
		{
			yield return null;
		}

		/////////////////////////////
		// Update and Get Malus
		/////////////////////////////

		var cellsModel						= m_levelModel.gridModel.cellArray;
		List<CellArrayModel.SpecialStateMalus> nBombsList	= cellsModel.UpdateSpecialStateCounter( ref modifList );
		
		// Update Cell View
		GridView gridView					= m_levelView.gridView;
		gridView.cellArray.UpdateSpecialState		( modifList, gridView );

		/////////////////////////////
		// Check bomb to trigger
		/////////////////////////////
		if( nBombsList != null )
		{
			PlayBomb( nBombsList );
		}

		UpdateGenerators();

		if( m_pGame.context.bDamagePatternWhenDrawing )
		{
			gridView.DamagePattern( bPlaySound: true );
		}
	}

	private IEnumerator CheckBonusPointRoutine( float fDelay, int nValidCellCount )
	{
		// Wait playanim
		if( fDelay > 0 )
		{
			yield return new WaitForSeconds( fDelay );
		}

		GridController gridCtrl				= m_levelController.gridController;
		// In last colour inputs are off, so that condition is dropped there. Otherwise this waits
		// like the brick routine, and each new bonus cell is spawned through the controller.
		while( ( !gridCtrl.areInputsEnabled && ! gridCtrl.bIsInLastColor )
			|| IsLaunchingPowerUps() || m_bIsRevealingRandomCells )
		{
			yield return null;
		}

		m_pointsCellManager.Update( nValidCellCount,
									gridCtrl.bIsInLastColor,
									nNewBonusCellId => gridCtrl.SpawnBonusOnCell(LevelController.LevelEvent.BONUS_POINT_SPAWN, nNewBonusCellId));
	}
	
	/// <summary>
	/// Manual random triggering: the manager places the cells, and once they have spawned, that
	/// power's card progress is updated.
	/// </summary>
	private void TriggerPower( int nPowerIdx )
	{
		m_powerCellManager.TriggerPower( MoveOnGridRoutine, 
										 OnPowerArrived,
										cells =>
										{
											OnPowerListSpawned(cells);
											m_levelView.GetHud<ClassicHUD>().card.SetProgress( 1, true, 0.2f, nPowerIdx );
										}, nPowerIdx );
	}
	
	private IEnumerator CheckPowerCellRoutine( float fDelay, bool bIsPlayerMove, int nValidCellCount, List<BonusCellManager<int>.CellData> powerCells )
	{
		// One frame is skipped even when there is no delay.
		yield return null;
		// Wait playanim
		if( fDelay > 0 )
		{
			yield return new WaitForSeconds( fDelay );
		}
		
		// Don't update power while move exactly on tuto cell !
		if( m_pGame.tutoManager.IsTutoStarted( "TUTO_POWER_LAST_TURN" ) )
		{
			yield break;	// TUTO CELL !
		}


		var gridCtrl				= m_levelController.gridController;
		// Advances power charging by the move and returns whether the gauge is full; only the
		// automatic card display uses that result.
		bool bPowerGaugeFull		= m_powerCellManager.Update( bIsPlayerMove,
		                                  nValidCellCount,
		                                  MoveOnGridRoutine,
		                                  OnPowerArrived,
		                                  OnPowerListSpawned);

		// For power use during power selection...
		// Update power casters
		m_powerCellManager.ParseAllCellData( cellData => 
	                                        {
												// Draw power first, then, use it !
												if(cellData.nMoves == 1)
												{
													// A power cell with one move left tells the
													// controller about its last turn.
													gridCtrl.OnLastTurnBonusCell(LevelController.LevelEvent.BONUS_POWER_LAST_TURN, cellData.nId);
												}
											});
		if( powerCells != null )
		{
			CellArrayView cellsView		= m_levelView.gridView.cellArray;
			for( int i = 0; i < powerCells.Count; ++i )
			{
				// Power cells drawn by this move get their view update and notify the controller.
				cellsView.UpdatePowerCell( powerCells[i], BonusCellManager<int>.CellAction.Draw);
				gridCtrl.DrawnOnBonusCell(LevelController.LevelEvent.BONUS_POWER_DRAWN, powerCells[i].nId);
			}
		}
		
		var card = m_levelView.GetHud<ClassicHUD>().card;
		if( card != null )
		{
			// Automatic triggering shows one gauge; the other types show one gauge per power.
			switch( GameParams.POWER_TRIGGER_TYPE )
			{
				case GameEnums.PowerTriggertype.Automatic:
					card.SetProgress( m_powerCellManager.GetCycleProgress(0), bPowerGaugeFull, 0.2f );
					break;
				default:
				{
					for( int i = 0; i < m_powerCellManager.nPowerCount; ++i )
					{
						var fProgress = m_powerCellManager.GetCycleProgress(i);
						card.SetProgress( fProgress, false, 0.2f, i );
					}
				}
				break;
			}
		}
	}

	private IEnumerator BreakPatternRoutine()
	{
		var gridCtrl = m_levelController.gridController;
		// The flag keeps LastColorModeRoutine waiting until the pattern is gone.
		m_bIsBreakingPattern = true;
		while( ! gridCtrl.areInputsEnabled
			|| IsLaunchingPowerUps() 
			|| m_bIsRevealingRandomCells
			|| m_bIsRotatingGrid )
		{
			yield return null;
		}

		var gridView						= m_levelView.gridView;
		// When drawing already damages the pattern, the gradual damage here is skipped.
		if( !m_pGame.context.bDamagePatternWhenDrawing )
		{
			// Damage the pattern some
			for( int i = 0; i < gridView.nPatternCellCount; ++i )
			{
				// One pattern cell is damaged per frame. Every tenth step plays the
				// damage sound.
				gridView.DamagePattern( bPlaySound : ( i % 10 == 0 ) );
				yield return null;
			}

			// Wait a sec
			yield return new WaitForSeconds( 0.5f );
		}
		
		// Inputs stay off while the model drops the pattern and the view breaks it.
		gridCtrl.EnableInputs( false );
		m_levelModel.gridModel.RemovePatternOnCells();
		yield return gridView.BreakPattern();
		gridCtrl.EnableInputs( true );
		m_bIsBreakingPattern = false;
	}
	
	/// <summary>
	/// Sends a power from its card icon to a cell. The launching counter covers the whole sequence,
	/// waits included, and falls at the end whichever branch ran. Without a card or card view
	/// nothing is shown, but the counter still rises and falls.
	/// </summary>
	private IEnumerator MoveOnGridRoutine( int nCellId, int nPowerIndex, Action action = null )
	{
		++m_nLaunchingPowerUpsCount;
		CardModel card = m_pGame.context.currentCardModel;
		var gridCtrl = m_levelController.gridController;

		CardCoreloopView cardView = m_levelView.GetHud<ClassicHUD>().card;
		if( card != null && cardView != null )
		{
			CellView cellView = m_levelView.gridView.cellArray.GetCell( nCellId );

			////////////////
			//	First : Use Card to update state
			if( cellView != null )
			{
				// Add call back to wait power launch finished
				bool bIsWaitingLaunch = true;
				// The callback clears the wait only for this cell's launch; entering last colour
				// also ends the wait.
				CardPowerupCoreloopView.OnLaunchPowerCbk onLaunchPowerCbk = (nId) =>
				{
					if( nCellId == nId ) bIsWaitingLaunch = false;
				};
				cardView.AddLaunchPowerCallback( onLaunchPowerCbk, nPowerIndex, nCellId );

				// wait UI animation 
				while( bIsWaitingLaunch && ! gridCtrl.bIsInLastColor ) yield return null;

				// Remove callback
				cardView.RemoveLaunchPowerCallback( onLaunchPowerCbk, nPowerIndex );
			}

			// Compute scorre here for last color mode
			if( gridCtrl.bIsInLastColor || cellView == null )
			{
				// In last colour, or with no cell view, the power is not placed. Its cell is
				// removed if present, and the points for the next bonus rarity are scored at the
				// icon.
				if( cellView != null )
				{
					m_powerCellManager.RetrieveCell( nCellId );
					cellView.DestroyPower();
				}

				int nPoints = m_pointsCellManager.nPointValues[m_pointsCellManager.GetNextBonus().m_nRarityBonus];

				DisplayAndAddScore(
					nPoints,
					Color.white,
					(Vector2)cardView.GetTransformPowerIcon( nPowerIndex ).position
				);
			}
			else
			{
				// Otherwise an icon trail flies to the cell and lands, and a spawn effect shows if
				// the cell is still undrawn.
				Sprite spriteIcon = card.GetCurrentPowerIcon( nPowerIndex, false );
				GameObject goTrail = Instantiate<GameObject>( lwAssetHolder.GetArrayAssetElement<GameObject>("View", 17) );
				goTrail.transform.SetParent( m_levelView.hud.transform );
				PowerUpIconRef iconTrail = goTrail.GetComponent<PowerUpIconRef>();
				iconTrail.imgIcon.sprite = spriteIcon;
				Animator trailAnim = goTrail.GetComponent<Animator>();

				// Move on cell
				yield return StartCoroutine( SelreniaTools.SinusMove( goTrail.GetComponent<RectTransform>(),
																	 cardView.GetTransformPowerIcon( nPowerIndex ),
																	 cellView.transform,
																	 0.5f,
																	 0.3f ) );

				// play anim

				trailAnim.SetTrigger( "PowerupLanding" );
				float fWaitDuration = SelreniaTools.GetClipLengthOfAnimator(trailAnim, "PowerupLanding");

				yield return new WaitForSeconds( fWaitDuration );


				iconTrail.imgIcon.enabled = false;

				if( ! gridCtrl.bIsInLastColor &&
				    !m_levelModel.gridModel.cellArray.GetCellModel(nCellId).isDrawn)
				{
					//Spawn anim
					GameObject goSpawn = Instantiate<GameObject>( lwAssetHolder.GetArrayAssetElement<GameObject>("View", 18) );
					goSpawn.transform.SetParent( m_levelView.hud.transform, false );
					goSpawn.transform.localPosition = m_levelView.gridView.cellArray.GetCell( nCellId ).transform.position;
					goSpawn.transform.rotation = Quaternion.identity;
					PowerUpIconRef iconSpawn = goSpawn.GetComponent<PowerUpIconRef>();
					iconSpawn.imgIcon.sprite = spriteIcon;

					yield return new WaitForSeconds( 0.6f );

					// Clean
					Destroy( goSpawn );
				}
				// The callback runs after the effects are gone. A further half second keeps the
				// counter raised.
				Destroy( goTrail );

				// Call Back
				if( action != null )
				{
					action();
				}
				yield return new WaitForSeconds( 0.5f );
			}
		}

		--m_nLaunchingPowerUpsCount;
	}

	private void OnPowerArrived( int nCellId )
	{
		OnPowerArrivedWithForce( nCellId );
	}

	/// <summary>
	/// Activates a power once its cell is drawn: removes it from the manager, previews its
	/// roll-over, updates the view and tells the controller. Last colour skips all of this unless
	/// forced, as SELECT_POWER_CELL does.
	/// </summary>
	private void OnPowerArrivedWithForce( int nCellId, bool bForceUpdatePower = false )
	{
		var gridModel = m_levelModel.gridModel;
		var cellModel = gridModel.cellArray.GetCellModel( nCellId );
		if( cellModel != null && m_powerCellManager != null && cellModel.isDrawn )
		{
			// Special case for last color : Arrived only !
			if( bForceUpdatePower || ! m_levelController.gridController.bIsInLastColor )
			{
				var cellData = m_powerCellManager.RetrieveCell( nCellId );
				if( cellData != null )
				{
					// Handle Power up rolling over
					GridView gridView				= m_levelView.gridView;
					CellView cell					= gridView.cellArray.GetCell(nCellId);
					GridView.ClueViewInitFlags viewFlag = gridView.turningFlags;
					if( cell.powerView != null && cell.powerView.gameObject.activeSelf )
					{
					   cell.powerView.RollOverPower( true, nCellId, gridModel, gridView.cellArray, viewFlag );
					}

					m_levelView.gridView.cellArray.UpdatePowerCell( cellData, BonusCellManager<int>.CellAction.Draw );					
					m_levelController.gridController.DrawnOnBonusCell(LevelController.LevelEvent.BONUS_POWER_DRAWN, nCellId);
				}
			}
		}
	}

	/// <summary>
	/// Each spawned power cell is announced to the controller.
	/// </summary>
	private void OnPowerListSpawned(List<int> nCellList)
	{
		for( int i = 0; i < nCellList.Count; ++i )
		{
			m_levelController.gridController.SpawnBonusOnCell(LevelController.LevelEvent.BONUS_POWER_SPAWN, nCellList[i]);
		}
	}

	private void GetPowerBonusFreeCellId( int nCount, bool bAvoidPointsCells, bool bAvoidPowerCells, Action<List<int>> nResultAction)
	{
		GetBonusFreeCellId( BonusFreeCellType.Power, nCount, bAvoidPointsCells, bAvoidPowerCells, nResultAction );
	}

	private void GetPointBonusFreeCellId( int nCount, bool bAvoidPointsCells, bool bAvoidPowerCells, Action<List<int>> nResultAction)
	{
		GetBonusFreeCellId( BonusFreeCellType.Points, nCount, bAvoidPointsCells, bAvoidPowerCells, nResultAction );
	}

	/// <summary>
	/// Finds free cells for a bonus and answers through nResultAction, possibly later. The avoid
	/// flags decide whether existing points or power cells are passed to the search so it can keep
	/// away from them.
	/// </summary>
	private void GetBonusFreeCellId( BonusFreeCellType eType, int nCount, bool bAvoidPointsCells, bool bAvoidPowerCells, Action<List<int>> nResultAction)
	{
		// often called
		GridController gridCtrl					= m_levelController.gridController;

		GridModel gridModel						= m_levelModel.gridModel;
		PointsCellManager pointsCellManager		= bAvoidPointsCells ? m_pointsCellManager : null;
		PowerCellManager powerCellManager		= bAvoidPowerCells ? m_powerCellManager : null;

		int nSolutionCount			= 0;
		if( ! gridCtrl.bIsInLastColor )
		{
			// Each requested cell rolls once, and rolls at or under a positive solver ratio use
			// the solver; a context flag forces the solver for all of them. With 4 cells, ratio
			// 0.25 and rolls 0.1, 0.6, 0.2, 0.9, two cells use the solver and two are assured. In
			// last colour every cell is assured.
			for( int i = 0; i < nCount; ++i )
			{
				float fBonusRandom				= UnityEngine.Random.value;
				bool bUseSolver                 = ( GameParams.USE_SOLVER_TO_PLACE_BONUS_RATIO > 0 && fBonusRandom <= GameParams.USE_SOLVER_TO_PLACE_BONUS_RATIO )
													|| m_pGame.context.bForceSolverToPlaceBonus;

				if( bUseSolver )
				{
					++nSolutionCount;
				}
			}
		}

		// A Tutorial points type never allows locked cells. For points requests, only the Standard
		// type allows them; power requests allow them for every other type.
		bool bAllowLocked = m_pointsCellManager.eType != PointsCellManager.Type.Tutorial;
		if( bAllowLocked && eType == BonusFreeCellType.Points )
		{
			bAllowLocked = ( m_pointsCellManager == null || m_pointsCellManager.eType == PointsCellManager.Type.Standard );
		}

		var cellAvailableFlag = CellModel.FreeFlags.NoSpecials;
		if( bAllowLocked )
		{
			cellAvailableFlag |= CellModel.FreeFlags.AllowLocked;
		}

		// A random reveal gets both searches in one list.
		if( eType == BonusFreeCellType.RandomReveal && nSolutionCount > 0 && nCount - nSolutionCount > 0 )
		{
			// When both searches run for a random reveal, the callback is wrapped so it adds both
			// result lists and calls the original once, after the second answer. Points and power
			// requests get one callback per search instead.
			Action<List<int>> finalAction = nResultAction;
			List<int> nMergedCells = new List<int>();
			int nPendingCount = 2;
			nResultAction = result => { nMergedCells.AddRange( result ); if( --nPendingCount == 0 ) finalAction( nMergedCells ); };
		}

		// Seek Present Solution
		if( nSolutionCount > 0 )
		{
			// The true flag marks the solver search; the assured search below passes false.
			gridCtrl.ComputeBonusFreeCellId( gridModel,
			                                 nSolutionCount,
			                                 gridCtrl.nCurrentColor,
			                                 pointsCellManager,
			                                 powerCellManager,
											 cellAvailableFlag, 
			                                 true,
											 nResultAction );
		}

		// seek assured cells
		int nAssuredBonusCellCount = nCount - nSolutionCount;
		if( nAssuredBonusCellCount > 0 )
		{
			gridCtrl.ComputeBonusFreeCellId( gridModel,
			                                 nAssuredBonusCellCount,
			                                 gridCtrl.nCurrentColor,
			                                 pointsCellManager,
			                                 powerCellManager,
											 cellAvailableFlag, 
			                                 false,
											 nResultAction );
		}
	}

	/// <summary>
	/// Returns true whenever the game runs in simulation and schedules a win or loss by method name
	/// after 0.5 s. A handled command is removed so it runs once. With no recognised command the
	/// level is won. Outside simulation it returns false and does nothing.
	/// </summary>
	private bool CheckSimulatedLevel()
	{
		GameContext gameContext = m_pGame.context;

		if( gameContext.isInSimulation )
		{
			SimulatorManager pSimulatorManager = gameContext.simulatorManager;
			if( pSimulatorManager != null )
			{
				// Check inteernal events
				string sCommand = pSimulatorManager.GetCommand();

				switch( sCommand )
				{
				case "WIN":
				Invoke( "SimulateWin", 0.5f );

				pSimulatorManager.RemoveCommand();
							
				return true;
							
				case "LOSE":
				Invoke( "SimulateLoseGame", 0.5f );
			
				pSimulatorManager.RemoveCommand();
							
				return true;
				}
			}

			// ELse, Always Win !
			Invoke( "SimulateWin", 0.5f );
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Restarts in place without reloading. A fresh copy of the level model and cleared stats with
	/// the given result come first; the grid is hidden, tutorials and sound restart, and the game
	/// stops. Then the model, views and special states are rebuilt before the controller starts
	/// again.
	/// </summary>
	private void Restart( GameContext.GameResult eResult )
	{
		// First Create a editable copy
		m_levelModel				= new LevelModel( m_pGame.context.currentLevelModel );

		// Reinit Result
		GridModel gridModel			= m_levelModel.gridModel;
		// The grid view is kept and reset, while the model is new.
		GridView gridView			= m_levelView.gridView;

		// Set Result
		m_pGame.stats.ClearResult();
		m_pGame.stats.eResult		= eResult;
		// Start Level
		m_pGame.stats.AddLevel		( m_pGame.context.bTutoLevel, m_pGame.GetScorePrefillPoints() );

		// HIDE grid view and cell
		FinishGameView		();

		CheckForceGreyByTuto			();

		// Relaunch tuto
		m_pGame.tutoManager.RestartCurrentTutos( true );

		//////////
		// RESTART
		m_pGame.sound.PlayMenuUI( SoundManager.Menu.PressBtn, false, true );
		m_pGame.sound.SetCoreLoopAmbianceSound( true, 0.25f );

		// Restart
		m_pGame.context.eQuitAction		= GameContext.GameAction.Retry;
		m_pGame.context.eBeginAction		= GameContext.GameAction.Retry;

		// Restart Game
		m_pGame.context.GameStop();
		m_pGame.headMenu.Enable( false );
		m_pGame.footMenu.Enable( false );

		// Before game start to check costs
		m_levelView.GetHud<ClassicHUD>().goalBar.ResetSliderValue();

		////////////
		// Restart views
		gridModel.Restart			();

		m_levelView.Restart			( m_levelModel, m_pGame.constantColorPalette );
		m_levelView.hud.RestartGrid	( gridModel,
                                      m_levelView.currentPaletteModel,
		                              m_pGame.constantColorPalette );

		// Restore specials
		gridView.cellArray.ResetSpecialState();
		// Special states are cleared on the view, then rebuilt from the new model's list.
		gridView.cellArray.UpdateSpecialState( gridModel.cellArray.GetSpecialStateList(), gridView );

        // Restart controller
        m_levelController.StartGame();

		// Open
		m_pGame.curtains.Open		( CurtainsTransition.TargetScene.Game );

		// The move counter drives grid turning, so it returns to zero with the level.
		m_nMoveCounter				= 0;
	}

	/// <summary>
	/// Raises each listed element above the tutorial mask, or lowers it again when bReset is set.
	/// Entries that keep their mask on exit are skipped both on entering and on reverting.
	/// </summary>
	private void ComputeTutoMaskSortingElements( List<TutoGridStep.MaskObjectData> m_maskList, bool bReset = false )
	{
		if( m_maskList == null || m_maskList.Count == 0 )
			return;

		GridView gridView = m_levelView.gridView;
		ClassicHUD hud = m_levelView.GetHud<ClassicHUD>();
		GridModel gridModel = m_levelModel.gridModel;

		for( int i = 0; i < m_maskList.Count; ++i )
		{
			if( m_maskList[ i ].bKeepMaskOnExit )
				continue;

			switch( m_maskList[ i ].element )
			{
				case TutoGridStep.TutoMaskElement.Col:
				{
					// Column and row entries carry the index as text, parsed with int.Parse.
					gridView.ShowCellsFrontOfMask( gridModel.GetColCellListId( int.Parse( m_maskList[ i ].sParam ) ), bReset );
					hud.ShowButtonFrontOfMask( "CounterCell", bReset );
					break;
				}

				case TutoGridStep.TutoMaskElement.Row:
				{
					gridView.ShowCellsFrontOfMask( gridModel.GetRowCellListId( int.Parse( m_maskList[ i ].sParam ) ), bReset );
					hud.ShowButtonFrontOfMask( "CounterCell", bReset );
					break;
				}

				case TutoGridStep.TutoMaskElement.Clues:
					// Clue params look like Row:2. Anything other than Row means a column, and an
					// index that cannot be parsed stays 0.
					string[] values = m_maskList[ i ].sParam.Split( ':' );
					bool isRow = values[ 0 ] == "Row";
					int nSeqId = 0;
					int.TryParse( values[ 1 ], out nSeqId );
					gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, isRow, nSeqId, bReset );
					break;

				case TutoGridStep.TutoMaskElement.Cells:
				case TutoGridStep.TutoMaskElement.LockCell:
					gridView.ShowCellsFrontOfMask( TutoManager.CreateListFromParam( m_maskList[ i ].sParam ), bReset );
					hud.ShowButtonFrontOfMask( "CounterCell", bReset );
					break;

				case TutoGridStep.TutoMaskElement.Button:
				{
					hud.ShowButtonFrontOfMask( m_maskList[ i ].sParam, bReset );
					break;
				}

				case TutoGridStep.TutoMaskElement.Grid:
					// Grid params may be CLUES:false to raise the grid without its clues; any
					// other param keeps the clues.
					bool bClues = true;
					if( !string.IsNullOrEmpty(m_maskList[i].sParam ))
					{
						string[] sParts = m_maskList[i].sParam.Split( new char[] { ':' } );
						if( sParts.Length > 1 && sParts[ 0 ].ToUpper() == "CLUES" )
						{
							bClues = lwParseTools.ParseBoolSafe( sParts[ 1 ], bClues );
						}
					}

					//Show clues if not Zone mask only
					if( bClues )
						gridView.ShowAllCluesFrontOfMask( bReset );
					gridView.ShowAllGridFrontOfMask( bReset );
					gridView.ShowAllCellsFrontOfMask( bReset );
					gridView.ShowCellSelectionFrontOfMask( bReset );
					gridView.ShowPatternFrontOfMask( bReset );
					break;

				case TutoGridStep.TutoMaskElement.Bricks:
					gridView.cellArray.ShowBricksFrontOfMask( m_levelModel.gridModel.cellArray.GetCellArray(), bReset );
					break;

				case TutoGridStep.TutoMaskElement.PowerLastTurn:
					if( m_powerCellManager != null )
					{
						// Power last turn							
						m_powerCellManager.ParseAllCellData( cellData => 
														 {
															 // Only power cells on their last move are raised.
															 if(cellData.nMoves == 1)
															 {
																gridView.cellArray.ShowPowerCellFrontOfMask( cellData.nId, bReset );
															 }
														 });
					}
					break;
				case TutoGridStep.TutoMaskElement.ErrorType:
					if( !string.IsNullOrEmpty( m_maskList[ i ].sParam ) )
					{
						var pErrorManager = m_pGame.errorManager;
						// Error type params name an enum member; unknown names give Count and
						// match no case. Each case raises the row or column of the last recorded
						// error of that type (both for RandomWithSolution), with its clues and the
						// counter button.
						GameEnums.ErrorType errortype = lwParseTools.ParseEnumSafe( m_maskList[ i ].sParam, GameEnums.ErrorType.Count );
						switch( errortype )
						{
							case GameEnums.ErrorType.Delta02c:
							{
								var pErrorData = pErrorManager.lastDeltaZeroErrorData;
								if( pErrorData.bInRow )
								{
									gridView.ShowCellsFrontOfMask( gridModel.GetRowCellListId( pErrorData.nSeqId ), bReset );
									gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, true, pErrorData.nSeqId, bReset );
								}
								else
								{
									gridView.ShowCellsFrontOfMask( gridModel.GetColCellListId( pErrorData.nSeqId ), bReset );
									gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, false, pErrorData.nSeqId, bReset );
								}

								hud.ShowButtonFrontOfMask( "CounterCell", bReset );
								break;
							}
							case GameEnums.ErrorType.RandomWithSolution:
							{
								var pErrorData = pErrorManager.lastRandomWithSolutionErrorData;
								if( pErrorData.bInRow )
								{
									gridView.ShowCellsFrontOfMask( gridModel.GetRowCellListId( pErrorData.nY ), bReset );
									gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, true, pErrorData.nY, bReset );
								}
								if( pErrorData.bInCol )
								{									
									gridView.ShowCellsFrontOfMask( gridModel.GetColCellListId( pErrorData.nX ), bReset );
									gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, false, pErrorData.nX, bReset );
								}

								hud.ShowButtonFrontOfMask( "CounterCell", bReset );
								break;
							}
							case GameEnums.ErrorType.SevPos1Clue:
							{
								var pErrorData = pErrorManager.lastSevPos1ClueErrorData;
								if( pErrorData.bInRow )
								{
									gridView.ShowCellsFrontOfMask( gridModel.GetRowCellListId( pErrorData.nSeqId ), bReset );
									gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, true, pErrorData.nSeqId, bReset );
								}
								else
								{
									gridView.ShowCellsFrontOfMask( gridModel.GetColCellListId( pErrorData.nSeqId ), bReset );
									gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, false, pErrorData.nSeqId, bReset );
								}

								hud.ShowButtonFrontOfMask( "CounterCell", bReset );
								break;
							}
							case GameEnums.ErrorType.WrongPos1Clue:
							{
								var pErrorData = pErrorManager.lastWrongPos1ClueErrorData;
								if( pErrorData.bInRow )
								{
									gridView.ShowCellsFrontOfMask( gridModel.GetRowCellListId( pErrorData.nSeqId ), bReset );
									gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, true, pErrorData.nSeqId, bReset );
								}
								else
								{
									gridView.ShowCellsFrontOfMask( gridModel.GetColCellListId( pErrorData.nSeqId ), bReset );
									gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, false, pErrorData.nSeqId, bReset );
								}

								hud.ShowButtonFrontOfMask( "CounterCell", bReset );
								break;
							}
							case GameEnums.ErrorType.ExtremGrayedClue:
							{
								var pErrorData = pErrorManager.lastExtremGrayedClueErrorData;
								if( pErrorData.bInRow )
								{
									gridView.ShowCellsFrontOfMask( gridModel.GetRowCellListId( pErrorData.nSeqId ), bReset );
									gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, true, pErrorData.nSeqId, bReset );
								}
								else
								{
									gridView.ShowCellsFrontOfMask( gridModel.GetColCellListId( pErrorData.nSeqId ), bReset );
									gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, false, pErrorData.nSeqId, bReset );
								}

								hud.ShowButtonFrontOfMask( "CounterCell", bReset );
								break;
							}
							case GameEnums.ErrorType.TooBigBlock:
							{
								var pErrorData = pErrorManager.lastTooBigBlockErrorData;
								if( pErrorData.bInRow )
								{
									gridView.ShowCellsFrontOfMask( gridModel.GetRowCellListId( pErrorData.nSeqId ), bReset );
									gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, true, pErrorData.nSeqId, bReset );
								}
								else
								{
									gridView.ShowCellsFrontOfMask( gridModel.GetColCellListId( pErrorData.nSeqId ), bReset );
									gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, false, pErrorData.nSeqId, bReset );
								}

								hud.ShowButtonFrontOfMask( "CounterCell", bReset );
								break;
							}
							case GameEnums.ErrorType.TooFar:
							{
								var pErrorData = pErrorManager.lastTooFarErrorData;
								if( pErrorData.bInRow )
								{
									gridView.ShowCellsFrontOfMask( gridModel.GetRowCellListId( pErrorData.nSeqId ), bReset );
									gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, true, pErrorData.nSeqId, bReset );
								}
								else
								{
									gridView.ShowCellsFrontOfMask( gridModel.GetColCellListId( pErrorData.nSeqId ), bReset );
									gridView.ShowCluesFrontOfMask( m_levelController.gridController.nCurrentColor, false, pErrorData.nSeqId, bReset );
								}

								hud.ShowButtonFrontOfMask( "CounterCell", bReset );

								break;
							}
						}
					}
					break;
			}
		}
	}

	/// <summary>
	/// Ends a won grid. It waits for powers, adds the win points, stops the timer, waits for last
	/// colour and decides the result. Then it hides the grid, hands out chests and starts
	/// EndGameAnimation.
	/// </summary>
	private IEnumerator FinishGame()
	{
		GameContext gameContext			= m_pGame.context;
		var gridView = m_levelView.gridView;

		while( IsLaunchingPowerUps() ) yield return null;

		if( gridView.cellSelectionView.gameObject.activeInHierarchy )
		{
			gridView.cellSelectionView.Fade( 0.25f );
		}

		// Update score
		DisplayAndAddScore(
			GameParams.SCORE_SYSTEM.nWinPoints,
			Color.white
		);

		// Stop Time Counter
		StopCoroutine( m_gameDurationUpdateRoutine );

		// A visible grid keeps one more second before the tooltip closes.
		if( gridView.bIsVisible)
		{
			yield return new WaitForSeconds( 1.0f );
		}

		m_pGame.ForceCloseCurrentTooltip(); // waiting for a better strategy

		// Wait end of last color mode
		while( m_bIsInLastColorAnimation ) yield return null;

		int nErrorCount = m_pGame.stats.nErrorCount;
		// Wait MetaTuto balance 
		bool bMetaTutoWinMenu = m_pGame.tutoManager.TestMetaTutoWinMenu( nErrorCount );

		GameContext.GameResult eGameResult;
		// After the first steps the result depends only on reaching the Bronze score goal; before
		// that, the meta tutorial check decides.
		if( m_pGame.tutoManager.bFirstStepsDone )
		{
			bool bScoreReached		= m_pGame.stats.nScore >= gameContext.nCurrentLevelScoreGoals[LevelGoals.Kind.Bronze];
			eGameResult				= bScoreReached ? GameContext.GameResult.Win : GameContext.GameResult.Lose;
		}
		else
		{
			eGameResult				= bMetaTutoWinMenu ? GameContext.GameResult.Win : GameContext.GameResult.Lose;
		}

		// Hide Grid
		FinishGameView( false );

		// Is tuto, wait last step beeing closed 'till adding Result
		if( gameContext.bTutoLevel )
		{
			// Tutorial levels wait for their last step to close before reporting the result.
			while( m_pGame.tutoManager.IsPlayingLevelTuto() )
			{
				yield return null;
			}

			// Alert Tutomanager
			m_pGame.tutoManager.SetLastResult(eGameResult);
		}

		gameContext.FinishGame( eGameResult, false );

		// The GridController must know the final result
		m_levelController.gridController.SetFinalScoreResult(eGameResult);


		// Define if we earn a bag
		bool bWin = ( eGameResult == GameContext.GameResult.Win );
		// Chests are earned only by an offline win outside quick play. A tutorial level that
		// passes the meta tutorial check forces its win chest type.
		if( bWin &&
		    !m_pGame.context.m_bOnlineMode &&
		    ! m_pGame.context.bIsInQuickPlay
		)
		{
			// Special Case For Welcome days
			if( gameContext.bTutoLevel && bMetaTutoWinMenu )
			{
				m_pGame.shuffleManager.ForceChosenChestType( m_pGame.tutoManager.eMetaTutoWinChest );
			}

			// Bag always added
			switch( m_pGame.shuffleManager.eChosenChestType )
			{
				// Bag types add no slot here. Any other chest goes into a slot and is sent to the
				// network; a Tutorial chest is also registered with the tutorial manager.
				case GameInventory.Chest.Bag2:
				case GameInventory.Chest.Bag3:
				case GameInventory.Chest.Bag:
					break;
				default:
					{
						// Add To Cinematic
						GameInventory.Chest eChestType	= m_pGame.shuffleManager.eChosenChestType;
						// Add chest to slot

						int nCurrentChestSlot			= m_pGame.chestSlotManager.AddItem( eChestType );
						// Call Network
						m_pGame.network.ChestSlotUpdate(nCurrentChestSlot, m_pGame.chestSlotManager.GetItem(nCurrentChestSlot), 0);

						// Tuto Bag : ADD ID_SLOT to Tuto !
						if( eChestType == GameInventory.Chest.Tutorial )
						{
							m_pGame.tutoManager.AddTutoChest( nCurrentChestSlot );
						}
					}
					break;
			}
		}

		// Skip last color delay if tutorial
		if( ! gameContext.bTutoLevel )
		{
			// Non-tutorial levels wait the configured delay before the end animation.
			yield return new WaitForSeconds( m_lastColorParams.fDelayBeforeEndGame );
		}
		
		StartCoroutine( EndGameAnimation( bWin, nErrorCount ) );
	}

	/// <summary>
	/// Hides grid selectors, hints and tutorial views, and pools clues. By default it also stops
	/// the cell error animation and cleans the HUD; FinishGame passes false to keep the HUD for the
	/// end animation.
	/// </summary>
	private void FinishGameView( bool bStopHudAnimation = true )
	{
		GridView gridView = m_levelView.gridView;

		// hide cell selectors
		gridView.cellSelectionView.Disable();
		gridView.cellSelectionViewFx.Disable();

		// Hightlight Help
		gridView.HighlightClue( null );

		// Remove Tuto
		gridView.RemoveAllTutoStepView();

		// Hide cell error anim
		if( bStopHudAnimation )
		{
			if(m_cellErrorAnim.isInErrorAnim)
			{
				m_cellErrorAnim.StopErrorRoutine();
			}
			m_cellErrorAnim.ShowErrorImage( false );
			m_levelView.hud.Clean();		// hide hud too
		}

		// Free pooled Cells to avoid rendering small artifacts sometimes
		gridView.cellArray.RegroupCells(false);
		// Panic free
		gridView.PoolClueObjects();
	}


	/// <summary>
	/// Forces the star count, adds the Bronze goal score unless in compatibility tests, and lets
	/// the controller solve the grid at play speed with pauses allowed.
	/// </summary>
	private void SimulateWinGame( int nStars = 3 )
	{
		// Always Win

		m_pGame.context.nForcedWonStars		= nStars;

		// Send Auto Inputs
		GridController gridCtrl				= m_levelController.gridController;

		// First
		if( ! m_pGame.context.bIsInCompatTest )
		{
			m_pGame.stats.AddScore(m_pGame.context.nCurrentLevelScoreGoals[LevelGoals.Kind.Bronze], true );
		}

		// Send Auto Inputs
		GridController.SimuWinData simuData;
		simuData							= new GridController.SimuWinData();
		simuData.fDelayAfterChangeColor		= 0.5f;
		simuData.fDelayBetweenCells			= GameParams.DELAY_BETWEEN_DRAWING_TILES;
		simuData.fDelayBetweenMoves			= 0.3f;
		simuData.bLoop						= false;
		simuData.bCanPause					= true;
		simuData.bUseSolver					= true;

		StartCoroutine( gridCtrl.SimulateWin( simuData ) );
	}

	private void ForceWinGame( int nStars = 3 )
	{
		nStars = Mathf.Clamp( nStars, 0, 3 );

		m_pGame.context.nForcedWonStars = nStars;
		GridController gridCtrl = m_levelController.gridController;

		// nStars 1 sets the score 100 under goal index 1, while nStars 3 sets it 1000 over goal
		// index 2. The grid is then filled quickly without the solver.
		if( nStars < 3 )
		{
			m_pGame.stats.ForceScore( m_pGame.context.nCurrentLevelScoreGoals[nStars] - 100 );
		}
		else
		{
			m_pGame.stats.ForceScore( m_pGame.context.nCurrentLevelScoreGoals[nStars - 1] + 1000 );
		}

		// Send Auto Inputs
		GridController.SimuWinData simuData	= new GridController.SimuWinData();
		simuData.fDelayAfterChangeColor		= 0.1f;
		simuData.fDelayBetweenCells			= 0.01f;
		simuData.fDelayBetweenMoves			= 0.1f;
		simuData.bLoop						= false;
		simuData.bCanPause					= false;
		simuData.bUseSolver					= false;

		StartCoroutine( gridCtrl.SimulateWin( simuData ) );
	}



	/// <summary>
	/// Marks the loss in stats first, then fills the grid automatically like a win; bUseSolver
	/// keeps its default.
	/// </summary>
	private void SimulateLoseGame()
	{
		GridController gridCtrl			= m_levelController.gridController;
		m_pGame.stats.ForceLose			();


		// Send Auto Inputs
		GridController.SimuWinData simuData;
		simuData						= new GridController.SimuWinData();
		simuData.fDelayAfterChangeColor = 0.5f;
		simuData.fDelayBetweenCells		= GameParams.DELAY_BETWEEN_DRAWING_TILES;
		simuData.fDelayBetweenMoves		= 0.3f;
		simuData.bLoop = false;
		simuData.bCanPause = true;

		StartCoroutine( gridCtrl.SimulateWin( simuData ) );
	}

	/// <summary>
	/// Applies a cheat score once and stops the game for wins and tutorials, then branches. A
	/// failed tutorial balance quits to the menu, a loss asks to continue or ends, and a win plays
	/// the end animation, updates objectives and opens the win or lose menu.
	/// </summary>
	private IEnumerator EndGameAnimation( bool bWin, int nErrorCount )
	{
		// Set Force Score
		if( m_nCheatScore != -1 )
		{
			m_pGame.stats.SetScore( m_nCheatScore );
			m_nCheatScore = -1;
		}

		if( bWin || m_pGame.context.bTutoLevel )
		{
			m_pGame.context.GameStop();
		}

		// Wait Powerups launched
		yield return new WaitForSeconds( 0.2f );

		if( m_pGame.context.bTutoLevel )
		{
			// Check Balance
			if( ! m_pGame.tutoManager.TestMetaTutoWinMenu( nErrorCount ) )
			{
				if( ! m_pGame.tutoManager.bFirstStepsDone )
				{
					// force hidding of the HUD
					m_levelView.GetHud<ClassicHUD>().PlayHudEndAnimation(true);
					m_levelView.gridView.FadeOut(0.25f, true);
				}

				QuitGame( GameContext.GameAction.Menu, CurtainsTransition.AnimType.Wipe );
				yield break;
			}
			else if( ! m_pGame.tutoManager.bMetaTutoWinScore )
			{
				// A tutorial level that passed the balance check without the meta win score still
				// counts as won.
				bWin = true;
			}
		}

		if( m_pGame.tutoManager.IsFirstInGameTutosEnded() )
		{
			m_pGame.sound.StopCurrentAmb();
		}

		m_levelView.SetBkgAnimIngame( false );
			
		if( bWin)
		{
			m_levelView.transitionManager.CoreloopEnd( m_levelView , m_lastColorParams );
		}
		else
		{
			// Losses outside quick play offer a continue; quick play goes straight to game over.
			if (!m_pGame.context.bIsInQuickPlay)
			{					
				ContinueMenu.InitParams initParams	= new ContinueMenu.InitParams();
				initParams.eType					= GameEnums.GameContinueType.GoalNotReached;
				initParams.bContinue				= m_pGame.context.CanContinue( GameEnums.GameContinueType.GoalNotReached );
				initParams.currentGridModel			= m_levelModel.gridModel;
				
				m_levelController.gridController.OnHudEvent( HUD.Events.AskForContinue, initParams );
			}
			else
			{
				m_levelController.gridController.OnHudEvent(HUD.Events.GameOver, CurtainsTransition.AnimType.Wipe);
			}
			yield break;
		}

		// The losing branch ended above, so bWin is true here, and the menu choice rests on the
		// score being above zero.
		int nFinalScore = bWin ? m_pGame.stats.nScore : 0;
		if( m_pGame.context.bIsInQuickPlay )
		{
			QuitGame( GameContext.GameAction.Menu, CurtainsTransition.AnimType.Wipe );
		}
		else
		{
			UpdateObjectives( bWin, m_pGame.stats );

			if( nFinalScore > 0 )
			{
				yield return new WaitForSeconds( m_lastColorParams.fDelayBeforeWinMenu );
				m_pGame.StartSample( WatchTimers.Context.WinLose );
				m_levelView.GetHud<ClassicHUD>().InitWinMenu();
			}
			else
			{
				yield return new WaitForSeconds( m_lastColorParams.fDelayBeforeLoseMenu );
				m_pGame.StartSample( WatchTimers.Context.WinLose );
				m_levelView.GetHud<ClassicHUD>().InitLoseMenu( m_levelModel );
			}

			FinishGameView( true );
		}
	}


	/// <summary>
	/// Reports this game to objectives. Win counters move only on a win; score, filled cells, brick
	/// kills, collected bonuses and power uses are always reported.
	/// </summary>
	private void UpdateObjectives(bool bHasWon, GameStats gameStats)
	{		
		if (bHasWon)
		{
			// win n times levels
			m_pGame.objectives.AddProgressValue(ObjectiveManager.ObjectiveType.WinLevel, 1);

			// win n times level within X sec
			m_pGame.objectives.AddProgressValue(ObjectiveManager.ObjectiveType.WinLevelInTime, 1, (uint)gameStats.fDuration);
			
			// win n levels without error
			if (gameStats.nErrorCount == 0)
			{
				m_pGame.objectives.AddProgressValue(ObjectiveManager.ObjectiveType.WinLevelNoError, 1);
			}
			
			// win n levels without changing color
			if (gameStats.nRequestedColorChangedCount == 0)
			{
				m_pGame.objectives.AddProgressValue(ObjectiveManager.ObjectiveType.WinLevelNoColorChange, 1);
			}

			// win n times level with a specific Card
			if (m_pGame.context.currentCardModel != null)
			{
				m_pGame.objectives.AddProgressValue(ObjectiveManager.ObjectiveType.WinLevelWithCard, 1, m_pGame.context.currentCardModel);
				if (gameStats.bCardScoreBeaten)
				{
					m_pGame.objectives.AddProgressValue(ObjectiveManager.ObjectiveType.HighScoreWithCard, 1, m_pGame.context.currentCardModel);
				}
			}
		}
		
		// earn n points
		m_pGame.objectives.AddProgressValue(ObjectiveManager.ObjectiveType.CumulateScore, gameStats.nScore);

		// fill n cells
		m_pGame.objectives.AddProgressValue(ObjectiveManager.ObjectiveType.FillCells, gameStats.cellsFilledCount);

		// destroy n freeze bricks
		var specialStatesSolved = m_pGame.stats.nSpecialStatesSolved;
		if (specialStatesSolved != null)
		{
			// Two fixed slots of the solved-state counts feed DestroyBrick, tagged Freeze and
			// Bomb.
			int destroyedFrozenBlockCount = specialStatesSolved[1];
			if (destroyedFrozenBlockCount > 0)
			{
				m_pGame.objectives.AddProgressValue(ObjectiveManager.ObjectiveType.DestroyBrick, destroyedFrozenBlockCount, GameEnums.GridBrick.Freeze);
			}

			// destroy n timed bomb bricks
			int destroyedTimedBombCount = specialStatesSolved[7];
			if (destroyedTimedBombCount > 0)
			{
				m_pGame.objectives.AddProgressValue(ObjectiveManager.ObjectiveType.DestroyBrick, destroyedTimedBombCount, GameEnums.GridBrick.Bomb);
			}
		}

		// use n times bonus
		m_pGame.objectives.AddProgressValue(ObjectiveManager.ObjectiveType.CollectBonuses, gameStats.collectedBonusesCount);

		// use n times specific powerup
		for (int i = 0; i < m_pGame.stats.nUsedPowerUps.Length; ++i)
		{
			// The power index is cast to the power enum, so nUsedPowerUps must follow the enum's
			// order.
			if (m_pGame.stats.nUsedPowerUps[i] > 0)
			{
				m_pGame.objectives.AddProgressValue(ObjectiveManager.ObjectiveType.UsePowerup, m_pGame.stats.nUsedPowerUps[i], (GameEnums.Power)i);
			}
		}
	}

	/// <summary>
	/// Shows palette distance figures as text, in red when the minimum distance is under 0.135,
	/// then takes a screen capture. It waits for the curtains to be idle (Count), starts a capture,
	/// waits for Captured and stops.
	/// </summary>
	private IEnumerator CaptureGridRoutine()
	{
		// Capture the Screen before score
		Palette palette = m_levelView.currentPaletteModel;

		if( palette.GetColorCount() > 1 )
		{
			float fDist = palette.GetMinColorDistance();
			float fMetric = SelreniaTools.GetColorDifferentiationMetric( palette.colorsCopy );
			string sMessage = palette.GetColorsAsString() + "\nMin Dist Colors = " + string.Format( "{0:0.###}", fDist ) + "\nColor metric = " + string.Format( "{0:0.###}", fMetric );
			Rect pRect = new Rect( 0, -400, 800, 100 );

			// Update Message
			Color color = fDist < 0.135f ? Color.red : Color.black;
			m_textManager.AddText( sMessage, 1f, pRect, color, 50, null );

		}

		CurtainsTransition curtains		= m_pGame.curtains;

		// Wait Previous Capture is free
		while( curtains.eCaptureState != CurtainsTransition.CaptureState.Count )
			yield return null;

		// Ask For Capture
		curtains.StartScreenCapture();

		// Wait effective capture
		while( curtains.eCaptureState != CurtainsTransition.CaptureState.Captured )
			yield return null;

		// Stop capture process
		curtains.StopScreenCapture();
	}

	/// <summary>
	/// Quits the controller, clears the saved palette so the next game picks a new one, and hides
	/// the grid. Next with a level loaded resets stats and reloads the core loop: directly at the
	/// end of the first tutorial steps, otherwise after closing the curtains. Every other action
	/// goes through BackToMenu.
	/// </summary>
	private void QuitGame( GameContext.GameAction eAction, CurtainsTransition.AnimType curtainsAnimType = CurtainsTransition.AnimType.Swipe )
	{
		GameContext gameContext = m_pGame.context;

		m_levelController.QuitGame		();
		
		// Remind Palette for New Game
		gameContext.paletteColorArray   = null;
		gameContext.eQuitAction         = eAction;

		FinishGameView					();

		// Init NEXT level !
		if( gameContext.currentLevelModel != null
            &&
            eAction == GameContext.GameAction.Next )
		{
			// Reset to reinit stats
			m_pGame.stats.Reset();

			// If we come from the end of tutorial, we will go back to Menu instead of Coreloop
			if( m_pGame.context.bTutoLevel && ! m_pGame.tutoManager.bFirstStepsDone )
			{
				m_pGame.ChangeState( GameState.StateType.CORELOOP );
			}
			else
			{
				// Close curtains and start new Game
				m_pGame.curtains.Close( CurtainsTransition.TargetScene.Menu, () => 
				{
					m_pGame.ChangeState( GameState.StateType.CORELOOP );
				}, false, 0.0f, curtainsAnimType );
			}
		}
		else
		{
			BackToMenu(curtainsAnimType);
		}
	}

	private void BackToMenu(CurtainsTransition.AnimType curtainsAnimType = CurtainsTransition.AnimType.Swipe)
	{
		// Online games end here. The server gets win, score and a rank of skill class minus one,
		// or 0 and -1 on a loss, and the game moves to the treasure hunt state.
		if (m_pGame.context.m_bOnlineMode)
		{
			// End
			m_pGame.context.m_bOnlineMode = false;

			// Notify server if lose
			bool bIsWin = (m_pGame.stats.eResult == GameContext.GameResult.Win);
			int nScore = bIsWin ? m_pGame.stats.nScore : 0;
			int personalRank = bIsWin ? ((int)m_pGame.stats.eSkillClass) - 1 : -1;
			m_pGame.treasureHuntController.EndCurrentCell(bIsWin, false, nScore, personalRank);

			m_pGame.ChangeState(GameState.StateType.TREASUREHUNT);
		}
		else if (m_pGame.context.bIsInQuickPlay)
		{
			// Quick play returns to the collection once the curtains close and clears its flag;
			// otherwise the meta tutorial step decides where to go.
			m_pGame.curtains.Close (CurtainsTransition.TargetScene.Menu, () =>
			{
				m_pGame.ChangeState( GameState.StateType.COLLECTION );
				lwSingletonMonoBehaviour<GameSingleton>.instance.context.bIsInQuickPlay = false;
			}, false, 0, curtainsAnimType);
		}
		else
		{
			m_pGame.TestMetaTutoStep( MetaTutoStep.Context.EndCoreloop, true, curtainsAnimType );
		}
	}

	/// <summary>
	/// Only one error animation exists. A running one is stopped with its quick fade before
	/// restarting.
	/// </summary>
	private void ShowCellError( Vector2 v2Pos, Vector2 v2Size, Color color, Transform trToShake, Action<CellErrorAnim.CellErrorEvent> action = null )
	{
		if(m_cellErrorAnim.isInErrorAnim)
		{
			// ensure error image to fades out quickly
			m_cellErrorAnim.StopErrorRoutine(true);
		}

		m_cellErrorAnim.Init		( v2Pos, v2Size, color, action );
		m_cellErrorAnim.ShowError	( GameParams.CELL_ERROR, trToShake );
	}

	private IEnumerator PlayDrawAnimRoutine(List<int> cellList,  List<CellArrayModel.CellModifiedSpecialState> modifList, Color c, bool bIsInLastColor, float fDelayBetweenTiles = 0, Action action = null )
	{
		// A copy is consumed here, so removing fired effects does not change the list
		// CheckBricksRoutine reads.
		List<CellArrayModel.CellModifiedSpecialState> modifListCopy = new List<CellArrayModel.CellModifiedSpecialState>( modifList );

		// Play anim
		int nCellCount = cellList.Count;
		for( int i = 0; i < nCellCount; i++ )
		{
			m_levelView.gridView.PlayDrawAnim( cellList[i], c, bIsInLastColor );

			if( modifList != null && ! bIsInLastColor )
			{
				// nCellCount - i counts the cells left, this one included: with 5 cells it passes
				// 5, 4, 3, 2, 1.
				TriggerModifListEffects( cellList[i], nCellCount - i, ref modifListCopy );
			}

			if( fDelayBetweenTiles > 0 )
			{
				yield return new WaitForSeconds( fDelayBetweenTiles );
			}
		}

		// A fixed second after the last cell before the callback frees the busy cells.
		yield return new WaitForSeconds( 1 );

		if( action != null )
		{
			action();
		}
	}

	private void TriggerModifListEffects( int cellIdDrawn, int cellsDrawnCount, ref List<CellArrayModel.CellModifiedSpecialState> modifList )
	{
		// The index advances only when nothing was removed, so no entry is skipped and each effect
		// fires once.
		for( int i = 0; i < modifList.Count; )
		{
			var state = modifList[i];
			if( TriggerModifStateEffects( cellIdDrawn, cellsDrawnCount, state ) )
			{
				modifList.RemoveAt( i );
			}
			else
			{
				++i;
			}
		}
	}

	/// <summary>
	/// Only removed states score: a pattern on the move's last cell, a freeze next to the drawn
	/// cell, a bomb that is the drawn cell itself. Returning true removes the entry.
	/// </summary>
	private bool TriggerModifStateEffects( int cellIdDrawn, int cellsDrawnCount, CellArrayModel.CellModifiedSpecialState state )
	{
		var pos = m_levelView.gridView.cellArray.GetCellPosition( state.nCellId );
		switch( state.specialState )
		{
			case GameEnums.CellSpecialState.Count:
				switch( state.previousSpecialState )
				{
					case GameEnums.CellSpecialState.Pattern:
						// cellsDrawnCount counts the cells left in the move, this one included,
						// so the points come with the last cell drawn.
						if( cellsDrawnCount == 1 )
						{
							DisplayAndAddScore(
								GameParams.BRICKS_PATTERN_VALUE,
								new Color(1f, 0f, 0.2f),
								pos
							);
							return true;
						}
						break;

					case GameEnums.CellSpecialState.Freeze:
						if( m_levelModel.gridModel.AreNeighbors( cellIdDrawn, state.nCellId ) )
						{
							DisplayAndAddScore(
								GameParams.BRICKS_ICE_VALUE,
								new Color(1f, 0f, 0.2f),
								pos
							);
							lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBricks( SoundManager.Bricks.IceBlockDestroyed, false, false);
							return true;
						}
						break;

					case GameEnums.CellSpecialState.GameOverBomb:
						if( cellIdDrawn == state.nCellId )
						{
							var data = state.previousData as GameOverBombData;
							if( data != null )
							{
								// Bomb points scale with the countdown left: value times
								// countdown, so 3 left triples the points.
								var score = GameParams.BRICKS_BOMB_VALUE * data.countdown;
								DisplayAndAddScore(
									score,
									new Color(1f, 0f, 0.2f),
									pos
								);
							}
							return true;
						}
						break;
				}
				break;

		}

		return false;
	}

	private void DisplayScorePoints(int nScoreAdded, Color color, Vector2? v2Pos = null, float fFontSize = 60f, int nMultiplier = 1, bool bLastColor = false)
	{
		// No text for zero points, a missing points manager or a disabled score display.
		if (nScoreAdded == 0 || m_pointsCellManager == null || !m_levelView.GetHud<ClassicHUD>().bIsScoreEnabled)
		{
			return;
		}

		int nScore = m_pGame.stats.nScore;
		float maxRange = 500f;	
		float fPoints = m_pointsCellManager.nPointValues[0] * 5;
		// Without a position, the text is spread by the running score. With 10 as the first point
		// value, fPoints is 50; a score of 130 gives (155 mod 50) = 5, so x = 5 × 10 − 250 = −200,
		// and y = 500 + 430 × 0.2 = 586. x stays within −250 to 250 and y within 500 to 640.
		float fX = v2Pos.HasValue ? v2Pos.Value.x : ((nScore + fPoints * 0.5f) % fPoints) * maxRange / fPoints - maxRange * 0.5f;
		float fY = v2Pos.HasValue ? v2Pos.Value.y : 500f + ((nScore + 300) % 700) * 0.2f;

		string text = string.Empty;
		if (nScoreAdded > 0)
		{
			text = "+";
		}
		text += nScoreAdded;
		// addition
		if (nMultiplier > 1)
		{
			// With a multiplier, the base value and xN show side by side. Outside last colour the
			// product also appears, delayed by 0.3 s.
			DisplayTextDesc desc = new DisplayTextDesc(0.5f);
			desc.speedAnimationModifier = GameParams.scoreConfig.displaySpeedAnimationCurve;
			DisplayText(text, color, fX - 60, fY, fFontSize - 5, desc);
			DisplayText("x" + nMultiplier, Color.clear, fX + 60, fY, fFontSize - 5, new DisplayTextDesc(0.5f, 0f, "Multiplier"));
			if (!bLastColor)
				DisplayText((nScoreAdded * nMultiplier).ToString(), Color.clear, fX, fY + 20, fFontSize + 5, new DisplayTextDesc(0.7f, 0.3f, "Multiplier"));
		}
		else
		{
			DisplayText(text, color, fX, fY, fFontSize, new DisplayTextDesc(1, 0, bLastColor ? "LastColor" : "Score"));
		}
	}

	/// <summary>
	/// Shown at the cell when an error does not count.
	/// </summary>
	private void DisplayShieldProtection(Vector2 v2Pos)
	{
		string text = "-1 <sprite=3>";
		DisplayText(text, Color.white, v2Pos.x, v2Pos.y, 72);
	}

	/// <summary>
	/// Defaults are one second, no delay and the Score style; each constructor builds on the
	/// shorter one.
	/// </summary>
	private class DisplayTextDesc
	{
		public float fDuration		= 1;
		public float fDelay;
		public string sStyle		= "Score";
		public AnimationCurve speedAnimationModifier;

		public DisplayTextDesc(){}
		public DisplayTextDesc(float fDuration){ this.fDuration = fDuration; }
		public DisplayTextDesc(float fDuration, float fDelay) : this(fDuration) { this.fDelay = fDelay; }
		public DisplayTextDesc(float fDuration, float fDelay, string sStyle) : this(fDuration, fDelay) { this.sStyle = sStyle; }
	}

	private void DisplayText( string sText, Color color, float fX, float fY, float fSize, DisplayTextDesc desc = null )
	{
		if( desc == null )
			desc = new DisplayTextDesc();


		// Text creation is wrapped in an action so a delay postpones all of it. Curved motion is
		// used only when a curve is set, and the LastColor style adds the flare.
		Action action = () =>
		{
			Rect pRect = new Rect( fX, fY, 250, 100 );
			var messageText = m_textManager.AddText( sText, desc.fDuration, pRect, color, fSize, desc.sStyle );

			// Update Motion and Fade
			if ((null == desc.speedAnimationModifier))
			{
				m_textManager.AddMoveEffect( messageText, Vector2.up * 100f );
			}
			else
			{
				m_textManager.AddMoveEffect(messageText, desc.fDuration, Vector2.up * 100f, desc.speedAnimationModifier);
			}

			// Fade timings scale with the duration, so shorter texts also fade sooner.
			m_textManager.AddFadeEffect( messageText, 0.3f * desc.fDuration, 0.5f * desc.fDuration, 1, 0 );
			if( desc.sStyle == "LastColor" )
			{
				m_textManager.AddFlare( messageText, m_levelView.GetHud<ClassicHUD>().goFlareLastColorPoint );
			}

		};

		if( desc.fDelay > 0 )
		{
			StartCoroutine( SelreniaTools.Delay( desc.fDelay, action ) );
		}
		else
		{
			action();
		}

	}

	/// <summary>
	/// The shake start turns inputs off and its end turns them back on. The end of the fill reveals
	/// the cell unless reveal after errors is off.
	/// </summary>
	private void OnCellErrorDone( CellErrorAnim.CellErrorEvent evt, GridController gridCtrl, GridView gridView, GridModel gridModel, CellModel cell )
	{
		switch( evt )
		{
			case CellErrorAnim.CellErrorEvent.START_SHAKE:
				gridCtrl.EnableInputs(false);
				break;

			case CellErrorAnim.CellErrorEvent.END_SHAKE:
				gridCtrl.EnableInputs(true);
				break;

			case CellErrorAnim.CellErrorEvent.END_FILL:
				if (!m_pGame.context.bDontRevealAfterError)
				{
					gridCtrl.RevealCell(cell, true);
				}
				break;
		}
	}

	/// <summary>
	/// Debug commands, cast from an int code, that act on the current grid.
	/// </summary>
	private void OnCheatCode( int nCode )
	{
		var code = (GameEnums.CheatCodesList)nCode;
		switch( code )
		{
			case GameEnums.CheatCodesList.WIN:
				SimulateWinGame();
				break;

			case GameEnums.CheatCodesList.LOSE:
				SimulateLoseGame();
				break;

			case GameEnums.CheatCodesList.RESTART:
				m_levelView.hud.TriggerEvent(HUD.Events.Restart, GameContext.GameResult.Retry);
				break;

			case GameEnums.CheatCodesList.TURN:
				StartCoroutine(RotateGridRoutine(0f, 0.03f));
				break;

			case GameEnums.CheatCodesList.SHAKE:
				StartCoroutine( SelreniaTools.ShakeRoutine( m_levelView.gridView.transform, GameParams.CELL_ERROR.fShakeDuration, GameParams.CELL_ERROR.fShakeAmplitude, 0.05f ) );
				break;

			case GameEnums.CheatCodesList.POWER:
				// For ios debugging : Send 10 times !
				for( int i = 0; i < 10; ++i )
				{
					// Ten start-cell requests are queued, and each callback launches the card
					// powers.
					m_powerCellManager.AddStartCells( MoveOnGridRoutine,
					                                 OnPowerArrived,
					                                 nCellIdArray => {
															for( int j = 0; j < nCellIdArray.Count; ++j )
															{
																m_levelView.GetHud<ClassicHUD>().card.OnLaunchPower(j);
															}
														});
				}
				break;

			// Pour tester en cheatcode !
			case GameEnums.CheatCodesList.BONUS_POINT:
				// Random.Range with ints excludes the top value, so the rarity is 0, 1 or 2.
				m_pointsCellManager.GenerateBonusOnCells( 10, GameEnums.BonusType.Points, UnityEngine.Random.Range( 0, 3 ) );
				break;

			case GameEnums.CheatCodesList.BONUS_MUL:
				m_pointsCellManager.GenerateBonusOnCells( 10, GameEnums.BonusType.Multipliers, UnityEngine.Random.Range( 0, 3 ) );
				break;

			case GameEnums.CheatCodesList.BONUS_EXTRA:
				m_pointsCellManager.GenerateBonusOnCells( 10, GameEnums.BonusType.Extra, UnityEngine.Random.Range( 0, 3 ) );
				break;

			case GameEnums.CheatCodesList.HELP:
			{
				// For IOS
				m_levelView.gridView.cellArray.DebugShowColors( m_levelModel.gridModel.cellArray.GetCellArray(), m_levelView.currentPaletteModel );
			}
			break;

			case GameEnums.CheatCodesList.AUTO_GREY:
				Restart( GameContext.GameResult.Retry );
				break;

			case GameEnums.CheatCodesList.LAST_COLOR:
				m_levelController.gridController.DebugLastColorMode();
				break;

			case GameEnums.CheatCodesList.PRINT:
				break;

			default:
				break;
		}
	}
	private bool OnSpecialCheatCode( string sLeft, string sRight )
	{
		var code = SelreniaTools.ConvertSpecialCheatCode( sLeft, sRight );

		switch( code )
		{
			case GameEnums.SpecialCheatCodesList.W_X:
			{
				int nStars = 0;
				// Star counts outside 0 to 3 fall through and return false.
				if( int.TryParse( sRight, out nStars ) && nStars >= 0 && nStars <= 3 )
				{
					ForceWinGame( nStars );
					return true;
				}
			}
			break;

			case GameEnums.SpecialCheatCodesList.WIN_SCORE_XX:
			{
				int nNum1 = -1;
				int nNum2 = -1;

				if( int.TryParse( sRight[0].ToString(), out nNum1 ) )
				{
					if( int.TryParse( sRight[1].ToString(), out nNum2 ) )
					{
						// First digit times ten to the power of the second digit minus one: 34
						// gives 3 × 1000 = 3000. The value is stored, applied in EndGameAnimation,
						// and this case returns false.
						m_nCheatScore = (int)( nNum1 * Mathf.Pow( 10, nNum2 - 1 ) );
						SimulateWinGame( 3 );
					}
				}
			}
			break;

			case GameEnums.SpecialCheatCodesList.ADD_SCORE_XXXX:
				{
					int nScore = 0;
					if( int.TryParse( sRight, out nScore ) )
					{
						lwSingletonMonoBehaviour<GameSingleton>.instance.stats.AddScore( nScore, true );
						Debug.Log( "CC ADD_SCORE_" + nScore.ToString( "0000" ) );
						return true;
					}
				}
				break;

			case GameEnums.SpecialCheatCodesList.REM_SCORE_XXXX:
				{
					int nScore = 0;
					if( int.TryParse( sRight, out nScore ) )
					{
						lwSingletonMonoBehaviour<GameSingleton>.instance.stats.AddScore( -nScore, true );
						Debug.Log( "CC REM_SCORE_" + nScore.ToString( "0000" ) );
						return true;
					}
				}
			break;
		}

		return false;
	}


	/// <summary>
	/// Applies one tutorial step. Special actions come first (restart, pause, power refill,
	/// simulated win), then grid changes (revealed, erased and error-marked cells, bricks) with a
	/// clue and lock recompute. Last come the step view, mask, popup, stacks, clues, progress and
	/// follow-up tutorials.
	/// </summary>
	private void EnterTutoStep( object data, GridModel gridModel, GridView gridView )
	{
		m_pGame.tutoManager.CheckTutoOnEnterTutoGridStep();

		GridController gridCtrl			= m_levelController.gridController;
		byte nCurrentColorId			= m_levelController.gridController.nCurrentColor;

		// Get Data Package
		TutoGridStep.TutoGridStepVisualData visualData	= (TutoGridStep.TutoGridStepVisualData)data;

		// A step meant to show on its own is skipped while another mask or highlight is up.
		if( visualData.m_bOnlyMe && IsTutoShowingMaskOrHighlight(nCurrentColorId))
		{
			return;
		}

		// A restart step goes through the HUD restart and stops here.
		if( visualData.m_bRestartLevel )
		{
			m_levelView.hud.TriggerEvent(HUD.Events.Restart, GameContext.GameResult.Retry);
			return;
		}
			
		if( visualData.m_bLockView )
		{
			gridView.bTutoLockView				= true;
		}

		// Pause
		if( visualData.m_bPause )
		{
			// Pauses through OnGameEvent with false, so no pause feedback plays.
			OnGameEvent( LevelController.LevelEvent.PAUSE, false );
		}

		if( visualData.m_tutoSpecialState == TutoGridStep.TutoSpecialState.Start )
		{
			m_levelView.GetHud<ClassicHUD>().isPowerUpTuto		= true;
		}

		// Check Special and Simulows
		if( visualData.m_bRefillPowers )
		{
			// Manual selection refills every power and its gauge. TRIGGER_POWER with index 0 is
			// then sent for every trigger type.
			if( m_powerCellManager != null )
			{
				switch( GameParams.POWER_TRIGGER_TYPE )
				{
					case GameEnums.PowerTriggertype.Automatic:
					case GameEnums.PowerTriggertype.ManualRandom:
						break;
					case GameEnums.PowerTriggertype.ManualSelection:
						var card = m_levelView.GetHud<ClassicHUD>().card;
						if( card != null )
						{
							for( int i = 0; i < m_powerCellManager.nPowerCount; ++i )
							{
								m_powerCellManager.RefillCycleCell( i );
								card.SetProgress( 1, false, 0, i );
							}
						}
						break;
				}
			}
			// With manual selection and a power that can trigger, this selects power 0.
			OnGameEvent( LevelController.LevelEvent.TRIGGER_POWER, 0 );
		}

		if( visualData.m_bSimulateWin )
		{
			StartCoroutine( gridCtrl.SimulateWin( visualData.m_simuWinData ) );
		}

		// Start Step
		bool gridStateUdpate	 		= false;
		// Draw Cells 
		if( visualData.m_drawnCell != null )
		{
			for( int i = 0; i < visualData.m_drawnCell.Count; i++ )
			{
				m_levelController.gridController.RevealCell( gridModel.cellArray.GetCellModel( visualData.m_drawnCell[i] ), false );
			}

			gridStateUdpate				= true;
		}

		// Update Bricks
		if( visualData.m_bricksUpdateList != null )
		{
			List<CellArrayModel.CellModifiedSpecialState> modifList = new List<CellArrayModel.CellModifiedSpecialState>();
			gridModel.cellArray.UpdateSpecialStateFromTuto( visualData.m_bricksUpdateList, ref modifList );
			gridView.cellArray.UpdateSpecialState( modifList, gridView );
		}

		// Erase Cell
		if( visualData.m_eraseCell != null )
		{
			gridModel.EraseCells( visualData.m_eraseCell, true );
			gridView.cellArray.EraseCells( gridModel.GetCellModelFromIdList( visualData.m_eraseCell ) );

			gridStateUdpate = true;
		}

		// Put Error
		if( visualData.m_crossCell != null )
		{
			int count = visualData.m_crossCell.Count;
			for( int i = 0; i < count; ++i )
			{
				int cellId			= visualData.m_crossCell[i];
				byte nColorId		= m_levelController.gridController.nCurrentColor;

				gridModel.cellArray.GetCellModel( cellId ).SetError( nColorId, true );
				gridView.cellArray.UpdateErrorOnCells( gridModel.cellArray, nColorId, m_levelView.currentPaletteModel );
			}
		}

		// The clue and lock recompute runs when cells were revealed or erased; only erased cells
		// go to the clue checks.
		if( gridStateUdpate && ! visualData.m_bRestartLevel )
		{
			// Recompute errors 
			RecomputeHintAndLockAfterErase( visualData.m_eraseCell );
		}

		// Review Zone 
		gridView.AddTutoStepView				(	m_levelView.GetHud<ClassicHUD>(),
													gridModel, 
		                                            visualData,
													m_levelView.currentPaletteModel.GetColorCount(), 
		                                            gridModel.nGridWidth, 
													m_levelView.currentPaletteModel, 
													visualData.m_stepDelayTime,
													OnGameEvent );


		// Z-Index computing ( mask )
		ComputeTutoMaskSortingElements( visualData.m_maskObject );

		// Mask First if needed
		if( visualData.m_maskObject.Count > 0 )
		{
			m_levelView.GetHud<ClassicHUD>().AddMask( null, visualData.m_bMaskFadeIn ? FTUE_MASK_FADE_TIME : 0 );
		}

		// Progress bar initialisation
		float fVal = visualData.m_fProgressCounterValue;
		// Workaround FTUE, we must avoid to display progress bar as complete now ( while result pupup not close )
		if( m_levelView.GetHud<ClassicHUD>().GetTutoProgressCounterRatio( fVal ) == 1.0f
			&& ! m_pGame.tutoManager.TestMetaTutoWinMenu( m_pGame.stats.nErrorCount) )
		{
			fVal -= 0.5f;
		}
		// A completed state picks the tutorial congratulation popup on tutorial levels, otherwise
		// the basic tutorial one; non-tutorial levels use the classic popup.
		bool bIsCompletImmediate = (TutoStepElemView.ConvertProgressIntoState(fVal) == TutoStepElemView.State.Completed);

		// POP-UP
		if( visualData.m_popupData != null && !string.IsNullOrEmpty( visualData.m_popupData.GetText() ) )
		{
			var type = TextPopup.PopupType.Classic;
			if( m_pGame.context.bTutoLevel )
			{
				if( bIsCompletImmediate )
				{
					type = TextPopup.PopupType.TutoCongrats;
				}
				else
				{
					type = TextPopup.PopupType.TutoBasic;
				}
			}
			m_levelView.GetHud<ClassicHUD>().InstantiateHudPrefab( ClassicHUD.HudPrefab.TextPopup );
			m_levelView.GetHud<ClassicHUD>().textPopup.SetEnableAndData(visualData.m_sId, visualData.m_popupData, type );
			// While set, ClueEndRoutine and the multiplier countdown wait. RevertVisualData clears
			// it when it closes the popup.
			m_pGame.tutoManager.bIsPopupPresent = true;
		}

		// Touch Screen
		if( visualData.m_bIsTouchScreenVisible )
		{
			m_levelView.GetHud<ClassicHUD>().ShowTouchScreenPopup();
		}

		// Visible Stack
		if( visualData.m_nVisibleStackMask != -1 )
		{
			// A mask of -1 keeps the current stack visibility.
			var stackMgr = m_levelView.GetHud<ClassicHUD>().colorStackMng;
			if( stackMgr != null )
			{
				stackMgr.SetVisibleStacks( visualData.m_nVisibleStackMask );
			}
		}

		bool gridViewVisible = visualData.m_bVisibleGrid;
		m_levelView.gridView.SetVisible( gridViewVisible );

		// Show Clues in order to show help
		if( visualData.m_sVisiblesClues != null && gridViewVisible )
			m_levelView.SetCluesVisibles( true, nCurrentColorId, visualData.m_sVisiblesClues );
		
		////////////////////
		// UI Tuto Update
		////////////////////

		// Update progress bar
		m_levelView.GetHud<ClassicHUD>().SetTutoProgressCounterValue( fVal );

		// Remove Grey
		if( visualData.m_bStartNoGrey )
		{
			// Removing grey cells also plays a three second hide and a NoGrey congratulation.
			gridModel.RemoveLockedCells();
			gridView.cellArray.PlayHideGreyCellAnim( 3f );
			m_levelView.hud.PlayTextCongrats( TextCongrats.Context.NoGrey, 1f ); 
		}

		if( visualData.m_tutoDrawnTry != null)
		{
			m_levelController.gridController.TryToDraw( visualData.m_tutoDrawnTry );
		}

		// Launch tuto animation
		if (!string.IsNullOrEmpty(visualData.m_sAnimationCommand) && (m_pGame.tutoManager.tutoAnimation != null))
		{
			m_pGame.tutoManager.tutoAnimation.ExecuteCommand(visualData.m_sAnimationCommand);
		}
		
		// Launch next tuto from level
		if (!string.IsNullOrEmpty(visualData.m_sAvailableTuto))
		{
			m_pGame.tutoManager.ForceStartTutoId(visualData.m_sAvailableTuto);
		}
	}

	/// <summary>
	/// Ending and cancelling a step both revert it the same way.
	/// </summary>
	private void ExitTutoStep( object data, GridModel gridModel, GridView gridView )
	{
		// Get Data Package
		TutoGridStep.TutoGridStepVisualData visualData	= (TutoGridStep.TutoGridStepVisualData)data;
		RevertVisualData( visualData, gridModel, gridView );
	}

	private void CancelTutoStep( object data, GridModel gridModel, GridView gridView )
	{
		// Get Data Package
		TutoGridStep.TutoGridStepVisualData visualData	= (TutoGridStep.TutoGridStepVisualData)data;
		RevertVisualData( visualData, gridModel, gridView );
	}

	/// <summary>
	/// Undoes what EnterTutoStep showed for this step, in roughly reverse order. A null step does
	/// nothing.
	/// </summary>
	private void RevertVisualData( TutoGridStep.TutoGridStepVisualData visualData, GridModel gridModel, GridView gridView )
	{
		if( visualData == null )
		{
			return;
		}

		GridController gridCtrl			= m_levelController.gridController;
		byte nCurrentColorId			= gridCtrl.nCurrentColor;

		////////////////////
		// DELETE ZONE
		////////////////////
		
		if( gridView.RemoveTutoStepView( visualData.m_sId ) )
		{
			// Only a step whose view was removed resets the input time, the view lock and the clue
			// bounce.
			gridCtrl.UpdateLastInputTime();

			if( visualData.m_bLockView )
			{
				gridView.bTutoLockView = false;
			}

			gridView.ResetCluesBounce( visualData.m_highlightList );
		}

		// The popup closes only when asked to, when one exists, and when its data does not forbid
		// it. The prefab is removed only if Close accepts this step's id.
		if( visualData.m_bCloseTextPopup
			&& m_levelView.GetHud<ClassicHUD>().textPopup != null
			&& ( visualData.m_popupData == null || !visualData.m_popupData.bDontClose ) )
		{
			if( m_levelView.GetHud<ClassicHUD>().textPopup.Close(visualData.m_sId) )
			{
				m_levelView.GetHud<ClassicHUD>().DeleteHudPrefab( ClassicHUD.HudPrefab.TextPopup );
				m_pGame.tutoManager.bIsPopupPresent = false;
			}
		}

		if( visualData.m_maskObject.Count > 0 )
		{
			// z-index masked
			bool bMasked = false;
			// Any entry that keeps its mask leaves the mask on, but sorting is still reset for the
			// other entries.
			for( int i = 0; i < visualData.m_maskObject.Count; ++i )
			{
				if( visualData.m_maskObject[ i ].bKeepMaskOnExit )
				{
					bMasked = true;
					break;
				}
			}

			// Remove Masks First if needed
			if( ! bMasked )
			{
				m_levelView.GetHud<ClassicHUD>().EnableTutoMask( false, visualData.m_bMaskFadeOut ? FTUE_MASK_FADE_TIME : 0);
			}

			// z-index masked with special
			ComputeTutoMaskSortingElements( visualData.m_maskObject, true );
		}

		// hide All Clues
		if( visualData.m_sVisiblesClues != null && ! gridCtrl.isFinished )
		{
			// Clues are hidden again unless the grid is finished.
			m_levelView.SetCluesVisibles( false, nCurrentColorId, visualData.m_sVisiblesClues );
		}

		//Tuto Force shown => Revert
		if( visualData.m_TutoForceShownClues != null)
		{
			gridView.RevertTutoForceShownClues( visualData.m_TutoForceShownClues );
		}

		// Remove Errors
		if( visualData.m_crossCell != null )
		{
			int count = visualData.m_crossCell.Count;
			for( int i = 0; i < count; ++i )
			{
				int cellId			= visualData.m_crossCell[i];
				byte nColorId		= m_levelController.gridController.nCurrentColor;

				// Error marks are removed for the current colour, which may differ from the colour
				// current when they were set.
				gridModel.cellArray.GetCellModel( cellId ).SetError( nColorId, false );
				gridView.cellArray.UpdateErrorOnCells( gridModel.cellArray, nColorId, m_levelView.currentPaletteModel );
			}
		}

		// Restore Animation to normal
		if( visualData.m_tutoSpecialState == TutoGridStep.TutoSpecialState.End )
		{
			m_levelView.GetHud<ClassicHUD>().isPowerUpTuto		= false;
		}

		if( visualData.m_bPause )
		{
			// Resumes with false, so the HUD pause stays as it is.
			OnGameEvent( LevelController.LevelEvent.RESUME, false );
		}

		if( visualData.m_bIsTouchScreenVisible )
		{
			m_levelView.GetHud<ClassicHUD>().HideTouchScreenPopup();
		}

		if (!string.IsNullOrEmpty(visualData.m_sAvailableTuto))
		{
			m_pGame.tutoManager.ForceStopTutoId(visualData.m_sAvailableTuto);
		}
	}

	/// <summary>
	/// Redraws the error marks for the current colour.
	/// </summary>
	public void DisableFTUEAnimator()
	{
		GridModel gridModel   = m_levelModel.gridModel;
		GridView gridView     = m_levelView.gridView;
		byte nColorId         = m_levelController.gridController.nCurrentColor;

		gridView.cellArray.UpdateErrorOnCells(gridModel.cellArray, nColorId, m_levelView.currentPaletteModel);
	}

	private void PlayBomb( List<CellArrayModel.SpecialStateMalus> nBombsList )
	{
		if( nBombsList.Count > 0 )
		{
			GridView gridView      = m_levelView.gridView;

			// Create Explosion ( return if there is a timed bomb initation explose ( a revoir )
			bool bExplosion = false;
			bool hasGameOver = false;
			for( int i = 0; i < nBombsList.Count; i++ )
			{
				CellArrayModel.SpecialStateMalus cell = nBombsList[i];
				switch( cell.specialState )
				{
					case GameEnums.CellSpecialState.Bomb:
					{
						// Only the first plain bomb in the batch gets OnBombExplode, so the
						// overload effect plays once per batch.
						System.Action<int> action = null;
						if( ! bExplosion )
						{
							bExplosion = true;
							action = OnBombExplode;
						}

						gridView.cellArray.ExplodeBomb( cell.nCellId, action, nBombsList.Count );
						break;
					}
					case GameEnums.CellSpecialState.PoisonBomb:
					case GameEnums.CellSpecialState.RemoveBomb:
					case GameEnums.CellSpecialState.GameOverBomb:

						// Refuse control !
						if( m_nMalusIncoming == 0 )
						{
							// Inputs turn off with the first malus in flight and come back in
							// OnMalusArrive once the count returns to zero.
							m_levelController.gridController.EnableInputs( false );
						}

						++m_nMalusIncoming;
						gridView.cellArray.ExplodeCountdown( cell, OnMalusArrive, GenerateMalusAnimationData( cell ) );
						hasGameOver |= (cell.specialState == GameEnums.CellSpecialState.GameOverBomb);
						break;
				}
			}
			if( hasGameOver )
			{
				// The controller's lost flag is set as soon as a game over bomb is in the batch,
				// before its malus arrives.
				m_levelController.gridController.m_bHasLost = true;	// !important!
			}
		}
	}

	/// <summary>
	/// Generates the malus animation data. Can return null if no data needed for the current malus type.
	/// </summary>
	/// <param name="malus">Malus.</param>
	private object GenerateMalusAnimationData( CellArrayModel.SpecialStateMalus malus )
	{
		GridView gridView = m_levelView.gridView;
		CellArrayModel cellModel = m_levelModel.gridModel.cellArray;

		switch( malus.eMalusType )
		{
			case GameEnums.SpecialMalusType.Poison:
				return new PoisonCountdownExplodeData(1, Vector3.zero );

			case GameEnums.SpecialMalusType.Remove:
				GridModel gridModel = m_levelModel.gridModel;

				// Remove bombs clear their neighbours in the model now; the view explodes those
				// cells through the returned data.
				var removedCellIds = gridModel.RemoveNeighbourg( malus.nCellId );

				if( removedCellIds.Count > 0 )
				{
					Palette palette = m_levelView.currentPaletteModel;
					byte nCurrentColorId = m_levelController.gridController.nCurrentColor;
					List<GridController.EndHintData> endHintList = gridModel.CheckCluesAfterErase( removedCellIds, nCurrentColorId );

					// Clean ended hins and bounces
					for (int i = 0; i < endHintList.Count; i++)
					{
						GridController.EndHintData pData = endHintList[ i ];

						gridView.SetHintFinish( pData.nColorId, pData.bIsRow, pData.nSeqId, 0, pData.nClueCount, palette.GetColor( pData.nColorId ), false, pData.nColorId == nCurrentColorId );

						// If we force to remove all the bounce, compute the mask again
						if( pData.nClueMask > 0 )
						{
							// A mask with every clue bit set, such as 7 for 3 clues, is passed as
							// 0 so all bounces reset.
							if( pData.nClueMask == ( 1 << pData.nClueCount ) - 1 )
							{
								gridView.SetHintFinish( pData.nColorId, pData.bIsRow, pData.nSeqId, 0, pData.nClueCount, palette.GetColor( pData.nColorId ), true, pData.nColorId == nCurrentColorId );
							}
							else
							{
								gridView.SetHintFinish( pData.nColorId, pData.bIsRow, pData.nSeqId, pData.nClueMask, pData.nClueCount, palette.GetColor( pData.nColorId ), true, pData.nColorId == nCurrentColorId );
							}
						}
					}

					// Clean stack count
					m_levelView.hud.colorStackMng.UpdateStackCount( gridModel, removedCellIds );

					// Update locked cells
					List<int> listLockCell = gridModel.cellArray.GetLockedListForColor( nCurrentColorId );
					gridView.cellArray.UpdateLockedCells( listLockCell, true );

					// Update power Up Active targets
					gridView.cellArray.UpdatePowerUpTargetCells( cellModel, nCurrentColorId, m_levelController.gridController.bIsInPowerSelection );

					var data = new RemoveCountdownExplodeData(
						gridView.cellArray.ExplodeCells,
						removedCellIds,
						listLockCell
					);

					return data;
				}
				break;


			case GameEnums.SpecialMalusType.Fatal:
			// A fatal malus passes the bomb's cell view.
			return gridView.cellArray.GetCell( malus.nCellId );
		}
		return null;
	}

	/// <summary>
	/// After an erase, each affected clue is first redrawn as unfinished without animation, then
	/// redrawn with its mask. Locks, power targets and stack counts then follow the current colour.
	/// </summary>
	private void RecomputeHintAndLockAfterErase( List<int> removedCelList  )
	{
		GridModel gridModel			= m_levelModel.gridModel;
		GridView gridView			= m_levelView.gridView;
		Palette palette				= m_levelView.currentPaletteModel;
		GridController gridCtrl		= m_levelController.gridController;
		CellArrayModel cellsModel	= m_levelModel.gridModel.cellArray;
		byte nCurrentColorId		= gridCtrl.nCurrentColor;

		if( removedCelList != null )
		{
			List<GridController.EndHintData> endHintList = gridModel.CheckCluesAfterErase( removedCelList, nCurrentColorId );

			// Clean ended hins and bounces
			for (int i = 0; i < endHintList.Count; i++)
			{
				GridController.EndHintData pData = endHintList[ i ];

				gridView.SetHintFinish( pData.nColorId, pData.bIsRow, pData.nSeqId, 0, pData.nClueCount, palette.GetColor( pData.nColorId ), false, pData.nColorId == nCurrentColorId );

				// If we force to remove all the bounce, compute the mask again
				if( pData.nClueMask > 0 )
				{
					if( pData.nClueMask == ( 1 << pData.nClueCount ) - 1 )
					{
						gridView.SetHintFinish( pData.nColorId, pData.bIsRow, pData.nSeqId, 0, pData.nClueCount, palette.GetColor( pData.nColorId ), true, pData.nColorId == nCurrentColorId );
					}
					else
					{
						gridView.SetHintFinish( pData.nColorId, pData.bIsRow, pData.nSeqId, pData.nClueMask, pData.nClueCount, palette.GetColor( pData.nColorId ), true, pData.nColorId == nCurrentColorId );
					}
				}
			}
		}

		gridView.cellArray.UpdateLockedCells( gridModel.cellArray.GetLockedListForColor( nCurrentColorId ), true );
		gridView.cellArray.UpdatePowerUpTargetCells( cellsModel, gridCtrl.nCurrentColor, gridCtrl.bIsInPowerSelection );

		// Clean stack count
		m_levelView.hud.colorStackMng.UpdateStackCount( gridModel );
	}


	private void OnMalusArrive( CellArrayModel.SpecialStateMalus malusData  )
	{
		--m_nMalusIncoming;
		if( m_nMalusIncoming == 0 )
		{
			m_levelController.gridController.EnableInputs( true );
		}

		switch( malusData.eMalusType )
		{
			case GameEnums.SpecialMalusType.Fatal:
				// A fatal malus offers a continue of the game over bomb type.
				ContinueMenu.InitParams initParams	= new ContinueMenu.InitParams();
				initParams.eType					= GameEnums.GameContinueType.GameOverBomb;
				initParams.bContinue				= m_pGame.context.CanContinue( GameEnums.GameContinueType.GameOverBomb );
				initParams.currentGridModel			= m_levelModel.gridModel;
			
				m_levelController.gridController.OnHudEvent( HUD.Events.AskForContinue, initParams );
				break;

			case GameEnums.SpecialMalusType.Poison:
				break;
		}
	}


	/// <summary>
	/// The overload effect re-enables inputs when it ends, through OnOverloadEnded.
	/// </summary>
	private void OnBombExplode( int nBombCount )
	{
		// Inner part
		m_levelView.GetHud<ClassicHUD>().PlayOverloadEffect( OnOverloadEnded );
	}

	private void OnOverloadEnded()
	{
		m_levelController.gridController.EnableInputs( true );
	}

	/// <summary>
	/// Freeze generators ask the model for one new freeze area each. The spawn effect plays only if
	/// the model reports changes.
	/// </summary>
	private void UpdateGenerators()
	{
		GridModel gridModel		= m_levelModel.gridModel;

		// Generators
		var freezeList			= gridModel.cellArray.GetFreezeGenerator();
		if( freezeList != null && freezeList.Count > 0 )
		{
			// Create new freeze areas
			List<CellArrayModel.CellModifiedSpecialState> modifiedStates = gridModel.cellArray.AddFreeze( freezeList.Count );
			if( modifiedStates != null && modifiedStates.Count > 0 )
			{
				m_levelView.gridView.cellArray.UpdateSpecialState( modifiedStates , m_levelView.gridView );
				m_levelView.gridView.cellArray.PlayFreezeGeneratorSpawn( freezeList );
			}
		}
	}

	private void PlayTileStackAnimation( ColorStackManager colorStackMng, byte nColorId, List<GridController.DrawnCellData> drawnList, float fDelayBetweenTile )
	{
		int nCellCount = drawnList.Count;

		if( nCellCount > 0 )
		{
			var tileData = new ColorStack.TileAnimationData[nCellCount];
			CellArrayView cellsView = m_levelView.gridView.cellArray;
			for( int i = 0; i < nCellCount; ++i )
			{
				tileData[i]             = new ColorStack.TileAnimationData();
				tileData[i].nCellId     = drawnList[i].nCellId;
				tileData[i].bDestroy    = ! drawnList[i].bRefuse;
				// Score Cell Position Debug
				tileData[i].vPos        = (Vector3)cellsView.GetCellWorldPosition( tileData[i].nCellId );
				// Refused tiles start one cell lower, so they come back rather than being
				// absorbed.
				if( ! tileData[i].bDestroy )
				{
					tileData[i].vPos.y -= m_levelView.gridView.cellSize;
				}
				tileData[i].nColorId    = nColorId;
			}

			colorStackMng.PlayTileAnimation( nColorId, tileData, OnComeBackTileAnimation, OnEndTileAnimation, CheckValidTileOnEndAnimation, fDelayBetweenTile );
		}
	}

	/// <summary>
	/// True only when the model exists and the cell holds that colour, so tiles that land after a
	/// restart change nothing.
	/// </summary>
	private bool CheckValidTileOnEndAnimation( int nCellId, byte nColorId )
	{
		if( m_levelModel != null )
		{
			GridModel gridModel = m_levelModel.gridModel;
			if( gridModel != null )
			{
				CellModel cellModel = gridModel.cellArray.GetCellModel( nCellId );
				if( cellModel != null && cellModel.IsColorDrawn( nColorId ) )
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Callback required by PlayTileAnimation; nothing happens when a tile comes back.
	/// </summary>
	private void OnComeBackTileAnimation( int nCellId, byte nColorId, ColorStackMagnet magnet  )
	{

	}


	private IEnumerator DrawCellOnPatternAnimationRoutine( int nCellId, byte nColorId  )
	{
		var model = m_levelModel.gridModel.cellArray.GetCellModel( nCellId );
		var cellView = m_levelView.gridView.cellArray.GetCell( nCellId );

		////////////////////////
		// FX
		GameObject fxPrefab 		= lwAssetHolder.GetArrayAssetElement<GameObject>( "View", 19 );
		GameObject fxInstance 		= GameObject.Instantiate<GameObject>( fxPrefab );
		RectTransform rectTransform = fxInstance.GetComponent<RectTransform>();
		rectTransform.SetParent( m_levelView.gridView.cellArray.transform );
		rectTransform.position		= cellView.transform.position;
		rectTransform.rotation		= Quaternion.identity;
		rectTransform.localScale	= Vector3.one;
		SelreniaTools.SetSorting( fxInstance, "GridFX", 0, false );
		Animator animator 			= fxInstance.GetComponent<Animator>();
		// One frame passes before the animator is read.
		yield return null;

		StartCoroutine(ShowFxOnPatternRoutine(0.8f));

		bool isAnimationEnded = false;
		// The effect is destroyed once the state's normalised time reaches 1, outside transitions.
		while( ! isAnimationEnded )
		{
			// Manage Timing
			// probably due to an unity bug, first time we got GetCurrentAnimatorStateInfo(0), we get a wrong clip duration thaat's why we use normalizedTime
			if (!animator.IsInTransition(0))
			{
				AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
				if (stateInfo.normalizedTime >= 1)
				{
					isAnimationEnded = true;
				}
			}

			yield return null;
		}
		Destroy( fxInstance );
	}

	private IEnumerator ShowFxOnPatternRoutine( float fDuration )
	{
		var mat = m_levelView.gridView.matPattern;

		float fTime = Time.time;
		while( ( Time.time - fTime ) < fDuration )
		{
			float ratio = (Time.time - fTime)/fDuration;
			// Speed rises from 0.25 to 1 over the duration and stays at the last value set.
			mat.SetFloat("_Speed", Mathf.Lerp( 0.25f, 1, ratio ) );

			yield return null;
		}
	}

	/// <summary>
	/// A landing tile paints its cell, unless the cell no longer holds that colour.
	/// </summary>
	private void OnEndTileAnimation( int nCellId, byte nColorId, ColorStackMagnet magnet )
	{
		if( !CheckValidTileOnEndAnimation( nCellId, nColorId ) )
		{
			return;
		}

		Palette pal					= m_levelView.currentPaletteModel;
		CellArrayView cellsView		= m_levelView.gridView.cellArray;

		Color c = pal.GetColor( nColorId );

		List<int> cellIds = new List<int>();
		cellIds.Add( nCellId );

		// Force Draw them 
		cellsView.DrawnCells( cellIds, c );
	}


	private IEnumerator PreRotateGrid( float fDelay = 0f, float fDeltaTime = 0f )
	{
		// The flag is set before the delay, so a full rotation started meanwhile waits behind the
		// warning.
		m_bIsRotatingGrid				= true;
		if( fDelay > 0f )
		{
			yield return new WaitForSeconds( fDelay );
		}

		GridController gridCtrl			= m_levelController != null ? m_levelController.gridController : null;
		while( ! gridCtrl.areInputsEnabled
			|| IsLaunchingPowerUps()
			|| m_bIsRevealingRandomCells )
		{
			yield return null;
		}

		// Last colour cancels the turn and clears the flag.
		if( gridCtrl.bIsInLastColor )
		{
			m_bIsRotatingGrid			= false;
			yield break;
		}

		GridView gridView				= m_levelView.gridView;
		yield return null;
		// True prepares the warning turn; the full turn passes false.
		gridView.PrepareRotateGrid( true );

		yield return InternalRotateGridRoutine( m_turningGridWarningParameters, 0f, fDeltaTime );
		m_bIsRotatingGrid				= false;
		m_preRotateGridRoutine = null;
	}

	private IEnumerator RotateGridRoutine( float fDelay = 0f, float fDeltaTime = 0f )
	{
		// A pending warning rotation is cancelled before the real one starts, so the two never
		// drive the grid at the same time. A full rotation still running is waited for.
		if(m_bIsRotatingGrid && m_preRotateGridRoutine != null)
		{
			StopCoroutine(m_preRotateGridRoutine);
			m_preRotateGridRoutine = null;
			m_bIsRotatingGrid = false;
		}

		while( m_bIsRotatingGrid ) yield return null;

		m_bIsRotatingGrid				= true;
		if( fDelay > 0f )
		{
			yield return new WaitForSeconds( fDelay );
		}

		GridModel gridModel				= m_levelModel.gridModel;
		GridController gridCtrl			= m_levelController != null ? m_levelController.gridController : null;
		GridView gridView				= m_levelView.gridView;
		while( ! gridCtrl.areInputsEnabled
			|| IsLaunchingPowerUps()
			|| m_bIsRevealingRandomCells )
		{
			yield return null;
		}

		if( gridCtrl.bIsInLastColor )
		{
			m_bIsRotatingGrid			= false;
			yield break;
		}

		// Inputs stay off for the whole turn.
		gridCtrl.EnableInputs( false );
		yield return null;

		// Prepare turning view
		gridView.isRotating				= true;
		ClueColorView clueColorView		= gridView.GetActiveClueColor();
		ClueArrayView[] clueArrays		= clueColorView.GetComponentsInChildren<ClueArrayView>();

		for( int clueArrayIndex = 0; clueArrayIndex < clueArrays.Length; ++clueArrayIndex )
		{
			// Clues fade out over 0.35 s, matching the wait below.
			clueArrays[ clueArrayIndex ].FadeTo( 0.0f, 0.35f );
		}

		yield return new WaitForSeconds( 0.35f );

		m_pGame.sound.PlayBricks( SoundManager.Bricks.GridTurn, false, true );

		gridView.PrepareRotateGrid( false );

		// start flaming effect
		if( m_turningGridFxs != null )
		{
			StartCoroutine( InternalRotateTrailFxRoutine( m_turningGridParameters, 0.5f, fDeltaTime ) );
		}

		yield return InternalRotateGridRoutine( m_turningGridParameters, 0.5f, fDeltaTime );
		yield return null;

		// Clues are rebuilt from the model after the turn, set to transparent at once and faded
		// back in.
		gridView.RecreateClues( gridModel );

		clueColorView					= gridView.GetActiveClueColor();
		clueArrays						= clueColorView.GetComponentsInChildren<ClueArrayView>();

		for( int clueArrayIndex = 0; clueArrayIndex < clueArrays.Length; ++clueArrayIndex )
		{
			clueArrays[ clueArrayIndex ].FadeTo( 0.0f, 0.0f );
		}

		for( int clueArrayIndex = 0; clueArrayIndex < clueArrays.Length; ++clueArrayIndex )
		{
			clueArrays[ clueArrayIndex ].FadeTo( 1.0f, 0.35f );
		}

		// stop surfing
		gridView.isRotating				= false;
		gridCtrl.EnableInputs( true );
		m_bIsRotatingGrid				= false;
		m_rotateGridRoutine = null;
	}

	private IEnumerator InternalRotateGridRoutine( RotationParameters turnParams, float fDefaultDuration, float fDeltaTime = 0f )
	{
		GridView gridView				= m_levelView.gridView;
		bool bUseTurnParams				= turnParams != null;
		float fTime						= Time.time;
		// The duration comes from the parameters, otherwise the default. Without parameters the
		// grid turns linearly to −90 degrees.
		float fRotationDuration			= bUseTurnParams ? turnParams.ComputeDuration() : fDefaultDuration;
		float fPreviousAngle			= 0f;
		float fAngle;
		float fDeltaAngle;

		while( Time.time - fTime < fRotationDuration )
		{
			float fRatio				= ( Time.time - fTime ) / fRotationDuration;
			fAngle						= bUseTurnParams ? turnParams.GetAngle( fRatio * fRotationDuration ) : 90f * -fRatio;
			// Only the change since the previous step is applied.
			fDeltaAngle					= fAngle - fPreviousAngle;
			gridView.RotateGrid( fDeltaAngle );
			fPreviousAngle				= fAngle;

			if( fDeltaTime > 0f )
			{
				yield return new WaitForSeconds( fDeltaTime );
			}
			else
			{
				yield return null;
			}
		}

		// Compensate last frame
		fAngle							= gridView.GetRotateGridAngle();
		// Snaps to the nearest quarter turn: at −88.7 degrees, rounding −0.986 gives −1, so −1.3
		// more reaches −90.
		fDeltaAngle						= ( Mathf.RoundToInt( fAngle / 90 ) * 90 ) - fAngle;
		gridView.RotateGrid( fDeltaAngle );

		yield break;
	}

	private IEnumerator InternalRotateTrailFxRoutine( RotationParameters turnParams, float fDefaultDuration, float fDeltaTime = 0f )
	{
		if( m_turningGridFxs == null || m_turningTrailRenderers == null )
		{
			yield break;
		}

		GridView gridView				= m_levelView.gridView;
		float maxTrailDuration			= 0f;

		// Compute fx positions
		Vector2 firstPosition;
		Vector2 secondPosition;
		bool hasThirdPosition;
		Vector2 thirdPosition;
		bool hasFourthPosition;
		Vector2 fourthPosition;
		// Places the effects on the outer corners before the root turns with the grid.
		ComputeGridRotationFxPositions( gridView, out firstPosition, out secondPosition, out hasThirdPosition, out thirdPosition, out hasFourthPosition, out fourthPosition );
		m_turningGridFxs[2].SetActive(hasThirdPosition);
		m_turningGridFxs[3].SetActive(hasFourthPosition);

		m_turningGridFxs[ 0 ].transform.position			= new Vector3( firstPosition.x, firstPosition.y, m_turningGridFxs[ 0 ].transform.position.z );
		m_turningGridFxs[ 1 ].transform.position			= new Vector3( secondPosition.x, secondPosition.y, m_turningGridFxs[ 1 ].transform.position.z );
		m_turningGridFxs[ 2 ].transform.position			= new Vector3( thirdPosition.x, thirdPosition.y, m_turningGridFxs[ 2 ].transform.position.z );
		m_turningGridFxs[ 3 ].transform.position			= new Vector3( fourthPosition.x, fourthPosition.y, m_turningGridFxs[ 3 ].transform.position.z );
		m_turningGridFxs[ 0 ].transform.rotation			= Quaternion.identity;
		// Each corner effect is turned to face its own way.
		m_turningGridFxs[ 1 ].transform.rotation			= Quaternion.AngleAxis( 180f, Vector3.forward );
		m_turningGridFxs[ 2 ].transform.rotation			= Quaternion.AngleAxis(  90f, Vector3.forward );
		m_turningGridFxs[ 3 ].transform.rotation			= Quaternion.AngleAxis( 270f, Vector3.forward );

		// Compute rotation and trail anim info
		for( int trailRendererIndex = 0; trailRendererIndex < m_turningTrailRenderers.Length; ++trailRendererIndex )
		{
			// The longest trail time is waited after the turn so the trails fade out.
			maxTrailDuration			= Mathf.Max( maxTrailDuration, m_turningTrailRenderers[ trailRendererIndex ].time );
		}

		bool bUseTurnParams				= turnParams != null;
		float fTime						= Time.time;
		float fRotationDuration			= bUseTurnParams ? turnParams.ComputeDuration() : fDefaultDuration;
		float fPreviousAngle			= 0f;
		float elapsedTime				= 0f;
		// Events are read over consecutive windows from the last to the current elapsed time,
		// starting with an empty window at 0 and ending with one up to the full duration.
		string[] eventNames				= turnParams == null ? null : turnParams.GetEvents( elapsedTime, elapsedTime );
		ProcessGridRotationEvents( eventNames );

		// Rotation Code
		while( Time.time - fTime <= fRotationDuration )
		{
			float lastElapsedTime		= elapsedTime;
			elapsedTime					= Time.time - fTime;
			float fRatio				= elapsedTime / fRotationDuration;
			eventNames					= turnParams == null ? null : turnParams.GetEvents( lastElapsedTime, elapsedTime );
			ProcessGridRotationEvents( eventNames );
			float fAngle				= bUseTurnParams ? turnParams.GetAngle( fRatio * fRotationDuration ) : 90f * -fRatio;
			float fDeltaAngle			= fAngle - fPreviousAngle;
			// gridView is to high => we must use center offset !
			m_turningGridFxRoot.transform.RotateAround( gridView.gridCenter, Vector3.forward, fDeltaAngle);
			fPreviousAngle				= fAngle;

			if( fDeltaTime > 0f )
			{
				yield return new WaitForSeconds( fDeltaTime );
			}
			else
			{
				yield return null;
			}
		}

		// Compute remaining trail anim and shut info.
		eventNames						= turnParams == null ? null : turnParams.GetEvents( elapsedTime, fRotationDuration );
		ProcessGridRotationEvents( eventNames );

		if( maxTrailDuration > 0f )
		{
			yield return new WaitForSeconds( maxTrailDuration );
		}

		for( int trailRendererIndex = 0; trailRendererIndex < m_turningTrailRenderers.Length; ++trailRendererIndex )
		{
			m_turningTrailRenderers[ trailRendererIndex ].enabled = false;
		}

		yield break;
	}

	/// <summary>
	/// Turns all trails on or off by event name; a null array does nothing.
	/// </summary>
	private void ProcessGridRotationEvents( string[] eventNames )
	{
		if( eventNames == null )
		{
			return;
		}

		for( int eventNameIndex = 0; eventNameIndex < eventNames.Length; ++eventNameIndex )
		{
			switch( eventNames[ eventNameIndex ] )
			{
				case "StartTrail":
					for( int trailRendererIndex = 0; trailRendererIndex < m_turningTrailRenderers.Length; ++trailRendererIndex )
					{
						m_turningTrailRenderers[ trailRendererIndex ].enabled = true;
					}
					break;
				case "StopTrail":
					for( int trailRendererIndex = 0; trailRendererIndex < m_turningTrailRenderers.Length; ++trailRendererIndex )
					{
						m_turningTrailRenderers[ trailRendererIndex ].enabled = false;
					}
					break;
				default:
					// Any other event name is only logged.
					Debug.LogWarningFormat( "Unhandled event '{0}' while rotating the grid. Available events are 'StartTrail' and 'StopTrail'.", eventNames[ eventNameIndex ] );
					break;
			}
		}
	}

	private void ComputeGridRotationFxPositions( GridView gridView,
		out Vector2 firstPosition,
		out Vector2 secondPosition,
		out bool hasThirdPosition,
		out Vector2 thirdPosition,
		out bool hasFourthPosition,
		out Vector2 fourthPosition )
	{
		// Finds the outermost non-hole cell in each quadrant, using a distance that weighs y 1.1
		// times as much as x: 0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left. Cells on a
		// centre line fall in no quadrant, and an empty quadrant keeps index 0 and value 0.
		int[] frontMostCellIndices		= new int[ 4 ];
		float[] frontMostCellValues		= new float[ 4 ];

		for( int cellIndex = 0, cellCount = gridView.cellArray.cellCount; cellIndex < cellCount; ++cellIndex )
		{
			CellView cellView			= gridView.cellArray.GetCell( cellIndex );

			if( cellView.currentViewState == CellView.CellViewState.HOLE )
			{
				continue;
			}

			Vector2 cellPosition		= gridView.cellArray.GetCellWorldPosition( cellIndex );
			float cellDistTmp			= Mathf.Abs( cellPosition.x - gridView.gridCenter.x ) + Mathf.Abs( cellPosition.y - gridView.gridCenter.y ) * 1.1f;

			if( cellPosition.x < gridView.gridCenter.x )
			{
				if( cellPosition.y > gridView.gridCenter.y && frontMostCellValues[ 0 ] < cellDistTmp )
				{
					frontMostCellIndices[ 0 ]			= cellIndex;
					frontMostCellValues[ 0 ]			= cellDistTmp;
				}
			}
			else if( cellPosition.x > gridView.gridCenter.x )
			{
				if( cellPosition.y > gridView.gridCenter.y && frontMostCellValues[ 1 ] < cellDistTmp )
				{
					frontMostCellIndices[ 1 ]			= cellIndex;
					frontMostCellValues[ 1 ]			= cellDistTmp;
				}
			}

			if( cellPosition.x > gridView.gridCenter.x )
			{
				if( cellPosition.y < gridView.gridCenter.y && frontMostCellValues[ 2 ] < cellDistTmp )
				{
					frontMostCellIndices[ 2 ]			= cellIndex;
					frontMostCellValues[ 2 ]			= cellDistTmp;
				}
			}
			else if( cellPosition.x < gridView.gridCenter.x )
			{
				if( cellPosition.y < gridView.gridCenter.y && frontMostCellValues[ 3 ] < cellDistTmp )
				{
					frontMostCellIndices[ 3 ]			= cellIndex;
					frontMostCellValues[ 3 ]			= cellDistTmp;
				}
			}
		}

		Vector2 cellSize0			= gridView.cellArray.GetCellSize( frontMostCellIndices[ 0 ] );
		// Offsets move each position half a cell to the outer corner: up-left, up-right,
		// down-right and down-left.
		Vector2 cellSize0Offset		= new Vector2( -cellSize0.x, cellSize0.y );
		Vector2 cellPosition0		= gridView.cellArray.GetCellPosition( frontMostCellIndices[ 0 ] ) + cellSize0Offset * 0.5f;
		Vector2 cellSize1			= gridView.cellArray.GetCellSize( frontMostCellIndices[ 1 ] );
		Vector2 cellPosition1		= gridView.cellArray.GetCellPosition( frontMostCellIndices[ 1 ] ) + cellSize1 * 0.5f;
		Vector2 cellSize2			= gridView.cellArray.GetCellSize( frontMostCellIndices[ 2 ] );
		Vector2 cellSize2Offset		= new Vector2( cellSize2.x, -cellSize2.y );
		Vector2 cellPosition2		= gridView.cellArray.GetCellPosition( frontMostCellIndices[ 2 ] ) + cellSize2Offset * 0.5f;
		Vector2 cellSize3			= gridView.cellArray.GetCellSize( frontMostCellIndices[ 3 ] );
		Vector2 cellSize3Offset		= -cellSize3;
		Vector2 cellPosition3		= gridView.cellArray.GetCellPosition( frontMostCellIndices[ 3 ] ) + cellSize3Offset * 0.5f;

		float sideValue0			= frontMostCellValues[ 0 ] + frontMostCellValues[ 2 ];
		float sideValue1			= frontMostCellValues[ 1 ] + frontMostCellValues[ 3 ];

		// The diagonal with the larger summed distance gives the two main corners. The other two
		// appear only when level with them, within half a cell.
		if( sideValue0 >= sideValue1 )
		{
			firstPosition			= cellPosition0;
			secondPosition			= cellPosition2;
			hasThirdPosition		= Mathf.Abs( cellPosition1.y - cellPosition0.y ) <= cellSize0.y * 0.5f;
			thirdPosition			= cellPosition1;
			hasFourthPosition		= Mathf.Abs( cellPosition3.y - cellPosition2.y ) <= cellSize2.y * 0.5f;
			fourthPosition			= cellPosition3;
		}
		else
		{
			firstPosition			= cellPosition1;
			secondPosition			= cellPosition3;
			hasThirdPosition		= Mathf.Abs( cellPosition2.x - cellPosition1.x ) <= cellSize1.x * 0.5f;
			thirdPosition			= cellPosition2;
			hasFourthPosition		= Mathf.Abs( cellPosition0.x - cellPosition3.x ) <= cellSize3.x * 0.5f;
			fourthPosition			= cellPosition0;
		}
	}

	/// <summary>
	/// Runs until the stats stop being initialised. Duration grows only while playing with inputs
	/// on or a tooltip open, and outside last colour.
	/// </summary>
	private IEnumerator UpdateGameDurationRoutine()
	{
		GameContext context			= m_pGame.context;
		GameStats stats				= m_pGame.stats;

		while( m_levelController == null )
			yield return null;

		GridController gridCtrl		= m_levelController.gridController;

		// Skip one frame
		yield return null;

		while( stats != null && stats.IsInit() )
		{
			// Only if Game is Started
			if( gridCtrl.isPlaying )
			{
				// Inputs Out of combat mode
				if( gridCtrl.areInputsEnabled || m_pGame.HasTooltip() )
				{
					if( ! gridCtrl.bIsInLastColor )
					{
						stats.fDuration += Time.deltaTime;

						if( m_bIsATimedLevel )
						{
							float fRemaingTime = stats.GetRemainingTime( context.levelGoals.fTimerMaxDuration );

							// End !
							if( fRemaingTime == 0 )
							{
								// A remaining time of exactly 0 opens the continue request.
								ContinueMenu.InitParams initParams	= new ContinueMenu.InitParams();
								initParams.eType					= GameEnums.GameContinueType.OutOfTime;
								initParams.bContinue				= m_pGame.context.CanContinue( GameEnums.GameContinueType.OutOfTime );
								initParams.currentGridModel			= m_levelModel.gridModel;
							
								m_levelController.gridController.OnHudEvent( HUD.Events.AskForContinue, initParams );
							}
						}
					}
				}
			}

			yield return null;
		}
	}

	private IEnumerator UpdateScoreMultiplierDurationRoutine()
	{
		GameStats stats					= m_pGame.stats;
		GridController gridCtrl			= m_levelController.gridController;

		// Set sound on
		if (m_soundMultiplierLoop == null)
		{
			m_soundMultiplierLoop = m_pGame.sound.PlayBoost(SoundManager.Boost.MultiplierPlayed, true, true);
		}

		// The remaining duration drops only while playing with inputs on and no popup, so menus
		// pause it; the end of the game stops it.
		while( stats.bonusScoreMultiplierRemainingDuration > 0 && !m_isProcessingEndGame )
		{
			yield return null;

			// Only if Game is Started
			if( gridCtrl.isPlaying && gridCtrl.areInputsEnabled && ! m_pGame.tutoManager.bIsPopupPresent )
			{
				stats.bonusScoreMultiplierRemainingDuration	-= Time.deltaTime;
			}
		}

		// Reset sound
		if( m_soundMultiplierLoop != null ) 
		{
			m_soundMultiplierLoop.Stop();
			m_soundMultiplierLoop = null;
			m_pGame.sound.PlayBoost( SoundManager.Boost.MultiplierPlayedEnded, false, true);
		}

		// Cleared so the next SetScoreMultiplier can start a new countdown.
		m_scoreMultiplierRoutine		= null;
	}

	private IEnumerator LastColorModeRoutine()
	{
		// Set until the end, so FinishGame waits for the whole sequence.
		m_bIsInLastColorAnimation			= true;

		GridController gridController		= m_levelController.gridController;
		ClassicHUD hud						= m_levelView.GetHud<ClassicHUD>();
		GridView gridView					= m_levelView.gridView;
		GridModel gridModel					= m_levelModel.gridModel;

		gridView.cellSelectionView.Disable	();
		gridView.cellSelectionViewFx.Disable();
		// The drag delegate is removed so no drag reaches the controller during the sequence.
		hud.SetDragDlg( null );

		if( hud.timeCounter != null )
		{
			hud.timeCounter.StopUpdateRoutine();
		}

		// Still Specific about Pattern
		if( gridModel.brickFlag.HasFlag( GameEnums.CellSpecialState.Pattern ) )
		{
			// Pattern levels break their pattern first; the wait below includes it.
			OnGameEvent( LevelController.LevelEvent.WIN_PATTERN, null );
		}

		while( ! gridController.areInputsEnabled
			|| IsLaunchingPowerUps()
			|| m_bIsRevealingRandomCells
			|| m_bIsBreakingPattern
			|| IsDrawing()
			)
		{
			yield return null;
		}

		// When the current colour is full, the multiplier gets one more second and the last colour
		// multiplier is set, or added to one already running.
		bool bLastColor = gridModel.cellArray.IsColorFull( gridController.nCurrentColor, gridController.bUserCells );
		if( bLastColor )
		{
			m_pGame.stats.bonusScoreMultiplierRemainingDuration++;
			if( m_pGame.stats.bonusScoreMultiplier <= 1 )
			{
				m_pGame.stats.bonusScoreMultiplier = (int)GameParams.LAST_COLOR_FULL_MULTIPLIER;
			}
			else
			{
				m_pGame.stats.bonusScoreMultiplier += (int)GameParams.LAST_COLOR_FULL_MULTIPLIER;
			}
		}

		gridController.ReleaseDrawing		();

		// Show win dialog !
		gridController.EnableInputs			( false );
		gridController.EnablePowerUpInput	( false );

        // This sound must be played little moment before the texts enters
		m_pGame.sound.PlayIngame( SoundManager.Ingame.LastColorMode, false, true );

		// Animate Last Color !
		TextCongrats.Context eLastColorContext = bLastColor ? TextCongrats.Context.LastColor : TextCongrats.Context.WellDone;
		hud.PlayTextCongrats( eLastColorContext, m_lastColorParams.fTextCongratsDuration );

		// Disable Power Up Tooltips
		hud.DisablePowerUpTooltips();

		// Change Grey UI design to indicate end of level and avoid any drag with mouse since we change current color
		hud.SetRemainingState( ClassicHUD.RemainingState.LastColor );

        // Remove Busy cells on Win Last Color
        gridController.ClearBusyCells();

		// seek for undraw cells
		List<int> undrawnCells	= m_levelModel.gridModel.cellArray.GetUndrawCells( gridView.turningAngle, 255 );
		int nUndrawCellCount	= undrawnCells.Count;

		// Draw it from data
		int nStateCount			= m_lastColorParams.GetStateCount();
		// States run in asset order, and each reads its own parameters from the state's text.
		for( int nState = 0; nState < nStateCount; ++nState )
		{
			LastColorAsset.StateData stateData = m_lastColorParams.GetState( nState );

			switch( stateData.eState )
			{
				case LastColorAsset.State.Multipliers:
					if( m_lastColorParams.bKeepMultipliers )
					{
						LastColorAsset.BonusData pData = new LastColorAsset.BonusData();
						pData.Deserialize( stateData.sParams );
						// Multipliers convert only with bKeepMultipliers, and the wait runs only
						// if the points manager holds any cell data.
						int nConvertCount = ConvertBonusIntoPoints( GameEnums.BonusType.Multipliers, false );
						if( nConvertCount > 0 )
						{
							yield return new WaitForSeconds( pData.fDuration );
						}
					}
					break;
				case LastColorAsset.State.FillGrid:
					{
						LastColorAsset.FillGridData fillData = new LastColorAsset.FillGridData();
						fillData.Deserialize( stateData.sParams );

						// Play jumper instead
						bool bEndJump = false;
						FxBaseView.OnEndFx cbk = fxView => bEndJump = true;
						// The jumper flies from the colour stack to the first undrawn cell.
						Vector2 vStart = hud.colorStackMng.GetStackTransform( gridController.nCurrentColor ).position;
						Vector2 vEnd = m_levelView.gridView.cellArray.GetCellPosition( undrawnCells[0] );
						Color color = m_levelView.currentPaletteModel.GetColor( gridController.nCurrentColor );
						m_levelView.gridView.fxManagerView.PlayLastColorJumper( cbk, vStart, vEnd, color, fillData.fJumperDuration );
						
						// Wait toucher
						while( ! bEndJump )
						{
							yield return null;
						}
						
						m_pGame.sound.PlayIngameLastColorImpact();
						m_levelView.gridView.PlaySplashAnim(fillData.fSplashDuration);						
						yield return new WaitForSeconds( fillData.fBeforeFillDuration );
						
						List<int> nCellList = new List<int>(1) { 0 };
						
						for( int i = 0; i < nUndrawCellCount; ++i )
						{
							int nCellId = undrawnCells[i];
							nCellList[0] = nCellId;

							// Check Freeze
							CellView cellView    = m_levelView.gridView.cellArray.GetCell(nCellId);
							// Freeze cells break first and score the ice value 150 units above the
							// cell.
							if( cellView.bHasSpecialFreeze )
							{
								yield return StartCoroutine( SelreniaTools.ScaleRoutine( cellView.goSpecial, fillData.fIceBrickDuration, 0f, 1f, fillData.fIceBrickScale)  );
								cellView.SetSpecialState( GameEnums.CellSpecialState.Count, null, GameEnums.CellSpecialState.Freeze);

								// Increment score from now only !
								DisplayAndAddScore(
									GameParams.BRICKS_ICE_VALUE,
									Color.white,
									(Vector2) (cellView.GetCellPosition() + Vector3.up * 150f),
									true,
									true,
									-1f
								);
								yield return new WaitForSeconds( fillData.fIceBrickNextDelay );
							}

							// Force Cell Drawn
							m_levelController.gridController.TryToDraw( nCellList, true, true, false, true );
							
							// The fill time is split among the cells: 2 s for 40 cells gives 0.05
							// s each.
							yield return new WaitForSeconds( fillData.fFillDuration / nUndrawCellCount );
						}
                        
						yield return new WaitForSeconds( fillData.fAfterFillDuration );
						
						// Clear jumper
						m_levelView.gridView.fxManagerView.StopLastColorJumper();
					}
					break;

				case LastColorAsset.State.Bonus:
				{
					LastColorAsset.BonusData pData = new LastColorAsset.BonusData();
					pData.Deserialize( stateData.sParams );
					// With bKeepMultipliers only points cells convert; otherwise every bonus type
					// converts, multipliers included.
					int nConvertCount = ConvertBonusIntoPoints( m_lastColorParams.bKeepMultipliers ? GameEnums.BonusType.Points : GameEnums.BonusType.Count,
					                                           ! m_lastColorParams.bKeepMultipliers );
					if( nConvertCount > 0 )
					{
						yield return new WaitForSeconds( pData.fDuration );
					}
				}
					break;
				case LastColorAsset.State.MaskGrid:
				case LastColorAsset.State.UnmaskGrid:
					{
						LastColorAsset.MaskGridData fillData = new LastColorAsset.MaskGridData();
						fillData.Deserialize( stateData.sParams );
						// A CanvasGroup is added if missing so the grid background can fade.
						// MaskGrid raises its sorting first; UnmaskGrid removes it after the fade.
						var goBkg = gridView.gridShapeBkg;
						var cg = goBkg.GetComponent<CanvasGroup>();
						if( cg == null )
						{
							cg = goBkg.AddComponent<CanvasGroup>();
						}
						
						if( stateData.eState == LastColorAsset.State.MaskGrid )
						{
							SelreniaTools.SetSorting( goBkg, "CluesFX", 100, false );
						}

						yield return SelreniaTools.FadeCanvasGroupRoutine( cg, fillData.fFadeDuration, 0, fillData.fFadeStart, fillData.fFadeEnd );
						
						if( stateData.eState == LastColorAsset.State.UnmaskGrid )
						{
							SelreniaTools.RemoveSorting( goBkg );
						}
					}
					break;

				case LastColorAsset.State.Power:
				{
					var card = hud.card;
					if( m_powerCellManager != null && card != null )
					{
						LastColorAsset.PowerData powerUpData = new LastColorAsset.PowerData();
						powerUpData.Deserialize( stateData.sParams );
						for( int i = 0; i < m_powerCellManager.nPowerCount; ++i )
						{
							// Each power that can still trigger is flown to the score panel and
							// scores its value.
							if( m_powerCellManager.CanTriggerPower( i ) )
							{
								// Disable power buttons
								card.DisablePowerAnims();

								LastColorScoreView scoreView	= hud.lastColorScore;
								Transform trPowerUp				= card.GetTransformPowerIcon( i );
								trPowerUp.gameObject.SetActive( true );
								trPowerUp.SetParent( scoreView.trItem );
								scoreView.SetVisible( true, powerUpData.fScoreOpenSpeed );									
								yield return new WaitForSeconds( powerUpData.fScoreOpenDuration );

								Vector3 v3Start					= trPowerUp.position;
								Vector3 v3End					= scoreView.trItem.position;
								Coroutine scaleRoutine			= StartCoroutine( SelreniaTools.ScaleRoutine( trPowerUp.gameObject, powerUpData.fMoveDuration, 0f, 1f, powerUpData.fMoveScale )  );
								yield return SelreniaTools.MoveRoutine( trPowerUp.gameObject, powerUpData.fMoveDuration, v3Start, v3End );
								yield return new WaitForSeconds( powerUpData.fAfterMoveDuration );
								card.SetProgress( 1, true, 0.2f, i );
								DisplayAndAddScore(
									GameParams.POWER_NOT_USED_VALUE,
									Color.white,
									(Vector2) scoreView.trScore.position,
									true,
									true,
									-1f
								);
								yield return new WaitForSeconds( powerUpData.fAddScoreDuration );
								trPowerUp.gameObject.SetActive( false );
								scoreView.SetVisible( false, powerUpData.fScoreCloseSpeed );
								yield return new WaitForSeconds( powerUpData.fScoreCloseDuration );
							}
						}
					}
				}
					break;

				case LastColorAsset.State.Bombs:
					{
						LastColorAsset.BombData bombData = new LastColorAsset.BombData();
						bombData.Deserialize( stateData.sParams );

						for( int i = 0; i < nUndrawCellCount; ++i )
						{
							int nCellId				= undrawnCells[i];
							CellView cellView		= m_levelView.gridView.cellArray.GetCell( nCellId );
							CellModel cellModel     = m_levelModel.gridModel.cellArray.GetCellModel( nCellId );
							if( cellModel.HasGameOverBomb() )
							{
								LastColorScoreView scoreView	= hud.lastColorScore;
								SelreniaTools.UpdateSortingName(cellView.goSpecial, "Grid", "Menu");
								cellView.goSpecial.transform.SetParent( scoreView.trItem );
								scoreView.SetVisible( true, bombData.fScoreOpenSpeed );									
								yield return new WaitForSeconds( bombData.fScoreOpenDuration );

								Vector3 v3Start			= cellView.goSpecial.transform.position;
								Vector3 v3End			= scoreView.trItem.position;
								Coroutine scaleRoutine  = StartCoroutine( SelreniaTools.ScaleRoutine( cellView.goSpecial, bombData.fMoveDuration, 0f, 1f, bombData.fMoveScale )  );
								yield return SelreniaTools.MoveRoutine( cellView.goSpecial, bombData.fMoveDuration, v3Start, v3End );
								yield return new WaitForSeconds( bombData.fAfterMoveDuration );
								GameOverBombData data	= (GameOverBombData)cellModel.specialData;
								int nCountdown			= data.countdown;
								// With a countdown of 3, three steps score the bomb value each,
								// every step waits fAddScoreDuration / 3, and the counter shows 2,
								// 1, 0.
								while( nCountdown > 0 )
								{
									cellView.specialCountdown.ForceValue( nCountdown - 1 );
									DisplayAndAddScore(
										GameParams.BRICKS_BOMB_VALUE,
										Color.white,
										(Vector2)scoreView.trScore.position,
										true,
										true,
										-1f
									);
									scoreView.TriggerBounce();
									yield return new WaitForSeconds( bombData.fAddScoreDuration / data.countdown );
									--nCountdown;

								}
								cellView.SetSpecialState( GameEnums.CellSpecialState.Count, data, GameEnums.CellSpecialState.GameOverBomb );
								scoreView.SetVisible( false, bombData.fScoreCloseSpeed );
								yield return new WaitForSeconds( bombData.fScoreCloseDuration );
							}
						}
					}

					break;

				case LastColorAsset.State.Shields:
					if( m_powerUpManager != null )
					{
						int nShieldCount = m_powerUpManager.nShieldCharges;
						if( nShieldCount > 0 )
						{
							LastColorAsset.ShieldData shieldData = new LastColorAsset.ShieldData();
							shieldData.Deserialize( stateData.sParams );

							LastColorScoreView scoreView	= hud.lastColorScore;
							ShieldIconView icon				= hud.shieldIcon;
							icon.transform.SetParent( scoreView.trItem );
							scoreView.SetVisible( true, shieldData.fScoreOpenSpeed );
							yield return new WaitForSeconds( shieldData.fScoreOpenDuration );

							Vector3 v3Start					= icon.transform.position;
							Vector3 v3End					= scoreView.trItem.position;
							Coroutine scaleRoutine			= StartCoroutine( SelreniaTools.ScaleRoutine( icon.gameObject, shieldData.fMoveDuration, 0f, 1f, shieldData.fMoveScale )  );
							yield return SelreniaTools.MoveRoutine( icon.gameObject, shieldData.fMoveDuration, v3Start, v3End );
							yield return new WaitForSeconds( shieldData.fAfterMoveDuration );

							// Each remaining shield scores its value, and the shield icons drop
							// from the last one down.
							for( int i = 0; i < nShieldCount; ++i )
							{
								hud.UpdateShield( nShieldCount - 1 - i, false );
								DisplayAndAddScore(
									GameParams.SHIELD_VALUE,
									Color.white,
									(Vector2) scoreView.trScore.position,
									true,
									true,
									-1f
								);
								scoreView.TriggerBounce();

								yield return new WaitForSeconds( shieldData.fAddScoreDuration / nShieldCount );
							}

							icon.gameObject.SetActive( false );
							scoreView.SetVisible( false, shieldData.fScoreCloseSpeed );
							yield return new WaitForSeconds( shieldData.fScoreCloseDuration );
						}
					}
					break;

				case LastColorAsset.State.TimedPuzzle:
					if( m_levelModel.HasOptionsDefined(Level.Options.Timed) )
					{
						var stats = m_pGame.stats;
						var context = m_pGame.context;
						float fRemainingTime = stats.GetRemainingTime( context.levelGoals.fTimerMaxDuration );
						if( fRemainingTime > 0 )
						{
							LastColorAsset.TimedPuzzleData timeData = new LastColorAsset.TimedPuzzleData();
							timeData.Deserialize( stateData.sParams );

							LastColorScoreView scoreView	= hud.lastColorScore;
							ClassicTimeCounter timeCounter	= hud.timeCounter;
							timeCounter.CleanAnchors();
							timeCounter.transform.SetParent( scoreView.trItem );
							scoreView.SetVisible( true, timeData.fScoreOpenSpeed );
							yield return new WaitForSeconds( timeData.fScoreOpenDuration );

							Vector3 v3Start					= timeCounter.transform.position;
							Vector3 v3End					= scoreView.trItem.position;
							Coroutine scaleRoutine			= StartCoroutine( SelreniaTools.ScaleRoutine( timeCounter.gameObject, timeData.fMoveDuration, 0f, 1f, timeData.fMoveScale )  );
							yield return SelreniaTools.MoveRoutine( timeCounter.gameObject, timeData.fMoveDuration, v3Start, v3End );
							yield return new WaitForSeconds( timeData.fAfterMoveDuration );

							float fScoreDuration			= timeData.fAddScoreDuration;
							int nSeconds					= Mathf.CeilToInt( fRemainingTime );
							// The ticking below counts down by 10 above ten seconds, then by 1.
							// For 25 s the divisor is 2.5 + 5 = 7.5, and the loop makes two steps
							// of ten, then five of one.
							float fScoreWaiting				= fScoreDuration / ( nSeconds / 10f + nSeconds % 10f );
							while( nSeconds > 0 )
							{
								// Exactly 10 seconds counts down one by one.
								if( nSeconds > 10 )
								{
									nSeconds -= 10;
									timeCounter.ShowTime( nSeconds );
									DisplayAndAddScore(
										GameParams.TIMER_VALUE * 10,
										Color.white,
										(Vector2) scoreView.trScore.position,
										true,
										true,
										-1f
									);
									scoreView.TriggerBounce();

									yield return new WaitForSeconds( fScoreWaiting );
								}
								else
								{
									--nSeconds;
									timeCounter.ShowTime( nSeconds );
									DisplayAndAddScore(
										GameParams.TIMER_VALUE,
										Color.white,
										(Vector2) scoreView.trScore.position,
										true,
										true,
										-1f
									);
									scoreView.TriggerBounce();

									yield return new WaitForSeconds( fScoreWaiting );
								}
							}

							timeCounter.gameObject.SetActive( false );
							scoreView.SetVisible( false, timeData.fScoreCloseSpeed );
							yield return new WaitForSeconds( timeData.fScoreCloseDuration );
						}
					}
					break;

				case LastColorAsset.State.Duration:
					// Don't show bonus if not enough points
					if( m_pGame.tutoManager.bFirstStepsDone )
					{
						// The early finish bonus is given only after the first steps, and without
						// the multiplier.
						int extraPointsForDuration = GameParams.scoreConfig.GetBonusPointsForEarlySolution(lwSingletonMonoBehaviour<GameSingleton>.instance.stats.fDuration, lwSingletonMonoBehaviour<GameSingleton>.instance.context.levelGoals.fTimerMaxDuration);
						if (extraPointsForDuration > 0)
						{
							LastColorAsset.DurationData durationData = new LastColorAsset.DurationData();
							durationData.Deserialize(stateData.sParams);

							LastColorScoreView scoreView = hud.lastColorScore;
							scoreView.EnableTransformForBonusPointsFromDuration(true);
							scoreView.SetVisible(true, durationData.fScoreOpenSpeed);
							yield return new WaitForSeconds(durationData.fScoreOpenDuration);

							DisplayAndAddScore(
								extraPointsForDuration,
								Color.white,
								(Vector2)scoreView.trScore.position,
								bLastColor: true,
								applyMultiplier: false,
								fFontSize: -1f
							);

							scoreView.TriggerBounce();

							yield return new WaitForSeconds(durationData.fAddScoreDuration);


							scoreView.SetVisible(false, durationData.fScoreCloseSpeed);
							yield return new WaitForSeconds(durationData.fScoreCloseDuration);
							scoreView.EnableTransformForBonusPointsFromDuration(false);
						}
					}
					break;
			}
		}

		// Wait Score to appear
		yield return new WaitForSeconds( m_lastColorParams.fDelayBeforeGridExplosion );

		// Inputs come back once the sequence and the explosion delay have passed.
		gridController.EnablePowerUpInput( true );
		gridController.EnableInputs( true );

		m_bIsInLastColorAnimation		= false;
	}

	/// <summary>
	/// Note: Globals are added for default cell. score to add MUST be inited !
	/// </summary>
	private void AddCellsScore( int nCellCount, int nOriginCellId, Vector2 vOffset, float fDelay = 0, float fFontSize = 60f, float fBonusMultiplier = 1f, bool bLastColor = false, bool bForceDraw = false )
	{
		// Zero cells do nothing.
		if( nCellCount == 0 )
		{
			return;
		}

		StartCoroutine( AddCellsScoreRoutine( nCellCount, nOriginCellId, vOffset, fDelay, fFontSize, fBonusMultiplier, bLastColor, bForceDraw ) );
	}

	/// <summary>
	/// Note: Globals are added for default cell. score to add MUST be inited !
	/// </summary>
	private IEnumerator AddCellsScoreRoutine( int nCellCount, int nOriginCellId, Vector2 vOffset, float fDelay = 0, float fFontSize = 60f, float fBonusMultiplier = 1f, bool bLastColor = false, bool bForceDraw = false )
	{
		if( fDelay > 0 )
		{
			yield return new WaitForSeconds( fDelay );
		}

		GameStats stats				= m_pGame.stats;
		int nScoreBase				= GameConstants.DEFAULT_CELL_SCORE;
		if( m_pGame.context.currentCardModel != null )
		{
			nScoreBase				= m_pGame.context.currentCardModel.GetCurrentCellPoints( 0 );
		}

		int nMultiplier				= Mathf.RoundToInt( fBonusMultiplier );

		// Forced draws outside last colour double the points.
		if( bForceDraw && ! bLastColor)
			nMultiplier *= 2;

		// Stats may apply the active multiplier, and the text recovers it by integer division. If
		// 3 cells at 10 points return 60, the ratio is 2, so 30 and x2 are shown.
		int nScore					= stats.AddScore( nMultiplier * nCellCount * nScoreBase, true );

		if( nScore != 0 && nOriginCellId >= 0 )
		{
			nMultiplier = nScore / ( nCellCount * nScoreBase );
			if( nMultiplier > 1 )
			{
				Vector2 v2Pos			= m_levelView.gridView.cellArray.GetCellPosition( nOriginCellId );
				DisplayScorePoints( nScore / nMultiplier, Color.white, (Vector2 ?) ( v2Pos + vOffset ), fFontSize, nMultiplier, bLastColor );
			}
			else
			{
				Vector2 v2Pos			= m_levelView.gridView.cellArray.GetCellPosition( nOriginCellId );
				DisplayScorePoints( nScore, Color.white, (Vector2 ?) ( v2Pos + vOffset ), fFontSize, 1, bLastColor );
			}
		}
	}

	/// <summary>
	/// Converts all multipliers.
	/// </summary>
	/// <returns>number of bonus points cells conveted</returns>
	private int ConvertBonusIntoPoints( GameEnums.BonusType ePointType, bool bConvertMultipliers = true )
	{
		if( m_pointsCellManager == null )
			return 0;

		BonusCellManager<GameEnums.BonusType>.CellData[] cellDataArray	= m_pointsCellManager.GetCellDataArray();

		int nCellDataCount = cellDataArray.Length;
		for( int i = 0; i < nCellDataCount; ++i )
		{
			BonusCellManager<GameEnums.BonusType>.CellData cellData = cellDataArray[i];
			if( cellData.bEnabled )
			{
				// Count converts every type.
				if( ePointType == GameEnums.BonusType.Count || cellData.eType == ePointType )
				{
					int nCellId				= cellData.nId;
					int nRarity				= cellData.nRarity;

					// A converted multiplier passes its negated conversion value as the rarity for
					// the new cell.
					if( bConvertMultipliers && cellData.eType == GameEnums.BonusType.Multipliers )
					{
						nRarity				= -GameParams.SCORE_SYSTEM.nMultiplierConvertPointValue[nRarity];
					}

					// Original references	!
					CellView pCell			= m_levelView.gridView.cellArray.GetCell( nCellId );

					// Need to register points !
					if( bConvertMultipliers || cellData.eType == GameEnums.BonusType.Points )
					{
						// Convertible cells flip into points and score when the flip is done;
						// others only play their catch.
						GameObject go			= pCell.bonusCellView.gameObject;
						pCell.DestroyBonusObject( false );
						StartCoroutine( ConvertObjectToPointRoutine( cellData.nId, pCell, go, cellData.eType == GameEnums.BonusType.Multipliers, GameEnums.BonusType.Points, () =>
						{
							FinalizeConversionToPoint( nCellId );

						}, nRarity, true ) );
					}
					else
					{
						pCell.bonusCellView.OnCatch();
					}
				}
			}
		}

		// Returns the array length, which counts disabled entries too.
		return cellDataArray.Length;
	}
	
	/// <summary>
	/// Flips every enabled power cell into a points bonus. Finalising removes the power and scores
	/// the cell if it is drawn. It is passed to PowerUpManager at initialisation.
	/// </summary>
	private int ConvertPowersIntoPoints( GameEnums.BonusType ePointType )
	{
		if( m_powerCellManager == null)
			return 0;
		
		BonusCellManager<int>.CellData[] cellDataArray	= m_powerCellManager.GetCellDataArray();
		int nCellDataCount = cellDataArray.Length;
		for( int i = 0; i < nCellDataCount; ++i )
		{
			var cellData = cellDataArray[i];
			if( cellData.bEnabled )
			{
				int nCellId				= cellData.nId;
				// Original references
				var cell = m_levelView.gridView.cellArray.GetCell(nCellId);

				StartCoroutine( ConvertObjectToPointRoutine( cellData.nId, cell, cell.powerView.gameObject, false, ePointType, () =>
				{
					FinalizeConversionToPoint( nCellId, true );
				} ) );
			}
        }
		
		return cellDataArray.Length;
	}

	/// <summary>
	/// Clears the special state of every playable cell in the model at once, flips each brick into
	/// points and returns how many there were.
	/// </summary>
	private int ConvertBricksIntoPoints( GameEnums.BonusType ePointType )
	{
		int nBrickCount = 0;
	
	
		CellModel[] cellDataArray	= m_levelModel.gridModel.cellArray.GetCellArray();
		for( int i = 0; i < cellDataArray.Length; ++i )
		{
			int nCellId = i;
			CellModel already = cellDataArray[nCellId];

			if( already.IsPlayableCell() && already.specialState != GameEnums.CellSpecialState.Count)
			{
				// Original references
				var cell = m_levelView.gridView.cellArray.GetCell(nCellId);

				cellDataArray[i].SetSpecialState( GameEnums.CellSpecialState.Count, null );

				StartCoroutine( ConvertObjectToPointRoutine( i, cell, cell.goSpecial, false, ePointType, () =>
				{
					FinalizeConversionToPoint( nCellId );
				} ) );
				++nBrickCount;
			}


		}
		return nBrickCount;
	}

	/// <summary>
	/// Removes the source object, then scores a points cell only if the cell is drawn: multipliers
	/// through the convert table, points through the manager's values.
	/// </summary>
	private void FinalizeConversionToPoint( int nCellId, bool bFromPowerUp = false )
	{
		var cellModelArray = m_levelModel.gridModel.cellArray;
		var cellArray = m_levelView.gridView.cellArray;
		var cell = cellArray.GetCell( nCellId );
		var cellModel = cellModelArray.GetCellModel( nCellId );

		if (bFromPowerUp)
		{
			m_powerCellManager.RetrieveCell( nCellId );
			cell.DestroyPower();
		}
		else if( cell.goSpecial != null )
		{
			cell.DestroyCellBrickObject();
		}


		// Increment balls
		if( cellModel.isDrawn )
		{
			var cellData = m_pointsCellManager.RetrieveCell(nCellId);
			if( cellData != null )
			{
				int nPoints = 0;

				cellArray.UpdatePointsCell( cellData, BonusCellManager<GameEnums.BonusType>.CellAction.Draw );
				if( cellData.eType == GameEnums.BonusType.Multipliers )
				{
					nPoints = GameParams.SCORE_SYSTEM.nMultiplierConvertPointValue[cellData.nRarity];
				}
				else
				{
					nPoints = m_pointsCellManager.nPointValues[cellData.nRarity];
				}

				// Increment Score
				m_pGame.stats.AddScore( nPoints, true );
			}
		}
	}


	private IEnumerator ConvertObjectToPointRoutine( int nCellId, CellView cellView, GameObject go, bool bFromMultiplier, GameEnums.BonusType ePointType, Action cbk = null, int nRarity = 0, bool bDestroyOldObject = false )
	{
		if( m_pointsCellManager == null )
		{
			yield break;
		}

		// Count asks the manager for the next bonus type and rarity.
		if (ePointType == GameEnums.BonusType.Count)
		{
			LevelGoals.BonusStruct nextBonus	= m_pointsCellManager.GetNextBonus();
			ePointType							= nextBonus.m_eBonusPoints;
			nRarity								= nextBonus.m_nRarityBonus;
		}
		// For update between restart ?
		m_pointsCellManager.CreateNewBonusCell( nCellId, ePointType, nRarity );

		// The points cell registered just above supplies the bonus view the flip animates into.
		BonusCellView bonusCell			= cellView.bonusCellView;

		bonusCell.SetFromMultiplier	( bFromMultiplier );
		bonusCell.SkipCellIn();

		PowerUpLastColorFlip flip = GameObject.Instantiate<PowerUpLastColorFlip>( lwAssetHolder.GetArrayAssetElement<PowerUpLastColorFlip>( "PowerUpExtras", 2 ) );
		flip.transform.SetParent( cellView.transform );
		flip.transform.position = go.transform.position;
		flip.transform.localScale = Vector3.one;
		bool bAnimDone = false;
		// The flip swaps the old object for the bonus view and sets the flag when done.
		flip.Init( go, bonusCell.gameObject, () => bAnimDone = true );

		while( ! bAnimDone )
		{
			yield return null;
		}

		Destroy( flip.gameObject );

		if( bDestroyOldObject )
		{
			Destroy( go );
		}

		if( cbk != null )
		{
			cbk();
		}
	}


	/// <summary>
	/// Entry used by PowerUpManager. A random direction reveals free cells; any other direction
	/// reveals a shape around the origin.
	/// </summary>
	public void	RevealCells( int nOriginCellId, PowerUpRevealParameters parameters )
	{
		if( parameters.eDirection == PowerUpRevealParameters.Direction.Random )
		{
			StartCoroutine( RevealRandomCells( parameters ) );
		}
		else
		{
			StartCoroutine( RevealShapeCells( nOriginCellId, parameters ) );
		}
	}

	private IEnumerator RevealShapeCells( int nOriginCellId, PowerUpRevealParameters parameters )
	{
		int nParamCount = parameters.GetCount( true );
		// Score waits for the middle of the shape: 5 params give 0.4 + 0.15 × 2 = 0.7 s.
		float fScoreDelay = 0.4f + 0.15f * Mathf.Floor(0.5f * nParamCount);
		int nLoops = parameters.GetCellLoopCount();
		float fRevealDelay = 0;
		float fMaxRevealDelay = 0;
		int nDist = 0;
		for( int i = 0; i < nParamCount; i++ )
		{
			// Offsets centre on the origin, so 5 params give −2 to 2.
			int nPos = i - nParamCount / 2;
			for( int j = 0; j < nLoops; j++ )
			{
				int nCurrentCellId = PowerUpRevealController.GetCellPosition( m_levelModel.gridModel, parameters, nOriginCellId, false, nPos, j, m_levelView.gridView.turningFlags, out nDist );
				if( nCurrentCellId >= 0 )
				{
					// Each cell reveals later the farther it is from the origin, 0.15 s per step.
					fRevealDelay = 0.4f + 0.15f * nDist;
					if( fMaxRevealDelay < fRevealDelay ) fMaxRevealDelay = fRevealDelay;
					PowerRevealCell( nCurrentCellId, i * nLoops + j, fRevealDelay, fScoreDelay );
				}
			}
		}

		yield return new WaitForSeconds( fMaxRevealDelay + 0.01f );
	}

	private IEnumerator RevealRandomCells( PowerUpRevealParameters parameters )
	{
		var gridCtrl							= m_levelController.gridController;
		bool bWasRevealing						= m_bIsRevealingRandomCells;

		//looped powerups can be used multiple times and we just wait for the current job to finish instead of starting a new task at same time
		while (m_bIsRevealingRandomCells)
		{
			yield return null;
		}

		m_bIsRevealingRandomCells				= true;
		gridCtrl.EnableInputs					( false );

		GridView gridView						= m_levelView.gridView;
		CellArrayView cellsView					= gridView.cellArray;
		// The glow plays only for the first reveal in a chain; a queued reveal starts right away.
		if( ! bWasRevealing )
		{
			yield return new WaitForSeconds( 0.4f );
			yield return new WaitForSeconds( gridView.Glow() );
		}

		int nParamCount							= parameters.GetCount( true );
		float fScoreDelay						= 0.4f + 0.15f * Mathf.Floor(0.5f * nParamCount);
		List<int> nCellsId						= null;

		// The search may answer later, so the routine waits for the callback to set the list.
		GetBonusFreeCellId( BonusFreeCellType.RandomReveal, nParamCount, false, false, result => nCellsId = result );
		while( nCellsId == null ) yield return null;

		int nCellCount							= nCellsId.Count;
		if( nCellCount > 0 )
		{
			float fRevealDelay					= 0.1f;
			for( int i = 0; i < nCellCount; i++ )
			{
				int nCurrentCellId				= nCellsId[ i ];
				if( nCurrentCellId >= 0 )
				{
					PowerUpRevealView.AddHighlight(nCurrentCellId, 0, false, cellsView, null);
					fRevealDelay				= 0.4f + 0.15f * i;
					PowerRevealCell( nCurrentCellId, i, fRevealDelay, fScoreDelay );
				}
			}

			yield return new WaitForSeconds( fRevealDelay + 0.1f );
		}

		gridCtrl.EnableInputs					( true );
		m_bIsRevealingRandomCells				= false;
	}

	private void PowerRevealCell( int nCurrentCellId, int nIteration, float fRevealDelay, float fScoreDelay )
	{
		var gridCtrl							= m_levelController.gridController;
		var cellsModel							= m_levelModel.gridModel.cellArray;
		// Free undrawn cells reveal after the delay and score as one cell. Drawn or busy cells
		// bump only when not busy, and score at the already-revealed multiplier.
		if( nCurrentCellId >= 0 )
		{
			CellModel pCellModel				= cellsModel.GetCellModel( nCurrentCellId );
			if( pCellModel.IsPlayableCell() )
			{
				if( ! pCellModel.isDrawn && ! gridCtrl.IsCellBusy( nCurrentCellId ) )
				{
					StartCoroutine( DelayRevealCell( pCellModel, fRevealDelay ) );
					StartCoroutine( SelreniaTools.Delay( fScoreDelay, () => AddScore( 1, nCurrentCellId, 1f, 0f ) ) );
				}
				else
				{
					if( ! gridCtrl.IsCellBusy( nCurrentCellId ) )
					{
						var gridView = m_levelView.gridView;
						var c								= m_levelView.currentPaletteModel.GetColor( gridCtrl.nCurrentColor );
						Action action						= () => gridView.PlayDrawAnim( nCurrentCellId, c, gridCtrl.bIsInLastColor );
						gridView.cellArray.BumpCell(nCurrentCellId, fRevealDelay, nIteration , action );
					}
					AddScore( 1, nCurrentCellId, GameParams.SCORE_SYSTEM.fAlreadyRevealedCellMultiplier, fScoreDelay );
				}
			}
		}
	}

	private void AddScore( int nCellCount, int nRevealCellId, float fMultiplierBonus, float fDelay = 0f )
	{
		var gridModel = m_levelModel.gridModel;
		// Even columns shift the score half a cell up so neighbouring texts do not overlap. On a
		// grid 10 wide, cell 24 is column 4 and shifts; cell 23 is column 3 and does not.
		int nCol								= nRevealCellId % gridModel.vSize.x;
		bool bVerticalOffset					= ( nCol % 2 == 0 );
		var vOffset								= Vector2.up * ( bVerticalOffset ? m_levelView.gridView.cellSize * 0.5f : 0f );
		AddCellsScore( nCellCount, nRevealCellId, vOffset, fDelay, 60f, fMultiplierBonus, m_levelController.gridController.bIsInLastColor );
	}

	private IEnumerator DelayRevealCell( CellModel cell, float fDelay, bool bIsAnError = false )
	{
		var gridCtrl = m_levelController.gridController;
		gridCtrl.SetCellBusy( cell.nId, true );

		// Patterned or frozen cells are revealed without drawing. The busy flag keeps other draws
		// off the cell during the wait.
		bool bRefuseDraw						= cell.HasPattern() || cell.HasFreeze();

		if( fDelay > 0 )
			yield return new WaitForSeconds( fDelay );

		gridCtrl.SetCellBusy( cell.nId, false );
		gridCtrl.RevealCell( cell, bIsAnError, bRefuseDraw );
	}

	/// <summary>
	/// Restarts after lose !
	/// </summary>
	private IEnumerator RetryRoutine( float fDuration )
	{
		// Tutorials also restart their steps and show a retry text for 1.5 s; other levels play
		// the HUD end animation.
		if( m_pGame.context.bTutoLevel )
		{
			m_levelView.GetHud<ClassicHUD>().PlayHudEndAnimation(false);
			m_levelView.gridView.PlayGridExplosion( fDuration, 0f, 20f, Vector3.down * 100f, GridView.ExplodeType.Fall, 0f, 0.5f, true, false );
			m_pGame.tutoManager.RestartCurrentTutos( false );

			var befTutoCongrats		= m_levelView.hud.PlayTextCongrats( TextCongrats.Context.Retry );
			befTutoCongrats.transform.SetParent( m_levelView.transform );
			befTutoCongrats.transform.localPosition = Vector3.zero;
			yield return new WaitForSeconds( 1.5f );
		}
		else
		{
			// Start Hud Coutdown
			m_levelView.GetHud<ClassicHUD>().PlayHudEndAnimation(true);

			m_levelView.gridView.PlayGridExplosion( fDuration, 0f, 20f, Vector3.down * 100f, GridView.ExplodeType.Fall, 0f, 0.5f, true, false );
		}

		yield return new WaitForSeconds( fDuration );

		// Reset and return restart
		m_pGame.stats.ClearResult();
		m_pGame.stats.eResult			= GameContext.GameResult.Retry;
		m_pGame.context.eQuitAction 	= GameContext.GameAction.Retry;
		m_pGame.context.eBeginAction 	= GameContext.GameAction.Retry;
		// After the explosion, stats reset with Retry and the core loop state reloads: directly at
		// the end of the first tutorial steps, otherwise after the curtains close.
		m_pGame.context.GameStop();

		// Reinit stats
		m_pGame.context.Restart();
		m_pGame.stats.AddLevel( m_pGame.context.bTutoLevel, m_pGame.GetScorePrefillPoints() );

		// Open Game with left / right transition
		if( m_pGame.context.bTutoLevel && ! m_pGame.tutoManager.bFirstStepsDone )
		{
			m_pGame.ChangeState( GameState.StateType.CORELOOP );
		}
		else
		{
			m_pGame.curtains.Close( CurtainsTransition.TargetScene.Game, () => {
				                                       m_pGame.ChangeState( GameState.StateType.CORELOOP );
			                                       }, false, 0, CurtainsTransition.AnimType.Wipe );
		}
	}

	private IEnumerator RestartGridIntroRoutine( float fDelay )
	{
		// Restart Grid to hide glow (and other FX later);
		if( fDelay > 0 )
		{
			yield return new WaitForSeconds( fDelay );
		}

		// Skipped when a result was set during the delay.
		if( m_pGame.stats.eResult != GameContext.GameResult.Count ) yield break;

		m_levelModel.gridModel.Restart		();
		m_levelView.gridView.Restart		();
		m_levelView.hud.Restart				();

		m_levelController.gridController.Restart		();
		yield break;
	}
}

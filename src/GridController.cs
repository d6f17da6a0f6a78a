/*
 * Turns pointer, drag and HUD input into cell selections and draw attempts on a grid model. It
 * reports every outcome as a level event with a data struct, and these events go through
 * CallEvent, where chained test delegates can drop or rewrite them before the level callback.
 * Pointer input is routed by touch mode: IDLE picks an origin cell, DRAWING extends a straight row
 * or column line from it, and SELECT targets one cell for a power. On release, TryToDraw checks
 * each cell of the line against the current color, raises DRAW, ERROR and SLCT, then runs the
 * clue, color-end, win and lock checks. A simulation coroutine, bonus-cell picking, an idle help
 * timer and last color mode all share the current color, the busy-cell array and the finished and
 * playing flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class GridController : lwBase
{
	/// <summary>
	/// One cell of a draw request. bRefuse marks a cell that is carried in the request but left out
	/// of GetDrawnIdList unless bAll is set.
	/// </summary>
	public struct DrawnCellData
	{
		public int			nCellId;
		public bool			bRefuse;

		public DrawnCellData(int _nCellId, bool _bRefuse = false)
		{
			nCellId = _nCellId;
			bRefuse = _bRefuse;
		}
	}

	/// <summary>
	/// Payload of the DRAW event. Its flags tell the receiver which side effects to apply.
	/// TryToDraw, SimuDrawCellsRoutine and RevealCell each set every field explicitly.
	/// </summary>
	public struct DrawnData
	{
		public List<DrawnCellData>	drawnList;
		public byte					nColorId;
		public bool					bUpdateHelpDisplay;
		public bool					bUpdateScore;
		public bool					bUpdateStats;
		public bool					bUpdateColorCount;
		public bool					bPlayerMove;
		public bool					bPlayerAction;
		public bool					bPlaySound;
		public bool					bHasError;
		public bool					bForceDraw;
		public float				fDelayBetweenCells;

		public List<int> GetDrawnIdList(bool bAll = false)
		{
			return GetDrawnIdList(drawnList, bAll);
		}

		/// <summary>
		/// Keeps the list order. With bAll false, refused cells are skipped, so
		/// [(3,false),(4,true),(5,false)] gives [3,5]; with bAll true it gives [3,4,5].
		/// </summary>
		public static List<int> GetDrawnIdList(List<DrawnCellData> inList, bool bAll = false)
		{
			List<int> outList = new List<int>();
			for (int i = 0; i < inList.Count; ++i)
				if (!inList[i].bRefuse || bAll)
					outList.Add(inList[i].nCellId);
			return outList;
		}

		/// <summary>
		/// Replaces any previous drawnList rather than appending to it. bRefuseList is read at the
		/// same index as list, so when it is given it must be at least as long as list. Without it,
		/// every cell is accepted.
		/// </summary>
		public void SetDrawnList(List<int> list, List<bool> bRefuseList = null)
		{
			drawnList = new List<DrawnCellData>();
			for (int i = 0; i < list.Count; ++i)
				drawnList.Add(new DrawnCellData(list[i],
					bRefuseList != null ? bRefuseList[i] : false));
		}
	}


	/// <summary>
	/// Timing and behavior for SimulateWin, read from XML attributes. A missing attribute falls
	/// back to the default shown beside it; for example, 0.05 s between cells, with the solver on.
	/// </summary>
	public struct SimuWinData
	{
		public float				fDelayAfterChangeColor;
		public float				fDelayBetweenCells;
		public float				fDelayBetweenMoves;
		public float				fDelayBetweenLoops;
		public bool					bCanPause;
		public bool					bLoop;
		public bool					bUseSolver;

		public SimuWinData(lwXmlReader reader)
		{
			fDelayAfterChangeColor	= reader.GetAttributeFloat("DelayChangeColor", 1.0f);
			fDelayBetweenCells		= reader.GetAttributeFloat("DelayBetweenCells",0.05f);
			fDelayBetweenMoves		= reader.GetAttributeFloat("DelayBetweenMoves",0.5f);
			fDelayBetweenLoops		= reader.GetAttributeFloat("DelayBetweenLoops",1.0f);
			bCanPause				= reader.GetAttributeBool("CanPause", false);
			bLoop					= reader.GetAttributeBool("Loop", false);
			bUseSolver				= reader.GetAttributeBool("UseSolver", true);
		}
	}

	/// <summary>
	/// Move kept between simulation steps. m_bIsValid says whether m_nDrawnCells and m_nColorId
	/// hold a usable move. Both color ids start at byte.MaxValue, which SimuCheckChangeColorRoutine
	/// reads as "no previous color".
	/// </summary>
	public class SimuMoveResult
	{
		public int[]	m_nDrawnCells;
		public bool		m_bIsValid;
		public byte		m_nColorId		= byte.MaxValue;
		public byte		m_nLastColorId	= byte.MaxValue;
	}

	/// <summary>
	/// IDLE waits for a press on a free cell. DRAWING extends a line from m_OriginCell. SELECT
	/// tracks a single target cell for a power.
	/// </summary>
	private enum TouchMode
	{
		IDLE,
		DRAWING,
		SELECT,
	};

	/// <summary>
	/// Verdict of TryDrawCell for one cell. Good is drawn and counted. Refuse is passed on as
	/// refused and not counted. Error stops the line. Nothing is skipped without a trace.
	/// </summary>
	private enum CellDrawnResult
	{
		Nothing,
		Good,
		Error,
		Refuse
	};

	private enum CellChallengeUpdate
	{
		None,
		Success,
		Lose
	}

	/// <summary>
	/// Input component on its own GameObject, created in the constructor; Destroy removes that
	/// GameObject.
	/// </summary>
	private GameInputs								m_gameInputs				= null;
	private TouchMode								m_nTouchMode				= TouchMode.IDLE;
	/// <summary>
	/// Maps a screen position to fractional grid coordinates, which GetCellModelFromPos then floors
	/// to a cell.
	/// </summary>
	private GameManager.GetCellGridFromPosDlg		m_getCellGridFromPos		= null;
	/// <summary>
	/// Level callback that receives each event CallEvent lets through.
	/// </summary>
	private LevelController.EventDelegate			m_cbkEvent					= null;
	/// <summary>
	/// Color used for drawing, freeness tests and the selection tint. It is set by SelectColor and,
	/// without an event, by the tutorial TryToDraw overload.
	/// </summary>
	private byte									m_nCurrentColor				= 0;
	private GridModel								m_currentGridModel			= null;
	private GridView								m_currentGridView			= null;
	/// <summary>
	/// Line anchors while drawing. m_OriginCell is where the drag started, m_OverCell is the cell
	/// last under the pointer, and m_farCell is the cell that has been farthest from the origin so
	/// far. All three are cleared after each commit.
	/// </summary>
	private CellModel								m_OriginCell				= null;
	private CellModel								m_OverCell					= null;
	private CellModel								m_farCell					= null;
	/// <summary>
	/// Time.time at which the pointer first went beyond the cancel distance while drawing; 0 means
	/// it is inside.
	/// </summary>
	private float									m_fOutsideGridStartTime		= 0.0f;

	private CounterData								m_counterData				= new CounterData();

	/// <summary>
	/// Orientation of the last computed line, written by GetCellLine through ref. A move with equal
	/// x and y distance keeps the previous value.
	/// </summary>
	private DrawingShape							m_previousShape				= DrawingShape.Row;
	private bool									m_bIsPlaying				= false;
	private bool									m_bChangeColorAuto			= true;
	private bool									m_bIsDragging				= false;
	private bool									m_bIsNextStepAvailable		= true;
	private bool									m_bCanLaunchLastColorMode	= false;

	private bool									m_bIsInPowerSelectionMode	= false;

	/// <summary>
	/// Nesting counters. Each disable adds one and each enable removes one, clamped at zero, so
	/// inputs return only after as many enables as disables.
	/// </summary>
	private int										m_nDisableInputCount		= 0;
	private int										m_nPUpDisableInputCount		= 0;

	private TestLevelEvent							m_testLevelEventDlg			= null;
	private TestSelectedCell						m_testSelectedCellDlg		= null;
	private TestHudBtn								m_testHudBtnDlg				= null;
	private Coroutine								m_idleRoutine				= null;
	private Coroutine								m_idleAnimRoutine			= null;
	private TutoHelpData							m_helpData					= null;

	private bool									m_bEndClueIndividually		= false;
	private bool									m_bIsFinished				= false;
	private bool									m_bHasOptionNoGrey			= false;
	private bool									m_bLastColorMode			= false;
	public bool										m_bHasLost					= false;
	private bool									m_bIsWaitingForContinue		= false;
	private SelectionShapeController				m_selectionShapeController	= null;
	/// <summary>
	/// One flag per cell id. A busy cell still goes into a draw but is marked refused, so its id
	/// stays out of the list passed to the after-draw checks. The flags are not written while last
	/// color mode is on.
	/// </summary>
	private bool[]									m_bBusyCellArray			= null;
	private bool[]									m_bUserCellArray			= null;

	/// <summary>
	/// Scratch buffer holding the four edge tolerances, so AdjustCellWithGridTolerance can rotate
	/// them with the view.
	/// </summary>
	private float[]									m_fGridToleranceArray		= null;
	private SimuMoveResult							m_lastMoveResult			= null;
	private TutoManager								m_tutoMgr					= null;

	/// <summary>
	/// Holds one slot for each error type value from 0 to 7. A slot whose index equals one of the
	/// checked types holds that type; every other slot holds ErrorType.Count. The array is handed
	/// to ErrorDataTools.GetErrorType.
	/// </summary>
	private GameEnums.ErrorType[]					m_checkedErrorTypeArray		= null;

	//INTERFACE

	public delegate void TestLevelEvent(ref bool bValid, ref LevelController.LevelEvent lvlEvent, TutoManager.GridInfo gridInfo, ref object data);
	public delegate void TestSelectedCell(ref bool bValid, int nCellId);
	/// <summary>
	/// Veto hook for HUD buttons; OnHudEvent returns at once when the hook clears bValid.
	/// </summary>
	public delegate void TestHudBtn(ref bool bValid, HUD.Events evt);

	public byte nCurrentColor
	{ get { return m_nCurrentColor; } }

	/// <summary>
	/// False while either disable counter is above zero or the game singleton is showing a tooltip.
	/// </summary>
	public bool areInputsEnabled
	{ get { return m_nDisableInputCount == 0 && m_nPUpDisableInputCount == 0 && !lwSingletonMonoBehaviour<GameSingleton>.instance.HasTooltip(); } }

	public bool bIsInLastColor
	{ get { return m_bLastColorMode; } }

	public bool isFinished
	{ get {return m_bIsFinished;} }

	public bool bIsInPowerSelection
	{ get {return m_bIsInPowerSelectionMode;} }

	public bool bIsDragging
	{ get {return m_bIsDragging;} }

	/// <summary>
	/// Returns the live array, so callers see later changes to it.
	/// </summary>
	public bool[] bUserCells
	{ get {return m_bUserCellArray;} }

	public bool isPlaying
	{ get {return m_bIsPlaying;} private set {m_bIsPlaying = value;} }

	//CONSTRUCTOR / TERMINATE

	public GridController(	GridModel						gridModel,
							GridView						gridView,
							bool							bOptionNoGrey,
							bool							bLastColorMode,
							GameManager.GetCellGridFromPosDlg	getCellGridFromPos,
							LevelController.EventDelegate	dlg)
	{
		// The grid model and view are kept for the controller's lifetime; every cell id used below
		// indexes into this model.
		m_currentGridModel			= gridModel;
		m_currentGridView			= gridView;
		// No-grey play comes either from the option or from the model's brick flag. Where it
		// holds, locked cells count as free in the freeness tests.
		m_bHasOptionNoGrey			= bOptionNoGrey || m_currentGridModel.brickFlag.HasFlagNoGreyCells();
		m_bCanLaunchLastColorMode	= bLastColorMode;

		GameObject gameInputsGO		= new GameObject("GridGameInputs");
		m_gameInputs				= gameInputsGO.AddComponent<GameInputs>();
		// Mouse and keyboard callbacks from the new input component are routed to OnMouseEvent and
		// OnKeyBoardEvent.
		m_gameInputs.mouseDlg		= new GameInputs.MouseInputEvent(OnMouseEvent);
		m_gameInputs.keyboardDlg	= new GameInputs.KeyboardInputEvent(OnKeyBoardEvent);
		m_getCellGridFromPos		= getCellGridFromPos;
		m_cbkEvent					= dlg;
		this.isPlaying				= false;

		m_testLevelEventDlg			= null;
		m_testSelectedCellDlg		= null;
		m_testHudBtnDlg				= null;

		m_tutoMgr					= lwSingletonMonoBehaviour<GameSingleton>.instance.tutoManager;
		m_helpData					= m_tutoMgr.GetCurrentHelpData();
		// Clues end one by one when either the global parameter or the tutorial behavior asks for
		// it. CheckAfterDraw passes the negation of this flag as bTestSeqComplete.
		m_bEndClueIndividually		= GameParams.END_CLUE_INDIVIDUALLY ||
										m_tutoMgr.IsTutoBehavior(TutoManager.BooleanBehavior.TUTO_ENDCLUE_INDIVIDUALLY);
		m_bChangeColorAuto			= m_tutoMgr.IsTutoBehavior(TutoManager.BooleanBehavior.TUTO_CHANGE_COLOR_AUTO);
		m_bLastColorMode			= false;
		m_selectionShapeController	= new SelectionShapeController();
		m_counterData.bViewPortPos	= true;
		// Both per-cell arrays are sized by the model's cell count, so a cell id indexes them
		// directly.
		m_bBusyCellArray			= new bool[gridModel.cellArray.nArraySize];
		m_bUserCellArray			= new bool[gridModel.cellArray.nArraySize];
		m_fGridToleranceArray		= new float[4];

		// Fills each of the eight slots from the switch: the seven listed types map to themselves,
		// and everything else maps to ErrorType.Count.
		m_checkedErrorTypeArray		= new GameEnums.ErrorType[8];
		for (int i = 0; i < m_checkedErrorTypeArray.Length; ++i)
			switch ((GameEnums.ErrorType)i)
			{
			case GameEnums.ErrorType.NeedChangeColor:
			case GameEnums.ErrorType.TooFar:
			case GameEnums.ErrorType.Delta02c:
			case GameEnums.ErrorType.TooBigBlock:
			case GameEnums.ErrorType.ExtremGrayedClue:
			case GameEnums.ErrorType.SevPos1Clue:
			case GameEnums.ErrorType.RandomWithSolution:
				m_checkedErrorTypeArray[i] = (GameEnums.ErrorType)i;
				break;
			default:
				m_checkedErrorTypeArray[i] = GameEnums.ErrorType.Count;
				break;
			}
	}
	
	/// <summary>
	/// Delegates chain with +=. Inside CallEvent they run in order on the same ref values, so each
	/// one sees the bValid and data left by the one before.
	/// </summary>
	public void AddTestLevelEventDlg(TestLevelEvent dlg)
	{ m_testLevelEventDlg += dlg; }

	public void RemoveTestLevelEventDlg(TestLevelEvent dlg)
	{ m_testLevelEventDlg -= dlg; }

	public void AddTestSelectedCellDlg(TestSelectedCell dlg)
	{ m_testSelectedCellDlg += dlg; }

	public void RemoveTestSelectedCellDlg(TestSelectedCell dlg)
	{ m_testSelectedCellDlg -= dlg; }
	
	public void AddTestHudBtnDlg(TestHudBtn dlg)
	{ m_testHudBtnDlg += dlg; }

	public void RemoveTestHudBtnDlg(TestHudBtn dlg)
	{ m_testHudBtnDlg -= dlg; }

	/// <summary>
	/// Acts only when the mode actually changes, so repeated calls raise SELECT_POWER_MODE once.
	/// Leaving the mode also drops the touch mode to IDLE.
	/// </summary>
	public void SetPowerSelectionMode(bool bInPowerSelectionMode)
	{
		if (m_bIsInPowerSelectionMode != bInPowerSelectionMode)
		{
			m_bIsInPowerSelectionMode = bInPowerSelectionMode;
			if (!m_bIsInPowerSelectionMode)
				ChangeTouchMode(GridController.TouchMode.IDLE);
			CallEvent(LevelController.LevelEvent.SELECT_POWER_MODE, m_bIsInPowerSelectionMode);
		}
	}

	public void OnPowerUpFilled(int nPowerIdx)
	{
		CallEvent(LevelController.LevelEvent.POWER_FILLED, nPowerIdx);
	}

	/// <summary>
	/// Ignored while last color mode is on, and once Destroy has cleared the array.
	/// </summary>
	public void SetCellBusy(int nCellId, bool bBusy)
	{
		if (m_bBusyCellArray != null && !m_bLastColorMode)
			m_bBusyCellArray[nCellId] = bBusy;
	}

	public void SetCellsBusy(List<int> nCellIdList, bool bBusy)
	{
		for (int i = 0, nCount = nCellIdList.Count; i < nCount; ++i)
			SetCellBusy(nCellIdList[i], bBusy);
	}

	/// <summary>
	/// Walks backward so that RemoveAt does not skip the element after a removed one. The caller's
	/// list is changed in place.
	/// </summary>
	public void RemoveBusyCells(List<int> nCellIdList)
	{
		for (int i = nCellIdList.Count - 1; i >= 0; --i)
		{
			if (IsCellBusy(nCellIdList[i]))
			{
				nCellIdList.RemoveAt(i);
			}
		}
	}

	public void ClearBusyCells()
	{
		for (int i = 0, nCount = m_bBusyCellArray.Length; i < nCount; ++i)
			m_bBusyCellArray[i] = false;
	}

	public bool IsCellBusy(int nCellId)
	{
		return m_bBusyCellArray[nCellId];
	}

	/// <summary>
	/// No range check is done, so every id must be a valid cell index.
	/// </summary>
	public void SetUserCells(List<int> nCellIdList, bool bUser)
	{
		for (int i = 0, nCount = nCellIdList.Count; i < nCount; ++i)
			m_bUserCellArray[nCellIdList[i]] = bUser;
	}

	public void TriggerErrorType(GameEnums.ErrorType eType)
	{
		CallEvent(LevelController.LevelEvent.ERROR_TYPE, eType);
	}

	public void ShowGrid(byte nSelectedColor)
	{
		CallEvent(LevelController.LevelEvent.SHOW_GRID, nSelectedColor);
	}

	public void PrepareHUD()
	{
		CallEvent(LevelController.LevelEvent.PREPARE_HUD, null);
	}

	/// <summary>
	/// Last color mode is cleared before SelectColor, so CanLaunchLastColorMode can fire for the
	/// start color. START then carries whether the power-up HUD tutorial is needed.
	/// </summary>
	public void StartGame(int startColorIndex)
	{
		m_bLastColorMode = false;
		SelectColor((byte)startColorIndex, false, true, true);
		bool bTuto = m_tutoMgr.NeedHudTutoPart(ClassicHUD.HudTutoPart.PowerUps);
		CallEvent(LevelController.LevelEvent.START, bTuto);
		m_bIsDragging = false;
	}

	/// <summary>
	/// Clears the finished flag and starts again on color 0.
	/// </summary>
	public void Restart()
	{
		m_bIsFinished = false;
		StartGame(0);
	}

	/// <summary>
	/// Destroys the input GameObject, then drops the held references and arrays before the base
	/// cleanup.
	/// </summary>
	public override void Destroy()
	{
		if (m_gameInputs != null)
		{
			GameObject.Destroy(m_gameInputs.gameObject);
			m_gameInputs = null;
		}
		m_getCellGridFromPos		= null;
		m_cbkEvent					= null;
		m_currentGridModel			= null;
		m_OriginCell				= null;
		m_OverCell					= null;
		m_farCell					= null;
		m_testLevelEventDlg			= null;
		m_testSelectedCellDlg		= null;
		m_testHudBtnDlg				= null;
		m_idleRoutine				= null;
		m_idleAnimRoutine			= null;
		m_helpData					= null;
		m_selectionShapeController	= null;
		m_bBusyCellArray			= null;
		m_fGridToleranceArray		= null;
		m_tutoMgr					= null;
		m_bBusyCellArray			= null;
		m_bUserCellArray			= null;
		m_checkedErrorTypeArray		= null;
		base.Destroy();
	}

    public void QuitGame()
    {
        CallEvent(LevelController.LevelEvent.QUIT, null);
    }

	//INPUTS

	private void OnKeyBoardEvent(GameInputs.KeyboardInput key)
	{}

	/// <summary>
	/// Solver callback for the simulation. It reopens the next step and keeps the previous valid
	/// color as m_nLastColorId. It stores the move only when the status is Success; any other
	/// status leaves m_bIsValid false, so SimuDrawCellsRoutine draws nothing.
	/// </summary>
	private void SimuOnGetNextStep(Solver.MoveResult moveResult)
	{
		m_bIsNextStepAvailable = true;

		if (m_lastMoveResult == null)
			m_lastMoveResult = new SimuMoveResult();
		if (m_lastMoveResult.m_bIsValid)
			m_lastMoveResult.m_nLastColorId = m_lastMoveResult.m_nColorId;
		m_lastMoveResult.m_bIsValid = false;

		if (moveResult.status == Solver.MoveResult.Status.Success)
		{
			m_lastMoveResult.m_nDrawnCells	= moveResult.drawnCells;
			m_lastMoveResult.m_nColorId		= moveResult.colorId;
			m_lastMoveResult.m_bIsValid		= true;
		}
	}

	/// <summary>
	/// Waits fDuration when the move needs a color switch. It also waits when the current color
	/// already matches the move but differs from the previous move's color; for example, last move
	/// 2, this move 3, current already 3. There is no wait when the color repeats, or on a first
	/// move whose last id is still byte.MaxValue.
	/// </summary>
	private IEnumerator SimuCheckChangeColorRoutine(float fDuration)
	{
		if (m_lastMoveResult != null)
		{
			if (m_lastMoveResult.m_nColorId != m_nCurrentColor)
			{
				// Not counted as input, so the switch applies even while inputs are disabled.
				SelectColor(m_lastMoveResult.m_nColorId, false, true);
				//Color change is not instantaneous, give it some time before next step.
				yield return new WaitForSeconds(fDuration);
			}
			else if (m_lastMoveResult.m_nLastColorId != byte.MaxValue &&
					 m_lastMoveResult.m_nColorId != m_lastMoveResult.m_nLastColorId)
			{
				//Nothing to do, just wait same amount of time
				yield return new WaitForSeconds(fDuration);
			}
		}
	}

	/// <summary>
	/// Raises DRAW for the stored move in the current color and runs the clue and color-end checks.
	/// If the color is not finished, it locks it. It then waits one cell delay per cell, so the
	/// next move starts after the drawing; for example, 6 cells at 0.05 s wait 0.3 s.
	/// </summary>
	private IEnumerator SimuDrawCellsRoutine(float fDelayBetweenCells, bool bUpdateScore)
	{
		if (m_lastMoveResult != null && m_lastMoveResult.m_bIsValid)
		{
			DrawnData drawnData			= new DrawnData();
			drawnData.SetDrawnList(new List<int>(m_lastMoveResult.m_nDrawnCells));
			drawnData.nColorId			= m_nCurrentColor;
			drawnData.bUpdateHelpDisplay = false;
			drawnData.bUpdateScore		= bUpdateScore;
			drawnData.bUpdateStats		= true;
			drawnData.bUpdateColorCount	= true;
			drawnData.bPlayerMove		= false;
			drawnData.bPlayerAction		= false;
			drawnData.bPlaySound		= true;
			drawnData.bHasError			= false;
			drawnData.bForceDraw		= false;
			drawnData.fDelayBetweenCells = fDelayBetweenCells;

			CallEvent(LevelController.LevelEvent.DRAW, drawnData);
			// SetDrawnList was given no refuse list, so every cell of the move comes back here and
			// counts as valid.
			int[] nCellIdArray = drawnData.GetDrawnIdList(false).ToArray();

			int nValidCellCount			= nCellIdArray.Length;

			// CheckAfterDraw returns true when the color is finished; otherwise LockGridColor runs
			// for this color.
			if (!CheckAfterDraw(nCellIdArray, m_nCurrentColor, nValidCellCount, fDelayBetweenCells))
				LockGridColor(m_nCurrentColor, nValidCellCount, fDelayBetweenCells);

			yield return new WaitForSeconds(nValidCellCount * fDelayBetweenCells);
		}
	}

	/// <summary>
	/// Plays the level by itself while the grid is unfinished and no result is set. Each pass needs
	/// a free step, play on, inputs enabled and last color mode off; it then gets a move, switches
	/// color if needed and draws it. Between passes it waits fDelayBetweenMoves. With bLoop, it
	/// asks for a restart intro and waits for the finished flag to clear before playing again.
	/// </summary>
	public IEnumerator SimulateWin(SimuWinData simuWinData)
	{
		GameStats stats = lwSingletonMonoBehaviour<GameSingleton>.instance.stats;
		do
		{
			// Runs while stats.eResult stays at GameResult.Count and the controller has not marked
			// the grid finished.
			while (!m_bIsFinished && stats.eResult == GameContext.GameResult.Count)
			{
				if (m_bIsNextStepAvailable && this.isPlaying && this.areInputsEnabled &&
					!this.bIsInLastColor)
				{
					// Cleared here and set back by SimuOnGetNextStep, or straight away in the
					// sequential branch, so at most one solver request is pending.
					m_bIsNextStepAvailable = false;

					//Compute next move
					if (simuWinData.bUseSolver)
					{
						// Inside a simulation context, the solver is told to ignore last color.
						if (lwSingletonMonoBehaviour<GameSingleton>.instance.context.isInSimulation)
							yield return Solver.API.TrySolveNextStepRoutine(	m_currentGridModel,
																				Solver.TacticPoolList.Normal,
																				m_nCurrentColor,
																				false,
																				SimuOnGetNextStep,
																				Solver.Option.IgnoreLastColor);
						else
							yield return Solver.API.TrySolveNextStepRoutine(	m_currentGridModel,
																				Solver.TacticPoolList.Normal,
																				m_nCurrentColor,
																				false,
																				SimuOnGetNextStep);

					}
					else
					{
						// Without the solver, colors are taken in turn. The first pass uses the
						// current color, and each later pass moves to GetNextColor of the previous
						// one. The move is every undrawn cell of that color, read without
						// rotation.
						if (m_lastMoveResult == null)
							m_lastMoveResult = new SimuMoveResult();
						if (m_lastMoveResult.m_bIsValid)
						{
							m_lastMoveResult.m_nLastColorId = m_lastMoveResult.m_nColorId;
							m_lastMoveResult.m_nColorId =
								m_currentGridModel.GetNextColor(m_lastMoveResult.m_nColorId, 1);
						}
						else
						{
							m_lastMoveResult.m_nColorId = m_nCurrentColor;
						}
						m_lastMoveResult.m_bIsValid = false;
						m_lastMoveResult.m_nDrawnCells =
							m_currentGridModel.cellArray.GetUndrawCells(GridView.TurningAngle.NoRotation, m_lastMoveResult.m_nColorId).ToArray();
						m_lastMoveResult.m_bIsValid = true;
						m_bIsNextStepAvailable = true;
					}

					//Check if we need to change current color
					yield return SimuCheckChangeColorRoutine(simuWinData.fDelayAfterChangeColor);

					//Play drawing for cells list
					yield return SimuDrawCellsRoutine(simuWinData.fDelayBetweenCells, simuWinData.bUseSolver);
				}

				// Yields one frame, so a pass that could not run does not spin within a single
				// frame.
				yield return null;

				//Wait for delay
				if (simuWinData.bCanPause)
				{
					// Pausable wait. It lasts at least fDelayBetweenMoves, and longer while paused
					// or while inputs are disabled; each key press toggles the pause.
					bool	bPause		= false;
					float	fDuration	= simuWinData.fDelayBetweenMoves;
					float	fTime		= Time.time;
					while ((Time.time - fTime) < fDuration || bPause ||
						  !this.areInputsEnabled)
					{
						if (Input.anyKeyDown)
							bPause = !bPause;
						yield return null;
					}
				}
				else
					yield return new WaitForSeconds(simuWinData.fDelayBetweenMoves);
			}
			// With bLoop, RESTART_INTRO carries the delay between loops, and play resumes only
			// once a restart clears m_bIsFinished.
			if (simuWinData.bLoop)
			{
				CallEvent(LevelController.LevelEvent.RESTART_INTRO, simuWinData.fDelayBetweenLoops);
				while (m_bIsFinished)
					yield return null;
			}
		}
		while (simuWinData.bLoop && stats.eResult == GameContext.GameResult.Count);
	}

	/// <summary>
	/// Picks nCount free cells for a bonus and hands them to onBonusFreeCellIdDlg later, not as a
	/// return value. With the solver, it builds a relief map over the listed tactics and prefers
	/// cells marked at one move. Without the solver, the model picks at random after a random 0.1
	/// to 0.25 s delay, or at once in last color mode.
	/// </summary>
	public void ComputeBonusFreeCellId(GridModel model, int nCount, byte nColorIndex,
									   PointsCellManager pointsCellMgr, PowerCellManager powerCellMgr,
									   CellModel.FreeFlags flags = 0,
									   bool bUseSolver = false,
									   System.Action<List<int>> onBonusFreeCellIdDlg = null)
	{
		if (bUseSolver)
		{
			lwEnumFlag<Solver.Tactic> allowedTactics =
				new lwEnumFlag<Solver.Tactic>(Solver.Tactic.FillAll,
											  Solver.Tactic.SplitByReduction,
											  Solver.Tactic.FillInside,
											  Solver.Tactic.DeltaZero2c,
											  Solver.Tactic.DeltaZero34c,
											  Solver.Tactic.ExtendStuck,
											  Solver.Tactic.SplitByClueDone,
											  Solver.Tactic.DeltaOne1c,
											  Solver.Tactic.DeltaOne2c,
											  Solver.Tactic.DeltaOne3c,
											  Solver.Tactic.CrossBetween,
											  Solver.Tactic.ExtendDist,
											  Solver.Tactic.DeltaTwoMore1c,
											  Solver.Tactic.DeltaTwo2c);
			lwSingletonMonoBehaviour<GameSingleton>.instance.StartCoroutine(
				Solver.API.ComputeReliefMapRoutine(
					model, m_nCurrentColor, 1, false, allowedTactics,
					delegate(Solver.ReliefResult reliefResult)
					{
						List<int> availableCells =
							model.cellArray.GetBonusAvailableCells(nColorIndex, pointsCellMgr, powerCellMgr, flags);
						List<int> bonusFreeCellIds = new List<int>();
						if (availableCells.Count > 0)
							bonusFreeCellIds = ComputeBonusFreeCellIdFromReliefResult(availableCells, reliefResult, nCount);
						// A short or failed pick is retried with TestSpecials flags, keeping
						// AllowLocked when the caller set it; any other caller flag is dropped.
						if (bonusFreeCellIds == null || bonusFreeCellIds.Count != nCount)
						{
							bool bIsLocked = (flags & CellModel.FreeFlags.AllowLocked) != 0;
							flags = CellModel.FreeFlags.TestSpecials;
							if (bIsLocked)
								flags |= CellModel.FreeFlags.AllowLocked;
							availableCells =
								model.cellArray.GetBonusAvailableCells(nColorIndex, pointsCellMgr, powerCellMgr, flags);
							bonusFreeCellIds = ComputeBonusFreeCellIdFromReliefResult(availableCells, reliefResult, nCount);
						}
						if (onBonusFreeCellIdDlg != null)
							onBonusFreeCellIdDlg(bonusFreeCellIds);
					}));
		}
		else
		{
			System.Action bonus = delegate()
			{
				List<int> bonusFreeCellIds =
					model.GetBonusRandomFreeCellId(nCount, nColorIndex, pointsCellMgr, powerCellMgr, flags);
				if (onBonusFreeCellIdDlg != null)
					onBonusFreeCellIdDlg(bonusFreeCellIds);
			};
			// In last color mode the callback runs synchronously, inside this call.
			if (bIsInLastColor)
				bonus();
			else
				lwSingletonMonoBehaviour<GameSingleton>.instance.StartCoroutine(
					SelreniaTools.Delay(Random.Range(0.1f, 0.25f), bonus));
		}
	}

	/// <summary>
	/// Returns the input list itself when it holds nCount cells or fewer. Otherwise, cells with a
	/// minimum move count of 1 are preferred: extras are dropped at random, and gaps are filled
	/// with random other cells. For example, 10 available cells, 2 of them at one move, and nCount
	/// 3 give those 2 plus 1 random other.
	/// </summary>
	public static List<int> ComputeBonusFreeCellIdFromReliefResult(List<int> availableCellsList, Solver.ReliefResult reliefResult, int nCount)
	{
		if (availableCellsList.Count <= nCount)
			return availableCellsList;

		List<int> temporaryFreeCell = new List<int>();
		List<int> preferableFreeCell = new List<int>();

		for (int i = 0; i < availableCellsList.Count; ++i)
		{
			if (reliefResult.minimumMoves[availableCellsList[i]] == 1)
				preferableFreeCell.Add(availableCellsList[i]);
			else
				temporaryFreeCell.Add(availableCellsList[i]);
		}

		while (preferableFreeCell.Count > nCount)
		{
			int R = Random.Range(0, preferableFreeCell.Count);
			preferableFreeCell.RemoveAt(R);
		}

		while (preferableFreeCell.Count < nCount)
		{
			int R = Random.Range(0, temporaryFreeCell.Count);
			preferableFreeCell.Add(temporaryFreeCell[R]);
			temporaryFreeCell.RemoveAt(R);
		}
		return preferableFreeCell;
	}

	//FUNCTIONS

	public void SelectColor(byte nColorId, bool bFromInput, bool bUpdateStack,
		bool bFirstColorSelected = false, bool bEndColor = false)
	{
		// Changes that come from input are dropped while inputs are disabled; changes made by code
		// go through regardless.
		if (!bFromInput || this.areInputsEnabled)
		{
			m_nCurrentColor = nColorId;
			ColorChangeData changeData	= new ColorChangeData();
			changeData.nColorId		= nColorId;
			changeData.bFromInput		= bFromInput;
			changeData.bUpdateStack	= bUpdateStack;
			// Computed after m_nCurrentColor is set and sent with COLR. When it holds, last color
			// mode starts right after listeners have seen the event.
			changeData.bLastColor		= this.CanLaunchLastColorMode();
			changeData.bFirstColorSelected = bFirstColorSelected;
			changeData.bEndColor		= bEndColor;

			CallEvent(LevelController.LevelEvent.COLR, changeData);

			if (changeData.bLastColor)
				LaunchLastColorMode();
		}
	}

	/// <summary>
	/// True only when the level allows last color mode, the player has not lost, the mode is not
	/// already on, and the model reports IsInLastColor.
	/// </summary>
	public bool CanLaunchLastColorMode()
	{
		return m_bCanLaunchLastColorMode && !m_bHasLost &&
			   !m_bLastColorMode && m_currentGridModel.IsInLastColor();
	}

	/// <summary>
	/// Ignores a finished color, and any change while a line is being drawn, so the current line
	/// keeps its color.
	/// </summary>
	public void TestAndSelectColor(byte nColorId, bool bFromInput = false)
	{
		if (!m_currentGridModel.cellArray.IsColorFinished(nColorId, false) &&
			m_nTouchMode != TouchMode.DRAWING)
		{
			SelectColor(nColorId, bFromInput, true);
		}
	}

	/// <summary>
	/// Runs the HUD veto hook, then maps the button to a state change and a level event. Each event
	/// that passes the hook ends by restarting the idle help timer.
	/// </summary>
	public void OnHudEvent(HUD.Events evt, object data)
	{
		if (m_testHudBtnDlg != null)
		{
			bool bValid = true;
			m_testHudBtnDlg(ref bValid, evt);
			if (!bValid)
				return;
		}

		switch (evt)
		{
			case HUD.Events.Color:
				if (!m_bIsFinished)
				{
					// A null payload advances to the next color. Otherwise, the payload's color is
					// tested and selected.
					if (data == null)
						this.AdvanceColor();
					else
					{
						ClassicHUD.ColorEventData colorData = (ClassicHUD.ColorEventData)data;
						this.TestAndSelectColor(colorData.color, colorData.userRequest);
					}
				}
			break;
			
			case HUD.Events.Pause:
				if (isPlaying)
				{
					isPlaying = false;
					CallEvent(LevelController.LevelEvent.PAUSE, true);
				}
			break;
			
			case HUD.Events.Continue:
				// Continuing after a loss clears the loss and waiting flags and resumes play. It
				// then rechecks last color mode, which the loss had been blocking.
				m_bIsWaitingForContinue = false;
				m_bHasLost = false;
				this.isPlaying = true;
				this.CallEvent(LevelController.LevelEvent.RESUME, true);
				if (this.CanLaunchLastColorMode())
					this.LaunchLastColorMode();
			break;
			
			case HUD.Events.Resume:
				this.isPlaying = true;
				this.CallEvent(LevelController.LevelEvent.RESUME, true);
			break;
			
			case HUD.Events.Menu:
				CallEvent(LevelController.LevelEvent.MENU, data);
			break;
			
			case HUD.Events.Restart:
				CallEvent(LevelController.LevelEvent.RESTART, data);
				isPlaying = false;
				m_bIsFinished = false;
			break;

			case HUD.Events.GridShowed:
				CallEvent(LevelController.LevelEvent.GRID_SHOWED, data);
			break;

			case HUD.Events.Go:
				this.isPlaying = true;
				m_bIsFinished = false;
				bool bTuto = m_tutoMgr.NeedHudTutoPart(ClassicHUD.HudTutoPart.PowerUps);
				CallEvent(LevelController.LevelEvent.START_INPUTS, bTuto);
			break;
			
			case HUD.Events.AskForContinue:
				// Guarded, so repeated asks raise ASK_FOR_CONTINUE only once until Continue clears
				// the flag.
				if (m_bIsWaitingForContinue == false)
				{
					m_bIsWaitingForContinue = true;
					isPlaying = false;
					CallEvent(LevelController.LevelEvent.ASK_FOR_CONTINUE, data);
				}
			break;

			case HUD.Events.GameOver:
				// Marks the game finished and stops play and the idle routines before reporting
				// GAME_OVER.
				m_bIsFinished = true;
				EndGame();
				CallEvent(LevelController.LevelEvent.GAME_OVER, data);
			break;
			
			case HUD.Events.PowerUpTriggered:
				CallEvent(LevelController.LevelEvent.TRIGGER_POWER, data);
			break;

			case HUD.Events.PowerUpReadyToUse:
				m_currentGridView.SetPowerUpReadyToUse((bool)data);
			break;

			case HUD.Events.NextLevel:
				isPlaying = false;
				CallEvent(LevelController.LevelEvent.NEXT_LEVEL, null);
			break;

			case HUD.Events.CloseTextPopup:
				CallEvent(LevelController.LevelEvent.CLOSE_POPUP, null);
				break;

			case HUD.Events.ConfirmSelection:
				// The payload is cast to bool, so it must be one.
				bool bPlayTuto = (bool)data;
				if (bPlayTuto)
					this.PlayHintInSelection();
				this.ExitSelectionMode();
				break;

			case HUD.Events.CancelSelection:
				// Cancels any open line before the selection shape is hidden.
				this.ReleaseDrawing();
				this.ExitSelectionMode();
				break;

			case HUD.Events.PopupIn:
				this.isPlaying = false;
				this.CallEvent(LevelController.LevelEvent.POPUP_IN, null);
				break;

			case HUD.Events.PopupOut:
				this.isPlaying = true;
				this.CallEvent(LevelController.LevelEvent.POPUP_OUT, null);
				break;

			case HUD.Events.Reveal:
				this.CallEvent(LevelController.LevelEvent.REVEAL, null);
				break;

			case HUD.Events.MoreBombTurns:
				this.CallEvent(LevelController.LevelEvent.MORE_BOMB_TURNS, data);
				break;

			case HUD.Events.MoreTime:
				this.CallEvent(LevelController.LevelEvent.MORE_TIME, data);
				break;
		}

		UpdateLastInputTime();
	}

	/// <summary>
	/// Handles a power-up dragged from the HUD. Start enters drag mode, is refused in last color
	/// mode, and raises TRIGGER_POWER under manual selection. Drag feeds SelectMouseEvent,
	/// cancelling when the pointer is off the grid. End releases on the cell and returns whether
	/// the selection was applied. The data must be a PowerUpDragHandler.DragData.
	/// </summary>
	public bool OnDragEvent(HUD.DragEvents evt, object data)
	{
		PowerUpDragHandler.DragData dragData = (PowerUpDragHandler.DragData)data;
		Vec2i vCellPos = new Vec2i();
		// The cell lookup runs for every drag event, Start included.
		CellModel pCurrentCell = GetCellModelFromPos(dragData.v3Pos, ref vCellPos);
		bool bCancel;

		switch (evt)
		{
			case HUD.DragEvents.Start:
			{
				if (m_bLastColorMode)
					return false;

				this.m_bIsDragging = true;
				if (GameParams.POWER_TRIGGER_TYPE == GameEnums.PowerTriggertype.ManualSelection)
					CallEvent(LevelController.LevelEvent.TRIGGER_POWER, dragData.nPowerIdx);
			}
			break;
			
			case HUD.DragEvents.Drag:
			{
				if (!m_bIsDragging)
					return false;

				bCancel = IsCancelCellPosition(vCellPos, 0);
				this.SelectMouseEvent(pCurrentCell, GameInputs.MouseInputType.On, bCancel);
			}
			break;
			
			case HUD.DragEvents.End:
			{
				if (!m_bIsDragging)
					return false;

				bCancel = IsCancelCellPosition(vCellPos, 0);
				bool bConfirmSelection = ReleaseOnSelection(pCurrentCell, bCancel);
				m_bIsDragging = false;
				return bConfirmSelection;
			}
		}
		return false;
	}

	/// <summary>
	/// Forces a cancelled release. That unselects the current line, commits nothing, returns to
	/// IDLE and clears the origin, over and far cells.
	/// </summary>
	public void ReleaseDrawing()
	{
		this.DrawingMouseEvent(null, GameInputs.MouseInputType.Release, true, Vector3.zero);
	}
	
	/// <summary>
	/// Counts as input, so it is ignored while inputs are disabled; the color stack is not updated.
	/// </summary>
	private void AdvanceColor()
	{
		byte nNextColor = m_currentGridModel.GetNextColor(m_nCurrentColor, 1);
		SelectColor(nNextColor, true, false);
	}

	/// <summary>
	/// Press and release raise TOUCH_ON and TOUCH_OFF even when play is off. A press also stops the
	/// idle timer, and an enabled release restarts it. While disabled, an open drawing is cancelled
	/// on release. Otherwise the event is routed by touch mode, and a HUD drag in progress blocks
	/// grid input.
	/// </summary>
	private void OnMouseEvent(GameInputs.MouseInputType mouseType, Vector3 vPos)
	{
		//pause
		bool bEnabled = this.areInputsEnabled && !m_bHasLost && this.isPlaying;

		switch (mouseType)
		{
			case GameInputs.MouseInputType.Press:
				CallEvent(LevelController.LevelEvent.TOUCH_ON, null);
				StopIdleCoroutine();
				break;
			case GameInputs.MouseInputType.Release:
				if (bEnabled)
					UpdateLastInputTime();
				CallEvent(LevelController.LevelEvent.TOUCH_OFF, null);
				break;
		}

		if (!bEnabled)
		{
			if (m_nTouchMode == TouchMode.DRAWING && mouseType == GameInputs.MouseInputType.Release)
				this.ReleaseDrawing();
			return;
		}

		if (m_currentGridModel == null || m_bIsDragging)
			return;

		Vec2i vCellPos = new Vec2i();
		CellModel pCurrentCell = GetCellModelFromPos(vPos, ref vCellPos);
		bool bCancel;
		
		switch (m_nTouchMode)
		{

			case TouchMode.IDLE:
			{
				IdleMouseEvent(pCurrentCell, mouseType, vPos);
			}
			break;

			case TouchMode.DRAWING:
			{
				// Drawing tolerates leaving the grid by GRID_CANCEL_DISTANCE cells for up to
				// GRID_CANCEL_DELAY seconds before it cancels. Selection, below, cancels on any
				// cell outside the grid.
				bCancel = IsCancelCellPositionWithDelay(vCellPos, GameParams.GRID_CANCEL_DISTANCE, GameParams.GRID_CANCEL_DELAY);
				DrawingMouseEvent(pCurrentCell, mouseType, bCancel, vPos);
			}
			break;
			
			case TouchMode.SELECT:
			{
				bCancel = IsCancelCellPosition(vCellPos, 0);
				SelectMouseEvent(pCurrentCell, mouseType, bCancel);
			}
			break;
		}
	}

	/// <summary>
	/// Handles a pointer that left the grid along the over cell's row or column by clamping the
	/// outside coordinate to the edge, so a fast swipe still reaches the last cell. For example,
	/// with width 8, an over cell at x 5 and the pointer at x 9 on the same row, x becomes 7. With
	/// no over cell, or off that row and column, the coordinates are passed on unclamped.
	/// </summary>
	private CellModel TestCellFastMove(int nX, int nY)
	{
		if (m_OverCell == null)
			return null;

		int nWidth = (int)m_currentGridModel.nGridWidth;
		int nHeight = (int)m_currentGridModel.nGridHeight;
		int nOverCellX = m_currentGridModel.GetCellX(m_OverCell.nId);
		int nOverCellY = m_currentGridModel.GetCellY(m_OverCell.nId);
		
		if (nX == nOverCellX)
		{
			if (nY < 0 && nOverCellY > 0)
				nY = 0;
			if (nY >= nHeight && nOverCellY < nHeight - 1)
				nY = nHeight - 1;
		}
		else if (nY == nOverCellY)
		{
			if (nX < 0 && nOverCellX > 0)
				nX = 0;
			if (nX >= nWidth && nOverCellX < nWidth - 1)
				nX = nWidth - 1;
		}
		return m_currentGridModel.cellArray.GetCellModelCopy(nX, nY);
	}

	// The position is turned into model cell coordinates by the view (m_getCellGridFromPos). They
	// are floored, so a point just left of or above the grid gives -1 and counts as outside. A
	// point outside the grid goes through TestCellFastMove, which clamps a fast move along the over
	// cell's row or column to the edge cell. Like TestCellFastMove it returns a copy of the cell.
	private CellModel GetCellModelFromPos(Vector3 vPos, ref Vec2i vCellPos)
	{
		Vector2 vCellGrid = m_getCellGridFromPos(vPos);
		vCellPos = new Vec2i(Mathf.FloorToInt(vCellGrid.x), Mathf.FloorToInt(vCellGrid.y));
		if (IsCancelCellPosition(vCellPos, 0))
			return TestCellFastMove(vCellPos.x, vCellPos.y);

		return m_currentGridModel.cellArray.GetCellModelCopy(vCellPos.x, vCellPos.y);
	}
	
	/// <summary>
	/// A press reports TOUCH_CELL. A press or move on a free cell, or on any cell in power
	/// selection, starts the interaction. In last color mode the single cell is drawn at once; in
	/// power selection the mode becomes SELECT. Otherwise the cell becomes the origin, its one-cell
	/// line is highlighted, drawing begins, and the counter is reset and hidden.
	/// </summary>
	private void IdleMouseEvent(CellModel cell, GameInputs.MouseInputType mouseType, Vector3 vPos)
	{
		bool	bTouch			= mouseType == GameInputs.MouseInputType.Press;
		bool	bTouchAndMove	= mouseType == GameInputs.MouseInputType.On;

		if (bTouch && cell != null)
		{
			CallEvent(LevelController.LevelEvent.TOUCH_CELL, cell);
		}

		// No-grey play lets locked cells count as free.
		CellModel.FreeFlags nFlags = CellModel.FreeFlags.TestSpecials;
		if (m_bHasOptionNoGrey)
			nFlags |= CellModel.FreeFlags.AllowLocked;

		//Start drawing/selecting
		if (bTouchAndMove || bTouch)
		{
			if (cell != null)
			{
				if (cell.IsCellFree(m_nCurrentColor, nFlags) || m_bIsInPowerSelectionMode)
				{
					if (m_bLastColorMode)
					{
						m_OriginCell = m_OverCell = m_farCell = cell;
						CommitDraw(false);
					}
					else if (m_bIsInPowerSelectionMode)
					{
						m_OverCell = m_OriginCell;
						ChangeTouchMode(TouchMode.SELECT);
					}
					else
					{
						SelectStartDrawnCell(cell);
						m_OverCell = m_OriginCell;
						m_farCell = m_OriginCell;
						// With no previous cell, nothing is unselected. Because the origin is also
						// the far cell, GetCellLine returns the origin alone.
						SelectCells(m_OriginCell, null, cell, m_farCell);
						ChangeTouchMode(TouchMode.DRAWING);

						//HUD COUNTER
						m_counterData.bEnable = false;
						m_counterData.nValue = -1;
						m_counterData.vPos = vPos;
						m_counterData.nColorId = m_nCurrentColor;
						CallEvent(LevelController.LevelEvent.COUNTER_CHANGE, m_counterData);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// While drawing, a cancel position unselects the current line and forgets the over cell, and a
	/// release commits or cancels. A move to a new cell updates the far cell and reselects the
	/// line. The counter then shows the length of the color run the line would make, visible only
	/// above one cell; a line with no free cells shows -1.
	/// </summary>
	private void DrawingMouseEvent(CellModel cell, GameInputs.MouseInputType mouseType, bool bCancel, Vector3 vPos)
	{
		//HUD COUNTER
		m_counterData.vPos = vPos;
		m_counterData.nColorId = m_nCurrentColor;
		m_counterData.nValue = 0;
		
		if (bCancel)
		{
			m_counterData.nValue = -1;
			// Selecting from the origin to a null new cell only unselects the previous line.
			SelectCells(m_OriginCell, m_OverCell, cell, m_farCell);
			m_OverCell = cell;
		}

		if (mouseType == GameInputs.MouseInputType.Release)
			CommitDraw(bCancel);
		else
		{
			if (!bCancel && cell != m_OverCell && (cell == null || m_OverCell == null || cell.nId != m_OverCell.nId))
			{
				if (m_OriginCell == null)
					SelectStartDrawnCell(cell);
				
				if (cell != null && m_OriginCell != null)
				{
					// The far cell tracks the largest distance reached. It matters only when the
					// pointer comes back to the origin: GetCellLine then selects the origin only
					// if the drag never left it.
					if (m_farCell == null ||
						SqrDistCells(m_OriginCell, m_farCell) < SqrDistCells(m_OriginCell, cell))
					{
						m_farCell = cell;
					}

					bool bCellInGrid = SelectCells(m_OriginCell, m_OverCell, cell, m_farCell);
					if (bCellInGrid)
					{
						int nCountLine = ComputeLineCount(m_OriginCell, cell);
						m_counterData.nValue = nCountLine;
						m_counterData.bEnable = nCountLine > 1;
					}
					else
					{
						m_counterData.bEnable = true;
						m_counterData.nValue = -1;
					}
					m_OverCell = cell;
				}
			}

			CallEvent(LevelController.LevelEvent.COUNTER_CHANGE, m_counterData);
		}
	}

	/// <summary>
	/// Hides the counter and returns to IDLE before drawing, then draws the current line unless it
	/// is cancelled. Smart messages are allowed only once the first tutorial steps are done and the
	/// context allows them. Afterwards, SLCT_FIRST_CELL with id -1 clears the origin highlight and
	/// the three line cells are reset. Returns whether the draw succeeded.
	/// </summary>
	private bool CommitDraw(bool bCancel)
	{
		GameSingleton singleton = lwSingletonMonoBehaviour<GameSingleton>.instance;

		//HUD COUNTER
		m_counterData.bEnable = false;
		this.CallEvent(LevelController.LevelEvent.COUNTER_CHANGE, m_counterData);
		
		this.ChangeTouchMode(TouchMode.IDLE);

		bool bRet = !bCancel && TryToDraw(null, true, true, (m_tutoMgr.bFirstStepsDone && singleton.context.bAllowSmartMessage));

		SelectFirstCellData selectData = new SelectFirstCellData();
		selectData.nCellId = -1;
		selectData.bCancel = bCancel;
		this.CallEvent(LevelController.LevelEvent.SLCT_FIRST_CELL, selectData);
		m_farCell = null;
		m_OverCell = null;
		m_OriginCell = null;
		return bRet;
	}
	
	/// <summary>
	/// Selection targets single cells. A cancel clears the highlight once, a release tries to
	/// confirm, and a move to another cell highlights it. With no origin set, the line lists stay
	/// null, and only the over cell id and its color state are sent.
	/// </summary>
	private void SelectMouseEvent(CellModel cell, GameInputs.MouseInputType mouseType, bool bCancel)
	{
		if (bCancel)
		{
			//HUD COUNTER
			m_counterData.nValue = -1;

			if (m_OverCell != null)
			{
				SelectCells(null, null, null, null);
				m_OverCell = null;
			}
		}
		
		if (mouseType == GameInputs.MouseInputType.Release)
			this.ReleaseOnSelection(cell, bCancel);
		else if (!bCancel && cell != m_OverCell && (cell == null || m_OverCell == null || cell.nId != m_OverCell.nId))
		{
			SelectCells(m_OriginCell, m_OverCell, cell, m_farCell);
			m_OverCell = cell;
		}
	}
	
	/// <summary>
	/// Confirms only on a cell that is free with special states tested and locked cells not
	/// allowed. Any other release just clears the highlight and stays in SELECT.
	/// </summary>
	private bool ReleaseOnSelection(CellModel cell, bool bCancel)
	{
		bool bConfirmSelection = false;
		if (cell != null && cell.IsCellFree(m_nCurrentColor, CellModel.FreeFlags.TestSpecials))
		{
			m_OriginCell = m_OverCell = m_farCell = cell;
			bConfirmSelection = CommitSelection(bCancel);
		}
		else
		{
			SelectCells(null, null, null, null);
		}

		return bConfirmSelection;
	}

	/// <summary>
	/// Applies a power to the one selected cell by force-drawing it as a one-cell line, without
	/// smart messages. It then leaves power selection and reports the cell id, or -1 when nothing
	/// was applied.
	/// </summary>
	private bool CommitSelection(bool bCancel)
	{
		//HUD COUNTER
		m_counterData.bEnable = false;
		CallEvent(LevelController.LevelEvent.COUNTER_CHANGE, m_counterData);
		ChangeTouchMode(TouchMode.IDLE);
		
		// A cancel returns here, still in power selection and with the cell references set.
		if (bCancel)
			return false;

		bool bApply;
		if (m_OverCell != null)
		{
			List<int> drawFakeLine = new List<int>();
			drawFakeLine.Add(m_OverCell.nId);
			bApply = this.TryToDraw(drawFakeLine, true, true, false, true);
		}
		else
			bApply = false;

		this.SetPowerSelectionMode(false);

		// m_OverCell is read before it is cleared below.
		CallEvent(LevelController.LevelEvent.SELECT_POWER_CELL,
				  bApply ? m_OverCell.nId : -1);
		m_farCell = null;
		m_OverCell = null;
		m_OriginCell = null;

		return bApply;
	}
	
	/// <summary>
	/// Counter value for the drag. It builds the current line, which also updates m_previousShape,
	/// and counts the current-color run through the origin along that axis, including drawn and
	/// line cells. For example, on a row with origin x 2, a drawn cell at x 1 and the line covering
	/// x 2 to 4, the count is 1 + 1 left + 2 right = 4.
	/// </summary>
	public int ComputeLineCount(CellModel originCell, CellModel newCell)
	{
		List<int> selectCells = originCell != null && newCell != null ?
			GetCellLine(originCell.nId, newCell.nId, -1, ref m_previousShape) : null;

		int nX = m_currentGridModel.GetCellX(originCell.nId);
		int nY = m_currentGridModel.GetCellY(originCell.nId);
		int nLastX = m_previousShape == DrawingShape.Col ?
			nX : m_currentGridModel.GetCellX(newCell.nId);
		int nLastY = m_previousShape == DrawingShape.Col ?
			m_currentGridModel.GetCellY(newCell.nId) : nY;

		return this.ComputeDrawCount(nX, nY, nLastX, nLastY, m_nCurrentColor, selectCells);
	}

	/// <summary>
	/// Draws one cell in its own color, with no score, player credit or sound. It does nothing in
	/// last color mode, after the game is finished, or on a drawn cell. bRefuseDraw marks the cell
	/// refused in DRAW, but the after-draw checks still run on it. Finally, it locks the color if
	/// it is unfinished and rechecks last color mode.
	/// </summary>
	public void RevealCell(CellModel cell, bool bIsAnError = false, bool bRefuseDraw = false)
	{
		if (m_bLastColorMode || m_bIsFinished)
			return;

		if (cell.isDrawn)
			return;

		DrawnData drawnData	= new DrawnData();
		drawnData.SetDrawnList(new List<int>() { cell.nId }, new List<bool>() { bRefuseDraw });
		drawnData.nColorId = cell.colorIndex;
		drawnData.bUpdateHelpDisplay = false;
		drawnData.bUpdateScore = false;
		drawnData.bUpdateStats = true;
		drawnData.bUpdateColorCount = true;
		drawnData.bPlayerMove = false;
		drawnData.bPlayerAction = false;
		drawnData.bPlaySound = false;
		drawnData.bHasError = false;
		drawnData.bForceDraw = false;
		drawnData.fDelayBetweenCells = GameParams.DELAY_BETWEEN_DRAWING_TILES;
		CallEvent(LevelController.LevelEvent.DRAW, drawnData);
		int[] nNumCells = new int[] { cell.nId };
		if (!CheckAfterDraw(nNumCells, drawnData.nColorId, 1,
			GameParams.DELAY_BETWEEN_DRAWING_TILES, bIsAnError))
			LockGridColor(cell.colorIndex, 1, GameParams.DELAY_BETWEEN_DRAWING_TILES);
		
		if (this.CanLaunchLastColorMode())
			LaunchLastColorMode();
	}

	/// <summary>
	/// For example, disable, disable, enable leaves the count at 1, so inputs stay off; an extra
	/// enable at 0 stays at 0.
	/// </summary>
	public void EnableInputs(bool bEnable)
	{
		m_nDisableInputCount += bEnable ? -1 : 1;
		m_nDisableInputCount = Mathf.Max(0, m_nDisableInputCount);
	}

	public void EnablePowerUpInput(bool bEnable)
	{
		m_nPUpDisableInputCount += bEnable ? -1 : 1;
		m_nPUpDisableInputCount = Mathf.Max(0, m_nPUpDisableInputCount);
	}

	/// <summary>
	/// Sends one SLCT event describing the highlight change from the old line (origin to
	/// previousCell) to the new one (origin to newCell). Cells in both lines are removed from both
	/// lists, so they do not animate out and back in. nCurrentLine and the return value come from
	/// the new line before that trimming. Returns whether the new line has any cell.
	/// </summary>
	private bool SelectCells(CellModel originCell, CellModel previousCell, CellModel newCell, CellModel farCell = null)
	{
		int nFarCellId = farCell != null ? farCell.nId : -1;
		List<int> unSelectCells = originCell != null && previousCell != null ?
			GetCellLine(originCell.nId, previousCell.nId, nFarCellId, ref m_previousShape) : null;
		List<int> selectCells = originCell != null && newCell != null ?
			GetCellLine(originCell.nId, newCell.nId, nFarCellId, ref m_previousShape) : null;
		int[]	nCurrentLine = new int[] {-1, -1};
		if (selectCells != null && selectCells.Count > 0)
		{
			nCurrentLine[0] = selectCells[0];
			nCurrentLine[1] = selectCells[selectCells.Count - 1];
		}
		bool bCellInGrid = (selectCells != null && selectCells.Count > 0);

		//Clean both list to prevent useless anim
		if (unSelectCells != null && selectCells != null)
		{
			int nCount = unSelectCells.Count;
			
			for (int i = nCount - 1; i >= 0; --i)
			{
				int nCell = unSelectCells[i];
				if (selectCells.Contains(nCell))
				{
					selectCells.Remove(nCell);
					unSelectCells.Remove(nCell);
				}
			}
		}

		CellSelectionData cellSelectionData = new CellSelectionData();
		cellSelectionData.selectList	= selectCells;
		cellSelectionData.unselectList	= unSelectCells;
		cellSelectionData.nOverCell	= newCell != null ? newCell.nId : -1;
		cellSelectionData.nCurrentLine	= nCurrentLine;
		cellSelectionData.nColorIdx	= m_nCurrentColor;
		cellSelectionData.m_eColorState	= CellSelectionView.GetColorStateFromCell(newCell, m_nCurrentColor);
		
		CallEvent(LevelController.LevelEvent.SLCT, cellSelectionData);
		return (bCellInGrid);
	}
	
	/// <summary>
	/// Squared distance in cells, used only for comparisons, so no root is taken; (1,1) to (4,5)
	/// gives 9 + 16 = 25.
	/// </summary>
	private int SqrDistCells(CellModel cell1, CellModel cell2)
	{
		int nCell1X	= m_currentGridModel.GetCellX(cell1.nId);
		int nCell1Y	= m_currentGridModel.GetCellY(cell1.nId);
		int nCell2X	= m_currentGridModel.GetCellX(cell2.nId);
		int nCell2Y	= m_currentGridModel.GetCellY(cell2.nId);
		int nDistX	= nCell2X - nCell1X;
		int nDistY	= nCell2Y - nCell1Y;
		return (nDistX * nDistX + nDistY * nDistY);
	}

	/// <summary>
	/// Sends the shape definition before its position, then enters SELECT directly rather than
	/// through ChangeTouchMode.
	/// </summary>
	private void SwitchInSelectionMode()
	{
		this.UpdateInitShapeEvent();
		this.UpdateSelectionShapeEvent();
		m_nTouchMode = TouchMode.SELECT;
	}

	private void PlayHintInSelection()
	{
	}

	private void ExitSelectionMode()
	{
		this.UpdateSelectionShapeEvent(false);
		m_nTouchMode = TouchMode.IDLE;
	}

	private void UpdateSelectionShapeEvent(bool bEnable = true)
	{
		SelectShapeData selectData	= new SelectShapeData();
		selectData.vCenter = m_selectionShapeController.GetShapeCenter(m_currentGridModel);
		selectData.xArrowMask = m_selectionShapeController.ComputeArrowMask(m_currentGridModel);
		selectData.bEnable = bEnable;
		CallEvent(LevelController.LevelEvent.SELECTION_SHAPE, selectData);
	}

	private void UpdateInitShapeEvent()
	{
		SelectShapeInitData selectData	= new SelectShapeInitData();
		selectData.shape = m_selectionShapeController.GetCurrentShape();
		selectData.vSize = m_selectionShapeController.GetShapeSize();
		selectData.nShapeId = m_selectionShapeController.nShapeId;
		CallEvent(LevelController.LevelEvent.SELECTION_SHAPE_INIT, selectData);
	}

	/// <summary>
	/// Sets the origin and reports it; a null cell is reported as id -1.
	/// </summary>
	private void SelectStartDrawnCell(CellModel cell)
	{
		m_OriginCell	= cell;
		SelectFirstCellData selectData	= new SelectFirstCellData();
		selectData.nCellId	= cell != null ? cell.nId : -1;
		selectData.bCancel	= false;
		CallEvent(LevelController.LevelEvent.SLCT_FIRST_CELL, selectData);
	}

	/// <summary>
	/// Returns whether the mode actually changed.
	/// </summary>
	private bool ChangeTouchMode(TouchMode touchMode)
	{
		if (m_nTouchMode != touchMode)
		{
			m_nTouchMode = touchMode;
			return true;
		}
		return false;
	}

	//IMPORTANT : While drawing/selecting, we still need to know where the drag is
	private bool IsCancelCellPosition(Vec2i vCellPos, int nCancelDistance)
	{
		// With a distance of 0 this is a plain outside-the-grid test. With distance d, up to d
		// cells past any side still count as inside; for example, width 8 with d 1 keeps x from -1
		// to 8 and cancels x 9.
		return (vCellPos.x < - nCancelDistance || vCellPos.x >= m_currentGridModel.nGridWidth + nCancelDistance ||
				vCellPos.y < - nCancelDistance || vCellPos.y >= m_currentGridModel.nGridHeight + nCancelDistance);
	}

	//IMPORTANT : While drawing/selecting, we still need to know where the drag is
	private bool IsCancelCellPositionWithDelay(Vec2i vCellPos, int nCancelDistance, float fDelay)
	{
		bool bCancel = this.IsCancelCellPosition(vCellPos, nCancelDistance);
		if (bCancel)
		{
			if (m_fOutsideGridStartTime == 0.0f)
				m_fOutsideGridStartTime = Time.time;
			else
			{
				float fDuration = Time.time - m_fOutsideGridStartTime;
				if (fDuration > fDelay)
					return true;
			}
		}
		else
			m_fOutsideGridStartTime = 0.0f;

		return false;
	}

	/// <summary>
	/// Test delegates run first with the grid info. Through ref, they may cancel the event or
	/// replace its id and data, and the level callback gets whatever they leave.
	/// </summary>
	private void CallEvent(LevelController.LevelEvent nEvent, object data)
	{
		bool valid	= true;
		if (m_testLevelEventDlg != null)
		{
			TutoManager.GridInfo gridInfo = m_tutoMgr.GetGridInfo();
			m_testLevelEventDlg(ref valid, ref nEvent, gridInfo, ref data);
		}
		if (valid && m_cbkEvent != null)
			m_cbkEvent(nEvent, data);
	}

	////// DRAWING FUNCTIONS //////
	private List<int> GetCellLine(int nCell1Id, int nCell2Id, int nFarCellId, ref DrawingShape DrawPrior)
	{
		if (nCell1Id == -1 || nCell2Id == -1)
			return null;

		List<int> cellList = new List<int>();
		// Equal ends give the cell alone only when it is also the far cell, so a drag that went
		// out and returned to the origin selects nothing.
		if (nCell1Id == nCell2Id)
		{
			if (nFarCellId == nCell1Id)
				cellList.Add(nCell1Id);
			return (cellList);
		}
		
		int nX1 = m_currentGridModel.GetCellX(nCell1Id);
		int nX2 = m_currentGridModel.GetCellX(nCell2Id);
		int nY1 = m_currentGridModel.GetCellY(nCell1Id);
		int nY2 = m_currentGridModel.GetCellY(nCell2Id);
		int nDistX = Mathf.Abs(nX1 - nX2);
		int nDistY = Mathf.Abs(nY1 - nY2);
		bool bCancel = false;
		if (nDistX > nDistY)
		{
			DrawPrior = DrawingShape.Row;
			bCancel = (nDistY > GameParams.GRID_CANCEL_DISTANCE);
		}
		else if (nDistX < nDistY)
		{
			DrawPrior = DrawingShape.Col;
			bCancel = (nDistX > GameParams.GRID_CANCEL_DISTANCE);
		}
		else
			bCancel = (nDistX > GameParams.GRID_CANCEL_DISTANCE) ;

		if (!bCancel)
		{
			cellList = this.ComputeCellList(nX1, nY1, nX2, nY2, DrawPrior);
		}

		return cellList;
	}

	/// <summary>
	/// Walks the span on the origin's row or column, keeping free cells ordered from the origin
	/// outward; Cell is treated as a row. When the end lies before the start, each cell is inserted
	/// at the front, so a row from x 5 to x 2 yields 5, 4, 3, 2 before filtering.
	/// </summary>
	private List<int> ComputeCellList(int nX1, int nY1, int nX2, int nY2, DrawingShape DrawPrior)
	{
		int nMin = -1;
		int nMax = -1;
		bool bInv = false;
		bool bRow = !(DrawPrior == DrawingShape.Col);
		switch (DrawPrior)
		{
			case DrawingShape.Cell:
			case DrawingShape.Row:
				nMin = Mathf.Min(nX1, nX2);
				nMax = Mathf.Max(nX1, nX2);
				bInv = nX1 > nX2;
				break;
			case DrawingShape.Col:
				nMin = Mathf.Min(nY1, nY2);
				nMax = Mathf.Max(nY1, nY2);
				bInv = nY1 > nY2;
				break;
		}

		CellArrayModel cellArray = m_currentGridModel.cellArray;
		List<int> selectCells = new List<int>();
		for (int i = nMin; i <= nMax; i++)
		{
			int nCellIdx = cellArray.GetCellIndex(bRow ? i : nX1, bRow ? nY1 : i);
			CellModel pCell = m_currentGridModel.cellArray.GetCellModel(nCellIdx);
			CellModel.FreeFlags nFlags = CellModel.FreeFlags.TestSpecials;
			if (m_bHasOptionNoGrey)
				nFlags |= CellModel.FreeFlags.AllowLocked;
			if (pCell.IsCellFree(m_nCurrentColor, nFlags))
			{
				if (bInv)
					selectCells.Insert(0, nCellIdx);
				else
					selectCells.Add(nCellIdx);
			}
		}
		return selectCells;
	}

	/// <summary>
	/// Sets the current color directly, with no COLR event, then draws the tutorial's cells without
	/// score, stats or smart messages.
	/// </summary>
	public bool TryToDraw(TutoGridStep.TutoDrawnTry tutoDrawnTryData)
	{
		this.m_nCurrentColor = (byte)tutoDrawnTryData.m_nColorId;
		
		return this.TryToDraw(tutoDrawnTryData.GetCellList((int)m_currentGridModel.nGridWidth),
							  false, false, false);
	}

	/// <summary>
	/// Draws a line in the current color and returns true when a cell was taken and no error cell
	/// remains. With no line given, it uses the drag line. Cells are tested in order until the
	/// first error, and later cells are only unselected. Accepted cells raise DRAW and the clue
	/// checks. An error the after-draw check did not clear is classified with the solver and raised
	/// as ERROR. The color is then locked unless it is finished.
	/// </summary>
	public bool TryToDraw(List<int> drawLine = null, bool bUpdateScore = true, bool bUpdateStats = true,
						  bool bAllowSmartMessages = true, bool bForceDraw = false)
	{
		if (drawLine == null)
			drawLine = m_OriginCell != null && m_OverCell != null ?
				GetCellLine(m_OriginCell.nId, m_OverCell.nId, m_farCell.nId, ref m_previousShape) : null;

		List<DrawnCellData> drawnList = new List<DrawnCellData>();
		List<int> unselectCells			= new List<int>();

		bool bHasChangedColorBefore	= m_currentGridModel.cellArray.IsColorFinished(m_nCurrentColor, false);
		// A finished color with auto change on refuses the draw without any event, unless the draw
		// is forced.
		if (bHasChangedColorBefore && m_bChangeColorAuto && !bForceDraw)
		{
			return false;
		}
		int nErrorCellId			= -1;
		// 255 means "no color to lock". It becomes the current color when the after-draw check
		// does not report the color finished.
		byte pGridColorId	= 255;

		CellSelectionData cellSelectionData	= new CellSelectionData();
		cellSelectionData.selectList			= null;
		cellSelectionData.unselectList			= null;
		cellSelectionData.nOverCell			= -1;
		cellSelectionData.nColorIdx			= m_nCurrentColor;
		cellSelectionData.m_eColorState		= CellSelectionView.ColorState.Normal;

		int nValidCellCount			= 0;

		if (drawLine != null)
		{
			for (int i = 0; i < drawLine.Count; i ++)
			{
				int nCellId			= drawLine[i];

				if (nErrorCellId == -1)
				{
					// Forced draws skip the per-cell test, so every cell counts as Good.
					CellDrawnResult result	= bForceDraw ? CellDrawnResult.Good : TryDrawCell(nCellId);

					switch(result)
					{
						case CellDrawnResult.Error:
							nErrorCellId	= nCellId;
						break;

						case CellDrawnResult.Good:
							// Busy cells are added as refused unless the draw is forced, yet they
							// are still counted in nValidCellCount.
							drawnList.Add(new DrawnCellData(nCellId, !bForceDraw && IsCellBusy(nCellId)));
							if (nErrorCellId < 0)
								++nValidCellCount;
							break;
						case CellDrawnResult.Refuse:
							drawnList.Add(new DrawnCellData(nCellId, true));
							break;
					}
				}
				else
				{
					unselectCells.Add(nCellId);
				}
			}
			bool	bAfterCheckEval	= false;
			if (drawnList.Count > 0)
			{
				DrawnData drawnData			= new DrawnData();
				drawnData.drawnList			= drawnList;
				drawnData.nColorId			= m_nCurrentColor;
				drawnData.bUpdateHelpDisplay = (nErrorCellId < 0);
				// Color counts are left alone while a HUD drag is in progress.
				drawnData.bUpdateColorCount	= !this.m_bIsDragging;
				drawnData.bUpdateScore		= bUpdateScore;
				drawnData.bUpdateStats		= bUpdateStats;
				drawnData.bPlayerMove		= !m_bIsInPowerSelectionMode;
				drawnData.bPlayerAction		= true;
				drawnData.bPlaySound		= true;
				drawnData.bHasError			= (nErrorCellId != -1);
				drawnData.bForceDraw		= bForceDraw;
				drawnData.fDelayBetweenCells = GameParams.DELAY_BETWEEN_DRAWING_TILES;

				List<int> listCell = drawnData.GetDrawnIdList(false);
				if (listCell.Count > 0)
				{
					// The smart message solver runs only for a draw with no error, outside last
					// color mode, once the first tutorial steps are done.
					if (drawnData.bUpdateHelpDisplay && !drawnData.bHasError &&
						!bIsInLastColor && m_tutoMgr.bFirstStepsDone &&
						lwSingletonMonoBehaviour<GameSingleton>.instance.context.bAllowSmartMessage)
					{
						lwSingletonMonoBehaviour<GameSingleton>.instance.StartCoroutine(
							Solver.API.FindStepResolutionRoutine(m_currentGridModel,
														 listCell.ToArray(),
														 nCurrentColor,
														 false,
														 ShowSmartMessage));
					}

					this.CallEvent(LevelController.LevelEvent.DRAW, drawnData);
					int[] nNumList		= listCell.ToArray();

					// bAfterCheckEval is true when the color became finished.
					bAfterCheckEval	= this.CheckAfterDraw(	nNumList, 
															m_nCurrentColor,
															nValidCellCount,
															GameParams.DELAY_BETWEEN_DRAWING_TILES,
															(nErrorCellId != -1));
				}

				// When play is off at this point, for example after a win ended the game, the
				// error cell is only unselected. No ERROR or lock follows, and true is returned.
				if (!this.isPlaying)
				{
					if (nErrorCellId >= 0)
					{
						unselectCells.Add(nErrorCellId);
						cellSelectionData.unselectList	= unselectCells;

						CallEvent(LevelController.LevelEvent.SLCT, cellSelectionData);
					}
					return true;
				}
			}
			// A finished color swallows the error cell: it is unselected and not reported.
			if (bAfterCheckEval && nErrorCellId != -1)
			{
				unselectCells.Add(nErrorCellId);
				nErrorCellId = -1;
			}

			if (!bAfterCheckEval)
				pGridColorId = m_nCurrentColor;

			if (unselectCells.Count > 0)
				cellSelectionData.unselectList	= unselectCells;
			
			if (nErrorCellId != -1)		// => nErrorCellId was NOT drawn, so we should try solver code w/ this one.
			{
				Solver.MoveResult moveData = Solver.API.TrySolveNextStep(
					m_currentGridModel, Solver.TacticPoolList.Normal,
					m_nCurrentColor, false, Solver.Option.IgnoreBombPreference,
					Solver.Option.IgnoreOtherColors);
				// Whether the solver still finds a move is passed to GetErrorType to classify the
				// error.
				bool bValidError		= (moveData.status == Solver.MoveResult.Status.Success);

				ErrorData errorData						= new ErrorData();
				errorData.nCellId						= nErrorCellId;
				errorData.nColorId						= m_nCurrentColor;
				errorData.bValidError 					= true;
				errorData.bIsInPowerSelection			= m_bIsInPowerSelectionMode;
				errorData.nDrawTryCount					= drawLine.Count;
				// A one-cell attempt is reported with the Cell shape; longer attempts use the
				// orientation of the last line.
				errorData.drawingShape					= (drawLine.Count == 1) ?
															DrawingShape.Cell :
															m_previousShape;

				errorData.errorType						= ErrorDataTools.GetErrorType(m_currentGridModel, m_checkedErrorTypeArray, bValidError, errorData, drawLine,
																					  out errorData.errorTypeData);
				errorData.nCellsBeforeError				= nValidCellCount;

				CallEvent(LevelController.LevelEvent.ERROR, errorData);
			}
		}

		CallEvent(LevelController.LevelEvent.SLCT, cellSelectionData);

		if (pGridColorId != 255)
			LockGridColor(pGridColorId, nValidCellCount, GameParams.DELAY_BETWEEN_DRAWING_TILES);

		return drawnList.Count > 0 && nErrorCellId == -1;
	}

	private void ShowSmartMessage(Solver.MoveResult moveResult)
	{
		CallEvent(LevelController.LevelEvent.FEEDBACK, moveResult);
	}

	/// <summary>
	/// Order matters. A pattern refuses first. A locked cell in no-grey play with no error for this
	/// color is an Error. A dead or already drawn cell is Nothing. A cell of the current color is
	/// Good. Any other cell is an Error.
	/// </summary>
	private CellDrawnResult TryDrawCell(int nCellId)
	{
		CellModel cell	= m_currentGridModel.cellArray.GetCellModel(nCellId);

		//Refuse any drawn that is superimposed with anything else
		if (cell.HasPattern())
			return CellDrawnResult.Refuse;

		if (cell.IsLocked(m_nCurrentColor) && m_bHasOptionNoGrey && !cell.HasError(m_nCurrentColor))
			return CellDrawnResult.Error;
		
		if (cell.IsCellDead(m_nCurrentColor) || cell.IsColorDrawn(m_nCurrentColor))
			return CellDrawnResult.Nothing;

		if (cell.colorIndex == m_nCurrentColor)
			return CellDrawnResult.Good;
		
		return CellDrawnResult.Error;
	}

	/// <summary>
	/// Collects the distinct rows and columns the cells touch and passes them on with the last cell
	/// id, so nNumCells must hold at least one id. For example, cells (2,3), (3,3), (4,3) give rows
	/// [3] and columns [2,3,4].
	/// </summary>
	private bool CheckAfterDraw(int[] nNumCells, byte nColorId, int nValidCellCount,
		float fDelayBetweenCells, bool bIsAnError = false)
	{
		List<int> nNumRowsList	= new List<int>();
		List<int> nNumColsList	= new List<int>();
		int nCount				= nNumCells.Length;
		for (int i = 0; i < nCount; ++i)
		{
			int nNumCell		= nNumCells[i];
			int nX				= m_currentGridModel.GetCellX(nNumCell);
			int nY				= m_currentGridModel.GetCellY(nNumCell);

			if (!nNumRowsList.Contains(nY))
				nNumRowsList.Add(nY);

			if (!nNumColsList.Contains(nX))
				nNumColsList.Add(nX);
		}

		int nLastCell = nNumCells[nCount - 1];
		bool bEndColor = this.CheckAfterDraw(nNumRowsList.ToArray(), nNumColsList.ToArray(), nLastCell,
			nColorId, nValidCellCount, fDelayBetweenCells, bIsAnError);
		nNumRowsList = null;
		nNumColsList = null;
		return bEndColor;
	}

	/// <summary>
	/// Runs the clue checks on touched rows, then columns, for the given color, or for every color
	/// when nColorId is byte.MaxValue. A finished grid with the Pattern brick flag raises
	/// WIN_PATTERN instead of a win. A finished color raises COLR_END, with auto change suppressed
	/// on an error or a win. A win raises WELL_DONE_MODE outside last color mode, then WIN, and
	/// ends the game. Returns whether the color is finished.
	/// </summary>
	private bool CheckAfterDraw(int[] nNumRows, int[] nNumCols, int nLastCell, byte nColorId, int nValidCellCount,
		float fDelayBetweenCells, bool bIsAnError = false)
	{
		int nColorCount;
		int nColorBase;

		CellArrayModel cellArray	= m_currentGridModel.cellArray;
		bool bEndColor				= false;

		//Color end
		if (nColorId != byte.MaxValue)
		{
			nColorCount		= 1;
			nColorBase		= nColorId;
		}
		else
		{
			nColorCount		= m_currentGridModel.nColorCount;
			nColorBase		= 0;
		}
		CheckCluesAfterDraw(true, nNumRows, nColorBase, nColorCount, !m_bEndClueIndividually, nValidCellCount,
			fDelayBetweenCells, bIsAnError);
		CheckCluesAfterDraw(false, nNumCols, nColorBase, nColorCount, !m_bEndClueIndividually, nValidCellCount,
			fDelayBetweenCells, bIsAnError);

		bool	bWon				= m_currentGridModel.IsFinished();
		if (bWon)
		{
			if (m_currentGridModel.brickFlag.HasFlag(GameEnums.CellSpecialState.Pattern))
			{
				this.CallEvent(LevelController.LevelEvent.WIN_PATTERN, null);
				bWon		= false;
			}
		}
		if (cellArray.IsColorFinished(nColorId, false))
		{
			bool bAutoChangeColor		= m_bChangeColorAuto || (this.CanLaunchLastColorMode());

			ColorEndData colorEndData		= new ColorEndData();
			colorEndData.nColorId		= nColorId;
			colorEndData.nCell			= nLastCell;
			colorEndData.bAutoChangeColor	= !bIsAnError && bAutoChangeColor && !bWon;
			colorEndData.cellArrayModel	= cellArray;

			this.CallEvent(LevelController.LevelEvent.COLR_END, colorEndData);
			bEndColor					= true;
		}

		if (bWon)
		{
			if (!m_bLastColorMode)
				CallEvent(LevelController.LevelEvent.WELL_DONE_MODE, null);

			m_bIsFinished = true;
			CallEvent(LevelController.LevelEvent.WIN, null);
			EndGame();
		}

		if (!m_bIsFinished && nColorId == byte.MaxValue)
		{
			// With all colors checked and no win, the current color is reselected, carrying
			// whether it ended.
			SelectColor(m_nCurrentColor, false, true, false, bEndColor);
		}
		return bEndColor;
	}

	/// <summary>
	/// For each touched line and each tested color, raises CLUE_END when the line is complete for
	/// that color, or, when bTestSeqComplete is false, when some of its clues are finished. A
	/// complete line sends a mask of 0. After the colors, ROWS or COLS is raised for a line that is
	/// finished as a whole.
	/// </summary>
	private void CheckCluesAfterDraw(bool bRow, int[] nNumLine, int nColorStart, int nColorEnd, bool bTestSeqComplete,
		int nValidCellCount, float fDelayBetweenCells, bool bIsAnError)
	{
		CellArrayModel cellArray	= m_currentGridModel.cellArray;

		int nCount					= nNumLine.Length;
		if (nCount > 0)
		{
			for (int l = 0; l < nCount; ++l)
			{
				int nNumLine0		= nNumLine[l];
				// nColorEnd is a count, so colors nColorStart to nColorStart + nColorEnd - 1 are
				// tested.
				for (int c = 0; c < nColorEnd; ++c)
				{
					byte nColor			= (byte)(nColorStart + c);
					byte nColorTest		= 0;
					bool bSeqComp		= bRow ? cellArray.IsRowFinished(nNumLine0, nColor) :
												 cellArray.IsColFinished(nNumLine0, nColor);
					if (!bTestSeqComplete)
						nColorTest		= cellArray.GetCluesFinish(bRow, nNumLine0, nColor);

					if (nColorTest != 0 || bSeqComp)
					{
						EndHintData event0				= new EndHintData();
						event0.bIsRow					= bRow;
						event0.nColorId = nColor;
						event0.nSeqId					= nNumLine0;
						event0.bIsCurrentColor			= (nColor == m_nCurrentColor);
						event0.nClueMask				= bSeqComp ? (byte)0 : nColorTest;
						event0.nClueCount				= m_currentGridModel.clues.GetClueCount(nColor, bRow, nNumLine0);
						event0.nValidCellCount			= nValidCellCount;
						event0.fDelayBetweenCells		= fDelayBetweenCells;
						event0.bIsAnError				= bIsAnError;

						this.CallEvent(LevelController.LevelEvent.CLUE_END, event0);
					}
				}

				if (bRow)
				{
					if (cellArray.IsRowFinished(nNumLine0))
						this.CallEvent(LevelController.LevelEvent.ROWS, nNumLine0);
				}
				else
				{
					if (cellArray.IsColFinished(nNumLine0))
						this.CallEvent(LevelController.LevelEvent.COLS, nNumLine0);
				}
			}
		}
	}

	/// <summary>
	/// Asks the cell array to lock cells for the color, and raises LOCK only when it returned any.
	/// The valid cell count and delay travel with the event so listeners can pace it.
	/// </summary>
	public void LockGridColor(byte nColor, int nValidCellCount, float fDelayBetweenCells)
	{
		List<int> lockList	= new List<int>();
		m_currentGridModel.cellArray.LockGridColor(nColor, ref lockList, false);
		if (lockList.Count > 0)
		{
			LockData event0			= new LockData();
			event0.lockList			= lockList;
			event0.nColorId			= nColor;
			event0.nValidCellCount	= nValidCellCount;
			event0.fDelayBetweenCells = fDelayBetweenCells;

			this.CallEvent(LevelController.LevelEvent.LOCK, event0);
		}
	}

	/// <summary>
	/// Forwards a caller-chosen event and cell id through CallEvent, so the test delegates still
	/// see it.
	/// </summary>
	public void SpawnBonusOnCell(LevelController.LevelEvent eEvent, int nCellId)
	{
		this.CallEvent(eEvent, nCellId);
	}

	public void DrawnOnBonusCell(LevelController.LevelEvent eEvent, int nCellId)
	{
		this.CallEvent(eEvent, nCellId);
	}
	
	public void OnLastTurnBonusCell(LevelController.LevelEvent eEvent, int nCellId)
	{
		this.CallEvent(eEvent, nCellId);
	}

	public void UnblockTutoLevelEvent(LevelController.LevelEvent eEvent, object data)
	{
		this.CallEvent(eEvent, data);
	}

	public void LaunchFirstPower()
	{
		CallEvent(LevelController.LevelEvent.LAUNCH_FIRST_POWER, null);
	}

	public void SetFinalScoreResult(GameContext.GameResult eResult)
	{
		CallEvent(LevelController.LevelEvent.SCORE_RESULT, eResult);
	}

	public void DebugLastColorMode()
	{
		LaunchLastColorMode();
	}

	////// END DRAWING FUNCTIONS //////
	private void EndGame()
	{
		// Stops play and both idle coroutines; called on a win and on game over.
		this.isPlaying = false;
		if (m_idleRoutine != null)
		{
			lwSingletonMonoBehaviour<GameSingleton>.instance.StopCoroutine(m_idleRoutine);
			m_idleRoutine = null;
		}
		if (m_idleAnimRoutine != null)
		{
			lwSingletonMonoBehaviour<GameSingleton>.instance.StopCoroutine(m_idleAnimRoutine);
			m_idleAnimRoutine = null;
		}
	}

	////// GRID TOLERANCE FUNCTIONS //////
	private void AdjustCellWithGridTolerance(ref Vector2 vCell, float fLeft, float fTop, float fRight, float fBottom)
	{
		// Snaps a point just outside the grid onto the edge cell when it is within that side's
		// tolerance. Tolerances are given in view order and rotated by the view's turning angle;
		// with an angle of 1, fLeft takes the value given as fBottom. Right and bottom snap to
		// 0.01 below the size, so flooring gives the last cell.
		float fGridWidth	= m_currentGridModel.nGridWidth;
		float fGridHeight	= m_currentGridModel.nGridHeight;
		m_fGridToleranceArray[0] = fLeft;
		m_fGridToleranceArray[1] = fTop;
		m_fGridToleranceArray[2] = fRight;
		m_fGridToleranceArray[3] = fBottom;
		int nRA = -(int)m_currentGridView.turningAngle;
		fLeft = m_fGridToleranceArray[(4 + nRA) % 4];
		fTop = m_fGridToleranceArray[(5 + nRA) % 4];
		fRight = m_fGridToleranceArray[(6 + nRA) % 4];
		fBottom = m_fGridToleranceArray[(7 + nRA) % 4];

		if (vCell.x < 0.0f && vCell.x >= -fLeft)
			vCell.x		= 0.0f;
		if (vCell.x >= fGridWidth && vCell.x <= fGridWidth + fRight)
			vCell.x		= fGridWidth - 0.01f;
		if (vCell.y < 0.0f && vCell.y >= -fTop)
			vCell.y		= 0.0f;
		if (vCell.y >= fGridHeight && vCell.y <= fGridHeight + fBottom)
			vCell.y		= fGridHeight - 0.01f;
	}

	private bool ComputeCellWithMissClickTolerance(ref Vector2 vCell,
												   float fTolerance, byte nColor)
	{
		// Floors the point to its cell and returns false when that cell is undrawn in nColor.
		// Otherwise it tries the neighbours across the nearer vertical and horizontal edges within
		// fTolerance and moves to whichever is a good choice, the closer edge winning when both
		// are. For example, (3.9, 2.5) with tolerance 0.2 tries x 4 at distance 0.1. Returns true
		// only when it moved.
		bool	bValid	= false;
		int		nX		= (int)Mathf.Floor(vCell.x);
		int		nY		= (int)Mathf.Floor(vCell.y);
		float	fXDist	= -1.0f;
		float	fYDist	= -1.0f;
		int		nCellX	= ComputeNextCell(true,  vCell.x, fTolerance, ref fXDist);
		int		nCellY	= ComputeNextCell(false, vCell.y, fTolerance, ref fYDist);

		vCell.x = nX;
		vCell.y = nY;

		if (IsCellGoodChoice(nX, nY, nColor))
			return false;

		int		nFlags	= 0;

		if (nCellX != -1)
			if (IsCellGoodChoice(nCellX, nY, nColor))
				nFlags |= 1;
		
		if (nCellY != -1)
			if (IsCellGoodChoice(nX, nCellY, nColor))
				nFlags |= 2;

		switch (nFlags)
		{
			case 1:
				vCell.x = nCellX;
				bValid = true;
				break;
			case 2:
				vCell.y = nCellY;
				bValid = true;
				break;
			case 3:
				if (fXDist < fYDist)
					vCell.x = nCellX;
				else
					vCell.y = nCellY;
				bValid = true;
				break;
		}
		
		return (bValid);
	}

	/// <summary>
	/// A good choice is a cell in bounds, not drawn, and of the asked color.
	/// </summary>
	private bool IsCellGoodChoice(int nX, int nY, byte nColor)
	{
		if (m_currentGridModel.cellArray.IsOutOfBounds(nX, nY))
			return false;
		
		CellModel cell	= m_currentGridModel.cellArray.GetCellModel(nX, nY);

		return (!cell.isDrawn && cell.colorIndex == nColor);
	}

	/// <summary>
	/// Returns the neighbouring index across the nearer cell edge when the fraction is within
	/// fRatio of that edge, with the distance in fDist; otherwise returns -1 and leaves fDist
	/// untouched. For example, 5.1 with ratio 0.25 gives 4 and 0.1, and 5.5 gives -1. At index 0 no
	/// lower neighbour is offered.
	/// </summary>
	public int ComputeNextCell(bool bX, float fPos, float fRatio, ref float fDist)
	{
		int nPos		= (int)Mathf.Floor(fPos);
		int	nGrid		= (int)(bX ? m_currentGridModel.nGridWidth : m_currentGridModel.nGridHeight);
		float fFrac		= fPos - nPos;
		
		if (fFrac < fRatio && nPos > 0)
		{
			fDist	= fFrac;
			return (nPos - 1);
		}
		if (fFrac > 1.0f - fRatio && nPos < nGrid)
		{
			fDist	= 1.0f - fFrac;
			return (nPos + 1);
		}
		
		return -1;
	}

	////// END GRID TOLERANCE FUNCTIONS //////

	public void UpdateLastInputTime()
	{
		// Restarts the idle help timer. Its length is the help idle time plus a saved delta,
		// clamped to the help display range, and the clamped offset is written back to the save;
		// for example, idle 10, delta 3 and range 5 to 12 give 12 and store 2. Without help data
		// the length is 0, and the timer starts only while playing.
		GameSingleton singleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
		this.StopIdleCoroutine();
		float fDuration = 0.0f;
		if (m_helpData != null)
		{
			fDuration = m_helpData.m_fIdleTime;
			fDuration += singleton.save.m_fHelpDisplayDelta;
			fDuration = Mathf.Clamp(fDuration, GameParams.HELP_DISPLAY.fMinTime, GameParams.HELP_DISPLAY.fMaxTime);
			singleton.save.m_fHelpDisplayDelta = fDuration - m_helpData.m_fIdleTime;
		}
		if (this.isPlaying)
			m_idleRoutine = singleton.StartCoroutine(IdleCoroutine(fDuration));
	}

	private int ComputeDrawCount(int nX, int nY, int nLastX, int nLastY, byte nColor, List<int> selectCells)
	{
		// Counts the run through (nX, nY) along the line's axis: 1 for the origin, plus the
		// unbroken cells on each side that are drawn in nColor or in selectCells. Ends at the same
		// cell count 1; an end of -1 counts 0.
		int	nCount = 0;
		if (nLastX != -1 && nLastY != -1)
		{
			if (nX == nLastX && nLastY != nY)
			{
				++nCount;
				for (int Y = nY - 1; Y >= 0 && Y < m_currentGridModel.nGridHeight &&
					IsColorDrawnOrSelected(nX, Y, nColor, selectCells); --Y)
					++ nCount;
				for (int Y = nY + 1; Y >= 0 && Y < m_currentGridModel.nGridHeight &&
					IsColorDrawnOrSelected(nX, Y, nColor, selectCells); ++Y)
					++ nCount;
			}
			else if (nX != nLastX && nLastY == nY)
			{
				++nCount;
				for (int X = nX - 1; X >= 0 && X < m_currentGridModel.nGridWidth &&
					IsColorDrawnOrSelected(X, nY, nColor, selectCells); --X)
					++ nCount;
				for (int X = nX + 1; X >= 0 && X < m_currentGridModel.nGridWidth &&
					IsColorDrawnOrSelected(X, nY, nColor, selectCells); ++X)
					++ nCount;
			}
			else
				++nCount;
		}
		return nCount;
	}

	/// <summary>
	/// True when the cell at the position is drawn in the color or belongs to the line being
	/// selected.
	/// </summary>
	private bool IsColorDrawnOrSelected(int nX, int nY, byte nColor, List<int> selectCells)
	{
		CellModel cell = m_currentGridModel.cellArray.GetCellDataAtPos(nX, nY);
		return ((cell != null && cell.IsColorDrawn(nColor)) || selectCells.Contains(cell.nId));
	}

	private void StopIdleCoroutine()
	{
		// Only the timer routine is stopped here; m_idleAnimRoutine is left for EndGame.
		GameSingleton singleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
		if (m_idleRoutine != null)
		{
			singleton.StopCoroutine(m_idleRoutine);
			m_idleRoutine = null;
		}
	}

	/// <summary>
	/// Help is asked at fDuration seconds, and the timer restarts itself after the longer of
	/// fDuration and the long idle time. For example, duration 8 with long idle 20 asks at 8 and
	/// restarts at 20, and duration 30 asks and restarts at 30. A duration of 0 asks nothing and
	/// restarts after the long idle time.
	/// </summary>
	private IEnumerator IdleCoroutine(float fDuration)
	{
		float fHighlightButtonTime	= GameParams.LONG_IDLE_TIME_DURATION;
		bool bHelpFirst				= true;
		float fTime0				= Mathf.Min(fDuration, fHighlightButtonTime);
		float fTime1				= Mathf.Abs(fDuration - fHighlightButtonTime);

		if (fHighlightButtonTime < fDuration)
		{
			bHelpFirst = false;
		}

		if (fTime0 != 0)
		{
			yield return new WaitForSeconds(fTime0);
			if (bHelpFirst)
			{
				AskHelp();
			}
		}

		yield return new WaitForSeconds(fTime1);

		if (!bHelpFirst)
		{
			AskHelp();
		}

		UpdateLastInputTime();
	}

	private void CheckErrorHelp()
	{
		if (m_helpData != null)
		{
			GameSingleton singleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
			// Asks for help two seconds after every m_nErrorCount-th error; with a count of 3,
			// that is errors 3, 6 and 9.
			if (singleton.stats.nErrorCount % m_helpData.m_nErrorCount == 0)
				singleton.StartCoroutine(AskHelpWithDelay(2.0f)); //wait a little after nice sound
		}
	}

	private IEnumerator AskHelpWithDelay(float fDuration)
	{
		// A zero delay asks nothing.
		if (fDuration != 0)
		{
			yield return new WaitForSeconds(fDuration);
			AskHelp();
		}
	}

	/// <summary>
	/// Runs the solver for the current color, limited to the help data's tactics; OnGetHelp raises
	/// ASK_HELP with the result.
	/// </summary>
	private void AskHelp()
	{
		if (m_helpData != null)
		{
			Solver.Tactic[] allowedTactics = m_helpData.GetAllowedTacticsArray();
			lwEnumFlag<Solver.Tactic> tactics = new lwEnumFlag<Solver.Tactic>(allowedTactics);
			lwSingletonMonoBehaviour<GameSingleton>.instance.StartCoroutine(
				Solver.API.TrySolveNextStepRoutine(m_currentGridModel, Solver.TacticPoolList.Normal,
					m_nCurrentColor, false, tactics, OnGetHelp));
		}
	}

	private void OnGetHelp(Solver.MoveResult moveResult)
	{
		CallEvent(LevelController.LevelEvent.ASK_HELP, moveResult);
	}

	//random mode is activate if only on color remain in the grid
	private void LaunchLastColorMode()
	{
		// Stopping play here makes SimulateWin hold its steps and OnMouseEvent ignore input, and
		// busy flags stop being written.
		m_bLastColorMode = true;
		this.isPlaying = false;
		CallEvent(LevelController.LevelEvent.LAST_COLOR_MODE, null);
	}

	/// <summary>
	/// Splits cells into small groups. It repeatedly takes the cell with the most direct neighbours
	/// still in the list, groups it with them, and removes that group, so the given list ends
	/// empty. Ties go to the earlier cell. For example, cells 0, 1, 2 on a row of width 8 give
	/// [1,0,2].
	/// </summary>
	public List<List<int>> ComputeUndrawCellsPool(List<int> undrawnCells)
	{
		List<List<int>> undrawnCellsPool = new List<List<int>>();
		while (undrawnCells.Count > 0)
		{
			int nBestValue = -1;
			int nBestId = -1;

			for (int i = 0; i < undrawnCells.Count; ++i)
			{
				int count = ComputeUndrawnCellNeighbourg(undrawnCells[i], undrawnCells,
					(int)m_currentGridModel.nGridWidth).Count;
				if (count > nBestValue)
				{
					nBestValue = count;
					nBestId = undrawnCells[i];
				}
			}

			//BuildPool :
			List<int> pool = ComputeUndrawnCellNeighbourg(nBestId, undrawnCells, (int)m_currentGridModel.nGridWidth);
			pool.Insert(0, nBestId);

			for (int i = 0; i < pool.Count; ++i)
				undrawnCells.Remove(pool[i]);

			undrawnCellsPool.Add(pool);
		}

		return undrawnCellsPool;
	}

	/// <summary>
	/// Returns the previous, next, previous-row and next-row neighbours that are in the list, in
	/// that order. x and y come from the id with nWidth as the row length, so left and right never
	/// wrap across rows.
	/// </summary>
	private List<int> ComputeUndrawnCellNeighbourg(int nId, List<int> undrawnCells, int nWidth)
	{
		List<int> neighbourg = new List<int>();

		int x = nId % nWidth;
		int y = nId / nWidth;

		if (x > 0 && undrawnCells.Contains(nId - 1))
		{
			neighbourg.Add(nId - 1);
		}

		if (x < nWidth - 1 && undrawnCells.Contains(nId + 1))
		{
			neighbourg.Add(nId + 1);
		}

		if (y > 0 && undrawnCells.Contains(nId - nWidth))
		{
			neighbourg.Add(nId - nWidth);
		}

		if (undrawnCells.Contains(nId + nWidth))
		{
			neighbourg.Add(nId + nWidth);
		}

		return neighbourg;
	}

	/// <summary>
	/// Line orientation. Cell marks single-cell errors and is treated like Row in ComputeCellList.
	/// </summary>
	public enum DrawingShape
	{
		Row,
		Col,
		Cell,
		Count,
	}

	/// <summary>
	/// Payload of CLUE_END. nClueMask is 0 when the whole line is complete for the color; otherwise
	/// it is the finished clue mask.
	/// </summary>
	public struct EndHintData
	{
		public bool bIsRow;
		public int nSeqId;
		public byte nColorId;
		public byte nClueMask;
		public int nClueCount;
		public bool bIsCurrentColor;
		public bool bIsAnError;
		public int nValidCellCount;
		public float fDelayBetweenCells;
	}

	/// <summary>
	/// Payload of SLCT_FIRST_CELL; an id of -1 clears the origin highlight.
	/// </summary>
	public struct SelectFirstCellData
	{
		public int nCellId;
		public bool bCancel;
	}

	public struct LockData
	{
		public List<int> lockList;
		public byte nColorId;
		public int nValidCellCount;
		public float fDelayBetweenCells;
	}

	/// <summary>
	/// Payload of COLR. bLastColor says last color mode starts right after the event.
	/// </summary>
	public struct ColorChangeData
	{
		public byte nColorId;
		public bool bFromInput;
		public bool bUpdateStack;
		public bool bFirstColorSelected;
		public bool bLastColor;
		public bool bEndColor;
	}

	public struct ColorEndData
	{
		public byte nColorId;
		public int nCell;
		public bool bAutoChangeColor;
		public CellArrayModel cellArrayModel;
	}

	/// <summary>
	/// Payload of ERROR. nCellsBeforeError counts the cells accepted before the error cell, busy
	/// ones included.
	/// </summary>
	public struct ErrorData
	{
		public int nCellId;
		public byte nColorId;
		public bool bValidError;
		public bool bIsInPowerSelection;
		public int nDrawTryCount;
		public DrawingShape drawingShape;
		public GameEnums.ErrorType errorType;
		public object errorTypeData;
		public int nCellsBeforeError;
	}

	/// <summary>
	/// Payload of SLCT. The lists may be null, and nCurrentLine holds the new line's first and last
	/// ids, or -1, -1.
	/// </summary>
	public struct CellSelectionData
	{
		public List<int> selectList;
		public List<int> unselectList;
		public int nOverCell;
		public int[] nCurrentLine;
		public byte nColorIdx;
		public CellSelectionView.ColorState m_eColorState;
	}

	public struct SelectShapeInitData
	{
		public int					nShapeId;
		public Vector2				vSize;
		public List<Vector2>		shape;
	}

	public struct SelectShapeData
	{
		public bool		bEnable;
		public Vector2	vCenter;
		public int		xArrowMask;
	}

	/// <summary>
	/// Payload of COUNTER_CHANGE. nValue is -1 for a cancelled or empty line, and bViewPortPos is
	/// set true in the constructor.
	/// </summary>
	public struct CounterData
	{
		public Vector3	vPos;
		public bool		bEnable;
		public bool		bViewPortPos;
		public int		nValue;
		public byte		nColorId;
	}

	public struct DrawEffectData
	{
		public bool		bEnable;
		public Vector2	vPos;
		public byte		nColorId;
	}
}

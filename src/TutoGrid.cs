/*
 * Holds one tutorial read from XML. Header attributes come first, then the GRID_TUTO children
 * become steps, entry and exit conditions, hidden HUD parts, loops and forced data. At runtime
 * each level event goes to TutoTestLevelEvent, which moves m_nCurrentStep through m_tutoSteps: it
 * starts, blocks and ends steps, and hands loop rewinds and breaks to TutoGridLoop. Steps report
 * through OnTutoGridStepEvent, which forwards to the delegate given at construction. ReadTutoGrid
 * must run before the runtime queries; Restart returns everything to step 0.
 */
using System.Collections.Generic;

public class TutoGrid
{
	//-----------------------------------------------
	#region CONSTANTES
	private const int DEFAULT_ERRORHELP_COUNT = 2;
	#endregion

	//-----------------------------------------------
	#region STRUCT
	public struct ErrorHelp
	{
		public GameEnums.ErrorType m_type;
		public int m_nErrorCount;

		/// <summary>
		/// Parses one "Type:Count" entry. For "X:3" the count is 3. For "X" alone, or any text that
		/// does not split into exactly two parts such as "X:3:4", the count falls back to
		/// DEFAULT_ERRORHELP_COUNT (2). The type always comes from the first part, with
		/// ErrorType.Count as the fallback passed to ParseEnumSafe. A non-numeric count makes
		/// int.Parse throw.
		/// </summary>
		public ErrorHelp(string s)
		{
			string[] array = s.Split(':');
			if (array.Length == 2)
				m_nErrorCount = int.Parse(array[1]);
			else
				m_nErrorCount = DEFAULT_ERRORHELP_COUNT;

			m_type = lwParseTools.ParseEnumSafe<GameEnums.ErrorType>(array[0], GameEnums.ErrorType.Count);
		}
	}

	// -------------------------------------------
	public class NewFeatureData
	{
		public string m_sPrefabName;
		public int m_nTrackingStep;
		public string m_sTrackingName;
		public bool m_bUseHelpButton;
		public float m_fPlayDelay;

		/// <summary>
		/// Reads everything from the current element's attributes; absent ones give an empty
		/// string, 0 or false. The prefab name comes from the attribute Param.
		/// </summary>
		public NewFeatureData(lwXmlReader xr)
		{
			m_sPrefabName = xr.GetAttribute("Param", string.Empty);
			m_nTrackingStep = xr.GetAttributeInt("TrackingStep", 0);
			m_sTrackingName = xr.GetAttribute("TrackingName", string.Empty);
			m_bUseHelpButton = xr.GetAttributeBool("UseHelpButton", false);
			m_fPlayDelay = xr.GetAttributeFloat("PlayDelay", 0);
		}
	}

	// -------------------------------------------
	// -------------------------------------------
	public class ErrorHelpArray
	{
		public ErrorHelp[] m_array;

		/// <summary>
		/// Splits a comma-separated list into one ErrorHelp per item, in input order; for example,
		/// "A:3,B" gives A with count 3 and B with count 2.
		/// </summary>
		public ErrorHelpArray(string sParam)
		{
			string[] array = sParam.Split(',');
			m_array = new ErrorHelp[array.Length];

			for (int nIt = 0; nIt < array.Length; ++nIt)
			{
				m_array[nIt] = new ErrorHelp(array[nIt]);
			}
		}

		/// <summary>
		/// Allocates a new array on every call, holding only the types in the same order as
		/// m_array.
		/// </summary>
		public GameEnums.ErrorType[] GetErrorTypeArray()
		{
			GameEnums.ErrorType[] outArray = new GameEnums.ErrorType[m_array.Length];

			for (int nIt = 0; nIt < m_array.Length; ++nIt)
			{
				outArray[nIt] = m_array[nIt].m_type;
			}

			return outArray;
		}
	}

	// -------------------------------------------
	public class ForcedBonusCellData
	{
		public int m_nCellId;
		public LevelGoals.BonusStruct m_bonusData;

		/// <summary>
		/// A missing nCellId gives -1, a missing eBonusType gives Points, and a missing
		/// nRarityBonus gives 0.
		/// </summary>
		public ForcedBonusCellData(lwXmlReader xr)
		{
			m_nCellId = xr.GetAttributeInt("nCellId", -1);

			m_bonusData = new LevelGoals.BonusStruct();
			m_bonusData.m_eBonusPoints = xr.GetAttributeEnum<GameEnums.BonusType>("eBonusType", GameEnums.BonusType.Points);
			m_bonusData.m_nRarityBonus = xr.GetAttributeInt("nRarityBonus", 0);
		}
	}

	// -------------------------------------------
	public struct GridData
	{
		/// <summary>
		/// HasLevelName tests this, and a QUIT event ends the current step only when it is set.
		/// </summary>
		public string sName;
		public int rotationAngle;
		/// <summary>
		/// Comes from ReadVector2 and is 8 by 8 when the attribute is absent.
		/// </summary>
		public Vec2i vSize;
	}
	#endregion

	//-----------------------------------------------
	#region PROPERTIES
	public string sId { get { return m_sId; } }
	public string sLevelName{ get { return m_gridData.sName; } }
	public int rotationAngle { get { return m_gridData.rotationAngle; } }
	public Vec2i vSize { get { return m_gridData.vSize; } }
	public bool repeat { get { return m_bIsRepeat; } }
	public GameEnums.UsedClues usedClues { get { return m_usedClues; } }
	public string sTutoSpecificTxt { get { return m_sTutoSpecificTxt; } }
	public TutoHelpData tutoHelpData { get { return m_tutoHelpData; } }
	/// <summary>
	/// Builds a fresh array on each read, or null when no ERROR element was parsed.
	/// </summary>
	public GameEnums.ErrorType[] CheckedError { get { return m_CheckedError != null ? m_CheckedError.GetErrorTypeArray() : null; } }
	public List<TutoConditionData> entryConditions { get { return m_entryConditions; } }
	public List<TutoConditionData> exitConditions { get { return m_exitConditions; } }
	public int nCurrentStep { get { return m_nCurrentStep; } }
	public int nForcedPowerCellId { get { return m_nForcedPowerCellId; } }
	public float fForcedPowerFill { get { return m_fForcedPowerFill; } }
	public ForcedBonusCellData forcedBonusCellData { get { return m_forcedBonusCellData; } }
	public int nExcluPrio { get { return m_nExcluPrio; } }
	public int nScoreGoal { get { return m_nScoreGoal; } }
	public NewFeatureData newFeatureData { get { return m_newFeatureData; } }
	public string sTutorialAnimation { get { return m_sTutorialAnimation; } }
	#endregion

	//-----------------------------------------------
	#region FUNCTIONS
	// ----------------------------------------------
	public TutoGrid(TutoManager.EventDelegate dlg)
	{
		// ReadTutoGrid passes several of these values back as fallbacks (UseClueHelp,
		// UseGreyedCell, NoBonus and others), so they are the effective values for absent XML
		// attributes. m_tutoLoops stays null until a LOOP element appears; the loop helpers treat
		// null as no loops.
		m_cbkEvent = dlg;
		m_tutoSteps = new List<TutoGridStep>();
		m_entryConditions = new List<TutoConditionData>();
		m_exitConditions = new List<TutoConditionData>();
		m_hideHudPart = new List<ClassicHUD.HudTutoPart>();
		m_sIncompatibleTutorialsList = new List<string>();
		m_tutoLoops = null;

		m_nCurrentStep = 0;

		m_nExcluPrio = -1;
		m_nScoreGoal = -1;

		m_sTutoSpecificTxt = string.Empty;
		m_bIsErrorAllowed = true;
		m_bIsRepeat = false;
		m_bUseStarTimer = true;
		m_bUseClueHelp = false;
		m_bIsPowerUpFree = false;
		m_bGreyedCell = true;
		m_bForceGreyedCell = false;
		m_usedClues = GameEnums.UsedClues.All;
		m_bEndClueIndividually = false;
		m_bChangeColorAuto = true;
		m_bForceLastColor = false;
		m_bNoLastColor = false;
		m_bNoBonus = false;
		m_bBonusCycleReduced = false;
	}


	/// <summary>
	/// The current step is cancelled rather than ended. Every step is restarted, and any step
	/// flagged startNoGrey clears the forced greyed-cell flag. Loops are reset against the step
	/// list, and both condition lists go back to not done. m_bHasRestarted then makes steps with
	/// bSkipOnRestart end as soon as they start or run in TutoTestLevelEvent.
	/// </summary>
	public void Restart()
	{
		// on arrete l'étape courante si nécessaire, en particulier ne pas effacer les clues. Risque de crash.
		TutoGridStep currentStep = GetCurrentStep();
		if (currentStep != null)
			currentStep.Cancel();
		m_nCurrentStep = 0;
		for (int i = 0; i < m_tutoSteps.Count; ++i)
		{
			if (m_tutoSteps[i].startNoGrey)
				m_bForceGreyedCell = false;
			m_tutoSteps[i].Restart();
		}

		if (m_tutoLoops != null)
		{
			for (int i = 0; i < m_tutoLoops.Count; ++i)
			{
				if (m_tutoLoops[i] != null)
					m_tutoLoops[i].Restart(m_tutoSteps);
			}
		}

		// The ANIMATION value is only set while parsing, so after a restart sTutorialAnimation
		// stays empty unless ReadTutoGrid runs again.
		m_sTutorialAnimation = string.Empty;

		ResetEntryConditions();
		ResetExitConditions();

		m_bHasRestarted = true;
	}

	// ----------------------------------------------
	public void Destroy()
	{
		// Each step is destroyed first, then both condition lists are handed by reference to
		// TutoConditionData.DestroyArray.
		if (m_tutoSteps != null)
		{
			for (int i = 0; i < m_tutoSteps.Count; ++i)
			{
				m_tutoSteps[i].Destroy();
			}
		}

		TutoConditionData.DestroyArray(ref m_entryConditions);
		TutoConditionData.DestroyArray(ref m_exitConditions);
	}

	// ----------------------------------------------
	public void ReadTutoGrid(ref lwXmlReader xr)
	{
		// m_gridData is replaced here, but the step, condition, HUD and incompatibility lists are
		// appended to and not cleared, so a second call adds to them.
		m_gridData = new GridData();

		m_sId = xr.GetAttribute("Id");
		m_bOverrideMenu = xr.GetAttributeBool("OverrideMenu", false);
		m_nExcluPrio = xr.GetAttributeInt("ExcluPrio", m_nExcluPrio);
		m_nScoreGoal = xr.GetAttributeInt("ScoreGoal", m_nScoreGoal);

		m_gridData.sName = xr.GetAttribute("LevelName");
		m_gridData.rotationAngle = xr.GetAttributeInt("RotationAngle", 0);
		m_bIsErrorAllowed = xr.GetAttributeBool("ErrorAllowed", true);
		m_bIsRepeat = xr.GetAttributeBool("Repeat", false);
		m_gridData.vSize = ReadVector2(xr, "vSize");

		m_sTutoSpecificTxt = xr.GetAttribute("TutoSpecificTxt", string.Empty);
		m_bUseStarTimer = xr.GetAttributeBool("useStarTimer", true);

		m_bUseClueHelp = xr.GetAttributeBool("UseClueHelp", m_bUseClueHelp);
		m_bGreyedCell = xr.GetAttributeBool("UseGreyedCell", m_bGreyedCell);
		m_bForceGreyedCell = xr.GetAttributeBool("ForceGreyedCell", m_bForceGreyedCell);
		m_bEndClueIndividually = xr.GetAttributeBool("EndClueIndividually", m_bEndClueIndividually);
		m_bChangeColorAuto = xr.GetAttributeBool("ChangeColorAuto", m_bChangeColorAuto);
		m_bForceLastColor = xr.GetAttributeBool("ForceLastColor", m_bForceLastColor);
		m_bNoLastColor = xr.GetAttributeBool("NoLastColor", m_bNoLastColor);
		m_bNoBonus = xr.GetAttributeBool("NoBonus", m_bNoBonus);
		m_bBonusCycleReduced = xr.GetAttributeBool("BonusCycleReduced", m_bBonusCycleReduced);

		m_usedClues = xr.GetAttributeEnum<GameEnums.UsedClues>("UsedClues", GameEnums.UsedClues.All);
		m_bIsPowerUpFree = xr.GetAttributeBool("IsPowerUpFree", m_bIsPowerUpFree);

		// Each child of GRID_TUTO is handed to ParseGridTuto; names it does not match are ignored.
		xr.ParseElement("GRID_TUTO", ParseGridTuto);

		// Needs the complete step list, so it runs only after every child has been parsed.
		CheckTransitionStepInfos();
	}

	public Vec2i ReadVector2(lwXmlReader reader, string sAttr)
	{
		// An absent attribute gives "8,8". A part that fails to parse becomes 0, so "5,a" gives
		// (5,0). Text without a comma has no second part and throws on sCoords[1].
		string sCoord = reader.GetAttribute(sAttr, "8,8");

		string[] sCoords = sCoord.Split(',');
		int x;
		int.TryParse(sCoords[0], out x);
		int y;
		int.TryParse(sCoords[1], out y);
		return (new Vec2i(x, y));
	}

	// ----------------------------------------------
	public bool CanStart(TutoManager mng, GameSave gameSave, ShuffleManager shuffle, LevelModel level)
	{
		// Pour savoir si une condition n'est pas déjà validé.
		// (par exemple, si elle à déjà été validé dans le levelEvent =)
		bool canStart = true;
		// A condition that passes once is latched as done, so later calls skip it and a condition
		// met earlier still counts. All pending conditions are tested with no early exit, so every
		// one that passes now is latched. With no entry conditions the result is true.
		for (int i = 0; i < m_entryConditions.Count; ++i)
		{
			if (!m_entryConditions[i].m_bDone)
			{
				if (!m_entryConditions[i].IsTutoGridConditionDone(mng, gameSave, shuffle, level))
					canStart = false;
				else
					m_entryConditions[i].m_bDone = true;
			}
		}

		return canStart;
	}

	// ------------------------------------------
	public void ResetEntryConditions()
	{
		for (int i = 0; i < m_entryConditions.Count; ++i)
		{
			m_entryConditions[i].m_bDone = false;
		}
	}

	public void ForceEntryConditions()
	{
		// Latches every entry condition, so the next CanStart returns true without testing any of
		// them.
		for (int i = 0; i < m_entryConditions.Count; ++i)
		{
			m_entryConditions[i].m_bDone = true;
		}
	}

	// ------------------------------------------
	public void ResetExitConditions()
	{
		for (int i = 0; i < m_exitConditions.Count; ++i)
		{
			m_exitConditions[i].m_bDone = false;
		}
	}

	// ----------------------------------------------
	public bool CanEnd(TutoManager mng)
	{
		// Nothing is latched here, unlike CanStart: every exit condition must pass in this same
		// call, tested with only the manager. With no exit conditions the result is false, so such
		// a tutorial never ends through this method.
		bool bConditionRespected = false;

		if (m_exitConditions != null && m_exitConditions.Count > 0)
		{
			bConditionRespected = true;

			for (int i = 0; i < m_exitConditions.Count; ++i)
			{
				if (!m_exitConditions[i].IsTutoGridConditionDone(mng, null, null, null))
				{
					bConditionRespected = false;
					break;
				}
			}
		}
		return (bConditionRespected);
	}

	// ----------------------------------------------
	public void ForceEnd()
	{
		// Ends only the running step; m_nCurrentStep does not move.
		TutoGridStep currentStep = GetCurrentStep();
		if (currentStep != null)
			currentStep.End();
	}

	// ----------------------------------------------
	public bool CheckTutoGridEndLevel(TutoManager.EndLevelTutoCheck check, object data)
	{
		// Uses the same all-or-nothing rule as CanEnd, but each condition is checked against the
		// end-of-level check and its data; the result is false with no exit conditions.
		bool bConditionRespected = false;

		if (m_exitConditions != null && m_exitConditions.Count > 0)
		{
			bConditionRespected = true;

			for (int i = 0; i < m_exitConditions.Count; ++i)
			{
				if (!m_exitConditions[i].IsTutoGridEndLevelConditionDone(check, data))
				{
					bConditionRespected = false;
					break;
				}
			}
		}

		return (bConditionRespected);
	}

	// -----------------------------------------------
	public bool IsForcedLevel()
	{
		return m_bOverrideMenu;
	}

	public bool IsStarted()
	{
		// True once past the first step, or while the first step is running.
		return m_nCurrentStep > 0 || GetCurrentStep().isStarted;
	}

	// -----------------------------------------------
	public bool IsIncompatible(List<string> list)
	{
		// True as soon as any id in this tutorial's incompatible list appears in the given list.
		for (int i = 0; i < m_sIncompatibleTutorialsList.Count; ++i)
		{
			if (list.Contains(m_sIncompatibleTutorialsList[i]))
				return true;
		}
		return false;
	}

	// -----------------------------------------------
	// -----------------------------------------------
	public GridData GetLevelInfos()
	{
		return m_gridData;
	}

	// -----------------------------------------------
	public bool HasLevelName()
	{
		return !string.IsNullOrEmpty(m_gridData.sName);
	}

	// -----------------------------------------------
	public bool TutoTestLevelEvent(ref bool bValid, ref LevelController.LevelEvent lvlEvent, TutoManager.GridInfo gridInfo, ref object data, ref string sAlternateCTutoComplete)
	{
		// One call can walk several steps: whenever a step ends and another follows, the loop runs
		// again with the same event for the new step. bValid is cleared when a step blocks the
		// event or CheckEventValid rejects it. The method returns true only when the last step has
		// ended.
		bool bNext = true;
		bool bEnd = false;

		TutoGridStep.MaskObjectData maskObject = null;

		while (bNext)
		{
			bNext = false;

			TutoGridStep currentStep = GetCurrentStep();
			// Only a touch-off can break a loop. If the current step lies inside a breakable loop,
			// the loop ends, its score adjustment goes to the callback, the step ends, and the
			// index jumps to the loop's Goto step.
			if (lvlEvent == LevelController.LevelEvent.TOUCH_OFF)
			{
				// Test si on sort d'une loop en ayant effectué l'étape en cours au moins une fois
				int nNext = -1;

				TutoGridLoop.TutoLoopModificator modifCurrentData = new TutoGridLoop.TutoLoopModificator();
				if (TutoGridLoop.CheckLoopBreak(m_tutoLoops, m_nCurrentStep, ref nNext, ref modifCurrentData))
				{
					ApplyLoopModificator(modifCurrentData, m_sId, m_nCurrentStep);

					currentStep.End();
					m_nCurrentStep = nNext;
					// A Goto index outside the step list gives null here, which skips the rest of
					// this pass.
					currentStep = GetCurrentStep();
				}
			}

			if (currentStep != null)
			{
				bool bNewStart = false;
				// On a start, a startNoGrey step clears the forced greyed-cell flag, tracking is
				// sent, and the step updates the shared hidden-HUD list that IsHudTutoPartEnable
				// reads.
				if (!currentStep.isStarted)
				{
					bNewStart = currentStep.CheckEventStart(lvlEvent, gridInfo, data, m_tutoHelpData, m_CheckedError, out maskObject);
					if (bNewStart)
					{
						if (currentStep.startNoGrey)
							m_bForceGreyedCell = false;
						currentStep.CheckTrackingEvent(false);

						currentStep.UpdateHudVisiblePart(ref m_hideHudPart);
					}
				}

				if (maskObject != null)
				{
					// A mask returned by the start check goes to the step after the current one,
					// if that step exists.
					TutoGridStep nextStep = GetStep(m_nCurrentStep + 1);
					if (nextStep != null)
					{
						nextStep.AddMask(maskObject);
					}
				}

				bool bBlocked = false;

				// A step that has just met its trigger has not had Start called yet, so bNewStart
				// is checked alongside isStarted.
				if (currentStep.isStarted || bNewStart)
					bBlocked = currentStep.CheckEventBlock(lvlEvent, gridInfo, data);

				bool bEndEvent = false;

				// Short-circuits in order: QUIT with a level name, then a skip after a restart,
				// then the step's own end check, which is the only one that can set
				// sAlternateCTutoComplete.
				if (currentStep.isStarted || bNewStart)
					bEndEvent = (lvlEvent == LevelController.LevelEvent.QUIT && HasLevelName())
						|| (m_bHasRestarted && currentStep.bSkipOnRestart)
						|| currentStep.CheckEventEnd(lvlEvent, gridInfo, data, ref sAlternateCTutoComplete);

				bool bHasToUnblock = false;
				if (bEndEvent)
				{
					// A stored blocked event is released only if the ending step names it,
					// compared as the enum's name text. The release itself waits until after the
					// step transition.
					string sEventToUnblock = currentStep.GetEventToUnblock();
					if (!string.IsNullOrEmpty(sEventToUnblock)
						&& m_eBlockedLevelEvent.ToString() == sEventToUnblock)
					{
						bHasToUnblock = true;
					}

					currentStep.CheckTrackingEvent(true);
				}

				if (bBlocked)
				{
					// The blocked event and its data are kept so that a later step's end can
					// release them through the grid controller.
					bValid = false;
					m_eBlockedLevelEvent = lvlEvent;
					m_blockedEventData = data;
				}

				if (bEndEvent)
				{
					// A step that starts and ends on the same event is started first, so its Start
					// still runs before End.
					if (bNewStart)
						currentStep.Start();

					if (currentStep.isStarted)
						currentStep.End();

					// Si la dernière étape de la tuto est fini alors on retourne true
					if (!SetNextStep())
					{
						bEnd = true;
						break;
					}
					// Runs the loop again so the next step sees the same event; it may start and
					// even end on it.
					bNext = true;
				}
				else if (bNewStart)
				{
					// If this step opens a loop, the loop is marked started on first entry. On
					// re-entry the loop's stored score value comes back as an adjustment, which is
					// sent only when it is nonzero.
					TutoGridLoop.TutoLoopModificator modifCurrentData = new TutoGridLoop.TutoLoopModificator();
					if (TutoGridLoop.CheckLoopStarted(m_tutoLoops, m_nCurrentStep, ref modifCurrentData))
					{
						ApplyLoopModificator(modifCurrentData, m_sId, m_nCurrentStep);
					}
					
					currentStep.Start();
				}

				if (bHasToUnblock)
				{
					gridInfo.m_gridController.UnblockTutoLevelEvent(m_eBlockedLevelEvent, m_blockedEventData);
				}
			}
		}

		// Even after the steps accept an event, the tutorial's own rules can still reject it or
		// alter its data.
		if (bValid && !CheckEventValid(ref lvlEvent, gridInfo.m_gridModel, ref data))
			bValid = false;

		return bEnd;
	}

	void ApplyLoopModificator(TutoGridLoop.TutoLoopModificator modData, string sTutoid, int nNumStep)
	{
		// ADJUST_SCORE goes through the tutorial callback only for a nonzero adjustment.
		if (modData.fAdjustedScore != 0)
		{
			OnTutoGridStepEvent(TutoManager.TutorialEvent.ADJUST_SCORE, sTutoid, nNumStep, modData.fAdjustedScore);
		}
	}

	// -----------------------------------------------
	public void TutoTestSelectedCell(ref bool bValid, int nCellId)
	{
		// Only a running step restricts cells; otherwise bValid keeps the caller's value.
		TutoGridStep currentStep = GetCurrentStep();

		if (currentStep != null && currentStep.isStarted && !currentStep.IsCellAllowed(nCellId))
			bValid = false;
	}

	public void TestHudBtn(ref bool bValid, HUD.Events evt)
	{
		// Only a running step restricts HUD buttons; otherwise bValid keeps the caller's value.
		TutoGridStep currentStep = GetCurrentStep();

		if (currentStep != null && currentStep.isStarted && !currentStep.IsHudEvtAllowed(evt))
			bValid = false;
	}

	//------------------------------------------------
	public bool IsHudTutoPartEnable(ClassicHUD.HudTutoPart part)
	{
		// A part is enabled unless a HUD element or a started step has listed it as hidden.
		return m_hideHudPart == null || !m_hideHudPart.Contains(part);
	}

	//------------------------------------------------
	public bool IsTutoBehavior(TutoManager.BooleanBehavior beha)
	{
		// Each behaviour maps to one field; any behaviour not listed gives false.
		switch (beha)
		{
			case TutoManager.BooleanBehavior.TUTO_CLUE_HELP: return m_bUseClueHelp;
			case TutoManager.BooleanBehavior.TUTO_ENDCLUE_INDIVIDUALLY: return m_bEndClueIndividually;
			case TutoManager.BooleanBehavior.TUTO_GREYEDCELL: return m_bGreyedCell;
			case TutoManager.BooleanBehavior.TUTO_FORCE_GREYEDCELL: return m_bForceGreyedCell;
			case TutoManager.BooleanBehavior.TUTO_STARS_DECELERATION: return m_bUseStarTimer;
			case TutoManager.BooleanBehavior.TUTO_CHANGE_COLOR_AUTO: return m_bChangeColorAuto;
			case TutoManager.BooleanBehavior.TUTO_FORCE_LAST_COLOR: return m_bForceLastColor;
			case TutoManager.BooleanBehavior.TUTO_NO_LAST_COLOR: return m_bNoLastColor;
			case TutoManager.BooleanBehavior.TUTO_NO_BONUS: return m_bNoBonus;
			case TutoManager.BooleanBehavior.TUTO_BONUS_CYCLE_REDUCED: return m_bBonusCycleReduced;
		}

		return false;
	}

	// -----------------------------------------------
	public void EndTimer(int nStepId)
	{
		// Acts only when nStepId matches the current index, so a timer from a step already left is
		// ignored.
		TutoGridStep currentStep = GetCurrentStep();

		if (currentStep != null && m_nCurrentStep == nStepId)
			GetCurrentStep().EndTimer();
	}

	// -----------------------------------------------
	public string GetAlternativeTutoCompleteWhenSkipped()
	{
		// On cherche la première étape qui en demande un.
		for (int nIt = 0; nIt < m_tutoSteps.Count; ++nIt)
		{
			// Steps are searched in list order and the first non-empty value wins, whether or not
			// that step has run.
			string sVal = m_tutoSteps[nIt].GetAlternativeTutoCompleteWhenSkipped();
			if (sVal != string.Empty)
				return sVal;
		}

		return string.Empty;
	}

	// -----------------------------------------------
	public string GetAlternativeSpecificText()
	{
		// On cherche la première étape qui en demande un.
		for (int nIt = 0; nIt < m_tutoSteps.Count; ++nIt)
		{
			// Same first-non-empty search as GetAlternativeTutoCompleteWhenSkipped.
			string sVal = m_tutoSteps[nIt].GetAlternativeSpecificText();
			if (sVal != string.Empty)
				return sVal;
		}

		return string.Empty;
	}

	// -----------------------------------------------
	// -----------------------------------------------
	// -----------------------------------------------
	private void Reset()
	{
		m_bOverrideMenu = false;
		m_gridData = new GridData();
	}

	// ---------------------------------------
	private void ParseGridTuto(lwXmlReader reader)
	{
		// Names are matched after upper-casing, so case does not matter. Conditions, steps, hidden
		// HUD parts, incompatible ids and loops accumulate. Help data, the error list, forced
		// data, the new feature and the animation keep only their last occurrence.
		switch (reader.Name.ToUpper())
		{
			case "CONDITION_ENTRY":
				{
					m_entryConditions.Add(TutoConditionData.ReadTutoConditionType(reader));
					break;
				}
			case "CONDITION_EXIT":
				{
					m_exitConditions.Add(TutoConditionData.ReadTutoConditionType(reader));
					break;
				}
			case "STEP":
				{
					// The step's index in the list is the value m_nCurrentStep holds while it
					// runs, and the step reports through OnTutoGridStepEvent.
					TutoGridStep newStep = new TutoGridStep(OnTutoGridStepEvent, m_sId, m_tutoSteps.Count);

					newStep.ReadTutoGridStep(ref reader);

					m_tutoSteps.Add(newStep);
					break;
				}
			case "HUD":
				{
					// A HUD element with Hide set to false adds nothing; a missing Type adds
					// HudTutoPart.Count.
					bool bHide = reader.GetAttributeBool("Hide", true);
					if (bHide)
					{
						ClassicHUD.HudTutoPart eHudPart = reader.GetAttributeEnum<ClassicHUD.HudTutoPart>("Type", ClassicHUD.HudTutoPart.Count);
						m_hideHudPart.Add(eHudPart);
					}
					break;
				}
			case "HELP_DATA":
				{
					m_tutoHelpData = new TutoHelpData(ref reader);
					break;
				}
			case "ERROR":
				{
					m_CheckedError = new ErrorHelpArray(reader.GetAttribute("Param"));
					break;
				}
			case "INCOMPATIBLE_TUTO":
				{
					m_sIncompatibleTutorialsList.Add(reader.GetAttribute("Param"));
					break;
				}
			case "LOOP":
				{
					// Created on the first LOOP element only.
					if (m_tutoLoops == null)
						m_tutoLoops = new System.Collections.Generic.List<TutoGridLoop>();

					m_tutoLoops.Add(new TutoGridLoop(reader));
					break;
				}
			case "FORCE_POWER_CELL":
				{
					// An absent Param keeps -1, the field's initial value.
					m_nForcedPowerCellId = reader.GetAttributeInt("Param", -1);
					break;
				}
			case "FORCE_POWER_FILL":
				{
					m_fForcedPowerFill = reader.GetAttributeFloat("Param", -1);
					break;
				}
			case "FORCE_BONUS_CELL":
				{
					m_forcedBonusCellData = new ForcedBonusCellData(reader);
					break;
				}
			case "NEW_FEATURE":
				{
					m_newFeatureData = new NewFeatureData(reader);
					break;
				}
			case "ANIMATION":
				{
					m_sTutorialAnimation = reader.GetAttribute("Param", string.Empty);
					break;
				}
		}
	}

	private void CheckTransitionStepInfos()
	{
		// Walks each pair of neighbouring steps from the end backwards; with fewer than two steps
		// nothing changes. A step followed by a step with a text popup gets dontClosePopup. For
		// masked neighbours, a middle step's last call comes from the earlier pair, so with three
		// masked steps, steps 2 and 1 end with SetMaskFade(true, ...) and step 0 with false.
		int nbStep = m_tutoSteps.Count;
		if (nbStep > 1)
		{
			for (int i = nbStep - 2; i >= 0; --i)
			{
				if (m_tutoSteps[i + 1].HasTextPopup())
					m_tutoSteps[i].dontClosePopup = true;

				if (m_tutoSteps[i].HasMask() && m_tutoSteps[i + 1].HasMask())
				{
					m_tutoSteps[i + 1].SetMaskFade(true, false);
					m_tutoSteps[i].SetMaskFade(false, false);
				}
			}
		}
	}

	private void OnTutoGridStepEvent(TutoManager.TutorialEvent nEvent, string sTutoId, int nNumStep, object data)
	{
		if (m_cbkEvent != null)
			m_cbkEvent(nEvent, sTutoId, nNumStep, data);
	}

	//-----------------------------------------------
	private TutoGridStep GetCurrentStep()
	{
		return GetStep(m_nCurrentStep);
	}

	//-----------------------------------------------
	private TutoGridStep GetStep(int nId)
	{
		// Returns null for any index outside the list, such as after the last step or a Goto
		// beyond it.
		if (nId >= 0 && nId < m_tutoSteps.Count)
			return m_tutoSteps[nId];

		return null;
	}

	//-----------------------------------------------
	private bool SetNextStep()
	{
		// If the step just ended closes a loop, CheckLoop rewinds the index to the loop's start;
		// otherwise the index advances by one. With 3 steps and no loop, ending step 2 gives 3 and
		// false. With a loop over 0 to 2, the index goes back to 0 and the result is true.
		if (!TutoGridLoop.CheckLoop(m_tutoLoops, m_tutoSteps, ref m_nCurrentStep))
			++m_nCurrentStep;

		return m_nCurrentStep < m_tutoSteps.Count;
	}

	//------------------------------------------------------
	private bool CheckEventValid(ref LevelController.LevelEvent lvlEvent, GridModel gridModel, ref object data)
	{
		// An ERROR event is never rejected; when errors are not allowed, its ErrorData is marked
		// not valid and stored back into data. A LOCK event is rejected when greyed cells are off.
		switch (lvlEvent)
		{
			case LevelController.LevelEvent.ERROR:
				if (!m_bIsErrorAllowed)
				{
					GridController.ErrorData errorData = (GridController.ErrorData)data;
					errorData.bValidError = false;
					data = errorData;
				}
				return true;

			case LevelController.LevelEvent.LOCK:
				return m_bGreyedCell;
		}

		return true;
	}

	#endregion

	//-----------------------------------------------
	#region FIELDS
	// ----------------------------
	bool m_bOverrideMenu;
	/// <summary>
	/// Ordered steps indexed by m_nCurrentStep, which may equal Count once the last step has ended.
	/// </summary>
	List<TutoGridStep> m_tutoSteps;
	// Condition to enter in tuto
	List<TutoConditionData> m_entryConditions;
	// Condition to end the tuto
	List<TutoConditionData> m_exitConditions;
	// Particular HUD part to hide
	List<ClassicHUD.HudTutoPart> m_hideHudPart;
	// this tutorial is Incompatible with the list
	List<string> m_sIncompatibleTutorialsList;
	
	/// <summary>
	/// Null until a LOOP element is parsed.
	/// </summary>
	List<TutoGridLoop> m_tutoLoops;

	string m_sId;
	GridData m_gridData;
	string m_sTutoSpecificTxt;

	// ----------------------------
	int m_nCurrentStep;

	int m_nExcluPrio = -1;
	int m_nScoreGoal = -1;

	bool m_bIsErrorAllowed;
	bool m_bIsRepeat;
	/// <summary>
	/// Set by Restart; while set, steps flagged bSkipOnRestart end as soon as they start or run.
	/// </summary>
	bool m_bHasRestarted;
	bool m_bUseStarTimer;
	bool m_bUseClueHelp;

	bool m_bGreyedCell;
	/// <summary>
	/// Cleared by a startNoGrey step, either when it starts or during Restart.
	/// </summary>
	bool m_bForceGreyedCell;
	bool m_bEndClueIndividually;

	bool m_bChangeColorAuto;
	bool m_bForceLastColor;
	bool m_bNoLastColor;
	
	bool m_bNoBonus;
	bool m_bBonusCycleReduced;

	GameEnums.UsedClues m_usedClues;

	bool m_bIsPowerUpFree;

	int m_nForcedPowerCellId = -1;
	float m_fForcedPowerFill = -1f;
	string m_sTutorialAnimation = string.Empty;
	ErrorHelpArray m_CheckedError;
	ForcedBonusCellData m_forcedBonusCellData;
	NewFeatureData m_newFeatureData;

	TutoManager.EventDelegate m_cbkEvent;

	// --------------------------
	TutoHelpData m_tutoHelpData;

	/// <summary>
	/// Holds Count until some event has been blocked.
	/// </summary>
	LevelController.LevelEvent m_eBlockedLevelEvent = LevelController.LevelEvent.Count;
	object m_blockedEventData;
	#endregion
}

/*
 * Models one tutorial step on the puzzle grid, read from XML and then checked against level
 * events. ReadTutoGridStep reads the step's attributes, and ParseStep sorts each child element
 * either into one of four condition lists or into a TutoGridStepVisualData object. At runtime,
 * CheckEventStart tests the entry conditions and CheckEventEnd tests the exit conditions.
 * CheckEventBlock and GetEventToUnblock handle blocking and unblocking. Start, End and Cancel send
 * the visual data object through the event delegate. Entry checks on LOCK and ASK_HELP events
 * rewrite that same object's masks, highlights and popup text in place, and Restart resets the
 * done state of every condition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class TutoGridStep
{
    /// <summary>
    /// Used when a MASK element has no Offset attribute, as the default of the MaskObjectData
    /// constructor, and for the cell mask built by GetMaskForNextStep.
    /// </summary>
    const float fDEFAULT_MASK_OFFSET = 1.5f;

    // Data
    // Conditions
    List<TutoConditionData> m_entryConditions;
    /// <summary>
    /// Exit conditions decide in CheckEventEnd whether the step is over; Timer entries here are
    /// also reported by CheckTimerNeeded and closed by EndTimer.
    /// </summary>
    List<TutoConditionData> m_exitConditions;
    /// <summary>
    /// Any single block condition that matches the current event makes CheckEventBlock return true;
    /// these conditions keep no done state in this class.
    /// </summary>
    List<TutoConditionData> m_blockConditions;
    /// <summary>
    /// Consumed one at a time by GetEventToUnblock, which marks each returned entry done so the
    /// next call moves on.
    /// </summary>
    List<TutoConditionData> m_unblockConditions;
    /// <summary>
    /// True means every exit condition must be done (AND); false means the first done one ends the
    /// step (OR). It defaults to true and can be overridden by the ExitAndCondition attribute.
    /// </summary>
    bool m_bExitAndCondition;
    /// <summary>
    /// Same AND/OR switch as the exit flag, applied to the entry conditions in CheckEventStart. It
    /// is read from EntryAndCondition.
    /// </summary>
    bool m_bEntryAndCondition;
    /// <summary>
    /// When set, GetMaskForNextStep turns an ERROR event's cell into a mask for the following step.
    /// </summary>
    bool m_bComputeHighlightForNextStep;

    // Grid
    public List<int> m_allowedCell;
    /// <summary>
    /// An empty list means every HUD event is allowed, as IsHudEvtAllowed shows. Each
    /// ALLOWED_HUDEVENTS element appends one event.
    /// </summary>
    List<HUD.Events> m_allowedHudEvent;
    /// <summary>
    /// Set by an ERROR_ALTERNATIVE element. While it is non-null, CheckEventStart lets the step
    /// start even if m_bMustNoMask is set and a mask is present.
    /// </summary>
    TutoAlternative m_tutoAlternative;
    /// <summary>
    /// Set by COMPLETETUTO. On a WIN within its error limit, or when the step is skipped, its tuto
    /// id is reported as completed.
    /// </summary>
    CompleteAlternativeTuto m_completeAlternative;
    /// <summary>
    /// When true, the step cannot start while the manager reports a mask, unless an error
    /// alternative exists.
    /// </summary>
    bool m_bMustNoMask;
    /// <summary>
    /// When true, the step cannot start while the manager reports a popup; this check runs before
    /// the mask check.
    /// </summary>
    bool m_bMustNoPopup;
    /// <summary>
    /// Only read through the bSkipOnRestart property; this class does not act on it itself.
    /// </summary>
    bool m_bSkipOnRestart;
    /// <summary>
    /// When true, entry conditions already marked done are evaluated again on every event, so in
    /// AND mode a condition that stops holding makes the start fail again.
    /// </summary>
    bool m_bTestConditionsAtSameTime;
    /// <summary>
    /// Optional funnel event fired by CheckTrackingEvent, either when the step is entered or when
    /// it exits, depending on m_bAtExit.
    /// </summary>
    TutoTrackingEvent m_tutoTrackingEvent;

    // Rendering
    bool m_bIsStarted;
    /// <summary>
    /// May be null; CallEvent checks it before invoking, so a step without a delegate raises no
    /// events.
    /// </summary>
    TutoManager.EventDelegate m_cbkEvent;
    /// <summary>
    /// Created in the constructor so that ParseStep can add to its lists. The same instance is the
    /// data argument of STEP_START, STEP_END and STEP_CANCEL.
    /// </summary>
    TutoGridStepVisualData m_visualGridStepData;

    int m_nStepId;

    /// <summary>
    /// Payload of the STEP_TIMER event, holding the value parsed from the Timer exit condition's
    /// parameter.
    /// </summary>
    public struct TutoTimerData
    {
        public float fTimer;
        public TutoTimerData(float _fTimer) { fTimer = _fTimer; }
    };

    // Construct / destruct
    public TutoGridStep(TutoManager.EventDelegate dlg, string sTutoId, int nStepId)
    {
        m_cbkEvent = dlg;
        m_entryConditions = new List<TutoConditionData>();
        m_exitConditions = new List<TutoConditionData>();
        m_blockConditions = new List<TutoConditionData>();
        m_unblockConditions = new List<TutoConditionData>();
        m_allowedHudEvent = new List<HUD.Events>();
        m_bIsStarted = false;
        // Both condition modes start as AND; ReadTutoGridStep may override them from XML
        // attributes.
        m_bExitAndCondition = true;
        m_bEntryAndCondition = true;
        m_bComputeHighlightForNextStep = false;
        m_bMustNoMask = false;
        m_bMustNoPopup = false;
        m_bSkipOnRestart = false;
        m_bTestConditionsAtSameTime = false;
        m_tutoTrackingEvent = null;

        // The tuto id is kept on the visual data, and CallEvent is passed it again as sTutoId for
        // every step event.
        m_visualGridStepData = new TutoGridStepVisualData();
        m_visualGridStepData.m_sId = sTutoId;
        m_completeAlternative = null;

        m_nStepId = nStepId;
    }

    static Dictionary<string, int> s_namedValues;

    /// <summary>
    /// Merges this step's HUD modifications into a shared hide list. A hide entry adds its part if
    /// the part is absent, and a show entry removes it. Later entries win for the same part. For
    /// example, with the list [A] and modifications (A show, B hide), the result is [B]. The list
    /// is changed in place, and the ref parameter itself is never reassigned.
    /// </summary>
    public void UpdateHudVisiblePart(ref List<ClassicHUD.HudTutoPart> hideHudPartList)
    {
        if (m_visualGridStepData != null && m_visualGridStepData.m_hudModificationList != null)
        {
            for (int i = 0; i < m_visualGridStepData.m_hudModificationList.Count; ++i)
            {
                if (m_visualGridStepData.m_hudModificationList[i].bHide)
                {
                    if (!hideHudPartList.Contains(m_visualGridStepData.m_hudModificationList[i].hudPart))
                    {
                        hideHudPartList.Add(m_visualGridStepData.m_hudModificationList[i].hudPart);
                    }
                }
                else // No hide, try to remove myself from hide list
                {
                    if (hideHudPartList.Contains(m_visualGridStepData.m_hudModificationList[i].hudPart))
                    {
                        hideHudPartList.Remove(m_visualGridStepData.m_hudModificationList[i].hudPart);
                    }
                }
            }
        }
    }



    /// <summary>
    /// A missing Object attribute yields TutoGridElement.Count. ColorId is read as an int and cast
    /// to byte, and it defaults to 0.
    /// </summary>
    public static HighlightedObjectData ReadHighlightedObjectData(lwXmlReader reader)
    {
        TutoGridElement nElement = reader.GetAttributeEnum<TutoGridElement>("Object", TutoGridElement.Count);
        string sParam = reader.GetAttribute("Param");
        byte nColorId = (byte)reader.GetAttributeInt("ColorId", 0);
        return (new HighlightedObjectData(nElement, sParam, nColorId));
    }

    /// <summary>
    /// Parses a parameter such as "Row:3,1,2". The first comma part gives bRow (compared without
    /// case) and nSeqId, and the remaining parts are clue ids. For "Col:2,0,4" the result is bRow
    /// false, nSeqId 2 and the list [0,4]. The method returns null when the first part does not
    /// split into exactly two by a colon, or when no ids follow.
    /// </summary>
    public static List<int> GetCluesIdList(string sParam, out bool bRow, out int nSeqId)
    {
        bRow = false;
        nSeqId = -1;
        List<int> cluesList = null;

        string[] strings = sParam.Split(',');
        string[] strings2 = strings[0].Split(':');
        if (strings2.Length == 2)
        {
            bRow = strings2[0].ToUpper() == "ROW";
            // int.TryParse writes 0 into nSeqId on failure, so "Row:x" yields 0 rather than
            // keeping the -1 set above.
            int.TryParse(strings2[1], out nSeqId);
            if (strings.Length > 1)
            {
                cluesList = new List<int>();
                for (int i = 1; i < strings.Length; ++i)
                {
                    // int.Parse throws on a non-numeric clue id.
                    cluesList.Add(int.Parse(strings[i]));
                }
            }
        }
        return cluesList;
    }

    /// <summary>
    /// Offset defaults to fDEFAULT_MASK_OFFSET and KeepMaskOnExit defaults to false; a missing
    /// Object attribute yields TutoMaskElement.Count.
    /// </summary>
    public static MaskObjectData ReadMaskObjectData(lwXmlReader reader)
    {
        TutoMaskElement nElement = reader.GetAttributeEnum<TutoMaskElement>("Object", TutoMaskElement.Count);
        string sParam = reader.GetAttribute("Param");
        float fOffset = reader.GetAttributeFloat("Offset", fDEFAULT_MASK_OFFSET);
        bool bKeepMaskOnExit = reader.GetAttributeBool("KeepMaskOnExit", false);
        return (new MaskObjectData(nElement, sParam, fOffset, bKeepMaskOnExit));
    }

    // Get / Set
    public bool isStarted
    {
        get { return (m_bIsStarted); }
    }

    /// <summary>
    /// Write-only property that stores the inverse of its value: setting it to true makes
    /// m_bCloseTextPopup false.
    /// </summary>
    public bool dontClosePopup
    {
        set
        {
            if (m_visualGridStepData != null)
            {
                m_visualGridStepData.m_bCloseTextPopup = !value;
            }
        }
    }

    public bool startNoGrey
    {
        get { return (m_visualGridStepData.m_bStartNoGrey); }
    }

    public bool bSkipOnRestart
    {
        get { return m_bSkipOnRestart; }
    }

    // Functions
    public void Destroy()
    {
        // Only the four condition lists are released here. The visual data has its own Destroy,
        // which this method does not call.
        TutoConditionData.DestroyArray(ref m_entryConditions);
        TutoConditionData.DestroyArray(ref m_exitConditions);
        TutoConditionData.DestroyArray(ref m_blockConditions);
        TutoConditionData.DestroyArray(ref m_unblockConditions);
    }

    /// <summary>
    /// Clears the started flag and calls Reset on every condition in all four lists. The parsed
    /// visual data and the allowed cells and HUD events are left as they are.
    /// </summary>
    public void Restart()
    {
        m_bIsStarted = false;
        for (int i = 0; i < m_entryConditions.Count; i++) { m_entryConditions[i].Reset(); }
        for (int i = 0; i < m_exitConditions.Count; i++) { m_exitConditions[i].Reset(); }
        for (int i = 0; i < m_blockConditions.Count; i++) { m_blockConditions[i].Reset(); }
        for (int i = 0; i < m_unblockConditions.Count; i++) { m_unblockConditions[i].Reset(); }
    }

    /// <summary>
    /// bIn selects which flag is written, fade-in or fade-out, and bFade is the value stored there.
    /// </summary>
    public void SetMaskFade(bool bIn, bool bFade)
    {
        if (m_visualGridStepData != null)
        {
            if (bIn)
            {
                m_visualGridStepData.m_bMaskFadeIn = bFade;
            }
            else
            {
                m_visualGridStepData.m_bMaskFadeOut = bFade;
            }
        }
    }

    public void SetTouchScreen(bool bScreen = true)
    {
        m_visualGridStepData.m_bIsTouchScreenVisible = bScreen;
    }

    /// <summary>
    /// Gates first on popup and mask presence, then evaluates the entry conditions. Conditions
    /// already done are skipped unless m_bTestConditionsAtSameTime is set, and skipped ones never
    /// clear bAllCondition, so in AND mode conditions met on different events add up. For example,
    /// with entry conditions A and B, event 1 meets only A and returns false, and event 2 meets B
    /// and returns true. With an empty list, AND returns true and OR returns false.
    /// </summary>
    public bool CheckEventStart(LevelController.LevelEvent lvlEvent, TutoManager.GridInfo gridInfo, object data, TutoHelpData helpData, TutoGrid.ErrorHelpArray checkError, out MaskObjectData maskForNextStep)
    {
        maskForNextStep = null;
        GameSingleton gs = GameSingleton.instance;
        TutoManager tutoMng = gs.tutoManager;
        bool bIsMaskPresent = tutoMng.isMaskPresent;
        bool bIsPopupPresent = tutoMng.bIsPopupPresent;
        if (m_bMustNoPopup && bIsPopupPresent)
        {
            return (false);
        }
        if (m_bMustNoMask && bIsMaskPresent && m_tutoAlternative == null)
        {
            return (false);
        }
        bool bOneCondition = false;
        bool bAllCondition = true;
        for (int i = 0; i < m_entryConditions.Count; i++)
        {
            if (!m_entryConditions[i].m_bDone || m_bTestConditionsAtSameTime)
            {        
                // The event-based test is tried first; the state-based test against the manager,
                // save, shuffle manager and current level runs only if it fails.
                bool bDone = m_entryConditions[i].IsLevelEventGridConditionDone(lvlEvent, gridInfo, data);
                if (!bDone)
                {
                    bDone = m_entryConditions[i].IsTutoGridConditionDone(tutoMng, gs.save, gs.shuffleManager, gs.context.currentLevelModel);
                }
                if (bDone)
                {
                    // Runs for each condition met on this call. Only LOCK and ASK_HELP events
                    // change anything, and ASK_HELP clears the highlights before it rebuilds them.
                    CheckIfEventChangeMask(lvlEvent, gridInfo.m_gridModel, data, bIsMaskPresent, helpData, checkError);
                    CheckIfEventLaunchTutoEvent(lvlEvent, gridInfo.m_gridModel, data);
                    // Only the first condition met on this call supplies the next-step mask.
                    if (maskForNextStep == null)
                    {
                        maskForNextStep = GetMaskForNextStep(lvlEvent, gridInfo.m_gridModel, data);
                    }
                    m_entryConditions[i].m_bDone = true;
                    bOneCondition = true;
                }
                else
                {
                    bAllCondition = false;
                }
            }
        }

        return (m_bEntryAndCondition ? bAllCondition : bOneCondition);
    }

    public bool HasTextPopup()
    {
        return (m_visualGridStepData.m_popupData != null && m_visualGridStepData.m_popupData.HasText());
    }

    public bool HasMask()
    {
        return (m_visualGridStepData.m_maskObject != null && m_visualGridStepData.m_maskObject.Count > 0);
    }

    /// <summary>
    /// A condition counts as done if it was flagged earlier, for example by EndTimer or the
    /// simulation, or if it matches this level event; unlike the entry check, the state-based test
    /// is not used. This method sets no done flags. AND mode returns false at the first condition
    /// not done, and OR mode returns true at the first one done, so the conditions after that point
    /// are not tested. An empty list gives true in AND mode and false in OR mode.
    /// </summary>
    public bool CheckEventEnd(LevelController.LevelEvent lvlEvent, TutoManager.GridInfo gridInfo, object data, ref string sAlternativeComplete)
    {
        for (int i = 0; i < m_exitConditions.Count; i++)
        {
            bool bDone = m_exitConditions[i].m_bDone || m_exitConditions[i].IsLevelEventGridConditionDone(lvlEvent, gridInfo, data);
            if (bDone)
            {
                // Runs for each done condition reached before the loop returns.
                // sAlternativeComplete is written only on a qualifying WIN.
                CheckAlternativeTutoComplete(lvlEvent, gridInfo.m_gridModel, data, ref sAlternativeComplete);
            }
            if (m_bExitAndCondition)
            {
                if (!bDone) { return (false); }
            }
            else
            {
                if (bDone) { return (true); }
            }
        }

        return (m_bExitAndCondition);
    }

    /// <summary>
    /// An OR over the block conditions that tests only the current event; an empty list never
    /// blocks.
    /// </summary>
    public bool CheckEventBlock(LevelController.LevelEvent lvlEvent, TutoManager.GridInfo gridInfo, object data)
    {
        for (int i = 0; i < m_blockConditions.Count; i++)
        {
            if (m_blockConditions[i].IsLevelEventGridConditionDone(lvlEvent, gridInfo, data))
            {
                return (true);
            }
        }
        return (false);
    }

    /// <summary>
    /// Returns the type id of the first LevelEvent unblock condition not yet done, and marks it
    /// done. Timer entries and other types are passed over. For the list [Timer, LevelEvent "X",
    /// LevelEvent "Y"], successive calls return "X", then "Y", then an empty string.
    /// </summary>
    public string GetEventToUnblock()
    {
        for (int i = 0; i < m_unblockConditions.Count; i++)
        {
            if (!m_unblockConditions[i].m_bDone)
            {
                TutoConditionData.TutoConditionType nType = m_unblockConditions[i].m_type;

                switch (nType)
                {
                    case TutoConditionData.TutoConditionType.Timer: continue;
                    case TutoConditionData.TutoConditionType.LevelEvent:
                        m_unblockConditions[i].m_bDone = true;
                        return (m_unblockConditions[i].m_sTypeId);
                }
            }
        }

        return (string.Empty);
    }

    /// <summary>
    /// STEP_START goes out first with the visual data. Simulated exits are then flagged done, and
    /// only after that is the first pending Timer exit reported, so a timer condition already done
    /// by the simulation step is not reported.
    /// </summary>
    public void Start()
    {
        m_bIsStarted = true;
        CallEvent(TutoManager.TutorialEvent.STEP_START, m_visualGridStepData.m_sId, m_nStepId, m_visualGridStepData);
        CheckSimulatedEvent();
        CheckTimerNeeded();
    }

    public void End()
    {
        CallEvent(TutoManager.TutorialEvent.STEP_END, m_visualGridStepData.m_sId, m_nStepId, m_visualGridStepData);
    }

    public void Cancel()
    {
        CallEvent(TutoManager.TutorialEvent.STEP_CANCEL, m_visualGridStepData.m_sId, m_nStepId, m_visualGridStepData);
    }

    /// <summary>
    /// Returns the COMPLETETUTO id with no error-count check, unlike the WIN path in
    /// CheckAlternativeTutoComplete.
    /// </summary>
    public string GetAlternativeTutoCompleteWhenSkipped()
    {
        if (m_completeAlternative != null)
        {
            return (m_completeAlternative.m_sTutoId);
        }

        return (string.Empty);
    }

    public string GetAlternativeSpecificText()
    {
        if (m_completeAlternative != null)
        {
            return (m_completeAlternative.m_sAlternativeTxt);
        }

        return (string.Empty);
    }

    /// <summary>
    /// Reads the step element's attributes into the visual data and the condition flags, then
    /// parses the child elements. Every attribute has a default, so missing ones reset the values
    /// set by the constructor. The ref parameter is not reassigned.
    /// </summary>
    public void ReadTutoGridStep(ref lwXmlReader xr)
    {
        m_visualGridStepData.m_bOnlyMe = xr.GetAttributeBool("OnlyMe", false);
        m_visualGridStepData.m_bPause = xr.GetAttributeBool("Pause", false);
        m_visualGridStepData.m_tutoSpecialState = xr.GetAttributeEnum<TutoSpecialState>("TutoSpecialPowerUp", TutoSpecialState.None);
        m_visualGridStepData.m_maskDelayTime = xr.GetAttributeFloat("MaskFadeTime", 0f);
        m_visualGridStepData.m_stepDelayTime = xr.GetAttributeFloat("StepDelayTime", 0f);
        m_visualGridStepData.m_bLockView = xr.GetAttributeBool("LockView", false);
        // The current value, -1 from the constructor, is passed as the default, so that value is
        // kept when VisibleStack is absent.
        m_visualGridStepData.m_nVisibleStackMask = xr.GetAttributeInt("VisibleStack", m_visualGridStepData.m_nVisibleStackMask);
        m_visualGridStepData.m_bVisibleGrid = xr.GetAttributeBool("VisibleGrid", true);
        m_visualGridStepData.m_bVisibleChest = xr.GetAttributeBool("VisibleChest", true);
        // A missing attribute stores null, replacing the constructor's "All", and "NONE" in any
        // case stores an empty string; any other text is kept as it is.
        string sVisibleClues = xr.GetAttribute("VisibleClues", null);
        if(sVisibleClues != null && sVisibleClues.ToUpper() == "NONE")
        {
            sVisibleClues = string.Empty;
        }
        m_visualGridStepData.m_sVisiblesClues = sVisibleClues;
        m_visualGridStepData.m_bStartNoGrey = xr.GetAttributeBool("StartNoGrey", false);
        m_bExitAndCondition = xr.GetAttributeBool("ExitAndCondition", true);
        m_bEntryAndCondition = xr.GetAttributeBool("EntryAndCondition", true);
        m_bComputeHighlightForNextStep = xr.GetAttributeBool("ComputeHighlightForNextStep", false);
        m_bMustNoMask = xr.GetAttributeBool("MustNoMask", false);
        m_bMustNoPopup = xr.GetAttributeBool("MustNoPopup", false);
        m_bSkipOnRestart = xr.GetAttributeBool("SkipOnRestart", false);
        m_bTestConditionsAtSameTime = xr.GetAttributeBool("TestConditionsAtSameTime", false);

        // ParseStep is the delegate given for the STEP element. Its switch ignores element names
        // it does not list.
        xr.ParseElement("STEP", new lwXmlReader.ItemParseDelegate(this.ParseStep));
    }

    /// <summary>
    /// A null or empty allowed-cell list allows every cell; otherwise only the listed cell ids are
    /// allowed.
    /// </summary>
    public bool IsCellAllowed(int nCellId)
    {
        bool bAllowed = m_allowedCell == null || m_allowedCell.Count == 0 || m_allowedCell.Contains(nCellId);
        return (bAllowed);
    }

    public bool IsHudEvtAllowed(HUD.Events evt)
    {
        // CloseTextPopup, Resume, Menu, Restart and Color are always allowed; any other event is
        // allowed only if the list is null, empty or contains it.
        bool bAllowed = evt == HUD.Events.CloseTextPopup || evt == HUD.Events.Resume || evt == HUD.Events.Menu || evt == HUD.Events.Restart || evt == HUD.Events.Color || m_allowedHudEvent == null || m_allowedHudEvent.Count == 0 || m_allowedHudEvent.Contains(evt);
        return (bAllowed);
    }

    /// <summary>
    /// Marks only the first pending Timer exit condition done per call. This is the same condition
    /// that CheckTimerNeeded reported, so CheckEventEnd can then count it.
    /// </summary>
    public void EndTimer()
    {
        for (int i = 0; i < m_exitConditions.Count; i++)
        {
            if (!m_exitConditions[i].m_bDone && m_exitConditions[i].m_type == TutoConditionData.TutoConditionType.Timer)
            {
                m_exitConditions[i].m_bDone = true;
                break;
            }
        }
    }

    // private Functions
    private void CheckTimerNeeded()
    {
        // Only the first pending Timer condition is reported; the break stops the loop from
        // starting several timers at once.
        for (int i = 0; i < m_exitConditions.Count; i++)
        {
            if (!m_exitConditions[i].m_bDone && m_exitConditions[i].m_type == TutoConditionData.TutoConditionType.Timer)
            {
                // The condition param must be a float string. float.Parse uses the invariant culture
                // and throws on bad input.
                TutoTimerData data = new TutoTimerData(float.Parse(m_exitConditions[i].m_sParam, CultureInfo.InvariantCulture));
                // The data argument here is the TutoTimerData, not the visual data passed with the
                // other step events.
                CallEvent(TutoManager.TutorialEvent.STEP_TIMER, m_visualGridStepData.m_sId, m_nStepId, data);
                break;
            }
        }
    }

    /// <summary>
    /// Outside simulation this method does nothing. In simulation it flags every exit condition
    /// that IsEventToBeSimulated accepts as done before any event arrives, and CheckEventEnd then
    /// counts those conditions as met.
    /// </summary>
    private void CheckSimulatedEvent()
    {
        if (!GameSingleton.instance.context.isInSimulation)
        {
            return;
        }
        for (int i = 0; i < m_exitConditions.Count; i++)
        {
            if (!m_exitConditions[i].m_bDone && m_exitConditions[i].IsEventToBeSimulated())
            {
                m_exitConditions[i].m_bDone = true;
            }
        }
    }

    // Parsing
    void ParseStep(lwXmlReader reader)
    {
        // Element names are upper-cased, so matching is case-insensitive, and an unknown name
        // falls through the switch with no effect.
        string sReaderName = reader.Name.ToUpper();
        switch (sReaderName)
        {
            case "CONDITION_ENTRY":
                m_entryConditions.Add(TutoConditionData.ReadTutoConditionType(reader));
                break;

            case "CONDITION_EXIT":
                m_exitConditions.Add(TutoConditionData.ReadTutoConditionType(reader));
                break;

            case "CONDITION_BLOCK":
                m_blockConditions.Add(TutoConditionData.ReadTutoConditionType(reader));
                break;

            case "CONDITION_UNBLOCK":
                m_unblockConditions.Add(TutoConditionData.ReadTutoConditionType(reader));
                break;

            case "DRAWCELLS":
                // DRAWCELLS, ERASECELLS and CROSSCELLS assign a new list each time, so a repeated
                // element replaces the earlier one.
                m_visualGridStepData.m_drawnCell = TutoManager.CreateListFromParam(reader.GetAttribute("Param"), true, false);
                break;

            case "ERASECELLS":
                m_visualGridStepData.m_eraseCell = TutoManager.CreateListFromParam(reader.GetAttribute("Param"), true, false);
                break;

            case "CROSSCELLS":
                m_visualGridStepData.m_crossCell = TutoManager.CreateListFromParam(reader.GetAttribute("Param"), true, false);
                break;

            case "BRICKS":
                // The bricks list is created lazily, so it stays null for steps without a BRICKS
                // element.
                if (m_visualGridStepData.m_bricksUpdateList == null)
                {
                    m_visualGridStepData.m_bricksUpdateList = new List<TutoChallengeBricksUpdate>();
                }
                m_visualGridStepData.m_bricksUpdateList.Add(new TutoChallengeBricksUpdate(reader));
                break;

            case "ALLOWED_INPUTS":
                // Like the cell lists above, a later ALLOWED_INPUTS element replaces the earlier
                // list rather than extending it.
                m_allowedCell = TutoManager.CreateListFromParam(reader.GetAttribute("Param"), true, false);
                break;

            case "HIGHLIGHT":
                // HIGHLIGHT, HIGHLIGHT_BUTTON, MASK, ARROW, HUD and BLOCK_ANIMATION append to
                // lists, so repeated elements add up.
                m_visualGridStepData.m_highlightList.Add(ReadHighlightedObjectData(reader));
                break;

            case "HIGHLIGHT_BUTTON":
                m_visualGridStepData.m_highlightButtonsList.Add(ReadHighlightedObjectData(reader));
                break;

            case "FINGER":
                m_visualGridStepData.m_fingerData = new FingerData(reader);
                break;

            case "POPUP":
                m_visualGridStepData.m_popupData = new TextPopup.TextPopData(reader);
                break;

            case "MASK":
                m_visualGridStepData.m_maskObject.Add(ReadMaskObjectData(reader));
                break;

            case "ALLOWED_HUDEVENTS":
                // A missing Type attribute adds HUD.Events.Count, which is not one of the
                // always-allowed events.
                m_allowedHudEvent.Add(reader.GetAttributeEnum<HUD.Events>("Type", HUD.Events.Count));
                break;

            case "ERROR_ALTERNATIVE":
                m_tutoAlternative = new TutoAlternative(reader);

                // This reads the popup's text id, so a POPUP element must already have been parsed
                // for this step, or m_popupData is still null here.
                m_tutoAlternative.m_sPriorTxtId = m_visualGridStepData.m_popupData.sTxtId;
                break;

            case "STARANIM":
                m_visualGridStepData.m_starAnim = new TutoStarAnim();
                // A StarAnim element without a Param attribute sets m_bLose to true.
                m_visualGridStepData.m_starAnim.m_bLose = reader.GetAttributeBool("Param", true);
                break;

            case "STARS_TIMEANIM":
                m_visualGridStepData.m_bIsStarTimeAnim = reader.GetAttributeBool("Param", false);
                break;

            case "ARROW":
                TutoArrowData arrow = new TutoArrowData(reader);
                m_visualGridStepData.m_arrowList.Add(arrow);
                break;

            case "TOUCH_SCREEN":
                {
                    m_visualGridStepData.m_bIsTouchScreenVisible = reader.GetAttributeBool("Param", true);
                    break;
                }

            case "HUD":
                {
                    ClassicHUD.HudTutoPart part = reader.GetAttributeEnum<ClassicHUD.HudTutoPart>("Type", ClassicHUD.HudTutoPart.Count);
                    bool bHide = reader.GetAttributeBool("Hide", false);
                    // These entries are what UpdateHudVisiblePart later merges into the shared
                    // hide list.
                    m_visualGridStepData.m_hudModificationList.Add(new TutoHudModification(part, bHide));
                    break;
                }

            case "BLOCK_ANIMATION":
                {
                    m_visualGridStepData.m_blockAnimationList.Add(new TutoBlockAnimation(reader));
                    break;
                }

            case "COMPLETETUTO":
                {
                    m_completeAlternative = new CompleteAlternativeTuto(reader);

                    break;
                }
            case "PENDING":
                {
                    m_visualGridStepData.m_pendingCellData = new PendingCellData(reader);
                    break;
                }
            case "TRACKING_EVENT":
                {
                    m_tutoTrackingEvent = new TutoTrackingEvent(reader);
                    break;
                }
            case "TRYDRAW":
                {
                    m_visualGridStepData.m_tutoDrawnTry = new TutoDrawnTry(reader);
                    break;
                }
            case "PROGRESS_COUNTER":
                {
                    // A missing Param attribute gives -1, the same value as the constructor
                    // default.
                    float fCounterValue = reader.GetAttributeFloat("Param", -1f);
                    m_visualGridStepData.m_fProgressCounterValue = fCounterValue;
                    break;
                }
            case "ANIMATION":
                {
                    string sCommand = reader.GetAttribute("Command", null);
                    m_visualGridStepData.m_sAnimationCommand = sCommand;
                    break;
                }
            case "AVAILABLE_TUTO":
                {
                    m_visualGridStepData.m_sAvailableTuto = reader.GetAttribute("Param", null);
                    break;
                }
            case "RESTART_LEVEL":
                {
                    // RESTART_LEVEL, REFILL_POWERS and SIMULATE_WIN are presence flags: the
                    // element sets the flag to true, whatever its attributes say.
                    m_visualGridStepData.m_bRestartLevel = true;
                    break;
                }
            case "REFILL_POWERS":
                {
                    m_visualGridStepData.m_bRefillPowers = true;
                    break;
                }
            case "SIMULATE_WIN":
                {
                    m_visualGridStepData.m_bSimulateWin = true;
                    m_visualGridStepData.m_simuWinData = new GridController.SimuWinData(reader);
                    break;
                }
        }
    }

    /// <summary>
    /// Describes a clue line forced to show, by color, row-or-column flag and sequence index.
    /// m_bHideAtLeaving starts as false.
    /// </summary>
    public class TutoForceShownClue
    {
        public byte m_nColor;
        public bool m_bRow;
        public int m_nSeqId;
        public bool m_bHideAtLeaving;

        public TutoForceShownClue(byte nColor, bool bRow, int nSeqId)
        {
            m_nColor = nColor;
            m_bRow = bRow;
            m_nSeqId = nSeqId;
            m_bHideAtLeaving = false;
        }
    }

    /// <summary>
    /// Holds everything the tutorial presentation needs for this step, and is sent as the data of
    /// the step events. The constructor creates the mask, highlight, button highlight, arrow, HUD
    /// modification and block animation lists. The drawn, erase and cross cell lists, the bricks
    /// list, the forced clue list and the other object fields stay null until parsing or other code
    /// sets them.
    /// </summary>
    public class TutoGridStepVisualData
    {
        public string m_sId;
        public List<int> m_drawnCell;
        public List<int> m_eraseCell;
        public List<int> m_crossCell;
        public List<TutoChallengeBricksUpdate> m_bricksUpdateList;
        public List<HighlightedObjectData> m_highlightList;
        public List<HighlightedObjectData> m_highlightButtonsList;
        public List<TutoHudModification> m_hudModificationList;
        public List<TutoBlockAnimation> m_blockAnimationList;
        public List<TutoForceShownClue> m_TutoForceShownClues;
        public FingerData m_fingerData;
        public TextPopup.TextPopData m_popupData;
        /// <summary>
        /// Cleared through the owning step's dontClosePopup setter.
        /// </summary>
        public bool m_bCloseTextPopup = true;
        public bool m_bEndCineAnimator = true;
        public List<MaskObjectData> m_maskObject;
        public bool m_bMaskFadeIn = true;
        public bool m_bMaskFadeOut = true;
        public bool m_bOnlyMe;
        public bool m_bPause;
        public TutoSpecialState m_tutoSpecialState;
        public bool m_bLockView;
        public bool m_bIsTouchScreenVisible;
        public bool m_bIsStarTimeAnim;
        public bool m_bStartNoGrey;
        public TutoStarAnim m_starAnim;
        public List<TutoArrowData> m_arrowList;
        public PendingCellData m_pendingCellData;
        public float m_maskDelayTime;
        public float m_stepDelayTime;
        /// <summary>
        /// -1 unless the step's VisibleStack attribute supplies a value.
        /// </summary>
        public int m_nVisibleStackMask;
        /// <summary>
        /// Holds "All" after construction, but ReadTutoGridStep always overwrites it: with null,
        /// with an empty string for "NONE", or with the raw text.
        /// </summary>
        public string m_sVisiblesClues;
        public bool m_bVisibleGrid;
        public bool m_bVisibleChest;
        public TutoDrawnTry m_tutoDrawnTry;
        public float m_fProgressCounterValue = -1f;
        public string m_sAnimationCommand;
        public string m_sAvailableTuto;
        public bool m_bRestartLevel;
        public bool m_bRefillPowers;
        public bool m_bSimulateWin;
        public GridController.SimuWinData m_simuWinData;

        public TutoGridStepVisualData()
        {
            m_maskObject = new List<MaskObjectData>();
            m_highlightList = new List<HighlightedObjectData>();
            m_highlightButtonsList = new List<HighlightedObjectData>();
            m_arrowList = new List<TutoArrowData>();
            m_hudModificationList = new List<TutoHudModification>();
            m_blockAnimationList = new List<TutoBlockAnimation>();
            m_bOnlyMe = false;
            m_bPause = false;
            m_starAnim = null;
            m_bLockView = false;
            m_bIsStarTimeAnim = false;
            m_pendingCellData = null;
            m_maskDelayTime = 0f;
            m_stepDelayTime = 0f;
            m_nVisibleStackMask = -1;
            m_bVisibleGrid = true;
            m_bVisibleChest= true;
            m_sVisiblesClues = "All";
            m_fProgressCounterValue = -1f;
            m_sAnimationCommand = null;
            m_sAvailableTuto = null;
            m_bRestartLevel = false;
            m_bRefillPowers = false;
            m_bSimulateWin = false;
        }
        
        /// <summary>
        /// Clears the highlight, mask, block animation and arrow lists. The button highlight list
        /// has its own method and is not cleared here.
        /// </summary>
        public void Destroy()
        {
            DestroyHighligtList();
            DestroyMaskList();
            DestroyAnimation();
            DestroyArrowList();
        }
        /// <summary>
        /// Unlike the other clear methods, this one has no null check; it relies on the constructor
        /// having created the mask list.
        /// </summary>
        public void DestroyMaskList()
        {
            for (int i = 0; i < m_maskObject.Count; i++) { m_maskObject[i] = null; }
            m_maskObject.Clear();
        }

        public void DestroyHighligtList()
        {
            if (m_highlightList != null)
            {
                for (int i = 0; i < m_highlightList.Count; i++) { m_highlightList[i] = null; }
                m_highlightList.Clear();
            }
        }

        public void DestroyButtonHighligtList()
        {
            if (m_highlightButtonsList != null)
            {
                for (int i = 0; i < m_highlightButtonsList.Count; i++) { m_highlightButtonsList[i] = null; }
                m_highlightButtonsList.Clear();
            }
        }

        public void DestroyArrowList()
        {
            if (m_arrowList != null)
            {
                for (int i = 0; i < m_arrowList.Count; i++) { m_arrowList[i]=null; }
                m_arrowList.Clear();
            }
        }

        public void DestroyAnimation()
        {
            if (m_blockAnimationList != null)
            {
                for (int i = 0; i < m_blockAnimationList.Count; i++) { m_blockAnimationList[i] = null; }
                m_blockAnimationList.Clear();
            }
        }
    }

    /// <summary>
    /// A funnel step and name sent to tracking. AtExit decides which CheckTrackingEvent call fires
    /// it, and it defaults to true.
    /// </summary>
    public class TutoTrackingEvent
    {
        public int m_nStep;
        public string m_sName;
        public bool m_bAtExit = true;

        public TutoTrackingEvent(lwXmlReader reader)
        {
            m_nStep = reader.GetAttributeInt("Step", 0);
            m_sName = reader.GetAttribute("Name", string.Empty);
            m_bAtExit = reader.GetAttributeBool("AtExit", true);
        }
    }

    /// <summary>
    /// An arrow placed on a row or column line at a clue and a cell position. The XML constructor
    /// reads the offset with GetAttributeVector2, while the code constructor always uses a zero
    /// offset.
    /// </summary>
    public class TutoArrowData
    {
        public bool bInRow;
        public int nSeqId;
        public int nClueId;
        public float fCellId;
        public int nColorId;
        public float fLength;
        public bool bInversed;
        public int nSpriteId;
        public Vector2 v2Offset;
        public TutoArrowData(lwXmlReader reader)
        {
            bInRow = reader.GetAttributeBool("bRow", false);
            nSeqId = reader.GetAttributeInt("LineId", 0);
            nClueId = reader.GetAttributeInt("Clue", 0);
            fCellId = reader.GetAttributeFloat("Cell", 0f);
            nColorId = reader.GetAttributeInt("ColorId", 0);
            fLength = reader.GetAttributeFloat("Length", 0f);
            bInversed = reader.GetAttributeBool("bInversed", false);
            nSpriteId = reader.GetAttributeInt("SpriteId", 0);
            v2Offset = reader.GetAttributeVector2(Vector2.zero);
        }
        public TutoArrowData(bool _bInRow, int _nSeqId, int _nClueId, float _fCellId, int _nColorId, float _fLength = 0, bool _bInversed = false, int _nSpriteId = 0)
        {
            bInRow = _bInRow;
            nSeqId = _nSeqId;
            nClueId = _nClueId;
            fCellId = _fCellId;
            nColorId = _nColorId;
            fLength = _fLength;
            bInversed = _bInversed;
            nSpriteId = _nSpriteId;
            v2Offset = Vector2.zero;
        }
    }

    /// <summary>
    /// One HUD part and whether this step hides it (true) or shows it again (false).
    /// </summary>
    public class TutoHudModification
    {
        public ClassicHUD.HudTutoPart hudPart;
        public bool bHide;

        public TutoHudModification(ClassicHUD.HudTutoPart _hudPart, bool _bHide)
        {
            hudPart = _hudPart;
            bHide = _bHide;
        }
    }

	/// <summary>
	/// The meaning of sParam depends on element. For Cells built by AddHelpVisualDataInRowOrCol it
	/// looks like "Row:4,1-3,6": a line, then cell positions and ranges.
	/// </summary>
	public class HighlightedObjectData
	{
        public TutoGridElement element;
        public string sParam;
        public byte nColorId;

        public HighlightedObjectData(TutoGridElement _element, string _sParam, byte _nColorId)
        {
            element = _element;
            sParam = _sParam;
            nColorId = _nColorId;
        }
	}

    /// <summary>
    /// Finger guidance read from XML. The press, animation and release times default to 1,
    /// interruption is allowed by default, and the finger is shown by default.
    /// </summary>
    public class FingerData
    {
        public TutoGridElement element;
        public string sParam;
        public byte nColorId;
        public float fPressTime;
        public float fAnimTime;
        public float fReleaseTime;
        public bool bCanBeInterupt;
        public bool bFinger;

        public FingerData(lwXmlReader reader)
        {
            element = reader.GetAttributeEnum<TutoGridElement>("Object", TutoGridElement.Count);
            sParam = reader.GetAttribute("Param");
            nColorId = (byte)reader.GetAttributeInt("ColorId", 0);
            fPressTime = reader.GetAttributeFloat("PressTime", 1f);
            fAnimTime = reader.GetAttributeFloat("AnimTime", 1f);
            fReleaseTime = reader.GetAttributeFloat("ReleaseTime", 1f);
            bCanBeInterupt = reader.GetAttributeBool("CanBeInterupt", true);
            bFinger = reader.GetAttributeBool("Finger", true);
        }
    }

    /// <summary>
    /// Cells shown as pending along one line, with wait, bump, delay and hide timings read from
    /// XML.
    /// </summary>
    public class PendingCellData
    {
        public string m_sParam;
        public int m_nColorId;
        public float m_fWaitTime;
        public float m_fBumpTime;
        public float m_fDelayTime;
        public float m_fHideTime;
        public bool m_bUseCounter;
        public bool m_bCanBeInterupt;

        public PendingCellData(lwXmlReader reader)
        {
            m_sParam = reader.GetAttribute("Param", string.Empty);
            m_nColorId = reader.GetAttributeInt("ColorId", 0);
            m_fWaitTime = reader.GetAttributeFloat("WaitTime", 1f);
            m_fBumpTime = reader.GetAttributeFloat("BumpTime", 1f);
            m_fDelayTime = reader.GetAttributeFloat("DelayTime", 0f);
            m_fHideTime = reader.GetAttributeFloat("HideTime", 0f);
            m_bCanBeInterupt = reader.GetAttributeBool("CanBeInterupt", true);
            m_bUseCounter = reader.GetAttributeBool("UseCounter", false);
        }

        /// <summary>
        /// The parameter takes the form "Row:2/offsets" or "Col:2/offsets". Only the exact text
        /// "Row" selects a row, and any other text selects a column. For a row with width 5, the
        /// first cell is 2*5=10 and the step is 1, so the offsets [0,1,3] give 10, 11, -1, 13. A -1
        /// is inserted wherever consecutive offsets differ by more than 1. For "Col:2" the first
        /// cell is 2 and the step is 5. A parameter without exactly one slash yields an empty list.
        /// </summary>
        public List<int> GetCellList(int nArrayWidth)
        {
            List<int> cellList = new List<int>();
            string[] strings = m_sParam.Split('/');
            if (strings.Length == 2)
            {
                string[] PosStrings = strings[0].Split(':');
                bool bInRow = PosStrings[0] == "Row";
                int nSeqId = int.Parse(PosStrings[1]);
                List<int> cellOffsetList = TutoManager.CreateListFromParam(strings[1], false, true);

                int nFirstCell = bInRow ? nSeqId * nArrayWidth : nSeqId; // First cell od the sequence
                int nSeqOffset = bInRow ? 1 : nArrayWidth;
                int nLastCId = -1;
                for (int i = 0; i < cellOffsetList.Count; i++)
                {
                    if (nLastCId != -1 && Mathf.Abs(cellOffsetList[i] - nLastCId) > 1)
                    {
                        cellList.Add(-1);
                    }
                    cellList.Add((nFirstCell) + cellOffsetList[i] * nSeqOffset);
                    nLastCId = cellOffsetList[i];
                }
            }
            return (cellList);
        }
    }

    /// <summary>
    /// One mask target: the element kind, its parameter, the padding offset, and whether the mask
    /// stays after the step exits.
    /// </summary>
    public class MaskObjectData
    {
        public TutoMaskElement element;
        public string sParam;
        public float fOffset;
        public bool bKeepMaskOnExit;

        public MaskObjectData(TutoMaskElement _element, string _sParam, float _fOffset = fDEFAULT_MASK_OFFSET, bool _bKeepMaskOnExit = false)
        {
            element = _element;
            sParam = _sParam;
            fOffset = _fOffset;
            bKeepMaskOnExit = _bKeepMaskOnExit;
        }
    }

	/// <summary>
	/// A line animation given by row or column, sequence index, size, step text and color. The code
	/// constructor leaves m_eErrorType at the enum's zero value, not the Count used when the XML
	/// attribute is missing.
	/// </summary>
	public class TutoBlockAnimation
	{
        public bool m_bRow;
        public int m_nSeqId;
        public int m_nSize;
        public int m_nColorId;
        public string m_sStep;
        public GameEnums.ErrorType m_eErrorType;

        public TutoBlockAnimation(lwXmlReader reader)
        {
            m_bRow = reader.GetAttributeBool("bRow", true);
            m_nSeqId = reader.GetAttributeInt("LineId", 0);
            m_nSize = reader.GetAttributeInt("Size", 1);
            m_sStep = reader.GetAttribute("Step");
            m_nColorId = reader.GetAttributeInt("ColorId", 0);
            m_eErrorType = reader.GetAttributeEnum<GameEnums.ErrorType>("ErrorType", GameEnums.ErrorType.Count);
        }

        public TutoBlockAnimation(bool bRow, int nSeqId, int nSize, string sStep, int nColorId)
        {
            m_bRow = bRow;
            m_nSeqId = nSeqId;
            m_nSize = nSize;
            m_sStep = sStep;
            m_nColorId = nColorId;
        }
	};

    /// <summary>
    /// A cell special state and a parameter string read from a BRICKS element.
    /// </summary>
    public class TutoChallengeBricksUpdate
    {
        public GameEnums.CellSpecialState m_eCellState;
        public string m_sParam;

        public TutoChallengeBricksUpdate(lwXmlReader reader)
        {
            m_eCellState = reader.GetAttributeEnum<GameEnums.CellSpecialState>("eCellState", GameEnums.CellSpecialState.Count);
            m_sParam = reader.GetAttribute("Param", string.Empty);
        }
    };

    /// <summary>
    /// m_bLose is set from the STARANIM element's Param, which defaults to true there.
    /// </summary>
    public class TutoStarAnim
    {
        public bool m_bLose;

        public TutoStarAnim()
        {
        }
    }

    /// <summary>
    /// Count is the value the readers return when the Object attribute is missing.
    /// </summary>
    public enum TutoGridElement : int
    {
        Clue,
        Cells,
        Button,
        BouncingClues,
        ErrorType,
        Count
    }

    /// <summary>
    /// Count is likewise the fallback value when a MASK element has no Object attribute.
    /// </summary>
    public enum TutoMaskElement : int
    {
        Row,
        Col,
        Cells,
        Clues,
        Button,
        LockCell,
        Grid,
        Bricks,
        PowerLastTurn,
        ErrorType,
        Count
    }

    /// <summary>
    /// None is the default when the TutoSpecialPowerUp attribute is absent.
    /// </summary>
    public enum TutoSpecialState : int
    {
        None,
        Start,
        End,
        Count
    };

    /// <summary>
    /// Uses the same "Row:n/offsets" layout as PendingCellData, but inserts no -1 gap markers.
    /// </summary>
    public class TutoDrawnTry
    {
        public int m_nColorId;
        public string m_sParam;

        public TutoDrawnTry(lwXmlReader reader)
        {
            m_sParam = reader.GetAttribute("Param", string.Empty);
            m_nColorId = reader.GetAttributeInt("ColorId", 0);
        }

        /// <summary>
        /// For "Col:1" with width 4 and offsets [0,2], the first cell is 1 and the step is 4, which
        /// gives 1 and 9. Only the exact text "Row" selects a row.
        /// </summary>
        public List<int> GetCellList(int nArrayWidth)
        {
            List<int> cellList = new List<int>();
            string[] strings = m_sParam.Split('/');
            if (strings.Length == 2)
            {
                string[] PosStrings = strings[0].Split(':');
                bool bInRow = PosStrings[0] == "Row";
                int nSeqId = int.Parse(PosStrings[1]);
                List<int> cellOffsetList = TutoManager.CreateListFromParam(strings[1], false, false);

                int nFirstCell = bInRow ? nSeqId * nArrayWidth : nSeqId; // First cell od the sequence
                int nSeqOffset = bInRow ? 1 : nArrayWidth;
                for (int i = 0; i < cellOffsetList.Count; i++)
                {
                    cellList.Add((nFirstCell) + cellOffsetList[i] * nSeqOffset);
                }
            }
            return (cellList);
        }
    }

    /// <summary>
    /// Error help for a step. m_sPriorTxtId is copied from the step's popup by ParseStep, the
    /// timers default to 2, and the error counter starts at 0.
    /// </summary>
    public class TutoAlternative
    {
        public string m_sParam;
        public string m_sTxtId;
        public string m_sPriorTxtId;
        public string m_sMaskTxtId;
        public int m_nErrorCount;
        public float m_fTimerOn;
        public float m_fTimerOff;
        
        public TutoAlternative(lwXmlReader reader)
        {
            m_sTxtId = reader.GetAttribute("TxtId");
            m_sMaskTxtId = reader.GetAttribute("MaskTxtId");
            m_sParam = reader.GetAttribute("Param");
            m_fTimerOn = reader.GetAttributeFloat("TimerOn", 2f);
            m_fTimerOff = reader.GetAttributeFloat("TimerOff", 2f);
            m_nErrorCount = 0;
        }

        public string GetText(bool bMask)
        {
            // A true bMask selects the mask text id; otherwise the plain text id is looked up.
            return (GameSingleton.instance.langManager.GetString(bMask ? m_sMaskTxtId : m_sTxtId));
        }
	}

    /// <summary>
    /// The Errors attribute defaults to -1, so a WIN with any non-negative error count does not
    /// qualify unless the attribute is given.
    /// </summary>
    public class CompleteAlternativeTuto
    {
        public string m_sTutoId;
        public string m_sAlternativeTxt;
        public int m_nErrorCount;

        public CompleteAlternativeTuto(lwXmlReader reader)
        {
            m_sTutoId = reader.GetAttribute("Id", string.Empty);
            m_nErrorCount = reader.GetAttributeInt("Errors", -1);
            m_sAlternativeTxt = reader.GetAttribute("AlternativeTxt", string.Empty);
        }
    }


    /// <summary>
    /// Appends to the same mask list that the MASK elements fill, so the mask is sent with the next
    /// step event that carries this visual data.
    /// </summary>
    public void AddMask(MaskObjectData mask)
    {
        m_visualGridStepData.m_maskObject.Add(mask);
    }

    /// <summary>
    /// Fires only when the tracking event's m_bAtExit equals the argument. The default false means
    /// entry, and true means exit.
    /// </summary>
    public void CheckTrackingEvent(bool bAtExit = false)
    {
        if (m_tutoTrackingEvent != null && m_tutoTrackingEvent.m_bAtExit == bAtExit)
        {
            GameSingleton.instance.tracking.EventFunnel(m_tutoTrackingEvent.m_nStep, m_tutoTrackingEvent.m_sName);
        }
    }

    void CallEvent(TutoManager.TutorialEvent nEvent, string sTutoId, int nNumStep, object data)
    {
        if (m_cbkEvent != null)
        {
            m_cbkEvent(nEvent, sTutoId, nNumStep, data);
        }
    }

    /// <summary>
    /// Returns a mask only when m_bComputeHighlightForNextStep is set and the event is ERROR, whose
    /// data must be an ErrorData. For an error on cell 17, the result is a Cells mask with param
    /// "17" and offset 1.5. Every other case returns null.
    /// </summary>
    public MaskObjectData GetMaskForNextStep(LevelController.LevelEvent lvlEvent, GridModel gridModel, object data)
    {
        if (m_bComputeHighlightForNextStep)
        {
            switch (lvlEvent)
            {
                case LevelController.LevelEvent.ERROR:
                    GridController.ErrorData error = (GridController.ErrorData)data;
                    return (new MaskObjectData(TutoMaskElement.Cells, error.nCellId.ToString(), fDEFAULT_MASK_OFFSET));
            }
        }
        return (null);
    }

    void CheckIfEventChangeMask(LevelController.LevelEvent lvlEvent, GridModel gridModel, object data, bool bIsMask, TutoHelpData helpData, TutoGrid.ErrorHelpArray checkError)
    {
        switch (lvlEvent)
        {
            // The LOCK data must be a LockData; every LockCell mask gets its parameter rebuilt
            // from the locked cells.
            case LevelController.LevelEvent.LOCK:
                for (int i = 0; i < m_visualGridStepData.m_maskObject.Count; i++)
                {
                    if (m_visualGridStepData.m_maskObject[i].element == TutoMaskElement.LockCell)
                    {
                        GridController.LockData locked = (GridController.LockData)data;
                        m_visualGridStepData.m_maskObject[i].sParam = TutoManager.CreateParamFromList(locked.lockList);
                    }
                }
                break;
            // The ASK_HELP data must be a Solver.MoveResult. The highlights, arrows and button
            // highlights are cleared first so that repeated calls do not stack up. The popup must
            // exist, because its text is replaced here.
            case LevelController.LevelEvent.ASK_HELP:
                Solver.MoveResult moveResult = ((Solver.MoveResult)data);
                m_visualGridStepData.DestroyHighligtList();
                m_visualGridStepData.DestroyArrowList();
                m_visualGridStepData.m_highlightButtonsList.Clear();

                m_visualGridStepData.m_popupData.SetText(GenerateAskHelpPopupText(moveResult, helpData));
                // When the move draws cells, those cells are highlighted; otherwise only the color
                // button is highlighted, and only if the help data asks for it.
                if (moveResult.drawnCells.Length > 0)
                {
                    AddHelpVisualDataInRowOrCol(moveResult, gridModel, moveResult.isSequenceInRow);
                }
                else if(helpData != null && helpData.m_bUseColorButton)
                {
                    m_visualGridStepData.m_highlightButtonsList.Add(new HighlightedObjectData(TutoGridElement.Button, "Color", 0));
                }
                break;
        }
    }

    void AddHelpVisualDataInRowOrCol(Solver.MoveResult moveResult, GridModel gridModel, bool bRow)
    {
        string sParam = string.Empty;
        int nSeqBegin = -1;
        int nSeqEnd = -1;
        for (int i = 0; i < moveResult.drawnCells.Length; i++)
        {
            int nCellId = moveResult.drawnCells[i];
            int nSeqId = bRow ? gridModel.GetCellX(nCellId) : gridModel.GetCellY(nCellId);
            if (nSeqBegin == -1) { nSeqBegin = nSeqId; nSeqEnd = nSeqId; }
            else
            {
                if (nSeqEnd != nSeqId + 1 && nSeqEnd != nSeqId - 1)
                {
                    AddCellRange(ref sParam, nSeqBegin, nSeqEnd);
                    nSeqBegin = nSeqId;
                }
                nSeqEnd = nSeqId;
            }
        }
        AddCellRange(ref sParam, nSeqBegin, nSeqEnd);

        // The line index is derived from the first drawn cell: division by the grid width gives
        // the row, and the remainder gives the column.
        int nSeqIdHighlight = (int)(bRow ? (moveResult.drawnCells[0] / gridModel.nGridWidth) : (moveResult.drawnCells[0] % gridModel.nGridWidth));
        string sHighlightParam = (bRow ? "Row" : "Col") + ":" + nSeqIdHighlight + "," + sParam;
        m_visualGridStepData.m_highlightList.Add(new HighlightedObjectData(TutoGridElement.Cells, sHighlightParam, moveResult.colorId));

        // Detail clue
        int[] clueHintsIds = ComputeDetailsHintsList(gridModel, moveResult, nSeqIdHighlight);
        string sClueTop = string.Empty;
        if (clueHintsIds != null && clueHintsIds.Length > 0)
        {
            for (int i = 0; i < clueHintsIds.Length; i++)
            {
                sClueTop += "," + clueHintsIds[i];
            }
        }
        // For the same example, with hints 2 and 5, the bouncing clue parameter is "Row:4,2,5".
        m_visualGridStepData.m_highlightList.Add(new HighlightedObjectData(TutoGridElement.BouncingClues, ((bRow ? "Row" : "Col") + ":" + nSeqIdHighlight + sClueTop), moveResult.colorId));
    }

    /// <summary>
    /// Collects distinct hint ids, kept in the order they first appear. nSeqId is passed by ref
    /// into every call, so any value the callee writes carries into the next iteration.
    /// </summary>
    public static int[] ComputeDetailsHintsList(GridModel model, Solver.MoveResult moveResult, int nSeqId)
    {
        List<int> hints = new List<int>();
        for (int i = 0; i < moveResult.drawnCells.Length; i++)
        {
            int nHintId = GridModel.GetCellCorrespondingHint(model, moveResult.drawnCells[i], moveResult.isSequenceInRow, moveResult.colorId, ref nSeqId);
            if (!hints.Contains(nHintId))
            {
                hints.Add(nHintId);
            }
        }
        return (hints.ToArray());
    }

    /// <summary>
    /// Returns an empty string when there is no help data. With no drawn cells, it uses the color
    /// button text if enabled and an empty string otherwise. Any other move gets the tactic text.
    /// </summary>
    string GenerateAskHelpPopupText(Solver.MoveResult moveResult, TutoHelpData helpData)
    {
        if (helpData == null)
        {
            return (string.Empty);
        }

        lwLanguageManager tmpLangMgr = GameSingleton.instance.langManager;
        if (moveResult.drawnCells.Length == 0)
        {
            if (helpData.m_bUseColorButton)
            {
                return (tmpLangMgr.GetString(helpData.m_sColorButtonTxtId));
            }
            return (string.Empty);
        }
        return (helpData.GetTacticText(moveResult));
    }

    /// <summary>
    /// Appends "n" for a single position or "a-b" for a range, with a comma before every entry
    /// except the first.
    /// </summary>
    void AddCellRange(ref string sData, int nBegin, int nEnd)
    {
        if (sData != string.Empty) { sData += ","; }
        sData += (nBegin == nEnd ? nBegin.ToString() : nBegin + "-" + nEnd);
    }

    void CheckIfEventLaunchTutoEvent(LevelController.LevelEvent lvlEvent, GridModel gridModel, object data)
    {
        switch (lvlEvent)
        {
            case LevelController.LevelEvent.ERROR:

                break;
        }
    }

    /// <summary>
    /// Returns true when the cell is not at either end of its column (Col shape) or row (Row
    /// shape), and every other cell in that line has nColorId. For example, in a 5-cell column with
    /// nY 2 and the other four cells all of color 3, a call with color 3 returns true. errorData is
    /// filled with column values first and overwritten for rows. Any other shape returns false.
    /// </summary>
    public static bool IsDeltaZeroError(GridController.DrawingShape shape, int nCellId, byte nColorId, GridModel gridModel, ref ErrorDataTools.DeltaZeroErrorData errorData )
    {
        int nX = gridModel.GetCellX(nCellId);
        int nY = gridModel.GetCellY(nCellId);
        errorData.bInRow = false;
        errorData.nErrorId = nY;
        errorData.nSeqId = nX;
        if (shape == GridController.DrawingShape.Col)
        {
            CellModel[] CellArray = gridModel.cellArray.GetColCellArray(nX);

            bool bIsDeltaZero = true;
            // Border cells are never deltazero
            if (nY == 0 || nY == CellArray.Length - 1) { return (false); } // first or last     
            for (int i = 0; i < CellArray.Length; i++)
            {
                if (i != nY && CellArray[i].colorIndex != nColorId)
                {
                    bIsDeltaZero = false;
                }
            }
            if (bIsDeltaZero)
            {
                return (true);
            }
        }
        if (shape == GridController.DrawingShape.Row)
        {
            errorData.bInRow = true;
            errorData.nErrorId = nX;
            errorData.nSeqId = nY;

            CellModel[] CellArray = gridModel.cellArray.GetRowCellArray(nY);
            // Border cells are never deltazero
            if (nX == 0 || nX == CellArray.Length - 1) { return (false); } // first or last
            for (int i = 0; i < CellArray.Length; i++)
            {
                if (i != nX && CellArray[i].colorIndex != nColorId)
                {
                    return (false);
                }
            }
            return (true);
        }
        return (false);
    }

    void CheckAlternativeTutoComplete(LevelController.LevelEvent lvlEvent, GridModel gridModel, object data, ref string sAlternativeComplete)
    {
        // On a WIN the data must be an int error count. With Errors="2", a win with 1 error sets
        // sAlternativeComplete to the tuto id, and a win with 3 errors leaves it unchanged.
        if (lvlEvent == LevelController.LevelEvent.WIN && m_completeAlternative != null)
        {
            int nErrorCount = (int)data;
            if (nErrorCount <= m_completeAlternative.m_nErrorCount)
            {
                sAlternativeComplete = m_completeAlternative.m_sTutoId;
            }
        }
    }
};

/*
 * Holds one tutorial trigger condition read from XML (a type, a parameter string and a type id)
 * and decides whether it is met in three situations: a general grid check against tutorial
 * progress, save data, power-ups and the level; an end-of-level check with a completed-level count
 * or an average error; and a per-event check when the level raises a LevelEvent. DRAW conditions
 * consume their parameter: each check rewrites m_sParam with the cell ids still missing, so later
 * checks only wait for those. Reset restores the parameter read at load time and clears m_bDone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutoConditionData
{
    public TutoConditionData.TutoConditionType m_type;

    /// <summary>
    /// Working parameter; DRAW level-event checks overwrite it with the ids still to be drawn, so
    /// it can differ from m_sInitialParam.
    /// </summary>
    public string m_sParam;

    /// <summary>
    /// Copy of the loaded parameter kept so Reset can undo the rewrites made through CompareList.
    /// </summary>
    public string m_sInitialParam;

    /// <summary>
    /// For LevelEvent conditions this holds the event's enum name, compared as text with
    /// LevelEvent.ToString().
    /// </summary>
    public string m_sTypeId;

    /// <summary>
    /// Cleared by the constructor and by Reset; nothing else in this class sets it.
    /// </summary>
    public bool m_bDone;

    public TutoConditionData(TutoConditionData.TutoConditionType type, string sTypeId, string sData)
    {
        this.m_type = type;
        this.m_sTypeId = sTypeId;
        this.m_sParam = sData;
        this.m_sInitialParam = this.m_sParam;
        this.m_bDone = false;
    }

    public static TutoConditionData ReadTutoConditionType(lwXmlReader reader)
    {
        // Count is passed as the fallback type for a missing or unparsable Type attribute; Count
        // falls into the default branch of IsTutoGridConditionDone and so counts as met there.
        TutoConditionData.TutoConditionType type = reader.GetAttributeEnum<TutoConditionData.TutoConditionType>("Type", TutoConditionData.TutoConditionType.Count);
        string sParam = reader.GetAttribute("Param");
        string sTypeId = reader.GetAttribute("TypeId");
        return new TutoConditionData(type, sTypeId, sParam);
    }

    /// <summary>
    /// Takes the list by ref so that setting it to null at the end clears the caller's reference;
    /// null entries are skipped.
    /// </summary>
    public static void DestroyArray(ref List<TutoConditionData> list)
    {
        if (list == null)
        {
            return;
        }
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != null)
            {
                list[i].Destroy();
            }
        }
        list = null;
    }

    public void Reset()
    {
        this.m_sParam = this.m_sInitialParam;
        this.m_bDone = false;
    }

    public void Destroy()
    {
    }

    /// <summary>
    /// Each case reads m_sParam in its own format; cases with an unusable parameter mostly return
    /// false rather than throwing, except LevelComplete, which uses int.Parse.
    /// </summary>
    public bool IsTutoGridConditionDone(TutoManager mng, GameSave gameSave, ShuffleManager shuffle, LevelModel level)
    {
        switch (this.m_type)
        {
            case TutoConditionData.TutoConditionType.TutoDone:
                return mng.IsTutoComplete(this.m_sParam);
            case TutoConditionData.TutoConditionType.ExcludeTuto:
                return !mng.IsTutoStarted(this.m_sParam);
            case TutoConditionData.TutoConditionType.TutoStep:
            {
                // Expects "key|step", e.g. "Intro|2" asks whether step 2 of tutorial "Intro" is
                // currently playing; a wrong part count or a negative or unparsable step
                // (ParseIntSafe falls back to -1) yields false.
                string[] parts = this.m_sParam.Split('|');
                if (parts.Length == 2)
                {
                    string sTutoKey = parts[0];
                    int nStep = lwParseTools.ParseIntSafe(parts[1], -1);
                    if (nStep >= 0)
                    {
                        return mng.IsPlayingCurrentTutoStep(sTutoKey, nStep);
                    }
                }
                return false;
            }
            case TutoConditionData.TutoConditionType.LevelComplete:
                return gameSave != null && this.IsTutoGridConditionDoneWithCompleteLevel(gameSave.m_nLevelCompleteCount);
            case TutoConditionData.TutoConditionType.AverageError:
                // Never met here; an AverageError condition is only satisfied through
                // IsTutoGridEndLevelConditionDone with ERROR_AVERAGE.
                return false;
            case TutoConditionData.TutoConditionType.PowerUp:
            {
                // Reveal is the fallback when the parameter does not parse, and Reveal
                // additionally requires the current reveal power to be the random kind.
                GameEnums.Power power = lwParseTools.ParseEnumSafe<GameEnums.Power>(this.m_sParam, GameEnums.Power.Reveal);
                CardModel cardModel = shuffle != null ? shuffle.cardModel : null;
                if (cardModel == null || !cardModel.HasCurrentPower(power, 0))
                {
                    return false;
                }
                if (power == GameEnums.Power.Reveal)
                {
                    return cardModel.IsCurrentPowerRevealRandom(0);
                }
                return true;
            }
            case TutoConditionData.TutoConditionType.Brick:
            {
                GameEnums.GridBrick brick = lwParseTools.ParseEnumSafe<GameEnums.GridBrick>(this.m_sParam, GameEnums.GridBrick.Freeze);
                return level != null && level.HasBrick(brick);
            }
            case TutoConditionData.TutoConditionType.LevelName:
                return !string.IsNullOrEmpty(this.m_sParam) && level != null && this.m_sParam == level.sLevelName;
            case TutoConditionData.TutoConditionType.TutoName:
                return !string.IsNullOrEmpty(this.m_sParam) && level != null && this.m_sParam == level.sTutoName;
            case TutoConditionData.TutoConditionType.LevelEvent:
            case TutoConditionData.TutoConditionType.Never:
                return false;
            // Reached by Timer and Count, which therefore count as met in this general check.
            default:
                return true;
        }
    }

    /// <summary>
    /// True for Timer and for LevelEvent conditions whose type id names CLOSE_POPUP, DRAW,
    /// TOUCH_OFF or TOUCH_ON; an unparsable id becomes Count and returns false.
    /// </summary>
    public bool IsEventToBeSimulated()
    {
        switch (this.m_type)
        {
            case TutoConditionData.TutoConditionType.Timer:
                return true;
            case TutoConditionData.TutoConditionType.LevelEvent:
            {
                LevelController.LevelEvent levelEvent = lwParseTools.ParseEnumSafe<LevelController.LevelEvent>(this.m_sTypeId, LevelController.LevelEvent.Count);
                return levelEvent == LevelController.LevelEvent.CLOSE_POPUP
                    || levelEvent == LevelController.LevelEvent.DRAW
                    || levelEvent == LevelController.LevelEvent.TOUCH_OFF
                    || levelEvent == LevelController.LevelEvent.TOUCH_ON;
            }
            default:
                return false;
        }
    }

    public bool IsTutoGridEndLevelConditionDone(TutoManager.EndLevelTutoCheck check, object data)
    {
        switch (check)
        {
            case TutoManager.EndLevelTutoCheck.COMPLETED_LEVEL:
                // The data object is unboxed directly, so the caller must pass an int for
                // COMPLETED_LEVEL and a float for ERROR_AVERAGE or the cast throws.
                return this.IsTutoGridConditionDoneWithCompleteLevel((int)data);
            case TutoManager.EndLevelTutoCheck.ERROR_AVERAGE:
                return this.IsTutoGridConditionDoneWithAverageError((float)data);
            default:
                return false;
        }
    }

    public bool IsLevelEventGridConditionDone(LevelController.LevelEvent lvlEvent, TutoManager.GridInfo gridInfo, object data)
    {
        // Only handles the event this condition names; the data object's type depends on the event
        // and is cast per case below.
        if (this.m_type == TutoConditionData.TutoConditionType.LevelEvent && lvlEvent.ToString() == this.m_sTypeId)
        {
            switch (lvlEvent)
            {
                case LevelController.LevelEvent.DRAW:
                {
                    GridController.DrawnData drawnData = (GridController.DrawnData)data;
                    // With no parameter any player-made drawing satisfies the condition.
                    if (string.IsNullOrEmpty(this.m_sParam))
                    {
                        return drawnData.bPlayerAction;
                    }
                    List<int> toDoList = TutoManager.CreateListFromParam(this.m_sParam, true, false);
                    if (this.CompareList(toDoList, drawnData.GetDrawnIdList(false), out this.m_sParam))
                    {
                        return true;
                    }
                    return this.CompareList(toDoList, gridInfo.m_gridModel.cellArray.GetDrawnList(), out this.m_sParam);
                }
                case LevelController.LevelEvent.CRITICALMODE:
                {
                    // Parameter is read as a bool with true as the fallback, and the event's bool
                    // data must equal it.
                    bool bCritical = lwTools.ReadBool(this.m_sParam, true);
                    return bCritical == (bool)data;
                }
                case LevelController.LevelEvent.ERROR_TYPE:
                {
                    GameEnums.ErrorType errorType = (GameEnums.ErrorType)data;
                    GameEnums.ErrorType expectedType = lwParseTools.ParseEnumSafe<GameEnums.ErrorType>(this.m_sParam, GameEnums.ErrorType.Count);
                    return errorType == expectedType;
                }
                case LevelController.LevelEvent.ERROR:
                {
                    GridController.ErrorData errorData = (GridController.ErrorData)data;
                    // Invalid errors never count, whatever the parameter.
                    if (!errorData.bValidError)
                    {
                        return false;
                    }
                    if (!string.IsNullOrEmpty(this.m_sParam))
                    {
                        if (this.m_sParam == "Delta")
                        {
                            ErrorDataTools.DeltaZeroErrorData deltaData = new ErrorDataTools.DeltaZeroErrorData();
                            return TutoGridStep.IsDeltaZeroError(errorData.drawingShape, errorData.nCellId, errorData.nColorId, gridInfo.m_gridModel, ref deltaData);
                        }
                        if (this.m_sParam == "Bonus")
                        {
                            return gridInfo.m_pointsCellManager.GetCell(errorData.nCellId) != null;
                        }
                        if (this.m_sParam == "Power")
                        {
                            return gridInfo.m_powerCellManager.GetCell(errorData.nCellId) != null;
                        }
                        if (this.m_sParam == "PowerOn")
                        {
                            return gridInfo.m_gridController.bIsInPowerSelection;
                        }
                        // "Cells:4,12" matches an error on cell 4 or 12 by comparing the id as
                        // text; a bare "Cells:" is not longer than 6 characters and falls through
                        // to true, as does any unrecognised parameter.
                        if (this.m_sParam.Length > 6 && this.m_sParam.Substring(0, 6) == "Cells:")
                        {
                            string[] cellIds = this.m_sParam.Substring(6).Split(',');
                            string sCellId = errorData.nCellId.ToString();
                            for (int i = 0; i < cellIds.Length; i++)
                            {
                                if (cellIds[i] == sCellId)
                                {
                                    return true;
                                }
                            }
                            return false;
                        }
                    }
                    return true;
                }
                case LevelController.LevelEvent.START_INPUTS:
                {
                    if (string.IsNullOrEmpty(this.m_sParam))
                    {
                        return true;
                    }
                    string[] parts = this.m_sParam.Split('|');
                    // Only the part before the first "|" is inspected; "NeedPowerUp" makes the
                    // result the event's bool data.
                    if (parts[0] == "NeedPowerUp")
                    {
                        return (bool)data;
                    }
                    return true;
                }
                default:
                    // For all other events the only recognised parameter excludes the case where
                    // the grid controller is on its last color.
                    if (this.m_sParam == "ExcludeLastColor")
                    {
                        return !gridInfo.m_gridController.bIsInLastColor;
                    }
                    return true;
            }
        }
        // Passing Count as the event re-checks a DRAW condition against the grid model's drawn
        // cells without a new draw event; an empty parameter or a missing grid model gives false.
        if (this.m_type == TutoConditionData.TutoConditionType.LevelEvent && lvlEvent == LevelController.LevelEvent.Count)
        {
            LevelController.LevelEvent levelEvent = lwParseTools.ParseEnumSafe<LevelController.LevelEvent>(this.m_sTypeId, LevelController.LevelEvent.Count);
            if (levelEvent == LevelController.LevelEvent.DRAW)
            {
                if (string.IsNullOrEmpty(this.m_sParam))
                {
                    return false;
                }
                List<int> toDoList = TutoManager.CreateListFromParam(this.m_sParam, true, false);
                if (gridInfo.m_gridModel != null)
                {
                    return this.CompareList(toDoList, gridInfo.m_gridModel.cellArray.GetDrawnList(), out this.m_sParam);
                }
                return false;
            }
        }
        return false;
    }

    private bool IsTutoGridConditionDoneWithCompleteLevel(int nLevelCount)
    {
        if (this.m_type != TutoConditionData.TutoConditionType.LevelComplete)
        {
            return false;
        }
        // int.Parse throws if the parameter is not an integer; with "3", a count of 3 or more
        // passes.
        int nRequired = int.Parse(this.m_sParam);
        return nLevelCount >= nRequired;
    }

    private bool IsTutoGridConditionDoneWithAverageError(float fAverageError)
    {
        if (this.m_type != TutoConditionData.TutoConditionType.AverageError)
        {
            return false;
        }
        // Parsed with the invariant culture so "0.5" reads the same on every locale; -1 is treated
        // as no average and never passes, otherwise e.g. 0.3 against "0.5" passes.
        float fMaxError = float.Parse(this.m_sParam, System.Globalization.CultureInfo.InvariantCulture);
        return fAverageError != -1f && fAverageError <= fMaxError;
    }

    private bool CompareList(List<int> toDoList, List<int> doneList, out string sLeftList)
    {
        sLeftList = string.Empty;
        for (int i = toDoList.Count - 1; i >= 0; i--)
        {
            if (doneList.Contains(toDoList[i]))
            {
                toDoList.Remove(toDoList[i]);
            }
            else
            {
                // Comparing with string.Empty keeps a comma out of the front of the list.
                if (sLeftList != string.Empty)
                {
                    sLeftList += ",";
                }
                sLeftList += toDoList[i].ToString();
            }
        }
        return toDoList.Count == 0;
    }

    /// <summary>
    /// LevelEvent and Timer are the types IsEventToBeSimulated can report; Count serves as the
    /// parse fallback for an unknown Type.
    /// </summary>
    public enum TutoConditionType
    {
        LevelEvent,
        Timer,
        TutoDone,
        ExcludeTuto,
        TutoStep,
        LevelComplete,
        LevelName,
        TutoName,
        PowerUp,
        AverageError,
        Brick,
        Never,
        Count
    }
}

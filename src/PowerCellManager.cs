/*
 * Tracks power cells placed on the grid for a card's powers, and one charge counter per power that
 * fills as the player draws cells. CheckForNewCells feeds the counters from each player move. In
 * AllPowerThenBack mode it triggers at once; otherwise it raises a filled callback and leaves
 * triggering to TriggerPower. Placing a power picks free cells through the inherited free-cell
 * function, adds CellData entries, and enables each power view after an optional animation
 * coroutine. Update also counts down the placed cells and removes those whose moves run out,
 * clearing their bonus from the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PowerCellManager : BonusCellManager<int>
{
    #region Delegates
    public delegate IEnumerator OnMoveToGridRoutine(int nCellId, int nPowerIndex, Action action);
    public delegate void OnPowerFilled(int nPower);
    #endregion

    #region Members
    /// <summary>
    /// Holds the cell ids chosen for the latest power placement, which is also exposed as
    /// nBusyCellList.
    /// </summary>
    List<int> m_nBonusPossibleList = new List<int>();
    PowerUpManager m_powerManager;

    CardModel m_card;
    int m_nPowerCount = 1;

    /// <summary>
    /// One charge counter per card power, counted in drawn cells and compared with the card's
    /// current power pace. It stays null when the card is null.
    /// </summary>
    protected int[] m_nCycleCellCountArray;

    OnPowerFilled m_onPowerFilledCbk;
    #endregion

    #region Properties
    public List<int> nBusyCellList { get { return m_nBonusPossibleList; } }
    public int nPowerCount { get { return m_nPowerCount; } }
    #endregion

    #region Methods

    //Constructor
    public PowerCellManager(CardModel card, PowerUpManager powerManager, GetFreeCellDelegate getFreeCellIdFunction, OnPowerFilled onPowerFilledCbk = null)
      : base(getFreeCellIdFunction)
    {
        m_powerManager = powerManager;
        m_card = card;
        m_onPowerFilledCbk = onPowerFilledCbk;
        if (m_card != null)
        {
            m_nPowerCount = m_card.GetCurrentPowerCount();
            m_nCycleCellCountArray = new int[m_nPowerCount];
            for (int i = 0; i < m_nPowerCount; i++)
            {
                m_nCycleCellCountArray[i] = 0;
            }
        }
        else
            m_nPowerCount = 0;
    }

    /*  VIEW / CONTROLLER */
    //Update
    public bool Update(bool bPlayerMove, int nCellsDrawn, OnMoveToGridRoutine animRoutine, Action<int> actionByCell, Action<List<int>> actionCells)
    {
        // Cell lifetimes and charge counters change only on player moves, so calls without one
        // return false.
        if (bPlayerMove)
        {
            for (int i = 0; i < m_cells.Count; i++)
            {
                bool bNeedToRefresh = m_cells[i].Update();
                if (bNeedToRefresh)
                {
                    UpdateBonusCell(m_cells[i], CellAction.None);
                    if (m_cells[i].nMoves <= 0)
                    {
                        m_cellsModel.UpdateBonusCell(m_cells[i].nId, CellModel.BonusType.None);
                        // The decrement keeps the loop index on the element that moved into slot i
                        // after the removal.
                        m_cells.RemoveAt(i--);
                    }
                }
            }
        }

        // The result is true only when a power was triggered, which only the AllPowerThenBack path
        // of CheckForNewCells can do.
        return (bPlayerMove && CheckForNewCells(nCellsDrawn, animRoutine, actionByCell, actionCells));
    }

    //Get cycle progress
    public float GetCycleProgress(int nPowerIdx)
    {
        if ((m_card == null) || (nPowerIdx < 0) || (nPowerIdx >= m_nPowerCount))
            return 0;
        // Example: a counter of 3 with a pace of 6 gives 0.5. In AllPowerThenBack mode, counter 0
        // is not capped, so the result can go above 1.
        return ((float)m_nCycleCellCountArray[nPowerIdx]) / ((float)m_card.GetCurrentPowerPace());
    }

    /*  Logical Methods */
    //Add Start Cells
    public bool AddStartCells(OnMoveToGridRoutine animRoutine, Action<int> actionByCell, Action<List<int>> actionFreeCell = null, int nForcedPowerCellId = -1, int nPowerIdx = -1)
    {
        if (m_card == null)
            return false;

        // A forced cell id replaces the candidate list with that single cell and places one power
        // right away, without asking for free cells.
        if (nForcedPowerCellId >= 0)
        {
            if (m_nBonusPossibleList == null)
                m_nBonusPossibleList = new List<int>();
            else
                m_nBonusPossibleList.Clear();
            m_nBonusPossibleList.Add(nForcedPowerCellId);
            CreatePowerCellFromList(1, animRoutine, actionByCell, nPowerIdx);
            if (actionFreeCell != null)
                actionFreeCell(m_nBonusPossibleList);
        }
        else
        {
            // A specific power index places one cell, except in AllPowerThenBack mode, where every
            // power gets a cell.
            int nCellCount = ((nPowerIdx >= 0) && (GameParams.POWER_TRIGGER_TYPE != GameEnums.PowerTriggertype.AllPowerThenBack)) ?
                1 : m_nPowerCount;
            // The list handed to this callback becomes m_nBonusPossibleList before any cells are
            // created from it.
            m_getFreeCellIdFunction(nCellCount, true/* avoidFinalCell*/, true, (List<int> nCellList) =>
            {
                m_nBonusPossibleList = nCellList;
                CreatePowerCellFromList(nCellCount, animRoutine, actionByCell, nPowerIdx);
                if (actionFreeCell != null)
                    actionFreeCell(m_nBonusPossibleList);
            });
        }
        // Returns true as soon as placement is requested, however many cells the free-cell
        // function later supplies.
        return true;
    }

    public void ParseAllCellData(Action<CellData> cellCbk)
    {
        if(cellCbk != null)
        {
            int nCellCount = m_cells.Count;
            for (int i = 0; i < nCellCount; i++)
            {
                cellCbk(m_cells[i]);
            }
        }
    }

    //Can Trigger Power?
    public bool CanTriggerPower(int nPowerIdx)
    {
        if (m_card != null)
            return (m_nCycleCellCountArray[nPowerIdx] >= m_card.GetCurrentPowerPace());
        return false;
    }

    //Refill Cycle Cell
    public void RefillCycleCell(int nPowerIdx, float fRatio = 1f)
    {
        if (m_card != null)
            m_nCycleCellCountArray[nPowerIdx] = Mathf.RoundToInt(m_card.GetCurrentPowerPace() * fRatio);
    }

    //Remove cycle
    public void SubPowerCycleCell(int nPowerIdx)
    {
        if (m_card == null)
            return;

        m_nCycleCellCountArray[nPowerIdx] -= m_card.GetCurrentPowerPace();
    }

    //Trigger Power
    public bool TriggerPower(OnMoveToGridRoutine animRoutine, Action<int> actionByCell, Action<List<int>> actionCells, int nPowerIdx = -1)
    {
        if (m_card != null)
        {
            int nCycleIdx = (nPowerIdx < 0) ? 0 : nPowerIdx;
            if (CanTriggerPower(nCycleIdx) && AddStartCells(animRoutine, actionByCell, actionCells, -1, nPowerIdx))
            {
                SubPowerCycleCell(nCycleIdx);
                return true;
            }
        }
        return false;
    }

    //Create Power Cell From List
    protected void CreatePowerCellFromList(int nWantedPowerCount, OnMoveToGridRoutine animRoutine, Action<int> action, int nPowerIdx = -1)
    {
        // With no power index, each listed cell i gets card power i. With a power index, only the
        // first listed cell is used, and it gets that index.
        int nPowerCellCount = m_nBonusPossibleList.Count;
        if (nPowerIdx < 0)
        {
            for (int i = 0; i < nPowerCellCount; i++)
                CreatePowerCell(m_nBonusPossibleList[i], i, animRoutine, action);
        }
        else if (nPowerCellCount > 0)
            CreatePowerCell(m_nBonusPossibleList[0], nPowerIdx, animRoutine, action);
        // When fewer cells came back than wanted, the remaining power indices get id -1.
        // AddNewCell stores no data for these, but the animation routine still runs.
        if (nWantedPowerCount > nPowerCellCount)
        {
            for (int i = nPowerCellCount; i < nWantedPowerCount; i++)
                CreatePowerCell(-1, i, animRoutine, action);// Add shadow cell without real cell link
        }
    }

    //Check for New Cell
    protected bool CheckForNewCells(int nCellsDrawn, OnMoveToGridRoutine animRoutine, Action<int> actionByCell, Action<List<int>> actionCells)
    {
        if (m_card == null)
            return false;

        // Counters are capped at this pace, and a power can trigger once its counter reaches it.
        int nDistanceToTrigger = m_card.GetCurrentPowerPace();
        GameEnums.PowerTriggertype eTriggerType = GameParams.POWER_TRIGGER_TYPE;
        if (eTriggerType == GameEnums.PowerTriggertype.AllPowerThenBack)
        {
            // Counter 0 is not capped here, and TriggerPower subtracts one pace, so any surplus
            // carries over. Example: pace 10 and counter 13 leave 3 after a trigger.
            m_nCycleCellCountArray[0] += nCellsDrawn;// Because we can only trigger one time no need to wait
            return TriggerPower(animRoutine, actionByCell, actionCells);
        }
        else
        {
            // Counters that are already full are skipped, so each power's filled callback fires
            // only on the call that brings it to the pace. It fires again only after
            // SubPowerCycleCell or RefillCycleCell lowers the counter.
            for (int i = 0; i < m_nCycleCellCountArray.Length; i++)
            {
                if (m_nCycleCellCountArray[i] >= nDistanceToTrigger)
                    continue;
                // Example: pace 10, counter 8 and 5 drawn cells give min(13, 10) = 10, which fires
                // the callback.
                m_nCycleCellCountArray[i] = Mathf.Min(m_nCycleCellCountArray[i] + nCellsDrawn, nDistanceToTrigger);
                if ((m_nCycleCellCountArray[i] == nDistanceToTrigger) && (m_onPowerFilledCbk != null))
                    m_onPowerFilledCbk(i);
            }
        }
        return false;
    }

    //Update Cell
    protected override void UpdateBonusCell(CellData cellData, CellAction eAction)
    {
        // Any action but None clears the power bonus from the model.
        m_cellsModel.UpdateBonusCell(cellData.nId, eAction == CellAction.None ? CellModel.BonusType.Power : CellModel.BonusType.None);
        // The view receives the power manager's factory so it can create a power view for the cell
        // when needed.
        m_cellsView.UpdatePowerCell(cellData, eAction, m_powerManager.InstantiatePowerView);
    }

    /*  SPECIAL EVENT */
    //Create Power Cell
    public void CreatePowerCell(int nCellId, int nCardPowerIndex) { CreatePowerCell(nCellId, nCardPowerIndex, null, null); }
    void CreatePowerCell(int nCellId, int nCardPowerIndex, OnMoveToGridRoutine animRoutine, Action<int> action)
    {
        // Without a view, no cell data is added and the action callback never runs.
        if (m_cellsView == null)
            return;
        var cellData = AddNewCell(nCellId, nCardPowerIndex);
        CellView cellView = m_cellsView != null ? m_cellsView.GetCell(nCellId) : null;

        if (cellData != null)
            UpdateBonusCell(cellData, CellAction.None);

        // The power view stays hidden while the animation plays, and FinalizePowerUpCreation shows
        // it afterwards.
        PowerView powerView = (cellView != null) ? cellView.powerView : null;
        if (powerView != null)
            powerView.Enable(false);
        // The animation routine runs as a coroutine on the cells view and calls
        // FinalizePowerUpCreation when it finishes. Without a routine, the power is finalized at
        // once.
        if (animRoutine != null)
            m_cellsView.StartCoroutine(animRoutine(nCellId, nCardPowerIndex, () =>
            {
                FinalizePowerUpCreation(nCellId, cellData, action);
            }));
        else
            FinalizePowerUpCreation(nCellId, cellData, action);
    }

    //Finalize Power Up Creation
    void FinalizePowerUpCreation(int nCellId, CellData cellData, Action<int> action)
    {
        var cellView = m_cellsView.GetCell(nCellId);
        if (cellView != null)
        {
            PowerView powerView = cellView.powerView;
            if (powerView != null)
            {
                cellData.SetEnabled(true);
                powerView.Enable(true);
                if (action != null)
                    action(nCellId);
            }
        }
    }

    //Add New Cell
    CellData AddNewCell(int nCellId, int nCardPowerIndex)
    {
        // Shadow placements (id -1) get no CellData, so they are never updated, counted down or
        // removed.
        if (nCellId < 0)
            return null;

        // Each new power cell lasts the number of player moves set in
        // GameParams.GRID_BONUS.nMoveDuration, which Update counts down.
        CellData data = new CellData(nCellId, nCardPowerIndex, GameParams.GRID_BONUS.nMoveDuration);

        m_cells.Add(data);
        return data;
    }
    #endregion
}

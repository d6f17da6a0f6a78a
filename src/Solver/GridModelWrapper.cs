/*
 * Builds a Grid from a GridModel and gives the solver read access to its size, colors, completion
 * state, cells and clues, plus two operations that change it. Every cell and clue query wraps each
 * returned object in a new read-only wrapper, so wrappers from separate calls are distinct
 * objects. RemovePatternCells and Apply act directly on the wrapped Grid. Apply draws a move and
 * can run the post-move special-state update, reporting whether that update produced any malus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solver
{
    class GridModelWrapper : Wrapper<Grid>
    {

        /// <summary>
        /// The base wraps a new Grid built from the model, not the GridModel itself.
        /// </summary>
        internal GridModelWrapper(GridModel a_gridModel, bool a_isReadOnly) : base(new Grid(a_gridModel), a_isReadOnly)
        {
        }

        internal int cellCount
        {
            get { return m_instance.cellCount; }
        }

        internal int gridWidth
        {
            get { return m_instance.width; }
        }

        internal int gridHeight
        {
            get { return m_instance.height; }
        }

        internal int colorCount
        {
            get { return m_instance.colorCount; }
        }

        internal bool IsFinished()
        {
            return m_instance.IsCompleted();
        }

        internal bool IsColorFinished(byte colorIndex)
        {
            return m_instance.IsColorCompleted(colorIndex);
        }

        internal bool IsInLastColor(out byte lastColorIndex, out int[] lastColorCellIndexes)
        {           
            return m_instance.IsInLastColor(out lastColorIndex, out lastColorCellIndexes);
        }

        internal byte GetNextColor(byte currentColor)
        {
            return m_instance.GetNextColor(currentColor);
        }

        internal int GetSequenceIndex(bool isRow, int cellId)
        {
            return m_instance.GetSequenceIndex(isRow, cellId);
        }

        internal CellModelWrapper GetCell(int cellId)
        {
            return new CellModelWrapper(m_instance.GetCell(cellId), true);
        }

        internal CellModelWrapper[] GetCellArray(bool isRow, int index)
        {
            Cell[] t_array = m_instance.GetCellArray(isRow, index);
            // Each cell becomes a fresh read-only wrapper, and the array keeps the order that Grid
            // returned.
            return Array.ConvertAll(t_array, item => new CellModelWrapper(item, true));
        }

        internal ClueModelWrapper[] GetClueArray(byte color, bool isRow, int index)
        {
            Clue[] t_array = m_instance.GetClueArray(color, isRow, index);
            return Array.ConvertAll(t_array, item => new ClueModelWrapper(item, true));
        }

        internal void RemovePatternCells()
        {
            // Scans cell ids from 0 to cellCount-1 and switches each cell whose special state is
            // Pattern to CellSpecialState.Count with null data; cells in other states are left as
            // they are.
            for (int cellId = 0; cellId < m_instance.cellCount; cellId++)
            {
                Cell t_cell = m_instance.GetCell(cellId);
                if (t_cell.specialState == GameEnums.CellSpecialState.Pattern)
                {
                    t_cell.ChangeCellSpecialState(GameEnums.CellSpecialState.Count, null);
                }
            }
        }

        internal bool Apply(MoveDetails moveDetails, bool updateGridAfterMove)
        {
            // Only the drawn cells' ids reach DrawCells, and the list passed by ref is not read
            // afterwards.
            int[] cellIds = Array.ConvertAll(moveDetails.drawnCells, item => item.id);
            List<int> t_newlyFilledGives = null;           
            List<CellArrayModel.CellModifiedSpecialState> t_drawnCellsModifiedSpecialStates = m_instance.DrawCells(cellIds, moveDetails.color, true, ref t_newlyFilledGives);
            if (updateGridAfterMove)
            {
                // Returns true only when the special-state update reports no malus; when the
                // update is skipped, the move always counts as accepted.
                List<CellArrayModel.SpecialStateMalus> t_malusList = m_instance.UpdateSpecialStatesAfterMove(ref t_drawnCellsModifiedSpecialStates);
                return t_malusList.Count == 0;
            }
            return true;
        }

    }
}

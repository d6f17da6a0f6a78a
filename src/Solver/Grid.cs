using System;
using System.Collections.Generic;

namespace Solver
{
    /// <summary>
    /// Grid class for a <see cref="Solver"/>.
    /// </summary>
    public class Grid
    {
        #region Fields

        /// <summary>
        /// Width of the grid.
        /// </summary>
        public readonly int width;

        /// <summary>
        /// Height of the grid.
        /// </summary>
        public readonly int height;

        /// <summary>
        /// Number of cell in the grid.
        /// </summary>
        public readonly int cellCount;

        /// <summary>
        /// Number of color on the grid.
        /// </summary>
        public readonly int colorCount;

        /// <summary>
        /// Flags of new modules in the grid.
        /// </summary>
        private readonly DifficultyBrickFlag m_difficultyBrickFlag;

        /// <summary>
        /// Key instance for each cell.
        /// </summary>
        private readonly Cell[] m_cellKeys;

        /// <summary>
        /// Color index of all the cells in the grid.
        /// </summary>
        private readonly byte[] m_cellColorIndexes;

        /// <summary>
        /// Is a cell drawn ?
        /// </summary>
        private readonly bool[] m_isCellDrawn;

        /// <summary>
        /// Special state of every cell in the grid.
        /// </summary>
        private readonly GameEnums.CellSpecialState[] m_cellSpecialStates;

        /// <summary>
        /// Special data of every cell in the grid.
        /// </summary>
        private readonly CellSpecialStateData[] m_cellSpecialData;

        /// <summary>
        /// Is a cell locked for a color ?
        /// </summary>
        private readonly bool[,] m_isCellLocked;

        /// <summary>
        /// Is there an error if the player draws this cell with a specific color?
        /// </summary>
        private readonly bool[,] m_hasCellError;

        /// <summary>
        /// Key instance for each clue.
        /// </summary>
        private readonly Clue[,][] m_clueKeys;

        /// <summary>
        /// Cell id of cells in each clue.
        /// </summary>
        private readonly int[,][][] m_clueCells;

        /// <summary>
        /// Is a clue hidden from the player ?
        /// </summary>
        private readonly bool[,][] m_isClueHidden;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="a_gridModel">Grid model instance used to create the <see cref="Solver"/>.</param>
        /// <remarks>The model is used in readonly only.</remarks>
        public Grid(GridModel a_gridModel)
        {
            // Cells are stored row-major, so on a 5 by 4 grid cell 7 is row 1, column 2.
            width = (int)a_gridModel.nGridWidth;
            height = (int)a_gridModel.nGridHeight;
            cellCount = width * height;
            colorCount = a_gridModel.nColorCount;

            m_difficultyBrickFlag = a_gridModel.brickFlag;

            m_cellKeys = new Cell[cellCount];
            m_cellColorIndexes = new byte[cellCount];
            m_isCellDrawn = new bool[cellCount];
            m_cellSpecialStates = new GameEnums.CellSpecialState[cellCount];
            m_cellSpecialData = new CellSpecialStateData[cellCount];
            // Lock and error flags are indexed [color, cell], so a cell can be locked for one
            // color and free for another.
            m_isCellLocked = new bool[colorCount, cellCount];
            m_hasCellError = new bool[colorCount, cellCount];

            for (int i = 0; i < cellCount; ++i)
            {
                CellModel cell = a_gridModel.cellArray.GetCellModel(i);
                // Cell keys are created on demand by GetCell and reused afterwards, so equal ids
                // give the same Cell instance.
                m_cellKeys[i] = null;
                m_cellColorIndexes[i] = cell.colorIndex;
                m_isCellDrawn[i] = cell.isDrawn;
                m_cellSpecialStates[i] = cell.specialState;
                // The special data is cloned so that countdown and health changes made here leave
                // the model's data as it was.
                m_cellSpecialData[i] = cell.specialData == null ? null : cell.specialData.Clone();
                for (byte j = 0; j < colorCount; ++j)
                {
                    m_isCellLocked[j, i] = cell.IsLocked(j);
                    m_hasCellError[j, i] = cell.HasError(j);
                }
            }

            // Clue sequences share one index range: columns first at 0 to width - 1, then rows at
            // width to width + height - 1.
            int clueSequenceCount = width + height;
            m_clueKeys = new Clue[colorCount, clueSequenceCount][];
            m_clueCells = new int[colorCount, clueSequenceCount][][];
            m_isClueHidden = new bool[colorCount, clueSequenceCount][];
            for (int i = 0; i < colorCount; ++i)
            {
                ClueColorModel colorClueData = a_gridModel.clues.GetClueColorModel(i);
                for (int j = 0; j < clueSequenceCount; ++j)
                {
                    ClueTableModel clueTableData = j < width ? colorClueData.colClue : colorClueData.rowClue;
                    // Row sequences are shifted back by width to get the row index, for example j
                    // = width + 2 is row 2.
                    ClueArrayModel clueArrayData = clueTableData.GetClueArray(j < width ? j : j - width);

                    int clueCount = clueArrayData.clueArray.Length;
                    m_clueKeys[i, j] = new Clue[clueCount];
                    m_clueCells[i, j] = new int[clueCount][];
                    m_isClueHidden[i, j] = new bool[clueCount];

                    for (int k = 0; k < clueCount; ++k)
                    {
                        ClueModel clue = clueArrayData.clueArray[k];
                        m_clueKeys[i, j][k] = null;
                        m_clueCells[i, j][k] = Array.ConvertAll(clue.cells, item => { return item.nId; });
                        m_isClueHidden[i, j][k] = clue.isHidden;
                    }
                }
            }
        }

        /// <summary>
        /// Is the grid completed ?
        /// </summary>
        public bool IsCompleted()
        {
            int i = 0;
            // Pattern and Hole cells count as done even when they are not drawn; an empty grid
            // counts as completed.
            while (i < m_isCellDrawn.Length && (m_isCellDrawn[i] || m_cellSpecialStates[i] == GameEnums.CellSpecialState.Pattern || m_cellSpecialStates[i] == GameEnums.CellSpecialState.Hole))
                ++i;
            return i == m_isCellDrawn.Length;
        }

        /// <summary>
        /// Is drawing done for a specific color ?
        /// </summary>
        /// <param name="colorIndex">Color to test.</param>
        /// <returns>True if no cells of this color remains to be drawn, false if there are still cells of this color to be drawn.</returns>
        public bool IsColorCompleted(byte colorIndex)
        {
            int i = 0;
            // GetCellColorIndex is used here, so Hole cells report color 7 and are skipped for any
            // other color.
            while (i < m_isCellDrawn.Length && (GetCellColorIndex(i) != colorIndex || m_isCellDrawn[i]))
                ++i;
            return i == m_isCellDrawn.Length;
        }

        /// <summary>
        /// Are there one or more color left to draw on the grid ?
        /// </summary>
        /// <param name="lastColorIndex">The last color for the cell that remain if there is only one color left to draw.</param>
        /// <param name="lastColorCellIndexes">The cell ids that are to be filled for the last color in the grid if there is only one color left to draw.</param>
        /// <returns>True if only one color remains to solve in the grid, false if more than one color remains.</returns>
        public bool IsInLastColor(out byte lastColorIndex, out int[] lastColorCellIndexes)
        {
            // 255 marks that no undrawn cell has been found yet.
            lastColorIndex = 255;
            List<int> cellIds = new List<int>();
            int i = 0;
            bool isInLastColor = true;
            // The scan stops at the first undrawn cell of a second color, so cellIds then holds
            // only a prefix of the remaining cells.
            while (i < cellCount && isInLastColor)
            {
                if (m_cellSpecialStates[i] != GameEnums.CellSpecialState.Hole && !m_isCellDrawn[i])
                {
                    cellIds.Add(i);

                    if (lastColorIndex == 255)
                        lastColorIndex = m_cellColorIndexes[i];
                    else
                        isInLastColor = lastColorIndex == m_cellColorIndexes[i];
                }
                ++i;
            }

            // A grid with nothing left to draw is not treated as being in its last color, and the
            // out array is null.
            if (cellIds.Count == 0)
            {
                lastColorCellIndexes = null;
                return false;
            }

            lastColorCellIndexes = cellIds.ToArray();
            return isInLastColor;
        }

        /// <summary>
        /// Get the next color that needs to be drawn if wanted to continue to draw cells in a specific order.
        /// </summary>
        /// <param name="colorIndex">Color currently being drawn.</param>
        /// <returns>Next color to draw if at least one color still needs to be drawn, otherwise returns colorIndex.</returns>
        public byte GetNextColor(byte colorIndex)
        {
            byte color = colorIndex;
            int colorStep = 0;
            // The search starts with the color after colorIndex and wraps around; after colorCount
            // steps it ends back on colorIndex, which is then returned even if that color is
            // completed.
            do
            {
                color = (byte)((color + 1) % colorCount);
                ++colorStep;
            } while (colorStep < colorCount && IsColorCompleted(color));

            return color;
        }

        /// <summary>
        /// Calculate the sequence index (row or column) of the cell.
        /// </summary>
        /// <param name="isRow">Are we calculating the row index of the cell ?</param>
        /// <param name="cellId">Cell to calculate the row/column index of.</param>
        /// <returns>The row index if <paramref name="isRow"/>; the column index otherwise.</returns>
        public int GetSequenceIndex(bool isRow, int cellId) { return isRow ? cellId / width : cellId % width; }

        /// <summary>
        /// Get row or column cells.
        /// </summary>
        /// <param name="isRow">Are we wanting row cells ? (if false, we get column).</param>
        /// <param name="sequenceIndex">Index of the row or column.</param>
        /// <returns>A list of cells contained in the row/column.</returns>
        public Cell[] GetCellArray(bool isRow, int sequenceIndex)
        {
            // A row steps by 1 and a column by width, so column 2 of a 5-wide grid holds the ids
            // 2, 7, 12 and so on.
            int step = isRow ? 1 : width;
            int elementCount = isRow ? width : height;
            int firstCellId = isRow ? sequenceIndex * width : sequenceIndex;
            Cell[] cells = new Cell[elementCount];
            for (int i = 0; i < elementCount; ++i)
            {
                cells[i] = GetCell(firstCellId + step * i);
            }
            return cells;
        }

        /// <summary>
        /// Get row or column clues.
        /// </summary>
        /// <param name="colorIndex">Color index of the clues to get.</param>
        /// <param name="isRow">Are we wanting row clues ? (if false, we get column).</param>
        /// <param name="sequenceIndex">Index of the row or column.</param>
        /// <returns>A list of clues contained in the row/column.</returns>
        public Clue[] GetClueArray(byte colorIndex, bool isRow, int sequenceIndex)
        {
            int clueSequenceIndex = ClueSequenceInfoToClueSequenceIndex(isRow, sequenceIndex);
            Clue[] clues = new Clue[m_clueKeys[colorIndex, clueSequenceIndex].Length];
            for (int i = 0; i < clues.Length; ++i)
            {
                clues[i] = GetClue(colorIndex, isRow, sequenceIndex, i);
            }
            return clues;
        }

        /// <summary>
        /// Draws cells.
        /// </summary>
        /// <param name="cellIdsToDraw">Cells to draw.</param>
        /// <param name="colorIndex">Color used to draw.</param>
        /// <param name="shouldComputeLock">Should we compute grid lock ?</param>
        /// <param name="cellIdsThatWereDrawn">If not null, receives the ids of the cells that were drawn.</param>
        /// <returns>A list of cell that had special states modified by this draw.</returns>
        public List<CellArrayModel.CellModifiedSpecialState> DrawCells(int[] cellIdsToDraw, byte colorIndex, bool shouldComputeLock, ref List<int> cellIdsThatWereDrawn)
        {
            List<CellArrayModel.CellModifiedSpecialState> specialStatesModified = new List<CellArrayModel.CellModifiedSpecialState>();
            for (int i = 0; i < cellIdsToDraw.Length; ++i)
            {
                int cellId = cellIdsToDraw[i];
                // Only cells whose wanted color matches and that are still undrawn change; other
                // ids are skipped without error.
                if (m_cellColorIndexes[cellId] == colorIndex && !m_isCellDrawn[cellId])
                {
                    m_isCellDrawn[cellId] = true;
                    if (cellIdsThatWereDrawn != null)
                        cellIdsThatWereDrawn.Add(cellId);
                    // The cell's own special state is cleared before its neighbours are updated,
                    // and both record into the same list.
                    RemoveSpecialStateOnCell(cellId, ref specialStatesModified);
                    RemoveSpecialStatesInNeighborCells(cellId, ref specialStatesModified);
                }
            }

            // Locks are computed once after the whole batch, not after each cell.
            if (shouldComputeLock)
                ComputeLockedCells();

            return specialStatesModified;
        }

        /// <summary>
        /// Update special state that needed to be checked after a move.
        /// </summary>
        /// <param name="specialStateModified">Special state to modified and updated.</param>
        /// <returns>List of malus generated by the special states.</returns>
        public List<CellArrayModel.SpecialStateMalus> UpdateSpecialStatesAfterMove(ref List<CellArrayModel.CellModifiedSpecialState> specialStateModified)
        {
            List<CellArrayModel.SpecialStateMalus> malusList = new List<CellArrayModel.SpecialStateMalus>();
            for (int i = 0; i < cellCount; ++i)
            {
                // Cells whose data is BombData are updated on every call, whatever their special
                // state.
                if (m_cellSpecialData[i] is BombData)
                {
                    GameEnums.CellSpecialState previousState = m_cellSpecialStates[i];
                    BombData bombData = m_cellSpecialData[i] as BombData;
                    // At countdown 1 the bomb is removed and a malus is returned instead of going
                    // down to 0.
                    if (bombData.countdown == 1)
                    {
                        ChangeCellSpecialState(i, GameEnums.CellSpecialState.Count, null);
                        malusList.Add(new CellArrayModel.SpecialStateMalus(bombData.malusType, previousState, i, 0));
                    }
                    else
                    {
                        // The clone keeps the count from before the decrement, and the entry
                        // records the state before and after the change.
                        BombData newBombData = bombData.Clone() as BombData;
                        bombData.countdown--;
                        InsertModifiedSpecialState(ref specialStateModified, i, previousState, bombData, previousState, newBombData);
                    }
                }
            }

            return malusList;
        }

        /// <summary>
        /// Compute all locked cells for all colors according to the current state of the grid.
        /// </summary>
        public void ComputeLockedCells()
        {
            // With the no-grey-cells flag set, no cell is ever locked automatically.
            if (m_difficultyBrickFlag.HasFlagNoGreyCells())
                return ; 

            for (byte colorIndex = 0; colorIndex < colorCount; ++colorIndex)
            {
                for (int i = 0; i < width; ++i)
                {
                    // Once every wanted cell of a color in a column is drawn, the remaining free
                    // cells in that column are locked for that color.
                    if (IsSequenceCompleted(false, i, colorIndex))
                    {
                        for (int j = 0; j < height; ++j)
                        {
                            int cellId = GetCellId(j, i);
                            // Locks are only added here and never removed, so a cell that is
                            // locked stays locked for that color.
                            if (IsCellFreeToDraw(cellId, colorIndex) && !IsCellLockedForColor(cellId, colorIndex))
                                LockCell(cellId, colorIndex, true);
                        }
                    }
                }

                for (int i = 0; i < height; ++i)
                {
                    if (IsSequenceCompleted(true, i, colorIndex))
                    {
                        for (int j = 0; j < width; ++j)
                        {
                            int cellId = GetCellId(i, j);
                            if (IsCellFreeToDraw(cellId, colorIndex) && !IsCellLockedForColor(cellId, colorIndex))
                                LockCell(cellId, colorIndex, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the cell key for a cell in the grid.
        /// </summary>
        /// <param name="cellId">Cell id in the grid.</param>
        /// <returns>The key of the cell searched for.</returns>
        public Cell GetCell(int cellId) { if (m_cellKeys[cellId] == null) m_cellKeys[cellId] = new Cell(this, cellId); return m_cellKeys[cellId]; }

        /// <summary>
        /// Get the cell key for a cell in the grid.
        /// </summary>
        /// <param name="rowIndex">Index of the row the cell is on.</param>
        /// <param name="columnIndex">Index of the column the cell is on.</param>
        /// <returns>The key of the cell searched for.</returns>
        public Cell GetCell(int rowIndex, int columnIndex) { int cellId = GetCellId(rowIndex, columnIndex); return GetCell(cellId); }

        /// <summary>
        /// Get the row index of the cell.
        /// </summary>
        /// <param name="cellId">The id of the cell to search for.</param>
        /// <returns>The index of the row <paramref name="cellId"/> is on.</returns>
        public int GetCellRowIndex(int cellId) { return cellId / width; }

        /// <summary>
        /// Get the column index of the cell.
        /// </summary>
        /// <param name="cellId">The id of the cell to search for.</param>
        /// <returns>The index of the column <paramref name="cellId"/> is on.</returns>
        public int GetCellColumnIndex(int cellId) { return cellId % width; }

        /// <summary>
        /// Get the color index as wanted in this cell.
        /// </summary>
        /// <param name="cellId">The id of the cell.</param>
        /// <returns>The color wanted to be drown in this cell.</returns>
        public byte GetCellColorIndex(int cellId)
        {
            // A Hole always reports color 7, whatever color is stored for the cell.
            if (m_cellSpecialStates[cellId] == GameEnums.CellSpecialState.Hole)
                return 7;
            return m_cellColorIndexes[cellId];
        }

        /// <summary>
        /// Test if a cell is drawn.
        /// </summary>
        /// <param name="cellId">The id of the cell.</param>
        /// <returns>True if the cell is drawn; false if not.</returns>
        public bool IsCellDrawn(int cellId) { return m_isCellDrawn[cellId]; }

        /// <summary>
        /// Get the special state of the cell.
        /// </summary>
        /// <param name="cellId">The id of the cell.</param>
        /// <returns>The special state the cell is in.</returns>
        public GameEnums.CellSpecialState GetCellSpecialState(int cellId) { return m_cellSpecialStates[cellId]; }

        /// <summary>
        /// Get the special data of the cell.
        /// </summary>
        /// <param name="cellId">The id of the cell.</param>
        /// <returns>The special data of the cell.</returns>
        /// <remarks>
        /// This special state should be checked before calling this method to validate the type of data it returned.
        /// </remarks>
        public CellSpecialStateData GetCellSpecialStateData(int cellId) { return m_cellSpecialData[cellId]; }

        /// <summary>
        /// Test if a cell is locked for a specific color.
        /// </summary>
        /// <param name="cellId">The id of the cell.</param>
        /// <param name="colorIndex">The color to test lock on the cell.</param>
        /// <returns>True if the cell is locked for the color; false if not.</returns>
        public bool IsCellLockedForColor(int cellId, byte colorIndex) { return m_isCellLocked[colorIndex, cellId]; }

        /// <summary>
        /// Lock a cell for a specific color.
        /// </summary>
        /// <param name="cellId">The id of the cell.</param>
        /// <param name="colorIndex">The color to lock on the cell.</param>
        /// <param name="shouldLock">Should the cell be locked or unlocked.</param>
        public void LockCell(int cellId, byte colorIndex, bool shouldLock) { m_isCellLocked[colorIndex, cellId] = shouldLock; }

        /// <summary>
        /// Test if there is an error on cell for a draw for a specific color.
        /// </summary>
        /// <param name="cellId">The id of the cell.</param>
        /// <param name="colorIndex">The color to test drawing.</param>
        /// <returns>True if there is an error, false if not.</returns>
        public bool HasErrorOnCellForColor(int cellId, byte colorIndex) { return m_hasCellError[colorIndex, cellId]; }

        /// <summary>
        /// Change the special state of a cell.
        /// </summary>
        /// <param name="cellId">Id of the cell where the special state is to be changed.</param>
        /// <param name="newSpecialState">New special state to set on the cell.</param>
        /// <param name="newSpecialData">Data of the new special state.</param>
        public void ChangeCellSpecialState(int cellId, GameEnums.CellSpecialState newSpecialState, CellSpecialStateData newSpecialData = null) { m_cellSpecialStates[cellId] = newSpecialState; m_cellSpecialData[cellId] = newSpecialData; }

        /// <summary>
        /// Test if a cell is free to draw for a color with given test flags.
        /// </summary>
        /// <param name="cellId">The id of the cell.</param>
        /// <param name="colorIndex">The color to test, if testNotLocked is true.</param>
        /// <param name="flags">Flags for the test (can contain TestSpecialStates and TestLocked).</param>
        /// <returns>True if the cell can be drawn, false if not.</returns>
        public bool IsCellFreeToDraw(int cellId, byte colorIndex, CellModel.FreeFlags flags = CellModel.FreeFlags.None)
        {
            // Holes and color 7 are never drawable, so a Hole can never be drawn for any color.
            if (m_cellSpecialStates[cellId] == GameEnums.CellSpecialState.Hole || colorIndex == 7)
                return false;

            // NoSpecials takes priority: when it is set, TestSpecials is not checked.
            if (CellModel.TestFreeFlag(flags, CellModel.FreeFlags.NoSpecials))
            {
                if (m_cellSpecialStates[cellId] != GameEnums.CellSpecialState.Count)
                    return false;
            }
            else if (CellModel.TestFreeFlag(flags, CellModel.FreeFlags.TestSpecials))
            {
                if (IsCellContainsSpecialLock(cellId, flags))
                    return false;
            }

            GameEnums.CellState cellState = GetCellStateForColor(cellId, colorIndex);
            // A locked cell counts as free only when AllowLocked is set; drawn and error cells are
            // never free.
            if (cellState == GameEnums.CellState.Locked && CellModel.TestFreeFlag(flags, CellModel.FreeFlags.AllowLocked))
                return true;

            return cellState == GameEnums.CellState.Empty;
        }

        /// <summary>
        /// Test if a cell cannot be seen by player anymore (ie overdrawn, locked or shown as error).
        /// </summary>
        /// <param name="cellId">The id of the cell.</param>
        /// <param name="colorIndex">The color to test.</param>
        /// <returns>True if the cell can't be seen by the player for this color, false if we can still see it.</returns>
        public bool IsCellVisiblyDead(int cellId, byte colorIndex) { return (m_cellSpecialStates[cellId] == GameEnums.CellSpecialState.Hole || (colorIndex != m_cellColorIndexes[cellId] && (m_isCellDrawn[cellId] || IsCellLockedForColor(cellId, colorIndex) || HasErrorOnCellForColor(cellId, colorIndex)))); }

        /// <summary>
        /// Test if a cell is a bomb and get bomb information if it is.
        /// </summary>
        /// <param name="cellId">The id of the cell.</param>
        /// <returns>True if a cell is a bomb, false if not.</returns>
        public bool HasBombOnCell(int cellId, out GameEnums.CellSpecialState bombType, out BombData bombData) { bombType = m_cellSpecialStates[cellId]; bombData = m_cellSpecialData[cellId] != null && m_cellSpecialData[cellId] is BombData ? m_cellSpecialData[cellId] as BombData : null; return bombData != null; }

        /// <summary>
        /// Get the cell state for a draw for a specific color.
        /// </summary>
        /// <param name="cellId">The id of the cell.</param>
        /// <param name="colorIndex">The color to test drawing.</param>
        /// <returns>The type of draw currently representing this cell.</returns>
        public GameEnums.CellState GetCellStateForColor(int cellId, byte colorIndex)
        {
            // Drawn comes before locked and error, so a drawn cell never reports Locked or Error.
            if (m_isCellDrawn[cellId])
            {
                if (m_cellColorIndexes[cellId] == colorIndex)
                    return GameEnums.CellState.DrawnSameColor;
                return GameEnums.CellState.DrawnOtherColor;
            }
            if (IsCellLockedForColor(cellId, colorIndex))
                return GameEnums.CellState.Locked;
            if (HasErrorOnCellForColor(cellId, colorIndex))
                return GameEnums.CellState.Error;
            return GameEnums.CellState.Empty;
        }

        /// <summary>
        /// Get key instance for a specific clue.
        /// </summary>
        /// <param name="colorIndex">Color to search for.</param>
        /// <param name="isRow">Are we looking for a row clue?</param>
        /// <param name="sequenceIndex">Index of the row or column to evaluate the clues of.</param>
        /// <param name="clueIndex">Index of clue in its row/column array.</param>
        /// <returns>The clue instance wanted.</returns>
        public Clue GetClue(byte colorIndex, bool isRow, int sequenceIndex, int clueIndex)
        {
            int clueSequenceIndex = ClueSequenceInfoToClueSequenceIndex(isRow, sequenceIndex);
            if (m_clueKeys[colorIndex, clueSequenceIndex][clueIndex] == null) m_clueKeys[colorIndex, clueSequenceIndex][clueIndex] = new Clue(this, colorIndex, isRow, sequenceIndex, clueIndex);
            return m_clueKeys[colorIndex, clueSequenceIndex][clueIndex];
        }

        /// <summary>
        /// Test if a clue is done by the player.
        /// </summary>
        /// <param name="colorIndex">The color to test.</param>
        /// <param name="isRow">Is it a clue on a row or a column ?</param>
        /// <param name="sequenceIndex">Index of the row where the clue is.</param>
        /// <param name="clueIndex">Index of the element inside its containing array.</param>
        /// <returns>True if the clue is done, false if not.</returns>
        public bool IsClueDone(byte colorIndex, bool isRow, int sequenceIndex, int clueIndex)
        {
            int clueSequenceIndex = ClueSequenceInfoToClueSequenceIndex(isRow, sequenceIndex);
            int i = 0;
            // A clue is done when all of its cells are drawn; a clue with no cells counts as done
            // right away.
            while (i < m_clueCells[colorIndex, clueSequenceIndex][clueIndex].Length && m_isCellDrawn[m_clueCells[colorIndex, clueSequenceIndex][clueIndex][i]])
                ++i;
            return i == m_clueCells[colorIndex, clueSequenceIndex][clueIndex].Length;
        }

        /// <summary>
        /// Is a clue hidden from the player ?
        /// </summary>
        /// <param name="colorIndex">The color to test.</param>
        /// <param name="isRow">Is it a clue on a row or a column ?</param>
        /// <param name="sequenceIndex">Index of the row where the clue is.</param>
        /// <param name="clueIndex">Index of the element inside its containing array.</param>
        /// <returns>True if the clue is hidden, false if not.</returns>
        public bool IsClueHidden(byte colorIndex, bool isRow, int sequenceIndex, int clueIndex) { int clueSequenceIndex = ClueSequenceInfoToClueSequenceIndex(isRow, sequenceIndex); return !IsClueDone(colorIndex, isRow, sequenceIndex, clueIndex) && m_isClueHidden[colorIndex, clueSequenceIndex][clueIndex]; }

        /// <summary>
        /// Is a clue set as hidden from the player (by special state) ?
        /// </summary>
        /// <param name="colorIndex">The color to test.</param>
        /// <param name="isRow">Is it a clue on a row or a column ?</param>
        /// <param name="sequenceIndex">Index of the row where the clue is.</param>
        /// <param name="clueIndex">Index of the element inside its containing array.</param>
        /// <returns>True if the clue is set as hidden, false if not.</returns>
        public bool IsClueSetAsHidden(byte colorIndex, bool isRow, int sequenceIndex, int clueIndex) { int clueSequenceIndex = ClueSequenceInfoToClueSequenceIndex(isRow, sequenceIndex); return m_isClueHidden[colorIndex, clueSequenceIndex][clueIndex]; }

        /// <summary>
        /// Get clue value (number of cells in the clue).
        /// </summary>
        /// <param name="sequenceIndex">Index of the sequence the clue is on (row/column index).</param>
        /// <param name="clueIndex">Index of the clue in the sequence (from left to right/top to bottom).</param>
        /// <returns>The number of cells represented by this clue.</returns>
        public int GetClueValue(byte colorIndex, bool isRow, int sequenceIndex, int clueIndex) { int clueSequenceIndex = ClueSequenceInfoToClueSequenceIndex(isRow, sequenceIndex); return m_clueCells[colorIndex, clueSequenceIndex][clueIndex].Length; }

        /// <summary>
        /// Get the first cell represented by this clue (top/left).
        /// </summary>
        /// <param name="sequenceIndex">Index of the sequence the clue is on (row/column index).</param>
        /// <param name="clueIndex">Index of the clue in the sequence (from left to right/top to bottom).</param>
        /// <returns>First cell (left/top) represented by this clue.</returns>
        public Cell GetClueFirstCell(byte colorIndex, bool isRow, int sequenceIndex, int clueIndex) { int clueSequenceIndex = ClueSequenceInfoToClueSequenceIndex(isRow, sequenceIndex); return GetCell(m_clueCells[colorIndex, clueSequenceIndex][clueIndex][0]); }

        /// <summary>
        /// Get the last cell represented by this clue (bot/right).
        /// </summary>
        /// <param name="sequenceIndex">Index of the sequence the clue is on (row/column index).</param>
        /// <param name="clueIndex">Index of the clue in the sequence (from left to right/top to bottom).</param>
        /// <returns>Last cell (right/bot) represented by this clue.</returns>
        public Cell GetClueLastCell(byte colorIndex, bool isRow, int sequenceIndex, int clueIndex) { int clueSequenceIndex = ClueSequenceInfoToClueSequenceIndex(isRow, sequenceIndex); return GetCell(m_clueCells[colorIndex, clueSequenceIndex][clueIndex][m_clueCells[colorIndex, clueSequenceIndex][clueIndex].Length - 1]); }

        /// <summary>
        /// Get the cell id in for the given row and column indexes.
        /// </summary>
        /// <returns><paramref name="rowIndex"/> * <see cref="width"/> + <paramref name="columnIndex"/>.</returns>
        private int GetCellId(int rowIndex, int columnIndex) { return rowIndex * width + columnIndex; }

        /// <summary>
        /// Is a sequence (row or column) completed ?
        /// </summary>
        /// <param name="isRow">Sequence to test is a row?</param>
        /// <param name="sequenceIndex">Index of the sequence.</param>
        /// <param name="colorIndex">Index of the color to test.</param>
        /// <returns>True if the sequence completes all the cells wanted represented by the clues at this sequence for the color, false if other cells need to be filled.</returns>
        private bool IsSequenceCompleted(bool isRow, int sequenceIndex, byte colorIndex)
        {
            int step = isRow ? 1 : width;
            int elementCount = isRow ? width : height;
            int firstCellId = isRow ? sequenceIndex * width : sequenceIndex;

            int i = 0;
            bool isCompleted = true;
            while (i < elementCount && isCompleted)
            {
                int cellId = firstCellId + step * i;

                // A Hole cell never stops a sequence from being completed.
                if (m_cellSpecialStates[cellId] != GameEnums.CellSpecialState.Hole && m_cellColorIndexes[cellId] == colorIndex && !m_isCellDrawn[cellId])
                    isCompleted = false;
                ++i;
            }
            return isCompleted;
        }

        /// <summary>
        /// Test if there is a special lock on the cell.
        /// </summary>
        /// <param name="cellId">Id of the cell.</param>
        /// <param name="flags">Flags to select in the test.</param>
        /// <returns>True if there is a lock, false if not.</returns>
        private bool IsCellContainsSpecialLock(int cellId, CellModel.FreeFlags flags) {
            return (m_cellSpecialStates[cellId] == GameEnums.CellSpecialState.Pattern && !CellModel.TestFreeFlag(flags, CellModel.FreeFlags.AllowPattern)) ||
                (m_cellSpecialStates[cellId] == GameEnums.CellSpecialState.Freeze && !CellModel.TestFreeFlag(flags, CellModel.FreeFlags.AllowFreeze)) ||
                (m_cellSpecialStates[cellId] == GameEnums.CellSpecialState.Bomb && !CellModel.TestFreeFlag(flags, CellModel.FreeFlags.AllowBomb)) ||
                (m_cellSpecialStates[cellId] == GameEnums.CellSpecialState.Hole); }

        /// <summary>
        /// Remove the special state of the cell _after_ the cell has been drawn.
        /// </summary>
        /// <param name="cellId">The cell where the special state is to be removed.</param>
        /// <remarks>This method only works for special states that have there buff applied when their cell is drawn (like jokers, bonuses).</remarks>
        private void RemoveSpecialStateOnCell(int cellId, ref List<CellArrayModel.CellModifiedSpecialState> specialStatesModified)
        {
            switch (m_cellSpecialStates[cellId])
            {
                // Only GameOverBomb is removed when its own cell is drawn; other special states
                // stay.
                case GameEnums.CellSpecialState.GameOverBomb:
                    TryToRemoveBomb(cellId, ref specialStatesModified);
                    break;
            }
        }

        /// <summary>
        /// Remove the special state of the neighbour of a cell where a cell has been drawn on (using this cell as source).
        /// </summary>
        /// <param name="cellId">The cell that has been drawn on.</param>
        private void RemoveSpecialStatesInNeighborCells(int cellId, ref List<CellArrayModel.CellModifiedSpecialState> specialStatesModified)
        {
            int rowIndex = GetCellRowIndex(cellId);
            int columnIndex = GetCellColumnIndex(cellId);

            // Only the four direct neighbours are checked, and each check is guarded so it never
            // wraps to another row or column.
            if (rowIndex > 0)
            {
                int upperCellId = GetCellId(rowIndex - 1, columnIndex);
                TryToRemoveSpecialStateBecauseNeighborIsDrawn(upperCellId, ref specialStatesModified);
            }
            if (rowIndex < height - 1)
            {
                int lowerCellId = GetCellId(rowIndex + 1, columnIndex);
                TryToRemoveSpecialStateBecauseNeighborIsDrawn(lowerCellId, ref specialStatesModified);
            }
            if (columnIndex > 0)
            {
                int leftCellId = GetCellId(rowIndex, columnIndex - 1);
                TryToRemoveSpecialStateBecauseNeighborIsDrawn(leftCellId, ref specialStatesModified);
            }
            if (columnIndex < width - 1)
            {
                int rightCellId = GetCellId(rowIndex, columnIndex + 1);
                TryToRemoveSpecialStateBecauseNeighborIsDrawn(rightCellId, ref specialStatesModified);
            }
        }

        private void TryToRemoveSpecialStateBecauseNeighborIsDrawn(int cellId, ref List<CellArrayModel.CellModifiedSpecialState> specialStatesModified)
        {
            switch (m_cellSpecialStates[cellId])
            {
                case GameEnums.CellSpecialState.Freeze:
                case GameEnums.CellSpecialState.FreezeGenerator:
                    TryToRemoveIceBlock(cellId, ref specialStatesModified);
                    break;
            }
        }

        /// <summary>
        /// Remove the special state of the cell.
        /// </summary>
        /// <param name="cellId">The cell where the special state is to be removed.</param>
        /// <remarks>This method only works for frost cells.</remarks>
        private void TryToRemoveIceBlock(int cellId, ref List<CellArrayModel.CellModifiedSpecialState> specialStatesModified)
        {
            GameEnums.CellSpecialState previousSpecialState = m_cellSpecialStates[cellId];
            FreezeData previousFreezeData = m_cellSpecialData[cellId] as FreezeData;

            GameEnums.CellSpecialState cellState;
            CellSpecialStateData cellData;
            // Ice with health 1 or less is cleared; otherwise a clone is stored with health one
            // lower, and the earlier data is kept for the change record.
            if (previousFreezeData.health <= 1)
            {
                cellState = GameEnums.CellSpecialState.Count;
                cellData = null;
            }
            else
            {
                cellState = m_cellSpecialStates[cellId];
                cellData = previousFreezeData.Clone();
                FreezeData castedSpecialData = cellData as FreezeData;
                castedSpecialData.health--;
            }

            ChangeCellSpecialState(cellId, cellState, cellData);
            // The new state and data come first and the earlier ones last, the reverse of the
            // order of the arguments in UpdateSpecialStatesAfterMove.
            InsertModifiedSpecialState(ref specialStatesModified, cellId, cellState, cellData, previousSpecialState, previousFreezeData);
        }

        /// <summary>
        /// Remove the special state of the cell.
        /// </summary>
        /// <param name="cellId">The cell where the special state is to be removed.</param>
        /// <remarks>This method only works for bomb cells.</remarks>
        private void TryToRemoveBomb(int cellId, ref List<CellArrayModel.CellModifiedSpecialState> specialStatesModified)
        {
            GameEnums.CellSpecialState previousSpecialState = m_cellSpecialStates[cellId];
            BombData previousBombData = m_cellSpecialData[cellId] as BombData;

            ChangeCellSpecialState(cellId, GameEnums.CellSpecialState.Count, null);
            InsertModifiedSpecialState(ref specialStatesModified, cellId, GameEnums.CellSpecialState.Count, null, previousSpecialState, previousBombData);
        }

        /// <summary>
        /// Insert or replace if cell already exists in the list of modified <see cref="CellSpecialState"/> the modified special state.
        /// </summary>
        /// <param name="specialStatesModified">List of modified state to modify or extend.</param>
        /// <param name="cellId">Id of the cell that is modified.</param>
        /// <param name="specialState">Special state of the cell after modification.</param>
        /// <param name="data">Special state data of the cell after modification.</param>
        /// <param name="previousSpecialState">Special state of the cell before modification.</param>
        /// <param name="previousData">Special state data of the cell before modification.</param>
        private void InsertModifiedSpecialState(ref List<CellArrayModel.CellModifiedSpecialState> specialStatesModified, int cellId, GameEnums.CellSpecialState specialState, CellSpecialStateData data, GameEnums.CellSpecialState previousSpecialState, CellSpecialStateData previousData)
        {
            CellArrayModel.CellModifiedSpecialState specialStateModified = new CellArrayModel.CellModifiedSpecialState(cellId, specialState, data, previousSpecialState, previousData);
            // Each cell has at most one entry, and a later change to the same cell replaces the
            // earlier one.
            int specialStateModifiedIndex = specialStatesModified.FindIndex(item => { return item.nCellId == cellId; });
            if (specialStateModifiedIndex >= 0 && specialStateModifiedIndex < specialStatesModified.Count)
            {
                specialStatesModified.RemoveAt(specialStateModifiedIndex);
            }
            specialStatesModified.Add(specialStateModified);
        }

        /// <summary>
        /// Convert row or sequence index and bool test isRow to value used in <see cref="Grid.m_clueKeys"/> and <see cref="m_clueCells"/> arrays.
        /// </summary>
        /// <param name="isRow">Is it a clue on a row or a column ?</param>
        /// <param name="sequenceIndex">Index of the row where the clue is.</param>
        /// <returns>Index of the sequence in the clue arrays (columns are stored from 0 to width - 1, rows from width to width + height - 1).</returns>
        private int ClueSequenceInfoToClueSequenceIndex(bool isRow, int sequenceIndex) { return isRow ? sequenceIndex + width : sequenceIndex; }
    }
}

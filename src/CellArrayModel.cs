/*
 * Holds a rectangular grid of CellModel objects in one row-major array (index = y * width + x) and
 * answers queries over it: coordinate conversion, row and column slices, drawn and per-color
 * completion tests, and random picks of free cells. It also drives the special-state rules.
 * Actions such as DrawnCells, AddFreeze and the bomb counters change cell states and report each
 * change as a CellModifiedSpecialState, with at most one entry per cell, or return
 * SpecialStateMalus items when a bomb fires. The grid listens to every cell's color change, so
 * when a color loses its last cell the higher color indexes are renumbered and onColorRemoved is
 * raised. BeginEditColors and EndEditColors bracket bulk color edits and compact unused indexes at
 * the end, and RotateAndFlip permutes the cells in place, swapping the dimensions for quarter
 * turns.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using static GameEnums;

/// <summary>
/// Cells are created in Init, replaced in Copy and released in Destroy. Each path that creates
/// cells then calls ConnectToCells, and each path that drops them first calls DisconnectFromCells,
/// so the color-change handler stays registered on the current cells only.
/// </summary>
public class CellArrayModel : lwBase
{
    //--- struct / class / delegate / enum    ------------------------ 
    public struct CellModifiedSpecialState
    {
        /// <summary>
        /// One entry of a change report: the cell id, the special state and data the cell has now,
        /// and the state and data it had before the action.
        /// </summary>
        public int nCellId;
        public CellSpecialState specialState;
        public CellSpecialState previousSpecialState;
        public CellSpecialStateData data;
        public CellSpecialStateData previousData;

        /// <summary>
        /// Arguments come in the order new state, new data, previous state, previous data, which
        /// differs from the field order; InsertModifiedSpecialState and the tutorial update pass
        /// them in this order.
        /// </summary>
        public CellModifiedSpecialState(int _nCellId, CellSpecialState _state, CellSpecialStateData _data, CellSpecialState _previousState, CellSpecialStateData _previousData)
        {
            nCellId = _nCellId;
            specialState = _state;
            previousSpecialState = _previousState;
            data = _data;
            previousData = _previousData;
        }
    }


    //-----------------------------------------------------------------------
    public class SpecialStateMalus
    {
        /// <summary>
        /// Penalty record for a bomb that fired. UpdateSpecialStateCounterBomb and
        /// UpdateSpecialStateErrorOnCell fill it with the bomb data's malus type, the state the
        /// cell had and the cell id; both pass 0 as nParam.
        /// </summary>
        public SpecialMalusType eMalusType;
        public CellSpecialState specialState;
        public int nCellId;
        public int nParam;

        public SpecialStateMalus(SpecialMalusType _eMalusType, CellSpecialState _specialState, int _nCellId, int _nParam)
        {
            eMalusType = _eMalusType;
            specialState = _specialState;
            nCellId = _nCellId;
            nParam = _nParam;
        }

    }

    //-----------------------------------------------------------------------
    public delegate void OnColorAdded();
    /// <summary>
    /// onColorRemoved receives the index that just went out of use, before the higher indexes are
    /// shifted down to close the gap; onColorAdded carries no index.
    /// </summary>
    public delegate void OnColorRemoved(int colorIndex);

    //-----------------------------------------------------------------------
    public OnColorAdded onColorAdded;
    /// <summary>
    /// Within this class both are raised only from OnCellColorChanged, and each is checked for null
    /// first, so leaving them unassigned is allowed.
    /// </summary>
    public OnColorRemoved onColorRemoved;

    //-----------------------------------------------------------------------
    private CellModel[] m_cellArray = null;
    /// <summary>
    /// m_cellArray holds width * height cells in row-major order, and each cell's nId matches its
    /// slot. Copy and RotateAndFlip are the only methods here that change these dimensions after
    /// construction; RotateAndFlip rewrites nId for every cell it moves.
    /// </summary>
    private uint m_nHeight = 0;
    private uint m_nWidth = 0;
    /// <summary>
    /// Set to true by BeginEditColors and back to false at the end of EndEditColors; the
    /// constructor also starts it at false.
    /// </summary>
    public bool m_isEditingColors = false;


    //-----------------------------------------------------------------------
    public CellArrayModel(uint _nWidth, uint _nHeight)
    {
        // Init builds the cells and subscribes to them, so a new grid reacts to color changes
        // right away. A zero width or height gives an empty array.
        m_isEditingColors = false;
        Init(_nWidth, _nHeight);
    }

    //-----------------------------------------------------------------------
    public uint nWidth
    {
        get { return m_nWidth; }
    }

    //-----------------------------------------------------------------------
    public uint nHeight
    {
        get { return m_nHeight; }
    }

    //-----------------------------------------------------------------------
    public int nArraySize
    {
        // Computed from the current dimensions, e.g. 4 x 3 gives 12. Loops such as IsEmpty and
        // CountCellsWithColor use this count while others use m_cellArray.Length; the two agree
        // whenever the array holds the grid's cells.
        get { return (int)m_nWidth * (int)m_nHeight; }
    }

    //-----------------------------------------------------------------------
    public CellModel this[int index]
    {
        // The indexer goes through GetCellModel, so an out-of-range index yields null instead of
        // throwing.
        get { return GetCellModel(index); }
    }

    #region IDatable implementation
    //-----------------------------------------------------------------------
    private void Init(uint _nWidth, uint _nHeight)
    {
        // Each cell is constructed with its own flat index as id, which keeps nId equal to the
        // slot from the start.
        m_nWidth = _nWidth;
        m_nHeight = _nHeight;

        int nCellCount = (int)m_nWidth * (int)m_nHeight;
        m_cellArray = new CellModel[nCellCount];

        for (int i = 0; i < nCellCount; ++i)
        {
            m_cellArray[i] = new CellModel(i);
        }

        // Subscribing must follow the allocation, because ConnectToCells reaches every cell
        // through GetCellModel and would get null before the loop fills the array.
        ConnectToCells();
    }

    //-----------------------------------------------------------------------
    public void Clear()
    {
        // Resets each cell through CellModel.Clear but keeps the array, the dimensions and the
        // event subscriptions.
        for (int i = 0; i < m_cellArray.Length; i++)
        {
            m_cellArray[i].Clear();
        }
    }

    //-----------------------------------------------------------------------
    public void Copy(CellArrayModel model)
    {
        // The old cells are unsubscribed while m_nWidth and m_nHeight still describe them, because
        // DisconnectFromCells counts cells from the current dimensions; after the dimension copy
        // below it would walk the source's count instead.
        if (m_cellArray != null)
        {
            DisconnectFromCells();
            for (int i = 0; i < m_cellArray.Length; i++)
            {
                m_cellArray[i] = null;
            }
            m_cellArray = null;
        }


        m_nWidth = model.m_nWidth;
        m_nHeight = model.m_nHeight;
        
        // When the source has no cells, this grid ends up with the source dimensions and no array
        // at all.
        if (model.m_cellArray != null)
        {
            // Cells come from CellModel.Clone instead of sharing the source objects, and only then
            // get this grid's color-change handler through ConnectToCells.
            m_cellArray = new CellModel[m_nWidth * m_nHeight];
            for (int i = 0; i < m_cellArray.Length; i++)
            {
                m_cellArray[i] = model.GetCellModel(i).Clone();
            }

            ConnectToCells();
        }
    }

    //-----------------------------------------------------------------------
    public override void Destroy()
    {
        // Unsubscribes before dropping the references, so the cells stop calling back into this
        // grid, and then lets the base class finish its own teardown.
        if (m_cellArray != null)
        {
            DisconnectFromCells();
            for (int i = 0; i < m_cellArray.Length; i++)
            {
                m_cellArray[i] = null;
            }
            m_cellArray = null;
        }

        base.Destroy();
    }

    //-----------------------------------------------------------------------
    #endregion

    //-----------------------------------------------------------------------
    public int GetColorMaxId()
    {
        // Starts at 0 and scans every cell, holes included, so an empty grid and one whose cells
        // all carry index 0 both return 0.
        int max = 0;

        for (int i = 0; i < m_cellArray.Length; ++i)
        {
            if (m_cellArray[i].colorIndex > max)
                max = m_cellArray[i].colorIndex;
        }

        return max;
    }

    //-----------------------------------------------------------------------
    public CellModel GetCellModel(int nX, int nY)
    {
        // Neither coordinate is checked on its own, only the flat index: on a 5-wide grid (5, 0)
        // maps to index 5, the first cell of row 1, and an index past the array gives null.
        int nIndex = nY * (int)m_nWidth + nX;
        return GetCellModel(nIndex);
    }

    //-----------------------------------------------------------------------
    public int GetCellIndexFromRowAndColumn(int rowIndex, int columnIndex)
    {
        // Unlike GetCellIndex, this rejects any coordinate outside the grid and returns -1. Row
        // comes first: width 5, row 2, column 3 gives 13.
        if (rowIndex < 0 || rowIndex >= m_nHeight || columnIndex < 0 || columnIndex >= m_nWidth)
            return -1;
        return rowIndex * (int)m_nWidth + columnIndex;
    }

    //-----------------------------------------------------------------------
    public CellModel GetCellModel(int nIndex)
    {
        // Pour AccessTo
        if (m_cellArray != null && nIndex >= 0 && nIndex < m_cellArray.Length)
        {
            return m_cellArray[nIndex];
        }
        // Null covers three cases: no array, a negative index, or an index past the end; callers
        // that use the result must handle it.
        return null;
    }

    //-----------------------------------------------------------------------
    public CellModel GetCellModelCopy(int nX, int nY)
    {
        // Both coordinates are checked here, so unlike GetCellModel(nX, nY) an x past the row end
        // gives null instead of a cell of the next row.
        if(nX >= 0 && nX < nWidth && nY >= 0 && nY < nHeight)
        {
            return GetCellModelCopy(nY * (int)m_nWidth + nX);
        }
        return null;
    }

    //-----------------------------------------------------------------------
    public CellModel GetCellModelCopy(int nIndex)
    {
        // The returned object is the result of Clone, not the stored cell, so replacing or editing
        // it does not change the slot in this grid.
        if (nIndex < 0 || nIndex >= m_cellArray.Length)
            return null;

        CellModel cell = m_cellArray[nIndex].Clone();

        return cell;
    }

    //-----------------------------------------------------------------------
    public int GetCellIndex(int nX, int nY)
    {
        // No bounds check; the neighbor tests in this class check the grid edge on x and y before
        // they call it.
        int nIndex = nY * (int)m_nWidth + nX;
        return nIndex;
    }
    
    //-----------------------------------------------------------------------
    public int GetCellX(int nIndex)
    {
        // -1, the no-cell value of GetCellIndexFromRowAndColumn, passes through unchanged; other
        // negative indexes are not special-cased. Example: width 5, index 13 gives column 3.
        if (nIndex == -1)
            return -1;
            
        int nCol = nIndex % (int)m_nWidth;
        return nCol;
    }

    //-----------------------------------------------------------------------
    public int GetCellY(int nIndex)
    {
        // The row is the integer quotient: width 5, index 13 gives row 2.
        if (nIndex == -1)
            return -1;
        int nLine = nIndex / (int)m_nWidth;
        return nLine;
    }

    /// <summary>
    /// Static form of GetCellX and GetCellY that takes the width explicitly, so FindSwapIndex can
    /// work with a width other than the current one. Example: width 4, id 9 gives row 2, column 1.
    /// </summary>
    public static void GetCellRowAndColumn(int width, int id, out int rowIndex, out int colIndex)
    {
       rowIndex = id / width;
       colIndex = id % width;
    }

    /// <summary>
    /// Inverse of GetCellRowAndColumn for the same width: width 4, row 2, column 1 gives 9.
    /// </summary>
    public static int GetCellId(int width, int rowIndex, int columnIndex)
    {
        return rowIndex * width + columnIndex;
    }

    //-----------------------------------------------------------------------
    public CellModel GetCellDataAtPos(int nX, int nY)
    {
        // Same bounds rule as the coordinate overload of GetCellModelCopy, but returns the stored
        // cell itself; any coordinate outside the grid gives null.
        if (nX >= 0 && nX < m_nWidth && nY >= 0 && nY < m_nHeight)
        {
            return GetCellModel(GetCellIndex(nX, nY));
        }
        return null;
    }

    #region tests
    //-----------------------------------------------------------------------
    public bool IsCellUnfinished(CellModel cd, byte nColor)
    {
        // Non-playable cells never count as unfinished, whatever their color. cd must not be null,
        // since IsPlayableCell is called on it first.
        if (!cd.IsPlayableCell())
            return false;

        // kNullCellColor means any color: then every undrawn playable cell counts as unfinished,
        // and a debug line is logged on each such call.
        if(nColor == CellModel.kNullCellColor)
        {
            Debug.Log("IsCellUnfinished nColor=" + nColor + "!");
            return !cd.isDrawn;
        }
        else
        {
            // Otherwise only cells of exactly that color that are not yet drawn in it count; cells
            // of other colors pass as finished for this test.
            return (cd.colorIndex == nColor && !cd.IsColorDrawn(nColor));
        }
    }
    #endregion

    //-----------------------------------------------------------------------
    #region accessors
    public void Restart()
    {
        // Undraws every cell and resets its progress to 0; this loop itself does not touch colors,
        // special states or lock flags.
        for (int i = 0; i < m_cellArray.Length; ++i)
        {
            CellModel c = m_cellArray[i];
            c.DrawCell(false);
            c.SetProgress(0);
        }
    }

    public CellModel[] GetCellArray()
    {
        // Returns the live array, not a copy: writes through it change this grid, and a later Copy
        // replaces the array while the caller keeps the old one.
        return m_cellArray;
    }

    #endregion

    #region debug
    public string DebugPrint()
    {
        // Builds one text line per row; a hole prints as two spaces and any other cell as its
        // colorIndex followed by a space. Example: a 3-wide row of colors 1, hole, 2 prints "1   2
        // ".
        string result = string.Empty;
        for (int i = 0; i < m_nHeight; ++i)
        {
            if (i != 0) result += "\n";

            for (int j = 0; j < m_nWidth; ++j)
            {
                int index = (int)(i * m_nWidth + j);
                if (m_cellArray[index].specialState == CellSpecialState.Hole)
                {
                    result += "  ";
                }
                else result = result + m_cellArray[index].colorIndex + " ";
            }
        }
        return result;
    }
    #endregion

    #region helper methods
    public float GetCompletionRatio()
    {
        // Divides drawn cells by every cell in the grid, holes included in the denominator.
        // Example: 6 drawn of 8 gives 0.75; a grid with no cells gives NaN from 0f / 0f.
        int drawnCount = 0;
        int arraySize = nArraySize;
        for (int i = 0; i < arraySize; i++)
        {
            if (m_cellArray[i].isDrawn)
                drawnCount++;
        }

        return (float)drawnCount / (float)arraySize;
    }

    /// <summary>
    /// True only when every cell reports IsEmpty, and also true for a grid with no cells.
    /// </summary>
    public bool IsEmpty()
    {
        for (int i = 0; i < nArraySize; ++i)
        {
            if (m_cellArray[i].IsEmpty() == false)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Same count as GetCellsLeftCount, returned as uint.
    /// </summary>
    public uint ComputeDrawnCells()
    {
        uint count = 0;
        for (int i = 0; i < nArraySize; ++i)
        {
            if (m_cellArray[i].isDrawn)
                count++;
        }
        return count;
    }

    /// <summary>
    /// Returns the stored cell references of row nRowId, left to right, in a new array. nRowId is
    /// not checked, so a row outside the grid throws IndexOutOfRangeException.
    /// </summary>
    public CellModel[] GetRowCellArray(int nRowId)
    {
        CellModel[] array = new CellModel[m_nWidth];

        int startIndex = (int)(nRowId * m_nWidth);

        for (int i = 0; i < m_nWidth; ++i)
        {
            array[i] = m_cellArray[startIndex + i];
        }

        return array;
    }

    /// <summary>
    /// bRow set returns the column through the cell, bRow clear returns its row.
    /// </summary>
    public CellModel[] GetOrthoCellArray(int nCellId, bool bRow)
    {
        int nCol = GetCellX(nCellId);
        int nLine = GetCellY(nCellId);

        return (bRow) ? GetColCellArray(nCol) : GetRowCellArray(nLine);
    }

    public CellModel[] GetColCellArray(int nColId)
    {
        CellModel[] array = new CellModel[m_nHeight];

        int startIndex = nColId;

        for (int i = 0; i < m_nHeight; ++i)
        {
            // Cells of a column are width apart: on a 5-wide grid column 2 is indexes 2, 7, 12 and
            // so on.
            int newIndex = startIndex + i * (int)m_nWidth;

            // avoid "index out of bounds" when the board isn't as squared as expected
            newIndex = Mathf.Clamp(newIndex, 0, m_cellArray.Length - 1);

            array[i] = m_cellArray[newIndex];
        }

        return array;
    }

    /// <summary>
    /// Counts every cell with this colorIndex, holes and drawn cells included; GetUndrawColorCount
    /// counts only what is still to draw.
    /// </summary>
    public int GetColorCount(byte nColor)
    {
        int nCount = 0;
        for (int i = 0; i < m_cellArray.Length; ++i)
            if (m_cellArray[i].colorIndex == nColor)
                nCount++;
        return nCount;
    }

    public int GetUndrawColorCount(byte nColor)
    {
        int nCount = 0;
        int nCellArrayLength = m_cellArray.Length;
        for (int i = 0; i < nCellArrayLength; ++i)
        {
            CellModel cell = m_cellArray[i];
            // A cell counts when it is playable, carries this color and is not yet drawn in it.
            if(cell.IsPlayableCell() && cell.colorIndex == nColor && !cell.IsColorDrawn(nColor))
            {
                // With GameParams.CONSIDER_PATTERNCELL_AS_FINISHED on, cells in the Pattern state
                // are left out of the count as if already done; with it off every matching cell
                // counts.
                if (!GameParams.CONSIDER_PATTERNCELL_AS_FINISHED || cell.specialState != CellSpecialState.Pattern || cell.colorIndex != nColor)
                    nCount++;
            }
        }

        return nCount;
    }

    public int GetColorDeathCellCount(byte nColor)
    {
        return 0;
    }

    //-------------------------------------------------------------------------------
    public bool IsColorFinished(byte nColor, bool bConsiderLockedCellAsFinished = false)
    {
        // Finished means no non-hole cell of this color remains undrawn in it. With
        // bConsiderLockedCellAsFinished set, cells in the Pattern state are skipped altogether;
        // with it clear they are tested like any other cell.
        for (int i = 0; i < nArraySize; ++i)
        {
            if(m_cellArray[i].specialState != GameEnums.CellSpecialState.Pattern || !bConsiderLockedCellAsFinished)
            {
                if (m_cellArray[i].colorIndex == nColor && !m_cellArray[i].IsColorDrawn(nColor)
                   && !m_cellArray[i].IsHole())
                    return false;
            }
        }

        return true;
    }

    //-------------------------------------------------------------------------------
    public bool IsColorFull(byte nColor, bool[] bUserCells)
    {
        // bUserCells is indexed by cell id and must cover the whole grid. Returns false as soon as
        // a non-hole cell of this color is both drawn in it and flagged in bUserCells, and true
        // otherwise, including when the color has no cells.
        for  (int i = 0; i < nArraySize; ++i)
        {
            if (m_cellArray[i].IsHole())
                continue;
                        
            if (m_cellArray[i].colorIndex == nColor && m_cellArray[i].IsColorDrawn(nColor) && bUserCells[i])
                return false;
        }

        return true;
    }    
    
    //-------------------------------------------------------------------------------
    /// <summary>
    /// set a valid test that set a color finished for the PowerCell
    /// </summary>
    public void SetColorFinished(byte nColor)
    {
        // Draws every cell whose colorIndex matches, with no check for holes or special states.
        for (int i = 0; i < nArraySize; ++i)
        {
            if (m_cellArray[i].colorIndex == nColor)
            {
                m_cellArray[i].DrawCell(true);
            }
        }
    }

    //-------------------------------------------------------------------------------
    public bool IsRowFinished(int nY, byte nColor)
    {
        // Walks the row left to right and stops at the first cell IsCellUnfinished reports. nY
        // must lie inside the grid, because GetCellDataAtPos returns null outside it and
        // IsCellUnfinished uses its argument directly.
        for (uint i = 0; i < m_nWidth; ++i)
        {
            if (IsCellUnfinished(GetCellDataAtPos((int)i, nY), nColor))
                return false;
        }
        return true;
    }

    //-------------------------------------------------------------------------------
    public byte GetCluesFinish(bool bRow, int nSeqId, byte nColor)
    {		
        // bRow picks row nSeqId, otherwise column nSeqId; the bit mask itself comes from the
        // private overload further down.
        CellModel[] array = bRow ? GetRowCellArray(nSeqId) : GetColCellArray(nSeqId);

        return GetCluesFinish(array, nColor);
    }

    //-------------------------------------------------------------------------------
    public void ClearCellSpecialState()
    {
        // Count is the value this class uses for a cell with no special state, so this resets
        // every cell, holes and patterns included.
        for (int i = 0; i < m_cellArray.Length; i++)
        {
            m_cellArray[i].SetSpecialState(CellSpecialState.Count);
        }
    }
            
    //-------------------------------------------------------------------------------
    public void PrintUnfinishedCells()
    {
        // Logs the ids of every undrawn cell, holes included, as "id / " pieces in a single debug
        // line.
        string buffer = string.Empty;
        for (int i = 0; i < nArraySize; ++i)
        {
            if (m_cellArray[i].isDrawn == false)
                buffer = buffer + i + " / ";
        }
        
        Debug.Log("UnfinishedCells : " + buffer);
    }

    //-------------------------------------------------------------------------------
    /// <summary>
    /// Cells list of undraw cell which aren't on hole with a specific color or all normal color (ColorIndex = 255) 
    /// </summary>        
    public List<int> GetUndrawCells(GridView.TurningAngle eAngle, byte nColor = 255)
    {
        // Visits positions 0 to size - 1 but maps each through SelreniaTools.GetCellIdWithAngle,
        // so the result follows the visiting order that call gives for eAngle rather than plain
        // index order.
        List<int> res = new List<int>();
        int nCellId;

        int intWidth = (int)m_nWidth;
        int intHeight = (int)m_nHeight;

        for (int i = 0; i < nArraySize; i++)
        {
            nCellId = SelreniaTools.GetCellIdWithAngle(i, intWidth, intHeight, eAngle);
            CellModel cell = m_cellArray[nCellId];
            if (cell.isDrawn == false && cell.IsPlayableCell())
            {
                // 255 turns the color filter off; any other value keeps only cells of that
                // colorIndex.
                if(nColor == 255 || cell.colorIndex == nColor)
                    res.Add(nCellId);
            }

        }

        return res;
    }

    //-------------------------------------------------------------------------------
    /// <summary>
    /// Calcule une map de spécificié par cellule pour les cellules adjacentes d'une bomb. Une bombe avec un count faible est plus sensible pour les cellule adjacentes (pour la validation de l'utilisateur)
    /// </summary>        
    public bool ComputeRelevantWeight(out int[] nRelevantArray)
    {
        // Every cell starts at nDefault, then ApplyRelevant runs for each relevant id of each
        // BombData on the board, so weights from several bombs add up. Returns false when no bomb
        // yields a relevant id, leaving the array at the default everywhere.
        bool bFound = false;

        // With these values and a single relevant cell, that cell ends at 152, the rest of its row
        // and column at 7, its diagonal neighbors at 4, and the other cells of the adjacent rows
        // and columns at 3.
        int nRelevantBomb = 150;
        int nRelevantSeq = 5;
        int nRelevantNeighbors = 1;
        int nDefault = 2;

        // init defaut
        int nCount = m_cellArray.Length;
        nRelevantArray = new int[nCount];
        for (int i = 0; i < nCount; ++i)
        {
            nRelevantArray[i] = nDefault;
        }

        for (int i = 0; i < nCount; ++i)
        {
            BombData bombData = m_cellArray[i].specialData as BombData;
            if (bombData != null)
            {
                // GetRelevantCellsIds receives the bomb's own index and the grid size; null or an
                // empty array means this bomb adds nothing.
                int[] ids = bombData.GetRelevantCellsIds(i, (int)m_nWidth, (int)m_nHeight);

                if (ids != null && ids.Length > 0)
                {
                    bFound = true;

                    for(int j = 0; j < ids.Length; ++j)
                    {                        
                        ApplyRelevant(ref nRelevantArray, ids[j], nRelevantBomb, nRelevantSeq, nRelevantNeighbors);
                    }
                }
            }
        }

        return bFound;
    }

    //-------------------------------------------------------------------------------
    /// <summary>
    /// same as other, but for one cell, max relevant for column cell to activate it
    /// </summary> 
    public bool ComputeRelevantWeightForOneCell(out int[] nRelevantArray, int nCellId)
    {
        // Same map for one given cell but with 15 on the cell instead of 150, so it ends at 17
        // while its row, column and neighbors get the same values as in the full version. Always
        // returns true.
        int nRelevantBomb = 15;
        int nRelevantSeq = 5;
        int nRelevantNeighbors = 1;
        int nDefault = 2;

        // init default
        int nCount = m_cellArray.Length;
        nRelevantArray = new int[nCount];
        for (int i = 0; i < nCount; ++i)
        {
            nRelevantArray[i] = nDefault;
        }

        ApplyRelevant(ref nRelevantArray, nCellId, nRelevantBomb, nRelevantSeq, nRelevantNeighbors);

        return true;
    }

    //--------------------------------------------------------------------------------
    // Clockwise rotation
    public void RotateAndFlip(int rotationAngle, bool flipHorizontal, bool flipVertical)
    {

        // The old width and height are captured first and used for every FindSwapIndex call; the
        // fields are only swapped at the end, so the whole permutation is computed in the old
        // coordinate system.
        int width = (int)m_nWidth;
        int height = (int)m_nHeight;

        // Indexes not yet placed. Each cycle of the permutation is walked once and every index it
        // touches is removed here, so no cell is moved twice.
        var indexesToProcess = new lwSortedSet<int>(m_cellArray.Length);

        for (int index = 0; index < m_cellArray.Length; ++index)
        {
            indexesToProcess.Add(index);
        }

        while (indexesToProcess.Count > 0)
        {
            // Start of a new cycle. A destination equal to the source means the cell stays put,
            // e.g. the center of an odd-sized square under a 180 degree turn.
            int index = indexesToProcess[0];
            bool removed = indexesToProcess.Remove(index);

            int swapIndex = FindSwapIndex(width, height, index, rotationAngle, flipHorizontal, flipVertical);
            if (swapIndex != index)
            {
                // The moving cell is lifted out and its slot set to null; that null marks where
                // the cycle closes.
                var saved = m_cellArray[index];
                m_cellArray[index] = null;
                // Each step drops the carried cell into its destination, sets its nId, and picks
                // up the cell that was there, which then travels on to its own destination.
                // Example: width 3, height 2, turn 90: index 1 (row 0, column 1) goes to row 1,
                // column 1 of the 2-wide result, which is index 3.
                while (m_cellArray[swapIndex] != null)
                {
                    var hold = m_cellArray[swapIndex];
                    m_cellArray[swapIndex] = saved;
                    m_cellArray[swapIndex].nId = swapIndex;
                    saved = hold;

                    index = swapIndex;
                    removed = indexesToProcess.Remove(swapIndex);
                    swapIndex = FindSwapIndex(width, height, index, rotationAngle, flipHorizontal, flipVertical);
                }
                // The loop ends when the destination is the nulled starting slot, which receives
                // the last carried cell.
                m_cellArray[swapIndex] = saved;
                m_cellArray[swapIndex].nId = swapIndex;
            }
        }

        // Only quarter turns of a non-square grid change the shape; 0 and 180 degrees and the
        // flips keep width and height.
        if (width != height && rotationAngle % 180 == 90)
        {
            m_nWidth = (uint)height;
            m_nHeight = (uint)width;
        }
    }

    //--------------------------------------------------------------------------------
    public static int FindSwapIndex(int oldWidth, int oldHeight, int sourceIndex, int rotation, bool flipHorizontal, bool flipVertical)
    {
        // Maps a source index in the old grid to its destination after a clockwise turn of
        // rotation degrees followed by the flips; any value other than 0, 90, 180 and 270 behaves
        // like 0.
        int line;
        int column;

        GetCellRowAndColumn(oldWidth, sourceIndex, out line, out column);
        int newRow, newColumn, newWidth, newHeight;
        switch (rotation)
        {
            case 0:
                newRow = line;
                newColumn = column;
                newWidth = oldWidth;
                newHeight = oldHeight;
                break;
            // The old column becomes the row, and the column counts back from the last old row.
            // Example: width 3, height 2, row 1, column 0 goes to row 0, column 0 of the 2-wide
            // grid.
            case 90:
                newRow = column;
                newColumn = FlipSequenceIndex(oldHeight, line);
                newWidth = oldHeight;
                newHeight = oldWidth;
                break;
            // Both axes reversed: row r, column c goes to row height - 1 - r, column width - 1 -
            // c, in a grid of the same shape.
            case 180:
                newRow = FlipSequenceIndex(oldHeight, line);
                newColumn = FlipSequenceIndex(oldWidth, column);
                newWidth = oldWidth;
                newHeight = oldHeight;
                break;
            // The old row becomes the column, and the row counts back from the last old column.
            // Example: width 3, height 2, row 0, column 2 goes to row 0, column 0.
            case 270:
                newRow = FlipSequenceIndex(oldWidth, column);
                newColumn = line;
                newWidth = oldHeight;
                newHeight = oldWidth;
                break;
            default:
                newRow = line;
                newColumn = column;
                newWidth = oldWidth;
                newHeight = oldHeight;
                break;
        }

        // Flip row and column if needed
        if (flipVertical)
        {
            // Flips apply after the rotation and use the rotated dimensions, so a vertical flip
            // mirrors the rows of the new grid.
            newRow = FlipSequenceIndex(newHeight, newRow);
        }
        if (flipHorizontal)
        {
            newColumn = FlipSequenceIndex(newWidth, newColumn);
        }

        // The id is built with the new width, so RotateAndFlip can place the cell directly in the
        // same flat array.
        return GetCellId(newWidth, newRow, newColumn);
    }

    //--------------------------------------------------------------------------------
    public static int FlipSequenceIndex(int length, int index)
    {
        // Mirror position within a sequence: length 5 maps 0 to 4 and 1 to 3, and the middle of an
        // odd length maps to itself.
        return length - 1 - index;
    }

    //-------------------------------------------------------------------------------
    public void PrintDebugRelevantMap(int[] nRelevantArray, int nWidth, int nHeight)
    {
        // Prints the weights row by row, each right-aligned in three characters, using the width
        // and height passed in; the array must hold at least nWidth * nHeight entries.
        string debug = string.Empty;

        int nIndex = 0;
        
        for (int n = 0; n < nHeight; ++n)
        {
            for (int m = 0; m < nWidth; ++m)
            {
                debug += nRelevantArray[nIndex++].ToString().PadLeft(3, ' ');
            }
            debug += "\n";
        }

        Debug.Log("RelevantMap : \n" + debug);
    }

    //-------------------------------------------------------------------------------
   private void ApplyRelevant(ref int [] nRelevantArray, int nCellId, int nRelValue, int nRelSeq, int nRelNeighbors)
    {
        // value on the bomb
        nRelevantArray[nCellId] += nRelValue;

        // nCellId must be a valid index. The bomb cell itself gets nRelValue only, because each
        // row and column pass below skips the bomb's own position.
        int nX = GetCellX(nCellId); // col x
        int nY = GetCellY(nCellId); // line y

        // row and col apply to the bomb seq
        ApplyRelevantRow(ref nRelevantArray, true, nY, nX, nX, nRelSeq);
        // The row pass above and this column pass add nRelSeq to every other cell of the bomb's
        // row and column, each excluding the bomb's position so it is not counted twice.
        ApplyRelevantRow(ref nRelevantArray, false, nX, nY, nY, nRelSeq);

        // Adjacent rows and columns are skipped at the grid edge. Each adjacent row skips column
        // nX, which the column pass already covered; the diagonal cells get nRelNeighbors twice,
        // once from their row and once from their column.
        if (nY > 0)
        {
            ApplyRelevantRow(ref nRelevantArray, true, nY - 1, nX, nX, nRelNeighbors);
        }

        if (nY < m_nHeight - 1)
        {
            ApplyRelevantRow(ref nRelevantArray, true, nY + 1, nX, nX, nRelNeighbors);
        }

        if (nX > 0)
        {
            ApplyRelevantRow(ref nRelevantArray, false, nX - 1, nY, nY, nRelNeighbors);
        }

        if (nX < m_nWidth - 1)
        {
            ApplyRelevantRow(ref nRelevantArray, false, nX + 1, nY, nY, nRelNeighbors);
        }
    }

    //-------------------------------------------------------------------------------
    // nExcludeMin/Max, case where a muliple set of wanted seqid ex with id bomb = 20 [15 - 25] [25 - 35]
    private void ApplyRelevantRow(ref int[] nRelevantArray, bool bRow, int nSeqId, int nExcludeMin, int nExcludeMax, int nValue)
    {
        // Walks the sequence, width long for a row or height long for a column, adding nValue to
        // each position outside [nExcludeMin, nExcludeMax]; either bound set to -1 turns the
        // exclusion off. Column ids are nSeqId + width * n: on a 5-wide grid, column 2 at n = 3 is
        // 17.
        int nLength = (int)(bRow ? m_nWidth : m_nHeight);

        for (int n= 0; n < nLength; ++n)
        {
            if (nExcludeMin == -1 || n < nExcludeMin || nExcludeMax == -1 || n > nExcludeMax)
            {
                int nId = (int)(bRow ? nSeqId * m_nWidth + n : nSeqId + m_nWidth * n);
                nRelevantArray[nId] += nValue;
            }
        }
    }


    //-------------------------------------------------------------------------------
    private byte GetCluesFinish(CellModel[] cells, byte nColor)
    {
        // Splits the line into runs of consecutive non-hole cells of nColor, numbered from 0, and
        // sets bit k when every cell of run k is drawn in that color. Example: drawn c, drawn c,
        // other color, undrawn c, drawn c gives runs 0 and 1, only run 0 complete, result 1.
        byte nResult = 0;
        int nCluesId = -1;

        bool bCluesStarted = false;
        bool bCluesFound = false;

        for (uint i = 0; i < cells.Length; ++i)
        {
            if (cells[i].colorIndex == nColor && cells[i].specialState != CellSpecialState.Hole)
            {
                if (bCluesStarted == false)
                {
                    bCluesStarted = true;
                    // A run's state starts from its first cell, and any later undrawn cell clears
                    // it; once cleared it stays cleared until the run ends.
                    bCluesFound = cells[i].IsColorDrawn(nColor);

                    nCluesId++;
                }
                else if (cells[i].IsColorDrawn(nColor) == false)
                {
                    bCluesFound = false;
                }
            }
            else
            {
                // A cell of another color or a hole closes the current run, setting its bit only
                // if every cell in it was drawn.
                if (bCluesStarted && bCluesFound)
                {
                    nResult |= (byte)(1 << nCluesId);
                }

                bCluesStarted = false;
            }
        }

        // A run that reaches the end of the line has no closing cell, so it is checked here.
        if (bCluesStarted && bCluesFound)
        {
            // The (byte) cast keeps only the low eight bits, so only runs 0 to 7 can set a bit.
            nResult |= (byte)(1 << nCluesId);
        }

        return nResult;
    }
    #endregion

    //-------------------------------------------------------------------------------
    public bool IsColFinished(int nX, byte nColor)
    {
        // Column counterpart of IsRowFinished(nY, nColor), walking top to bottom with the same
        // per-cell test; nX must be inside the grid.
        for (uint i = 0; i < m_nHeight; ++i)
        {
            if (IsCellUnfinished(GetCellDataAtPos(nX, (int)i), nColor))
                return false;
        }
        return true;
    }

    //-------------------------------------------------------------------------------
    public bool IsRowFinished(int nY)
    {
        // Color-blind variant: the row is finished when each cell is a hole or drawn. Holes are
        // skipped by IsHole here, while the colored overloads rely on IsPlayableCell.
        for (uint i = 0; i < m_nWidth; ++i)
        {
            CellModel cell = GetCellDataAtPos((int)i, nY);
            if (!cell.IsHole() && !cell.isDrawn)
                return false;
        }
        return true;
    }

    //-------------------------------------------------------------------------------
    public bool IsColFinished(int nX)
    {
        // Column counterpart of IsRowFinished(nY), walking top to bottom; nX must be inside the
        // grid.
        for (uint i = 0; i < m_nHeight; ++i)
        {
            CellModel cell = GetCellDataAtPos(nX, (int)i);
            if (!cell.IsHole() && !cell.isDrawn)
                return false;
        }
        return true;
    }
	    
    //-------------------------------------------------------------------------------
    /// <summary>
    /// Draw cells for a chalenger, return the list of any modified state
    /// </summary>
    public List<CellModifiedSpecialState> DrawnCells(int [] drawnList, byte nColorId, bool bCheckBricks, ref List<int> validCells, bool bAllColors = false)
    {
        // Returns the special-state changes caused by the draws, one entry per cell. Ids in
        // drawnList are not range-checked.
        List<CellModifiedSpecialState> list = new List<CellModifiedSpecialState>();

        for (int i = 0; i < drawnList.Length; i++)
        {
            CellModel cell = m_cellArray[drawnList[i]];

            // bAllColors draws every listed cell; otherwise cells of another color are skipped
            // with no effect at all.
            if (bAllColors || cell.colorIndex == nColorId)
            {
                // Follow-up effects and validCells only apply when DrawCell reports true for this
                // draw.
                if (cell.DrawCell(true))
                {
                    // handle brick easy test for last color cell, for malus and unfreeze
                    if (bCheckBricks)
                    {
                        // Gives one hit to each frozen orthogonal neighbor, then clears a
                        // GameOverBomb on the drawn cell itself.
                        CheckUnfreeze(drawnList[i], ref list);

                        CheckDefuseGameOverBomb(drawnList[i], ref list);
                    }

                    // store list of valid cells for 3rd shot (increase count score with selected color)
                    if(validCells != null)
                        validCells.Add(cell.nId);
                }
            }
        }

        return list;
    }

    //-------------------------------------------------------------------------------
    public void CheckSolveUnfreeze(List<int> drawnList, byte nColorId)
    {
        // Applies the same neighbor thaw as DrawnCells plus chained-bomb link removal for each id;
        // the change list stays local and is not returned, so callers only see the changed cells.
        List<CellModifiedSpecialState> list = new List<CellModifiedSpecialState>();

        for (int i = 0; i < drawnList.Count; i++)
        {
            CheckUnfreeze(drawnList[i], ref list);

            // Handle Missed Bomb for chained bomb from a surounded colored cells
            CheckDefuseChainedBomb(drawnList[i], ref list);
        }
    }

    public List<CellModifiedSpecialState> AddFreeze(int nGeneratorsCount)
    {
        // Each of nGeneratorsCount rounds freezes one random cell. The generator list must hold at
        // least that many entries, since round n reads the generatedIceHealth of generators[n] for
        // the new ice.
        List<CellModifiedSpecialState> list = new List<CellModifiedSpecialState>();

        var cellsLocations = new List<int>();
        List<int> generators = GetFreezeGenerator();
        for(int n = 0; n < nGeneratorsCount; ++n)
        {
            cellsLocations.Clear();
            // search target empty cell near freeze cell
            for (int i = 0; i < m_cellArray.Length; ++i)
            {
                // Candidates have no special state, are empty, and have at least one orthogonal
                // neighbor that is also empty with no special state. The scan repeats each round,
                // so a cell frozen in an earlier round drops out.
                if(m_cellArray[i].specialState == CellSpecialState.Count && m_cellArray[i].IsEmpty() 
                   && CheckIfOneNeighbourgEmpty(i))
                {
                    cellsLocations.Add(i);
                }
            }

            // With no candidate left the method stops early: null if nothing was frozen yet,
            // otherwise the changes made so far.
            if (cellsLocations.Count == 0) return list.Count > 0 ? list : null;


            // Range with int arguments excludes the upper bound, so the pick is always a valid
            // candidate index.
            int ii = UnityEngine.Random.Range(0, cellsLocations.Count);
            
            int nCellId = cellsLocations[ii];
            FreezeData data = new  FreezeData((m_cellArray[generators[n]].specialData as FreezeGeneratorData).generatedIceHealth);

            m_cellArray[nCellId].SetSpecialState(CellSpecialState.Freeze, data);

            // Recorded with Count as the previous state and no previous data, which matches the
            // candidate rule above.
            list.Add(new CellModifiedSpecialState(nCellId, CellSpecialState.Freeze, data, CellSpecialState.Count, null));
        }

        return list;
    }

    /// <summary>
    /// look for an empty cell near the specified cell id
    /// </summary>
    private bool CheckIfOneNeighbourgEmpty(int nCellId)
    {
        // Tests left, right, up and down in that order, skipping directions off the grid, and
        // stops at the first qualifying neighbor.
        int nX = GetCellX(nCellId);
        int nY = GetCellY(nCellId);

        if (nX > 0 && CheckCellEmptyForFreeze(nX - 1, nY))
            return true;

        if (nX < m_nWidth - 1 && CheckCellEmptyForFreeze(nX + 1, nY))
            return true;

        if (nY > 0 && CheckCellEmptyForFreeze(nX, nY - 1))
            return true;

        if (nY < m_nHeight - 1 && CheckCellEmptyForFreeze(nX, nY + 1))
            return true;

        return false;
    }

    //-------------------------------------------------------------------------------
    private bool CheckCellEmptyForFreeze(int nX, int nY)
    {
        // Coordinates are assumed to be in range; CheckIfOneNeighbourgEmpty checks the grid edge
        // before calling.
        int nCellId = GetCellIndex(nX, nY);

        bool bResult = m_cellArray[nCellId].IsEmpty() && m_cellArray[nCellId].specialState == CellSpecialState.Count;

        return bResult;
    }

    //-------------------------------------------------------------------------------
    public List<SpecialStateMalus> UpdateSpecialStateErrorOnCell(ref List<CellModifiedSpecialState> modifList, int nCellId)
    {
        List<SpecialStateMalus> specialMalusList = new List<SpecialStateMalus>();
        // Only a GameOverBomb on this cell is handled: its state is cleared and one malus with the
        // bomb data's malusType is returned. Any other state gives an empty list.
        if (m_cellArray[nCellId].specialState == CellSpecialState.GameOverBomb)
        {
            BombData bombData = m_cellArray[nCellId].specialData as BombData;

            m_cellArray[nCellId].SetSpecialState(CellSpecialState.Count);

            specialMalusList.Add(new SpecialStateMalus(bombData.malusType, CellSpecialState.GameOverBomb, nCellId, 0));
        }
        return specialMalusList;
    }
              
    //-------------------------------------------------------------------------------
    public List<SpecialStateMalus> UpdateSpecialStateCounter(ref List<CellModifiedSpecialState> modifList)
    {
        List<SpecialStateMalus> specialMalusList = new List<SpecialStateMalus>();
        // Ticks every cell whose data is a BombData, in index order; each call is one tick. Ticks
        // that do not fire are added to modifList, and fired bombs come back as malus entries.
        for (int i = 0; i < m_cellArray.Length; ++i)
        {
            if (m_cellArray[i].specialData is BombData)
            {
                SpecialStateMalus malus = UpdateSpecialStateCounterBomb(ref modifList, i);
                if (malus != null)
                    specialMalusList.Add(malus);
            }
        }
        return specialMalusList;
    }

    //-------------------------------------------------------------------------------
    // used only on the preview mode
    public void UpdateSpecialStateFromTuto(List<TutoGridStep.TutoChallengeBricksUpdate> challengeBricksUpdates, ref List<CellModifiedSpecialState> modifList)
    {
        // m_sParam is a comma-separated list. For PoisonBomb, RemoveBomb and Freeze each item is
        // "cellId-value", e.g. "12-3,40-1" sets two cells; for Count each item is a bare cell id
        // whose special state is cleared. Other states are ignored, and int.Parse throws on
        // malformed text.
        if (challengeBricksUpdates != null)
        {
            for (int i = 0; i < challengeBricksUpdates.Count; ++i)
            {
                CellSpecialState cellState = challengeBricksUpdates[i].m_eCellState;

                string[] comaSeparated = challengeBricksUpdates[i].m_sParam.Split(',');
                switch (cellState)
                {
                    case CellSpecialState.PoisonBomb:
                        for (int j = 0; j < comaSeparated.Length; ++j)
                        {
                            string[] str = comaSeparated[j].Split('-');

                            int nCellId = int.Parse(str[0]);
                            // The previous state is read before SetSpecialState so the record can
                            // hold what the cell had.
                            CellSpecialState prevState = m_cellArray[nCellId].specialState;
                            PoisonBombData data = new PoisonBombData(int.Parse(str[1]));

                            m_cellArray[nCellId].SetSpecialState(CellSpecialState.PoisonBomb, data);
                            InsertModifiedSpecialState(ref modifList, CellSpecialState.PoisonBomb, data, prevState, m_cellArray[nCellId].specialData, nCellId);
                        }
                        break;
                    case CellSpecialState.RemoveBomb:
                        for (int j = 0; j < comaSeparated.Length; ++j)
                        {
                            string[] str = comaSeparated[j].Split('-');

                            int nCellId = int.Parse(str[0]);
                            CellSpecialState prevState = m_cellArray[nCellId].specialState;
                            RemoveBombData data = new RemoveBombData(int.Parse(str[1]));

                            m_cellArray[nCellId].SetSpecialState(CellSpecialState.RemoveBomb, data);
                            InsertModifiedSpecialState(ref modifList, CellSpecialState.RemoveBomb, data, prevState, m_cellArray[nCellId].specialData, nCellId);
                        }
                        break;
                    case CellSpecialState.Freeze:
                        for (int j = 0; j < comaSeparated.Length; ++j)
                        {
                            string[] str = comaSeparated[j].Split('-');

                            int nCellId = int.Parse(str[0]);
                            int nValue = int.Parse(str[1]);

                            CellSpecialState prevState = m_cellArray[nCellId].specialState;
                            FreezeData data = new FreezeData(nValue);

                            m_cellArray[nCellId].SetSpecialState(CellSpecialState.Freeze, data);
                            InsertModifiedSpecialState(ref modifList, CellSpecialState.Freeze, data, prevState, m_cellArray[nCellId].specialData, nCellId);
                        }
                        break;
                    case CellSpecialState.Count:
                        for (int j = 0; j < comaSeparated.Length; ++j)
                        {
                            int nCellId = int.Parse(comaSeparated[j]);

                            CellSpecialState prevState = m_cellArray[nCellId].specialState;
                            // For clearing, both the previous state and its data are captured
                            // before the reset, since SetSpecialState replaces them.
                            CellSpecialStateData prevData = m_cellArray[nCellId].specialData;

                            m_cellArray[nCellId].SetSpecialState(CellSpecialState.Count);
                            InsertModifiedSpecialState(ref modifList, CellSpecialState.Count, null, prevState, prevData, nCellId);
                        }
                        break;
                }
            }
        }
    }

    //-------------------------------------------------------------------------------
   
    //-------------------------------------------------------------------------------
    public void UpdateBonusCell(int nCellId, CellModel.BonusType eBonusType)
    {
        // Sets the bonus type directly; no special-state record is made.
        m_cellArray[nCellId].eBonusType = eBonusType;
    }

    //-------------------------------------------------------------------------------
    public List<CellModifiedSpecialState> CheckMissInBomb(int nCellId)
    {
        // Removes, from each orthogonal neighbor holding a chained bomb, the link that points back
        // at this cell, and returns those changes.
        List<CellModifiedSpecialState> list = new List<CellModifiedSpecialState>();

        // Handle Missed Bomb for chained bomb from a surounded colored cells
        CheckDefuseChainedBomb(nCellId, ref list);

        return list;
    }

    //-------------------------------------------------------------------------------
    /// <summary>
    /// Generate a list of specialState, C# can't serialize a properties bag
    /// </summary>
    public List<CellModifiedSpecialState> GetSpecialStateList()
    {
        // Collects cells whose state is not Count and whose enum value is below Hole, so Hole and
        // the states listed after it are left out. Only id, state and data are filled; the
        // previous fields keep their defaults.
        List<CellModifiedSpecialState> list = new List<CellModifiedSpecialState>();
        for (int i = 0; i < m_cellArray.Length; ++i)
        {
            if (m_cellArray[i].specialState != CellSpecialState.Count
                && (int)m_cellArray[i].specialState < (int)CellSpecialState.Hole)
            {
                CellModifiedSpecialState state = new CellModifiedSpecialState();
                state.nCellId = i;
                state.specialState = m_cellArray[i].specialState;
                state.data = m_cellArray[i].specialData;

                list.Add(state);
            }
        }

        return list;
    }

    //-------------------------------------------------------------------------------
    /// <summary>
    /// Get list of id of colored cells
    /// </summary>
    public List<int> GetDrawnList()
    {
        List<int> list = new List<int>();
        for (int i = 0; i < m_cellArray.Length; ++i)
        {
            if (m_cellArray[i].isDrawn)
                list.Add(i);
        }

        return list;
    }
        
    //-------------------------------------------------------------------------------
    /// <summary>
    /// true if the cell coords is out of current grid
    /// </summary>
    public bool IsOutOfBounds(int nX, int nY)
    {
        return nX < 0 || nX >= nWidth || nY < 0 || nY >= nHeight;
    }

    //-------------------------------------------------------------------------------
    /// <summary>
    /// Lock full row or col if we finished a seq with a specified color (for game challenge) return the list of updated rows
    /// </summary>
    public void LockGridColor(byte nColor, ref List<int> lockedCell, bool bUpdateCell = false)
    {
        // Rows are processed before columns; when a cell lies in both a finished row and a
        // finished column, the lockedCell check in LockRowColColor keeps it from being added
        // twice.
        LockRowColColor(true, nColor, ref lockedCell, bUpdateCell);
        LockRowColColor(false, nColor, ref lockedCell, bUpdateCell);
    }

    //-------------------------------------------------------------------------------
    public List<int> GetLockedListForColor(byte nColor)
    {
        // Only undrawn cells are reported, even when a drawn cell still has the lock flag for this
        // color.
        List<int> list = new List<int>();

        for(int i = 0; i < m_cellArray.Length; ++i)
        {
            if (!m_cellArray[i].isDrawn && m_cellArray[i].IsLocked(nColor))
            {
                list.Add(i);
            }
        }

        return list;
    }

    //-------------------------------------------------------------------------------
    // Lock list of cellId for a specific erase color
    public void LockGridColorFromList(byte nColor, List<int> lockedCell)
    {
        // Ids must be valid: GetCellModel returns null otherwise, and SetLocked is called on the
        // result.
        for (int i = 0; i < lockedCell.Count; ++i)
        {
            CellModel cell = GetCellModel(lockedCell[i]);
            cell.SetLocked(nColor, true);
        }
    }

    //-------------------------------------------------------------------------------
    /// <summary>
    /// Get a list of cellId, of rnd cell free, for addColor or unlock cell
    /// bInSameColor if true only cell with nColor in param
    /// </summary>
    public List<int> GetRandomFreeCells(byte nColor, int nCellsAsk, bool bInSameColor, bool bAllowPointCell, bool bAllowPowerCell)
    {
        List<int> freeCellsId = new List<int>();

        // Retrieve all cells that can be added in one or another fashion
        List<int> bruteCells = new List<int>();
        for (int i = 0; i < m_cellArray.Length; ++i)
        {
            // IsCellFree with TestSpecials filters first; point or power bonus cells are then
            // dropped unless allowed, and bInSameColor keeps only cells of nColor.
            if (m_cellArray[i].IsCellFree(nColor, CellModel.FreeFlags.TestSpecials))
            {
                if ((!bAllowPointCell && m_cellArray[i].eBonusType == CellModel.BonusType.Point) || (!bAllowPowerCell && m_cellArray[i].eBonusType == CellModel.BonusType.Power))
                    continue;

                if (!bInSameColor || m_cellArray[i].colorIndex == nColor)
                    bruteCells.Add(i);
            }
        }

       

        // If any cell found, randomly pick one up
        int nCellCount = bruteCells.Count;
        if (nCellCount > 0)
        {
            // The request is capped at the candidate count, e.g. asking 5 with 3 candidates gives
            // 3 picks. Each pick maps a value from an lwRndArray sized to the candidate list onto
            // a candidate id.
            nCellsAsk = Mathf.Min(nCellCount, nCellsAsk);
            lwRndArray rnd = new lwRndArray((uint)nCellCount);
            for(int i = 0; i < nCellsAsk; i++)
            {
                freeCellsId.Add(bruteCells[(int)rnd.ChooseValue()]);
            }        
        }

        return freeCellsId;
    }

    /// <summary>
    /// Get a random list of all bonus possible locations      
    /// </summary>
    public List<int> GetRandomBonusFreeCell(PointsCellManager bonusCellMgr, PowerCellManager powerCellMgr, int nCount)
    {
        // Retrieve all cells that can be added in one or another fashion
        List<int> bruteCells = GetBonusAvailableCells(0, bonusCellMgr, powerCellMgr);

        // If any cell found, randomly pick one up
        List<int> freeCellsId = new List<int>();

        // Candidates use color 0 and no free flags; the count is capped at the number of
        // candidates, so an empty candidate list gives an empty result.
        nCount = Mathf.Min(bruteCells.Count, nCount);
        lwRndArray rnd = new lwRndArray((uint)bruteCells.Count);
        for (int i = 0; i < nCount; i++)
        {
            freeCellsId.Add(bruteCells[(int)rnd.ChooseValue()]);
        }

        return freeCellsId;
    }

    public List<int> GetBonusAvailableCells(byte nColorIndex, PointsCellManager pointCellMgr, PowerCellManager powerCellMgr,
                                            CellModel.FreeFlags flags = 0)
    {
        List<int> bruteCells = new List<int>();
        for (int i = 0; i < m_cellArray.Length; ++i)
        {
            // A null manager means no filtering by that manager; otherwise the cell must also be
            // free in each manager given.
            if (m_cellArray[i].IsCellFree(nColorIndex, flags))
            {
                if(pointCellMgr == null || pointCellMgr.IsCellFree(i))
                {
                    if(powerCellMgr == null || powerCellMgr.IsCellFree(i))
                    {
                        bruteCells.Add(i);
                    }
                }
            }
        }
        return bruteCells;
    }

    //-------------------------------------------------------------------------------
    public int GetCellsLeftCount()
    {
        // Counts drawn cells, the same figure ComputeDrawnCells returns.
        int nCount = 0;
        for (int i = 0; i < m_cellArray.Length; ++i)
        {
            if (m_cellArray[i].isDrawn)
                nCount++;
        }

        return nCount;
    }

    //-------------------------------------------------------------------------------
    public List<int> GetSpecialStateCells(CellSpecialState specialState)
    {
        // Ids in ascending order of each cell whose state equals the argument; passing Count lists
        // the cells with no special state.
        List<int> cells = new List<int>();

        for (int i = 0; i < m_cellArray.Length; ++i)
        {
            if (m_cellArray[i].specialState == specialState)
            {
                cells.Add(i);
            }
        }

        return cells;
    }

    //-------------------------------------------------------------------------------
    public List<int> EraseCells(float fPercent)
    {
        // Retrieve all cells that can be added in one or another fashion
        List<int> drawCellId = new List<int>();
        // Only cells drawn at this moment are candidates for erasing.
        for (int i = 0; i < m_cellArray.Length; ++i)
        {
            if (m_cellArray[i].isDrawn)
                drawCellId.Add(i);
        }

        // At least one cell is erased, even at a 0 percent share, when any is drawn. Example: 0.25
        // of 10 drawn cells erases 2.
        int count = Mathf.Min(drawCellId.Count, Mathf.Max(1, (int)(fPercent * drawCellId.Count)));

        // With nothing drawn the count is 0 and nothing is erased. The fraction is truncated: 0.25
        // of 7 drawn cells erases 1. Each erased id maps a value from an lwRndArray over the drawn
        // list.
        lwRndArray rnd = new lwRndArray((uint)drawCellId.Count);
        List<int> eraseList = new List<int>();
        for (int n = 0; n < count; ++n)
        {
            var index = (int)rnd.ChooseValue();
            int i = drawCellId[index];

            eraseList.Add(i);
            m_cellArray[i].Erase();
        }

        return eraseList;
    }

    //-------------------------------------------------------------------------------
    public void EraseCells(List<int> eraseList)
    {
        // Ids are used as given, with no range or drawn-state check.
        for (int n = 0; n < eraseList.Count; ++n)
        {
            int i = eraseList[n];
            m_cellArray[i].Erase();
        }
    }

    //-------------------------------------------------------------------------------
    /// <summary>
    /// compute the bomb mask with neibough bomb, return list of swap neigbough if link of first cell Random (if actives on this cell)
    /// </summary>
    public ChainedBombData.BombLink ComputeBombLinkMask(int nCellId, ref List<int> rnd)
    {
        // rand swap directions for best balance
        bool bRandSwap = UnityEngine.Random.Range(0, 2) == 1;

        // bRandSwap picks the axis: when false only Left and Right bits can be set, when true only
        // Up and Down. Each eligible neighbor is still appended to rnd, in the order left, right,
        // up, down. Example: bRandSwap true with eligible left and up neighbors gives mask Up, and
        // rnd gains the left id then the up id.
        int nX = GetCellX(nCellId);
        int nY = GetCellY(nCellId);

        ChainedBombData.BombLink links = 0;
        if (nX > 0 && CheckCellForBombLink(GetCellIndex(nX - 1, nY)))
        {
            UpdateLinkMaskAndRndArray(!bRandSwap, GetCellIndex(nX - 1, nY), ChainedBombData.BombLink.Left, ref rnd, ref links);
        }

        if (nX < m_nWidth - 1 && CheckCellForBombLink(GetCellIndex(nX + 1, nY)))
        {
            UpdateLinkMaskAndRndArray(!bRandSwap, GetCellIndex(nX + 1, nY), ChainedBombData.BombLink.Right, ref rnd, ref links);
        }

        if (nY > 0 && CheckCellForBombLink(GetCellIndex(nX, nY - 1)))
        {

            UpdateLinkMaskAndRndArray(bRandSwap, GetCellIndex(nX, nY - 1), ChainedBombData.BombLink.Up, ref rnd, ref links);
        }

        if (nY < m_nHeight - 1 && CheckCellForBombLink(GetCellIndex(nX, nY + 1)))
        {
            UpdateLinkMaskAndRndArray(bRandSwap, GetCellIndex(nX, nY + 1), ChainedBombData.BombLink.Down, ref rnd, ref links);
        }

        return links;
    }

    //-------------------------------------------------------------------------------
    /// <summary>
    /// remove lock of the entire grid (after lock color of selected color for challenge level test)
    /// </summary>
    public void RemoveLock()
    {
        // Clears the lock flags of every cell for all colors at once by writing 0.
        for (int i = 0; i < m_cellArray.Length; i++)
        {
            m_cellArray[i].SetLockedFlag(0x00);
        }
    }
    
    //--------------------------------------------------------------------------------
    public void RemovePatternOnCells()
    {
        // Cells reporting HasPattern are reset to Count, the no-special-state value; other cells
        // keep their state.
        for (int i = 0; i < m_cellArray.Length; i++)
        {
            if (m_cellArray[i].HasPattern())
            {
                m_cellArray[i].SetSpecialState(CellSpecialState.Count);
            }
        }
    }

    #region color editing
    //--------------------------------------------------------------------------------
    public void BeginEditColors()
    {
        // Opens a color edit on every cell; EndEditColors closes them again and should follow.
        m_isEditingColors = true;
        for (int i = 0; i < m_cellArray.Length; i++)
        {
            CellModel cellModel = m_cellArray[i];
            cellModel.BeginEditColor();
        }
    }

    //--------------------------------------------------------------------------------
    public void EndEditColors()
    {
        // Index gaps are compacted before the cells' own EndEditColor runs, so the closing step
        // sees the final indexes.
        FixNullColors();

        for (int i = 0; i < m_cellArray.Length; i++)
        {
            CellModel cellModel = m_cellArray[i];
            cellModel.EndEditColor();
        }
        m_isEditingColors = false;
    }

    //--------------------------------------------------------------------------------
    private void ConnectToCells()
    {
        // Registers OnCellColorChanged on every cell as a pair keyed 100; DisconnectFromCells
        // removes an equal pair, so both sides must keep the same key and handler.
        int cellArrayLength = nArraySize;
        for (int i = 0; i < cellArrayLength; i++)
        {
            CellModel cell = GetCellModel(i);
            cell.onColorChanged += new KeyValuePair<int, Action<CellModel, byte>>(100, OnCellColorChanged);
        }
    }

    //--------------------------------------------------------------------------------
    private void DisconnectFromCells()
    {
        int cellArrayLength = nArraySize;
        for (int i = 0; i < cellArrayLength; i++)
        {
            CellModel cell = GetCellModel(i);
            cell.onColorChanged -= new KeyValuePair<int, Action<CellModel, byte>>(100, OnCellColorChanged);
        }
    }

    //--------------------------------------------------------------------------------
    private void OnCellColorChanged(CellModel a_cellModel, byte oldColorIndex)
    {
        // Check and update color indexes
        bool refreshedCells = false;
        // oldColorIndex is the color the cell had before the change. When no cell keeps it any
        // more, onColorRemoved fires and each higher index moves down by one. Example: colors 0 to
        // 3 in use and the last cell of color 1 becomes 3: color 1 is removed, 2 becomes 1 and 3
        // becomes 2, the changed cell included.
        if (oldColorIndex != CellModel.kNullCellColor)
        {
            int oldColorCellsCount = CountCellsWithColor(oldColorIndex);
            if (oldColorCellsCount == 0)
            {
                if (onColorRemoved != null)
                    onColorRemoved(oldColorIndex);

                refreshedCells = true;

                // Update the color indexes of cells with greater color indexes
                int cellArrayLength = m_cellArray.Length;
                for (int i = 0; i < cellArrayLength; i++)
                {
                    CellModel cell = m_cellArray[i];
                    if (cell.colorIndex != CellModel.kNullCellColor && cell.colorIndex > oldColorIndex)
                    {
                        cell.BeginEditColor();
                        cell.colorIndex--;
                        cell.EndEditColor();
                    }
                }
            }
        }
        // A color counts as added when the changed cell is its only holder; in the example above
        // the changed cell's color has other cells, so onColorAdded does not fire.
        if (a_cellModel.colorIndex != CellModel.kNullCellColor)
        {
            int newColorCellsCount = CountCellsWithColor(a_cellModel.colorIndex);
            if (newColorCellsCount == 1)
            {
                if (onColorAdded != null)
                    onColorAdded();
            }

        }
    }

    //--------------------------------------------------------------------------------
    private void FixNullColors()
    {
        // Check color collisions and update color indexes
        SortedList<int, bool> colorFlags = new SortedList<int, bool>();
        int cellArrayLength = m_cellArray.Length;
        for (int i = 0; i < cellArrayLength; i++)
        {
            CellModel cell = m_cellArray[i];
            if (cell.colorIndex != CellModel.kNullCellColor)
            {
                for (int c = colorFlags.Count; c <= cell.colorIndex; c++)
                    colorFlags.Add(c, false);
                colorFlags[cell.colorIndex] = true;
            }
        }

        // Compute color index offset array
        int[] colorIndexFixingArray = new int[colorFlags.Count];
        // Each used index gets the number of unused indexes below it as its offset; unused ones
        // get -1, but no cell carries them. Example: used {0, 2, 3} gives offsets [0, -1, 1, 1],
        // so 2 becomes 1 and 3 becomes 2.
        int currentOffset = 0;
        for(int i = 0; i < colorIndexFixingArray.Length; i++)
        {
            if(colorFlags[i])
            {
                colorIndexFixingArray[i] = currentOffset;
            }
            else
            {
                currentOffset++;
                colorIndexFixingArray[i] = -1;
            }
        }

        // Update cells accordingly
        for (int i = 0; i < cellArrayLength; i++)
        {
            CellModel cell = m_cellArray[i];
            if (cell.colorIndex != CellModel.kNullCellColor)
            {
                cell.colorIndex -= (byte)colorIndexFixingArray[cell.colorIndex];
            }
        }
    }

    //--------------------------------------------------------------------------------
    private int CountCellsWithColor(byte color)
    {
        // Counts over the current cells, the changed one included, so a result of 0 for the old
        // color means the changed cell was its last holder.
        int count = 0;
        for (int i = 0; i < nArraySize; ++i)
        {
            CellModel cell = GetCellModel(i);
            if (cell.colorIndex == color)
            {
                count++;
            }
        }
        return count;
    }
    #endregion

    //--------------------------------------------------------------------------------
    private SpecialStateMalus UpdateSpecialStateCounterBomb(ref List<CellModifiedSpecialState> modifList, int nCellId)
    {
        CellSpecialState prevState = m_cellArray[nCellId].specialState;
        BombData bombData = m_cellArray[nCellId].specialData as BombData;
        // A countdown of 1 fires on this tick, so a bomb that starts at 3 fires on the third call.
        // Firing clears the cell and is reported only as a malus, not in modifList.
        if (bombData.countdown == 1)
        {
            // penalty :

            m_cellArray[nCellId].SetSpecialState(CellSpecialState.Count);

            return new SpecialStateMalus(bombData.malusType, prevState, nCellId, 0);

        }
        else
        {
            // The clone keeps the pre-tick data for the record, because the live bombData is then
            // decremented in place.
            BombData prevData = bombData.Clone() as BombData;

            bombData.countdown -= 1;
            InsertModifiedSpecialState(ref modifList, prevState, bombData, prevState, prevData, nCellId);
        }
        return null;
    }


    //--------------------------------------------------------------------------------
    private void UpdateLinkMaskAndRndArray(bool bValid, int nCellId, ChainedBombData.BombLink nLink, ref List<int> rnd, ref ChainedBombData.BombLink links)
    {
        // The neighbor id is always recorded; the link bit is set only when bValid.
        if (bValid)
            links |= nLink;
        rnd.Add(nCellId);
    }

    //--------------------------------------------------------------------------------
    // not bomb or empty or hole
    private bool CheckCellForBombLink(int nCellId)
    {
        // Bomb, Hole and Pattern neighbors cannot be linked; any other state, empty cells and
        // other special states included, can.
        CellModel cell = m_cellArray[nCellId];
        CellSpecialState state = cell.specialState;
        if (state == CellSpecialState.Bomb || state == CellSpecialState.Hole || state == CellSpecialState.Pattern)
            return false;

        return true;
    }
      
    //--------------------------------------------------------------------------------
    public List<int> GetFreezeGenerator()
    {
        // Generator ids in ascending index order; AddFreeze pairs round n with the n-th entry.
        List<int> list = new List<int>();

        for (int i = 0; i < m_cellArray.Length; ++i)
        {
            if (m_cellArray[i].specialState == CellSpecialState.FreezeGenerator)
            {
                list.Add(i);
            }
        }

        return list;
    }
            
    //--------------------------------------------------------------------------------
    private int CheckUnfreeze(int nCellId, ref List<CellModifiedSpecialState> list)
    {
        // Returns how many of the up to four orthogonal neighbors were frozen and took a hit, 0 to
        // 4; neighbors off the grid are skipped.
        int nX = GetCellX(nCellId);
        int nY = GetCellY(nCellId);

        int deltaHealh = 0;

        if (nX > 0 && CheckUnfreezeCell(GetCellIndex(nX - 1, nY), ref list))
        {
            deltaHealh++;
        }

        if (nX < m_nWidth - 1 && CheckUnfreezeCell(GetCellIndex(nX + 1, nY), ref list))
        {
            deltaHealh++;
        }

        if (nY > 0 && CheckUnfreezeCell(GetCellIndex(nX, nY - 1), ref list))
        {
            deltaHealh++;
        }

        if (nY < m_nHeight - 1 && CheckUnfreezeCell(GetCellIndex(nX, nY + 1), ref list))
        {
            deltaHealh++;
        }

        return deltaHealh;
    }

    //--------------------------------------------------------------------------------
    private int CheckDefuseChainedBomb(int nCellId, ref List<CellModifiedSpecialState> list)
    {
        // Each neighbor drops the link that points back at this cell: the left neighbor loses
        // Right, the right one Left, the one above Down and the one below Up. Returns how many
        // neighbors changed.
        int nX = GetCellX(nCellId);
        int nY = GetCellY(nCellId);

        int deltaHealh = 0;

        if (nX > 0 && CheckUnbombCell(GetCellIndex(nX - 1, nY), ChainedBombData.BombLink.Right, ref list))
        {
            deltaHealh++;
        }

        if (nX < m_nWidth - 1 && CheckUnbombCell(GetCellIndex(nX + 1, nY), ChainedBombData.BombLink.Left, ref list))
        {
            deltaHealh++;
        }

        if (nY > 0 && CheckUnbombCell(GetCellIndex(nX, nY - 1), ChainedBombData.BombLink.Down, ref list))
        {
            deltaHealh++;
        }

        if (nY < m_nHeight - 1 && CheckUnbombCell(GetCellIndex(nX, nY + 1), ChainedBombData.BombLink.Up, ref list))
        {
            deltaHealh++;
        }

        return deltaHealh;
    }

    //--------------------------------------------------------------------------------
    private int CheckDefuseGameOverBomb(int nCellId, ref List<CellModifiedSpecialState> list)
    {
        // Only the cell itself is tested, since GetCellIndex(nX, nY) maps back to nCellId. Returns
        // 1 when a GameOverBomb was cleared, otherwise 0.
        int nX = GetCellX(nCellId);
        int nY = GetCellY(nCellId);

        int deltaHealh = 0;

        if (CheckDefuseGameOverBombCell(GetCellIndex(nX, nY), ref list))
        {
            deltaHealh++;
        }
        return deltaHealh;
    }

    //--------------------------------------------------------------------------------
    // List return of updated cell
    private bool CheckDefuseBomb(int nCellId, ref List<CellModifiedSpecialState> list, out CellSpecialState bombType)
    {
        BombData bombData = m_cellArray[nCellId].specialData as BombData;
        bombType = CellSpecialState.Count;
        if (bombData != null)
        {
            bombType = m_cellArray[nCellId].specialState;

            m_cellArray[nCellId].SetSpecialState(CellSpecialState.Count);
            InsertModifiedSpecialState(ref list, CellSpecialState.Count, null, bombType, bombData, nCellId);

            return true;
        }

        return false;
    }

    //--------------------------------------------------------------------------------
    private void InsertModifiedSpecialState(ref List<CellModifiedSpecialState> list, CellSpecialState specialState, CellSpecialStateData data,
        CellSpecialState previousSpecialState, CellSpecialStateData previousData, int nId)
    {
        // Keeps one entry per cell: an existing entry for nId is removed and the new one appended,
        // so it moves to the end and its previous fields become the ones passed now. Example: ice
        // hit twice in one action, 3 to 2 then 2 to 1, leaves one entry with health 1 and previous
        // health 2.
        CellModifiedSpecialState elem = new CellModifiedSpecialState(nId, specialState, data, previousSpecialState, previousData);

        for (int k = 0; k < list.Count; ++k)
        {
            if (list[k].nCellId == nId)
            {
                list.Remove(list[k]);
                list.Add(elem);
                return;
            }
        }

        list.Add(elem);
    }

    //--------------------------------------------------------------------------------
    private bool CheckUnfreezeCell(int nTestCellId, ref List<CellModifiedSpecialState> list)
    {
        // Freeze and FreezeGenerator cells take one hit. Health above 1 keeps the state with
        // cloned data lowered by one; health 1 or less clears the cell to Count. Example: health 2
        // becomes 1, and the next hit clears it.
        if (m_cellArray[nTestCellId].specialState == CellSpecialState.Freeze || m_cellArray[nTestCellId].specialState == CellSpecialState.FreezeGenerator)
        {
            CellSpecialState prevState = m_cellArray[nTestCellId].specialState;
            FreezeData fd = m_cellArray[nTestCellId].specialData as FreezeData;

            CellSpecialState nextState = CellSpecialState.Count;
            CellSpecialStateData nextData = null;
            if (fd.health > 1)
            {
                // The clone leaves the old data unchanged, so it can be stored as the previous
                // data of the record.
                FreezeData nextFd = fd.Clone() as FreezeData;
                nextFd.health--;
                nextState = m_cellArray[nTestCellId].specialState;
                nextData = nextFd;
            }
            
            m_cellArray[nTestCellId].SetSpecialState(nextState, nextData);
            InsertModifiedSpecialState(ref list, nextState, nextData, prevState, fd, nTestCellId);

            return true;
        }

        return false;
    }

    //--------------------------------------------------------------------------------
    private bool CheckDefuseGameOverBombCell(int nTestCellId, ref List<CellModifiedSpecialState> list)
    {
        // A GameOverBomb is cleared in one step, and its data is kept as the previous data of the
        // record.
        if (m_cellArray[nTestCellId].specialState == CellSpecialState.GameOverBomb)
        {
            CellSpecialState prevState = m_cellArray[nTestCellId].specialState;

            GameOverBombData bsd = m_cellArray[nTestCellId].specialData as GameOverBombData;

            CellSpecialState nextState = CellSpecialState.Count;
            CellSpecialStateData nextData = null;
            m_cellArray[nTestCellId].SetSpecialState(nextState, nextData);
            InsertModifiedSpecialState(ref list, nextState, nextData, prevState, bsd, nTestCellId);

            return true;
        }

        return false;
    }

    //--------------------------------------------------------------------------------
    private bool CheckUnbombCell(int nTestCellId, ChainedBombData.BombLink nLink, ref List<CellModifiedSpecialState> list)
    {
        // Smthg is wrong, update link from the test cells
        if (m_cellArray[nTestCellId].specialState == CellSpecialState.Bomb)
        {
            // Only a Bomb whose ChainedBombData has the given link bit changes. The bit is cleared
            // on a clone; with links left the bomb stays, otherwise the cell is cleared. Example:
            // links Left and Up with nLink Left leaves the bomb with only Up.
            CellSpecialState prevState = m_cellArray[nTestCellId].specialState;
            ChainedBombData cbd = m_cellArray[nTestCellId].specialData as ChainedBombData;

            if ((cbd.links & nLink) > 0)
            {
                CellSpecialState nextState = CellSpecialState.Count;
                CellSpecialStateData nextData = null;

                ChainedBombData nextcbd = cbd.Clone() as ChainedBombData;
                nextcbd.links = cbd.links & ~nLink;
                if (nextcbd.links != 0)
                {
                    nextState = m_cellArray[nTestCellId].specialState;
                    nextData = nextcbd;
                }

                m_cellArray[nTestCellId].SetSpecialState(nextState, nextData);
                InsertModifiedSpecialState(ref list, nextState, nextData, prevState, cbd, nTestCellId);

                return true;
            }
        }

        return false;
    }

    //--------------------------------------------------------------------------------
    private void LockRowColColor(bool bRow, byte nColor, ref List<int> lockedCell, bool bUpdateCell)
    {
        // For rows the outer loop runs over the height and the inner over the width; for columns
        // the roles swap, and nIndex = i + j * nLength uses the width as stride because nLength is
        // then m_nWidth.
        uint nLength = bRow ? m_nHeight : m_nWidth;
        uint nSubLength = !bRow ? m_nHeight : m_nWidth;
        for (int i = 0; i < nLength; ++i)
        {
            if (bRow ? IsRowFinished(i, nColor) : IsColFinished(i, nColor))
            {
                for (int j = 0; j < nSubLength; ++j)
                {
                    int nIndex = (int)(bRow ? i * nSubLength + j : i + j * nLength);

                    // lockedCell also serves to skip ids already handled, checked with a linear
                    // Contains; when it is null no such skipping is done.
                    if (lockedCell == null || !lockedCell.Contains(nIndex))
                    {
                        // if cell content a bomb, count == 0 or: free + untouched

                        CellModel cell = GetCellModel(nIndex);
                        if (cell.IsCellFree(nColor))
                        {
                            if (lockedCell != null)
                                lockedCell.Add(nIndex);

                            // Without bUpdateCell the method only reports ids through lockedCell
                            // and leaves the cells unchanged; LockGridColorFromList can lock such
                            // a list later.
                            if (bUpdateCell)
                            {
                                cell.SetLocked(nColor, true);
                            }
                        }
                    }
                }
            }
        }
    }
}

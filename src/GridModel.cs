/*
 * Holds a colored puzzle grid made of a row-major cell array, per-color row and column clue tables
 * derived from those cells, and a set of difficulty flags naming the special cell kinds in use.
 * Serialize packs a grid into a bit stream, and DeserializeUnsafe rebuilds one by reading the same
 * fields in exactly the order they were written. Copy, InitRandom, InitRandomWithLevel and
 * DeserializeUnsafe each fill the cells first and then call PrepareGrid, which rebuilds the clues
 * from the cells and recomputes locked cells, so clue and lock state are only valid once the cells
 * are final. During play, the erase, restart and bomb methods change cells and then rebuild or
 * adjust lock state, and CheckCluesAfterErase collects one hint record per touched row or column.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class GridModel : lwBase
{
    /// <summary>
    /// Row-major cell storage, where index = y * width + x (see GetCellX/GetCellY). Every size
    /// property reads through it, so it must be set before any of them is used; the parameterless
    /// constructor leaves it null.
    /// </summary>
    private CellArrayModel m_cellArray;
    /// <summary>
    /// Per-color clue tables built from m_cellArray by CreateClues. They are rebuilt by PrepareGrid
    /// and ReCreateClues and released in Destroy.
    /// </summary>
    private ClueColorsArrayModel m_clues;
    /// <summary>
    /// Difficulty flags. DeserializeUnsafe sets them from the stored header and Copy copies them.
    /// Their NoGreyCells bit turns ComputeLockedCells into a no-op and is carried into Serialize's
    /// header, and their Hole bit makes GetCellCount skip hole cells.
    /// </summary>
    private DifficultyBrickFlag m_difficultyBrickFlag;

    #region Constructors
    public GridModel() { }
    /// <summary>
    /// Builds a new cell array and new clues from the original's state, so this grid does not share
    /// the original's cell or clue containers.
    /// </summary>
    public GridModel(GridModel original)
    {
        Copy(original);
    }
    #endregion

    #region Properties
    public uint nGridWidth { get { return m_cellArray.nWidth; } }
    public uint nGridHeight { get { return m_cellArray.nHeight; } }
    public int nColorCount { get { return m_clues.colorCount; } }
    public CellArrayModel cellArray { get { return m_cellArray; } }
    public ClueColorsArrayModel clues { get { return m_clues; } }
    /// <summary>
    /// A new Vec2i is built on every read, so a loop that tests vSize each iteration converts width
    /// and height each time.
    /// </summary>
    public Vec2i vSize { get { return new Vec2i((int)m_cellArray.nWidth, (int)m_cellArray.nHeight); } }
    public DifficultyBrickFlag brickFlag { get { return m_difficultyBrickFlag; } }
    #endregion

    #region Serialize
    /// <summary>
    /// Stream layout in order: 3-bit color count, 11-bit flag word, optional hole bitmap, 3 color
    /// bits per cell, optional pattern bitmap, then for Freeze, FreezeGenerator, Bomb, PoisonBomb,
    /// RemoveBomb and GameOverBomb a 6-bit count plus one record per cell, and finally the hidden
    /// clues. Width and height are not written; the reader must supply them. A 5x5 grid with no
    /// special cells and no hidden clues needs 3 + 11 + 25*3 = 89 bits.
    /// </summary>
    public static byte[] Serialize(GridModel gridModel)
    {
        int cellCount = (int)(gridModel.nGridWidth * gridModel.nGridHeight);
        CellArrayModel cellArray = gridModel.cellArray;
        ClueColorsArrayModel clueArray = gridModel.clues;
        HashSet<int> set = new HashSet<int>();
        // Buckets are indexed by the integer value of the cell's special state, so only states 0
        // to 7 are collected and serialized.
        const int specialStateCount = 8;
        List<CellModel>[] specialCellArray = new List<CellModel>[specialStateCount];
        for (int i = 0; i < cellCount; i++)
        {
            CellModel cell = cellArray.GetCellModel(i);
            if (cell.colorIndex != GameConstants.COLOR_EMPTY)
            {
                set.Add(cell.colorIndex);
            }

            // Bucket lists are allocated inside the per-cell loop, so the later Count reads rely
            // on the grid having at least one cell.
            for (int j = 0; j < specialStateCount; j++)
            {
                if (null == specialCellArray[j])
                {
                    specialCellArray[j] = new List<CellModel>();
                }
                if ((int)cell.specialState == j)
                {
                    specialCellArray[j].Add(cell);
                }
            }
        }

        List<GridModel.ClueId> hiddenCluesInformations = new List<GridModel.ClueId>();
        // Walks color indexes 0 to distinct-count minus one. For each color it records every
        // hidden clue's color, axis, sequence index and position, with all rows of a color listed
        // before its columns.
        for (int cc = 0; cc < set.Count; ++cc)
        {
            ClueColorModel clueColorModel = clueArray.GetClueColorModel(cc);
            for (int idx = 0; idx < clueColorModel.rowClue.nSize; ++idx)
            {
                ClueArrayModel cam = clueColorModel.rowClue.GetClueArray(idx);
                for (int clueIdx = 0; clueIdx < cam.nSize; ++clueIdx)
                {
                    ClueModel cm = cam.clueArray[clueIdx];
                    if (cm.isHidden)
                    {
                        GridModel.ClueId cluesId = new GridModel.ClueId();
                        cluesId.colorIndex = cc;
                        cluesId.isInRow = true;
                        cluesId.sequenceIndex = idx;
                        cluesId.clueIndexInSequence = clueIdx;
                        hiddenCluesInformations.Add(cluesId);
                    }
                }
            }
            for (int idx = 0; idx < clueColorModel.colClue.nSize; ++idx)
            {
                ClueArrayModel cam = clueColorModel.colClue.GetClueArray(idx);
                for (int clueIdx = 0; clueIdx < cam.nSize; ++clueIdx)
                {
                    ClueModel cm = cam.clueArray[clueIdx];
                    if (cm.isHidden)
                    {
                        GridModel.ClueId cluesId = new GridModel.ClueId();
                        cluesId.colorIndex = cc;
                        cluesId.isInRow = false;
                        cluesId.sequenceIndex = idx;
                        cluesId.clueIndexInSequence = clueIdx;
                        hiddenCluesInformations.Add(cluesId);
                    }
                }
            }
        }

        // Flag word: bit i is set for each non-empty bucket i (0 to 7), bit 9 when any clue is
        // hidden, and bit 10 when the grid's NoGreyCells flag is set. No other grid flags are
        // carried over.
        DifficultyBrickFlag gridBrickFlag = new DifficultyBrickFlag();
        for (int i = 0; i < specialStateCount; i++)
        {
            if (specialCellArray[i].Count > 0)
            {
                gridBrickFlag.SetFlag(i);
            }
        }
        if (hiddenCluesInformations.Count > 0)
        {
            gridBrickFlag.SetFlag(9);
        }
        if (gridModel.m_difficultyBrickFlag.HasFlagNoGreyCells())
        {
            gridBrickFlag.SetFlag(10);
        }
        #region Write Header : ColorCount & DifficultyBrickFlag
        BitField bf = new BitField();
        // Three bits hold color counts 0 to 7. The 11-bit field covers flag bits 0 to 10 set
        // above.
        bf.WriteBitsRange(set.Count, 3);
        bf.WriteBitsRange((int)gridBrickFlag, 11);
        #endregion

        // Write hole flag per cell
        if (specialCellArray[(int)GameEnums.CellSpecialState.Hole].Count > 0)
        {
            // Written only when some hole exists, with one bit per cell in index order. The reader
            // reads it only when the Hole flag is set, so this check and the flag bit must stay in
            // step.
            for (int i = 0; i < cellCount; i++)
            {
                CellModel cell = cellArray.GetCellModel(i);
                bf.WriteBitsRange(cell.specialState == GameEnums.CellSpecialState.Hole ? 1 : 0, 1);
            }
        }

        // Write cell colors
        for (int i = 0; i < cellCount; i++)
        {
            CellModel cell = cellArray.GetCellModel(i);
            // Three bits per cell, so only color indexes 0 to 7 fit. This block must stay between
            // the hole and pattern bitmaps to match the reader.
            bf.WriteBitsRange(cell.colorIndex, 3);
        }

        // Write special cells
        if (specialCellArray[(int)GameEnums.CellSpecialState.Pattern].Count > 0)
        {
            for (int i = 0; i < cellCount; i++)
            {
                CellModel cell = cellArray.GetCellModel(i);
                // One bit per cell marking pattern cells, read back after the colors.
                bf.WriteBitsRange(cell.specialState == GameEnums.CellSpecialState.Pattern ? 1 : 0, 1);
            }
        }

        if (specialCellArray[(int)GameEnums.CellSpecialState.Freeze].Count > 0)
        {
            // Each special section starts with a 6-bit count followed by a 6-bit nId per cell, so
            // counts and ids from 0 to 63 fit. The reader uses the id directly as a cell index.
            bf.WriteBitsRange(specialCellArray[(int)GameEnums.CellSpecialState.Freeze].Count, 6);
            for (int i = 0; i < specialCellArray[(int)GameEnums.CellSpecialState.Freeze].Count; i++)
            {
                bf.WriteBitsRange(specialCellArray[(int)GameEnums.CellSpecialState.Freeze][i].nId, 6);
                FreezeData freezeData = specialCellArray[(int)GameEnums.CellSpecialState.Freeze][i].specialData as FreezeData;
                // Health is stored minus one in 2 bits, so health 1 to 4 becomes 0 to 3. For
                // example, health 3 is written as 2 and read back as 2 + 1 = 3.
                bf.WriteBitsRange(freezeData.health - 1, 2);
            }
        }

        if (specialCellArray[(int)GameEnums.CellSpecialState.FreezeGenerator].Count > 0)
        {
            bf.WriteBitsRange(specialCellArray[(int)GameEnums.CellSpecialState.FreezeGenerator].Count, 6);
            for (int i = 0; i < specialCellArray[(int)GameEnums.CellSpecialState.FreezeGenerator].Count; i++)
            {
                bf.WriteBitsRange(specialCellArray[(int)GameEnums.CellSpecialState.FreezeGenerator][i].nId, 6);
                FreezeGeneratorData freezeGeneratorData = specialCellArray[(int)GameEnums.CellSpecialState.FreezeGenerator][i].specialData as FreezeGeneratorData;
                // The generator's own health and the health of the ice it generates are each
                // stored minus one in 2 bits.
                bf.WriteBitsRange(freezeGeneratorData.health - 1, 2);
                bf.WriteBitsRange(freezeGeneratorData.generatedIceHealth - 1, 2);
            }
        }

        if (specialCellArray[(int)GameEnums.CellSpecialState.Bomb].Count > 0)
        {
            bf.WriteBitsRange(specialCellArray[(int)GameEnums.CellSpecialState.Bomb].Count, 6);
            for (int i = 0; i < specialCellArray[(int)GameEnums.CellSpecialState.Bomb].Count; i++)
            {
                bf.WriteBitsRange(specialCellArray[(int)GameEnums.CellSpecialState.Bomb][i].nId, 6);
                ChainedBombData bombData = specialCellArray[(int)GameEnums.CellSpecialState.Bomb][i].specialData as ChainedBombData;
                // The countdown is stored minus one in 6 bits, covering 1 to 64. The link set is
                // written as its 4-bit enum value.
                bf.WriteBitsRange(bombData.countdown - 1, 6);
                bf.WriteBitsRange((int)bombData.links, 4);
            }
        }

        if (specialCellArray[(int)GameEnums.CellSpecialState.PoisonBomb].Count > 0)
        {
            bf.WriteBitsRange(specialCellArray[(int)GameEnums.CellSpecialState.PoisonBomb].Count, 6);
            for (int i = 0; i < specialCellArray[(int)GameEnums.CellSpecialState.PoisonBomb].Count; i++)
            {
                bf.WriteBitsRange(specialCellArray[(int)GameEnums.CellSpecialState.PoisonBomb][i].nId, 6);
                PoisonBombData bombData = specialCellArray[(int)GameEnums.CellSpecialState.PoisonBomb][i].specialData as PoisonBombData;
                // Same countdown encoding as chained bombs, but with no link bits, so the record
                // is 12 bits.
                bf.WriteBitsRange(bombData.countdown - 1, 6);
            }
        }

        if (specialCellArray[(int)GameEnums.CellSpecialState.RemoveBomb].Count > 0)
        {
            bf.WriteBitsRange(specialCellArray[(int)GameEnums.CellSpecialState.RemoveBomb].Count, 6);
            for (int i = 0; i < specialCellArray[(int)GameEnums.CellSpecialState.RemoveBomb].Count; i++)
            {
                bf.WriteBitsRange(specialCellArray[(int)GameEnums.CellSpecialState.RemoveBomb][i].nId, 6);
                RemoveBombData bombData = specialCellArray[(int)GameEnums.CellSpecialState.RemoveBomb][i].specialData as RemoveBombData;
                bf.WriteBitsRange(bombData.countdown - 1, 6);
            }
        }

        if (specialCellArray[(int)GameEnums.CellSpecialState.GameOverBomb].Count > 0)
        {
            bf.WriteBitsRange(specialCellArray[(int)GameEnums.CellSpecialState.GameOverBomb].Count, 6);
            for (int i = 0; i < specialCellArray[(int)GameEnums.CellSpecialState.GameOverBomb].Count; i++)
            {
                bf.WriteBitsRange(specialCellArray[(int)GameEnums.CellSpecialState.GameOverBomb][i].nId, 6);
                GameOverBombData bombData = specialCellArray[(int)GameEnums.CellSpecialState.GameOverBomb][i].specialData as GameOverBombData;
                bf.WriteBitsRange(bombData.countdown - 1, 6);
            }
        }

        // Write hidden clues informations
        if (hiddenCluesInformations.Count > 0)
        {
            // A 6-bit count, then 10 bits per record: 3 bits of color, 1 axis bit (1 = row), 3
            // bits of sequence index and 3 bits of position, so sequences and positions from 0 to
            // 7 fit.
            bf.WriteBitsRange(hiddenCluesInformations.Count, 6);
            for (int i = 0; i < hiddenCluesInformations.Count; ++i)
            {
                bf.WriteBitsRange(hiddenCluesInformations[i].colorIndex, 3);
                bf.WriteBitsRange((hiddenCluesInformations[i].isInRow) ? 1 : 0, 1);
                bf.WriteBitsRange(hiddenCluesInformations[i].sequenceIndex, 3);
                bf.WriteBitsRange(hiddenCluesInformations[i].clueIndexInSequence, 3);
            }
        }

        return bf.ToArray();
    }
    #endregion
    
    /// <summary>
    /// Fetches one grid's bytes and decodes them with the collection's shared width and height,
    /// because the stream itself carries no dimensions.
    /// </summary>
    public static GridModel DeserializeFromStorage(GridCollection gridCollection, int gridIndex)
    {
        byte[] serializedGrid = gridCollection.GetGridBytes(gridIndex);
        return DeserializeUnsafe(gridCollection.gridsWidth, gridCollection.gridsHeight, serializedGrid);
    }

    /// <summary>
    /// Mirrors Serialize section by section. width * height sets how many bits the hole, color and
    /// pattern sections consume, so a wrong width or height shifts every later field.
    /// </summary>
    public static GridModel DeserializeUnsafe(int width, int height, byte[] serializedGrid)
    {
        BitField bf = new BitField(serializedGrid);

        // The header reader takes bf by ref, so the read position continues from where the header
        // ends.
        GridCollection.GridHeader header = GridCollection.ReadGridHeaderUnsafe(ref bf);

        GridModel grid = new GridModel();
        grid.InitCellArray((uint)width, (uint)height);
        int cellCount = width * height;
        // The grid keeps the stored flags, so a NoGreyCells bit read here later makes
        // ComputeLockedCells return early.
        grid.m_difficultyBrickFlag = header.m_xBrickFlag;

        // Hole states are applied before colors because the hole bitmap comes first in the stream.
        if (header.m_xBrickFlag.HasFlag(GameEnums.CellSpecialState.Hole))
        {
            for (int i = 0; i < cellCount; i++)
            {
                CellModel cell = grid.m_cellArray.GetCellModel(i);
                int nIsHole = bf.ReadNext(1);
                if (nIsHole > 0)
                {
                    cell.InitSpecialState(GameEnums.CellSpecialState.Hole, null);
                }
            }
        }

        int colorFlag = 0;
        // Colors are written between BeginEditColors and EndEditColors, as in the other
        // cell-filling paths.
        grid.m_cellArray.BeginEditColors();
        for (int i = 0; i < cellCount; i++)
        {
            CellModel cell = grid.m_cellArray.GetCellModel(i);
            byte cellColor = (byte)bf.ReadNext(3);
            cell.colorIndex = cellColor;
            colorFlag |= (1 << (cellColor & 0x1f));
        }
        grid.m_cellArray.EndEditColors();

        if (header.m_xBrickFlag.HasFlag(GameEnums.CellSpecialState.Pattern))
        {
            for (int i = 0; i < cellCount; i++)
            {
                CellModel cell = grid.m_cellArray.GetCellModel(i);
                int nIsPattern = bf.ReadNext(1);
                if (nIsPattern > 0)
                {
                    cell.InitSpecialState(GameEnums.CellSpecialState.Pattern, null);
                }
            }
        }

        if (header.m_xBrickFlag.HasFlag(GameEnums.CellSpecialState.Freeze))
        {
            int freezeCount = bf.ReadNext(6);
            for (int i = 0; i < freezeCount; i++)
            {
                int index = bf.ReadNext(6);
                // Adding one reverses Serialize's health-minus-one encoding.
                int health = bf.ReadNext(2) + 1;
                // The stored id is used directly as the row-major cell index.
                CellModel cellModel = grid.m_cellArray.GetCellModel(index);
                cellModel.InitSpecialState(GameEnums.CellSpecialState.Freeze, new FreezeData(health));
            }
        }

        if (header.m_xBrickFlag.HasFlag(GameEnums.CellSpecialState.FreezeGenerator))
        {
            int freezeGeneratorCount = bf.ReadNext(6);
            for (int i = 0; i < freezeGeneratorCount; i++)
            {
                int index = bf.ReadNext(6);
                int health = bf.ReadNext(2) + 1;
                int generatedIceHealth = bf.ReadNext(2) + 1;
                CellModel cellModel = grid.m_cellArray.GetCellModel(index);
                cellModel.InitSpecialState(GameEnums.CellSpecialState.FreezeGenerator, new FreezeGeneratorData(health, generatedIceHealth));
            }
        }

        if (header.m_xBrickFlag.HasFlag(GameEnums.CellSpecialState.Bomb))
        {
            int chainedBombCount = bf.ReadNext(6);
            for (int i = 0; i < chainedBombCount; ++i)
            {
                int index = bf.ReadNext(6);
                // A stored 0 to 63 becomes a countdown of 1 to 64.
                int countdown = bf.ReadNext(6) + 1;
                ChainedBombData.BombLink links = (ChainedBombData.BombLink)bf.ReadNext(4);

                CellModel cellModel = grid.m_cellArray.GetCellModel(index);
                cellModel.InitSpecialState(GameEnums.CellSpecialState.Bomb, new ChainedBombData(countdown, links));
            }
        }

        if (header.m_xBrickFlag.HasFlag(GameEnums.CellSpecialState.PoisonBomb))
        {
            int poisonBombCount = bf.ReadNext(6);
            for (int i = 0; i < poisonBombCount; ++i)
            {
                int index = bf.ReadNext(6);
                int countdown = bf.ReadNext(6) + 1;
                CellModel cellModel = grid.m_cellArray.GetCellModel(index);
                cellModel.InitSpecialState(GameEnums.CellSpecialState.PoisonBomb, new PoisonBombData(countdown));
            }
        }

        if (header.m_xBrickFlag.HasFlag(GameEnums.CellSpecialState.RemoveBomb))
        {
            int removeBombCount = bf.ReadNext(6);
            for (int i = 0; i < removeBombCount; ++i)
            {
                int index = bf.ReadNext(6);
                int countdown = bf.ReadNext(6) + 1;
                CellModel cellModel = grid.m_cellArray.GetCellModel(index);
                cellModel.InitSpecialState(GameEnums.CellSpecialState.RemoveBomb, new RemoveBombData(countdown));
            }
        }

        if (header.m_xBrickFlag.HasFlag(GameEnums.CellSpecialState.GameOverBomb))
        {
            int gameOverBombCount = bf.ReadNext(6);
            for (int i = 0; i < gameOverBombCount; ++i)
            {
                int index = bf.ReadNext(6);
                int countdown = bf.ReadNext(6) + 1;
                CellModel cellModel = grid.m_cellArray.GetCellModel(index);
                cellModel.InitSpecialState(GameEnums.CellSpecialState.GameOverBomb, new GameOverBombData(countdown));
            }
        }

        // PrepareGrid creates the clue objects from the decoded colors and computes locks. The
        // hidden-clue records below can only be applied after this call, because a new grid has no
        // clues until CreateClues runs.
        grid.PrepareGrid(null);
    
        // Read hidden Clues informations
        if (header.m_xBrickFlag.HasFlagHiddenClues())
        {
            int hiddenCluesCount = bf.ReadNext(6);
            for (int i = 0; i < hiddenCluesCount; i++)
            {
                int cluesColorIndex = bf.ReadNext(3);
                bool cluesInRow = (0 != bf.ReadNext(1));
                int cluesInSequenceIndex = bf.ReadNext(3);
                int cluesInClueArrayIndex = bf.ReadNext(3);
                ClueColorModel ccm = grid.clues.GetClueColorModel(cluesColorIndex);
                // Axis bit 1 selects the row table and 0 selects the column table, matching
                // Serialize.
                ClueTableModel ctm = cluesInRow ? ccm.rowClue : ccm.colClue;
                ClueArrayModel cam = ctm.GetClueArray(cluesInSequenceIndex);
                ClueModel ch = cam.clueArray[cluesInClueArrayIndex];
                ch.isHidden = true;
            }
        }

        return grid;
    }

    /// <summary>
    /// Picks the row (when bIsCurrentTacticInRow is true) or the column through nRefCell, writes
    /// that line's index to nSeqId, and passes the cell's position along the line. For example, in
    /// a grid 5 wide, cell 7 in row mode gives nSeqId = 1 and position 2; in column mode it gives
    /// nSeqId = 2 and position 1.
    /// </summary>
    public static int GetCellCorrespondingHint(GridModel model, int nRefCell, bool bIsCurrentTacticInRow, byte nColor, ref int nSeqId)
    {
        CellModel[] cellModelArray = null;
        int nInSeqId = 0;

        if (bIsCurrentTacticInRow)
        {
            nSeqId = model.GetCellY(nRefCell);
            cellModelArray = model.cellArray.GetRowCellArray(nSeqId);
            nInSeqId = model.GetCellX(nRefCell);
        }
        else
        {
            nSeqId = model.GetCellX(nRefCell);
            cellModelArray = model.cellArray.GetColCellArray(nSeqId);
            nInSeqId = model.GetCellY(nRefCell);
        }

        return GetHintForCell(cellModelArray, nInSeqId, nColor);
    }

    /// <summary>
    /// Scans the line once, counting runs of nColor that have ended before the position is reached.
    /// When the position is reached, the count gives the index of the run the cell belongs to, or
    /// of the last run before it.
    /// </summary>
    private static int GetHintForCell(CellModel[] cells, int nInSeqId, byte nColor)
    {
        int nNbWord = 0;
        bool bWordDone = false;

        for (int i = 0; i < cells.Length; ++i)
        {
            if (cells[i].colorIndex == nColor)
            {
                if (bWordDone == false)
                    bWordDone = true;
            }
            else if (bWordDone == true)
            {
                bWordDone = false;
                ++nNbWord;
            }

            // Found our cell?
            if (i == nInSeqId)
            {
                // still colored, so it's the next clue
                if (bWordDone == true)
                    ++nNbWord;
                // Trace with colors A A B A A, nColor A, position 3: the run ends at i=2 (count
                // 1), i=3 is A so the count becomes 2, and the result is 1, the second run. With
                // position 2 (a B cell) the result is 0, the run just before it; a cell before any
                // run gives -1.
                return nNbWord - 1;
            }
        }

        // Reached only when nInSeqId is outside 0 to cells.Length - 1.
        return -1;
    }

    /// <summary>
    /// Renders one pixel per cell with GenerateGridPng and hands the texture to the save helper
    /// with the given folder and file name.
    /// </summary>
    public static void SaveGridPng(GridModel grid, Palette palette, string sPath, string sFileName)  
    {
        Texture2D texture = grid.GenerateGridPng(palette);
        SelreniaTools.SaveTexToPng(texture, sPath, sFileName, true);
    }

    #region lwBase
    /// <summary>
    /// Runs the base teardown, then destroys and nulls clues and cells. Afterwards, the size
    /// properties throw NullReferenceException because they read m_cellArray.
    /// </summary>
    public override void Destroy()
    {
        base.Destroy();

        if (null != m_clues) { m_clues.Destroy(); m_clues = null; }
        if (null != m_cellArray) { m_cellArray.Destroy(); m_cellArray = null; }
    }
    #endregion

    #region Gameplay
    /// <summary>
    /// With the Hole flag set, counts only non-hole cells, so a 5x5 grid with 3 holes gives 22.
    /// Without the flag it returns the full array size, even if individual cells are holes.
    /// </summary>
    public int GetCellCount()
    {
        if(m_difficultyBrickFlag.HasFlag(GameEnums.CellSpecialState.Hole))
        {
            int result = 0;
            for(int i = 0; i < m_cellArray.nArraySize; ++i)
            {
                CellModel cell = m_cellArray.GetCellModel(i);
                if(cell.specialState != GameEnums.CellSpecialState.Hole)
                {
                    ++result;
                }
            }
            return result;
        }

        return m_cellArray.nArraySize;
    }

    /// <summary>
    /// Clears both the grid's Pattern flag and the cells' pattern state, so the two stay
    /// consistent.
    /// </summary>
    public void RemovePatternOnCells()
    {
        m_difficultyBrickFlag.ClearFlag((int)GameEnums.CellSpecialState.Pattern);
        m_cellArray.RemovePatternOnCells();
    }

    /// <summary>
    /// Replaces the flags and cell array with copies from model, then rebuilds clues from the
    /// copied cells. Any previous cell array is overwritten without being destroyed here.
    /// </summary>
    public void Copy(GridModel model)
    {
        m_difficultyBrickFlag = model.m_difficultyBrickFlag;
        m_cellArray = new CellArrayModel(model.nGridWidth, model.nGridHeight);
        m_cellArray.Copy(model.cellArray);
        // Passing model makes PrepareGrid copy the source's clue state onto the freshly built
        // clues before locks are computed.
        PrepareGrid(model);
    }

    /// <summary>
    /// Random.Range with int bounds excludes the maximum, so colors fall in 0 to colorCount - 1. A
    /// color that is never drawn is left out of the clues, because CalculateColorCount counts only
    /// colors present.
    /// </summary>
    public void InitRandom(uint nWidth, uint nHeight, int colorCount = 2)
    {
        InitCellArray(nWidth, nHeight);
            
        m_cellArray.BeginEditColors();
        for (uint y = 0; y < nHeight; ++y)
        {
            for (uint x = 0; x < nWidth; ++x)
            {
                CellModel cellModel = m_cellArray.GetCellModel((int)x, (int)y);
                cellModel.colorIndex = (byte)UnityEngine.Random.Range(0, colorCount);
            }
        }
        m_cellArray.EndEditColors();
        PrepareGrid();
    }

    /// <summary>
    /// From level 200 upward, cells are colored uniformly at random. Below that, the grid is
    /// covered with straight strips of cycling colors until no unfilled cell remains, using longer
    /// strips at lower levels.
    /// </summary>
    public void InitRandomWithLevel(uint nWidth, uint nHeight, uint nLevel, int nColorCount = 3)
    {
        bool bIsHardLevel = nLevel >= 200;
        int nMaxTheoriticalLevels = 200;

        InitCellArray(nWidth, nHeight);
        nLevel = (uint)Mathf.Min(nLevel, nMaxTheoriticalLevels);
        // Strip length: for width 10 at level 100, 11 - 0.5 * 9 = 6.5, which floors to 6. At level
        // 0 it is 11, clamped to 10; at level 200 it is 2.
        int radius = Mathf.FloorToInt(Mathf.Clamp((nWidth + 1) - (((float)nLevel / nMaxTheoriticalLevels)) * (nWidth - 1), 2, nWidth));

        float maxBlobSize = nWidth * 0.75f;
        // Strips per pass: for width 10, maxBlobSize is 7.5, and at level 0 the value is 8.5 /
        // (200 / 7.5) ≈ 0.32, clamped up to 1. Larger levels make the numerator negative, which
        // also clamps to 1.
        int blobNumber = Mathf.FloorToInt(Mathf.Clamp((maxBlobSize - nLevel + 1) / (nMaxTheoriticalLevels / maxBlobSize), 1, (int)maxBlobSize));
        CellModel[] cells = m_cellArray.GetCellArray();
        int cellCount = cells.Length;
        // 0xFF marks a cell as not yet painted. The fill loop paints only such cells and stops
        // when none remain.
        for (int i = 0; i < cellCount; i++) cells[i].colorIndex = 0xFF;

        lwRndArray rnd = new lwRndArray(nWidth * nHeight);

        m_cellArray.BeginEditColors();
        byte colorFlag = 0;

        bool bGridFilled = false;
        if (bIsHardLevel)
        {
            for (uint y = 0; y < nHeight; ++y)
            {
                for (uint x = 0; x < nWidth; ++x)
                {
                    CellModel cellModel = m_cellArray.GetCellModel((int)x, (int)y);
                    int color = UnityEngine.Random.Range(0, nColorCount);
                    cellModel.colorIndex = (byte)color;
                }
            }
        }
        else
        {
            do
            {
                int currentBlobSize = radius;
                // Advances the color once per pass, starting from 0, so the first pass uses color
                // 1. With 3 colors the sequence is 1, 2, 0, 1 and so on.
                colorFlag = (byte)((colorFlag + 1) % nColorCount);

                for (int i = 0; i < blobNumber; i++)
                {
                    int cellIndex = (int)rnd.ChooseValue();
                    int cx = cellIndex % (int)nWidth;
                    int cy = cellIndex / (int)nWidth;
                    // A result of 1 paints a horizontal strip from the chosen cell; any other
                    // result paints a vertical one.
                    if (lwRnd.Max(1) == 1)
                    {
                        for (int j = 0; j < currentBlobSize; j++)
                        {
                            // Wraps within the row. With cx = 8, width 10 and length 4, it paints
                            // columns 8, 9, 0 and 1 of row cy.
                            int cPos = (int)((cx + j) % nWidth + cy * nWidth);
                            if (cells[cPos].colorIndex == 0xFF)
                            {
                                cells[cPos].colorIndex = colorFlag;
                            }
                        }
                    }
                    else
                    {
                        for (int k = 0; k < currentBlobSize; k++)
                        {
                            // Wraps within the column: rows (cy + k) mod height at column cx.
                            int cPos = (int)(cx + (cy + k) % nHeight * nWidth);
                            if (cells[cPos].colorIndex == 0xFF)
                            {
                                cells[cPos].colorIndex = colorFlag;
                            }
                        }
                    }

                    // After every strip, the whole array is scanned for unpainted cells. Passes
                    // repeat until this scan finds none.
                    bGridFilled = true;
                    for (int j = 0; j < cellCount; j++)
                    {
                        if (cells[j].colorIndex == 0xFF)
                        {
                            bGridFilled = false;
                            break;
                        }
                    }
                    if (bGridFilled)
                    {
                        break;
                    }
                }
            } while (!bGridFilled);
        }
        m_cellArray.EndEditColors();
        PrepareGrid();
    }


    /// <summary>
    /// Retourne true si les 2 cellules sont voisines.
    /// </summary>
    /// <param name="cellId1"></param>
    /// <param name="cellId2"></param>
    /// <returns></returns>
    public bool AreNeighbors(int cellId1, int cellId2)
    {
        // Compares row and column differences of at most one, so diagonal cells count as neighbors
        // and a cell compared with itself returns true.
        int y1 = this.cellArray.GetCellY(cellId1);
        int y2 = this.cellArray.GetCellY(cellId2);
        if (y1 >= y2 - 1 && y1 <= y2 + 1)
        {
            int x1 = this.cellArray.GetCellX(cellId1);
            int x2 = this.cellArray.GetCellX(cellId2);
            return (x1 >= x2 - 1 && x1 <= x2 + 1);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Collects all candidate cells from the cell array, then drops random entries until at most
    /// nCount remain. If there are fewer candidates than nCount, they are all returned; nCount 0
    /// empties the list. Survivors keep their original order.
    /// </summary>
    public List<int> GetBonusRandomFreeCellId(int nCount, byte nColorIndex, PointsCellManager pointsCellMgr, PowerCellManager powerCellMgr, CellModel.FreeFlags flags = CellModel.FreeFlags.None)
    {
        List<int> ret;

        // find all free cells
        ret = cellArray.GetBonusAvailableCells(nColorIndex, pointsCellMgr, powerCellMgr, flags);

        // if necessary, randomly remove cells
        if(ret.Count > nCount)
        {
			while (ret.Count > nCount) 
			{
				// The int overload excludes the upper bound, so the index is always a valid
				// position in the list.
				int nRemovedRandId = UnityEngine.Random.Range (0, ret.Count);
				ret.RemoveAt (nRemovedRandId);
			}
		}

        return ret;
    }

    /// <summary>
    /// Unity textures count rows from the bottom, so grid row y goes to pixel row height - y - 1
    /// and grid row 0 appears at the top of the image. Point filtering keeps cells as hard squares
    /// when scaled, and Apply uploads the pixels.
    /// </summary>
    public Texture2D GenerateGridPng(Palette palette)
    {
        int width = (int)nGridWidth;
        int height = (int)nGridHeight;

        Texture2D png = new Texture2D(width, height, TextureFormat.ARGB32, false);
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                int colorIndex = cellArray.GetCellModel(y * width + x).colorIndex;
                png.SetPixel(x, height - y - 1, palette.GetColor(colorIndex));
            }
        }
        png.filterMode = FilterMode.Point;
        png.Apply();
        return png;
    }
    #endregion

    #region CellsInfos
    /// <summary>
    /// Resets the cell array, then recomputes locks from the clues, because Restart on the cell
    /// array alone does not recompute them here.
    /// </summary>
    public void Restart()
    {
        m_cellArray.Restart();
        ComputeLockedCells();
    }

    /// <summary>
    /// Returns the models in the order of the ids given; a repeated id gives the same model twice.
    /// </summary>
    public List<CellModel> GetCellModelFromIdList(List<int> list)
    {
        List<CellModel> cellModelList = new List<CellModel>();
        for (int i = 0; i < list.Count; ++i)
        {
            cellModelList.Add(m_cellArray.GetCellModel(list[i]));
        }
        return cellModelList;
    }

    /// <summary>
    /// Row-major decoding with -1 passed through unchanged. For example, index 12 in a grid 5 wide
    /// gives x = 2 (and y = 2 in GetCellY).
    /// </summary>
    public int GetCellX(int nIndex)
    {
        if (nIndex == -1) { return -1; }
        return (int)(nIndex % nGridWidth);
    }

    public int GetCellY(int nIndex)
    {
        if (nIndex == -1) { return -1; }
        return (int)(nIndex / nGridWidth);
    }

    /// <summary>
    /// Steps through colors in direction nIncr, skipping finished colors and 255. It returns the
    /// first usable color, or nCurrentColor after wrapping back to it or after nColorCount
    /// attempts.
    /// </summary>
    public byte GetNextColor(byte nCurrentColor, int nIncr)
    {
        byte newColor = nCurrentColor;
        int nTryCount = -1;

        do
        {
            nTryCount++;
            if (nTryCount >= nColorCount)
            {
                newColor = nCurrentColor;
                break;
            }
            newColor = GetOrderedNextColor(newColor, nIncr);
        } while ((m_cellArray.IsColorFinished(newColor, false) || newColor == 255) && newColor != nCurrentColor);
        return newColor;

    }
    
    /// <summary>
    /// Uses the default argument, so pattern cells count as finished whatever GameParams says.
    /// </summary>
    public bool IsFinished()
    {
        return (GetColorCountLeft() == 0);
    }

    public bool IsInLastColor()
    {
        // Pattern handling follows GameParams alone here. The result is true only when exactly one
        // color is unfinished in a grid with more than one color.
        return (GetColorCountLeft(false) == 1) && nColorCount > 1;
    }

    public int GetColorCountLeft(bool bForceToConsiderPatternCellAsFinish = true)
    {
        int n = 0;
        for (int i = 0; i < nColorCount; ++i)
        {
            // A color's pattern cells count as finished when either the global setting or the
            // argument is true.
            if (!m_cellArray.IsColorFinished((byte)i, GameParams.CONSIDER_PATTERNCELL_AS_FINISHED || bForceToConsiderPatternCellAsFinish))
            {
                ++n;
            }
        }
        return n;
    }

    public void EraseCells(List<int> eraseList, bool bComputeLock = true)
    {
        // Erases through the cell array. When bComputeLock is true, all lock flags are cleared
        // before recomputing, so the new locks reflect only the cells left after the erase.
        m_cellArray.EraseCells(eraseList);

        if (bComputeLock)
        {
            ResetAllLockedCell();
            ComputeLockedCells();
        }
    }

    public byte[] GetHint(bool bRow, int nId, byte nColor)
    {
        // nColor selects the color, bRow the axis and nId the sequence. Returns the clue values as
        // bytes, while GetHintInfos returns the clue models.
        ClueTableModel ctm = (bRow) ? clues.GetClueColorModel(nColor).rowClue : clues.GetClueColorModel(nColor).colClue;
        return ctm.GetClueArray(nId).GetClueByteArray();
    }

    public ClueModel[] GetHintInfos(bool bRow, int nId, byte nColor)
    {
        ClueTableModel ctm = (bRow) ? clues.GetClueColorModel(nColor).rowClue : clues.GetClueColorModel(nColor).colClue;
        return ctm.GetClueArray(nId).GetClueArray();
    }

    public int GetColorCount(byte nColor)
    {
        return m_cellArray.GetColorCount(nColor);
    }

    /// <summary>
    /// Checks the 8 cells around nCellId. Only drawn cells are erased and reported; positions that
    /// return no cell are skipped. Locks are not recomputed here.
    /// </summary>
    public List<int> RemoveNeighbourg(int nCellId)
    {
        List<int> eraseCells = new List<int>();
        int nCellX = GetCellX(nCellId);
        int nCellY = GetCellY(nCellId);
        for (int i = nCellX - 1; i <= nCellX + 1; ++i)
        {
            for (int j = nCellY - 1; j <= nCellY + 1; ++j)
            {
                if (i != nCellX || j != nCellY)
                {
                    CellModel cell = cellArray.GetCellDataAtPos(i, j);
                    if (null != cell && cell.isDrawn)
                    {
                        cell.Erase();
                        eraseCells.Add(cellArray.GetCellIndex(i, j));
                    }
                }
            }
        }
        return eraseCells;
    }

    /// <summary>
    /// For each erased cell, adds one hint record for its row and one for its column, keyed by
    /// color, axis and line, and unlocks that line's cells for the color the first time it is seen.
    /// It then relocks every color.
    /// </summary>
    public List<GridController.EndHintData> CheckCluesAfterErase(List<int> nEraseCells, byte nCurrentColor)
    {
        List<GridController.EndHintData> endHintDataList = new List<GridController.EndHintData>();

        for (int i = 0; i < nEraseCells.Count; ++i)
        {
            CellModel cell = cellArray.GetCellModel(nEraseCells[i]);
            byte nColor = cell.colorIndex;
            int nDestrX = GetCellX(nEraseCells[i]);
            int nDestYX = GetCellY(nEraseCells[i]);

            // The row index is y and the column index is x. The reset runs only when a record was
            // newly added, so each line is unlocked at most once per call.
            if (CheckCluesAfterEraseInSequence(ref endHintDataList, nCurrentColor, nColor, true, nDestYX))
            {
                ResetLockedCell(true, nColor, nDestYX);
            }

            if (CheckCluesAfterEraseInSequence(ref endHintDataList, nCurrentColor, nColor, false, nDestrX))
            {
                ResetLockedCell(false, nColor, nDestrX);
            }
        }

        // LockGridColor takes its list by ref; null is passed because the list is not read
        // afterwards.
        List<int> unusedFiller = null;

        for (int i = 0; i < nColorCount; ++i)
        {
            // Unlike ComputeLockedCells, this relock does not check the NoGreyCells flag.
            cellArray.LockGridColor((byte)i, ref unusedFiller, true);
        }

        return endHintDataList;
    }
    #endregion
    
    #region Private
    /// <summary>
    /// Prepare the grid to be played
    /// </summary>
    public void PrepareGrid(GridModel copyGridModel = null)
    {
        // The clues must exist before CopyClues and ComputeLockedCells, since both walk m_clues by
        // color. Copying after creation lets copied clue state replace the freshly derived state.
        CreateClues();
        if(copyGridModel != null)
        {
            CopyClues(copyGridModel.clues);
        }

        ComputeLockedCells();
    }
    
    public int[] ComputeRelevantWeight()
    {
        int[] wieghts;
        // Returns the weights only when the cell array reports success; otherwise it returns null.
        bool relevance = m_cellArray.ComputeRelevantWeight(out wieghts);
        if(relevance != true)
        {
            return null;// this grid is badly formed, for example it has no colours
        }
        return wieghts;
    }

    public void ReCreateClues()
    {
        // Rebuilds clues from the current cells without recomputing locks, so callers needing lock
        // state must run ComputeLockedCells afterwards.
        m_clues.Destroy();
        CreateClues();
    }

    public void RemoveLockedCells()
    {
        m_cellArray.RemoveLock();
    }

    public void ComputeLockedCells()
    {
        // Grids flagged NoGreyCells keep whatever lock state they already have.
        if (m_difficultyBrickFlag.HasFlagNoGreyCells())
        {
            return;
        }

        List<int> innerStillLockedCellList = new List<int>();

        for (int i = 0; i < m_clues.colorCount; ++i)
        {
            // One list is reused for every color and cleared before each LockGridColor call.
            innerStillLockedCellList.Clear();
            cellArray.LockGridColor((byte)i, ref innerStillLockedCellList, true);
        }
    }
    #endregion

    #region Bomb
    /// <summary>
    /// Counts only cells for which HasGameOverBomb is true, in one pass over the array.
    /// </summary>
    public int GetRemainingBombCount()
    {
        int remainingBombCount = 0;

        for (int i = 0, size = m_cellArray.nArraySize; i < size; ++i)
        {
            CellModel cell = cellArray.GetCellModel(i);
            if (cell.HasGameOverBomb())
            {
                remainingBombCount++;
            }
        }

        return remainingBombCount;
    }

    /// <summary>
    /// Passes the same turn count to every cell. Each cell appends its own changes to the shared
    /// list, which comes back in cell index order.
    /// </summary>
    public List<CellArrayModel.CellModifiedSpecialState> AddMoreBombTurns(int nBombTurnCount)
    {
        List<CellArrayModel.CellModifiedSpecialState> modifiedList = new List<CellArrayModel.CellModifiedSpecialState>();

        for (int i = 0, size = m_cellArray.nArraySize; i < size; ++i)
        {
            CellModel cell = cellArray.GetCellModel(i);
            cell.AddBombTurns(nBombTurnCount, ref modifiedList);
        }
        
        return modifiedList;
    }
    #endregion
    
    #region Rotation
    /// <summary>
    /// Brackets the rotation with BeginEditCells and EndEditCells on every row clue array of every
    /// color. The cells are rotated first and the clue models second, and End runs only after both
    /// are done.
    /// </summary>
    public void RotateAndFlip(int rotationAngle, bool flipHorizontal = false, bool flipVertical = false)
    {
        // stop listening columns updates
        for(int colorIndex = 0; colorIndex < this.clues.colorCount; colorIndex++)
        {
            ClueColorModel currentColorModel = this.clues.GetClueColorModel(colorIndex);
            for (int idx = 0; idx < currentColorModel.rowClue.nSize; ++idx)
            {
                ClueArrayModel cam = currentColorModel.rowClue.GetClueArray(idx);
                cam.BeginEditCells();
            }
        }
        
        // rotate cellArray
        cellArray.RotateAndFlip(rotationAngle, flipHorizontal, flipVertical);
        
        // rotate clues
        for(int colorIndex = 0; colorIndex < this.clues.colorCount; colorIndex++)
        {
            ClueColorModel currentColorModel = this.clues.GetClueColorModel(colorIndex);
            currentColorModel.RotateAndFlip(rotationAngle, flipHorizontal, flipVertical);
        }

        // resume listening columns updates because clues have been updated
        for(int colorIndex = 0; colorIndex < this.clues.colorCount; colorIndex++)
        {
            ClueColorModel currentColorModel = this.clues.GetClueColorModel(colorIndex);
            for (int idx = 0; idx < currentColorModel.rowClue.nSize; ++idx)
            {
                ClueArrayModel cam = currentColorModel.rowClue.GetClueArray(idx);
                cam.EndEditCells();
            }
        }
    }
    #endregion

    public string GetDimensionsAsString()
    {
        // For example, a 10 by 15 grid gives "10x15".
        return nGridWidth + "x" + nGridHeight;
    }

    #region Private
    /// <summary>
    /// Returns the ids of every cell in column nNumCol, top to bottom. With width 4 and height 3,
    /// column 1 gives 1, 5, 9.
    /// </summary>
    internal List<int> GetColCellListId(int nNumCol)
    {
        List<int> nIdList = new List<int>();

        for (int i = 0; i < vSize.y; ++i)
        {
            nIdList.Add(nNumCol + i * vSize.x);
        }
        return nIdList;
    }

    /// <summary>
    /// Returns the ids of every cell in row nNumRow, left to right. With width 4, row 2 gives 8, 9,
    /// 10, 11.
    /// </summary>
    internal List<int> GetRowCellListId(int nNumRow)
    {
        List<int> nIdList = new List<int>();

        for (int i = 0; i < vSize.x; ++i)
        {
            nIdList.Add(nNumRow * vSize.x + i);
        }
        return nIdList;
    }

    /// <summary>
    /// Counts distinct colors other than COLOR_EMPTY. Cells colored 0, 0, 2 and empty give 2, so
    /// the count is not the highest index plus one.
    /// </summary>
    private int CalculateColorCount()
    {
        HashSet<int> set = new HashSet<int>();
        for (int i = 0; i < m_cellArray.nArraySize; ++i)
        {
            CellModel cell = m_cellArray.GetCellModel(i);
            if (cell.colorIndex != GameConstants.COLOR_EMPTY)
            {
                set.Add(cell.colorIndex);
            }
        }

        return set.Count;
    }

    /// <summary>
    /// Moves by nIncr, but any overflow past the top resets to 0 instead of wrapping by the excess.
    /// With 4 colors, 3 + 2 gives 0, and a step below 0 sets the value to nColorCount.
    /// </summary>
    private byte GetOrderedNextColor(byte nColor, int nIncr)
    {
        if (nColor + nIncr < 0)
        {
            nColor = (byte)nColorCount;
        }
        else if (nColor + nIncr >= nColorCount)
        {
            nColor = (byte)0;
        }
        else
        {
            nColor = (byte)(nColor + nIncr);
        }
        return nColor;
    }

    private void InitCellArray(uint nWidth, uint nHeight)
    {
        // Destroys any previous array before replacing it, so re-initializing a grid does not
        // leave the old one undestroyed.
        if (null != m_cellArray)
        {
            m_cellArray.Destroy();
        }
        m_cellArray = new CellArrayModel(nWidth, nHeight);
    }

    private void CreateClues()
    {
        // The clue model is sized by the distinct color count of the current cells, so it must run
        // after the cells are final.
        m_clues = new ClueColorsArrayModel(m_cellArray, (byte)CalculateColorCount());
    }

    /// <summary>
    /// Copies clue state color by color for this grid's colors, so the source must have at least as
    /// many color entries.
    /// </summary>
    private void CopyClues(ClueColorsArrayModel sourceClueColorArrayModel)
    {
        for (int i = 0; i < m_clues.colorCount; i++)
        {
            ClueColorModel currentClueColorModel = m_clues.GetClueColorModel(i);
            ClueColorModel sourceClueColorModel = sourceClueColorArrayModel.GetClueColorModel(i);
            currentClueColorModel.CopyFrom(sourceClueColorModel);
        }
    }

    /// <summary>
    /// Collects the distinct colors in a rectangle, clipped to the texture's right and bottom
    /// edges. Returns null for a null texture and an empty array when the rectangle lies outside.
    /// </summary>
    private Color[] GetColors(Texture2D texture, Vec2i vPos, Vec2i vSize)
    {
        if (null == texture) { return null; }

        int nMaxRight = Mathf.Min(vPos.x + vSize.x, texture.width);
        int nMaxBottom = Mathf.Min(vPos.y + vSize.y, texture.height);
        List<Color> colorList = new List<Color>();

        for (int i = vPos.y; i < nMaxBottom; ++i)
        {
            for (int j = vPos.x; j < nMaxRight; ++j)
            {
                // Flips y so that vPos.y counts from the top of the image, as in GenerateGridPng.
                Color color = texture.GetPixel(j, texture.height - i - 1);
                if (!colorList.Contains(color))
                {
                    colorList.Add(color);
                }
            }
        }

        return colorList.ToArray();
    }

    private bool CheckCluesAfterEraseInSequence(ref List<GridController.EndHintData> list, byte nCurrentColor,
                                                byte nColor, bool bRow, int nSeqId)
    {
        // Adds a record only for a new color, axis and line combination, and returns true only in
        // that case. The record holds the finished-clue mask from the cell array and the clue
        // count for that line.
        if (!EndHintDataListContains(list, nColor, bRow, nSeqId))
        {
            GridController.EndHintData endHintData = new GridController.EndHintData();
            endHintData.bIsRow = bRow;
            endHintData.nColorId = nColor;
            endHintData.nSeqId = nSeqId;
            endHintData.bIsCurrentColor = (nColor == nCurrentColor);
            endHintData.nClueMask = cellArray.GetCluesFinish(bRow, nSeqId, nColor);
            endHintData.nClueCount = clues.GetClueCount(nColor, bRow, nSeqId);
            list.Add(endHintData);
            return true;
        }
        return false;
    }

    private void ResetLockedCell(bool bRow, byte nColor, int nSeqId)
    {
        // Unlocks nColor on every cell of the chosen line; cells locked for other colors are left
        // untouched.
        CellModel[] cells = (bRow) ? cellArray.GetRowCellArray(nSeqId) : cellArray.GetColCellArray(nSeqId);
        for (int i = 0; i < cells.Length; ++i)
        {
            if (cells[i].IsLocked(nColor))
            {
                cells[i].SetLocked(nColor, false);
            }
        }
    }

    private void ResetAllLockedCell()
    {
        for (int i = 0; i < m_cellArray.nArraySize; ++i)
        {
            // Sets every cell's lock flag word to 0, clearing locks for all colors at once.
            m_cellArray.GetCellModel(i).SetLockedFlag(0);
        }
    }

    /// <summary>
    /// A linear scan for a record with the same color, axis and line.
    /// </summary>
    private bool EndHintDataListContains(List<GridController.EndHintData> list, byte nColor, bool bRow, int nSeqId)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i].nColorId == nColor)
            {
                if (list[i].bIsRow == bRow)
                {
                    if (list[i].nSeqId == nSeqId)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Locates one clue: color, row or column axis, line index and position within that line's clue
    /// list. In the stream, the color, line and position each get 3 bits, so values 0 to 7 fit.
    /// </summary>
    public struct ClueId
    {
        public int colorIndex;
        public bool isInRow;
        public int sequenceIndex;
        public int clueIndexInSequence;
    }
}

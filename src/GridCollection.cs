/*
 * Stores a Unity asset holding puzzle grids of one shared size, and answers queries over them by
 * index. Each grid is a packed bit stream plus a name and a solver summary. Queries decode the
 * 14-bit header at the front of each stream (3 bits of colour count, then 11 bits of brick flags)
 * and combine it with the solver summary to test criteria, filter by name or predicate, or hand
 * out the raw or header-stripped bytes. After Unity deserializes the asset, UpdateToVersion
 * replays each format upgrade from the stored version up to the current one. It rewrites grid
 * streams or solver summaries in place and logs which grids it reports as changed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static GameEnums;
using UnityEngine;

[CreateAssetMenu(fileName = "new GridCollection", menuName = "Selrenia/Grid/Grid Collection")]
public class GridCollection : ScriptableObject, ISerializationCallbackReceiver
{
    /// <summary>
    /// Current format version. New instances start at it through the m_version initializer, and
    /// stored data below it is upgraded step by step until it matches.
    /// </summary>
    public const int version = 4;

    /// <summary>
    /// Bit widths of the header fields. Three bits of colour count hold 0–7 and the flags take 11
    /// bits, so the header is 14 bits long and ends partway through the second byte.
    /// </summary>
    public const int GRID_SERIALIZATION_COLORS                  = 3;
    public const int GRID_SERIALIZATION_GAMEPLAY_BRICKS         = 11;
    public const int GRID_SERIALIZATION_HEADER_SIZE             = GRID_SERIALIZATION_COLORS + GRID_SERIALIZATION_GAMEPLAY_BRICKS;

    /// <summary>
    /// Per-entry widths of the body sections. A 6-bit width holds 0–63, which bounds every entry
    /// count and cell id. A 3-bit colour index holds 0–7, and clue entries total 3 + 1 + 3 + 3 = 10
    /// bits.
    /// </summary>
    public const int GRID_SERIALIZATION_SHAPE_VALUE             = 1;
    public const int GRID_SERIALIZATION_COLOR_INDEX             = 3;
    public const int GRID_SERIALIZATION_CELL_COUNT              = 6;
    public const int GRID_SERIALIZATION_CELL_ID                 = 6;
    public const int GRID_SERIALIZATION_BOMB_COUNTDOWN          = 6;
    public const int GRID_SERIALIZATION_PATTERN_VALUE           = 1;
    public const int GRID_SERIALIZATION_FREEZE_HEALTH           = 2;
    public const int GRID_SERIALIZATION_FREEZE_GENERATOR_HEALTH = 2;
    public const int GRID_SERIALIZATION_FREEZE_GENERATOR_ICE_HEALTH = 2;
    public const int GRID_SERIALIZATION_CHAINED_BOMB_LINKS      = 4;
    public const int GRID_SERIALIZATION_CLUE_COUNT              = 6;
    public const int GRID_SERIALIZATION_CLUE_DIMENSION          = 1;
    public const int GRID_SERIALIZATION_CLUE_SEQUENCE_INDEX     = 3;
    public const int GRID_SERIALIZATION_CLUE_INDEX_IN_SEQUENCE  = 3;

    [Serializable]
    protected class Grid
    {
        [SerializeField]
        public byte[]           m_bytes;

        [SerializeField]
        public string           m_name;

        [SerializeField]
        public GridSolverHeader m_solverHeader;

        /// <summary>
        /// Returns the stream with the header bits removed and the body shifted up to a byte
        /// boundary, reading bits most significant first. For stored bytes [A, B, C] the result is
        /// [(B&lt;&lt;6)|(C&gt;&gt;2), C&lt;&lt;6].
        /// </summary>
        public byte[] GetData()
        {
            // With a 14-bit header, byteIndex is 1 and uselessBitsCount is 6, so the body starts 6
            // bits into byte 1.
            int byteIndex = GRID_SERIALIZATION_HEADER_SIZE / 8;
            int uselessBitsCount = GRID_SERIALIZATION_HEADER_SIZE % 8;
            // The output is one byte shorter than the input, because whole header bytes are
            // dropped.
            byte[] gridData = new byte[m_bytes.Length - byteIndex];
            for (int i = 0; i < gridData.Length; i++)
            {
                int index = byteIndex + i;
                // Keeps the low 2 bits of the source byte as the top of the output byte, and the
                // cast drops any bits shifted above 8.
                gridData[i] = (byte)(m_bytes[index] << uselessBitsCount);
                // Operator precedence makes the shift ">> (8 - 6)", pulling the top 6 bits of the
                // next byte into the low 6 bits. The last output byte has no next byte and keeps
                // zeros there. The two parts never overlap, so adding them equals OR-ing.
                if (uselessBitsCount > 0 && index < m_bytes.Length - 1)
                {
                    gridData[i] += (byte)(m_bytes[index + 1] >> 8 - uselessBitsCount);
                }
            }
            return gridData;
        }
    }

    [Serializable]
    public struct GridSolverHeader
    {
        [Serializable]
        public sealed class SavedTacticMask : lwEnumFlag<Solver.Tactic>
        {
            public SavedTacticMask (lwEnumFlag<Solver.Tactic> a_source) : base (a_source)
            {}
        }

        [Serializable]
        public struct DispersionData
        {
            public int cellIndex;
            public CellSpecialState type;
            public int minMoveCount;
            public int offset;
        }

        public int              m_nColorChange;
        public int              m_nDifficulty;
        public SavedTacticMask  m_tacticMask;
        public SavedTacticMask  m_allowedTacticMask;
        public int              m_maxMemoryHierarchy;
        public int              m_maxMemoryHierarchyAllowed;
        public DispersionData[] m_dispersionData;
    }

    /// <summary>
    /// The width and height are shared by every grid. The size-checked queries compare them with
    /// the criteria, and the upgrades multiply them to get the length of each per-cell section.
    /// </summary>
    [SerializeField]
    private int             m_gridsWidth;
    [SerializeField]
    private int             m_gridsHeight;
    [SerializeField]
    private Grid[]          m_grids;
    /// <summary>
    /// Format version of the stored streams. An older stored value drives the upgrade chain, which
    /// sets it to version when done.
    /// </summary>
    [SerializeField]
    private int             m_version = version;

    public int gridsWidth
    {
        get { return m_gridsWidth;  }
    }

    public int gridsHeight
    {
        get { return m_gridsHeight; }
    }

    public int gridCount
    {
        // Returns 0 when no grids are stored, whereas the other members index m_grids directly.
        get { return m_grids == null ? 0 : m_grids.Length; }
    }

    /// <summary>
    /// Nothing to prepare before saving, because the upgrades already write straight into the
    /// serialized fields.
    /// </summary>
    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {}

    /// <summary>
    /// Runs on every deserialization. Once m_version equals version, the upgrade loop body never
    /// runs, so later loads only pay for the call.
    /// </summary>
    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        UpdateToVersion(this);
    }
    #region NEW COLLECTION DATA CRITERIA
    [Serializable]
    public struct GridCriteria
    {
        public struct DispersionData
        {
            public GameEnums.CellSpecialState m_type;
            public int minCount;
            public int maxCount;
            public Dispersion dispersion;
            public struct Dispersion
            {
                public int minMoveCountMin;
                public int minMoveCountMax;
                public int minOffset;
                public int maxOffset;
            };
        }
        public int m_requestedWidth;
        public int m_requestedHeight;
        public int m_requestedMinimalColorCount;
        public int m_requestedMaximalColorCount;
        public int m_requestedMinimalDifficulty;
        public int m_requestedMaximalDifficulty;
        public DifficultyBrickFlag m_requestedDifficultyBricks;
        public DifficultyBrickFlag m_allowedDifficultyBricks;
        public lwEnumFlag<Solver.Tactic> m_allowedTactics;
        public lwEnumFlag<Solver.Tactic> m_requestedTactics;      
        public DispersionData[] m_dispersionData;
    }
    #endregion

    #region NEW REQUEST FUNCTIONS
    /// <summary>
    /// The decoded 14-bit header that starts every grid stream.
    /// </summary>
    public struct GridHeader
    {
        public int                  m_nColors;
        public DifficultyBrickFlag  m_xBrickFlag;
    }

    /// <summary>
    /// Reads 3 bits of colour count, then 11 bits of brick flags, from the field's current read
    /// position, advancing it by 14 bits. The field must therefore be positioned at the start of a
    /// grid stream.
    /// </summary>
    public static GridHeader ReadGridHeaderUnsafe (ref BitField bitField)
    {
        return new GridHeader { m_nColors = bitField.ReadNext (GRID_SERIALIZATION_COLORS), m_xBrickFlag = (DifficultyBrickFlag) bitField.ReadNext (GRID_SERIALIZATION_GAMEPLAY_BRICKS) };
    }

    /// <summary>
    /// Decodes one grid's header from a field built over its stored bytes. An index outside the
    /// grid array throws from the array access.
    /// </summary>
    public GridHeader ReadGridHeader (int gridIndex)
    {
        BitField bitField = new BitField (m_grids[gridIndex].m_bytes);
        return ReadGridHeaderUnsafe (ref bitField);
    }

    public string GetGridName (int gridIndex)
    {
        return m_grids[gridIndex].m_name;
    }

    public GridSolverHeader GetGridSolverHeader (int gridIndex)
    {
        return m_grids[gridIndex].m_solverHeader;
    }

    /// <summary>
    /// Linear ordinal search that returns the first grid whose name equals gridName, or -1 when
    /// none does. The comparison is case-sensitive and culture-independent, and a null gridName
    /// matches a grid whose name is null.
    /// </summary>
    public int GetGridIndexWithName (string gridName)
    {
        int index = 0;
        while (index < m_grids.Length && string.CompareOrdinal (m_grids[index].m_name, gridName) != 0)
            index++;

        return index < m_grids.Length ? index : -1;
    }

    /// <summary>
    /// Collects every index whose name matches, in ascending order, and returns an empty array when
    /// none match.
    /// </summary>
    public int[] GetGridIndexesWithName (string gridName)
    {
        List<int> indexes = new List<int> ();

        for (int i = 0; i < m_grids.Length; i++)
            if (string.CompareOrdinal (m_grids[i].m_name, gridName) == 0)
                indexes.Add (i);

        return indexes.ToArray ();
    }

    /// <summary>
    /// Fails at once when the requested size differs from the collection's, and otherwise stops at
    /// the first match from index 0. On failure gridIndex is 0 for a size mismatch, or
    /// m_grids.Length after a full scan, so only the return value tells whether it is usable.
    /// </summary>
    public bool GetFirstGridIndexMatchingCriteria (GridCriteria criteria, out int gridIndex)
    {
        gridIndex = 0;

        if (criteria.m_requestedWidth == m_gridsWidth && criteria.m_requestedHeight == m_gridsHeight)
        {
            while (gridIndex < m_grids.Length && !MatchCriteria (gridIndex, criteria))
                gridIndex++;

            return gridIndex < m_grids.Length;
        }

        return false;
    }

    /// <summary>
    /// Returns an empty array unless the requested width and height both equal the collection's.
    /// </summary>
    public int[] GetGridIndexesMatchingCriteria (GridCriteria criteria)
    {
        if (criteria.m_requestedWidth == m_gridsWidth && criteria.m_requestedHeight == m_gridsHeight)
            return GetGridIndexesMatchingCriteriaDontCareSize (criteria);
        else
            return new int[0];
    }

    /// <summary>
    /// Applies every test in MatchCriteria and never looks at the requested width or height, so a
    /// size mismatch does not exclude any grid here.
    /// </summary>
    public int[] GetGridIndexesMatchingCriteriaDontCareSize (GridCriteria criteria)
    {
        List<int> indexes = new List<int> ();

        for (int i = 0; i < m_grids.Length; i++)
            if (MatchCriteria (i, criteria))
                indexes.Add (i);

        return indexes.ToArray ();
    }

    /// <summary>
    /// The predicate receives each grid's solver header in index order. Because the header is a
    /// struct it gets a copy, but the mask objects and dispersion array inside it are shared
    /// references, so changes to them reach the stored grid.
    /// </summary>
    public int[] GetGridIndexesMatchingPredicate (Func<GridSolverHeader, bool> predicate)
    {
        List<int> indexes = new List<int> ();

        for (int i = 0; i < m_grids.Length; i++)
        {
            GridSolverHeader gridHeader = GetGridSolverHeader (i);
            if (predicate (gridHeader))
                indexes.Add (i);
        }

        return indexes.ToArray ();
    }

    /// <summary>
    /// Returns a fresh copy, so a caller editing the result cannot change the stored stream.
    /// </summary>
    public byte[] GetGridBytes (int gridIndex)
    {
        byte[] bytes = new byte[m_grids[gridIndex].m_bytes.Length];
        Array.Copy (m_grids[gridIndex].m_bytes, bytes, bytes.Length);
        return bytes;
    }

    /// <summary>
    /// Returns the grid body with the 14 header bits stripped, as built by Grid.GetData.
    /// </summary>
    public byte[] GetGridData (int gridIndex)
    {
        return m_grids[gridIndex].GetData ();
    }

    /// <summary>
    /// Decodes the header, then applies each test in order and stops at the first failure. Brick
    /// flags use subset checks: if allowed is Hole|Pattern and the grid has Hole|Freeze, OR-ing
    /// adds Freeze, the result differs from allowed, and the grid is rejected. The tactic masks go
    /// through the same pair of tests, and null criteria dispersion data counts as a match.
    /// </summary>
    private bool MatchCriteria (int gridIndex, GridCriteria criteria)
    {
        GridHeader gridHeader = ReadGridHeader (gridIndex);

        return  gridHeader.m_nColors >= criteria.m_requestedMinimalColorCount &&
                gridHeader.m_nColors <= criteria.m_requestedMaximalColorCount &&
                m_grids[gridIndex].m_solverHeader.m_nDifficulty >= criteria.m_requestedMinimalDifficulty &&
                m_grids[gridIndex].m_solverHeader.m_nDifficulty <= criteria.m_requestedMaximalDifficulty &&
                (gridHeader.m_xBrickFlag & criteria.m_requestedDifficultyBricks) == criteria.m_requestedDifficultyBricks &&
                (gridHeader.m_xBrickFlag | criteria.m_allowedDifficultyBricks) == criteria.m_allowedDifficultyBricks &&
                (m_grids[gridIndex].m_solverHeader.m_tacticMask | criteria.m_allowedTactics) == criteria.m_allowedTactics &&
                (m_grids[gridIndex].m_solverHeader.m_tacticMask & criteria.m_requestedTactics) == criteria.m_requestedTactics &&
                (criteria.m_dispersionData == null || GridCollectionDispersionMatchAlgorithm.MatchDispersionData (criteria.m_dispersionData, m_grids[gridIndex].m_solverHeader.m_dispersionData));
    }
    #endregion
    #region NEW VERSION SUPPORT FUNCTIONS
    /// <summary>
    /// Brings a collection from its stored version up to the current one, one step at a time.
    /// </summary>
    public static void UpdateToVersion (GridCollection gridCollection)
    {
        // A stored version of 1 runs steps 2, 3 and 4 in that order. Each step expects the layout
        // left by the one before, so none may be skipped or reordered.
        for (int i = gridCollection.m_version + 1; i <= version; i++)
            gridCollection.UpdateToVersion (i);
        
        gridCollection.m_version = version;
    }

    /// <summary>
    /// Performs one upgrade step and logs it. Step 1 and any number without a case do no work and
    /// log 0 grids.
    /// </summary>
    private void UpdateToVersion (int a_version)
    {
        Debug.LogFormat (this, "Start upgrading collection '{0}' to version {1}.", name, a_version);

        int[] updatedGridIndexes = new int[0];

        switch (a_version)
        {
            case 1:
                break;
            case 2:
                {
                    updatedGridIndexes = UpdateFromVersion1ToVersion2 ();
                    break;
                }
            case 3:
                {
                    updatedGridIndexes = UpdateFromVersion2ToVersion3 ();
                    break;
                }
            case 4:
                {
                    updatedGridIndexes = UpdateFromVersion3ToVersion4 ();
                    break;
                }
        }

        StringBuilder builder = new StringBuilder ();

        builder.AppendFormat ("Finished upgrading collection '{0}' to version {1} : {2} grids concerned.", name, a_version, updatedGridIndexes.Length);

        // Grids are listed with 1-based numbers alongside their names.
        for (int i = 0; i < updatedGridIndexes.Length; i++)
            builder.AppendFormat ("\n\t- grid {0} : '{1}'", updatedGridIndexes[i]+1, m_grids[updatedGridIndexes[i]].m_name);

        Debug.Log (builder.ToString (), this);
    }

    /// <summary>
    /// Converts version 1 streams. Only grids whose flags include GameOverBomb are rewritten and
    /// reported, and every other grid keeps its bytes. Sections are replayed in stored order,
    /// because each ReadNext advances the old field and a section read out of turn would misalign
    /// everything after it.
    /// </summary>
    private int[] UpdateFromVersion1ToVersion2 ()
    {
        List<int> indexes = new List<int> ();

        for (int i = 0; i < m_grids.Length; i++)
        {
            // The version 1 header is 3 bits of colours and 10 bits of flags. It is written back
            // at 10 bits, and the widening to 11 is left to the version 3 step.
            BitField oldBitField = new BitField (m_grids[i].m_bytes);
            BitField newBitField = new BitField ();

            // copy Color number
            newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_COLORS), GRID_SERIALIZATION_COLORS);

            // read gameplay flag 
            DifficultyBrickFlag brickFlag = (DifficultyBrickFlag) oldBitField.ReadNext (10);

            // write gameplay flag
            newBitField.WriteBitsRange ((int) brickFlag, 10);

            // Bomb exist with count-down : conversion needed
            if (brickFlag.HasFlag (CellSpecialState.GameOverBomb))
            {
                indexes.Add (i);

                // Cell count that sets the length of the hole, colour and pattern sections, which
                // hold one entry per cell.
                int gridSize = m_gridsWidth * m_gridsHeight;

                // copy Hole data
                if (brickFlag.HasFlag (CellSpecialState.Hole))
                {
                    // One bit per cell, present only when the Hole flag is set.
                    for (int j = 0; j < gridSize; j++)
                        newBitField.WriteBitsRange (oldBitField.ReadNext (1), 1);
                }

                // copy Color data
                for (int j = 0; j < gridSize; j++)
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_COLOR_INDEX), GRID_SERIALIZATION_COLOR_INDEX);

                // copy Pattern data
                if (brickFlag.HasFlag (CellSpecialState.Pattern))
                {
                    for (int j = 0; j < gridSize; j++)
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_PATTERN_VALUE), GRID_SERIALIZATION_PATTERN_VALUE);
                }

                // copy Freeze data
                if (brickFlag.HasFlag (CellSpecialState.Freeze))
                {
                    // Each count-prefixed section writes its count back at the same width before
                    // copying that many entries, so readers of the new stream can still walk it.
                    int serializationCount = oldBitField.ReadNext (GRID_SERIALIZATION_CELL_COUNT);
                    newBitField.WriteBitsRange (serializationCount, GRID_SERIALIZATION_CELL_COUNT);
                    for (int j = 0; j < serializationCount; j++)
                    {
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_FREEZE_HEALTH), GRID_SERIALIZATION_FREEZE_HEALTH);
                    }
                }

                // copy FreezeGenerator data
                if (brickFlag.HasFlag (CellSpecialState.FreezeGenerator))
                {
                    int serializationCount = oldBitField.ReadNext (GRID_SERIALIZATION_CELL_COUNT);
                    newBitField.WriteBitsRange (serializationCount, GRID_SERIALIZATION_CELL_COUNT);
                    for (int j = 0; j < serializationCount; j++)
                    {
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_FREEZE_GENERATOR_HEALTH), GRID_SERIALIZATION_FREEZE_GENERATOR_HEALTH);
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_FREEZE_GENERATOR_ICE_HEALTH), GRID_SERIALIZATION_FREEZE_GENERATOR_ICE_HEALTH);
                    }
                }

                // copy Bomb data
                if (brickFlag.HasFlag (CellSpecialState.Bomb))
                {
                    // Each bomb entry is two 6-bit cell ids plus a 4-bit chained-link value, 16
                    // bits in all.
                    int serializationCount = oldBitField.ReadNext (GRID_SERIALIZATION_CELL_COUNT);
                    newBitField.WriteBitsRange (serializationCount, GRID_SERIALIZATION_CELL_COUNT);
                    for (int j = 0; j < serializationCount; j++)
                    {
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CHAINED_BOMB_LINKS), GRID_SERIALIZATION_CHAINED_BOMB_LINKS);
                    }
                }

                // copy PoisonBomb data
                if (brickFlag.HasFlag (CellSpecialState.PoisonBomb))
                {
                    int serializationCount = oldBitField.ReadNext (GRID_SERIALIZATION_CELL_COUNT);
                    newBitField.WriteBitsRange (serializationCount, GRID_SERIALIZATION_CELL_COUNT);
                    for (int j = 0; j < serializationCount; j++)
                    {
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                    }
                }


                // copy RemoveBomb data
                if (brickFlag.HasFlag (CellSpecialState.RemoveBomb))
                {
                    int serializationCount = oldBitField.ReadNext (GRID_SERIALIZATION_CELL_COUNT);
                    newBitField.WriteBitsRange (serializationCount, GRID_SERIALIZATION_CELL_COUNT);
                    for (int j = 0; j < serializationCount; j++)
                    {
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                    }
                }

                // copy GameOverBomb data
                if (brickFlag.HasFlag (CellSpecialState.GameOverBomb))
                {
                    // The layout of each GameOverBomb entry is the one part of the stream this
                    // step changes.
                    int serializationCount = oldBitField.ReadNext (GRID_SERIALIZATION_CELL_COUNT);
                    newBitField.WriteBitsRange (serializationCount, GRID_SERIALIZATION_CELL_COUNT);
                    for (int j = 0; j < serializationCount; j++)
                    {
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                        // The 2 bits after each entry's two cell ids are read and dropped, so the
                        // entry shrinks from 14 to 12 bits in the new stream.
                        oldBitField.ReadNext (2);
                    }
                }

                // copy clues data
                // no need to copy if no HiddenClue flag
                if (brickFlag.HasFlagHiddenClues ())
                {
                    // Clue entries are copied as colour index, dimension, sequence index and index
                    // in sequence, 10 bits each.
                    int serializationCount = oldBitField.ReadNext (GRID_SERIALIZATION_CLUE_COUNT);
                    newBitField.WriteBitsRange (serializationCount, GRID_SERIALIZATION_CLUE_COUNT);
                    for (int j = 0; j < serializationCount; j++)
                    {
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_COLOR_INDEX), GRID_SERIALIZATION_COLOR_INDEX);
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CLUE_DIMENSION), GRID_SERIALIZATION_CLUE_DIMENSION);
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CLUE_SEQUENCE_INDEX), GRID_SERIALIZATION_CLUE_SEQUENCE_INDEX);
                        newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CLUE_INDEX_IN_SEQUENCE), GRID_SERIALIZATION_CLUE_INDEX_IN_SEQUENCE);
                    }
                }

                // Replaces the stream only for grids that took this branch.
                m_grids[i].m_bytes = newBitField.ToArray ();
            }
        }

        return indexes.ToArray ();
    }

    /// <summary>
    /// Rewrites and reports every grid. The flag field grows from 10 to 11 bits and all later
    /// sections keep their widths, so each stream gains exactly one bit after the colour count.
    /// </summary>
    private int[] UpdateFromVersion2ToVersion3 ()
    {
        // Computed once, because all grids share the same size.
        int gridSize = m_gridsWidth * m_gridsHeight;

        List<int> indexes = new List<int> ();
        for (int i = 0; i < m_grids.Length; i++)
        {
            // Every grid is reported as updated, whether or not its flags changed.
            indexes.Add (i);
            BitField oldBitField = new BitField (m_grids[i].m_bytes);
            BitField newBitField = new BitField ();

            // copy Color number
            newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_COLORS), GRID_SERIALIZATION_COLORS);

            // read gameplay flag 
            DifficultyBrickFlag brickFlag = (DifficultyBrickFlag) oldBitField.ReadNext (10);
            // The old UnknownBrick flag (bit 8, now Count/None) is cleared before writing so it does not survive into the new
            // layout.
            brickFlag.ClearFlag ((int)CellSpecialState.None);
            // write gameplay flag
            newBitField.WriteBitsRange ((int) brickFlag, GRID_SERIALIZATION_GAMEPLAY_BRICKS);

            // copy Hole data
            if (brickFlag.HasFlag (CellSpecialState.Hole))
            {
                for (int j = 0; j < gridSize; j++)
                    newBitField.WriteBitsRange (oldBitField.ReadNext (1), 1);
            }

            // copy Color data
            for (int j = 0; j < gridSize; j++)
                newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_COLOR_INDEX), GRID_SERIALIZATION_COLOR_INDEX);

            // copy Pattern data
            if (brickFlag.HasFlag (CellSpecialState.Pattern))
            {
                for (int j = 0; j < gridSize; j++)
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_PATTERN_VALUE), GRID_SERIALIZATION_PATTERN_VALUE);
            }

            // copy Freeze data
            if (brickFlag.HasFlag (CellSpecialState.Freeze))
            {
                int serializationCount = oldBitField.ReadNext (GRID_SERIALIZATION_CELL_COUNT);
                newBitField.WriteBitsRange (serializationCount, GRID_SERIALIZATION_CELL_COUNT);
                for (int j = 0; j < serializationCount; j++)
                {
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_FREEZE_HEALTH), GRID_SERIALIZATION_FREEZE_HEALTH);
                }
            }

            // copy FreezeGenerator data
            if (brickFlag.HasFlag (CellSpecialState.FreezeGenerator))
            {
                int serializationCount = oldBitField.ReadNext (GRID_SERIALIZATION_CELL_COUNT);
                newBitField.WriteBitsRange (serializationCount, GRID_SERIALIZATION_CELL_COUNT);
                for (int j = 0; j < serializationCount; j++)
                {
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_FREEZE_GENERATOR_HEALTH), GRID_SERIALIZATION_FREEZE_GENERATOR_HEALTH);
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_FREEZE_GENERATOR_ICE_HEALTH), GRID_SERIALIZATION_FREEZE_GENERATOR_ICE_HEALTH);
                }
            }

            // copy Bomb data
            if (brickFlag.HasFlag (CellSpecialState.Bomb))
            {
                int serializationCount = oldBitField.ReadNext (GRID_SERIALIZATION_CELL_COUNT);
                newBitField.WriteBitsRange (serializationCount, GRID_SERIALIZATION_CELL_COUNT);
                for (int j = 0; j < serializationCount; j++)
                {
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CHAINED_BOMB_LINKS), GRID_SERIALIZATION_CHAINED_BOMB_LINKS);
                }
            }

            // copy PoisonBomb data
            if (brickFlag.HasFlag (CellSpecialState.PoisonBomb))
            {
                int serializationCount = oldBitField.ReadNext (GRID_SERIALIZATION_CELL_COUNT);
                newBitField.WriteBitsRange (serializationCount, GRID_SERIALIZATION_CELL_COUNT);
                for (int j = 0; j < serializationCount; j++)
                {
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                }
            }

            // copy RemoveBomb data
            if (brickFlag.HasFlag (CellSpecialState.RemoveBomb))
            {
                int serializationCount = oldBitField.ReadNext (GRID_SERIALIZATION_CELL_COUNT);
                newBitField.WriteBitsRange (serializationCount, GRID_SERIALIZATION_CELL_COUNT);
                for (int j = 0; j < serializationCount; j++)
                {
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                }
            }

            // copy GameOverBomb data
            if (brickFlag.HasFlag (CellSpecialState.GameOverBomb))
            {
                int serializationCount = oldBitField.ReadNext (GRID_SERIALIZATION_CELL_COUNT);
                newBitField.WriteBitsRange (serializationCount, GRID_SERIALIZATION_CELL_COUNT);
                for (int j = 0; j < serializationCount; j++)
                {
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CELL_ID), GRID_SERIALIZATION_CELL_ID);
                }
            }

            // copy clues data
            // no need to copy if no HiddenClue flag
            if (brickFlag.HasFlagHiddenClues ())
            {
                int serializationCount = oldBitField.ReadNext (GRID_SERIALIZATION_CLUE_COUNT);
                newBitField.WriteBitsRange (serializationCount, GRID_SERIALIZATION_CLUE_COUNT);
                for (int j = 0; j < serializationCount; j++)
                {
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_COLOR_INDEX), GRID_SERIALIZATION_COLOR_INDEX);
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CLUE_DIMENSION), GRID_SERIALIZATION_CLUE_DIMENSION);
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CLUE_SEQUENCE_INDEX), GRID_SERIALIZATION_CLUE_SEQUENCE_INDEX);
                    newBitField.WriteBitsRange (oldBitField.ReadNext (GRID_SERIALIZATION_CLUE_INDEX_IN_SEQUENCE), GRID_SERIALIZATION_CLUE_INDEX_IN_SEQUENCE);
                }
            }

            // The new stream now carries an 11-bit flag field, matching
            // GRID_SERIALIZATION_HEADER_SIZE and the header readers.
            m_grids[i].m_bytes = newBitField.ToArray ();
        }

        return indexes.ToArray ();
    }

    /// <summary>
    /// Changes only the solver summaries and leaves every stream as it is. Each grid's tactic mask
    /// becomes noTactics, its allowed mask allTactics, and its memory-hierarchy values 0 and 1,
    /// replacing whatever was stored. Nothing is added to indexes, so the returned array is empty
    /// and the log line reports 0 grids.
    /// </summary>
    private int[] UpdateFromVersion3ToVersion4 ()
    {
        List<int> indexes = new List<int> ();

        for (int i = 0; i < m_grids.Length; ++i)
        {
            // A separate mask object is built for each grid, so grids never share one instance.
            m_grids[i].m_solverHeader.m_tacticMask = new GridSolverHeader.SavedTacticMask (Solver.Constants.noTactics);
            m_grids[i].m_solverHeader.m_allowedTacticMask = new GridSolverHeader.SavedTacticMask (Solver.Constants.allTactics);
            m_grids[i].m_solverHeader.m_maxMemoryHierarchy = 0;
            m_grids[i].m_solverHeader.m_maxMemoryHierarchyAllowed = 1;
        }

        return indexes.ToArray ();
    }
    #endregion
}

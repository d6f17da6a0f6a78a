/*
 * Represents one row or column of the grid as seen by a single color: the cells it spans and the
 * clues that apply to them. Instances come from a shared pool. Create builds either a root
 * sequence from the grid model or a sub-sequence from a cell and clue range of another sequence,
 * and ClonePooled copies an existing one; all three register the instance with its ProcessData.
 * Release unregisters pooled instances and returns them to the pool, while CloneNotPooled makes a
 * detached copy with no ProcessData.
 */
using System;

namespace Solver
{
    internal class Sequence
    {
        #region StaticFunction

        /// <summary>
        /// Shared by every Sequence. The reset and release callbacks do nothing, so an acquired
        /// instance keeps the field values of its previous use until Create or ClonePooled
        /// overwrites them, and each of those sets every field.
        /// </summary>
        private static readonly Pool<Sequence> ms_pool = new Pool<Sequence>(PoolCreate, PoolReset, PoolRelease);

        #endregion StaticFunction

        #region NestedClasses

        /// <summary>
        /// A contiguous window of cellCount cells inside parentSequence, beginning at startIndex;
        /// it refers to the parent instead of holding its own copy of the cells.
        /// </summary>
        internal struct CellBlock
        {
            internal readonly Sequence parentSequence;
            internal readonly int startIndex;
            internal readonly int cellCount;

            internal CellBlock(Sequence a_parentSequence, int a_startIndex, int a_cellCount)
            {
                parentSequence = a_parentSequence;
                startIndex = a_startIndex;
                cellCount = a_cellCount;
            }

            /// <summary>
            /// Inclusive last cell index: startIndex 3 with cellCount 4 gives 6, and cellCount 0
            /// gives startIndex - 1.
            /// </summary>
            internal int stopIndex
            {
                get
                {
                    return startIndex + cellCount - 1;
                }
            }

            /// <summary>
            /// The index is relative to the block, so this[0] is parentSequence.cells[startIndex];
            /// it is not checked against cellCount, and only the parent array's own bounds apply.
            /// </summary>
            internal CellModelWrapper this[int index]
            {
                get
                {
                    return parentSequence.cells[startIndex + index];
                }
            }
        }

        /// <summary>
        /// Identifies a sequence by orientation, line index and color. Sub-sequences and clones
        /// copy their source's key, so several live sequences can share one key.
        /// </summary>
        internal struct Key
        {
            internal readonly bool isRow;
            internal readonly int index;
            internal readonly byte color;

            internal Key(bool a_isRow, int a_index, byte a_color)
            {
                isRow = a_isRow;
                index = a_index;
                color = a_color;
            }

            internal Key(Key source)
            {
                isRow = source.isRow;
                index = source.index;
                color = source.color;
            }

            /// <summary>
            /// Boxed keys compare through ==, so two keys are equal exactly when all three fields
            /// match; null or a non-Key operand gives false.
            /// </summary>
            public override bool Equals(object operand)
            {
                if (operand == null)
                {
                    return false;
                }
                if (operand is Key)
                {
                    Key objAsKey = (Key)operand;
                    return (this == objAsKey);
                }
                return false;
            }

            /// <summary>
            /// Mixes the same three fields that == compares, so equal keys hash alike. Example:
            /// isRow true, index 2, color 3 gives (17 * 11 + 2) * 23 + 3 = 4350.
            /// </summary>
            public override int GetHashCode()
            {
                int hashCode = (isRow == true) ? 17 : 19;
                hashCode = hashCode * 11 + index;
                hashCode = hashCode * 23 + color;
                return hashCode;
            }

            public static bool operator ==(Key operand1, Key operand2)
            {
                return operand1.index == operand2.index && operand1.color == operand2.color && operand1.isRow == operand2.isRow;
            }

            public static bool operator !=(Key operand1, Key operand2)
            {
                return !(operand1.index == operand2.index && operand1.color == operand2.color && operand1.isRow == operand2.isRow);
            }
        }

        #endregion NestedClasses

        #region MemberVariables
        private ProcessData m_processData;

        private Key m_key;
        /// <summary>
        /// For a root sequence this is the array returned by the grid model, stored without
        /// copying; the other creators allocate a new array and copy the source's elements into it.
        /// </summary>
        private CellModelWrapper[] m_cells;
        private ClueModelWrapper[] m_clues;

        /// <summary>
        /// True when built from the grid by the first Create overload; the range overload sets
        /// false, and clones copy the source's value.
        /// </summary>
        private bool m_isRootSequence;
        #endregion MemberVariable

        #region Properties
        internal Key key
        {
            get
            {
                return m_key;
            }
        }

        internal CellModelWrapper[] cells
        {
            get
            {
                return m_cells;
            }
        }

        internal ClueModelWrapper[] clues
        {
            get
            {
                return m_clues;
            }
        }

        internal bool isRootSequence
        {
            get
            {
                return m_isRootSequence;
            }
        }

        internal bool isBalanced
        {
            get
            {
                return m_isBalanced;
            }
        }

        internal bool isRow
        {
            get
            {
                return key.isRow;
            }
        }

        internal int index
        {
            get
            {
                return key.index;
            }
        }

        internal byte color
        {
            get
            {
                return key.color;
            }
        }

        #endregion Properties

        /// <summary>
        /// True for root sequences; a sub-sequence takes the flag its creator passes, and clones
        /// copy it.
        /// </summary>
        private bool m_isBalanced;

        private Sequence()
        {

        }

        #region Methods

        #region StaticMethods
        /// <summary>
        /// Builds a root sequence covering a whole row or column for one color, with cells and
        /// clues taken from the grid model for that line and color.
        /// </summary>
        internal static Sequence Create(ProcessData a_processData, bool a_isRow, int a_indexInGrid, byte a_color)
        {
            Sequence instance = ms_pool.Acquire();

            instance.m_processData = a_processData;
            instance.m_processData.RegisterSequence(instance);

            instance.m_key = new Key(a_isRow, a_indexInGrid, a_color);
            instance.m_cells = a_processData.gridModel.GetCellArray(a_isRow, a_indexInGrid);
            instance.m_clues = a_processData.gridModel.GetClueArray(a_color, a_isRow, a_indexInGrid);

            instance.m_isRootSequence = true;
            instance.m_isBalanced = true;
            return instance;
        }

        /// <summary>
        /// Builds a sub-sequence from cellCount cells of sourceSequence starting at firstCellIndex,
        /// and clueCount clues starting at firstClueIndex. For example, firstCellIndex 2 with
        /// cellCount 3 takes cells 2 to 4. When clueCount is 0, the clue array stays empty and
        /// firstClueIndex is not read.
        /// </summary>
        internal static Sequence Create(Sequence sourceSequence, int firstCellIndex, int cellCount, int firstClueIndex, int clueCount, bool a_balanced)
        {
            Sequence instance = ms_pool.Acquire();

            instance.m_processData = sourceSequence.m_processData;
            instance.m_processData.RegisterSequence(instance);

            instance.m_key = new Key(sourceSequence.key);
            instance.m_cells = new CellModelWrapper[cellCount];
            Array.Copy(sourceSequence.cells, firstCellIndex, instance.m_cells, 0, cellCount);
            instance.m_clues = new ClueModelWrapper[clueCount];

            if (clueCount > 0)
            {
                Array.Copy(sourceSequence.clues, firstClueIndex, instance.m_clues, 0, clueCount);
            }

            instance.m_isRootSequence = false;
            instance.m_isBalanced = a_balanced;
            return instance;
        }

        /// <summary>
        /// Each sequence is unregistered from its ProcessData and returned to the pool, and must
        /// not be used afterwards. An instance from CloneNotPooled has no ProcessData, so passing
        /// one here throws a NullReferenceException.
        /// </summary>
        internal static void Release(params Sequence[] sequences)
        {
            for (int index = 0; index < sequences.Length; index++)
            {
                sequences[index].m_processData.UnregisterSequence(sequences[index]);
                Sequence.ms_pool.Release(sequences[index]);
            }
        }        

        /// <summary>
        /// Copies every field of a_source into a pooled instance and registers it; the cell and
        /// clue arrays are new copies of the source's arrays.
        /// </summary>
        internal static Sequence ClonePooled(Sequence a_source)
        {
            Sequence cloneInstance = ms_pool.Acquire();

            cloneInstance.m_processData = a_source.m_processData;
            cloneInstance.m_processData.RegisterSequence(cloneInstance);
            cloneInstance.m_key = new Key(a_source.m_key);
            
            cloneInstance.m_cells = new CellModelWrapper[a_source.m_cells.Length];
            Array.Copy(a_source.m_cells, cloneInstance.m_cells, a_source.m_cells.Length);
            cloneInstance.m_clues = new ClueModelWrapper[a_source.m_clues.Length];
            if (a_source.m_clues.Length > 0)
            {
                Array.Copy(a_source.m_clues, cloneInstance.m_clues, a_source.m_clues.Length);
            }
            cloneInstance.m_isRootSequence = a_source.m_isRootSequence;
            cloneInstance.m_isBalanced = a_source.m_isBalanced;
            return cloneInstance;
        }

        /// <summary>
        /// Makes the same copy as ClonePooled, but the instance is created with new, is not
        /// registered and has no ProcessData, so it must not be passed to Release.
        /// </summary>
        internal static Sequence CloneNotPooled(Sequence a_source)
        {
            Sequence cloneInstance = new Sequence();

            cloneInstance.m_processData = null;
            cloneInstance.m_key = new Key(a_source.m_key);

            cloneInstance.m_cells = new CellModelWrapper[a_source.m_cells.Length];
            Array.Copy(a_source.m_cells, cloneInstance.m_cells, a_source.m_cells.Length);
            cloneInstance.m_clues = new ClueModelWrapper[a_source.m_clues.Length];
            if (a_source.m_clues.Length > 0)
            {
                Array.Copy(a_source.m_clues, cloneInstance.m_clues, a_source.m_clues.Length);
            }
            cloneInstance.m_isRootSequence = a_source.m_isRootSequence;
            cloneInstance.m_isBalanced = a_source.m_isBalanced;
            return cloneInstance;
        }
        #endregion StaticMethods


        /// <summary>
        /// Scans for the first cell still free for this sequence's color under FreeFlags.None. The
        /// sequence counts as completed only when the scan reaches the end, which is immediate for
        /// an empty cell array.
        /// </summary>
        internal bool IsCompleted()
        {
            int cellIndex = 0;
            while (cellIndex < this.cells.Length && this.cells[cellIndex].IsCellFree(this.color, CellModel.FreeFlags.None) == false)
            {
                cellIndex++;
            }
            return cellIndex == this.cells.Length;
        }
        #endregion

        #region StaticMethodStyle

        private static Sequence PoolCreate()
        {
            return new Sequence();
        }

        private static void PoolReset(Sequence a_sequence)
        {

        }

        private static void PoolRelease(Sequence a_sequence)
        {

        }

        #endregion StaticMethodStyle
    }
}

/*
 * Defines the solver's operation kinds (draw, mental draw, cross and split), each tagged with a
 * Tactic and carrying a point value. Points are computed once by ComputePoints. Each sealed
 * subclass calls it at the end of its own constructor, after its fields are set, so GetPoints
 * overrides can read them. IsEquivalent is a structural comparison: the base checks the tactic and
 * each subclass checks its own type and fields, so operations of different kinds never match.
 * GetLogInfo writes a one-line description that OperationTree's log output uses for every node.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Solver
{
    internal abstract class Operation
    {
        internal readonly Tactic tactic;
        /// <summary>
        /// Cached result of GetPoints; it stays 0 until a subclass constructor calls ComputePoints.
        /// </summary>
        private float m_points;

        internal float points { get { return m_points; } }

        internal abstract void GetLogInfo(ref StringBuilder message);

        protected Operation(Tactic a_tactic)
        {
            tactic = a_tactic;
        }

        /// <summary>
        /// The base check compares tactics only. Each override calls it first and then requires the
        /// same subclass and matching fields.
        /// </summary>
        internal virtual bool IsEquivalent(Operation a_operation)
        {
            return tactic == a_operation.tactic;
        }
        /// <summary>
        /// Must run after the subclass has set its fields. Called from the base constructor,
        /// SplitOperation.GetPoints would read a null subSequences array.
        /// </summary>
        protected void ComputePoints()
        {
            m_points = GetPoints();
        }

        /// <summary>
        /// The default value is the configured points for the tactic, read through API.config.
        /// </summary>
        protected virtual float GetPoints()
        {
            return API.config.GetTacticPoints(tactic);
        }
    }

    /// <summary>
    /// Wraps an existing DrawOperation together with one cell index in its block and a memory
    /// hierarchy value. The tactic is always Tactic.MentalDraw.
    /// </summary>
    internal sealed class MentalDrawOperation : Operation
    {
        internal readonly DrawOperation drawOperation;
        internal readonly int cellIndex;
        internal readonly int memoryHierarchy;

        internal MentalDrawOperation(DrawOperation a_drawOperation, int a_cellIndex, int a_memoryHierarchy)
            : base(Tactic.MentalDraw)
        {
            drawOperation = a_drawOperation;
            cellIndex = a_cellIndex;
            memoryHierarchy = a_memoryHierarchy;
            ComputePoints();
        }

        internal override void GetLogInfo(ref StringBuilder message)
        {
            // Writes MentalDraw, the wrapped draw's tactic, its color and the id of the cell at
            // cellIndex, in the form MentalDraw[tactic]:color[id].
            message.AppendFormat("{0}[{1}]:{2}[{3}]", Tactic.MentalDraw, drawOperation.tactic, drawOperation.color, drawOperation.cellBlock[cellIndex].id);
        }

        internal override bool IsEquivalent(Operation a_operation)
        {
            if (!base.IsEquivalent(a_operation))
            {
                return false;
            }

            if (a_operation is MentalDrawOperation)
            {
                var otherOperation = a_operation as MentalDrawOperation;
                // Equivalence also delegates to the wrapped draw. Two mental draws with the same
                // cell index but over different blocks therefore do not match.
                return (cellIndex == otherOperation.cellIndex) && (memoryHierarchy == otherOperation.memoryHierarchy) && drawOperation.IsEquivalent(otherOperation.drawOperation);
            }
            else
            {
                return false;
            }
        }
    }

    internal sealed class DrawOperation : Operation
    {
        internal readonly Sequence.CellBlock cellBlock;

        internal DrawOperation(Tactic a_tactic, Sequence.CellBlock a_cellBlock)
            : base(a_tactic)
        {
            // The block is rebuilt over the sequence from Sequence.CloneNotPooled, with the
            // caller's start index and count.
            cellBlock = new Sequence.CellBlock(Sequence.CloneNotPooled(a_cellBlock.parentSequence), a_cellBlock.startIndex, a_cellBlock.cellCount);
            ComputePoints();
        }

        internal byte color { get { return cellBlock.parentSequence.color; } }

        internal override void GetLogInfo(ref StringBuilder message)
        {
            // Output looks like tactic:color[id0, id1, ...], listing the id of every cell in the
            // block.
            message.AppendFormat("{0}:{1}[", tactic, color);
            for (int i = 0; i < cellBlock.cellCount; ++i)
            {
                message.AppendFormat("{0}{1}", i == 0 ? string.Empty : ", ", cellBlock[i].id);
            }
            message.AppendFormat("]");
        }

        internal override bool IsEquivalent(Operation a_operation)
        {
            if (!base.IsEquivalent(a_operation))
            {
                return false;
            }

            if (a_operation is DrawOperation)
            {
                var otherOperation = a_operation as DrawOperation;
                // Compares color, parent sequence key, start index and cell count only. Cell
                // contents are not compared, so two draws over the same span match regardless of
                // cell state.
                return (color == otherOperation.color) && (cellBlock.parentSequence.key == otherOperation.cellBlock.parentSequence.key &&
                    cellBlock.cellCount == otherOperation.cellBlock.cellCount && cellBlock.startIndex == otherOperation.cellBlock.startIndex);
            }
            else
            {
                return false;
            }
        }
    }
    /// <summary>
    /// Holds a cell index within a block plus a memory hierarchy value. The block's sequence is
    /// obtained the same way as in DrawOperation.
    /// </summary>
    internal sealed class CrossOperation : Operation
    {
        internal readonly int cellIndex;
        internal readonly Sequence.CellBlock cellBlock;
        internal readonly int memoryHierarchy;

        internal CrossOperation(Tactic a_tactic, int a_cellIndex, Sequence.CellBlock a_cellBlock, int a_memoryHierarchy)
            : base(a_tactic)
        {
            cellIndex = a_cellIndex;
            cellBlock = new Sequence.CellBlock(Sequence.CloneNotPooled(a_cellBlock.parentSequence), a_cellBlock.startIndex, a_cellBlock.cellCount);
            memoryHierarchy = a_memoryHierarchy;
            ComputePoints();
        }

        internal byte color { get { return cellBlock.parentSequence.color; } }

        internal override void GetLogInfo(ref StringBuilder message)
        {
            // Output looks like tactic:color - cellIndex in [id0, id1, ...].
            message.AppendFormat("{0}:{1} - {2} in [", tactic, color, cellIndex);
            for (int i = 0; i < cellBlock.cellCount; ++i)
            {
                message.AppendFormat("{0}{1}", i == 0 ? string.Empty : ", ", cellBlock[i].id);
            }
            message.AppendFormat("]");
        }

        internal override bool IsEquivalent(Operation a_operation)
        {
            if (!base.IsEquivalent(a_operation))
            {
                return false;
            }

            if (a_operation is CrossOperation)
            {
                var otherOperation = a_operation as CrossOperation;
                // The same span test as DrawOperation, plus equal cellIndex and memoryHierarchy.
                return (color == otherOperation.color) && (cellIndex == otherOperation.cellIndex) && (memoryHierarchy == otherOperation.memoryHierarchy) &&
                    (cellBlock.parentSequence.key == otherOperation.cellBlock.parentSequence.key && cellBlock.cellCount == otherOperation.cellBlock.cellCount &&
                        cellBlock.startIndex == otherOperation.cellBlock.startIndex);
            }
            else
            {
                return false;
            }
        }
    }

    internal sealed class SplitOperation : Operation
    {
        internal readonly Sequence[] subSequences;

        /// <summary>
        /// Every sub-sequence is taken through Sequence.CloneNotPooled into a new array of the same
        /// length. GetLogInfo expects at least one entry because it reads subSequences[0].
        /// </summary>
        internal SplitOperation(Tactic a_tactic, Sequence[] a_subSequences)
            : base(a_tactic)
        {
            subSequences = new Sequence[a_subSequences.Length];
            for (int i = 0; i < subSequences.Length; ++i)
            {
                subSequences[i] = Sequence.CloneNotPooled(a_subSequences[i]);
            }

            ComputePoints();
        }

        internal override void GetLogInfo(ref StringBuilder message)
        {
            // Prints the color of the first sub-sequence. Then, for each sub-sequence, it prints
            // its clues joined by '-' (with '?' for clues set as hidden) and its cell ids joined
            // by commas, e.g. tactic:color   {[3-?];[id0, id1]}.
            message.AppendFormat("{0}:{1}", tactic, subSequences[0].color);
            for (int subSequenceIndex = 0; subSequenceIndex < subSequences.Length; ++subSequenceIndex)
            {
                message.Append("   {[");
                for (int clueIndex = 0; clueIndex < subSequences[subSequenceIndex].clues.Length; ++clueIndex)
                {
                    if (clueIndex > 0)
                    {
                        message.Append("-");
                    }

                    message.Append(subSequences[subSequenceIndex].clues[clueIndex].isSetAsHidden ? "?" : subSequences[subSequenceIndex].clues[clueIndex].value.ToString());
                }
                message.Append("];[");
                for (int cellIndex = 0; cellIndex < subSequences[subSequenceIndex].cells.Length; ++cellIndex)
                {
                    if (cellIndex > 0)
                    {
                        message.Append(", ");
                    }

                    message.Append(subSequences[subSequenceIndex].cells[cellIndex].id);
                }
                message.Append("]}");
            }
        }

        internal override bool IsEquivalent(Operation a_operation)
        {
            if (!base.IsEquivalent(a_operation))
            {
                return false;
            }

            if (a_operation is SplitOperation)
            {
                var otherOperation = a_operation as SplitOperation;

                // Sub-sequences are compared position by position: key, balance flag, cell and
                // clue counts, each cell id, and each clue's first and last cell ids. Clue values
                // are not compared. Every loop stops as soon as a mismatch clears isEquivalent.
                bool isEquivalent =
                    subSequences.Length == otherOperation.subSequences.Length;

                for (int subSequenceIndex = 0; subSequenceIndex < subSequences.Length && isEquivalent; ++subSequenceIndex)
                {
                    isEquivalent &= subSequences[subSequenceIndex].key == otherOperation.subSequences[subSequenceIndex].key &&
                        subSequences[subSequenceIndex].isBalanced == otherOperation.subSequences[subSequenceIndex].isBalanced &&
                        subSequences[subSequenceIndex].cells.Length == otherOperation.subSequences[subSequenceIndex].cells.Length &&
                        subSequences[subSequenceIndex].clues.Length == otherOperation.subSequences[subSequenceIndex].clues.Length;

                    for (int cellIndex = 0; cellIndex < subSequences[subSequenceIndex].cells.Length && isEquivalent; ++cellIndex)
                    {
                        isEquivalent &= subSequences[subSequenceIndex].cells[cellIndex].id == otherOperation.subSequences[subSequenceIndex].cells[cellIndex].id;
                    }

                    for (int clueIndex = 0; clueIndex < subSequences[subSequenceIndex].clues.Length && isEquivalent; ++clueIndex)
                    {
                        isEquivalent &= subSequences[subSequenceIndex].clues[clueIndex].firstCell.id == otherOperation.subSequences[subSequenceIndex].clues[clueIndex].firstCell.id &&
                            subSequences[subSequenceIndex].clues[clueIndex].lastCell.id == otherOperation.subSequences[subSequenceIndex].clues[clueIndex].lastCell.id;
                    }
                }

                return isEquivalent;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Starts from the configured points and scales them for SplitByDeadCell according to how
        /// the clues fit into the sub-sequences. Any path that reaches no multiplier returns the
        /// configured value unchanged.
        /// </summary>
        protected override float GetPoints()
        {
            float points = base.GetPoints();
            // Only the SplitByDeadCell tactic is scaled; other tactics keep their configured points.
            if (tactic == Tactic.SplitByDeadCell)
            {
                // Within SplitByDeadCell, a split that yields a single sub-sequence always gets
                // the reduction.
                if (subSequences.Length == 1)
                {
                    points *= API.config.splitByDeadCellReduction;
                }
                else
                {
                    // compute max size and max clue
                    int maxSubSequenceSize = 0;
                    for (int subSequence = 0; subSequence < subSequences.Length; ++subSequence)
                    {
                        // Each clue contributes 0 when done, 1 when hidden and its value
                        // otherwise, so the result is the largest remaining clue rather than a
                        // cell count. Example: clues {3 done, 2} and {4 hidden} give 0, 2 and 1,
                        // so the maximum is 2.
                        maxSubSequenceSize = Mathf.Max(maxSubSequenceSize, Mathf.Max(Array.ConvertAll(subSequences[subSequence].clues, item => (item.isDone ? 0 : (item.isHidden ? 1 : item.value)))));
                    }

                    // compute number of subSequence with the max length
                    int maxLengthSubSequenceCount = 0;
                    for (int subSequence = 0; subSequence < subSequences.Length; ++subSequence)
                    {
                        int nonDoneClueCount = Tools.CountIf(subSequences[subSequence].clues, item => !item.isDone);
                        // A sub-sequence counts only if it still has an unfinished clue and at
                        // least as many cells as that largest clue.
                        if (nonDoneClueCount > 0 && subSequences[subSequence].cells.Length >= maxSubSequenceSize)
                        {
                            maxLengthSubSequenceCount++;
                        }
                    }

                    // Example: [3] over 5 cells and [2] over 2 cells give a maximum of 3 and a
                    // count of 1, so the 1-sub multiplier applies. If both had at least 3 cells,
                    // the count would be 2 and the points would stay unchanged. A maximum of 0
                    // arises only when every clue is done or has value 0.
                    if (maxSubSequenceSize == 0)
                    {
                        points *= API.config.splitByDeadCellReduction;
                    }
                    else if (maxLengthSubSequenceCount == 1)
                    {
                        points *= API.config.splitByDeadCell1SubForMaxClue;
                    }
                }
            }

            return points;
        }
    }
}

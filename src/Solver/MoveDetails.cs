/*
 * Represents one solver move: a tree of operations tied to a single row or column sequence key,
 * ending in a draw over a block of cells. It also merges moves that act on the same sequence. The
 * public constructor builds a chain-shaped OperationTree from an operation array and takes its
 * cell block from the last operation; the private constructor is used only by TryMerge. Both Merge
 * overloads go through TryMerge, which combines the draw blocks through Tools.MergeDrawnCellBlock
 * and grafts the second move's operation tree into the first. drawnCells is recomputed from the
 * block for each new instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solver
{
    internal class MoveDetails
    {
        internal readonly OperationTree operations;
        internal readonly Sequence.Key sequenceKey;
        /// <summary>
        /// Cells of drawOperationCellBlock that IsCellFree accepts, computed once per instance by
        /// ComputeDrawnCells.
        /// </summary>
        internal readonly CellModelWrapper[] drawnCells;

        internal readonly Sequence.CellBlock drawOperationCellBlock;

        /// <summary>
        /// Requires a non-empty array whose last element is a DrawOperation. An empty array fails
        /// on the index, and any other last type fails on the cellBlock access after the as-cast.
        /// </summary>
        internal MoveDetails(ProcessData processData, Sequence.Key a_sequenceKey, Operation[] a_operations)
        {
            operations = new OperationTree(a_operations);
            sequenceKey = a_sequenceKey;
            Operation lastOperation = a_operations[a_operations.Length - 1];
            var sourceCellBlock = (lastOperation as DrawOperation).cellBlock;
            // The block is rebuilt over the sequence returned by Sequence.CloneNotPooled, with the
            // same start index and cell count as the draw operation's block.
            drawOperationCellBlock = new Sequence.CellBlock(Sequence.CloneNotPooled(sourceCellBlock.parentSequence), sourceCellBlock.startIndex, sourceCellBlock.cellCount);
            drawnCells = this.ComputeDrawnCells(processData);
        }

        /// <summary>
        /// Used by TryMerge. The supplied tree is stored as given, so the new move shares it with
        /// the move it was taken from.
        /// </summary>
        private MoveDetails(ProcessData processData, Sequence.Key a_sequenceKey, Sequence.CellBlock a_cellBlock, OperationTree a_operationTree)
        {
            operations = a_operationTree;
            sequenceKey = a_sequenceKey;
            this.drawOperationCellBlock = a_cellBlock;
            drawnCells = this.ComputeDrawnCells(processData);
        }

        internal bool isSequenceInRow { get { return sequenceKey.isRow; } }

        internal int sequenceIndex { get { return sequenceKey.index; } }

        internal byte color { get { return sequenceKey.color; } }

        internal float CalculateTacticPoints()
        {
            float tacticPoints = 0;
            // Sums the cached points of each node in depth-first order. After a merge, a common
            // prefix is a single node and so is counted once.
            Operation[] operationsList = this.operations.Flatten();
            for (int i = 0; i < operationsList.Length; ++i)
            {
                tacticPoints += operationsList[i].points;
            }

            return tacticPoints;
        }

        /// <summary>
        /// Repeats full pairwise passes until a pass makes no merge. This retries a move that could
        /// not join an earlier entry before that entry grew.
        /// </summary>
        internal static void Merge(ProcessData processData, ref List<MoveDetails> moveDetailsList)
        {
            bool moveMerged;
            do
            {
                moveMerged = false;
                for (int movesCount = 0; movesCount < moveDetailsList.Count - 1; ++movesCount)
                {
                    int movesCount2 = movesCount + 1;
                    while (movesCount2 < moveDetailsList.Count)
                    {
                        MoveDetails mergedMove;
                        if (TryMerge(processData, moveDetailsList[movesCount], moveDetailsList[movesCount2], out mergedMove))
                        {
                            // The later index is removed first so that movesCount still points at
                            // the first move, which the merged move then replaces. movesCount2 is
                            // not advanced because the next candidate has shifted into that slot.
                            moveDetailsList.RemoveAt(movesCount2);
                            moveDetailsList.RemoveAt(movesCount);
                            moveDetailsList.Insert(movesCount, mergedMove);

                            moveMerged = true;
                        }
                        else
                        {
                            ++movesCount2;
                        }
                    }
                }
            } while (moveMerged);
        }

        /// <summary>
        /// Lazy variant that only merges neighbours in the given order. Each move is folded into
        /// the running merged move until TryMerge fails, and then the running move is yielded.
        /// Example: for A, B, C where only A and B merge, it yields AB then C. An empty input
        /// yields nothing.
        /// </summary>
        internal static IEnumerable<MoveDetails> Merge(ProcessData processData, IEnumerable<MoveDetails> collection)
        {
            IEnumerator<MoveDetails> collectionEnumerator = collection.GetEnumerator();
            MoveDetails previousMove = null;
            while (collectionEnumerator.MoveNext())
            {
                MoveDetails newMove = collectionEnumerator.Current;
                if (previousMove != null)
                {
                    MoveDetails mergedMove;
                    if (TryMerge(processData, previousMove, newMove, out mergedMove))
                    {
                        previousMove = mergedMove;
                    }
                    else
                    {
                        yield return previousMove;
                        previousMove = newMove;
                    }
                }
                else
                {
                    previousMove = newMove;
                }
            }

            if (previousMove != null)
            {
                yield return previousMove;
            }
        }

        private static bool TryMerge(ProcessData processData, MoveDetails first, MoveDetails second, out MoveDetails merged)
        {
            // Only moves with the same sequence key are candidates, and the two blocks are passed
            // in ascending startIndex order.
            if (first.sequenceKey == second.sequenceKey)
            {
                int mergedSize = first.drawOperationCellBlock.cellCount + second.drawOperationCellBlock.cellCount;
                List<Sequence.CellBlock> mergedCellBlocks = new List<Sequence.CellBlock>(mergedSize);

                if (first.drawOperationCellBlock.startIndex <= second.drawOperationCellBlock.startIndex)
                {
                    mergedCellBlocks.Add(first.drawOperationCellBlock);
                    mergedCellBlocks.Add(second.drawOperationCellBlock);
                }
                else
                {
                    mergedCellBlocks.Add(second.drawOperationCellBlock);
                    mergedCellBlocks.Add(first.drawOperationCellBlock);
                }

                // On success the merged block is read from index 0. The first move's tree is
                // changed in place by AddTree and handed to the new move, so both refer to the
                // same tree afterwards. AddTree is not called when the blocks do not merge.
                if (Tools.MergeDrawnCellBlock(ref mergedCellBlocks))
                {
                    first.operations.AddTree(second.operations);

                    merged = new MoveDetails(processData, first.sequenceKey, mergedCellBlocks[0], first.operations);
                    return true;
                }
            }
            merged = null;
            return false;
        }

        /// <summary>
        /// Keeps, in block order, each cell that IsCellFree accepts for the parent sequence's color
        /// with CellModel.FreeFlags.TestSpecials. An empty block gives an empty array.
        /// </summary>
        private CellModelWrapper[] ComputeDrawnCells(ProcessData processData)
        {
            var drawnCellList = new List<CellModelWrapper>();
            for (int currentCell = 0; currentCell < this.drawOperationCellBlock.cellCount; ++currentCell)
            {
                if (this.drawOperationCellBlock[currentCell].IsCellFree(this.drawOperationCellBlock.parentSequence.color, CellModel.FreeFlags.TestSpecials))
                {
                    drawnCellList.Add(this.drawOperationCellBlock[currentCell]);
                }
            }
            return drawnCellList.ToArray();
        }
    }
}

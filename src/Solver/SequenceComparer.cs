/*
 * Orders sequences so the ones to examine first come earlier, where a negative result places lhs
 * first. Completed sequences always sort after uncompleted ones. Among uncompleted ones, when a
 * heat map has been set, the smaller maximum heat and then the smaller heat sum come first, with
 * ties falling back to the heuristic order. Without a heat map, a higher heuristic times last-move
 * weight comes first, and that weight reads the last step move and grid model of the ProcessData
 * given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using UnityEngine;

namespace Solver
{
    internal class SequenceComparer : IComparer<Sequence>
    {
        private readonly ProcessData m_processData;

        /// <summary>
        /// Null until assigned through heatMap; while it is null, DoCompare uses only the heuristic
        /// path.
        /// </summary>
        private HeatMap m_heatMap;

        internal SequenceComparer(ProcessData processData)
        {
            m_processData = processData;
        }

        int IComparer<Sequence>.Compare(Sequence lhs, Sequence rhs)
        {
            return DoCompare(lhs, rhs);
        }

        internal HeatMap heatMap
        {
            set
            {
                m_heatMap = value;
            }
        }

        internal int DoCompare(Sequence lhs, Sequence rhs)
        {
            bool isLhsCompleted = lhs.IsCompleted();
            bool isRhsCompleted = rhs.IsCompleted();

            if (isLhsCompleted == true && isRhsCompleted == true)
            {
                return 0;
            }
            if (isLhsCompleted == true && isRhsCompleted == false)
            {
                return 1;
            }
            if (isLhsCompleted == false && isRhsCompleted == true)
            {
                return -1;
            }

            if (m_heatMap == null)
            {
                return DoCompareWithoutHeatMap(lhs, rhs);
            }
            return DoCompareWithHeatMap(lhs, rhs);
        }

        /// <summary>
        /// Marked Conditional, so calls to this method and to StopLogging are removed unless
        /// DEBUG_SOLVER_SEQ is defined; both bodies are empty.
        /// </summary>
        [Conditional("DEBUG_SOLVER_SEQ")]
        internal void StartLogging()
        {

        }

        [Conditional("DEBUG_SOLVER_SEQ")]
        internal void StopLogging(lwMultiSet<Sequence>[] orderedSequences)
        {

        }

        /// <summary>
        /// Orders by heuristic times last-move weight, highest first. Example: lhs heuristic 0.5
        /// with weight 2 gives 1.0, and rhs 0.8 with weight 1 gives 0.8, so the result is -1 and
        /// lhs comes first.
        /// </summary>
        private int DoCompareWithoutHeatMap(Sequence lhs, Sequence rhs)
        {
            float lhsHeuristic = this.GetHeuristic(lhs);
            float lhsLastMoveWeight = this.LastMoveWeight(lhs);
            float rhsHeuristic = this.GetHeuristic(rhs);
            float rhsLastMoveWeight = this.LastMoveWeight(rhs);

            float lhsTotalWeight = lhsHeuristic * (lhsLastMoveWeight);
            float rhsTotalWeight = rhsHeuristic * (rhsLastMoveWeight);

            if (lhsTotalWeight < rhsTotalWeight)
            {
                return 1;
            }
            if (lhsTotalWeight > rhsTotalWeight)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Orders by heat, lowest first: the sequence whose hottest entry is lower comes first,
        /// equal maxima are decided by the heat sum, and remaining ties go to
        /// DoCompareWithoutHeatMap.
        /// </summary>
        private int DoCompareWithHeatMap(Sequence lhs, Sequence rhs)
        {
            float[] lhsHeatMap = this.m_heatMap[lhs.key];
            float[] rhsHeatMap = this.m_heatMap[rhs.key];

            float lhsMaxScore = Mathf.Max(lhsHeatMap);
            float rhsMaxScore = Mathf.Max(rhsHeatMap);

            if (lhsMaxScore < rhsMaxScore)
            {
                return -1;
            }
            if (lhsMaxScore > rhsMaxScore)
            {
                return 1;
            }


            float lhsHeatMapSum = Tools.Sum(lhsHeatMap);
            float rhsHeatMapSum = Tools.Sum(rhsHeatMap);

            if (lhsHeatMapSum < rhsHeatMapSum)
            {
                return -1;
            }
            if (lhsHeatMapSum > rhsHeatMapSum)
            {
                return 1;
            }

            return DoCompareWithoutHeatMap(lhs, rhs);
        }

        /// <summary>
        /// Score = max(sum of clue lengths minus drawn cells of this color, number of clues not
        /// done) divided by cells that are neither drawn nor visibly dead, with hidden clues
        /// counted as length 1. Example: clues 3 and 2, neither done, with one cell already in this
        /// color and four open cells give max(5 - 1, 2) / 4 = 1.0. Drawn cells of another color
        /// count toward neither total.
        /// </summary>
        private float GetHeuristic(Sequence sequence)
        {
            int targetHeuristic = 0;
            int clueCountHeuristic = 0;
            for(int clueIndex = 0;clueIndex < sequence.clues.Length;clueIndex++)
            {
                targetHeuristic += (sequence.clues[clueIndex].isHidden == true) ? 1 : sequence.clues[clueIndex].value;

                if (sequence.clues[clueIndex].isDone == false)
                {
                    clueCountHeuristic += 1;
                }
            }
            int colorCount = 0;
            int emptyCellCount = 0;
            for (int cellIndex = 0; cellIndex < sequence.cells.Length; cellIndex++)
            {
                if (sequence.cells[cellIndex].isDrawn == true)
                {
                    if (sequence.cells[cellIndex].colorIndex == sequence.color)
                    {
                        colorCount += 1;
                    }
                }
                else if (sequence.cells[cellIndex].IsVisiblyDead(sequence.color) == false)
                {
                    emptyCellCount += 1;
                }
            }
            
            float heuristic = Mathf.Max(targetHeuristic - colorCount, clueCountHeuristic) / (float)emptyCellCount;
            return heuristic;
        }

        /// <summary>
        /// Returns 1 unless the config option is on and a last step move exists. A sequence with
        /// the same orientation as that move gets lastMoveSameSequenceWeight only when its index
        /// equals the move's sequenceIndex. An orthogonal sequence gets
        /// lastMoveOrthogonalSequenceWeight when one of its cells has the same GetSequenceIndex
        /// value, taken along this sequence's orientation, as one of the move's drawn cells.
        /// </summary>
        private float LastMoveWeight(Sequence sequence)
        {
            if (API.config.useLastMoveToSortSequences == true && m_processData.lastStepMove != null)
            {
                bool operationSequenceIsInRow = m_processData.lastStepMove.isSequenceInRow;
                if (sequence.isRow != operationSequenceIsInRow)
                {
                    CellModelWrapper[] operationCells = m_processData.lastStepMove.drawnCells;
                    // Positions of the move's drawn cells, mapped the same way as this sequence's
                    // cells below so the two sets can be compared.
                    HashSet<int> sequenceIndexThatContainsOperationCell = new HashSet<int>();
                    for (int operationCellIndex = 0; operationCellIndex < operationCells.Length; operationCellIndex++)
                    {
                        int sequenceIndex = m_processData.gridModel.GetSequenceIndex(sequence.isRow, operationCells[operationCellIndex].id);
                        sequenceIndexThatContainsOperationCell.Add(sequenceIndex);
                    }

                    int cellIndex = 0;
                    while (cellIndex < sequence.cells.Length && sequenceIndexThatContainsOperationCell.Contains(m_processData.gridModel.GetSequenceIndex(sequence.isRow, sequence.cells[cellIndex].id)) == false)
                    {
                        cellIndex++;
                    }

                    if (cellIndex < sequence.cells.Length)
                    {
                        return API.config.lastMoveOrthogonalSequenceWeight;
                    }
                }
                else if (sequence.index == m_processData.lastStepMove.sequenceIndex)
                {
                    return API.config.lastMoveSameSequenceWeight;
                }
            }
            return 1;
        }
    }
}

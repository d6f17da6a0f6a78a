/*
 * Static helpers for the solver. Small array routines sum, count and filter values.
 * SortSubSequences orders split results with the ProcessData's sequence comparer, and
 * MergeDrawnCellBlock joins blocks of one sequence when no free cell lies between them.
 * GetClueBlocks and ComputeMinimalSpace work out where clues can be placed, while
 * GetSequenceOnSameDomain narrows a sequence to another sequence's cell range by replaying split
 * tactics already processed in the current step. IsPotentialBestMoveBetterThanBestMove ranks two
 * candidate moves through a fixed chain of comparison functions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solver
{
    internal static class Tools
    {
        #region StaticFunction

        #region Arrays

        internal static int Sum(int[] array)
        {
            return Sum(array, 0, array.Length);
        }

        /// <summary>
        /// Sums count elements from startIndex; count 0 gives 0, and a range past the end throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static int Sum(int[] array, int startIndex, int count)
        {
            int sum = 0;
            for (int index = startIndex; index < startIndex + count; index++)
            {
                sum += array[index];
            }
            return sum;
        }

        internal static float Sum(float[] array)
        {
            return Sum(array, 0, array.Length);
        }

        internal static float Sum(float[] array, int startIndex, int count)
        {
            float sum = 0;
            for (int index = startIndex; index < startIndex + count; index++)
            {
                sum += array[index];
            }
            return sum;
        }

        /// <summary>
        /// Projects every element through getter into a temporary array, then sums that array; an
        /// empty array gives 0.
        /// </summary>
        internal static int SumValues<T>(T[] array, Func<T, int> getter)
        {
            int[] intArray = Array.ConvertAll(array, new Converter<T, int>(getter));
            return Sum(intArray);
        }

        internal static float SumValues<T>(T[] array, Func<T, float> getter)
        {
            float[] intArray = Array.ConvertAll(array, new Converter<T, float>(getter));
            return Sum(intArray);
        }

        internal static int CountIf<T>(T[] array, Func<T, bool> predicate)
        {
            int count = 0;
            for (int index = 0; index < array.Length; index++)
            {
                if (predicate(array[index]) == true)
                {
                    count += 1;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns a new array without the matching elements and leaves the input untouched. The
        /// index only advances past kept elements, so runs of matches are all removed: [1, 2, 2, 3]
        /// with x == 2 gives [1, 3].
        /// </summary>
        internal static T[] RemoveIf<T>(T[] array, Func<T, bool> predicate)
        {
            List<T> list = new List<T>(array);
            int index = 0;
            while (index < list.Count)
            {
                if (predicate(list[index]) == true)
                {
                    list.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }
            return list.ToArray();
        }

        #endregion Arrays

        /// <summary>
        /// Bubble sort driven by the sequence comparer. A positive result swaps a pair, together
        /// with its additional split operations when there are any.
        /// </summary>
        internal static void SortSubSequences(ProcessData processData, ref Sequence[] subSequences, ref Operation[][] additionalSplitOperations)
        {
            // Nothing needs ordering with fewer than two entries. When additionalSplitOperations
            // is given, it must be at least as long as subSequences, because its entries are
            // swapped at the same indexes.
            if (subSequences.Length <= 1)
            {
                return;
            }
            bool isSortingStillNecessary = true;
            while (isSortingStillNecessary == true)
            {
                // Passes repeat until one makes no swap; with DoCompare, this moves completed
                // sub-sequences to the end.
                isSortingStillNecessary = false;
                for (int index = 0; index < subSequences.Length - 1; index++)
                {
                    int comparison = processData.sequenceComparer.DoCompare(subSequences[index], subSequences[index + 1]);
                    if (comparison > 0)
                    {
                        Sequence saveSubSequence = subSequences[index];
                        subSequences[index] = subSequences[index + 1];
                        subSequences[index + 1] = saveSubSequence;
                        if (additionalSplitOperations != null)
                        {
                            Operation[] saveOperations = additionalSplitOperations[index];
                            additionalSplitOperations[index] = additionalSplitOperations[index + 1];
                            additionalSplitOperations[index + 1] = saveOperations;
                        }

                        isSortingStillNecessary = true;
                    }
                }
            }
        }

        /// <summary>
        /// Merges runs of neighbouring blocks in blockList, which must hold at least one block, all
        /// from the same parent sequence and expected in increasing order. A run ends where a gap
        /// holds a cell free for the first block's color (TestSpecials); blocks with no such cell
        /// between them, touching blocks included, become one block from the run's first start to
        /// its last end. Returns false and leaves blockList as is when nothing merged; otherwise
        /// blockList is replaced by a new list.
        /// </summary>
        internal static bool MergeDrawnCellBlock(ref List<Sequence.CellBlock> blockList)
        {
            Sequence parentSequence = blockList[0].parentSequence;
            // Free cells in the gaps are judged against the color drawn in the first block's first
            // cell.
            byte color = parentSequence.cells[blockList[0].startIndex].colorIndex;
            int lastBlockIndex = blockList.Count - 1;
            List<Sequence.CellBlock> mergedBlockList = null;
            int mergedBlockStartIndex = 0;

            for (int blockIndex = 0; blockIndex < lastBlockIndex; blockIndex++)
            {
                int start = blockList[blockIndex].stopIndex + 1;
                int stop = blockList[blockIndex + 1].startIndex;

                bool isCellBlockMergeable = false;
                // Stops at the first free cell; an empty gap between touching blocks leaves the
                // flag false.
                for (int cellIndex = start; isCellBlockMergeable == false && cellIndex < stop; cellIndex++)
                {
                    isCellBlockMergeable = parentSequence.cells[cellIndex].IsCellFree(color, CellModel.FreeFlags.TestSpecials);
                }

                // A free cell closes the run from mergedBlockStartIndex to blockIndex. Example:
                // take blocks 0-1, 3-3 and 6-7, where cell 2 is not free but cell 4 or 5 is. At
                // blockIndex 1 the run 0..1 closes as one block of cells 0-3, and after the loop
                // the lone block 6-7 is added, giving two blocks and true.
                if (isCellBlockMergeable == true)
                {
                    if (mergedBlockStartIndex == blockIndex)
                    {
                        if (mergedBlockList != null)
                        {
                            mergedBlockList.Add(blockList[mergedBlockStartIndex]);
                        }
                    }
                    else
                    {
                        // The first real merge creates the output list and back-fills the earlier
                        // blocks; these were single-block runs left unrecorded while the list was
                        // null.
                        if (mergedBlockList == null)
                        {
                            mergedBlockList = new List<Sequence.CellBlock>();
                            for (int mergedIndex = 0; mergedIndex < mergedBlockStartIndex; mergedIndex++)
                            {
                                mergedBlockList.Add(blockList[mergedIndex]);
                            }
                        }
                        // The length runs from the run's first start to the end of block
                        // blockIndex: its startIndex + cellCount minus the run's first start.
                        mergedBlockList.Add(new Sequence.CellBlock(parentSequence, blockList[mergedBlockStartIndex].startIndex, blockList[blockIndex].startIndex + blockList[blockIndex].cellCount - blockList[mergedBlockStartIndex].startIndex));
                    }
                    // The next run starts at the block after the gap.
                    mergedBlockStartIndex = blockIndex + 1;
                }
            }


            // The last run is closed the same way after the loop.
            if (mergedBlockStartIndex == lastBlockIndex)
            {
                if (mergedBlockList != null)
                {
                    mergedBlockList.Add(blockList[mergedBlockStartIndex]);
                }
            }
            else
            {
                // As in the loop, the prefix before the open run is copied only when no list exists yet.
                if (mergedBlockList == null)
                {
                    mergedBlockList = new List<Sequence.CellBlock>();
                    for (int mergedIndex = 0; mergedIndex < mergedBlockStartIndex; mergedIndex++)
                    {
                        mergedBlockList.Add(blockList[mergedIndex]);
                    }
                }
                mergedBlockList.Add(new Sequence.CellBlock(parentSequence, blockList[mergedBlockStartIndex].startIndex, blockList[lastBlockIndex].startIndex + blockList[lastBlockIndex].cellCount - blockList[mergedBlockStartIndex].startIndex));
            }


            // No run of two or more blocks was found.
            if (mergedBlockList == null)
            {
                return false;
            }

            blockList = mergedBlockList;
            return true;
        }

        /// <summary>
        /// With an empty array, lastClueIndex is -1 and the result is -1.
        /// </summary>
        internal static int ComputeMinimalSpace(ClueModelWrapper[] clues)
        {
            return ComputeMinimalSpace(clues, 0, clues.Length - 1);
        }

        /// <summary>
        /// Shortest stretch that clues firstClueIndex..lastClueIndex need: their lengths (hidden
        /// clues as 1) plus one separating cell between each neighbouring pair. Example: clues 3,
        /// 1, 2 need 6 + 2 = 8 cells.
        /// </summary>
        internal static int ComputeMinimalSpace(ClueModelWrapper[] clues, int firstClueIndex, int lastClueIndex)
        {
            int minimalSpace = lastClueIndex - firstClueIndex;
            for (int clueIndex = firstClueIndex; clueIndex <= lastClueIndex; clueIndex++)
            {
                minimalSpace += (clues[clueIndex].isHidden == true) ? 1 : clues[clueIndex].value;
            }
            return minimalSpace;
        }

        /// <summary>
        /// Returns, in order, the positions in cellsBlocks of every block whose cell window holds
        /// searchedCell, matched with ==; the result is empty when none does.
        /// </summary>
        internal static int[] GetCellBlockIndexesThatContainCellModel(Sequence.CellBlock[] cellsBlocks, CellModelWrapper searchedCell)
        {
            List<int> indexes = new List<int>();
            for (int index = 0; index < cellsBlocks.Length; index++)
            {
                int sequenceIndex = Array.FindIndex(cellsBlocks[index].parentSequence.cells, cellsBlocks[index].startIndex, cellsBlocks[index].cellCount, (CellModelWrapper item) => { return item == searchedCell; });
                if (sequenceIndex != -1)
                {
                    indexes.Add(index);
                }
            }
            return indexes.ToArray();
        }

        /// <summary>
        /// Gives each clue the widest cell window it can occupy. A forward pass packs clues as far
        /// left as possible inside stretches of cells not visibly dead for this color, and a
        /// backward pass packs them as far right as possible. Clue i's block runs from its leftmost
        /// start to its rightmost end, and hidden clues count as length 1. Example: six open cells
        /// with clues 2, 1 give leftmost starts 0 and 3 and rightmost ends 3 and 5, so blocks 0-3
        /// and 3-5.
        /// </summary>
        internal static Sequence.CellBlock[] GetClueBlocks(Sequence a_sequence)
        {
            int cellIndex = 0;
            int clueIndex = 0;
            int[] clueStartIndexInSequence = new int[a_sequence.clues.Length];
            while (clueIndex < a_sequence.clues.Length)
            {
                // Skips dead cells, then finds the end of the live stretch; cellCountBeforeDead
                // ends one past that stretch.
                while (cellIndex < a_sequence.cells.Length && a_sequence.cells[cellIndex].IsVisiblyDead(a_sequence.color) == true)
                {
                    cellIndex++;
                }
                int cellCountBeforeDead = cellIndex;
                while (cellCountBeforeDead < a_sequence.cells.Length && a_sequence.cells[cellCountBeforeDead].IsVisiblyDead(a_sequence.color) == false)
                {
                    cellCountBeforeDead++;
                }
                int cellCount = cellCountBeforeDead - cellIndex;
                int clueLength = (a_sequence.clues[clueIndex].isHidden == true) ? 1 : a_sequence.clues[clueIndex].value;
                // Places clues in this stretch while they fit; a clue that does not fit moves on
                // to the next stretch.
                while (clueIndex < a_sequence.clues.Length && cellCount >= clueLength)
                {
                    int expand = 0;
                    // A non-hidden clue is pushed right by the number of cells just after it that
                    // are already drawn in this color, so its placement covers those cells instead
                    // of ending beside them.
                    if (a_sequence.clues[clueIndex].isHidden == false)
                    {
                        for (int index = cellIndex + clueLength; index < cellCountBeforeDead && a_sequence.cells[index].isDrawn == true && a_sequence.cells[index].colorIndex == a_sequence.color; index++)
                        {
                            expand++;
                        }
                    }
                    clueStartIndexInSequence[clueIndex] = cellIndex + expand;
                    // The extra 1 reserves the separating cell before the next clue.
                    cellIndex += 1 + clueLength + expand;
                    cellCount -= 1 + clueLength + expand;

                    clueIndex += 1;
                    if (clueIndex < a_sequence.clues.Length)
                    {
                        clueLength = (a_sequence.clues[clueIndex].isHidden == true) ? 1 : a_sequence.clues[clueIndex].value;
                    }
                }
                // Any space left in the stretch is dropped, and scanning resumes at the dead cell
                // that ends it.
                cellIndex = cellCountBeforeDead;
            }

            cellIndex = a_sequence.cells.Length - 1;
            clueIndex = a_sequence.clues.Length - 1;
            int[] clueStopIndexInSequence = new int[a_sequence.clues.Length];
            // Mirrors the forward pass, walking from the end: cellCountBeforeDead here is one
            // before the live stretch, and clue ends are pulled left over drawn cells of this
            // color.
            while (clueIndex >= 0)
            {
                while (cellIndex >= 0 && a_sequence.cells[cellIndex].IsVisiblyDead(a_sequence.color) == true)
                {
                    cellIndex--;
                }
                int cellCountBeforeDead = cellIndex;
                while (cellCountBeforeDead >= 0 && a_sequence.cells[cellCountBeforeDead].IsVisiblyDead(a_sequence.color) == false)
                {
                    cellCountBeforeDead--;
                }
                int cellCount = cellIndex - cellCountBeforeDead;
                int clueLength = (a_sequence.clues[clueIndex].isHidden == true) ? 1 : a_sequence.clues[clueIndex].value;
                while (clueIndex >= 0 && cellCount >= clueLength)
                {
                    int expand = 0;
                    if (a_sequence.clues[clueIndex].isHidden == false)
                    {
                        for (int index = cellIndex - clueLength; index > cellCountBeforeDead && a_sequence.cells[index].isDrawn == true && a_sequence.cells[index].colorIndex == a_sequence.color; index--)
                        {
                            expand++;
                        }
                    }
                    clueStopIndexInSequence[clueIndex] = cellIndex - expand;
                    cellIndex -= 1 + clueLength + expand;
                    cellCount -= 1 + clueLength + expand;

                    clueIndex -= 1;
                    if (clueIndex >= 0)
                    {
                        clueLength = (a_sequence.clues[clueIndex].isHidden == true) ? 1 : a_sequence.clues[clueIndex].value;
                    }
                }
                cellIndex = cellCountBeforeDead;
            }

            Sequence.CellBlock[] clueBlocks = new Sequence.CellBlock[a_sequence.clues.Length];
            clueIndex = 0;
            while (clueIndex < clueBlocks.Length)
            {
                // The length is the rightmost end + 1 - the leftmost start.
                clueBlocks[clueIndex] = new Sequence.CellBlock(a_sequence, clueStartIndexInSequence[clueIndex], (clueStopIndexInSequence[clueIndex] + 1 - clueStartIndexInSequence[clueIndex]));
                clueIndex++;
            }
            return clueBlocks;
        }

        /// <summary>
        /// Fetches the current step's sequence for sequenceKey. When it spans more cells than
        /// sequenceDomain, it is narrowed to the domain's first and last positions, given by
        /// GetSequenceIndex along the other orientation; otherwise it is returned unchanged with an
        /// empty operation list. The narrowed result may be null.
        /// </summary>
        internal static Sequence GetSequenceOnSameDomain(ProcessData processData, Sequence sequenceDomain, Sequence.Key sequenceKey, out List<Operation> splitOperationsUsed)
        {
            Sequence sequence = processData.currentStep.GetSequence(sequenceKey);
            if (sequence.cells.Length > sequenceDomain.cells.Length)
            {
                int firstCellIndex = processData.gridModel.GetSequenceIndex(!sequenceDomain.isRow, sequenceDomain.cells[0].id);
                int lastCellIndex = processData.gridModel.GetSequenceIndex(!sequenceDomain.isRow, sequenceDomain.cells[sequenceDomain.cells.Length - 1].id);
                sequence = GetSequenceOnSameDomain(processData, sequenceDomain.key, firstCellIndex, lastCellIndex, sequenceKey, out splitOperationsUsed);
            }
            else
            {
                splitOperationsUsed = new List<Operation>();
            }
            return sequence;
        }

        /// <summary>
        /// Returns the sequence for sequenceKey restricted to positions
        /// firstCellDomainIndex..lastCellDomainIndex, measured along the orientation opposite to
        /// sequenceReferenceKey. If it already spans exactly that range, it is returned as is.
        /// Otherwise each split tactic processed for the reference sequence in the current step is
        /// re-run on it, until one yields balanced outer sub-sequences whose ends match the domain
        /// or fall one cell inside it. The result is then a new pooled sequence, with the split and
        /// its extra operations in splitOperationsUsed; null when no tactic fits.
        /// </summary>
        internal static Sequence GetSequenceOnSameDomain(ProcessData processData, Sequence.Key sequenceReferenceKey, int firstCellDomainIndex, int lastCellDomainIndex, Sequence.Key sequenceKey, out List<Operation> splitOperationsUsed)
        {
            splitOperationsUsed = new List<Operation>();
            Sequence sequence = processData.currentStep.GetSequence(sequenceKey);
            int firstCellIndexInReferenceSequence = processData.gridModel.GetSequenceIndex(!sequenceReferenceKey.isRow, sequence.cells[0].id);
            int lastCellIndexInReferenceSequence = processData.gridModel.GetSequenceIndex(!sequenceReferenceKey.isRow, sequence.cells[sequence.cells.Length - 1].id);
            if (firstCellDomainIndex == firstCellIndexInReferenceSequence && lastCellDomainIndex == lastCellIndexInReferenceSequence)
            {
                return sequence;
            }

            ProcessData.Step.SequenceData referenceSequenceData = processData.currentStep[sequenceReferenceKey];
            Sequence correspondingSubSequenceOnSameDomain = null;
            for (int index = 0; index < referenceSequenceData.processedSplitTactics.Count && correspondingSubSequenceOnSameDomain == null; index++)
            {
                Operation[][] additionalSplitOperations;
                Sequence[] subSequences = SplitTactics.Check(referenceSequenceData.processedSplitTactics[index], processData, sequence, out additionalSplitOperations);
                if (subSequences != null)
                {
                    int firstSubSequenceIndex = 0;
                    // Finds the first sub-sequence whose last cell reaches the domain start.
                    while (firstSubSequenceIndex < subSequences.Length && processData.gridModel.GetSequenceIndex(!sequenceReferenceKey.isRow, subSequences[firstSubSequenceIndex].cells[subSequences[firstSubSequenceIndex].cells.Length - 1].id) < firstCellDomainIndex)
                    {
                        firstSubSequenceIndex++;
                    }
                    int lastSubSequenceIndex = firstSubSequenceIndex;
                    while (lastSubSequenceIndex < subSequences.Length && processData.gridModel.GetSequenceIndex(!sequenceReferenceKey.isRow, subSequences[lastSubSequenceIndex].cells[0].id) <= lastCellDomainIndex)
                    {
                        lastSubSequenceIndex++;
                    }
                    // Turns the past-the-end position into the last sub-sequence that starts
                    // inside the domain. When none does, it drops below firstSubSequenceIndex,
                    // which the next test rejects.
                    lastSubSequenceIndex--;

                    if (firstSubSequenceIndex < subSequences.Length && lastSubSequenceIndex < subSequences.Length && firstSubSequenceIndex <= lastSubSequenceIndex && subSequences[firstSubSequenceIndex].isBalanced == true && subSequences[lastSubSequenceIndex].isBalanced == true)
                    {
                        int originFirstCellDomainIndex = processData.gridModel.GetSequenceIndex(!sequenceReferenceKey.isRow, subSequences[firstSubSequenceIndex].cells[0].id);
                        int originLastCellDomainIndex = processData.gridModel.GetSequenceIndex(!sequenceReferenceKey.isRow, subSequences[lastSubSequenceIndex].cells[subSequences[lastSubSequenceIndex].cells.Length - 1].id);
                        if (originFirstCellDomainIndex == firstCellDomainIndex && originLastCellDomainIndex == lastCellDomainIndex)
                        {
                            if (firstSubSequenceIndex == lastSubSequenceIndex)
                            {
                                // Copied because subSequences are released below.
                                correspondingSubSequenceOnSameDomain = Sequence.ClonePooled(subSequences[firstSubSequenceIndex]);
                                if (additionalSplitOperations != null && additionalSplitOperations[firstSubSequenceIndex] != null)
                                {
                                    splitOperationsUsed.AddRange(additionalSplitOperations[firstSubSequenceIndex]);
                                }
                            }
                            else
                            {
                                // With several sub-sequences, a new sequence spans from the first
                                // one's first cell to the last one's last cell within the unsplit
                                // sequence, taking the clue range they cover. Only the outer
                                // sub-sequences' extra operations are recorded.
                                int firstCellIndex = Array.IndexOf(sequence.cells, subSequences[firstSubSequenceIndex].cells[0]);
                                int lastCellIndex = Array.IndexOf(sequence.cells, subSequences[lastSubSequenceIndex].cells[subSequences[lastSubSequenceIndex].cells.Length - 1]);

                                int firstClueIndex;
                                int clueCount;
                                FindCluesForNewSequence(sequence, subSequences, firstSubSequenceIndex, lastSubSequenceIndex, out firstClueIndex, out clueCount);

                                correspondingSubSequenceOnSameDomain = Sequence.Create(sequence, firstCellIndex, lastCellIndex + 1 - firstCellIndex, firstClueIndex, clueCount, true);
                                if (additionalSplitOperations != null)
                                {
                                    if (additionalSplitOperations[firstSubSequenceIndex] != null)
                                    {
                                        splitOperationsUsed.AddRange(additionalSplitOperations[firstSubSequenceIndex]);
                                    }
                                    if (additionalSplitOperations[lastSubSequenceIndex] != null)
                                    {
                                        splitOperationsUsed.AddRange(additionalSplitOperations[lastSubSequenceIndex]);
                                    }
                                }
                            }

                            splitOperationsUsed.Add(new SplitOperation(referenceSequenceData.processedSplitTactics[index], subSequences));
                        }
                        else if ((originFirstCellDomainIndex - 1 == firstCellDomainIndex || originFirstCellDomainIndex == firstCellDomainIndex) && (originLastCellDomainIndex + 1 == lastCellDomainIndex || originLastCellDomainIndex == lastCellDomainIndex))
                        {
                            int start = Array.IndexOf(sequence.cells, subSequences[firstSubSequenceIndex].cells[0]);
                            if (originFirstCellDomainIndex - 1 == firstCellDomainIndex)
                            {
                                start--;
                            }
                            int stop = Array.IndexOf(sequence.cells, subSequences[lastSubSequenceIndex].cells[subSequences[lastSubSequenceIndex].cells.Length - 1]);
                            if (originLastCellDomainIndex + 1 == lastCellDomainIndex)
                            {
                                stop++;
                            }

                            int subSequencesFirstClueIndex;
                            int subSequencesClueCount;
                            FindCluesForNewSequence(sequence, subSequences, firstSubSequenceIndex, lastSubSequenceIndex, out subSequencesFirstClueIndex, out subSequencesClueCount);
                            if (additionalSplitOperations != null)
                            {
                                if (additionalSplitOperations[firstSubSequenceIndex] != null)
                                {
                                    splitOperationsUsed.AddRange(additionalSplitOperations[firstSubSequenceIndex]);
                                }
                                if (additionalSplitOperations[lastSubSequenceIndex] != null)
                                {
                                    splitOperationsUsed.AddRange(additionalSplitOperations[lastSubSequenceIndex]);
                                }
                            }
                            splitOperationsUsed.Add(new SplitOperation(referenceSequenceData.processedSplitTactics[index], subSequences));

                            correspondingSubSequenceOnSameDomain = Sequence.Create(sequence, start, stop + 1 - start, subSequencesFirstClueIndex, subSequencesClueCount, true);
                        }
                    }

                    // Released on every attempt; any result was already copied out by ClonePooled
                    // or Create.
                    Sequence.Release(subSequences);
                }
            }
            return correspondingSubSequenceOnSameDomain;
        }

        /// <summary>
        /// Finds the clue range of sequenceInWhichAllCluesAre covered by sub-sequences
        /// indexOfFirstSubSequence..indexOfLastSubSequence, skipping clueless sub-sequences at both
        /// ends. Clues are located with Array.IndexOf, so each sub-sequence clue must be one of the
        /// full sequence's clue objects. Example: if the first clued sub-sequence starts with clue
        /// 2 and the last ends with clue 4, the result is firstClueIndex 2 and clueCount 3; with no
        /// clues at all, both are 0.
        /// </summary>
        internal static void FindCluesForNewSequence(Sequence sequenceInWhichAllCluesAre, Sequence[] arrayOfSubSequences, int indexOfFirstSubSequence, int indexOfLastSubSequence, out int firstClueIndex, out int clueCount)
        {
            int firstSubSequenceWithClues = indexOfFirstSubSequence;
            while (firstSubSequenceWithClues <= indexOfLastSubSequence && arrayOfSubSequences[firstSubSequenceWithClues].clues.Length == 0)
            {
                firstSubSequenceWithClues++;
            }
            int lastSubSequenceWithClues = indexOfLastSubSequence;
            while (lastSubSequenceWithClues >= indexOfFirstSubSequence && arrayOfSubSequences[lastSubSequenceWithClues].clues.Length == 0)
            {
                lastSubSequenceWithClues--;
            }
            if (firstSubSequenceWithClues <= lastSubSequenceWithClues)
            {
                firstClueIndex = Array.IndexOf(sequenceInWhichAllCluesAre.clues, arrayOfSubSequences[firstSubSequenceWithClues].clues[0]);
                int lastClueIndex = Array.IndexOf(sequenceInWhichAllCluesAre.clues, arrayOfSubSequences[lastSubSequenceWithClues].clues[arrayOfSubSequences[lastSubSequenceWithClues].clues.Length - 1]);
                clueCount = lastClueIndex + 1 - firstClueIndex;
            }
            else
            {
                firstClueIndex = 0;
                clueCount = 0;
            }
        }

        /// <summary>
        /// Tries each comparison in order and stops at the first non-zero result, where positive
        /// means potentialBest wins. If the chain reaches CompareMove_ArbitraryBest, the result is
        /// non-zero, because that function never returns 0.
        /// </summary>
        internal static bool IsPotentialBestMoveBetterThanBestMove(ProcessData processData, byte currentColor, HeatMap heatMap, MoveDetails best, MoveDetails potentialBest)
        {

            MoveDetailsCompareFunction[] compareFunctionOrder = new MoveDetailsCompareFunction[]
            {
                CompareMove_WeightWithHeatMap,
                CompareMove_CellDrawnCount,
                CompareMove_ClosestToCurrentColor,
                CompareMove_LessOperationCount,
                CompareMove_LessTacticPoints,
                CompareMove_ArbitraryBest            
            };

            int result = 0;
            // The call sits in the increment clause, so each function runs with the current index
            // before the index advances, and the condition then checks its result.
            for (int index = 0; index < compareFunctionOrder.Length && result == 0; result = compareFunctionOrder[index](processData, currentColor, heatMap, best, potentialBest), index++)
            {
                
            }

            return (result > 0);
        }

        /// <summary>
        /// A move is as hot as its hottest drawn cell. The running maximum starts at 0, so a move
        /// with no drawn cells, or with only negative heat, weighs 0.
        /// </summary>
        internal static float CalculateMoveWeightWithHeatMap(MoveDetails moveDetails, HeatMap heatMap)
        {
            float moveWeight = 0;
            for (int index = 0; index < moveDetails.drawnCells.Length; index++)
            {
                moveWeight = Mathf.Max(moveWeight, heatMap[moveDetails.drawnCells[index].id]);
            }

            return moveWeight;
        }

        #region CompareMove Function
        private delegate int MoveDetailsCompareFunction(ProcessData processData, byte currentColor, HeatMap heatMap, MoveDetails best, MoveDetails potentialBest);

        /// <summary>
        /// The hotter move wins.
        /// </summary>
        private static int CompareMove_WeightWithHeatMap(ProcessData processData, byte currentColor, HeatMap heatMap, MoveDetails best, MoveDetails potentialBest)
        {
            float bestMoveWeight = CalculateMoveWeightWithHeatMap(best, heatMap);
            float potentialBestMoveWeight = CalculateMoveWeightWithHeatMap(potentialBest, heatMap);
            if (potentialBestMoveWeight > bestMoveWeight)
            {
                return 1;
            }
            else if (potentialBestMoveWeight < bestMoveWeight)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// More drawn cells wins: best with 3 and potentialBest with 5 give 2.
        /// </summary>
        private static int CompareMove_CellDrawnCount(ProcessData processData, byte currentColor, HeatMap heatMap, MoveDetails best, MoveDetails potentialBest)
        {
            return potentialBest.drawnCells.Length - best.drawnCells.Length;
        }

        /// <summary>
        /// Fewer tactic points wins.
        /// </summary>
        private static int CompareMove_LessTacticPoints(ProcessData processData, byte currentColor, HeatMap heatMap, MoveDetails best, MoveDetails potentialBest)
        {
            float bestPoints = best.CalculateTacticPoints();
            float potentialBestPoints = potentialBest.CalculateTacticPoints();
            if (potentialBestPoints < bestPoints)
            {
                return 1;
            }
            else if (potentialBestPoints > bestPoints)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Distance counts forward from currentColor and wraps at colorCount; the nearer move wins.
        /// Example: with 4 colors and current color 3, best color 1 and potential color 3 give
        /// distances 2 and 0, so the result is 2.
        /// </summary>
        private static int CompareMove_ClosestToCurrentColor(ProcessData processData, byte currentColor, HeatMap heatMap, MoveDetails best, MoveDetails potentialBest)
        {
            int bestColorDistance = (best.color - currentColor + processData.gridModel.colorCount) % processData.gridModel.colorCount;
            int potentialBestColorDistance = (potentialBest.color - currentColor + processData.gridModel.colorCount) % processData.gridModel.colorCount;
            return bestColorDistance - potentialBestColorDistance;
        }

        /// <summary>
        /// Fewer operations, counted after flattening, wins.
        /// </summary>
        private static int CompareMove_LessOperationCount(ProcessData processData, byte currentColor, HeatMap heatMap, MoveDetails best, MoveDetails potentialBest)
        {
            int bestOperationCount = best.operations.Flatten().Length;
            int potentialBestOperationCount = potentialBest.operations.Flatten().Length;
            return bestOperationCount - potentialBestOperationCount;
        }

        /// <summary>
        /// Final tie-break on the drawn block's parent sequence: more cells wins, then a row over a
        /// column, then the lower line index, then the lower id of the first drawn cell. Equal ids
        /// give -1, so this function never returns 0 and the current best is kept.
        /// </summary>
        private static int CompareMove_ArbitraryBest(ProcessData processData, byte currentColor, HeatMap heatMap, MoveDetails best, MoveDetails potentialBest)
        {
            Sequence bestParentSequence = best.drawOperationCellBlock.parentSequence;
            Sequence potentialBestParentSequence = potentialBest.drawOperationCellBlock.parentSequence;
            if (potentialBestParentSequence.cells.Length > bestParentSequence.cells.Length)
            {
                return 1;
            }
            else if (potentialBestParentSequence.cells.Length < bestParentSequence.cells.Length)
            {
                return -1;
            }
            else
            {
                if (potentialBestParentSequence.isRow == true && bestParentSequence.isRow == false)
                {
                    return 1;
                }
                else if (potentialBestParentSequence.isRow == false && bestParentSequence.isRow == true)
                {
                    return -1;
                }
                else if (potentialBestParentSequence.index < bestParentSequence.index)
                {
                    return 1;
                }
                else if (potentialBestParentSequence.index > bestParentSequence.index)
                {
                    return -1;
                }
                else
                {
                    int potentialBestCellId = potentialBest.drawnCells[0].id;
                    int bestCellId = best.drawnCells[0].id;                         
                    int signChosenToBeRealyUnbiased = bestCellId - potentialBestCellId;
                    if (signChosenToBeRealyUnbiased == 0)
                    {
                        return -1;
                    }
                    return signChosenToBeRealyUnbiased;
                }
            }
        }
        #endregion CompareMove Function
        #endregion StaticFunction
    }
}

/*
 * Cuts a Sequence of cells and clues into smaller sub-sequences when the current step's facts pin
 * down where clues must lie. It returns the pieces with a parallel array of Operation lists that
 * justify each cut. Check picks one of six tactics, and each rejects sequences that are not
 * balanced. They read drawn state, visible deadness, mental draws and crosses from
 * processData.currentStep. When a cut is blocked only by a fact not yet known, the tactic
 * registers a request on the step's memory engine, keyed by the sequence key and tactic, built
 * from Or/And branches with Draw or Cross leaves naming the cells. A null return means no cut.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solver
{
    /// <summary>
    /// Stateless: every tactic reads the sequence and processData and writes only to the returned
    /// arrays and to memory-engine requests.
    /// </summary>
    internal static class SplitTactics
    {
        /// <summary>
        /// Reports whether the cell at cellIndex separates two blocks for SplitBy; when it does,
        /// additionalOperations carries the operations that prove it (it may be null for visibly
        /// dead cells).
        /// </summary>
        private delegate bool SplitterFunction(ProcessData processData, Sequence sequence, int cellIndex, out Operation[] additionalOperations);

        /// <summary>
        /// Entry point: the returned sub-sequences line up by index with additionalOperations.
        /// SplitByFillDeduction returns pieces with a null operations array, and SplitByReduction
        /// can set a one-entry operations array while returning null.
        /// </summary>
        internal static Sequence[] Check(Tactic tactic, ProcessData processData, Sequence sequence, out Operation[][] additionalOperations)
        {
            switch (tactic)
            {
                case Tactic.SplitByDeadCell:
                    return SplitByDeadCell(processData, sequence, out additionalOperations);
                case Tactic.SplitByClueDone:
                    return SplitByClueDone(processData, sequence, out additionalOperations);
                case Tactic.SplitByClueNotDone:
                    return SplitByClueNotDone(processData, sequence, out additionalOperations);
                case Tactic.SplitByFillDeduction:
                    return SplitByFillDeduction(processData, sequence, out additionalOperations);
                case Tactic.SplitByCross:
                    return SplitByCross(processData, sequence, out additionalOperations);
                case Tactic.SplitByReduction:
                    return SplitByReduction(processData, sequence, out additionalOperations);
            }
            // Any tactic not handled above makes no split and reports no operations.
            additionalOperations = null;
            return null;
        }

        /// <summary>
        /// Cuts at cells that are visibly dead or mentally drawn in another colour; RequestDraws
        /// asks for draws that would create more such cuts.
        /// </summary>
        private static Sequence[] SplitByDeadCell(ProcessData processData, Sequence sequence, out Operation[][] additionalOperations)
        {
            return SplitBy(processData, sequence, SplitByDeadCell_CheckSplit, SplitByDeadCell_RequestDraws, out additionalOperations);
        }

        /// <summary>
        /// Pairs clue j with the j-th run of cells already in the sequence colour and cuts around
        /// each run whose clue is done or is proven to be that run. Each cut keeps the cells left
        /// of the run (minus the gap cell) together with the clues before it, and the remainder
        /// after the last cut becomes a final piece.
        /// </summary>
        private static Sequence[] SplitByClueDone(ProcessData processData, Sequence sequence, out Operation[][] additionalOperations)
        {
            additionalOperations = null;
            // Only applies to balanced root sequences; sub-sequences produced by earlier splits
            // are left alone.
            if (!sequence.isRootSequence || !sequence.isBalanced)
            {
                return null;
            }

            if (sequence.clues.Length > 0)
            {
                List<Sequence> sequences = new List<Sequence>();
                int cellIndex = 0;
                int clueIndex = 0;

                // cellIndex0 and clueIndex are the first cell and first clue of the piece still
                // being collected; they move past each run that gets cut.
                int cellIndex0 = 0;
                List<Operation[]> additionalOperationsList = new List<Operation[]>();
                List<List<int>> allDeadCells = new List<List<int>>();
                Sequence.CellBlock[] cellBlocks = null;

                for (int j = 0; j < sequence.clues.Length; j++)
                {
                    // Skips cells not in the sequence colour, so startIndex lands on the first
                    // coloured cell of the next run.
                    while (cellIndex < sequence.cells.Length && sequence.cells[cellIndex].colorIndex != sequence.color)
                    {
                        cellIndex++;
                    }

                    int startIndex = cellIndex;
                    cellIndex++;

                    while (cellIndex < sequence.cells.Length && sequence.cells[cellIndex].colorIndex == sequence.color)
                    {
                        cellIndex++;
                    }

                    // stopIndex is the last coloured cell of the run, i.e. one before the first
                    // non-coloured cell or the end.
                    int stopIndex = cellIndex - 1;

                    List<Operation> additional = null;

                    // A done clue is cut at its run without further checks; otherwise every cell
                    // of the run has to be proven filled first.
                    bool doIt = sequence.clues[j].isDone;
                    if (!doIt)
                    {
                        bool canCut = true;
                        additional = new List<Operation>();
                        List<int> deadCells = new List<int>();
                        for (int i = startIndex; i <= stopIndex; i++)
                        {
                            // A cell counts as filled if it is drawn. If it is free for the colour
                            // but not free once specials are tested, a mental draw from the
                            // current step can stand in, and its operations are kept as
                            // justification.
                            bool stillOk = sequence.cells[i].isDrawn;
                            bool cellIsFree = sequence.cells[i].IsCellFree(sequence.color);
                            bool d = sequence.cells[i].IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials);
                            if (!stillOk && cellIsFree && !d)
                            {
                                ProcessData.Step.MentalDrawInfo mdi = processData.currentStep.IsMentallyDrawn(sequence.cells[i].id);
                                if (mdi == null)
                                {
                                    // Cells with no mental draw are remembered per run so that a
                                    // request can later ask for all of them to be drawn.
                                    deadCells.Add(sequence.cells[i].id);
                                }
                                else
                                {
                                    additional.AddRange(mdi.operations);
                                    stillOk = true;
                                }
                            }
                            // canCut stays true only if every cell of the run was drawn or
                            // mentally drawn.
                            canCut &= stillOk;
                        }
                        if (deadCells.Count > 0)
                        {
                            allDeadCells.Add(deadCells);
                        }
                        // The clue blocks are computed once, on the first run that can be cut, and
                        // reused for later runs.
                        if (canCut && cellBlocks == null)
                        {
                            cellBlocks = Tools.GetClueBlocks(sequence);
                        }
                        if (canCut)
                        {
                            // Walks the run until a cell lies in exactly one clue block; only then
                            // is the run tied to a single clue and the cut made. If every cell
                            // lies in several blocks, doIt stays false.
                            int i = startIndex;
                            int[] cellBlockIndexes = Tools.GetCellBlockIndexesThatContainCellModel(cellBlocks, sequence.cells[i]);
                            while (cellBlockIndexes.Length > 1 && i <= stopIndex)
                            {
                                i++;
                                if (i <= stopIndex)
                                {
                                    cellBlockIndexes = Tools.GetCellBlockIndexesThatContainCellModel(cellBlocks, sequence.cells[i]);
                                }
                            }
                            if (cellBlockIndexes.Length == 1)
                            {
                                doIt = true;
                            }
                        }
                    }
                    if (doIt)
                    {
                        // The piece ends two cells before the run, leaving one gap cell. Example:
                        // cellIndex0 = 0 and a run at 5..7 give cellCount = 4, so cells 0..3 form
                        // the piece, cell 4 is the gap, and the next piece starts at 9.
                        int cellCount = startIndex - 1 - cellIndex0;
                        if (startIndex != cellIndex0 && cellCount > 0)
                        {
                            Sequence subSequence = Sequence.Create(sequence, cellIndex0, cellCount, clueIndex, j - clueIndex, true);
                            sequences.Add(subSequence);
                        }
                        else
                        {
                            // A null placeholder keeps sequences and additionalOperationsList the
                            // same length; both entries are removed together further down.
                            sequences.Add(null);
                        }
                        if (additional == null)
                        {
                            additionalOperationsList.Add(null);
                        }
                        else
                        {
                            additionalOperationsList.Add(additional.ToArray());
                        }
                        // The next piece starts after the run and the gap cell that follows it,
                        // with the clue after j.
                        cellIndex0 = stopIndex + 2;
                        clueIndex = j + 1;
                    }
                }

                // One request for the whole sequence: an Or with one And per run, meaning drawing
                // all missing cells of any one run would allow a cut.
                Solver.MemoryEngine.Or rootbranch = null;
                for (int i = 0; i < allDeadCells.Count; i++)
                {
                    if (rootbranch == null)
                    {
                        Solver.MemoryEngine.Root currentRequest = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.SplitByClueDone);
                        rootbranch = currentRequest.CreateChildBranch<Solver.MemoryEngine.Or>();
                    }
                    Solver.MemoryEngine.And andBranch = rootbranch.CreateChildBranch<Solver.MemoryEngine.And>();
                    for (int j = 0; j < allDeadCells[i].Count; j++)
                    {
                        andBranch.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, sequence.color, allDeadCells[i][j]);
                    }
                }

                if (sequences.Count > 0)
                {
                    // Cells left after the last cut form a final piece carrying the remaining
                    // clues.
                    if (cellIndex0 < sequence.cells.Length)
                    {
                        Sequence subSequence = Sequence.Create(sequence, cellIndex0, sequence.cells.Length - cellIndex0, clueIndex, sequence.clues.Length - clueIndex, true);
                        sequences.Add(subSequence);
                        // The final piece reuses the operations of the last cut, copied into a new
                        // array so the two entries are distinct arrays.
                        Operation[] additional = additionalOperationsList[additionalOperationsList.Count - 1];
                        if (additional == null)
                        {
                            additionalOperationsList.Add(null);
                        }
                        else
                        {
                            Operation[] newAdditional = new Operation[additional.Length];
                            Array.Copy(additional, newAdditional, newAdditional.Length);
                            additionalOperationsList.Add(newAdditional);
                        }
                    }

                    // Drops placeholders and their operation entries in lockstep so the two
                    // returned arrays stay index-aligned.
                    int k = 0;
                    while (k < sequences.Count)
                    {
                        if (sequences[k] == null)
                        {
                            sequences.RemoveAt(k);
                            additionalOperationsList.RemoveAt(k);
                        }
                        else
                        {
                            k++;
                        }
                    }

                    additionalOperations = additionalOperationsList.ToArray();
                    return sequences.ToArray();
                }
            }
            return null;
        }

        /// <summary>
        /// Works inward from both ends. From the left it looks for the first clue, larger than all
        /// before it, whose cell range holds a proven run as long as the largest earlier clue. That
        /// run is attributed to that clue, so the earlier clues form a left piece; the right end is
        /// mirrored. The space between the two cuts becomes a middle piece.
        /// </summary>
        private static Sequence[] SplitByClueNotDone(ProcessData processData, Sequence sequence, out Operation[][] additionalOperations)
        {
            additionalOperations = null;
            if (!sequence.isBalanced || sequence.clues.Length < 2)
            {
                return null;
            }

            List<Sequence> sequences = new List<Sequence>();
            List<Operation[]> additionalOperationsList = new List<Operation[]>();

            Solver.MemoryEngine.Or rootbranch = null;

            // cellIndex0..cellIndex1 and clueIndex0..clueIndex1 bound the middle piece; each
            // side's cut narrows them, and canWriteIt stays true only if no side piece overlaps
            // the middle.
            int cellIndex0 = 0;
            int cellIndex1 = sequence.cells.Length - 1;
            int clueIndex0 = 0;
            int clueIndex1 = sequence.clues.Length - 1;
            bool canWriteIt = true;

            // The left pass needs the first two clues not done, the first not hidden, and the
            // first strictly smaller than the second.
            if (!sequence.clues[0].isDone && !sequence.clues[0].isHidden && !sequence.clues[1].isDone && sequence.clues[0].value < sequence.clues[1].value)
            {
                int endIndex = 0;
                // currentCellCount is the largest clue value seen so far on this side and the
                // length of run searched for. nextCellCount is the fewest cells the earlier clues
                // need when packed left with one-cell gaps.
                int currentCellCount = sequence.clues[0].value;
                int nextCellCount = sequence.clues[0].value;
                Sequence subSequence = null;
                // Mental draws gathered while scanning are kept across clues and all end up in the
                // operations of the cut.
                List<ProcessData.Step.MentalDrawInfo> mentalDrawInfos = new List<ProcessData.Step.MentalDrawInfo>();
                int i = 1;
                // Stops at the first cut, at a hidden predecessor, at a done clue, or at a clue
                // not larger than every clue before it.
                while (i < sequence.clues.Length && subSequence == null && !sequence.clues[i - 1].isHidden && !sequence.clues[i].isDone && sequence.clues[i].value > currentCellCount)
                {
                    Solver.MemoryEngine.And andBranch = null;

                    // The clue's range is located by cell id, searching forward from endIndex so
                    // that each clue's range lies after the previous one.
                    int firstIndex = Array.FindIndex(sequence.cells, endIndex, item => item.id == sequence.clues[i].firstCell.id);
                    int lastIndex = Array.FindIndex(sequence.cells, firstIndex, item => item.id == sequence.clues[i].lastCell.id);
                    int j = firstIndex;
                    int firstFreeCell = -1;
                    int freeCellCount = 0;
                    bool brk = false;
                    // Scans the clue's range for currentCellCount consecutive filled cells; a
                    // non-filled cell after the run has begun sets brk and abandons this clue.
                    while (j <= lastIndex && freeCellCount < currentCellCount && !brk)
                    {
                        CellModelWrapper cm = sequence.cells[j];
                        bool isOk = cm.isDrawn;
                        bool cellIsFree = cm.IsCellFree(sequence.color);
                        bool d = cm.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials);
                        if (!isOk && cellIsFree && !d)
                        {
                            ProcessData.Step.MentalDrawInfo mdi = processData.currentStep.IsMentallyDrawn(cm.id);
                            if (mdi == null)
                            {
                                if (rootbranch == null)
                                {
                                    Solver.MemoryEngine.Root currentRequest = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.SplitByClueNotDone);
                                    rootbranch = currentRequest.CreateChildBranch<Solver.MemoryEngine.Or>();
                                }
                                if(andBranch == null)
                                {
                                    andBranch = rootbranch.CreateChildBranch<Solver.MemoryEngine.And>();
                                }
                                // Missing cells for this clue are grouped in one And under the
                                // shared Or, so drawing all of them is one way to enable the cut.
                                andBranch.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, cm.colorIndex, cm.id);
                            }
                            else
                            {
                                mentalDrawInfos.Add(mdi);
                                isOk = true;
                            }
                        }
                        if (isOk)
                        {
                            if (firstFreeCell < 0)
                            {
                                firstFreeCell = j;
                            }
                            freeCellCount++;
                        }
                        else if (freeCellCount > 0)
                        {
                            brk = true;
                        }
                        j++;
                    }

                    // A full run was found: decide where the left piece ends and where the middle
                    // piece begins.
                    if (!brk && freeCellCount == currentCellCount)
                    {
                        int crossCellIndex = -1;
                        ProcessData.Step.CrossCellInfo cci = null;
                        int cellCount;
                        // The earlier clues already need cells up to the run's gap. Example: clues
                        // 1 then 3, a one-cell run at firstFreeCell = 2, nextCellCount = 1 ≥ 1, so
                        // cellCount = min(1, 0) = 0 and cellIndex0 = 2: the left piece is cell 0
                        // alone.
                        if (nextCellCount >= firstFreeCell - 1)
                        {
                            cellCount = Mathf.Min(nextCellCount, firstFreeCell - 2);
                            cellIndex0 = nextCellCount + 1;
                        }
                        else
                        {
                            int previousCellCount = sequence.clues[i - 1].value;
                            // stop bounds how far left the search for a separating cross goes: the
                            // run must still fit clue i, and the previous clue must still fit next
                            // to it.
                            int stop = firstFreeCell - sequence.clues[i].value + previousCellCount;

                            // Walks leftwards from just before the clue range while cells are not
                            // in the sequence colour, looking for a cell that is visibly dead or
                            // crossed.
                            for (int k = firstIndex - 1; k >= stop && crossCellIndex < 0 && sequence.cells[k].colorIndex != sequence.color; k--)
                            {
                                CellModelWrapper cm = sequence.cells[k];
                                bool isOk = cm.IsVisiblyDead(sequence.color);
                                if (!isOk)
                                {
                                    cci = processData.currentStep.HasCross(sequence.color, cm.id);
                                    if (cci == null)
                                    {
                                        if (rootbranch == null)
                                        {
                                            Solver.MemoryEngine.Root currentRequest = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.SplitByClueNotDone);
                                            rootbranch = currentRequest.CreateChildBranch<Solver.MemoryEngine.Or>();
                                        }
                                        // Missing crosses are separate leaves under the Or, so any
                                        // one of them alone would provide the separator.
                                        rootbranch.CreateChildLeaf<Solver.MemoryEngine.Cross>(processData, sequence.color, cm.id);
                                    }
                                    else
                                    {
                                        isOk = true;
                                    }
                                }
                                if (isOk)
                                {
                                    crossCellIndex = k;
                                }
                            }

                            // With a separator, the left piece ends before it and the middle
                            // starts after it. Without one, the left piece ends two cells before
                            // the run and the middle starts where clue i could start at the
                            // earliest.
                            if (crossCellIndex >= 0)
                            {
                                cellCount = crossCellIndex - 1;
                                cellIndex0 = crossCellIndex + 1;
                            }
                            else
                            {
                                cellCount = firstFreeCell - 2;
                                cellIndex0 = Mathf.Max(0, firstFreeCell - sequence.clues[i].value + 1);
                            }
                        }
                        // cellCount here is the last index of the left piece, so cellCount + 1
                        // cells are taken with clues 0..i-1; the piece is writable only if it ends
                        // before the middle starts.
                        subSequence = Sequence.Create(sequence, 0, cellCount + 1, 0, i, cellCount < cellIndex0);
                        sequences.Add(subSequence);
                        List<Operation> operations = new List<Operation>();
                        for (int k = 0; k < mentalDrawInfos.Count; k++)
                        {
                            operations.AddRange(mentalDrawInfos[k].operations);
                        }
                        if (cci != null)
                        {
                            operations.AddRange(cci.operations);
                        }
                        // The cut's operations are the mental draws used in the scan plus the
                        // operations of the cross found, if any.
                        additionalOperationsList.Add(operations.ToArray());
                        clueIndex0 = i;
                        canWriteIt &= cellCount < cellIndex0;
                    }
                    else
                    {
                        // On failure the scan moves to the next clue: its range search starts
                        // after this clue's range, the run length becomes the larger value, and
                        // the packed size grows by the clue and its gap.
                        endIndex = lastIndex + 1;
                        currentCellCount = Mathf.Max(currentCellCount, sequence.clues[i].value);
                        nextCellCount += sequence.clues[i].value + 1;
                        i++;
                    }
                }
            }

            // Mirror of the left pass: last clue not done and not hidden, the one before not done,
            // and the last strictly smaller than the one before.
            if (!sequence.clues[sequence.clues.Length - 1].isDone && !sequence.clues[sequence.clues.Length - 1].isHidden && !sequence.clues[sequence.clues.Length - 2].isDone && sequence.clues[sequence.clues.Length - 1].value < sequence.clues[sequence.clues.Length - 2].value)
            {
                int endIndex = sequence.cells.Length - 1;
                int currentCellCount = sequence.clues[sequence.clues.Length - 1].value;
                // nextCellCount is the index just left of the cells the last clue takes when
                // packed against the right end, i.e. its gap cell.
                int nextCellCount = sequence.cells.Length - 1 - sequence.clues[sequence.clues.Length - 1].value;
                Sequence subSequence = null;
                List<ProcessData.Step.MentalDrawInfo> mentalDrawInfos = new List<ProcessData.Step.MentalDrawInfo>();
                int i = sequence.clues.Length - 2;
                while (i >= 0 && subSequence == null && !sequence.clues[i + 1].isHidden && !sequence.clues[i].isDone && sequence.clues[i].value > currentCellCount)
                {
                    Solver.MemoryEngine.And andBranch = null;

                    // Each search scans the cells before its bound backwards (from endIndex - 1,
                    // then from lastIndex - 1, down to 0). The mirrored bounds must be kept when this is changed.
                    int lastIndex = endIndex > 0 ? Array.FindLastIndex(sequence.cells, endIndex - 1, endIndex, item => item.id == sequence.clues[i].lastCell.id) : -1;
                    int firstIndex = lastIndex > 0 ? Array.FindLastIndex(sequence.cells, lastIndex - 1, lastIndex, item => item.id == sequence.clues[i].firstCell.id) : -1;
                    int j = lastIndex;
                    int firstFreeCell = -1;
                    int freeCellCount = 0;
                    bool brk = false;
                    // Scans the clue's range from its last cell downwards, with the same run and
                    // brk rules as the left pass.
                    while (j >= firstIndex && freeCellCount < currentCellCount && !brk)
                    {
                        CellModelWrapper cm = sequence.cells[j];
                        bool isOk = cm.isDrawn;
                        bool cellIsFree = cm.IsCellFree(sequence.color);
                        bool d = cm.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials);
                        if (!isOk && cellIsFree && !d)
                        {
                            ProcessData.Step.MentalDrawInfo mdi = processData.currentStep.IsMentallyDrawn(cm.id);
                            if (mdi == null)
                            {
                                if (rootbranch == null)
                                {
                                    Solver.MemoryEngine.Root currentRequest = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.SplitByClueNotDone);
                                    rootbranch = currentRequest.CreateChildBranch<Solver.MemoryEngine.Or>();
                                }
                                if (andBranch == null)
                                {
                                    andBranch = rootbranch.CreateChildBranch<Solver.MemoryEngine.And>();
                                }
                                andBranch.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, cm.colorIndex, cm.id);
                            }
                            else
                            {
                                mentalDrawInfos.Add(mdi);
                                isOk = true;
                            }
                        }
                        if (isOk)
                        {
                            if (firstFreeCell < 0)
                            {
                                firstFreeCell = j;
                            }
                            freeCellCount++;
                        }
                        else if (freeCellCount > 0)
                        {
                            brk = true;
                        }
                        j--;
                    }

                    // Mirror of the left decision. Example: 10 cells, last clue 1, nextCellCount =
                    // 8, a one-cell run at firstFreeCell = 7: 8 ≤ 8, so cellCount = max(8, 9) = 9
                    // and cellIndex1 = 7; the right piece is cell 9 alone.
                    if (!brk && freeCellCount == currentCellCount)
                    {
                        int crossCellIndex = -1;
                        ProcessData.Step.CrossCellInfo cci = null;
                        int cellCount;
                        if (nextCellCount <= firstFreeCell + 1)
                        {
                            cellCount = Mathf.Max(nextCellCount, firstFreeCell + 2);
                            cellIndex1 = nextCellCount - 1;
                        }
                        else
                        {
                            int nextClueCellCount = sequence.clues[i + 1].value;
                            // Mirror of the left bound: the search for a separator may go right as
                            // far as the run still fits clue i and the following clue fits after
                            // it.
                            int stop = firstFreeCell + sequence.clues[i].value - nextClueCellCount;

                            // Walks rightwards from just after the clue range while cells are not
                            // in the sequence colour.
                            for (int k = lastIndex + 1; k <= stop && crossCellIndex < 0 && sequence.cells[k].colorIndex != sequence.color; k++)
                            {
                                CellModelWrapper cm = sequence.cells[k];
                                bool isOk = cm.IsVisiblyDead(sequence.color);
                                if (!isOk)
                                {
                                    cci = processData.currentStep.HasCross(sequence.color, cm.id);
                                    if (cci == null)
                                    {
                                        if (rootbranch == null)
                                        {
                                            Solver.MemoryEngine.Root currentRequest = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.SplitByClueNotDone);
                                            rootbranch = currentRequest.CreateChildBranch<Solver.MemoryEngine.Or>();
                                        }
                                        rootbranch.CreateChildLeaf<Solver.MemoryEngine.Cross>(processData, sequence.color, cm.id);
                                    }
                                    else
                                    {
                                        isOk = true;
                                    }
                                }
                                if (isOk)
                                {
                                    crossCellIndex = k;
                                }
                            }

                            // With a separator, the right piece starts after it and the middle
                            // ends before it. Without one, the right piece starts two cells after
                            // the run and the middle ends where clue i could end at the latest,
                            // clamped to the last cell.
                            if (crossCellIndex >= 0)
                            {
                                cellCount = crossCellIndex + 1;
                                cellIndex1 = crossCellIndex - 1;
                            }
                            else
                            {
                                cellCount = firstFreeCell + 2;
                                cellIndex1 = Mathf.Min(stop + sequence.clues[i].value - 1, sequence.cells.Length - 1);
                            }
                        }
                        // cellCount here is the first index of the right piece, which takes the
                        // clues after i; it is writable only if it starts after the middle ends.
                        subSequence = Sequence.Create(sequence, cellCount, sequence.cells.Length - cellCount, i + 1, sequence.clues.Length - i - 1, cellCount > cellIndex1);
                        sequences.Add(subSequence);
                        List<Operation> operations = new List<Operation>();
                        for (int k = 0; k < mentalDrawInfos.Count; k++)
                        {
                            operations.AddRange(mentalDrawInfos[k].operations);
                        }
                        if (cci != null)
                        {
                            operations.AddRange(cci.operations);
                        }
                        additionalOperationsList.Add(operations.ToArray());
                        // The middle piece ends with clue i.
                        clueIndex1 = i;
                        canWriteIt &= cellCount > cellIndex1;
                    }
                    else
                    {
                        endIndex = firstIndex - 1;
                        currentCellCount = Mathf.Max(currentCellCount, sequence.clues[i].value);
                        // Moves the lower bound left by the clue plus its gap.
                        nextCellCount -= sequence.clues[i].value + 1;
                        i--;
                    }
                }
            }

            // At least one side cut was made. The middle piece is added only if a bound moved
            // inward and at least two cells remain between the bounds.
            if (sequences.Count > 0)
            {
                if (cellIndex0 > 0 || cellIndex1 < sequence.cells.Length - 1)
                {
                    if (cellIndex0 < cellIndex1)
                    {
                        Sequence newSubSequence = Sequence.Create(sequence, cellIndex0, cellIndex1 + 1 - cellIndex0, clueIndex0, clueIndex1 + 1 - clueIndex0, canWriteIt);
                        // The middle goes after a left piece if there is one (detected by the
                        // first piece starting at the sequence's first cell), otherwise first,
                        // giving left, middle, right order.
                        int index = (sequences[0].cells[0].id == sequence.cells[0].id) ? 1 : 0;
                        sequences.Insert(index, newSubSequence);
                        // The middle piece is justified by the operations of every side cut
                        // combined.
                        List<Operation> operations = new List<Operation>();
                        for (int k = 0; k < additionalOperationsList.Count; k++)
                        {
                            operations.AddRange(additionalOperationsList[k]);
                        }
                        additionalOperationsList.Insert(index, operations.ToArray());
                    }
                }
                additionalOperations = additionalOperationsList.ToArray();
                return sequences.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Turns each clue block from Tools.GetClueBlocks into its own one-clue piece; the sequence
        /// needs at least two clues. No operations are reported.
        /// </summary>
        private static Sequence[] SplitByFillDeduction(ProcessData processData, Sequence sequence, out Operation[][] additionalOperations)
        {
            additionalOperations = null;
            if (!sequence.isBalanced || sequence.clues.Length <= 1)
            {
                return null;
            }

            Sequence.CellBlock[] cellBlocks = Tools.GetClueBlocks(sequence);
            Sequence[] sequences = new Sequence[cellBlocks.Length];
            for (int i = 0; i < sequences.Length; i++)
            {
                // A piece is writable only if its block does not overlap either neighbour.
                // Example: blocks 0..4 and 3..8 overlap because 4 ≥ 3, so neither is writable.
                bool canWriteIt = (i == 0 || cellBlocks[i - 1].stopIndex < cellBlocks[i].startIndex) && (i == sequences.Length - 1 || cellBlocks[i + 1].startIndex > cellBlocks[i].stopIndex);
                sequences[i] = Sequence.Create(sequence, cellBlocks[i].startIndex, cellBlocks[i].cellCount, i, 1, canWriteIt);
            }
            return sequences;
        }

        /// <summary>
        /// Cuts at cells crossed in the current step; RequestCrosses asks for crosses on the
        /// undrawn cells inside the blocks.
        /// </summary>
        private static Sequence[] SplitByCross(ProcessData processData, Sequence sequence, out Operation[][] a_additionalOperations)
        {
            return SplitBy(processData, sequence, SplitByCross_CheckSplit, SplitByCross_RequestCrosses, out a_additionalOperations);
        }

        /// <summary>
        /// Trims cells off both ends that are not in the sequence colour and are visibly dead or
        /// crossed, returning the rest as one piece with all clues.
        /// </summary>
        private static Sequence[] SplitByReduction(ProcessData processData, Sequence sequence, out Operation[][] a_additionalOperations)
        {
            if (!sequence.isBalanced)
            {
                a_additionalOperations = null;
                return null;
            }

            List<Operation> additionalOperations = new List<Operation>();

            Solver.MemoryEngine.Or rootbranch = null;

            int cellIndex0 = 0;
            bool brk = false;
            // The left trim stops at the first cell in the sequence colour or at the first cell
            // whose cross is not known.
            while (!brk && cellIndex0 < sequence.cells.Length && sequence.cells[cellIndex0].colorIndex != sequence.color)
            {
                if (!sequence.cells[cellIndex0].IsVisiblyDead(sequence.color))
                {
                    ProcessData.Step.CrossCellInfo cci = processData.currentStep.HasCross(sequence.color, sequence.cells[cellIndex0].id);
                    if (cci == null)
                    {
                        // An unknown cross ends the trim at that cell, which stays in the piece,
                        // and becomes a Cross leaf in the request.
                        brk = true;
                        if (rootbranch == null)
                        {
                            Solver.MemoryEngine.Root currentRequest = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.SplitByReduction);
                            rootbranch = currentRequest.CreateChildBranch<Solver.MemoryEngine.Or>();
                        }
                        rootbranch.CreateChildLeaf<Solver.MemoryEngine.Cross>(processData, sequence.color, sequence.cells[cellIndex0].id);
                    }
                    else
                    {
                        // Known crosses are trimmed and their operations justify the piece.
                        additionalOperations.AddRange(cci.operations);
                    }
                }
                if (!brk)
                {
                    cellIndex0++;
                }
            }

            // Same trim from the right end, sharing the same request.
            int cellIndex1 = sequence.cells.Length - 1;
            brk = false;
            while (!brk && cellIndex1 >= 0 && sequence.cells[cellIndex1].colorIndex != sequence.color)
            {
                if (!sequence.cells[cellIndex1].IsVisiblyDead(sequence.color))
                {
                    ProcessData.Step.CrossCellInfo cci = processData.currentStep.HasCross(sequence.color, sequence.cells[cellIndex1].id);
                    if (cci == null)
                    {
                        brk = true;
                        if (rootbranch == null)
                        {
                            Solver.MemoryEngine.Root currentRequest = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.SplitByReduction);
                            rootbranch = currentRequest.CreateChildBranch<Solver.MemoryEngine.Or>();
                        }
                        rootbranch.CreateChildLeaf<Solver.MemoryEngine.Cross>(processData, sequence.color, sequence.cells[cellIndex1].id);
                    }
                    else
                    {
                        additionalOperations.AddRange(cci.operations);
                    }
                }
                if (!brk)
                {
                    cellIndex1--;
                }
            }

            // The operations array is always set with one entry, even when no piece is returned
            // below.
            a_additionalOperations = new Operation[][] { additionalOperations.ToArray() };

            // A piece is returned only if cells remain and at least one end was trimmed.
            if (cellIndex0 <= cellIndex1)
            {
                if (cellIndex0 > 0 || cellIndex1 < sequence.cells.Length - 1)
                {
                    Sequence subSequence = Sequence.Create(sequence, cellIndex0, cellIndex1 + 1 - cellIndex0, 0, sequence.clues.Length, true);
                    return new Sequence[] { subSequence };
                }
            }
            return null;
        }

        /// <summary>
        /// Shared block splitter. Separator cells, as judged by cellSplitterFn, divide the line
        /// into blocks; cellRegisterFn registers requests for cells that could become separators.
        /// Clues are packed into the blocks leftmost and rightmost, and the line is cut after block
        /// i when both packings put the same number of clues in the blocks since the last cut.
        /// </summary>
        private static Sequence[] SplitBy(ProcessData processData, Sequence sequence, SplitterFunction cellSplitterFn, Action<ProcessData, Sequence, List<Sequence.CellBlock>> cellRegisterFn, out Operation[][] a_additionalOperations)
        {
            a_additionalOperations = null;
            if (!sequence.isBalanced)
            {
                return null;
            }

            List<Sequence.CellBlock> cellBlocks = new List<Sequence.CellBlock>();
            List<Operation[]> additionalOperations = new List<Operation[]>();
            // Each pass collects a run of non-separator cells as a block, then steps over the
            // separator. With no separator there is one block covering the whole line.
            int cellIndex = 0;
            while (cellIndex < sequence.cells.Length)
            {
                int startIndex = cellIndex;
                Operation[] operations = null;
                while (cellIndex < sequence.cells.Length && !cellSplitterFn(processData, sequence, cellIndex, out operations))
                {
                    cellIndex++;
                }
                cellBlocks.Add(new Sequence.CellBlock(sequence, startIndex, cellIndex - startIndex));
                if (cellIndex < sequence.cells.Length)
                {
                    // One operations entry per separator, so additionalOperations[i] belongs to
                    // the separator right after block i.
                    additionalOperations.Add(operations);
                }
                cellIndex++;
                // A separator on the last cell leaves an empty block at the end, keeping blocks
                // one more than separators.
                if (cellIndex == sequence.cells.Length)
                {
                    cellBlocks.Add(new Sequence.CellBlock(sequence, sequence.cells.Length - 1, 0));
                }
            }

            cellRegisterFn(processData, sequence, cellBlocks);

            if (cellBlocks.Count > 1)
            {
                int[] cellBlockCounts0 = new int[cellBlocks.Count];
                int[] cellBlockCounts1 = new int[cellBlocks.Count];
                int j = 0;
                int freeCellBlockCount0 = 0;
                for (int i = 0; i < sequence.clues.Length; i++)
                {
                    // A hidden clue is counted as length 1.
                    int value = sequence.clues[i].isHidden ? 1 : sequence.clues[i].value;
                    // Moves to the next block while the clue does not fit in what is left of the
                    // current one; each clue then takes its length plus one gap cell.
                    while (j < cellBlocks.Count && freeCellBlockCount0 + value > cellBlocks[j].cellCount)
                    {
                        j++;
                        cellBlockCounts0[j] = 0;
                        freeCellBlockCount0 = 0;
                    }
                    cellBlockCounts0[j]++;
                    freeCellBlockCount0 += value + 1;
                }

                // The same packing from the right end, giving the latest block each clue can be
                // in.
                int j0 = cellBlocks.Count - 1;
                freeCellBlockCount0 = 0;
                for (int i = sequence.clues.Length - 1; i >= 0; i--)
                {
                    int value = sequence.clues[i].isHidden ? 1 : sequence.clues[i].value;
                    while (j0 >= 0 && freeCellBlockCount0 + value > cellBlocks[j0].cellCount)
                    {
                        j0--;
                        cellBlockCounts1[j0] = 0;
                        freeCellBlockCount0 = 0;
                    }
                    cellBlockCounts1[j0]++;
                    freeCellBlockCount0 += value + 1;
                }


                // Example: 10 cells, separator at 3, blocks 0..2 and 4..9, clues 3 and 5. Both
                // packings give one clue per block, so the line is cut after block 0: cells 0..2
                // take clue 0 and cells 4..9 take clue 1. With clues 2 and 3 the right packing
                // puts both in block 1, so no cut is made.
                int start = 0;
                int cStart = 0;
                List<Sequence> sequences = new List<Sequence>();
                List<List<Operation>> additionalOperations1 = new List<List<Operation>>();
                additionalOperations1.Add(new List<Operation>());
                bool canWriteIt = false;
                for (int i = 0; i < cellBlocks.Count - 1; i++)
                {
                    int cCount0 = Tools.Sum(cellBlockCounts0, start, i + 1 - start);
                    int cCount1 = Tools.Sum(cellBlockCounts1, start, i + 1 - start);
                    // Equal counts mean the blocks from start to i hold the same clues in every
                    // packing, so they can stand alone.
                    if (cCount0 == cCount1 && (start > 0 || i < cellBlocks.Count - 1))
                    {
                        canWriteIt = true;
                        int cellCount = cellBlocks[i].startIndex + cellBlocks[i].cellCount - cellBlocks[start].startIndex;
                        // Empty blocks make no piece; the separator's operations carry into the
                        // list of the next piece.
                        if (cellCount == 0)
                        {
                            if (additionalOperations[i] != null)
                            {
                                additionalOperations1[additionalOperations1.Count - 1].AddRange(additionalOperations[i]);
                            }
                            
                        }
                        else
                        {
                            Sequence subSequence = Sequence.Create(sequence, cellBlocks[start].startIndex, cellCount, cStart, cCount0, true);
                            sequences.Add(subSequence);
                            // A separator's operations are added both to the piece that ends
                            // before it and to the list of the piece that starts after it.
                            if (additionalOperations[i] != null)
                            {
                                additionalOperations1[additionalOperations1.Count - 1].AddRange(additionalOperations[i]);
                            }
                            additionalOperations1.Add(new List<Operation>());
                            if (additionalOperations[i] != null)
                            {
                                additionalOperations1[additionalOperations1.Count - 1].AddRange(additionalOperations[i]);
                            }
                            
                        }
                        start = i + 1;
                        cStart += cCount0;
                    }
                }

                // If any cut was made, the blocks after the last cut form the final piece with the
                // remaining clues.
                if (canWriteIt)
                {
                    int cCount0 = Tools.Sum(cellBlockCounts0, start, cellBlocks.Count - start);
                    int cCount1 = Tools.Sum(cellBlockCounts1, start, cellBlocks.Count - start);

                    int cellCount = cellBlocks[cellBlocks.Count - 1].startIndex + cellBlocks[cellBlocks.Count - 1].cellCount - cellBlocks[start].startIndex;
                    if (cellCount > 0)
                    {
                        Sequence subSequence = Sequence.Create(sequence, cellBlocks[start].startIndex, cellCount, cStart, cCount0, true);
                        sequences.Add(subSequence);
                    }
                    else
                    {
                        // An empty final span makes no piece, so its pending operations list is
                        // dropped to keep the arrays aligned.
                        additionalOperations1.RemoveAt(additionalOperations1.Count - 1);
                    }

                    a_additionalOperations = new Operation[sequences.Count][];
                    for (int i = 0; i < a_additionalOperations.Length; i++)
                    {
                        a_additionalOperations[i] = additionalOperations1[i].ToArray();
                    }
                    return sequences.ToArray();
                }
            }
            return null;
        }

        /// <summary>
        /// A separator is a cell visibly dead for the sequence colour, or a cell of another colour
        /// that the current step has mentally drawn, in which case its mental-draw operations are
        /// returned.
        /// </summary>
        private static bool SplitByDeadCell_CheckSplit(ProcessData processData, Sequence sequence, int cellIndex, out Operation[] operations)
        {
            operations = null;
            bool isOk = sequence.cells[cellIndex].IsVisiblyDead(sequence.color);
            if (!isOk && sequence.cells[cellIndex].colorIndex != sequence.color)
            {
                ProcessData.Step.MentalDrawInfo mdi = processData.currentStep.IsMentallyDrawn(sequence.cells[cellIndex].id);
                operations = mdi == null ? null : mdi.operations;
                isOk = mdi != null;
            }
            return isOk;
        }

        /// <summary>
        /// Asks for a draw on each undrawn cell inside the blocks that is not of the sequence
        /// colour and is free for its own colour but not free once specials are tested; any one
        /// such draw would add a separator.
        /// </summary>
        private static void SplitByDeadCell_RequestDraws(ProcessData processData, Sequence sequence, List<Sequence.CellBlock> cellBlocks)
        {
            Solver.MemoryEngine.Root currentRequest = null;
            Solver.MemoryEngine.Or rootbranch = null;
            for (int i = 0; i < cellBlocks.Count; i++)
            {
                Sequence.CellBlock cellBlock = cellBlocks[i];
                for (int j = 0; j < cellBlock.cellCount; j++)
                {
                    CellModelWrapper cm = cellBlock[j];
                    if (!cm.isDrawn && cm.colorIndex != sequence.color && cm.IsCellFree(cm.colorIndex) && !cm.IsCellFree(cm.colorIndex, CellModel.FreeFlags.TestSpecials))
                    {
                        // The request is created on the first candidate, so nothing is registered
                        // when no cell qualifies.
                        if (rootbranch == null)
                        {
                            currentRequest = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.SplitByDeadCell);
                            rootbranch = currentRequest.CreateChildBranch<Solver.MemoryEngine.Or>();
                        }
                        rootbranch.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, cm.colorIndex, cm.id);
                    }
                }
            }
        }

        /// <summary>
        /// A cell separates blocks only if the current step holds a cross on it for the sequence
        /// colour.
        /// </summary>
        private static bool SplitByCross_CheckSplit(ProcessData processData, Sequence sequence, int cellIndex, out Operation[] operations)
        {
            ProcessData.Step.CrossCellInfo cci = processData.currentStep.HasCross(sequence.color, sequence.cells[cellIndex].id);
            operations = cci == null ? null : cci.operations;
            return cci != null;
        }

        /// <summary>
        /// Asks, as alternatives under one Or, for a cross on each undrawn cell inside the blocks;
        /// the request is created on the first such cell.
        /// </summary>
        private static void SplitByCross_RequestCrosses(ProcessData processData, Sequence sequence, List<Sequence.CellBlock> cellBlocks)
        {
            Solver.MemoryEngine.Root currentRequest = null;
            Solver.MemoryEngine.Or rootbranch = null;
            for (int i = 0; i < cellBlocks.Count; i++)
            {
                Sequence.CellBlock cellBlock = cellBlocks[i];
                for (int j = 0; j < cellBlock.cellCount; j++)
                {
                    CellModelWrapper cm = cellBlock[j];
                    if (!cm.isDrawn)
                    {
                        if (rootbranch == null)
                        {
                            currentRequest = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.SplitByCross);
                            rootbranch = currentRequest.CreateChildBranch<Solver.MemoryEngine.Or>();
                        }
                        rootbranch.CreateChildLeaf<Solver.MemoryEngine.Cross>(processData, sequence.color, cm.id);
                    }
                }
            }
        }
    }
}

/*
 * Draw-deducing tactics for one line of a coloured clue grid: each takes the solver's ProcessData
 * and a Sequence (its cells, clues and colour) and lazily yields MoveDetails for cell blocks it
 * can show must be drawn. Check routes a Tactic to its method, and several methods return null
 * rather than an empty enumeration when the sequence does not fit. When a deduction rests on cells
 * that are only mentally drawn or crossed in processData.currentStep, their operations are pushed
 * before SubmitDraws and popped in reverse order once enumeration resumes after the yield. When a
 * needed draw or cross is not known yet, the tactic records it as a leaf of a memory request,
 * created at most once per call under an Or branch. Non-root sequence views obtained on the way
 * are handed back through Sequence.Release.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solver
{
    /// <summary>
    /// Holds no fields, so all state shared between tactics lives in processData.currentStep: its
    /// mental draws, crosses, operation stack and memory engine.
    /// </summary>
    internal static class DrawTactics
    {
        /// <summary>
        /// Returns the chosen method's enumerable without enumerating it, so no draw is submitted
        /// until the caller iterates. The result can be null in two ways: the default branch for
        /// tactics not listed here, and the non-iterator wrappers below, which test the clue count
        /// at call time and return null on a mismatch. Callers must check for null before
        /// iterating.
        /// </summary>
        internal static IEnumerable<MoveDetails> Check(Tactic tactic, ProcessData processData, Sequence sequence)
        {
            switch (tactic)
            {
            case Tactic.FillAll:
                return FillAll(processData, sequence);
            case Tactic.DeltaZero2c:
                return DeltaZero2c(processData, sequence);
            case Tactic.DeltaZero34c:
                return DeltaZero34c(processData, sequence);
            case Tactic.DeltaOne1c:
                return DeltaOne1c(processData, sequence);
            case Tactic.DeltaOne2c:
                return DeltaOne2c(processData, sequence);
            case Tactic.DeltaOne3c:
                return DeltaOne3c(processData, sequence);
            case Tactic.DeltaTwoMore1c:
                // The member DeltaTwoMore1c is served by DeltaTwoOrPlus1c, which tries more than
                // one slack value.
                return DeltaTwoOrPlus1c(processData, sequence);
            case Tactic.DeltaTwo2c:
                return DeltaTwo2c(processData, sequence);
            case Tactic.FillInside:
                return FillInside(processData, sequence);
            case Tactic.ExtendStuck:
                return ExtendStuck(processData, sequence);
            case Tactic.ExtendDist:
                return ExtendDist(processData, sequence);
            case Tactic.OtherColorsDead:
                return OtherColorsDead(processData, sequence);
            case Tactic.BrokenLineOnTwoSequences:
                return BrokenLineOnTwoSequences(processData, sequence);
            case Tactic.BrokenLineOnTwoColors:
                return BrokenLineOnTwoColors(processData, sequence);
            case Tactic.AbsurdBlockExtension:
                return AbsurdBlockExtension(processData, sequence);
            default:
                // Tactics without a case here, including any added to the enum later, yield null
                // and not an empty sequence.
                return null;
            }
        }

        /// <summary>
        /// With exactly one clue, asks Delta for zero slack, so the clue's block is drawn only when
        /// its minimal space equals the cell count. Because this is not an iterator, the clue-count
        /// test runs at call time.
        /// </summary>
        static IEnumerable<MoveDetails> FillAll(ProcessData processData, Sequence sequence)
        {
            if (sequence.clues.Length == 1)
                return Delta(processData, sequence, 0, Tactic.FillAll);
            else
                return null;
        }

        /// <summary>
        /// Same zero-slack test for exactly two clues, reported under DeltaZero2c. Any other clue
        /// count returns null.
        /// </summary>
        static IEnumerable<MoveDetails> DeltaZero2c(ProcessData processData, Sequence sequence)
        {
            if (sequence.clues.Length == 2)
                return Delta(processData, sequence, 0, Tactic.DeltaZero2c);
            else
                return null;
        }

        /// <summary>
        /// Zero-slack test for three or four clues, both counts reported under the single
        /// DeltaZero34c tactic.
        /// </summary>
        static IEnumerable<MoveDetails> DeltaZero34c(ProcessData processData, Sequence sequence)
        {
            if ((sequence.clues.Length >= 3) && (sequence.clues.Length <= 4))
                return Delta(processData, sequence, 0, Tactic.DeltaZero34c);
            else
                return null;
        }

        /// <summary>
        /// One free cell with a single clue: Delta draws every cell of the packed clue except the
        /// first. For example, clue 4 on 5 cells, if its minimal space is 4, gives the block
        /// starting at 1 with length 3, so cells 1 to 3.
        /// </summary>
        static IEnumerable<MoveDetails> DeltaOne1c(ProcessData processData, Sequence sequence)
        {
            if (sequence.clues.Length == 1)
                return Delta(processData, sequence, 1, Tactic.DeltaOne1c);
            else
                return null;
        }

        /// <summary>
        /// One free cell with exactly two clues. Each clue longer than 1 loses its first cell
        /// relative to its packed position.
        /// </summary>
        static IEnumerable<MoveDetails> DeltaOne2c(ProcessData processData, Sequence sequence)
        {
            if (sequence.clues.Length == 2)
                return Delta(processData, sequence, 1, Tactic.DeltaOne2c);
            else
                return null;
        }

        /// <summary>
        /// One free cell with exactly three clues, otherwise null.
        /// </summary>
        static IEnumerable<MoveDetails> DeltaOne3c(ProcessData processData, Sequence sequence)
        {
            if (sequence.clues.Length == 3)
                return Delta(processData, sequence, 1, Tactic.DeltaOne3c);
            else
                return null;
        }

        /// <summary>
        /// Unlike the other wrappers, this is an iterator, so it never returns null: a clue count
        /// other than one yields an empty sequence. It runs Delta with slack 2 and then 3 and
        /// forwards every move. For a given minimal space only one of the two values can equal
        /// cells.Length minus delta, so at most one pass yields moves.
        /// </summary>
        static IEnumerable<MoveDetails> DeltaTwoOrPlus1c(ProcessData processData, Sequence sequence)
        {
            if (sequence.clues.Length == 1)
            {
                // The upper bound 3 caps the slack this tactic handles. A single clue must be
                // longer than the slack for Delta to draw anything.
                for (int delta = 2; delta <= 3; delta++)
                {
                    var moves = Delta(processData, sequence, delta, Tactic.DeltaTwoMore1c);
                    if (moves != null)
                    {
                        // Moves are forwarded one by one, so any pushes and pops inside Delta stay
                        // interleaved with this caller's yields.
                        var moveEnumerator = moves.GetEnumerator();
                        while (moveEnumerator.MoveNext())
                            yield return moveEnumerator.Current;
                    }
                }
            }
        }

        /// <summary>
        /// Two free cells with exactly two clues. Each clue longer than 2 contributes its cells
        /// from offset+2 to its packed end.
        /// </summary>
        static IEnumerable<MoveDetails> DeltaTwo2c(ProcessData processData, Sequence sequence)
        {
            if (sequence.clues.Length == 2)
                return Delta(processData, sequence, 2, Tactic.DeltaTwo2c);
            else
                return null;
        }

        /// <summary>
        /// For a single clue on a balanced sequence, finds the outermost drawn cell reachable from
        /// each end of the sequence-coloured stretch and draws every cell strictly between the two,
        /// since one clue cannot leave a gap. Each scan starts at the first or last cell of the
        /// sequence colour and walks inward over undrawn coloured cells. A mentally drawn cell ends
        /// the scan and counts as drawn. Undrawn cells that qualify but are not known yet are added
        /// to a memory request.
        /// </summary>
        static IEnumerable<MoveDetails> FillInside(ProcessData processData, Sequence sequence)
        {
            if ((sequence.clues.Length == 1) && sequence.isBalanced)
            {
                // Created lazily by whichever scan first meets an unknown candidate cell, so each
                // call makes at most one FillInside request and both scans add their leaves under
                // the same Or.
                MemoryEngine.Or memoryRequestRootOperator = null;

                // Operations of the mental draws that ended either scan. They are pushed around
                // SubmitDraws so that they are active while the move is submitted.
                List<Operation> additionalOperations = new List<Operation>();

                int firstCellIndex = 0;
                // Skips leading cells of other colours. If no cell has the sequence colour,
                // firstCellIndex ends at cells.Length and the next loop does not run.
                while ((firstCellIndex < sequence.cells.Length) && (sequence.cells[firstCellIndex].colorIndex != sequence.color)) // first cell with color index
                    firstCellIndex++;
                // The scan starts on the first coloured cell. If that cell is already drawn, the
                // loop below exits at once and leaves the index on it.
                int firstDrawnCellIndex = firstCellIndex;
                ProcessData.Step.MentalDrawInfo firstMentalDraw = null;
                // Walks inward while the cell is coloured and undrawn and no mental draw has been
                // found. It exits on a really drawn cell, on a cell of another colour, at the
                // array end, or after a mental draw. In that last case the index is not advanced,
                // so it still points at the mentally drawn cell.
                while ((firstDrawnCellIndex < sequence.cells.Length) && (sequence.cells[firstDrawnCellIndex].colorIndex == sequence.color) && (sequence.cells[firstDrawnCellIndex].isDrawn == false) && (firstMentalDraw == null)) // first cell not drawn but drawable with color index
                {
                    // Only cells that pass the plain IsCellFree test but fail it with TestSpecials
                    // are looked up or requested. Other undrawn coloured cells are stepped over
                    // without effect.
                    if (sequence.cells[firstDrawnCellIndex].IsCellFree(sequence.color, CellModel.FreeFlags.None) && (sequence.cells[firstDrawnCellIndex].IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials) == false))
                    {
                        // A non-null result carries the operations that make this cell count as
                        // drawn in the current step.
                        ProcessData.Step.MentalDrawInfo mentalDraw = processData.currentStep.IsMentallyDrawn(sequence.cells[firstDrawnCellIndex].id);
                        if (mentalDraw == null)
                        {
                            if (memoryRequestRootOperator == null)
                            {
                                MemoryEngine.Root memoryRequestRoot = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.FillInside);
                                memoryRequestRootOperator = memoryRequestRoot.CreateChildBranch<MemoryEngine.Or>();
                            }
                            // The leaf uses the cell's own colour index, which equals
                            // sequence.color here because of the loop condition.
                            memoryRequestRootOperator.CreateChildLeaf<MemoryEngine.Draw>(processData, sequence.cells[firstDrawnCellIndex].colorIndex, sequence.cells[firstDrawnCellIndex].id);
                        }
                        else
                        {
                            // Setting firstMentalDraw both stops the loop and keeps the index on
                            // this cell. Its operations are queued for the push below.
                            firstMentalDraw = mentalDraw;
                            additionalOperations.AddRange(mentalDraw.operations);
                        }
                    }
                    // Advancing only while nothing was found leaves the index on the mentally
                    // drawn cell, so later code treats it as the drawn end.
                    if (firstMentalDraw == null)
                        firstDrawnCellIndex++;
                }
                // The scan stopped on a cell of another colour, so no drawn cell was found in this
                // stretch. cells.Length then means not found and disables the draw below.
                if ((firstDrawnCellIndex < sequence.cells.Length) && (sequence.cells[firstDrawnCellIndex].colorIndex != sequence.color)) // first cell drawn is not with color index.
                    firstDrawnCellIndex = sequence.cells.Length;

                // Mirror scan from the right end of the coloured stretch, with -1 as the not-found
                // value.
                int lastCellIndex = sequence.cells.Length - 1;
                while ((lastCellIndex >= 0) && (sequence.cells[lastCellIndex].colorIndex != sequence.color)) // last cell with color index
                    lastCellIndex--;
                int lastDrawnCellIndex = lastCellIndex;
                ProcessData.Step.MentalDrawInfo lastMentalDraw = null;
                // Same exit rules as the left scan: a really drawn cell, a cell of another colour,
                // index -1, or a mental draw, which keeps the index on that cell.
                while ((lastDrawnCellIndex >= 0) && (sequence.cells[lastDrawnCellIndex].colorIndex == sequence.color) && (sequence.cells[lastDrawnCellIndex].isDrawn == false) && (lastMentalDraw == null)) // last cell not drawn but drawable with color index
                {
                    if (sequence.cells[lastDrawnCellIndex].IsCellFree(sequence.color, CellModel.FreeFlags.None) && (sequence.cells[lastDrawnCellIndex].IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials) == false))
                    {
                        ProcessData.Step.MentalDrawInfo mentalDraw = processData.currentStep.IsMentallyDrawn(sequence.cells[lastDrawnCellIndex].id);
                        if (mentalDraw == null)
                        {
                            if (memoryRequestRootOperator == null)
                            {
                                MemoryEngine.Root memoryRequestRoot = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.FillInside);
                                memoryRequestRootOperator = memoryRequestRoot.CreateChildBranch<MemoryEngine.Or>();
                            }
                            memoryRequestRootOperator.CreateChildLeaf<MemoryEngine.Draw>(processData, sequence.cells[lastDrawnCellIndex].colorIndex, sequence.cells[lastDrawnCellIndex].id);
                        }
                        else
                        {
                            lastMentalDraw = mentalDraw;
                            additionalOperations.AddRange(mentalDraw.operations);
                        }
                    }
                    if (lastMentalDraw == null)
                        lastDrawnCellIndex--;
                }
                // A right scan that stopped on another colour resets the index to -1, just as the
                // left scan used cells.Length.
                if ((lastDrawnCellIndex >= 0) && (sequence.cells[lastDrawnCellIndex].colorIndex != sequence.color)) // last cell drawn is not with color index.
                    lastDrawnCellIndex = -1;

                // Draws only when a left end was found and the two ends are different cells.
                // Example: coloured cells 0 to 9 with cells 2 and 6 drawn give first 2 and last 6,
                // so the block starts at 3 with length 6 - 2 - 1 = 3, covering cells 3 to 5. A
                // single drawn cell makes both ends equal, and nothing is drawn.
                if ((firstDrawnCellIndex < sequence.cells.Length) && (firstDrawnCellIndex != lastDrawnCellIndex))
                {
                    // Mental-draw operations from both scans are pushed in the order they were
                    // collected, left scan first.
                    for (int additionalOperationIndex = 0; additionalOperationIndex < additionalOperations.Count; additionalOperationIndex++)
                        processData.currentStep.PushOperation(additionalOperations[additionalOperationIndex]);

                    // Starts one past the left end and stops one before the right end. The two end
                    // cells are excluded because they already count as drawn.
                    Sequence.CellBlock cellBlockToDraw = new Sequence.CellBlock(sequence, firstDrawnCellIndex + 1, lastDrawnCellIndex - firstDrawnCellIndex - 1);
                    MoveDetails moveDetails = processData.currentStep.SubmitDraws(Tactic.FillInside, cellBlockToDraw);
                    if (moveDetails != null)
                        yield return moveDetails;

                    // Popped in reverse push order, and only when the consumer resumes enumeration
                    // after the yield. The operations therefore stay active while the yielded move
                    // is in use.
                    for (int additionalOperationIndex = additionalOperations.Count - 1; additionalOperationIndex >= 0; additionalOperationIndex--)
                        processData.currentStep.PopOperation(additionalOperations[additionalOperationIndex]);
                }
            }
        }

        /// <summary>
        /// Walks a balanced sequence one coloured stretch per clue, and for each stretch that still
        /// has an undrawn cell checks both ends. An end anchors a block when it is drawn, really or
        /// mentally, and bordered by the grid edge, a visibly dead neighbour, or a crossed
        /// neighbour. The block then grows inward from that end, sized by the clue candidates for
        /// that end cell. Missing draws and crosses at the ends are posted to a memory request
        /// instead.
        /// </summary>
        static IEnumerable<MoveDetails> ExtendStuck(ProcessData processData, Sequence sequence)
        {
            if (sequence.isBalanced && (sequence.clues.Length > 0))
            {
                // Range of cells each clue could occupy. Each end cell is looked up in these
                // blocks to learn which clues could cover it.
                Sequence.CellBlock[] cluesBlocks = Tools.GetClueBlocks(sequence);
                int cellIndex = 0;
                int clueIndex = 0;
                // The clue index advances once per coloured stretch, so the n-th run of
                // sequence-coloured cells is paired with clue n.
                while (clueIndex < sequence.clues.Length)
                {
                    // Skips to the start of the next stretch of the sequence colour.
                    while ((cellIndex < sequence.cells.Length) && (sequence.cells[cellIndex].colorIndex != sequence.color))
                        cellIndex++;

                    int firstCellIndex = cellIndex;
                    // Seeds the undrawn flag from the stretch's first cell before the loop looks
                    // at the rest, so a one-cell stretch is handled too.
                    bool atLeastOneCellNotDrawn = !sequence.cells[cellIndex].isDrawn;
                    cellIndex++;
                    while ((cellIndex < sequence.cells.Length) && (sequence.cells[cellIndex].colorIndex == sequence.color))
                    {
                        atLeastOneCellNotDrawn |= !sequence.cells[cellIndex].isDrawn;
                        cellIndex++;
                    }
                    // cellIndex stops one past the stretch, so the stretch ends at cellIndex - 1.
                    int lastCellIndex = cellIndex - 1;

                    // A fully drawn stretch needs nothing and is skipped. clueIndex still advances
                    // at the bottom of the loop.
                    if (atLeastOneCellNotDrawn)
                    {
                        // Shared by both ends of this stretch and created only when a draw or
                        // cross is missing, so each stretch makes at most one request.
                        MemoryEngine.Or memoryRequestRootOperator = null;

                        // Groups the draw and the cross this end still needs, so the request asks
                        // for both together. It is created on first need.
                        MemoryEngine.And firstCellRootOperator = null;
                        // May be set to true below when the end cell is mentally drawn.
                        bool isFirstCellDrawn = sequence.cells[firstCellIndex].isDrawn;
                        {
                            // Stays null when the cell is really drawn or not a candidate, which
                            // is how the push and pop code below knows there is nothing to apply.
                            ProcessData.Step.MentalDrawInfo mentalDraw = null;
                            // Only an undrawn end that passes the plain free test and fails it
                            // with TestSpecials is looked up or requested.
                            if (!isFirstCellDrawn && sequence.cells[firstCellIndex].IsCellFree(sequence.color, CellModel.FreeFlags.None) && (sequence.cells[firstCellIndex].IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials) == false))
                            {
                                mentalDraw = processData.currentStep.IsMentallyDrawn(sequence.cells[firstCellIndex].id);
                                if (mentalDraw == null)
                                {
                                    if (memoryRequestRootOperator == null)
                                    {
                                        MemoryEngine.Root memoryRequestRoot = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.ExtendStuck);
                                        memoryRequestRootOperator = memoryRequestRoot.CreateChildBranch<MemoryEngine.Or>();
                                    }
                                    if (firstCellRootOperator == null)
                                        firstCellRootOperator = memoryRequestRootOperator.CreateChildBranch<MemoryEngine.And>();
                                    firstCellRootOperator.CreateChildLeaf<MemoryEngine.Draw>(processData, sequence.cells[firstCellIndex].colorIndex, sequence.cells[firstCellIndex].id);
                                }
                                else // (mentalDraw != null)
                                {
                                    isFirstCellDrawn = true;
                                }
                            }
                            // The end is bordered at index 0, or when the cell before it is
                            // visibly dead for this colour. Otherwise a known cross on that
                            // neighbour can stand in for the border.
                            bool isFirstCellBordered = ((firstCellIndex == 0) || (sequence.cells[firstCellIndex - 1].IsVisiblyDead(sequence.color)));
                            {
                                // Non-null only when the border comes from a cross, in which case
                                // its operations must be pushed with the draw.
                                ProcessData.Step.CrossCellInfo cross = null;
                                if (!isFirstCellBordered)
                                {
                                    // Without a cross, a Cross leaf on the neighbour joins the
                                    // same And as this end's draw leaf, and the end stays
                                    // unbordered.
                                    cross = processData.currentStep.HasCross(sequence.color, sequence.cells[firstCellIndex - 1].id);
                                    if (cross == null)
                                    {
                                        if (memoryRequestRootOperator == null)
                                        {
                                            MemoryEngine.Root crossRequestRoot = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.ExtendStuck);
                                            memoryRequestRootOperator = crossRequestRoot.CreateChildBranch<MemoryEngine.Or>();
                                        }
                                        if (firstCellRootOperator == null)
                                            firstCellRootOperator = memoryRequestRootOperator.CreateChildBranch<MemoryEngine.And>();
                                        firstCellRootOperator.CreateChildLeaf<MemoryEngine.Cross>(processData, sequence.color, sequence.cells[firstCellIndex - 1].id);
                                    }
                                    else
                                    {
                                        isFirstCellBordered = true;
                                    }
                                }
                                // The extension needs both conditions. A drawn but unbordered end,
                                // or a bordered but undrawn one, only contributes to the memory
                                // request.
                                if (isFirstCellDrawn && isFirstCellBordered)
                                {
                                    // Candidates are the clue blocks whose range contains the end
                                    // cell.
                                    int[] potentialClueIndexes = Tools.GetCellBlockIndexesThatContainCellModel(cluesBlocks, sequence.cells[firstCellIndex]);
                                    int drawSize;
                                    // With one candidate, a visible clue draws the whole stretch
                                    // from firstCellIndex to lastCellIndex. The hidden test reads
                                    // clues[clueIndex], the clue paired with this stretch, not the
                                    // candidate index.
                                    if (potentialClueIndexes.Length == 1)
                                    {
                                        // A hidden clue draws from the end up to and including the
                                        // first undrawn cell, clamped to the stretch. Example:
                                        // stretch 4 to 9 with cells 4 and 5 drawn and 6 undrawn
                                        // gives nextCellIndex 6 and drawSize 3.
                                        if (sequence.clues[clueIndex].isHidden)
                                        {
                                            int nextCellIndex = firstCellIndex;
                                            while ((nextCellIndex <= lastCellIndex) && (sequence.cells[nextCellIndex].isDrawn == true))
                                                nextCellIndex++;
                                            nextCellIndex = Mathf.Min(nextCellIndex, lastCellIndex);
                                            drawSize = nextCellIndex - firstCellIndex + 1;
                                        }
                                        else
                                        {
                                            drawSize = lastCellIndex - firstCellIndex + 1;
                                        }
                                    }
                                    else
                                    {
                                        // With several candidates, the block is only as long as
                                        // the smallest candidate, counting a hidden clue as 1.
                                        // With no candidate the array is empty, and Unity's
                                        // Mathf.Min returns 0, which the drawSize test below
                                        // skips.
                                        var clueValues = Array.ConvertAll<int, int>(potentialClueIndexes, item => { return sequence.clues[item].isHidden ? 1 : sequence.clues[item].value; });
                                        drawSize = Mathf.Min(clueValues);
                                    }
                                    // Zero also results when a candidate clue's value is 0, so
                                    // nothing is submitted in that case.
                                    if (drawSize > 0)
                                    {
                                        // The cross is pushed before the mental draw and popped
                                        // after it, keeping stack order with the stack in
                                        // currentStep.
                                        if (cross != null)
                                        {
                                            for (int operationIndex = 0; operationIndex < cross.operations.Length; operationIndex++)
                                                processData.currentStep.PushOperation(cross.operations[operationIndex]);
                                        }
                                        if (mentalDraw != null)
                                        {
                                            for (int operationIndex = 0; operationIndex < mentalDraw.operations.Length; operationIndex++)
                                                processData.currentStep.PushOperation(mentalDraw.operations[operationIndex]);
                                        }

                                        // The block starts at the bordered first cell and runs
                                        // drawSize cells inward.
                                        Sequence.CellBlock cellBlockToDraw = new Sequence.CellBlock(sequence, firstCellIndex, drawSize);
                                        MoveDetails moveDetails = processData.currentStep.SubmitDraws(Tactic.ExtendStuck, cellBlockToDraw);
                                        if (moveDetails != null)
                                            yield return moveDetails;

                                        // Pops run only once the consumer resumes after the yield,
                                        // so the pushed state covers the move while it is used.
                                        if (mentalDraw != null)
                                        {
                                            for (int operationIndex = mentalDraw.operations.Length - 1; operationIndex >= 0; operationIndex--)
                                                processData.currentStep.PopOperation(mentalDraw.operations[operationIndex]);
                                        }
                                        if (cross != null)
                                        {
                                            for (int operationIndex = cross.operations.Length - 1; operationIndex >= 0; operationIndex--)
                                                processData.currentStep.PopOperation(cross.operations[operationIndex]);
                                        }
                                    }
                                }
                            }
                        }

                        // Mirror of the first-end logic for the stretch's last cell. It shares
                        // memoryRequestRootOperator with the first end but builds its own And
                        // group.
                        MemoryEngine.And lastCellRootOperator = null;
                        bool isLastCellDrawn = sequence.cells[lastCellIndex].isDrawn;
                        {
                            ProcessData.Step.MentalDrawInfo mentalDraw = null;
                            // Same candidate test as for the first cell. A mental draw marks the
                            // end as drawn instead of adding a request.
                            if (!isLastCellDrawn && sequence.cells[lastCellIndex].IsCellFree(sequence.color, CellModel.FreeFlags.None) && (sequence.cells[lastCellIndex].IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials) == false))
                            {
                                mentalDraw = processData.currentStep.IsMentallyDrawn(sequence.cells[lastCellIndex].id);
                                if (mentalDraw == null)
                                {
                                    if (memoryRequestRootOperator == null)
                                    {
                                        MemoryEngine.Root memoryRequestRoot = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.ExtendStuck);
                                        memoryRequestRootOperator = memoryRequestRoot.CreateChildBranch<MemoryEngine.Or>();
                                    }
                                    if (lastCellRootOperator == null)
                                        lastCellRootOperator = memoryRequestRootOperator.CreateChildBranch<MemoryEngine.And>();
                                    lastCellRootOperator.CreateChildLeaf<MemoryEngine.Draw>(processData, sequence.cells[lastCellIndex].colorIndex, sequence.cells[lastCellIndex].id);
                                }
                                else // (mentalDraw != null)
                                {
                                    isLastCellDrawn = true;
                                }
                            }
                            // Bordered at the last cell of the sequence, or when the next cell is
                            // visibly dead for this colour. Otherwise a cross on that next cell is
                            // looked up.
                            bool isLastCellBordered = ((lastCellIndex == sequence.cells.Length - 1) || (sequence.cells[lastCellIndex + 1].IsVisiblyDead(sequence.color)));
                            {
                                ProcessData.Step.CrossCellInfo cross = null;
                                if (!isLastCellBordered)
                                {
                                    cross = processData.currentStep.HasCross(sequence.color, sequence.cells[lastCellIndex + 1].id);
                                    if (cross == null)
                                    {
                                        if (memoryRequestRootOperator == null)
                                        {
                                            MemoryEngine.Root crossRequestRoot = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.ExtendStuck);
                                            memoryRequestRootOperator = crossRequestRoot.CreateChildBranch<MemoryEngine.Or>();
                                        }
                                        if (lastCellRootOperator == null)
                                            lastCellRootOperator = memoryRequestRootOperator.CreateChildBranch<MemoryEngine.And>();
                                        lastCellRootOperator.CreateChildLeaf<MemoryEngine.Cross>(processData, sequence.color, sequence.cells[lastCellIndex + 1].id);
                                    }
                                    else
                                    {
                                        isLastCellBordered = true;
                                    }
                                }
                                if (isLastCellDrawn && isLastCellBordered)
                                {
                                    // Candidates for the last cell. Like the first end, a single
                                    // candidate uses the paired clue and several use the smallest
                                    // value.
                                    int[] potentialClueIndexes = Tools.GetCellBlockIndexesThatContainCellModel(cluesBlocks, sequence.cells[lastCellIndex]);
                                    int drawSize;
                                    if (potentialClueIndexes.Length == 1)
                                    {
                                        // Hidden clue: walks left over drawn cells and draws from
                                        // the first undrawn cell found, clamped at firstCellIndex,
                                        // up to lastCellIndex. Example: stretch 2 to 8 with cells
                                        // 7 and 8 drawn gives previousCellIndex 6 and drawSize 3.
                                        if (sequence.clues[clueIndex].isHidden)
                                        {
                                            int previousCellIndex = lastCellIndex;
                                            while ((previousCellIndex >= firstCellIndex) && (sequence.cells[previousCellIndex].isDrawn == true))
                                                previousCellIndex--;
                                            previousCellIndex = Mathf.Max(previousCellIndex, firstCellIndex);
                                            drawSize = lastCellIndex - previousCellIndex + 1;
                                        }
                                        else
                                        {
                                            drawSize = lastCellIndex - firstCellIndex + 1;
                                        }
                                    }
                                    else
                                    {
                                        var clueValues = Array.ConvertAll<int, int>(potentialClueIndexes, item => { return sequence.clues[item].isHidden ? 1 : sequence.clues[item].value; });
                                        drawSize = Mathf.Min(clueValues);
                                    }
                                    if (drawSize > 0)
                                    {
                                        if (cross != null)
                                        {
                                            for (int operationIndex = 0; operationIndex < cross.operations.Length; operationIndex++)
                                                processData.currentStep.PushOperation(cross.operations[operationIndex]);
                                        }
                                        if (mentalDraw != null)
                                        {
                                            for (int operationIndex = 0; operationIndex < mentalDraw.operations.Length; operationIndex++)
                                                processData.currentStep.PushOperation(mentalDraw.operations[operationIndex]);
                                        }

                                        // The block ends at lastCellIndex: it starts at 1 + last -
                                        // size, so last 8 and size 3 start at 6.
                                        Sequence.CellBlock cellBlockToDraw = new Sequence.CellBlock(sequence, 1 + lastCellIndex - drawSize, drawSize);
                                        MoveDetails moveDetails = processData.currentStep.SubmitDraws(Tactic.ExtendStuck, cellBlockToDraw);
                                        if (moveDetails != null)
                                            yield return moveDetails;

                                        if (mentalDraw != null)
                                        {
                                            for (int operationIndex = mentalDraw.operations.Length - 1; operationIndex >= 0; operationIndex--)
                                                processData.currentStep.PopOperation(mentalDraw.operations[operationIndex]);
                                        }
                                        if (cross != null)
                                        {
                                            for (int operationIndex = cross.operations.Length - 1; operationIndex >= 0; operationIndex--)
                                                processData.currentStep.PopOperation(cross.operations[operationIndex]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // One clue is consumed per stretch, whether or not anything was drawn or
                    // requested for it.
                    clueIndex++;
                }
            }
        }

        /// <summary>
        /// Draws cells that a clue must reach from its boundary. A left-to-right pass tracks the
        /// last dead or crossed cell before each coloured stretch. When a stretch has a drawn cell
        /// and then reaches a coloured cell that is neither drawn nor a pending candidate, the pass
        /// draws from there to the earliest end of the clue starting after that boundary. A
        /// right-to-left pass does the mirror. Once a cell that may belong to more than one clue is
        /// met, the rest of its stretch is skipped.
        /// </summary>
        static IEnumerable<MoveDetails> ExtendDist(ProcessData processData, Sequence sequence)
        {
            if (sequence.isBalanced && (sequence.clues.Length > 0))
            {
                // Clue blocks used to detect cells that several clues could cover.
                Sequence.CellBlock[] cluesBlocks = Tools.GetClueBlocks(sequence);

                /// search from "left" to "right"
                MemoryEngine.Or memoryRequestRootOperator = null;
                {
                    // -1 acts as a boundary just before cell 0, so a clue at the line start is
                    // measured from the edge.
                    int previousDeadCellIndex = -1;
                    // Set when the boundary cell is only crossed. Its operations must be active
                    // for any draw measured from it.
                    ProcessData.Step.CrossCellInfo previousDeadCellCross = null;
                    int cellIndex = 0;
                    {
                        int clueIndex = 0;
                        // Counts coloured cells in the current stretch, so clueIndex only advances
                        // after a stretch that actually had cells.
                        int cellInBlockCounter = 0;
                        // Index of the last drawn or mentally drawn cell seen in this stretch, or
                        // -1. An extension needs one.
                        int cellDrawnInBlockIndex = -1;
                        ProcessData.Step.MentalDrawInfo previousDrawnCellMentalDraw = null;
                        {
                            // Set once a multi-clue cell is met or an extension was tried. Reset
                            // when the stretch closes.
                            bool skipRestOfTheBlock = false;
                            // Stops once every clue has been paired with a stretch, even if cells
                            // remain.
                            while ((clueIndex < sequence.clues.Length) && (cellIndex < sequence.cells.Length))
                            {
                                CellModelWrapper cellModel = sequence.cells[cellIndex];
                                if (cellModel.colorIndex == sequence.color) // on sequence
                                {
                                    if (!skipRestOfTheBlock)
                                    {
                                        // Any cell inside more than one clue block makes the
                                        // boundary-to-clue pairing uncertain for the rest of the
                                        // stretch.
                                        int[] clueIndexes = Tools.GetCellBlockIndexesThatContainCellModel(cluesBlocks, cellModel);
                                        if (clueIndexes.Length > 1) // cell can belong to more that one clue.
                                            skipRestOfTheBlock = true;
                                    }
                                    if (!skipRestOfTheBlock)
                                    {
                                        // A real drawn cell needs no extra operations, so the
                                        // remembered mental draw is cleared.
                                        if (cellModel.isDrawn == true)
                                        {
                                            previousDrawnCellMentalDraw = null;
                                            cellDrawnInBlockIndex = cellIndex;
                                        }
                                        else if (cellModel.IsCellFree(sequence.color, CellModel.FreeFlags.None) && (cellModel.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials) == false))
                                        {
                                            // Null when the cell is not mentally drawn, in which
                                            // case a Draw leaf is requested and the cell does not
                                            // count as drawn. A found mental draw counts as drawn,
                                            // and its info is kept for the push.
                                            previousDrawnCellMentalDraw = processData.currentStep.IsMentallyDrawn(cellModel.id);
                                            if (previousDrawnCellMentalDraw == null)
                                            {
                                                if (memoryRequestRootOperator == null)
                                                {
                                                    MemoryEngine.Root memoryRequestRoot = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.ExtendDist);
                                                    memoryRequestRootOperator = memoryRequestRoot.CreateChildBranch<MemoryEngine.Or>();
                                                }
                                                memoryRequestRootOperator.CreateChildLeaf<MemoryEngine.Draw>(processData, cellModel.colorIndex, cellModel.id);
                                            }
                                            else
                                            {
                                                cellDrawnInBlockIndex = cellIndex;
                                            }
                                        }
                                        else if (cellDrawnInBlockIndex >= 0)
                                        {
                                            // Reached after a drawn cell in this stretch, at a
                                            // coloured cell that is neither drawn nor a free
                                            // candidate. A hidden clue counts as 1.
                                            int clueValue = sequence.clues[clueIndex].isHidden ? 1 : sequence.clues[clueIndex].value;
                                            // A clue starting after the boundary at
                                            // previousDeadCellIndex can end no earlier than
                                            // previousDeadCellIndex + clueValue. Example: boundary
                                            // 2, clue 4 and current cell 5 give delta 2 + 4 + 1 -
                                            // 5 = 2, drawing cells 5 and 6.
                                            int delta = (previousDeadCellIndex + clueValue + 1) - cellIndex;
                                            // Zero or less means the clue's earliest end is before
                                            // this cell, so there is nothing to extend.
                                            if (delta > 0)
                                            {
                                                // Boundary cross first, then the latest mental draw.
                                                // Both are popped in the reverse order after the
                                                // consumer resumes.
                                                if (previousDeadCellCross != null)
                                                {
                                                    for (int operationIndex = 0; operationIndex < previousDeadCellCross.operations.Length; operationIndex++)
                                                        processData.currentStep.PushOperation(previousDeadCellCross.operations[operationIndex]);
                                                }
                                                if (previousDrawnCellMentalDraw != null)
                                                {
                                                    for (int operationIndex = 0; operationIndex < previousDrawnCellMentalDraw.operations.Length; operationIndex++)
                                                        processData.currentStep.PushOperation(previousDrawnCellMentalDraw.operations[operationIndex]);
                                                }

                                                // The block starts at the current cell and covers
                                                // delta cells forward.
                                                Sequence.CellBlock cellBlockToDraw = new Sequence.CellBlock(sequence, cellIndex, delta);
                                                MoveDetails moveDetails = processData.currentStep.SubmitDraws(Tactic.ExtendDist, cellBlockToDraw);
                                                if (moveDetails != null)
                                                    yield return moveDetails;


                                                if (previousDrawnCellMentalDraw != null)
                                                {
                                                    for (int operationIndex = previousDrawnCellMentalDraw.operations.Length - 1; operationIndex >= 0; operationIndex--)
                                                        processData.currentStep.PopOperation(previousDrawnCellMentalDraw.operations[operationIndex]);
                                                }
                                                if (previousDeadCellCross != null)
                                                {
                                                    for (int operationIndex = previousDeadCellCross.operations.Length - 1; operationIndex >= 0; operationIndex--)
                                                        processData.currentStep.PopOperation(previousDeadCellCross.operations[operationIndex]);
                                                }
                                            }

                                            // Whether or not anything was drawn, the rest of the
                                            // stretch is ignored, giving at most one extension per
                                            // stretch.
                                            skipRestOfTheBlock = true;
                                        }
                                    }

                                    // Counted even for skipped cells, so a stretch that only had
                                    // ambiguous cells still consumes a clue.
                                    cellInBlockCounter++;
                                }
                                else
                                {
                                    // A cell off the sequence colour closes the stretch. It
                                    // becomes the new boundary when visibly dead, with no
                                    // operations needed.
                                    if (cellModel.IsVisiblyDead(sequence.color))
                                    {
                                        previousDeadCellCross = null;
                                        previousDeadCellIndex = cellIndex;
                                    }
                                    else
                                    {
                                        // A cell that is not visibly dead becomes the boundary
                                        // only through a known cross. Without one, a Cross leaf is
                                        // requested and previousDeadCellIndex keeps the older
                                        // boundary, so later deltas are measured from further
                                        // back.
                                        previousDeadCellCross = processData.currentStep.HasCross(sequence.color, cellModel.id);
                                        if (previousDeadCellCross == null)
                                        {
                                            if (memoryRequestRootOperator == null)
                                            {
                                                MemoryEngine.Root memoryRequestRoot = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.ExtendDist);
                                                memoryRequestRootOperator = memoryRequestRoot.CreateChildBranch<MemoryEngine.Or>();
                                            }
                                            memoryRequestRootOperator.CreateChildLeaf<MemoryEngine.Cross>(processData, sequence.color, cellModel.id);
                                        }
                                        else
                                        {
                                            previousDeadCellIndex = cellIndex;
                                        }
                                    }
                                    // Advances to the next clue only if the closing stretch had
                                    // coloured cells, so consecutive non-coloured cells do not
                                    // consume clues.
                                    if (cellInBlockCounter > 0)
                                        clueIndex++;
                                    cellInBlockCounter = 0;
                                    // These resets are per run, so skipRestOfTheBlock applies
                                    // only to the cells of the run just closed.
                                    cellDrawnInBlockIndex = -1;
                                    skipRestOfTheBlock = false;
                                    previousDrawnCellMentalDraw = null;
                                }
                                cellIndex++;
                            }
                        }
                    }
                }

                /// search from "right" to "left"
                {
                    // cells.Length acts as a boundary just past the last cell for the mirror pass.
                    int previousDeadCellIndex = sequence.cells.Length;
                    ProcessData.Step.CrossCellInfo previousDeadCellCross = null;
                    // Scans from the last cell down to 0, pairing stretches with clues from the
                    // last clue backward.
                    int cellIndex = sequence.cells.Length - 1;
                    {
                        // Starts at the last clue. The loop ends when clueIndex drops below 0 or
                        // the cells run out.
                        int clueIndex = sequence.clues.Length - 1;
                        int cellInBlockCounter = 0;
                        int cellDrawnInBlockIndex = -1;
                        ProcessData.Step.MentalDrawInfo previousDrawnCellMentalDraw = null;
                        {
                            bool skipRestOfTheBlock = false;
                            // Shares memoryRequestRootOperator with the left pass, so both passes
                            // add leaves to the same ExtendDist request.
                            while ((clueIndex >= 0) && (cellIndex >= 0))
                            {
                                CellModelWrapper cellModel = sequence.cells[cellIndex];
                                if (cellModel.colorIndex == sequence.color) // on sequence
                                {
                                    if (!skipRestOfTheBlock)
                                    {
                                        int[] clueIndexes = Tools.GetCellBlockIndexesThatContainCellModel(cluesBlocks, cellModel);
                                        if (clueIndexes.Length > 1) // cell can belong to more that one clue.
                                            skipRestOfTheBlock = true;
                                    }
                                    if (!skipRestOfTheBlock)
                                    {
                                        if (cellModel.isDrawn == true)
                                        {
                                            previousDrawnCellMentalDraw = null;
                                            cellDrawnInBlockIndex = cellIndex;
                                        }
                                        else if (cellModel.IsCellFree(sequence.color, CellModel.FreeFlags.None) && (cellModel.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials) == false))
                                        {
                                            // Same candidate handling as the left pass: an unknown
                                            // cell is requested, and a mental draw counts as
                                            // drawn.
                                            previousDrawnCellMentalDraw = processData.currentStep.IsMentallyDrawn(cellModel.id);
                                            if (previousDrawnCellMentalDraw == null)
                                            {
                                                if (memoryRequestRootOperator == null)
                                                {
                                                    MemoryEngine.Root memoryRequstRoot = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.ExtendDist);
                                                    memoryRequestRootOperator = memoryRequstRoot.CreateChildBranch<MemoryEngine.Or>();
                                                }
                                                memoryRequestRootOperator.CreateChildLeaf<MemoryEngine.Draw>(processData, cellModel.colorIndex, cellModel.id);
                                            }
                                            else
                                            {
                                                cellDrawnInBlockIndex = cellIndex;
                                            }
                                        }
                                        else if (cellDrawnInBlockIndex >= 0)
                                        {
                                            int clueValue = sequence.clues[clueIndex].isHidden ? 1 : sequence.clues[clueIndex].value;
                                            // Mirror of the left pass: the clue before the
                                            // boundary can start no later than
                                            // previousDeadCellIndex - clueValue. Example: boundary
                                            // 12, clue 4 and current cell 9 give delta 9 - (12 - 4
                                            // - 1) = 2.
                                            int delta = cellIndex - (previousDeadCellIndex - clueValue - 1);
                                            if (delta > 0)
                                            {
                                                if (previousDeadCellCross != null)
                                                {
                                                    for (int operationIndex = 0; operationIndex < previousDeadCellCross.operations.Length; operationIndex++)
                                                        processData.currentStep.PushOperation(previousDeadCellCross.operations[operationIndex]);
                                                }
                                                if (previousDrawnCellMentalDraw != null)
                                                {
                                                    for (int operationIndex = 0; operationIndex < previousDrawnCellMentalDraw.operations.Length; operationIndex++)
                                                        processData.currentStep.PushOperation(previousDrawnCellMentalDraw.operations[operationIndex]);
                                                }

                                                // The block ends at the current cell: it starts at 1
                                                // + 9 - 2 = 8 in the example, covering cells 8 and
                                                // 9.
                                                Sequence.CellBlock cellBlockToDraw = new Sequence.CellBlock(sequence, 1 + cellIndex - delta, delta);
                                                MoveDetails moveDetails = processData.currentStep.SubmitDraws(Tactic.ExtendDist, cellBlockToDraw);
                                                if (moveDetails != null)
                                                    yield return moveDetails;


                                                if (previousDrawnCellMentalDraw != null)
                                                {
                                                    for (int operationIndex = previousDrawnCellMentalDraw.operations.Length - 1; operationIndex >= 0; operationIndex--)
                                                        processData.currentStep.PopOperation(previousDrawnCellMentalDraw.operations[operationIndex]);
                                                }
                                                if (previousDeadCellCross != null)
                                                {
                                                    for (int operationIndex = previousDeadCellCross.operations.Length - 1; operationIndex >= 0; operationIndex--)
                                                        processData.currentStep.PopOperation(previousDeadCellCross.operations[operationIndex]);
                                                }
                                            }

                                            // As in the left pass, at most one extension per
                                            // stretch.
                                            skipRestOfTheBlock = true;
                                        }
                                    }

                                    cellInBlockCounter++;
                                }
                                else
                                {
                                    if (cellModel.IsVisiblyDead(sequence.color))
                                    {
                                        previousDeadCellCross = null;
                                        previousDeadCellIndex = cellIndex;
                                    }
                                    else
                                    {
                                        previousDeadCellCross = processData.currentStep.HasCross(sequence.color, cellModel.id);
                                        if (previousDeadCellCross == null)
                                        {
                                            if (memoryRequestRootOperator == null)
                                            {
                                                MemoryEngine.Root memoryRequstRoot = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.ExtendDist);
                                                memoryRequestRootOperator = memoryRequstRoot.CreateChildBranch<MemoryEngine.Or>();
                                            }
                                            memoryRequestRootOperator.CreateChildLeaf<MemoryEngine.Cross>(processData, sequence.color, cellModel.id);
                                        }
                                        else
                                        {
                                            previousDeadCellIndex = cellIndex;
                                        }
                                    }
                                    // The mirror pass steps to the previous clue after a non-empty
                                    // stretch.
                                    if (cellInBlockCounter > 0)
                                        clueIndex--;
                                    cellInBlockCounter = 0;
                                    cellDrawnInBlockIndex = -1;
                                    skipRestOfTheBlock = false;
                                    previousDrawnCellMentalDraw = null;
                                }
                                cellIndex--;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On a root sequence with clues, draws any undrawn cell of the sequence colour that every
        /// other unfinished colour has ruled out, either visibly or by a known cross. The draw is
        /// submitted with those crosses' operations pushed. Cells still missing crosses feed a
        /// memory request instead: one Cross leaf when a single colour is missing, or an And of
        /// crosses when several are.
        /// </summary>
        static IEnumerable<MoveDetails> OtherColorsDead(ProcessData processData, Sequence sequence)
        {
            if (sequence.isRootSequence && (sequence.clues.Length > 0))
            {
                MemoryEngine.Or requestRootOperator = null;

                // Each cell is handled on its own, so one call can yield several single-cell draws
                // and request crosses for other cells.
                int cellIndex = 0;
                while (cellIndex < sequence.cells.Length)
                {
                    CellModelWrapper cellModel = sequence.cells[cellIndex];
                    if ((cellModel.colorIndex == sequence.color) && (cellModel.isDrawn == false))
                    {
                        // Built fresh per cell: colours still needing a cross, and the operations
                        // of crosses already known.
                        List<byte> notCrossedColorIndexes = new List<byte>();
                        List<Operation> totalCrossOperations = new List<Operation>();

                        // Colours equal to the sequence colour, finished in the grid, or visibly
                        // dead on this cell need no cross and are skipped. The loop counter is a
                        // byte to match the colour indexes.
                        for (byte colorIndex = 0; colorIndex < processData.gridModel.colorCount; colorIndex++)
                        {
                            if ((colorIndex != sequence.color) && (processData.gridModel.IsColorFinished(colorIndex) == false) && (cellModel.IsVisiblyDead(colorIndex) == false))
                            {
                                // A known cross contributes its operations. A missing one marks
                                // the colour as still open for this cell.
                                ProcessData.Step.CrossCellInfo crossInfo = processData.currentStep.HasCross(colorIndex, cellModel.id);
                                if (crossInfo == null)
                                    notCrossedColorIndexes.Add(colorIndex);
                                else
                                    totalCrossOperations.AddRange(crossInfo.operations);
                            }
                        }

                        // Every remaining colour is crossed, so the cell can only be this colour.
                        // If no other colour needed checking, both lists are empty and the cell is
                        // drawn with nothing pushed.
                        if (notCrossedColorIndexes.Count == 0)
                        {
                            for (int previousOperationIndex = 0; previousOperationIndex < totalCrossOperations.Count; previousOperationIndex++)
                                processData.currentStep.PushOperation(totalCrossOperations[previousOperationIndex]);

                            // A one-cell block at the current index.
                            Sequence.CellBlock cellBlockToDraw = new Sequence.CellBlock(sequence, cellIndex, 1);
                            MoveDetails moveDetails = processData.currentStep.SubmitDraws(Tactic.OtherColorsDead, cellBlockToDraw);
                            if (moveDetails != null)
                                yield return moveDetails;

                            for (int previousOperationIndex = totalCrossOperations.Count - 1; previousOperationIndex >= 0; previousOperationIndex--)
                                processData.currentStep.PopOperation(totalCrossOperations[previousOperationIndex]);
                        }
                        else
                        {
                            // One OtherColorsDead request per call, shared by all cells that still
                            // miss crosses.
                            if (requestRootOperator == null)
                            {
                                MemoryEngine.Root requestRoot = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.OtherColorsDead);
                                requestRootOperator = requestRoot.CreateChildBranch<MemoryEngine.Or>();
                            }

                            // A single missing colour goes straight under the Or. Several go into
                            // an And, because all of them are needed for this cell.
                            if (notCrossedColorIndexes.Count == 1)
                            {
                                requestRootOperator.CreateChildLeaf<MemoryEngine.Cross>(processData, notCrossedColorIndexes[0], cellModel.id);
                            }
                            else
                            {
                                MemoryEngine.And requestAnd = requestRootOperator.CreateChildBranch<MemoryEngine.And>();
                                for (int otherColorIndex = 0; otherColorIndex < notCrossedColorIndexes.Count; otherColorIndex++)
                                    requestAnd.CreateChildLeaf<MemoryEngine.Cross>(processData, notCrossedColorIndexes[otherColorIndex], cellModel.id);
                            }
                        }
                    }
                    cellIndex++;
                }
            }
        }

        /// <summary>
        /// For one orthogonal sequence, counts the clues that are neither marked done nor fully
        /// covered by drawn or mentally drawn cells. Returns whether any such clue has size 1, with
        /// a hidden clue counting. Each clue's cell range comes from the ids of its first and last
        /// cells within a_orthoSequence.cells, the last searched from the first's index on. For
        /// each counted clue, in clue order, a_additionalOperations holds the mental-draw
        /// operations met before its first uncovered cell.
        /// </summary>
        static bool BrokenLineOnTwoSequences_OrthoSequenceCluesComputation(ProcessData processData, Sequence a_orthoSequence, out int a_cluesNotDoneCount, out Operation[][] a_additionalOperations)
        {
            // One list per counted clue, turned into jagged arrays at the end so that index 0 is
            // the first unfinished clue.
            List<List<Operation>> a_additionalOperationsList = new List<List<Operation>>();

            a_cluesNotDoneCount = 0;
            bool atLeastOneClueStaysWithSize1 = false;
            for (int k = 0; k < a_orthoSequence.clues.Length; k++)
            {
                if (a_orthoSequence.clues[k].isDone == false)
                {
                    List<Operation> additionalOperationsOnClue = new List<Operation>();

                    CellModelWrapper firstCell = a_orthoSequence.clues[k].firstCell;
                    CellModelWrapper lastCell = a_orthoSequence.clues[k].lastCell;
                    // The search runs only inside this sequence's cells, so a clue cell outside
                    // the view gives -1.
                    int firstCellIndex = Array.FindIndex(a_orthoSequence.cells, item => { return (item.id == firstCell.id); });
                    int lastCellIndex = Array.FindIndex(a_orthoSequence.cells, firstCellIndex, item => { return (item.id == lastCell.id); });
                    bool allCellsAreDrawn = true;
                    // Stops at the first cell that is neither drawn nor mentally drawn.
                    // Mental-draw operations up to that point are kept.
                    for (int cellIndex = firstCellIndex; allCellsAreDrawn && (cellIndex <= lastCellIndex); cellIndex++)
                    {
                        allCellsAreDrawn = a_orthoSequence.cells[cellIndex].isDrawn;
                        if (allCellsAreDrawn == false)
                        {
                            ProcessData.Step.MentalDrawInfo mentalDraw = processData.currentStep.IsMentallyDrawn(a_orthoSequence.cells[cellIndex].id);
                            if (mentalDraw != null)
                                additionalOperationsOnClue.AddRange(mentalDraw.operations);
                            allCellsAreDrawn = (mentalDraw != null);
                        }
                    }

                    // Fully covered clues are not counted, and the operations gathered for them
                    // are dropped.
                    if (allCellsAreDrawn == false)
                    {
                        a_additionalOperationsList.Add(additionalOperationsOnClue);
                        a_cluesNotDoneCount++;
                        // The flag is an OR over unfinished clues. With exactly one unfinished
                        // clue, it tells whether that clue has size 1.
                        atLeastOneClueStaysWithSize1 |= (a_orthoSequence.clues[k].isHidden) || (a_orthoSequence.clues[k].value == 1);
                    }
                }
            }

            // An empty list yields an empty outer array, which callers only index after checking
            // that the count is 1.
            a_additionalOperations = new Operation[a_additionalOperationsList.Count][];
            for (int k = 0; k < a_additionalOperations.Length; k++)
                a_additionalOperations[k] = a_additionalOperationsList[k].ToArray();

            return atLeastOneClueStaysWithSize1;
        }

        /// <summary>
        /// Pairs this balanced sequence with each other parallel sequence of the same colour whose
        /// clue count differs by one and whose clue cells, together with this sequence's, add up to
        /// exactly the line length. The two clue lists must then alternate with no gaps, which
        /// fixes where this sequence's blocks lie. The layout is used only if every orthogonal line
        /// through the cells keeps exactly one unfinished clue of size 1, possibly after a split,
        /// and each other free cell on it is crossed or drawn. Missing crosses and draws become one
        /// And group per paired sequence in a shared memory request.
        /// </summary>
        static IEnumerable<MoveDetails> BrokenLineOnTwoSequences(ProcessData processData, Sequence sequence)
        {
            if (sequence.isBalanced && (sequence.clues.Length > 0) && (sequence.cells.Length >= 3))
            {
                // The root and its Or are created on first need and shared by every paired
                // sequence, so each call posts at most one request.
                MemoryEngine.Root memoryRequestRoot = null;
                MemoryEngine.Or memoryRequestRootOperator = null;

                // Number of parallel sequences: the grid height for rows, the grid width for
                // columns.
                int sequenceCount = sequence.isRow ? processData.gridModel.gridHeight : processData.gridModel.gridWidth;

                for (int otherSequenceIndex = 0; otherSequenceIndex < sequenceCount; otherSequenceIndex++)
                {
                    if (sequence.index != otherSequenceIndex)
                    {
                        // Same orientation and colour as this sequence, differing only by index.
                        Sequence.Key otherSequenceKey = new Sequence.Key(sequence.isRow, otherSequenceIndex, sequence.color);
                        List<Operation> splitOperations = null;

                        // May return a narrowed view of the other line, plus the split operations
                        // that define it. A non-root result is released at the end of each
                        // iteration.
                        Sequence otherSequence = Tools.GetSequenceOnSameDomain(processData, sequence, otherSequenceKey, out splitOperations);
                        // Clue counts must differ by exactly one for the clues to alternate
                        // starting and ending with the longer list.
                        if ((otherSequence != null) && (otherSequence.clues.Length > 0) && (Mathf.Abs(sequence.clues.Length - otherSequence.clues.Length) == 1))
                        {
                            // Hidden clues count as one cell here and in the sums below.
                            int[] cluesOnSequence = Array.ConvertAll<ClueModelWrapper, int>(sequence.clues, item => { return item.isHidden ? 1 : item.value; });
                            int[] cluesOnOtherSequence = Array.ConvertAll<ClueModelWrapper, int>(otherSequence.clues, item => { return item.isHidden ? 1 : item.value; });

                            int cellCountForSequence = Tools.Sum(cluesOnSequence);
                            int cellCountForOtherSequence = Tools.Sum(cluesOnOtherSequence);

                            int totalCellCount = cellCountForSequence + cellCountForOtherSequence;

                            // The two clue sets fill every cell, so no cell is left for a gap
                            // between them.
                            if (totalCellCount == sequence.cells.Length)
                            {
                                List<Sequence.CellBlock> cellBlocksToDraw = new List<Sequence.CellBlock>();

                                // If the other sequence has more clues, it takes the first slot.
                                // Example: 7 cells, clues 2,1 here and 1,2,1 there give offset 1,
                                // block cells 1 to 2, offset 5, block cell 5, with the other
                                // sequence on cells 0, 3 to 4 and 6.
                                int offset = cluesOnOtherSequence.Length > cluesOnSequence.Length ? cluesOnOtherSequence[0] : 0;
                                int otherSequenceClueIndex = cluesOnOtherSequence.Length > cluesOnSequence.Length ? 1 : 0;
                                for (int clueIndex = 0; clueIndex < cluesOnSequence.Length; clueIndex++)
                                {
                                    cellBlocksToDraw.Add(new Sequence.CellBlock(sequence, offset, cluesOnSequence[clueIndex]));
                                    offset += cluesOnSequence[clueIndex];
                                    if (otherSequenceClueIndex < cluesOnOtherSequence.Length)
                                    {
                                        offset += cluesOnOtherSequence[otherSequenceClueIndex];
                                        otherSequenceClueIndex++;
                                    }
                                }

                                // The layout is usable only if every block cell has this colour
                                // and at least one of them is still undrawn.
                                bool areAllCellsOfTheColor = true;
                                bool isThereAtLeastOneDraw = false;
                                // Stops at the first cell of another colour. isThereAtLeastOneDraw
                                // then ignores later cells, which does not matter because the
                                // layout is rejected.
                                for (int cellBlockIndex = 0; (cellBlockIndex < cellBlocksToDraw.Count) && areAllCellsOfTheColor; cellBlockIndex++)
                                {
                                    for (int cellIndex = 0; (cellIndex < cellBlocksToDraw[cellBlockIndex].cellCount) && areAllCellsOfTheColor; cellIndex++)
                                    {
                                        areAllCellsOfTheColor = (cellBlocksToDraw[cellBlockIndex][cellIndex].colorIndex == sequence.color);
                                        isThereAtLeastOneDraw |= (cellBlocksToDraw[cellBlockIndex][cellIndex].isDrawn == false);
                                    }
                                }

                                // From here, each cell index of the sequence is checked against
                                // the orthogonal line through it.
                                if (areAllCellsOfTheColor && isThereAtLeastOneDraw)
                                {
                                    // Index of the orthogonal line through cell 0. The line
                                    // through cell i is taken as this index plus i.
                                    int firstCellOrthoSequenceIndex = processData.gridModel.GetSequenceIndex(!sequence.isRow, sequence.cells[0].id);

                                    // Cleared by the first orthogonal line that fails, which also
                                    // ends the loop.
                                    bool isTacticValid = true;
                                    List<Operation> orthogonalOperations = new List<Operation>();
                                    List<int> cellIndexesForRequiredCrosses = new List<int>();
                                    List<int> cellIndexesForRequiredDraws = new List<int>();

                                    // Every orthogonal line through the sequence must pass for the
                                    // layout to hold.
                                    for (int cellIndex = 0; (cellIndex < sequence.cells.Length) && isTacticValid; cellIndex++)
                                    {
                                        int orthoSequenceIndex = firstCellOrthoSequenceIndex + cellIndex;
                                        Sequence.Key orthoSequenceKey = new Sequence.Key(!sequence.isRow, orthoSequenceIndex, sequence.color);
                                        Sequence orthoSequence = processData.currentStep.GetSequence(orthoSequenceKey);

                                        {
                                            int cluesNotDoneCount;
                                            Operation[][] additionalOperationsFromOrthogonalCluesComputation;
                                            // Exactly one unfinished clue of size 1 is required.
                                            // With no unfinished clue the helper returns false.
                                            isTacticValid &= BrokenLineOnTwoSequences_OrthoSequenceCluesComputation(processData, orthoSequence, out cluesNotDoneCount, out additionalOperationsFromOrthogonalCluesComputation);
                                            // The single unfinished clue's mental-draw operations
                                            // join the operations pushed with the draw.
                                            if (isTacticValid && (cluesNotDoneCount == 1))
                                            {
                                                orthogonalOperations.AddRange(additionalOperationsFromOrthogonalCluesComputation[0]);
                                            }
                                            else if (isTacticValid && (cluesNotDoneCount > 1))
                                            {
                                                // Split tactics already processed for this sequence,
                                                // looked up by sequence.key rather than the
                                                // orthogonal line's key, are tried on the orthogonal
                                                // line until one reduces it.
                                                ProcessData.Step.SequenceData sequenceData = processData.currentStep[sequence.key];

                                                bool hasBeenReduced = false;
                                                // Stops at the first split tactic that leaves a
                                                // piece or merged range with one qualifying clue.
                                                for (int splitTacticIndex = 0; (splitTacticIndex < sequenceData.processedSplitTactics.Count) && (hasBeenReduced == false); splitTacticIndex++)
                                                {
                                                    Operation[][] additionalSplitOperations;
                                                    // A null result means this split does not apply.
                                                    // Otherwise each piece may come with its own extra
                                                    // operations.
                                                    Sequence[] subSequences = SplitTactics.Check(sequenceData.processedSplitTactics[splitTacticIndex], processData, orthoSequence, out additionalSplitOperations);
                                                    if (subSequences != null)
                                                    {
                                                        int firstSubSequenceIndex = -1;
                                                        int subSequenceIndex = 0;
                                                        // First piece whose last cell lies at or beyond the
                                                        // lower of the two line indexes, that is, the first
                                                        // piece that reaches either paired line.
                                                        while ((subSequenceIndex < subSequences.Length) && (firstSubSequenceIndex == -1)) // find first sub sequence that does not end before both sequences
                                                        {
                                                            Sequence subSequence = subSequences[subSequenceIndex];
                                                            int subSequenceLastCellOrthoIndex = processData.gridModel.GetSequenceIndex(sequence.isRow, subSequence.cells[subSequence.cells.Length - 1].id);
                                                            if ((subSequenceLastCellOrthoIndex < sequence.index) && (subSequenceLastCellOrthoIndex < otherSequence.index))
                                                                subSequenceIndex++;
                                                            else
                                                                firstSubSequenceIndex = subSequenceIndex;
                                                        }
                                                        int lastSubSequenceIndex = -1;
                                                        // From there, the first piece that starts beyond the
                                                        // lower index ends the range, and the range stops at
                                                        // the piece before it, or at 0. If every remaining
                                                        // piece starts at or before both indexes,
                                                        // lastSubSequenceIndex stays -1 and this split is
                                                        // not used.
                                                        while ((subSequenceIndex < subSequences.Length) && (lastSubSequenceIndex == -1)) // find first sub sequence that starts after one of both sequences
                                                        {
                                                            Sequence subSequence = subSequences[subSequenceIndex];
                                                            int subSequenceFirstCellOrthoIndex = processData.gridModel.GetSequenceIndex(sequence.isRow, subSequence.cells[0].id);
                                                            if ((subSequenceFirstCellOrthoIndex <= sequence.index) && (subSequenceFirstCellOrthoIndex <= otherSequence.index))
                                                                subSequenceIndex++;
                                                            else
                                                                lastSubSequenceIndex = subSequenceIndex == 0 ? 0 : subSequenceIndex - 1;
                                                        }
                                                        // The order test also rejects a range whose end
                                                        // piece lies before its start piece.
                                                        if ((firstSubSequenceIndex >= 0) && (lastSubSequenceIndex >= 0) && (firstSubSequenceIndex <= lastSubSequenceIndex) && subSequences[firstSubSequenceIndex].isBalanced && subSequences[lastSubSequenceIndex].isBalanced)
                                                        {
                                                            // One piece covers both lines, so it alone must hold
                                                            // exactly one unfinished clue of size 1.
                                                            if (firstSubSequenceIndex == lastSubSequenceIndex)
                                                            {
                                                                if (BrokenLineOnTwoSequences_OrthoSequenceCluesComputation(processData, subSequences[firstSubSequenceIndex], out cluesNotDoneCount, out additionalOperationsFromOrthogonalCluesComputation) && (cluesNotDoneCount == 1))
                                                                {
                                                                    // Cloned from the pool because subSequences is
                                                                    // released below. The clone is released at the end
                                                                    // of this cell's check if it is not a root sequence.
                                                                    orthoSequence = Sequence.ClonePooled(subSequences[firstSubSequenceIndex]);
                                                                    hasBeenReduced = true;
                                                                    if (additionalSplitOperations != null && additionalSplitOperations[firstSubSequenceIndex] != null)
                                                                        orthogonalOperations.AddRange(additionalSplitOperations[firstSubSequenceIndex]);
                                                                    orthogonalOperations.AddRange(additionalOperationsFromOrthogonalCluesComputation[0]);
                                                                    // Records which split produced the reduction, so the
                                                                    // split is replayed along with the other orthogonal
                                                                    // operations.
                                                                    orthogonalOperations.Add(new SplitOperation(sequenceData.processedSplitTactics[splitTacticIndex], subSequences));
                                                                }
                                                            }
                                                            else
                                                            {
                                                                Sequence firstSubSequence = subSequences[firstSubSequenceIndex];
                                                                Sequence lastSubSequence = subSequences[lastSubSequenceIndex];

                                                                // Positions of the range's first and last cells
                                                                // within the unsplit orthogonal line.
                                                                int firstCellIndex = Array.IndexOf(orthoSequence.cells, firstSubSequence.cells[0]);
                                                                int lastCellIndex = Array.IndexOf(orthoSequence.cells, lastSubSequence.cells[lastSubSequence.cells.Length - 1]);

                                                                int firstClueIndex;
                                                                int clueCount;
                                                                Tools.FindCluesForNewSequence(orthoSequence, subSequences, firstSubSequenceIndex, lastSubSequenceIndex, out firstClueIndex, out clueCount);

                                                                // Spans from the first piece's start to the last
                                                                // piece's end, with the clues that
                                                                // Tools.FindCluesForNewSequence picks for that
                                                                // range. It is released at once if it fails the
                                                                // test.
                                                                Sequence mergedSequence = Sequence.Create(orthoSequence, firstCellIndex, lastCellIndex - firstCellIndex + 1, firstClueIndex, clueCount, true);
                                                                if (BrokenLineOnTwoSequences_OrthoSequenceCluesComputation(processData, mergedSequence, out cluesNotDoneCount, out additionalOperationsFromOrthogonalCluesComputation) && (cluesNotDoneCount == 1))
                                                                {
                                                                    orthoSequence = mergedSequence;
                                                                    hasBeenReduced = true;
                                                                    if (additionalSplitOperations != null)
                                                                    {
                                                                        if (additionalSplitOperations[firstSubSequenceIndex] != null)
                                                                            orthogonalOperations.AddRange(additionalSplitOperations[firstSubSequenceIndex]);
                                                                        if (additionalSplitOperations[lastSubSequenceIndex] != null)
                                                                            orthogonalOperations.AddRange(additionalSplitOperations[lastSubSequenceIndex]);
                                                                    }
                                                                    orthogonalOperations.AddRange(additionalOperationsFromOrthogonalCluesComputation[0]);
                                                                    orthogonalOperations.Add(new SplitOperation(sequenceData.processedSplitTactics[splitTacticIndex], subSequences));
                                                                }
                                                                else
                                                                {
                                                                    // A rejected merge is released here, and the next
                                                                    // split tactic is tried on the original line.
                                                                    Sequence.Release(mergedSequence);
                                                                }
                                                            }
                                                        }

                                                        // The pieces are released whether or not they
                                                        // reduced the line, since only clones or merges are
                                                        // kept.
                                                        Sequence.Release(subSequences);
                                                    }
                                                }
                                                // If no split tactic reduces the line to one
                                                // qualifying clue, the whole layout is rejected.
                                                isTacticValid &= hasBeenReduced;
                                            }
                                        }

                                        // RemoveIf drops cells that are not free for this colour.
                                        // At least two free cells must remain, room for the cells
                                        // of both paired sequences.
                                        CellModelWrapper[] freeCellsPerOrthoSequence = Tools.RemoveIf(orthoSequence.cells, item => { return item.IsCellFree(sequence.color, CellModel.FreeFlags.None) == false; });
                                        isTacticValid &= freeCellsPerOrthoSequence.Length >= 2;

                                        bool isCellOfSequenceFound = false;
                                        bool isCellOfOtherSequenceFound = false;
                                        // Sorts each free cell on the line: the two paired cells
                                        // are expected; any other cell must be crossed if it has
                                        // another colour, or drawn if it has this colour.
                                        for (int freeCellIndexInOrthoSequence = 0; isTacticValid && (freeCellIndexInOrthoSequence < freeCellsPerOrthoSequence.Length); freeCellIndexInOrthoSequence++)
                                        {
                                            // Matching is by id against the cell at the same index
                                            // in each paired sequence.
                                            if (freeCellsPerOrthoSequence[freeCellIndexInOrthoSequence].id == sequence.cells[cellIndex].id)
                                            {
                                                isCellOfSequenceFound = true;
                                            }
                                            else if (freeCellsPerOrthoSequence[freeCellIndexInOrthoSequence].id == otherSequence.cells[cellIndex].id)
                                            {
                                                isCellOfOtherSequenceFound = true;
                                            }
                                            else if (freeCellsPerOrthoSequence[freeCellIndexInOrthoSequence].colorIndex != sequence.color)
                                            {
                                                // A free cell of another colour must be crossed for
                                                // this colour. Known crosses contribute operations,
                                                // missing ones are requested.
                                                ProcessData.Step.CrossCellInfo cross = processData.currentStep.HasCross(sequence.color, freeCellsPerOrthoSequence[freeCellIndexInOrthoSequence].id);
                                                if (cross == null)
                                                    cellIndexesForRequiredCrosses.Add(freeCellsPerOrthoSequence[freeCellIndexInOrthoSequence].id);
                                                else
                                                    orthogonalOperations.AddRange(cross.operations);
                                            }
                                            else if (freeCellsPerOrthoSequence[freeCellIndexInOrthoSequence].IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials) == false)
                                            {
                                                // A free cell of this colour that fails the
                                                // TestSpecials free test must be drawn, mentally or
                                                // by request. One that passes it makes the layout
                                                // invalid.
                                                ProcessData.Step.MentalDrawInfo mentalDraw = processData.currentStep.IsMentallyDrawn(freeCellsPerOrthoSequence[freeCellIndexInOrthoSequence].id);
                                                if (mentalDraw == null)
                                                    cellIndexesForRequiredDraws.Add(freeCellsPerOrthoSequence[freeCellIndexInOrthoSequence].id);
                                                else
                                                    orthogonalOperations.AddRange(mentalDraw.operations);
                                            }
                                            else
                                            {
                                                isTacticValid = false;
                                            }
                                        }

                                        // Releases clones and merged views created above. Root
                                        // sequences from GetSequence are left alone.
                                        if ((orthoSequence != null) && (orthoSequence.isRootSequence == false))
                                            Sequence.Release(orthoSequence);
                                    }

                                    // Despite their names, both lists hold cell ids, which is what
                                    // the Cross and Draw leaves take.
                                    if (isTacticValid)
                                    {
                                        // if crosses are necessary, post memory request
                                        if ((cellIndexesForRequiredCrosses.Count > 0) || (cellIndexesForRequiredDraws.Count > 0))
                                        {
                                            // Valid but incomplete: this pairing gets one And
                                            // group listing every missing cross and draw, under
                                            // the Or shared with other pairings.
                                            if (memoryRequestRoot == null)
                                            {
                                                memoryRequestRoot = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.BrokenLineOnTwoSequences);
                                                memoryRequestRootOperator = memoryRequestRoot.CreateChildBranch<MemoryEngine.Or>();
                                            }
                                            // All leaves for one pairing go into the same And,
                                            // because the layout needs every one of them.
                                            MemoryEngine.And memoryRequestAndOperator = memoryRequestRootOperator.CreateChildBranch<MemoryEngine.And>();
                                            for (int crossCellIndex = 0; crossCellIndex < cellIndexesForRequiredCrosses.Count; crossCellIndex++)
                                                memoryRequestAndOperator.CreateChildLeaf<MemoryEngine.Cross>(processData, sequence.color, cellIndexesForRequiredCrosses[crossCellIndex]);
                                            for (int mentalDrawIndex = 0; mentalDrawIndex < cellIndexesForRequiredDraws.Count; mentalDrawIndex++)
                                                memoryRequestAndOperator.CreateChildLeaf<MemoryEngine.Draw>(processData, sequence.color, cellIndexesForRequiredDraws[mentalDrawIndex]);
                                        }
                                        else // draw cells
                                        {
                                            // Merging happens only on the draw path, after all
                                            // checks have passed.
                                            if (API.config.ShouldTryMerge(MergeLevel.SameTactic))
                                                Tools.MergeDrawnCellBlock(ref cellBlocksToDraw);

                                            // The paired sequence's split operations go first,
                                            // then the orthogonal ones. Both are popped in the
                                            // opposite order once the consumer resumes.
                                            for (int splitOperationIndex = 0; splitOperationIndex < splitOperations.Count; splitOperationIndex++)
                                                processData.currentStep.PushOperation(splitOperations[splitOperationIndex]);
                                            for (int orthogonalOperationIndex = 0; orthogonalOperationIndex < orthogonalOperations.Count; orthogonalOperationIndex++)
                                                processData.currentStep.PushOperation(orthogonalOperations[orthogonalOperationIndex]);

                                            // Each block is submitted separately, so one pairing
                                            // can yield several moves.
                                            for (int cellBlockIndex = 0; cellBlockIndex < cellBlocksToDraw.Count; cellBlockIndex++)
                                            {
                                                MoveDetails moveDetails = processData.currentStep.SubmitDraws(Tactic.BrokenLineOnTwoSequences, cellBlocksToDraw[cellBlockIndex]);
                                                if (moveDetails != null)
                                                    yield return moveDetails;
                                            }

                                            // Orthogonal operations come off before the split
                                            // operations, undoing the push order exactly.
                                            for (int orthogonalOperationIndex = orthogonalOperations.Count - 1; orthogonalOperationIndex >= 0; orthogonalOperationIndex--)
                                                processData.currentStep.PopOperation(orthogonalOperations[orthogonalOperationIndex]);
                                            for (int splitOperationIndex = splitOperations.Count - 1; splitOperationIndex >= 0; splitOperationIndex--)
                                                processData.currentStep.PopOperation(splitOperations[splitOperationIndex]);
                                        }
                                    }
                                }
                            }
                        }

                        // Released whether or not the pairing produced moves, once per other
                        // sequence.
                        if ((otherSequence != null) && (otherSequence.isRootSequence == false))
                            Sequence.Release(otherSequence);
                    }
                }
            }
        }

        /// <summary>
        /// Same interleaving argument as BrokenLineOnTwoSequences, but the partner is this same
        /// line for another colour. If the two colours' clue counts differ by one and their clue
        /// cells fill the line exactly, this colour's blocks sit at fixed offsets and are drawn. No
        /// orthogonal check is made, and no memory request is posted.
        /// </summary>
        static IEnumerable<MoveDetails> BrokenLineOnTwoColors(ProcessData processData, Sequence sequence)
        {
            if (sequence.isBalanced && (sequence.clues.Length > 0) && (sequence.cells.Length >= 3))
            {
                // Walks the other colours in GetNextColor order, starting after this one. The loop
                // ends on returning to sequence.color or to the first colour visited.
                byte nextColor = processData.gridModel.GetNextColor(sequence.color);
                byte firstOtherColor = nextColor;
                // Each colour is tried on its own, so several colours can each yield the same
                // blocks.
                while (nextColor != sequence.color)
                {
                    Sequence.Key otherColorSequenceKey = new Sequence.Key(sequence.isRow, sequence.index, nextColor);
                    List<Operation> splitOperations = null;

                    // Narrows the other colour's view of this line to the same domain and returns
                    // the split operations that define it.
                    Sequence otherColorSequence = Tools.GetSequenceOnSameDomain(processData, sequence, otherColorSequenceKey, out splitOperations);

                    // Clue counts must differ by one, as in the two-sequence case.
                    if ((otherColorSequence != null) && (otherColorSequence.clues.Length > 0) && (Mathf.Abs(sequence.clues.Length - otherColorSequence.clues.Length) == 1))
                    {
                        int[] cluesOnSequence = Array.ConvertAll<ClueModelWrapper, int>(sequence.clues, item => { return item.isHidden ? 1 : item.value; });
                        int[] cluesOnOtherSequence = Array.ConvertAll<ClueModelWrapper, int>(otherColorSequence.clues, item => { return item.isHidden ? 1 : item.value; });

                        int cellCountForSequence = Tools.Sum(cluesOnSequence);
                        int cellCountForOtherSequence = Tools.Sum(cluesOnOtherSequence);

                        int totalCellCount = cellCountForSequence + cellCountForOtherSequence;

                        // Every cell is taken by one of the two colours' clues, leaving no gaps.
                        if (totalCellCount == sequence.cells.Length)
                        {
                            List<Sequence.CellBlock> cellBlocksToDraw = new List<Sequence.CellBlock>();

                            // Same interleaving as in BrokenLineOnTwoSequences: the other colour
                            // leads when it has more clues.
                            int offset = cluesOnOtherSequence.Length > cluesOnSequence.Length ? cluesOnOtherSequence[0] : 0;
                            int otherSequenceClueIndex = cluesOnOtherSequence.Length > cluesOnSequence.Length ? 1 : 0;
                            for (int clueIndex = 0; clueIndex < cluesOnSequence.Length; clueIndex++)
                            {
                                cellBlocksToDraw.Add(new Sequence.CellBlock(sequence, offset, cluesOnSequence[clueIndex]));
                                offset += cluesOnSequence[clueIndex];
                                if (otherSequenceClueIndex < cluesOnOtherSequence.Length)
                                {
                                    offset += cluesOnOtherSequence[otherSequenceClueIndex];
                                    otherSequenceClueIndex++;
                                }
                            }

                            // There is one block per clue of this sequence, so the list is
                            // non-empty whenever the sequence has clues.
                            if (cellBlocksToDraw.Count > 0)
                            {
                                if (API.config.ShouldTryMerge(MergeLevel.SameTactic))
                                    Tools.MergeDrawnCellBlock(ref cellBlocksToDraw);

                                // The split operations are active for every block submitted below
                                // and are popped in reverse after the last one.
                                for (int splitOperationIndex = 0; splitOperationIndex < splitOperations.Count; splitOperationIndex++)
                                    processData.currentStep.PushOperation(splitOperations[splitOperationIndex]);

                                for (int cellBlockIndex = 0; cellBlockIndex < cellBlocksToDraw.Count; cellBlockIndex++)
                                {
                                    MoveDetails moveDetails = processData.currentStep.SubmitDraws(Tactic.BrokenLineOnTwoColors, cellBlocksToDraw[cellBlockIndex]);
                                    if (moveDetails != null)
                                        yield return moveDetails;
                                }

                                // Reached only after the consumer resumes past the final yield.
                                for (int splitOperationIndex = splitOperations.Count - 1; splitOperationIndex >= 0; splitOperationIndex--)
                                    processData.currentStep.PopOperation(splitOperations[splitOperationIndex]);
                            }
                        }
                    }

                    // Each iteration releases its own narrowed view before moving to the next
                    // colour.
                    if ((otherColorSequence != null) && (otherColorSequence.isRootSequence == false))
                    {
                        Sequence.Release(otherColorSequence);
                        otherColorSequence = null;
                    }

                    nextColor = processData.gridModel.GetNextColor(nextColor);
                    // A completed colour is skipped by GetNextColor, so the walk never comes back
                    // to it: stop once every other colour was visited.
                    if (nextColor == firstOtherColor)
                        break;
                }
            }
        }

        /// <summary>
        /// Handles a balanced sequence whose single visible clue, of at least 2, fills it
        /// completely. On each side it counts the neighbouring parallel lines that are coloured
        /// across the whole span and are drawn or mentally drawn there. The first line past them
        /// that is not entirely coloured must have a single visible clue shorter than the span.
        /// When that holds on a side, the whole sequence is drawn under the mental draws and split
        /// operations used. Missing mental draws only block the move; no memory request is made.
        /// </summary>
        static IEnumerable<MoveDetails> AbsurdBlockExtension(ProcessData processData, Sequence sequence)
        {
            if (sequence.isBalanced
                && (sequence.cells.Length >= 2)
                && (sequence.clues.Length == 1)
                && (sequence.clues[0].isHidden == false)
                && (sequence.clues[0].value >= 2)
                && (sequence.clues[0].value == sequence.cells.Length)) // One clue equal to the size of the sequence.
            {
                // First and last cells covered by the clue, which span the whole sequence since
                // the clue equals its length.
                CellModelWrapper firstCellInClue = sequence.clues[0].firstCell;
                CellModelWrapper lastCellInClue = sequence.clues[0].lastCell;

                int indexOfFirstCellInSequence = 0;
                int indexOfLastCellInSequence = sequence.cells.Length - 1;

                // Orthogonal indexes of the clue's first and last cells. Their difference plus one
                // gives the span width, orthogonalSequenceCount.
                int firstOrthogonalSequenceIndex = processData.gridModel.GetSequenceIndex(!sequence.isRow, firstCellInClue.id);
                int lastOrthogonalSequenceIndex = processData.gridModel.GetSequenceIndex(!sequence.isRow, lastCellInClue.id);
                // For example, a clue on cells at columns 3 to 6 gives 1 + 6 - 3 = 4 orthogonal
                // sequences.
                int orthogonalSequenceCount = 1 + lastOrthogonalSequenceIndex - firstOrthogonalSequenceIndex;

                Sequence[] orthogonalSequences = new Sequence[orthogonalSequenceCount];
                // The orthogonal sequence for span position i is the one through
                // sequence.cells[i], read from index 0, since indexOfFirstCellInSequence is 0.
                for (int orthogonalSequenceIndex = 0; orthogonalSequenceIndex < orthogonalSequenceCount; orthogonalSequenceIndex++)
                {
                    CellModelWrapper cellModel = sequence.cells[indexOfFirstCellInSequence + orthogonalSequenceIndex];
                    int indexOfOrthogonalSequenceInGrid = processData.gridModel.GetSequenceIndex(!sequence.isRow, cellModel.id);
                    Sequence.Key orthogonalSequenceKey = new Sequence.Key(!sequence.isRow, indexOfOrthogonalSequenceInGrid, sequence.color);
                    orthogonalSequences[orthogonalSequenceIndex] = processData.currentStep.GetSequence(orthogonalSequenceKey);
                }

                // Highest parallel line index: the last row for rows, the last column for columns.
                int maxSequenceIndex = sequence.isRow ? processData.gridModel.gridHeight - 1 : processData.gridModel.gridWidth - 1;
                {
                    // Per side, these accumulate over the accepted passes: unknown cells that
                    // would need a mental draw, and known mental draws to push.
                    List<int> mentalDrawRequirements = new List<int>();
                    List<ProcessData.Step.MentalDrawInfo> mentalDraws = new List<ProcessData.Step.MentalDrawInfo>();
                    bool areAllCellsDrawn = true;
                    int sizeOfOrthogonalBlocksOnRight = 0;
                    bool areAllCellsWithSequenceColor = true;
                    bool isBorderReached = false;
                    // Each pass looks at the next parallel line past those already counted, at
                    // position sequence.index + 1 + size in every orthogonal sequence. It stops at
                    // the grid edge or at the first pass with a cell of another colour, and that
                    // pass is discarded. Example: sequence at row 5 with rows 6 and 7 fully
                    // coloured over the span and row 8 not gives size 2.
                    while (areAllCellsWithSequenceColor && (isBorderReached == false))
                    {
                        int cellIndexInOrthogonalSequence = sequence.index + 1 + sizeOfOrthogonalBlocksOnRight;
                        // Past the last line there is no bounding line on this side.
                        if (cellIndexInOrthogonalSequence > maxSequenceIndex)
                        {
                            isBorderReached = true;
                        }
                        else
                        {
                            List<int> mentalDrawRequirementsForThisPass = new List<int>();
                            List<ProcessData.Step.MentalDrawInfo> mentalDrawsForThisPass = new List<ProcessData.Step.MentalDrawInfo>();
                            bool areAllCellsDrawnForThisPass = true;
                            // Stops checking the pass at the first cell of another colour.
                            for (int orthogonalSequenceIndex = 0; areAllCellsWithSequenceColor && (orthogonalSequenceIndex < orthogonalSequenceCount); orthogonalSequenceIndex++)
                            {
                                // The cell of that parallel line lying in each orthogonal
                                // sequence.
                                CellModelWrapper cellModelOnOrthogonalSequence = orthogonalSequences[orthogonalSequenceIndex].cells[cellIndexInOrthogonalSequence];
                                areAllCellsWithSequenceColor &= (cellModelOnOrthogonalSequence.colorIndex == sequence.color);
                                bool isCellDrawn = cellModelOnOrthogonalSequence.isDrawn;
                                ProcessData.Step.MentalDrawInfo mentalDraw = null;
                                // An undrawn cell that fails the TestSpecials free test is looked
                                // up as a mental draw. One that passes it stays undrawn and clears
                                // areAllCellsDrawnForThisPass.
                                if (!isCellDrawn && areAllCellsWithSequenceColor)
                                {
                                    // If no mental draw is found, the id is recorded as a
                                    // requirement, which later blocks the move.
                                    if (!cellModelOnOrthogonalSequence.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials))
                                    {
                                        mentalDraw = processData.currentStep.IsMentallyDrawn(cellModelOnOrthogonalSequence.id);
                                        if (mentalDraw == null)
                                            mentalDrawRequirementsForThisPass.Add(cellModelOnOrthogonalSequence.id);
                                        else
                                            mentalDrawsForThisPass.Add(mentalDraw);
                                    }
                                }
                                // A pass counts as drawn only if each of its cells is drawn or
                                // mentally drawn.
                                areAllCellsDrawnForThisPass &= (isCellDrawn || (mentalDraw != null));
                            }
                            // Only fully coloured passes are kept. The first failing pass ends the
                            // loop without adding its data.
                            if (areAllCellsWithSequenceColor)
                            {
                                sizeOfOrthogonalBlocksOnRight++;
                                mentalDrawRequirements.AddRange(mentalDrawRequirementsForThisPass);
                                mentalDraws.AddRange(mentalDrawsForThisPass);
                                areAllCellsDrawn &= areAllCellsDrawnForThisPass;
                            }
                        }
                    }
                    // Reaching the grid edge means there is no bounding line on this side, so
                    // nothing is drawn.
                    if (isBorderReached == false)
                    {
                        // With no fully coloured line beside the sequence, the neighbouring line
                        // itself bounds it, and this side does nothing.
                        if (sizeOfOrthogonalBlocksOnRight > 0)
                        {
                            // The bounding line is the one where the colour check failed:
                            // sequence.index + size + 1, row 8 in the example above.
                            Sequence.Key otherSequenceKey = new Sequence.Key(sequence.isRow, sequence.index + sizeOfOrthogonalBlocksOnRight + 1, sequence.color);
                            Sequence otherSequence = processData.currentStep.GetSequence(otherSequenceKey);
                            List<Operation> splitOperations = null;
                            // With more than one clue, the line is narrowed to the part between
                            // the span's first and last orthogonal indexes. A null result skips
                            // the move.
                            if (otherSequence.clues.Length > 1)
                                otherSequence = Tools.GetSequenceOnSameDomain(processData, sequence.key, firstOrthogonalSequenceIndex, lastOrthogonalSequenceIndex, otherSequenceKey, out splitOperations);
                            // The bounding line needs one visible clue shorter than the span, no
                            // unknown cells, and all kept cells drawn.
                            if ((otherSequence != null)
                                && (otherSequence.clues.Length == 1)
                                && (otherSequence.clues[0].isHidden == false)
                                && (otherSequence.clues[0].value < orthogonalSequenceCount)
                                && (mentalDrawRequirements.Count == 0)
                                && areAllCellsDrawn)
                            {
                                if (splitOperations != null)
                                {
                                    for (int splitOperationIndex = 0; splitOperationIndex < splitOperations.Count; splitOperationIndex++)
                                        processData.currentStep.PushOperation(splitOperations[splitOperationIndex]);
                                }
                                // Mental draws are pushed in pass order after the split
                                // operations, and popped in the exact reverse after the consumer
                                // resumes.
                                for (int mentalDrawIndex = 0; mentalDrawIndex < mentalDraws.Count; mentalDrawIndex++)
                                {
                                    for (int operationIndex = 0; operationIndex < mentalDraws[mentalDrawIndex].operations.Length; operationIndex++)
                                        processData.currentStep.PushOperation(mentalDraws[mentalDrawIndex].operations[operationIndex]);
                                }

                                // Draws the whole sequence from cell 0, length cells.Length.
                                Sequence.CellBlock cellBlockToDraw = new Sequence.CellBlock(sequence, indexOfFirstCellInSequence, indexOfLastCellInSequence - indexOfFirstCellInSequence + 1);
                                MoveDetails moveDetails = processData.currentStep.SubmitDraws(Tactic.AbsurdBlockExtension, cellBlockToDraw);
                                if (moveDetails != null)
                                    yield return moveDetails;

                                // The nested loops undo the pushes innermost first.
                                for (int mentalDrawIndex = mentalDraws.Count - 1; mentalDrawIndex >= 0; mentalDrawIndex--)
                                {
                                    for (int operationIndex = mentalDraws[mentalDrawIndex].operations.Length - 1; operationIndex >= 0; operationIndex--)
                                        processData.currentStep.PopOperation(mentalDraws[mentalDrawIndex].operations[operationIndex]);
                                }
                                if (splitOperations != null)
                                {
                                    for (int splitOperationIndex = splitOperations.Count - 1; splitOperationIndex >= 0; splitOperationIndex--)
                                        processData.currentStep.PopOperation(splitOperations[splitOperationIndex]);
                                }
                            }
                            // Releases the narrowed view if GetSequenceOnSameDomain produced one.
                            if ((otherSequence != null) && (otherSequence.isRootSequence == false))
                            {
                                Sequence.Release(otherSequence);
                                otherSequence = null;
                            }
                        }
                    }
                }

                // Mirror of the right-side search toward index 0.
                int minSequenceIndex = 0;
                {
                    List<int> mentalDrawRequirements = new List<int>();
                    List<ProcessData.Step.MentalDrawInfo> mentalDraws = new List<ProcessData.Step.MentalDrawInfo>();
                    bool areAllCellsDrawn = true;
                    int sizeOfOrthogonalBlocksOnLeft = 0;
                    bool areAllCellsWithSequenceColor = true;
                    bool isBorderReached = false;
                    // Same pass rules as on the right, stepping to lower line indexes.
                    while (areAllCellsWithSequenceColor && (isBorderReached == false))
                    {
                        // Example: sequence at row 5 with row 4 coloured and row 3 not gives size
                        // 1, so the next check uses row 3.
                        int cellIndexInOrthogonalSequence = sequence.index - 1 - sizeOfOrthogonalBlocksOnLeft;
                        if (cellIndexInOrthogonalSequence < minSequenceIndex)
                        {
                            isBorderReached = true;
                        }
                        else
                        {
                            bool areAllCellsDrawnForThisPass = true;
                            List<int> mentalDrawRequirementsForThisPass = new List<int>();
                            List<ProcessData.Step.MentalDrawInfo> mentalDrawsForThisPass = new List<ProcessData.Step.MentalDrawInfo>();
                            for (int orthogonalSequenceIndex = 0; areAllCellsWithSequenceColor && (orthogonalSequenceIndex < orthogonalSequenceCount); orthogonalSequenceIndex++)
                            {
                                CellModelWrapper cellModelOnOrthogonalSequence = orthogonalSequences[orthogonalSequenceIndex].cells[cellIndexInOrthogonalSequence];
                                areAllCellsWithSequenceColor &= (cellModelOnOrthogonalSequence.colorIndex == sequence.color);
                                bool isDrawn = cellModelOnOrthogonalSequence.isDrawn;
                                ProcessData.Step.MentalDrawInfo mentalDraw = null;
                                // Same candidate rule as on the right side: cells failing the
                                // TestSpecials free test need a mental draw.
                                if (areAllCellsWithSequenceColor && !cellModelOnOrthogonalSequence.isDrawn)
                                {
                                    if (!cellModelOnOrthogonalSequence.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials))
                                    {
                                        mentalDraw = processData.currentStep.IsMentallyDrawn(cellModelOnOrthogonalSequence.id);
                                        if (mentalDraw == null)
                                            mentalDrawRequirementsForThisPass.Add(cellModelOnOrthogonalSequence.id);
                                        else
                                            mentalDrawsForThisPass.Add(mentalDraw);
                                    }
                                }
                                areAllCellsDrawnForThisPass &= (isDrawn || (mentalDraw != null));
                            }
                            if (areAllCellsWithSequenceColor)
                            {
                                sizeOfOrthogonalBlocksOnLeft++;
                                mentalDrawRequirements.AddRange(mentalDrawRequirementsForThisPass);
                                mentalDraws.AddRange(mentalDrawsForThisPass);
                                areAllCellsDrawn &= areAllCellsDrawnForThisPass;
                            }
                        }
                    }
                    // A grid edge on this side again means no bounding line and no draw.
                    if (isBorderReached == false)
                    {
                        if (sizeOfOrthogonalBlocksOnLeft > 0)
                        {
                            // The bounding line is sequence.index - size - 1, row 3 in the example
                            // above.
                            Sequence.Key otherSequenceKey = new Sequence.Key(sequence.isRow, sequence.index - sizeOfOrthogonalBlocksOnLeft - 1, sequence.color);
                            Sequence otherSequence = processData.currentStep.GetSequence(otherSequenceKey);
                            List<Operation> splitOperations = null;
                            // Narrowed to the span's orthogonal range when the bounding line has
                            // several clues, as on the right side.
                            if (otherSequence.clues.Length > 1)
                                otherSequence = Tools.GetSequenceOnSameDomain(processData, sequence.key, firstOrthogonalSequenceIndex, lastOrthogonalSequenceIndex, otherSequenceKey, out splitOperations);
                            if ((otherSequence != null)
                                && (otherSequence.clues.Length == 1)
                                && (otherSequence.clues[0].isHidden == false)
                                && (otherSequence.clues[0].value < orthogonalSequenceCount)
                                && (mentalDrawRequirements.Count == 0)
                                && areAllCellsDrawn)
                            {
                                if (splitOperations != null)
                                {
                                    for (int splitOperationIndex = 0; splitOperationIndex < splitOperations.Count; splitOperationIndex++)
                                        processData.currentStep.PushOperation(splitOperations[splitOperationIndex]);
                                }
                                for (int mentalDrawIndex = 0; mentalDrawIndex < mentalDraws.Count; mentalDrawIndex++)
                                {
                                    for (int operationIndex = 0; operationIndex < mentalDraws[mentalDrawIndex].operations.Length; operationIndex++)
                                        processData.currentStep.PushOperation(mentalDraws[mentalDrawIndex].operations[operationIndex]);
                                }

                                // The same whole-sequence block as on the right side. Both sides
                                // may yield it if both hold.
                                Sequence.CellBlock cellBlockToDraw = new Sequence.CellBlock(sequence, indexOfFirstCellInSequence, indexOfLastCellInSequence - indexOfFirstCellInSequence + 1);
                                MoveDetails moveDetails = processData.currentStep.SubmitDraws(Tactic.AbsurdBlockExtension, cellBlockToDraw);
                                if (moveDetails != null)
                                    yield return moveDetails;

                                for (int mentalDrawIndex = mentalDraws.Count - 1; mentalDrawIndex >= 0; mentalDrawIndex--)
                                {
                                    for (int operationIndex = mentalDraws[mentalDrawIndex].operations.Length - 1; operationIndex >= 0; operationIndex--)
                                        processData.currentStep.PopOperation(mentalDraws[mentalDrawIndex].operations[operationIndex]);
                                }
                                if (splitOperations != null)
                                {
                                    for (int splitOperationIndex = splitOperations.Count - 1; splitOperationIndex >= 0; splitOperationIndex--)
                                        processData.currentStep.PopOperation(splitOperations[splitOperationIndex]);
                                }
                            }
                            if ((otherSequence != null) && (otherSequence.isRootSequence == false))
                            {
                                Sequence.Release(otherSequence);
                                otherSequence = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the overlap of each clue between its packed leftmost placement and that placement
        /// shifted by delta, when the clues' minimal space leaves exactly delta free cells. Clue i
        /// starts at an offset made of the previous clue values plus one gap each, so its cells
        /// from offset+delta to its packed end are drawn. Clues not longer than delta give nothing.
        /// Example: clues 3 and 4 on 10 cells with minimal space 8 and delta 2 give cell 2, then
        /// cells 6 and 7.
        /// </summary>
        static IEnumerable<MoveDetails> Delta(ProcessData processData, Sequence sequence, int delta, Tactic tactic)
        {
            // Tools.ComputeMinimalSpace gives the space the clues need. The test below compares it
            // with the cell count minus the slack.
            int cellCountRegardingClues = Tools.ComputeMinimalSpace(sequence.clues);
            // Any other slack makes this call yield nothing. The wrappers call it with fixed
            // values of 0 to 3.
            if (cellCountRegardingClues == sequence.cells.Length - delta)
            {
                List<Sequence.CellBlock> drawnCellBlocks = new List<Sequence.CellBlock>();

                int offset = 0;
                // Clues are placed left to right, each starting at the current offset.
                for (int clueIndex = 0; clueIndex < sequence.clues.Length; clueIndex++)
                {
                    // A hidden clue counts as 1 for the overlap length.
                    int clueValue = sequence.clues[clueIndex].isHidden ? 1 : sequence.clues[clueIndex].value;
                    if (clueValue > delta)
                        drawnCellBlocks.Add(new Sequence.CellBlock(sequence, offset + delta, clueValue - delta));

                    // Moves past the clue and one separating cell to the next clue's packed start.
                    offset += sequence.clues[clueIndex].value + 1;
                }

                // No block means no clue was longer than the slack.
                if (drawnCellBlocks.Count > 0)
                {
                    // Blocks may be merged before submission when the configuration asks for
                    // same-tactic merging.
                    if (API.config.ShouldTryMerge(MergeLevel.SameTactic))
                        Tools.MergeDrawnCellBlock(ref drawnCellBlocks);

                    // Each block is submitted under the tactic passed in, so the wrappers' moves
                    // are reported under their own Tactic values.
                    for (int cellBlockIndex = 0; cellBlockIndex < drawnCellBlocks.Count; cellBlockIndex++)
                    {
                        MoveDetails moveDetails = processData.currentStep.SubmitDraws(tactic, drawnCellBlocks[cellBlockIndex]);
                        if (moveDetails != null)
                            yield return moveDetails;
                    }
                }
            }
        }

        /// <summary>
        /// Builds up to two blocks for ExtendDist-style extensions: one of
        /// drawnableCellCountFromLeft cells starting at firstNotDrawnCellIndex, and one of
        /// drawnableCellCountFromRight cells ending at lastNotDrawnCellIndex. When the neighbouring
        /// cell on a side may belong to several clues, that side's count is cut by clueValue minus
        /// the smallest candidate value, never below 0. The blocks are merged if configured and
        /// submitted under Tactic.ExtendDist.
        /// </summary>
        static IEnumerable<MoveDetails> ExtendDistPushOperation(ProcessData processData, Sequence sequence, Sequence.CellBlock[] cluesBlocks, int clueValue, int firstNotDrawnCellIndex, int drawnableCellCountFromLeft, int lastNotDrawnCellIndex, int drawnableCellCountFromRight)
        {
            // Only a positive count triggers the neighbour check, so index firstNotDrawnCellIndex
            // - 1 is read only when a left block is wanted.
            if (drawnableCellCountFromLeft > 0)
            {
                // Candidates for the cell just before the left block.
                int[] potentialClueIndexes = Tools.GetCellBlockIndexesThatContainCellModel(cluesBlocks, sequence.cells[firstNotDrawnCellIndex - 1]);
                if (potentialClueIndexes.Length > 1) // cell can belong to more that one clue. Bounds can not 100% trusted.
                {
                    var clueValues = Array.ConvertAll<int, int>(potentialClueIndexes, item => { return sequence.clues[item].isHidden ? 1 : sequence.clues[item].value; });
                    int minClueValue = Mathf.Min(clueValues);
                    // Example: count 3, clueValue 5 and candidates 5 and 3 give min 3 and a count
                    // of 3 - (5 - 3) = 1.
                    drawnableCellCountFromLeft = Mathf.Max(0, drawnableCellCountFromLeft - (clueValue - minClueValue));
                }
            }
            if (drawnableCellCountFromRight > 0)
            {
                int[] potentialClueIndexes = Tools.GetCellBlockIndexesThatContainCellModel(cluesBlocks, sequence.cells[lastNotDrawnCellIndex + 1]);
                if (potentialClueIndexes.Length > 1) // cell can belong to more that one clue. Bounds can not 100% trusted.
                {
                    var clueValues = Array.ConvertAll<int, int>(potentialClueIndexes, item => { return sequence.clues[item].isHidden ? 1 : sequence.clues[item].value; });
                    int minClueValue = Mathf.Min(clueValues);
                    drawnableCellCountFromRight = Mathf.Max(0, drawnableCellCountFromRight - (clueValue - minClueValue));
                }
            }

            // The right block is added before the left one. The order only matters when the blocks
            // are not merged.
            List<Sequence.CellBlock> cellBlocks = new List<Sequence.CellBlock>();

            // The right block ends at lastNotDrawnCellIndex, so a count of 2 with last index 9
            // covers cells 8 and 9.
            if (drawnableCellCountFromRight > 0)
                cellBlocks.Add(new Sequence.CellBlock(sequence, lastNotDrawnCellIndex - drawnableCellCountFromRight + 1, drawnableCellCountFromRight));
            if (drawnableCellCountFromLeft > 0)
                cellBlocks.Add(new Sequence.CellBlock(sequence, firstNotDrawnCellIndex, drawnableCellCountFromLeft));

            // Merging is tried only when both blocks exist.
            if ((cellBlocks.Count > 1) && API.config.ShouldTryMerge(MergeLevel.SameTactic))
                Tools.MergeDrawnCellBlock(ref cellBlocks);

            // Each block is a separate move. Null results from SubmitDraws are skipped.
            for (int cellBlockIndex = 0; cellBlockIndex < cellBlocks.Count; cellBlockIndex++)
            {
                MoveDetails moveDetails = processData.currentStep.SubmitDraws(Tactic.ExtendDist, cellBlocks[cellBlockIndex]);
                if (moveDetails != null)
                    yield return moveDetails;
            }
        }
    }
}

/*
 * Finds cells of one sequence that can be crossed out, one tactic at a time. Check sends a Tactic
 * to its method; every method first requires sequence.isBalanced, then locates runs of cells whose
 * colorIndex equals sequence.color and compares their extent with clue values. A cell that is free
 * for the colour, but not free when the TestSpecials flag is tested, counts as drawn when
 * processData.currentStep reports it as mentally drawn. Otherwise it becomes a Draw leaf under a
 * memory-engine request keyed by sequence.key and the tactic. Before each SubmitCrosses, the
 * operations of the mental draws that were relied on are pushed onto the current step, and
 * afterwards they are popped in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Solver
{
	/// <summary>
	/// Holds no fields: all state lives in processData and sequence, so each call stands on its
	/// own.
	/// </summary>
	static class CrossTactics
	{
		#region Main

		/// <summary>
		/// Tactic values that the switch does not list do nothing, so this can be called with any
		/// tactic.
		/// </summary>
		internal static void Check(Tactic tactic, ProcessData processData, Sequence sequence)
		{
			switch (tactic)
			{
				case Tactic.CrossAll:
					CrossAll(processData, sequence);
					break;

				case Tactic.CrossBlockNeighbors:
					CrossBlockNeighbors(processData, sequence);
					break;

				case Tactic.CrossOutOfRange:
					CrossOutOfRange(processData, sequence);
					break;

				case Tactic.CrossOutOfRangeOneClue:
					CrossOutOfRangeOneClue(processData, sequence);
					break;

				case Tactic.CrossAllWhenCluesAreDone:
					CrossAllWhenCluesAreDone(processData, sequence);
					break;

				case Tactic.CrossBetween:
					CrossBetween(processData, sequence);
					break;
			}
		}

		#endregion

		#region Specific tactics

		/// <summary>
		/// Crosses the whole sequence when it is balanced and has no clues. For example, 5 cells
		/// with an empty clue list give one block that starts at 0 with length 5.
		/// </summary>
		private static void CrossAll(ProcessData processData, Sequence sequence)
		{
			if (!sequence.isBalanced)
				return;

			// If there are no clues:
			if (sequence.clues.Length == 0)
			{
				Sequence.CellBlock target = new Sequence.CellBlock(sequence, 0, sequence.cells.Length);
				processData.currentStep.SubmitCrosses(Tactic.CrossAll, target);
			}
		}

		/// <summary>
		/// For each clue in order, pairs the clue with the next run of matching cells and decides
		/// whether that clue is complete. If it is, the method crosses the single cell just before
		/// the run and the single cell just after it. A clue counts as complete when it is already
		/// isDone. It also counts as complete when every undrawn cell of the run is mentally drawn
		/// and the first run cell not shared by several clue blocks lies in exactly one block.
		/// </summary>
		private static void CrossBlockNeighbors(ProcessData processData, Sequence sequence)
		{
			if (!sequence.isBalanced)
				return;

			// There is one And branch per call, shared by all clues. It is created on the first
			// eligible cell that is not mentally drawn, and each such cell becomes a Draw leaf
			// under it.
			Solver.MemoryEngine.And mentalDrawResult = null;
			Sequence.CellBlock[] clueBlocks = null;

			// cellIndex carries over between clues, so clue i is matched to the i-th run of
			// matching cells counted from the start.
			int cellIndex = 0;
			for (int i = 0; i < sequence.clues.Length; i++)
			{
				// Find next cell with correct colorIndex to set current index:
				while (sequence.cells[cellIndex].colorIndex != sequence.color)
					cellIndex++;

				// Save the closest cell index before the block:
				int firstClosestIndex = cellIndex - 1;

				// Find next cell with another colorIndex to set new current index:
				while (cellIndex < sequence.cells.Length && sequence.cells[cellIndex].colorIndex == sequence.color)
					cellIndex++;
				// Save the closest cell index:
				int lastClosestIndex = cellIndex;

				// A clue that is already done skips the scan and goes straight to crossing.
				// mentalDrawClueInfosConcerned then stays empty, so nothing is pushed.
				bool currentClueIsDone = sequence.clues[i].isDone;

				// Collects the mental draws this clue relies on; they are pushed before its
				// crosses and popped after. A fresh list per clue keeps one clue's draws apart
				// from another's.
				List<ProcessData.Step.MentalDrawInfo> mentalDrawClueInfosConcerned = new List<ProcessData.Step.MentalDrawInfo>();

				if (!currentClueIsDone)
				{
					// Turns false as soon as one undrawn cell in the run is neither mentally drawn
					// nor eligible, so the clue can't be proven complete in this pass.
					bool shouldContinue = true;
					// firstClosestIndex + 1 is the first cell of the run, and lastClosestIndex is
					// one past its end.
					int startIndex = firstClosestIndex + 1;
					while (startIndex < lastClosestIndex)
					{
						if (!sequence.cells[startIndex].isDrawn)
						{
							// Only cells that are free for the colour but not free under
							// TestSpecials are candidates for mental drawing. Any other undrawn
							// cell ends the proof for this clue.
							if (sequence.cells[startIndex].IsCellFree(sequence.color) &&
									!sequence.cells[startIndex].IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials))
							{
								var mentalDrawInfo = processData.currentStep.IsMentallyDrawn(sequence.cells[startIndex].id);
								if (mentalDrawInfo == null)
								{
									if (mentalDrawResult == null)
									{
										// Created lazily, so a sequence with nothing to draw adds
										// no request to the memory engine.
										var rootMemoryBranch = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.CrossBlockNeighbors);
										mentalDrawResult = rootMemoryBranch.CreateChildBranch<Solver.MemoryEngine.And>();
									}

									// Records that drawing this cell would let the tactic go
									// further; the clue itself stays unproven on this pass.
									mentalDrawResult.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, sequence.cells[startIndex].colorIndex, sequence.cells[startIndex].id);
									shouldContinue = false;
								}
								else
								{
									// Store the mental draw info:
									mentalDrawClueInfosConcerned.Add(mentalDrawInfo);
								}
							}
							else
							{
								shouldContinue = false;
							}
						}

						startIndex++;
					}

					if (shouldContinue)
					{
						if (clueBlocks == null)
						{
							// Computed once per call and reused for the later clues.
							clueBlocks = Tools.GetClueBlocks(sequence);
						}

						startIndex = firstClosestIndex + 1;

						// Walks the run from its first cell and passes over cells contained in
						// more than one clue block. For example, if the first two cells lie in
						// blocks 0 and 1 and the third lies only in block 1, the walk stops on the
						// third cell with one index.
						int[] indexes = Tools.GetCellBlockIndexesThatContainCellModel(clueBlocks, sequence.cells[startIndex]);

						while (indexes.Length > 1 && startIndex <= lastClosestIndex - 1)
						{
							++startIndex;

							if (startIndex <= lastClosestIndex - 1)
							{
								indexes = Tools.GetCellBlockIndexesThatContainCellModel(clueBlocks, sequence.cells[startIndex]);
							}
						}

						// A cell that belongs to a single clue block ties the run to one clue, so
						// the clue is treated as complete. A result of zero indexes leaves it
						// unproven.
						if (indexes.Length == 1)
						{
							currentClueIsDone = true;
						}
					}
				}

				if (currentClueIsDone)
				{
					// Mentally push operation on steps:
					for (int j = 0; j < mentalDrawClueInfosConcerned.Count; j++)
					{
						for (int k = 0; k < mentalDrawClueInfosConcerned[j].operations.Length; k++)
							processData.currentStep.PushOperation(mentalDrawClueInfosConcerned[j].operations[k]);
					}

					// firstClosestIndex is -1 when the run starts at cell 0, and lastClosestIndex
					// equals cells.Length when the run ends at the last cell. These checks skip
					// the missing neighbour. For example, a run at cells 2 to 4 of 8 crosses cells
					// 1 and 5.
					if (firstClosestIndex >= 0)
					{
						Sequence.CellBlock target = new Sequence.CellBlock(sequence, firstClosestIndex, 1);
						processData.currentStep.SubmitCrosses(Tactic.CrossBlockNeighbors, target);
					}

					if (lastClosestIndex < sequence.cells.Length)
					{
						Sequence.CellBlock target = new Sequence.CellBlock(sequence, lastClosestIndex, 1);
						processData.currentStep.SubmitCrosses(Tactic.CrossBlockNeighbors, target);
					}

					// Pop one by one the operations:
					for (int j = mentalDrawClueInfosConcerned.Count - 1; j >= 0; j--)
					{
						// Mirrors the push loop in reverse, so the last operation pushed is the
						// first popped.
						for (int k = mentalDrawClueInfosConcerned[j].operations.Length - 1; k >= 0; k--)
							processData.currentStep.PopOperation(mentalDrawClueInfosConcerned[j].operations[k]);
					}
				}
			}
		}

		/// <summary>
		/// Works from each end of a sequence that has at least two clues. From each end it finds
		/// the first known cell (drawn or mentally drawn) in the range of the outermost clue, then
		/// grows the known run from that cell. It crosses the edge cells that lie farther from this
		/// run than the clue's value allows. The first clue's range ends before
		/// clueBlocks[1].startIndex, and the last clue's range starts after the stopIndex of the
		/// second-to-last block. Each end is skipped when its outer clue is hidden.
		/// </summary>
		private static void CrossOutOfRange(ProcessData processData, Sequence sequence)
		{
			// We check that the balance is respected
			// It means that they are no other clue and so all clues are linked to previous clue and next one
			if (!sequence.isBalanced || sequence.clues.Length <= 1)
				return;

			Sequence.CellBlock[] clueBlocks = Tools.GetClueBlocks(sequence);

			// A single Or branch shared by both ends; each eligible cell that is not mentally
			// drawn and is met on the way becomes one Draw alternative.
			Solver.MemoryEngine.Or mentalDrawResult = null;

			// First process diagonal tests depending on first and last clues:
			// If first clue isn't hidden
			if (!sequence.clues[0].isHidden)
			{
				// index ends on the first known cell of the first clue's range, or at the range's
				// end when there is none.
				int index = 0;
				ProcessData.Step.MentalDrawInfo mentalDrawInfo = null;

				bool hasFound = false;
				// We search in the first clueBlock, the first cell not drawn
				while (index < sequence.cells.Length && !hasFound && index < clueBlocks[1].startIndex)
				{
					CellModelWrapper cell = sequence.cells[index];

					// To avoid issues when we go from 1 clueBlock to another, we have to check the cell color
					if (cell.colorIndex == sequence.color)
					{
						// A drawn cell ends the scan at once, and index then points at it.
						hasFound = cell.isDrawn;

						if (!hasFound && cell.IsCellFree(sequence.color) && !cell.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials))
						{
							// mentalDrawInfo keeps only the latest lookup. After the loop it is
							// non-null only when the scan stopped on a mentally drawn cell; it is
							// null when the scan stopped on a drawn cell.
							mentalDrawInfo = processData.currentStep.IsMentallyDrawn(cell.id);
							if (mentalDrawInfo == null)
							{
								if (mentalDrawResult == null)
								{
									var rootMemoryBranch = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.CrossOutOfRange);
									mentalDrawResult = rootMemoryBranch.CreateChildBranch<Solver.MemoryEngine.Or>();
								}

								mentalDrawResult.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, cell.colorIndex, cell.id);
							}
							else
							{
								hasFound = true;
							}
						}

						// index is not advanced on a hit, so it stays on the found cell.
						if (!hasFound)
							index++;
					}
					else
					{
						index++;
					}
				}

				// This test is false when no known cell exists in the first clue's range; then
				// nothing is crossed from the start.
				if (index < sequence.cells.Length && index < clueBlocks[1].startIndex)
				{
					// Case where the sequence contains at least one cell drawn in the range of the first clueBlock
					// We search then the remaining cells free not drawn after the first free cell in the range
					int forwardIndex = index + 1;
					// backIndex tracks the far end of the known run that begins at index.
					int backIndex = index;

					var foundIndexes = new List<int>();
					// Scans forward only while cells keep sequence.color. Each drawn cell moves
					// backIndex up and clears foundIndexes, which leaves foundIndexes holding the
					// eligible undrawn cells after the last drawn cell.
					for (; forwardIndex < sequence.cells.Length && sequence.cells[forwardIndex].colorIndex == sequence.color &&
							forwardIndex < clueBlocks[1].startIndex; forwardIndex++)
					{
						CellModelWrapper currentCell = sequence.cells[forwardIndex];

						hasFound = currentCell.isDrawn;

						// We update only the last index of known draw. We stop at the last one that we found
						if (hasFound)
						{
							backIndex = forwardIndex;
							foundIndexes.Clear();
						}
						// Here we can consider the cell as free and try to cross cells
						else if (currentCell.IsCellFree(sequence.color) && !currentCell.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials))
						{
							foundIndexes.Add(forwardIndex);
						}
					}

					ProcessData.Step.MentalDrawInfo finalMentalDrawInfo = null;

					// At this moment we have the index of the last cell while the whole range is free
					if (foundIndexes.Count > 0)
					{
						// Here we check in backward way which cell is free. If none is free, we still have the initial backIndex
						int sIndex = foundIndexes.Count - 1;
						// Goes from the farthest eligible cell back toward backIndex, looking for
						// a mentally drawn cell; each miss becomes a Draw alternative. sIndex
						// moves only on a miss, so after a hit it still points at that cell.
						while (sIndex >= 0 && finalMentalDrawInfo == null)
						{
							CellModelWrapper currentCell = sequence.cells[foundIndexes[sIndex]];
							finalMentalDrawInfo = processData.currentStep.IsMentallyDrawn(currentCell.id);
							if (finalMentalDrawInfo == null)
							{
								if (mentalDrawResult == null)
								{
									var rootMemoryBranch = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.CrossOutOfRange);
									mentalDrawResult = rootMemoryBranch.CreateChildBranch<Solver.MemoryEngine.Or>();
								}

								mentalDrawResult.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, currentCell.colorIndex, currentCell.id);

								--sIndex;
							}
						}

						if (finalMentalDrawInfo != null)
						{
							backIndex = foundIndexes[sIndex];
						}
					}

					// Length of the known run; for example, index 5 and backIndex 6 give 2.
					int sequenceSize = (backIndex + 1) - index;

					// We calculate the number of cells that we can cross in the first clueBlock
					int clue = sequence.clues[0].value - sequenceSize;

					// clue is the slack: how many cells the first clue can still reach before
					// index. Continuing the example with a clue value of 3, clue is 1, so cells 0
					// to 3 (count 4) are crossed, since the block can start no earlier than cell
					// 4.
					if (index - clue > 0)
					{
						Sequence.CellBlock target = new Sequence.CellBlock(sequence, 0, index - clue);

						// The mental draws behind index and backIndex are pushed so they are part
						// of the step while the crosses are submitted. They are popped in reverse
						// afterwards.
						if (mentalDrawInfo != null)
						{
							// Mentally push operation on steps:
							for (int j = 0; j < mentalDrawInfo.operations.Length; j++)
								processData.currentStep.PushOperation(mentalDrawInfo.operations[j]);
						}

						if (finalMentalDrawInfo != null)
						{
							for (int j = 0; j < finalMentalDrawInfo.operations.Length; j++)
								processData.currentStep.PushOperation(finalMentalDrawInfo.operations[j]);
						}

						processData.currentStep.SubmitCrosses(Tactic.CrossOutOfRangeOneClue, target);

						// Pop mentally the operations:
						if (finalMentalDrawInfo != null)
						{
							for (int j = finalMentalDrawInfo.operations.Length - 1; j >= 0; j--)
								processData.currentStep.PopOperation(finalMentalDrawInfo.operations[j]);
						}

						if (mentalDrawInfo != null)
						{
							for (int j = mentalDrawInfo.operations.Length - 1; j >= 0; j--)
								processData.currentStep.PopOperation(mentalDrawInfo.operations[j]);
						}
					}
				}
			}

			// If last clue isn't hidden
			if (!sequence.clues[sequence.clues.Length - 1].isHidden)
			{
				// Mirrors the first-clue case, scanning backward from the last cell. index ends on
				// the last known cell in the last clue's range.
				int index = sequence.cells.Length - 1;
				ProcessData.Step.MentalDrawInfo mentalDrawInfo = null;

				bool hasFound = false;
				// The stopIndex of the second-to-last clue block bounds the scan, so it stays
				// inside the last clue's range.
				while (index >= 0 && !hasFound && index > clueBlocks[clueBlocks.Length - 2].stopIndex)
				{
					CellModelWrapper cell = sequence.cells[index];

					if (cell.colorIndex == sequence.color)
					{
						hasFound = cell.isDrawn;

						if (!hasFound && cell.IsCellFree(sequence.color) && !cell.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials))
						{
							mentalDrawInfo = processData.currentStep.IsMentallyDrawn(cell.id);
							if (mentalDrawInfo == null)
							{
								if (mentalDrawResult == null)
								{
									var rootMemoryBranch = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.CrossOutOfRange);
									mentalDrawResult = rootMemoryBranch.CreateChildBranch<Solver.MemoryEngine.Or>();
								}

								mentalDrawResult.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, cell.colorIndex, cell.id);
							}
							else
							{
								hasFound = true;
							}
						}

						if (!hasFound)
							index--;
					}
					else
					{
						index--;
					}
				}

				// This test is false when no known cell lies in the last clue's range.
				if (index >= 0 && index > clueBlocks[clueBlocks.Length - 2].stopIndex)
				{
					int forwardIndex = index - 1;
					int backIndex = index;

					var foundIndexes = new List<int>();
					// Here forwardIndex moves toward the start, and backIndex becomes the lowest
					// known cell of the run that ends at index.
					for (; forwardIndex >= 0 &&
							sequence.cells[forwardIndex].colorIndex == sequence.color &&
							forwardIndex > clueBlocks[clueBlocks.Length - 2].stopIndex; forwardIndex--)
					{
						CellModelWrapper currentCell = sequence.cells[forwardIndex];

						hasFound = currentCell.isDrawn;

						// We update only the last index of known draw. We stop at the last one that we found
						if (hasFound)
						{
							backIndex = forwardIndex;
							foundIndexes.Clear();
						}
						// Here we can consider the cell as free and try to cross cells
						else if (currentCell.IsCellFree(sequence.color) && !currentCell.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials))
						{
							foundIndexes.Add(forwardIndex);
						}
					}

					ProcessData.Step.MentalDrawInfo finalMentalDrawInfo = null;

					if (foundIndexes.Count > 0)
					{
						int sIndex = foundIndexes.Count - 1;
						while (sIndex >= 0 && finalMentalDrawInfo == null)
						{
							CellModelWrapper currentCell = sequence.cells[foundIndexes[sIndex]];
							finalMentalDrawInfo = processData.currentStep.IsMentallyDrawn(currentCell.id);
							if (finalMentalDrawInfo == null)
							{
								if (mentalDrawResult == null)
								{
									var rootMemoryBranch = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.CrossOutOfRange);
									mentalDrawResult = rootMemoryBranch.CreateChildBranch<Solver.MemoryEngine.Or>();
								}

								mentalDrawResult.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, currentCell.colorIndex, currentCell.id);

								--sIndex;
							}
						}

						if (finalMentalDrawInfo != null)
						{
							backIndex = foundIndexes[sIndex];
						}
					}

					// Length of the known run; for example, index 4 and backIndex 3 give 2.
					int sequenceSize = index + 1 - backIndex;

					int value = sequence.clues[sequence.clues.Length - 1].value - sequenceSize;

					// With a last clue value of 3, value is 1 and crossing starts at 4 + 1 + 1 =
					// 6. On 10 cells that crosses cells 6 to 9 (count 4), since the block can
					// reach no further than cell 5.
					if (index + value + 1 <= sequence.cells.Length - 1)
					{
						Sequence.CellBlock target = new Sequence.CellBlock(sequence, index + value + 1, sequence.cells.Length - (index + value + 1));

						if (mentalDrawInfo != null)
						{
							// Mentally push operation on steps:
							for (int j = 0; j < mentalDrawInfo.operations.Length; j++)
								processData.currentStep.PushOperation(mentalDrawInfo.operations[j]);
						}

						if (finalMentalDrawInfo != null)
						{
							for (int j = 0; j < finalMentalDrawInfo.operations.Length; j++)
								processData.currentStep.PushOperation(finalMentalDrawInfo.operations[j]);
						}

						processData.currentStep.SubmitCrosses(Tactic.CrossOutOfRangeOneClue, target);


						// Pop one by one the operations:
						if (finalMentalDrawInfo != null)
						{
							for (int j = finalMentalDrawInfo.operations.Length - 1; j >= 0; j--)
								processData.currentStep.PopOperation(finalMentalDrawInfo.operations[j]);
						}

						if (mentalDrawInfo != null)
						{
							for (int j = mentalDrawInfo.operations.Length - 1; j >= 0; j--)
								processData.currentStep.PopOperation(mentalDrawInfo.operations[j]);
						}
					}
				}
			}
		}

		/// <summary>
		/// For a sequence whose only clue is visible, finds the first known cell scanning from the
		/// left and the last known cell scanning from the right. The left scan covers the first run
		/// of matching cells and the right scan covers the last. The method then crosses, at both
		/// ends, every cell too far from that known span to be covered by the clue.
		/// </summary>
		private static void CrossOutOfRangeOneClue(ProcessData processData, Sequence sequence)
		{
			// We check that the balance is respected
			// It means that they are no other clue and so all clues are linked to previous clue and next one
			if (!sequence.isBalanced)
				return;

			if (sequence.clues.Length == 1 && !sequence.clues[0].isHidden)
			{
				// One Or branch shared by both scans; every eligible cell passed without a hit
				// becomes a Draw alternative.
				Solver.MemoryEngine.Or mentalDrawResult = null;

				int forwardIndex = 0;
				while (sequence.cells[forwardIndex].colorIndex != sequence.color)
					forwardIndex++;

				int firstIndex = forwardIndex;
				ProcessData.Step.MentalDrawInfo mentalDrawInfo = null;

				// First we check until when we could have a consecutive sequence
				bool hasFound = false;
				// Scans the first matching run for a drawn or mentally drawn cell. forwardIndex
				// stays on the hit.
				while (forwardIndex < sequence.cells.Length && sequence.cells[forwardIndex].colorIndex == sequence.color && !hasFound)
				{
					CellModelWrapper cell = sequence.cells[forwardIndex];

					hasFound = cell.isDrawn;

					if (!hasFound && cell.IsCellFree(sequence.color) && !cell.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials))
					{
						mentalDrawInfo = processData.currentStep.IsMentallyDrawn(cell.id);
						if (mentalDrawInfo == null)
						{
							if (mentalDrawResult == null)
							{
								var rootMemoryBranch = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.CrossOutOfRangeOneClue);
								mentalDrawResult = rootMemoryBranch.CreateChildBranch<Solver.MemoryEngine.Or>();
							}

							mentalDrawResult.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, cell.colorIndex, cell.id);
						}
						else
						{
							hasFound = true;
						}
					}

					if (!hasFound)
						forwardIndex++;
				}

				// Leaving the run without a hit sets forwardIndex to cells.Length, which skips all
				// crossing below.
				if (forwardIndex == sequence.cells.Length || sequence.cells[forwardIndex].colorIndex != sequence.color)
					forwardIndex = sequence.cells.Length;

				if (forwardIndex < sequence.cells.Length)
				{
					// Starts from the last cell whose colorIndex matches sequence.color.
					int reverseIndex = sequence.cells.Length - 1;
					while (sequence.cells[reverseIndex].colorIndex != sequence.color && reverseIndex >= 0)
						reverseIndex--;

					int lastIndex = reverseIndex;
					ProcessData.Step.MentalDrawInfo mentalDrawInfo2 = null;

					hasFound = false;
					// The same search from the right: reverseIndex ends on the last drawn or
					// mentally drawn cell of the last matching run.
					while (reverseIndex >= 0 && sequence.cells[reverseIndex].colorIndex == sequence.color && !hasFound)
					{
						CellModelWrapper cell = sequence.cells[reverseIndex];

						hasFound = cell.isDrawn;

						if (!hasFound && cell.IsCellFree(sequence.color) && !cell.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials))
						{
							mentalDrawInfo2 = processData.currentStep.IsMentallyDrawn(cell.id);
							if (mentalDrawInfo2 == null)
							{
								if (mentalDrawResult == null)
								{
									var rootMemoryBranch2 = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.CrossOutOfRangeOneClue);
									mentalDrawResult = rootMemoryBranch2.CreateChildBranch<Solver.MemoryEngine.Or>();
								}

								mentalDrawResult.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, cell.colorIndex, cell.id);
							}
							else
							{
								hasFound = true;
							}
						}

						if (!hasFound)
							reverseIndex--;
					}

					// Span from the first known cell to the last; for example, forwardIndex 3 and
					// reverseIndex 4 give 2.
					int sequenceSize = reverseIndex + 1 - forwardIndex;

					// value is the slack left for the clue. With 8 cells and a clue of 4, value is
					// 2. The left crossing then covers cell 0 (count 3 - 2 = 1), and the right
					// crossing starts at 4 + 2 + 1 = 7.
					int value = sequence.clues[0].value - sequenceSize;

					if (mentalDrawInfo != null)
					{
						// Mentally push operation on steps:
						for (int j = 0; j < mentalDrawInfo.operations.Length; j++)
							processData.currentStep.PushOperation(mentalDrawInfo.operations[j]);
					}
					// Skipped when both scans got back the same info object, so its operations are
					// not pushed twice; the pop below uses the same test.
					if (mentalDrawInfo2 != null && mentalDrawInfo != mentalDrawInfo2)
					{
						// Mentally push operation on steps:
						for (int j = 0; j < mentalDrawInfo2.operations.Length; j++)
							processData.currentStep.PushOperation(mentalDrawInfo2.operations[j]);
					}

					// A count of zero or less means the clue can reach the first cell, so nothing
					// on the left is crossed.
					if (forwardIndex - value > 0)
					{
						Sequence.CellBlock target = new Sequence.CellBlock(sequence, 0, forwardIndex - value);
						processData.currentStep.SubmitCrosses(Tactic.CrossOutOfRangeOneClue, target);
					}

					// When reverseIndex + value + 1 passes the last cell, the clue can reach the
					// end and nothing on the right is crossed.
					if (reverseIndex + value + 1 <= sequence.cells.Length - 1)
					{
						Sequence.CellBlock target = new Sequence.CellBlock(sequence, reverseIndex + value + 1, sequence.cells.Length - (reverseIndex + value + 1));
						processData.currentStep.SubmitCrosses(Tactic.CrossOutOfRangeOneClue, target);
					}

					// Pop one by one the operations:
					if (mentalDrawInfo2 != null && mentalDrawInfo != mentalDrawInfo2)
					{
						for (int j = mentalDrawInfo2.operations.Length - 1; j >= 0; j--)
							processData.currentStep.PopOperation(mentalDrawInfo2.operations[j]);
					}
					if (mentalDrawInfo != null)
					{
						for (int j = mentalDrawInfo.operations.Length - 1; j >= 0; j--)
							processData.currentStep.PopOperation(mentalDrawInfo.operations[j]);
					}
				}
			}
		}

		/// <summary>
		/// When every clue's cells are drawn or mentally drawn, crosses all cells that lie outside
		/// the clues. The clues' positions come from their firstCell and lastCell ids, looked up in
		/// sequence.cells.
		/// </summary>
		private static void CrossAllWhenCluesAreDone(ProcessData processData, Sequence sequence)
		{
			// Check that sequence has drawn cells to bound the sequence
			if (!sequence.isBalanced || sequence.clues.Length <= 0)
				return;

			// One And branch per call; eligible cells inside clues that are not mentally drawn
			// become Draw leaves of it.
			Solver.MemoryEngine.And mentalDrawResult = null;

			var mentalDrawClueInfosConcerned = new List<ProcessData.Step.MentalDrawInfo>();
			// The gaps before, between and after the clues, collected as the loop goes and crossed
			// only at the end.
			var sequenceBlocks = new List<Sequence.CellBlock>();

			// -1 makes the first gap start at cell 0.
			int lastClueStopIndex = -1;
			bool allCluesAreDone = true;
			for (int i = 0; i < sequence.clues.Length; i++)
			{
				bool currentClueIsDone = sequence.clues[i].isDone;
				int firstClueIndex = Array.FindIndex(sequence.cells, (CellModelWrapper item) => item.id == sequence.clues[i].firstCell.id);
				int lastClueIndex = Array.FindIndex(sequence.cells, (CellModelWrapper item) => item.id == sequence.clues[i].lastCell.id);

				// For example, on 10 cells with clues at cells 2 to 3 and 6 to 8, the gaps are
				// start 0 size 2 and start 4 size 2. After the last clue comes start 9 size 1,
				// added below.
				int sequenceSize = firstClueIndex - lastClueStopIndex - 1;
				if (sequenceSize > 0)
					sequenceBlocks.Add(new Sequence.CellBlock(sequence, lastClueStopIndex + 1, sequenceSize));

				lastClueStopIndex = lastClueIndex;

				// The tail gap after the last clue is added once, on the last iteration.
				if (i == sequence.clues.Length - 1)
				{
					sequenceSize = sequence.cells.Length - lastClueIndex - 1;
					if (sequenceSize > 0)
						sequenceBlocks.Add(new Sequence.CellBlock(sequence, lastClueIndex + 1, sequenceSize));
				}

				// A clue not marked done is checked cell by cell, and a cell counts only if it is
				// drawn or mentally drawn. Eligible cells that are not mentally drawn become Draw
				// leaves. Any other undrawn cell just leaves the clue unfinished.
				if (!currentClueIsDone)
				{
					currentClueIsDone = true;

					for (int j = firstClueIndex; j <= lastClueIndex; j++)
					{
						bool cellIsDrawn = sequence.cells[j].isDrawn;
						if (!cellIsDrawn && sequence.cells[j].IsCellFree(sequence.color) &&
								!sequence.cells[j].IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials))
						{
							var mentalDrawInfo = processData.currentStep.IsMentallyDrawn(sequence.cells[j].id);
							if (mentalDrawInfo == null)
							{
								if (mentalDrawResult == null)
								{
									var rootMemoryBranch = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.CrossAllWhenCluesAreDone);
									mentalDrawResult = rootMemoryBranch.CreateChildBranch<Solver.MemoryEngine.And>();
								}

								mentalDrawResult.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, sequence.cells[j].colorIndex, sequence.cells[j].id);
							}
							else
							{
								mentalDrawClueInfosConcerned.Add(mentalDrawInfo);
								cellIsDrawn = true;
							}
						}

						// One cell that doesn't count is enough to leave the clue unfinished.
						currentClueIsDone &= cellIsDrawn;
					}
				}

				allCluesAreDone &= currentClueIsDone;
			}

			// Nothing is crossed unless every clue passed; then all gap blocks are submitted
			// between one push and pop of the mental draws.
			if (allCluesAreDone)
			{
				// Mentally push operation on steps:
				for (int i = 0; i < mentalDrawClueInfosConcerned.Count; i++)
				{
					for (int j = 0; j < mentalDrawClueInfosConcerned[i].operations.Length; j++)
						processData.currentStep.PushOperation(mentalDrawClueInfosConcerned[i].operations[j]);
				}

				for (int i = 0; i < sequenceBlocks.Count; i++)
				{
					processData.currentStep.SubmitCrosses(Tactic.CrossAllWhenCluesAreDone, sequenceBlocks[i]);
				}

				// Pop one by one the operations:
				for (int i = mentalDrawClueInfosConcerned.Count - 1; i >= 0; i--)
				{
					for (int j = mentalDrawClueInfosConcerned[i].operations.Length - 1; j >= 0; j--)
						processData.currentStep.PopOperation(mentalDrawClueInfosConcerned[i].operations[j]);
				}
			}
		}

		/// <summary>
		/// For visible clues separated by exactly one cell, crosses that cell when drawing it would
		/// join both clues into a run longer than the largest clue value. If the two cells beside
		/// the gap are not both known, drawing them is recorded as an alternative in the memory
		/// engine instead.
		/// </summary>
		private static void CrossBetween(ProcessData processData, Sequence sequence)
		{
			// Should go from first to last clue
			// Should have all clues not hidden
			if (!sequence.isBalanced || sequence.clues.Length <= 1)
				return;

			// maxClueValue is the largest clue value. zIndex stops at the first hidden clue, and
			// the tactic runs only when none are hidden.
			int maxClueValue = 0;
			int zIndex = 0;
			while (zIndex < sequence.clues.Length && !sequence.clues[zIndex].isHidden)
			{
				maxClueValue = Mathf.Max(maxClueValue, sequence.clues[zIndex].value);
				zIndex++;
			}

			// Clues are all not hidden
			if (zIndex == sequence.clues.Length)
			{
				Solver.MemoryEngine.Or mentalDrawResult = null;

				// For each consecutive clues, we are going to look at "fake" consecutive clue
				for (int i = 0; i < sequence.clues.Length - 1; i++)
				{
					ClueModelWrapper previousClue = sequence.clues[i];
					ClueModelWrapper nextClue = sequence.clues[i + 1];

					// We look on index in cells instead of clues
					int previousClueLastCellIndex = Array.FindIndex(sequence.cells, (CellModelWrapper item) => item.id == previousClue.lastCell.id);

					// The gap test below compares cell positions: a difference of 2 means exactly
					// one cell lies between the two clues.
					int nextClueFirstCellIndex = Array.FindIndex(sequence.cells, (CellModelWrapper item) => item.id == nextClue.firstCell.id);

					// If both clues are separated by 1 total cell
					if (nextClueFirstCellIndex - previousClueLastCellIndex == 2)
					{
						List<ProcessData.Step.MentalDrawInfo> mentalDrawInfos = new List<ProcessData.Step.MentalDrawInfo>();
						// Holds cell ids rather than positions; they are passed straight to the
						// Draw leaves below.
						var foundIndexes = new List<int>();
						// c1 is the previous clue's last cell and c2 is the next clue's first
						// cell, the two borders of the gap.
						CellModelWrapper c1 = sequence.cells[previousClueLastCellIndex];

						bool cellC1IsDrawn = c1.isDrawn;
						if (!cellC1IsDrawn && c1.IsCellFree(sequence.color) && !c1.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials))
						{
							var mentalDrawInfo = processData.currentStep.IsMentallyDrawn(c1.id);
							if (mentalDrawInfo == null)
							{
								foundIndexes.Add(c1.id);
							}
							else
							{
								mentalDrawInfos.Add(mentalDrawInfo);
								cellC1IsDrawn = true;
							}
						}

						CellModelWrapper c2 = sequence.cells[nextClueFirstCellIndex];

						bool cellC2IsDrawn = c2.isDrawn;
						if (!cellC2IsDrawn && c2.IsCellFree(sequence.color) && !c2.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials))
						{
							var mentalDrawInfo = processData.currentStep.IsMentallyDrawn(c2.id);
							if (mentalDrawInfo == null)
							{
								foundIndexes.Add(c2.id);
							}
							else
							{
								mentalDrawInfos.Add(mentalDrawInfo);
								cellC2IsDrawn = true;
							}
						}

						// A single unknown border cell becomes one Draw alternative. Two unknown
						// border cells become an And of both draws, taken as one alternative.
						if (foundIndexes.Count > 0)
						{
							if (mentalDrawResult == null)
							{
								var rootMemoryBranch = processData.currentStep.memoryEngine.CreateRequest(sequence.key, Tactic.CrossBetween);
								mentalDrawResult = rootMemoryBranch.CreateChildBranch<Solver.MemoryEngine.Or>();
							}

							if (foundIndexes.Count == 1)
							{
								mentalDrawResult.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, sequence.color, foundIndexes[0]);
							}
							else
							{
								var mentalDrawResultAnd = mentalDrawResult.CreateChildBranch<Solver.MemoryEngine.And>();
								mentalDrawResultAnd.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, sequence.color, foundIndexes[0]);
								mentalDrawResultAnd.CreateChildLeaf<Solver.MemoryEngine.Draw>(processData, sequence.color, foundIndexes[1]);
							}
						}
						else
						{
							// Case where c1 and c2 are both drawn
							// -> we check if both clues could be merged into one too long sequence
							// -> and then cross the cell between them

							if (cellC1IsDrawn && cellC2IsDrawn)
							{
								// Both border cells are known here, directly or through mental
								// draws, so the merged run can be measured.
								int previousClueFirstCellIndex = Array.FindIndex(sequence.cells, (CellModelWrapper item) => item.id == previousClue.firstCell.id);

								int nextClueLastCellIndex = Array.FindIndex(sequence.cells, (CellModelWrapper item) => item.id == nextClue.lastCell.id);

								List<ProcessData.Step.MentalDrawInfo> mentalDrawInfos2;
								// First grows the merged run preferring the previous clue's side;
								// only if that run exceeds maxClueValue does it try again
								// preferring the next clue's side. The list with fewer mental
								// draws is kept, with the first list winning a tie.
								bool shouldCrossMiddle = CrossBetween_RetrieveMentalDrawsNeededInClues(processData, sequence, maxClueValue, true,
										previousClueFirstCellIndex, previousClueLastCellIndex, nextClueFirstCellIndex, nextClueLastCellIndex, out mentalDrawInfos2);

								if (shouldCrossMiddle)
								{
									List<ProcessData.Step.MentalDrawInfo> mentalDrawInfos3;
									shouldCrossMiddle = CrossBetween_RetrieveMentalDrawsNeededInClues(processData, sequence, maxClueValue, false,
											previousClueFirstCellIndex, previousClueLastCellIndex, nextClueFirstCellIndex, nextClueLastCellIndex, out mentalDrawInfos3);

									if (mentalDrawInfos2.Count <= mentalDrawInfos3.Count)
									{
										mentalDrawInfos.AddRange(mentalDrawInfos2);
									}
									else
									{
										mentalDrawInfos.AddRange(mentalDrawInfos3);
									}

									// Mentally push operation on steps:
									for (int j = 0; j < mentalDrawInfos.Count; j++)
									{
										for (int k = 0; k < mentalDrawInfos[j].operations.Length; k++)
											processData.currentStep.PushOperation(mentalDrawInfos[j].operations[k]);
									}

									// The single cell between the two clues.
									var cellBlock = new Sequence.CellBlock(sequence, previousClueLastCellIndex + 1, 1);
									processData.currentStep.SubmitCrosses(Tactic.CrossBetween, cellBlock);

									// Pop one by one the operations:
									for (int j = mentalDrawInfos.Count - 1; j >= 0; j--)
									{
										for (int k = mentalDrawInfos[j].operations.Length - 1; k >= 0; k--)
											processData.currentStep.PopOperation(mentalDrawInfos[j].operations[k]);
									}
								}
							}
						}
					}
				}
			}
		}

		// Not a tactic but help CrossBetween()
		private static bool CrossBetween_RetrieveMentalDrawsNeededInClues(ProcessData processData, Sequence sequence,
				int maxClueValue, bool shouldStartWithPreviousClue, int previousClueFirstCellIndex, int previousClueLastCellIndex,
				int nextClueFirstCellIndex, int nextClueLastCellIndex, out List<ProcessData.Step.MentalDrawInfo> mentalDraws)
		{
			// Counts the length of the run that would form if the gap cell were drawn. The count
			// starts at 3 for the two border cells and the gap, then walks outward: leftward
			// through the previous clue's cells and rightward through the next clue's cells. It
			// returns true once the count exceeds maxClueValue, and mentalDraws receives the
			// mental draws used on the way. For example, with maxClueValue 4 and drawn clues at
			// cells 2 to 3 and 5 to 6, cell 2 makes the count 4. The left side is then exhausted,
			// and cell 6 makes it 5, so the result is true.
			mentalDraws = new List<ProcessData.Step.MentalDrawInfo>();

			// Start with index fom the aggregated values
			int rClueIndex = previousClueLastCellIndex - 1;
			// Indexes start one step past the border cells, which value already counts.
			int rClueIndexOpposite = nextClueFirstCellIndex + 1;

			// Current aggregated value
			int value = 3;

			// The side currently being walked; it starts on the side the caller chose.
			bool previousClue = shouldStartWithPreviousClue;

			// Keep track of known draw before the potential gap
			bool neighborPreviousClueIsDrawn = false;
			bool neighborNextClueIsDrawn = false;

			// Keep track of known free but not drawn, before the potential gap
			bool neighborPreviousClueIsUndrawnButCanImproveValue = false;
			bool neighborNextClueIsUndrawnButCanImproveValue = false;

			// Stops once the count exceeds maxClueValue, or when both sides are exhausted or
			// blocked by an undrawn cell that is not mentally drawn.
			while (value <= maxClueValue &&
					((rClueIndex >= previousClueFirstCellIndex && !neighborPreviousClueIsUndrawnButCanImproveValue) ||
					(rClueIndexOpposite <= nextClueLastCellIndex && !neighborNextClueIsUndrawnButCanImproveValue)))
			{
				// Switches sides when the current one is blocked or exhausted; the loop condition
				// guarantees the other side can still move.
				if (previousClue && (neighborPreviousClueIsUndrawnButCanImproveValue || rClueIndex < previousClueFirstCellIndex))
				{
					previousClue = false;
					continue;
				}
				else if (!previousClue && (neighborNextClueIsUndrawnButCanImproveValue || rClueIndexOpposite > nextClueLastCellIndex))
				{
					previousClue = true;
					continue;
				}

				var cell = sequence.cells[previousClue ? rClueIndex : rClueIndexOpposite];
				var neighborClueIsDrawn = previousClue ? neighborPreviousClueIsDrawn : neighborNextClueIsDrawn;

				// A drawn cell extends the run on this side at no cost.
				if (cell.isDrawn)
				{
					if (previousClue)
						rClueIndex--;
					else
						rClueIndexOpposite++;

					++value;
				}
				else if (neighborClueIsDrawn)
				{
					// This cell was found mentally drawn on an earlier pass. It is counted now,
					// and its info is fetched again and added to mentalDraws.
					if (previousClue)
					{
						neighborPreviousClueIsDrawn = false;
						--rClueIndex;
					}
					else
					{
						neighborNextClueIsDrawn = false;
						++rClueIndexOpposite;
					}

					ProcessData.Step.MentalDrawInfo mentalDrawInfo = processData.currentStep.IsMentallyDrawn(cell.id);
					mentalDraws.Add(mentalDrawInfo);

					++value;
				}
				else
				{
					// First visit to an undrawn cell: only cells that are not free under
					// TestSpecials are looked up as mental draws. Any other cell, or a lookup that
					// returns null, blocks this side.
					if (previousClue)
					{
						ProcessData.Step.MentalDrawInfo mentalDrawInfo = null;

						if (!cell.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials))
						{
							mentalDrawInfo = processData.currentStep.IsMentallyDrawn(cell.id);
						}

						if (mentalDrawInfo == null)
						{
							neighborPreviousClueIsUndrawnButCanImproveValue = true;
						}
						else
						{
							// A mentally drawn cell on the previous side is not counted yet; the
							// walk moves to the next side, so this cell is taken only when the
							// next side can't go further.
							neighborPreviousClueIsDrawn = true;
							previousClue = false;
						}
					}
					else
					{
						ProcessData.Step.MentalDrawInfo mentalDrawInfo = null;

						if (!cell.IsCellFree(sequence.color, CellModel.FreeFlags.TestSpecials))
						{
							mentalDrawInfo = processData.currentStep.IsMentallyDrawn(cell.id);
						}

						if (mentalDrawInfo == null)
						{
							neighborNextClueIsUndrawnButCanImproveValue = true;
						}
						else
						{
							// On the next side the walk stays put and counts this cell on the
							// following iteration.
							neighborNextClueIsDrawn = true;
							previousClue = false;
						}
					}
				}
			}

			// True means the merged run would be longer than every clue value, so the gap cell
			// can't be drawn.
			return (value > maxClueValue);
		}

		#endregion
	}
}

/*
 * Runs a rule-based grid solver as Unity coroutines, built on one chain of lazy enumerators that
 * yield candidate moves and yield null only to give up the frame. The public routines each call
 * processData.currentStep.Begin (TrySolveRoutine through TrySolveGrid), then pull moves from
 * FindMoves. FindMoves walks memory-hierarchy levels, tactic pools, colours, sequences and tactics
 * in that order. The enumerators share state on processData.currentStep: per-sequence lists of
 * processed tactics, a stack of pushed operations and the memory-engine callback queue. Because
 * the chain is lazy, none of those state changes happen until a consumer calls MoveNext.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Solver
{
	internal static class SolverImplementation
	{
		/// <summary>
		/// Yielding TrySolveGrid's enumerator makes Unity run it as a nested coroutine, so the
		/// callback fires when the whole solve ends, with no potential-moves reporting.
		/// </summary>
		internal static IEnumerator TrySolveRoutine(ProcessData processData, TacticPoolList poolType, Action<Result> resultCallback)
		{
			yield return TrySolveGrid(processData,
				poolType,
				resultCallback,
				null);
		}

		/// <summary>
		/// Finds one move for the current state without applying it; the MoveResult wraps null when
		/// no move is found.
		/// </summary>
		internal static IEnumerator TrySolveNextStepRoutine(ProcessData processData,
			TacticPoolList poolType,
			byte currentColor,
			Action<MoveResult> resultCallback)
		{
			MoveDetails moveDetails = null;
			yield return TrySolveStep(processData,
				poolType,
				currentColor,
				(a_moveDetails) => moveDetails = a_moveDetails,
				null);
			var moveResult = new MoveResult(moveDetails);
			resultCallback.Invoke(moveResult);
		}

		/// <summary>
		/// Picks the candidate move whose drawn cells cover the most ids in drawnCells, stopping
		/// once one covers all of them. For example, with drawnCells {3,7,9}, a move drawing {3,5}
		/// scores 1 and is kept until a move drawing {3,7,9} scores 3, which equals the length and
		/// ends the loop. If drawnCells is empty, or no move shares an id, the result wraps null.
		/// </summary>
		internal static IEnumerator FindStepResolutionRoutine(ProcessData processData,
			TacticPoolList poolType,
			byte currentColor,
			int[] drawnCells,
			Action<MoveResult> resultCallback)
		{
			// Begin must run before FindMoves, which reads and changes currentStep.
			processData.currentStep.Begin();
			if (processData.ShouldYield()) { yield return null; }
			
			IEnumerable<MoveDetails> moves = FindMoves(processData, poolType, currentColor, true);
			IEnumerator<MoveDetails> moveEnumerator = moves.GetEnumerator();

			MoveDetails moveDetails = null;
			var bestCountOfCellsDrawn = 0; 
			// MoveNext is evaluated before the count test, so the enumerator still advances once
			// after a full match before the loop exits.
			while (moveEnumerator.MoveNext()
				&& bestCountOfCellsDrawn < drawnCells.Length)
			{
				// A null Current is the frame-yield marker from the enumerator chain, not a move.
				if (moveEnumerator.Current == null)
				{
					yield return null;
				}
				else
				{
					var potentialMove = moveEnumerator.Current;
					// Counts each requested id that appears in the move's drawnCells, a nested
					// linear search.
					var countOfCellsDrawn = Tools.CountIf(drawnCells,
						(item) => {
							return Array.FindIndex(potentialMove.drawnCells,
								(item2) => {
									return item2.id == item;
								}) >= 0;
						});
					// The strict comparison keeps the earlier move on a tie, and a move that
					// shares no cell is never chosen.
					if (countOfCellsDrawn > 0
						&& (moveDetails == null || countOfCellsDrawn > bestCountOfCellsDrawn))
					{
						moveDetails = potentialMove;
						bestCountOfCellsDrawn = countOfCellsDrawn;
					}

					if (processData.ShouldYield()) { yield return null; }
				}
			}

			var moveResult = new MoveResult(moveDetails);
			resultCallback.Invoke(moveResult);
		}

		/// <summary>
		/// Builds a relief map up to depth rounds deep: each round enumerates every move at the top
		/// memory-hierarchy level and tags every drawn cell with the round index. Moves that
		/// changed the map are then applied through processData.Apply, so the next round sees their
		/// result. It stops early once the grid is finished or a round adds nothing. A depth of 0
		/// or less runs no round and returns the empty map.
		/// </summary>
		internal static IEnumerator ComputeReliefMapRoutine(ProcessData processData,
			TacticPoolList poolType,
			byte currentColor,
			int depth,
			Action<ReliefResult> resultCallback)
		{
			bool noMoveFound = false;
			ReliefDetails reliefDetails = new ReliefDetails(processData.gridModel);
			var movesToApply = new List<MoveDetails>();
			var isGridCompleted = processData.gridModel.IsFinished();
			// The index starts at 1, so the first round's cells are tagged 1 and round n's cells
			// are tagged n.
			for (int iterationIndex = 1; iterationIndex <= depth && isGridCompleted == false && noMoveFound == false; ++iterationIndex)
			{
				movesToApply.Clear();

				processData.currentStep.Begin();
				// Moves to the next colour when the current one is already done, so the search
				// starts on a colour that still has work.
				if (processData.gridModel.IsColorFinished(currentColor))
				{
					currentColor = processData.gridModel.GetNextColor(currentColor);
				}
				
				IEnumerable<MoveDetails> moves = FindMoves(processData, poolType, currentColor, false);
				IEnumerator<MoveDetails> moveEnumerator = moves.GetEnumerator();

				while (moveEnumerator.MoveNext())
				{
					MoveDetails moveDetails = moveEnumerator.Current;
					if (moveDetails == null)
					{
						yield return null;
					}
					else
					{
						var isMoveDetailsPertinent = false;

						for (var drawnCellIndex = 0; drawnCellIndex < moveDetails.drawnCells.Length; ++drawnCellIndex)
						{
							CellModelWrapper cellModel = moveDetails.drawnCells[drawnCellIndex];
							// SetCellInformation is called before the OR, so every cell of the
							// move is recorded even after an earlier cell returned true; swapping
							// the operands would short-circuit and skip later cells.
							isMoveDetailsPertinent = reliefDetails.SetCellInformation(cellModel.id,
								iterationIndex,
								moveDetails) || isMoveDetailsPertinent;
						}

						if (isMoveDetailsPertinent)
						{
							movesToApply.Add(moveDetails);
						}

						if (processData.ShouldYield()) { yield return null; }
					}
				}
				
				// The last round's moves are not applied, because no further round would read
				// them.
				if (iterationIndex < depth
					&& movesToApply.Count > 0)
				{
					for (var moveIndex = 0; moveIndex < movesToApply.Count; ++moveIndex)
					{
						processData.Apply(movesToApply[moveIndex], false);
					}

					// The finished state is tested again after RemovePatternCells, so the loop
					// only ends on a grid that is still finished once those cells are removed.
					isGridCompleted = processData.gridModel.IsFinished();
					if (isGridCompleted)
					{
						processData.gridModel.RemovePatternCells();
						isGridCompleted = processData.gridModel.IsFinished();
					}

					if (isGridCompleted == false
						&& processData.gridModel.IsColorFinished(currentColor))
					{
						currentColor = processData.gridModel.GetNextColor(currentColor);
					}
				}

				// A round with no pertinent move ends the loop, since applying nothing would leave
				// the next round with the same result.
				noMoveFound = movesToApply.Count == 0;
			}

			var reliefResult = new ReliefResult(reliefDetails);
			resultCallback.Invoke(reliefResult);
		}

		/// <summary>
		/// Solves the grid by repeating TrySolveStep and applying each chosen move until the grid
		/// is finished, Apply returns false, or no move is found. It starts at colour 0, counts
		/// colour switches in the ResultBuilder and reports Solved, MalusTriggered or NotSolvable,
		/// checked in that order.
		/// </summary>
		internal static IEnumerator TrySolveGrid(ProcessData processData,
			TacticPoolList poolType,
			Action<Result> resultCallback,
			Action<MoveDetails[]> potentialMovesCallback)
		{
			var resultBuilder = new ResultBuilder(poolType);
			MoveDetails moveDetails = null;
			var isGridCompleted = processData.gridModel.IsFinished();
			var continueSolving = true;
			if (isGridCompleted == false)
			{
				byte color = 0;
				if (processData.gridModel.IsColorFinished(color))
				{
					color = processData.gridModel.GetNextColor(color);
				}

				do
				{
					// Reset before each step, so a step that reports no move leaves it null and
					// ends the loop.
					moveDetails = null;
					yield return TrySolveStep(processData,
						poolType,
						color,
						(a_moveDetails) => moveDetails = a_moveDetails,
						potentialMovesCallback);
					if (moveDetails != null)
					{
						resultBuilder.PushMove(moveDetails);
						// Apply is called with true here; a false return stops solving, and the
						// status then becomes MalusTriggered unless the grid counts as completed.
						continueSolving = processData.Apply(moveDetails, true);
						// Moves can be in another colour because colour changes let the search
						// walk every colour; for example, solving colour 0 and taking a move in
						// colour 2 adds 1 to the counter and continues from colour 2.
						if (color != moveDetails.color)
						{
							resultBuilder.colorChangeCounter++;
						}
						color = moveDetails.color;
						
						isGridCompleted = processData.gridModel.IsFinished();
						if (isGridCompleted)
						{
							processData.gridModel.RemovePatternCells();
							isGridCompleted = processData.gridModel.IsFinished();
						}
						
						if (isGridCompleted == false
							&& processData.gridModel.IsColorFinished(color))
						{
							color = processData.gridModel.GetNextColor(color);
							
							byte lastColor;
							int[] lastColorCellsNotDrawn;
							// With last-colour auto-fill on, reaching the last colour is treated
							// as completion, and the result is reported as Solved.
							if (API.config.useLastColorAutoFill
								&& processData.gridModel.IsInLastColor(out lastColor, out lastColorCellsNotDrawn))
							{
								isGridCompleted = true;
							}
						}

						if (processData.ShouldYield()) { yield return null; }
					}
				}
				while (moveDetails != null
					&& continueSolving
					&& isGridCompleted == false);
			}

			// Completion wins over a stopped Apply, which wins over the case where no move was
			// found.
			Result.Status status;
			if (isGridCompleted)
			{
				status = Result.Status.Solved;
			}
			else if (continueSolving == false)
			{
				status = Result.Status.MalusTriggered;
			}
			else
			{
				status = Result.Status.NotSolvable;
			}
			var result = new Result(status, resultBuilder, processData.sourceGridModel);
			resultCallback.Invoke(result);
		}

		/// <summary>
		/// Reports the first move found, unless a heat map or a potential-moves callback is set;
		/// then it reads the rest of the enumeration. With a heat map, a later move replaces the
		/// current pick whenever Tools rates it better. Without a heat map, FindMoves ramps the
		/// memory hierarchy up from 1, so the first move comes from the lowest level that yields
		/// one. With a heat map, only the top level is enumerated. The result callback is called
		/// exactly once, with null when the enumeration yields no move.
		/// </summary>
		private static IEnumerator TrySolveStep(ProcessData processData,
			TacticPoolList poolType,
			byte currentColor,
			Action<MoveDetails> resultCallback,
			Action<MoveDetails[]> potentialMovesCallback)
		{
			processData.currentStep.Begin();
			if (processData.ShouldYield()) { yield return null; }

			IEnumerable<MoveDetails> moves = FindMoves(processData,
				poolType,
				currentColor,
				processData.currentStep.heatMap == null);
			IEnumerator<MoveDetails> moveEnumerator = moves.GetEnumerator();

			var hasEnded = false;
			while(hasEnded == false && moveEnumerator.MoveNext())
			{
				MoveDetails moveDetails = moveEnumerator.Current;
				if (moveDetails == null)
				{
					yield return null;
				}
				else
				{
					// The list holds only the moves read after the first one, which is already in
					// moveDetails.
					if (processData.currentStep.heatMap != null
						|| potentialMovesCallback != null)
					{
						var potentialMoves = potentialMovesCallback == null ? null : new List<MoveDetails>();
						if (processData.ShouldYield()) { yield return null; }

						while (moveEnumerator.MoveNext())
						{
							MoveDetails potentialBest = moveEnumerator.Current;
							if (potentialBest == null)
							{
								yield return null;
							}
							else
							{
								if (potentialMovesCallback != null)
								{
									potentialMoves.Add(potentialBest);
								}

								if (processData.currentStep.heatMap != null)
								{
									var isBest = Tools.IsPotentialBestMoveBetterThanBestMove(processData,
										currentColor,
										processData.currentStep.heatMap,
										moveDetails,
										potentialBest);
									if (isBest)
									{
										moveDetails = potentialBest;
									}
								}

								if (processData.ShouldYield()) { yield return null; }
							}
						}

						// Called after the enumeration is fully read, so the array has every
						// remaining candidate.
						if (potentialMovesCallback != null)
						{
							potentialMovesCallback.Invoke(potentialMoves.ToArray());
						}
					}

					resultCallback.Invoke(moveDetails);
					hasEnded = true;
				}
			}

			if (hasEnded == false)
			{
				resultCallback.Invoke(null);
			}
		}

		/// <summary>
		/// Enumerates moves at growing memory-hierarchy limits, calling BeginWithHierarchy before
		/// each level. For example, with maxMemoryHierarchyAllowed 3, iterating yields levels 1, 2
		/// and 3 in turn, and not iterating yields only level 3. A limit below 1 with iteration on
		/// yields nothing.
		/// </summary>
		private static IEnumerable<MoveDetails> FindMoves(ProcessData processData,
			TacticPoolList poolType,
			byte color,
			bool iterateOnMemoryHierarchy)
		{
			var configMaxMemoryHierarchy = processData.maxMemoryHierarchyAllowed;
			var maxMemoryHierarchyStartValue = iterateOnMemoryHierarchy ? 1 : configMaxMemoryHierarchy;
			for (var maxMemoryHierarchy = maxMemoryHierarchyStartValue;
				maxMemoryHierarchy <= configMaxMemoryHierarchy;
				++maxMemoryHierarchy)
			{
				processData.currentStep.BeginWithHierarchy(maxMemoryHierarchy);
				IEnumerable<MoveDetails> movesUsingMemoryHierarchy = FindMovesWithMaximumMemoryHierarchy(
					processData,
					poolType,
					color);

				foreach(MoveDetails move in movesUsingMemoryHierarchy)
				{
					yield return move;
				}
			}
		}

		/// <summary>
		/// Mental draws are turned off when enumeration of each level begins; only a tactic outside
		/// the draw, cross and split sets turns them back on for a sequence. Tactic pools are
		/// searched in the order the config returns them.
		/// </summary>
		private static IEnumerable<MoveDetails> FindMovesWithMaximumMemoryHierarchy(ProcessData processData,
			TacticPoolList poolType,
			byte color)
		{
			processData.currentStep.DisableMentalDraws();

			Tactic[][] tacticPools = API.config.GetTacticPools(poolType);
			for (var tacticPoolIndex = 0; tacticPoolIndex < tacticPools.Length; ++tacticPoolIndex)
			{
				IEnumerable<MoveDetails> movesInColor = FindMovesInTacticPool(processData, color, tacticPools[tacticPoolIndex]);

				foreach (MoveDetails move in movesInColor)
				{
					yield return move;
				}
			}
		}

		/// <summary>
		/// Starts at the given colour and, when colour changes are allowed, walks every colour
		/// through GetNextColor until it comes back to the starting one, or, when the starting
		/// colour is finished (GetNextColor skips it), to the first colour after it. A null is
		/// yielded after each colour so that long scans still give up the frame.
		/// </summary>
		private static IEnumerable<MoveDetails> FindMovesInTacticPool(ProcessData processData, byte color, Tactic[] tactics)
		{
			var referenceColor = color;
			// Starts as null so the first comparison cannot match, and it records the first colour
			// reached after the start.
			byte? firstNextColor = null;
			var colorLoopDone = false;
			while (colorLoopDone == false)
			{
				IEnumerable<MoveDetails> movesInColor = FindMovesInColor(processData, color, tactics);
				foreach (MoveDetails move in movesInColor)
				{
					yield return move;
				}
				
				if (processData.allowColorChange)
				{
					color = processData.gridModel.GetNextColor(color);

					colorLoopDone = (color == referenceColor || color == firstNextColor);
					if (firstNextColor == null)
						firstNextColor = color;
				}
				else
				{
					colorLoopDone = true;
				}

				// The null marker is yielded only when ShouldYield returns true.
				if (processData.ShouldYield()) { yield return null; }
			}
		}

		/// <summary>
		/// Runs the tactics over the colour's sequences in order. The loop stops at the first
		/// sequence the checker rejects, so later sequences are not searched at all. Check runs
		/// lazily, after the previous sequence's moves have been read.
		/// </summary>
		private static IEnumerable<MoveDetails> FindMovesInColor(ProcessData processData, byte color, Tactic[] tactics)
		{
			Sequence[] sequences = processData.currentStep.GetSequencesForColor(color);
			for (var sequenceIndex = 0;
				sequenceIndex < sequences.Length && processData.currentStep.sequenceChecker.Check(sequences[sequenceIndex]);
				++sequenceIndex)
			{
				IEnumerable<MoveDetails> movesInSequence = FindMovesInRootSequence(processData,
					sequences[sequenceIndex],
					tactics);
				foreach (MoveDetails move in movesInSequence)
				{
					yield return move;
				}
			}
		}

		/// <summary>
		/// Applies each allowed tactic to a root sequence in array order. Draw tactics yield moves
		/// directly. Cross tactics yield none themselves, and their return value is not used; moves
		/// after them come from memory-engine callbacks and from rerunning splits already
		/// processed. Split tactics break the sequence into sub-sequences and replay the processed
		/// draw and cross tactics inside each one. Any other tactic enables mental draws for the
		/// sequence and drains the callbacks.
		/// </summary>
		private static IEnumerable<MoveDetails> FindMovesInRootSequence(ProcessData processData, Sequence sequence, Tactic[] tactics)
		{
			for (var tacticIndex = 0; tacticIndex < tactics.Length; ++tacticIndex)
			{
				if (processData.IsTacticAllowed(tactics[tacticIndex]))
				{
					if (Constants.drawTactics[tactics[tacticIndex]]
						|| Constants.crossTactics[tactics[tacticIndex]])
					{
						if (Constants.drawTactics[tactics[tacticIndex]])
						{
							IEnumerable<MoveDetails> movesForTactic = DrawTactics.Check(tactics[tacticIndex],
								processData,
								sequence);
							if (movesForTactic!=null)
							{
								foreach (var moveDetails in movesForTactic)
								{
									yield return moveDetails;
								}
							}
						}
						else
						{
							CrossTactics.Check(tactics[tacticIndex],
								processData,
								sequence);
						}

						// Callbacks are drained both before and after the split replay, so
						// callbacks queued by the replay are handled in the same pass.
						IEnumerable<MoveDetails> movesUsingMemories = CheckMemoryEngineCallbacks(processData);
						foreach (MoveDetails move in movesUsingMemories)
						{
							yield return move;
						}

						IEnumerable<MoveDetails> movesUsingSplit = FindMovesInAlreadyProcessedSplits(processData,
							sequence,
							tactics[tacticIndex]);
						foreach (MoveDetails move in movesUsingSplit)
						{
							yield return move;
						}

						movesUsingMemories = CheckMemoryEngineCallbacks(processData);
						foreach (MoveDetails move in movesUsingMemories)
						{
							yield return move;
						}

						// The tactic is recorded only after all its moves are enumerated; a
						// consumer that stops earlier leaves it unrecorded, and later splits will
						// not replay it.
						processData.currentStep[sequence.key].processedDrawAndCrossTactics.Add(tactics[tacticIndex]);
					}
					else if (Constants.splitTactics[tactics[tacticIndex]])
					{
						// Recorded before checking, unlike draw and cross tactics, so later draw
						// or cross tactics on this sequence replay it even when it yields no
						// sub-sequences.
						processData.currentStep[sequence.key].processedSplitTactics.Add(tactics[tacticIndex]);
						Operation[][] additionalOperations;
						Sequence[] subSequences = SplitTactics.Check(tactics[tacticIndex], processData, sequence, out additionalOperations);
						if (subSequences != null)
						{
							// Sorting takes both arrays by ref, so additionalOperations stays
							// index-aligned with subSequences.
							Tools.SortSubSequences(processData, ref subSequences, ref additionalOperations);

							for (var subSequenceIndex = 0; subSequenceIndex < subSequences.Length; ++subSequenceIndex)
							{
								if (additionalOperations != null
									&& additionalOperations[subSequenceIndex] != null)
								{
									for (var operationIndex = 0;
										operationIndex < additionalOperations[subSequenceIndex].Length;
										++operationIndex)
									{
										// The extra operations are pushed before the
										// SplitOperation, and both are popped in reverse order
										// afterwards, keeping the operation stack balanced. The
										// pops run only if the sub-sequence's moves are read to
										// the end.
										processData.currentStep.PushOperation(additionalOperations[subSequenceIndex][operationIndex]);
									}
								}

								var splitOperation = new SplitOperation(tactics[tacticIndex], subSequences);
								processData.currentStep.PushOperation(splitOperation);

								IEnumerable<MoveDetails> movesInSubSequence =
									FindMovesInAlreadyProcessedDrawAndCrossTactics(processData, subSequences[subSequenceIndex]);
								foreach (MoveDetails move in movesInSubSequence)
								{
									yield return move;
								}

								processData.currentStep.PopOperation(splitOperation);

								if (additionalOperations != null
									&& additionalOperations[subSequenceIndex] != null)
								{
									for (var operationIndex = additionalOperations[subSequenceIndex].Length - 1;
										operationIndex >= 0;
										--operationIndex)
									{
										processData.currentStep.PopOperation(additionalOperations[subSequenceIndex][operationIndex]);
									}
								}
							}

							// Released only after every sub-sequence has been searched and its
							// operations popped.
							Sequence.Release(subSequences);
						}

						// Replays this split inside the sub-sequences of other splits already
						// processed on the sequence.
						IEnumerable<MoveDetails> movesUsingSplit = FindSplitMovesInAlreadyProcessedSplits(processData,
							sequence,
							tactics[tacticIndex]);
						foreach (MoveDetails move in movesUsingSplit)
						{
							yield return move;
						}
					}
					else
					{
						// Only this branch re-enables mental draws, and only for this sequence
						// key.
						processData.currentStep.EnableMentalDraws(sequence.key);

						IEnumerable<MoveDetails> movesUsingMemories = CheckMemoryEngineCallbacks(processData);
						foreach (MoveDetails move in movesUsingMemories)
						{
							yield return move;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reruns every split already recorded for the sequence and applies the given draw or cross
		/// tactics inside each sub-sequence, with the same push, search and pop order as a fresh
		/// split. The params form lets callers pass a single tactic.
		/// </summary>
		private static IEnumerable<MoveDetails> FindMovesInAlreadyProcessedSplits(ProcessData processData, Sequence sequence,
			params Tactic[] drawAndCrossTactics)
		{
			// The count is read on every pass, so a split recorded while this enumerator is
			// suspended is also visited.
			for (var splitTacticIndex = 0; splitTacticIndex < processData.currentStep[sequence.key].processedSplitTactics.Count; ++splitTacticIndex)
			{
				var splitTactic = processData.currentStep[sequence.key].processedSplitTactics[splitTacticIndex];
				Operation[][] additionalOperations;
				Sequence[] subSequences = SplitTactics.Check(splitTactic, processData, sequence, out additionalOperations);
				if (subSequences != null)
				{
					Tools.SortSubSequences(processData, ref subSequences, ref additionalOperations);

					for (var subSequenceIndex = 0; subSequenceIndex < subSequences.Length; ++subSequenceIndex)
					{
						if (additionalOperations != null
							&& additionalOperations[subSequenceIndex] != null)
						{
							for (var operationIndex = 0;
								operationIndex < additionalOperations[subSequenceIndex].Length;
								++operationIndex)
							{
								processData.currentStep.PushOperation(additionalOperations[subSequenceIndex][operationIndex]);
							}
						}

						var splitOperation = new SplitOperation(splitTactic, subSequences);
						processData.currentStep.PushOperation(splitOperation);

						IEnumerable<MoveDetails> movesInSubSequence =
							FindMovesInSequence(processData, subSequences[subSequenceIndex], drawAndCrossTactics);
						foreach (MoveDetails move in movesInSubSequence)
						{
							yield return move;
						}

						processData.currentStep.PopOperation(splitOperation);

						if (additionalOperations != null
							&& additionalOperations[subSequenceIndex] != null)
						{
							for (var operationIndex = additionalOperations[subSequenceIndex].Length - 1;
								operationIndex >= 0;
								--operationIndex)
							{
								processData.currentStep.PopOperation(additionalOperations[subSequenceIndex][operationIndex]);
							}
						}
					}

					Sequence.Release(subSequences);
				}
			}
		}

		/// <summary>
		/// Nests one split inside each other split already processed on the sequence, skipping the
		/// same tactic. Through FindMovesInSequence, the given split runs on each sub-sequence, and
		/// its own sub-sequences are then searched in turn.
		/// </summary>
		private static IEnumerable<MoveDetails> FindSplitMovesInAlreadyProcessedSplits(ProcessData processData, Sequence sequence, Tactic splitTacticToUse)
		{
			for (var splitTacticIndex = 0; splitTacticIndex < processData.currentStep[sequence.key].processedSplitTactics.Count; ++splitTacticIndex)
			{
				var splitTactic = processData.currentStep[sequence.key].processedSplitTactics[splitTacticIndex];
				if (splitTactic != splitTacticToUse)
				{
					Operation[][] additionalOperations;
					Sequence[] subSequences = SplitTactics.Check(splitTactic, processData, sequence, out additionalOperations);
					if (subSequences != null)
					{
						Tools.SortSubSequences(processData, ref subSequences, ref additionalOperations);

						for (var subSequenceIndex = 0; subSequenceIndex < subSequences.Length; ++subSequenceIndex)
						{
							if (additionalOperations != null
								&& additionalOperations[subSequenceIndex] != null)
							{
								for (var operationIndex = 0;
									operationIndex < additionalOperations[subSequenceIndex].Length;
									++operationIndex)
								{
									processData.currentStep.PushOperation(additionalOperations[subSequenceIndex][operationIndex]);
								}
							}

							var splitOperation = new SplitOperation(splitTactic, subSequences);
							processData.currentStep.PushOperation(splitOperation);

							IEnumerable<MoveDetails> movesInSubSequence =
								FindMovesInSequence(processData, subSequences[subSequenceIndex], splitTacticToUse);
							foreach (MoveDetails move in movesInSubSequence)
							{
								yield return move;
							}

							processData.currentStep.PopOperation(splitOperation);

							if (additionalOperations != null
								&& additionalOperations[subSequenceIndex] != null)
							{
								for (var operationIndex = additionalOperations[subSequenceIndex].Length - 1;
									operationIndex >= 0;
									--operationIndex)
								{
									processData.currentStep.PopOperation(additionalOperations[subSequenceIndex][operationIndex]);
								}
							}
						}

						Sequence.Release(subSequences);
					}
				}
			}
		}

		/// <summary>
		/// Works like FindMovesInRootSequence, with three differences: it skips the IsTacticAllowed
		/// check and records nothing in the processed lists. Tactics outside the draw, cross and
		/// split sets are ignored. Sub-sequence searches and memory-engine callbacks use it.
		/// </summary>
		private static IEnumerable<MoveDetails> FindMovesInSequence(ProcessData processData, Sequence sequence, params Tactic[] tactics)
		{
			for (var tacticIndex = 0; tacticIndex < tactics.Length; ++tacticIndex)
			{
				if (Constants.drawTactics[tactics[tacticIndex]]
					|| Constants.crossTactics[tactics[tacticIndex]])
				{
					if (Constants.drawTactics[tactics[tacticIndex]])
					{
						IEnumerable<MoveDetails> movesForTactic = DrawTactics.Check(tactics[tacticIndex],
							processData,
							sequence);
						if (movesForTactic != null)
						{
							foreach (var moveDetails in movesForTactic)
							{
								yield return moveDetails;
							}
						}
					}
					else
					{
						CrossTactics.Check(tactics[tacticIndex],
							processData,
							sequence);
					}

					IEnumerable<MoveDetails> movesUsingMemories = CheckMemoryEngineCallbacks(processData);
					foreach (MoveDetails move in movesUsingMemories)
					{
						yield return move;
					}

					IEnumerable<MoveDetails> movesUsingSplit = FindMovesInAlreadyProcessedSplits(processData,
						sequence,
						tactics[tacticIndex]);
					foreach (MoveDetails move in movesUsingSplit)
					{
						yield return move;
					}

					movesUsingMemories = CheckMemoryEngineCallbacks(processData);
					foreach (MoveDetails move in movesUsingMemories)
					{
						yield return move;
					}
				}
				else if (Constants.splitTactics[tactics[tacticIndex]])
				{
					Operation[][] additionalOperations;
					Sequence[] subSequences = SplitTactics.Check(tactics[tacticIndex], processData, sequence, out additionalOperations);
					if (subSequences != null)
					{
						Tools.SortSubSequences(processData, ref subSequences, ref additionalOperations);

						for (var subSequenceIndex = 0; subSequenceIndex < subSequences.Length; ++subSequenceIndex)
						{
							if (additionalOperations != null
								&& additionalOperations[subSequenceIndex] != null)
							{
								for (var operationIndex = 0;
									operationIndex < additionalOperations[subSequenceIndex].Length;
									++operationIndex)
								{
									processData.currentStep.PushOperation(additionalOperations[subSequenceIndex][operationIndex]);
								}
							}

							var splitOperation = new SplitOperation(tactics[tacticIndex], subSequences);
							processData.currentStep.PushOperation(splitOperation);

							IEnumerable<MoveDetails> movesInSubSequence =
								FindMovesInAlreadyProcessedDrawAndCrossTactics(processData, subSequences[subSequenceIndex]);
							foreach (MoveDetails move in movesInSubSequence)
							{
								yield return move;
							}

							processData.currentStep.PopOperation(splitOperation);

							if (additionalOperations != null
								&& additionalOperations[subSequenceIndex] != null)
							{
								for (var operationIndex = additionalOperations[subSequenceIndex].Length - 1;
									operationIndex >= 0;
									--operationIndex)
								{
									processData.currentStep.PopOperation(additionalOperations[subSequenceIndex][operationIndex]);
								}
							}
						}

						Sequence.Release(subSequences);
					}

					// Recursion ends when no other processed split remains or a split check
					// returns null.
					IEnumerable<MoveDetails> movesUsingSplit = FindSplitMovesInAlreadyProcessedSplits(processData,
						sequence,
						tactics[tacticIndex]);
					foreach (MoveDetails move in movesUsingSplit)
					{
						yield return move;
					}
				}
			}
		}

		/// <summary>
		/// Replays, on a sub-sequence, the draw and cross tactics recorded under its key, then
		/// reruns the processed splits with each one. It does not drain memory-engine callbacks;
		/// the callers around it do.
		/// </summary>
		private static IEnumerable<MoveDetails> FindMovesInAlreadyProcessedDrawAndCrossTactics(ProcessData processData,
			Sequence sequence)
		{
			for (var tacticIndex = 0; tacticIndex < processData.currentStep[sequence.key].processedDrawAndCrossTactics.Count; ++tacticIndex)
			{
				var tactic = processData.currentStep[sequence.key].processedDrawAndCrossTactics[tacticIndex];
				// Recorded tactics are only draw or cross tactics, so anything not a draw tactic
				// goes to CrossTactics.
				if (Constants.drawTactics[tactic])
				{
					IEnumerable<MoveDetails> movesForTactic = DrawTactics.Check(tactic,
						processData,
						sequence);
					if (movesForTactic != null)
					{
						foreach (var moveDetails in movesForTactic)
						{
							yield return moveDetails;
						}
					}
				}
				else
				{
					CrossTactics.Check(tactic,
						processData,
						sequence);
				}

				IEnumerable<MoveDetails> movesUsingSplit = FindMovesInAlreadyProcessedSplits(processData,
					sequence,
					tactic);
				foreach (MoveDetails move in movesUsingSplit)
				{
					yield return move;
				}
			}
		}

		/// <summary>
		/// Drains the memory-engine callback queue in first-in, first-out order, running each
		/// callback's tactic on its sequence. The flag guards against re-entry: nested calls from
		/// FindMovesInSequence yield nothing. Callbacks they queue are still handled, because the
		/// outer loop reads Count again on each pass.
		/// </summary>
		private static IEnumerable<MoveDetails> CheckMemoryEngineCallbacks(ProcessData processData)
		{
			if (processData.currentStep.memoryEngine.isProcessingCallbacks == false)
			{
				processData.currentStep.memoryEngine.isProcessingCallbacks = true;

				while (processData.currentStep.memoryEngine.callbacks.Count > 0)
				{
					MemoryEngine.CallbackData data = processData.currentStep.memoryEngine.callbacks.Dequeue();
					Sequence sequenceToCall = processData.currentStep.GetSequence(data.sequenceKey);

					IEnumerable<MoveDetails> movesUsingMemories = FindMovesInSequence(processData, sequenceToCall, data.tactic);
					if (movesUsingMemories != null)
					{
						foreach (MoveDetails move in movesUsingMemories)
						{
							yield return move;
						}
					}
				}

				// Triggered roots are cleared and the flag reset only when the enumeration is read
				// to the end; a consumer that stops earlier leaves the flag set.
				processData.currentStep.memoryEngine.ClearTriggeredRoots();

				processData.currentStep.memoryEngine.isProcessingCallbacks = false;
			}
		}
	}
}

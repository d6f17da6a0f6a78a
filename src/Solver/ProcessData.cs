/*
 * Holds the state of one solver run. It wraps the grid model, builds one sequence per row and per
 * column for each color, reads the options, and tracks how often the run should yield. Its nested
 * Step records the operations being tried as a stack. Each mental draw or cross is stored per cell
 * together with its memory hierarchy, and listeners are told when a cell gets a new record. The
 * expected order is: construct, Step.Begin, Step.BeginWithHierarchy before each pass of
 * SubmitDraws and SubmitCrosses, and Clean once at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Solver
{
    /// <summary>
    /// Shared context passed to sequences, the comparer and the step. Construction order matters,
    /// because the Step built last reads the per-color sequences and the comparer.
    /// </summary>
    internal class ProcessData
    {
        /// <summary>
        /// The model as given, kept beside the wrapper that the solver reads and applies moves to.
        /// </summary>
        internal readonly GridModel sourceGridModel;
        internal readonly GridModelWrapper gridModel;
        /// <summary>
        /// The single Step for this run. It is reused across hierarchy passes by calling its Begin
        /// methods rather than being rebuilt.
        /// </summary>
        internal readonly Step currentStep;

        internal readonly SequenceComparer sequenceComparer;

        /// <summary>
        /// Clamped in the constructor to the range 1 through API.config.maxMemoryHierarchy.
        /// </summary>
        internal readonly int maxMemoryHierarchyAllowed;

        internal readonly bool isIgnoringBombPreference;
        internal readonly bool allowColorChange;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal ProcessData(GridModel a_gridModel, bool a_isReadOnly, bool a_shouldAlwaysYield, lwEnumFlag<Tactic> a_allowedTactics, int a_maxMemoryHierarchy, params Solver.Option[] options)
        {
            // When the run always yields, no timing is needed, so the start time is left at zero.
            // ShouldYield never reads the clock in that mode.
            processStartTime = (a_shouldAlwaysYield == true) ? 0.0f : Time.realtimeSinceStartup;
            m_lastRoutineYieldTime = processStartTime;
            m_shouldAlwaysYield = a_shouldAlwaysYield;

            m_allowedTacticFlag = a_allowedTactics;

            // For example, a request of 0 becomes 1, and a request above the configured maximum
            // becomes that maximum.
            maxMemoryHierarchyAllowed = Mathf.Clamp(a_maxMemoryHierarchy, 1, API.config.maxMemoryHierarchy);

            m_usedSequences = new HashSet<Sequence>();

            sourceGridModel = a_gridModel;
            gridModel = new GridModelWrapper(a_gridModel, a_isReadOnly);

            // Indexed first by color, then by sequence index.
            m_sequencesPerColor = new Sequence[gridModel.colorCount][];


            // One sequence per row plus one per column. A 5-wide, 4-high grid gives 9 sequences
            // per color.
            int cellBlockCount = gridModel.gridWidth + gridModel.gridHeight;
            for (byte color = 0; color < m_sequencesPerColor.Length; ++color)
            {
                m_sequencesPerColor[color] = new Sequence[cellBlockCount];

                for (int index = 0; index < m_sequencesPerColor[color].Length; ++index)
                {
                    bool isLine = index < gridModel.gridHeight;
                    int absoluteIndex = (isLine == true) ? index : index - gridModel.gridHeight;
                    m_sequencesPerColor[color][index] = Sequence.Create(this, isLine, absoluteIndex, color);
                }
            }

            // Defaults apply when no option is passed. Unrecognized options fall through to
            // default and are ignored, and repeated options have the same effect as one.
            isIgnoringBombPreference = false;
            allowColorChange = true;
            for (int i = 0; i < options.Length; ++i)
            {
                switch (options[i])
                {
                    case Option.IgnoreBombPreference:
                        isIgnoringBombPreference = true;
                        break;
                    case Option.IgnoreOtherColors:
                        allowColorChange = false;
                        break;
                    default:
                        break;
                }
            }

            // Built after the sequences and options exist and before the Step, whose constructor
            // hands this comparer to its ordered sets.
            sequenceComparer = new SequenceComparer(this);

            currentStep = new Step(this);

            m_lastStepMove = null;
        }

        /// <summary>
        /// Calls to this method are removed by the compiler, arguments included, unless
        /// DEBUG_SOLVER_INTERNAL is defined.
        /// </summary>
        [Conditional("DEBUG_SOLVER_INTERNAL")]
        internal static void DebugLogInternal(string a_value, params object[] a_userdata)
        {
            // With no arguments, the text goes through Log, so braces in it are not read as format
            // placeholders.
            if (a_userdata.Length == 0)
            {
                Debug.Log(a_value);
            }
            else
            {
                Debug.LogFormat(a_value, a_userdata);
            }
        }

        /// <summary>
        /// Builds a per-cell dump. It lists every other color with a valid cross on the cell, and
        /// any valid mental draw on cells that SubmitDraws would treat as drawable.
        /// </summary>
        [Conditional("DEBUG_SOLVER_INTERNAL")]
        internal void DebugLogCurrentState()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat("No move found : Current state with hierarchy {0}\n", currentStep.maxMemoryHierarchy);
            for (int cellId = 0; cellId < gridModel.cellCount; ++cellId)
            {
                CellModelWrapper cell = gridModel.GetCell(cellId);
                stringBuilder.AppendFormat("    cell {0} - {1} : {2}\n", cellId, cell.colorIndex, (cell.isDrawn == true) ? "Drawn" : "Not drawn");

                for (byte colorIndex = 0; colorIndex < gridModel.colorCount; ++colorIndex)
                {
                    if (colorIndex != cell.colorIndex)
                    {
                        Step.CrossCellInfo result = currentStep.HasCross(colorIndex, cell.id);
                        if (result != null)
                        {
                            stringBuilder.AppendFormat("        - {0} - Crossed with hierarchy {1}\n", colorIndex, result.memoryHierarchy);
                        }
                    }
                }

                // This is the same drawable test SubmitDraws uses: the cell is not drawn, is not
                // free once specials are tested, but is free for its own color otherwise.
                if (cell.isDrawn == false && cell.IsCellFree(cell.colorIndex, CellModel.FreeFlags.TestSpecials) == false && cell.IsCellFree(cell.colorIndex, CellModel.FreeFlags.None) == true)
                {
                    Step.MentalDrawInfo result = currentStep.IsMentallyDrawn(cell.id);
                    if (result != null)
                    {
                        stringBuilder.AppendFormat("        - Is mentally drawn with hierarchy {0}\n", result.memoryHierarchy);
                    }
                }
            }
        }

        /// <summary>
        /// The last move passed to Apply, or null until the first call.
        /// </summary>
        internal MoveDetails lastStepMove { get { return m_lastStepMove; } }

        /// <summary>
        /// Disposal method.
        /// </summary>
        internal void Clean()
        {            
            // The step's memory engine is released first. Then every per-color sequence is
            // released and its slot nulled, and finally every sequence still registered.
            currentStep.Clean();

            for (byte colorIndex = 0; colorIndex < m_sequencesPerColor.Length; ++colorIndex)
            {
                for (int sequenceIndex = 0; sequenceIndex < m_sequencesPerColor[colorIndex].Length; ++sequenceIndex)
                {
                    Sequence.Release(m_sequencesPerColor[colorIndex][sequenceIndex]);
                    m_sequencesPerColor[colorIndex][sequenceIndex] = null;
                }
            }

            // Release is given an array, so the registered set is copied into one first.
            Sequence[] usedSequences = new Sequence[m_usedSequences.Count];
            m_usedSequences.CopyTo(usedSequences);
            Sequence.Release(usedSequences);
        }

        /// <summary>
        /// Returns true on every call when always-yield is set. Otherwise it returns true once more
        /// than 16 ms have passed since the last yield, and resets the timer. Example: last yield
        /// at 1.000, now 1.020, so it yields and records 1.020.
        /// </summary>
        internal bool ShouldYield()
        {
            bool shouldYield = m_shouldAlwaysYield;

            if (shouldYield == false)
            {
                float currentTime = Time.realtimeSinceStartup;

                if ((currentTime - m_lastRoutineYieldTime) > 0.016f)
                {
                    m_lastRoutineYieldTime = currentTime;
                    shouldYield = true;
                }
            }

            return shouldYield;
        }

        internal bool Apply(MoveDetails moveDetails, bool updateGridAfterMove)
        {
            // The return value comes straight from the grid wrapper. The move is recorded even
            // when that value is true.
            bool pipOutOfBounds = gridModel.Apply(moveDetails, updateGridAfterMove);
            m_lastStepMove = moveDetails;
            return pipOutOfBounds;
        }

        internal bool IsTacticAllowed(Tactic tactic)
        {
            return m_allowedTacticFlag[tactic];
        }

        /// <summary>
        /// Registered sequences are released by Clean. Adding one twice keeps a single entry, since
        /// the store is a set.
        /// </summary>
        internal void RegisterSequence(Sequence a_sequence)
        {
            m_usedSequences.Add(a_sequence);
        }

        internal void UnregisterSequence(Sequence a_sequence)
        {
            m_usedSequences.Remove(a_sequence);
        }

        /// <summary>
        /// Returns the construction-order array itself. Step keeps its own ordered copies in sorted
        /// sets.
        /// </summary>
        private Sequence[] GetSequencesForColor(int colorIndex)
        {
            return m_sequencesPerColor[colorIndex];
        }

        private readonly float processStartTime;
        private float m_lastRoutineYieldTime;

        /// <summary>
        /// Sequences registered during the run, released together in Clean.
        /// </summary>
        private HashSet<Sequence> m_usedSequences;
        private Sequence[][] m_sequencesPerColor;

        private MoveDetails m_lastStepMove;

        private readonly bool m_shouldAlwaysYield;
        private readonly lwEnumFlag<Tactic> m_allowedTacticFlag;

        /// <summary>
        /// Working memory for one step. It holds a stack of pending operations, per-cell cross and
        /// mental draw records with the hierarchy each needed, per-sequence flags and tactic lists,
        /// and the sequences ordered by the comparer for each color.
        /// </summary>
        internal class Step
        {
            internal Step(ProcessData parent)
            {
                processData = parent;

                sequenceChecker = new SequenceProcessChecker();

                m_heatMap = null;
                m_operationsStack = new List<Operation>();
                // The capacity equals the total sequence count: colors × (width + height). Add
                // throws if two sequences share a key.
                m_sequenceDataDictionary = new Dictionary<Sequence.Key, SequenceData>(processData.gridModel.colorCount * (processData.gridModel.gridWidth + processData.gridModel.gridHeight));
                m_orderedSequencesPerColor = new lwMultiSet<Sequence>[processData.m_sequencesPerColor.Length];

                m_crosses = new CrossCellInfo[processData.gridModel.colorCount][];

                for (int colorIndex = 0; colorIndex < m_orderedSequencesPerColor.Length; ++colorIndex)
                {
                    m_orderedSequencesPerColor[colorIndex] = new lwMultiSet<Sequence>(processData.sequenceComparer);
                    Sequence[] sequences = processData.GetSequencesForColor(colorIndex);
                    for (int i = 0; i < sequences.Length; ++i)
                    {
                        m_sequenceDataDictionary.Add(sequences[i].key, new SequenceData());
                    }

                    // One cross record per color per cell, so the same cell can be crossed
                    // separately for each color.
                    m_crosses[colorIndex] = new CrossCellInfo[processData.gridModel.cellCount];
                    for (int cellIndex = 0; cellIndex < m_crosses[colorIndex].Length; ++cellIndex)
                    {
                        m_crosses[colorIndex][cellIndex] = new CrossCellInfo();
                    }
                }

                // Released in Clean and emptied at the start of each hierarchy pass.
                memoryEngine = new MemoryEngine.Engine();

                m_crossIndexer = 0;

                m_mentalDraws = new MentalDrawInfo[processData.gridModel.cellCount];
                for (int cellIndex = 0; cellIndex < m_mentalDraws.Length; ++cellIndex)
                {
                    m_mentalDraws[cellIndex] = new MentalDrawInfo();
                }
                m_mentalDrawIndexer = 0;
                m_mentalDrawIndexComparer = new MentalDrawInfoIndexComparer();

                m_maxMemoryHierarchy = 0;
            }

            internal SequenceData this[Sequence.Key key]
            {
                get
                {
                    // An unknown key throws KeyNotFoundException, because this is a plain
                    // dictionary lookup.
                    return m_sequenceDataDictionary[key];
                }
            }

            internal HeatMap heatMap { get { return m_heatMap; } }
            internal int maxMemoryHierarchy { get { return m_maxMemoryHierarchy; } }

            internal void Clean()
            {
                memoryEngine.Clean();
            }

            /// <summary>
            /// Prepare the structures for process.
            /// </summary>
            internal void Begin()
            {
                // The heat map is regenerated and handed to the comparer before the sets are
                // refilled, so sequences are inserted against the new map.
                m_heatMap = HeatMap.Generate(processData.gridModel, processData.isIgnoringBombPreference);
                processData.sequenceComparer.heatMap = m_heatMap;

                for (int colorIndex = 0; colorIndex < m_orderedSequencesPerColor.Length; ++colorIndex)
                {
                    m_orderedSequencesPerColor[colorIndex].Clear();
                    Sequence[] usedSequences = processData.GetSequencesForColor(colorIndex);
                    m_orderedSequencesPerColor[colorIndex].AddRange(usedSequences);
                }

                m_maxMemoryHierarchy = 0;
            }

            /// <summary>
            /// Resets everything one hierarchy pass writes: the stack, the memory engine, every
            /// cross and mental draw record, both indexers and each sequence's data. It then stores
            /// the new cap. Mental draw records come back with index -1, which EnableMentalDraws
            /// treats as unset.
            /// </summary>
            internal void BeginWithHierarchy(int maxMemoryHierarchy)
            {
                m_operationsStack.Clear();

                memoryEngine.Clear();

                for (int colorIndex = 0; colorIndex < m_orderedSequencesPerColor.Length; ++colorIndex)
                {
                    // m_mentalDraws.Length equals the cell count, which is also the length of each
                    // color's cross array.
                    for (int cellIndex = 0; cellIndex < m_mentalDraws.Length; ++cellIndex)
                    {
                        m_crosses[colorIndex][cellIndex].Begin();
                    }
                }
                m_crossIndexer = 0;

                for (int cellIndex = 0; cellIndex < m_mentalDraws.Length; ++cellIndex)
                {
                    m_mentalDraws[cellIndex].Begin();
                }
                m_mentalDrawIndexer = 0;

                Dictionary<Sequence.Key, SequenceData>.Enumerator sequenceDataIterator = m_sequenceDataDictionary.GetEnumerator();
                while (sequenceDataIterator.MoveNext() == true)
                {
                    sequenceDataIterator.Current.Value.Begin();
                }

                m_maxMemoryHierarchy = maxMemoryHierarchy;
            }

            internal Sequence[] GetSequencesForColor(int colorIndex)
            {
                return m_orderedSequencesPerColor[colorIndex].ToArray();
            }

            internal Sequence GetSequence(Sequence.Key sequenceKey)
            {
                // A linear search of that color's ordered set by key.
                return m_orderedSequencesPerColor[sequenceKey.color].Find(item => item.key == sequenceKey);
            }

            /// <summary>
            /// Append an operation during process.
            /// </summary>
            internal void PushOperation(Operation operation)
            {
                m_operationsStack.Add(operation);
            }

            /// <summary>
            /// Remove the last operation.
            /// </summary>
            internal void PopOperation(Operation operation)
            {
                // The argument is not checked. The last entry is removed whatever it is, so pushes
                // and pops must be strictly nested.
                m_operationsStack.RemoveAt(m_operationsStack.Count - 1);
            }

            /// <summary>
            /// Walks the block's cells in order until it reaches one that is free once specials are
            /// tested (the pip). Each drawable cell of the block's color gets a mental draw record
            /// if the cap allows. A MoveDetails is returned only when the pip was reached;
            /// otherwise the result is null. An empty block returns null before anything is pushed.
            /// </summary>
            internal MoveDetails SubmitDraws(Tactic a_tactic, Sequence.CellBlock a_cellBlock)
            {
                if (a_cellBlock.cellCount == 0)
                {
                    return null;
                }


                DrawOperation drawOperation = new DrawOperation(a_tactic, a_cellBlock);
                processData.currentStep.PushOperation(drawOperation);

                // -1 means not yet computed. The value is computed once, at the first drawable
                // cell, and shared by every later cell of this call.
                int memoryHierarchy = -1;

                bool isPipReached = false;
                bool hasDrawn = false;
                for (int cellIndex = 0; cellIndex < drawOperation.cellBlock.cellCount && isPipReached == false; ++cellIndex)
                {
                    CellModelWrapper cell = drawOperation.cellBlock.parentSequence.cells[drawOperation.cellBlock.startIndex + cellIndex];

                    if (cell.IsCellFree(drawOperation.color, CellModel.FreeFlags.TestSpecials) == true)
                    {
                        isPipReached = true;
                    }
                    else if (cell.colorIndex == drawOperation.color && cell.isDrawn == false && cell.IsCellFree(drawOperation.color, CellModel.FreeFlags.None) == true)
                    {
                        // The cell is available for drawing.
                        if (memoryHierarchy < 0 || memoryHierarchy <= m_maxMemoryHierarchy)
                        {
                            hasDrawn = true;

                            // We pause the draw operation submission.
                            m_operationsStack.RemoveAt(m_operationsStack.Count - 1);

                            // The draw operation is off the stack here, so it is not counted, and
                            // the snapshot taken below holds the mental draw operation, which
                            // refers back to it, instead.
                            if (memoryHierarchy < 0)
                            {
                                // One deeper than the deepest record the stack relies on. Example:
                                // a mental draw at 1 and a cross at 2 on the stack give 3.
                                memoryHierarchy = ComputeMemoryHierarchy() + 1;
                            }

                            if (memoryHierarchy <= m_maxMemoryHierarchy)
                            {
                                // A cell's record is replaced only by a strictly lower hierarchy.
                                // An equal one keeps the earlier record.
                                if (m_mentalDraws[cell.id].operations == null || memoryHierarchy < m_mentalDraws[cell.id].memoryHierarchy)
                                {
                                    MentalDrawOperation mentalDrawOperation = new MentalDrawOperation(drawOperation, cellIndex, memoryHierarchy);

                                    PushOperation(mentalDrawOperation);
                                    // MentalDrawInfo.Set reads the hierarchy from the last array
                                    // entry, which is the mental draw just pushed. Every cell of
                                    // this call shares one indexer value.
                                    m_mentalDraws[cell.id].Set(memoryHierarchy, m_mentalDrawIndexer, drawOperation.cellBlock.parentSequence.key, m_operationsStack.ToArray());

                                    // Listeners fire at once only if the sequence's mental draws
                                    // are enabled. Otherwise they wait for EnableMentalDraws.
                                    if (m_sequenceDataDictionary[drawOperation.cellBlock.parentSequence.key].areMentalDrawsEnabled == true)
                                    {
                                        m_mentalDraws[cell.id].ProcessDrawRequests();
                                    }

                                    PopOperation(mentalDrawOperation);
                                }
                            }

                            // We restore the draw operation.
                            m_operationsStack.Add(drawOperation);
                        }
                    }
                }

                if (hasDrawn == true)
                {
                    // The indexer advances once per call that met a drawable cell.
                    // EnableMentalDraws uses it to replay records in submission order.
                    ++m_mentalDrawIndexer;
                }

                // The draw operation is back on top here, so the move carries it plus whatever the
                // caller pushed beneath it.
                MoveDetails moveDetails = (isPipReached == true) ? new MoveDetails(processData, drawOperation.cellBlock.parentSequence.key, m_operationsStack.ToArray()) : null;

                processData.currentStep.PopOperation(drawOperation);

                return moveDetails;
            }

            /// <summary>
            /// Records a cross for every undrawn cell of the block, under the block's sequence
            /// color. The hierarchy is computed once, before any cross operation is pushed. If it
            /// exceeds the cap, nothing is recorded.
            /// </summary>
            internal void SubmitCrosses(Tactic a_tactic, Sequence.CellBlock a_cellBlock)
            {
                if (a_cellBlock.cellCount == 0)
                {
                    return;
                }

                int memoryHierarchy = ComputeMemoryHierarchy() + 1;

                if (memoryHierarchy > m_maxMemoryHierarchy)
                {
                    return;
                }

                bool hasCrossed = false;

                for (int cellIndex = 0; cellIndex < a_cellBlock.cellCount; ++cellIndex)
                {
                    CellModelWrapper cell = a_cellBlock[cellIndex];
                    if (cell.isDrawn == false)
                    {
                        // As with mental draws, an existing record is replaced only by a strictly
                        // lower hierarchy.
                        if (m_crosses[a_cellBlock.parentSequence.color][cell.id].operations == null || memoryHierarchy < m_crosses[a_cellBlock.parentSequence.color][cell.id].memoryHierarchy)
                        {
                            hasCrossed = true;
                            CrossOperation crossOperation = new CrossOperation(a_tactic, cellIndex, a_cellBlock, memoryHierarchy);
                            processData.currentStep.PushOperation(crossOperation);

                            // The snapshot ends with the cross operation just pushed, which
                            // CrossCellInfo.Set requires. Set also triggers the cell's cross
                            // listeners immediately.
                            m_crosses[crossOperation.cellBlock.parentSequence.color][cell.id].Set(m_crossIndexer, m_operationsStack.ToArray());

                            processData.currentStep.PopOperation(crossOperation);
                        }
                    }
                }

                if (hasCrossed == true)
                {
                    ++m_crossIndexer;
                }
            }

            /// <summary>
            /// Check if a cell is valid for cross.
            /// </summary>
            /// <returns>A valid cross containing the operations and the hierarchy, null otherwise.</returns>
            internal CrossCellInfo HasCross(byte colorIndex, int cellId)
            {
                CellModelWrapper cell = processData.gridModel.GetCell(cellId);
                if (cell.isDrawn == true)
                {
                    return null;
                }

                // A cross counts only while every mental draw it depends on belongs to a sequence
                // with mental draws enabled. After DisableMentalDraws, crosses that rest on any
                // mental draw return null.
                return ((m_crosses[colorIndex][cellId].operations != null && CheckAllOperationsValid(m_crosses[colorIndex][cellId].operations) == true)
                    ? m_crosses[colorIndex][cellId]
                    : null);
            }

            /// <summary>
            /// Listeners live on the per-color cell record, so they see each later Set on that
            /// record.
            /// </summary>
            internal void RegisterCrossListener(byte color, int cellId, MemoryEngine.Cross crossRequest)
            {
                m_crosses[color][cellId].RegisterCrossRequest(crossRequest);
            }

            internal void UnregisterCrossListener(byte color, int cellId, MemoryEngine.Cross crossRequest)
            {
                m_crosses[color][cellId].UnregisterCrossRequest(crossRequest);
            }

            /// <summary>
            /// Check if a cell is valid for mental draw.
            /// </summary>
            /// <returns>A valid mental draw containing operations and hierarchy, null otherwise.</returns>
            internal MentalDrawInfo IsMentallyDrawn(int cellId)
            {
                CellModelWrapper cell = processData.gridModel.GetCell(cellId);
                if (cell.isDrawn == true)
                {
                    return null;
                }

                // A record's own operations end with its mental draw. So this returns null
                // whenever the owning sequence is disabled, not only when an earlier draw it
                // depends on is.
                return ((m_mentalDraws[cellId].operations != null && CheckAllOperationsValid(m_mentalDraws[cellId].operations) == true)
                    ? m_mentalDraws[cellId]
                    : null);
            }

            internal void RegisterMentalDrawListener(int cellId, MemoryEngine.Draw drawRequest)
            {
                m_mentalDraws[cellId].RegisterDrawRequest(drawRequest);
            }

            internal void UnregisterMentalDrawListener(int cellId, MemoryEngine.Draw drawRequest)
            {
                m_mentalDraws[cellId].UnregisterDrawRequest(drawRequest);
            }

            /// <summary>
            /// Make the draws available for the sequence.
            /// Enable the cell mental status.
            /// </summary>
            /// <param name="sequenceKey">The sequence of the cells to update.</param>
            internal void EnableMentalDraws(Sequence.Key sequenceKey)
            {
                m_sequenceDataDictionary[sequenceKey].areMentalDrawsEnabled = true;

                lwMultiSet<MentalDrawInfo> iteratingList = new lwMultiSet<MentalDrawInfo>(m_mentalDraws.Length, m_mentalDraws, m_mentalDrawIndexComparer);

                lwMultiSet<MentalDrawInfo>.Enumerator iterator = iteratingList.GetEnumerator();
                while (iterator.MoveNext() == true)
                {
                    if (iterator.Current.mentalDrawIndex >= 0 && iterator.Current.sequenceKey == sequenceKey)
                    {
                        iterator.Current.ProcessDrawRequests();
                    }
                }
            }

            /// <summary>
            /// Clear all the mental draw from all sequences.
            /// </summary>
            internal void DisableMentalDraws()
            {
                // Only the flags are cleared, not the records. The records then fail validity
                // checks until their sequences are enabled again.
                Dictionary<Sequence.Key, SequenceData>.Enumerator sequenceDataIterator = m_sequenceDataDictionary.GetEnumerator();
                while (sequenceDataIterator.MoveNext() == true)
                {
                    sequenceDataIterator.Current.Value.areMentalDrawsEnabled = false;
                }
            }

            /// <summary>
            /// Only mental draw operations are checked. Each is looked up through the sequence key
            /// currently stored for its cell, which may belong to a newer, lower-hierarchy record.
            /// An empty array is valid.
            /// </summary>
            private bool CheckAllOperationsValid(Operation[] a_operations)
            {
                bool isCrossOperationsValid = true;

                for (int operationIndex = 0; operationIndex < a_operations.Length && isCrossOperationsValid == true; ++operationIndex)
                {
                    if (a_operations[operationIndex] is MentalDrawOperation)
                    {
                        MentalDrawOperation mentalDrawOperation = a_operations[operationIndex] as MentalDrawOperation;
                        CellModelWrapper cell = mentalDrawOperation.drawOperation.cellBlock[mentalDrawOperation.cellIndex];

                        if (m_sequenceDataDictionary[m_mentalDraws[cell.id].sequenceKey].areMentalDrawsEnabled == false)
                        {
                            isCrossOperationsValid = false;
                        }
                    }
                }

                return isCrossOperationsValid;
            }

            private int ComputeMemoryHierarchy()
            {
                int maxHierarchy = 0;

                // Every entry is read, since the operation whose depth is being computed is not on
                // the stack. The scan stops early once the cap is reached, since no greater value
                // is needed.
                for (int operationIndex = 0; maxHierarchy < m_maxMemoryHierarchy && operationIndex < m_operationsStack.Count; ++operationIndex)
                {
                    if (m_operationsStack[operationIndex] is MentalDrawOperation)
                    {
                        MentalDrawOperation mentalDrawOperation = m_operationsStack[operationIndex] as MentalDrawOperation;
                        CellModelWrapper cell = mentalDrawOperation.drawOperation.cellBlock[mentalDrawOperation.cellIndex];

                        // Reads the cell's current record, not the value stored in the operation.
                        // A later, lower record therefore lowers the result.
                        MentalDrawInfo mentalDraw = IsMentallyDrawn(cell.id);

                        maxHierarchy = Mathf.Max(maxHierarchy, mentalDraw.memoryHierarchy);
                    }
                    else if (m_operationsStack[operationIndex] is CrossOperation)
                    {
                        CrossOperation crossOperation = m_operationsStack[operationIndex] as CrossOperation;
                        CellModelWrapper cell = crossOperation.cellBlock[crossOperation.cellIndex];

                        CrossCellInfo crossCellInfo = HasCross(crossOperation.color, cell.id);

                        maxHierarchy = Mathf.Max(maxHierarchy, crossCellInfo.memoryHierarchy);
                    }
                }

                return maxHierarchy;
            }

            /// <summary>
            /// The owning run, used for the grid, the comparer, the options and the base sequence
            /// arrays.
            /// </summary>
            internal readonly ProcessData processData;

            internal readonly SequenceProcessChecker sequenceChecker;

            internal readonly Solver.MemoryEngine.Engine memoryEngine;

            private HeatMap m_heatMap;

            // Used to track the operations in order to retrieve them.
            private List<Operation> m_operationsStack;

            // Used to centralize the informations about each sequence in a specific step.
            private Dictionary<Sequence.Key, SequenceData> m_sequenceDataDictionary;

            // The sequences ordered by priority.
            private lwMultiSet<Sequence>[] m_orderedSequencesPerColor;

            // The maximum memory hierarchy allowed.
            private int m_maxMemoryHierarchy;

            /// <summary>
            /// The current cross submission index. It is stored in each cross record set during
            /// that submission.
            /// </summary>
            private int m_crossIndexer;
            /// <summary>
            /// Indexed [color][cellId].
            /// </summary>
            private readonly CrossCellInfo[][] m_crosses;

            /// <summary>
            /// The current mental draw submission index. Records carry it so they can be replayed
            /// in order.
            /// </summary>
            private int m_mentalDrawIndexer;
            /// <summary>
            /// One record per cell, for the cell's own color only.
            /// </summary>
            private readonly MentalDrawInfo[] m_mentalDraws;
            private readonly MentalDrawInfoIndexComparer m_mentalDrawIndexComparer;

            /// <summary>
            /// Per-sequence state for one hierarchy pass. Begin empties both tactic lists and
            /// disables the sequence's mental draws.
            /// </summary>
            internal class SequenceData
            {
                internal SequenceData()
                {
                    // The list capacities are sized from the tactic counts in Constants.
                    processedDrawAndCrossTactics = new List<Tactic>(Constants.drawTacticCount + Constants.crossTacticCount);
                    processedSplitTactics = new List<Tactic>(Constants.splitTacticCount);
                }

                internal void Begin()
                {
                    processedDrawAndCrossTactics.Clear();
                    processedSplitTactics.Clear();

                    areMentalDrawsEnabled = false;
                }

                internal readonly List<Tactic> processedDrawAndCrossTactics;
                internal readonly List<Tactic> processedSplitTactics;

                internal bool areMentalDrawsEnabled;
            }

            /// <summary>
            /// The best cross found for one color on one cell, plus the listeners to notify
            /// whenever it is set. operations is null until a cross is recorded in the current
            /// pass.
            /// </summary>
            internal class CrossCellInfo
            {
                internal CrossCellInfo()
                {
                    m_crossRequests = new List<MemoryEngine.Cross>();
                    m_requestsToRemove = new HashSet<MemoryEngine.Cross>();
                    m_isProcessingRequests = false;
                }

                internal int memoryHierarchy { get { return m_memoryHierarchy; } }
                internal int crossIndex { get { return m_crossIndex; } }

                internal void Begin()
                {
                    m_memoryHierarchy = 0;
                    m_crossIndex = 0;
                    operations = null;
                }

                /// <summary>
                /// The last operation must be a CrossOperation, because the hierarchy is read from
                /// it. Listeners fire as soon as the record is stored.
                /// </summary>
                internal void Set(int a_crossIndexer, Operation[] a_operations)
                {
                    CrossOperation crossOperation = a_operations[a_operations.Length - 1] as CrossOperation;

                    this.m_memoryHierarchy = crossOperation.memoryHierarchy;
                    this.m_crossIndex = a_crossIndexer;

                    this.operations = a_operations;

                    ProcessCrossRequests();
                }

                internal void RegisterCrossRequest(MemoryEngine.Cross cross)
                {
                    m_crossRequests.Add(cross);
                }

                /// <summary>
                /// While listeners are being triggered, removal is deferred so the index loop over
                /// the list is not disturbed.
                /// </summary>
                internal void UnregisterCrossRequest(MemoryEngine.Cross cross)
                {
                    if (m_isProcessingRequests == true)
                    {
                        m_requestsToRemove.Add(cross);
                    }
                    else
                    {
                        bool removed = m_crossRequests.Remove(cross);
                    }
                }

                private void ProcessCrossRequests()
                {
                    m_isProcessingRequests = true;

                    // Count is re-read each iteration, so a request registered by a Trigger call
                    // is also triggered in the same pass.
                    for (int requestIndex = 0; requestIndex < m_crossRequests.Count; ++requestIndex)
                    {
                        if (m_requestsToRemove.Contains(m_crossRequests[requestIndex]) == false)
                        {
                            m_crossRequests[requestIndex].Trigger();
                        }
                    }

                    m_isProcessingRequests = false;

                    // The flag is already cleared, so each deferred request now takes the direct
                    // removal path.
                    HashSet<MemoryEngine.Cross>.Enumerator requestIterator = m_requestsToRemove.GetEnumerator();
                    while (requestIterator.MoveNext() == true)
                    {
                        UnregisterCrossRequest(requestIterator.Current);
                    }
                    m_requestsToRemove.Clear();
                }

                internal Operation[] operations;
                internal List<MemoryEngine.Cross> memoryCrosses = new List<MemoryEngine.Cross>();

                private int m_memoryHierarchy;
                private int m_crossIndex;

                private readonly List<MemoryEngine.Cross> m_crossRequests;
                private bool m_isProcessingRequests;
                private readonly HashSet<MemoryEngine.Cross> m_requestsToRemove;
            }

            /// <summary>
            /// Mental draw informations.
            /// </summary>
            internal class MentalDrawInfo
            {
                internal MentalDrawInfo()
                {
                    m_drawRequests = new List<MemoryEngine.Draw>();
                    m_requestsToRemove = new HashSet<MemoryEngine.Draw>();
                    m_isProcessingRequests = false;
                }

                /// <summary>
                /// The memory hierarchy needed for the mental draw.
                /// </summary>
                internal int memoryHierarchy { get { return m_memoryHierarchy; } }

                /// <summary>
                /// The generated index for a key.
                /// </summary>
                internal int mentalDrawIndex { get { return m_mentalDrawIndex; } }

                /// <summary>
                /// Clean the informations.
                /// </summary>
                internal void Begin()
                {
                    m_memoryHierarchy = 0;
                    // -1 marks a record not set in the current pass.
                    m_mentalDrawIndex = -1;
                    operations = null;
                }

                /// <summary>
                /// Set the informations about the mental draw.
                /// </summary>
                /// <param name="a_memoryHierarchy">The required hierarchy.</param>
                /// <param name="a_mentalDrawIndexer">The indexer index.</param>
                /// <param name="a_sequenceKey">The key of the sequence.</param>
                /// <param name="a_operations">The list of operations for this mental draw.</param>
                internal void Set(int a_memoryHierarchy, int a_mentalDrawIndexer, Sequence.Key a_sequenceKey, Operation[] a_operations)
                {
                    // The last operation must be a MentalDrawOperation. The hierarchy is read from
                    // it rather than from a_memoryHierarchy.
                    MentalDrawOperation mentalDrawOperation = a_operations[a_operations.Length - 1] as MentalDrawOperation;

                    this.m_memoryHierarchy = mentalDrawOperation.memoryHierarchy;
                    this.m_mentalDrawIndex = a_mentalDrawIndexer;
                    this.sequenceKey = a_sequenceKey;

                    this.operations = a_operations;
                }

                /// <summary>
                /// Register a draw request.
                /// </summary>
                internal void RegisterDrawRequest(MemoryEngine.Draw draw)
                {
                    m_drawRequests.Add(draw);
                }

                /// <summary>
                /// Unregister a draw request.
                /// </summary>
                internal void UnregisterDrawRequest(MemoryEngine.Draw draw)
                {
                    // Deferred while triggering, for the same reason as in CrossCellInfo.
                    if (m_isProcessingRequests == true)
                    {
                        m_requestsToRemove.Add(draw);
                    }
                    else
                    {
                        bool removed = m_drawRequests.Remove(draw);
                    }
                }

                /// <summary>
                /// Process the draw requests.
                /// </summary>
                internal void ProcessDrawRequests()
                {
                    m_isProcessingRequests = true;

                    // Count is re-read, so requests added during a Trigger also fire in this pass.
                    for (int requestIndex = 0; requestIndex < m_drawRequests.Count; ++requestIndex)
                    {
                        if (m_requestsToRemove.Contains(m_drawRequests[requestIndex]) == false)
                        {
                            m_drawRequests[requestIndex].Trigger();
                        }
                    }

                    m_isProcessingRequests = false;

                    HashSet<MemoryEngine.Draw>.Enumerator requestIterator = m_requestsToRemove.GetEnumerator();
                    while (requestIterator.MoveNext() == true)
                    {
                        UnregisterDrawRequest(requestIterator.Current);
                    }
                    m_requestsToRemove.Clear();
                }

                internal Operation[] operations;
                internal Sequence.Key sequenceKey;

                private int m_memoryHierarchy;
                private int m_mentalDrawIndex;

                private readonly List<MemoryEngine.Draw> m_drawRequests;
                private bool m_isProcessingRequests;
                private readonly HashSet<MemoryEngine.Draw> m_requestsToRemove;
            }

            /// <summary>
            /// Comparer class used for the mental draws to be treated sequentially.
            /// </summary>
            private class MentalDrawInfoIndexComparer : IComparer<MentalDrawInfo>
            {
                public int Compare(MentalDrawInfo lhs, MentalDrawInfo rhs)
                {
                    return Comparer<int>.Default.Compare(lhs.mentalDrawIndex, rhs.mentalDrawIndex);
                }
            }
        }
    }
}

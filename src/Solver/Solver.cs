/*
 * Public front end of the solver. Each request builds a ProcessData from the grid and options,
 * gets an enumerator from SolverImplementation, and registers that enumerator in a shared table
 * guarded by a mutex. Once the inner work has been yielded, the request is unregistered and Clean
 * is called on its data. Blocking overloads drive the same routines on the caller's thread and
 * return whatever the callback delivered. Results come back as MoveResult, ReliefResult or Result,
 * whose Analyst derives cached statistics from the recorded moves, including the figure from
 * Difficulty and the summary from DifficultyCurve.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Solver;

using UnityEngine;


namespace Solver
{
    /// <summary>
    /// All state here is static, so every request from any caller shares the same config cache and
    /// the same request table.
    /// </summary>
    public static class API
    {
        /// <summary>
        /// Null until config is first read, then kept for the rest of the process.
        /// </summary>
        private static SolverConfigAsset ms_config = null;
        /// <summary>
        /// Separate from m_requestMutex, so the config load and the request table are locked
        /// independently of each other.
        /// </summary>
        private static Mutex m_configMutex = new Mutex(); 
        private static Mutex m_requestMutex = new Mutex();
        /// <summary>
        /// Maps each inner solver enumerator to the ProcessData it runs on. An entry is added
        /// before the inner enumerator is yielded and removed after it, or earlier by
        /// CancelRequest. Keys are compared as references, so IsRequest and CancelRequest need the
        /// exact instance SolverImplementation returned, not the wrapper the caller gets.
        /// </summary>
        private static Dictionary<IEnumerator, ProcessData> ms_currentRequests = new Dictionary<IEnumerator, ProcessData>();

        /// <summary>
        /// Loads the asset lazily on the first read; every overload that omits a tactic set or
        /// hierarchy limit reads config.maxMemoryHierarchy through here.
        /// </summary>
        public static SolverConfigAsset config
        {
            get
            {
                // The lock is taken before the null check, so two threads reading at the same time
                // load the asset only once.
                m_configMutex.WaitOne();
                {
                    if (ms_config == null)
                    {
                        // Takes element 0 of the array asset stored under "Solver"; if that lookup
                        // gives null, the field stays null and the next read tries again.
                        ms_config = lwAssetHolder.GetArrayAssetElement<SolverConfigAsset>("Solver", 0);
                    }
                }
                m_configMutex.ReleaseMutex();
                return ms_config;
            }
        }

        public static Result TrySolve(GridModel gridModel, TacticPoolList poolType, bool shouldAlwaysYield)
        {
            // Blocking full solve using every tactic and the configured memory-hierarchy limit.
            return TrySolve(gridModel, poolType, shouldAlwaysYield, Constants.allTactics, config.maxMemoryHierarchy);
        }

        public static Result TrySolve(GridModel gridModel, TacticPoolList poolType, bool shouldAlwaysYield, lwEnumFlag<Tactic> allowedTactics, int maxMemoryHierarchy)
        {
            Result result = null;
            // The lambda captures the local result, so whatever the routine passes to the callback
            // becomes the return value; if the callback never fires, null is returned.
            IEnumerator routine = TrySolveRoutine(gridModel, poolType, shouldAlwaysYield, allowedTactics, maxMemoryHierarchy, (a_result) => { result = a_result; });

            // Steps the routine on the calling thread until ContinueRoutine reports false, so this
            // call blocks for the whole solve.
            while (lwCoroutineTools.ContinueRoutine(routine))
            {
            }

            return result;
        }

        public static IEnumerator TrySolveRoutine(GridModel gridModel, TacticPoolList poolType, bool shouldAlwaysYield, Action<Result> resultCallback)
        {
            // Because this method is not an iterator, config is read when it is called, not when
            // the returned routine first runs.
            return TrySolveRoutine(gridModel, poolType, shouldAlwaysYield, Constants.allTactics, config.maxMemoryHierarchy, resultCallback);
        }

        /// <summary>
        /// Being an iterator, none of this body runs until the returned enumerator is first
        /// advanced, so registration happens only then.
        /// </summary>
        public static IEnumerator TrySolveRoutine(GridModel gridModel, TacticPoolList poolType, bool shouldAlwaysYield, lwEnumFlag<Tactic> allowedTactics, int maxMemoryHierarchy, Action<Result> resultCallback)
        {
            // The second argument is false for a full solve; the step and resolution entry points
            // pass true, and the relief entry point passes depth == 1.
            ProcessData processData = new ProcessData(gridModel, false, shouldAlwaysYield, allowedTactics, maxMemoryHierarchy);
            IEnumerator routineEnumerator = SolverImplementation.TrySolveRoutine(processData, poolType, resultCallback);

            m_requestMutex.WaitOne();
            {
                // Registered before yielding, so IsRequest and CancelRequest can find the work
                // while the inner enumerator is being run.
                ms_currentRequests.Add(routineEnumerator, processData);
            }
            m_requestMutex.ReleaseMutex();

            // Yields the inner enumerator as one item; it is the runner driving this wrapper that
            // advances it, and the lines below run only when the wrapper is resumed.
            yield return routineEnumerator;

            m_requestMutex.WaitOne();
            {
                // Remove returns false when CancelRequest has already taken the entry; the flag is
                // not read.
                bool hasBeenRemoved = ms_currentRequests.Remove(routineEnumerator);
            }
            m_requestMutex.ReleaseMutex();

            // Releases the working data once the wrapper is resumed after the inner enumerator.
            processData.Clean();
            processData = null;
        }

        public static MoveResult TrySolveNextStep(GridModel gridModel, TacticPoolList poolType, byte currentColor, bool shouldAlwaysYield, params Option[] options)
        {
            // Blocking single-step search from currentColor with every tactic; the options go on
            // to ProcessData unchanged.
            return TrySolveNextStep(gridModel, poolType, currentColor, shouldAlwaysYield, Constants.allTactics, options);
        }

        public static MoveResult TrySolveNextStep(GridModel gridModel, TacticPoolList poolType, byte currentColor, bool shouldAlwaysYield, lwEnumFlag<Tactic> allowedTactics, params Option[] options)
        {
            MoveResult result = null;
            // Same capture pattern as TrySolve: the callback writes the local result, which stays
            // null if the callback is never called.
            IEnumerator routine = TrySolveNextStepRoutine(gridModel, poolType, currentColor, shouldAlwaysYield, allowedTactics, (a_result) => { result = a_result; }, options);

            while (lwCoroutineTools.ContinueRoutine(routine))
            {
            }

            return result;
        }

        public static IEnumerator TrySolveNextStepRoutine(GridModel gridModel, TacticPoolList poolType, byte currentColor, bool shouldAlwaysYield, Action<MoveResult> resultCallback, params Option[] options)
        {
            // Fills in the full tactic set, then defers to the overload that adds the configured
            // hierarchy limit.
            return TrySolveNextStepRoutine(gridModel, poolType, currentColor, shouldAlwaysYield, Constants.allTactics, resultCallback, options);
        }

        public static IEnumerator TrySolveNextStepRoutine(GridModel gridModel, TacticPoolList poolType, byte currentColor, bool shouldAlwaysYield, lwEnumFlag<Tactic> allowedTactics, Action<MoveResult> resultCallback, params Option[] options)
        {
            // The configured memory-hierarchy limit is read here, when the routine is created.
            return TrySolveNextStepRoutine(gridModel, poolType, currentColor, shouldAlwaysYield, allowedTactics, config.maxMemoryHierarchy, resultCallback, options);
        }

        /// <summary>
        /// Same register, yield, unregister and clean sequence as the full solve, but ProcessData
        /// is built in step mode and receives the options.
        /// </summary>
        public static IEnumerator TrySolveNextStepRoutine(GridModel gridModel, TacticPoolList poolType, byte currentColor, bool shouldAlwaysYield, lwEnumFlag<Tactic> allowedTactics, int maxMemoryHierarchy, Action<MoveResult> resultCallback, params Option[] options)
        {
            ProcessData processData = new ProcessData(gridModel, true, shouldAlwaysYield, allowedTactics, maxMemoryHierarchy, options);
            IEnumerator routineEnumerator = SolverImplementation.TrySolveNextStepRoutine(processData, poolType, currentColor, resultCallback);

            m_requestMutex.WaitOne();
            {
                ms_currentRequests.Add(routineEnumerator, processData);
            }
            m_requestMutex.ReleaseMutex();

            yield return routineEnumerator;

            m_requestMutex.WaitOne();
            {
                bool hasBeenRemoved = ms_currentRequests.Remove(routineEnumerator);
            }
            m_requestMutex.ReleaseMutex();

            processData.Clean();
            processData = null;
        }

        /// <summary>
        /// Blocking form of FindStepResolutionRoutine; the drawn cell ids go straight to
        /// SolverImplementation.
        /// </summary>
        public static MoveResult FindStepResolution(GridModel gridModel, int[] cellsDrawnIds, byte currentColor, bool shouldAlwaysYield)
        {
            MoveResult result = null;
            IEnumerator routine = FindStepResolutionRoutine(gridModel, cellsDrawnIds, currentColor, shouldAlwaysYield, (a_result) => { result = a_result; });

            while (lwCoroutineTools.ContinueRoutine(routine))
            {
            }

            return result;
        }

        /// <summary>
        /// Unlike the other entry points this has no tactic or hierarchy overloads: it always uses
        /// every tactic, the configured limit and TacticPoolList.Normal.
        /// </summary>
        public static IEnumerator FindStepResolutionRoutine(GridModel gridModel, int[] cellsDrawnIds, byte currentColor, bool shouldAlwaysYield, Action<MoveResult> resultCallback)
        {
            ProcessData processData = new ProcessData(gridModel, true, shouldAlwaysYield, Constants.allTactics, config.maxMemoryHierarchy);
            // The pool is fixed to Normal here, whereas TrySolve and TrySolveNextStep take it from
            // the caller.
            IEnumerator routineEnumerator = SolverImplementation.FindStepResolutionRoutine(processData, TacticPoolList.Normal, currentColor, cellsDrawnIds, resultCallback);

            m_requestMutex.WaitOne();
            {
                ms_currentRequests.Add(routineEnumerator, processData);
            }
            m_requestMutex.ReleaseMutex();

            yield return routineEnumerator;

            m_requestMutex.WaitOne();
            {
                bool hasBeenRemoved = ms_currentRequests.Remove(routineEnumerator);
            }
            m_requestMutex.ReleaseMutex();

            processData.Clean();
            processData = null;
        }

        public static ReliefResult ComputeReliefMap(GridModel gridModel, byte currentColor, int depth, bool shouldAlwaysYield)
        {
            // Blocking relief map using every tactic and the configured limit.
            return ComputeReliefMap(gridModel, currentColor, depth, shouldAlwaysYield, Constants.allTactics, config.maxMemoryHierarchy);
        }

        public static ReliefResult ComputeReliefMap(GridModel gridModel, byte currentColor, int depth, bool shouldAlwaysYield, lwEnumFlag<Tactic> allowedTactics, int maxMemoryHierarchy)
        {
            ReliefResult result = null;
            // The relief result reaches the caller only through this captured local.
            IEnumerator routine = ComputeReliefMapRoutine(gridModel, currentColor, depth, shouldAlwaysYield, allowedTactics, maxMemoryHierarchy, (a_result) => { result = a_result; });

            while (lwCoroutineTools.ContinueRoutine(routine))
            {
            }

            return result;
        }

        public static IEnumerator ComputeReliefMapRoutine(GridModel gridModel, byte currentColor, int depth, bool shouldAlwaysYield, Action<ReliefResult> resultCallback)
        {
            // Reads config at call time and defers to the full overload.
            return ComputeReliefMapRoutine(gridModel, currentColor, depth, shouldAlwaysYield, Constants.allTactics, config.maxMemoryHierarchy, resultCallback);
        }

        public static IEnumerator ComputeReliefMapRoutine(GridModel gridModel, byte currentColor, int depth, bool shouldAlwaysYield, lwEnumFlag<Tactic> allowedTactics, Action<ReliefResult> resultCallback)
        {
            // Only the hierarchy limit is filled in; the caller's tactic set is kept.
            return ComputeReliefMapRoutine(gridModel, currentColor, depth, shouldAlwaysYield, allowedTactics, config.maxMemoryHierarchy, resultCallback);
        }

        public static IEnumerator ComputeReliefMapRoutine(GridModel gridModel, byte currentColor, int depth, bool shouldAlwaysYield, lwEnumFlag<Tactic> allowedTactics, int maxMemoryHierarchy, Action<ReliefResult> resultCallback)
        {
            // Step mode is chosen only when depth is exactly 1; for example, depth 3 builds
            // ProcessData with false.
            ProcessData processData = new ProcessData(gridModel, depth == 1, shouldAlwaysYield, allowedTactics, maxMemoryHierarchy);
            IEnumerator routineEnumerator = SolverImplementation.ComputeReliefMapRoutine(processData, TacticPoolList.Normal, currentColor, depth, resultCallback);

            m_requestMutex.WaitOne();
            {
                ms_currentRequests.Add(routineEnumerator, processData);
            }
            m_requestMutex.ReleaseMutex();

            yield return routineEnumerator;

            m_requestMutex.WaitOne();
            {
                bool hasBeenRemoved = ms_currentRequests.Remove(routineEnumerator);
            }
            m_requestMutex.ReleaseMutex();

            processData.Clean();
            processData = null;
        }

        /// <summary>
        /// Calls Clean on the data for this inner enumerator and drops its entry; an unknown or
        /// already removed enumerator is ignored. Nothing here advances or disposes the enumerator
        /// itself.
        /// </summary>
        public static void CancelRequest(IEnumerator routineEnumerator)
        {
            m_requestMutex.WaitOne();
            {
                ProcessData pd;
                if (ms_currentRequests.TryGetValue(routineEnumerator, out pd))
                {
                    pd.Clean();
                    ms_currentRequests.Remove(routineEnumerator);
                }
            }
            m_requestMutex.ReleaseMutex();
        }

        /// <summary>
        /// True only between registration and removal: false before the wrapper first runs, and
        /// false after it finishes or is cancelled.
        /// </summary>
        public static bool IsRequest(IEnumerator routineEnumerator)
        {
            m_requestMutex.WaitOne();
            bool res = ms_currentRequests.ContainsKey(routineEnumerator);
            m_requestMutex.ReleaseMutex();
            return res;
        }

    }



    /// <summary>
    /// Tactic groups built once by the static constructor before first use; the groups overlap, for
    /// example FillAll is in both drawTactics and startTactics.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Counts the declared Tactic values, whether or not a value belongs to any group below.
        /// </summary>
        public static readonly int tacticCount = Enum.GetValues(typeof(Tactic)).Length;

        public static readonly int splitTacticCount;
        public static readonly lwEnumFlag<Tactic> splitTactics;

        public static readonly int crossTacticCount;
        public static readonly lwEnumFlag<Tactic> crossTactics;

        public static readonly int drawTacticCount;
        public static readonly lwEnumFlag<Tactic> drawTactics;

        public static readonly lwEnumFlag<Tactic> startTactics;

        static Constants()
        {
            splitTactics = new lwEnumFlag<Tactic>(new Tactic[]
            {
                Tactic.SplitByDeadCell,
                Tactic.SplitByClueDone,
                Tactic.SplitByClueNotDone,
                Tactic.SplitByFillDeduction,
                Tactic.SplitByCross,
                Tactic.SplitByReduction,
            });
            // Counted from the built set rather than written by hand, so editing the list above
            // keeps the count in step.
            splitTacticCount = splitTactics.ToFlags().Length;


            crossTactics = new lwEnumFlag<Tactic>(new Tactic[]
            {
                Tactic.CrossAll,
                Tactic.CrossBlockNeighbors,
                Tactic.CrossOutOfRange,
                Tactic.CrossOutOfRangeOneClue,
                Tactic.CrossAllWhenCluesAreDone,
                Tactic.CrossBetween
            });
            crossTacticCount = crossTactics.ToFlags().Length;


            drawTactics = new lwEnumFlag<Tactic>(new Tactic[]
            {
                Tactic.FillAll,
                Tactic.DeltaZero2c,
                Tactic.DeltaZero34c,
                Tactic.DeltaOne1c,
                Tactic.DeltaOne2c,
                Tactic.DeltaOne3c,
                Tactic.DeltaTwoMore1c,
                Tactic.DeltaTwo2c,
                Tactic.FillInside,
                Tactic.ExtendStuck,
                Tactic.ExtendDist,
                Tactic.OtherColorsDead,
                Tactic.BrokenLineOnTwoSequences,
                Tactic.BrokenLineOnTwoColors,
                Tactic.AbsurdBlockExtension,
            });
            drawTacticCount = drawTactics.ToFlags().Length;


            // startTactics has no count field, unlike the other three groups.
            startTactics = new lwEnumFlag<Tactic>(new Tactic[]
            {
                Tactic.FillAll,
                Tactic.DeltaZero34c,
                Tactic.DeltaZero2c,
                Tactic.DeltaOne1c,
                Tactic.ExtendStuck,
                Tactic.ExtendDist,
                Tactic.CrossAll,
                Tactic.CrossBlockNeighbors,
            });
        }

        /// <summary>
        /// Each read builds a new object, so changing the returned set never alters what later
        /// readers get.
        /// </summary>
        public static lwEnumFlag<Tactic> noTactics
        {
            get
            {
                return new lwEnumFlag<Tactic>(false);
            }
        }
        /// <summary>
        /// Same as noTactics: a fresh set on every access, here with every tactic switched on.
        /// </summary>
        public static lwEnumFlag<Tactic> allTactics
        {
            get
            {
                return new lwEnumFlag<Tactic>(true);
            }
        }
    }

    /// <summary>
    /// Read-only view over a group of operations: one operation per explorer in the unreduced
    /// lists, or all of a move's operations in the reduced ones.
    /// </summary>
    public struct OperationExplorer
    {
        readonly Operation[] m_operations;

        internal OperationExplorer(params Operation[] a_operations)
        {
            // Stores the array reference as given rather than copying it.
            m_operations = a_operations;
        }

        public int Length
        {
            get { return m_operations.Length; }
        }

        public Tactic GetTactic(int a_operationIndex)
        {
            return m_operations[a_operationIndex].tactic;
        }

        public float GetPoints(int a_operationIndex)
        {
            return m_operations[a_operationIndex].points;
        }

        /// <summary>
        /// Requires equal lengths first, then compares operations pairwise by position with
        /// Operation.IsEquivalent. Example: [A,B] against [A,C] compares A with A, then B with C,
        /// and returns false; [A] against [A,B] fails on length before any pair is compared.
        /// </summary>
        public bool IsEquivalent(OperationExplorer a_operationExplorer)
        {
            bool result = m_operations.Length == a_operationExplorer.m_operations.Length;
            // The increment clause compares index i before advancing, and the condition tests
            // result first, so the first unequal pair ends the loop.
            for (int i = 0; (result && i < m_operations.Length); result &= m_operations[i].IsEquivalent(a_operationExplorer.m_operations[i]), i++) { }
            return result;
        }

    }

    /// <summary>
    /// One bomb cell's timing, filled by Analyst.GetDispersionData: moveCount is the 1-based move
    /// that drew the cell, or 255 if none did, and offset is the bomb countdown minus that.
    /// </summary>
    public struct DispersionData
    {
        public readonly int cellIndex;
        public readonly GameEnums.CellSpecialState bombType;
        public readonly int moveCount;
        public readonly int offset;

        public DispersionData(int a_cellIndex, GameEnums.CellSpecialState a_bombType, int a_moveCount, int a_offset)
        {
            cellIndex = a_cellIndex;
            bombType = a_bombType;
            moveCount = a_moveCount;
            offset = a_offset;
        }
    }

    /// <summary>
    /// Condenses per-move tactic pool levels into the highest pool reached and how complete the
    /// grid was just before that pool was first needed.
    /// </summary>
    public class DifficultyCurve
    {
        /// <summary>
        /// Per-move input: the highest tactic pool id among the move's operations, and the running
        /// fraction of grid cells drawn after the move.
        /// </summary>
        internal struct MoveData
        {
            internal readonly int maxPoolId;
            internal readonly float gridCompletionAfterMove;

            internal MoveData(int a_maxPoolId, float a_gridCompletionAfterMove)
            {
                maxPoolId = a_maxPoolId;
                gridCompletionAfterMove = a_gridCompletionAfterMove;
            }
        }

        public readonly int maxPoolId;
        /// <summary>
        /// Completion fraction recorded before the move that first reached maxPoolId.
        /// </summary>
        public readonly float gridCompletionPercentOnMaxPoolId;

        readonly MoveData[] m_moveData;

        /// <summary>
        /// Example: pool ids [0,2,1,3] with completions [0.1,0.3,0.5,0.7] record pool 2 with 0.1 at
        /// the second move, then pool 3 with 0.5 at the fourth, ending at 3 and 0.5.
        /// </summary>
        internal DifficultyCurve(MoveData[] a_moveData)
        {
            m_moveData = a_moveData;

            maxPoolId = 0;
            gridCompletionPercentOnMaxPoolId = 0.0f;
            float lastGridCompletion = 0.0f;
            for (int i = 0; i < m_moveData.Length; i++)
            {
                // Strict greater-than keeps the first move that reaches a level, so later moves at
                // the same level leave the completion alone; if no move goes above pool 0, both
                // fields stay 0.
                if (m_moveData[i].maxPoolId > maxPoolId)
                {
                    maxPoolId = m_moveData[i].maxPoolId;
                    // Uses the completion left by the previous move, so this is the state before
                    // the move itself; for the first move it is 0.
                    gridCompletionPercentOnMaxPoolId = lastGridCompletion;
                }
                lastGridCompletion = m_moveData[i].gridCompletionAfterMove;
            }
        }
    }

    /// <summary>
    /// Turns a Result's used operations into one difficulty number; the active method and whether
    /// to use reduced operations come from config.
    /// </summary>
    public static class Difficulty
    {
        public enum Method
        {
            SumTacticPointsDividedBySqrtCellCount
        }

        /// <summary>
        /// One bit per Method value; at 0 no bit is set, so CanBeNormalized returns false for every
        /// method.
        /// </summary>
        static readonly int ms_normalizableMethodFlag = 0;

        public static float ComputeActiveDifficulty(Result a_result)
        {
            return ComputeDifficulty(API.config.difficulty.method, API.config.difficulty.reduceOperations, a_result);
        }

        public static float ComputeDifficulty(Method a_method, bool a_reduceOperations, Result a_result)
        {
            // Reduced operations give one explorer per move and unreduced ones one per operation,
            // which changes what counts as a repeated neighbour in the sum.
            OperationExplorer[] operations = a_reduceOperations ? a_result.analyst.reducedUsedOperations : a_result.analyst.usedOperations;
            switch (a_method)
            {
                case Method.SumTacticPointsDividedBySqrtCellCount: return ComputeDifficultySumTacticPointsDividedBySqrtCellCount(operations, a_result.sourceGridModel);
                default: break;
            }
            // Any method value not handled above yields 0.
            return 0.0f;
        }

        public static bool CanBeNormalized(Method a_method)
        {
            // Shift binds tighter than &, so this tests bit (int)a_method of the mask; for the
            // first method, value 0, that is the mask bit 1.
            return (1 << (int)a_method & ms_normalizableMethodFlag) != 0;
        }

        /// <summary>
        /// Adds the points of every operation, skips any explorer equivalent to the one just before
        /// it, and scales by 4 over the square root of the cell count. Example: reduced explorers
        /// [A,B],[A,B],[C] with A=1, B=2, C=3 sum to 3+3=6; on a 36-cell grid that gives 4*6/6 = 4.
        /// </summary>
        static float ComputeDifficultySumTacticPointsDividedBySqrtCellCount(OperationExplorer[] operations, GridModel gridModel)
        {
            // An empty list returns 0 before the grid is touched.
            if (operations.Length == 0) return 0.0f;

            float sumTacticPoints = 0.0f;
            for (int i = 0; i < operations.Length; i++)
            {
                // Only adjacent repeats are skipped, so [A],[B],[A] counts A twice.
                bool doOperationAreEqual = (i > 0 && operations[i - 1].IsEquivalent(operations[i]));
                if (!doOperationAreEqual)
                {
                    for (int j = 0; j < operations[i].Length; ++j)
                    {
                        sumTacticPoints += operations[i].GetPoints(j);
                    }
                }
            }

            // The square root lets larger grids carry more points for the same figure: 100 cells
            // divide by 10, 400 cells by 20.
            return 4.0f * sumTacticPoints / Mathf.Sqrt(gridModel.GetCellCount());
        }
    }
    /// <summary>
    /// Public snapshot of one move, built from internal MoveDetails; a null MoveDetails marks
    /// failure.
    /// </summary>
    public class MoveResult
    {
        public enum Status
        {
            Success,
            Failure
        }

        public readonly Status status;
        public readonly int[] drawnCells;
        public readonly byte colorId;
        public readonly bool isSequenceInRow;

        readonly OperationTree m_operations;

        internal MoveResult(MoveDetails moveDetails)
        {
            // Without details, status is Failure, drawnCells and the operation tree are null,
            // colorId is byte.MaxValue (255) and isSequenceInRow is true, so callers should check
            // status before reading the rest.
            status = moveDetails == null ? Status.Failure : Status.Success;
            // Converts cell objects to their ids, so the public result holds only integers.
            drawnCells = (moveDetails == null ? null : Array.ConvertAll(moveDetails.drawnCells, item => item.id));
            colorId = (moveDetails == null ? byte.MaxValue : moveDetails.color);
            isSequenceInRow = (moveDetails == null ? true : moveDetails.isSequenceInRow);
            m_operations = (moveDetails == null ? null : moveDetails.operations);
        }

        /// <summary>
        /// Flattens the operation tree and keeps each operation's tactic in the order Flatten
        /// returns, repeats included.
        /// </summary>
        public Tactic[] GetUsedTactics()
        {
            Operation[] operations = m_operations.Flatten();
            return Array.ConvertAll(operations, item => item.tactic);
        }

        public string GetTacticLog()
        {
            // On failure there is no operation tree, so an empty string is returned instead of
            // reading it.
            if (status == Status.Success)
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                m_operations.GetLogInfo(ref builder);
                return builder.ToString();
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Calls to Log are compiled out unless DEBUG_SOLVER is defined; the color tags are Unity
        /// console rich text.
        /// </summary>
        [Conditional("DEBUG_SOLVER")]
        internal void Log()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.AppendFormat("Result : {0}", status == Status.Success ? "<color=green>Success</color>" : "<color=red>Failure</color>");
            if (status == Status.Success)
            {
                builder.Append(" [...]\n");
                m_operations.GetLogInfo(ref builder);
            }
            UnityEngine.Debug.Log(builder.ToString());
        }
    }

    /// <summary>
    /// Wraps per-cell relief data: for each cell index, a minimum move count and, where present,
    /// that cell's move details.
    /// </summary>
    public class ReliefResult
    {
        readonly ReliefDetails m_reliefDetails;

        internal ReliefResult(ReliefDetails a_reliefDetails)
        {
            m_reliefDetails = a_reliefDetails;
        }

        public int[] minimumMoves { get { return m_reliefDetails.minimumMoves; } }

        /// <summary>
        /// Collects (minimum moves, cell index) pairs into a multi-list keyed by move count, so
        /// cells with equal counts are all kept. A null predicate accepts every cell; otherwise it
        /// receives the move count first and the cell index second. Example: minimumMoves [2,0,1]
        /// with a null predicate adds keys 2, 0 and 1 for cells 0, 1 and 2.
        /// </summary>
        public lwSortedMultiList<int, int> SortCellsIf(Func<int, int, bool> predicate)
        {
            lwSortedMultiList<int, int> cellsSortedByFewestStepsToResolve = new lwSortedMultiList<int, int>();
            int[] movesArray = m_reliefDetails.minimumMoves;

            for (int i = 0; i < movesArray.Length; ++i)
            {
                if (predicate == null || predicate(movesArray[i], i))
                {
                    cellsSortedByFewestStepsToResolve.Add(movesArray[i], i);
                }
            }

            return cellsSortedByFewestStepsToResolve;
        }

        /// <summary>
        /// Delegates to the cell's MoveDetails, so cellId indexes the same per-cell arrays as
        /// minimumMoves.
        /// </summary>
        public float GetCellTacticPoints(int cellId)
        {
            return m_reliefDetails.moveDetails[cellId].CalculateTacticPoints();
        }

        [Conditional("DEBUG_SOLVER_RELIEF")]
        internal void Log()
        {
            // About 50 characters per cell is only a starting capacity for the builder.
            System.Text.StringBuilder builder = new System.Text.StringBuilder(m_reliefDetails.gridModel.cellCount * 50);
            for (int j = 0; j < m_reliefDetails.gridModel.gridHeight; ++j)
            {
                for (int i = 0; i < m_reliefDetails.gridModel.gridWidth; ++i)
                {
                    if (i > 0) builder.Append('|');

                    // Row-major index: on a grid 5 cells wide, column 2 of row 1 is cell 7.
                    int id = j * m_reliefDetails.gridModel.gridWidth + i;
                    // Prints the move count when the cell has details or needs 0 moves, and X
                    // otherwise.
                    string str = m_reliefDetails.moveDetails[id] != null || m_reliefDetails.minimumMoves[id] == 0 ? m_reliefDetails.minimumMoves[id].ToString() : "X";
                    // Left-pads to 6 characters so the columns line up; longer strings get no
                    // padding.
                    for (int k = 0; k < 6 - str.Length; ++k)
                    {
                        builder.Append(' ');
                    }
                    builder.Append(str);
                }
                builder.Append("\n");
            }
            builder.Append("\n");

            // After the grid, dumps the operation log of every cell that has details, in index
            // order.
            for (int i = 0; i < m_reliefDetails.moveDetails.Length; ++i)
            {
                if (m_reliefDetails.moveDetails[i] != null)
                {
                    builder.AppendFormat("\nCell {0} : \n", i);
                    m_reliefDetails.moveDetails[i].operations.GetLogInfo(ref builder);
                }
            }

            UnityEngine.Debug.LogFormat("Relief map : \n{0}", builder);
        }
    }

    /// <summary>
    /// Outcome of a full solve: its status, the grid it ran on and the ordered moves, with Analyst
    /// deriving statistics from those moves on demand.
    /// </summary>
    public class Result
    {
        /// <summary>
        /// Each statistic is computed on first access and cached, with -1 or null marking "not yet
        /// computed"; later reads return the same array instance, so changing it changes what every
        /// reader sees.
        /// </summary>
        public class Analyst
        {
            /// <summary>
            /// Stores the owning Result rather than a copy of its moves, so every computation reads
            /// m_result.m_moves.
            /// </summary>
            internal Analyst(Result a_result, TacticPoolList a_tacticPool, int a_colorChangesCounter, GridModel a_gridModel)
            {
                m_result = a_result;
                m_gridModel = a_gridModel;
                m_tacticPoolList = a_tacticPool;
                colorChangesCounter = a_colorChangesCounter;
                m_difficulty = -1;
                m_difficultyCurve = null;
                m_maxMemoryHierarchy = -1;
                m_tacticMask = null;
                m_tacticsUsed = null;
                m_tacticsUsedReduced = null;
                m_moveCountersPerCell = null;
                m_sumTacticPointsPerMove = null;
            }

            /// <summary>
            /// Taken from the builder at construction rather than derived from the moves.
            /// </summary>
            public readonly int colorChangesCounter;

            // internal

            readonly Result m_result;
            readonly GridModel m_gridModel;
            readonly TacticPoolList m_tacticPoolList;

            // attributes

            int m_difficulty;
            DifficultyCurve m_difficultyCurve;

            int m_maxMemoryHierarchy;
            int[] m_memoryHierarchyPerMove;
            lwEnumFlag<Tactic> m_tacticMask;
            OperationExplorer[] m_tacticsUsed;
            OperationExplorer[] m_tacticsUsedReduced;
            int[] m_moveCountersPerCell;
            float[] m_sumTacticPointsPerMove;

            DispersionData[] m_dispersionDataArray;

            public int difficulty
            {
                get
                {
                    if (m_difficulty == -1)
                    {
                        // Rounds the float difficulty up, so 3.2 becomes 4.
                        m_difficulty = UnityEngine.Mathf.CeilToInt(Difficulty.ComputeActiveDifficulty(m_result));
                    }
                    return m_difficulty;
                }
            }

            public DifficultyCurve difficultyCurve
            {
                get
                {
                    if (m_difficultyCurve == null)
                    {
                        m_difficultyCurve = GetDifficultyCurve();
                    }
                    return m_difficultyCurve;
                }
            }

            public int maxMemoryHierarchy
            {
                get
                {
                    if (m_maxMemoryHierarchy == -1)
                    {
                        m_maxMemoryHierarchy = GetMaxMemoryHierarchy();
                    }
                    return m_maxMemoryHierarchy;
                }
            }

            public int[] memoryHierarchyPerMove
            {
                get
                {
                    if (m_memoryHierarchyPerMove == null)
                    {
                        m_memoryHierarchyPerMove = GetMemoryHierarchyPerMove();
                    }
                    return m_memoryHierarchyPerMove;
                }
            }

            public lwEnumFlag<Tactic> tacticMask
            {
                get
                {
                    if (m_tacticMask == null)
                    {
                        // Union of the tactics used by any move; a tactic no move used stays
                        // false.
                        m_tacticMask = new lwEnumFlag<Tactic>(false);
                        for (int i = 0; i < m_result.m_moves.Length; ++i)
                        {
                            Operation[] operations = m_result.m_moves[i].operations.Flatten();
                            for (int j = 0; j < operations.Length; ++j)
                            {
                                m_tacticMask[operations[j].tactic] = true;
                            }
                        }
                    }
                    return m_tacticMask;
                }
            }

            public OperationExplorer[] usedOperations
            {
                get
                {
                    if (m_tacticsUsed == null)
                    {
                        // One explorer per single operation across all moves, in move order.
                        m_tacticsUsed = GetUsedOperations(false);
                    }
                    return m_tacticsUsed;
                }
            }

            public OperationExplorer[] reducedUsedOperations
            {
                get
                {
                    if (m_tacticsUsedReduced == null)
                    {
                        // One explorer per move, holding all of that move's flattened operations.
                        m_tacticsUsedReduced = GetUsedOperations(true);
                    }
                    return m_tacticsUsedReduced;
                }
            }


            public int moveCount
            {
                get { return m_result.m_moves.Length; }
            }

            public int[] moveCountersPerCell
            {
                get
                {
                    if (m_moveCountersPerCell == null)
                    {
                        m_moveCountersPerCell = GetMovePerCells();
                    }
                    return m_moveCountersPerCell;
                }
            }

            public DispersionData[] dispersionDataArray
            {
                get
                {
                    if (m_dispersionDataArray == null)
                    {
                        m_dispersionDataArray = GetDispersionData();
                    }
                    return m_dispersionDataArray;
                }
            }

            public MoveResult this[int a_moveIndex]
            {
                get
                {
                    // Builds a new MoveResult on each access, so repeated reads give different
                    // objects for the same move.
                    return new MoveResult(m_result.m_moves[a_moveIndex]);
                }
            }

            public float[] sumTacticPointsPerMove
            {
                get
                {
                    if (m_sumTacticPointsPerMove == null)
                    {
                        m_sumTacticPointsPerMove = GetSumTacticPointsPerMove();
                    }
                    return m_sumTacticPointsPerMove;
                }
            }

            OperationExplorer[] GetUsedOperations(bool a_reduce)
            {
                // Two per move is only a size hint; the list grows as needed.
                List<OperationExplorer> usedOperations = new List<OperationExplorer>(m_result.m_moves.Length * 2);

                for (int i = 0; i < m_result.m_moves.Length; i++)
                {
                    Operation[] operations = m_result.m_moves[i].operations.Flatten();

                    if (a_reduce)
                    {
                        usedOperations.Add(new OperationExplorer(operations));
                    }
                    else
                    {
                        for (int j = 0; j < operations.Length; ++j)
                        {
                            usedOperations.Add(new OperationExplorer(operations[j]));
                        }
                    }
                }
                return usedOperations.ToArray();
            }

            /// <summary>
            /// Maps each cell to the 1-based index of the move that drew it, with 255 for cells
            /// never drawn; a cell drawn by several moves keeps the last. Example: a cell drawn in
            /// the third move (i = 2) gets 3.
            /// </summary>
            int[] GetMovePerCells()
            {
                int[] res = new int[m_gridModel.cellArray.nArraySize];

                for (int i = 0; i < res.Length; i++)
                {
                    res[i] = 255;
                }

                for (int i = 0; i < m_result.m_moves.Length; i++)
                {
                    for (int j = 0; j < m_result.m_moves[i].drawnCells.Length; ++j)
                    {
                        res[m_result.m_moves[i].drawnCells[j].id] = i + 1;
                    }
                }

                return res;
            }

            DispersionData[] GetDispersionData()
            {
                List<DispersionData> result = new List<DispersionData>();

                for (int i = 0; i < m_gridModel.cellArray.nArraySize; i++)
                {
                    CellModel cellModel = m_gridModel.cellArray.GetCellModel(i);

                    GameEnums.CellSpecialState bombType;
                    BombData bombData;
                    if (cellModel.HasBomb(out bombType, out bombData))
                    {
                        // offset is the countdown minus the move number: a countdown of 5 drawn in
                        // move 3 gives 2, while an undrawn bomb cell keeps 255 and gets 5 - 255 =
                        // -250.
                        result.Add(new DispersionData(i, bombType, moveCountersPerCell[i], bombData.countdown - moveCountersPerCell[i]));
                    }
                }

                return result.ToArray();
            }


            DifficultyCurve GetDifficultyCurve()
            {
                // Pool count minus one is the highest pool id, so the inner loop stops once a move
                // reaches it.
                int tacticPoolCount = API.config.GetTacticPoolCount(m_tacticPoolList) - 1;
                int totalGridCellCount = m_gridModel.cellArray.nArraySize;

                int filledGridCellCount = 0;

                DifficultyCurve.MoveData[] moveDatas = new DifficultyCurve.MoveData[m_result.m_moves.Length];
                for (int i = 0; i < m_result.m_moves.Length; ++i)
                {
                    Operation[] operations = m_result.m_moves[i].operations.Flatten();

                    int maxPoolLevel = 0;
                    for (int j = 0; (j < operations.Length && maxPoolLevel < tacticPoolCount); ++j)
                    {
                        maxPoolLevel = Mathf.Max(maxPoolLevel, API.config.GetTacticPoolId(m_tacticPoolList, operations[j].tactic));
                    }

                    int movePerCellCount = m_result.m_moves[i].drawnCells.Length;
                    filledGridCellCount += movePerCellCount;

                    // Running fraction: with 100 cells and moves drawing 10 then 15 cells, the
                    // values are 0.10 then 0.25; drawn counts are added as given, with no check
                    // for overlap.
                    moveDatas[i] = new DifficultyCurve.MoveData(maxPoolLevel, (float)filledGridCellCount / (float)totalGridCellCount);
                }

                return new DifficultyCurve(moveDatas);
            }

            int GetMaxMemoryHierarchy()
            {
                // Largest per-move value; Unity's Mathf.Max returns 0 for an empty array, so a
                // result with no moves gives 0.
                return UnityEngine.Mathf.Max(memoryHierarchyPerMove);
            }

            /// <summary>
            /// Per move, the highest memoryHierarchy among its MentalDrawOperation and
            /// CrossOperation entries; other operation types are ignored, and a move with none of
            /// these scores 0.
            /// </summary>
            int[] GetMemoryHierarchyPerMove()
            {
                int[] memoryHierarchyPerMove = new int[m_result.m_moves.Length];
                for (int i = 0; i < m_result.m_moves.Length; ++i)
                {
                    memoryHierarchyPerMove[i] = 0;
                    Operation[] operations = m_result.m_moves[i].operations.Flatten();
                    for (int j = 0; j < operations.Length; ++j)
                    {
                        if (operations[j] is MentalDrawOperation)
                        {
                            MentalDrawOperation operation = operations[j] as MentalDrawOperation;
                            memoryHierarchyPerMove[i] = Mathf.Max(memoryHierarchyPerMove[i], operation.memoryHierarchy);
                        }
                        else if (operations[j] is CrossOperation)
                        {
                            CrossOperation operation = operations[j] as CrossOperation;
                            memoryHierarchyPerMove[i] = Mathf.Max(memoryHierarchyPerMove[i], operation.memoryHierarchy);
                        }
                    }
                }
                return memoryHierarchyPerMove;
            }

            float[] GetSumTacticPointsPerMove()
            {
                float[] sumTacticPointsPerMove = new float[m_result.m_moves.Length];
                for (int i = 0; i < sumTacticPointsPerMove.Length; ++i)
                {
                    // Sums the points of every operation after flattening the move's tree.
                    sumTacticPointsPerMove[i] = Tools.SumValues(m_result.m_moves[i].operations.Flatten(), item => item.points);
                }
                return sumTacticPointsPerMove;
            }
        }

        public enum Status
        {
            Solved,
            NotSolvable,
            MalusTriggered
        }

        public readonly Status status;
        public readonly Analyst analyst;
        public readonly GridModel sourceGridModel;

        /// <summary>
        /// Moves in play order, taken from the builder; every Analyst statistic indexes this array.
        /// </summary>
        readonly MoveDetails[] m_moves;

        internal Result(Status a_status, ResultBuilder a_builder, GridModel a_gridModel)
        {
            status = a_status;
            m_moves = a_builder.moves;
            // The Analyst receives this before sourceGridModel is set, which works because it only
            // keeps the reference and reads the fields later.
            analyst = new Analyst(this, a_builder.tacticPool, a_builder.colorChangeCounter, a_gridModel);
            sourceGridModel = a_gridModel;
        }

        [Conditional("DEBUG_SOLVER")]
        internal void Log()
        {
            string color = String.Empty;
            string message = String.Empty;
            switch (status)
            {
                case Status.Solved:
                    color = "green";
                    message = "Success";
                    break;
                case Status.NotSolvable:
                    color = "red";
                    message = "Failure";
                    break;
                case Status.MalusTriggered:
                    color = "orange";
                    message = "Malus triggered";
                    break;
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.AppendFormat("Result : <color={0}>{1}</color>", color, message);

            if (m_moves.Length > 0)
            {
                builder.Append(" [...]");
                for (int i = 0; i < m_moves.Length; i++)
                {
                    // Each move gets a header with its 1-based number and its point sum in
                    // fixed-point format, followed by its operation log.
                    builder.AppendFormat("\n----- move {0}\t\t\t({1})\n", (i + 1), analyst.sumTacticPointsPerMove[i].ToString("F"));
                    m_moves[i].operations.GetLogInfo(ref builder);
                }
            }

            UnityEngine.Debug.Log(builder.ToString());
        }
    }
}

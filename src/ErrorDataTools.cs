/*
 * Checks a cell the player drew against a chosen list of rules and reports the first rule it
 * breaks, with a struct that locates the mistake. GetErrorType tries each requested rule in order
 * by calling one public Is* detector. Most detectors look up the cell's column and row clues for
 * the drawn color and pick a line based on the drawing shape. They then pass that line's CellModel
 * array to a private sequence test. The struct that comes back holds whether the line is a row,
 * the line index (nSeqId), the cell's position along the line (nErrorId) and the color.
 */
using System.Collections.Generic;
using UnityEngine;

public class ErrorDataTools
{
    #region Structs
    public struct WrongSizeErrorData
    {
        public bool bInRow;
        public int nSeqId;
    }
    /// <summary>
    /// Filled by IsWrongPos1Clue: nClue is the single clue of the chosen line, and nSize is the
    /// grid width for a row or the grid height for a column.
    /// </summary>
    public struct WrongPos1ClueErrorData
    {
        public bool bInRow;
        public int nSeqId;
        public uint nSize;
        public byte nClue;
        public int nErrorId;
        public byte nColorId;
    }
    /// <summary>
    /// Filled by IsSevPos1Clue. nValidSteps holds every start index where the line's single clue
    /// block could still be placed.
    /// </summary>
    public struct SevPos1ClueErrorData
    {
        public bool bInRow;
        public int nSeqId;
        public int nClue;
        public int[] nValidSteps;
        public int nErrorId;
        public byte nColorId;
    }
    /// <summary>
    /// Filled by IsTooFarError. nClueId is the start index of the block that touches the first open
    /// position at a line edge.
    /// </summary>
    public struct TooFarErrorData
    {
        public bool bInRow;
        public int nSeqId;
        public uint nSize;
        public byte nClue;
        public int nClueId;
        public int nErrorId;
        public byte nColorId;
    }
    /// <summary>
    /// Filled by IsTooBigBlockError. nClueMax is the largest clue of the line, the longest block
    /// the line allows.
    /// </summary>
    public struct TooBigBlockErrorData
    {
        public bool bInRow;
        public int nSeqId;
        public uint nSize;
        public int nClueMax;
        public int nErrorId;
        public byte nColorId;
    }
    /// <summary>
    /// Filled by IsExtremGrayedClueError. bFirst and nClueIdx tell whether the first or the last
    /// clue was breached, and nClueId is the line coordinate where that clue's first cell lies.
    /// </summary>
    public struct ExtremGrayedClueErrorData
    {
        public bool bInRow;
        public bool bFirst;
        public int nSeqId;
        public byte nClue;
        public int nClueIdx;
        public int nClueId;
        public int nErrorId;
        public byte nColorId;
    }
    /// <summary>
    /// nSeqStart and nSeqEnd are the first and last candidate positions found by
    /// IsDeltaZeroErrorSequence.
    /// </summary>
    public struct DeltaZeroErrorData
    {
        public bool bInRow;
        public int nSeqId;
        public int nErrorId;
        public int nSeqStart;
        public int nSeqEnd;
        public byte nColorId;

        /// <summary>
        /// For a column, callers pass the column index as _nSeqId and the row index as _nErrorId;
        /// for a row the two are swapped.
        /// </summary>
        public DeltaZeroErrorData(bool _bInRow, int _nSeqId, int _nErrorId, int _nSeqStart, int _nSeqEnd, byte _nColorId)
        {
            bInRow = _bInRow;
            nSeqId = _nSeqId;
            nErrorId = _nErrorId;
            nSeqStart = _nSeqStart;
            nSeqEnd = _nSeqEnd;
            nColorId = _nColorId;
        }
    }
    public struct NeedChangeColorErrorData
    {
        public int nCellId;
        public byte nColorId;
        public NeedChangeColorErrorData(GridController.ErrorData errorData)
        {
            nCellId = errorData.nCellId;
            nColorId = errorData.nColorId;
        }
    }
    public struct RandomWithSolutionErrorData
    {
        public bool bInRow;
        public bool bInCol;
        public int nX;
        public int nY;
        public byte nColorId;
        public RandomWithSolutionErrorData(GridModel gridModel, GridController.ErrorData errorData)
        {
            nX = gridModel.GetCellX(errorData.nCellId);
            nY = gridModel.GetCellY(errorData.nCellId);
            // A Col shape flags only the column and a Row shape flags only the row; any other
            // shape sets both bInRow and bInCol.
            if (errorData.drawingShape == (GridController.DrawingShape.Col))
            {
                bInRow = false;
                bInCol = true;
            }
            else
            {
                bInRow = true;
                bInCol = (errorData.drawingShape != (GridController.DrawingShape.Row));
            }
            nColorId = errorData.nColorId;
        }
    }
    #endregion

    #region Error Detection MEthods
    /// <summary>
    /// The order of checkedError sets the priority, because the loop returns as soon as one rule
    /// matches. When a rule matches, data holds that rule's struct, boxed as object.
    /// </summary>
    public static GameEnums.ErrorType GetErrorType(GridModel gridModel, GameEnums.ErrorType[] checkedError, bool bMovePossible, GridController.ErrorData errorData, List<int> drawnCell, out object data)
    {
        data = null;
        // ErrorType.Count is the "no error" result, returned here and when no rule matches.
        if (checkedError == null)
            return GameEnums.ErrorType.Count;
        int nCount = checkedError.Length;
        for (int i = 0; i < nCount; i++)
        {
            bool bError = false;
            switch (checkedError[i])
            {
                case GameEnums.ErrorType.Delta02c:
                    bError = IsDeltaZero2cError(errorData.drawingShape, errorData.nCellId, errorData.nColorId, gridModel, out data); break;
                case GameEnums.ErrorType.SevPos1Clue:
                    bError = IsSevPos1Clue(gridModel, errorData, drawnCell, out data); break;
                case GameEnums.ErrorType.WrongPos1Clue:
                    bError = IsWrongPos1Clue(gridModel, errorData, drawnCell, out data); break;
                case GameEnums.ErrorType.TooFar:
                    bError = IsTooFarError(gridModel, errorData, drawnCell, out data); break;
                case GameEnums.ErrorType.TooBigBlock:
                    bError = IsTooBigBlockError(gridModel, errorData, drawnCell, out data); break;
                case GameEnums.ErrorType.ExtremGrayedClue:
                    bError = IsExtremGrayedClueError(gridModel, errorData, drawnCell, out data); break;
                case GameEnums.ErrorType.RandomWithSolution:
                    // These two rules don't look at the cells at all. bMovePossible alone decides
                    // the result, and exactly one of the two can match for a given value.
                    bError = bMovePossible; data = new RandomWithSolutionErrorData(gridModel, errorData); break;
                case GameEnums.ErrorType.NeedChangeColor:
                    bError = !bMovePossible; data = new NeedChangeColorErrorData(errorData); break;
            }
            if (bError)
                return checkedError[i];
        }
        return GameEnums.ErrorType.Count;
    }
    /// <summary>
    /// Tests for a line whose clue array for this color has nSize 2 and whose only open stretch is
    /// already this color except for the drawn cell. The column is tested first unless the shape is
    /// Row, then the row unless the shape is Col.
    /// </summary>
    public static bool IsDeltaZero2cError(GridController.DrawingShape shape, int nCellId, byte nColorId, GridModel gridModel, out object data)
    {
        data = null;
        int nCellX;
        int nCellY;
        nCellX = gridModel.GetCellX(nCellId);
        nCellY = gridModel.GetCellY(nCellId);
        int nWClue = gridModel.clues.GetClueColorModel(nColorId).colClue.GetClueArray(nCellX).nSize;
        int nHClue = gridModel.clues.GetClueColorModel(nColorId).rowClue.GetClueArray(nCellY).nSize;
        int nSeqStart = -1;
        int nSeqEnd = -1;
        if ((nWClue == 2) && (shape != GridController.DrawingShape.Row) && IsDeltaZeroErrorSequence(gridModel.cellArray.GetColCellArray(nCellX), nCellY, nColorId, out nSeqStart, out nSeqEnd))
        {
            // The column index goes in as nSeqId and the row index nCellY as nErrorId, to match
            // the constructor's parameter order.
            data = new DeltaZeroErrorData(false, nCellX, nCellY, nSeqStart, nSeqEnd, nColorId);
            return true;
        }
        else if ((nHClue == 2) && (shape != GridController.DrawingShape.Col) && IsDeltaZeroErrorSequence(gridModel.cellArray.GetRowCellArray(nCellY), nCellX, nColorId, out nSeqStart, out nSeqEnd))
        {
            data = new DeltaZeroErrorData(true, nCellY, nCellX, nSeqStart, nSeqEnd, nColorId);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Treats every cell as a candidate if it is free for the color, already has this color, or is
    /// the error cell. The result is true only when the candidates form one unbroken run and every
    /// candidate other than the error cell already has colorIndex equal to the color. Example: five
    /// cells, error at index 2, cells 1 and 3 colored, cells 0 and 4 blocked: the run is 1..3, so
    /// the result is true with start 1 and end 3. If cell 0 were free instead, it would join the
    /// run uncolored and the result would be false.
    /// </summary>
    private static bool IsDeltaZeroErrorSequence(CellModel[] cells, int nErrorId, byte nColorId, out int nSeqStartId, out int nSeqEndId)
    {
        bool bResult = true;
        bool bError = false;
        nSeqStartId = -1;
        nSeqEndId = -1;
        // An error cell at either end of the line never counts as this error.
        if ((nErrorId == 0) || (nErrorId == cells.Length - 1))
            return false;
        for (int i = 0; i < cells.Length; i++)
        {
            if ((cells[i].IsCellFree(nColorId)) || (cells[i].colorIndex == nColorId) || (i == nErrorId))
            {
                if (nSeqStartId < 0)
                    nSeqStartId = i;
                nSeqEndId = i;
                // Sets bResult to false for a candidate that comes after a blocked gap (bError) or
                // for a candidate that is only free and not yet colored.
                if (bError || ((i != nErrorId) && (cells[i].colorIndex != nColorId)))
                    bResult = false;
            }
            else if (nSeqStartId >= 0)
                bError = true;
        }
        return bResult;
    }
    /// <summary>
    /// Only an exact Col or Row drawing shape is checked, and only when that line has exactly one
    /// clue for the color.
    /// </summary>
    public static bool IsSevPos1Clue(GridModel gridModel, GridController.ErrorData errorData, List<int> drawnCell, out object data)
    {
        data = null;
        SevPos1ClueErrorData sevPos1ClueErrorData = new SevPos1ClueErrorData();
        int nX = gridModel.GetCellX(errorData.nCellId);
        int nY = gridModel.GetCellY(errorData.nCellId);

        if (errorData.drawingShape == GridController.DrawingShape.Col)
        {
            byte[] wClues = gridModel.GetHint(false, nX, errorData.nColorId);
            if (wClues.Length == 1 && IsSeveralPos1ClueSequenceError(gridModel.cellArray.GetColCellArray(nX), nY, ref sevPos1ClueErrorData, errorData.nColorId, wClues[0]))
            {
                sevPos1ClueErrorData.bInRow = false;
                sevPos1ClueErrorData.nSeqId = nX;
                sevPos1ClueErrorData.nErrorId = nY;
                sevPos1ClueErrorData.nColorId = errorData.nColorId;
                data = sevPos1ClueErrorData;
            }
        }
        else if (errorData.drawingShape == GridController.DrawingShape.Row)
        {
            byte[] hClues = gridModel.GetHint(true, nY, errorData.nColorId);
            if (hClues.Length == 1 && IsSeveralPos1ClueSequenceError(gridModel.cellArray.GetRowCellArray(nY), nX, ref sevPos1ClueErrorData, errorData.nColorId, hClues[0]))
            {
                sevPos1ClueErrorData.bInRow = true;
                sevPos1ClueErrorData.nSeqId = nY;
                sevPos1ClueErrorData.nErrorId = nX;
                sevPos1ClueErrorData.nColorId = errorData.nColorId;
                data = sevPos1ClueErrorData;
            }
        }
        return (data != null);
    }
    /// <summary>
    /// Counts the length of each run of usable cells (free, already in this color, or the tested
    /// cell). Each time a run reaches the clue length, it records one more start position, i -
    /// nClue + 1. Example: clue 3 and usable cells 0..4 record starts 0, 1 and 2, so the block has
    /// three possible places and the result is true. A single possible place gives false.
    /// </summary>
    private static bool IsSeveralPos1ClueSequenceError(CellModel[] cells, int nCellId, ref SevPos1ClueErrorData errorData, byte nColor, byte nClue)
    {
        errorData.nClue = nClue;
        int nNumFreeCell = 0;
        List<int> nStepEndIdList = new List<int>();
        for (int i = 0; i < cells.Length; i++)
            if (cells[i].IsCellFree(nColor) || cells[i].IsColorDrawn(nColor) || i == nCellId)
            {
                nNumFreeCell++;
                if (nNumFreeCell >= nClue)
                    nStepEndIdList.Add(i - nClue + 1);
            }
            else
                nNumFreeCell = 0;
        if (nStepEndIdList.Count > 1)
        {
            errorData.nValidSteps = nStepEndIdList.ToArray();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Looks only at clue counts, never at the cells. It reports an error whenever the column or
    /// the row has exactly one clue for the color.
    /// </summary>
    public static bool IsWrongPos1Clue(GridModel gridModel, GridController.ErrorData errorData, List<int> drawnCell, out object data)
    {
        data = null;
        WrongPos1ClueErrorData wrongPos1ClueErrorData = new WrongPos1ClueErrorData();
        int nX = gridModel.GetCellX(errorData.nCellId);
        int nY = gridModel.GetCellY(errorData.nCellId);
        byte[] wClues = gridModel.GetHint(false, nX, errorData.nColorId);
        byte[] hClues = gridModel.GetHint(true, nY, errorData.nColorId);

        bool bCheckWClues = (wClues.Length == 1);
        bool bCheckHClues = (hClues.Length == 1);

        // When both lines have a single clue, the row is chosen only if its clue is larger. Column
        // 3 against row 5 picks the row, and a tie picks the column. When only the row has a
        // single clue, the row is chosen.
        if (bCheckWClues)
            wrongPos1ClueErrorData.bInRow = (bCheckHClues && ((hClues[0] > wClues[0])));
        else if (bCheckHClues)
            wrongPos1ClueErrorData.bInRow = true;
        if (bCheckWClues || bCheckHClues)
        {
            if (wrongPos1ClueErrorData.bInRow)
            {
                wrongPos1ClueErrorData.nSeqId = nY;
                wrongPos1ClueErrorData.nErrorId = nX;
                wrongPos1ClueErrorData.nClue = hClues[0];
                wrongPos1ClueErrorData.nSize = gridModel.nGridWidth;
            }
            else
            {
                wrongPos1ClueErrorData.nSeqId = nX;
                wrongPos1ClueErrorData.nErrorId = nY;
                wrongPos1ClueErrorData.nClue = wClues[0];
                wrongPos1ClueErrorData.nSize = gridModel.nGridHeight;
            }
            wrongPos1ClueErrorData.nColorId = errorData.nColorId;
            data = wrongPos1ClueErrorData;
        }

        return (data != null);
    }
    /// <summary>
    /// The column is checked unless the shape is Row, and the row unless the shape is Col. Each
    /// line is checked only when it has exactly one clue.
    /// </summary>
    public static bool IsTooFarError(GridModel gridModel, GridController.ErrorData errorData, List<int> drawnCell, out object data)
    {
        data = null;
        TooFarErrorData tooFarErrorData = new TooFarErrorData();
        int nX = gridModel.GetCellX(errorData.nCellId);
        int nY = gridModel.GetCellY(errorData.nCellId);
        byte[] wClues = gridModel.GetHint(false, nX, errorData.nColorId);
        byte[] hClues = gridModel.GetHint(true, nY, errorData.nColorId);
        bool bCheckWClues = (wClues.Length == 1);
        bool bCheckHClues = (hClues.Length == 1);

        if (bCheckWClues && errorData.drawingShape != GridController.DrawingShape.Row && IsTooFarSequenceError(gridModel.cellArray.GetColCellArray(nX), ref tooFarErrorData, errorData.nColorId, wClues[0]))
        {
            tooFarErrorData.bInRow = false;
            tooFarErrorData.nSeqId = nX;
            tooFarErrorData.nErrorId = nY;
            tooFarErrorData.nSize = gridModel.nGridHeight;
            tooFarErrorData.nColorId = errorData.nColorId;
            data = tooFarErrorData;
        }
        else if (bCheckHClues && errorData.drawingShape != GridController.DrawingShape.Col && IsTooFarSequenceError(gridModel.cellArray.GetRowCellArray(nY), ref tooFarErrorData, errorData.nColorId, hClues[0]))
        {
            tooFarErrorData.bInRow = true;
            tooFarErrorData.nSeqId = nY;
            tooFarErrorData.nErrorId = nX;
            tooFarErrorData.nSize = gridModel.nGridWidth;
            tooFarErrorData.nColorId = errorData.nColorId;
            data = tooFarErrorData;
        }
        return (data != null);
    }
    /// <summary>
    /// A clue under 2, or a line whose count of cells drawn in the color already equals the clue,
    /// never gives this error.
    /// </summary>
    private static bool IsTooFarSequenceError(CellModel[] cells, ref TooFarErrorData errorData, byte nColor, byte nClue)
    {
        if ((nClue < 2) || (DrawCellsInColor(cells, nColor) == nClue))
            return false;

        errorData.nClue = nClue;
        // The front scan runs first. The end scan runs only if the front scan found a free cell
        // first, so nClueId always comes from the side that reported the error.
        return (!AreFreeCellsBeforeColor(cells, nColor, false, nClue, ref errorData.nClueId) || !AreFreeCellsBeforeColor(cells, nColor, true, nClue, ref errorData.nClueId));
    }
    private static int DrawCellsInColor(CellModel[] cells, byte nColor)
    {
        int nCount = 0;
        int nCellCount = cells.Length;
        for (int i = 0; i < nCellCount; i++)
        {
            if (cells[i].IsColorDrawn(nColor))
                nCount++;
        }
        return nCount;
    }
    /// <summary>
    /// Walks from one end, skipping cells that are neither free nor drawn in the color. It returns
    /// true at the first free cell. If a drawn cell comes first, it stores a block start in
    /// nCluedId and returns false. If it finds neither, it returns true.
    /// </summary>
    private static bool AreFreeCellsBeforeColor(CellModel[] cells, byte nColor, bool bFromEnd, byte nClue, ref int nCluedId)
    {
        int nCellCount = cells.Length;
        for (int i = 0; i < nCellCount; i++)
        {
            int nCellId = bFromEnd ? (nCellCount - i - 1) : i;
            if (cells[nCellId].IsCellFree(nColor))
                return true;
            if (cells[nCellId].IsColorDrawn(nColor))
            {
                // Scanning from the end, the block is taken to end at the drawn cell. Example: six
                // cells, clue 3, cell 5 drawn first, so the start is 5 - 3 + 1 = 3.
                nCluedId = bFromEnd ? (nCellId - nClue + 1) : nCellId;
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Unlike the single-clue checks, this one passes the line's whole clue list, so it applies for
    /// any number of clues.
    /// </summary>
    public static bool IsTooBigBlockError(GridModel gridModel, GridController.ErrorData errorData, List<int> drawnCell, out object data)
    {
        data = null;
        TooBigBlockErrorData tooBigBigErrorData = new TooBigBlockErrorData();
        int nX = gridModel.GetCellX(errorData.nCellId);
        int nY = gridModel.GetCellY(errorData.nCellId);
        byte[] wClues = gridModel.GetHint(false, nX, errorData.nColorId);
        byte[] hClues = gridModel.GetHint(true, nY, errorData.nColorId);

        if (errorData.drawingShape != GridController.DrawingShape.Row && IsTooBigBlockSequenceError(gridModel.cellArray.GetColCellArray(nX), nY, ref tooBigBigErrorData, errorData.nColorId, wClues))
        {
            tooBigBigErrorData.bInRow = false;
            tooBigBigErrorData.nSeqId = nX;
            tooBigBigErrorData.nErrorId = nY;
            tooBigBigErrorData.nSize = gridModel.nGridHeight;
            tooBigBigErrorData.nColorId = errorData.nColorId;
            data = tooBigBigErrorData;
        }
        else if (errorData.drawingShape != GridController.DrawingShape.Col && IsTooBigBlockSequenceError(gridModel.cellArray.GetRowCellArray(nY), nX, ref tooBigBigErrorData, errorData.nColorId, hClues))
        {
            tooBigBigErrorData.bInRow = true;
            tooBigBigErrorData.nSeqId = nY;
            tooBigBigErrorData.nErrorId = nX;
            tooBigBigErrorData.nSize = gridModel.nGridWidth;
            tooBigBigErrorData.nColorId = errorData.nColorId;
            data = tooBigBigErrorData;
        }
        return (data != null);
    }
    /// <summary>
    /// Measures the run of cells drawn in this color on both sides of nCellId and compares it with
    /// the largest clue. Example: clues {2, 3} and two drawn neighbours on each side give 1 + 2 + 2
    /// = 5 &gt; 3, which is an error. An empty clue list makes the maximum 0, so any run is an
    /// error.
    /// </summary>
    private static bool IsTooBigBlockSequenceError(CellModel[] cells, int nCellId, ref TooBigBlockErrorData errorData, byte nColor, byte[] nClues)
    {
        int nMaxSeq = 0;
        for (int i = 0; i < nClues.Length; i++)
            nMaxSeq = Mathf.Max(nClues[i], nMaxSeq);

        errorData.nClueMax = nMaxSeq;
        // Starts at 1 because the tested cell itself is counted, whatever its state.
        int nCellCount = 1;
        for (int i = nCellId + 1; i < cells.Length; i++)
        {
            if (cells[i].isDrawn && (cells[i].colorIndex == nColor))
                nCellCount++;
            else
                break;
        }
        for (int i = nCellId - 1; i >= 0; i--)
        {
            if (cells[i].isDrawn && (cells[i].colorIndex == nColor))
                nCellCount++;
            else
                break;
        }
        if (nCellCount > nMaxSeq)
            return true;
        return false;
    }
    public static bool IsExtremGrayedClueError(GridModel gridModel, GridController.ErrorData errorData, List<int> drawnCell, out object data)
    {
        data = null;
        ExtremGrayedClueErrorData extremeClueErrorData = new ExtremGrayedClueErrorData();
        int nX = gridModel.GetCellX(errorData.nCellId);
        int nY = gridModel.GetCellY(errorData.nCellId);
        ClueModel[] wClues = gridModel.clues.GetClueColorModel(errorData.nColorId).colClue.GetClueArray(nX).GetClueArray();
        ClueModel[] hClues = gridModel.clues.GetClueColorModel(errorData.nColorId).rowClue.GetClueArray(nY).GetClueArray();
        // Needs at least two clues, so that the first and last clues are different clues.
        bool bCheckWClues = ((wClues != null) && (wClues.Length > 1));
        bool bCheckHClues = ((hClues != null) && (hClues.Length > 1));

        if (bCheckWClues && errorData.drawingShape != GridController.DrawingShape.Row && IsExtremGrayedClueSequenceError(gridModel, false, nY, ref extremeClueErrorData, errorData.nColorId, wClues))
        {
            extremeClueErrorData.bInRow = false;
            extremeClueErrorData.nSeqId = nX;
            extremeClueErrorData.nErrorId = nY;
            extremeClueErrorData.nColorId = errorData.nColorId;
            data = extremeClueErrorData;
        }
        else if (bCheckHClues && errorData.drawingShape != GridController.DrawingShape.Col && IsExtremGrayedClueSequenceError(gridModel, true, nX, ref extremeClueErrorData, errorData.nColorId, hClues))
        {
            extremeClueErrorData.bInRow = true;
            extremeClueErrorData.nSeqId = nY;
            extremeClueErrorData.nErrorId = nX;
            extremeClueErrorData.nColorId = errorData.nColorId;
            data = extremeClueErrorData;
        }
        return (data != null);
    }
    /// <summary>
    /// If the first clue is finished and the tested cell lies before that clue's first cell, the
    /// result is an error with bFirst set. Otherwise, if the last clue is finished and the cell
    /// lies after the last clue's first cell, the result is an error with bFirst cleared. Example:
    /// a row whose first clue is finished starting at x = 3, with a cell drawn at x = 1, gives
    /// true, clue index 0.
    /// </summary>
    private static bool IsExtremGrayedClueSequenceError(GridModel grid, bool bInRow, int nCellId, ref ExtremGrayedClueErrorData errorData, byte nColor, ClueModel[] nClues)
    {
        ClueModel leftClue = nClues[0];
        if (leftClue.isFinish)
        {
            errorData.bFirst = true;
            errorData.nClueIdx = 0;
            errorData.nClue = leftClue.nValue;
            if (bInRow)
                errorData.nClueId = grid.GetCellX(leftClue.firstCell.nId);
            else
                errorData.nClueId = grid.GetCellY(leftClue.firstCell.nId);
            if (nCellId < errorData.nClueId)
                return true;
        }
        // The fields set by the first-clue block are overwritten here. Callers read them only when
        // the method returns true.
        int nClueLastIdx = nClues.Length - 1;
        ClueModel rightClue = nClues[nClueLastIdx];
        if (rightClue.isFinish)
        {
            errorData.bFirst = false;
            errorData.nClueIdx = nClueLastIdx;
            errorData.nClue = rightClue.nValue;
            if (bInRow)
                errorData.nClueId = grid.GetCellX(rightClue.firstCell.nId);
            else
                errorData.nClueId = grid.GetCellY(rightClue.firstCell.nId);
            if (nCellId > errorData.nClueId)
                return true;
        }
        return false;
    }
    #endregion
}

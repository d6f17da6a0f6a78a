/*
 * Turns a reveal power's shape around an origin cell into grid cell ids, one pair of index and
 * loop at a time, and raises the Reveal event when the power is activated. GetCellPosition is
 * static so the view can preview the same cells without a controller. Horizontal offsets are
 * counted in cells and vertical offsets in cell-id units (rows times grid width), and their sum is
 * added to the origin id. The shape's window is limited to the grid size and shifted so it stays
 * inside the grid.
 */
using UnityEngine;

public class PowerUpRevealController
	: PowerUpController
{
	public const float REVEAL_BASE_DELAY = 0.4f;
	public const float REVEAL_LOOP_DELAY = 0.15f;

	public PowerUpRevealController(PowerUpManager.EventDelegate cbkEvent)
		: base(cbkEvent)
	{
	}

	/// <summary>
	/// nIndex is the position along a stroke (the view passes n - count/2), and nLoopIndex selects
	/// the stroke of a multi-stroke shape. nDistInCell returns the larger of the horizontal and
	/// vertical distances from the origin. The method returns -1 for Random, for a zero offset, for
	/// an id outside the cell array, or for an already drawn cell when bCheckDrawn is set.
	/// </summary>
	public static int GetCellPosition(GridModel gridModel, PowerUpRevealParameters parameters, int nOriginCellId, bool bCheckDrawn, int nIndex, int nLoopIndex, GridView.ClueViewInitFlags turningFlags, out int nDistInCell)
	{
		var eDirection = parameters.eDirection;
		nDistInCell = 0;

		// Random has no fixed shape, so there is no position to compute.
		if (eDirection == PowerUpRevealParameters.Direction.Random)
			return -1;

		int nGridWidth = (int)gridModel.nGridWidth;
		int nGridHeight = (int)gridModel.nGridHeight;
		int nOriginCellX = gridModel.GetCellX(nOriginCellId);
		int nOriginCellY = gridModel.GetCellY(nOriginCellId);
		// When rows and columns are inverted, directions are swapped below so the shape keeps its
		// intended orientation on screen.
		bool bTransposeGrid = (turningFlags & GridView.ClueViewInitFlags.InverseRowsAndCols) != 0;
		int nParamCount = parameters.GetCount();
		// The window is limited to the grid size; for example, a count of 8 on a grid 5 cells wide
		// gives a width of 5.
		int nCellWidth = nParamCount;
		if (nCellWidth > nGridWidth)
			nCellWidth = nGridWidth;
		int nCellHeight = nParamCount;
		if (nCellHeight > nGridHeight)
			nCellHeight = nGridHeight;

		if (bTransposeGrid)
		{
			// Swap the directions
			switch (eDirection)
			{
				case PowerUpRevealParameters.Direction.Col:
					eDirection = PowerUpRevealParameters.Direction.Row;
					break;
				case PowerUpRevealParameters.Direction.Row:
					eDirection = PowerUpRevealParameters.Direction.Col;
					break;
				case PowerUpRevealParameters.Direction.DiagA:
					eDirection = PowerUpRevealParameters.Direction.DiagB;
					break;
				case PowerUpRevealParameters.Direction.DiagB:
					eDirection = PowerUpRevealParameters.Direction.DiagA;
					break;
				case PowerUpRevealParameters.Direction.H:
					eDirection = PowerUpRevealParameters.Direction.I;
					break;
				case PowerUpRevealParameters.Direction.I:
					eDirection = PowerUpRevealParameters.Direction.H;
					break;
			}
		}

		int nOffsetCellX = 0;
		int nOffsetCellY = 0;

		if (eDirection == PowerUpRevealParameters.Direction.Square)
		{
			// For Square, the loop is recentered to pick the column and nIndex picks the row. With
			// a count of 3, loops 0, 1 and 2 map to columns -1, 0 and 1.
			nLoopIndex -= nParamCount / 2;
			nOffsetCellX = GetCellOffsetX(nLoopIndex, nOriginCellX, nGridWidth, nCellWidth);
			nOffsetCellY = GetCellOffsetY(nIndex, nOriginCellY, nGridWidth, nGridHeight, nCellHeight);
		}
		else if (eDirection == PowerUpRevealParameters.Direction.DiagB
			|| (eDirection == PowerUpRevealParameters.Direction.CrossB && nLoopIndex == 0))
		{
			// DiagB moves one column right and one row up per index step; CrossB draws this
			// diagonal on loop 0 and the DiagA diagonal on loop 1.
			nOffsetCellX = GetCellOffsetX(nIndex, nOriginCellX, nGridWidth, nCellWidth);
			nOffsetCellY = GetCellOffsetY(-nIndex, nOriginCellY, nGridWidth, nGridHeight, nCellHeight);
		}
		else if (eDirection == PowerUpRevealParameters.Direction.DiagA
			|| (eDirection == PowerUpRevealParameters.Direction.CrossB && nLoopIndex == 1))
		{
			nOffsetCellX = GetCellOffsetX(nIndex, nOriginCellX, nGridWidth, nCellWidth);
			nOffsetCellY = GetCellOffsetY(nIndex, nOriginCellY, nGridWidth, nGridHeight, nCellHeight);
		}
		else if (eDirection == PowerUpRevealParameters.Direction.Row
				|| (eDirection == PowerUpRevealParameters.Direction.CrossA && nLoopIndex == 0)
				|| (eDirection == PowerUpRevealParameters.Direction.H && nLoopIndex == 0))
		{
			// For a pure row, only the column changes. CrossA draws its row on loop 0 and H draws
			// its crossbar on loop 0.
			nOffsetCellX = GetCellOffsetX(nIndex, nOriginCellX, nGridWidth, nCellWidth);
		}
		else if (eDirection == PowerUpRevealParameters.Direction.Col
				|| (eDirection == PowerUpRevealParameters.Direction.CrossA && nLoopIndex == 1)
				|| (eDirection == PowerUpRevealParameters.Direction.I && nLoopIndex == 0))
		{
			nOffsetCellY = GetCellOffsetY(nIndex, nOriginCellY, nGridWidth, nGridHeight, nCellHeight);
		}
		else if (eDirection == PowerUpRevealParameters.Direction.H)
		{
			int nOffset = nParamCount / 2;
			// H adds vertical strokes on loops 1 and 2, at count/2 columns to the left and right.
			// For a count of 5, these are at -2 and +2.
			int nCurrentOffset = (nLoopIndex == 1) ? -nOffset : nOffset;
			nOffsetCellX = GetCellOffsetX(nCurrentOffset, nOriginCellX, nGridWidth, nCellWidth);
			nOffsetCellY = GetCellOffsetY(nIndex, nOriginCellY, nGridWidth, nGridHeight, nCellHeight);
		}
		else if (eDirection == PowerUpRevealParameters.Direction.I)
		{
			int nOffset = nParamCount / 2;
			int nCurrentOffset = (nLoopIndex == 1) ? nOffset : -nOffset;
			nOffsetCellX = GetCellOffsetX(nIndex, nOriginCellX, nGridWidth, nCellWidth);
			nOffsetCellY = GetCellOffsetY(nCurrentOffset, nOriginCellY, nGridWidth, nGridHeight, nCellHeight);
		}

		// A zero total offset means the origin cell itself, which this method never returns. It
		// also covers a column that GetCellOffsetX zeroed when no row offset applies.
		if (nOffsetCellX == 0 && nOffsetCellY == 0)
			return -1;

		// The row offset is divided by the grid width to turn it back into a number of rows before
		// comparison.
		nDistInCell = Mathf.Max(Mathf.Abs(nOffsetCellX), Mathf.Abs(nOffsetCellY / nGridWidth));
		int nCurrCellId = nOriginCellId + nOffsetCellX + nOffsetCellY;

		// Row offsets are not clamped per column, so the final id is checked against the cell
		// array bounds.
		if (nCurrCellId < 0 || nCurrCellId >= gridModel.cellArray.nArraySize)
			return -1;
		if (bCheckDrawn && gridModel.cellArray.GetCellModel(nCurrCellId).isDrawn)
			return -1;

		return nCurrCellId;
	}

	public override void ActivatePower(int nCellId, PowerUpParameters parameters)
	{
		var data = new PowerUpManager.PowerData(nCellId, parameters);
		m_cbkEvent(PowerUpManager.Event.Reveal, data);
	}

	#region Private Methods
	/// <summary>
	/// Computes a shift so the window from origin - width/2 to origin + (width-1)/2 fits in the
	/// grid, then adds nIndex. For a grid 5 cells wide, origin x 0 and width 3, the minimum is -1,
	/// giving a shift of 1, so indexes -1, 0 and 1 map to columns 0, 1 and 2.
	/// </summary>
	private static int GetCellOffsetX(int nIndex, int nOriginCellX, int nGridWidth, int nWidth)
	{
		int nA = 0;
		int nMinCellX = nOriginCellX - nWidth / 2;
		if (nMinCellX < 0)
			nA -= nMinCellX; // Adds the absolute value of nMinCellX
		int nMaxCellX = nOriginCellX + (nWidth - 1) / 2;
		if (nMaxCellX >= nGridWidth)
			nA += (nGridWidth - nMaxCellX - 1); // Substracts the absolute value of nMaxCellX

		nA += nIndex;

		// Remove last on the right on overflow
		if (nOriginCellX + nA < 0 || nOriginCellX + nA >= nGridWidth)
			nA = 0;

		return nA;
	}

	/// <summary>
	/// Same window shift as GetCellOffsetX, but counted in rows and multiplied by the grid width to
	/// give a cell-id offset. This one has no final overflow check.
	/// </summary>
	private static int GetCellOffsetY(int nIndex, int nOriginCellY, int nGridWidth, int nGridHeight, int nHeight)
	{
		int nA = 0;
		int nMinCellY = nOriginCellY - nHeight / 2;
		if (nMinCellY < 0)
			nA -= nMinCellY * nGridWidth; // Adds the absolute value of nMinCellY
		int nMaxCellY = nOriginCellY + (nHeight - 1) / 2;
		if (nMaxCellY >= nGridHeight)
			nA += (nGridHeight - nMaxCellY - 1) * nGridWidth; // Substracts the absolute value of nMaxCellY

		nA += nIndex * nGridWidth;

		return nA;
	}
	#endregion
}

namespace Solver
{
    /// <summary>
    /// Class representing a cell of the grid for a <see cref="Solver"/>.
    /// </summary>
    public class Cell
    {
        #region Fields

        /// <summary>
        /// Id of the cell.
        /// </summary>
        public readonly int id;

        /// <summary>
        /// Grid instance containing this cell.
        /// </summary>
        private readonly Grid m_grid;

        #endregion
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="a_grid">Grid instance containing this cell.</param>
        /// <param name="cellId">Id of the cell.</param>
        internal Cell(Grid a_grid, int cellId)
        {
            // The cell holds no state of its own; every property reads the grid arrays through
            // this id, so it always reflects the grid's current values.
            m_grid = a_grid;
            // The id is the flat index row * width + column, the same index used by every per-cell
            // array in the grid.
            id = cellId;
        }

        /// <summary>
        /// Index of the color wanted in this cell.
        /// </summary>
        public byte colorIndex { get { return m_grid.GetCellColorIndex(id); } }

        /// <summary>
        /// Is this cell drawn.
        /// </summary>
        public bool isDrawn { get { return m_grid.IsCellDrawn(id); } }

        /// <summary>
        /// Special state of this cell.
        /// </summary>
        public GameEnums.CellSpecialState specialState { get { return m_grid.GetCellSpecialState(id); } }

        /// <summary>
        /// Special data of this cell.
        /// </summary>
        public CellSpecialStateData specialData { get { return m_grid.GetCellSpecialStateData(id); } }

        /// <summary>
        /// Is this cell locked for a specific color.
        /// </summary>
        /// <param name="colorIndex">Color to test.</param>
        /// <returns>True if the cell is lock, false if not.</returns>
        public bool IsLockedForColor(byte colorIndex) { return m_grid.IsCellLockedForColor(id, colorIndex); }

        /// <summary>
        /// Does this cell has an error for a specific color.
        /// </summary>
        /// <param name="colorIndex">Color to test.</param>
        /// <returns>True if the cell has an error, false if not.</returns>
        public bool HasErrorForColor(byte colorIndex) { return m_grid.HasErrorOnCellForColor(id, colorIndex); }

        /// <summary>
        /// Change the special state of this cell.
        /// </summary>
        /// <param name="newSpecialState">New special state to set on the cell.</param>
        /// <param name="newSpecialData">Data of the new special state.</param>
        public void ChangeCellSpecialState(GameEnums.CellSpecialState newSpecialState, CellSpecialStateData newSpecialData = null) { m_grid.ChangeCellSpecialState(id, newSpecialState, newSpecialData); }

        /// <summary>
        /// Is this cell free to draw for a color with given test flags.
        /// </summary>
        /// <param name="colorIndex">Color to test.</param>
        /// <param name="flags">Flags for the test.</param>
        /// <returns>True if the cell can be drawn, false if not.</returns>
        public bool IsFreeToDraw(byte colorIndex, CellModel.FreeFlags flags = CellModel.FreeFlags.None) { return m_grid.IsCellFreeToDraw(id, colorIndex, flags); }

        /// <summary>
        /// Can this cell no longer be seen by the player for a specific color.
        /// </summary>
        /// <param name="colorIndex">Color to test.</param>
        /// <returns>True if the cell can't be seen by the player for this color, false if not.</returns>
        public bool IsVisiblyDead(byte colorIndex) { return m_grid.IsCellVisiblyDead(id, colorIndex); }

        /// <summary>
        /// Is this cell a bomb, and get bomb information if it is.
        /// </summary>
        /// <param name="bombType">Special state of the cell.</param>
        /// <param name="bombData">Bomb data of the cell, null if not a bomb.</param>
        /// <returns>True if the cell is a bomb, false if not.</returns>
        public bool HasBomb(out GameEnums.CellSpecialState bombType, out BombData bombData) { return m_grid.HasBombOnCell(id, out bombType, out bombData); }

        /// <summary>
        /// Get the cell state for a draw for a specific color.
        /// </summary>
        /// <param name="colorIndex">Color to test.</param>
        /// <returns>The type of draw currently representing this cell.</returns>
        public GameEnums.CellState GetCellStateForColor(byte colorIndex) { return m_grid.GetCellStateForColor(id, colorIndex); }
    }
}

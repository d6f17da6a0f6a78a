namespace Solver
{
    /// <summary>
    /// Class representing a clue on the grid for a <see cref="Solver"/>.
    /// </summary>
    public class Clue
    {
        /// <summary>
        /// Grid instance containing this clue.
        /// </summary>
        private readonly Grid m_grid;

        /// <summary>
        /// Element corresponding to the color represented by the clue.
        /// </summary>
        private readonly byte m_colorIndex;

        /// <summary>
        /// Is it a clue on a row or a column ?
        /// </summary>
        private readonly bool m_isInRow;

        /// <summary>
        /// Index of the row or column where the clue is.
        /// </summary>
        private readonly int m_sequenceIndex;

        /// <summary>
        /// Index of the clue in its row or column.
        /// </summary>
        private readonly int m_clueIndex;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="a_grid">Grid instance containing this clue.</param>
        /// <param name="a_colorIndex">Color index where the clue is.</param>
        /// <param name="a_isRow">Is it a clue on a row or a column ?</param>
        /// <param name="a_sequenceIndex">Index of the row or column where the clue is.</param>
        /// <param name="a_clueIndex">Index of the element inside its containing array.</param>
        internal Clue(Grid a_grid, byte a_colorIndex, bool a_isRow, int a_sequenceIndex, int a_clueIndex)
        {
            // A clue is only a key of five coordinates; its value, cells and done state are looked
            // up in the grid on each access.
            m_grid = a_grid;
            m_colorIndex = a_colorIndex;
            m_isInRow = a_isRow;
            m_sequenceIndex = a_sequenceIndex;
            // The clue index counts from left to right in a row and from top to bottom in a
            // column.
            m_clueIndex = a_clueIndex;
        }

        /// <summary>
        /// Is this clue done ?
        /// </summary>
        public bool isDone { get { return m_grid.IsClueDone(m_colorIndex, m_isInRow, m_sequenceIndex, m_clueIndex); } }

        /// <summary>
        /// Is the clue hidden (can't evaluate its value by the neighborhood).
        /// </summary>
        public bool isHidden { get { return m_grid.IsClueHidden(m_colorIndex, m_isInRow, m_sequenceIndex, m_clueIndex); } }

        /// <summary>
        /// Is the clue hidden (hide clue special state).
        /// </summary>
        public bool isSetAsHidden { get { return m_grid.IsClueSetAsHidden(m_colorIndex, m_isInRow, m_sequenceIndex, m_clueIndex); } }

        /// <summary>
        /// Value of the clue.
        /// </summary>
        public int value { get { return m_grid.GetClueValue(m_colorIndex, m_isInRow, m_sequenceIndex, m_clueIndex); } }

        /// <summary>
        /// First cell represented by this clue.
        /// </summary>
        public Cell firstCell { get { return m_grid.GetClueFirstCell(m_colorIndex, m_isInRow, m_sequenceIndex, m_clueIndex); } }

        /// <summary>
        /// Last cell represented by this clue.
        /// </summary>
        public Cell lastCell { get { return m_grid.GetClueLastCell(m_colorIndex, m_isInRow, m_sequenceIndex, m_clueIndex); } }
    }
}

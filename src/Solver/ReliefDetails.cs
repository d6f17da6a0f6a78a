/*
 * Tracks, for each cell, the lowest move index that reached it and that move's details. Drawn
 * cells start at 0 with no details, and other cells start at -1. SetCellInformation replaces an
 * entry when it has no details yet or the new index is lower. It returns true only on the first
 * time details are set.
 */
namespace Solver
{
    internal class ReliefDetails
    {
        private readonly GridModelWrapper m_gridModel;
        internal GridModelWrapper gridModel { get { return m_gridModel; } }

        private readonly int[] m_minimumMoves;
        internal int[] minimumMoves { get { return m_minimumMoves; } }
        private readonly MoveDetails[] m_moveDetails;
        internal MoveDetails[] moveDetails { get { return m_moveDetails; } }

        internal ReliefDetails(GridModelWrapper gridModel)
        {
            m_gridModel = gridModel;

            int cellCount = gridModel.cellCount;
            m_minimumMoves = new int[cellCount];
            m_moveDetails = new MoveDetails[cellCount];

            for (int cellIndex = 0; cellIndex < cellCount; ++cellIndex)
            {
                CellModelWrapper cell = gridModel.GetCell(cellIndex);
                // A drawn cell still has null details, so its first SetCellInformation call is
                // accepted whatever the move index.
                m_minimumMoves[cellIndex] = (cell.isDrawn == true) ? 0 : -1;
                m_moveDetails[cellIndex] = null;
            }
        }

        internal bool SetCellInformation(int cellIndex, int moveIndex, MoveDetails moveDetails)
        {
            bool firstRelief = false;

            // Example: a cell at -1 gets (5, a), stores 5 and returns true. It then gets (3, b),
            // stores 3 and returns false. Finally (7, c) is ignored and returns false.
            if (m_moveDetails[cellIndex] == null || moveIndex < m_minimumMoves[cellIndex])
            {
                firstRelief = (m_moveDetails[cellIndex] == null);

                m_minimumMoves[cellIndex] = moveIndex;
                m_moveDetails[cellIndex] = moveDetails;
            }

            return firstRelief;
        }
    }
}

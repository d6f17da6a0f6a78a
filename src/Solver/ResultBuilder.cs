/*
 * Collects a solver run's moves in push order, alongside the tactic pool and a color change
 * counter that starts at zero. Each read of moves returns a new array.
 */
using System.Collections.Generic;

namespace Solver
{
    internal class ResultBuilder
    {
        /// <summary>
        /// A new array is built on every access, so callers can keep it without seeing later
        /// pushes.
        /// </summary>
        internal MoveDetails[] moves { get { return m_moves.ToArray(); } }

        internal readonly TacticPoolList tacticPool;
        internal int colorChangeCounter;

        internal ResultBuilder(TacticPoolList a_tacticPool)
        {
            tacticPool = a_tacticPool;

            colorChangeCounter = 0;
            m_moves = new List<MoveDetails>();
        }

        internal void PushMove(MoveDetails move)
        {
            m_moves.Add(move);
        }

        private readonly List<MoveDetails> m_moves;
    }
}

/*
 * Exposes a Clue's done and hidden flags and its value through the Wrapper base. It also wraps the
 * clue's first and last cells once, at construction, as read-only cell wrappers, whatever
 * a_isReadOnly is.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solver
{
    class ClueModelWrapper : Wrapper<Clue>
    {
        internal readonly CellModelWrapper firstCell;
        internal readonly CellModelWrapper lastCell;

        internal ClueModelWrapper(Clue a_clueModel, bool a_isReadOnly) : base(a_clueModel, a_isReadOnly)
        {
            firstCell = new CellModelWrapper(a_clueModel.firstCell, true);
            // A value of 1 makes lastCell the same wrapper object as firstCell, so the two compare
            // equal by reference.
            lastCell = (a_clueModel.value == 1 ?
                firstCell : new CellModelWrapper(a_clueModel.lastCell, true));
        }

        internal bool isDone
        {
            get { return m_instance.isDone; }
        }

        internal bool isHidden
        {
            get { return m_instance.isHidden; }
        }

        internal bool isSetAsHidden
        {
            get { return m_instance.isSetAsHidden; }
        }

        internal int value
        {
            get { return m_instance.value; }
        }
              
    }
}

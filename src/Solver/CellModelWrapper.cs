/*
 * Exposes a Cell through the Wrapper base, forwarding the id, drawn state and color index, plus
 * the free, visibly-dead and bomb queries, straight to the wrapped instance without changing it.
 * SortById gives an ascending id order for sorting lists of wrappers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solver
{
    class CellModelWrapper : Wrapper<Cell>
    {
        internal CellModelWrapper(Cell a_cellModel, bool a_isReadOnly) : base(a_cellModel, a_isReadOnly) { }

        internal int id
        {
            get { return m_instance.id; }
        }

        internal bool isDrawn
        {
            get { return m_instance.isDrawn; }
        }

        internal byte colorIndex
        {
            get { return m_instance.colorIndex; }
        }

        internal bool IsCellFree(byte colorIndex, CellModel.FreeFlags flags = CellModel.FreeFlags.None)
        {
            return m_instance.IsFreeToDraw(colorIndex, flags);
        }

        internal bool IsVisiblyDead(byte colorIndex)
        {
            return m_instance.IsVisiblyDead(colorIndex);
        }

        internal bool HasBomb(out GameEnums.CellSpecialState bombType, out BombData bombData)
        {
            return m_instance.HasBomb(out bombType, out bombData);
        }

        /// <summary>
        /// Returns the id difference, which is negative when operand1 has the smaller id; ids 3 and
        /// 7 give -4, so operand1 sorts first.
        /// </summary>
        static internal int SortById(CellModelWrapper operand1, CellModelWrapper operand2)
        {
            return operand1.id - operand2.id;
        }

    }
}

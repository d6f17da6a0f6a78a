/*
 * Forwards the layout system's horizontal and vertical passes on this self-controller to
 * subscribers, passing false for horizontal and true for vertical.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class CanvasLayoutSelfController : MonoBehaviour, ILayoutSelfController
{
    public delegate void OnLayoutReadyDelegate(bool bVertical);
    private OnLayoutReadyDelegate m_onLayoutReady;

    public void AddLayoutReadyCallback(OnLayoutReadyDelegate cbk)
    {
        // Delegates combine, so adding the same callback twice invokes it twice, and one removal
        // takes away one copy.
        m_onLayoutReady += cbk;
    }

    public void RemoveLayoutReadyCallback(OnLayoutReadyDelegate cbk)
    {
        m_onLayoutReady -= cbk;
    }

    #region ILayoutController implementation
    public void SetLayoutVertical()
    {
        if (m_onLayoutReady != null)
            m_onLayoutReady(true);
    }

    public void SetLayoutHorizontal()
    {
        if (m_onLayoutReady != null)
            m_onLayoutReady(false);
    }
    #endregion
}

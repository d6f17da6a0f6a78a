using UnityEngine;

/// <summary>
/// Forwards UI button events to at most one assigned callback per kind.
/// </summary>
public class ButtonEvents : MonoBehaviour {

    /// <summary>Callback by number</summary>
    /// <param name="nNum">Number of button clicked passed as a parameter</param>
    public delegate void OnButtonId(int nNum);
    public OnButtonId m_onButtonIdCbk;

    /// <summary>Callback by name</summary>
    /// <param name="sName">Name of button gameobject</param>
    public delegate void OnButtonName(string sName);
    public OnButtonName m_onButtonNameCbk;

    /// <summary>
    /// Does nothing when no callback is assigned.
    /// </summary>
    public void OnButtonIdPushed(int nNumButton)
    {
        if (m_onButtonIdCbk != null)
            m_onButtonIdCbk(nNumButton);
    }

    public void OnButtonNamePushed(string sButtonName)
    {
        if (m_onButtonNameCbk != null)
            m_onButtonNameCbk(sButtonName);
    }

    private void Awake()
    {
        // Clears any callback left from serialization so only ones assigned at runtime are called.
        m_onButtonIdCbk = null;
        m_onButtonNameCbk = null;
    }

    private void OnDestroy()
    {
        m_onButtonIdCbk = null;
        m_onButtonNameCbk = null;
    }
}

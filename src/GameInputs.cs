/*
 * Reads touch and keyboard input once per frame and passes it to the delegates that other code
 * sets through write-only properties. Only one finger is tracked at a time. Its presses, holds and
 * releases are reported as MouseInputType values with a screen position. Three keys are mapped to
 * solver commands. Nothing is dispatched until the matching delegate is set.
 */
using UnityEngine;

public class GameInputs : MonoBehaviour
{
    #region Defines/Enums
    public enum MouseInputType { Press, On, Release, Count }
    public enum KeyboardInput { SolveNextStep, Solve, SolveReliefMap, Count }
    #endregion

    #region Delegates
    public delegate void MouseInputEvent(MouseInputType type, Vector3 vPos);
    public delegate void KeyboardInputEvent(KeyboardInput key);
    #endregion

    #region Members
    MouseInputEvent m_mouseDlg;
    KeyboardInputEvent m_keyboardDlg;

    /// <summary>
    /// Holds the fingerId of the tracked touch, or -1 when no touch is being tracked.
    /// </summary>
    int m_nTouchId = -1;
    #endregion

    #region Properties
    public MouseInputEvent mouseDlg { set { m_mouseDlg = value; } }
    public KeyboardInputEvent keyboardDlg { set { m_keyboardDlg = value; } }
    #endregion

    #region Unity Methods
    void Update()
    {
        CheckMouseInput();
        CheckKeyboardInput();
    }
    #endregion

    #region Methods
    void CheckMouseInput()
    {
        // Count means "no event". With no touches in a frame, nothing is sent.
        MouseInputType eInputType = MouseInputType.Count;
        Vector3 vPos = Vector3.zero;
        int nTouchAmount = Input.touchCount;
        bool bTouchInput = nTouchAmount > 0;
        if (bTouchInput)
        {
            eInputType = MouseInputType.On;
            for (int i = 0; i < nTouchAmount; i++)
            {
                var touch = Input.GetTouch(i);
                // The first touch that begins while no finger is tracked becomes the tracked one
                // and produces Press. While a tracked finger is present, other fingers are
                // ignored.
                if ((m_nTouchId == -1) && (touch.phase == TouchPhase.Began))
                {
                    eInputType = MouseInputType.Press;
                    m_nTouchId = touch.fingerId;
                }
                if (touch.fingerId == m_nTouchId)
                {
                    vPos = touch.position;
                    // An ended or canceled tracked touch gives Release and frees the slot for the
                    // next Began touch. When touches exist but none is tracked, an On event still
                    // goes out with a zero position.
                    if ((touch.phase == TouchPhase.Ended) || (touch.phase == TouchPhase.Canceled))
                    {
                        eInputType = MouseInputType.Release;
                        m_nTouchId = -1;
                    }
                }
            }
        }
        if ((eInputType != MouseInputType.Count) && (m_mouseDlg != null))
            m_mouseDlg(eInputType, vPos);
    }
    /// <summary>
    /// Each key is tested on its own, so several commands can fire in the same frame, in the order
    /// Z, E, M.
    /// </summary>
    public void CheckKeyboardInput()
    {
        if (m_keyboardDlg != null)
        {
            if (Input.GetKeyDown(KeyCode.Z))
                m_keyboardDlg(KeyboardInput.SolveNextStep);
            if (Input.GetKeyDown(KeyCode.E))
                m_keyboardDlg(KeyboardInput.Solve);
            if (Input.GetKeyDown(KeyCode.M))
                m_keyboardDlg(KeyboardInput.SolveReliefMap);
        }
    }
    #endregion
}

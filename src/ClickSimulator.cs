using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class ClickSimulator : MonoBehaviour
{
    private bool m_bIsSimulOn = false;

    /// <summary>
    /// Shared by all instances; the last SetCursorPosition wins.
    /// </summary>
    static private Vec2i s_v2iPos;

    #region Cursor Control API
    /// <summary>
    /// Launch the simulator of clicks in the lift III game 
    /// </summary>
    public void LaunchTest()
    {
        // CheckSimuRoutine must start first so m_bIsSimulOn is already true when the click loop
        // tests it.
        StartCoroutine(CheckSimuRoutine());
        StartCoroutine(ClickSimuRoutine());
    }

    /// <summary>
    /// Get the touch position (not tracked, always zero)
    /// </summary>
    /// <returns>Zero vector</returns>
    static public Vector2 GetCursorPosition()
    {
        return Vector2.zero;
    }

    /// <summary>
    /// Set the touch position (but do not touch yet)
    /// </summary>
    /// <param name="nX">X coordinate in screen space (1:1 ratio screen resolution)</param>
    /// <param name="nY">Y coordinate in screen space (1:1 ratio screen resolution)</param>
    static public void SetCursorPosition(int nX, int nY)
    {
        s_v2iPos = new Vec2i(nX, nY);
    }

    /// <summary>
    /// Press the mouse/touch on the current position
    /// </summary>
    static public void TouchDown()
    {
        Debug.Log("TouchDown " + s_v2iPos);
        // Calls the Android plugin directly; on other platforms the Java class lookup is expected
        // to fail.
        OnTouchDown(s_v2iPos.x, s_v2iPos.y);
    }

    /// <summary>
    /// Release mouse/touch on the current position
    /// </summary>
    static public void TouchUp()
    {
        OnTouchUp(s_v2iPos.x, s_v2iPos.y);
    }

    /// <summary>
    /// Checks if the simulator has to be aborted
    /// </summary>
    /// <returns>True if it has to be aborted</returns>
    public bool CheckAbort()
    {
        // Always false, so the simulation runs until the object is disabled or destroyed.
        return false;
    }
    #endregion

    #region Simulator
    private IEnumerator ClickSimuRoutine()
    {
        Vector3 v3MouseTopLeft = Vector3.zero;
        Vector3 v3MouseBottomRight = Vector3.one;

        // Full screen in pixels; the top-left and bottom-right names do not match Unity's
        // bottom-left origin.
        v3MouseBottomRight = new Vector3(Screen.width, Screen.height, 0);

        Debug.Log("RangeX[" + v3MouseTopLeft.x + "," + v3MouseBottomRight.x + "]");
        Debug.Log("RangeY[" + v3MouseTopLeft.y + "," + v3MouseBottomRight.y + "]");

        Debug.Log("Test started!");
        Debug.Log("Battery level " + GetBatteryLevel());
        while (m_bIsSimulOn)
        {
            // Float range cast to int, so x covers 0 to Screen.width - 1.
            int nX = (int)Random.Range(v3MouseTopLeft.x, v3MouseBottomRight.x);
            int nY = (int)Random.Range(v3MouseTopLeft.y, v3MouseBottomRight.y); 
            SetCursorPosition(nX, nY);

            TouchDown();
            // Holds the touch for one frame, then waits one frame before the next tap.
            yield return null;
            TouchUp();

            yield return null;
        }

        Debug.Log("Test aborted!");
    }

    private IEnumerator CheckSimuRoutine()
    {
        m_bIsSimulOn = true;
        while (CheckAbort() == false)
        {
            yield return null;
        }
        m_bIsSimulOn = false;
    }
    #endregion

    #region Android Plugin
    /// <summary>
    /// Touch the screen at the required pixel position
    /// </summary>
    /// <param name="nX">X coordinate in screen space (1:1 ratio screen resolution)</param>
    /// <param name="nY">Y coordinate in screen space (1:1 ratio screen resolution)</param>
    static public void OnTouchDown(int nX, int nY)
    {
        // Each call builds a new plugin instance bound to the current activity; using blocks
        // release the Java references.
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                using (AndroidJavaObject jPluginInstance = new AndroidJavaObject("net.zenlevel.touchsimu.TouchSimuPlugin", jo))
                {
                    jPluginInstance.Call("OnTouchDown", nX, nY);
                }
            }
        }
    }

    /// <summary>
    /// Release the screen at the required pixel position
    /// </summary>
    /// <param name="nX">X coordinate in screen space (1:1 ratio screen resolution)</param>
    /// <param name="nY">Y coordinate in screen space (1:1 ratio screen resolution)</param>
    static public void OnTouchUp(int nX, int nY)
    {
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                using (AndroidJavaObject jPluginInstance = new AndroidJavaObject("net.zenlevel.touchsimu.TouchSimuPlugin", jo))
                {
                    jPluginInstance.Call("OnTouchUp", nX, nY);
                }
            }
        }
    }

    static public float GetBatteryLevel()
    {
        // Off Android the battery level is reported as full (1).
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (AndroidJavaObject jPluginInstance = new AndroidJavaObject("net.zenlevel.touchsimu.TouchSimuPlugin", jo))
                    {
                        return jPluginInstance.Call<float>("GetBatteryPct");
                    }
                }
            }
        }
        return 1;
    }
    #endregion
}

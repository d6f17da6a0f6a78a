/*
 * Receives animation events. TriggerEvent forwards a method name, optionally with one parameter
 * after a '%', to m_script through SendMessage. DestroyMe destroys the chosen object, or this one
 * if none is set.
 */
using System;
using UnityEngine;

public class AnimationEvents : MonoBehaviour
{
    public MonoBehaviour m_script = null;
    public GameObject m_goToDestroy = null;

    public void TriggerEvent(string sMethod)
    {
        string sParam = null;
        if (sMethod.Contains("%"))
        {
            // For "Open%Shop" this sends Open with "Shop"; anything after a second '%' is dropped,
            // and with no '%' the parameter is null.
            string[] aParams = sMethod.Split('%');
            if (aParams != null && aParams.Length > 1)
            {
                sMethod = aParams[0];
                sParam = aParams[1];
            }
        }

        if (m_script != null)
        {
            m_script.SendMessage(sMethod, sParam);
        }
    }

    public void DestroyMe()
    {
        if (m_goToDestroy == null)
        {
            Destroy(gameObject);
        }
        else
        {
            Destroy(m_goToDestroy);
        }
    }
}

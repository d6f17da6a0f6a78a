/*
 * Shows a loading overlay after an optional delay and, when a duration is given, asks the game to
 * hide it later, with input blocked while the overlay exists. Awake hides the visuals and disables
 * the event system. Init starts a coroutine that waits fDelay, reveals the background, icon and
 * text while hiding the debug line, then waits fDuration before calling HideLoading. OnDestroy
 * turns input back on.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class LoadingMenu : GameMenu
{
    public GameObject m_goIcon;
    public TextMeshProUGUI m_txtLoading;
    public TextMeshProUGUI m_txtDebug;

    float m_fDelay = 0f;
    float m_fMaxDuration = 30f;

    public void Init(float fDelay, float fDuration, string sDebug)
    {
        m_fDelay = fDelay;
        m_fMaxDuration = fDuration;

        m_txtDebug.text = sDebug;

        StartCoroutine(LaunchLoadingRoutine(m_fDelay, m_fMaxDuration));
    }

    public override bool OnBackButton()
    {
        return false;
    }

    IEnumerator LaunchLoadingRoutine(float fDelay, float fDuration)
    {
        if(fDelay > 0)
        {
            yield return new WaitForSeconds(fDelay);
        }

        m_imgBkg.gameObject.SetActive(true);
        m_goIcon.SetActive(true);
        m_txtLoading.gameObject.SetActive(true);
        m_txtDebug.gameObject.SetActive(false);

        // A duration of zero or less leaves the overlay up until something else removes it.
        if (fDuration>0)
        {
            yield return new WaitForSeconds(fDuration);
            m_pGame.HideLoading();
        }

    }

    protected override void Awake()
    {
        base.Awake();

        m_imgBkg.gameObject.SetActive(false);
        m_goIcon.SetActive(false);
        m_txtLoading.gameObject.SetActive(false);
        m_pGame.SetEventSystemEnabled(false);
    }

    protected override void OnDestroy()
    {
        if (m_pGame != null)
        {
            m_pGame.SetEventSystemEnabled(true);
        }

        base.OnDestroy();
    }
}

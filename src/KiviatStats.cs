/*
 * Animates a Kiviat diagram to the graph values during the stats refresh, easing through the base
 * class curve, and holds the refresh coroutine until the animation's end callback clears the
 * waiting flag.
 */
using System.Collections;
using UnityEngine;

public class KiviatStats : StatsItem
{
    [SerializeField]
    private KiviatDiagram m_diagram;

    [SerializeField]
    private float m_animTime = 1.0f;

    private bool m_bIsWaiting;


    protected override void Awake()
    {
        base.Awake();
        m_diagram.animationInterpolationDlg = GetKiviatCoeff;
    }

    #region EVENT_HANDLER

    private void OnEndKiviatAnimation()
    {
        m_bIsWaiting = false;
    }

    #endregion

    protected override IEnumerator RefreshSubRoutine()
    {
        m_bIsWaiting = true;
        m_diagram.UpdateValuesWithAnimation(m_fGraphsValues, m_animTime, OnEndKiviatAnimation);
        while (m_bIsWaiting)
        {
            yield return null;
        }
    }

    private float GetKiviatCoeff(float f)
    {
        return GetCurveCoeff(f);
    }
}

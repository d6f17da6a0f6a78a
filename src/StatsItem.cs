/*
 * Runs a stats item's refresh animation: Refresh marks it in progress, runs RefreshSubRoutine
 * (subclasses override it; the default waits one frame), then calls the end action with the given
 * part and marks it Done. Init stores the value arrays subclasses display.
 */
using System;
using System.Collections;
using UnityEngine;

public class StatsItem : MonoBehaviour
{
    public enum AnimState
    {
        wait,
        inProgress,
        Done,
    }

    private RectTransform m_rtSelf;
    private AnimState m_AnimState = AnimState.wait;

    [SerializeField]
    private AnimationCurve m_curve;

    protected float[] m_fGraphsValues;
    protected float[] m_fTextsValues;

    #region Properties
    public AnimState animState
    {
        get { return m_AnimState; }
    }
    #endregion

    #region METHODS

    protected virtual void Awake()
    {
        m_rtSelf = lwTools.GetComponentSafe<RectTransform>(gameObject);
    }

    public virtual void Init(float[] graphValues, float[] textValues)
    {
        m_fGraphsValues = graphValues;
        m_fTextsValues = textValues;
    }

    public bool CheckClipping(RectTransform rContainer)
    {
        return SelreniaTools.Overlap(rContainer, m_rtSelf, 0);
    }

    public void Refresh(Action<StatsMenu.StatsParts> onEndAction, StatsMenu.StatsParts statsParts)
    {
        m_AnimState = AnimState.inProgress;
        StartCoroutine(RefreshRoutine(onEndAction, statsParts));
    }

    /// <summary>
    /// Falls back to m_curve; with no curve at all, f is returned unclamped, otherwise it is
    /// clamped first, so 1.3 is evaluated at 1.
    /// </summary>
    protected float GetCurveCoeff(float f, AnimationCurve curve = null)
    {
        if (curve == null)
        {
            curve = m_curve;
        }

        if (curve == null)
        {
            return f;
        }

        f = Mathf.Clamp01(f);
        return curve.Evaluate(f);
    }

    IEnumerator RefreshRoutine(Action<StatsMenu.StatsParts> onEndAction, StatsMenu.StatsParts statsParts)
    {
        yield return StartCoroutine(RefreshSubRoutine());

        if (onEndAction != null)
        {
            onEndAction(statsParts);
        }

        // Done is set only after the end action has run.
        m_AnimState = AnimState.Done;
    }

    protected virtual IEnumerator RefreshSubRoutine()
    {
        yield return null;
    }

    #endregion
}

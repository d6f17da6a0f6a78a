/*
 * Shows the soft currency count with a "+" prefix, using ScoreCounterBase's digit animation. While
 * enabled it listens to the statistics soft-currency event and passes totals to SetNewScore. When
 * the digit count grows, the prefix moves at once to its new slot. When it shrinks, the prefix
 * waits until the digit being removed is destroyed. It also spawns effects on grid cells that fly
 * toward a target and are tracked so that disabling can destroy them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoftCurrencyBoostCounter : ScoreCounterBase
{
    [SerializeField]
    private GameObject m_cellFxPrefab;
    [SerializeField]
    private RectTransform m_fxTargetTransform;

    static readonly int ms_isUpdatingAnimationBoolean = Animator.StringToHash("IsUpdating");

    Animator m_animator;
    Coroutine m_counterRoutine;
    bool m_isValueUpdated;
    RectTransform m_prefixValue;
    List<PowerUpSoftCurrencyBoostFx> m_fxInstances;

    /// <summary>
    /// Holds the animator of the digit being removed after a shrink, or null when no move is
    /// pending.
    /// </summary>
    Animator m_animatorToWatchForPrefix;
    Vector2 m_v2NewPrefixPosition;

    protected override void Awake()
    {
        base.Awake();
        m_animator = GetComponent<Animator>();
        m_fxInstances = new List<PowerUpSoftCurrencyBoostFx>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        ConnectToStatistics();
    }

    protected override void OnDisable()
    {
        DisconnectFromStatistics();

        for(int fxIndex = 0; fxIndex < m_fxInstances.Count; ++fxIndex)
        {
            // Effects still animating are destroyed here and the list is emptied, so the
            // coroutines finding them no longer matters.
            GameObject.Destroy(m_fxInstances[fxIndex].gameObject);
        }
        m_fxInstances.Clear();

        base.OnDisable();
    }

    protected override int GetInitialScore()
    {
        return lwSingletonMonoBehaviour<GameSingleton>.instance.stats.nSoftCurrencyCount;
    }
    
    protected override void UpdateInitScore(byte nDigitCount)
    {
        m_prefixValue = CreateDigitTextObject(nDigitCount, "+");
    }
    
    protected override void OnStartUpdateScore()
    {
        base.OnStartUpdateScore();
        m_animator.SetBool(ms_isUpdatingAnimationBoolean, true);
    }
    protected override void OnStopUpdateScore()
    {
        m_animator.SetBool(ms_isUpdatingAnimationBoolean, false);

        base.OnStopUpdateScore();
    }

    protected override void UpdateDigitCount(byte nOldScoreDigitCount, byte nNewScoreDigitCount)
    {
        // The position is always computed, but it is applied here only when the count grows, for
        // example from 99 to 100.
        m_v2NewPrefixPosition = GetDigitPosition(nNewScoreDigitCount);

        if(nOldScoreDigitCount != nNewScoreDigitCount && nNewScoreDigitCount > nOldScoreDigitCount)
        {
            m_prefixValue.parent.localPosition = m_v2NewPrefixPosition;
        }

        // Clears any move pending from an earlier shrink, because the new position replaces it.
        m_animatorToWatchForPrefix = null;
    }

    protected override void OnEndDigitAnim(byte nOldScoreDigitCount, byte nNewScoreDigitCount, Animator animator)
    {
        if(nOldScoreDigitCount != nNewScoreDigitCount && nNewScoreDigitCount < nOldScoreDigitCount)
        {
            // On a shrink, for example from 100 to 99, the move is put off until
            // BeforeDestroyDigit sees this animator's digit.
            m_animatorToWatchForPrefix = animator;
        }
    }

    protected override void BeforeDestroyDigit(byte digitIndex, Animator animator)
    {
        if(m_animatorToWatchForPrefix == animator)
        {
            m_prefixValue.parent.localPosition = m_v2NewPrefixPosition;
        }
    }

    void ConnectToStatistics()
    {
        lwSingletonMonoBehaviour<GameSingleton>.instance.stats.onSoftCurrencyUpdated += OnSoftCurrencyUpdated;
    }
    void DisconnectFromStatistics()
    {
        //on quit, GameSingleton may already have been destroyed
        if(lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid() && lwSingletonMonoBehaviour<GameSingleton>.instance.save != null)
        {
            lwSingletonMonoBehaviour<GameSingleton>.instance.stats.onSoftCurrencyUpdated -= OnSoftCurrencyUpdated;
        }
    }
    void OnSoftCurrencyUpdated(int oldScore, int newScore)
    {
        SetNewScore(newScore);
    }

    void OnPowerUpActivated(int cellId)
    {
        // Finds the cell's view through the current level view, so a level view must be active.
        CellView cellView = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelView.gridView.cellArray.GetCell(cellId);
        StartCoroutine(DisplayFxRoutine(cellView));
    }

    IEnumerator DisplayFxRoutine(CellView cellView)
    {
        GameObject fxInstance = GameObject.Instantiate(m_cellFxPrefab);
        fxInstance.transform.SetParent(cellView.transform);
        fxInstance.transform.localPosition = Vector3.zero;
        fxInstance.transform.localRotation = Quaternion.identity;
        fxInstance.transform.localScale = Vector3.one;
        PowerUpSoftCurrencyBoostFx fxComponent = fxInstance.GetComponent<PowerUpSoftCurrencyBoostFx>();
        m_fxInstances.Add(fxComponent);

        // The effect's destination is placed at the target's world position when it spawns, and it
        // is not updated after that.
        fxComponent.destinationTransform.position = m_fxTargetTransform.position;

        Animator animator = fxInstance.GetComponent<Animator>();
        // Waiting a frame lets the Animator enter its first state before its state info is read.
        yield return null; // 1 frame to be sure

        bool hasAnimationEnded = false;
        while(!hasAnimationEnded)
        {
            // Layer 0 counts as finished only outside a transition and with normalizedTime at 1 or
            // more, so a looping state runs until the effect is destroyed elsewhere.
            if(!animator.IsInTransition(0))
            {
                AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                if(stateInfo.normalizedTime >= 1.0f)
                {
                    hasAnimationEnded = true;
                }
            }
            yield return null;
        }

        m_fxInstances.Remove(fxComponent);
        GameObject.Destroy(fxInstance);
    }
}

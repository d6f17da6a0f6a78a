/*
 * Staggers the start of child animations. On each enable it fires OnStart on each child's Animator
 * in child order, waiting m_offsetInSeconds between them. Disabling stops the sequence partway,
 * and enabling again restarts from the first child.
 */
using System.Collections;
using UnityEngine;

public class OpenRewardMenu_TimeActivator : MonoBehaviour
{
    [SerializeField] private float m_offsetInSeconds;

    private Coroutine m_activationRoutine;

    static private readonly int ms_onStartAnimationTrigger = Animator.StringToHash("OnStart");

    private void OnEnable()
    {
        m_activationRoutine = StartCoroutine(ActivationRoutine());
    }

    private void OnDisable()
    {
        if (m_activationRoutine != null)
        {
            StopCoroutine(m_activationRoutine);
            m_activationRoutine = null;
        }
    }

    private IEnumerator ActivationRoutine()
    {
        int transformIndex = 0;
        // childCount is read again each pass.
        while (transformIndex < transform.childCount)
        {
            GameObject childObject = transform.GetChild(transformIndex).gameObject;
            Animator animator = childObject.GetComponent<Animator>();
            animator.SetTrigger(ms_onStartAnimationTrigger);

            // The wait also follows the last child, so the routine ends one offset after its final
            // trigger.
            yield return new WaitForSeconds(m_offsetInSeconds);
            transformIndex++;
        }

        m_activationRoutine = null;
    }
}

/*
 * An animator state behaviour that, on entering its state, replays the same state on the same
 * layer from a random normalized time between 0.01 and 1.01. After the first jump, later entries
 * jump again only when they begin at normalized time 0.
 */
using UnityEngine;

public class lwRandomPlayTimeStateMachineBehaviour : StateMachineBehaviour
{
    private bool m_bDone = false;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if ((Mathf.Approximately(stateInfo.normalizedTime, 0.0f)) || (!m_bDone))
        {
            m_bDone = true;
            animator.Play(stateInfo.shortNameHash, layerIndex, Random.Range(0.01f, 1.01f));
        }
    }
}

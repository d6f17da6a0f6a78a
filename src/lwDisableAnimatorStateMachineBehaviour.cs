/*
 * An animator state behaviour that switches the Animator component off when its state is entered
 * or left, as m_policy selects. The game object and its other components stay active.
 */
using UnityEngine;

public class lwDisableAnimatorStateMachineBehaviour : StateMachineBehaviour
{
    private enum Policy
    {
        OnEnter,
        OnExit,
    }

    [SerializeField] private Policy m_policy;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (m_policy == Policy.OnEnter)
        {
            animator.enabled = false;
        }
    }

    // OnEnter on transition doesn't wait for animations completion => OnStateExit will not be called.
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (m_policy == Policy.OnExit)
        {
            animator.enabled = false;
        }
    }
}

/*
 * An animator state behaviour that destroys the animator's whole game object, children included,
 * when its state is entered or left, as m_policy selects. Unity performs the destruction after the
 * current update rather than at once.
 */
using UnityEngine;

public class lwDestroyObjectStateMachineBehaviour : StateMachineBehaviour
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
            Destroy(animator.gameObject);
        }
    }

    // OnEnter on transition doesn't wait for animations completion => OnStateExit will not be called.
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (m_policy == Policy.OnExit)
        {
            Destroy(animator.gameObject);
        }
    }
}

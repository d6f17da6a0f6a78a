/*
 * An animator state behaviour that deactivates the animator's game object, and with it its
 * children, when the state is entered or left, as m_policy selects. Reactivating the object is
 * left to other code.
 */
using UnityEngine;

public class lwDisableObjectStateMachineBehaviour : StateMachineBehaviour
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
            animator.gameObject.SetActive(false);
        }
    }

    // OnEnter on transition doesn't wait for animations completion => OnStateExit will not be called.
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (m_policy == Policy.OnExit)
        {
            animator.gameObject.SetActive(false);
        }
    }
}

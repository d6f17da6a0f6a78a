/*
 * An animator state behaviour that, on entering or on leaving its state as m_policy selects, calls
 * SendMessageUpwards with the method name in m_sFunction. A method of that name on the animator's
 * object or any of its parents then runs.
 */
using UnityEngine;

public class lwAnimatorEvent : StateMachineBehaviour
{
    private enum Policy
    {
        OnEnter,
        OnExit,
    }

    [SerializeField] private Policy m_policy;
    [SerializeField] public string m_sFunction;


    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (m_policy == Policy.OnEnter)
        {
            animator.SendMessageUpwards(m_sFunction);
        }
    }

    // OnEnter on transition doesn't wait for animations completion => OnStateExit will not be called.
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (m_policy == Policy.OnExit)
        {
            animator.SendMessageUpwards(m_sFunction);
        }
    }
}

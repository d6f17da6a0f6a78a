/*
 * An animator state behaviour that removes the Canvas component from the animator's own object
 * when the state is entered or left, as m_policy selects. The object and its other components
 * remain.
 */
using UnityEngine;

public class lwDestroyCanvasStateMachineBehaviour : StateMachineBehaviour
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
            Canvas canvas = animator.GetComponent<Canvas>();
            // GetComponent looks only at the animator's object, not its children; without a Canvas
            // nothing happens.
            if (canvas != null)
            {
                Destroy(canvas);
            }
        }
    }

    // OnEnter on transition doesn't wait for animations completion => OnStateExit will not be called.
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (m_policy == Policy.OnExit)
        {
            Canvas canvas = animator.GetComponent<Canvas>();
            if (canvas != null)
            {
                Destroy(canvas);
            }
        }
    }
}

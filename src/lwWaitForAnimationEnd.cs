using UnityEngine;

//----------------------------------------------------------------------------
// lwWaitForAnimationEnd
// Yield instruction: waits until the current state of the Animator's first layer
// has played to its end (normalizedTime >= 1) and no transition is running.
// A missing (or destroyed) Animator does not wait.
//----------------------------------------------------------------------------
public class lwWaitForAnimationEnd : CustomYieldInstruction
{
	private Animator m_animator;

	public lwWaitForAnimationEnd( Animator animator )
	{
		m_animator = animator;
	}

	public override bool keepWaiting
	{
		get
		{
			if( m_animator == null )
			{
				return false;
			}
			AnimatorStateInfo stateInfo = m_animator.GetCurrentAnimatorStateInfo( 0 );
			return !( stateInfo.normalizedTime >= 1f && !m_animator.IsInTransition( 0 ) );
		}
	}
}

/*
 * Animator state behaviour that accumulates scaled frame time while its state runs. Once
 * m_duration is reached, it sets the configured trigger on every update until the state is left.
 * Entering the state resets the timer.
 */
using UnityEngine;

public class WaitDurationStateMachineBehavior : StateMachineBehaviour 
{
	[SerializeField] private float m_duration;
	[SerializeField] private string m_triggerName;

	private float m_elapsedTime;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		this.m_elapsedTime = 0.0f;
	}

	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		this.m_elapsedTime += Time.deltaTime;
		
		if (this.m_elapsedTime >= this.m_duration)
		{
			animator.SetTrigger(this.m_triggerName);
		}
	}
}

/*
 * Animator state behaviour that drives a roulette spin through a looping state. Each entry counts
 * a loop, shifts the UIRoulette's slot contents, and sets blur and speed from progress through
 * AnimLoopCount and MaxAnimLoopCount. On the final loop it turns blur off, clears IsActive and
 * picks an end index. On exit with IsActive cleared, it shifts the slots again and resets the
 * speed multiplier to 1.
 */
using UnityEngine;

public class smbRoulette : StateMachineBehaviour
{
	[SerializeField] private AnimationCurve m_speedCurve = new AnimationCurve();
	[SerializeField] private float m_blurEnd = 0.7f;

	static readonly int s_sIsActiveAnimationBoolean = Animator.StringToHash("IsActive");
	static readonly int s_sAnimLoopCountParam = Animator.StringToHash("AnimLoopCount");
	static readonly int s_sMaxAnimLoopCountParam = Animator.StringToHash("MaxAnimLoopCount");
	static readonly int s_sSpeedMultiplyerParam = Animator.StringToHash("SpeedMultiplyer");

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);

		int animLoopCount = animator.GetInteger(s_sAnimLoopCountParam);
		int maxAnimLoopCount = animator.GetInteger(s_sMaxAnimLoopCountParam);
		
		UIRoulette roulette = animator.gameObject.GetComponent<UIRoulette>();
		
		// The final loop is the one where the count reaches max - 1, for example loop 9 of a max
		// of 10. EndIndex is 1, 2 or 3, since the integer Random.Range excludes its upper bound.
		if (animLoopCount >= maxAnimLoopCount - 1)
		{
			roulette.SetBlur(false, true);
			animator.SetBool(s_sIsActiveAnimationBoolean, false);
			animator.SetInteger("EndIndex", Random.Range(1, 4));
		}
		else
		{
			// For example, loop 4 of 10 gives 0.4, so blur stays on below m_blurEnd, which is 0.7
			// by default, and the speed is read from the curve at 0.4.
			float animationPercentage = Mathf.Clamp01((float) animLoopCount / maxAnimLoopCount);
			
			roulette.SetBlur(animationPercentage < m_blurEnd, false);
			animator.SetFloat(s_sSpeedMultiplyerParam, m_speedCurve.Evaluate(animationPercentage));
		}
		roulette.ShiftSlotsContent(animLoopCount);
		
		animator.SetInteger(s_sAnimLoopCountParam, animLoopCount + 1);
	}
	
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// If the animation is not canceled or complete yet, we reset it
		if (animator.GetBool(s_sIsActiveAnimationBoolean) == false)
		{
			int animLoopCount = animator.GetInteger(s_sAnimLoopCountParam);

			UIRoulette roulette = animator.gameObject.GetComponent<UIRoulette>();
			roulette.ShiftSlotsContent(animLoopCount);
			
			animator.SetFloat(s_sSpeedMultiplyerParam, 1);
		}
		
		base.OnStateExit(animator, stateInfo, layerIndex);
	}
}

/*
 * Plays a tutorial step marker's animation for a state, and maps fractional progress to a state.
 */
using UnityEngine;

public class TutoStepElemView : MonoBehaviour
{
	//---------------------------------------------
	// Internal classes
	//---------------------------------------------
	public enum State
	{
		Empty,
		Full,
		Completed,
	}

	//---------------------------------------------
	// Attributes
	//---------------------------------------------
	[SerializeField] private Animator m_animator = null;

	//---------------------------------------------
	// Methods
	//---------------------------------------------
	public static State ConvertProgressIntoState(float fProgress)
	{
		State eState = State.Empty;
		if (fProgress >= 0)
		{
			// Only the fractional part matters: 2.95 gives Completed, 1.5 gives Full, and 3.05 or
			// any negative value gives Empty.
			float fPart = fProgress % 1.0f;
			if (fPart >= 0.9f)
			{
				eState = State.Completed;
			}
			else if (fPart >= 0.1f)
			{
				eState = State.Full;
			}
		}

		return eState;
	}

	public void SetState(State eState)
	{
		// The animator state name is the prefix plus the enum name, such as FTUE_TutoStepFull.
		m_animator.Play("FTUE_TutoStep" + eState);
	}
}

/*
 * Switches a star to its unlocked animation and picks one of three variants at random; a false
 * argument leaves the animator untouched.
 */
using UnityEngine;

public class StarView : MonoBehaviour
{
	public Animator m_animator;

	public void Init(bool bFull)
	{
		if (bFull)
		{
			m_animator.SetBool("StarUnlocked", true);
			// The integer overload of Random.Range excludes its upper bound, so this gives 1, 2 or
			// 3.
			int nNumAnim = Random.Range(0, 3) + 1;
			m_animator.SetBool("Star" + nNumAnim, true);
		}
	}
}

using System.Collections;
using UnityEngine;

/// <summary>
/// Reveal effect whose end is reported by animation events.
/// </summary>
public class CellRevealView : MonoBehaviour
{
	public GameObject m_revealRoot = null;
	private bool m_bIsAnimating = false;

	/// <summary>
	/// Enable / Disable the reveal game object if it exists
	/// </summary>
	/// <param name="bEnable"></param>
	public void Enable(bool bEnable)
	{
		if (m_revealRoot != null)
			m_revealRoot.SetActive(bEnable);
	}

	#region AnimEvent

	/// <summary>
	/// Animation event that releases the waiting reveal routine so its callback runs.
	/// </summary>
	public void OnRevealstartStack()
	{
		m_bIsAnimating = false;
	}

	/// <summary>
	/// Called from animator
	/// </summary>
	public void OnRevealEndAnim()
	{
		Enable(false);
	}

	public void RevealAnimation(System.Action action = null)
	{
		Enable(true);
		StartCoroutine(RevealAnimationRoutine(action));
	}

	#endregion

	public IEnumerator RevealAnimationRoutine(System.Action action = null)
	{
		// The callback waits until OnRevealstartStack fires; without that event it never runs.
		m_bIsAnimating = true;
		while (m_bIsAnimating == true)
			yield return null;
		if (action != null)
			action();
	}
}

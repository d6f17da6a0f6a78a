using UnityEngine;
using System;

[RequireComponent(typeof(Animator))]
public class AnimatorAction : MonoBehaviour
{
	private Animator		m_animator;
	private Action[]		m_cbk;
	private int				m_nAnimIndex;

	public void Play(string sStateName, params Action[] cbk)
	{
		// Each new Play resets the callback index, so the callbacks given to an earlier Play are
		// dropped.
		m_nAnimIndex = 0;
		m_cbk = cbk;
		if (m_animator == null)
			m_animator = GetComponent<Animator>();
		m_animator.Play(sStateName);
	}

	public void AnimationOver()
	{
		// Each animation end runs the next callback in order; a null callback is not skipped, so
		// the later callbacks never run.
		if (m_cbk != null && m_nAnimIndex < m_cbk.Length)
		{
			if (m_cbk[m_nAnimIndex] != null)
				m_cbk[m_nAnimIndex++]();
		}
	}

	private void Start()
	{
		// The animator is fetched in Start, or earlier by Play if Play is called before Start has
		// run.
		m_animator = GetComponent<Animator>();
	}
}

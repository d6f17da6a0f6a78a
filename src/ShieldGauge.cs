/*
 * Shield bar view. OnError plays a sound and then either sets the "End" animator bool or replays
 * the activated state. OnShieldBroken calls the callback given to Init and has no null check, so
 * Init must come first.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShieldGauge : MonoBehaviour
{
	private Animator								m_animator			= null;
	private Action									m_cbkBroken			= null;

	public void Init(Action cbkBroken)
	{
		m_cbkBroken	= cbkBroken;
	}

	public void OnShieldBroken()
	{
		// Throws NullReferenceException if Init has not supplied a callback.
		m_cbkBroken();
	}

	public void OnError(bool bEnd)
	{
		if(bEnd)
		{
			lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBoost(SoundManager.Boost.ShieldEnd, false, true);
			m_animator.SetBool("End", true);
		}
		else
		{
			lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBoost(SoundManager.Boost.ShieldError, false, true);
			m_animator.Play("ShieldBarActivated");
		}
	}

	protected void Awake()
	{
		m_animator	= GetComponent<Animator>();
	}
}

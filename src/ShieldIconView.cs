/*
 * Shield icon that shows the remaining charges as text and drives an animator. Init stores the
 * charges and a broken callback and refreshes the text. OnError passes the new count to the
 * animator and plays the error state.
 */
using System;
using TMPro;
using UnityEngine;

public class ShieldIconView : MonoBehaviour 
{
	[SerializeField]	private TextMeshProUGUI							m_txtCounter		= null;

	private Animator								m_animator			= null;
	private Action									m_cbkBroken			= null;
	private Int32									m_nCharges			= 0;

	public void Init(Int32 nCharges, Action cbkBroken)
	{
		m_nCharges	= nCharges;
		m_cbkBroken	= cbkBroken;

		OnUpdateCharges();
	}

	public void OnShieldBroken()
	{
		if(m_cbkBroken != null)
			m_cbkBroken();
	}

	public void OnUpdateCharges()
	{
		if(m_txtCounter != null)
		{
			m_txtCounter.text	= m_nCharges.ToString();
		}
	}

	public void OnError(Int32 nCharges)
	{ 
		m_nCharges	= nCharges;
		// The counter text is not refreshed here; it changes only through Init, SetCharges or
		// OnUpdateCharges.
		m_animator.SetInteger("Charges", m_nCharges);
		m_animator.Play("ShieldProtectError");
	}

	public void SetCharges(Int32 nCharges)
	{
		m_nCharges	= nCharges;
		OnUpdateCharges();
	}


	protected void Awake()
	{
		m_animator	= GetComponent<Animator>();
	}
}

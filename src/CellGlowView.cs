using System.Collections;
using UnityEngine;

public class CellGlowView : MonoBehaviour
{
	#region CONSTANTS

	/// <summary>
	/// Name of animator's state
	/// </summary>
	private const string ANIM_GLOW_NAME = "TileGlow_awake";

	#endregion

	#region EXPOSED MANAGER VARIABLES

	[SerializeField]
	private Animator m_anim = null;

	[SerializeField]
	private float m_fAnimDuration = 0f;

	[SerializeField]
	private float m_fAnimSpeed = 0f;

	#endregion

	#region MEMBERS

	/// <summary>
	/// Sets a progress in anim
	/// </summary>
	/// <param name="fPercent">Anim's percentage</param>
	public void SetAnimFramePercent(float fPercent)
	{
		// Play takes a normalized time, so the percentage is divided by 100.
		m_anim.Play(ANIM_GLOW_NAME, 0, fPercent / 100f);
	}

	#endregion

	#region ACCESSORS

	/// <summary>
	/// Sets the duration of glow
	/// </summary>
	/// <value>Duration</value>
	public float fAnimDuration { set { m_fAnimDuration = value; } }

	#endregion

	#region LIFECYCLE

	/// <summary>
	/// Sets speed, waits the given duration if positive, then switches the glow to always on.
	/// </summary>
	private IEnumerator Start()
	{
		m_anim.speed = m_fAnimSpeed;
		if (m_fAnimDuration > 0f)
			yield return new WaitForSeconds(m_fAnimDuration);

		m_anim.SetTrigger("GlowAlwaysOn");
	}

	private void OnDestroy()
	{
		m_anim = null;
	}

	#endregion
}

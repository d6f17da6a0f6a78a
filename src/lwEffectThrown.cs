using UnityEngine;

//----------------------------------------------------------------------------
// lwEffectThrown
// Ballistic throw: from the local position the GameObject has when the effect
// first runs, it moves with the initial velocity and the constant acceleration
// (units per second, per second squared) for the duration.
//----------------------------------------------------------------------------
public class lwEffectThrown : lwEffectBase
{
	private Vector3 m_vVelocity;
	private Vector3 m_vAcceleration;
	private Vector3 m_vStart;
	private bool m_bStarted = false;

	//------------------------------------------------
	public lwEffectThrown( Vector3 vVelocity, Vector3 vAcceleration, float fDuration )
		: base( fDuration, lwEffectMgr.LoopType.OneShot, -1, true )
	{
		m_vVelocity = vVelocity;
		m_vAcceleration = vAcceleration;
	}

	//------------------------------------------------
	protected override void Apply( GameObject go, float t )
	{
		if( !m_bStarted )
		{
			m_vStart = go.transform.localPosition;
			m_bStarted = true;
		}
		float fTime = t * m_fDuration;
		go.transform.localPosition = m_vStart + m_vVelocity * fTime + m_vAcceleration * ( 0.5f * fTime * fTime );
	}
}

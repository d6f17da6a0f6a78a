using UnityEngine;

//----------------------------------------------------------------------------
// lwEffectDrift
// Moves the GameObject from one position to another along a curve: the straight
// path plus the drift vector weighted by 4t(1-t), so the path bends by the whole
// drift at mid-time and still ends on the target. World position, or local
// position with bLocal.
//----------------------------------------------------------------------------
public class lwEffectDrift : lwEffectBase
{
	private Vector3 m_vFrom;
	private Vector3 m_vTo;
	private Vector3 m_vDrift;

	//------------------------------------------------
	public lwEffectDrift( Vector3 vFrom, Vector3 vTo, Vector3 vDrift, float fDuration, bool bLocal, int nLoopCount = 1 )
		: base( fDuration, nLoopCount == 1 ? lwEffectMgr.LoopType.OneShot : lwEffectMgr.LoopType.Infinite, nLoopCount, bLocal )
	{
		m_vFrom = vFrom;
		m_vTo = vTo;
		m_vDrift = vDrift;
	}

	//------------------------------------------------
	protected override void Apply( GameObject go, float t )
	{
		Vector3 vPosition = Vector3.Lerp( m_vFrom, m_vTo, t ) + m_vDrift * ( 4f * t * ( 1f - t ) );
		SetPosition( go.transform, vPosition );
	}
}

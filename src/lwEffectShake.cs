using UnityEngine;

//----------------------------------------------------------------------------
// lwEffectShake
// Shakes the GameObject around a centre position: nShakeCount back-and-forth
// moves of fAmplitude, each lasting SHAKE_DURATION, fading out towards the end;
// the GameObject ends back on the centre. World position, or local with bLocal.
//----------------------------------------------------------------------------
public class lwEffectShake : lwEffectBase
{
	private const float SHAKE_DURATION = 0.05f;

	private Vector3 m_vCenter;
	private float m_fAmplitude;
	private int m_nShakeCount;

	//------------------------------------------------
	public lwEffectShake( Vector3 vCenter, float fAmplitude, int nShakeCount, bool bLocal )
		: base( SHAKE_DURATION * nShakeCount, lwEffectMgr.LoopType.OneShot, -1, bLocal )
	{
		m_vCenter = vCenter;
		m_fAmplitude = fAmplitude;
		m_nShakeCount = nShakeCount;
	}

	//------------------------------------------------
	protected override void Apply( GameObject go, float t )
	{
		// Each shake is one sine period; the direction turns by a fixed step between shakes so
		// the moves are not all on one axis.
		float fShake = t * m_nShakeCount;
		float fAngle = Mathf.Floor( fShake ) * 2.4f;
		float fOffset = Mathf.Sin( fShake * 2f * Mathf.PI ) * m_fAmplitude * ( 1f - t );
		Vector3 vOffset = new Vector3( Mathf.Cos( fAngle ), Mathf.Sin( fAngle ), 0f ) * fOffset;
		SetPosition( go.transform, m_vCenter + vOffset );
	}
}

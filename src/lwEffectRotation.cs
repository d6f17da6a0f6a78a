using UnityEngine;

//----------------------------------------------------------------------------
// lwEffectRotation
// Turns the GameObject from one set of Euler angles to another over the duration
// (angles are interpolated, so 0 -> 360 is a full turn); world rotation, or local
// rotation with bLocal. nLoopCount: cycles when looping, 0 or less for endless.
//----------------------------------------------------------------------------
public class lwEffectRotation : lwEffectBase
{
	private Vector3 m_vFrom;
	private Vector3 m_vTo;

	//------------------------------------------------
	public lwEffectRotation( Vector3 vFrom, Vector3 vTo, float fDuration, bool bLoop, bool bLocal, int nLoopCount )
		: base( fDuration, LoopFromBool( bLoop ), nLoopCount, bLocal )
	{
		m_vFrom = vFrom;
		m_vTo = vTo;
	}

	//------------------------------------------------
	protected override void Apply( GameObject go, float t )
	{
		Quaternion qRotation = Quaternion.Euler( Vector3.Lerp( m_vFrom, m_vTo, t ) );
		if( m_bLocal )
		{
			go.transform.localRotation = qRotation;
		}
		else
		{
			go.transform.rotation = qRotation;
		}
	}
}

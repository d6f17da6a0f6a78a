using UnityEngine;

//----------------------------------------------------------------------------
// lwEffectBumb
// Bump: a scale pulse around the scale the GameObject has when the effect first
// runs, up by fAmplitude (a ratio, 0.1 = +10 %) at mid-time and back, over the
// duration. With bLoop the pulse repeats.
//----------------------------------------------------------------------------
public class lwEffectBumb : lwEffectBase
{
	private float m_fAmplitude;
	private Vector3 m_vBaseScale;
	private bool m_bStarted = false;

	//------------------------------------------------
	public lwEffectBumb( float fDuration, float fAmplitude, bool bLoop, bool bLocal )
		: base( fDuration, LoopFromBool( bLoop ), -1, bLocal )
	{
		m_fAmplitude = fAmplitude;
	}

	//------------------------------------------------
	protected override void Apply( GameObject go, float t )
	{
		if( !m_bStarted )
		{
			m_vBaseScale = go.transform.localScale;
			m_bStarted = true;
		}
		go.transform.localScale = m_vBaseScale * ( 1f + m_fAmplitude * Mathf.Sin( t * Mathf.PI ) );
	}
}

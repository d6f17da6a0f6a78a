using UnityEngine;

//----------------------------------------------------------------------------
// ParticleSystemScaler
// Scales the particle system it sits on (ParticleSystemScalerManager sets one scale on all of them
// when the screen size changes). The transform keeps its authored scale times `scale`, so particle
// systems simulated in hierarchy scale grow and shrink with it.
//----------------------------------------------------------------------------
public class ParticleSystemScaler : MonoBehaviour
{
	private Vector3		m_vBaseScale	= Vector3.one;
	private bool		m_bBaseRead		= false;
	private float		m_fScale		= 1f;

	//------------------------------------------------
	public float scale
	{
		get { return m_fScale; }
		set
		{
			ReadBaseScale();
			m_fScale = value;
			transform.localScale = m_vBaseScale * m_fScale;
		}
	}

	//------------------------------------------------
	private void Awake()
	{
		ReadBaseScale();
	}

	// The authored scale is read once, before any scaling.
	private void ReadBaseScale()
	{
		if( m_bBaseRead )
			return;

		m_vBaseScale = transform.localScale;
		m_bBaseRead = true;
	}
}

using UnityEngine;

//----------------------------------------------------------------------------
// lwEffectScaleArray
// Scales the GameObject (localScale) through a list of key scales: fDurations[i]
// is the time taken to go from vScales[i] to vScales[i + 1] (the last duration is
// not used). With bLoop the list restarts from the first key.
//----------------------------------------------------------------------------
public class lwEffectScaleArray : lwEffectBase
{
	private Vector3[] m_vScales;
	private float[] m_fDurations;

	//------------------------------------------------
	public lwEffectScaleArray( Vector3[] vScales, float[] fDurations, bool bLoop )
		: base( TotalDuration( vScales, fDurations ), LoopFromBool( bLoop ), -1, true )
	{
		m_vScales = vScales;
		m_fDurations = fDurations;
	}

	private static float TotalDuration( Vector3[] vScales, float[] fDurations )
	{
		float fTotal = 0f;
		for( int i = 0; i < vScales.Length - 1; ++i )
		{
			fTotal += fDurations[i];
		}
		return fTotal;
	}

	//------------------------------------------------
	protected override void Apply( GameObject go, float t )
	{
		if( m_vScales.Length == 1 )
		{
			go.transform.localScale = m_vScales[0];
			return;
		}

		float fTime = t * m_fDuration;
		int nKey = 0;
		while( nKey < m_vScales.Length - 2 && fTime > m_fDurations[nKey] )
		{
			fTime -= m_fDurations[nKey];
			++nKey;
		}
		float fKeyT = m_fDurations[nKey] > 0f ? Mathf.Clamp01( fTime / m_fDurations[nKey] ) : 1f;
		go.transform.localScale = Vector3.Lerp( m_vScales[nKey], m_vScales[nKey + 1], fKeyT );
	}
}

using UnityEngine;

//----------------------------------------------------------------------------
// lwAnimationCurveDatabase
// Easing curves built on demand, scaled to a duration (time) and an amplitude
// (value).
//----------------------------------------------------------------------------
public static class lwAnimationCurveDatabase
{
	public enum AnimationCurveEnum
	{
		easeInOutSine,
	}

	private const int KEY_COUNT = 9;

	/// <summary>
	/// A new curve from 0 to fAmplitude over [0, fDuration]; bReverse runs it from fAmplitude to 0.
	/// </summary>
	public static AnimationCurve GetNewAnimationInstance( AnimationCurveEnum eCurve, bool bReverse, float fDuration, float fAmplitude )
	{
		if( fDuration <= 0.0f )
			fDuration = 1.0f;

		Keyframe[] keys = new Keyframe[KEY_COUNT];
		for( int i = 0; i < KEY_COUNT; ++i )
		{
			float t = (float)i / ( KEY_COUNT - 1 );
			float fValue;
			float fSlope;
			Evaluate( eCurve, bReverse ? 1.0f - t : t, out fValue, out fSlope );
			if( bReverse )
				fSlope = -fSlope;

			float fTangent = fSlope * fAmplitude / fDuration;
			keys[i] = new Keyframe( t * fDuration, fValue * fAmplitude, fTangent, fTangent );
		}
		return new AnimationCurve( keys );
	}

	//------------------------------------------------
	// Normalised easing functions on [0, 1] and their derivative
	//------------------------------------------------
	private static void Evaluate( AnimationCurveEnum eCurve, float t, out float fValue, out float fSlope )
	{
		switch( eCurve )
		{
			case AnimationCurveEnum.easeInOutSine:
			default:
				fValue = -( Mathf.Cos( Mathf.PI * t ) - 1.0f ) * 0.5f;
				fSlope = Mathf.PI * 0.5f * Mathf.Sin( Mathf.PI * t );
				break;
		}
	}
}

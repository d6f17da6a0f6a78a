/*
 * Converts an RGB Color to hue, saturation and lightness and back, so one channel can be changed
 * before rebuilding a Color. The constructor picks the hue sector from whichever channel is
 * largest; ToColor rebuilds each RGB channel from the hue shifted by a third of a turn, through
 * HueToRGB.
 */
using UnityEngine;

//----------------------------------------------------------------------------
// HSLColor
// Hue / saturation / lightness colour, every channel in [0,1] (hue is a
// fraction of the full turn). Alpha is carried through unchanged.
//----------------------------------------------------------------------------
public struct HSLColor
{
	public float h;
	public float s;
	public float l;
	public float a;

	//------------------------------------------------------------------------
	public HSLColor( Color color )
	{
		float fMax = Mathf.Max( color.r, Mathf.Max( color.g, color.b ) );
		float fMin = Mathf.Min( color.r, Mathf.Min( color.g, color.b ) );
		float fDelta = fMax - fMin;

		h = 0.0f;
		s = 0.0f;
		// Example: Color(1, 0.5, 0) gives max 1, min 0, delta 1, so l = 0.5; l is not above 0.5,
		// so s = 1 / (1 + 0) = 1; red is the max, so h = (0.5 - 0) / 1 = 0.5, then 0.5 / 6 ≈
		// 0.083.
		l = ( fMax + fMin ) * 0.5f;
		a = color.a;

		if( fDelta > 0.0f )
		{
			s = l > 0.5f ? fDelta / ( 2.0f - fMax - fMin ) : fDelta / ( fMax + fMin );

			// The +6 keeps the hue positive when green is below blue in the red sector.
			if( fMax == color.r )
				h = ( color.g - color.b ) / fDelta + ( color.g < color.b ? 6.0f : 0.0f );
			else if( fMax == color.g )
				h = ( color.b - color.r ) / fDelta + 2.0f;
			else
				h = ( color.r - color.g ) / fDelta + 4.0f;

			h /= 6.0f;
		}
	}

	//------------------------------------------------------------------------
	public static HSLColor FromColor( Color color )
	{
		return new HSLColor( color );
	}

	//------------------------------------------------------------------------
	// Saturation and lightness are clamped to [0,1], so scaled values stay valid.
	//------------------------------------------------------------------------
	public Color ToColor()
	{
		float fS = Mathf.Clamp01( s );
		float fL = Mathf.Clamp01( l );

		if( fS <= 0.0f )
			return new Color( fL, fL, fL, a );

		// Continuing the example, l = 0.5 and s = 1 give q = 1 and p = 0; HueToRGB then returns 1
		// for red (t ≈ 0.417), 0.5 for green (t ≈ 0.083) and 0 for blue (t ≈ -0.25, wrapped to
		// 0.75), which is Color(1, 0.5, 0) again.
		float fQ = fL < 0.5f ? fL * ( 1.0f + fS ) : fL + fS - fL * fS;
		float fP = 2.0f * fL - fQ;

		return new Color( HueToRGB( fP, fQ, h + 1.0f / 3.0f ), HueToRGB( fP, fQ, h ), HueToRGB( fP, fQ, h - 1.0f / 3.0f ), a );
	}

	//------------------------------------------------------------------------
	private static float HueToRGB( float fP, float fQ, float fT )
	{
		// With h in [0,1], h ± 1/3 lies in [-1/3, 4/3], so a single wrap brings it back into
		// [0,1].
		if( fT < 0.0f ) fT += 1.0f;
		if( fT > 1.0f ) fT -= 1.0f;
		if( fT < 1.0f / 6.0f ) return fP + ( fQ - fP ) * 6.0f * fT;
		if( fT < 0.5f ) return fQ;
		if( fT < 2.0f / 3.0f ) return fP + ( fQ - fP ) * ( 2.0f / 3.0f - fT ) * 6.0f;
		return fP;
	}
}

using UnityEngine;

//----------------------------------------------------------------------------
// lwUnityExtensions
// Extension methods on engine value types.
//----------------------------------------------------------------------------
public static class lwUnityExtensions
{
	//------------------------------------------------
	// Color
	//------------------------------------------------
	/// <summary>
	/// "RRGGBB" for a rich-text <color=#…> tag; each channel 0..1 rounds to two hex digits
	/// (1 gives FF, 0.5 gives 80). Alpha is left out.
	/// </summary>
	public static string ToHexadecimalString( this Color color )
	{
		return Mathf.RoundToInt( color.r * 255.0f ).ToString( "X2" )
			+ Mathf.RoundToInt( color.g * 255.0f ).ToString( "X2" )
			+ Mathf.RoundToInt( color.b * 255.0f ).ToString( "X2" );
	}

	//------------------------------------------------
	// AnimationCurve
	//------------------------------------------------
	/// <summary>
	/// Value between fFrom and fTo at time fTime of an animation running from fStartTime to
	/// fEndTime: the curve reads the elapsed ratio (0..1) and its output is not clamped, so an
	/// overshooting curve overshoots the target.
	/// </summary>
	public static float AnimatedLerpUnclamped( this AnimationCurve curve, float fFrom, float fTo, float fStartTime, float fEndTime, float fTime )
	{
		return Mathf.LerpUnclamped( fFrom, fTo, curve.Evaluate( Mathf.InverseLerp( fStartTime, fEndTime, fTime ) ) );
	}
}

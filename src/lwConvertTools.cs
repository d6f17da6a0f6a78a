/*
 * Turns loosely typed values into numbers without throwing: a null input or any conversion failure
 * yields the caller's default.
 */
using System;
using System.Globalization;

//----------------------------------------------------------------------------
// lwConvertTools
// Exception-free conversions with a default (invariant culture).
//----------------------------------------------------------------------------
public static class lwConvertTools
{
	public static float ToFloat( string sValue, float fDefault )
	{
		return lwParseTools.ParseFloatSafe( sValue, fDefault );
	}

	public static int ToInt32( object value, int nDefault )
	{
		if( value == null )
			return nDefault;
		try
		{
			// With the invariant culture, a string like "1,5" fails instead of parsing by locale,
			// and a double such as 2.5 rounds to even, giving 2.
			return Convert.ToInt32( value, CultureInfo.InvariantCulture );
		}
		catch( Exception )
		{
			return nDefault;
		}
	}
}

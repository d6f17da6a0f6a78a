/*
 * Each parser wraps the matching TryParse behind a null check and hands back the caller's fallback
 * on any failure, so optional values can be read without try/catch.
 */
using System;
using System.Globalization;

//----------------------------------------------------------------------------
// lwParseTools
// Exception-free parsing: the default value is returned for a null, empty or
// malformed string. Numbers use the invariant culture.
//----------------------------------------------------------------------------
public static class lwParseTools
{
	/// <summary>
	/// NumberStyles.Integer accepts surrounding whitespace and a leading sign but no group
	/// separators or decimals, so " 42 " gives 42 while "1,000" or "4.0" gives nDefault.
	/// </summary>
	public static int ParseIntSafe( string sValue, int nDefault = 0 )
	{
		int nValue;
		if( sValue != null && int.TryParse( sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue ) )
			return nValue;
		return nDefault;
	}

	/// <summary>
	/// A negative string such as "-1" fails and yields nDefault.
	/// </summary>
	public static uint ParseUIntSafe( string sValue, uint nDefault = 0 )
	{
		uint nValue;
		if( sValue != null && uint.TryParse( sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue ) )
			return nValue;
		return nDefault;
	}

	public static long ParseLongSafe( string sValue, long nDefault = 0 )
	{
		long nValue;
		if( sValue != null && long.TryParse( sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue ) )
			return nValue;
		return nDefault;
	}

	public static float ParseFloatSafe( string sValue, float fDefault = 0.0f )
	{
		float fValue;
		// NumberStyles.Float also takes a decimal point and an exponent, so "1.5e3" gives 1500,
		// while "1,5" gives fDefault on any device culture.
		if( sValue != null && float.TryParse( sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out fValue ) )
			return fValue;
		return fDefault;
	}

	public static double ParseDoubleSafe( string sValue, double fDefault = 0.0 )
	{
		double fValue;
		if( sValue != null && double.TryParse( sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out fValue ) )
			return fValue;
		return fDefault;
	}

	/// <summary>
	/// "true"/"false" in any case, or an integer (non zero is true).
	/// </summary>
	public static bool ParseBoolSafe( string sValue, bool bDefault = false )
	{
		if( sValue == null )
			return bDefault;

		bool bValue;
		// Trim lets " TRUE " match; the integer fallback below then handles "0", "1" or "-3"
		// (true).
		if( bool.TryParse( sValue.Trim(), out bValue ) )
			return bValue;

		int nValue;
		if( int.TryParse( sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue ) )
			return nValue != 0;

		return bDefault;
	}

	/// <summary>
	/// Enum member by name (any case) or by number.
	/// </summary>
	public static T ParseEnumSafe<T>( string sValue, T eDefault = default( T ) ) where T : struct
	{
		T eValue;
		if( TryParseEnum( sValue, out eValue ) )
			return eValue;
		return eDefault;
	}

	public static bool TryParseEnum<T>( string sValue, out T eValue ) where T : struct
	{
		if( string.IsNullOrEmpty( sValue ) )
		{
			// The out parameter must be assigned before returning false; a whitespace-only string
			// gets past this check but fails after the Trim below.
			eValue = default( T );
			return false;
		}
		// ignoreCase is true, and a numeric string parses even when no member has that value.
		return Enum.TryParse<T>( sValue.Trim(), true, out eValue );
	}
}

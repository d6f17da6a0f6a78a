/*
 * Reads values out of decoded JSON trees without throwing. Every getter goes through GetValue,
 * which turns a null dictionary, a null key and a missing key into null. Values are converted with
 * the invariant culture, and a null value or a conversion exception gives the caller's default.
 * The list helpers fill one slot per element, so a bad element becomes zero or null in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

//----------------------------------------------------------------------------
// lwDicTools
// Typed getters over JSON-decoded data (Dictionary<string, object> and
// List<object>, see lwJSON). A missing key, a null value or a value that does
// not convert gives the default (null for lists, dictionaries and arrays).
//----------------------------------------------------------------------------
public static class lwDicTools
{
	//------------------------------------------------
	// Values
	//------------------------------------------------
	public static object GetValue( this Dictionary<string, object> dic, string sKey )
	{
		object value;
		// TryGetValue keeps a missing key from throwing; a key that is present with a null value
		// also returns null, so callers see both cases the same way.
		if( dic != null && sKey != null && dic.TryGetValue( sKey, out value ) )
			return value;
		return null;
	}

	public static string GetValueString( this Dictionary<string, object> dic, string sKey, string sDefault = null )
	{
		object value = GetValue( dic, sKey );
		if( value == null )
			return sDefault;
		// Non-null values go through ToStringValue, so a number such as 1.5 becomes "1.5" whatever
		// the current culture.
		return ToStringValue( value );
	}

	public static int GetValueInt32( this Dictionary<string, object> dic, string sKey, int nDefault = 0 )
	{
		// lwConvertTools.ToInt32 handles both the null case and conversion failures itself.
		return lwConvertTools.ToInt32( GetValue( dic, sKey ), nDefault );
	}

	public static uint GetValueUInt32( this Dictionary<string, object> dic, string sKey, uint nDefault = 0 )
	{
		object value = GetValue( dic, sKey );
		if( value == null )
			return nDefault;
		try
		{
			// A negative number such as -1 overflows the unsigned conversion and falls back to
			// nDefault.
			return Convert.ToUInt32( value, CultureInfo.InvariantCulture );
		}
		catch( Exception )
		{
			return nDefault;
		}
	}

	public static float GetValueFloat( this Dictionary<string, object> dic, string sKey, float fDefault )
	{
		object value = GetValue( dic, sKey );
		if( value == null )
			return fDefault;
		try
		{
			return Convert.ToSingle( value, CultureInfo.InvariantCulture );
		}
		catch( Exception )
		{
			return fDefault;
		}
	}

	public static double GetValueDouble( this Dictionary<string, object> dic, string sKey, double fDefault )
	{
		object value = GetValue( dic, sKey );
		if( value == null )
			return fDefault;
		try
		{
			return Convert.ToDouble( value, CultureInfo.InvariantCulture );
		}
		catch( Exception )
		{
			return fDefault;
		}
	}

	public static bool GetValueBool( this Dictionary<string, object> dic, string sKey, bool bDefault )
	{
		object value = GetValue( dic, sKey );
		if( value == null )
			return bDefault;
		// The checks run in order: a real bool is returned as is, a string goes to
		// lwParseTools.ParseBoolSafe, and anything else is true when it converts to a nonzero
		// number (3 gives true, 0 gives false).
		if( value is bool )
			return (bool)value;
		if( value is string )
			return lwParseTools.ParseBoolSafe( (string)value, bDefault );
		try
		{
			return Convert.ToDouble( value, CultureInfo.InvariantCulture ) != 0.0;
		}
		catch( Exception )
		{
			return bDefault;
		}
	}

	public static List<object> GetValueList( this Dictionary<string, object> dic, string sKey )
	{
		// The as cast gives null when the value has another type, for example a number where a
		// list was expected.
		return GetValue( dic, sKey ) as List<object>;
	}

	public static Dictionary<string, object> GetValueDictionary( this Dictionary<string, object> dic, string sKey )
	{
		return GetValue( dic, sKey ) as Dictionary<string, object>;
	}

	//------------------------------------------------
	// Lists as arrays
	//------------------------------------------------
	public static int[] GetValueListAsIntArray( this Dictionary<string, object> dic, string sKey )
	{
		return GetValueListAsIntArray( GetValueList( dic, sKey ) );
	}

	public static int[] GetValueListAsIntArray( List<object> list )
	{
		if( list == null )
			return null;

		int[] result = new int[list.Count];
		for( int i = 0; i < list.Count; ++i )
		{
			try
			{
				// Null elements and elements that fail to convert both become 0, so the result
				// keeps list.Count entries; [1, null, "x"] gives [1, 0, 0].
				result[i] = ( list[i] != null ) ? Convert.ToInt32( list[i], CultureInfo.InvariantCulture ) : 0;
			}
			catch( Exception )
			{
				result[i] = 0;
			}
		}
		return result;
	}

	public static float[] GetValueListAsFloatArray( this Dictionary<string, object> dic, string sKey )
	{
		return GetValueListAsFloatArray( GetValueList( dic, sKey ) );
	}

	public static float[] GetValueListAsFloatArray( List<object> list )
	{
		if( list == null )
			return null;

		float[] result = new float[list.Count];
		for( int i = 0; i < list.Count; ++i )
		{
			try
			{
				result[i] = ( list[i] != null ) ? Convert.ToSingle( list[i], CultureInfo.InvariantCulture ) : 0.0f;
			}
			catch( Exception )
			{
				result[i] = 0.0f;
			}
		}
		return result;
	}

	public static string[] GetValueListAsStringArray( this Dictionary<string, object> dic, string sKey )
	{
		return GetValueListAsStringArray( GetValueList( dic, sKey ) );
	}

	public static string[] GetValueListAsStringArray( List<object> list )
	{
		if( list == null )
			return null;

		string[] result = new string[list.Count];
		for( int i = 0; i < list.Count; ++i )
		{
			// Null elements stay null here rather than becoming an empty string.
			result[i] = ( list[i] != null ) ? ToStringValue( list[i] ) : null;
		}
		return result;
	}

	//------------------------------------------------
	// Tools
	//------------------------------------------------
	private static string ToStringValue( object value )
	{
		// IConvertible covers numbers, bools and strings, which format with the invariant culture;
		// other objects, such as nested lists, fall back to their own ToString.
		IConvertible convertible = value as IConvertible;
		if( convertible != null )
			return convertible.ToString( CultureInfo.InvariantCulture );
		return value.ToString();
	}
}

using System;
using UnityEngine;

//----------------------------------------------------------------------------
// lwCountryCode
// The languages the game supports, looked up by engine language or ISO 639-1
// code. The records are unique, so they can be compared by reference.
//----------------------------------------------------------------------------
public static class lwCountryCode
{
	private static readonly lwCountry[] s_countries = new lwCountry[]
	{
		new lwCountry( SystemLanguage.English,				"en", "en-US" ),
		new lwCountry( SystemLanguage.French,				"fr", "fr-FR" ),
		new lwCountry( SystemLanguage.German,				"de", "de-DE" ),
		new lwCountry( SystemLanguage.Spanish,				"es", "es-ES" ),
		new lwCountry( SystemLanguage.Italian,				"it", "it-IT" ),
		new lwCountry( SystemLanguage.Portuguese,			"pt", "pt-BR" ),
		new lwCountry( SystemLanguage.Russian,				"ru", "ru-RU" ),
		new lwCountry( SystemLanguage.Japanese,				"ja", "ja-JP" ),
		new lwCountry( SystemLanguage.Korean,				"ko", "ko-KR" ),
		new lwCountry( SystemLanguage.ChineseSimplified,	"zh", "zh-CN" ),
	};

	/// <summary>
	/// Every supported language, English first.
	/// </summary>
	public static lwCountry[] GetAllCountries()
	{
		return (lwCountry[])s_countries.Clone();
	}

	public static SystemLanguage GetSystemLanguageFromISO6391( string sISO6391 )
	{
		if( sISO6391 != null )
		{
			string sCode = sISO6391.Trim();
			for( int i = 0; i < s_countries.Length; ++i )
			{
				if( string.Equals( s_countries[i].m_sISO6391, sCode, StringComparison.OrdinalIgnoreCase ) )
					return s_countries[i].m_eSystemLanguage;
			}
		}
		return SystemLanguage.Unknown;
	}

	/// <summary>
	/// The record of a supported language, null for any other.
	/// </summary>
	public static lwCountry GetlwCountry( SystemLanguage eLanguage )
	{
		for( int i = 0; i < s_countries.Length; ++i )
		{
			if( s_countries[i].m_eSystemLanguage == eLanguage )
				return s_countries[i];
		}
		return null;
	}
}

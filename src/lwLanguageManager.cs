using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

//----------------------------------------------------------------------------
// lwLanguageManager
// Localised texts by key for the current language.
// The texts of a language come from asset arrays added with AddTextFile (by
// convention "Texts_<culture>"); every element of such an array is a text file
// with one entry per line:
//     key=text
// Empty lines and lines starting with '#' are skipped, "\n" in a text is a
// line break. A later entry replaces an earlier one with the same key.
// A key missing from the current language is looked up in English, then the
// key itself is returned.
//----------------------------------------------------------------------------
public class lwLanguageManager
{
	public enum TimeUnitTextId
	{
		Days,
		Hours,
		Minutes,
		Seconds,
	}

	public delegate void OnLanguageChanged();

	public OnLanguageChanged m_onLanguageChangedEvent;

	private const int DEFAULT_LANGUAGE_INDEX = 0;	// English

	private lwCountry[] m_languages;
	private int m_nCurrentLanguageIndex = DEFAULT_LANGUAGE_INDEX;
	private Dictionary<string, List<string>> m_textArraysByCulture = new Dictionary<string, List<string>>();
	private Dictionary<string, Dictionary<string, string>> m_textsByCulture = new Dictionary<string, Dictionary<string, string>>();

	public lwLanguageManager()
	{
		m_languages = lwCountryCode.GetAllCountries();
	}

	//------------------------------------------------
	// Languages
	//------------------------------------------------
	public int nLanguageCount
	{
		get { return m_languages.Length; }
	}

	public int nCurrentLanguageIndex
	{
		get { return m_nCurrentLanguageIndex; }
	}

	public lwCountry currentLanguage
	{
		get { return m_languages[m_nCurrentLanguageIndex]; }
	}

	public lwCountry this[int nIndex]
	{
		get { return m_languages[nIndex]; }
	}

	/// <summary>
	/// An index out of range (e.g. -1, no language saved yet) selects the default language.
	/// </summary>
	public void SetLanguage( int nIndex )
	{
		if( nIndex < 0 || nIndex >= m_languages.Length )
		{
			SetDefaultLanguage();
			return;
		}
		ApplyLanguage( nIndex );
	}

	/// <summary>
	/// A language the game does not support leaves the current one.
	/// </summary>
	public void SetLanguage( SystemLanguage eLanguage )
	{
		int nIndex = Array.IndexOf( m_languages, lwCountryCode.GetlwCountry( eLanguage ) );
		if( nIndex >= 0 )
			ApplyLanguage( nIndex );
	}

	public void SetLanguage( string sLanguageCulture )
	{
		for( int i = 0; i < m_languages.Length; ++i )
		{
			if( string.Equals( m_languages[i].m_sLanguageCulture, sLanguageCulture, StringComparison.OrdinalIgnoreCase ) )
			{
				ApplyLanguage( i );
				return;
			}
		}
	}

	/// <summary>
	/// The device language when the game supports it, English otherwise.
	/// </summary>
	public void SetDefaultLanguage()
	{
		int nIndex = Array.IndexOf( m_languages, lwCountryCode.GetlwCountry( Application.systemLanguage ) );
		ApplyLanguage( nIndex >= 0 ? nIndex : DEFAULT_LANGUAGE_INDEX );
	}

	private void ApplyLanguage( int nIndex )
	{
		m_nCurrentLanguageIndex = nIndex;
		GetTexts( m_languages[nIndex].m_sLanguageCulture );

		if( m_onLanguageChangedEvent != null )
			m_onLanguageChangedEvent();
	}

	//------------------------------------------------
	// Text files
	//------------------------------------------------
	public void AddTextFile( string sLanguageCulture, string sTextArrayName )
	{
		List<string> arrays;
		if( !m_textArraysByCulture.TryGetValue( sLanguageCulture, out arrays ) )
		{
			arrays = new List<string>();
			m_textArraysByCulture[sLanguageCulture] = arrays;
		}
		if( !arrays.Contains( sTextArrayName ) )
			arrays.Add( sTextArrayName );

		// Read again on next use.
		m_textsByCulture.Remove( sLanguageCulture );
	}

	/// <summary>
	/// Forgets every text read and reads the current language again.
	/// </summary>
	public void ReloadTexts()
	{
		m_textsByCulture.Clear();
		GetTexts( currentLanguage.m_sLanguageCulture );
	}

	private Dictionary<string, string> GetTexts( string sLanguageCulture )
	{
		Dictionary<string, string> texts;
		if( m_textsByCulture.TryGetValue( sLanguageCulture, out texts ) )
			return texts;

		texts = new Dictionary<string, string>();
		List<string> arrays;
		if( m_textArraysByCulture.TryGetValue( sLanguageCulture, out arrays ) )
		{
			for( int i = 0; i < arrays.Count; ++i )
			{
				int nCount = lwAssetHolder.GetAssetArrayCount( arrays[i] );
				for( int j = 0; j < nCount; ++j )
				{
					TextAsset textAsset = lwAssetHolder.GetArrayAssetElement<TextAsset>( arrays[i], j );
					if( textAsset != null )
						ParseTextFile( textAsset.text, texts );
				}
			}
		}
		m_textsByCulture[sLanguageCulture] = texts;
		return texts;
	}

	private static void ParseTextFile( string sText, Dictionary<string, string> texts )
	{
		if( string.IsNullOrEmpty( sText ) )
			return;

		string[] sLines = sText.Split( '\n' );
		for( int i = 0; i < sLines.Length; ++i )
		{
			string sLine = sLines[i].TrimEnd( '\r' );
			if( sLine.Length == 0 || sLine[0] == '#' )
				continue;

			int nEqual = sLine.IndexOf( '=' );
			if( nEqual <= 0 )
				continue;

			string sKey = sLine.Substring( 0, nEqual ).Trim();
			if( sKey.Length == 0 )
				continue;

			texts[sKey] = sLine.Substring( nEqual + 1 ).Replace( "\\n", "\n" );
		}
	}

	//------------------------------------------------
	// Strings
	//------------------------------------------------
	public bool HasStringKey( string sKey )
	{
		string sText;
		return TryGetString( sKey, out sText );
	}

	public string GetString( string sKey )
	{
		if( sKey == null )
			return string.Empty;

		string sText;
		return TryGetString( sKey, out sText ) ? sText : sKey;
	}

	private bool TryGetString( string sKey, out string sText )
	{
		sText = null;
		if( sKey == null )
			return false;

		if( GetTexts( currentLanguage.m_sLanguageCulture ).TryGetValue( sKey, out sText ) )
			return true;

		return m_nCurrentLanguageIndex != DEFAULT_LANGUAGE_INDEX
			&& GetTexts( m_languages[DEFAULT_LANGUAGE_INDEX].m_sLanguageCulture ).TryGetValue( sKey, out sText );
	}

	//------------------------------------------------
	// Durations
	//------------------------------------------------
	/// <summary>
	/// A duration with its two largest units, e.g. "2 h 5 min". sUnitTextIds holds the text keys
	/// of the units in TimeUnitTextId order; sSeparator goes between a number and its unit; with
	/// sNumberFont the numbers are wrapped in a font tag of that name.
	/// </summary>
	public string GetTime( uint nSeconds, string[] sUnitTextIds, string sSeparator = " ", string sNumberFont = null )
	{
		uint[] nValues = new uint[]
		{
			nSeconds / 86400,
			( nSeconds / 3600 ) % 24,
			( nSeconds / 60 ) % 60,
			nSeconds % 60,
		};

		int nFirst = 0;
		while( nFirst < nValues.Length - 1 && nValues[nFirst] == 0 )
			++nFirst;

		StringBuilder sb = new StringBuilder();
		AppendTimeUnit( sb, nValues[nFirst], nFirst, sUnitTextIds, sSeparator, sNumberFont );
		if( nFirst + 1 < nValues.Length && nValues[nFirst + 1] != 0 )
		{
			sb.Append( ' ' );
			AppendTimeUnit( sb, nValues[nFirst + 1], nFirst + 1, sUnitTextIds, sSeparator, sNumberFont );
		}
		return sb.ToString();
	}

	private void AppendTimeUnit( StringBuilder sb, uint nValue, int nUnit, string[] sUnitTextIds, string sSeparator, string sNumberFont )
	{
		if( string.IsNullOrEmpty( sNumberFont ) )
			sb.Append( nValue );
		else
			sb.Append( "<font=\"" ).Append( sNumberFont ).Append( "\">" ).Append( nValue ).Append( "</font>" );

		if( sUnitTextIds != null && nUnit < sUnitTextIds.Length && !string.IsNullOrEmpty( sUnitTextIds[nUnit] ) )
		{
			if( sSeparator != null )
				sb.Append( sSeparator );
			sb.Append( GetString( sUnitTextIds[nUnit] ) );
		}
	}
}

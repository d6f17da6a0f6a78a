using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

//----------------------------------------------------------------------------
// lwGameSave
// Persistent key/value store. The values live in memory; Load reads them from
// the save file and Save writes them back. The file is
//     <Application.persistentDataPath>/GameSave.json
// holding one JSON object (see lwJSON): key -> string, number, bool, or an
// array of bools (Get/SetBooleans).
// Without local storage (bMemoryOnly) nothing is read or written.
//----------------------------------------------------------------------------
public class lwGameSave
{
	private Dictionary<string, object> m_values = new Dictionary<string, object>();
	private string m_sFilePath;
	private bool m_bMemoryOnly;

	private const string SAVE_FILE_NAME = "GameSave.json";

	/// <summary>
	/// The data folder is already the game's own, so the company and game names are not needed
	/// in the file name. bEncrypted and bCompressed ask for a coded file; this store only writes
	/// plain text, so both are ignored.
	/// </summary>
	public lwGameSave( string sCompanyName, string sGameName, bool bMemoryOnly, bool bEncrypted, bool bCompressed )
	{
		m_bMemoryOnly = bMemoryOnly;
		if( !m_bMemoryOnly )
		{
			m_sFilePath = Path.Combine( Application.persistentDataPath, SAVE_FILE_NAME );
		}
	}

	/// <summary>
	/// True when the persistent data folder exists or can be created.
	/// </summary>
	public static bool HasLocalStorage()
	{
		try
		{
			string sPath = Application.persistentDataPath;
			if( string.IsNullOrEmpty( sPath ) )
				return false;
			Directory.CreateDirectory( sPath );
			return true;
		}
		catch( Exception )
		{
			return false;
		}
	}

	//------------------------------------------------
	// File
	//------------------------------------------------
	/// <summary>
	/// Replaces the values by those of the file; no file or an unreadable one leaves no value.
	/// </summary>
	public void Load()
	{
		m_values = new Dictionary<string, object>();
		if( m_bMemoryOnly || !File.Exists( m_sFilePath ) )
			return;

		try
		{
			Dictionary<string, object> values = lwJSON.Deserialize( File.ReadAllText( m_sFilePath ) ) as Dictionary<string, object>;
			if( values != null )
				m_values = values;
			else
				Debug.LogWarning( "lwGameSave: unreadable save file " + m_sFilePath );
		}
		catch( Exception e )
		{
			Debug.LogWarning( "lwGameSave: cannot read " + m_sFilePath + ": " + e.Message );
		}
	}

	/// <summary>
	/// Writes every value (through a temporary file, so a failed write keeps the previous save).
	/// </summary>
	public void Save()
	{
		if( m_bMemoryOnly )
			return;

		try
		{
			string sDirectory = Path.GetDirectoryName( m_sFilePath );
			if( !string.IsNullOrEmpty( sDirectory ) )
				Directory.CreateDirectory( sDirectory );

			string sTempPath = m_sFilePath + ".tmp";
			File.WriteAllText( sTempPath, lwJSON.Serialize( m_values, true ) );
			File.Copy( sTempPath, m_sFilePath, true );
			File.Delete( sTempPath );
		}
		catch( Exception e )
		{
			Debug.LogError( "lwGameSave: cannot write " + m_sFilePath + ": " + e.Message );
		}
	}

	//------------------------------------------------
	// Values
	//------------------------------------------------
	public string GetString( string sKey, string sDefault )
	{
		object value;
		if( !m_values.TryGetValue( sKey, out value ) || value == null )
			return sDefault;
		IConvertible convertible = value as IConvertible;
		return ( convertible != null ) ? convertible.ToString( CultureInfo.InvariantCulture ) : value.ToString();
	}

	public void SetString( string sKey, string sValue )
	{
		m_values[sKey] = sValue;
	}

	public int GetInt( string sKey, int nDefault )
	{
		object value;
		if( !m_values.TryGetValue( sKey, out value ) || value == null )
			return nDefault;
		try
		{
			return Convert.ToInt32( value, CultureInfo.InvariantCulture );
		}
		catch( Exception )
		{
			return nDefault;
		}
	}

	public void SetInt( string sKey, int nValue )
	{
		m_values[sKey] = nValue;
	}

	public float GetFloat( string sKey, float fDefault )
	{
		object value;
		if( !m_values.TryGetValue( sKey, out value ) || value == null )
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

	public void SetFloat( string sKey, float fValue )
	{
		m_values[sKey] = fValue;
	}

	public bool GetBool( string sKey, bool bDefault )
	{
		object value;
		if( !m_values.TryGetValue( sKey, out value ) || !( value is bool ) )
			return bDefault;
		return (bool)value;
	}

	public void SetBool( string sKey, bool bValue )
	{
		m_values[sKey] = bValue;
	}

	public bool[] GetBooleans( string sKey, bool[] bDefault )
	{
		object value;
		if( !m_values.TryGetValue( sKey, out value ) )
			return bDefault;

		List<object> list = value as List<object>;
		if( list != null )
		{
			bool[] result = new bool[list.Count];
			for( int i = 0; i < list.Count; ++i )
				result[i] = ( list[i] is bool ) && (bool)list[i];
			return result;
		}

		bool[] array = value as bool[];
		return ( array != null ) ? (bool[])array.Clone() : bDefault;
	}

	public void SetBooleans( string sKey, bool[] bValues )
	{
		m_values[sKey] = ( bValues != null ) ? (bool[])bValues.Clone() : null;
	}
}

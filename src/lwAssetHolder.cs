using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------------------------------------
// lwAssetHolder
// Central registry of named asset arrays. An array named N is the Resources
// folder "N/"; its element i named E is the file "N/<i>-<E>.<ext>".
// With variant names set (A/B test groups), the folder "N_<variant>" is used
// instead of "N" when it exists (first variant that exists wins).
// There are no asset bundles: the bundle members end at once, nothing is
// downloaded. Prefabs (GameObject and components) are not shipped: null.
//----------------------------------------------------------------------------
public static class lwAssetHolder
{
	//------------------------------------------------
	// Index enums into asset arrays
	//------------------------------------------------
	public enum ViewAssets
	{
		ClueHiddenMark_1,
	}

	//------------------------------------------------
	// Behaviour used to run the asset coroutines
	//------------------------------------------------
	public class lwAssetHolderBehaviour : MonoBehaviour
	{
	}

	//------------------------------------------------
	// One listed array: folder and element names by index
	//------------------------------------------------
	private class ArrayInfo
	{
		public string m_sFolder;
		public string[] m_sElementNames;	// element name by index (null for a hole)
		public string[] m_sFileStems;		// file stem "<i>-<E>" by index
	}

	private static Dictionary<string, ArrayInfo> s_arrays = new Dictionary<string, ArrayInfo>();
	private static lwAssetHolderBehaviour s_instance = null;
	private static string[] s_sAssetVariantNames = null;

	public static bool bPausePreloadOfAssets = false;
	public static bool bAssetBundleUseExtension = false;

	private static string s_sState = "NoAssetBundle";
	private static float s_fAssetBundlesProgress = 1.0f;

	//------------------------------------------------
	// Properties
	//------------------------------------------------
	public static MonoBehaviour instance
	{
		get
		{
			if( s_instance == null )
			{
				GameObject go = new GameObject( "lwAssetHolder" );
				UnityEngine.Object.DontDestroyOnLoad( go );
				s_instance = go.AddComponent<lwAssetHolderBehaviour>();
			}
			return s_instance;
		}
	}

	public static string[] sAssetVariantNames
	{
		get { return s_sAssetVariantNames; }
		set
		{
			s_sAssetVariantNames = value;
			s_arrays.Clear();
		}
	}

	public static string State
	{
		get { return s_sState; }
	}

	public static float assetBundlesProgress
	{
		get { return s_fAssetBundlesProgress; }
	}

	//------------------------------------------------
	// Init
	//------------------------------------------------
	/// <summary>
	/// Forgets every listed array (they are listed again on next use, with the current variants).
	/// bPreload has nothing to preload here: everything is read from Resources on demand.
	/// </summary>
	public static void Init( bool bPreload )
	{
		s_arrays.Clear();
		s_sState = "NoAssetBundle";
		s_fAssetBundlesProgress = 1.0f;
	}

	//------------------------------------------------
	// Asset bundles (none here)
	//------------------------------------------------
	public static IEnumerator InitWithAssetBundles( string sUrl, string sFallbackUrl )
	{
		s_sState = "NoAssetBundle";
		s_fAssetBundlesProgress = 1.0f;
		yield break;
	}

	public static IEnumerator CacheAllAssetBundles()
	{
		s_fAssetBundlesProgress = 1.0f;
		yield break;
	}

	public static void CleanCacheAssetBundles( bool bCleanMemory, bool bCleanDisk )
	{
		if( bCleanMemory )
		{
			s_arrays.Clear();
		}
	}

	//------------------------------------------------
	// Arrays
	//------------------------------------------------
	public static bool IsArrayAssetExist( string sArrayName )
	{
		return GetArrayInfo( sArrayName, false ) != null;
	}

	public static int GetAssetArrayCount( string sArrayName, bool bForceReload = false )
	{
		ArrayInfo info = GetArrayInfo( sArrayName, bForceReload );
		return ( info != null ) ? info.m_sElementNames.Length : 0;
	}

	/// <summary>
	/// Index of the element named sAssetName, -1 when absent. The name may carry a path
	/// ("Menus/Sprites/GemsSprites"): only its last part is compared with the element names.
	/// </summary>
	public static int GetAssetArrayElementIndex( string sArrayName, string sAssetName )
	{
		return GetIndexFromName( sArrayName, sAssetName, false );
	}

	public static int GetIndexFromName( string sArrayName, string sAssetName, bool bIgnoreCase )
	{
		ArrayInfo info = GetArrayInfo( sArrayName, false );
		if( info == null || sAssetName == null )
			return -1;

		string sShortName = GetShortName( sAssetName );
		StringComparison comparison = bIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
		for( int i = 0; i < info.m_sElementNames.Length; ++i )
		{
			if( info.m_sElementNames[i] != null && string.Equals( info.m_sElementNames[i], sShortName, comparison ) )
				return i;
		}
		return -1;
	}

	public static string GetAssetName( string sArrayName, int nIndex )
	{
		ArrayInfo info = GetArrayInfo( sArrayName, false );
		if( info == null || nIndex < 0 || nIndex >= info.m_sElementNames.Length )
			return null;
		return info.m_sElementNames[nIndex];
	}

	//------------------------------------------------
	// Elements (synchronous)
	//------------------------------------------------
	public static T GetArrayAssetElement<T>( string sArrayName ) where T : UnityEngine.Object
	{
		return GetArrayAssetElement<T>( sArrayName, 0 );
	}

	public static T GetArrayAssetElement<T>( string sArrayName, int nIndex ) where T : UnityEngine.Object
	{
		ArrayInfo info = GetArrayInfo( sArrayName, false );
		if( info == null || nIndex < 0 || nIndex >= info.m_sFileStems.Length || info.m_sFileStems[nIndex] == null )
			return null;

		// Prefabs are never shipped.
		if( typeof( T ) == typeof( GameObject ) || typeof( Component ).IsAssignableFrom( typeof( T ) ) )
			return null;

		return Resources.Load<T>( info.m_sFolder + "/" + info.m_sFileStems[nIndex] );
	}

	public static T GetArrayAssetElement<T>( string sArrayName, string sAssetName ) where T : UnityEngine.Object
	{
		int nIndex = GetAssetArrayElementIndex( sArrayName, sAssetName );
		if( nIndex < 0 )
			return null;
		return GetArrayAssetElement<T>( sArrayName, nIndex );
	}

	//------------------------------------------------
	// Elements (coroutines): the callback always runs, with null when missing.
	// bJustCache and bKeepLoaded concern the asset-bundle cache: no effect here.
	//------------------------------------------------
	public static IEnumerator GetArrayAssetElement<T>( string sArrayName, int nIndex, Action<T> onLoaded, bool bJustCache = false, bool bKeepLoaded = false ) where T : UnityEngine.Object
	{
		T asset = GetArrayAssetElement<T>( sArrayName, nIndex );
		if( onLoaded != null )
			onLoaded( asset );
		yield break;
	}

	public static IEnumerator GetArrayAssetElement<T>( string sArrayName, string sAssetName, Action<T> onLoaded, bool bJustCache = false, bool bKeepLoaded = false ) where T : UnityEngine.Object
	{
		T asset = GetArrayAssetElement<T>( sArrayName, sAssetName );
		if( onLoaded != null )
			onLoaded( asset );
		yield break;
	}

	//------------------------------------------------
	// Listing
	//------------------------------------------------
	private static string GetShortName( string sName )
	{
		int nSlash = sName.LastIndexOf( '/' );
		return ( nSlash >= 0 ) ? sName.Substring( nSlash + 1 ) : sName;
	}

	private static ArrayInfo GetArrayInfo( string sArrayName, bool bForceReload )
	{
		if( string.IsNullOrEmpty( sArrayName ) )
			return null;

		ArrayInfo info;
		if( !bForceReload && s_arrays.TryGetValue( sArrayName, out info ) )
			return info;

		info = null;
		if( s_sAssetVariantNames != null )
		{
			for( int i = 0; i < s_sAssetVariantNames.Length && info == null; ++i )
			{
				if( !string.IsNullOrEmpty( s_sAssetVariantNames[i] ) )
					info = ListFolder( sArrayName + "_" + s_sAssetVariantNames[i] );
			}
		}
		if( info == null )
			info = ListFolder( sArrayName );

		s_arrays[sArrayName] = info;
		return info;
	}

	/// <summary>
	/// Lists "folder/<i>-<E>.*"; null when the folder holds no element.
	/// </summary>
	private static ArrayInfo ListFolder( string sFolder )
	{
		TextAsset[] files = Resources.LoadAll<TextAsset>( sFolder );
		if( files == null || files.Length == 0 )
			return null;

		List<KeyValuePair<int, string>> stems = new List<KeyValuePair<int, string>>();
		int nCount = 0;
		for( int i = 0; i < files.Length; ++i )
		{
			string sStem = files[i].name;
			int nDash = sStem.IndexOf( '-' );
			int nIndex;
			if( nDash <= 0 || !int.TryParse( sStem.Substring( 0, nDash ), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out nIndex ) )
				continue;
			stems.Add( new KeyValuePair<int, string>( nIndex, sStem ) );
			nCount = Math.Max( nCount, nIndex + 1 );
		}
		if( nCount == 0 )
			return null;

		ArrayInfo info = new ArrayInfo();
		info.m_sFolder = sFolder;
		info.m_sElementNames = new string[nCount];
		info.m_sFileStems = new string[nCount];
		for( int i = 0; i < stems.Count; ++i )
		{
			int nIndex = stems[i].Key;
			if( info.m_sFileStems[nIndex] != null )
				continue;
			info.m_sFileStems[nIndex] = stems[i].Value;
			info.m_sElementNames[nIndex] = stems[i].Value.Substring( stems[i].Value.IndexOf( '-' ) + 1 );
		}
		return info;
	}
}

using System;
using UnityEngine;

//----------------------------------------------------------------------------
// lwTools
// Transform / GameObject helpers and the unix-epoch clock.
//----------------------------------------------------------------------------
public static class lwTools
{
	private static readonly DateTime s_epoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );

	//------------------------------------------------
	// Hierarchy
	//------------------------------------------------
	/// <summary>
	/// Reparents without keeping the world position, then places the child at vLocalPos
	/// (anchored position for a RectTransform) with scale vLocalScale.
	/// </summary>
	public static void SetParent( this Transform trChild, Transform trParent, Vector3 vLocalPos, Vector3 vLocalScale )
	{
		trChild.SetParent( trParent, false );

		RectTransform rtChild = trChild as RectTransform;
		if( rtChild != null )
		{
			rtChild.anchoredPosition = new Vector2( vLocalPos.x, vLocalPos.y );
		}
		else
		{
			trChild.localPosition = vLocalPos;
		}
		trChild.localScale = vLocalScale;
	}

	public static void SetParent( this Transform trChild, Transform trParent )
	{
		SetParent( trChild, trParent, Vector3.zero, Vector3.one );
	}

	/// <summary>
	/// Puts go in place of rtPlaceholder: same parent, sibling index and rect; the placeholder is destroyed.
	/// </summary>
	public static void ReplaceGameObject( GameObject go, RectTransform rtPlaceholder )
	{
		if( go == null || rtPlaceholder == null )
			return;

		Transform trParent = rtPlaceholder.parent;
		int nSiblingIndex = rtPlaceholder.GetSiblingIndex();

		go.transform.SetParent( trParent, false );
		go.transform.SetSiblingIndex( nSiblingIndex );

		RectTransform rt = go.transform as RectTransform;
		if( rt != null )
		{
			rt.anchorMin = rtPlaceholder.anchorMin;
			rt.anchorMax = rtPlaceholder.anchorMax;
			rt.pivot = rtPlaceholder.pivot;
			rt.anchoredPosition = rtPlaceholder.anchoredPosition;
			rt.sizeDelta = rtPlaceholder.sizeDelta;
		}
		else
		{
			go.transform.localPosition = rtPlaceholder.localPosition;
		}
		go.transform.localRotation = rtPlaceholder.localRotation;
		go.transform.localScale = rtPlaceholder.localScale;

		GameObject.Destroy( rtPlaceholder.gameObject );
	}

	/// <summary>
	/// The component T of go, added when go has none.
	/// </summary>
	public static T GetComponentSafe<T>( this GameObject go ) where T : Component
	{
		T component = go.GetComponent<T>();
		if( component == null )
		{
			component = go.AddComponent<T>();
		}
		return component;
	}

	public static void DestroyGameObjectArray<T>( T[] array ) where T : Component
	{
		if( array == null )
			return;

		for( int i = 0; i < array.Length; ++i )
		{
			if( array[i] != null )
			{
				GameObject.Destroy( array[i].gameObject );
				array[i] = null;
			}
		}
	}

	//------------------------------------------------
	// Time
	//------------------------------------------------
	/// <summary>
	/// Seconds since 1970-01-01; with bLocalTime the local wall clock is counted instead of UTC.
	/// </summary>
	public static uint GetTimeSinceUnixEpoch( bool bLocalTime = false )
	{
		DateTime now = bLocalTime ? DateTime.SpecifyKind( DateTime.Now, DateTimeKind.Utc ) : DateTime.UtcNow;
		return (uint)( now - s_epoch ).TotalSeconds;
	}

	/// <summary>
	/// "h:mm:ss" style duration. Hours appear only when non zero; minutes when bShowMinutes
	/// (or hours are shown); seconds when bShowSeconds.
	/// </summary>
	public static string TimeToString( uint nSeconds, bool bShowMinutes, bool bShowSeconds )
	{
		uint nHours = nSeconds / 3600;
		uint nMinutes = ( nSeconds / 60 ) % 60;
		uint nSecs = nSeconds % 60;

		if( !bShowMinutes && !bShowSeconds )
			return nHours.ToString();

		string sResult = string.Empty;
		bool bFirst = true;
		if( nHours > 0 )
		{
			sResult = nHours.ToString();
			bFirst = false;
		}
		if( bShowMinutes || nHours > 0 )
		{
			sResult += bFirst ? nMinutes.ToString() : ":" + nMinutes.ToString( "00" );
			bFirst = false;
		}
		if( bShowSeconds )
		{
			uint nSecondsShown = bFirst ? nSeconds : nSecs;
			sResult += bFirst ? nSecondsShown.ToString() : ":" + nSecondsShown.ToString( "00" );
		}
		return sResult;
	}

	//------------------------------------------------
	// Parsing
	//------------------------------------------------
	public static bool ReadBool( string sValue, bool bDefault )
	{
		if( string.IsNullOrEmpty( sValue ) )
			return bDefault;

		string sTrimmed = sValue.Trim();
		if( string.Equals( sTrimmed, "true", StringComparison.OrdinalIgnoreCase ) || sTrimmed == "1" )
			return true;
		if( string.Equals( sTrimmed, "false", StringComparison.OrdinalIgnoreCase ) || sTrimmed == "0" )
			return false;
		return bDefault;
	}
}

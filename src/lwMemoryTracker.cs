using System;
using UnityEngine;

//----------------------------------------------------------------------------
// lwMemoryTracker
// Debug: snapshot of the managed memory and comparison with it later.
//----------------------------------------------------------------------------
public static class lwMemoryTracker
{
	private static long s_nSnapshotBytes = -1;

	public static void SnapshotReferenceMemoryState()
	{
		s_nSnapshotBytes = GC.GetTotalMemory( true );
		Debug.Log( "lwMemoryTracker: snapshot " + s_nSnapshotBytes + " bytes" );
	}

	/// <summary>
	/// Logs the managed memory now and its difference with the snapshot.
	/// bForceCollect collects garbage first; bLogAsWarning logs a growth as a warning.
	/// </summary>
	public static void CompareMemoryStateToSnapshot( bool bForceCollect, bool bLogAsWarning )
	{
		long nBytes = GC.GetTotalMemory( bForceCollect );
		if( s_nSnapshotBytes < 0 )
		{
			Debug.Log( "lwMemoryTracker: no snapshot, now " + nBytes + " bytes" );
			return;
		}

		long nDelta = nBytes - s_nSnapshotBytes;
		string sMessage = "lwMemoryTracker: now " + nBytes + " bytes, " + ( nDelta >= 0 ? "+" : "" ) + nDelta + " since snapshot";
		if( bLogAsWarning && nDelta > 0 )
			Debug.LogWarning( sMessage );
		else
			Debug.Log( sMessage );
	}
}

using System.Collections.Generic;

//----------------------------------------------------------------------------
// lwArrayTools
// Array / list helpers.
//----------------------------------------------------------------------------
public static class lwArrayTools
{
	/// <summary>
	/// Shuffles in place (Fisher-Yates) with the engine's generator (UnityEngine.Random).
	/// </summary>
	public static void Shuffle<T>( this IList<T> list )
	{
		if( list == null )
			return;

		for( int i = list.Count - 1; i > 0; --i )
		{
			int j = UnityEngine.Random.Range( 0, i + 1 );
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}
}

using System.Collections;

//----------------------------------------------------------------------------
// lwCoroutineTools
// Runs a coroutine by hand, outside the engine's scheduler.
//----------------------------------------------------------------------------
public static class lwCoroutineTools
{
	/// <summary>
	/// Advances the routine by one step and returns false once it is over. A yielded
	/// IEnumerator is a nested routine: it is stepped to its end before the outer
	/// routine goes on, as the engine does. Any other yielded value (null, wait
	/// instructions) is passed over at once.
	/// </summary>
	public static bool ContinueRoutine( IEnumerator routine )
	{
		if( routine == null )
			return false;

		IEnumerator nested = routine.Current as IEnumerator;
		if( nested != null && ContinueRoutine( nested ) )
			return true;

		return routine.MoveNext();
	}
}

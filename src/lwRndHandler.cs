using System;

//----------------------------------------------------------------------------
// lwRndHandler
// Seeds the random generator used by lwRnd / lwRndArray at game start.
//----------------------------------------------------------------------------
public static class lwRndHandler
{
	public static void Init()
	{
		UnityEngine.Random.InitState( Environment.TickCount );
	}
}


//----------------------------------------------------------------------------
// lwRnd
// Integer random draws on the engine's generator (UnityEngine.Random), so a
// seed given to it (lwRndHandler.Init or Random.InitState) replays the draws.
// Both bounds are inclusive.
//----------------------------------------------------------------------------
public static class lwRnd
{
	/// <summary>
	/// A value in [nMin, nMax], bounds included.
	/// </summary>
	public static int MinMax( int nMin, int nMax )
	{
		if( nMax <= nMin )
			return nMin;
		return UnityEngine.Random.Range( nMin, nMax + 1 );
	}

	/// <summary>
	/// A value in [0, nMax], bounds included.
	/// </summary>
	public static int Max( int nMax )
	{
		return MinMax( 0, nMax );
	}
}

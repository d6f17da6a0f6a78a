//----------------------------------------------------------------------------
// GameGrid
// Grid visual aspects; the value is the index of the aspect's full view in
// the "View" asset array.
//----------------------------------------------------------------------------
public static class GameGrid
{
	public enum Aspect
	{
		Sudoku = 0,
	}
}

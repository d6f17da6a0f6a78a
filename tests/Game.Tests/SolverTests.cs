// The solver (hints and smart messages, error classification, bonus placement, grid difficulty)
// on the grids Resources/GridCollection ships.
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class SolverTests
{
	// 5x5_04 (collection 0, grid 3):   1 2 2 2 2 / 1 0 0 0 0 / 1 2 2 2 0 / 1 2 2 2 2 / 1 1 1 1 1
	static GridModel LoadGrid( int nCollection, int nGrid )
	{
		return GridModel.DeserializeFromStorage( lwAssetHolder.GetArrayAssetElement<GridCollection>( "GridCollection", nCollection ), nGrid );
	}

	static void Draw( GridModel grid, int[] cells, byte nColor )
	{
		List<int> drawn = new List<int>();
		grid.cellArray.DrawnCells( cells, nColor, true, ref drawn );
	}

	//--------------------------------------------------------------------------------------------
	// The hint (next step) for a colour names undrawn cells of that colour only, leaves the grid
	// untouched, and the smart message (FindStepResolution) explains those same cells with the same tactics.
	[Fact]
	public void NextStepHintIsAValidMoveThatFindStepResolutionExplains()
	{
		GameBoot.Start();
		GridModel grid = LoadGrid( 0, 3 );

		Solver.MoveResult hint = Solver.API.TrySolveNextStep( grid, Solver.TacticPoolList.Normal, 2, false );
		Solver.MoveResult explained = Solver.API.FindStepResolution( grid, hint.drawnCells, hint.colorId, false );

		Assert.Equal( Solver.MoveResult.Status.Success, hint.status );
		Assert.Equal( 2, hint.colorId );
		Assert.NotEmpty( hint.drawnCells );
		Assert.All( hint.drawnCells, i => Assert.Equal( 2, grid.cellArray.GetCellModel( i ).colorIndex ) );
		Assert.Equal( 0u, grid.cellArray.ComputeDrawnCells() );
		Assert.Equal( Solver.MoveResult.Status.Success, explained.status );
		Assert.Equal( hint.drawnCells, explained.drawnCells );
		Assert.Equal( hint.GetUsedTactics(), explained.GetUsedTactics() );
		Assert.Empty( GameBoot.errors );
	}

	//--------------------------------------------------------------------------------------------
	// Error path: GridController asks the solver for a move in the current colour only; with the colour
	// done there is none, and ErrorDataTools classifies the error as "change colour". With a colour left to
	// play, a move exists and it is a random error with a solution.
	[Theory]
	[InlineData( true, GameEnums.ErrorType.NeedChangeColor )]
	[InlineData( false, GameEnums.ErrorType.RandomWithSolution )]
	public void NoMoveLeftInTheCurrentColourMakesTheErrorAskForAColourChange( bool bColourDone, GameEnums.ErrorType eExpected )
	{
		GameBoot.Start();
		GridModel grid = LoadGrid( 0, 3 );
		if( bColourDone )
			Draw( grid, new[] { 6, 7, 8, 9, 14 }, 0 );

		Solver.MoveResult move = Solver.API.TrySolveNextStep( grid, Solver.TacticPoolList.Normal, 0, false,
			Solver.Option.IgnoreBombPreference, Solver.Option.IgnoreOtherColors );
		GridController.ErrorData errorData = new GridController.ErrorData();
		errorData.nCellId = 11;
		errorData.nColorId = 0;
		errorData.drawingShape = GridController.DrawingShape.Cell;
		object data;
		GameEnums.ErrorType eType = ErrorDataTools.GetErrorType( grid,
			new[] { GameEnums.ErrorType.RandomWithSolution, GameEnums.ErrorType.NeedChangeColor },
			move.status == Solver.MoveResult.Status.Success, errorData, new List<int> { 11 }, out data );

		Assert.Equal( bColourDone ? Solver.MoveResult.Status.Failure : Solver.MoveResult.Status.Success, move.status );
		Assert.Equal( eExpected, eType );
	}

	//--------------------------------------------------------------------------------------------
	// Grid difficulty: a shipped grid solves, and its difficulty and solver figures are those its
	// collection header holds (the header drives the shuffle's grid search).
	[Theory]
	[InlineData( 0, 0 )]
	[InlineData( 0, 2 )]
	[InlineData( 1, 4 )]
	public void StoredGridSolvesToTheDifficultyItsHeaderHolds( int nCollection, int nGrid )
	{
		GameBoot.Start();
		GridCollection collection = lwAssetHolder.GetArrayAssetElement<GridCollection>( "GridCollection", nCollection );
		GridModel grid = GridModel.DeserializeFromStorage( collection, nGrid );
		GridCollection.GridSolverHeader header = collection.GetGridSolverHeader( nGrid );

		Solver.Result result = Solver.API.TrySolve( grid, Solver.TacticPoolList.Normal, false );

		Assert.Equal( Solver.Result.Status.Solved, result.status );
		Assert.Equal( header.m_nDifficulty, result.analyst.difficulty );
		Assert.Equal( header.m_nDifficulty, UnityEngine.Mathf.CeilToInt( Solver.Difficulty.ComputeActiveDifficulty( result ) ) );
		Assert.Equal( header.m_maxMemoryHierarchy, result.analyst.maxMemoryHierarchy );
		Assert.Equal( header.m_tacticMask.ToFlags(), result.analyst.tacticMask.ToFlags() );
		Assert.Equal( 0u, grid.cellArray.ComputeDrawnCells() );
	}

	//--------------------------------------------------------------------------------------------
	// The solver never guesses: a grid whose clues fit two pictures is not solvable.
	[Fact]
	public void GridWithTwoSolutionsIsNotSolvable()
	{
		GameBoot.Start();
		BitField bits = new BitField();
		bits.WriteBitsRange( 2, GridCollection.GRID_SERIALIZATION_COLORS );
		bits.WriteBitsRange( 0, GridCollection.GRID_SERIALIZATION_GAMEPLAY_BRICKS );
		foreach( int nColor in new[] { 0, 1, 1, 0 } )	// 2x2 checkerboard: its inverse has the same clues
			bits.WriteBitsRange( nColor, GridCollection.GRID_SERIALIZATION_COLOR_INDEX );
		GridModel grid = GridModel.DeserializeUnsafe( 2, 2, bits.ToArray() );

		Solver.Result result = Solver.API.TrySolve( grid, Solver.TacticPoolList.Normal, false );

		Assert.Equal( Solver.Result.Status.NotSolvable, result.status );
	}

	// A hint asked on a finished colour walks the other colours once: with nothing to deduce in any of
	// them (rows 0 and 1 are a two-colour checkerboard), it answers Failure instead of searching forever.
	[Fact]
	public void HintOnAFinishedColourWithNoMoveAnywhereFails()
	{
		GameBoot.Start();
		BitField bits = new BitField();
		bits.WriteBitsRange( 3, GridCollection.GRID_SERIALIZATION_COLORS );
		bits.WriteBitsRange( 0, GridCollection.GRID_SERIALIZATION_GAMEPLAY_BRICKS );
		foreach( int nColor in new[] { 0, 1, 1, 0, 2, 2 } )
			bits.WriteBitsRange( nColor, GridCollection.GRID_SERIALIZATION_COLOR_INDEX );
		GridModel grid = GridModel.DeserializeUnsafe( 2, 3, bits.ToArray() );
		Draw( grid, new[] { 4, 5 }, 2 );

		Solver.MoveResult move = null;
		System.Threading.Tasks.Task hint = System.Threading.Tasks.Task.Run( () =>
			move = Solver.API.TrySolveNextStep( grid, Solver.TacticPoolList.Normal, 2, false ) );

		Assert.True( hint.Wait( System.TimeSpan.FromSeconds( 30 ) ) );
		Assert.Equal( Solver.MoveResult.Status.Failure, move.status );
	}

	//--------------------------------------------------------------------------------------------
	// Bonus placement (USE_SOLVER_TO_PLACE_BONUS): ComputeBonusFreeCellIdFromReliefResult takes the free
	// cells that the relief map reaches in one move before any other.
	[Fact]
	public void BonusCellsGoFirstOnCellsTheNextMoveReaches()
	{
		GameBoot.Start();
		GridModel grid = LoadGrid( 0, 0 );

		Solver.ReliefResult relief = Solver.API.ComputeReliefMap( grid, 0, 1, false );
		List<int> free = grid.cellArray.GetBonusAvailableCells( 0, null, null );
		int[] oneMove = free.Where( i => relief.minimumMoves[i] == 1 ).ToArray();
		List<int> picked = GridController.ComputeBonusFreeCellIdFromReliefResult( free, relief, oneMove.Length );

		Assert.True( oneMove.Length > 0 && oneMove.Length < free.Count );
		Assert.Equal( oneMove, picked );
	}
}

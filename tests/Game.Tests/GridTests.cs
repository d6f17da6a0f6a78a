// Grid rules (core loop, special cells) and the grid format, on the grids Resources/GridCollection ships.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class GridTests
{
	// 5x5_04 (collection 0, grid 3):   1 2 2 2 2 / 1 0 0 0 0 / 1 2 2 2 0 / 1 2 2 2 2 / 1 1 1 1 1
	const int GRID_5X5_04 = 3;

	static GridCollection Collection( int nIndex )
	{
		return lwAssetHolder.GetArrayAssetElement<GridCollection>( "GridCollection", nIndex );
	}

	static GridModel LoadGrid( int nCollection, int nGrid )
	{
		return GridModel.DeserializeFromStorage( Collection( nCollection ), nGrid );
	}

	static int[] CellsOfColor( GridModel grid, int nColor )
	{
		return Enumerable.Range( 0, grid.cellArray.nArraySize ).Where( i => grid.cellArray.GetCellModel( i ).colorIndex == nColor ).ToArray();
	}

	// Boots the minimal init and adds what GridController reads through GameSingleton.instance.
	static void BootWithTutoManager()
	{
		GameSingleton game = GameBoot.Start();
		// GameSingleton.Init 1385: m_tutoManager = gameObject.AddComponent<TutoManager>();
		typeof( GameSingleton ).GetField( "m_tutoManager", BindingFlags.NonPublic | BindingFlags.Instance )
			.SetValue( game, game.gameObject.AddComponent<TutoManager>() );
		// GameSingleton.Init 1478: m_gameContext = new GameContext();
		typeof( GameSingleton ).GetField( "m_gameContext", BindingFlags.NonPublic | BindingFlags.Instance )
			.SetValue( game, new GameContext() );
	}

	// The controller as GameManager builds it, with the model steps of GameManager.MakeDraw on DRAW and
	// of GameManager.UpdateLockRoutine on LOCK.
	static GridController MakeController( GridModel grid, bool bNoGrey, List<KeyValuePair<LevelController.LevelEvent, object>> events, bool bLastColorMode = false )
	{
		GridController ctrl = null;
		ctrl = new GridController( grid, null, bNoGrey, bLastColorMode, null, delegate( LevelController.LevelEvent nEvent, object data )
		{
			events.Add( new KeyValuePair<LevelController.LevelEvent, object>( nEvent, data ) );
			if( nEvent == LevelController.LevelEvent.DRAW )
			{
				GridController.DrawnData drawnData = (GridController.DrawnData)data;
				List<int> reallyDrawn = new List<int>();
				grid.cellArray.DrawnCells( drawnData.GetDrawnIdList( false ).ToArray(), drawnData.nColorId, !ctrl.bIsInLastColor, ref reallyDrawn, drawnData.bForceDraw );
			}
			else if( nEvent == LevelController.LevelEvent.LOCK )
			{
				GridController.LockData lockData = (GridController.LockData)data;
				grid.cellArray.LockGridColorFromList( lockData.nColorId, lockData.lockList );
			}
		} );
		ctrl.StartGame( 0 );
		ctrl.OnHudEvent( HUD.Events.Go, null );	// the HUD's intro is over: play starts
		return ctrl;
	}

	//--------------------------------------------------------------------------------------------
	// A level copied from a stored grid is played colour by colour to the win; a wrong cell is an error.
	[Fact]
	public void PlayingAStoredGridColourByColourEndsInAWin()
	{
		BootWithTutoManager();
		LevelModel stored = new LevelModel();
		stored.Init( LoadGrid( 0, GRID_5X5_04 ) );
		LevelModel level = new LevelModel( stored );
		GridModel grid = level.gridModel;
		var events = new List<KeyValuePair<LevelController.LevelEvent, object>>();
		GridController ctrl = MakeController( grid, false, events );

		Assert.False( ctrl.TryToDraw( new List<int> { 11 } ) );		// colour 2 cell drawn with colour 0
		GridController.ErrorData error = (GridController.ErrorData)events.Single( e => e.Key == LevelController.LevelEvent.ERROR ).Value;
		Assert.Equal( 11, error.nCellId );
		Assert.False( grid.cellArray.GetCellModel( 11 ).isDrawn );

		for( byte c = 0; c < grid.nColorCount; ++c )
		{
			ctrl.TestAndSelectColor( c );
			Assert.True( ctrl.TryToDraw( CellsOfColor( grid, c ).ToList() ) );
		}

		Assert.Equal( new byte[] { 0, 1, 2 }, events.Where( e => e.Key == LevelController.LevelEvent.COLR_END ).Select( e => ( (GridController.ColorEndData)e.Value ).nColorId ) );
		Assert.Single( events, e => e.Key == LevelController.LevelEvent.WIN );
		Assert.True( grid.IsFinished() );
		Assert.True( ctrl.isFinished );
		Assert.False( stored.gridModel.cellArray.GetCellModel( 0 ).isDrawn );
		Assert.Empty( GameBoot.errors );
	}

	//--------------------------------------------------------------------------------------------
	// Draw rule per cell (colour 0 current): wrong colour is an error, a cell greyed for the colour
	// is skipped unless the level has the no-grey option, a pattern cell is refused, the right colour draws.
	[Theory]
	[InlineData( 11, false, false, true, false )]	// colour 2 cell in an open row/column: error
	[InlineData( 1, false, false, false, false )]	// row 0 holds no colour 0: greyed, skipped
	[InlineData( 1, true, false, true, false )]		// same cell with the no-grey option: error
	[InlineData( 6, false, true, false, false )]	// pattern on a colour 0 cell: refused
	[InlineData( 6, false, false, false, true )]	// colour 0 cell: drawn
	public void TryToDrawAppliesTheCellRule( int nCell, bool bNoGrey, bool bPattern, bool bError, bool bDrawn )
	{
		BootWithTutoManager();
		GridModel grid = LoadGrid( 0, GRID_5X5_04 );
		if( bPattern )
			grid.cellArray.GetCellModel( nCell ).InitSpecialState( GameEnums.CellSpecialState.Pattern );
		var events = new List<KeyValuePair<LevelController.LevelEvent, object>>();
		GridController ctrl = MakeController( grid, bNoGrey, events );

		ctrl.TryToDraw( new List<int> { nCell } );

		Assert.Equal( bError, events.Any( e => e.Key == LevelController.LevelEvent.ERROR ) );
		Assert.Equal( bDrawn, grid.cellArray.GetCellModel( nCell ).isDrawn );
	}

	//--------------------------------------------------------------------------------------------
	// Grey cells: drawing the only colour 0 cell of columns 1-3 finishes them for colour 0, their free
	// cells are locked (LOCK), and a wrong draw there is then skipped instead of counted as an error.
	[Fact]
	public void FinishingAColumnForTheColourGreysItsOtherCells()
	{
		BootWithTutoManager();
		GridModel grid = LoadGrid( 0, GRID_5X5_04 );
		var events = new List<KeyValuePair<LevelController.LevelEvent, object>>();
		GridController ctrl = MakeController( grid, false, events );

		Assert.True( ctrl.TryToDraw( new List<int> { 6, 7, 8, 9 } ) );
		GridController.LockData locked = (GridController.LockData)events.Single( e => e.Key == LevelController.LevelEvent.LOCK ).Value;
		Assert.Equal( new[] { 11, 12, 13 }, locked.lockList.OrderBy( i => i ) );	// 16-18 were grey from the start (row 3 has no colour 0)

		Assert.False( ctrl.TryToDraw( new List<int> { 11 } ) );
		Assert.DoesNotContain( events, e => e.Key == LevelController.LevelEvent.ERROR );
	}

	//--------------------------------------------------------------------------------------------
	// Last-colour mode: with the level's last-colour option, choosing the one colour left starts it
	// (LAST_COLOR_MODE, play stops for GameManager's fill); without the option play goes on.
	[Theory]
	[InlineData( true )]
	[InlineData( false )]
	public void ChoosingTheLastColourLeftStartsLastColourMode( bool bLastColorOption )
	{
		BootWithTutoManager();
		GridModel grid = LoadGrid( 0, GRID_5X5_04 );
		var events = new List<KeyValuePair<LevelController.LevelEvent, object>>();
		GridController ctrl = MakeController( grid, false, events, bLastColorOption );

		for( byte c = 0; c < 2; ++c )
		{
			ctrl.TestAndSelectColor( c );
			ctrl.TryToDraw( CellsOfColor( grid, c ).ToList() );
		}
		Assert.DoesNotContain( events, e => e.Key == LevelController.LevelEvent.LAST_COLOR_MODE );
		ctrl.TestAndSelectColor( 2 );

		Assert.True( grid.IsInLastColor() );
		Assert.Equal( bLastColorOption, events.Any( e => e.Key == LevelController.LevelEvent.LAST_COLOR_MODE ) );
		Assert.Equal( bLastColorOption, ctrl.bIsInLastColor );
	}

	//--------------------------------------------------------------------------------------------
	// Pattern brick: pattern cells refuse draws; drawing everything else raises WIN_PATTERN, not WIN;
	// once the pattern is broken (GameManager.BreakPatternRoutine: RemovePatternOnCells) the last cells win.
	[Fact]
	public void PatternGridWinsOnlyAfterThePatternIsBroken()
	{
		BootWithTutoManager();
		GridModel source = LoadGrid( 0, GRID_5X5_04 );
		source.cellArray.GetCellModel( 1 ).InitSpecialState( GameEnums.CellSpecialState.Pattern );
		source.cellArray.GetCellModel( 2 ).InitSpecialState( GameEnums.CellSpecialState.Pattern );
		GridModel grid = GridModel.DeserializeUnsafe( 5, 5, GridModel.Serialize( source ) );
		var events = new List<KeyValuePair<LevelController.LevelEvent, object>>();
		GridController ctrl = MakeController( grid, false, events );

		for( byte c = 0; c < grid.nColorCount; ++c )
		{
			ctrl.TestAndSelectColor( c );
			ctrl.TryToDraw( CellsOfColor( grid, c ).ToList() );
		}
		Assert.Contains( events, e => e.Key == LevelController.LevelEvent.WIN_PATTERN );
		Assert.DoesNotContain( events, e => e.Key == LevelController.LevelEvent.WIN );
		Assert.False( grid.cellArray.GetCellModel( 1 ).isDrawn );

		grid.RemovePatternOnCells();
		Assert.True( ctrl.TryToDraw( new List<int> { 1, 2 } ) );

		Assert.Single( events, e => e.Key == LevelController.LevelEvent.WIN );
		Assert.True( ctrl.isFinished );
	}

	//--------------------------------------------------------------------------------------------
	// Grid format: every optional section survives Serialize -> DeserializeUnsafe, and the header reads back.
	[Fact]
	public void SerializeThenDeserializeKeepsEverySpecialSection()
	{
		GameBoot.Start();
		GridModel grid = LoadGrid( 0, GRID_5X5_04 );
		CellModel[] cells = grid.cellArray.GetCellArray();
		cells[0].InitSpecialState( GameEnums.CellSpecialState.Hole );
		cells[1].InitSpecialState( GameEnums.CellSpecialState.Pattern );
		cells[2].InitSpecialState( GameEnums.CellSpecialState.Freeze, new FreezeData( 3 ) );
		cells[3].InitSpecialState( GameEnums.CellSpecialState.FreezeGenerator, new FreezeGeneratorData( 2, 4 ) );
		cells[6].InitSpecialState( GameEnums.CellSpecialState.Bomb, new ChainedBombData( 10, ChainedBombData.BombLink.Left | ChainedBombData.BombLink.Down ) );
		cells[7].InitSpecialState( GameEnums.CellSpecialState.PoisonBomb, new PoisonBombData( 5 ) );
		cells[8].InitSpecialState( GameEnums.CellSpecialState.RemoveBomb, new RemoveBombData( 7 ) );
		cells[24].InitSpecialState( GameEnums.CellSpecialState.GameOverBomb, new GameOverBombData( 64 ) );
		grid.ReCreateClues();
		grid.clues.GetClueColorModel( 2 ).colClue.GetClueArray( 4 ).HideClue( 0 );

		byte[] bytes = GridModel.Serialize( grid );
		BitField bitField = new BitField( bytes );
		GridCollection.GridHeader header = GridCollection.ReadGridHeaderUnsafe( ref bitField );
		GridModel read = GridModel.DeserializeUnsafe( 5, 5, bytes );

		Assert.Equal( 3, header.m_nColors );
		Assert.Equal( 0xFF | ( 1 << DifficultyBrickFlag.hiddenCluesflagIndex ), header.m_xBrickFlag.flags );
		for( int i = 0; i < cells.Length; ++i )
		{
			CellModel a = cells[i], b = read.cellArray.GetCellModel( i );
			Assert.Equal( a.colorIndex, b.colorIndex );
			Assert.Equal( a.specialState, b.specialState );
			Assert.Equal( Describe( a.specialData ), Describe( b.specialData ) );
		}
		Assert.True( read.clues.GetClueColorModel( 2 ).colClue.GetClueArray( 4 ).clueArray[0].isHidden );
		Assert.Equal( bytes, GridModel.Serialize( read ) );
	}

	static string Describe( CellSpecialStateData data )
	{
		if( data == null ) return "none";
		FreezeGeneratorData generator = data as FreezeGeneratorData;
		if( generator != null ) return "generator " + generator.health + " " + generator.generatedIceHealth;
		FreezeData freeze = data as FreezeData;
		if( freeze != null ) return "freeze " + freeze.health;
		ChainedBombData chained = data as ChainedBombData;
		if( chained != null ) return "chained " + chained.Serialize();
		return data.GetType().Name + " " + ( (BombData)data ).Serialize();
	}

	//--------------------------------------------------------------------------------------------
	// An ice generator read from the grid bytes spawns ice, as GameManager.UpdateGenerators does after a move.
	[Fact]
	public void StoredIceGeneratorSpawnsIceOnAnEmptyCell()
	{
		GameBoot.Start();
		GridModel grid = LoadGrid( 0, GRID_5X5_04 );
		grid.cellArray.GetCellModel( 12 ).InitSpecialState( GameEnums.CellSpecialState.FreezeGenerator, new FreezeGeneratorData( 1, 3 ) );
		GridModel stored = GridModel.DeserializeUnsafe( 5, 5, GridModel.Serialize( grid ) );

		List<int> generators = stored.cellArray.GetFreezeGenerator();
		List<CellArrayModel.CellModifiedSpecialState> spawned = stored.cellArray.AddFreeze( generators.Count );

		Assert.Equal( new List<int> { 12 }, generators );
		Assert.Single( spawned );
		Assert.Equal( GameEnums.CellSpecialState.Freeze, stored.cellArray.GetCellModel( spawned[0].nCellId ).specialState );
		Assert.Equal( 3, ( (FreezeData)spawned[0].data ).health );	// the generator's ice health
	}

	//--------------------------------------------------------------------------------------------
	// Drawing next to ice takes one health per neighbour drawn; drawing a game-over bomb's cell defuses it.
	[Fact]
	public void DrawingNextToIceChipsItAndDrawingABombCellDefusesIt()
	{
		GameBoot.Start();
		GridModel grid = LoadGrid( 0, GRID_5X5_04 );
		CellArrayModel cells = grid.cellArray;
		cells.GetCellModel( 7 ).InitSpecialState( GameEnums.CellSpecialState.Freeze, new FreezeData( 2 ) );
		cells.GetCellModel( 9 ).InitSpecialState( GameEnums.CellSpecialState.GameOverBomb, new GameOverBombData( 3 ) );
		List<int> drawn = new List<int>();

		var first = cells.DrawnCells( new[] { 6 }, 0, true, ref drawn );
		Assert.Equal( 1, ( (FreezeData)cells.GetCellModel( 7 ).specialData ).health );
		Assert.Equal( 2, ( (FreezeData)first.Single().previousData ).health );

		var second = cells.DrawnCells( new[] { 8, 9 }, 0, true, ref drawn );
		Assert.Equal( GameEnums.CellSpecialState.Count, cells.GetCellModel( 7 ).specialState );
		Assert.Equal( GameEnums.CellSpecialState.Count, cells.GetCellModel( 9 ).specialState );
		Assert.Equal( new[] { GameEnums.CellSpecialState.Freeze, GameEnums.CellSpecialState.GameOverBomb }, second.Select( m => m.previousSpecialState ).OrderBy( s => s ) );
		Assert.Equal( new List<int> { 6, 8, 9 }, drawn );
	}

	//--------------------------------------------------------------------------------------------
	// Each counted move lowers every bomb's countdown; a bomb at 1 goes off with its own malus.
	[Theory]
	[InlineData( GameEnums.CellSpecialState.Bomb, GameEnums.SpecialMalusType.Fatal )]
	[InlineData( GameEnums.CellSpecialState.PoisonBomb, GameEnums.SpecialMalusType.Poison )]
	[InlineData( GameEnums.CellSpecialState.RemoveBomb, GameEnums.SpecialMalusType.Remove )]
	[InlineData( GameEnums.CellSpecialState.GameOverBomb, GameEnums.SpecialMalusType.Fatal )]
	public void BombCountsDownThenGoesOffWithItsMalus( GameEnums.CellSpecialState eBomb, GameEnums.SpecialMalusType eMalus )
	{
		GameBoot.Start();
		GridModel grid = LoadGrid( 0, GRID_5X5_04 );
		BombData data = eBomb == GameEnums.CellSpecialState.Bomb ? new ChainedBombData( 2, ChainedBombData.BombLink.Left )
			: eBomb == GameEnums.CellSpecialState.PoisonBomb ? new PoisonBombData( 2 )
			: eBomb == GameEnums.CellSpecialState.RemoveBomb ? (BombData)new RemoveBombData( 2 ) : new GameOverBombData( 2 );
		grid.cellArray.GetCellModel( 12 ).InitSpecialState( eBomb, data );
		var modif = new List<CellArrayModel.CellModifiedSpecialState>();

		Assert.Empty( grid.cellArray.UpdateSpecialStateCounter( ref modif ) );
		Assert.Equal( 1, ( (BombData)grid.cellArray.GetCellModel( 12 ).specialData ).countdown );
		CellArrayModel.SpecialStateMalus malus = grid.cellArray.UpdateSpecialStateCounter( ref modif ).Single();

		Assert.Equal( eMalus, malus.eMalusType );
		Assert.Equal( 12, malus.nCellId );
		Assert.Equal( GameEnums.CellSpecialState.Count, grid.cellArray.GetCellModel( 12 ).specialState );
	}

	//--------------------------------------------------------------------------------------------
	// In a grid tutorial: a step's <BRICKS eCellState Param="cell-value,..."/> puts bricks on cells
	// (GameManager 3645 -> CellArrayModel.UpdateSpecialStateFromTuto); Count clears them.
	[Theory]
	[InlineData( "Freeze", "12-2,13-1", GameEnums.CellSpecialState.Freeze )]
	[InlineData( "PoisonBomb", "12-2,13-1", GameEnums.CellSpecialState.PoisonBomb )]
	[InlineData( "RemoveBomb", "12-2,13-1", GameEnums.CellSpecialState.RemoveBomb )]
	public void TutorialStepPutsItsBricksOnTheGivenCells( string sState, string sParam, GameEnums.CellSpecialState eState )
	{
		GameBoot.Start();
		GridModel grid = LoadGrid( 0, GRID_5X5_04 );
		var modif = new List<CellArrayModel.CellModifiedSpecialState>();

		grid.cellArray.UpdateSpecialStateFromTuto( new List<TutoGridStep.TutoChallengeBricksUpdate> { Bricks( sState, sParam ) }, ref modif );
		Assert.Equal( new[] { eState, eState }, new[] { grid.cellArray.GetCellModel( 12 ).specialState, grid.cellArray.GetCellModel( 13 ).specialState } );
		Assert.Equal( new[] { "freeze 2", "freeze 1" }.Select( d => eState == GameEnums.CellSpecialState.Freeze ? d : eState + "Data " + d.Substring( 7 ) ),
			new[] { 12, 13 }.Select( i => Describe( grid.cellArray.GetCellModel( i ).specialData ) ) );
		Assert.Equal( new[] { 12, 13 }, modif.Select( m => m.nCellId ) );

		grid.cellArray.UpdateSpecialStateFromTuto( new List<TutoGridStep.TutoChallengeBricksUpdate> { Bricks( "Count", "12" ) }, ref modif );
		Assert.Equal( GameEnums.CellSpecialState.Count, grid.cellArray.GetCellModel( 12 ).specialState );
	}

	static TutoGridStep.TutoChallengeBricksUpdate Bricks( string sState, string sParam )
	{
		lwXmlReader reader = new lwXmlReader();
		reader.Init( "<BRICKS eCellState=\"" + sState + "\" Param=\"" + sParam + "\"/>" );
		while( reader.Read() && !reader.IsNodeElement() ) { }
		return new TutoGridStep.TutoChallengeBricksUpdate( reader );
	}

	//--------------------------------------------------------------------------------------------
	// A card turns its grid (RotateAndFlip) and the clues turn with the cells: they match the clues
	// rebuilt from the turned cells, and the cells land where FindSwapIndex says.
	[Theory]
	[InlineData( 90, false, false )]
	[InlineData( 180, false, false )]
	[InlineData( 270, false, false )]
	[InlineData( 0, true, false )]
	[InlineData( 90, false, true )]
	[InlineData( 270, true, true )]
	public void RotateAndFlipTurnsCellsAndCluesTogether( int nAngle, bool bFlipH, bool bFlipV )
	{
		GameBoot.Start();
		GridModel grid = LoadGrid( 1, 2 );	// 7x5, 5 colours
		GridModel original = new GridModel( grid );

		grid.RotateAndFlip( nAngle, bFlipH, bFlipV );
		GridModel rebuilt = GridModel.DeserializeUnsafe( (int)grid.nGridWidth, (int)grid.nGridHeight, GridModel.Serialize( grid ) );

		Assert.Equal( nAngle % 180 == 90 ? 5u : 7u, grid.nGridWidth );
		for( int i = 0; i < original.cellArray.nArraySize; ++i )
		{
			int nTarget = CellArrayModel.FindSwapIndex( 7, 5, i, nAngle, bFlipH, bFlipV );
			Assert.Equal( original.cellArray.GetCellModel( i ).colorIndex, grid.cellArray.GetCellModel( nTarget ).colorIndex );
			Assert.Equal( nTarget, grid.cellArray.GetCellModel( nTarget ).nId );
		}
		for( byte c = 0; c < grid.nColorCount; ++c )
		{
			for( int r = 0; r < grid.nGridHeight; ++r )
				Assert.Equal( rebuilt.GetHint( true, r, c ), grid.GetHint( true, r, c ) );
			for( int k = 0; k < grid.nGridWidth; ++k )
				Assert.Equal( rebuilt.GetHint( false, k, c ), grid.GetHint( false, k, c ) );
		}
	}

	//--------------------------------------------------------------------------------------------
	// Grid search: criteria match on size, colour and difficulty bounds, bricks and tactics
	// (shipped 5x5: colours 3,4,5,3,4,5; difficulty 34,23,27,11,24,30; no bricks).
	[Fact]
	public void CollectionCriteriaFilterOnSizeColoursDifficultyBricksAndTactics()
	{
		GameBoot.Start();
		GridCollection collection = Collection( 0 );
		GridCollection.GridCriteria criteria = new GridCollection.GridCriteria();
		criteria.m_requestedWidth = 5;
		criteria.m_requestedHeight = 5;
		criteria.m_requestedMinimalColorCount = 3;
		criteria.m_requestedMaximalColorCount = 4;
		criteria.m_requestedMinimalDifficulty = 0;
		criteria.m_requestedMaximalDifficulty = 30;
		criteria.m_requestedDifficultyBricks = 0;
		criteria.m_allowedDifficultyBricks = DifficultyBrickFlag.allBricksFlagValue;
		criteria.m_allowedTactics = Solver.Constants.allTactics;
		criteria.m_requestedTactics = Solver.Constants.noTactics;

		Assert.Equal( new[] { 1, 3, 4 }, collection.GetGridIndexesMatchingCriteria( criteria ) );
		int nFirst;
		Assert.True( collection.GetFirstGridIndexMatchingCriteria( criteria, out nFirst ) );
		Assert.Equal( 1, nFirst );

		GridCollection.GridCriteria withBrick = criteria;
		withBrick.m_requestedDifficultyBricks = 1 << (int)GameEnums.CellSpecialState.Freeze;
		Assert.Empty( collection.GetGridIndexesMatchingCriteria( withBrick ) );

		GridCollection.GridCriteria onlyFillAll = criteria;
		onlyFillAll.m_allowedTactics = new lwEnumFlag<Solver.Tactic>( Solver.Tactic.SplitByDeadCell, Solver.Tactic.FillAll );
		Assert.Equal( new[] { 3, 4 }, collection.GetGridIndexesMatchingCriteria( onlyFillAll ) );	// solved by those two alone

		GridCollection.GridCriteria otherSize = criteria;
		otherSize.m_requestedWidth = 7;
		Assert.Empty( collection.GetGridIndexesMatchingCriteria( otherSize ) );
		Assert.Equal( new[] { 1, 3, 4 }, collection.GetGridIndexesMatchingCriteriaDontCareSize( otherSize ) );
	}

	//--------------------------------------------------------------------------------------------
	// Score and bonus parameters this file's level tests read; GameParams statics are put back afterwards.
	const string SCORE_PARAMS = "<GAME_PARAMS>"
		+ "<SCORE_SYSTEM nScoreStep=\"[50,200]\" fDropProba=\"[0.5,0.8,1]\" fProbaMultiplier=\"[0.7,0.3]\" nMultiplierValue=\"[2,3,4]\""
		+ " fCellsPerSeconds=\"[1]\" nBonusPointDropPace=\"5\" nBonusMultiplierDropPace=\"10\"/>"
		+ "<GRID_BONUS nMoveDuration=\"5\" fStartCountBasedOnGridSize=\"0.08\" nExtraBonusPace=\"25\"/>"
		+ "<SCORE_GOAL sFormula=\"GRID_CELLS * CARD_CURRENT_POINTS * CARD_SCORE_FACTOR + (BONUS_CELLS_POINTS + BONUS_MULTIPLIERS_POINTS) / 2\"/>"
		+ "<TIMED_LEVEL sFormula=\"GRID_WIDTH * (GRID_HEIGHT - 1) - ERROR_PENALTY_POINTS\"/>"
		+ "</GAME_PARAMS>";

	// The level of card 2 (5 cells points, goal factors 0.5/0.75/1, bonus points 50/100/150) on 5x5_04 with
	// one hole, set as LaunchMenu.SetLevel does (GameContext.SetCurrentLevelModel builds the LevelGoals).
	static LevelGoals SetLevelWithCard2( out LevelModel level )
	{
		GameSingleton game = GameSingleton.instance;
		// GameSingleton.Init 1342-1345: tier assets, then m_cardManager = new CardManager( tierAssets );
		TierAsset[] tierAssets = new TierAsset[ lwAssetHolder.GetAssetArrayCount( "Tiers", false ) ];
		for( int i = 0; i < tierAssets.Length; ++i )
			tierAssets[ i ] = lwAssetHolder.GetArrayAssetElement<TierAsset>( "Tiers", i );
		typeof( GameSingleton ).GetField( "m_cardManager", BindingFlags.NonPublic | BindingFlags.Instance ).SetValue( game, new CardManager( tierAssets ) );

		GridModel grid = LoadGrid( 0, GRID_5X5_04 );
		grid.cellArray.GetCellModel( 0 ).InitSpecialState( GameEnums.CellSpecialState.Hole );
		level = new LevelModel();
		level.Init( GridModel.DeserializeUnsafe( 5, 5, GridModel.Serialize( grid ) ) );
		game.context.SetCurrentLevelModel( level, game.cardManager.GetCardModel( 2u ) );
		return game.context.levelGoals;
	}

	static void WithScoreParams( System.Action test )
	{
		GameParams.ScoreSystemParam scoreSystem = GameParams.SCORE_SYSTEM;
		GameParams.GridBonusParam gridBonus = GameParams.GRID_BONUS;
		GameParams.ScoreGoalParam scoreGoal = GameParams.SCORE_GOAL;
		GameParams.TimedLevelParam timedLevel = GameParams.TIMED_LEVEL;
		try
		{
			BootWithTutoManager();
			GameParams.ReadString( SCORE_PARAMS );
			test();
		}
		finally
		{
			GameParams.SCORE_SYSTEM = scoreSystem;
			GameParams.GRID_BONUS = gridBonus;
			GameParams.SCORE_GOAL = scoreGoal;
			GameParams.TIMED_LEVEL = timedLevel;
		}
	}

	//--------------------------------------------------------------------------------------------
	// Score goals: each medal's goal is the SCORE_GOAL formula over the level's symbols (playable cells,
	// card points, the medal's card factor, the rolled bonus totals); the timer is the TIMED_LEVEL formula;
	// a score gets the best medal it reaches.
	[Fact]
	public void ScoreGoalsAndTimerComeFromTheFormulasOverTheLevelsSymbols()
	{
		WithScoreParams( delegate
		{
			LevelModel level;
			LevelGoals goals = SetLevelWithCard2( out level );
			int nBonusHalf = ( goals.nTotalBonusPoints + goals.nTotalBonusMultiplier ) / 2;

			Assert.Equal( 24 * 10 * 0.5 + nBonusHalf, goals.nScoreGoals[ LevelGoals.Kind.Bronze ], 0 );
			Assert.Equal( 24 * 10 * 0.75 + nBonusHalf, goals.nScoreGoals[ LevelGoals.Kind.Silver ], 0 );
			Assert.Equal( 24 * 10 * 1.0 + nBonusHalf, goals.nScoreGoals[ LevelGoals.Kind.Gold ], 0 );
			Assert.Equal( 5 * 4 + 50 * 10, goals.fTimerMaxDuration );	// penalty = tier 50 x card 10 points, negated
			Assert.Equal( LevelGoals.Kind.Bronze, goals.GetKindFromScore( 0 ) );
			Assert.Equal( LevelGoals.Kind.Silver, goals.GetKindFromScore( goals.nScoreGoals[ LevelGoals.Kind.Gold ] - 1 ) );
			Assert.Equal( LevelGoals.Kind.Gold, goals.GetKindFromScore( goals.nScoreGoals[ LevelGoals.Kind.Gold ] ) );
			Assert.Empty( GameBoot.errors );
		} );
	}

	//--------------------------------------------------------------------------------------------
	// Timed brick: the played copy of a level keeps its Timed option; the timer is the TIMED_LEVEL formula,
	// or the option's duration when the formula gives no time, or 100 s when neither does.
	[Theory]
	[InlineData( "GRID_WIDTH * 2", 90f, 10f )]
	[InlineData( "", 90f, 90f )]
	[InlineData( "", 0f, 100f )]
	public void TimedLevelTimerComesFromTheFormulaElseTheLevelOption( string sFormula, float fTimedOption, float fExpected )
	{
		WithScoreParams( delegate
		{
			LevelModel level;
			SetLevelWithCard2( out level );
			if( fTimedOption > 0 )
				level.optionsDataDictionary.AddData( Level.Options.Timed, new Level.TimedOptionData( fTimedOption ) );
			GameParams.TIMED_LEVEL.sFormula = sFormula;

			LevelGoals goals = new LevelGoals( new LevelModel( level ) );

			Assert.Equal( fTimedOption > 0, new LevelModel( level ).HasBrick( GameEnums.GridBrick.Timed ) );
			Assert.Equal( fExpected, goals.fTimerMaxDuration );
		} );
	}

	//--------------------------------------------------------------------------------------------
	// Bonus cells: LevelGoals rolls one bonus per point pace, multiplier pace and extra pace plus the start
	// cells, interleaved by pace (points first on ties), and PointsCellManager hands them out in that order,
	// then plain points.
	[Fact]
	public void BonusCellsAreRolledAtTheirPacesAndHandedOutInOrder()
	{
		WithScoreParams( delegate
		{
			UnityEngine.Random.InitState( 3 );
			LevelModel level;
			LevelGoals goals = SetLevelWithCard2( out level );
			PointsCellManager points = new PointsCellManager( null, PointsCellManager.Type.Standard, goals );

			GameEnums.BonusType P = GameEnums.BonusType.Points, M = GameEnums.BonusType.Multipliers;
			// 24 cells: 24/5 points + 24/10 multipliers + 24/25 extra + round(0.08 x 25) start cells
			Assert.Equal( new[] { P, M, P, P, M, P, P, M }, goals.bonusStructArray.Select( b => b.m_eBonusPoints ) );
			Assert.Equal( goals.bonusStructArray.Where( b => b.m_eBonusPoints == P ).Sum( b => new[] { 50, 100, 150 }[ b.m_nRarityBonus ] ), goals.nTotalBonusPoints );
			Assert.Equal( goals.bonusStructArray.Where( b => b.m_eBonusPoints == M ).Sum( b => new[] { 2, 3, 4 }[ b.m_nRarityBonus ] * 10 ), goals.nTotalBonusMultiplier );
			foreach( LevelGoals.BonusStruct rolled in goals.bonusStructArray )
				Assert.Equal( rolled, points.GetNextBonus() );
			Assert.Equal( P, points.GetNextBonus().m_eBonusPoints );
			Assert.Equal( new[] { 50, 100, 150 }, points.nPointValues );
		} );
	}

	// The treasure-hunt map outlines its selection with GridBorderMesh: a 2x2 block closes in one quad a side.
	[Fact]
	public void SelectionOutlineOfABlockClosesAroundIt()
	{
		GameBoot.Start();
		GridBorderMesh border = new GridBorderMesh();
		border.Init( new[] { 1, 1, 1, 1 }, 2, 2, 0.4f );

		border.CreateBorders( 120f );

		Assert.Empty( GameBoot.errors );
		Assert.Equal( 16, border.borderMesh.vertices.Length );
	}

	// Erasing a share of the drawn cells on a grid with nothing drawn erases nothing.
	[Fact]
	public void ErasingAShareOfAGridWithNothingDrawnErasesNothing()
	{
		GridModel grid = LoadGrid( 0, GRID_5X5_04 );

		Assert.Empty( grid.cellArray.EraseCells( 0.5f ) );
	}
}

// Slips that gave a wrong result in a job: notifications, game-over bomb points, block merging of the
// solver, card upgrade tracking, floats saved under a comma-decimal
// culture (stats, Timed brick), the last-colour jump arc, the stats diagram's opacity, the flow layout's lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SlipTests
{
	const BindingFlags ANY = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

	static void Set( object target, string sField, object value )
	{
		target.GetType().GetField( sField, ANY ).SetValue( target, value );
	}

	//------------------------------------------------------------------ notifications
	// With a quest in progress the quest reminder has the has-quest wording; a daily reward already due is not scheduled.
	[Fact]
	public void PauseSchedulesTheHasQuestWordingAndNoDailyRewardAlreadyDue()
	{
		GameSingleton game = ServBoot.Start();
		uint nNow = lwTools.GetTimeSinceUnixEpoch();
		game.tutoManager.bTutoOn = false;
		game.save.m_nNextObjectiveTime = nNow + 3600;
		game.objectives.AddProgress( "q1", 3, null, 0, 0 );
		Set( game.dailyRewardManager, "m_nNextDailyRewardTime", nNow - 60 );
		NotifManager notif = new NotifManager();
		notif.Init( game.save.m_bNotifications );

		notif.Setup();

		Assert.Equal( "Quests waiting", Assert.Single( LocalNotif.Scheduled, n => n.Id == (int)NotifManager.NotifType.Objective ).Title );
		Assert.DoesNotContain( LocalNotif.Scheduled, n => n.Id == (int)NotifManager.NotifType.Daily );
	}

	//------------------------------------------------------------------ game-over bomb
	// Drawing a game-over bomb's cell clears it (CellArrayModel.DrawnCells); the draw effect then pays its countdown.
	[Fact]
	public void DrawnGameOverBombPaysItsCountdownInPoints()
	{
		GameSingleton game = GameBoot.Start();
		GameBoot.Set( game, "m_gameStats", new GameStats() );						// Init 1455
		game.stats.StartLevel( false, 0 );
		GridModel grid = GridModel.DeserializeFromStorage( lwAssetHolder.GetArrayAssetElement<GridCollection>( "GridCollection", 0 ), 3 );
		grid.cellArray.GetCellModel( 9 ).InitSpecialState( GameEnums.CellSpecialState.GameOverBomb, new GameOverBombData( 3 ) );
		List<int> drawn = new List<int>();
		List<CellArrayModel.CellModifiedSpecialState> modifs = grid.cellArray.DrawnCells( new[] { 9 }, 0, true, ref drawn );
		// GameManager with the level model and view it reads (no scene: inactive objects, no Awake).
		GameObject go = new GameObject( "GameManager" );
		go.SetActive( false );
		GameManager manager = go.AddComponent<GameManager>();
		LevelView view = go.AddComponent<LevelView>();
		GridView gridView = go.AddComponent<GridView>();
		CellArrayView cellsView = go.AddComponent<CellArrayView>();
		Set( cellsView, "m_cells", new CellView[ 0 ] );
		Set( gridView, "m_cellArray", cellsView );
		Set( view, "m_gridView", gridView );
		LevelModel level = new LevelModel();
		level.Init( grid );
		Set( manager, "m_pGame", game );
		Set( manager, "m_levelModel", level );
		Set( manager, "m_levelView", view );

		typeof( GameManager ).GetMethod( "TriggerModifStateEffects", ANY ).Invoke( manager, new object[] { 9, 1, modifs[ 0 ] } );

		Assert.Equal( GameParams.BRICKS_BOMB_VALUE * 3, game.stats.nScore );
	}

	//------------------------------------------------------------------ solver block merging
	// Row 0 of 7x5: blocks at 0, 2, 4, 6; holes at 1 and 5 join their neighbours, cell 3 is free and splits them.
	[Fact]
	public void MergingKeepsAJoinMadeBeforeTheLastRun()
	{
		GameBoot.Start();
		GridModel grid = GridModel.DeserializeFromStorage( lwAssetHolder.GetArrayAssetElement<GridCollection>( "GridCollection", 1 ), 0 );
		grid.cellArray.GetCellModel( 1 ).InitSpecialState( GameEnums.CellSpecialState.Hole, null );
		grid.cellArray.GetCellModel( 5 ).InitSpecialState( GameEnums.CellSpecialState.Hole, null );
		Assembly solver = typeof( Solver.Grid ).Assembly;
		Type tSequence = solver.GetType( "Solver.Sequence" ), tBlock = solver.GetType( "Solver.Sequence+CellBlock" ), tCell = solver.GetType( "Solver.CellModelWrapper" );
		Solver.Cell[] row = new Solver.Grid( grid ).GetCellArray( true, 0 );
		Array cells = Array.CreateInstance( tCell, row.Length );
		for( int i = 0; i < row.Length; ++i )
			cells.SetValue( Activator.CreateInstance( tCell, ANY, null, new object[] { row[ i ], true }, null ), i );
		object sequence = Activator.CreateInstance( tSequence, true );
		Set( sequence, "m_cells", cells );
		IList blocks = (IList)Activator.CreateInstance( typeof( List<> ).MakeGenericType( tBlock ) );
		foreach( int nStart in new[] { 0, 2, 4, 6 } )
			blocks.Add( Activator.CreateInstance( tBlock, ANY, null, new object[] { sequence, nStart, 1 }, null ) );
		object[] args = { blocks };

		Assert.True( (bool)solver.GetType( "Solver.Tools" ).GetMethod( "MergeDrawnCellBlock", ANY ).Invoke( null, args ) );
		List<string> merged = new List<string>();
		foreach( object block in (IList)args[ 0 ] )
			merged.Add( tBlock.GetField( "startIndex", ANY ).GetValue( block ) + "+" + tBlock.GetField( "cellCount", ANY ).GetValue( block ) );
		Assert.Equal( new[] { "0+3", "4+3" }, merged );
	}

	//------------------------------------------------------------------ card upgrade tracking
	// The upgrade bought is tracked with the price paid (card 1, level 0 to 1: 20 coins), not the next level's.
	[Fact]
	public void CardUpgradeIsTrackedWithThePricePaid()
	{
		GameSingleton game = ServBoot.Start();
		GameBoot.Set( game, "m_soundManager", new GameObject( "SoundManager" ).AddComponent<SoundManager>() );	// Init 1480-1481
		game.cardManager.AddCardOccurrence( 1u, 2 );
		// The menus with the parts UpgradeCard reaches (no scene: inactive objects, no Awake).
		GameObject go = new GameObject( "Menus" );
		go.SetActive( false );
		FootMenu foot = go.AddComponent<FootMenu>();
		Set( foot, "m_goCollectionNewNotif", new GameObject() );
		Set( foot, "m_goCollectionUpgradeNotif", new GameObject() );
		GameBoot.Set( game, "m_footMenu", foot );
		CardDetailsMenu menu = go.AddComponent<CardDetailsMenu>();
		Set( menu, "m_pGame", game );
		Set( menu, "m_cardModel", game.cardManager.GetCardModel( 1u ) );
		Set( menu, "m_canvasGroup", go.AddComponent<CanvasGroup>() );
		Set( menu, "m_btnUpgrade", go.AddComponent<Button>() );
		Set( menu, "m_upgradeView", go.AddComponent<CardUpgradeView>() );

		typeof( CardDetailsMenu ).GetMethod( "UpgradeCard", ANY ).Invoke( menu, null );

		Net.Zenlevel.EventStreamBasicEvent tracked = Net.Zenlevel.EventStream.sentEvents[ Net.Zenlevel.EventStream.sentEvents.Count - 1 ];
		Assert.Equal( 1, game.cardManager.GetCardModel( 1u ).nLevel );
		Assert.Equal( 20, typeof( EventStreamItemOutEvent ).GetField( "item_amount", ANY ).GetValue( (EventStreamItemOutEvent)tracked ) );
	}

	//------------------------------------------------------------------ stats, Timed
	// Under a comma-decimal culture the saved play time and a Timed level's duration read back as written.
	[Fact]
	public void FloatsWrittenUnderACommaCultureReadBack()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		try
		{
			CultureInfo.CurrentCulture = new CultureInfo( "fr-FR" );
			PlayerStatsData stats = new PlayerStatsData();
			stats.Reset();
			stats.UpdateEndLevel( true, 0, 0, 12.5, 0, 0, 0, new bool[ GameEnums.brickCount ], 0 );
			PlayerStatsData read = new PlayerStatsData();
			read.Deserialize( stats.Serialize() );
			Level.OptionDataDictionary options = new Level.OptionDataDictionary();
			options.AddData( Level.Options.Timed, new Level.TimedOptionData( 90.5f ) );
			Level.OptionDataDictionary copy = new Level.OptionDataDictionary();
			copy.Deserialize( options.Serialize() );

			Assert.Equal( 12.5, read.m_fTotalGridGameTime );
			Assert.Equal( 90.5f, copy.GetData<Level.TimedOptionData>().fDurationInSeconds );
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	//------------------------------------------------------------------ last colour
	// The marker jumping to the last colour bows off its path, square to it, even when the path is diagonal.
	[Fact]
	public void LastColourJumpArcsSquareToADiagonalPath()
	{
		GameBoot.Start();
		FxLastColorJumper jumper = new GameObject( "Jumper", typeof( RectTransform ) ).AddComponent<FxLastColorJumper>();
		jumper.Init( null, GameEnums.ViewFxPrefab.LastColorJumper, new FxLastColorJumper.fxLastColorJumperData( Vector2.zero, new Vector2( 100, 100 ), Color.white, 1.0f ) );

		EngineLoop.RunUntil( () => false, 30 );

		Vector2 vPos = jumper.GetComponent<RectTransform>().anchoredPosition;
		Assert.InRange( vPos.x + vPos.y, 50f, 150f );				// along the path: about half way
		Assert.InRange( vPos.y - vPos.x, 400f, 430f );			// across it: the 300-unit bump, up and to the left
	}

	//------------------------------------------------------------------ stats
	// The stats diagram's UI sets the opacity in its Awake; a diagram that built its mesh first takes it too.
	[Fact]
	public void StatsDiagramTakesTheOpacityOfItsUIAfterItsMeshIsBuilt()
	{
		GameBoot.Start();
		KiviatDiagram kiviat = new GameObject( "Kiviat" ).AddComponent<KiviatDiagram>();
		GameObject goUI = new GameObject( "KiviatUI" );
		goUI.SetActive( false );
		KiviatDiagramUI ui = goUI.AddComponent<KiviatDiagramUI>();
		Set( ui, "m_kiviat", kiviat );
		Set( ui, "m_edgeImagePrefab", new GameObject( "Edge", typeof( RectTransform ) ).AddComponent<Image>() );

		goUI.SetActive( true );

		Assert.Equal( 9, kiviat.bkgMesh.colors.Length );
		Assert.All( kiviat.bkgMesh.colors, c => Assert.Equal( .7f, c.a, 3 ) );
	}

	//------------------------------------------------------------------ flow layout
	// Going right then up, the first line sits on the bottom edge and the next one stacks above it.
	[Fact]
	public void FlowLayoutGoingUpStacksItsLinesUpward()
	{
		GameBoot.Start();
		GameObject root = new GameObject( "Flow", typeof( RectTransform ) );
		( (RectTransform)root.transform ).sizeDelta = new Vector2( 200, 200 );
		FlowLayout flow = root.AddComponent<FlowLayout>();
		Set( flow, "m_direction", Enum.Parse( typeof( FlowLayout ).GetNestedType( "Direction", ANY ), "GoRightThenGoUp" ) );
		RectTransform[] children = new RectTransform[ 3 ];
		for( int i = 0; i < children.Length; i++ )
		{
			LayoutElement element = new GameObject( "Child" + i, typeof( RectTransform ) ).AddComponent<LayoutElement>();
			element.preferredWidth = 80;
			element.preferredHeight = 50;
			children[ i ] = (RectTransform)element.transform;
			children[ i ].SetParent( root.transform );
		}

		flow.CalculateLayoutInputHorizontal();
		flow.CalculateLayoutInputVertical();
		flow.SetLayoutHorizontal();
		flow.SetLayoutVertical();

		// Children are anchored top-left: the bottom edge is at -200, a line's centre half its height above.
		Assert.Equal( -175f, children[ 0 ].anchoredPosition.y );
		Assert.Equal( -175f, children[ 1 ].anchoredPosition.y );
		Assert.Equal( -125f, children[ 2 ].anchoredPosition.y );
	}
}

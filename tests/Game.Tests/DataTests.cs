// The jobs that the shipped data (Resources/) makes happen in play: meta and grid tutorial, card ids,
// power-ups, XP level-up, score goals, smart messages, achievement, tier and deck-slot
// unlocks, shop offers, colour profile.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class DataTests
{
	static GridModel LoadGrid( GameSingleton game, string sName )
	{
		GridModel grid = null;
		game.gridCollectionManager.SearchWithName( sName, delegate( int nCollection, int nGrid, GridModel found ) { grid = found; } );
		EngineLoop.RunUntil( () => grid != null, 100 );
		return grid;
	}

	// The controller as GameManager builds it, with the model steps of GameManager.MakeDraw on DRAW and of
	// GameManager.UpdateLockRoutine on LOCK; the events it sends are kept.
	static GridController Play( GridModel grid, List<KeyValuePair<LevelController.LevelEvent, object>> events )
	{
		GridController ctrl = null;
		ctrl = new GridController( grid, null, false, false, null, delegate( LevelController.LevelEvent nEvent, object data )
		{
			events.Add( new KeyValuePair<LevelController.LevelEvent, object>( nEvent, data ) );
			if( nEvent == LevelController.LevelEvent.DRAW )
			{
				GridController.DrawnData drawnData = (GridController.DrawnData)data;
				List<int> reallyDrawn = new List<int>();
				grid.cellArray.DrawnCells( drawnData.GetDrawnIdList( false ).ToArray(), drawnData.nColorId, true, ref reallyDrawn, drawnData.bForceDraw );
			}
			else if( nEvent == LevelController.LevelEvent.LOCK )
			{
				GridController.LockData lockData = (GridController.LockData)data;
				grid.cellArray.LockGridColorFromList( lockData.nColorId, lockData.lockList );
			}
		} );
		return ctrl;
	}

	//------------------------------------------------------------------ tutorials
	// A new player, through GameSingleton.TestMetaTutoStep in the contexts the game calls it in: the first launch
	// (GameState MAIN_MENU) gives card 1 and starts the treasure-hunt timer; the launch menu's start takes no step;
	// the Play button sets the grid tutorial with that card, played to the win; back from the grid
	// (GameManager.BackToMenu) every flag step runs, then the launch menu's tutorial is started.
	// Each state change asked for (OnMetaTutoStepApplied: curtains and menus, prefabs that don't ship) stops there,
	// as does the launch menu tutorial, which the LaunchMenu prefab would run: the test checks the step it would run.
	[Fact]
	public void NewPlayerTutorialGivesCardOnePlaysTheGridReachesEveryFlagThenStartsTheShuffleUnlock()
	{
		GameSingleton game = MetaBoot.Start();
		GameBoot.Set( game, "m_gameStats", new GameStats() );										// Init 1455
		GameBoot.Set( game, "m_gameContext", new GameContext() );									// Init 1478
		TutoManager tuto = game.tutoManager;
		MetaBoot.Run( game, tuto.ReadTutoXml() );
		Assert.False( tuto.bFirstStepsDone );
		var stops = new List<string>();
		Application.LogCallback onLog = delegate( string sCondition, string sStack, LogType eType ) { if( eType == LogType.Exception ) stops.Add( sStack ); };
		Application.logMessageReceived += onLog;

		game.TestMetaTutoStep( MetaTutoStep.Context.WaitCurtainsAndLaunchMenu, false );
		Assert.Equal( 1u, game.shuffleManager.cardModel.GetId() );
		Assert.False( game.cardManager.GetCardModel( 1 ).bIsLocked );
		Assert.True( game.save.GetRemainingTimeBeforeTHUnlock() > 0 );
		Assert.False( game.TestMetaTutoStep( MetaTutoStep.Context.LaunchMenuStart ) );

		Assert.True( game.TestMetaTutoStep( MetaTutoStep.Context.PlayButton ) );
		EngineLoop.RunUntil( () => game.context.currentLevelModel != null, 100 );
		LevelModel level = game.context.currentLevelModel;
		Assert.Equal( "TUTO_000", level.sTutoName );
		Assert.Equal( 1u, game.context.currentCardModel.GetId() );

		tuto.CheckTutoOnEnterCoreloop();
		Assert.NotNull( tuto.GetCurrentHelpData() );
		GridModel grid = new LevelModel( level ).gridModel;
		var events = new List<KeyValuePair<LevelController.LevelEvent, object>>();
		GridController ctrl = Play( grid, events );
		ctrl.AddTestLevelEventDlg( tuto.TutoTestLevelEvent );		// GameManager.AttachTutoDelegate
		tuto.SetGridInfoDelegate( () => new TutoManager.GridInfo { m_gridModel = grid, m_gridController = ctrl } );
		ctrl.StartGame( 0 );
		ctrl.OnHudEvent( HUD.Events.Go, null );
		for( byte c = 0; c < grid.nColorCount; ++c )
		{
			ctrl.TestAndSelectColor( c );
			ctrl.TryToDraw( Enumerable.Range( 0, grid.cellArray.nArraySize ).Where( i => grid.cellArray.GetCellModel( i ).colorIndex == c ).ToList() );
		}
		Assert.Contains( events, e => e.Key == LevelController.LevelEvent.WIN );
		Assert.True( tuto.IsTutoComplete( level.sTutoName ) );

		game.TestMetaTutoStep( MetaTutoStep.Context.EndCoreloop );
		foreach( TutoManager.FlagType eFlag in new[] { TutoManager.FlagType.FirstSteps, TutoManager.FlagType.UnlockGoals, TutoManager.FlagType.UnlockQuests,
			TutoManager.FlagType.UnlockCollection, TutoManager.FlagType.UnlockLeaderboardSolo, TutoManager.FlagType.UnlockLeaderboardWorld,
			TutoManager.FlagType.UnlockStats, TutoManager.FlagType.UnlockPerks } )
			Assert.True( tuto.HasReachedFlag( eFlag ), eFlag.ToString() );
		Assert.Equal( "UnlockShuffle", tuto.sLaunchTutoName );
		MetaTuto metaTuto = (MetaTuto)typeof( TutoManager ).GetField( "m_metaTuto", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( tuto );
		var menuSteps = (List<MetaTutoMenu.MenuStep>)typeof( MetaTutoMenu ).GetField( "m_steps", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( metaTuto.GetMenuTuto( tuto.sLaunchTutoName ) );
		Assert.Equal( MetaTutoMenu.MenuStepType.Unlock, Assert.Single( menuSteps ).eType );
		Assert.Equal( "Shuffle", menuSteps[ 0 ].sParam );
		Assert.False( tuto.bShuffleUnlocked );

		Application.logMessageReceived -= onLog;
		Assert.Equal( 3, stops.Count );	// to the launch menu, to the grid, back to the launch menu
		Assert.All( stops, sStack => Assert.Contains( "GameSingleton.OnMetaTutoStepApplied", sStack ) );
		Assert.Equal( stops.Count, GameBoot.errors.Count );
	}

	//------------------------------------------------------------------ card ids
	// Id 0 is "no card" (GetUnlockedCards' default exclusion): every starter card is in the list the shuffle deals from.
	[Fact]
	public void EveryUnlockedStarterCardCanBeDealt()
	{
		GameSingleton game = MetaBoot.Start();
		MetaBoot.UnlockStarterCards( game );

		Assert.Equal( game.cardManager.GetUnlockedCardsCount(), game.cardManager.GetUnlockedCards().Length );
	}

	//------------------------------------------------------------------ power-ups
	// The card GameManager deals by default (ForceCardModel(1)): drawing its power pace fills each power.
	[Fact]
	public void DrawingTheDefaultCardsPaceFillsEachOfItsPowers()
	{
		GameSingleton game = MetaBoot.Start();
		CardModel card = game.cardManager.GetCardModel( 1u );
		List<int> filled = new List<int>();
		PowerCellManager powers = new PowerCellManager( card, new PowerUpManager( null, null ), null, filled.Add );

		for( int i = 0; i < card.GetCurrentPowerPace(); ++i )
			powers.Update( true, 1, null, null, null );

		Assert.Equal( new[] { 0, 1 }, filled );
		Assert.True( powers.CanTriggerPower( 0 ) );
		Assert.Equal( new[] { GameEnums.Power.Reveal, GameEnums.Power.Shield }, new[] { card.GetCurrentPowerType( 0 ), card.GetCurrentPowerType( 1 ) } );
	}

	//------------------------------------------------------------------ XP
	[Fact]
	public void ChestExperienceLevelsThePlayerUpAndTheLevelGivesItsReward()
	{
		GameSingleton game = MetaBoot.Start();
		MetaBoot.UnlockStarterCards( game );
		XpManager xp = GameBoot.Load( game, game.xpManager );
		for( int i = 0; i < 10 && !xp.CanLevelUp(); ++i )
		{
			GameInventory.GameItem[] items = game.chestRewardManager.GetRewards( GameInventory.Chest.Common );
			game.GiveRewards( ref items, "Chest", null, "Chest", false, false );
		}
		Assert.True( xp.CanLevelUp() );
		int nGems = game.inventory.GetItemValue( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Real );

		xp.LevelUp();

		Assert.Equal( 2, xp.GetCurrentLevel() );
		Assert.True( game.inventory.GetItemValue( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Real ) > nGems );
	}

	//------------------------------------------------------------------ score goals
	// GameContext.SetCurrentLevelModel with a card of the second tier: the SCORE_GOAL formula gives each medal its
	// goal, and a multiplier cell left at the end converts at its rarity's value (GameManager.ConvertBonusIntoPoints).
	[Fact]
	public void EachMedalHasItsOwnGoalAndLeftMultipliersConvertToPoints()
	{
		GameSingleton game = MetaBoot.Start();
		GameBoot.Set( game, "m_gameContext", new GameContext() );
		LevelModel level = new LevelModel();
		level.Init( LoadGrid( game, "5x5_04" ) );

		game.context.SetCurrentLevelModel( level, game.cardManager.GetCardModel( 7u ) );

		LevelGoals goals = game.context.levelGoals;
		Assert.Equal( LevelGoals.Kind.Bronze, goals.GetKindFromScore( goals.nScoreGoals[ LevelGoals.Kind.Bronze ] ) );
		Assert.Equal( LevelGoals.Kind.Silver, goals.GetKindFromScore( goals.nScoreGoals[ LevelGoals.Kind.Silver ] ) );
		Assert.Equal( LevelGoals.Kind.Gold, goals.GetKindFromScore( goals.nScoreGoals[ LevelGoals.Kind.Gold ] ) );
		Assert.All( goals.bonusStructArray.Where( b => b.m_eBonusPoints == GameEnums.BonusType.Multipliers ),
			b => Assert.True( GameParams.SCORE_SYSTEM.nMultiplierConvertPointValue[ b.m_nRarityBonus ] > 0 ) );
	}

	//------------------------------------------------------------------ smart messages
	// A move the solver explains after a good draw (GridController's FEEDBACK, on while the SMART_MESSAGE cheat has
	// it on: nothing else sets GameContext.bAllowSmartMessage) has a text for each tactic used.
	[Fact]
	public void AGoodDrawTheSolverExplainsHasASmartMessageText()
	{
		GameSingleton game = MetaBoot.Start();
		GameBoot.Set( game, "m_gameContext", new GameContext() );
		game.context.bAllowSmartMessage = true;
		GridModel grid = LoadGrid( game, "5x5_04" );
		var events = new List<KeyValuePair<LevelController.LevelEvent, object>>();
		GridController ctrl = Play( grid, events );
		ctrl.StartGame( 0 );
		ctrl.OnHudEvent( HUD.Events.Go, null );
		Solver.MoveResult hint = Solver.API.TrySolveNextStep( grid, Solver.TacticPoolList.Normal, 0, false );

		ctrl.TestAndSelectColor( hint.colorId );
		ctrl.TryToDraw( hint.drawnCells.ToList() );
		EngineLoop.RunUntil( () => events.Any( e => e.Key == LevelController.LevelEvent.FEEDBACK ), 200 );

		Solver.MoveResult move = (Solver.MoveResult)events.First( e => e.Key == LevelController.LevelEvent.FEEDBACK ).Value;
		Assert.NotEmpty( move.GetUsedTactics() );
		foreach( Solver.Tactic eTactic in move.GetUsedTactics() )
		{
			string sKey = Solver.API.config.GetMessageFeedBack( eTactic );
			Assert.NotEqual( sKey, game.langManager.GetString( sKey ) );
		}
	}

	//------------------------------------------------------------------ objectives
	// A new player, no server: the save's load (Init 1413) seeds the achievement; its progress is saved and read back
	// once, after a restart, and it completes with won levels.
	[Fact]
	public void TheAchievementIsSeededKeptAndCompletesWithWonLevels()
	{
		GameSingleton game = ServBoot.Start();
		Assert.Equal( ObjectiveManager.ObjectiveCategory.Achievement, game.objectives.GetProgress( "a1" ).definition.eCategory );
		game.objectives.AddProgressValue( ObjectiveManager.ObjectiveType.WinLevel );
		game.save.InternalSave();

		game.save.Load();
		Assert.Equal( 1, game.objectives.GetProgress( "a1" ).nValue );
		List<string> completed = new List<string>();
		game.objectives.AddCallback( delegate( ObjectiveManager.Progress p ) { completed.Add( p.sId ); } );
		for( int i = 0; i < 100 && completed.Count == 0; ++i )
			game.objectives.AddProgressValue( ObjectiveManager.ObjectiveType.WinLevel );

		Assert.Equal( "a1", Assert.Single( completed ) );
		Assert.Single( game.objectives.SerializeProgress( false ).Split( '|' ), e => e.StartsWith( "a1#" ) );
	}

	//------------------------------------------------------------------ unlocks
	// The last card of the first tier from a chest: the unique-card rules open the second tier (with one of its
	// cards) and a deck slot.
	[Fact]
	public void OwningEveryCardOfTheFirstTierOpensTheSecondTierAndADeckSlot()
	{
		GameSingleton game = MetaBoot.Start();
		MetaBoot.UnlockStarterCards( game );
		Assert.True( game.cardManager.IsTierLocked( 1 ) );
		Assert.True( game.cardManager.GetSlotModel( 0 ).bLocked );
		GameInventory.GameItem[] rewards = { new GameInventory.GameItem( GameInventory.ItemType.Card, 2, 1, GameInventory.ItemSource.Chest ) };

		game.GiveRewards( ref rewards, "Test", null, "Test", false, false );

		Assert.False( game.cardManager.IsTierLocked( 1 ) );
		Assert.Equal( 1, game.cardManager.GetTierCardsUnlockedCount( 1 ) );
		Assert.False( game.cardManager.GetSlotModel( 0 ).bLocked );
	}

	//------------------------------------------------------------------ shop
	// The shop menu's groups and the shuffle shop: each offer builds its model, one of each kind.
	[Fact]
	public void TheShopListHasAnOfferOfEveryKindTheShopBuilds()
	{
		GameSingleton game = ServBoot.Start();
		HashSet<Type> kinds = new HashSet<Type>();
		game.shop.AddGetItemsCallback( delegate( string[] sIds, ShopManager.ShopContext[] contexts )
		{
			for( int i = 0; i < sIds.Length; ++i )
				foreach( ShopManager.ShopInfo info in contexts[ i ].shopInfos )
					kinds.Add( ShopItemModel.GetNewShopItemModel( sIds[ i ], info ).GetType() );
		} );

		game.shop.GetItems( ShopMenu.SHOP_GROUPS.Append( ShopManager.ContextType.Shuffle ).ToArray() );

		Assert.Equal( 9, kinds.Count );
	}

	//------------------------------------------------------------------ colour profile
	// ColorProfileSelectionPopup.OnValidationClicked: the chosen profile is saved and its palette reloaded.
	[Fact]
	public void ChoosingTheSecondColourProfileLoadsItsPalette()
	{
		GameSingleton game = GameBoot.Start();
		game.ReloadColorPaleete();
		Color first = game.constantColorPalette.colorTileArray[ 0 ].cBase;

		game.save.m_nColorProfile = 1;
		game.ReloadColorPaleete();

		Assert.NotEqual( first, game.constantColorPalette.colorTileArray[ 0 ].cBase );
	}
}

// Tests of the server-fed jobs (network and daily reward, leaderboards, treasure hunt, quests) against the game
// server's stand-in (stubs/GameServer) started in-process on a free loopback port.
using System.Collections.Generic;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class ServerTests
{
	static string FreeUrl()
	{
		return "http://127.0.0.1:" + ServBoot.FreePort() + "/request.php";
	}

	static void LogIn( GameSingleton game )
	{
		game.network.UserLogin();														// Init 1548
		Assert.True( ServBoot.RunFor( () => game.network.bLoggedIn ) );
	}

	// The replies the game gets, for Reply to take in order.
	static List<NetworkManager.NetMessage> Replies( GameSingleton game )
	{
		List<NetworkManager.NetMessage> replies = new List<NetworkManager.NetMessage>();
		game.network.AddResultCallback( delegate( NetworkManager.NetMessage msg ) { replies.Add( msg ); } );
		return replies;
	}

	static NetworkManager.NetMessage Reply( List<NetworkManager.NetMessage> replies, NetworkManager.RequestMethod eMethod )
	{
		Assert.True( ServBoot.RunFor( () => replies.Exists( m => m.eMethod == eMethod ) ) );
		NetworkManager.NetMessage msg = replies.Find( m => m.eMethod == eMethod );
		replies.Remove( msg );
		return msg;
	}

	//------------------------------------------------------------------ login
	// The first login makes the user (bNewUser), the next finds it again; the profile the game sent comes back into the
	// save, the chest slots sent end their sync (0, not in flight 2), and the offline actions the server counted are dropped.
	[Fact]
	public void LoginMakesTheUserOnceAndHandsItsProfileBack()
	{
		string sUrl = FreeUrl();
		GameSingleton game = ServBoot.Start( sUrl );
		using( GameServer server = new GameServer( sUrl, GameServer.LoadData() ) )
		{
			List<NetworkManager.NetMessage> replies = Replies( game );
			GameInventory.GameItem gems = new GameInventory.GameItem( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Real, 7, GameInventory.ItemSource.QACheat );
			game.inventory.AddItemValue( gems.eType, gems.nIndex, gems.nValue, gems.eSource );
			game.offlineActions.AddItemAdd( gems );
			uint nTimer = lwTools.GetTimeSinceUnixEpoch() + 600;
			game.chestSlotManager.AddItem( GameInventory.Chest.Rare, nTimer );

			LogIn( game );
			Assert.StartsWith( (int)GameInventory.Chest.Rare + "_" + nTimer + "_0;", game.chestSlotManager.Serialize( false ) );
			Assert.True( game.network.bNewUser );
			Assert.Equal( 7, game.inventory.GetItemValue( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Real ) );
			Assert.Equal( "[]", game.offlineActions.Serialize() );
			int nUserId = game.network.nUserId;

			replies.Clear();
			game.network.UserLogin();
			Assert.Equal( NetworkManager.RequestError.None, Reply( replies, NetworkManager.RequestMethod.UserLogin ).eError );
			Assert.False( game.network.bNewUser );
			Assert.Equal( nUserId, game.network.nUserId );
			Assert.Empty( GameBoot.errors );
		}
	}

	// No server: the request ends as GeneralError and the link counts as failed; the next request is answered at
	// once with GeneralError and a login goes out instead.
	[Fact]
	public void FailedLinkAnswersAtOnceThenLogsIn()
	{
		GameSingleton game = ServBoot.Start();
		List<NetworkManager.RequestError> answers = new List<NetworkManager.RequestError>();

		game.dailyRewardManager.ClaimDailyRewards( delegate( NetworkManager.RequestError eError ) { answers.Add( eError ); } );
		Assert.True( ServBoot.RunFor( () => answers.Count == 1 ) );
		Assert.Equal( NetworkManager.RequestError.GeneralError, answers[ 0 ] );
		Assert.False( game.network.bLoggedIn );

		string sUrl = FreeUrl();
		using( GameServer server = new GameServer( sUrl, GameServer.LoadData() ) )
		{
			game.network.SetServerUrl( sUrl );
			game.dailyRewardManager.ClaimDailyRewards( delegate( NetworkManager.RequestError eError ) { answers.Add( eError ); } );
			Assert.Equal( NetworkManager.RequestError.GeneralError, answers[ 1 ] );
			Assert.True( ServBoot.RunFor( () => game.network.bLoggedIn ) );
			Assert.True( game.dailyRewardManager.HasDailyRewards() );
			Assert.Empty( GameBoot.errors );
		}
	}

	//------------------------------------------------------------------ daily reward
	// A claim sent before any login is refused for its session: being mandatory it waits behind a new login, which
	// brings the daily items, and goes again with the new session. A second claim within the period is denied.
	[Fact]
	public void DailyRewardIsClaimedOncePerPeriod()
	{
		string sUrl = FreeUrl();
		GameSingleton game = ServBoot.Start( sUrl );
		JsonObject data = GameServer.LoadData();
		using( GameServer server = new GameServer( sUrl, data ) )
		{
			List<NetworkManager.RequestError> answers = new List<NetworkManager.RequestError>();

			game.dailyRewardManager.ClaimDailyRewards( delegate( NetworkManager.RequestError eError ) { answers.Add( eError ); } );
			Assert.True( ServBoot.RunFor( () => answers.Count == 1 ) );

			Assert.Equal( NetworkManager.RequestError.None, answers[ 0 ] );
			Assert.True( game.network.bLoggedIn );
			GameInventory.GameItem daily = Assert.Single( game.dailyRewardManager.GetAndClearDailyItems() );
			Assert.Equal( GameInventory.ItemType.Ticket, daily.eType );
			Assert.Equal( 3, daily.nValue );
			uint nNow = lwTools.GetTimeSinceUnixEpoch();
			uint nPeriod = (uint)data[ "nDailyRewardPeriod" ];
			Assert.InRange( game.dailyRewardManager.nNextDailyRewardTime, nNow + nPeriod - 10, nNow + nPeriod );

			game.dailyRewardManager.ClaimDailyRewards( delegate( NetworkManager.RequestError eError ) { answers.Add( eError ); } );
			Assert.True( ServBoot.RunFor( () => answers.Count == 2 ) );
			Assert.Equal( NetworkManager.RequestError.OperationDenied, answers[ 1 ] );
			Assert.Empty( GameBoot.errors );
		}
	}

	//------------------------------------------------------------------ leaderboards
	// A level's score ranks the player first on the world board; when the board's period is over the game's online
	// event stops, it asks for its rewards and gets the one of its rank band.
	[Fact]
	public void ScoreRanksOnTheWorldBoardAndTheBandRewardComesWhenItEnds()
	{
		string sUrl = FreeUrl();
		GameSingleton game = ServBoot.Start( sUrl );
		JsonObject data = GameServer.LoadData();
		data[ "nLeaderboardPeriod" ] = 3;
		using( GameServer server = new GameServer( sUrl, data ) )
		{
			LogIn( game );
			game.network.LevelEnd( new GameContext.LevelEnd( 3, GameInventory.Chest.Common, 0, 0, 1, 500, false, 30.0f, 0, 0, 5, 5, 3, 0, new bool[ 0 ], new int[ 0 ], 0, 0, 0 ), string.Empty );
			Assert.True( ServBoot.RunFor( () => game.leaderboard.m_LeaderboardWorldProgress.m_nNewLeaderboardPosition == 1 ) );
			game.network.LevelGetRanking();
			Assert.True( ServBoot.RunFor( () => game.leaderboard.m_worldLeaderboard.Count == 1 ) );
			Assert.Equal( 500, game.leaderboard.m_worldLeaderboard.m_Items[ game.network.nUserId ].nHighScore );
			Assert.Empty( game.save.m_offlineLevelEnds );

			Assert.True( ServBoot.RunFor( () => game.leaderboard.m_unclaimedRewards.Count == 1, 10.0f ) );
			LeaderboardUnclaimedRewards rewards = game.leaderboard.m_unclaimedRewards[ 0 ];
			Assert.Equal( 1, rewards.m_nPlayerRank );
			Assert.Equal( new[] { 1, 10 }, new[] { rewards.m_nStartRank, rewards.m_nEndRank } );
			GameInventory.GameItem reward = Assert.Single( rewards.m_itemRewards );
			Assert.Equal( GameInventory.ItemType.Currency, reward.eType );
			Assert.Equal( 5, reward.nValue );
			Assert.Empty( GameBoot.errors );
		}
	}

	//------------------------------------------------------------------ treasure hunt
	// The hunt comes after the login (TreasureHuntController, Init 1498). The cells asked are free; won, they are
	// revealed and the treasure there is handed out, and its claim answers the count of items. A controller made anew
	// (as GameSingleton does; its cell replies need its menu) reads that treasure as found by the player.
	[Fact]
	public void WonCellRevealsItsTreasureToThePlayer()
	{
		string sUrl = FreeUrl();
		GameSingleton game = ServBoot.Start( sUrl );
		GameBoot.Set( game, "m_treasureHuntController", new TreasureHuntController() );
		using( GameServer server = new GameServer( sUrl, GameServer.LoadData() ) )
		{
			List<NetworkManager.NetMessage> replies = Replies( game );
			LogIn( game );
			Assert.True( ServBoot.RunFor( () => game.treasureHuntController.bHasCurrentGrid ) );
			Assert.Equal( 8, game.treasureHuntController.nGridWidth );
			Assert.Equal( 0, game.treasureHuntController.GetTreasureMainReward( TreasureType.BigChest ).m_nTotalFound );
			game.treasureHuntController.Destroy();
			int nHuntId = game.save.m_nTreasureHuntId;

			game.network.TreasureHuntStartCell( nHuntId, new List<int> { 27, 28 } );
			Assert.Equal( new[] { 0, 0 }, Reply( replies, NetworkManager.RequestMethod.TreasureHuntStartCell ).GetParamListAsIntArray( "eCellStatusList" ) );
			game.network.TreasureHuntEndCell( nHuntId, true, 3, 0, CardAsset.Quality.Common, 500, 400 );
			NetworkManager.NetMessage end = Reply( replies, NetworkManager.RequestMethod.TreasureHuntEndCell );
			Assert.Equal( new[] { 27, 28 }, end.GetParamListAsIntArray( "aCells" ) );
			Dictionary<string, object> treasure = (Dictionary<string, object>)Assert.Single( end.GetParamList( "aRewards" ) );
			Assert.Equal( (int)TreasureType.BigChest, lwDicTools.GetValueInt32( treasure, "eTreasureType" ) );
			Assert.Equal( 27, lwDicTools.GetValueInt32( treasure, "nCellIndex" ) );
			game.network.TreasureHuntClaimRewards( nHuntId, new[] { new GameInventory.GameItem( treasure ) } );
			Assert.Equal( 1, Reply( replies, NetworkManager.RequestMethod.TreasureHuntClaimRewards ).GetParamInt32( "nItemsGet" ) );

			GameBoot.Set( game, "m_treasureHuntController", new TreasureHuntController() );	// GameSingleton 2494
			game.network.TreasureHuntGetCurrent();
			Assert.True( ServBoot.RunFor( () => game.treasureHuntController.bHasCurrentGrid ) );
			Assert.Equal( 1, game.treasureHuntController.GetTreasureMainReward( TreasureType.BigChest ).m_nTotalFoundByPlayer );
			Assert.Empty( GameBoot.errors );

			// The hunt board's claim, once answered, is taken off its own pending list, not off the world board's (the
			// leaderboard manager's answer to it then needs the current menu, which comes from a prefab).
			game.save.AddLeaderboardClaimed( 1, 0 );
			game.network.TreasureHuntLeaderboardClaimRewards( nHuntId );
			Assert.True( ServBoot.RunFor( () => game.save.m_leaderboardsTreasureHuntClaimed.Count == 0 ) );
			Assert.Single( game.save.m_leaderboardsClaimed );
		}
	}

	//------------------------------------------------------------------ quests
	// The news hand out the quest of the Objectives document with the time of the next news; asked again before that
	// time they hand out none. A cancelled quest goes, and objective.add hands it out again.
	[Fact]
	public void QuestsComeWithTheNewsAndAgainAfterACancel()
	{
		string sUrl = FreeUrl();
		GameSingleton game = ServBoot.Start( sUrl );
		JsonObject data = GameServer.LoadData();
		using( GameServer server = new GameServer( sUrl, data ) )
		{
			List<NetworkManager.NetMessage> replies = Replies( game );
			LogIn( game );
			uint nNow = lwTools.GetTimeSinceUnixEpoch();

			game.network.ObjectiveGetNews( game.cardManager.GetUnlockDictionary() );			// ObjectivesMenu.GetNewObjectives
			Reply( replies, NetworkManager.RequestMethod.ObjectiveGetNews );
			ObjectiveManager.Progress quest = game.objectives.GetProgress( "q1" );
			Assert.Equal( 3, quest.nAmount );
			Assert.Equal( ObjectiveManager.ObjectiveType.WinLevel, quest.definition.eType );
			uint nPeriod = (uint)data[ "nObjectivePeriod" ];
			Assert.InRange( game.save.m_nNextObjectiveTime, nNow + nPeriod, nNow + nPeriod + 2 );

			game.network.ObjectiveGetNews( game.cardManager.GetUnlockDictionary() );
			Assert.Empty( Reply( replies, NetworkManager.RequestMethod.ObjectiveGetNews ).GetParamList( "aObjectives" ) );

			game.network.ObjectiveCancel( "q1" );
			Reply( replies, NetworkManager.RequestMethod.ObjectiveCancel );
			Assert.Null( game.objectives.GetProgress( "q1" ) );
			game.network.ObjectiveAdd( game.cardManager.GetUnlockDictionary() );				// ObjectivesMenu after a cancel
			Reply( replies, NetworkManager.RequestMethod.ObjectiveAdd );
			Assert.NotNull( game.objectives.GetProgress( "q1" ) );
			Assert.Empty( GameBoot.errors );
		}
	}
}

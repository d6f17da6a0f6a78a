// Stands in for the game's own server (the one src/NetworkManager.cs talks to through lwNetJSONRPC): JSON-RPC 2.0
// over HTTP POST at GAME_SERVER_URL (default lwBuildSettings.DEFAULT_SERVER_URL, the loopback), answering the methods
// of NetworkManager.RequestMethod with the fields the game's handlers read. Users are
// kept in memory; the daily reward, the world leaderboard, the treasure hunt and the quests come from
// GameServerData.json beside it. No rule of a real server beyond keeping and returning what the game sent.
// Start: dotnet run --project stubs/GameServer      (tests start it in-process: new GameServer( sUrl, LoadData() ))
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

public sealed class GameServer : IDisposable
{
	public const string DEFAULT_URL = "http://127.0.0.1:8080/request.php";

	// NetworkManager.RequestError codes the stand-in answers; TreasureCellStatus values.
	const int GENERAL_ERROR = 1, INVALID_MESSAGE = 2, INVALID_SESSION = 3, OPERATION_DENIED = 5;
	const int CELL_FREE = 0, CELL_LOCKED = 1, CELL_REVEALED = 2;

	class User
	{
		public int nId;
		public string sSession;
		public JsonObject profile = new JsonObject();		// the strings (and aTutos) the game sent, by their names
		public JsonArray testGroups = new JsonArray();
		public JsonArray unclaimed = new JsonArray();		// leaderboard rewards not claimed yet
		public List<string> quests = new List<string>();
		public List<int> lockedCells = new List<int>();
		public Dictionary<long, long> cardLevels = new Dictionary<long, long>();
		public long nLevel = 1;
		public int nLoginCount, nBuyCount;
		public long nDailyDue, nNextObjectiveTime;
	}

	class RpcError : Exception
	{
		public readonly int nCode;
		public RpcError( int nCode, string sMessage ) : base( sMessage ) { this.nCode = nCode; }
	}

	public readonly string sUrl;
	readonly HttpListener m_listener = new HttpListener();
	readonly JsonObject m_data;
	readonly List<User> m_users = new List<User>();
	readonly Dictionary<string, User> m_usersByDevice = new Dictionary<string, User>();
	// World board: id, time span, best score and its card per user id.
	int m_nBoardId = 1;
	long m_nBoardStart, m_nBoardEnd;
	Dictionary<int, long[]> m_boardScores = new Dictionary<int, long[]>();
	// The one treasure hunt: cell statuses, who found each treasure cell, best score per user id.
	readonly JsonObject m_hunt;
	readonly int[] m_cells;
	readonly Dictionary<long, int> m_foundBy = new Dictionary<long, int>();
	readonly Dictionary<int, long[]> m_huntScores = new Dictionary<int, long[]>();

	//------------------------------------------------
	public static void Main( string[] args )
	{
		string sUrl = Environment.GetEnvironmentVariable( "GAME_SERVER_URL" );
		using( GameServer server = new GameServer( string.IsNullOrEmpty( sUrl ) ? DEFAULT_URL : sUrl, LoadData() ) )
		{
			Console.WriteLine( "Game server stand-in listening at " + server.sUrl + " (Ctrl+C stops it)" );
			Thread.Sleep( Timeout.Infinite );
		}
	}

	public static JsonObject LoadData()
	{
		return JsonNode.Parse( File.ReadAllText( Path.Combine( AppContext.BaseDirectory, "GameServerData.json" ) ) ).AsObject();
	}

	public GameServer( string sUrl, JsonObject data )
	{
		this.sUrl = sUrl;
		m_data = data;
		m_hunt = data["treasureHunt"].AsObject();
		m_cells = new int[Int( m_hunt, "nWidth" ) * Int( m_hunt, "nHeight" )];
		m_nBoardStart = Now();
		m_nBoardEnd = m_nBoardStart + Int( m_data, "nLeaderboardPeriod" );

		Uri uri = new Uri( sUrl );
		m_listener.Prefixes.Add( uri.GetLeftPart( UriPartial.Authority ) + "/" );
		m_listener.Start();
		Thread thread = new Thread( Listen );
		thread.IsBackground = true;
		thread.Start();
	}

	public void Dispose()
	{
		m_listener.Close();
	}

	void Listen()
	{
		while( true )
		{
			HttpListenerContext context;
			try { context = m_listener.GetContext(); }
			catch( Exception ) { return; }

			try
			{
				string sBody = new StreamReader( context.Request.InputStream, Encoding.UTF8 ).ReadToEnd();
				byte[] reply = Encoding.UTF8.GetBytes( Answer( sBody, context.Request.RemoteEndPoint.Address.ToString() ) );
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write( reply, 0, reply.Length );
				context.Response.Close();
			}
			catch( Exception ) { }		// the client left before its answer
		}
	}

	// One JSON-RPC request → its reply text.
	string Answer( string sBody, string sAddress )
	{
		// A body that is a JSON array (a batch), or an object with no method, gets a single error
		// reply with no id member in this stub. JSON-RPC 2.0 handles a batch request by answering
		// each call in it. For a request it cannot read, it answers with id null.
		JsonObject reply = new JsonObject { ["jsonrpc"] = "2.0" };
		try
		{
			JsonObject request = JsonNode.Parse( sBody ) as JsonObject;
			if( request == null || !( request["method"] is JsonValue ) )
				throw new RpcError( INVALID_MESSAGE, "not a JSON-RPC request" );
			// A request with no id member still gets a reply here, with id null. JSON-RPC 2.0
			// sends no reply at all to such a notification.
			reply["id"] = request["id"]?.DeepClone();
			JsonObject param = request["params"] as JsonObject ?? new JsonObject();
			lock( m_users )
				reply["result"] = Handle( (string)request["method"], param, sAddress );
		}
		catch( Exception e )
		{
			RpcError error = e as RpcError;
			// Errors carry the game's own codes, with 2 for unparsable JSON, rather than the
			// reserved JSON-RPC 2.0 codes such as -32700 for a parse error.
			reply["error"] = new JsonObject { ["code"] = error != null ? error.nCode : e is JsonException ? INVALID_MESSAGE : GENERAL_ERROR, ["message"] = e.Message, ["data"] = new JsonObject() };
		}
		return reply.ToJsonString();
	}

	//------------------------------------------------
	// The methods
	//------------------------------------------------
	JsonObject Handle( string sMethod, JsonObject p, string sAddress )
	{
		long nNow = Now();
		EndBoard( nNow );
		if( sMethod == "user.login" )
			return Login( p, nNow, sAddress );

		User user = m_users.FirstOrDefault( u => u.sSession != null && u.sSession == Str( p, "sSession" ) );
		if( user == null )
			throw new RpcError( INVALID_SESSION, "unknown session" );

		JsonObject result = new JsonObject();
		switch( sMethod )
		{
			case "user.reset":
				Keep( user, p );
				break;
			case "user.setFacebook":
				user.profile["sFacebookId"] = Str( p, "sFacebookId" );
				result = Profile( user, nNow );
				result["nMergeUserId"] = user.nId;
				break;
			case "user.getTestGroups":
				result["aTestGroups"] = user.testGroups.DeepClone();
				break;
			case "user.setTestGroups":
				user.testGroups = ( p["aTestGroups"] as JsonArray ?? new JsonArray() ).DeepClone().AsArray();
				break;
			case "user.getEvents":
				// The world board as the game's LeaderBoard online event.
				JsonObject boardEvent = new JsonObject { ["sId"] = m_nBoardId.ToString(), ["eType"] = 0, ["eStatus"] = 0, ["nTimeStart"] = m_nBoardStart,
					["nTimePreStop"] = 0, ["nTimeEnd"] = m_nBoardEnd, ["aParams"] = new JsonObject { ["aRewards"] = m_data["aLeaderboardRewards"].DeepClone() } };
				result["aEvents"] = new JsonArray( boardEvent );
				break;
			case "user.claimDailyRewards":
				if( nNow < user.nDailyDue )
					throw new RpcError( OPERATION_DENIED, "daily reward already claimed" );
				user.nDailyDue = nNow + Int( m_data, "nDailyRewardPeriod" );
				result["nDailyRewardTimeLeft"] = user.nDailyDue - nNow;
				break;
			case "level.end":
				long nOldRank = Rank( m_boardScores, user.nId );
				KeepBest( m_boardScores, user.nId, Int( p, "nScore" ), Int( p, "nCardId" ) );
				result = Echo( p );
				result["nWorldRankOld"] = nOldRank;
				result["nWorldRankNew"] = Rank( m_boardScores, user.nId );
				break;
			case "level.getRanking":
				// The friends board ranks the players whose Facebook ids the game sent (none while nobody signs in).
				JsonArray friends = p["aFriends"] as JsonArray ?? new JsonArray();
				result["aRanking"] = Rows( m_boardScores.Where( kv => friends.Any( f => (string)f == Str( m_users[kv.Key - 1].profile, "sFacebookId" ) ) ) );
				if( p["nCardId"] != null )
					result["nCardId"] = p["nCardId"].DeepClone();
				result["aWorldRanking"] = new JsonObject { ["aScores"] = Rows( m_boardScores ), ["nPoolId"] = 0, ["nLeaderboardId"] = m_nBoardId,
					["nRemainingTime"] = m_nBoardEnd - nNow, ["nNextLeaderboardTime"] = m_nBoardEnd - nNow, ["bCanPlayLeaderboard"] = 1 };
				break;
			case "leaderboard.askRewards":
			case "treasurehuntleaderboard.askRewards":
				result["nCurrentLeaderboardEndDelay"] = sMethod == "leaderboard.askRewards" ? m_nBoardEnd - nNow : 0;
				result["aLeaderboardUnclaimedRewards"] = user.unclaimed.DeepClone();
				break;
			case "leaderboard.claimRewards":
			case "treasurehuntleaderboard.claimRewards":
				int nItemsGet = 0;
				bool bWorld = sMethod == "leaderboard.claimRewards";
				foreach( JsonObject reward in user.unclaimed.Select( r => r.AsObject() ).Where( r => bWorld
					? Int( r, "nTreasureHuntId" ) == 0 && Int( r, "nLeaderboardId" ) == Int( p, "nLeaderboardId" ) && Int( r, "nPoolId" ) == Int( p, "nPoolId" )
					: Int( r, "nTreasureHuntId" ) == Int( p, "nTreasureHuntId" ) ).ToList() )
				{
					nItemsGet += reward["aRewards"].AsArray().Count;
					user.unclaimed.Remove( reward );
				}
				result["nItemsGet"] = nItemsGet;
				break;
			case "treasurehunt.getCurrent":
				result = Hunt( user );
				result["aPersonalJackpot"] = m_hunt["aPersonalJackpot"].DeepClone();
				break;
			case "treasurehunt.startCell":
				result = StartCells( user, p["nCellIndexList"] as JsonArray ?? new JsonArray() );
				break;
			case "treasurehunt.endCell":
				result = EndCells( user, Int( p, "bWon" ) != 0 );
				KeepBest( m_huntScores, user.nId, Int( p, "nScore" ), Int( p, "nCardId" ) );
				break;
			case "treasurehunt.getRanking":
				result["aRanking"] = new JsonObject { ["aScores"] = Rows( m_huntScores ) };
				break;
			case "objective.getNews":
				JsonArray quests = new JsonArray();
				if( nNow >= user.nNextObjectiveTime )
				{
					quests = HandOutQuests( user, nNow );
					user.nNextObjectiveTime = nNow + Int( m_data, "nObjectivePeriod" );
				}
				result["nNextObjectiveTime"] = user.nNextObjectiveTime;
				result["aObjectives"] = quests;
				break;
			case "objective.add":
				result["aItemsSpend"] = new JsonArray();
				result["aObjectives"] = HandOutQuests( user, nNow );
				break;
			case "objective.setValues":
				result["aObjectiveIds"] = new JsonArray( ( p["aObjectives"] as JsonArray ?? new JsonArray() ).Select( o => (JsonNode)Str( o.AsObject(), "sObjectiveId" ) ).ToArray() );
				break;
			case "objective.getReward":
			case "objective.cancel":
				user.quests.Remove( Str( p, "sObjectiveId" ) );
				result = Echo( p );
				break;
			case "user.getDetails":
				User other = m_users.FirstOrDefault( u => u.nId == Int( p, "nInfoUserId" ) ) ?? new User();
				long nCardLevel;
				other.cardLevels.TryGetValue( Int( p, "nInfoCardId" ), out nCardLevel );
				result = Echo( p );
				result["nLevel"] = other.nLevel;
				result["nCardLevel"] = nCardLevel;
				break;
			default:
				// Every other method: what it was sent, with the counts of the items it was sent.
				if( sMethod == "user.setName" )
					user.profile["sUserName"] = Str( p, "sName" );
				else if( sMethod == "user.levelUp" )
					user.nLevel = Int( p, "nLevel" );
				else if( sMethod == "cardinfo.update" )
					user.cardLevels[Int( p, "nCardId" )] = Int( p, "nLevel" );
				else if( sMethod == "shop.buyItem" && !string.IsNullOrEmpty( Str( p, "sPaymentData" ) ) )
					++user.nBuyCount;
				result = Echo( p );
				break;
		}
		return result;
	}

	// Finds or makes the user of the device, gives a new session, keeps the profile and answers it.
	JsonObject Login( JsonObject p, long nNow, string sAddress )
	{
		string sDeviceId = Str( p, "sUniqueDeviceId" ) ?? string.Empty;
		User user;
		bool bNewUser = !m_usersByDevice.TryGetValue( sDeviceId, out user );
		if( bNewUser )
		{
			user = new User { nId = m_users.Count + 1, nDailyDue = nNow };
			m_users.Add( user );
			m_usersByDevice.Add( sDeviceId, user );
		}
		user.sSession = Guid.NewGuid().ToString( "N" );
		++user.nLoginCount;
		Keep( user, p );

		JsonObject offlineCount = new JsonObject();
		foreach( KeyValuePair<string, JsonNode> actions in p["aOfflineActions"] as JsonObject ?? new JsonObject() )
			offlineCount[actions.Key] = ( actions.Value as JsonArray )?.Count ?? 0;

		JsonObject result = Profile( user, nNow );
		result["sSession"] = user.sSession;
		result["bNewUser"] = bNewUser;
		result["aOfflineCount"] = offlineCount;
		result["aTestGroups"] = user.testGroups.DeepClone();
		result["aInApps"] = new JsonObject();
		result["nLoginCount"] = user.nLoginCount;
		result["sIP"] = sAddress;
		result["sCountry"] = string.Empty;
		result["sAssetbundleUrl"] = string.Empty;
		return result;
	}

	static void Keep( User user, JsonObject p )
	{
		foreach( KeyValuePair<string, JsonNode> kv in p )
		{
			if( kv.Key != "sSession" && ( ( kv.Key == "aTutos" && kv.Value is JsonArray ) || ( kv.Value is JsonValue && kv.Value.GetValueKind() == JsonValueKind.String ) ) )
				user.profile[kv.Key] = kv.Value.DeepClone();
		}
	}

	// The fields UpdateUser reads: the kept profile, the user's counters, the daily reward, the unclaimed rewards.
	JsonObject Profile( User user, long nNow )
	{
		JsonObject result = user.profile.DeepClone().AsObject();
		bool bDailyDue = nNow >= user.nDailyDue;
		result["nUserId"] = user.nId;
		result["nBuyCount"] = user.nBuyCount;
		result["nNextObjectiveTime"] = user.nNextObjectiveTime;
		result["bMultiAvailable"] = true;
		result["nDailyRewardTimeLeft"] = bDailyDue ? 0 : user.nDailyDue - nNow;
		result["aDailyItems"] = bDailyDue ? m_data["aDailyItems"].DeepClone() : new JsonArray();
		result["aLeaderboardUnclaimedRewards"] = user.unclaimed.DeepClone();
		return result;
	}

	static JsonObject Echo( JsonObject p )
	{
		JsonObject result = p.DeepClone().AsObject();
		result.Remove( "nUserId" );
		result.Remove( "sSession" );
		result.Remove( "sBinData" );
		int nGet = ( p["aItemsGet"] as JsonArray )?.Count ?? 0;
		int nSpend = ( p["aItemsSpend"] as JsonArray )?.Count ?? 0;
		result["nItemsGet"] = nGet + ( ( p["aItemsReward"] as JsonArray )?.Count ?? 0 );
		result["nItemsSpend"] = nSpend;
		result["nItemsDel"] = nSpend;
		return result;
	}

	//------------------------------------------------
	// Leaderboards
	//------------------------------------------------
	// Once the board's time is over, each ranked player gets the rewards of its rank band, and a new board starts.
	void EndBoard( long nNow )
	{
		if( nNow < m_nBoardEnd )
			return;
		int nRank = 0;
		foreach( KeyValuePair<int, long[]> kv in Ranked( m_boardScores ) )
		{
			++nRank;
			JsonObject band = m_data["aLeaderboardRewards"].AsArray().Select( b => b.AsObject() )
				.FirstOrDefault( b => Int( b, "nStartRank" ) <= nRank && nRank <= Int( b, "nEndRank" ) );
			if( band != null )
				m_users[kv.Key - 1].unclaimed.Add( new JsonObject { ["nLeaderboardId"] = m_nBoardId, ["nPoolId"] = 0, ["nTreasureHuntId"] = 0, ["nRank"] = nRank,
					["nStartRank"] = Int( band, "nStartRank" ), ["nEndRank"] = Int( band, "nEndRank" ), ["aRewards"] = band["aRewards"].DeepClone() } );
		}
		++m_nBoardId;
		m_nBoardStart = nNow;
		m_nBoardEnd = nNow + Int( m_data, "nLeaderboardPeriod" );
		m_boardScores = new Dictionary<int, long[]>();
	}

	static void KeepBest( Dictionary<int, long[]> scores, int nUserId, long nScore, long nCardId )
	{
		long[] best;
		if( !scores.TryGetValue( nUserId, out best ) || nScore > best[0] )
			scores[nUserId] = new long[] { nScore, nCardId };
	}

	static IEnumerable<KeyValuePair<int, long[]>> Ranked( IEnumerable<KeyValuePair<int, long[]>> scores )
	{
		return scores.OrderByDescending( kv => kv.Value[0] ).ThenBy( kv => kv.Key );
	}

	// 1 for the best score, 0 when the user has none.
	static long Rank( Dictionary<int, long[]> scores, int nUserId )
	{
		return Ranked( scores ).Select( kv => kv.Key ).ToList().IndexOf( nUserId ) + 1;
	}

	JsonArray Rows( IEnumerable<KeyValuePair<int, long[]>> scores )
	{
		JsonArray rows = new JsonArray();
		foreach( KeyValuePair<int, long[]> kv in Ranked( scores ) )
		{
			User user = m_users[kv.Key - 1];
			rows.Add( new JsonObject { ["nUserId"] = user.nId, ["sFacebookId"] = Str( user.profile, "sFacebookId" ), ["sName"] = Str( user.profile, "sUserName" ),
				["nLevel"] = user.nLevel, ["nScore"] = kv.Value[0], ["nCardId"] = kv.Value[1] } );
		}
		return rows;
	}

	//------------------------------------------------
	// Treasure hunt
	//------------------------------------------------
	JsonObject Treasure( int nCell )
	{
		return m_hunt["aTreasures"].AsArray().Select( t => t.AsObject() ).FirstOrDefault( t => Int( t, "nCellIndex" ) == nCell );
	}

	// The user's earlier cells are let go; each cell asked answers its status and is locked for the user when free.
	JsonObject StartCells( User user, JsonArray cellList )
	{
		foreach( int nCell in user.lockedCells )
			m_cells[nCell] = CELL_FREE;
		user.lockedCells.Clear();

		JsonArray statuses = new JsonArray();
		foreach( JsonNode node in cellList )
		{
			int nCell = node.GetValue<int>();
			int eStatus = nCell >= 0 && nCell < m_cells.Length ? m_cells[nCell] : CELL_REVEALED;
			if( eStatus == CELL_FREE )
			{
				m_cells[nCell] = CELL_LOCKED;
				user.lockedCells.Add( nCell );
			}
			statuses.Add( eStatus );
		}
		JsonObject result = Hunt( user );
		result["eCellStatusList"] = statuses;
		return result;
	}

	// The user's locked cells are revealed when won (their treasures go to the user), else freed.
	JsonObject EndCells( User user, bool bWon )
	{
		JsonArray rewards = new JsonArray(), cells = new JsonArray();
		foreach( int nCell in user.lockedCells )
		{
			m_cells[nCell] = bWon ? CELL_REVEALED : CELL_FREE;
			cells.Add( nCell );
			JsonObject treasure = Treasure( nCell );
			if( bWon && treasure != null )
			{
				m_foundBy[nCell] = user.nId;
				JsonObject reward = treasure["item"].DeepClone().AsObject();
				reward["eTreasureType"] = Int( treasure, "eTreasureType" );
				reward["nCellIndex"] = nCell;
				rewards.Add( reward );
			}
		}
		user.lockedCells.Clear();
		JsonObject result = Hunt( user );
		result["aRewards"] = rewards;
		result["bWon"] = bWon;
		result["aCells"] = cells;
		return result;
	}

	// The hunt fields (RefreshCurrent) as the user sees them.
	JsonObject Hunt( User user )
	{
		StringBuilder grid = new StringBuilder();
		for( int i = 0; i < m_cells.Length; )
		{
			int nCount = 1;
			while( i + nCount < m_cells.Length && m_cells[i + nCount] == m_cells[i] && nCount < 63 )
				++nCount;
			grid.Append( ( m_cells[i] << 6 | nCount ).ToString( "X2" ) );
			i += nCount;
		}

		List<JsonObject> treasures = m_hunt["aTreasures"].AsArray().Select( t => t.AsObject() ).ToList();
		IEnumerable<string> mainRewards = treasures.GroupBy( t => Int( t, "eTreasureType" ) ).Select( g => g.Key + "-" + ItemString( g.First()["item"].AsObject() ) + "-" + g.Count()
			+ "-" + g.Count( t => m_foundBy.ContainsKey( Int( t, "nCellIndex" ) ) && m_foundBy[Int( t, "nCellIndex" )] == user.nId )
			+ "-" + g.Count( t => m_foundBy.ContainsKey( Int( t, "nCellIndex" ) ) ) );
		IEnumerable<string> found = treasures.Where( t => m_foundBy.ContainsKey( Int( t, "nCellIndex" ) ) )
			.Select( t => Int( t, "nCellIndex" ) + "-" + Int( t, "eTreasureType" ) + "-" + ItemString( t["item"].AsObject() ) );

		return new JsonObject { ["nTreasureHuntId"] = Int( m_hunt, "nTreasureHuntId" ), ["nWidth"] = Int( m_hunt, "nWidth" ), ["nHeight"] = Int( m_hunt, "nHeight" ),
			["sGridData"] = grid.ToString(), ["sMainReward"] = string.Join( "|", mainRewards ), ["sFoundReward"] = string.Join( "|", found ), ["aMessages"] = new JsonObject() };
	}

	// GameItem string form: eType#nIndex#nValue#eSource.
	static string ItemString( JsonObject item )
	{
		return Int( item, "eType" ) + "#" + Int( item, "nIndex" ) + "#" + Int( item, "nValue" ) + "#" + Int( item, "eSource" );
	}

	//------------------------------------------------
	// Quests
	//------------------------------------------------
	// The data file's quests the user does not hold yet.
	JsonArray HandOutQuests( User user, long nNow )
	{
		JsonArray given = new JsonArray();
		foreach( JsonObject quest in m_data["aQuests"].AsArray().Select( q => q.AsObject() ).Where( q => !user.quests.Contains( Str( q, "sId" ) ) ).ToList() )
		{
			user.quests.Add( Str( quest, "sId" ) );
			long nDuration = Int( quest, "nDuration" );
			given.Add( new JsonObject { ["sId"] = Str( quest, "sId" ), ["nAmount"] = Int( quest, "nAmount" ), ["aOverrides"] = new JsonArray(),
				["nDifficulty"] = Int( quest, "nDifficulty" ), ["nTimeEnd"] = nDuration > 0 ? nNow + nDuration : 0 } );
		}
		return given;
	}

	//------------------------------------------------
	// Values as the game sends them: numbers, or true / false
	//------------------------------------------------
	static long Int( JsonObject o, string sKey )
	{
		JsonNode node = o[sKey];
		if( node == null )
			return 0;
		switch( node.GetValueKind() )
		{
			case JsonValueKind.Number: return (long)double.Parse( node.ToJsonString(), CultureInfo.InvariantCulture );
			case JsonValueKind.True: return 1;
			default: return 0;
		}
	}

	static string Str( JsonObject o, string sKey )
	{
		JsonNode node = o[sKey];
		return node != null && node.GetValueKind() == JsonValueKind.String ? (string)node : null;
	}

	static long Now()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}
}

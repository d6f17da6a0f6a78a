/*
 * Turns game actions into analytics records. Each public Event method collects values from its
 * arguments and from GameSingleton's managers, builds one record and passes it to Send. Send
 * rewrites the shared context object and then hands the record to EventStream. A missing singleton
 * or manager gives an empty string, a zero or false, and the event is still sent. The state kept
 * between calls is the session count, the time of the last play start, a counter that keeps
 * transaction ids apart, and the set of once-per-session clicks, which EventPlayStart empties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Net.Zenlevel;

//----------------------------------------------------------------------------
// TrackingManager
// Analytics façade: each Event* method builds its EventStream*Event record
// and sends it through the event stream. The context sent with every event
// (AppEventStreamContext: ip, country, session, version, platform, player
// level, device id) is refreshed before each send.
//----------------------------------------------------------------------------
public class TrackingManager : MonoBehaviour
{
	/// <summary>
	/// EventLevelPlayed sends the result as its integer (Win 0, Lose 1, Abort 2, Retry 3), so
	/// reordering the members changes the numbers sent.
	/// </summary>
	public enum LevelResult
	{
		Win = 0,
		Lose,
		Abort,
		Retry,
		Count
	}

	/// <summary>
	/// EventLevelStarted sends this as its integer: None 0, AfterWin 1, AfterLose 2, Pause 3.
	/// </summary>
	public enum LevelRetry
	{
		None = 0,
		AfterWin,
		AfterLose,
		Pause,
	}

	/// <summary>
	/// Sent by name through ToString. The name is also part of the once-per-session key, so
	/// renaming a member changes both.
	/// </summary>
	public enum ClickElement
	{
		Settings = 0,
		Leaderboard,
	}

	public enum ClickButton
	{
		NotificationsOn = 0,
		NotificationsOff,
		LeaderboardIcon,
		LeaderboardWorldTag,
		LeaderboardFriendTag,
	}

	/// <summary>
	/// Sent as its integer by EventPopupInteraction, as is PopupStatus.
	/// </summary>
	public enum PopupType
	{
		LocalNotif = 0,
	}

	public enum PopupStatus
	{
		Displayed = 0,
		Accepted,
		Refused,
	}

	/// <summary>
	/// Created in Awake and destroyed in OnDestroy. While it is null, RefreshContext skips the
	/// refresh but Send still sends the record.
	/// </summary>
	private AppEventStreamContext	m_context			= null;
	/// <summary>
	/// Starts at 1 and is raised in Awake to the saved sessions-played count, floored at 1. A saved
	/// 0 gives 1 and a saved 5 gives 5.
	/// </summary>
	private int						m_nSessionCount		= 1;
	/// <summary>
	/// Unscaled time of the last EventPlayStart; EventPlayEnd measures from it.
	/// </summary>
	private float					m_fPlayStartTime	= 0.0f;
	/// <summary>
	/// Raised by each NewTransactionId call and never reset, which keeps ids apart when the time
	/// part repeats.
	/// </summary>
	private int						m_nTransactionCount	= 0;
	/// <summary>
	/// Holds "element/button" keys already sent since the last EventPlayStart.
	/// </summary>
	private HashSet<string>			m_clickedOnce		= new HashSet<string>();

	public AppEventStreamContext context { get { return m_context; } }

	//------------------------------------------------------------------------
	void Awake()
	{
		// The context is a ScriptableObject instance, which is why OnDestroy frees it with
		// Destroy.
		m_context = ScriptableObject.CreateInstance<AppEventStreamContext>();

		GameSingleton game = GetGame();
		// Every link in the chain is checked, because Awake can run before the save is loaded or
		// with no game at all.
		if( game != null && game.save != null && game.save.m_playerStatsData != null )
			m_nSessionCount = Mathf.Max( 1, (int)game.save.m_playerStatsData.m_nSessionPlayed );
	}

	//------------------------------------------------------------------------
	void OnDestroy()
	{
		if( m_context != null )
		{
			Destroy( m_context );
			m_context = null;
		}
	}

	//------------------------------------------------------------------------
	// Sending
	//------------------------------------------------------------------------
	private void Send( EventStreamBasicEvent evt )
	{
		// Refreshing before each send makes every record carry the current level, address and
		// device id, even when they changed since the previous event.
		RefreshContext();
		EventStream.Send( evt );
	}

	//------------------------------------------------------------------------
	private void RefreshContext()
	{
		if( m_context == null )
			return;

		GameSingleton game = GetGame();
		// Session count, version and platform are written even without a game. The fields set
		// below it keep their previous values when the game is missing.
		m_context.session_count = m_nSessionCount;
		m_context.app_version = lwVersion.GetVersionNumber().ToString();
		m_context.platform_game = Application.platform.ToString();
		if( game == null )
			return;

		if( game.network != null )
		{
			m_context.ip = game.network.sUserIpAddr;
			m_context.country = game.network.sUserCountry;
		}
		if( game.inventory != null )
			m_context.level = game.inventory.GetItemValue( GameInventory.ItemType.Experience, (int)GameInventory.Experience.Level );
		if( game.save != null )
			m_context.local_id = game.save.m_sDeviceId;
	}

	//------------------------------------------------------------------------
	private static GameSingleton GetGame()
	{
		// Returns null rather than touching instance when there is no valid singleton, so every
		// caller checks for null.
		return GameSingleton.IsInstanceValid() ? GameSingleton.instance : null;
	}

	//------------------------------------------------------------------------
	// Current game state, as the place where the event happened.
	//------------------------------------------------------------------------
	private static string GetPositionArea()
	{
		GameSingleton game = GetGame();
		// The current state's name, or the empty string when there is no game or no state manager.
		return ( game != null && game.state != null ) ? game.state.currentState.ToString() : string.Empty;
	}

	//------------------------------------------------------------------------
	private static int GetFirstPlay()
	{
		GameSingleton game = GetGame();
		// Gives 1 only when the save's first-game flag is set. With no game or no save it gives 0.
		return ( game != null && game.save != null && game.save.m_bGameFirst ) ? 1 : 0;
	}

	//------------------------------------------------------------------------
	// Install date: the device id ends with "#" and the install unix time.
	//------------------------------------------------------------------------
	private static string GetRegistrationDate()
	{
		GameSingleton game = GetGame();
		string sDeviceId = ( game != null && game.save != null ) ? game.save.m_sDeviceId : null;
		if( string.IsNullOrEmpty( sDeviceId ) )
			return string.Empty;

		// Only the text after the last '#' is parsed, with 0 as the fallback argument. An id
		// without '#', or a parsed value of 0 or less, gives the empty string.
		int nSeparator = sDeviceId.LastIndexOf( '#' );
		long nTime = nSeparator >= 0 ? lwParseTools.ParseLongSafe( sDeviceId.Substring( nSeparator + 1 ), 0 ) : 0;
		if( nTime <= 0 )
			return string.Empty;

		// Formatted in UTC with the invariant culture, so the device locale does not change the
		// digits or the calendar.
		return DateTimeOffset.FromUnixTimeSeconds( nTime ).UtcDateTime.ToString( "yyyy-MM-dd", CultureInfo.InvariantCulture );
	}

	//------------------------------------------------------------------------
	// Session
	//------------------------------------------------------------------------
	public void IncreaseSessionCount()
	{
		// The only place the count grows after Awake; it is not written back to the save here.
		++m_nSessionCount;
	}

	public void EventPlayStart()
	{
		// Uses unscaled real time, so slowing or stopping Time.timeScale does not change the
		// measured duration.
		m_fPlayStartTime = Time.realtimeSinceStartup;
		// Starts a new window for once-per-session clicks.
		m_clickedOnce.Clear();
		Send( new EventStreamPlayStartEvent() );
	}

	//------------------------------------------------------------------------
	// bPaused: the session ends because the app goes to the background.
	//------------------------------------------------------------------------
	public void EventPlayEnd( bool bPaused )
	{
		// Gives whole seconds, truncated and never negative; a start at 10.2 s and an end at 75.9
		// s give 65. Without an earlier EventPlayStart the start is 0, so the duration runs from
		// app launch.
		int nDuration = Mathf.Max( 0, (int)( Time.realtimeSinceStartup - m_fPlayStartTime ) );
		Send( new EventStreamPlayEndEvent( nDuration, bPaused ? 1 : 0, GetFirstPlay() ) );
	}

	public void EventAppLoaded()
	{
		// Milliseconds since launch, truncated; 3.4567 s gives 3456.
		Send( new EventStreamAppLoadedEvent( (int)( Time.realtimeSinceStartup * 1000.0f ) ) );
	}

	public void EventLevelLoaded( float fSeconds )
	{
		// The load time in seconds is converted to whole milliseconds in the same way.
		Send( new EventStreamLevelLoadedEvent( (int)( fSeconds * 1000.0f ) ) );
	}

	//------------------------------------------------------------------------
	public void EventSystem()
	{
		// All system values are read at the moment of the call. The current culture and the UI
		// culture are sent separately and can differ.
		Send( new EventStreamUserSystemEvent(
			Environment.ProcessorCount,
			SystemInfo.processorType,
			CultureInfo.CurrentCulture.Name,
			Application.platform.ToString(),
			SystemInfo.deviceModel,
			0.0f,
			SystemInfo.graphicsDeviceName,
			SystemInfo.graphicsMemorySize,
			string.Empty,
			SystemInfo.operatingSystem,
			CultureInfo.CurrentUICulture.Name,
			Screen.height,
			Screen.width,
			0,
			SystemInfo.systemMemorySize,
			string.Empty ) );
	}

	//------------------------------------------------------------------------
	// Funnel
	//------------------------------------------------------------------------
	public void EventFunnel( int nStep, string sName )
	{
		// Every funnel step also carries the first-play flag and the install date read from the
		// device id.
		Send( new EventStreamFunnelEvent( nStep, sName, GetFirstPlay(), GetRegistrationDate() ) );
	}

	public void EventFunnel( TrackedEvents.Id eStep, string sName )
	{
		// Forwards the enum's numeric value, so FUNL_TutorialBasics is sent as step 200400.
		EventFunnel( (int)eStep, sName );
	}

	public void EventTutorialBasics()
	{
		EventFunnel( TrackedEvents.Id.FUNL_TutorialBasics, "tutorial_basics_done" );
	}

	public void EventTutorialShuffle()
	{
		EventFunnel( TrackedEvents.Id.FUNL_TutorialShuffle, "tutorial_shuffle_done" );
	}

	//------------------------------------------------------------------------
	// Items
	//------------------------------------------------------------------------
	// Items given in one go share sTransactionId: the first call (null) makes
	// a new id and returns it for the next ones.
	//------------------------------------------------------------------------
	public string EventItemIn( string sContextId, string sItemId, GameInventory.GameItem gameItem, string sReason, string sTransactionId )
	{
		// A null or empty id starts a new transaction. Passing the returned id to the next
		// EventItemIn groups those items into one transaction.
		if( string.IsNullOrEmpty( sTransactionId ) )
			sTransactionId = NewTransactionId();

		string sName, sSubType, sQuality;
		int nLevel;
		DescribeItem( gameItem, out sName, out sSubType, out sQuality, out nLevel );

		// An empty item id falls back to the described name. The item's source is sent by name.
		Send( new EventStreamItemInEvent( IsAdmin( gameItem ), IsPremium( gameItem ), gameItem.nValue,
			string.IsNullOrEmpty( sItemId ) ? sName : sItemId, sName, gameItem.eType.ToString(), sSubType, sQuality, nLevel,
			gameItem.eSource.ToString(), sReason, sContextId, sTransactionId ) );

		// Returned even when it was just created, so the caller can chain it.
		return sTransactionId;
	}

	//------------------------------------------------------------------------
	public void EventItemOut( string sContextId, string sItemId, GameInventory.GameItem gameItem, string sReason, string sTransactionId = null )
	{
		// Here a new id is made but not returned, so each item-out without an id is its own
		// transaction.
		if( string.IsNullOrEmpty( sTransactionId ) )
			sTransactionId = NewTransactionId();

		string sName, sSubType, sQuality;
		int nLevel;
		DescribeItem( gameItem, out sName, out sSubType, out sQuality, out nLevel );

		// Unlike EventItemIn, this record carries the current game state as the place of use and
		// does not carry the item source.
		Send( new EventStreamItemOutEvent( IsAdmin( gameItem ), IsPremium( gameItem ), gameItem.nValue,
			string.IsNullOrEmpty( sItemId ) ? sName : sItemId, sName, gameItem.eType.ToString(), sSubType, sQuality, nLevel,
			sReason, sContextId, GetPositionArea(), sTransactionId ) );
	}

	//------------------------------------------------------------------------
	// Stock at login: the currencies, shuffles and tickets held, and the
	// notification option as a 0/1 "item".
	//------------------------------------------------------------------------
	public void EventItemStock( int nLoginCount, bool bNotifications )
	{
		GameSingleton game = GetGame();
		if( game != null && game.inventory != null )
		{
			// Sends one stock record for each of the five holdings, each read from the inventory
			// at call time.
			SendStock( game.inventory, GameInventory.ItemType.Currency, (int)GameInventory.Currency.Real, nLoginCount );
			SendStock( game.inventory, GameInventory.ItemType.Currency, (int)GameInventory.Currency.Virtual, nLoginCount );
			SendStock( game.inventory, GameInventory.ItemType.Shuffle, (int)GameInventory.Shuffle.Free, nLoginCount );
			SendStock( game.inventory, GameInventory.ItemType.Shuffle, (int)GameInventory.Shuffle.Premium, nLoginCount );
			SendStock( game.inventory, GameInventory.ItemType.Ticket, (int)GameInventory.Ticket.Multiplayer, nLoginCount );
		}
		// The notification record is sent even without a game or inventory, with value 1 when
		// notifications are on and 0 when off.
		Send( new EventStreamItemStockEvent( false, bNotifications ? 1 : 0, 0, "Notifications", "Option", string.Empty, string.Empty, nLoginCount ) );
	}

	//------------------------------------------------------------------------
	private void SendStock( GameInventory inventory, GameInventory.ItemType eType, int nIndex, int nLoginCount )
	{
		// The enum string is used both as the record's name and as its subtype, and the item type
		// name as its type.
		string sSubType = GameInventory.GameItem.GetEnumString( eType, nIndex );
		Send( new EventStreamItemStockEvent( false, inventory.GetItemValue( eType, nIndex ), 0, sSubType, eType.ToString(), sSubType, string.Empty, nLoginCount ) );
	}

	//------------------------------------------------------------------------
	private string NewTransactionId()
	{
		++m_nTransactionCount;
		GameSingleton game = GetGame();
		string sDevice = ( game != null && game.save != null ) ? game.save.m_sDeviceId : string.Empty;
		// The id is the device id, the time since the Unix epoch and the counter, joined by
		// underscores. With no save the id starts with "_".
		return sDevice + "_" + lwTools.GetTimeSinceUnixEpoch( false ) + "_" + m_nTransactionCount;
	}

	//------------------------------------------------------------------------
	private static bool IsAdmin( GameInventory.GameItem gameItem )
	{
		// Items from either cheat source are flagged as admin.
		return gameItem.eSource == GameInventory.ItemSource.PlayerCheat || gameItem.eSource == GameInventory.ItemSource.QACheat;
	}

	//------------------------------------------------------------------------
	private static bool IsPremium( GameInventory.GameItem gameItem )
	{
		// Premium means the item is the real currency, or it came from an in-app purchase or from
		// real currency.
		return ( gameItem.eType == GameInventory.ItemType.Currency && gameItem.nIndex == (int)GameInventory.Currency.Real )
			|| gameItem.eSource == GameInventory.ItemSource.InApp || gameItem.eSource == GameInventory.ItemSource.RealCurrency;
	}

	//------------------------------------------------------------------------
	// Cards are named by their asset, with their quality and level; other
	// items by their type and index name.
	//------------------------------------------------------------------------
	private static void DescribeItem( GameInventory.GameItem gameItem, out string sName, out string sSubType, out string sQuality, out int nLevel )
	{
		// The default name is the type and the subtype joined by "_"; a Shuffle whose index string
		// is "Free" is named "Shuffle_Free".
		sSubType = GameInventory.GameItem.GetEnumString( gameItem.eType, gameItem.nIndex );
		sName = gameItem.eType + "_" + sSubType;
		sQuality = string.Empty;
		nLevel = 0;

		// A card that the card manager finds is named by its asset, with its numeric index as the
		// subtype. A card it does not find keeps the default name, an empty quality and level 0.
		if( gameItem.eType == GameInventory.ItemType.Card || gameItem.eType == GameInventory.ItemType.CardPractice )
		{
			GameSingleton game = GetGame();
			CardModel card = ( game != null && game.cardManager != null ) ? game.cardManager.GetCardModel( (uint)gameItem.nIndex ) : null;
			if( card != null )
			{
				sName = card.cardAssetName;
				sSubType = gameItem.nIndex.ToString();
				sQuality = card.eQuality.ToString();
				nLevel = card.nLevel;
			}
		}
	}

	//------------------------------------------------------------------------
	// Levels and shuffles
	//------------------------------------------------------------------------
	private struct LevelInfo
	{
		public string	sGridSize;
		public int		nDifficulty;
		/// <summary>
		/// Always three brick slots and two boost slots after GetLevelInfo, so the senders index
		/// [0] to [2] and [0] to [1] without checks.
		/// </summary>
		public string[]	sBricks;
		public string[]	sBoosts;
		public int		nCardId;
		public string	sCardName;
		public string	sCardQuality;
		public int		nCardLevel;
		public bool		bFavorite;
		public bool		bChestSlotsFull;
		public int		nPuzzleProgress;
	}

	//------------------------------------------------------------------------
	private static LevelInfo GetLevelInfo( LevelModel levelModel, CardModel cardModel )
	{
		LevelInfo info = new LevelInfo();
		info.sGridSize = string.Empty;
		// The slots are pre-filled with empty strings, so a card with fewer bricks or powers sends
		// empty strings for the rest. Bricks past the third and powers past the second are
		// dropped.
		info.sBricks = new string[] { string.Empty, string.Empty, string.Empty };
		info.sBoosts = new string[] { string.Empty, string.Empty };
		info.sCardName = string.Empty;
		info.sCardQuality = string.Empty;

		GameSingleton game = GetGame();

		// The grid size comes from the level's grid when one is given, otherwise from the card,
		// and otherwise stays empty.
		if( levelModel != null && levelModel.gridModel != null )
			info.sGridSize = levelModel.gridModel.GetDimensionsAsString();
		else if( cardModel != null )
			info.sGridSize = cardModel.sGridSize;

		// Difficulty is read from the shuffle manager's current grid header whatever models are
		// passed in.
		if( game != null && game.shuffleManager != null )
			info.nDifficulty = game.shuffleManager.currentGridSolverHeader.m_nDifficulty;

		if( cardModel != null )
		{
			CardAsset.GameBrickData[] bricks = cardModel.gameBricks;
			for( int i = 0; bricks != null && i < bricks.Length && i < info.sBricks.Length; ++i )
				info.sBricks[i] = bricks[i].eType.ToString();

			int nPowers = cardModel.GetCurrentPowerCount();
			for( int i = 0; i < nPowers && i < info.sBoosts.Length; ++i )
				info.sBoosts[i] = cardModel.GetCurrentPowerType( i ).ToString();

			info.nCardId = (int)cardModel.GetId();
			info.sCardName = cardModel.cardAssetName;
			info.sCardQuality = cardModel.eQuality.ToString();
			info.nCardLevel = cardModel.nLevel;
			if( game != null && game.cardManager != null )
				info.bFavorite = game.cardManager.IsCardFavorite( cardModel );
		}

		if( game != null && game.chestSlotManager != null )
			info.bChestSlotsFull = !game.chestSlotManager.HasAnyAvailableSlot();
		if( game != null && game.save != null && game.save.m_playerStatsData != null )
			info.nPuzzleProgress = (int)game.save.m_playerStatsData.m_nGridsPlayed;

		return info;
	}

	//------------------------------------------------------------------------
	public void EventLevelStarted( int nGridIndex, bool bTuto, GameInventory.Chest eChest, LevelModel levelModel, CardModel cardModel, LevelRetry eRetry, int nRetryCount )
	{
		LevelInfo info = GetLevelInfo( levelModel, cardModel );
		// The grid index is sent as a string and the retry kind as its integer.
		Send( new EventStreamLevelStartedEvent( info.sGridSize, info.nDifficulty, info.sBricks[0], info.sBricks[1], info.sBricks[2],
			eChest.ToString(), info.bChestSlotsFull, info.nCardId, info.sCardName, info.sCardQuality, info.nCardLevel,
			info.sBoosts[0], info.sBoosts[1], nGridIndex.ToString(), nRetryCount, (int)eRetry, bTuto, info.bFavorite, info.nPuzzleProgress ) );
	}

	//------------------------------------------------------------------------
	public void EventLevelPlayed( int nGridIndex, bool bTuto, GameInventory.Chest eChest, LevelModel levelModel, CardModel cardModel, int nDuration, LevelResult eResult, int nMistakes, int nScore, int nRetryCount, int[] nUsedPowerUps )
	{
		LevelInfo info = GetLevelInfo( levelModel, cardModel );
		// Missing entries count as zero uses; {2} gives 2 and 0, and null gives 0 and 0.
		int nBoost1Used = ( nUsedPowerUps != null && nUsedPowerUps.Length > 0 ) ? nUsedPowerUps[0] : 0;
		int nBoost2Used = ( nUsedPowerUps != null && nUsedPowerUps.Length > 1 ) ? nUsedPowerUps[1] : 0;
		Send( new EventStreamLevelPlayedEvent( info.sGridSize, info.nDifficulty, info.sBricks[0], info.sBricks[1], info.sBricks[2],
			eChest.ToString(), info.bChestSlotsFull, info.nCardId, info.sCardName, info.sCardQuality, info.nCardLevel,
			info.sBoosts[0], info.sBoosts[1], nBoost1Used, nBoost2Used, nDuration, (int)eResult, nMistakes, nScore,
			nGridIndex.ToString(), nRetryCount, bTuto, info.bFavorite, info.nPuzzleProgress ) );
	}

	//------------------------------------------------------------------------
	// sMapId names the grid when it is not the shuffle's (treasure hunt id).
	//------------------------------------------------------------------------
	public void EventShuffle( GameInventory.Shuffle eShuffle, GameInventory.Chest eChest, LevelModel levelModel, CardModel cardModel, string sMapId = null )
	{
		GameSingleton game = GetGame();
		LevelInfo info = GetLevelInfo( levelModel, cardModel );
		int nShufflesLeft = 0;
		// Shuffles left is the sum of free and premium shuffles held.
		if( game != null && game.inventory != null )
			nShufflesLeft = game.inventory.GetItemValue( GameInventory.ItemType.Shuffle, (int)GameInventory.Shuffle.Free ) + game.inventory.GetItemValue( GameInventory.ItemType.Shuffle, (int)GameInventory.Shuffle.Premium );
		// Only null falls back to the shuffle manager's grid index. An empty string passed in is
		// sent as it is.
		if( sMapId == null )
			sMapId = ( game != null && game.shuffleManager != null ) ? game.shuffleManager.nGridIndex.ToString() : string.Empty;

		// The premium flag is true only for the Premium shuffle.
		Send( new EventStreamShuffleEvent( eShuffle == GameInventory.Shuffle.Premium, info.bChestSlotsFull, nShufflesLeft, info.sGridSize, info.nDifficulty,
			info.sBricks[0], info.sBricks[1], info.sBricks[2], eChest.ToString(), info.sBoosts[0], info.sBoosts[1],
			info.nCardId, info.sCardName, info.sCardQuality, info.nCardLevel, info.bFavorite, info.nPuzzleProgress, sMapId ) );
	}

	//------------------------------------------------------------------------
	// Player
	//------------------------------------------------------------------------
	public void EventPlayerLevelUp( int nLevel )
	{
		Send( new EventStreamPlayerLevelUpEvent( nLevel ) );
	}

	public void EventObjectiveCompleted( ObjectiveManager.ObjectiveCategory eCategory, string sObjectiveId, int nValue )
	{
		// The category is sent as its integer.
		Send( new EventStreamObjectiveCompletedEvent( (int)eCategory, sObjectiveId, nValue ) );
	}

	public void EventTestGroupJoined( string sTestId, int nGroup )
	{
		Send( new EventStreamTestGroupJoinedEvent( sTestId, nGroup ) );
	}

	public void EventAccountMerged( int nMergeSource, int nMergeUserId )
	{
		Send( new EventStreamAccountMergedEvent( nMergeSource, nMergeUserId ) );
	}

	//------------------------------------------------------------------------
	// UI
	//------------------------------------------------------------------------
	// bOncePerSession: only the first such click of the session is sent.
	//------------------------------------------------------------------------
	public void EventButtonClicked( ClickElement eElement, ClickButton eButton, bool bOncePerSession = false )
	{
		// HashSet.Add returns false for a key already present, so a repeat is dropped until
		// EventPlayStart clears the set. Clicks sent without the flag are always sent and add no
		// key.
		if( bOncePerSession && !m_clickedOnce.Add( eElement + "/" + eButton ) )
			return;

		Send( new EventStreamButtonClickedEvent( eElement.ToString(), eButton.ToString() ) );
	}

	public void EventPopupInteraction( PopupType ePopup, PopupStatus eStatus )
	{
		Send( new EventStreamPopupInteractionEvent( (int)ePopup, (int)eStatus ) );
	}

	//------------------------------------------------------------------------
	// Ads and social
	//------------------------------------------------------------------------
	public void EventAdWatched( AdsManager.AdSource eSource, AdsManager.AdType eType, AdsManager.AdStatus eStatus )
	{
		GameSingleton game = GetGame();
		// Reported as "Online" only when the network status says connected. A missing game or
		// status counts as "Offline".
		bool bConnected = game != null && game.networkStatus != null && game.networkStatus.bConnected;
		Send( new EventStreamAdWatchedEvent( eType.ToString(), eStatus.ToString(), eSource.ToString(), bConnected ? "Online" : "Offline" ) );
	}

	public void EventFacebookConnect( int nLoginClick )
	{
		Send( new EventStreamFacebookConnectEvent( GetPositionArea(), GetRegistrationDate(), nLoginClick ) );
	}

	public void EventFacebookAction( int nAction, string[] sReceiverNames )
	{
		// Names are joined with commas, so {"A","B"} gives "A,B" and null gives the empty string.
		string sReceivers = sReceiverNames != null ? string.Join( ",", sReceiverNames ) : string.Empty;
		Send( new EventStreamFacebookActionEvent( GetPositionArea(), GetRegistrationDate(), nAction, sReceivers ) );
	}
}

/*
 * Wraps the Facebook Unity SDK for the game: initialization, login and logout, feed sharing, app
 * requests, profile and friend queries, and app-event logging. Each public method starts an SDK
 * call, and the matching private Facebook_on* handler caches the parsed result in fields (name,
 * email, friend lists, requests). That handler then raises the shared SocialCallback with a
 * SocialEvent and the SDK result. When the user is not logged in, most query methods skip the SDK
 * and raise their event at once with null params, so listeners hear back either way. Awake must
 * run first, because many paths use the cached game singleton.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SocialManager : MonoBehaviour
{
	/// <summary>
	/// The value passed to Login is kept in m_eLoginClick and sent as an int to tracking when the
	/// connection is processed.
	/// </summary>
	public enum LoginClick
	{
		None,
		MainMenu,
		LevelBegin,
		LevelEnd,
		LeaderboardMenu,
		Settings,
		Card,
		FacebookConnectMenu,
		LeaderboardUnlock,
		RewardsMenu,
		Count
	}

	public enum SocialEvent
	{
		None,
		Init,
		Login,
		Logout,
		Publish,
		SendRequest,
		DeleteRequest,
		GetInfos,
		GetFriendsPlaying,
		GetFriendsInvite,
		GetRequests,
		Count,
	}

	/// <summary>
	/// Stored as an int under "eAction" in a request's JSON data and read back by
	/// Request.GetSocialAction; 0 is Share.
	/// </summary>
	public enum SocialAction
	{
		Share,
		SendInvite,
		SendLevel,
		ReplyLevel,
		Count,
	}

	public class Friend
	{
		public string sId;
		public string sName;
		public string sPicUrl;
		public int nPicIndex;
		public bool bPlaying;

		public Friend( string sId, string sName, string sPicUrl, int nPicIndex, bool bPlaying )
		{
			this.sId = sId;
			this.sName = sName;
			this.sPicUrl = sPicUrl;
			this.nPicIndex = nPicIndex;
			this.bPlaying = bPlaying;
		}
	}

	/// <summary>
	/// Plain list wrapper with no duplicate checks; Add(FriendList) appends references to the other
	/// list's Friend objects.
	/// </summary>
	public class FriendList
	{
		private List< Friend > list;

		public FriendList()
		{
			list = new List< Friend >();
		}

		public int Count
		{
			get { return list.Count; }
		}

		public Friend this[ int nIndex ]
		{
			get { return list[ nIndex ]; }
			set { list[ nIndex ] = value; }
		}

		public void Add( string sId, string sName, string sPicUrl, int nPicIndex, bool bPlaying )
		{
			list.Add( new Friend( sId, sName, sPicUrl, nPicIndex, bPlaying ) );
		}

		public void Add( Friend friend )
		{
			list.Add( friend );
		}

		public void Add( FriendList listToAdd )
		{
			list.AddRange( listToAdd.list );
		}

		public void Clear()
		{
			list.Clear();
		}

		/// <summary>
		/// Linear search that returns the first entry whose id matches, or null when none does.
		/// </summary>
		public Friend GetById( string sId )
		{
			for ( int i = 0; i < list.Count; i++ )
			{
				Friend friend = list[ i ];
				if ( friend.sId == sId )
				{
					return friend;
				}
			}
			return null;
		}

		/// <summary>
		/// Null entries become empty strings, so each index here lines up with the same index in
		/// GetNames.
		/// </summary>
		public string[] GetIds()
		{
			string[] arId = new string[ list.Count ];
			for ( int i = 0; i < list.Count; i++ )
			{
				Friend friend = list[ i ];
				arId[ i ] = ( friend != null ) ? ( friend.sId ) : ( string.Empty );
			}
			return arId;
		}

		public string[] GetNames()
		{
			string[] arId = new string[ list.Count ];
			for ( int i = 0; i < list.Count; i++ )
			{
				Friend friend = list[ i ];
				arId[ i ] = ( friend != null ) ? ( friend.sName ) : ( string.Empty );
			}
			return arId;
		}
	}

	public class Request
	{
		public string sRequestId;
		public string sFriendId;
		public string sMessage;
		public Dictionary< string, object > sDataDic;

		public Request( string sRequestId, string sFriendId, string sMessage, Dictionary< string, object > sDataDic = null )
		{
			this.sRequestId = sRequestId;
			this.sFriendId = sFriendId;
			this.sMessage = sMessage;
			this.sDataDic = sDataDic;
		}

		/// <summary>
		/// Reads "eAction" from the request data with 0 as the fallback, so a request without data
		/// or without that key reports Share.
		/// </summary>
		public SocialAction GetSocialAction()
		{
			int nAction = lwDicTools.GetValueInt32( sDataDic, "eAction", 0 );
			return ( SocialAction )nAction;
		}
	}

	/// <summary>
	/// oParams is the SDK result object, or null when the event is raised without contacting the
	/// SDK.
	/// </summary>
	public delegate void SocialCallback( SocialEvent eEvent, object oParams );

	private bool m_bInitialized;
	private bool m_bLoggedIn;
	private string m_sUserName;
	private string m_sUserEmail;
	private SocialCallback m_callback;
	private FriendList m_friendsToInvite;
	private FriendList m_friendsPlaying;
	private GameSingleton m_pGame;
	private LoginClick m_eLoginClick;
	/// <summary>
	/// Rebuilt by Facebook_onGetRequests when a response has a data list; DeleteRequest removes
	/// entries locally.
	/// </summary>
	private List< Request > m_requests = new List< Request >();

	#region PROPERTIES_DECLARATION

	public bool bInitialized
	{
		get { return m_bInitialized; }
	}

	public bool bLoggedIn
	{
		get { return m_bLoggedIn; }
	}

	public string sUserName
	{
		get { return m_sUserName; }
	}

	public string sUserEmail
	{
		get { return m_sUserEmail; }
	}

	/// <summary>
	/// Comes from the current access token, so it is null whenever no token exists.
	/// </summary>
	public string sUserId
	{
		get { return sFacebookUserId; }
	}

	public string sUserPicUrl
	{
		// Builds the Graph picture address from the token's user id; empty when there is no id.
		get { return ( string.IsNullOrEmpty( sFacebookUserId ) ) ? ( string.Empty ) : ( "https://graph.facebook.com/" + sFacebookUserId + "/picture?type=square" ); }
	}

	/// <summary>
	/// A new Friend on each access, marked as playing, with picture index 0.
	/// </summary>
	public Friend meAsFriend
	{
		get { return new Friend( sUserId, sUserName, sUserPicUrl, 0, true ); }
	}

	public FriendList friendsToInvite
	{
		get { return m_friendsToInvite; }
	}

	public FriendList friendsPlaying
	{
		get { return m_friendsPlaying; }
	}

	/// <summary>
	/// Puts the user first, then playing friends; this works before any friend fetch because a null
	/// list is skipped.
	/// </summary>
	public FriendList friendsPlayingAndMe
	{
		get
		{
			FriendList list = new FriendList();
			list.Add( meAsFriend );
			if ( m_friendsPlaying != null )
			{
				list.Add( m_friendsPlaying );
			}
			return list;
		}
	}

	/// <summary>
	/// Returns invitable friends followed by playing friends, with no de-duplication; empty if
	/// neither list has been fetched.
	/// </summary>
	public FriendList friendsAll
	{
		get
		{
			FriendList list = new FriendList();
			if ( m_friendsToInvite != null )
			{
				list.Add( m_friendsToInvite );
			}
			if ( m_friendsPlaying != null )
			{
				list.Add( m_friendsPlaying );
			}
			return list;
		}
	}

	public List< Request > requests
	{
		get { return m_requests; }
	}

	public string sFacebookUserId
	{
		get { return ( Facebook.Unity.AccessToken.CurrentAccessToken != null ) ? ( Facebook.Unity.AccessToken.CurrentAccessToken.UserId ) : ( null ); }
	}

	#endregion PROPERTIES_DECLARATION

	#region INTERFACE_METHODS

	/// <summary>
	/// Multicast: a handler added twice is invoked twice, and each RemoveCallback removes one
	/// occurrence.
	/// </summary>
	public void AddCallback( SocialCallback cbk )
	{
		m_callback += cbk;
	}

	public void RemoveCallback( SocialCallback cbk )
	{
		m_callback -= cbk;
	}

	/// <summary>
	/// On the first call only the SDK init starts, and completion goes to Facebook_onInit, which
	/// tries the post-login path and does not raise Init. Once initialized, Init is raised
	/// immediately.
	/// </summary>
	public void Init()
	{
		if ( !m_bInitialized )
		{
			Facebook.Unity.InitDelegate onInit = new Facebook.Unity.InitDelegate( Facebook_onInit );
			Facebook.Unity.HideUnityDelegate onHide = new Facebook.Unity.HideUnityDelegate( Facebook_onHide );
			// The app id comes from build settings; onHide pauses game time while SDK UI covers
			// the game, and onInit runs when init completes.
			Facebook.Unity.FB.Init( lwBuildSettings.GetFacebookId(), true, true, true, false, true, null, "en_US", onHide, onInit );
		}
		else
		{
			Callback( SocialEvent.Init );
		}
	}

	/// <summary>
	/// When not logged in, this asks for read permissions and continues in Facebook_onLogin. When
	/// already logged in, it reruns the login processing (network flag, tracking, friend and
	/// request fetches) unless the click is None, then raises Login with null params.
	/// </summary>
	public void Login( LoginClick eClick )
	{
		m_eLoginClick = eClick;
		if ( !Facebook.Unity.FB.IsLoggedIn )
		{
			List< string > perms = new List< string >();
			perms.Add( "public_profile" );
			perms.Add( "user_friends,email" );
			Facebook.Unity.FB.LogInWithReadPermissions( perms, Facebook_onLogin );
		}
		else
		{
			if ( eClick != LoginClick.None )
			{
				Facebook_ProcessLogin();
			}
			Callback( SocialEvent.Login );
		}
	}

	/// <summary>
	/// Clears cached user data and both friend lists, but leaves m_requests untouched; Logout is
	/// raised even when no session existed.
	/// </summary>
	public void Logout()
	{
		if ( Facebook.Unity.FB.IsLoggedIn )
		{
			Facebook.Unity.FB.LogOut();
		}
		m_bLoggedIn = false;
		m_sUserName = null;
		m_sUserEmail = null;
		m_friendsToInvite = null;
		m_friendsPlaying = null;
		Callback( SocialEvent.Logout );
	}

	/// <summary>
	/// The result goes to Facebook_onPublish, which records a Share in tracking only when there is
	/// no error and the user did not cancel.
	/// </summary>
	public void Publish( string sName, string sCaption, string sDescription, Uri sLink, Uri sIconUrl )
	{
		Uri link = sLink;
		Facebook.Unity.FB.FeedShare( string.Empty, link, sName, sCaption, sDescription, sIconUrl, string.Empty, Facebook_onPublish );
	}

	/// <summary>
	/// The caller's dictionary is copied so that adding "eAction" leaves it untouched; a caller
	/// dictionary that already holds "eAction" makes Add throw. The data travels as JSON and comes
	/// back through Facebook_onGetRequests. Tracking is recorded before the SDK call, whatever the
	/// outcome.
	/// </summary>
	public void SendRequest( SocialAction eAction, string sMessage, FriendList friendList, Dictionary< string, object > sParamDic = null )
	{
		Dictionary< string, object > sActionDic = ( sParamDic != null ) ? ( new Dictionary< string, object >( sParamDic ) ) : ( new Dictionary< string, object >() );
		sActionDic.Add( "eAction", ( int )eAction );
		m_pGame.tracking.EventFacebookAction( ( int )eAction, friendList.GetNames() );
		Facebook.Unity.FB.AppRequest( sMessage, friendList.GetIds(), null, null, null, lwJSON.Serialize( sActionDic, false ), string.Empty, Facebook_onSendRequest );
	}

	/// <summary>
	/// The local entry is removed first, so the cached list updates before the server replies; an
	/// unknown id leaves the list unchanged, but the server delete is still sent.
	/// </summary>
	public void DeleteRequest( string sRequestId )
	{
		// find the request with that id and delete it
		for ( int i = 0; i < m_requests.Count; i++ )
		{
			Request request = m_requests[ i ];
			if ( request.sRequestId == sRequestId )
			{
				m_requests.Remove( request );
				break;
			}
		}
		if ( Facebook.Unity.FB.IsLoggedIn )
		{
			Facebook.Unity.FB.API( "/" + sRequestId, Facebook.Unity.HttpMethod.DELETE, Facebook_onDeleteRequest );
		}
		else
		{
			Callback( SocialEvent.DeleteRequest );
		}
	}

	/// <summary>
	/// The fetched name and email are cached, and forwarded to the network service, in
	/// Facebook_onGetInfos.
	/// </summary>
	public void GetInfos()
	{
		if ( Facebook.Unity.FB.IsLoggedIn )
		{
			Facebook.Unity.FB.API( "/me/?fields=name,email", Facebook.Unity.HttpMethod.GET, Facebook_onGetInfos );
		}
		else
		{
			Callback( SocialEvent.GetInfos );
		}
	}

	public void GetFriendsPlaying()
	{
		if ( Facebook.Unity.FB.IsLoggedIn )
		{
			Facebook.Unity.FB.API( "/me/friends", Facebook.Unity.HttpMethod.GET, Facebook_onGetFriendsPlaying );
		}
		else
		{
			Callback( SocialEvent.GetFriendsPlaying );
		}
	}

	public void GetFriendsInvite()
	{
		if ( Facebook.Unity.FB.IsLoggedIn )
		{
			Facebook.Unity.FB.API( "/me/invitable_friends", Facebook.Unity.HttpMethod.GET, Facebook_onGetFriendsInvite );
		}
		else
		{
			Callback( SocialEvent.GetFriendsInvite );
		}
	}

	public void GetRequests()
	{
		if ( Facebook.Unity.FB.IsLoggedIn )
		{
			Facebook.Unity.FB.API( "/me/apprequests", Facebook.Unity.HttpMethod.GET, Facebook_onGetRequests );
		}
		else
		{
			Callback( SocialEvent.GetRequests );
		}
	}

	/// <summary>
	/// Sent only after SDK init completes; earlier calls are dropped.
	/// </summary>
	public void LogAchievedLevelEvent( int nLevel )
	{
		Dictionary< string, object > sLevelDic = new Dictionary< string, object >();
		sLevelDic.Add( "fb_mobile_level_achieved", nLevel );
		if ( m_bInitialized )
		{
			Facebook.Unity.FB.LogAppEvent( "fb_level", null, sLevelDic );
		}
	}

	public void LogEvent( string sName, float? fValueToSum = null, Dictionary< string, object > sParamDic = null )
	{
		if ( m_bInitialized )
		{
			Facebook.Unity.FB.LogAppEvent( sName, fValueToSum, sParamDic );
		}
	}

	#endregion INTERFACE_METHODS

	#region UNITY_METHODS

	/// <summary>
	/// Caches the game singleton used for network, tracking and popups by the login, share and
	/// request paths.
	/// </summary>
	void Awake()
	{
		m_pGame = GameSingleton.instance;
	}

	void Destroy()
	{
		m_pGame = null;
	}

	#endregion UNITY_METHODS

	#region STRUCT_METHODS

	private void Callback( SocialEvent eEvent, object oParams = null )
	{
		if ( m_callback != null )
		{
			m_callback( eEvent, oParams );
		}
	}

	#endregion STRUCT_METHODS

	#region FACEBOOK_METHODS

	private void Facebook_onInit()
	{
		m_bInitialized = true;

		Facebook_PostLogin( null );
	}

	/// <summary>
	/// Sets the global time scale to 0 while SDK UI hides the game and to 1 when it returns,
	/// replacing any other scale in effect.
	/// </summary>
	private void Facebook_onHide( bool bGameShown )
	{
		Time.timeScale = ( bGameShown ) ? ( 1.0f ) : ( 0.0f );
	}

	/// <summary>
	/// A cancel only raises Login with the result. An error shows a warning popup but still tries
	/// PostLogin, which acts only if the SDK reports a logged-in session.
	/// </summary>
	private void Facebook_onLogin( Facebook.Unity.ILoginResult result )
	{
		if ( result.Cancelled )
		{
			Callback( SocialEvent.Login, result );
		}
		else
		{
			if ( !string.IsNullOrEmpty( result.Error ) )
			{
				m_pGame.ShowWarningPopup( GameParams.localizationKeys.onlineErrorMessage );
			}
			Facebook_PostLogin( result );
		}
	}

	/// <summary>
	/// The m_bLoggedIn guard makes processing and the Login event happen once per session until
	/// Logout clears the flag. Facebook_onInit calls this with null, so a token already present at
	/// startup logs the user in automatically.
	/// </summary>
	private void Facebook_PostLogin( Facebook.Unity.ILoginResult result )
	{
		if ( Facebook.Unity.FB.IsLoggedIn && !m_bLoggedIn )
		{
			m_bLoggedIn = true;
			Facebook_ProcessLogin();
			Callback( SocialEvent.Login, result );
		}
	}

	/// <summary>
	/// The network and tracking services are null-checked. The two fetches are asynchronous, so
	/// their events arrive after the Login event raised by the caller.
	/// </summary>
	private void Facebook_ProcessLogin()
	{
		if ( m_pGame.network != null )
		{
			m_pGame.network.UserSetFacebook( true );
		}
		if ( m_pGame.tracking != null )
		{
			m_pGame.tracking.EventFacebookConnect( ( int )m_eLoginClick );
		}
		GetFriendsPlaying();
		GetRequests();
	}

	private void Facebook_onPublish( Facebook.Unity.IShareResult result )
	{
		if ( string.IsNullOrEmpty( result.Error ) && !result.Cancelled )
		{
			m_pGame.tracking.EventFacebookAction( ( int )SocialAction.Share, null );
		}
		Callback( SocialEvent.Publish, result );
	}

	private void Facebook_onSendRequest( Facebook.Unity.IAppRequestResult result )
	{
		Callback( SocialEvent.SendRequest, result );
	}

	private void Facebook_onDeleteRequest( Facebook.Unity.IGraphResult result )
	{
		Callback( SocialEvent.DeleteRequest, result );
	}

	/// <summary>
	/// Only non-empty values replace the cached name or email, so a partial response keeps earlier
	/// values; GetInfos is raised even when the response has no dictionary.
	/// </summary>
	private void Facebook_onGetInfos( Facebook.Unity.IGraphResult result )
	{
		Dictionary<string, object> dic = result.ResultDictionary as Dictionary<string, object>;
		if ( dic != null )
		{
			string sName = lwDicTools.GetValueString( dic, "name" );
			if ( !string.IsNullOrEmpty( sName ) )
			{
				m_sUserName = sName;
				m_pGame.network.UserSetName( sName );
			}

			string sEmail = lwDicTools.GetValueString( dic, "email" );
			if ( !string.IsNullOrEmpty( sEmail ) )
			{
				m_sUserEmail = sEmail;
				m_pGame.network.UserSetEmail( sEmail );
			}
		}
		Callback( SocialEvent.GetInfos, result );
	}

	private void Facebook_onGetFriendsPlaying( Facebook.Unity.IGraphResult result )
	{
		Facebook_onGetFriends( result, true );
		Callback( SocialEvent.GetFriendsPlaying, result );
	}

	private void Facebook_onGetFriendsInvite( Facebook.Unity.IGraphResult result )
	{
		Facebook_onGetFriends( result, false );
		Callback( SocialEvent.GetFriendsInvite, result );
	}

	/// <summary>
	/// The target list is replaced only when the response holds a "data" list; otherwise the
	/// previous list stays. Entries that are not dictionaries are skipped. The picture comes from
	/// picture.data.url; for an entry with id 42 and no picture, the fallback is the Graph picture
	/// address built from 42.
	/// </summary>
	private void Facebook_onGetFriends( Facebook.Unity.IGraphResult result, bool bPlaying )
	{
		Dictionary<string, object> dic = result.ResultDictionary as Dictionary<string, object>;
		if ( dic != null )
		{
			List< object > list = lwDicTools.GetValueList( dic, "data" );
			if ( list != null )
			{
				FriendList friendList = null;
				if ( bPlaying )
				{
					m_friendsPlaying = new FriendList();
					friendList = m_friendsPlaying;
				}
				else
				{
					m_friendsToInvite = new FriendList();
					friendList = m_friendsToInvite;
				}
				for ( int i = 0; i < list.Count; i++ )
				{
					Dictionary<string, object> dicFriend = list[ i ] as Dictionary<string, object>;
					if ( dicFriend != null )
					{
						string sId = lwDicTools.GetValueString( dicFriend, "id" );
						string sName = lwDicTools.GetValueString( dicFriend, "name" );
						string sPicUrl = string.Empty;
						Dictionary< string, object > dicPic = lwDicTools.GetValueDictionary( dicFriend, "picture" );
						if ( dicPic != null )
						{
							Dictionary< string, object > dicData = lwDicTools.GetValueDictionary( dicPic, "data" );
							if ( dicData != null )
							{
								sPicUrl = lwDicTools.GetValueString( dicData, "url" );
							}
						}
						if ( string.IsNullOrEmpty( sPicUrl ) )
						{
							sPicUrl = "https://graph.facebook.com/" + sId + "/picture?type=square";
						}
						friendList.Add( sId, sName, sPicUrl, 0, bPlaying );
					}
				}
			}
		}
	}

	/// <summary>
	/// The cache is cleared only when a "data" list arrives. Each request takes its sender from
	/// from.id (empty if absent) and parses its "data" string as JSON; JSON that is not an object
	/// leaves the data null, which reads back as Share.
	/// </summary>
	private void Facebook_onGetRequests( Facebook.Unity.IGraphResult result )
	{
		Dictionary< string, object > dic = result.ResultDictionary as Dictionary< string, object >;
		if ( dic != null )
		{
			List< object > list = lwDicTools.GetValueList( dic, "data" );
			if ( list != null )
			{
				m_requests.Clear();
				for ( int i = 0; i < list.Count; i++ )
				{
					Dictionary< string, object > dicRequest = list[ i ] as Dictionary< string, object >;
					if ( dicRequest != null )
					{
						string sId = lwDicTools.GetValueString( dicRequest, "id" );
						string sFriendId = string.Empty;
						string sMessage = lwDicTools.GetValueString( dicRequest, "message" );
						Dictionary< string, object > sDataDic = null;
						Dictionary< string, object > fromDic = lwDicTools.GetValueDictionary( dicRequest, "from" );
						if ( fromDic != null )
						{
							sFriendId = lwDicTools.GetValueString( fromDic, "id" );
						}
						string sData = lwDicTools.GetValueString( dicRequest, "data" );
						if ( !string.IsNullOrEmpty( sData ) )
						{
							sDataDic = lwJSON.Deserialize( sData ) as Dictionary<string, object>;
						}
						m_requests.Add( new Request( sId, sFriendId, sMessage, sDataDic ) );
					}
				}
			}
		}
		Callback( SocialEvent.GetRequests, result );
	}

	#endregion FACEBOOK_METHODS
}

/*
 * Keeps three in-memory rankings (friends, world, treasure-hunt scores) keyed by user id, fills
 * them from network ranking replies, and runs the queue of unclaimed leaderboard rewards. Init
 * registers handlers on the network, social, online-event and inventory managers of GameSingleton.
 * Replies reach OnNetworkEvent, whose readers merge entries through UpdateItem and then notify
 * listeners through the RankingGetItemsCallback chain. A successful claim reply sets
 * m_bClaimNextReward. CheckRewardsToClaim then splits the first unclaimed reward into chests and
 * standard items, and GiveNextReward hands them out, one chest at a time, before dropping that
 * reward and queueing the next end popup. World reward tiers come either from a design XML
 * (LoadDefinitions) or from online event parameters (SetWorldRewards).
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LeaderboardManager : ILoadLevelDesignFile
{
	/// <summary>
	/// Event kinds passed to listeners. Refreshing precedes every ranking request and GetRanking
	/// follows every ranking reply. Connected is raised only on the first request that passes the
	/// login check in RefreshLists. RefreshSelfName carries the new name.
	/// </summary>
	public enum Event
	{
		GetRanking,
		RefreshSelfName,
		Refreshing,
		Connected,
	}
	/// <summary>
	/// bError mirrors the reply's HasError. oData is null except for RefreshSelfName, where it
	/// holds the new name string.
	/// </summary>
	public delegate void RankingGetItemsCallback(Event eEvent, bool bError, object oData = null);

	/// <summary>
	/// One ranking table: players by user id plus an old/new position pair. m_Items stays null
	/// until Reset runs, so Count and TryGetValue throw if used before that.
	/// </summary>
	public class Leaderboard
	{
		/// <summary>
		/// Only ResetLastLevelLeaderboardProgress writes this in the code shown.
		/// GetLeaderboardProgress reads the manager-level m_LeaderboardFriendsProgress and
		/// m_LeaderboardWorldProgress instead.
		/// </summary>
		public LeaderboardProgress m_progress;
		public Dictionary<int, PlayerRankModel> m_Items;

		public Leaderboard()
		{

		}

		public int Count
		{
			get
			{
				return m_Items.Count;
			}
		}

		/// <summary>
		/// Replaces the dictionary rather than clearing it, so a reference taken earlier from
		/// m_Items keeps the old entries.
		/// </summary>
		public void Reset()
		{
			m_Items = new Dictionary<int, PlayerRankModel>();
		}
		
		public bool TryGetValue(int nUserId, out PlayerRankModel self)
		{
			return m_Items.TryGetValue(nUserId, out self);
		}

		/// <summary>
		/// Positions are 1-based ranks. 0 means no server value, which makes GetLeaderboardProgress
		/// compute the positions from the local table.
		/// </summary>
		public struct LeaderboardProgress
		{
			public uint m_nOldLeaderboardPosition;
			public uint m_nNewLeaderboardPosition;
		}
	}

	/// <summary>
	/// Written from a successful LevelEnd reply and read by GetLeaderboardProgress. There is no
	/// treasure-hunt counterpart.
	/// </summary>
	public                      Leaderboard.LeaderboardProgress   m_LeaderboardFriendsProgress;
	public                      Leaderboard.LeaderboardProgress   m_LeaderboardWorldProgress;
	RankingGetItemsCallback     m_cbkEvent;
	/// <summary>
	/// Single-shot callback for UpdatePlayerRanking. A second call before the reply replaces it,
	/// and OnUserGetDetails clears it after invoking.
	/// </summary>
	Action<PlayerRankModel>     m_cbkOnUserRetrieved;
	/// <summary>
	/// Stays -1 until a ranking reply contains aWorldRanking. OpenWorldStartPopup compares it with
	/// the running event id to decide whether to request a refresh.
	/// </summary>
	int                         m_nWorldLeaderboardId = -1;
	int                         m_nWorldLeaderboardPoolId = -1;
	/// <summary>
	/// Absolute Unix-epoch seconds, set in OnGetRanking as the current unbiased time plus the
	/// server's relative seconds. It is 0 until a positive value arrives, and a later reply sending
	/// 0 leaves it unchanged.
	/// </summary>
	uint                        m_nWorldLeaderboardEndTime = 0;
	uint                        m_nNextWorldLeaderboardStartTime = 0;
	bool                        m_bCanPlayWorldLeaderboard = false;
	/// <summary>
	/// These three start at -1 but become 0 once a world ranking is read without the matching keys,
	/// because OnGetRanking uses 0 as the default.
	/// </summary>
	int							m_nPlayerProficiencyLevel = -1;
	int							m_nWorldLeaderboardMinProficiencyLevel = -1;
	int							m_nWorldLeaderboardMaxProficiencyLevel = -1;
	public Leaderboard          m_worldLeaderboard = new Leaderboard();
	public Leaderboard          m_friendsLeaderboard = new Leaderboard();
	public Leaderboard          m_treasureHuntScoresLeaderboard = new Leaderboard();
	/// <summary>
	/// Rank tiers with their item rewards. LoadDefinitions replaces them wholesale, and so does
	/// SetWorldRewards when it gets a non-empty list.
	/// </summary>
	public List<LeaderboardRewardModel> m_rewardInfos = null;
	/// <summary>
	/// Set by a successful claim reply. It is cleared when the first unclaimed reward has been
	/// fully handed out or the queue is found empty. While it is false, CheckRewardsToClaim does
	/// nothing.
	/// </summary>
	bool                        m_bClaimNextReward = false;
	/// <summary>
	/// Working lists for the reward being handed out. They are null outside a claim, built by
	/// CheckRewardsToClaim and consumed front-first by GiveNextReward.
	/// </summary>
	List<GameInventory.Chest>   m_chestRewardsToClaim = null;
	List<GameInventory.GameItem> m_standardRewardsToClaim = null;
	bool                        m_bConnected = false;
	/// <summary>
	/// True when reading a reply created a player entry or when PlayerRankModel.Update reported a
	/// change. OnGetRanking clears it before reading.
	/// </summary>
	bool                        m_bUpdatedLeaderboard = false;
	/// <summary>
	/// FIFO of rewards awaiting claim. Index 0 is always the one shown, claimed and given.
	/// </summary>
	public List<LeaderboardUnclaimedRewards> m_unclaimedRewards = new List<LeaderboardUnclaimedRewards>();


	/// <summary>
	/// The delegate is multicast: adding the same handler twice makes it fire twice, and each
	/// RemoveEventCallback removes one occurrence.
	/// </summary>
	public void AddEventCallback(RankingGetItemsCallback cbk)
	{
		m_cbkEvent += cbk;
	}
	
	public void RemoveEventCallback(RankingGetItemsCallback cbk)
	{
		m_cbkEvent -= cbk;
	}

	public int nWorldLeaderboardId => m_nWorldLeaderboardId;
	public int nWorldLeaderboardPoolId => m_nWorldLeaderboardPoolId;
	public uint nWorldLeaderboardEndTime => m_nWorldLeaderboardEndTime;
	public uint nNextWorldLeaderboardStartTime => m_nNextWorldLeaderboardStartTime;
	public bool bCanPlayWorldLeaderboard => m_bCanPlayWorldLeaderboard;
	public int nPlayerProficiencyLevel => m_nPlayerProficiencyLevel;
	public int nWorldLeaderboardMinProficiencyLevel => m_nWorldLeaderboardMinProficiencyLevel;
	public int nWorldLeaderboardMaxProficiencyLevel => m_nWorldLeaderboardMaxProficiencyLevel;
	public bool bHasChangedOnLastRequest => m_bUpdatedLeaderboard;


	/// <summary>
	/// Must run before any ranking access, because Reset creates the dictionaries.
	/// </summary>
	public void Init()
	{
		GameSingleton game = GameSingleton.instance;
		game.network.AddResultCallback(OnNetworkEvent);
		game.social.AddCallback(OnSocialEvent);
		game.onlineEvents.AddCallback(OnOnlineEvent);
		game.inventory.AddCallback(OnInventoryEvent);
		
		Reset();
	}

	public void Destroy()
	{
		if(GameSingleton.IsInstanceValid())
		{
			GameSingleton game = GameSingleton.instance;

			game.network.RemoveResultCallback(OnNetworkEvent);
			game.social.RemoveCallback(OnSocialEvent);
			game.onlineEvents.RemoveCallback(OnOnlineEvent);
		}
	}
	
	/// <summary>
	/// Clears all three tables and then re-adds self to the friends table, but only when logged in
	/// both through Facebook and the network.
	/// </summary>
	public void Reset()
	{
		m_friendsLeaderboard.Reset();
		m_worldLeaderboard.Reset();
		m_treasureHuntScoresLeaderboard.Reset();
		AddSelf();
	}

	/// <summary>
	/// Only the friends entry for self is refreshed. World and treasure-hunt copies keep their
	/// scores.
	/// </summary>
	public void RefreshSelfScore()
	{
		int nSelfUserId = GameSingleton.instance.network.nUserId;
		PlayerRankModel self;

		if(nSelfUserId >= 0)
		{
			if(m_friendsLeaderboard.TryGetValue(nSelfUserId, out self))
				self.RefreshSelfHighScore();
		}
	}
	
	/// <summary>
	/// Any type other than the three listed returns false.
	/// </summary>
	public bool HasItems(PlayerRankModel.Type eType)
	{
		switch(eType)
		{
			case PlayerRankModel.Type.Friend: return m_friendsLeaderboard.Count > 0;
			case PlayerRankModel.Type.World: return m_worldLeaderboard.Count > 0;
			case PlayerRankModel.Type.TreasureHuntScore: return m_treasureHuntScoresLeaderboard.Count > 0;
		}

		return false;
	}

	/// <summary>
	/// With bRefresh the request is only sent. The returned array comes from the current contents,
	/// so fresh data shows only after the GetRanking event. A card id of uint.MaxValue means the
	/// best score across all cards.
	/// </summary>
	public PlayerRankModel[] GetItems(PlayerRankModel.Type eType, uint nCardId, bool bRefresh)
	{
		if(bRefresh)
			RefreshLists(nCardId);

		return GetItems(eType, nCardId);
	}

	public PlayerRankModel[] GetItems(PlayerRankModel.Type eType, bool bRefresh)
	{
		return GetItems(eType, uint.MaxValue, bRefresh);
	}

	/// <summary>
	/// The UserGetDetails reply sets rank level and card level on both tables. It then passes the
	/// world entry, else the friends entry, else null, to cbkOnRetrieved.
	/// </summary>
	public void UpdatePlayerRanking(int nUserId, uint nCardId, Action<PlayerRankModel> cbkOnRetrieved)
	{
		m_cbkOnUserRetrieved = cbkOnRetrieved;
		GameSingleton.instance.network.UserGetDetails(nUserId, nCardId);
	}

	/// <summary>
	/// A treasure-hunt id of 0 selects a regular leaderboard claim keyed by leaderboard and pool
	/// id; any other value selects a treasure-hunt claim. It does nothing on an empty queue. The
	/// reply arrives in OnClaimRewards.
	/// </summary>
	public void ClaimNextRewards()
	{
		if (m_unclaimedRewards.Count > 0)
		{
			if (m_unclaimedRewards[0].m_nTreasureHuntId == 0)
				GameSingleton.instance.network.LeaderboardClaimRewards(m_unclaimedRewards[0].m_nLeaderboardId, m_unclaimedRewards[0].m_nPoolId);
			else
				GameSingleton.instance.network.TreasureHuntLeaderboardClaimRewards(m_unclaimedRewards[0].m_nTreasureHuntId);
		}
	}

	/// <summary>
	/// Works only with a pending claim in LAUNCH or TREASUREHUNT state. In other states it returns
	/// false and leaves m_bClaimNextReward set, so a later call can resume. Chest items are stored
	/// by their nIndex cast to Chest, and everything else as standard items. Returns true once
	/// handout has started.
	/// </summary>
	public bool CheckRewardsToClaim()
	{
		if (!m_bClaimNextReward || (GameSingleton.instance.state.currentState != GameState.StateType.LAUNCH && GameSingleton.instance.state.currentState != GameState.StateType.TREASUREHUNT))
			return false;

		if (m_unclaimedRewards.Count == 0)
		{
			m_bClaimNextReward = false;
			return false;
		}

		m_chestRewardsToClaim = new List<GameInventory.Chest>();
		m_standardRewardsToClaim = new List<GameInventory.GameItem>();

		for (int i = 0; i < m_unclaimedRewards[0].m_itemRewards.Count; i++)
		{
			if(m_unclaimedRewards[0].m_itemRewards[i].eType == GameInventory.ItemType.Chest)
				m_chestRewardsToClaim.Add((GameInventory.Chest)m_unclaimedRewards[0].m_itemRewards[i].nIndex);
			else
				m_standardRewardsToClaim.Add(m_unclaimedRewards[0].m_itemRewards[i]);
		} 

		GiveNextReward();

		return true;
	}

	/// <summary>
	/// Zeroes the per-table positions in Leaderboard.m_progress, not the manager-level fields that
	/// GetLeaderboardProgress reads.
	/// </summary>
	public void ResetLastLevelLeaderboardProgress()
	{
		m_friendsLeaderboard.m_progress.m_nNewLeaderboardPosition = 0;
		m_friendsLeaderboard.m_progress.m_nOldLeaderboardPosition = 0;
		m_worldLeaderboard.m_progress.m_nNewLeaderboardPosition = 0;
		m_worldLeaderboard.m_progress.m_nOldLeaderboardPosition = 0;
		m_treasureHuntScoresLeaderboard.m_progress.m_nNewLeaderboardPosition = 0;
		m_treasureHuntScoresLeaderboard.m_progress.m_nOldLeaderboardPosition = 0;
	}

	/// <summary>
	/// Returns true when the player moved up, with both 1-based positions in the out parameters.
	/// The positions stored from LevelEnd are used when the new one is non-zero. TreasureHuntScore
	/// never has stored positions, so it always uses the local path below.
	/// </summary>
	public bool GetLeaderboardProgress(PlayerRankModel.Type eType, int nScore, out uint nOldPosition, out uint nNewPosition)
	{
		//We use a different process for world leaderboard Since we dont have the callback. and we are asynchronous.
		uint nOldLeaderboardPosition = 0;
		uint nNewLeaderboardPosition = 0;
		nNewPosition = 0;
		nOldPosition = 0;
		GameSingleton game = GameSingleton.instance;
		switch(eType)
		{
		case PlayerRankModel.Type.Friend:
			nNewLeaderboardPosition = m_LeaderboardFriendsProgress.m_nNewLeaderboardPosition;
			nOldLeaderboardPosition = m_LeaderboardFriendsProgress.m_nOldLeaderboardPosition;
			break;
		case PlayerRankModel.Type.World:
			nNewLeaderboardPosition = m_LeaderboardWorldProgress.m_nNewLeaderboardPosition;
			nOldLeaderboardPosition = m_LeaderboardWorldProgress.m_nOldLeaderboardPosition;
			break;
		}
		// With stored positions, a move up reports both of them. An equal or worse position
		// returns false with both outputs left at 0.
		if(nNewLeaderboardPosition != 0)
		{
			if(nNewLeaderboardPosition < nOldLeaderboardPosition)
			{
				nOldPosition = nOldLeaderboardPosition;
				nNewPosition = nNewLeaderboardPosition;
				return true;
			}else
			{
				return false;
			}
		}

		// Local path: old position is the player's index in the high-score-sorted table plus one;
		// new position is the first slot whose high score is below nScore, plus one.
		PlayerRankModel[] aModels = GetItems(eType, false);
		if(aModels != null)
		{
			Array.Sort(aModels, PlayerRankModel.CompareHighScore);

			// Example: sorted high scores 900, 500, 300 with the player at 300 and nScore 600. At
			// i=1, 500<600 gives new=2. At i=2 the player gives old=3, the entry is raised to 600,
			// and 3>2 returns true.
			for (int i = 0; i < aModels.Length; ++i)
			{
				if(aModels[i].nUserId == game.network.nUserId) //This is the player 
				{
					nOldPosition = (uint)(i + 1);
					if(nNewPosition != 0)
					{ //This should not happen but all the same.
						UpdateItem(aModels[i].nUserId,
							aModels[i].sFacebookId,
							aModels[i].sName,
							aModels[i].nRank,
							GameSingleton.instance.shuffleManager.nCardId,
							nScore,
							eType, true);
						return nOldPosition > nNewPosition;
					}
				}
				// Only the first lower-scoring slot counts, because nNewPosition is set only while
				// still 0.
				if(nNewPosition == 0 && aModels[i].nHighScore < nScore)
				{
					nNewPosition = (uint)(i + 1);
					if(nOldPosition != 0)
					{
						return nOldPosition > nNewPosition;
					}
				}
			}
		}
		// The player was found and no earlier return happened: the player's entry is raised only
		// if nScore beats its high score.
		if(nOldPosition != 0)
		{ //If we didnt lose our spot.
			uint nRealOldPosition = nOldPosition - 1;
			if(nScore > aModels[nRealOldPosition].nHighScore)
			{
				UpdateItem(aModels[nRealOldPosition].nUserId,
					aModels[nRealOldPosition].sFacebookId,
					aModels[nRealOldPosition].sName,
					aModels[nRealOldPosition].nRank,
					GameSingleton.instance.shuffleManager.nCardId,
					nScore,
					eType, true);
			}
		}else
		{
			// The player is not in the table, or there is no table: an entry for self is added or
			// updated from the social name and XP level, so later calls find it.
			UpdateItem(game.network.nUserId,
				game.social.sUserId,
				game.social.sUserName,
				game.xpManager.GetCurrentLevel(),
				GameSingleton.instance.shuffleManager.nCardId,
				nScore,
				eType, true);
		}

		// When the player was not listed, nOldPosition is 0 and this is false even if a slot was
		// found.
		return (nNewPosition != 0 && nNewPosition < nOldPosition);
	}

	#region EventHandlers
	/// <summary>
	/// Dispatches network replies by request method. Methods not listed are ignored.
	/// </summary>
	void OnNetworkEvent(NetworkManager.NetMessage msg)
	{
		switch(msg.eMethod)
		{
			case NetworkManager.RequestMethod.UserSetFacebook:
				OnGetRewards(msg);
				RefreshLists();
				break;
			case NetworkManager.RequestMethod.LevelEnd:
				if (!msg.HasError())
				{
					// These server ranks take precedence over the local computation in
					// GetLeaderboardProgress until the next LevelEnd overwrites them.
					m_LeaderboardFriendsProgress.m_nOldLeaderboardPosition = msg.GetParamUInt32("nFriendRankOld");
					m_LeaderboardFriendsProgress.m_nNewLeaderboardPosition = msg.GetParamUInt32("nFriendRankNew");
					m_LeaderboardWorldProgress.m_nOldLeaderboardPosition = msg.GetParamUInt32("nWorldRankOld");
					m_LeaderboardWorldProgress.m_nNewLeaderboardPosition = msg.GetParamUInt32("nWorldRankNew");
				}
				break;
			case NetworkManager.RequestMethod.LeaderboardAskRewards:
			case NetworkManager.RequestMethod.TreasureHuntLeaderboardAskRewards:
			case NetworkManager.RequestMethod.UserLogin:
				OnGetRewards(msg);
				break;
			case NetworkManager.RequestMethod.LeaderboardClaimRewards:
			case NetworkManager.RequestMethod.TreasureHuntLeaderboardClaimRewards:
				OnClaimRewards(msg);
				break;
			case NetworkManager.RequestMethod.UserSetName:
				if (!msg.HasError())
					RefreshSelfName();
				break;
			case NetworkManager.RequestMethod.UserGetDetails:
				OnUserGetDetails(msg);
				break;
			case NetworkManager.RequestMethod.LevelGetRanking:
				OnGetRanking(msg);
				break;
			case NetworkManager.RequestMethod.TreasureHuntGetRanking:
				OnGetTreasureHuntRanking(msg);
				break;

			// Only the pool id changes here; the other world fields keep their values until the
			// next ranking reply.
			case NetworkManager.RequestMethod.CheatLeaderboardChangePool:
				if ( !msg.HasError() )
				{
					m_nWorldLeaderboardPoolId = msg.GetParamInt32("nPoolId");
				}
				break;
		}
	}

	/// <summary>
	/// Merges a reply's entries into the eType table, then removes players missing from the reply,
	/// so the table matches it. A null list clears only the world table. bHighscore is fixed from
	/// the incoming card id, but each entry may override nCardId, and the override carries over.
	/// Example: called with uint.MaxValue, entry one has card 5 and entry two has none, so entry
	/// two also gets 5 and is still a high score.
	/// </summary>
	void ReadRanking(List<object> itemsList, PlayerRankModel.Type eType, uint nCardId = uint.MaxValue)
	{
		if(itemsList != null)
		{
			bool bHighscore = nCardId == uint.MaxValue;
			List<int> aUserIds = new List<int>();

			for(int i = 0; i < itemsList.Count; i++)
			{
				var o = itemsList[i] as Dictionary<string, object>;
				int  nUserId = lwDicTools.GetValueInt32(o, "nUserId");
				string sFacebookId = lwDicTools.GetValueString(o, "sFacebookId");
				string sName = lwDicTools.GetValueString(o, "sName");
				int nLevel = lwDicTools.GetValueInt32(o, "nLevel", 1);
				int nScore = lwDicTools.GetValueInt32(o, "nScore");

				nCardId = lwDicTools.GetValueUInt32(o, "nCardId", nCardId);
				aUserIds.Add(nUserId);
				UpdateItem(nUserId, sFacebookId, sName, nLevel, nCardId, nScore, eType, bHighscore);
			}

			Dictionary<int, PlayerRankModel> hsItems = null;

			switch(eType)
			{
				case PlayerRankModel.Type.World: hsItems = m_worldLeaderboard.m_Items; break;
				case PlayerRankModel.Type.Friend: hsItems = m_friendsLeaderboard.m_Items; break;
				case PlayerRankModel.Type.TreasureHuntScore: hsItems = m_treasureHuntScoresLeaderboard.m_Items; break;
			}

			// Keys are collected first because a Dictionary cannot be modified while enumerated.
			// This also drops the self entry added by AddSelf when the reply omits it.
			List<int> aRemove = new List<int>();
			foreach(var kp in hsItems)
			{
				if(!aUserIds.Contains(kp.Value.nUserId))
					aRemove.Add(kp.Key);
			}

			for(int i = 0; i < aRemove.Count; i++)
				hsItems.Remove(aRemove[i]);
		}
		else if(eType == PlayerRankModel.Type.World)
		{
			m_worldLeaderboard.m_Items.Clear();
		}
	}

	/// <summary>
	/// On error nothing happens, including the follow-up request. Otherwise new unclaimed rewards
	/// are appended. The end popup is queued only while no LeaderboardEndMenu is open, which keeps
	/// repeated replies from stacking it. Then LeaderboardAskRewards leads to UserGetEvents, and
	/// UserLogin to a ranking refresh.
	/// </summary>
	void OnGetRewards(NetworkManager.NetMessage msg)
	{
		if( msg.HasError() )
			return;

		var aRewards = msg.GetParamList("aLeaderboardUnclaimedRewards");
		if(aRewards != null)
		{
			for(int i = 0; i < aRewards.Count; i++)
			{
				var rewards = new LeaderboardUnclaimedRewards(aRewards[i] as Dictionary<string, object>);
				bool found = false;

				for (int j = 0; j < m_unclaimedRewards.Count; j++)
				{
					// Matches on leaderboard id and pool id only; m_nTreasureHuntId is not
					// compared.
					if (m_unclaimedRewards[j].m_nLeaderboardId == rewards.m_nLeaderboardId && m_unclaimedRewards[j].m_nPoolId == rewards.m_nPoolId)
					{
						found = true;
						break;
					}
				}

				if (!found)
					m_unclaimedRewards.Add(rewards);
			}
		}

		GameSingleton game = GameSingleton.instance;

		if(m_unclaimedRewards.Count > 0)
		{
			if (game.context.currentMenu == null || game.context.currentMenu.GetPopup<LeaderboardEndMenu>() == null)
				AddEndPopupToQueue();
		}

		switch(msg.eMethod)
		{
			case NetworkManager.RequestMethod.LeaderboardAskRewards:
				game.network.UserGetEvents();
				break;
			case NetworkManager.RequestMethod.UserLogin:
				RefreshLists();
				break;
		}
	}

	/// <summary>
	/// game.context.currentMenu must be non-null. The end popup is looked up there first, and
	/// through a scene search if that fails, then closed. A warning is shown on error.
	/// </summary>
	void OnClaimRewards(NetworkManager.NetMessage msg)
	{
		GameSingleton game = GameSingleton.instance;
		LeaderboardEndMenu endPopup = game.context.currentMenu.GetPopup<LeaderboardEndMenu>();
		if(endPopup == null)
		{
			Debug.Log("endPopup not found!");
			endPopup = GameObject.FindObjectOfType<LeaderboardEndMenu>();
		}
		if(endPopup != null)
		{
			endPopup.ClosePopup(true);
			if(msg.HasError() )
			{
				game.ShowWarningPopup(GameParams.localizationKeys.onlineErrorMessage);
			}
		}
		// Outside LAUNCH and TREASUREHUNT the curtain returns to the home menu.
		// CheckRewardsToClaim then returns false at once and keeps the flag, so the handout
		// happens on a later call in one of those states.
		if( !msg.HasError() && game.state.currentState != GameState.StateType.LAUNCH && game.state.currentState != GameState.StateType.TREASUREHUNT)
		{
			game.context.currentMenu.canvasGroup.interactable = false;
			game.curtains.Close( CurtainsTransition.TargetScene.Menu, ()=>
			                    	{ // close menu and open home menu.
				                    	game.footMenu.togHome.isOn = true;
			                    	}, false );
		}
		if(!msg.HasError())
		{
			m_bClaimNextReward = true;
			CheckRewardsToClaim();
		}
	}

	/// <summary>
	/// The server's card level is shifted up by one, so 0 becomes 1. The same values go to both
	/// tables when the player is present.
	/// </summary>
	void OnUserGetDetails(NetworkManager.NetMessage msg)
	{
		int nPlayerId = msg.GetParamInt32("nInfoUserId");
		int nLevel = msg.GetParamInt32("nLevel");
		int nCardLevel = msg.GetParamInt32("nCardLevel") + 1;
		PlayerRankModel friendModel = null, worldModel = null;

		m_friendsLeaderboard.TryGetValue(nPlayerId, out friendModel);
		if(friendModel != null)
		{
			friendModel.m_nCardLevel = nCardLevel;
			friendModel.nRank = nLevel;
		}
		m_worldLeaderboard.TryGetValue(nPlayerId, out worldModel);
		if(worldModel != null)
		{
			worldModel.nRank = nLevel;
			worldModel.m_nCardLevel = nCardLevel;
		}	
		if ( m_cbkOnUserRetrieved != null)
		{
			PlayerRankModel foundModel = (null != worldModel) ? worldModel : friendModel;
			m_cbkOnUserRetrieved(foundModel);
			m_cbkOnUserRetrieved = null;
		}
	}

	/// <summary>
	/// Reads aRanking.aScores into the treasure-hunt table. Listeners get GetRanking even on error,
	/// with bError set.
	/// </summary>
	void OnGetTreasureHuntRanking(NetworkManager.NetMessage msg)
	{
		if(!msg.HasError())
		{
			var dicRankings = msg.GetParamDictionary("aRanking");

			if(dicRankings != null)
			{
				var aScores = lwDicTools.GetValueList(dicRankings, "aScores");

				ReadRanking(aScores, PlayerRankModel.Type.TreasureHuntScore);
			}
		}

		if ( m_cbkEvent != null )
			m_cbkEvent(Event.GetRanking, msg.HasError(), null);
	}

	/// <summary>
	/// On success it clears the change flag, reads the friends list with the reply's card id, then
	/// reads the world block if present. Listeners get GetRanking in every case.
	/// </summary>
	void OnGetRanking(NetworkManager.NetMessage msg)
	{
		if(!msg.HasError())
		{
			m_bUpdatedLeaderboard = false;
			var itemsList = msg.GetParamList("aRanking");
			uint nCardId = msg.GetParamUInt32("nCardId", uint.MaxValue);
			ReadRanking(itemsList, PlayerRankModel.Type.Friend, nCardId);
			Dictionary<string, object> worldRanking = msg.GetParamDictionary("aWorldRanking");
			if(worldRanking != null)
			{
				ReadRanking(lwDicTools.GetValueList(worldRanking, "aScores"), PlayerRankModel.Type.World);
				m_nWorldLeaderboardPoolId = lwDicTools.GetValueInt32(worldRanking, "nPoolId", -1);
				m_nWorldLeaderboardId = lwDicTools.GetValueInt32(worldRanking, "nLeaderboardId", -1);
				// nRemainingTime and nNextLeaderboardTime are relative seconds turned into
				// absolute ones. Example: now 1,000,000 and 3600 remaining gives an end time of
				// 1,003,600.
				uint nCurrentServerTimeStamp = (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();
				int nLeaderboardEndTime = lwDicTools.GetValueInt32(worldRanking, "nRemainingTime", 0);
				if (nLeaderboardEndTime > 0)
				{
					m_nWorldLeaderboardEndTime = nCurrentServerTimeStamp + (uint)nLeaderboardEndTime;
				}
				int nNextLeaderboardTime = lwDicTools.GetValueInt32(worldRanking, "nNextLeaderboardTime", 0);
				if (nNextLeaderboardTime > 0)
				{
					m_nNextWorldLeaderboardStartTime = nCurrentServerTimeStamp + (uint)nNextLeaderboardTime;
				}
				// The server sends this flag as an integer, and only 1 counts as true.
				m_bCanPlayWorldLeaderboard = (lwDicTools.GetValueInt32(worldRanking, "bCanPlayLeaderboard", 0) == 1) ? true : false;
				m_nPlayerProficiencyLevel = lwDicTools.GetValueInt32(worldRanking, "nPlayerProficiencyLevel", 0);
				m_nWorldLeaderboardMinProficiencyLevel = lwDicTools.GetValueInt32(worldRanking, "nMinPoolProficiencyLevel", 0);
				m_nWorldLeaderboardMaxProficiencyLevel = lwDicTools.GetValueInt32(worldRanking, "nMaxPoolProficiencyLevel", 0);
			}
		}
		if(m_cbkEvent != null)
			m_cbkEvent(Event.GetRanking, msg.HasError());
	}

	void OnSocialEvent(SocialManager.SocialEvent eEvent, object oParams)
	{
		switch(eEvent)
		{
			case SocialManager.SocialEvent.GetInfos:
				AddSelf();
				OpenWorldStartPopup();
				break;
			case SocialManager.SocialEvent.GetFriendsPlaying:
				RefreshLists();
				break;
		}
	}

	/// <summary>
	/// Reward tiers are refreshed from each leaderboard event before its status is handled. Stopped
	/// closes any info popup, removes a queued start popup and asks for rewards; the reply goes
	/// through OnGetRewards.
	/// </summary>
	void OnOnlineEvent(OnlineEventManager.EventData data)
	{
		if (data.eType == OnlineEventManager.EventType.LeaderBoard)
		{
			SetWorldRewards(lwDicTools.GetValueList(data.sParamsDic, "aRewards"));
			switch (data.eStatus)
			{
				case OnlineEventManager.EventStatus.Started:
					OpenWorldStartPopup();
					break;
				case OnlineEventManager.EventStatus.PreStop:
					OpenWorldInfoPopup();
					break;
				case OnlineEventManager.EventStatus.Stopped:

					GameSingleton game = GameSingleton.instance;
					if(game.context != null && game.context.currentMenu != null)
					{
						LeaderboardInfoMenu endPopup = game.context.currentMenu.GetPopup<LeaderboardInfoMenu>();
						if(endPopup != null)
						{
							endPopup.ClosePopup(true);
						}
					}
						
					object objPopup = null;
					game.popupManager.RemoveSpecificPopup("Leaderboard", (int)GameEnums.Leaderboard.WorldStartPopup, out objPopup);
					game.network.LeaderboardAskRewards();
					break;
			}
		}
	}

	void OnInventoryEvent(GameInventory.ItemType eType, int nIndex, int nValue, int nOldValue, bool bAdd)
	{

	}
	#endregion



	/// <summary>
	/// Friends without Facebook login use no table data. For the overall view the result is a guest
	/// entry plus self. For a card it is self only if self has a score for that card, otherwise
	/// null. With a card filter, players lacking a score for it are skipped, except self, whose
	/// model is built from local card data.
	/// </summary>
	PlayerRankModel[] GetItems(PlayerRankModel.Type eType, uint nCardId)
	{
		PlayerRankModel[] aItems = null;

		if(eType == PlayerRankModel.Type.Friend && !GameSingleton.instance.IsLoggedInWithFacebook())
		{
			PlayerRankModel self = CreateSelf(nCardId);

			if(nCardId == uint.MaxValue)
			{
				aItems = new PlayerRankModel[2];
				// CreateFakeFriend goes through UpdateItem with id -1, which builds a model
				// without storing it but still sets m_bUpdatedLeaderboard.
				aItems[0] = CreateFakeFriend();
				aItems[1] = self;
			}
			else if(self.HasScore(nCardId))
			{
				aItems = new PlayerRankModel[1];
				aItems[0] = self;
			}
			return aItems;
		}

		Dictionary<int, PlayerRankModel> hsItems = null;

		switch(eType)
		{
			case PlayerRankModel.Type.Friend: hsItems = m_friendsLeaderboard.m_Items; break;
			case PlayerRankModel.Type.World: hsItems = m_worldLeaderboard.m_Items; break;
			case PlayerRankModel.Type.TreasureHuntScore: hsItems = m_treasureHuntScoresLeaderboard.m_Items; break;
		}

		if(nCardId == uint.MaxValue)
		{
			aItems = new PlayerRankModel[hsItems.Count];
			hsItems.Values.CopyTo(aItems, 0);
		}
		else
		{
			List<PlayerRankModel> models = new List<PlayerRankModel>();

			foreach(var model in hsItems.Values)
			{
				if(model.HasScore(nCardId))
					models.Add(model);
				else if(model.nUserId == GameSingleton.instance.network.nUserId)
				{
					// Create model for PlayerRankingMenu when you select a card.
					CardModel cardModel = GameSingleton.instance.cardManager.GetCardModel(nCardId);
					models.Add(new PlayerRankModel(model.nUserId, model.sFacebookId, model.sName, cardModel.nLevel, nCardId, (int)cardModel.levelStats.m_nScoreBest, true));
				}
			}

			aItems = models.ToArray();
		}		

		// A friends result from the table with zero entries is replaced by a single self entry.
		// World and treasure-hunt results may be empty.
		if(eType == PlayerRankModel.Type.Friend && aItems.Length == 0)
		{
			aItems = new PlayerRankModel[1];
			aItems[0] = CreateSelf(nCardId);
		}

		return aItems;
	}

	/// <summary>
	/// Queues the start popup at most once per leaderboard id. It returns early when the feature is
	/// locked, when no event is running (id stays -1), or when the id equals the saved one. Saving
	/// the id blocks repeats. The popup shows at once only over a LeaderboardMenu; otherwise it
	/// waits for the Launch state.
	/// </summary>
	void OpenWorldStartPopup()
	{
		GameSingleton game = GameSingleton.instance;

		if(!game.tutoManager.bIsLeaderboardWorldUnlocked || !game.HasLeaderBoardFeatureEnabled())
			return;
			
		int nWorldLeaderboardId = -1;
		OnlineEventManager.EventData leaderboardEvent = game.onlineEvents.SearchFirstRunning(OnlineEventManager.EventType.LeaderBoard);
		if ( leaderboardEvent != null )
		{
			nWorldLeaderboardId = lwParseTools.ParseIntSafe(leaderboardEvent.sId,0);
		}
		if(nWorldLeaderboardId < 0 || nWorldLeaderboardId == GameSingleton.instance.save.m_nLeaderboardId)
			return;
		if(m_nWorldLeaderboardId != nWorldLeaderboardId)
		{
			RefreshLists();
		}

		game.popupManager.AddPopupToQueue(GameEnums.Leaderboard.WorldStartPopup, (object)null, new PopupManager.ShowConditions(GameState.StateMask.Launch));
		
		if((game.context.currentMenu as LeaderboardMenu) != null)
		{
			game.popupManager.DisplayNextPopup();
		}
		
		game.save.m_nLeaderboardId = nWorldLeaderboardId;
		game.Save(GameSave.Context.OpenWorldStartPopup);

	}

	/// <summary>
	/// Queued only when the saved leaderboard id is non-negative, which OpenWorldStartPopup sets.
	/// It shows at once only over a LeaderboardMenu.
	/// </summary>
	void OpenWorldInfoPopup()
	{
		GameSingleton game = GameSingleton.instance;

		if(GameSingleton.instance.save.m_nLeaderboardId >= 0)
		{
			game.popupManager.AddPopupToQueue(GameEnums.Leaderboard.WorldInfoPopup, (object)null, new PopupManager.ShowConditions(GameState.StateMask.Launch));

			if((game.context.currentMenu as LeaderboardMenu) != null)
			{
				game.popupManager.DisplayNextPopup();
			}
		}
	}

	/// <summary>
	/// A missing or empty list keeps the current tiers, creating an empty list if there were none.
	/// Otherwise the tiers are rebuilt, and each entry's aRewards list must be present because its
	/// Count is read.
	/// </summary>
	void SetWorldRewards(List<object> rewardInfos)
	{
		if(rewardInfos == null || rewardInfos.Count == 0)
		{
			if (m_rewardInfos == null)
				m_rewardInfos = new List<LeaderboardRewardModel>();
			return;
		}
		
		m_rewardInfos = new List<LeaderboardRewardModel>();
		for(int i = 0; i < rewardInfos.Count; ++i)
		{
			var rewardInfo = rewardInfos[i] as Dictionary<string, object>;
			
			LeaderboardRewardModel reward = new LeaderboardRewardModel();
			reward.m_nStartRank = lwDicTools.GetValueInt32(rewardInfo, "nStartRank");
			reward.m_nEndRank = lwDicTools.GetValueInt32(rewardInfo, "nEndRank");
			
			var items = lwDicTools.GetValueList(rewardInfo, "aRewards");
			var rewards = new List<GameInventory.GameItem>();
			
			for(int j = 0; j < items.Count; ++j)
			{
				rewards.Add(new GameInventory.GameItem(items[j] as Dictionary<string, object>));
			}
			
			reward.m_itemRewards = rewards;
			m_rewardInfos.Add(reward);
		}
	}

	/// <summary>
	/// Skips when there is neither friends data nor a network login. Connected fires once for the
	/// manager's lifetime, since m_bConnected is never reset. Friend ids are sent only with
	/// Facebook login and are null otherwise.
	/// </summary>
	void RefreshLists(uint nCardId = uint.MaxValue)
	{
		GameSingleton game = GameSingleton.instance;

		if(game.social.friendsPlaying == null && !game.network.bLoggedIn)
			return;

		if(!m_bConnected)
		{
			m_bConnected = true;
			if(m_cbkEvent != null)
				m_cbkEvent(Event.Connected, false);
		}
	
		string[] aUserIds = null;
		if(game.IsLoggedInWithFacebook())
			aUserIds = game.social.friendsPlayingAndMe.GetIds();

		if(m_cbkEvent != null)
			m_cbkEvent(Event.Refreshing, false);

		game.network.LevelGetRanking(nCardId, aUserIds);
	}

	/// <summary>
	/// Finds or creates the model in the eType table. Negative ids are never stored, so they always
	/// yield a free-standing model. The change flag is set on creation, or when Update reports a
	/// change.
	/// </summary>
	PlayerRankModel UpdateItem(int nUserId, string sFacebookId, string sName, int nLevel, uint nCardId, int nScore, PlayerRankModel.Type eType, bool bHighscore = true)
	{
		Dictionary<int, PlayerRankModel> hsItems = null;

		switch(eType)
		{
			case PlayerRankModel.Type.Friend: hsItems = m_friendsLeaderboard.m_Items; break;
			case PlayerRankModel.Type.World: hsItems = m_worldLeaderboard.m_Items; break;
			case PlayerRankModel.Type.TreasureHuntScore: hsItems = m_treasureHuntScoresLeaderboard.m_Items; break;
		}

		PlayerRankModel model = null;
		if(nUserId >= 0)
			hsItems.TryGetValue(nUserId, out model);

		if(model == null)
		{
			m_bUpdatedLeaderboard = true;
			model = CreateItem(nUserId, sFacebookId, sName, nLevel, nCardId, nScore, bHighscore);
			if(nUserId >= 0)
				hsItems.Add(nUserId, model);
		}
		else if(model.Update(nUserId, sFacebookId, sName, nLevel, nCardId, nScore, bHighscore) && !m_bUpdatedLeaderboard)
		{
			m_bUpdatedLeaderboard = true;
		}

		return model;
	}

	PlayerRankModel CreateItem(int nUserId, string sFacebookId, string sName, int nLevel, uint nCardId, int nScore, bool bHighscore)
	{
		return new PlayerRankModel(nUserId, sFacebookId, sName, nLevel, nCardId, nScore, bHighscore);
	}

	/// <summary>
	/// Indexer assignment replaces an existing self entry, where Add would throw.
	/// </summary>
	void AddSelf()
	{
		GameSingleton game = GameSingleton.instance;

		if(game.IsLoggedInWithFacebook() && game.network.bLoggedIn)
			m_friendsLeaderboard.m_Items[game.network.nUserId] = CreateSelf(uint.MaxValue);
	}

	/// <summary>
	/// With the default card id, the best score over all cards is used, and nCardId becomes that
	/// card through the out parameter. Otherwise the score of the given card is used. An empty
	/// saved name falls back to "Me".
	/// </summary>
	PlayerRankModel CreateSelf(uint nCardId = uint.MaxValue)
	{
		GameSingleton game = GameSingleton.instance;

		CardManager cardManager = game.cardManager;
		int nUserId = game.network.nUserId;
		string sFacebookId = game.save.m_sFacebookId;
		string sName = game.save.m_sUserName;
		if(string.IsNullOrEmpty(sName))
			sName = "Me";
		int nLevel = game.xpManager.GetCurrentLevel();
		int nScore;
		bool bHighscore = nCardId == uint.MaxValue;
		if(bHighscore)
			nScore = cardManager.GetHighScore(out nCardId);
		else
			nScore = cardManager.GetScore(nCardId);
		return CreateItem(nUserId, sFacebookId, sName, nLevel, nCardId, nScore, bHighscore);
	}

	PlayerRankModel CreateFakeFriend()
	{
		return UpdateItem(-1, null, GameConstants.GUEST_NAME, 1, uint.MaxValue, -1, PlayerRankModel.Type.Friend);
	}

	/// <summary>
	/// Renames only the friends entry. Listeners get the new name as oData.
	/// </summary>
	void RefreshSelfName()
	{
		GameSingleton game = GameSingleton.instance;
		int nSelfUserId = game.network.nUserId;

		if(nSelfUserId < 0)
			return;
			
		PlayerRankModel selfModel = null;

		if(m_friendsLeaderboard.TryGetValue(nSelfUserId, out selfModel))
		{
			selfModel.sName = game.save.m_sUserName;

			if(m_cbkEvent != null)
				m_cbkEvent(Event.RefreshSelfName, false, selfModel.sName);
		}
	}

	/// <summary>
	/// Queues an end popup that carries the first unclaimed reward, so the queue must not be empty.
	/// Over a LaunchMenu or TreasureHuntMenu that can display popups, any PlayerRankMenu or
	/// LeaderboardMenu is closed and the queue is advanced at once.
	/// </summary>
	void AddEndPopupToQueue()
	{
		GameSingleton game = GameSingleton.instance;

		GameEnums.Leaderboard eType = m_unclaimedRewards[0].m_itemRewards.Count > 0 ? GameEnums.Leaderboard.WorldEndPopup : GameEnums.Leaderboard.WorldEndPopup;
		game.popupManager.AddPopupToQueue(eType, (object)m_unclaimedRewards[0], new PopupManager.ShowConditions(GameState.StateMask.Launch | GameState.StateMask.Multi));

		if((game.context.currentMenu as LaunchMenu) != null || (game.context.currentMenu as TreasureHuntMenu) != null)
		{
			if(game.context.currentMenu.CanDisplayPopup())
			{
				GameMenu playerRankMenu = game.context.currentMenu.GetPopup<PlayerRankMenu>();
				if(playerRankMenu != null)
				{
					playerRankMenu.ClosePopup(true);
				}
				
				GameMenu leaderboardMenu = game.context.currentMenu.GetPopup<LeaderboardMenu>();
				if(leaderboardMenu != null)
				{
					leaderboardMenu.ClosePopup(true);
				}

				game.popupManager.DisplayNextPopup();
			}
		}
	}

	/// <summary>
	/// Each call opens one chest menu, and OnCrateMenuClosed removes that chest and calls back
	/// here. Once no chests remain, standard items are granted in one batch tagged with the rank,
	/// and the shuffle button refreshes for the first Shuffle item. State is then cleared and the
	/// reward dequeued; the next one gets its end popup. Example: two chests and three items give
	/// chest, chest, then one GiveRewards.
	/// </summary>
	void GiveNextReward()
	{
		GameSingleton game = GameSingleton.instance;
		
		if (m_chestRewardsToClaim.Count > 0)
		{
			game.OpenChestMenu(-1, m_chestRewardsToClaim[0],null, OnCrateMenuClosed);
		}
		else
		{
			if (m_standardRewardsToClaim.Count > 0)
			{
				GameInventory.GameItem[] items = m_standardRewardsToClaim.ToArray();
				game.GiveRewards(ref items, "Leaderboard", "Rank" + m_unclaimedRewards[0].m_nPlayerRank, "Leaderboard", false, true);
			}

			for (int i = 0; i < m_standardRewardsToClaim.Count; i++)
			{
				if (m_standardRewardsToClaim[i].eType == GameInventory.ItemType.Shuffle)
				{
					LaunchMenu launchMenu = game.context.currentMenu as LaunchMenu;
					if (launchMenu != null)
						launchMenu.shuffleComponent.RefreshShuffleButton(m_standardRewardsToClaim[i].nValue, true);
					break;
				}
			}

			game.currencyMgr.DequeueOperations(Int32.MaxValue);

			m_bClaimNextReward = false;
			m_standardRewardsToClaim = null;
			m_chestRewardsToClaim = null;

			if (m_unclaimedRewards.Count > 0)
			{
				m_unclaimedRewards.RemoveAt(0);

				if (m_unclaimedRewards.Count > 0)
					AddEndPopupToQueue();
			}
		}
	}

	/// <summary>
	/// Removes the chest just shown before continuing with the next chest or the standard items.
	/// </summary>
	void OnCrateMenuClosed(GameInventory.GameItem[] gameItems)
	{
		m_chestRewardsToClaim.RemoveAt(0);
		GiveNextReward();
	}

	#region generated code
	/// <summary>
	/// Identifies which design document is routed to LoadDefinitions.
	/// </summary>
	public GameEnums.LevelDesignDocument eDesignDocument
	{
		get
		{
			return GameEnums.LevelDesignDocument.Leaderboard;
		}
	}
	
	/// <summary>
	/// Each RANKREWARD starts a tier that collects the GET elements following it. A tier is
	/// committed when the next RANKREWARD starts, and the last one after reading ends. GET elements
	/// before the first RANKREWARD are discarded when rewards is replaced. Missing rank attributes
	/// default to 0. If Init fails, the result is an empty list.
	/// </summary>
	public void LoadDefinitions(string sData)
	{
		m_rewardInfos = new List<LeaderboardRewardModel>();
		
		lwXmlReader reader = new lwXmlReader();
		LeaderboardRewardModel reward = null;
		List<GameInventory.GameItem> rewards = new List<GameInventory.GameItem>();
		
		if(reader.Init(sData))
		{
			
			while(reader.Read())
			{
				if(reader.IsNodeElement() && reader.Name == "RANKREWARD")
				{
					if (reward != null)
					{
						reward.m_itemRewards = rewards;
						m_rewardInfos.Add(reward);
					}
					reward = new LeaderboardRewardModel();
					rewards = new List<GameInventory.GameItem>();
					
					reward.m_nStartRank = reader.GetAttributeInt("nStartRank", 0);
					reward.m_nEndRank = reader.GetAttributeInt("nEndRank", 0);
				}
				
				if(reader.IsNodeElement() && reader.Name == "GET")
				{
					GameInventory.GameItem item = new GameInventory.GameItem(reader);
					item.eSource = GameInventory.ItemSource.Leaderboard;
					rewards.Add(item);
				}
			}
			if (reward != null)
			{
				reward.m_itemRewards = rewards;
				m_rewardInfos.Add(reward);
			}
		}
	}
	#endregion
}

/*
 * Wraps a JSON-RPC client in a Unity component that turns game actions into named server requests
 * and applies the server's answers to the shared game state reached through m_pGame. Public
 * request methods build a parameter dictionary and hand it to AddRequest, which stamps the user id
 * and appends it to a queue in which only the head request is in flight. ProcessCallback runs the
 * request's own callback and the listeners in m_cbkResult, then RemoveRequest pops the head and
 * sends the next one only after a success or one of two business errors. A session error or an
 * earlier transport failure leads to ResendLogin, which drops non-mandatory requests and puts a
 * login at the front. The onX handlers mostly confirm local work: they remove pending offline
 * actions by the counts the server reports, clear sync flags and save.
 */
using UnityEngine;

	public class NetworkManager : MonoBehaviour
	{
		/// <summary>
		/// Set from the login response; stays false until a login has succeeded.
		/// </summary>
		private bool m_bNewUser;
		/// <summary>
		/// Seeded by the server in UpdateUser and raised locally by ShopBuyItem for in-app
		/// purchases, so bPayingUser can turn true before the server confirms.
		/// </summary>
		private int m_nBuyCount;
		private string m_sAssetbundleUrl;
		
		private GameSingleton m_pGame;
		/// <summary>
		/// Multicast listeners invoked with every result, after the request's own callback,
		/// including the synthetic failures AddRequest creates.
		/// </summary>
		private NetworkManager.NetResultCallback m_cbkResult;
		/// <summary>
		/// Multicast listeners told the method of every request that AddRequest accepts, before any
		/// failure check, so they also hear about requests that fail at once.
		/// </summary>
		private NetworkManager.NetRequestCallback m_cbkRequest;
		/// <summary>
		/// Guard that stops ResendLogin from queueing a second login while one is pending; cleared
		/// by onUserLogin and by ProcessCallback when a session request fails.
		/// </summary>
		private bool m_bLoginAlreadySent;
		/// <summary>
		/// Indexed by the integer value of RequestMethod, so entries must stay in the same order as
		/// the enum; index 0 (None) is null. Adding a method means adding a string at the same
		/// position.
		/// </summary>
		private readonly string[] METHOD_NAMES = new string[] { null, "user.login", "user.reset", "user.setFacebook", "user.setName", "user.setEmail", "user.setAppsFlyerData", "user.getTestGroups", "user.setTestGroups", "user.setTutorials", "user.setTutorialData", "user.setSurvey", "user.levelUp", "user.unlockItems", "user.getEvents", "user.getDetails", "user.claimDailyRewards", "shop.getItems", "shop.buyItem", "level.begin", "level.end", "level.halt", "level.getRanking", "equip.getItems", "equip.setSlot", "objective.getNews", "objective.setValues", "objective.getReward", "objective.cancel", "objective.add", "cardinfo.update", "cardinfo.practice", "cardslot.update", "chestslot.update", "chestslot.clear", "shuffle.update", "shuffle.addFree", "leaderboard.askRewards", "leaderboard.claimRewards", "treasurehunt.getCurrent", "treasurehunt.startCell", "treasurehunt.endCell", "treasurehunt.getRanking", "treasurehunt.giveRewards", "treasurehuntleaderboard.askRewards", "treasurehuntleaderboard.claimRewards", "bag.getItems", "bag.setItem", "debug.addLog", "cheat.leaderboardChangePool", "cheat.leaderboardSetScore", "cheat.leaderboardEndCurrent" };
		/// <summary>
		/// -1 means no user yet; AddRequest still copies this value into every non-login request,
		/// so requests made before login carry -1.
		/// </summary>
		private int m_nUserId = -1;
		private string m_sUserIpAddr = string.Empty;
		private string m_sUserCountry = string.Empty;
		private string m_sAppsFlyerData = string.Empty;
		/// <summary>
		/// Maps in-app ids to prices; replaced as a whole by the login response's aInApps
		/// dictionary.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, object> m_sInAppDic = new System.Collections.Generic.Dictionary<string, object>();
		private lwNetJSONRPC m_rpc = new lwNetJSONRPC("https://api.game-server.example/request.php", true);
		/// <summary>
		/// FIFO of pending requests. Index 0 is the one in flight, and the others wait until
		/// RemoveRequest or ResendLogin sends the new head.
		/// </summary>
		private System.Collections.Generic.List<NetworkManager.NetRequest> m_requests = new System.Collections.Generic.List<NetworkManager.NetRequest>();

		public int nUserId { get { return m_nUserId; } }

		public string sUserIpAddr { get { return m_sUserIpAddr; } }

		public string sUserCountry { get { return m_sUserCountry; } }

		/// <summary>
		/// False before the first successful login and again as soon as the client has been flagged
		/// as failed by a GeneralError or InvalidMessage result.
		/// </summary>
		public bool bLoggedIn { get { return m_nUserId != -1 && !m_rpc.bHasFailed; } }

		public bool bNewUser { get { return m_bNewUser; } }

		public bool bPayingUser { get { return m_nBuyCount > 0; } }

		public string sAssetbundleUrl { get { return m_sAssetbundleUrl; } }

		public void AddResultCallback(NetworkManager.NetResultCallback cbk) { m_cbkResult += cbk; }
		
		public void RemoveResultCallback(NetworkManager.NetResultCallback cbk) { m_cbkResult -= cbk; }

		public void AddRequestCallback(NetworkManager.NetRequestCallback cbk) { m_cbkRequest += cbk; }
		
		public void RemoveRequestCallback(NetworkManager.NetRequestCallback cbk) { m_cbkRequest -= cbk; }

		public void SetServerUrl(string sServerUrl) { m_rpc.sServerUrl = sServerUrl; }

		/// <summary>
		/// Routes through ResendLogin, so a call while a login is already pending does nothing.
		/// </summary>
		public void UserLogin()
		{
			ResendLogin();
		}

		/// <summary>
		/// Sent as mandatory, so it survives the queue purge in ResendLogin. Its callback runs even
		/// on error and then asks for test groups again.
		/// </summary>
		public void UserReset()
		{
			if (!bLoggedIn)
				return;
			
			AddRequest(RequestMethod.UserReset, m_pGame.save.ToDictionary(RequestMethod.UserReset), true, new NetworkManager.NetResultCallback(onUserReset));
		}

		/// <summary>
		/// When bSet is true and the social id already equals the saved one, no request is sent: a
		/// logged-in player only has social info refreshed, otherwise a login starts. With bSet
		/// false an empty id is sent, which the server answer treats as unlinking.
		/// </summary>
		public void UserSetFacebook(bool bSet)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			string sFacebookId = string.Empty;

			if (bSet)
			{
				if (m_pGame.social.sFacebookUserId == m_pGame.save.m_sFacebookId)
				{
					if (bLoggedIn)
						m_pGame.social.GetInfos();
					else
						UserLogin();
					return;
				}
				
				sFacebookId = m_pGame.social.sFacebookUserId;
			}
			
			dic.Add("sUniqueDeviceId", m_pGame.save.m_sDeviceId);
			dic.Add("sFacebookId", sFacebookId);
			AddRequest(RequestMethod.UserSetFacebook, dic, true, new NetworkManager.NetResultCallback(onUserSetFacebook));
		}

		public void UserSetName(string sUserName)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("sName", sUserName);
			AddRequest(RequestMethod.UserSetName, dic, false, new NetworkManager.NetResultCallback(onUserSetName));
		}

		/// <summary>
		/// Sends nothing when the email equals the saved one; the saved email only changes once the
		/// server answers.
		/// </summary>
		public void UserSetEmail(string sUserEmail)
		{
			if (m_pGame.save.m_sUserEmail != sUserEmail)
			{
				System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
				
				dic.Add("sEmail", sUserEmail);
				AddRequest(RequestMethod.UserSetEmail, dic, false, new NetworkManager.NetResultCallback(onUserSetEmail));
			}
		}

		/// <summary>
		/// Does not check bLoggedIn itself. The public setter checks it, and onUserLogin calls this
		/// after the user id has been set, which covers data stored before login.
		/// </summary>
		private void SendUserAppsFlyerData()
		{
			if (!string.IsNullOrEmpty(m_sAppsFlyerData))
			{
				System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
				
				dic.Add("sData", m_sAppsFlyerData);
				dic.Add("sId", AppsFlyer.getAppsFlyerId());
				AddRequest(RequestMethod.UserSetAppsFlyerData, dic, false, new NetworkManager.NetResultCallback(onUserSetAppsFlyerData));
			}
		}

		/// <summary>
		/// Stores the data first so that a later login can send it. onUserSetAppsFlyerData calls
		/// this with an empty string after a success, which clears the field so it is not sent
		/// again.
		/// </summary>
		public void UserSetAppsFlyerData(string sData)
		{
			m_sAppsFlyerData = sData;
			if (bLoggedIn)
				SendUserAppsFlyerData();
		}

		public void UserGetTestGroups()
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			AddRequest(RequestMethod.UserGetTestGroups, dic, false, new NetworkManager.NetResultCallback(onUserGetTestGroups));
		}

		/// <summary>
		/// Reports a tracking event for each group name that parses into a feature and index, then
		/// sends the full array, including names that failed to parse.
		/// </summary>
		public void UserSetTestGroups(string[] sGroups)
		{
			for (int i = 0; i < sGroups.Length; ++i)
			{
				string sFeatureName;
				int nIndex;

				if (ABTestGroups.FeatureData.GetNameAndIndex(sGroups[i], out sFeatureName, out nIndex))
					m_pGame.tracking.EventTestGroupJoined(sFeatureName, nIndex);
			}

			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("aTestGroups", sGroups);
			AddRequest(RequestMethod.UserSetTestGroups, dic, false, null);
		}

		/// <summary>
		/// Silently skipped while not logged in.
		/// </summary>
		public void UserSetTutorials()
		{
			if (!bLoggedIn)
				return;
			
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("aTutos", m_pGame.save.m_sTutos);
			AddRequest(RequestMethod.UserSetTutorials, dic, false, null);
		}

		/// <summary>
		/// Silently skipped while not logged in.
		/// </summary>
		public void UserSetTutorialData()
		{
			if (!bLoggedIn)
				return;
			
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("sTutorialData", m_pGame.tutoManager.Serialize());
			AddRequest(RequestMethod.UserSetTutorialData, dic, false, null);
		}

		public void UserSetSurvey(int nGender, int nAge)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("nGender", nGender);
			dic.Add("nAge", nAge);
			AddRequest(RequestMethod.UserSetSurvey, dic, false, null);
		}

		public void UserGetEvents()
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			// The cast to uint drops any fractional or negative part of the time value before it
			// goes on the wire.
			dic.Add("nTime", (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime());
			AddRequest(RequestMethod.UserGetEvents, dic, false, new NetworkManager.NetResultCallback(onUserGetEvents));
		}

		/// <summary>
		/// uint.MaxValue works as "no card": the default leaves nInfoCardId out of the request.
		/// </summary>
		public void UserGetDetails(int nUserId, uint nCardId = uint.MaxValue)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("nInfoUserId", nUserId);
			if (nCardId != uint.MaxValue)
				dic.Add("nInfoCardId", nCardId);
			AddRequest(RequestMethod.UserGetDetails, dic, false, null);
		}

		public void UserClaimDailyRewards()
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			// Mandatory, so a session loss keeps this request queued behind the new login.
			AddRequest(RequestMethod.UserClaimDailyRewards, dic, true, null);
		}

		/// <summary>
		/// Reward items are optional and are sent only when provided; onUserLevelUp's count refers
		/// to them.
		/// </summary>
		public void UserLevelUp(int nLevel, GameInventory.GameItem[] rewardItems = null)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("nLevel", nLevel);
			if (rewardItems != null)
				dic.Add("aItemsGet", GameInventory.GameItem.ToDictionaryArray(rewardItems));
			
			AddRequest(RequestMethod.UserLevelUp, dic, false, new NetworkManager.NetResultCallback(onUserLevelUp));
		}

		public void UserUnlockItems(GameInventory.GameItem[] gameItems = null)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			if (gameItems != null)
				dic.Add("aItemsGet", GameInventory.GameItem.ToDictionaryArray(gameItems));
			
			AddRequest(RequestMethod.UserUnlockItems, dic, false, new NetworkManager.NetResultCallback(onUserUnlockItems));
		}

		/// <summary>
		/// With no arguments the params array is empty, not null, so aContextIds is always present.
		/// </summary>
		public void ShopGetItems(params string[] sContextIds)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("aContextIds", sContextIds);
			AddRequest(RequestMethod.ShopGetItems, dic, false, new NetworkManager.NetResultCallback(onShopGetItems));
		}

		/// <summary>
		/// The purchase is recorded and saved locally before the request, so it survives a crash or
		/// failure. onShopBuyItem or a later login clears it. The buy count is bumped only when
		/// sInAppId is non-empty, and empty optional fields are left out of the request.
		/// </summary>
		public void ShopBuyItem(string sItemId, string sInAppId, string sPaymentData = "", string sAdditionalData = "", int nMissingCoins = 0)
		{
			m_pGame.save.AddPurchase(sItemId, sPaymentData, sAdditionalData, nMissingCoins);
			m_pGame.Save(GameSave.Context.AddPurchase);

			if (!string.IsNullOrEmpty(sInAppId))
				++m_nBuyCount; // Estimation

			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("sItemId", sItemId);
			dic.Add("sPaymentData", sPaymentData);
			if (!string.IsNullOrEmpty(sAdditionalData))
				dic.Add("sAdditionalData", sAdditionalData);
			if (nMissingCoins != 0)
				dic.Add("nMissingCoins", nMissingCoins);
			AddRequest(RequestMethod.ShopBuyItem, dic, false, new NetworkManager.NetResultCallback(onShopBuyItem));
		}

		public void LevelBegin(uint nCardId)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("nCardId", nCardId);
			AddRequest(RequestMethod.LevelBegin, dic, false, null);
		}

		/// <summary>
		/// Like ShopBuyItem, the level end is stored and saved first. onLevelEnd removes the last
		/// stored entry on success, and a successful login clears all of them.
		/// </summary>
		public void LevelEnd(GameContext.LevelEnd levelEnd, string sPlayerStatsData, string[] sFriendIds = null)
		{
			m_pGame.save.AddLevelEnd(levelEnd);
			m_pGame.Save(GameSave.Context.LevelEnd);

			System.Collections.Generic.Dictionary<string, object> dic = levelEnd.ToDictionary();

			dic.Add("sPlayerStatsData", sPlayerStatsData);
			if (sFriendIds != null)
				dic.Add("aFriends", sFriendIds);
			AddRequest(RequestMethod.LevelEnd, dic, false, new NetworkManager.NetResultCallback(onLevelEnd));
		}

		public void LevelHalt(uint nCardId, int nRetries)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("nCardId", nCardId);
			dic.Add("nRetries", nRetries);
			AddRequest(RequestMethod.LevelHalt, dic, false, null);
		}

		/// <summary>
		/// Both filters are optional; uint.MaxValue and null leave the matching key out, so a bare
		/// call sends only nUserId.
		/// </summary>
		public void LevelGetRanking(uint nCardId = uint.MaxValue, string[] sFriendIds = null)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			if (nCardId != uint.MaxValue)
				dic.Add("nCardId", nCardId);
			
			if (sFriendIds != null)
				dic.Add("aFriends", sFriendIds);
			
			AddRequest(RequestMethod.LevelGetRanking, dic, false, null);
		}

		public void EquipGetItems(string sFacebookId = "")
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("sFacebookId", sFacebookId);
			AddRequest(RequestMethod.EquipGetItems, dic, false, new NetworkManager.NetResultCallback(onEquipGetItems));
		}

		/// <summary>
		/// The slot is flagged as syncing before the send. onEquipSetSlot marks it synced using the
		/// type and slot the server echoes, and nothing clears the flag on error.
		/// </summary>
		public void EquipSetSlot(GameEquipment.EquipType eType, int nSlot, GameEquipment.ItemSlot itemSlot)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("eType", (int)eType);
			dic.Add("nSlot", nSlot);
			dic.Add("aItem", itemSlot.gameItem.ToDictionary());
			
			itemSlot.SetSyncInProgress();

			AddRequest(RequestMethod.EquipSetSlot, dic, false, new NetworkManager.NetResultCallback(onEquipSetSlot));
		}

		public void ObjectiveGetNews(System.Collections.Generic.Dictionary<string, object> sUserStatsDic)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("aUserStats", sUserStatsDic);
			AddRequest(RequestMethod.ObjectiveGetNews, dic, false, new NetworkManager.NetResultCallback(onObjectiveGetNews));
		}

		/// <summary>
		/// Each progress entry is serialized and flagged as syncing in the same pass. The server
		/// reply lists the ids to mark as synced, so entries it omits stay flagged.
		/// </summary>
		public void ObjectiveSetValues(System.Collections.Generic.List<ObjectiveManager.Progress> progressValues)
		{
			System.Collections.Generic.Dictionary<string, object>[] objectives = new System.Collections.Generic.Dictionary<string, object>[progressValues.Count];
			for (int i = 0; i < progressValues.Count; ++i)
			{
				ObjectiveManager.Progress p = progressValues[i];
				System.Collections.Generic.Dictionary<string, object> d = new System.Collections.Generic.Dictionary<string, object>();
				
				d.Add("sObjectiveId", p.definition.sId);
				d.Add("nValue", p.nValue);
				d.Add("bCompleted", p.bCompleted);
				d.Add("bGotReward", p.bGotReward);
				
				objectives[i] = d;
				
				p.SetSyncInProgress();
			}
			
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("aObjectives", objectives);
			AddRequest(RequestMethod.ObjectiveSetValues, dic, false, new NetworkManager.NetResultCallback(onObjectiveSetValues));
		}

		public void ObjectiveGetReward(string sObjectiveId)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("sObjectiveId", sObjectiveId);
			AddRequest(RequestMethod.ObjectiveGetReward, dic, false, new NetworkManager.NetResultCallback(onObjectiveGetReward));
		}

		/// <summary>
		/// Mandatory, so it is kept and resent after a session loss.
		/// </summary>
		public void ObjectiveCancel(string sObjectiveId)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("sObjectiveId", sObjectiveId);
			AddRequest(RequestMethod.ObjectiveCancel, dic, true, new NetworkManager.NetResultCallback(onObjectiveCancel));
		}

		/// <summary>
		/// Mandatory; the server decides which objectives are added and which items are spent, both
		/// applied in onObjectiveAdd.
		/// </summary>
		public void ObjectiveAdd(System.Collections.Generic.Dictionary<string, object> sUserStatsDic)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("aUserStats", sUserStatsDic);
			AddRequest(RequestMethod.ObjectiveAdd, dic, true, new NetworkManager.NetResultCallback(onObjectiveAdd));
		}

		/// <summary>
		/// Booleans go over the wire as 1/0 integers. onCardInfoUpdate removes one pending
		/// CardUpdate action plus the spent and gained item counts that the server reports.
		/// </summary>
		public void CardInfoUpdate(CardModel cardModel, GameInventory.GameItem[] itemsSpend = null, GameInventory.GameItem[] itemsGet = null)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("nCardId", cardModel.GetId());
			dic.Add("nLevel", cardModel.nLevel);
			dic.Add("nOccurences", cardModel.nOccurrencesCount);
			dic.Add("bNew", (cardModel.bNew ? 1 : 0));
			dic.Add("nShuffleCounter", cardModel.nShuffleCounter);
			dic.Add("nLastWonGrid", cardModel.nLastWonGridIndex);
			dic.Add("sLevelStats", cardModel.levelStats.Serialize());
			if (itemsSpend != null)
				dic.Add("aItemsSpend", GameInventory.GameItem.ToDictionaryArray(itemsSpend));
			if (itemsGet != null)
				dic.Add("aItemsGet", GameInventory.GameItem.ToDictionaryArray(itemsGet));
			
			AddRequest(RequestMethod.CardInfoUpdate, dic, false, new NetworkManager.NetResultCallback(onCardInfoUpdate));
		}
	
		public void CardInfoPractice(uint nCardId)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("nCardId", nCardId);
			AddRequest(RequestMethod.CardInfoPractice, dic, false, new NetworkManager.NetResultCallback(onCardInfoPractice));
		}

		/// <summary>
		/// bLocked is sent as 1 or 0.
		/// </summary>
		public void CardSlotUpdate(int nSlot, bool bLocked, uint xCardId)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("nSlot", nSlot);
			dic.Add("bLocked", (bLocked ? 1 : 0));
			dic.Add("xCardId", xCardId);
			AddRequest(RequestMethod.CardSlotUpdate, dic, false, null);
		}

		/// <summary>
		/// A null slot sends nothing at all, unlike ChestSlotClear, which still sends when the slot
		/// is null.
		/// </summary>
		public void ChestSlotUpdate(int nSlot, ChestSlotManager.ChestSlot chestSlot, uint nDuration)
		{
			if (chestSlot == null)
				return;

			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("nSlot", nSlot);
			dic.Add("eChest", (int)chestSlot.eChest);
			dic.Add("nTimer", chestSlot.nTimer);
			dic.Add("nDuration", nDuration);
			
			// Cleared by onChestSlotUpdate through a lookup by the echoed slot number; it stays
			// set if the request fails.
			chestSlot.SetSyncInProgress();
			
			AddRequest(RequestMethod.ChestSlotUpdate, dic, false, new NetworkManager.NetResultCallback(onChestSlotUpdate));
		}

		/// <summary>
		/// Rewards are optional. The sync flag is set only when a slot object is given, but the
		/// clear request is sent either way.
		/// </summary>
		public void ChestSlotClear(int nSlot, ChestSlotManager.ChestSlot chestSlot, GameInventory.GameItem[] itemRewards = null)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("nSlot", nSlot);
			if (itemRewards != null)
				dic.Add("aItemsReward", GameInventory.GameItem.ToDictionaryArray(itemRewards));
			
			if (chestSlot != null)
				chestSlot.SetSyncInProgress();
			
			AddRequest(RequestMethod.ChestSlotClear, dic, false, new NetworkManager.NetResultCallback(onChestSlotClear));
		}

		/// <summary>
		/// bUse is sent as 1 or 0; onShuffleUpdate derives its removal count from the echoed bUse
		/// and nSkillPoints.
		/// </summary>
		public void ShuffleUpdate(string sData, bool bUse, int nSkillPoints)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("sData", sData);
			dic.Add("bUse", (bUse ? 1 : 0));
			dic.Add("nSkillPoints", nSkillPoints);
			AddRequest(RequestMethod.ShuffleUpdate, dic, false, new NetworkManager.NetResultCallback(onShuffleUpdate));
		}
		
		public void ShuffleAddFree(int nAmount, GameInventory.ItemSource eItemSource)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("nAmount", nAmount);
			dic.Add("eSource", (int)eItemSource);
			AddRequest(RequestMethod.ShuffleAddFree, dic, false, new NetworkManager.NetResultCallback(onShuffleAddFree));
		}

		/// <summary>
		/// When the reply reports time left in the current leaderboard, this method is scheduled
		/// again by name through Invoke.
		/// </summary>
		public void LeaderboardAskRewards()
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			AddRequest(RequestMethod.LeaderboardAskRewards, dic, false, new NetworkManager.NetResultCallback(onLeaderboardAskRewards));
		}

		/// <summary>
		/// The claim is stored and saved before the request; onLeaderboardClaimRewards removes the
		/// last stored claim on success, and a successful login clears all claims.
		/// </summary>
		public void LeaderboardClaimRewards(int nLeaderboardId, int nPoolId)
		{
			m_pGame.save.AddLeaderboardClaimed(nLeaderboardId, nPoolId);
			m_pGame.Save(GameSave.Context.LeaderboardClaimRewards);

			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("nLeaderboardId", nLeaderboardId);
			dic.Add("nPoolId", nPoolId);
			AddRequest(RequestMethod.LeaderboardClaimRewards, dic, false, new NetworkManager.NetResultCallback(onLeaderboardClaimRewards));
		}

		/// <summary>
		/// Sent as mandatory, with the flag as 1 or 0. onUserLogin calls this with the default true
		/// after each successful login.
		/// </summary>
		public void TreasureHuntGetCurrent(bool bGetJackpotRules = true)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("bGetJackpotRules", (bGetJackpotRules ? 1 : 0));
			AddRequest(RequestMethod.TreasureHuntGetCurrent, dic, true, null);
		}

		/// <summary>
		/// Mandatory; the list of cell indexes is passed to the serializer as a List&lt;int&gt;,
		/// not converted to an array.
		/// </summary>
		public void TreasureHuntStartCell(int nTreasureHuntId, System.Collections.Generic.List<int> nCellIndexList)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("nTreasureHuntId", nTreasureHuntId);
			dic.Add("nCellIndexList", nCellIndexList);
			AddRequest(RequestMethod.TreasureHuntStartCell, dic, true, null);
		}
		
		/// <summary>
		/// The bRevealed argument is sent under the key bWon, and the rarity enum is sent as its
		/// integer value.
		/// </summary>
		public void TreasureHuntEndCell(int nTreasureHuntId, bool bRevealed, int nCardId, int nCardTier, CardAsset.Quality eCardRarity, int nScore, int nScoreGoal)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();

			dic.Add("nTreasureHuntId", nTreasureHuntId);
			dic.Add("nCardId", nCardId);
			dic.Add("nCardTier", nCardTier);
			dic.Add("eCardRarity", (int)eCardRarity);
			dic.Add("nScore", nScore);
			dic.Add("nScoreGoal", nScoreGoal);
			dic.Add("bWon", bRevealed);
			AddRequest(RequestMethod.TreasureHuntEndCell, dic, true, null);
		}

		/// <summary>
		/// gameItems is converted without a null check. Items the server reports as granted are
		/// cleared from pending offline actions in onTreasureHuntRewardsClaimed.
		/// </summary>
		public void TreasureHuntClaimRewards(int nTreasureId, GameInventory.GameItem[] gameItems)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("nTreasureHuntId", nTreasureId);
			dic.Add("aItemsReward", GameInventory.GameItem.ToDictionaryArray(gameItems));
			AddRequest(RequestMethod.TreasureHuntClaimRewards, dic, true, new NetworkManager.NetResultCallback(onTreasureHuntRewardsClaimed));
		}

		public void TreasureHuntGetRanking()
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			AddRequest(RequestMethod.TreasureHuntGetRanking, dic, false, null);
		}

		/// <summary>
		/// Rescheduled by name from onTreasureHuntLeaderboardAskRewards while the reply reports a
		/// positive end delay.
		/// </summary>
		public void TreasureHuntLeaderboardAskRewards()
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			AddRequest(RequestMethod.TreasureHuntLeaderboardAskRewards, dic, false, new NetworkManager.NetResultCallback(onTreasureHuntLeaderboardAskRewards));
		}
		
		/// <summary>
		/// The claim is recorded and saved before sending; onTreasureHuntLeaderboardClaimRewards
		/// removes the last recorded claim on success.
		/// </summary>
		public void TreasureHuntLeaderboardClaimRewards(int nTreasureHuntId)
		{
			m_pGame.save.AddTreasureHuntLeaderboardClaimed(nTreasureHuntId);
			m_pGame.Save(GameSave.Context.TreasureHuntLeaderboardClaimRewards);
			
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("nTreasureHuntId", nTreasureHuntId);
			AddRequest(RequestMethod.TreasureHuntLeaderboardClaimRewards, dic, false, new NetworkManager.NetResultCallback(onTreasureHuntLeaderboardClaimRewards));
		}

		public void BagGetItems()
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			AddRequest(RequestMethod.BagGetItems, dic, false, new NetworkManager.NetResultCallback(onBagGetItems));
		}

		/// <summary>
		/// Enum sent as its integer value; the per-source values go out as an int array.
		/// </summary>
		public void BagSetItem(GameInventory.ItemType eType, int nIndex, int[] valuesPerSource)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("eType", (int)eType);
			dic.Add("nIndex", nIndex);
			dic.Add("valuesPerSource", valuesPerSource);
			AddRequest(RequestMethod.BagSetItem, dic, false, null);
		}

		/// <summary>
		/// The log type is sent as its integer value.
		/// </summary>
		public void DebugAddLog(string sMessage, string sStackTrace, LogType eLogType)
		{
			System.Collections.Generic.Dictionary<string, object> dic = new System.Collections.Generic.Dictionary<string, object>();
			
			dic.Add("sMessage", sMessage);
			dic.Add("sStackTrace", sStackTrace);
			dic.Add("eLogType", (int)eLogType);
			AddRequest(RequestMethod.DebugAddLog, dic, false, null);
		}

		public void CheatLeaderboardChangePool(int nLeaderboardId, int nCurrentPoolId, int nNewPoolId)
		{
		}
		
		public void CheatLeaderboardSetScore(int nLeaderboardId, int nPoolId, int nScore)
		{
		}
		
		public void CheatLeaderboardEndCurrent(int nLeaderboardId)
		{
		}
		
		/// <summary>
		/// Returns -1 when the id is absent, so callers can tell an unknown product from a real
		/// price.
		/// </summary>
		public float GetInAppPrice(string sInAppId)
		{
			return lwDicTools.GetValueFloat(m_sInAppDic, sInAppId, -1.0f);
		}
		
		/// <summary>
		/// Returns an empty array when the dictionary is null. Otherwise it copies the keys in the
		/// dictionary's enumeration order.
		/// </summary>
		public string[] GetInAppIds()
		{
			if (m_sInAppDic == null)
				return new string[0];
			string[] sInAppIds = new string[m_sInAppDic.Count];
			m_sInAppDic.Keys.CopyTo(sInAppIds, 0);
			return sInAppIds;
		}

		/// <summary>
		/// Runs while the login is still at the head of the queue, so every request added here is
		/// appended and waits until RemoveRequest sends it after a successful login. The guard is
		/// cleared first, so a failed login can be retried. On success, locally pending purchases,
		/// claims and level ends are dropped and offline actions are trimmed by the server's counts
		/// before UpdateUser loads the server state.
		/// </summary>
		private void onUserLogin(NetworkManager.NetMessage msg)
		{
			m_bLoginAlreadySent = false;
			
			if (!msg.HasError())
			{
				m_pGame.save.ClearPurchases();
				m_pGame.save.ClearLeaderboardsClaimed();
				m_pGame.save.RemoveAllLevelEnds();
				m_pGame.offlineActions.RemoveTop(msg.GetParamDictionary("aOfflineCount"));

				UpdateUser(msg, false);
				
				m_sUserIpAddr = msg.GetParamString("sIP");
				m_sUserCountry = msg.GetParamString("sCountry");
				// Stored before UpdateAssetBundles runs so that call can read it.
				m_sAssetbundleUrl = msg.GetParamString("sAssetbundleUrl");
				m_pGame.UpdateAssetBundles();

				m_bNewUser = msg.GetParamBool("bNewUser");
				// For a new user, the starting currency at index 0 is reported as a tracking event
				// when it is above zero, and test groups are requested from the server. Existing
				// users take the groups included in the login response.
				if (m_bNewUser)
				{
					int nRewardCoins = m_pGame.inventory.GetItemValue(GameInventory.ItemType.Currency, 0);
					if (nRewardCoins > 0)
						m_pGame.tracking.EventItemIn(ShopManager.ContextType.Register.ToString(), "RegisterRC", new GameInventory.GameItem(GameInventory.ItemType.Currency, 0, nRewardCoins, GameInventory.ItemSource.GivenAtStart), "RegisterRC", null);
					UserGetTestGroups();
				}
				else
					ApplyUserTestGroups(msg, false);

				// The payment module is initialised from the fresh id list, so it must come after
				// this assignment.
				m_sInAppDic = msg.GetParamDictionary("aInApps");
				m_pGame.payment.Init(GetInAppIds());
				
				m_pGame.tracking.EventItemStock(msg.GetParamInt32("nLoginCount"), m_pGame.save.m_bNotifications);
				
				// These follow-up requests now carry the real user id that UpdateUser set above.
				UserGetEvents();
				SendUserAppsFlyerData();
				
				TreasureHuntGetCurrent();
			}
			else if (msg.eError == NetworkManager.RequestError.ObsoleteVersion)
				m_pGame.context.mustShowNewVersion = true;
		}
		
		private void onUserReset(NetworkManager.NetMessage msg)
		{
			UserGetTestGroups();
		}

		/// <summary>
		/// A non-empty returned id means the link succeeded. If the server merged into a different
		/// user id, the account is overwritten with the server state and the game returns to the
		/// main menu. An empty id clears the saved social id and name.
		/// </summary>
		private void onUserSetFacebook(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				if (!string.IsNullOrEmpty(msg.GetParamString("sFacebookId")))
				{
					int nMergeUserId = msg.GetParamInt32("nMergeUserId");
					bool bOverwrite = (nMergeUserId != m_nUserId);
					if (bOverwrite)
						m_pGame.tracking.EventAccountMerged(0, nMergeUserId);
					UpdateUser(msg, bOverwrite);
					m_pGame.social.GetInfos();
				}
				else
				{
					m_pGame.save.m_sFacebookId = string.Empty;
					m_pGame.save.m_sUserName = string.Empty;
					m_pGame.Save(GameSave.Context.UserSetFacebook);
				}
			}
		}

		private void onUserSetName(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				m_pGame.save.m_sUserName = msg.GetParamString("sName");
				m_pGame.Save(GameSave.Context.UserSetName);
			}
		}

		private void onUserSetEmail(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				m_pGame.save.m_sUserEmail = msg.GetParamString("sEmail");
				m_pGame.Save(GameSave.Context.UserSetEmail);
			}
		}

		private void onUserSetAppsFlyerData(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				// Clears the stored data so that later logins do not send it again.
				UserSetAppsFlyerData(string.Empty);
			}
		}

		private void onUserGetTestGroups(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
				ApplyUserTestGroups(msg, true);
		}
		
		/// <summary>
		/// Returns false and changes nothing when the response has no group list. An empty list
		/// still refreshes the game's groups without resetting them. Otherwise groups are reset and
		/// each parsable name is applied, except the ABTestTuto feature once the meta tutorial has
		/// started. When bSetup is true, the filtered list is sent back to the server.
		/// </summary>
		private bool ApplyUserTestGroups(NetworkManager.NetMessage msg, bool bSetup)
		{
			string[] sGroups = msg.GetParamListAsStringArray("aTestGroups");
			if (sGroups != null)
			{
				if (sGroups.Length > 0)
				{
					System.Collections.Generic.List<string> groups = new System.Collections.Generic.List<string>();
					
					m_pGame.abTestGroups.ResetPlayerGroups();
					for (int i = 0; i < sGroups.Length; ++i)
					{
						string sTestGroup = sGroups[i];
						string sFeatureName;
						int nIndex;

						if (ABTestGroups.FeatureData.GetNameAndIndex(sTestGroup, out sFeatureName, out nIndex))
						{
							if (sFeatureName != "ABTestTuto" || !m_pGame.tutoManager.HasStartedMetaTuto())
							{
								m_pGame.abTestGroups.SetPlayerInGroup(sTestGroup, true);
								groups.Add(sTestGroup);
							}
						}
					}
					
					if (bSetup)
						UserSetTestGroups(groups.ToArray());
				}
				
				m_pGame.UpdateABTestGroups();
				
				return true;
			}
			
			return false;
		}

		private void onUserGetEvents(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				// Saves only when the event loader reports a change.
				if (m_pGame.onlineEvents.Load(msg.GetParamList("aEvents")))
					m_pGame.Save(GameSave.Context.UserGetEvents);
			}
		}

		private void onUserLevelUp(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				int nItemsGet = msg.GetParamInt32("nItemsGet");
				// Removes one more ItemAdd than the server's count; for example, nItemsGet = 2
				// removes 3 pending actions.
				m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.ItemAdd, nItemsGet + 1);
				m_pGame.Save(GameSave.Context.UserLevelUp);
			}
		}
		
		private void onUserUnlockItems(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				int nItemsGet = msg.GetParamInt32("nItemsGet");
				m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.ItemAdd, nItemsGet);
				m_pGame.Save(GameSave.Context.UserUnlockItems);
			}
		}

		private void onShopGetItems(NetworkManager.NetMessage msg)
		{
		}

		/// <summary>
		/// Success drops every recorded purchase. LackCurrency drops only the last one and replaces
		/// the inventory with the server's list of owned items. Any other error keeps the record,
		/// and the state is saved in every case.
		/// </summary>
		private void onShopBuyItem(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
				m_pGame.save.ClearPurchases();
			else if (msg.eError == NetworkManager.RequestError.LackCurrency)
			{
				m_pGame.save.RemoveLastPurchase();
				
				m_pGame.inventory.SetItems(msg.GetParamList("aItemsOwned"), true);
			}
			
			m_pGame.Save(GameSave.Context.ShopBuyItem);
		}

		private void onLevelEnd(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				int nItemsGet = msg.GetParamInt32("nItemsGet");
				int nItemsDel = msg.GetParamInt32("nItemsDel");
				m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.ItemAdd, nItemsGet);
				m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.ItemRemove, nItemsDel);
				// Pairs with AddLevelEnd in LevelEnd; after a success the newest stored level end
				// is removed.
				m_pGame.save.RemoveLastLevelEnd();
				m_pGame.Save(GameSave.Context.OnLevelEnd);
			}
		}

		private void onEquipGetItems(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
			}
		}

		private void onEquipSetSlot(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				GameEquipment.EquipType eType = (GameEquipment.EquipType)msg.GetParamInt32("eType");
				int nSlot = msg.GetParamInt32("nSlot");
				
				m_pGame.equipment.SetSlotSynced(eType, nSlot);
			}
		}

		private void onObjectiveGetNews(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				// A missing value becomes 0. Expired progress is removed before the new list is
				// added, so new objectives are not caught by the expiry pass.
				m_pGame.save.m_nNextObjectiveTime = msg.GetParamUInt32("nNextObjectiveTime", 0);
				m_pGame.objectives.RemoveProgressExpired();
				m_pGame.objectives.AddProgressList(msg.GetParamList("aObjectives"));
				m_pGame.Save(GameSave.Context.ObjectiveGetNews);
			}
		}

		private void onObjectiveSetValues(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				m_pGame.objectives.SetProgressArraySynced(msg.GetParamListAsStringArray("aObjectiveIds"));
			}
		}

		private void onObjectiveGetReward(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				string sObjectiveId = msg.GetParamString("sObjectiveId");
				int nItemsGet = msg.GetParamInt32("nItemsGet");
				m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.ItemAdd, nItemsGet);
				m_pGame.objectives.RemoveProgress(sObjectiveId);
				m_pGame.Save(GameSave.Context.ObjectiveGetReward);
			}
		}
		
		private void onObjectiveCancel(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				string sObjectiveId = msg.GetParamString("sObjectiveId");
				m_pGame.objectives.RemoveProgress(sObjectiveId);
				m_pGame.Save(GameSave.Context.ObjectiveCancel);
			}
		}
		
		private void onObjectiveAdd(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				// The server's list of spent items is applied to the local inventory before the
				// new objectives are added.
				m_pGame.inventory.RemoveItems(msg.GetParamList("aItemsSpend"), true);
				m_pGame.objectives.AddProgressList(msg.GetParamList("aObjectives"));
				m_pGame.Save(GameSave.Context.ObjectiveAdd);
			}
		}

		private void onCardInfoUpdate(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				int nItemsSpend = msg.GetParamInt32("nItemsSpend");
				int nItemsGet = msg.GetParamInt32("nItemsGet");
				m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.CardUpdate, 1);
				m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.ItemRemove, nItemsSpend);
				m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.ItemAdd, nItemsGet);
				m_pGame.Save(GameSave.Context.CardInfoUpdate);
			}
		}
	
		private void onCardInfoPractice(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.ItemRemove, 1);
				m_pGame.Save(GameSave.Context.CardInfoPractice);
			}
		}

		private void onChestSlotUpdate(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				int nSlot = msg.GetParamInt32("nSlot");
				// Looks the slot up again by the echoed number; a slot that no longer exists is
				// ignored.
				ChestSlotManager.ChestSlot chestSlot = m_pGame.chestSlotManager.GetItem(nSlot);
				if (chestSlot != null)
					chestSlot.SetSyncDone();
			}
		}
		
		private void onChestSlotClear(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				int nSlot = msg.GetParamInt32("nSlot");
				ChestSlotManager.ChestSlot chestSlot = m_pGame.chestSlotManager.GetItem(nSlot);
				if (chestSlot != null)
					chestSlot.SetSyncDone();
				
				// Pending ItemAdd actions are removed whether or not the slot was found.
				int nItemsGet = msg.GetParamInt32("nItemsGet");
				m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.ItemAdd, nItemsGet);
				m_pGame.Save(GameSave.Context.ChestSlotClear);
			}
		}

		private void onShuffleUpdate(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				bool bUse = msg.GetParamBool("bUse");
				int nSkillPoints = msg.GetParamInt32("nSkillPoints");
				// One ItemRemove for using the shuffle and one for a negative skill-point change;
				// for example, bUse true and nSkillPoints -3 remove 2. With neither, nothing is
				// removed or saved.
				if (bUse || nSkillPoints < 0)
				{
					int nItemsDel = 0;
					if (bUse)
						++nItemsDel;
					if (nSkillPoints < 0)
						++nItemsDel;
					m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.ItemRemove, nItemsDel);
					m_pGame.Save(GameSave.Context.ShuffleUpdate);
				}
			}
		}
		
		private void onShuffleAddFree(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.ItemAdd, 1);
				m_pGame.Save(GameSave.Context.ShuffleAddFree);
			}
		}

		private void onLeaderboardAskRewards(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				// Invoke schedules by method name, so the string must match the public method
				// exactly. A delay of 30 triggers a new ask 31 seconds later, and a delay of 0 or
				// less stops the cycle.
				int nCurrentLeaderboardEndDelay = msg.GetParamInt32("nCurrentLeaderboardEndDelay");
				if (nCurrentLeaderboardEndDelay > 0)
					Invoke("LeaderboardAskRewards", 1.0f + nCurrentLeaderboardEndDelay);
			}
		}
		
		private void onTreasureHuntRewardsClaimed(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				int nItemNb = msg.GetParamInt32("nItemsGet");
				// A zero or negative count skips both removal and save.
				if (nItemNb > 0)
				{
					m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.ItemAdd, nItemNb);
					m_pGame.Save(GameSave.Context.TreasureHuntRewardsClaimed);
				}
			}
		}

		private void onLeaderboardClaimRewards(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				int nItemsGet = msg.GetParamInt32("nItemsGet");
				m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.ItemAdd, nItemsGet);
				// Pairs with AddLeaderboardClaimed in LeaderboardClaimRewards.
				m_pGame.save.RemoveLastLeaderboardClaimed();
				m_pGame.Save(GameSave.Context.OnLeaderboardClaimRewards);
			}
		}

		private void onTreasureHuntLeaderboardAskRewards(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				// Same rescheduling as onLeaderboardAskRewards: delay + 1 seconds, by method name.
				int nCurrentLeaderboardEndDelay = msg.GetParamInt32("nCurrentLeaderboardEndDelay");
				if (nCurrentLeaderboardEndDelay > 0)
					Invoke("TreasureHuntLeaderboardAskRewards", 1.0f + nCurrentLeaderboardEndDelay);
			}
		}
		
		private void onTreasureHuntLeaderboardClaimRewards(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
				int nItemsGet = msg.GetParamInt32("nItemsGet");
				m_pGame.offlineActions.RemovePending(OfflineActionManager.ActionType.ItemAdd, nItemsGet);
				// Pairs with AddTreasureHuntLeaderboardClaimed in
				// TreasureHuntLeaderboardClaimRewards.
				m_pGame.save.RemoveLastTreasureHuntLeaderboardClaimed();
				m_pGame.Save(GameSave.Context.OnTreasureHuntLeaderboardClaimRewards);
			}
		}

		private void onBagGetItems(NetworkManager.NetMessage msg)
		{
			if (!msg.HasError())
			{
			}
		}

		/// <summary>
		/// Loads the user's full server-side state into the game managers. Optional text blobs are
		/// applied only when non-empty, while inventory, cards and the others are always
		/// deserialized. bOverwrite is passed inverted to equipment, objectives and chest slots,
		/// and after saving it sends the player back to the main menu with no delay.
		/// </summary>
		private void UpdateUser(NetworkManager.NetMessage msg, bool bOverwrite)
		{
			m_nUserId = msg.GetParamInt32("nUserId");
			m_nBuyCount = msg.GetParamInt32("nBuyCount");
			
			m_pGame.save.m_nNextObjectiveTime = msg.GetParamUInt32("nNextObjectiveTime", 0);
			m_pGame.save.m_bMultiAvailableFromServer = msg.GetParamBool("bMultiAvailable");
			
			// When the list is present, the tutorial manager is re-checked after the saved
			// tutorials are replaced.
			System.Collections.Generic.List<object> tutos = msg.GetParamList("aTutos");
			if (tutos != null)
			{
				m_pGame.save.DeserializeTutos(tutos);
				m_pGame.tutoManager.CheckCompletedTutoWithSave();
			}
			
			string sTutorialData = msg.GetParamString("sTutorialData");
			if (!string.IsNullOrEmpty(sTutorialData))
				m_pGame.tutoManager.Deserialize(sTutorialData);
			
			string sShuffleData = msg.GetParamString("sShuffleData");
			if (!string.IsNullOrEmpty(sShuffleData))
				m_pGame.shuffleManager.DeserializeStatus(sShuffleData);

			string sPlayerStatsData = msg.GetParamString("sPlayerStatsData");
			if (!string.IsNullOrEmpty(sPlayerStatsData))
				m_pGame.save.m_playerStatsData.Deserialize(sPlayerStatsData);

			string sTreasureHuntData = msg.GetParamString("sTreasureHuntData");
			if (!string.IsNullOrEmpty(sTreasureHuntData))
				m_pGame.treasureHuntController.ReadTreasureHuntData(sTreasureHuntData);

			m_pGame.inventory.Deserialize(msg.GetParamString("sInventory"));
			m_pGame.equipment.Deserialize(msg.GetParamString("sEquipment"), !bOverwrite);
			m_pGame.objectives.DeserializeProgress(msg.GetParamString("sObjectives"), !bOverwrite);
			m_pGame.cardManager.DeserializeInfos(msg.GetParamString("sCardInfos"));
			m_pGame.cardManager.DeserializeSlots(msg.GetParamString("sCardSlots"));
			m_pGame.chestSlotManager.Deserialize(msg.GetParamString("sChestSlots"), !bOverwrite);
			m_pGame.adsManager.Deserialize(msg.GetParamDictionary("aAdsData"));
			m_pGame.dailyRewardManager.Deserialize(msg.GetParamUInt32("nDailyRewardTimeLeft", 0), msg.GetParamList("aDailyItems"));
			
			m_pGame.save.m_sFacebookId = msg.GetParamString("sFacebookId");
			
			m_pGame.Save(GameSave.Context.UpdateUser);
			if (bOverwrite)
				m_pGame.GoBackToMainMenu(0.0f);
		}

		private void Awake()
		{
			// Every request path reads the save through m_pGame, so nothing should be sent before
			// Awake has run.
			m_pGame = lwSingletonMonoBehaviour<GameSingleton>.instance;
			GameSingleton.AddSpecialCheatCodeCbk(OnSpecialCheatCode);
		}

		private void OnDestroy()
		{
			m_pGame = null;
			GameSingleton.RemoveSpecialCheatCodeCbk(OnSpecialCheatCode);
		}
		
		/// <summary>
		/// Copies the method and parameters into the RPC client's own message type and starts the
		/// send as a coroutine on this component. The reply is routed to ProcessCallback together
		/// with the original request.
		/// </summary>
		private void SendRequest(NetworkManager.NetRequest netRequest)
		{
			lwNetJSONRPC.NetMessage inputMsg = new lwNetJSONRPC.NetMessage(netRequest.netMessage.sMethod, true);
			
			inputMsg.SetParams(netRequest.netMessage.GetParams());
			
			System.Action sendRequestAction = () =>
			{
				StartCoroutine(m_rpc.SendRequestAsync(inputMsg, netRequest.pBinData, netRequest.bGetSession, (lwNetJSONRPC.NetMessage outputMsg) =>
				{
					ProcessCallback(netRequest, outputMsg);
				}));
			};
			
			sendRequestAction();
		}

		/// <summary>
		/// The integer value of the enum picks the wire name. The caller's dictionary is modified
		/// in place to add nUserId, and only UserLogin would request a session.
		/// </summary>
		private void AddRequest(RequestMethod eMethod, System.Collections.Generic.Dictionary<string, object> sParamDic, bool bMandatory = false, NetworkManager.NetResultCallback pCallback = null)
		{
			string sMethod = METHOD_NAMES[(int)eMethod];
			
			if (eMethod != RequestMethod.UserLogin)
				sParamDic["nUserId"] = m_nUserId;
				
			NetMessage netMessage = new NetMessage(eMethod, sMethod, sParamDic);
			bool bGetSession = (eMethod == RequestMethod.UserLogin);
			AddRequest(netMessage, bGetSession, bMandatory, null, pCallback);
		}
		
		/// <summary>
		/// Requests are dropped without any callback until the save is loaded. If the client has
		/// been flagged as failed, non-login requests are not queued: callers get an immediate
		/// GeneralError message and a login is started. Otherwise the request is queued and sent at
		/// once only if the queue was empty.
		/// </summary>
		private void AddRequest(NetworkManager.NetMessage netMessage, bool bGetSession, bool bMandatory, byte[] pBinData, NetworkManager.NetResultCallback pCallback)
		{
			if (!m_pGame.save.m_bLoaded)
				return;

			if (m_cbkRequest != null)
				m_cbkRequest(netMessage.eMethod);
			if (m_rpc.bHasFailed && !bGetSession)
			{
				netMessage.eError = NetworkManager.RequestError.GeneralError;

				if (pCallback != null)
					pCallback(netMessage);

				if (m_cbkResult != null)
					m_cbkResult(netMessage);
				
				ResendLogin();
				return;
			}
			m_requests.Add(new NetworkManager.NetRequest(netMessage, bGetSession, bMandatory, pBinData, pCallback));
			if (m_requests.Count == 1)
				SendRequest(m_requests[0]);
		}

		/// <summary>
		/// Pops the finished head. The next request is sent only after None, OperationDenied or
		/// LackCurrency; after any other error the rest of the queue waits until ResendLogin sends
		/// a login at the front.
		/// </summary>
		private void RemoveRequest(RequestError eError)
		{
			if (m_requests.Count > 0)
			{
				m_requests.RemoveAt(0);
				if (m_requests.Count > 0)
				{
					switch (eError)
					{
						case NetworkManager.RequestError.None:
						case NetworkManager.RequestError.OperationDenied:
						case NetworkManager.RequestError.LackCurrency:
							SendRequest(m_requests[0]);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Resets the RPC session and drops every non-mandatory request, decrementing i after each
		/// removal so the shifted element is not skipped. It then puts a login first and sends it.
		/// After a successful login, RemoveRequest sends the mandatory requests that were kept.
		/// </summary>
		private void ResendLogin()
		{
			if (!m_bLoginAlreadySent)
			{
				m_bLoginAlreadySent = true;
				m_rpc.ResetSession();
				for (int i = 0; i < m_requests.Count; ++i)
				{
					if (!m_requests[i].bMandatory)
						m_requests.RemoveAt(i--);
				}
				string sMethod = METHOD_NAMES[(int)RequestMethod.UserLogin];
				NetMessage netMessage = new NetMessage(RequestMethod.UserLogin, sMethod, m_pGame.save.ToDictionary(RequestMethod.UserLogin));
				m_requests.Insert(0, new NetworkManager.NetRequest(netMessage, true, false, null, new NetworkManager.NetResultCallback(onUserLogin)));
				SendRequest(m_requests[0]);
			}
		}

		/// <summary>
		/// The reply is wrapped in a NetMessage that keeps the request's enum value, because the
		/// RPC message only carries the method string.
		/// </summary>
		private void ProcessCallback(NetworkManager.NetRequest netRequest, lwNetJSONRPC.NetMessage msg)
		{
			NetMessage netMessage = new NetMessage(netRequest.netMessage.eMethod, msg.sMethod, (System.Collections.Generic.Dictionary<string, object>)msg.GetParams());
			netMessage.eError = msg.eError;
			
			// A mandatory request that hit InvalidSession is neither reported nor removed. It
			// stays in the queue, the login inserted below goes ahead of it, and the request is
			// resent afterwards.
			if (netMessage.eError != NetworkManager.RequestError.InvalidSession || !netRequest.bMandatory)
			{
				if (netRequest.pCallback != null)
					netRequest.pCallback(netMessage);
				
				if (m_cbkResult != null)
					m_cbkResult(netMessage);
				
				RemoveRequest(netMessage.eError);
			}
			// A failed session request releases the login guard so the next ResendLogin can try
			// again.
			if (netMessage.HasError() && netRequest.bGetSession)
				m_bLoginAlreadySent = false;
			
			switch (netMessage.eError)
			{
				case NetworkManager.RequestError.GeneralError:
				case NetworkManager.RequestError.InvalidMessage:
					// Flags the client as failed, which makes bLoggedIn false and makes the next
					// AddRequest fail fast and log in again.
					m_rpc.bHasFailed = true;
					break;
				case NetworkManager.RequestError.InvalidSession:
					ResendLogin();
					break;
				case NetworkManager.RequestError.ObsoleteVersion:

				break;
			}
		}
		
		private bool OnSpecialCheatCode(string sLeft, string sRight)
		{
			return false;
		}
		
		/// <summary>
		/// Carries a method plus a parameter dictionary in both directions; the typed getters read
		/// it with defaults.
		/// </summary>
		public class NetMessage
		{
			public NetworkManager.RequestMethod eMethod;
			
			public string sMethod;
			private System.Collections.Generic.Dictionary<string, object> sParamDic;
			
			/// <summary>
			/// Starts as GeneralError, so HasError is true until an actual result overwrites it.
			/// </summary>
			public NetworkManager.RequestError eError = NetworkManager.RequestError.GeneralError;
			
			public NetMessage(NetworkManager.RequestMethod eMethod, string sMethod, System.Collections.Generic.Dictionary<string, object> sParamDic)
			{
				this.eMethod = eMethod;
				this.sMethod = sMethod;
				this.sParamDic = sParamDic;
			}
			
			public bool HasError()
			{
				return (eError != NetworkManager.RequestError.None);
			}

			public System.Collections.Generic.Dictionary<string, object> GetParams()
			{
				return sParamDic;
			}

			public object GetParam(string sName)
			{
				return lwDicTools.GetValue(sParamDic, sName);
			}

			/// <summary>
			/// A missing key reads as 0, which the onX handlers treat as "no items".
			/// </summary>
			public int GetParamInt32(string sName)
			{
				return lwDicTools.GetValueInt32(sParamDic, sName, 0);
			}

			public uint GetParamUInt32(string sName, uint nDefault = 0)
			{
				return lwDicTools.GetValueUInt32(sParamDic, sName, nDefault);
			}

			public float GetParamFloat(string sName)
			{
				return lwDicTools.GetValueFloat(sParamDic, sName, 0.0f);
			}

			public double GetParamDouble(string sName)
			{
				return lwDicTools.GetValueDouble(sParamDic, sName, 0.0);
			}

			public bool GetParamBool(string sName)
			{
				return lwDicTools.GetValueBool(sParamDic, sName, false);
			}

			public string GetParamString(string sName)
			{
				return lwDicTools.GetValueString(sParamDic, sName);
			}

			public System.Collections.Generic.List<object> GetParamList(string sName)
			{
				return lwDicTools.GetValueList(sParamDic, sName);
			}

			public System.Collections.Generic.Dictionary<string, object> GetParamDictionary(string sName)
			{
				return lwDicTools.GetValueDictionary(sParamDic, sName);
			}

			public int[] GetParamListAsIntArray(string sName)
			{
				return lwDicTools.GetValueListAsIntArray(sParamDic, sName);
			}

			public string[] GetParamListAsStringArray(string sName)
			{
				return lwDicTools.GetValueListAsStringArray(sParamDic, sName);
			}
		}
		
		/// <summary>
		/// A queue entry: bGetSession marks a login, and bMandatory keeps the entry through the
		/// purge in ResendLogin and through an InvalidSession reply.
		/// </summary>
		private class NetRequest
		{
			public NetworkManager.NetMessage netMessage;
			public byte[] pBinData;
			public bool bGetSession;
			public bool bMandatory;
			public NetworkManager.NetResultCallback pCallback;
			
			public NetRequest(NetworkManager.NetMessage netMessage, bool bGetSession, bool bMandatory, byte[] pBinData, NetworkManager.NetResultCallback pCallback)
			{
				this.netMessage = netMessage;
				this.bGetSession = bGetSession;
				this.bMandatory = bMandatory;
				this.pBinData = pBinData;
				this.pCallback = pCallback;
			}
		}
	
		public delegate void NetResultCallback(NetworkManager.NetMessage msg);
	
		public delegate void NetRequestCallback(NetworkManager.RequestMethod eMethod);

		/// <summary>
		/// None, OperationDenied and LackCurrency let the queue continue; GeneralError and
		/// InvalidMessage flag the client as failed; InvalidSession triggers a new login.
		/// </summary>
		public enum RequestError
		{
			None = 0,
			GeneralError,
			InvalidMessage,
			InvalidSession,
			ObsoleteVersion,
			OperationDenied,
			LackCurrency
		}
	
		/// <summary>
		/// Values index METHOD_NAMES, so their order must match that array entry for entry.
		/// </summary>
		public enum RequestMethod
		{
			None = 0,
			UserLogin,
			UserReset,
			UserSetFacebook,
			UserSetName,
			UserSetEmail,
			UserSetAppsFlyerData,
			UserGetTestGroups,
			UserSetTestGroups,
			UserSetTutorials,
			UserSetTutorialData,
			UserSetSurvey,
			UserLevelUp,
			UserUnlockItems,
			UserGetEvents,
			UserGetDetails,
			UserClaimDailyRewards,
			ShopGetItems,
			ShopBuyItem,
			LevelBegin,
			LevelEnd,
			LevelHalt,
			LevelGetRanking,
			EquipGetItems,
			EquipSetSlot,
			ObjectiveGetNews,
			ObjectiveSetValues,
			ObjectiveGetReward,
			ObjectiveCancel,
			ObjectiveAdd,
			CardInfoUpdate,
			CardInfoPractice,
			CardSlotUpdate,
			ChestSlotUpdate,
			ChestSlotClear,
			ShuffleUpdate,
			ShuffleAddFree,
			LeaderboardAskRewards,
			LeaderboardClaimRewards,
			TreasureHuntGetCurrent,
			TreasureHuntStartCell,
			TreasureHuntEndCell,
			TreasureHuntGetRanking,
			TreasureHuntClaimRewards,
			TreasureHuntLeaderboardAskRewards,
			TreasureHuntLeaderboardClaimRewards,
			BagGetItems,
			BagSetItem,
			DebugAddLog,
			CheatLeaderboardChangePool,
			CheatLeaderboardSetScore,
			CheatLeaderboardEndCurrent
		}
	}

/*
 * Keeps the player's options, progress flags and online identity, stores them in an lwGameSave
 * key/value store, and builds the dictionary sent with network requests. Load first restores
 * defaults through Reset, then reads each key with the current value as fallback, and hands other
 * string keys to subsystems on GameSingleton to parse. InternalSave writes the same keys back, but
 * only once Load has run. ToDictionary gathers much of the same data for a request. Purchases and
 * claimed leaderboards are "###"-joined records held in lists and stored as JSON arrays of those
 * strings.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class GameSave
{
	/// <summary>
	/// ToDictionary sends this as an int under eSource, so declaration order fixes the wire values:
	/// None 0, Facebook 1, GooglePlay 2, iOS 3. Inserting or reordering entries changes what is
	/// sent.
	/// </summary>
	public enum ClientPlatform
	{
		None,
		Facebook,
		GooglePlay,
		iOS
	}
	
	/// <summary>
	/// Count is declared last, so its integer value equals the number of contexts before it.
	/// Inserting an entry anywhere but just before Count renumbers every later entry.
	/// </summary>
	public enum Context
	{
		EmptyCardMetagameView,
		SetCardFavorite,
		AddDefaultCards,
		FinishGame,
		AddItemReward,
		Disclaimer,
		GameFirst,
		OpenWorldStartPopup,
		SelectTier,
		UnlockTierAnimation,
		PlayCardAsync,
		UpgradeCard,
		UseTicketAndPlay,
		FacebookConnectMenu,
		OnBottomButton,
		OnLanguageSelected,
		OnClickUnlock,
		OnSkipTimer,
		ForceCard,
		OnUpdateTimer,
		LaunchShuffleInternal,
		LaunchCoreloop,
		HasOpenedLeaderboardYet,
		LeaderboardUnlockMenu,
		LevelUp,
		ShowMainMenu,
		OnMusicClick,
		OnSfxClick,
		OnNotifClick,
		SetToggleValue,
		OnValidationClicked,
		OnGiftPushed,
		AddPurchase,
		LevelEnd,
		LeaderboardClaimRewards,
		TreasureHuntLeaderboardClaimRewards,
		UserSetFacebook,
		UserSetName,
		UserSetEmail,
		UserGetEvents,
		UserLevelUp,
		UserUnlockItems,
		ShopBuyItem,
		OnLevelEnd,
		ObjectiveGetNews,
		ObjectiveGetReward,
		ObjectiveCancel,
		ObjectiveAdd,
		CardInfoUpdate,
		CardInfoPractice,
		OnEnableNotifications,
		ChestSlotClear,
		ShuffleUpdate,
		ShuffleAddFree,
		TreasureHuntRewardsClaimed,
		OnLeaderboardClaimRewards,
		OnTreasureHuntLeaderboardClaimRewards,
		UpdateUser,
		DoTransaction,
		ConsumeShopAd,
		OnTreasureHuntReceived,
		THPlayCardAsync,
		SetCard,
		LaunchShuffle,
		CheckMetaTutoConditions,
		SkipAllTutos,
		CompleteTuto,
		CollectionSeen,
		LuckyStackUnlocked,
		CardUpgraded,
		FirstTimeAnimation,
		LuckyStackAnimation,
		OnLevelUpAnimComplete,
		ChestSlotInfoPopup,
		ShowLeaderboardButtonRoutine,
		PerkTutoRoutine,
		SkipToTutorials,
		UnlockShuffle,
		NextMetaStep,
		ValidMetaTutoConditions,
		ResetChest,
		NextTutoChest,
		TestCollectionUpgradeTuto,
		CollectionMessageSeen,
		HasLeaderBoardFeatureEnabled,
		OnItemCheatCode,
		TreasureHuntUnlockTime,
		UpdateABTestGroupsRoutine,
		OnUserSetFacebook,
		OnOnlineEvent,
		CheatCodesListSAVE,
		CheatCodesListTIMECHEST,
		CheatCodesListTUTO_BUG,
		CheatCodesListTUTO_DEBUG,
		CheatResetUser,
		SpecialCheatCodesListCHEST_X,
		SpecialCheatCodesListLANG_XX,
		SpecialCheatCodesListXP_XXXX,
		ForceCardFromString,
		OpenChestMenu,
		UpdateAssetBundlesRoutine,
		CheatCodesListTEST_AB,
		
		Count
	}
	
	// Local data :
	public bool m_bLoaded = false;
	/// <summary>
	/// Only Reset clears this and only Load reads it; when set during Load it triggers a tutorial
	/// reset and an immediate save.
	/// </summary>
	public bool m_bDebugSaveDuringLoad = false;
	/// <summary>
	/// Turns on the PatchTutoBug check that runs before every InternalSave and every ToDictionary
	/// call.
	/// </summary>
	public bool m_bDebugVerifySave = false;
	
	/// <summary>
	/// -1 is the value before any language is chosen; Load keeps it when no stored language exists.
	/// </summary>
	public int m_nLanguage = -1;
	public float m_fVolSfx;
	public float m_fVolMusic;
	public bool m_bNotifications;
	public bool m_bFullScreen;
	public int m_nColorProfile;
	/// <summary>
	/// Tutorial ids already seen. AddTuto keeps them unique, and they are stored as a JSON array
	/// under Player_Tutos.
	/// </summary>
	public List<string> m_sTutos;
	public int m_nLevelCompleteCount;
	public bool m_bGameFirst;
	public string m_sTutoVersion;
	public float m_fHelpDisplayDelta;
	public int m_nLastTipId;
	/// <summary>
	/// Bit mask indexed by Solver.Tactic. It starts from Solver.Constants.startTactics and is
	/// stored as a bool array.
	/// </summary>
	public lwEnumFlag<Solver.Tactic> m_xSolveTacticsKnowMask;
	public uint m_nNextObjectiveTime;
	public bool m_bTestAssetBundles;
	public bool m_bNewTierUnlocked;
	/// <summary>
	/// Stored with SetFloat and read back with GetFloat cast to uint, unlike the other uint fields,
	/// which go through ints.
	/// </summary>
	public uint m_nLastTierUnlockTimestamp;
	public uint m_nStarterBundleStartTimestamp;
	public int m_nLeaderboardId;
	public int m_nOpenChests;
	public bool m_bSawShop;
	public bool m_bHasOpenedLeaderboardYet;
	public bool m_bHasRatedTheGame;
	/// <summary>
	/// Game count at which rating may be asked again, set by OnPlayerPostponeApplicationRating from
	/// grids played plus an offset.
	/// </summary>
	public uint m_nNextGameCountForNextRatePrompt;
	
	public PlayerStatsData m_playerStatsData = new PlayerStatsData();
	
	// Online user datas :
	public string m_sDeviceId;
	public string m_sFacebookId;
	public string m_sUserName;
	public string m_sUserEmail;
	/// <summary>
	/// Pending purchases in the order added; GetLastPurchase and RemoveLastPurchase work on the end
	/// of the list.
	/// </summary>
	public List<Purchase> m_purchases;
	public int m_nTreasureHuntId;
	public int m_nTreasureHuntCardId;
	/// <summary>
	/// 0 means no unlock time; any nonzero value is a moment compared with
	/// lwTools.GetTimeSinceUnixEpoch in IsTreasureHuntUnlocked.
	/// </summary>
	public uint m_nTreasureHuntUnlockTime;
	public bool m_bMultiAvailableFromServer;

	/// <summary>
	/// Backing key/value store; every Get and Set in Load and InternalSave goes through it under a
	/// fixed key name.
	/// </summary>
	private lwGameSave m_gameSave;
	private GameSingleton m_pGame;
	
	/// <summary>
	/// Reset does not touch these three lists; Load clears and refills them through the Deserialize
	/// methods.
	/// </summary>
	public List<GameContext.LevelEnd> m_offlineLevelEnds = new List<GameContext.LevelEnd>();
	public List<LeaderboardClaimed> m_leaderboardsClaimed = new List<LeaderboardClaimed>();
	public List<LeaderboardClaimed> m_leaderboardsTreasureHuntClaimed = new List<LeaderboardClaimed>();
	
	public GameSave(GameSingleton pGame)
	{
		// The constructor only creates the store and applies defaults; nothing is read until Load,
		// and InternalSave stays a no-op until then.
		m_gameSave = new lwGameSave(GameConstants.COMPANY_NAME, GameConstants.GAME_NAME, !lwGameSave.HasLocalStorage(), false, false);
		m_pGame = pGame;
		Reset(true);
	}
	
	/// <summary>
	/// Puts every field back to its default and resets the player stats. Pass false to keep the
	/// current device id, for example when the same device should stay identified.
	/// </summary>
	public void Reset(bool bResetDeviceId)
	{
		m_bDebugSaveDuringLoad = false;
		m_bDebugVerifySave = false;
		
		m_nLanguage = -1;
		m_fVolSfx = 1.0f;
		m_fVolMusic = 1.0f;
		m_bNotifications = true;
		m_bFullScreen = false;
		m_nColorProfile = 0;
		m_sTutos = new List<string>();
		m_nLevelCompleteCount = 0;
		m_bGameFirst = true;
		m_bSawShop = false;
		m_sTutoVersion = string.Empty;
		m_fHelpDisplayDelta = 0.0f;
		m_nLastTipId = -1;
		m_xSolveTacticsKnowMask = Solver.Constants.startTactics;
		m_nNextObjectiveTime = 0U;
		m_bTestAssetBundles = false;
		m_bNewTierUnlocked = false;
		m_nLeaderboardId = -1;
		m_nOpenChests = 0;
		m_nLastTierUnlockTimestamp = 0U;
		m_nStarterBundleStartTimestamp = 0U;
		
		m_bHasOpenedLeaderboardYet = false;
		
		m_bHasRatedTheGame = false;
		m_nNextGameCountForNextRatePrompt = 0U;
		
		if (bResetDeviceId)
		{
			// The id is the Unity device identifier, then "#", then the current epoch seconds,
			// such as "<device>#<seconds>", so each Reset(true) makes a new value.
			m_sDeviceId = GetUniqueDeviceId() + "#" + lwTools.GetTimeSinceUnixEpoch(false);
		}
		m_sFacebookId = string.Empty;
		m_sUserName = string.Empty;
		m_sUserEmail = string.Empty;
		m_purchases = new List<Purchase>();
		m_nTreasureHuntId = -1;
		m_nTreasureHuntCardId = -1;
		m_nTreasureHuntUnlockTime = 0U;
		m_bMultiAvailableFromServer = false;
		
		// Player stats are reset in place; the object itself is kept.
		m_playerStatsData.Reset();
	}
	
	/// <summary>
	/// Reads the whole save; must run before InternalSave, which refuses to write until m_bLoaded
	/// is set here.
	/// </summary>
	public void Load()
	{
		// Resetting first means each Get below falls back to a fresh default when its key is
		// absent, so a new install loads as a clean profile.
		Reset(true);
		m_gameSave.Load();
		// Options keys: each falls back to the value Reset just set.
		m_nLanguage = m_gameSave.GetInt("Options_Language", m_nLanguage);
		m_fVolSfx = m_gameSave.GetFloat("Options_VolSfx", m_fVolSfx);
		m_fVolMusic = m_gameSave.GetFloat("Options_VolMusic", m_fVolMusic);
		m_bNotifications = m_gameSave.GetBool("Options_Notifications", m_bNotifications);
		m_bFullScreen = m_gameSave.GetBool("Options_FullScreen", m_bFullScreen);
		m_nColorProfile = m_gameSave.GetInt("Options_ColorBlindProfile", m_nColorProfile);
		
		// Local data :
		DeserializeTutos(m_gameSave.GetString("Player_Tutos", string.Empty));
		// A missing level count stays 0, a missing GameFirst flag stays true.
		m_nLevelCompleteCount = m_gameSave.GetInt("Player_LevelComplete", m_nLevelCompleteCount);
		m_bGameFirst = m_gameSave.GetBool("Player_GameFirst", m_bGameFirst);
		m_bSawShop = m_gameSave.GetBool("Player_SawShop", m_bSawShop);
		m_sTutoVersion = m_gameSave.GetString("Player_TutoVersion", m_sTutoVersion);
		m_fHelpDisplayDelta = m_gameSave.GetFloat("Player_HelpDisplayDelta", m_fHelpDisplayDelta);
		m_nLastTipId = m_gameSave.GetInt("Player_LastTip", m_nLastTipId);
		// Subsystems parse their own strings; an absent key hands them an empty string.
		m_pGame.inventory.Deserialize(m_gameSave.GetString("Player_Inventory", string.Empty));
		m_pGame.equipment.Deserialize(m_gameSave.GetString("Player_Equipment", string.Empty), false);
		m_pGame.objectives.DeserializeProgress(m_gameSave.GetString("Player_Objectives", string.Empty), false);
		
		// Deserialize what is knowned in the solver.
		DeserializeKnownTactics(m_gameSave.GetBooleans("Player_TacticsKnown", m_xSolveTacticsKnowMask.ToArray()));
		
		// Unwon objective timer.
		m_nNextObjectiveTime = (uint)m_gameSave.GetInt("Player_NextObjectiveTime", (int)m_nNextObjectiveTime);
		// Test asset bundles
		m_bTestAssetBundles = m_gameSave.GetBool("Player_TestAssetBundles", m_bTestAssetBundles);
		
		// Card unlocking for treasure hunt.
		m_bNewTierUnlocked = m_gameSave.GetBool("Player_NewTierUnlocked", m_bNewTierUnlocked);
		// Leaderboards questions.
		m_nLeaderboardId = m_gameSave.GetInt("Player_Leaderboard", m_nLeaderboardId);
		
		// Count of opened chests, default 0.
		m_nOpenChests = m_gameSave.GetInt("Player_OpenChests", m_nOpenChests);
		
		// Tutorial state is loaded after the Player_Tutos list, so both are in place before any
		// check in PatchTutoBug can run.
		m_pGame.tutoManager.Deserialize(m_gameSave.GetString("Player_Tutorial", string.Empty));
		m_pGame.abTestGroups.Deserialize(m_gameSave.GetString("Player_ABTestGroups", string.Empty));
		
		// Card-related SAVE
		m_pGame.cardManager.nNewCardNotif = m_gameSave.GetInt("Player_CollectionNotification", 0);
		// Notification counters fall back to a literal 0 rather than to a field.
		m_pGame.cardManager.nCardUpgradeNotif = m_gameSave.GetInt("Player_CardUpgradeNotification", 0);
		m_pGame.cardManager.DeserializeInfos(m_gameSave.GetString("Player_CardInfos", string.Empty));
		m_pGame.cardManager.DeserializeSlots(m_gameSave.GetString("Player_CardSlots", string.Empty));
		m_pGame.cardManager.DeserializeTiers(m_gameSave.GetString("Player_CardTiers", string.Empty));
		m_pGame.difficultyRangeManager.Deserialize(m_gameSave.GetString("Player_DifficultyRange", string.Empty));
		
		// Shuffle status and history are stored under two separate keys and must stay paired with
		// SerializeStatus and SerializeHistory in InternalSave.
		m_pGame.shuffleManager.DeserializeStatus(m_gameSave.GetString("Player_Shuffle", string.Empty));
		m_pGame.shuffleManager.DeserializeHistory(m_gameSave.GetString("Player_ShuffleHistory", string.Empty));
		
		m_pGame.chestSlotManager.Deserialize(m_gameSave.GetString("Player_ChestSlots", string.Empty), false);
		m_pGame.xpManager.Deserialize(m_gameSave.GetString("Player_XpData", string.Empty));
		
		// Difficulty adjustments
		m_pGame.difficultyAdapter.Deserialize(m_gameSave.GetString("Player_DifficultyAdapter", string.Empty));
		
		// Player Stats Datas.
		m_playerStatsData.Deserialize(m_gameSave.GetString("Player_StatsData", string.Empty));
		
		// Cast from the float written by InternalSave; a missing key gives 0.
		m_nLastTierUnlockTimestamp = (uint)m_gameSave.GetFloat("Player_LastTierTimestamp", 0.0f);
		m_nStarterBundleStartTimestamp = (uint)m_gameSave.GetFloat("Player_StarterBundleTimestamp", 0.0f);
		
		m_bHasOpenedLeaderboardYet = m_gameSave.GetBool("Player_HasOpenedLeaderboard", m_bHasOpenedLeaderboardYet);
		
		// Rating flags fall back to literals, matching the Reset defaults.
		m_bHasRatedTheGame = m_gameSave.GetBool("Player_HasRatedTheGame", false);
		m_nNextGameCountForNextRatePrompt = (uint)m_gameSave.GetInt("Player_GameCountForNextRatePrompt", 0);
		
		// Runs InternalSave in the middle of loading, after the player keys are read but before
		// the online keys below.
		if (m_bDebugSaveDuringLoad)
		{
			// Removes the tutorial.
			m_pGame.tutoManager.Reset();
			// Set treasure hunt unlock time to 1 is equivalent to be unlocked when value is not 0 and deactivated when scalue is 0.
			m_nTreasureHuntUnlockTime = 1U;
			
			// Cleared before saving so the flag is not written back as set.
			m_bDebugSaveDuringLoad = false;
			m_pGame.save.InternalSave();
		}
		
		// Online-related SAVE
		m_sDeviceId = m_gameSave.GetString("Online_DeviceId", m_sDeviceId);
		m_sFacebookId = m_gameSave.GetString("Online_FacebookId", m_sFacebookId);
		m_sUserName = m_gameSave.GetString("Online_UserName", m_sUserName);
		m_sUserEmail = m_gameSave.GetString("Online_UserEmail", m_sUserEmail);
		m_pGame.offlineActions.Deserialize(m_gameSave.GetString("Online_OfflineActions", string.Empty));
		m_pGame.onlineEvents.Deserialize(m_gameSave.GetString("Online_Events", string.Empty));
		
		// Each list is cleared before parsing, so nothing left over from an earlier Load survives.
		DeserializePurchases(m_gameSave.GetString("Online_Purchases", string.Empty));
		DeserializeLevelEnds(m_gameSave.GetString("Online_LevelEnds", string.Empty));
		// The same method fills two different lists from two keys; the target list decides which
		// one is filled.
		DeserializeLeaderboardsClaimed(m_gameSave.GetString("Online_LeaderboardsClaimed", string.Empty), m_leaderboardsClaimed);
		DeserializeLeaderboardsClaimed(m_gameSave.GetString("Online_TreasureHuntLeaderboardsClaimed", string.Empty), m_leaderboardsTreasureHuntClaimed);
		
		// Shop list, ad roll and shop state are restored in this order, the same three keys
		// InternalSave writes.
		m_pGame.shop.SetShopList(m_gameSave.GetString("Online_ShopList", string.Empty));
		m_pGame.shop.DeserializeShopAdsRoll(m_gameSave.GetString("Online_ShopAdsRoll", string.Empty));
		m_pGame.shop.Deserialize(m_gameSave.GetString("Online_ShopManager", string.Empty));
		m_pGame.adsManager.Deserialize(m_gameSave.GetString("Online_Ads", string.Empty));
		
		// Treasure hunt ids fall back to -1, meaning none.
		m_nTreasureHuntCardId = m_gameSave.GetInt("Online_TreasureHuntCardId", -1);
		m_nTreasureHuntId = m_gameSave.GetInt("Online_TreasureHuntId", -1);
		
		// The fallback is the current field, so a value set earlier in Load remains when the key
		// is missing.
		m_nTreasureHuntUnlockTime = (uint)m_gameSave.GetInt("Online_TreasureHuntUnlockTime", (int)m_nTreasureHuntUnlockTime);
		m_bMultiAvailableFromServer = m_gameSave.GetBool("Online_MultiAvailableFromServer", false);
		
		// Set last; from here on InternalSave writes to the store.
		m_bLoaded = true;
	}
	
	/// <summary>
	/// Writes every field and subsystem string under the keys Load reads, then commits with one
	/// Save call. Any key added here needs a matching read in Load.
	/// </summary>
	public void InternalSave()
	{
		// Before Load this would overwrite stored progress with defaults.
		if (!m_bLoaded)
		{
			return;
		}
		
		// Sometimes, we see an handled exception here. I am not sure that this method is efficient...
		PatchTutoBug("GameSave corrupted! " + m_pGame.eSaveContext);
		
		// Options data :
		m_gameSave.SetInt("Options_Language", m_nLanguage);
		// Options keys mirror the first block of Load.
		m_gameSave.SetFloat("Options_VolSfx", m_fVolSfx);
		m_gameSave.SetFloat("Options_VolMusic", m_fVolMusic);
		m_gameSave.SetBool("Options_Notifications", m_bNotifications);
		m_gameSave.SetBool("Options_FullScreen", m_bFullScreen);
		m_gameSave.SetInt("Options_ColorBlindProfile", m_nColorProfile);
		
		// Local data :
		m_gameSave.SetString("Player_Tutos", lwJSON.Serialize(SerializeTutos(), false));
		// Tutos go through lwJSON so DeserializeTutos can read them back as a list.
		m_gameSave.SetInt("Player_LevelComplete", m_nLevelCompleteCount);
		m_gameSave.SetBool("Player_GameFirst", m_bGameFirst);
		m_gameSave.SetBool("Player_SawShop", m_bSawShop);
		m_gameSave.SetString("Player_TutoVersion", m_sTutoVersion);
		m_gameSave.SetFloat("Player_HelpDisplayDelta", m_fHelpDisplayDelta);
		m_gameSave.SetInt("Player_LastTip", m_nLastTipId);
		m_gameSave.SetString("Player_Inventory", m_pGame.inventory.Serialize());
		// The false flags here contrast with ToDictionary, which calls the same serializers with
		// true.
		m_gameSave.SetString("Player_Equipment", m_pGame.equipment.Serialize(false));
		m_gameSave.SetString("Player_Objectives", m_pGame.objectives.SerializeProgress(false));
		
		// Serialize what is knowned in the solver.
		m_gameSave.SetBooleans("Player_TacticsKnown", m_xSolveTacticsKnowMask.ToArray());
		
		// Unwon objective timer.
		m_gameSave.SetInt("Player_NextObjectiveTime", (int)m_nNextObjectiveTime);
		// Test asset bundles
		m_gameSave.SetBool("Player_TestAssetBundles", m_bTestAssetBundles);
		
		// Card unlocking for treasure hunt.
		m_gameSave.SetBool("Player_NewTierUnlocked", m_bNewTierUnlocked);
		// Leaderboards questions.
		m_gameSave.SetInt("Player_Leaderboard", m_nLeaderboardId);
		
		// Same key Load reads for m_nOpenChests.
		m_gameSave.SetInt("Player_OpenChests", m_nOpenChests);
		
		m_gameSave.SetString("Player_Tutorial", m_pGame.tutoManager.Serialize());
		m_gameSave.SetString("Player_ABTestGroups", m_pGame.abTestGroups.Serialize());
		
		// Card keys must stay in step with the reads in Load.
		m_gameSave.SetInt("Player_CollectionNotification", m_pGame.cardManager.nNewCardNotif);
		m_gameSave.SetInt("Player_CardUpgradeNotification", m_pGame.cardManager.nCardUpgradeNotif);
		m_gameSave.SetString("Player_CardInfos", m_pGame.cardManager.SerializeInfos());
		m_gameSave.SetString("Player_CardSlots", m_pGame.cardManager.SerializeSlots());
		m_gameSave.SetString("Player_CardTiers", m_pGame.cardManager.SerializeTiers());
		m_gameSave.SetString("Player_DifficultyRange", m_pGame.difficultyRangeManager.Serialize());
		
		m_gameSave.SetString("Player_Shuffle", m_pGame.shuffleManager.SerializeStatus());
		m_gameSave.SetString("Player_ShuffleHistory", m_pGame.shuffleManager.SerializeHistory());
		
		m_gameSave.SetString("Player_ChestSlots", m_pGame.chestSlotManager.Serialize(false));
		m_gameSave.SetString("Player_XpData", m_pGame.xpManager.Serialize());
		
		// Difficulty adaptation.
		m_gameSave.SetString("Player_DifficultyAdapter", m_pGame.difficultyAdapter.Serialize());
		
		// Player stats datas.
		m_gameSave.SetString("Player_StatsData", m_playerStatsData.Serialize());
		
		// uint timestamps are passed to SetFloat; Load reads them with GetFloat.
		m_gameSave.SetFloat("Player_LastTierTimestamp", m_nLastTierUnlockTimestamp);
		m_gameSave.SetFloat("Player_StarterBundleTimestamp", m_nStarterBundleStartTimestamp);
		
		m_gameSave.SetBool("Player_HasOpenedLeaderboard", m_bHasOpenedLeaderboardYet);
		
		m_gameSave.SetBool("Player_HasRatedTheGame", m_bHasRatedTheGame);
		// Stored as int and cast back to uint by Load.
		m_gameSave.SetInt("Player_GameCountForNextRatePrompt", (int)m_nNextGameCountForNextRatePrompt);
			
		// Online-related SAVE
		m_gameSave.SetString("Online_DeviceId", m_sDeviceId);
		m_gameSave.SetString("Online_FacebookId", m_sFacebookId);
		m_gameSave.SetString("Online_UserName", m_sUserName);
		m_gameSave.SetString("Online_UserEmail", m_sUserEmail);
		m_gameSave.SetString("Online_OfflineActions", m_pGame.offlineActions.Serialize());
		m_gameSave.SetString("Online_Events", m_pGame.onlineEvents.Serialize());
		
		// Each list becomes a JSON array of the strings from its Serialize helper.
		m_gameSave.SetString("Online_Purchases", lwJSON.Serialize(SerializePurchases(), false));
		m_gameSave.SetString("Online_LevelEnds", lwJSON.Serialize(SerializeLevelEnds(), false));
		m_gameSave.SetString("Online_LeaderboardsClaimed", lwJSON.Serialize(SerializeLeaderboardsClaimed(m_leaderboardsClaimed), false));
		m_gameSave.SetString("Online_TreasureHuntLeaderboardsClaimed", lwJSON.Serialize(SerializeLeaderboardsClaimed(m_leaderboardsTreasureHuntClaimed), false));
		
		m_gameSave.SetString("Online_ShopList", m_pGame.shop.SerializeShopList());
		m_gameSave.SetString("Online_ShopAdsRoll", m_pGame.shop.SerializeShopAdsRoll());
		m_gameSave.SetString("Online_ShopManager", m_pGame.shop.Serialize());
		m_gameSave.SetString("Online_Ads", m_pGame.adsManager.Serialize());
		
		m_gameSave.SetInt("Online_TreasureHuntId", m_nTreasureHuntId);
		m_gameSave.SetInt("Online_TreasureHuntCardId", m_nTreasureHuntCardId);
		m_gameSave.SetInt("Online_TreasureHuntUnlockTime", (int)m_nTreasureHuntUnlockTime);
		m_gameSave.SetBool("Online_MultiAvailableFromServer", m_bMultiAvailableFromServer);
		
		// One Save call after all keys are set.
		m_gameSave.Save();
	}
	
	/// <summary>
	/// When m_bDebugVerifySave is on, checks tutorial state against the saved tutorial list and
	/// repairs it by advancing one step or skipping all tutorials. The argument only prefixes the
	/// log line. Any exception is logged and swallowed, so saving or sending continues.
	/// </summary>
	private void PatchTutoBug(string sLogError)
	{
		if (m_bDebugVerifySave)
		{
			try
			{
				List<string> tutos = SerializeTutos();
				int tutoStep = m_pGame.tutoManager.GetCurrentMetaTutoStep();
				// First case: no tutorial ids recorded; it only counts when the step is already
				// past 5.
				bool firstTimeIssue = (tutos == null || tutos.Count == 0);
				// Second case: TUTO_005 is recorded but the step is below 15, for example step 12.
				bool secondTimeIssue = (tutos != null && tutos.Contains("TUTO_005") && tutoStep < 15);
				// True when the chest slot manager is missing or slot 0 still holds the tutorial
				// chest.
				bool issueOnFirstTutoChest = m_pGame.chestSlotManager == null || m_pGame.chestSlotManager.GetItem(0).eChest == GameInventory.Chest.Tutorial;
				bool tutoManagerIsInLaunchTuto = m_pGame.tutoManager.bIsInLaunchTuto;
				// Third case: step 9, outside the launch tutorial, and slot 0 no longer holds the
				// tutorial chest.
				bool thirdTimeIssue = (tutoStep == 9 && !tutoManagerIsInLaunchTuto && !issueOnFirstTutoChest);
				
				// Example: tutos empty and step 7 gives firstTimeIssue with step above 5, so the
				// branch runs.
				if ((firstTimeIssue && tutoStep > 5) || (secondTimeIssue) || (thirdTimeIssue))
				{
					// A missing card manager counts as zero unlocked cards.
					CardModel[] cards = (m_pGame.cardManager != null) ? m_pGame.cardManager.GetUnlockedCards(0U) : null;
					int cardCount = (cards != null) ? cards.Length : 0;
					MetaTutoChest tutoChest = m_pGame.tutoManager.GetTutoChestByIndex(0);
					bool chestOpened = (tutoChest != null) && tutoChest.bOpened;
					
					// Indeed TUTO_006 is raised when the tuto is closing. The tuto has been opened once but not closed, so we need 3 cards. We check also if the chest has been opened before.
					if (thirdTimeIssue && cardCount == 3 && chestOpened)
					{
						m_pGame.tutoManager.NextMetaStep();
					}
					else
					{
						// The log line joins the context, step and flags with "|" so the case can
						// be told apart.
						m_pGame.tutoManager.SkipAllTutos(true, true, true, true, true);
						Debug.LogError(sLogError + "|" + tutoStep + "|" + firstTimeIssue + "|" + secondTimeIssue + "|" + issueOnFirstTutoChest);
					}
				}
			}
			catch (Exception e)
			{
				// Fire and forget
				Debug.LogError(sLogError + "|Exception:" + e);
			}
		}
	}
	
	/// <summary>
	/// Builds the request payload: identity, platform, pending purchases, progress strings and the
	/// queued offline data. PatchTutoBug runs first so the tutorial list sent matches any repair it
	/// makes.
	/// </summary>
	public Dictionary<string, object> ToDictionary(NetworkManager.RequestMethod eMethod)
	{
		PatchTutoBug("NetMessage corrupted! " + eMethod);
		
		string facebookId = m_sFacebookId;
		
		Dictionary<string, object> infos = new Dictionary<string, object>();
		
		// Client version from lwVersion, sent with every payload.
		infos.Add("sVersion", lwVersion.GetVersionNumber());
		
		infos.Add("sUniqueDeviceId", m_sDeviceId);
		infos.Add("sFacebookId", facebookId);
		infos.Add("sUserName", m_sUserName);
		// Always the GooglePlay value, since GetClientPlatform returns a constant.
		infos.Add("eSource", (int)GetClientPlatform());
		infos.Add("aPurchases", SerializePurchases());
		
		infos.Add("aTutos", SerializeTutos());
		infos.Add("sTutorialData", m_pGame.tutoManager.Serialize());
		infos.Add("sInventory", m_pGame.inventory.Serialize());
		// Equipment, objectives and chest slots use the true variant here, unlike the local save.
		infos.Add("sEquipment", m_pGame.equipment.Serialize(true));
		infos.Add("sObjectives", m_pGame.objectives.SerializeProgress(true));
		
		infos.Add("sCardInfos", m_pGame.cardManager.SerializeInfos());
		infos.Add("sCardSlots", m_pGame.cardManager.SerializeSlots());
		infos.Add("sCardTiers", m_pGame.cardManager.SerializeTiers());
		
		infos.Add("sShuffleData", m_pGame.shuffleManager.SerializeStatus());
		
		infos.Add("sChestSlots", m_pGame.chestSlotManager.Serialize(true));
		
		infos.Add("sPlayerStatsData", m_playerStatsData.Serialize());
		
		infos.Add("aLevelEnds", SerializeLevelEnds());
		infos.Add("aClaimedLeaderboards", SerializeLeaderboardsClaimed(m_leaderboardsClaimed));
		infos.Add("aClaimedTreasureHuntLeaderboards", SerializeLeaderboardsClaimed(m_leaderboardsTreasureHuntClaimed));
		// Offline actions go as a dictionary, not as the string stored locally.
		infos.Add("aOfflineActions", m_pGame.offlineActions.ToDictionary(true));
		
		// Without a treasure hunt controller an empty string is sent.
		infos.Add("sTreasureHuntData", m_pGame.treasureHuntController != null ? m_pGame.treasureHuntController.GetTreasureHuntData() : string.Empty);
		infos.Add("sLastDebugLog", m_pGame.sLastDebugLog);
		
		return infos;
	}
	
	/// <summary>
	/// Returns true only when the id was new; a duplicate is ignored and returns false.
	/// </summary>
	public bool AddTuto(string sId)
	{
		if (!m_sTutos.Contains(sId))
		{
			m_sTutos.Add(sId);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Game-Specific : Called by the solver when tactics are unlocked.
	/// </summary>
	/// <param name="xMask">The mask to add.</param>
	public void CheckNewTactic(ref lwEnumFlag<Solver.Tactic> xMask)
	{
		// Only ORs in when some bit of xMask is not yet known. Example: known {A,B}, xMask {B,C}:
		// the AND gives {B}, which differs from xMask, so known becomes {A,B,C}. xMask itself is
		// not changed despite ref.
		if ((xMask & m_xSolveTacticsKnowMask) != xMask)
		{
			m_xSolveTacticsKnowMask |= xMask;
		}
	}
	
	/// <summary>
	/// Removes tactics from the known tactics mask.
	/// </summary>
	/// <param name="xMask">The mask to remove.</param>
	public void RemoveKnownTactic(lwEnumFlag<Solver.Tactic> xMask)
	{
		// AND with the complement clears only the bits set in xMask; other known tactics stay.
		m_xSolveTacticsKnowMask &= ~xMask;
	}
	
	/// <summary>
	/// Queues a level result; it is saved locally and sent in ToDictionary until removed.
	/// </summary>
	public void AddLevelEnd(GameContext.LevelEnd levelEnd)
	{
		m_offlineLevelEnds.Add(levelEnd);
	}
	
	/// <summary>
	/// Safe on an empty list; drops only the newest entry.
	/// </summary>
	public void RemoveLastLevelEnd()
	{
		int nLevelEndsCount = m_offlineLevelEnds.Count;
		if (nLevelEndsCount > 0)
		{
			m_offlineLevelEnds.RemoveAt(nLevelEndsCount - 1);
		}
	}
	
	public void RemoveAllLevelEnds()
	{
		m_offlineLevelEnds.Clear();
	}
	
	/// <summary>
	/// Each entry is turned into its own string; an empty list gives an empty array.
	/// </summary>
	public string[] SerializeLevelEnds()
	{
		try
		{
			string[] levelEnds = new string[m_offlineLevelEnds.Count];
			for (int i = 0; i < m_offlineLevelEnds.Count; i++)
			{
				levelEnds[i] = m_offlineLevelEnds[i].Serialize();
			}
			return levelEnds;		
		}
		catch (Exception e)
		{
			Debug.LogError("Serializing LevelEnds " + e.Message);
		}
		// On failure the result is one empty string, not an empty array, so the caller gets a
		// one-item JSON array.
		return new string[]{ string.Empty };
	}
	
	/// <summary>
	/// Rebuilds the list from a JSON array; input that is not an array leaves the list empty.
	/// </summary>
	public void DeserializeLevelEnds(string sData)
	{
		try
		{
			// Cleared first, so if parsing throws part way, entries added before the failure
			// remain and the rest are lost.
			m_offlineLevelEnds.Clear();
			
			List<object> list = lwJSON.Deserialize ( sData ) as List<object>;
			if (list != null)
			{
				for (int i = 0; i < list.Count; i++)
				{
					// Each array item goes through ToString before the LevelEnd string
					// constructor.
					GameContext.LevelEnd levelEnd = new GameContext.LevelEnd(list[i].ToString());
					m_offlineLevelEnds.Add(levelEnd);
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError("DeserializeLevelEnds " + e.Message + "\n\nData-" + sData);
		}
	}
	
	/// <summary>
	/// Appends a pending purchase; it stays until ClearPurchases or RemoveLastPurchase.
	/// </summary>
	public void AddPurchase(string sItemId, string sPaymentData, string sAdditionalData, int nMissingCoins)
	{
		Purchase purchase = new Purchase();
		purchase.sItemId = sItemId;
		purchase.sPaymentData = sPaymentData;
		purchase.sAdditionalData = sAdditionalData;
		purchase.nMissingCoins = nMissingCoins;
		m_purchases.Add(purchase);
	}
	
	public void ClearPurchases()
	{
		m_purchases.Clear();
	}
	
	/// <summary>
	/// Same pattern as SerializeLevelEnds, including the one-empty-string result on failure.
	/// </summary>
	public string[] SerializePurchases()
	{
		try
		{
			string[] purchases = new string[m_purchases.Count];
			for (int i = 0; i < m_purchases.Count; i++)
			{
				purchases[i] = m_purchases[i].Serialize();
			}
			return purchases;		
		}
		catch (Exception e)
		{
			Debug.LogError("Serializing Purchases " + e.Message);
		}
		return new string[]{ string.Empty };
	}
	
	/// <summary>
	/// Clears then parses; a bad item stops the loop and keeps the purchases read so far.
	/// </summary>
	public void DeserializePurchases(string sData)
	{
		try
		{
			m_purchases.Clear();
			
			List<object> list = lwJSON.Deserialize ( sData ) as List<object>;
			if (list != null)
			{
				for (int i = 0; i < list.Count; i++)
				{
					Purchase purchase = new Purchase();
					purchase.Deserialize(list[i].ToString());
					m_purchases.Add(purchase);
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError("DeserializePurchases " + e.Message + "\n\nData-" + sData);
		}
	}
	
	/// <summary>
	/// Newest purchase, or null when there are none.
	/// </summary>
	public Purchase GetLastPurchase()
	{
		if (m_purchases.Count > 0)
		{
			return m_purchases[m_purchases.Count - 1];
		}
		return null;
	}
	
	public void RemoveLastPurchase()
	{
		if (m_purchases.Count > 0)
		{
			m_purchases.RemoveAt(m_purchases.Count - 1);
		}
	}
	
	/// <summary>
	/// Records a claimed leaderboard reward by leaderboard and pool id.
	/// </summary>
	public void AddLeaderboardClaimed(int nLeaderboardId, int nPoolId)
	{
		LeaderboardClaimed claimed = new LeaderboardClaimed();
		claimed.nLeaderboardId = nLeaderboardId;
		claimed.nPoolId = nPoolId;
		m_leaderboardsClaimed.Add(claimed);
	}
	
	/// <summary>
	/// Treasure hunt claims store the picture id as nLeaderboardId; nPoolId stays 0.
	/// </summary>
	public void AddTreasureHuntLeaderboardClaimed(int nBigPictureId)
	{
		LeaderboardClaimed claimed = new LeaderboardClaimed();
		claimed.nLeaderboardId = nBigPictureId;
		m_leaderboardsTreasureHuntClaimed.Add(claimed);
	}
	
	/// <summary>
	/// Clears both claim lists together.
	/// </summary>
	public void ClearLeaderboardsClaimed()
	{
		m_leaderboardsClaimed.Clear();
		m_leaderboardsTreasureHuntClaimed.Clear();
	}
	
	/// <summary>
	/// Serializes the given list, so the same helper serves both claim lists.
	/// </summary>
	public string[] SerializeLeaderboardsClaimed(List<LeaderboardClaimed> leaderboardsClaimed)
	{
		try
		{
			string[] leaderboards = new string[leaderboardsClaimed.Count];
			for (int i = 0; i < leaderboardsClaimed.Count; i++)
			{
				leaderboards[i] = leaderboardsClaimed[i].Serialize();
			}
			return leaderboards;		
		}
		catch (Exception e)
		{
			Debug.LogError("Serializing LeaderboardsClaimed " + e.Message);
		}
		return new string[]{ string.Empty };
	}
	
	/// <summary>
	/// Fills the given list in place after clearing it.
	/// </summary>
	public void DeserializeLeaderboardsClaimed(string sData, List<LeaderboardClaimed> leaderboardsClaimed)
	{
		try
		{
			leaderboardsClaimed.Clear();
			
			List<object> list = lwJSON.Deserialize ( sData ) as List<object>;
			if (list != null)
			{
				for (int i = 0; i < list.Count; i++)
				{
					LeaderboardClaimed claimed = new LeaderboardClaimed();
					claimed.Deserialize(list[i].ToString());
					leaderboardsClaimed.Add(claimed);
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError("DeserializeLbClaimed " + e.Message + "\n\nData-" + sData);
		}
	}
	
	/// <summary>
	/// No-op when empty.
	/// </summary>
	public void RemoveLastLeaderboardClaimed()
	{
		if (m_leaderboardsClaimed.Count > 0)
		{
			m_leaderboardsClaimed.RemoveAt(m_leaderboardsClaimed.Count - 1);
		}
	}
	
	public void RemoveLastTreasureHuntLeaderboardClaimed()
	{
		if (m_leaderboardsTreasureHuntClaimed.Count > 0)
		{
			m_leaderboardsTreasureHuntClaimed.RemoveAt(m_leaderboardsTreasureHuntClaimed.Count - 1);
		}
	}
	
	/// <summary>
	/// Constant, whatever the device.
	/// </summary>
	public static ClientPlatform GetClientPlatform()
	{
		return ClientPlatform.GooglePlay;
	}
	
	public void OnPlayerRatesApplication()
	{
		m_bHasRatedTheGame = true;
	}
	
	/// <summary>
	/// Example: 40 grids played and offset 10 set the next prompt count to 50.
	/// </summary>
	public void OnPlayerPostponeApplicationRating(uint offset)
	{
		m_nNextGameCountForNextRatePrompt = m_playerStatsData.m_nGridsPlayed + offset;
	}
	
	/// <summary>
	/// One pending purchase, written as four fields joined by "###".
	/// </summary>
	public class Purchase
	{
		private const string SEPARATOR = "###";
		
		public string sItemId;
		public string sPaymentData;
		public string sAdditionalData;
		public int nMissingCoins;
		
		// === CONSTRUCTOR ===
		public Purchase()
		{
		}
		
		// === PUBLIC METHODS ===
		public string Serialize()
		{
			// Example: item "x", payment "p", extra "e", 5 coins gives "x###p###e###5".
			return sItemId + SEPARATOR + sPaymentData + SEPARATOR + sAdditionalData + SEPARATOR + nMissingCoins;
		}
		
		public void Deserialize(string sData)
		{
			// StringSplitOptions.None keeps empty fields, so positions stay fixed even when a
			// field is empty.
			string[] datas = sData.Split(new string[] {SEPARATOR}, StringSplitOptions.None);
			sItemId = datas[0];
			sPaymentData = datas[1];
			// The third and fourth fields are optional; when absent, sAdditionalData and
			// nMissingCoins keep their current values. A string with no separator throws at
			// datas[1].
			if (datas.Length > 2)
			{
				sAdditionalData = datas[2];
				if (datas.Length > 3)
				{
					// A non-numeric coin field becomes 0.
					nMissingCoins = lwParseTools.ParseIntSafe(datas[3], 0);
				}
			}
		}
	}
	
	/// <summary>
	/// One claimed leaderboard, written as "id###pool".
	/// </summary>
	public class LeaderboardClaimed
	{
		private const string SEPARATOR = "###";
		
		public int nLeaderboardId;
		public int nPoolId;
		
		// === CONSTRUCTOR ===
		public LeaderboardClaimed()
		{
		}
		
		// === PUBLIC METHODS ===
		public string Serialize()
		{
			// Example: id 12 and pool 3 give "12###3".
			return nLeaderboardId + SEPARATOR + nPoolId;
		}
		
		public void Deserialize(string sData)
		{
			// Splits at the first separator only; with none, both fields keep their current
			// values.
			int nSeparatorIndex = sData.IndexOf(SEPARATOR);
			if (nSeparatorIndex != -1)
			{
				nLeaderboardId = lwParseTools.ParseIntSafe(sData.Substring(0, nSeparatorIndex), 0);
				// The pool id starts right after the three-character separator.
				nPoolId = lwParseTools.ParseIntSafe(sData.Substring(nSeparatorIndex + SEPARATOR.Length), 0);
			}
		}
	}
	
	private static string GetUniqueDeviceId()
	{
		// Unity's device identifier; Reset appends a timestamp to it.
		return SystemInfo.deviceUniqueIdentifier;
	}
	
	/// <summary>
	/// Returns the live list, not a copy, so changes by the caller affect the save.
	/// </summary>
	public List<string> SerializeTutos()
	{
		return m_sTutos;
	}
	
	public void DeserializeTutos(string sData)
	{
		try
		{
			// Input that is not a JSON array becomes null, and the list overload then just clears.
			DeserializeTutos(lwJSON.Deserialize(sData) as List<object>);
		}
		catch (Exception e)
		{
			Debug.LogError("DeserializeTutos " + e.Message + "\n\nData-" + sData);
		}
	}
	
	/// <summary>
	/// Clears the current list and adds each item as a string.
	/// </summary>
	public void DeserializeTutos(List<object> list)
	{
		m_sTutos.Clear();
		if (list != null)
		{
			for (int i = 0; i < list.Count; i++)
			{
				m_sTutos.Add(list[i].ToString());
			}
		}		
	}
	
	/// <summary>
	/// Rebuilds the mask from stored booleans; index i maps to tactic bit i.
	/// </summary>
	private void DeserializeKnownTactics(bool[] bKnownTactics)
	{
		try
		{
			// Starts from an all-false mask, so only true entries in the array are known. The
			// fallback in Load is the startTactics array, so a missing key restores the starting
			// set.
			m_xSolveTacticsKnowMask = new lwEnumFlag<Solver.Tactic>(false);
			for (int i = 0; i < bKnownTactics.Length; i++)
			{
				// If the array is longer than the mask allows and this throws, the bits set so far
				// are kept and the error is logged.
				m_xSolveTacticsKnowMask[i] = bKnownTactics[i];
			}
		}
		catch (Exception e)
		{
			Debug.LogError(e.Message + "\n\nData Size-" + (bKnownTactics != null ? bKnownTactics.Length : 0));
		}
	}
	
	// Treasure hunt unlock status.
	public bool IsTreasureHuntUnlocked()
	{
		// All three must hold: the server allows it, an unlock time is set, and that time has
		// passed.
		return m_bMultiAvailableFromServer &&
			m_nTreasureHuntUnlockTime > 0U &&
				m_nTreasureHuntUnlockTime <= lwTools.GetTimeSinceUnixEpoch(false);
	}
	
	public uint GetRemainingTimeBeforeTHUnlock()
	{
		uint now = lwTools.GetTimeSinceUnixEpoch(false);
		// Example: unlock at 1000 and now 940 returns 60; a past or zero unlock time returns 0.
		if (m_nTreasureHuntUnlockTime > 0U && m_nTreasureHuntUnlockTime > now)
		{
			return m_nTreasureHuntUnlockTime - now;
		}
		return 0U;
	}
}

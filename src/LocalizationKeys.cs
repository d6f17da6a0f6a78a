/*
 * Stores the string identifiers for the game's displayed texts, grouped under Inspector headers
 * for time units, shared messages, notifications, tutorial errors, rarity and brick effects, shop
 * and treasure hunt. Plain string fields are returned unchanged by read-only properties.
 * Enum-keyed tables built on lwEnumArray are read through lookup methods that index by a game
 * enum. Shop keys sit in arrays read by position, with an empty-string result past the end.
 * Nothing is translated here: every member hands back an identifier, and turning it into display
 * text is left to the caller.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Localization Keys", menuName = "Selrenia/Localization/Keys")]
public class LocalizationKeys : ScriptableObject {

	// Time
	[Header("Time")]
	[SerializeField] private TimeUnitTextArray m_timeUnitsLongTexts;
	/// <summary>
	/// Short time-unit forms, one per TimeUnitTextId value, kept as a separate table and read
	/// through timeUnitShortTexts.
	/// </summary>
	[SerializeField] private TimeUnitTextArray m_timeUnitShortTexts;

	// Shared
	[Header("Shared")]
	[SerializeField] private string m_popupConfirmQuitMessage;
	[SerializeField] private string m_onlineErrorMessage;
	[SerializeField] private string m_buyButtonLabel;
	/// <summary>
	/// Two Facebook keys, one for the login prompt and one for the logged-in state, each exposed by
	/// its own property.
	/// </summary>
	[SerializeField] private string m_facebookLoginMessage;
	[SerializeField] private string m_facebookLoggedMessage;

	// Notifications
	[Header("Notifications")]
	[SerializeField] private string m_notifChestAvailableTitle;
	/// <summary>
	/// Notification texts come in title and description pairs, and each field has a property with
	/// the same name minus the m_ prefix.
	/// </summary>
	[SerializeField] private string m_notifChestAvailableDesc;
	[SerializeField] private string m_notifShuffleAvailableTitle;
	[SerializeField] private string m_notifShuffleAvailableDesc;
	[SerializeField] private string m_notifNewQuestTitle;
	[SerializeField] private string m_notifNewQuestDesc;
	[SerializeField] private string m_notifHasQuestTitle;
	[SerializeField] private string m_notifHasQuestDesc;
	[SerializeField] private string m_notifDailyAvailableTitle;
	[SerializeField] private string m_notifDailyAvailableDesc;


	// Tutorial
	[Header("Tutorial")]
	[SerializeField] private string m_tutoErrorDeltaZero;
	/// <summary>
	/// Tutorial error keys hold one key per error case, and callers choose which one applies; this
	/// asset only returns the stored identifier.
	/// </summary>
	[SerializeField] private string m_tutoErrorRandomWithPossibility;
	[SerializeField] private string m_tutoErrorRandomWithoutPossibility;
	[SerializeField] private string m_tutoErrorInvisible;
	[SerializeField] private string m_tutoErrorInvisibleOneBlock;
	[SerializeField] private string m_tutoErrorWrongSize;
	[SerializeField] private string m_tutoErrorDeltaOne;
	[SerializeField] private string m_tutoErrorOverFill;

	/// <summary>
	/// Help text key for the colour button, kept apart from the tutorial error keys above.
	/// </summary>
	[SerializeField] private string m_tutoHelpColorButton;

	// Specifics
	[Header("Specifics")]
	[SerializeField] private ChestRarityTextArray m_chestRarityTexts;
	/// <summary>
	/// Two tables share the GameInventory.Card enum: singular here and plural in the next field,
	/// and GetCardRarityLocalizedKey(card, isPlural) chooses between them.
	/// </summary>
	[SerializeField] private CardRarityTextArray m_cardRarityTexts;
	[SerializeField] private CardRarityTextArray m_cardRarityPluralTexts;
	/// <summary>
	/// Keyed by CardAsset.Quality rather than GameInventory.Card, and read only by the
	/// single-argument GetCardRarityLocalizedKey overload.
	/// </summary>
	[SerializeField] private CardAssetRarityTextArray m_cardAssetRarityTexts;
	[SerializeField] private DifficultyDisplayTextArray m_cardDifficultyTexts;
	
	/// <summary>
	/// Brick reveal keys, one per reveal pattern plus a default, each exposed by a property with
	/// the same name minus the m_ prefix.
	/// </summary>
	[SerializeField] private string m_brickRevealDefault;
	[SerializeField] private string m_brickRevealColumn;
	[SerializeField] private string m_brickRevealColumnFull;
	[SerializeField] private string m_brickRevealRow;
	[SerializeField] private string m_brickRevealRowFull;
	[SerializeField] private string m_brickRevealSquare;
	[SerializeField] private string m_brickRevealRandom;
	[SerializeField] private string m_brickRevealI;
	[SerializeField] private string m_brickRevealH;
	[SerializeField] private string m_brickRevealCrossA;
	[SerializeField] private string m_brickRevealCrossB;
	[SerializeField] private string m_brickRevealDiagA;
	[SerializeField] private string m_brickRevealDiagB;
	/// <summary>
	/// Shield error keys are split by count: one for a single shield and one for two or more, and
	/// the caller picks which to show.
	/// </summary>
	[SerializeField] private string m_brickShieldOneError;
	[SerializeField] private string m_brickShieldTwoPlusError;
	[SerializeField] private string m_brickSpeedMessage;

	/// <summary>
	/// An initializer like this only fills a newly created asset, because once the asset is saved,
	/// Unity restores the serialized Inspector value in its place on load.
	/// </summary>
	[SerializeField] private string m_sComingSoon = "str_coming_soon";

	// Shop
	[Header("Shop")]
	[SerializeField] private string[]		            m_shopGemTexts;
	/// <summary>
	/// Shop pack keys are stored by position, with one array per currency: gems above, coins here
	/// and tickets next. The GetShop...LocalizedKey methods read them by index.
	/// </summary>
	[SerializeField] private string[]		            m_shopCoinTexts;
	[SerializeField] private string[]				    m_shopTicketTexts;
	[SerializeField] private string				        m_shopCoinsDoublerText;
	[SerializeField] private string				        m_shopPremiumShuffleText;
    /// <summary>
    /// Keys for the two ad failure messages: no ad available to display, and an ad that was not
    /// displayed.
    /// </summary>
    [SerializeField] private string                     m_adsNoAdToDisplayMessage;
    [SerializeField] private string                     m_adsNoAdDisplayedMessage;
    [SerializeField] private string                     m_shopThanksForBuyingMessage;

    // Treasure Hunt
    [Header("Treasure Hunt")]
    [SerializeField]private string m_sRewardTitleTextId = "str_th_reward_title";
    /// <summary>
    /// Treasure hunt keys start from fixed identifiers, but an edited asset may hold other values,
    /// so read them through the properties.
    /// </summary>
    [SerializeField]private string m_sRewardSubTitleTextId = "str_th_reward_subtitle";
    /// <summary>
    /// Singular variant of the reward subtitle, and the caller chooses between this and the plural
    /// one above.
    /// </summary>
    [SerializeField]private string m_sRewardSubTitleSingularTextId = "str_th_reward_subtitle_singular";
    [SerializeField]private string m_sNoRewardTitleTextId = "str_th_reward_noReward_title";
    [SerializeField]private string m_sAlreadyLockedTextId = "str_th_already_locked";
    [SerializeField]private string m_sNetErrorTextId = "str_th_net_error";
    [SerializeField]private string m_sFoundItemValueTextId = "str_th_youfound_value";
    [SerializeField]private string m_sRemainingItemValueTextId = "str_th_whatsLeft";
    [SerializeField]private string m_sFoundItemTextId = "str_th_youfound";
    [SerializeField]private string m_sFoundTextId = "str_th_found";
    [SerializeField]private string m_sLockContinueTextId = "str_th_lock_continue";
    [SerializeField]private string m_sInfoNewThTextId = "str_thinfo_newTh";
    [SerializeField]private string m_sInfoPercentFoundTextId = "str_thinfo_percentFind";
    [SerializeField]private string m_sInfoPlayerFoundTextId = "str_thinfo_playerFind";
    /// <summary>
    /// Treasure names and descriptions are two separate tables keyed by TreasureType, read by
    /// GetTreasureTypeNameTextId and GetTreasureDescTextId.
    /// </summary>
    [SerializeField]private TreasureTypeNameArray m_sTreasureTypeTextIds;
    [SerializeField]private TreasureTypeNameArray m_sTreasureDescTextIds;
    [SerializeField]private string m_sTHUnlockTime = "str_th_timerLock";
    /// <summary>
    /// Holds seven unlock-wait keys by default, but the length can be changed in the Inspector, so
    /// read the count from the array rather than assuming seven.
    /// </summary>
    [SerializeField]private string[] m_sTHUnlockWaitDescIds = new string[] {"str_th_unlockWait_01", "str_th_unlockWait_02", "str_th_unlockWait_03", "str_th_unlockWait_04", "str_th_unlockWait_05", "str_th_unlockWait_06", "str_th_unlockWait_07"};
    [SerializeField]private string m_sCrossBorder = "str_th_crossBorder";
    [SerializeField]private string m_sThNoGridTitle = "str_th_restartSoon_title";
    [SerializeField]private string m_sThNoGridDesc = "str_th_restartSoon_desc";           

    //////////////////////////////////////////////////////////////////////////
	[System.Serializable]
	private class TimeUnitTextArray : lwEnumArray<lwLanguageManager.TimeUnitTextId, string> { }
	/// <summary>
	/// Built with lwEnumArray.ToArray on every read, giving callers a plain string array instead of
	/// the enum-keyed container.
	/// </summary>
	public string[] timeUnitLongTexts {
		get { return m_timeUnitsLongTexts.ToArray(); }
	}
	public string[] timeUnitShortTexts {
		get { return m_timeUnitShortTexts.ToArray(); }
	}

	public string popupConfirmQuitMessage { get { return m_popupConfirmQuitMessage; } }
	public string onlineErrorMessage { get { return m_onlineErrorMessage; } }
	public string buyButtonLabel { get { return m_buyButtonLabel; } }

	public string facebookLoginMessage { get { return m_facebookLoginMessage; } }
	public string facebookLoggedMessage { get { return m_facebookLoggedMessage; } }

	/// <summary>
	/// On a fresh asset this returns the initializer key; afterwards it returns whatever the asset
	/// has serialized.
	/// </summary>
	public string sComingSoon {get{ return m_sComingSoon; }}

	/// <summary>
	/// Notification properties come in title and description pairs covering chest, shuffle, new
	/// quest, has-quest and daily.
	/// </summary>
	public string notifChestAvailableTitle { get { return m_notifChestAvailableTitle; } }
	public string notifChestAvailableDesc { get { return m_notifChestAvailableDesc; } }
	public string notifShuffleAvailableTitle { get { return m_notifShuffleAvailableTitle; } }
	public string notifShuffleAvailableDesc { get { return m_notifShuffleAvailableDesc; } }
	public string notifNewQuestTitle {get{return m_notifNewQuestTitle;}}
	public string notifNewQuestDesc {get{return m_notifNewQuestDesc;}}
	public string notifHasQuestTitle {get{return m_notifHasQuestTitle;}}
	public string notifHasQuestDesc {get{return m_notifHasQuestDesc;}}
	public string notifDailyAvailableTitle {get{return m_notifDailyAvailableTitle;}}
	public string notifDailyAvailableDesc {get{return m_notifDailyAvailableDesc;}}

	public string tutoErrorDeltaZero { get { return m_tutoErrorDeltaZero; } }
	public string tutoErrorRandomWithPossibility { get { return m_tutoErrorRandomWithPossibility; } }
	public string tutoErrorRandomWithoutPossibility { get { return m_tutoErrorRandomWithoutPossibility; } }
	public string tutoErrorInvisible { get { return m_tutoErrorInvisible; } }
	public string tutoErrorInvisibleOneBlock { get { return m_tutoErrorInvisibleOneBlock; } }
	public string tutoErrorWrongSize { get { return m_tutoErrorWrongSize; } }
	public string tutoErrorDeltaOne { get { return m_tutoErrorDeltaOne; } }
	public string tutoErrorOverFill { get { return m_tutoErrorOverFill; } }

	public string tutoHelpColorButton { get { return m_tutoHelpColorButton; } }

	/// <summary>
	/// The empty concrete subclass gives Unity's serializer a non-generic type to store for the
	/// chest table field.
	/// </summary>
	[System.Serializable]
	private class ChestRarityTextArray : lwEnumArray<GameInventory.Chest, string> { }
	/// <summary>
	/// Returns the key stored for this chest value in the enum-keyed table, with no fallback
	/// applied here.
	/// </summary>
	public string GetChestRarityLocalizedKey(GameInventory.Chest chest) {
		return m_chestRarityTexts[chest];
	}

	[System.Serializable]
	private class CardRarityTextArray : lwEnumArray<GameInventory.Card, string> { }
	/// <summary>
	/// isPlural picks the table and the card value picks the entry; for example, isPlural true
	/// reads m_cardRarityPluralTexts[card].
	/// </summary>
	public string GetCardRarityLocalizedKey(GameInventory.Card card, bool isPlural) {
		return isPlural ? m_cardRarityPluralTexts[card] : m_cardRarityTexts[card];
	}

	[System.Serializable]
	private class CardAssetRarityTextArray : lwEnumArray<CardAsset.Quality, string> { }
	/// <summary>
	/// This overload takes CardAsset.Quality and reads m_cardAssetRarityTexts, a table separate
	/// from the two GameInventory.Card tables.
	/// </summary>
	public string GetCardRarityLocalizedKey(CardAsset.Quality card) {
		return m_cardAssetRarityTexts[card];
	}

	[System.Serializable]
	private class DifficultyDisplayTextArray : lwEnumArray<CardAsset.DifficultyDisplay, string> { }
	/// <summary>
	/// Returns the display key for a difficulty value from the DifficultyDisplay-keyed table.
	/// </summary>
	public string GetCardDifficultyLocalizedKey(CardAsset.DifficultyDisplay difficulty) {
		return m_cardDifficultyTexts[difficulty];
	}

	public string brickRevealDefault {get{return m_brickRevealDefault;}}
	public string brickRevealColumn {get{return m_brickRevealColumn;}}
	public string brickRevealColumnFull {get{return m_brickRevealColumnFull;}}
	public string brickRevealRow {get{return m_brickRevealRow;}}
	public string brickRevealRowFull {get{return m_brickRevealRowFull;}}
	public string brickRevealSquare {get{return m_brickRevealSquare;}}
	public string brickRevealRandom {get{return m_brickRevealRandom;}}
	public string brickRevealI {get{return m_brickRevealI;}}
	public string brickRevealH {get{return m_brickRevealH;}}
	public string brickRevealCrossA {get{return m_brickRevealCrossA;}}
	public string brickRevealCrossB {get{return m_brickRevealCrossB;}}
	public string brickRevealDiagA {get{return m_brickRevealDiagA;}}
	public string brickRevealDiagB {get{return m_brickRevealDiagB;}}
	public string brickShieldOneError {get{return m_brickShieldOneError;}}
	public string brickShieldTwoPlusError {get{return m_brickShieldTwoPlusError;}}
	public string brickSpeedMessage {get{ return m_brickSpeedMessage;}}



	//shop
	public string GetShopGemsLocalizedKey(int index) {
		// Only the upper bound is checked. With three gem keys, indices 0 to 2 return a key, while
		// index 3 or higher returns string.Empty.
		if (index < m_shopGemTexts.Length) {
			return m_shopGemTexts[index];
		}
		return string.Empty;
	}
	public string GetShopCoinsLocalizedKey(int index) {
		// Same bounded lookup for coin packs: an index at or past the array length returns
		// string.Empty instead of throwing.
		if (index < m_shopCoinTexts.Length) {
			return m_shopCoinTexts[index];
		}
		return string.Empty;
	}
	public string GetShopTicketsLocalizedKey(int index) {
		// Same bounded lookup for ticket packs, also returning string.Empty past the end.
		if (index < m_shopTicketTexts.Length) {
			return m_shopTicketTexts[index];
		}
		return string.Empty;
	}
	public string shopCoinsDoubler {
		get { 
			return m_shopCoinsDoublerText;
		}
	}

	public string shopPremiumShuffle {
		get { 
			return m_shopPremiumShuffleText;
		}
	}

    public string adsNoAdToDisplayMessage { get { return m_adsNoAdToDisplayMessage; } }
    public string adsNoAdDisplayedMessage { get { return m_adsNoAdDisplayedMessage; } }
	public string shopThanksForBuyingMessage { get { return m_shopThanksForBuyingMessage; } }

	// Treasure Hunt!
	public string sRewardTitleTextId {get{return m_sRewardTitleTextId;}}
	public string sRewardSubTitleTextId {get{return m_sRewardSubTitleTextId;}}
	public string sRewardSubTitleSingularTextId {get{return m_sRewardSubTitleSingularTextId;}}
    public string sNoRewardTitleTextId { get{ return m_sNoRewardTitleTextId;}}
	public string sAlreadyLockedTextId {get{return m_sAlreadyLockedTextId;}}
	public string sNetErrorTextId {get{return m_sNetErrorTextId;}}
	public string sFoundItemValueTextId {get{return m_sFoundItemValueTextId;}}
	public string sRemainingItemValueTextId {get{return m_sRemainingItemValueTextId;}}
	public string sFoundItemTextId {get{return m_sFoundItemTextId;}}
	public string sFoundTextId {get{return m_sFoundTextId;}}
	public string sLockContinueTextId {get{return m_sLockContinueTextId;}}
	public string sInfoNewThTextId {get{return m_sInfoNewThTextId;}}
	public string sInfoPercentFoundTextId {get{return m_sInfoPercentFoundTextId;}}
	public string sInfoPlayerFoundTextId {get{return m_sInfoPlayerFoundTextId;}}
	/// <summary>
	/// Looks up the name key for a treasure type, while the description comes from a second table
	/// of the same TreasureTypeNameArray type.
	/// </summary>
	public string GetTreasureTypeNameTextId( TreasureType eType ) { return m_sTreasureTypeTextIds[ eType]; }
	public string GetTreasureDescTextId(TreasureType eType) {return m_sTreasureDescTextIds[eType]; }
	public string sTHUnlockTime {get{return m_sTHUnlockTime;}}
	/// <summary>
	/// Returns the serialized array itself, so element changes made through the result affect this
	/// loaded asset in memory.
	/// </summary>
	public string[] sTHUnlockWaitDescIds {get{return m_sTHUnlockWaitDescIds;}}
	public string sCrossBorder {get{return m_sCrossBorder;}}
	public string sThNoGridTitle {get{return m_sThNoGridTitle;}}
	public string sThNoGridDesc {get {return m_sThNoGridDesc;}}

	/// <summary>
	/// This one concrete subclass backs both the treasure name and treasure description tables,
	/// giving Unity a non-generic type to serialize.
	/// </summary>
	[System.Serializable]
	private class TreasureTypeNameArray : lwEnumArray<TreasureType, string> { }
}

/*
 * Holds the game's tuning values as public static fields with built-in defaults, and overrides
 * them from an XML configuration string. ReadString stores the A/B test group list and hands a
 * reader to ReadXmlReader. That method walks every element and, by element name, either reads one
 * attribute into a scalar or hands the reader to a nested struct. The struct then parses its own
 * attributes, or its child elements up to its closing tag. Most reads fall back to the value
 * currently held, so later passes or A/B groups layer on top of earlier ones. Two assets are
 * loaded lazily and cached, and a random cell-view preset can be picked from an asset array.
 */
using UnityEngine;
using System.Collections.Generic;

public static class GameParams
{
    public static uint   SHUFFLE_TIMER_SECONDS = 300;
    public static int    MAX_FREE_SHUFFLE = 5;
    public static int    FREE_SHUFFLE_COUNT = 1;
    public static int    GRID_CANCEL_DISTANCE = 2;
    public static float  GRID_CANCEL_DELAY = 0.2f;
    public static float  MISSCLICK_TOLERANCE = 0.2f;
    public static float  IDLE_TIME_DURATION = 10.0f;
    public static float  LONG_IDLE_TIME_DURATION = 60.0f;
    public static float  COLOR_THRESHOLD_LUMINANCE = 0.7f;
    public static float  STRIPED_COLORS_MORE_LIGHTER = 0.4f;
    public static float  STRIPED_COLORS_MORE_DARKER = 0.1f;
    public static int    GRID_MIN_SIZE_FOR_CELLSIZE = 8;
    public static bool   END_CLUE_INDIVIDUALLY = true;
    /// <summary>
    /// Always kept between 0 and 1, because the USE_SOLVER_TO_PLACE_BONUS reader clamps its ratio
    /// attribute: 1.4 becomes 1 and -0.2 becomes 0.
    /// </summary>
    public static float  USE_SOLVER_TO_PLACE_BONUS_RATIO = 0.0f;
    public static float  CONTINUE_TARGET = 0.75f;
    public static float  CONTINUE_TIME_ADDED = 30.0f;
    public static int    CONTINUE_BOMB_ADDED  = 3;
    public static bool   CONSIDER_PATTERNCELL_AS_FINISHED = false;
    public static float  DELAY_BETWEEN_DRAWING_TILES = 0.1f;
    /// <summary>
    /// Starts as three zeros. The COINSBAG_MULTIPLIERS element replaces the whole array with the
    /// parsed JSON list, so its length then follows the config.
    /// </summary>
    public static int[]  COINSBAG_MULTIPLIERS = new int[3];
    public static float  COMBO_MULTIPLIER = 0.1f;
    public static float  LAST_COLOR_FULL_MULTIPLIER = 2.0f;
    public static int    CARD_PRACTICES_START = 3;
    /// <summary>
    /// Empty until a MIN_CHESTS_FOR_NEW_CARDS element supplies a JSON array, which replaces it
    /// wholesale.
    /// </summary>
    public static int[]  MIN_CHESTS_FOR_NEW_CARDS = new int[0];
    public static int    BRICKS_BOMB_VALUE = 10;
    public static int    BRICKS_ICE_VALUE = 10;
    public static int    BRICKS_PATTERN_VALUE = 10;
    public static int    SHIELD_VALUE = 10;
    public static int    POWER_NOT_USED_VALUE = 10;
    public static int    TIMER_VALUE = 10;
    public static uint   SHOP_TIER_BUNDLE_DURATION = 24;
    public static uint   SHOP_STARTER_BUNDLE_DURATION = 72;
    public static float COINS_TO_GEMS = 0.5f;
    public static uint RATE_MY_APP_POPUP_FIRST_APPEARANCE = 20;
    public static float SHOP_AD_RARE_PROBABILTY = 0.1f;
    public static uint RATE_MY_APP_POPUP_GAME_PERIODICTY = 7;
    /// <summary>
    /// Set from the POWER_TRIGGER element, which falls back to Automatic when its value attribute
    /// is missing.
    /// </summary>
    public static GameEnums.PowerTriggertype POWER_TRIGGER_TYPE = GameEnums.PowerTriggertype.Automatic;
    public static int SHOP_AD_WAIT_DURATION = 240;
    public static float SHOP_NEW_CARD_PROBABILITY = 0.1f;
    public static int SHOP_CARD_COMMON_MAX_PURCHASES = 100;
    public static int SHOP_CARD_RARE_MAX_PURCHASES = 50;
    public static int SHOP_CARD_EPIC_MAX_PURCHASES = 10;

    /// <summary>
    /// The struct-typed settings below are plain value copies. Readers either assign a freshly
    /// built struct or call Init directly on the static field, which changes the stored value in
    /// place. Copying one into a local before calling Init would change only the copy.
    /// </summary>
    public static CellErrorParam        CELL_ERROR        = new CellErrorParam();
    public static TildeColorButtonParam TILDE_COLOR_BUTTON = new TildeColorButtonParam();
    /// <summary>
    /// Starts zeroed, with every array null. The SCORE_SYSTEM reader passes the current value as
    /// its default, so on the first read any absent numeric attribute stays 0 rather than taking
    /// the constants in Reset.
    /// </summary>
    public static ScoreSystemParam      SCORE_SYSTEM      = default(ScoreSystemParam);
    public static HelpDisplayParam      HELP_DISPLAY      = new HelpDisplayParam();

    /// <summary>
    /// Stays null until a TIPS element with a non-empty values attribute is read, and GetTipsId
    /// needs it set before it is called.
    /// </summary>
    public static List<TipParam> TIPS = null;

    public static DifficultyAdapter DIFFICULTY_ADAPTER = new DifficultyAdapter();

    public static BricksDifficultyDispersion BRICKS_DIFFICULTY_DISPERSION = new BricksDifficultyDispersion();
    public static GridBonusParam GRID_BONUS = new GridBonusParam();
    public static ScoreGoalParam SCORE_GOAL = new ScoreGoalParam();
    public static TimedLevelParam TIMED_LEVEL = new TimedLevelParam();
    public static LuckyAnimalParam LUCKY_ANIMAL = new LuckyAnimalParam();
    public static VoluntaryLoseParam VOLUNTARY_LOSE = new VoluntaryLoseParam();
    public static GridToleranceParam GRID_TOLERANCE = new GridToleranceParam();

    /// <summary>
    /// Group names the current config pass belongs to; ReadString sets it, and AB_TEST_GROUP blocks
    /// are applied only when their name is in it.
    /// </summary>
    private static string[]     s_sCurrentGroupList = null;

    private static ScoreConfig      s_scoreConfig = null;
    /// <summary>
    /// Loaded from element 1 of the LevelDesign_Assets array on first access and cached afterwards.
    /// If the lookup yields null, it is tried again on the next access.
    /// </summary>
    public static ScoreConfig scoreConfig
    {
        get
        {
            if (s_scoreConfig == null)
            {
                s_scoreConfig = lwAssetHolder.GetArrayAssetElement<ScoreConfig>("LevelDesign_Assets", 1);
            }
            return s_scoreConfig;
        }
    }

    private static LocalizationKeys  s_localizationKeys = null;
    /// <summary>
    /// Same lazy pattern as scoreConfig, using element 0 of the LocalizationKeys asset array.
    /// </summary>
    public static LocalizationKeys localizationKeys
    {
        get
        {
            if (s_localizationKeys == null)
            {
                s_localizationKeys = lwAssetHolder.GetArrayAssetElement<LocalizationKeys>("LocalizationKeys", 0);
            }
            return s_localizationKeys;
        }
    }

	/// <summary>
	/// Returns the ids of every tip whose unlock level is at or below nCompleteLevels, in TIPS
	/// order. With tips (3,1) and (7,5), passing 4 yields [3] and passing 5 yields [3,7]. TIPS must
	/// already be filled by ReadTips, because Count on a null list throws.
	/// </summary>
	static public List<int> GetTipsId(int nCompleteLevels)
	{
		List<int> result = new List<int>();

		for (int i = 0; i < TIPS.Count; ++i)
		{
			if (TIPS [i].nUnlockLevel <= nCompleteLevels)
				result.Add(TIPS [i].nTipId);
		}

		return result;
	}

    /// <summary>
    /// Entry point for a config pass. An omitted or null sGroupList means every AB_TEST_GROUP block
    /// is skipped.
    /// </summary>
    public static void ReadString(string sXml, string[] sGroupList = null)
    {
        // Stored before parsing so that AB_TEST_GROUP checks, including those in recursive subtree
        // reads, see this pass's groups.
        s_sCurrentGroupList = sGroupList;
        lwXmlReader xr = new lwXmlReader();

        // Parses and closes only when the reader accepts the string; otherwise every setting keeps
        // its current value.
        if (xr.Init(sXml))
        {
            ReadXmlReader(xr);
            xr.Close();
        }
    }

    /// <summary>
    /// Reads nodes until the reader is exhausted and dispatches each element by name; names not
    /// listed are ignored. Handlers that loop up to their own end tag consume their children, so
    /// the outer loop never sees those children. Handlers that only read attributes leave any
    /// children to be visited here next. Called recursively for selected A/B groups, and it uses
    /// whatever s_sCurrentGroupList was last set.
    /// </summary>
    public static void ReadXmlReader(lwXmlReader xr)
    {
        while (xr.Read())
        {
            if (xr.IsNodeElement())
            {
                switch (xr.Name)
                {
                    case "MAX_FREE_SHUFFLE":
                        // Most scalar cases pass the current value as the fallback, so a missing
                        // attribute leaves the setting unchanged.
                        MAX_FREE_SHUFFLE = xr.GetAttributeInt("value", GameParams.MAX_FREE_SHUFFLE);
                        break;

                    case "FREE_SHUFFLE_COUNT":
                        FREE_SHUFFLE_COUNT = xr.GetAttributeInt("value", FREE_SHUFFLE_COUNT);
                        break;

                    case "SHUFFLE_TIMER_SECONDS":
                        SHUFFLE_TIMER_SECONDS = xr.GetAttributeUint("value", SHUFFLE_TIMER_SECONDS);
                        break;

                    case "GRID_CANCEL_DISTANCE":
                        GRID_CANCEL_DISTANCE = xr.GetAttributeInt("value", GRID_CANCEL_DISTANCE);
                        break;

                    case "GRID_CANCEL_DELAY":
                        GRID_CANCEL_DELAY = xr.GetAttributeFloat("value", GRID_CANCEL_DELAY);
                        break;

                    case "MISSCLICK_TOLERANCE":
                        MISSCLICK_TOLERANCE = xr.GetAttributeFloat("value", MISSCLICK_TOLERANCE);
                        break;

                    case "GRID_MIN_SIZE_FOR_CELLSIZE":
                        GRID_MIN_SIZE_FOR_CELLSIZE = xr.GetAttributeInt("value", GRID_MIN_SIZE_FOR_CELLSIZE);
                        break;

                    case "END_CLUE_INDIVIDUALLY":
                        END_CLUE_INDIVIDUALLY = xr.GetAttributeBool("value", END_CLUE_INDIVIDUALLY);
                        break;

                    case "USE_SOLVER_TO_PLACE_BONUS":
                        // The attribute here is named ratio, not value, and the result is clamped
                        // to the 0 to 1 range.
                        USE_SOLVER_TO_PLACE_BONUS_RATIO = Mathf.Clamp01(xr.GetAttributeFloat("ratio", USE_SOLVER_TO_PLACE_BONUS_RATIO));
                        break;

                    case "RATE_MY_APP_POPUP":
                        // One element carries two attributes; either can be omitted independently.
                        RATE_MY_APP_POPUP_FIRST_APPEARANCE = xr.GetAttributeUint("first_appearance", RATE_MY_APP_POPUP_FIRST_APPEARANCE);
                        RATE_MY_APP_POPUP_GAME_PERIODICTY = xr.GetAttributeUint("periodicity", RATE_MY_APP_POPUP_GAME_PERIODICTY);

                        break;

                    case "CONTINUE_TARGET":
                        CONTINUE_TARGET = xr.GetAttributeFloat("value", GameParams.CONTINUE_TARGET);
                        break;

                    case "CONTINUE_TIME_ADDED":
                        CONTINUE_TIME_ADDED = xr.GetAttributeFloat("value", CONTINUE_TIME_ADDED);
                        break;

                    case "CONTINUE_BOMB_ADDED":
                        CONTINUE_BOMB_ADDED = xr.GetAttributeInt("value", CONTINUE_BOMB_ADDED);
                        break;

                    case "DELAY_BETWEEN_DRAWING_TILES":
                        DELAY_BETWEEN_DRAWING_TILES = xr.GetAttributeFloat("value", DELAY_BETWEEN_DRAWING_TILES);
                        break;

                    case "IDLE_TIME_DURATION":
                        IDLE_TIME_DURATION = xr.GetAttributeFloat("value", IDLE_TIME_DURATION);
                        break;

                    case "LONG_IDLE_TIME_DURATION":
                        LONG_IDLE_TIME_DURATION = xr.GetAttributeFloat("value", LONG_IDLE_TIME_DURATION);
                        break;

                    case "CELL_ERROR":
                        // Seeds a new struct from the current CELL_ERROR and lets it consume child
                        // elements up to the closing CELL_ERROR tag.
                        CELL_ERROR = new CellErrorParam(xr, CELL_ERROR);
                        break;

                    case "TILDE_COLOR_BUTTON":
                        // Reads only attributes of this element itself, so any children are left
                        // for the outer loop.
                        TILDE_COLOR_BUTTON = new TildeColorButtonParam(xr, TILDE_COLOR_BUTTON);
                        break;

                    case "COLOR_THRESHOLD_LUMINANCE":
                        COLOR_THRESHOLD_LUMINANCE = xr.GetAttributeFloat("value", COLOR_THRESHOLD_LUMINANCE);
                        break;

                    case "STRIPED_COLORS_MORE_LIGHTER":
                        STRIPED_COLORS_MORE_LIGHTER = xr.GetAttributeFloat("value", STRIPED_COLORS_MORE_LIGHTER);
                        break;

                    case "STRIPED_COLORS_MORE_DARKER":
                        STRIPED_COLORS_MORE_DARKER = xr.GetAttributeFloat("value", STRIPED_COLORS_MORE_DARKER);
                        break;

                    case "SCORE_SYSTEM":
                        // Rebuilds the score settings with the current value as the default. Its
                        // arrays are cloned before any attribute overrides them.
                        SCORE_SYSTEM = new ScoreSystemParam(xr, SCORE_SYSTEM);
                        break;

                    case "GRID_BONUS" :
                        GRID_BONUS = new GridBonusParam(xr, GRID_BONUS);
                        break;

                    case "HELP_DISPLAY":
                        // Writes straight into HELP_DISPLAY. The value passed is a copy taken
                        // before the block, so fields not present keep their previous values.
                        ReadHelpDisplay(ref xr, HELP_DISPLAY);
                        break;

                    case "TIPS":
                        // Replaces TIPS only when the element has a non-empty values attribute.
                        ReadTips(ref xr, TIPS);
                        break;

                    case "DIFFICULTY_ADAPTER":
                        // Reads COMEBACK, GAMEFLOW and COINS_GEMS_CONVERSION children until the
                        // closing DIFFICULTY_ADAPTER tag.
                        DIFFICULTY_ADAPTER.Init(ref xr);
                        break;

                    case "BRICKS_DIFFICULTY_DISPERSION":
                        // This reader falls back to fixed values, not current ones, so each
                        // occurrence resets missing attributes to 1 and 2.
                        BRICKS_DIFFICULTY_DISPERSION.Init(xr);
                        break;

                    case "SCORE_GOAL" :
                        SCORE_GOAL.Init(xr);
                        break;

                    case "VOLUNTARY_LOSE" :
                        VOLUNTARY_LOSE.Init(xr);
                        break;

                    case "GRID_TOLERANCE" :
                        GRID_TOLERANCE.Init(xr);
                        break;

                    case "TIMED_LEVEL" :
                        TIMED_LEVEL.Init(xr);
                        break;

                    case "LUCKY_ANIMAL" :
                        LUCKY_ANIMAL.Init(xr);
                        break;

                    case "SHOP_TIER_BUNDLE_DURATION" :
                        // Falls back to the fixed 24 rather than the current value, and casts the
                        // int read to uint.
                        SHOP_TIER_BUNDLE_DURATION = (uint)xr.GetAttributeInt("value", 24);
                        break;

                    case "STARTER_BUNDLE_DURATION" :
                        SHOP_STARTER_BUNDLE_DURATION = (uint)xr.GetAttributeInt("value", 72);
                        break;

                    case "ADS_CONFIG":
                        // The ads settings are handed over only on the first pass that reaches
                        // this element. Once the ads manager reports its params loaded, later
                        // ADS_CONFIG blocks are not deserialized.
                        AdsManager adsManager = lwSingletonMonoBehaviour<GameSingleton>.instance.adsManager;                       
                        if (!adsManager.IsGameParamsLoaded())
                        {
                            adsManager.Deserialize(xr.ReadSubtree());
                        }
                        break;

                    case "AB_TEST_GROUP":
                        // An A/B block is applied only when it has a non-empty name that appears
                        // in the group list from ReadString.
                        string  sGroupName = xr.GetAttribute("value", string.Empty);
                        if (s_sCurrentGroupList != null && !string.IsNullOrEmpty(sGroupName) && System.Array.IndexOf(s_sCurrentGroupList, sGroupName) >= 0)
                        {
                            // The matching block's children are parsed by a recursive call on a
                            // subtree reader, so any setting element inside it overrides the value
                            // read so far.
                            lwXmlReader xrGroupSubTree = xr.ReadSubtree();
                            ReadXmlReader(xrGroupSubTree);
                        }
                        else
                        {
                            // Otherwise nodes are consumed until the first AB_TEST_GROUP end tag,
                            // so settings inside a non-matching group never reach the switch.
                            while (xr.Read() && (xr.GetNodeType() != lwXmlReader.lwXmlNodeType.EndElement || xr.Name != "AB_TEST_GROUP"))
                            {
                            }
                        }
                        break;

                    case "COMBO_MULTIPLIER":
                        COMBO_MULTIPLIER = xr.GetAttributeFloat("value", COMBO_MULTIPLIER);
                        break;

                    case "BRICKS_BOMB_VALUE":
                        BRICKS_BOMB_VALUE = xr.GetAttributeInt("value", BRICKS_BOMB_VALUE);
                        break;
                    case "BRICKS_ICE_VALUE":
                        BRICKS_ICE_VALUE = xr.GetAttributeInt("value", BRICKS_ICE_VALUE);
                        break;
                    case "BRICKS_PATTERN_VALUE":
                        BRICKS_PATTERN_VALUE = xr.GetAttributeInt("value", BRICKS_PATTERN_VALUE);
                        break;
                    case "SHIELD_VALUE":
                        SHIELD_VALUE = xr.GetAttributeInt("value", SHIELD_VALUE);
                        break;
                    case "POWER_NOT_USED_VALUE":
                        POWER_NOT_USED_VALUE = xr.GetAttributeInt("value", POWER_NOT_USED_VALUE);
                        break;
                    case "TIMER_VALUE":
                        TIMER_VALUE = xr.GetAttributeInt("value", TIMER_VALUE);
                        break;
                    case "COINSBAG_MULTIPLIERS":
                        // The value attribute holds a JSON array, for example [1,2,5], which
                        // becomes the int array {1,2,5}.
                        string JSON = xr.GetAttribute("value", string.Empty);
                        List<object> list = lwJSON.Deserialize(JSON) as List<object>;
                        COINSBAG_MULTIPLIERS = lwDicTools.GetValueListAsIntArray(list);
                        break;

                    case "POWER_TRIGGER":
                        // The fallback here is Automatic, not the current value.
                        POWER_TRIGGER_TYPE = xr.GetAttributeEnum<GameEnums.PowerTriggertype>("value", GameEnums.PowerTriggertype.Automatic);
                        break;
                    case "LAST_COLOR_MULTIPLIER":
                        // The element name LAST_COLOR_MULTIPLIER differs from the field name.
                        LAST_COLOR_FULL_MULTIPLIER = xr.GetAttributeFloat("value", GameParams.LAST_COLOR_FULL_MULTIPLIER);
                        break;

                    case "MIN_CHESTS_FOR_NEW_CARDS":
                        string JSONMinChests = xr.GetAttribute("value", string.Empty);
                        List<object> listMinChests = lwJSON.Deserialize(JSONMinChests) as List<object>;
                        MIN_CHESTS_FOR_NEW_CARDS = lwDicTools.GetValueListAsIntArray(listMinChests);
                        break;

                    case "COINS_GEMS_CONVERSION":
                        // Also settable from inside a DIFFICULTY_ADAPTER block; whichever element
                        // is read last wins. Both fall back to 0.5 when the attribute is missing.
                        COINS_TO_GEMS = xr.GetAttributeFloat("value", 0.5f);
                        break;

                    case "SHOP_AD_RARE_PROBABILTY":
                        SHOP_AD_RARE_PROBABILTY = xr.GetAttributeFloat("value", 0.1f);
                        break;

                    case "CARD_PRACTICES_START" :
                        CARD_PRACTICES_START = xr.GetAttributeInt("value", CARD_PRACTICES_START);
                        break;

                    case "SHOP_AD_WAIT_DURATION" :
                        SHOP_AD_WAIT_DURATION = xr.GetAttributeInt("value", SHOP_AD_WAIT_DURATION);
                        break;

                    case "SHOP_NEW_CARD_PROBABILITY" :
                        SHOP_NEW_CARD_PROBABILITY = xr.GetAttributeFloat("value", SHOP_NEW_CARD_PROBABILITY);
                        break;

                    case "SHOP_CARD_COMMON_MAX_PURCHASES" :
                        SHOP_CARD_COMMON_MAX_PURCHASES = xr.GetAttributeInt("value", SHOP_CARD_COMMON_MAX_PURCHASES);
                        break;

                    case "SHOP_CARD_RARE_MAX_PURCHASES" :
                        SHOP_CARD_RARE_MAX_PURCHASES = xr.GetAttributeInt("value", SHOP_CARD_RARE_MAX_PURCHASES);
                        break;

                    case "SHOP_CARD_EPIC_MAX_PURCHASES" :
                        SHOP_CARD_EPIC_MAX_PURCHASES = xr.GetAttributeInt("value", SHOP_CARD_EPIC_MAX_PURCHASES);
                        break;

                }
            }
        }
    }

    /// <summary>
    /// Null until RandomizeCellViewParameters has run.
    /// </summary>
    public static GridCellInitializer gridCellInitializeParams = null;

    /// <summary>
    /// Picks one preset uniformly from the GridCellInitParams asset array. Unity's integer
    /// Random.Range excludes its upper bound, so with 4 assets the index is 0 to 3.
    /// </summary>
    public static void RandomizeCellViewParameters()
    {
        int assetCount =  lwAssetHolder.GetAssetArrayCount("GridCellInitParams", false);
        int index = Random.Range(0, assetCount);

        gridCellInitializeParams = lwAssetHolder.GetArrayAssetElement<GridCellInitializer>("GridCellInitParams", index);
    }

    /// <summary>
    /// Consumes child elements up to the closing HELP_DISPLAY tag. MIN_TIME, MAX_TIME, BAD_MOVE and
    /// GOOD_MOVE each read an fValue attribute. When a default struct is given, a missing attribute
    /// keeps its value. Otherwise the constants 7, 20, -0.5 and 0.1 apply.
    /// </summary>
    private static void ReadHelpDisplay(ref lwXmlReader xr, HelpDisplayParam? defaultParam = null)
    {
        while (xr.Read() && (xr.NodeType != lwXmlReader.lwXmlNodeType.EndElement || xr.Name != "HELP_DISPLAY"))
        {
            if (xr.IsNodeElement())
            {
                switch (xr.Name)
                {
                    case "MIN_TIME":
                        HELP_DISPLAY.fMinTime = xr.GetAttributeFloat("fValue", defaultParam != null ? defaultParam.Value.fMinTime : 7.0f);
                        break;
                    case "MAX_TIME":
                        HELP_DISPLAY.fMaxTime = xr.GetAttributeFloat("fValue", defaultParam != null ? defaultParam.Value.fMaxTime : 20.0f);
                        break;
                    case "BAD_MOVE":
                        HELP_DISPLAY.fBadMove = xr.GetAttributeFloat("fValue", defaultParam != null ? defaultParam.Value.fBadMove : (-0.5f));
                        break;
                    case "GOOD_MOVE":
                        HELP_DISPLAY.fGoodMove = xr.GetAttributeFloat("fValue", defaultParam != null ? defaultParam.Value.fGoodMove : (0.1f));
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Rounds up after scaling. At the 0.5 rate, 5 coins give ceil(2.5) = 3 gems, 4 give 2, and 0
    /// gives 0.
    /// </summary>
    public static int ConvertCoinsToGems(int nCoins)
    {
        return Mathf.CeilToInt((float)nCoins * COINS_TO_GEMS);
    }

    /// <summary>
    /// Parses the values attribute as space-separated id-level pairs. For example "3-1 7-5" yields
    /// tips (3, level 1) and (7, level 5), in that order. A missing or empty attribute returns
    /// early and leaves TIPS as it was; otherwise TIPS is replaced.
    /// </summary>
    private static void ReadTips(ref lwXmlReader xr, List<TipParam> defaultList)
	{
		string sTipIds = xr.GetAttribute("values", null);
		if (string.IsNullOrEmpty(sTipIds))
			return;

		TIPS = new List<TipParam> ();

		// Consecutive spaces produce empty pieces; these split into a single part and are skipped
		// by the length check below.
		string[] idPerLevel = sTipIds.Split(new char[]{' '});
		for (int i = 0; i < idPerLevel.Length; ++i)
		{
			string[] idLevel = idPerLevel [i].Split (new char[]{'-'});
			// Pieces without a dash are ignored, and only the first two parts are used. int.Parse
			// throws FormatException when a part is not a number.
			if (idLevel.Length >= 2)
				TIPS.Add (new TipParam (int.Parse (idLevel [0]), int.Parse (idLevel [1])));
		}
	}

    /// <summary>
    /// Timings and settings for the cell-error feedback, read from child elements of CELL_ERROR.
    /// The float entries use an fValue attribute and the int entries use nValue.
    /// </summary>
    public struct CellErrorParam
    {
        public float fShakeDuration;
        public float fShakeAmplitude;
        public float fDelayAfterShake;
        public float fDelayAfterAnim;
        public float fFillCellDuration;
        public float fBlinkCellDuration;
        public int nBlinkCellFrequency;
        public int nCellAnimType;

        /// <summary>
        /// Starts from defaultParam when given, or from built-in constants otherwise, then lets
        /// Init override fields from the XML children. The reader must sit on the CELL_ERROR
        /// element so that Init stops at its end tag.
        /// </summary>
        public CellErrorParam(lwXmlReader xr, CellErrorParam? defaultParam = null)
        {
            fShakeDuration = defaultParam != null ? defaultParam.Value.fShakeDuration : 1.0f;
            fShakeAmplitude = defaultParam != null ? defaultParam.Value.fShakeAmplitude : 10.0f;
            fDelayAfterShake = defaultParam != null ? defaultParam.Value.fDelayAfterShake : 0.5f;
            fDelayAfterAnim = defaultParam != null ? defaultParam.Value.fDelayAfterAnim : 0.5f;
            fFillCellDuration = defaultParam != null ? defaultParam.Value.fFillCellDuration : 1.0f;
            fBlinkCellDuration = defaultParam != null ? defaultParam.Value.fBlinkCellDuration : 1.0f;
            nBlinkCellFrequency = defaultParam != null ? defaultParam.Value.nBlinkCellFrequency : 3;
            nCellAnimType = defaultParam != null ? defaultParam.Value.nCellAnimType : 1;
            Init(xr);
        }

        public void Init(lwXmlReader xr)
        {
            // Reads until the matching end tag or the end of input. A missing attribute keeps the
            // field's current value.
            while (xr.Read() && (xr.NodeType != lwXmlReader.lwXmlNodeType.EndElement || xr.Name != "CELL_ERROR"))
            {
                if (xr.IsNodeElement())
                {
                    switch (xr.Name)
                    {
                        case "SHAKE_DURATION" :
                            fShakeDuration = xr.GetAttributeFloat("fValue", fShakeDuration);
                            break;
                        case "SHAKE_AMPLITUDE" :
                            fShakeAmplitude = xr.GetAttributeFloat("fValue", fShakeAmplitude);
                            break;
                        case "DELAY_AFTER_SHAKE" :
                            fDelayAfterShake = xr.GetAttributeFloat("fValue", fDelayAfterShake);
                            break;
                        case "DELAY_AFTER_ANIM" :
                            fDelayAfterAnim = xr.GetAttributeFloat("fValue", fDelayAfterAnim);
                            break;
                        case "FILL_CELL_DURATION" :
                            fFillCellDuration = xr.GetAttributeFloat("fValue", fFillCellDuration);
                            break;
                        case "BLINK_CELL_DURATION" :
                            fBlinkCellDuration = xr.GetAttributeFloat("fValue", fBlinkCellDuration);
                            break;
                        case "BLINK_CELL_FREQUENCY" :
                            nBlinkCellFrequency = xr.GetAttributeInt("nValue", nBlinkCellFrequency);
                            break;
                        case "CELL_ANIM_TYPE":
                            nCellAnimType = xr.GetAttributeInt("nValue", nCellAnimType);
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Four animation durations taken from the wait, move, stop and bounce attributes of the
    /// TILDE_COLOR_BUTTON element itself.
    /// </summary>
    public struct TildeColorButtonParam
    {
        public float fWaitDuration;
        public float fMoveDuration;
        public float fStopDuration;
        public float fBounceDuration;

        /// <summary>
        /// Each duration starts from defaultParam, or from 0.1, 0.3, 0.1 and 0.1, before the
        /// attributes are applied.
        /// </summary>
        public TildeColorButtonParam(lwXmlReader xr, TildeColorButtonParam? defaultParam = null)
        {
            fWaitDuration = defaultParam != null ? defaultParam.Value.fWaitDuration : 0.1f;
            fMoveDuration = defaultParam != null ? defaultParam.Value.fMoveDuration : 0.3f;
            fStopDuration = defaultParam != null ? defaultParam.Value.fStopDuration : 0.1f;
            fBounceDuration = defaultParam != null ? defaultParam.Value.fBounceDuration : 0.1f;
            Init(xr);
        }

        public void Init(lwXmlReader xr)
        {
            fWaitDuration = xr.GetAttributeFloat("wait", fWaitDuration);
            fMoveDuration = xr.GetAttributeFloat("move", fMoveDuration);
            fStopDuration = xr.GetAttributeFloat("stop", fStopDuration);
            fBounceDuration = xr.GetAttributeFloat("bounce", fBounceDuration);
        }
    }

    /// <summary>
    /// Grid bonus settings read from attributes of the GRID_BONUS element; no child elements are
    /// consumed.
    /// </summary>
    public struct GridBonusParam
    {
        public int nMoveDuration;
        public float fStartCountBasedOnGridSize;
        public int extraBonusPace;
        public int softCurrencyValue;

        public GridBonusParam(lwXmlReader xr, GridBonusParam? defaultParam = null)
        {
            // The constants 5, 0.05, 10 and 15 are used only when no default struct is passed.
            nMoveDuration = defaultParam != null ? defaultParam.Value.nMoveDuration : 5;
            fStartCountBasedOnGridSize = defaultParam != null ? defaultParam.Value.fStartCountBasedOnGridSize : 0.05f;
            extraBonusPace = defaultParam != null ? defaultParam.Value.extraBonusPace : 10;
            softCurrencyValue = defaultParam != null ? defaultParam.Value.softCurrencyValue : 15;
            Init(xr);
        }

        public void Init(lwXmlReader xr)
        {
            nMoveDuration = xr.GetAttributeInt("nMoveDuration", nMoveDuration);
            fStartCountBasedOnGridSize= xr.GetAttributeFloat("fStartCountBasedOnGridSize", fStartCountBasedOnGridSize);
            extraBonusPace = xr.GetAttributeInt("nExtraBonusPace", 10);
            softCurrencyValue = xr.GetAttributeInt("nSoftCurrencyValue", softCurrencyValue);
        }
    }

    /// <summary>
    /// Score tuning, with scalar coefficients plus several arrays parsed from JSON lists. Arrays
    /// come in as clones of the default so the result never shares array storage with it.
    /// GetRangeIndexWithCardValue uses nScoreStep as range boundaries.
    /// </summary>
    public struct ScoreSystemParam
    {
        public float fBaseCellScoreCoef;
        public float fMultiplierCellGain;
        public int nWinPoints;
        public float fAlreadyRevealedCellMultiplier;

        public float[] fCellsPerSeconds;
        public int[]   nScoreStep;
        public int[]   nMultiplierValue;
        public int[]   nMultiplierConvertPointValue;
        public float[] fDropProbas;
        public float[] fDecelSpeeds;
        public float[] fStarsThreshold;
        public float[] fProbaMultiplier;

        public int nBonusPointDropPace;
        public int nBonusMultiplierDropPace;

        public int nBonusPointDropPaceTuto;
        public int nBonusMultiplierDropPaceTuto;

        /// <summary>
        /// The struct is zeroed first, as a struct constructor must assign every field before
        /// calling an instance method such as Init.
        /// </summary>
        public ScoreSystemParam(ScoreSystemParam? defaultParam = null)
        {
            this = default(ScoreSystemParam);
            Init(defaultParam);
        }

        /// <summary>
        /// Builds from defaultParam, or from Reset's constants when it is null, then overrides from
        /// attributes when a reader is given. With a null reader the result equals the default.
        /// </summary>
        public ScoreSystemParam(lwXmlReader xr, ScoreSystemParam? defaultParam = null)
        {
            this = default(ScoreSystemParam);
            Init(defaultParam);
            if (xr != null)
            {
                fBaseCellScoreCoef = xr.GetAttributeFloat("fBaseCellScoreCoef", fBaseCellScoreCoef);
                fMultiplierCellGain = xr.GetAttributeFloat("fMultiplierCellGain", fMultiplierCellGain);
                nWinPoints = xr.GetAttributeInt("nWinPoints", nWinPoints);
                fAlreadyRevealedCellMultiplier = xr.GetAttributeFloat("fAlreadyRevealedCellMultiplier", fAlreadyRevealedCellMultiplier);

                // Each array attribute is a JSON list string, such as [100,500] for nScoreStep.
                // Every array field is reassigned from its attribute, whatever the default held.
                string  sValues = xr.GetAttribute("nScoreStep", string.Empty);
                List<object> list = lwJSON.Deserialize(sValues) as List<object>;
                nScoreStep = lwDicTools.GetValueListAsIntArray(list);

                sValues = xr.GetAttribute("nMultiplierValue", string.Empty);
                list = lwJSON.Deserialize(sValues) as List<object>;
                nMultiplierValue = lwDicTools.GetValueListAsIntArray(list);

                sValues = xr.GetAttribute("nMultiplierConvertPointValue", string.Empty);
                list = lwJSON.Deserialize(sValues) as List<object>;
                nMultiplierConvertPointValue = lwDicTools.GetValueListAsIntArray(list);

                sValues = xr.GetAttribute("fDropProba", string.Empty);
                list = lwJSON.Deserialize(sValues) as List<object>;
                fDropProbas = lwDicTools.GetValueListAsFloatArray(list);

                sValues = xr.GetAttribute("fDecelSpeeds", string.Empty);
                list = lwJSON.Deserialize(sValues) as List<object>;
                fDecelSpeeds = lwDicTools.GetValueListAsFloatArray(list);

                sValues = xr.GetAttribute("fStarsThreshold", string.Empty);
                list = lwJSON.Deserialize(sValues) as List<object>;
                fStarsThreshold = lwDicTools.GetValueListAsFloatArray(list);

                sValues = xr.GetAttribute("fProbaMultiplier", string.Empty);
                list = lwJSON.Deserialize(sValues) as List<object>;
                fProbaMultiplier = lwDicTools.GetValueListAsFloatArray(list);

                sValues = xr.GetAttribute("fCellsPerSeconds", string.Empty);
                list = lwJSON.Deserialize(sValues) as List<object>;
                fCellsPerSeconds = lwDicTools.GetValueListAsFloatArray(list);

                // These four pacing counts fall back to 9, 10, 5 and 6 when missing.
                nBonusPointDropPace = xr.GetAttributeInt("nBonusPointDropPace", 9);
                nBonusMultiplierDropPace = xr.GetAttributeInt("nBonusMultiplierDropPace", 10);
                nBonusPointDropPaceTuto = xr.GetAttributeInt("nBonusPointDropPaceTuto", 5);
                nBonusMultiplierDropPaceTuto = xr.GetAttributeInt("nBonusMultiplierDropPaceTuto", 6);
            }
        }

        /// <summary>
        /// Same result as the XML constructor, but read from a dictionary. Arrays come from the
        /// dictionary's list values under the same key names, except drop probabilities, which use
        /// fDropProbas here against fDropProba in XML.
        /// </summary>
        public ScoreSystemParam(Dictionary<string, System.Object> dico, ScoreSystemParam? defaultParam = null)
        {
            this = default(ScoreSystemParam);
            Init(defaultParam);

            fBaseCellScoreCoef = lwDicTools.GetValueFloat(dico, "fBaseCellScoreCoef", fBaseCellScoreCoef);
            fMultiplierCellGain = lwDicTools.GetValueFloat(dico, "fMultiplierCellGain", fMultiplierCellGain);
            nWinPoints = lwDicTools.GetValueInt32(dico, "nWinPoints", nWinPoints);
            fAlreadyRevealedCellMultiplier = lwDicTools.GetValueFloat(dico, "fAlreadyRevealedCellMultiplier", fAlreadyRevealedCellMultiplier);
            nScoreStep = lwDicTools.GetValueListAsIntArray(dico, "nScoreStep");
            nMultiplierValue = lwDicTools.GetValueListAsIntArray(dico, "nMultiplierValue");
            nMultiplierConvertPointValue = lwDicTools.GetValueListAsIntArray(dico, "nMultiplierConvertPointValue");
            fProbaMultiplier = lwDicTools.GetValueListAsFloatArray(dico, "fProbaMultiplier");
            fDropProbas = lwDicTools.GetValueListAsFloatArray(dico, "fDropProbas");
            fDecelSpeeds = lwDicTools.GetValueListAsFloatArray(dico, "fDecelSpeeds");
            fStarsThreshold = lwDicTools.GetValueListAsFloatArray(dico, "fStarsThreshold");
            fCellsPerSeconds = lwDicTools.GetValueListAsFloatArray(dico, "fCellsPerSeconds");
            nBonusPointDropPace = lwDicTools.GetValueInt32(dico, "nBonusPointDropPace", nBonusPointDropPace);
            nBonusMultiplierDropPace = lwDicTools.GetValueInt32(dico, "nBonusMultiplierDropPace", nBonusMultiplierDropPace);
            nBonusPointDropPaceTuto = lwDicTools.GetValueInt32(dico, "nBonusPointDropPaceTuto", nBonusPointDropPaceTuto);
            nBonusMultiplierDropPaceTuto = lwDicTools.GetValueInt32(dico, "nBonusMultiplierDropPaceTuto", nBonusMultiplierDropPaceTuto);
        }

        /// <summary>
        /// Restores the built-in scalar constants and clears every array to null.
        /// </summary>
        public void Reset()
        {
            fBaseCellScoreCoef = 1.5f;
            fMultiplierCellGain = 0.2f;
            nWinPoints = 200;
            fAlreadyRevealedCellMultiplier = 1.0f;
            fCellsPerSeconds = null;
            nScoreStep = null;
            nMultiplierValue = null;
            nMultiplierConvertPointValue = null;
            fDropProbas = null;
            fDecelSpeeds = null;
            fStarsThreshold = null;
            fProbaMultiplier = null;
            nBonusPointDropPace = 9;
            nBonusMultiplierDropPace = 10;
            nBonusPointDropPaceTuto = 5;
            nBonusMultiplierDropPaceTuto = 6;
        }

        /// <summary>
        /// Copies defaultParam when present, cloning each non-null array and keeping null ones
        /// null. Without a default it falls back to Reset.
        /// </summary>
        public void Init(ScoreSystemParam? defaultParam = null)
        {
            if (defaultParam != null)
            {
                // Cloning an int or float array copies its elements, so later edits to this
                // struct's arrays cannot reach the default.
                if (defaultParam.Value.nScoreStep != null)
                    nScoreStep = defaultParam.Value.nScoreStep.Clone() as int[];
                else
                    nScoreStep = null;

                if (defaultParam.Value.nMultiplierValue != null)
                    nMultiplierValue = defaultParam.Value.nMultiplierValue.Clone() as int[];
                else
                    nMultiplierValue = null;

                if (defaultParam.Value.nMultiplierConvertPointValue != null)
                    nMultiplierConvertPointValue = defaultParam.Value.nMultiplierConvertPointValue.Clone() as int[];
                else
                    nMultiplierConvertPointValue = null;

                if (defaultParam.Value.fDropProbas != null)
                    fDropProbas = defaultParam.Value.fDropProbas.Clone() as float[];
                else
                    fDropProbas = null;

                if (defaultParam.Value.fDecelSpeeds != null)
                    fDecelSpeeds = defaultParam.Value.fDecelSpeeds.Clone() as float[];
                else
                    fDecelSpeeds = null;

                if (defaultParam.Value.fStarsThreshold != null)
                    fStarsThreshold = defaultParam.Value.fStarsThreshold.Clone() as float[];
                else
                    fStarsThreshold = null;

                if (defaultParam.Value.fProbaMultiplier != null)
                    fProbaMultiplier = defaultParam.Value.fProbaMultiplier.Clone() as float[];
                else
                    fProbaMultiplier = null;

                if (defaultParam.Value.fCellsPerSeconds != null)
                    fCellsPerSeconds = defaultParam.Value.fCellsPerSeconds.Clone() as float[];
                else
                    fCellsPerSeconds = null;

                fBaseCellScoreCoef = defaultParam.Value.fBaseCellScoreCoef;
                fMultiplierCellGain = defaultParam.Value.fMultiplierCellGain;
                nWinPoints = defaultParam.Value.nWinPoints;
                fAlreadyRevealedCellMultiplier = defaultParam.Value.fAlreadyRevealedCellMultiplier;
                nBonusPointDropPace = defaultParam.Value.nBonusPointDropPace;
                nBonusMultiplierDropPace = defaultParam.Value.nBonusMultiplierDropPace;
                nBonusPointDropPaceTuto = defaultParam.Value.nBonusPointDropPaceTuto;
                nBonusMultiplierDropPaceTuto = defaultParam.Value.nBonusMultiplierDropPaceTuto;
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Maps nId to a band: 0 below nScoreStep[0], 1 below nScoreStep[1], otherwise 2. With
        /// steps [100, 500], an id of 50 gives 0, 100 gives 1, 499 gives 1 and 500 gives 2.
        /// nScoreStep must hold at least two entries, or indexing fails.
        /// </summary>
        public int  GetRangeIndexWithCardValue(int nId)
        {
            if (nId < nScoreStep[0])
                return 0;
            return (nId < nScoreStep[1] ? 1 : 2);
        }

    }

	/// <summary>
	/// One tip id paired with the number of completed levels needed to unlock it.
	/// </summary>
	public struct TipParam
	{
		public int nTipId;
		public int nUnlockLevel;

		public TipParam (int nId, int nLevel)
		{
			nTipId = nId;
			nUnlockLevel = nLevel;
		}
	}

    /// <summary>
    /// Two ratios read from attributes of VOLUNTARY_LOSE. They start at 0, and each read keeps the
    /// current value for a missing attribute.
    /// </summary>
    public struct VoluntaryLoseParam
    {
        public float fErrorRatio;
        public float fTimeRatio;

        public void Init(lwXmlReader xr)
        {
            fErrorRatio = xr.GetAttributeFloat("fErrorRatio", fErrorRatio);
            fTimeRatio = xr.GetAttributeFloat("fTimeRatio", fTimeRatio);
        }
    }

    /// <summary>
    /// Difficulty-adaptation tuning read from child elements of DIFFICULTY_ADAPTER. Fields start at
    /// 0, and each later read keeps values whose attributes are absent.
    /// </summary>
    public struct DifficultyAdapter
    {
        public float fComeBackDecrease;
        public float fComeBackLevelIncrease;

        public float fThresholdMultiplier;
        public float fTimeGoodMultiplier;
        public float fTimeBadMultiplier;
        public int nErrorAllowed;
        public int nSuccessiveGoodToChange;
        public int nSuccessiveBadToChange;

        /// <summary>
        /// The reader is passed by ref and advanced to the closing DIFFICULTY_ADAPTER tag, so the
        /// outer loop continues after the block.
        /// </summary>
        public void Init(ref lwXmlReader xr)
        {
            while (xr.Read() && (xr.GetNodeType() != lwXmlReader.lwXmlNodeType.EndElement || xr.Name != "DIFFICULTY_ADAPTER"))
            {
                if (xr.GetNodeType() == lwXmlReader.lwXmlNodeType.Element)
                {
                    switch (xr.Name)
                    {
                        case "COMEBACK":
                            // COMEBACK carries two attributes, and GAMEFLOW carries six.
                            fComeBackDecrease = xr.GetAttributeFloat("fComeBackDecrease", fComeBackDecrease);
                            fComeBackLevelIncrease = xr.GetAttributeFloat("fComeBackLevelIncrease", fComeBackLevelIncrease);
                            break;
                        case "GAMEFLOW":
                            fThresholdMultiplier = xr.GetAttributeFloat("fThresholdMultiplier", fThresholdMultiplier);
                            fTimeGoodMultiplier = xr.GetAttributeFloat("fTimeGoodMultiplier", fTimeGoodMultiplier);
                            fTimeBadMultiplier = xr.GetAttributeFloat("fTimeBadMultiplier", fTimeBadMultiplier);
                            nErrorAllowed = xr.GetAttributeInt("nErrorAllowed", nErrorAllowed);
                            nSuccessiveGoodToChange = xr.GetAttributeInt("nSuccessiveGoodToChange", nSuccessiveGoodToChange);
                            nSuccessiveBadToChange = xr.GetAttributeInt("nSuccessiveBadToChange", nSuccessiveBadToChange);
                            break;
                        case "COINS_GEMS_CONVERSION":
                            // Sets the outer static COINS_TO_GEMS, not a field of this struct. It
                            // falls back to 0.5 when the attribute is missing.
                            COINS_TO_GEMS = xr.GetAttributeFloat("value", 0.5f);
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Two counts read from the nMinMove and nOffset attributes of BRICKS_DIFFICULTY_DISPERSION.
    /// </summary>
    public struct BricksDifficultyDispersion
    {
        public int minMove;
        public int nDefaultOffset;

        public void Init(lwXmlReader xr)
        {
            minMove = xr.GetAttributeInt("nMinMove", 1);
            nDefaultOffset = xr.GetAttributeInt("nOffset", 2);
        }
    }

    /// <summary>
    /// Formula text and a reverse flag for score goals. Each Init replaces both, with an empty
    /// string and false when the attributes are missing.
    /// </summary>
    public struct ScoreGoalParam
    {
        public string sFormula;
        public bool   bReverseGoal;

        public void Init(lwXmlReader xr)
        {
            sFormula = xr.GetAttribute("sFormula", string.Empty);
            bReverseGoal = xr.GetAttributeBool("bReverseGoal", false);
        }
    }

    /// <summary>
    /// Formula text and a bonus time value for timed levels. Missing attributes give an empty
    /// string and 10.
    /// </summary>
    public struct TimedLevelParam
    {
        public string sFormula;
        public int bonusTimeValue;

        public void Init(lwXmlReader xr)
        {
            sFormula = xr.GetAttribute("sFormula", string.Empty);
            bonusTimeValue = xr.GetAttributeInt("nBonusTimeValue", 10);
        }
    }

    /// <summary>
    /// Formula text for the lucky animal feature, set to empty when the attribute is missing.
    /// </summary>
    public struct LuckyAnimalParam
    {
        public string sFormula;

        public void Init(lwXmlReader xr)
        {
            sFormula = xr.GetAttribute("sFormula", string.Empty);
        }
    }

    /// <summary>
    /// Four input margins read from attributes of GRID_TOLERANCE. Missing ones keep their current
    /// value, which starts at 0.
    /// </summary>
    public struct GridToleranceParam
    {
        public float fInputLeft;
        public float fInputTop;
        public float fInputRight;
        public float fInputBottom;

        public void Init(lwXmlReader xr)
        {
            fInputLeft = xr.GetAttributeFloat("fInputLeft", fInputLeft);
            fInputTop = xr.GetAttributeFloat("fInputTop", fInputTop);
            fInputRight = xr.GetAttributeFloat("fInputRight", fInputRight);
            fInputBottom = xr.GetAttributeFloat("fInputBottom", fInputBottom);
        }
    }

    /// <summary>
    /// Plain data holder with a level name, delay, speed and a once flag; this class gives it no
    /// reading logic.
    /// </summary>
    public struct NewFeatureData
    {
        public string   sLevel;
        public float    fDelay;
        public float    fSpeed;
        public bool     bOnce;
    }

    /// <summary>
    /// Filled field by field by ReadHelpDisplay from the MIN_TIME, MAX_TIME, BAD_MOVE and GOOD_MOVE
    /// children.
    /// </summary>
    public struct HelpDisplayParam
    {
        public float fMinTime;
        public float fMaxTime;
        public float fBadMove;
        public float fGoodMove;
    }
}

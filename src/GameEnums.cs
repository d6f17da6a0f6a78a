/*
 * Holds the game's shared enumerations and two lookups that turn a grid brick or a power into a
 * font asset. Most enums start at zero, run without gaps and end in a Count member, so
 * (int)X.Count equals the number of real members before it. A few enums have no Count member. For
 * three of them the class instead counts the members once by reflection and keeps the result in
 * static fields.
 */
using UnityEngine;

public static class GameEnums
{
	public enum CardCollection
	{
		 CardMetagameView
		,TierCollectionView
		,PowerIcon
		,TierKnobView
		,CardGlitter
		,CardGridView
		,CardUpgradeNode
		,CardCoins
		,CardTickets
		,CardInfosView
		,CardStatsView

	}

	public enum ContinuePrefabs
	{
		 MoreBombTurns
		,MoreTime
		,Count
	}

	public enum CoreLoopPrefabs
	{
		GameManager
		,Count
	}

	public enum CurveFunction
	{
	   	PowerUpAcceleration
		,PowerTilt
		,Ftue_LockDisapear
		,ShapeSplashUvAnim
		,ShapeSplashFadeAnim
		,Count
	}
	
	public enum ErrorType
	{
		 NeedChangeColor
		,TooFar
		,Delta02c
		,TooBigBlock
		,ExtremGrayedClue
		,SevPos1Clue
		,WrongPos1Clue
		,RandomWithSolution
		,Count
	}

	/// <summary>
	/// Set once, during type initialization, by reflection over enums that have no Count member: 2
	/// for SolverPoolType, 7 for GridBrick and 2 for Power. Adding a member to one of those enums
	/// changes these values with no further edit.
	/// </summary>
	public readonly static int solverPoolTypeCount	= System.Enum.GetValues(typeof(SolverPoolType)).Length;
	public readonly static int brickCount			= System.Enum.GetValues(typeof(GridBrick)).Length;
	public readonly static int powerCount			= System.Enum.GetValues(typeof(Power)).Length;

	/// <summary>
	/// Empty is 0 and Error is 5, so Count is 6.
	/// </summary>
	public enum CellState
	{
		Empty,
		DrawnSameColor,
		DrawnOtherColor,
		Cross,
		Locked,
		Error,
        Count
	}
	
	public enum CellSpecialState
	{
		Pattern,
		Freeze,
		Bomb,
		Hole,
		FreezeGenerator,
		PoisonBomb,
		RemoveBomb,
		GameOverBomb,
		Count,
        /// <summary>
        /// None reuses the value of Count, 8. A value past the eight real states (Pattern 0 to
        /// GameOverBomb 7) therefore reads as None, and any test for None also matches Count.
        /// </summary>
        None = CellSpecialState.Count
	}

	/// <summary>
	/// Has no Count member. The two GetFontAsset overloads map onto the GB_ and PU_ entries and
	/// fall back to Ticket.
	/// </summary>
	public enum FontAsset
	{
		SoftCurrency,
		RealCurrency,
		Ticket,
		Shield,
		Time,
		Shuffle,
		ShuffleFree,
		Star,
		Star2,
		SmallTimer,
		Loc_City,
		Loc_Marin,
		Loc_Polar,
		Loc_Savanna,
		Loc_Outback,
		Loc_Jungle,
		Loc_Northern,
		Loc_Farm,
		GB_Bomb,
		GB_Iceblock,
		GB_Turning,
		GB_Pattern,
		GB_Shape,
		GB_Hidden,
		GB_Timer,
		PU_Reveal,
		PU_Shield,
	}
    
	public enum GameContinueType
	{
		OutOfTime,
		GameOverBomb,
		GoalNotReached,
		Count
	}

	/// <summary>
	/// Member order fixes the values, from Freeze 0 to Shape 6. brickCount counts them, and each
	/// member has its own case in the first GetFontAsset.
	/// </summary>
	public enum GridBrick
	{
		Freeze,
		Timed,
		Hidden,
		Turning,
		Bomb,
		Pattern,
		Shape
	}
	
	public enum GridSprites
	{
		Shape,
		Pattern,
		DamagedPattern,
		Count
	}
	
	/// <summary>
	/// Values are written out as 0, 1 and 2, so Count follows as 3.
	/// </summary>
	public enum BonusType
	{
		Points			=0,
		Multipliers		=1,
		Extra			=2,
		Count
	}

	public enum LaunchMenuPrefab
	{
		 ChestSlotInfoPopup
        ,TxtBlisterGuarantee
        ,Count
	}
	
	public enum Leaderboard
	{
		/// <summary>
		/// Starts explicitly at 0, which gives WorldCheatPopup 4 and Count 5.
		/// </summary>
		PlayerRankView = 0,
		WorldStartPopup,
		WorldEndPopup,
		WorldInfoPopup,
		WorldCheatPopup,
		Count
	}

	public enum LeaderboardRewards
	{
		/// <summary>
		/// Shuffles is 0, so Chests is 3 and Count is 4.
		/// </summary>
		Shuffles	= 0,
		Coins,
		Gems,
		Chests,
		Count
	}
	
	public enum LevelDesignDocument
	{
		GameParams,
		Objectives,
		ShopList,
		Lottery,
		LvlTimeAverage,
		DifficultyRanges,
		ChestRewards,
		XPLevels,
		Leaderboard,
		ShuffleRules,
		SkillRanks,
		Unlocks,
		Count
	}
	
	public enum MaskMaterial
	{
		Black=0,
		White,
		Count
	}
	
	public enum Material
	{
		WorldMapRoad = 0,
		WorldMapPath,
		WorldMapReveal,
		Count
	}
	
	public enum MenuFxPrefab
	{
		 TutoLookAtArrow
		,SkillRankParticle
		,HardCurrencyParticles
		,SoftCurrencyParticles
		,ShuffleCurrencyParticles
		,TicketCurrencyParticles
		,Count
	}
	
	public enum MenuGif
	{
		 CancelMove
		,Count
	}

	public enum MenuIcon
	{
		 LevelStar = 0
        ,LevelStarWin
		,LevelStarDescription 
		,Count
	}
	
	public enum MenuMisc
	{
		TogglePage = 0
		,ScrollingDigit
		,GameBrick
		,Notification
		,CardBrick
		,Count
	}

	public enum MenuPrefab
	{
		 Main
		,Credits
		,Options
		,Win
		,Lose
		,Info
		,NewVersion
		,Social
		,Continue
		,ContinuePractice
		,Inbox
		,Loading
		,NotEnough
		,Objectives
		,ItemReward
		,Head
		,Pause
		,Disclaimer
		,Launch
		,CardCollection
		,Foot
		,Card
		,GenericConfirmPopup
		,GenericInfoPopup
		,RateMyApp
		,ShopMenu
		,ShopPopup 
		,ShopPopupShuffle 
		,OpenReward
		,LevelUp
		,Leaderboard
		,NewFeature
		,EnableNotifications
		,FacebookConnect
		,PlayerRank
		,LeaderboardUnlock
		,Quests
		,QuestsPopup
		,QuestsUnlock
		,ProfileMenu
		,NeuronsBkg 
        ,Multi
        ,CreateProfilePopup
        ,RenameProfilePopup
        ,ColorProfileSelectionPopup
        ,SlotsFullInfoPopup
		,TreasureHunt 
		,TreasureHuntRewards 
		,TH_BigChestFound 
		,TH_BigChestFoundByPlayer 
		,TH_DailyReward 
		,TH_Unlock
		,Count
	}
	
	public enum MenuWinLose
	{
		 /// <summary>
		 /// Starts explicitly at 0, so Count equals the number of entries before it.
		 /// </summary>
		 TextCongrats  			=0
		,TilesFX
		,TilesFinalFX
		,HeaderAnim
		,FooterAnim
		,CrateCommon
		,CrateRare
		,CrateEpic
		,CrateLegendary
        ,CrateTutorial
        ,CrateStarter
        ,CrateBag
        ,CrateBag2
        ,CrateBag3
		,CrateFX
		,ConfettiFront
		,ConfettiBkg
		,WinTitle
		,ChestRarity
		,BonusScore
		,BonusCoins
		,TapToContinue
		,AnimalScore
		,BragFriends
		,LeaderboardFriends
		,LeaderboardWorld
		,Count
	}
	
	/// <summary>
	/// The trailing comma after Count adds no member, so Count is still 3.
	/// </summary>
	public enum MultiplierCellType
	{
		MultCopper,
		MultSilver,
		MultGold,
		Count,
	}
	
	public enum ObjectivesPrefabs
	{
		 Notifier
		,ItemTypeView
		,QuestItem
        ,QuestCompletedItem
        ,Count
	}

	public enum PointCellType
	{
		Copper,
		Silver,
		Gold,
		Count
	}

	/// <summary>
	/// Has no Count member. powerCount holds its two members, and the second GetFontAsset maps each
	/// of them.
	/// </summary>
	public enum Power
	{
		Reveal,
		Shield
	}

	public enum PowerIcons
	{
		Standard,
		StandardOff,
		Reveal,
		RevealOff,
		Count
	}

	public enum PowerTriggertype 
	{
		Automatic,
		ManualRandom,
		ManualSelection,
		AllPowerThenBack,
		Count
	}

	public enum PowerUpExtraPrefabs
	{
		 ShieldIcon
		,ShieldGauge
		,PowerConvertPoint
		,RevealHighlight
		,ScoreMultiplierGauge
		,Count
	}
	
	public enum ShopMenuImageType
	{
		Coins,
		Chest,
		Permanent,
		Gems,
		Shuffle,
		Count
	}
	
	public enum ShopMenuItemType
	{
		Coins,
		Chest,
		Permanent,
		Gems,
		Bundle,
		Shuffle,
		Ticket,
		Card,
		Count
	}
	
	public enum SocialPrefabs
	{
		FriendLine,
		FriendRankItem,
		Request,
        FriendLevelItem,
		Count
	}
	
	/// <summary>
	/// Has no Count member; solverPoolTypeCount reflects its two values.
	/// </summary>
	public enum SolverPoolType
	{
		Normal,
		MinChangeColor
	}
	
	public enum SortingLayers
	{
		Background,
		Default,
		Grid,
		GridFX,
		Menu,
		MenuFX,
		Popup,
		PopupFX,
		Count
	}
	
	public enum SpecialMalusType
	{
		Poison,
		Remove,
		Fatal
	}
	
	public enum StatsParameters
	{
		Classic,
		Count
	}
	
	public enum UIMaterials
	{
		BlurShuffle,
		LazyUI,
		LazyUIAdditive,
		LazyUIColored,
		LazyUIMultiply,
		LazyUISilhouette,
		Count
	}

	public enum CheatCodesList
	{
		VERSION,
		FPS,
		SIZE,
		MEMORY,
		INFO,
		TIMERS,
		TEXT,
		RESET,
		SAVE,
		CLEAN_AB,
		TEST_AB,
		WIN,
		LOSE,
		RESTART,
		UNLOCK_ALL,
		TUTO_CLEAR,
		TUTO_SKIP,
		SURVEY,
		AUTO_GREY,
		SIMUL,
		LUT,
		BRICKS,
		TIME_5,
		SLOW,
		OFFLINE,
		PRINT,
		CAPTURE,
		INVENTORY,
		MEM_SNAP,
		MEM_COMPARE,
		LAST_COLOR,
		REVEAL,
		TURN,
		SHAKE,
		POWER,
		BONUS_POINT,
		BONUS_MUL,
		BONUS_EXTRA,
		BONUS_SOLVER,
		HELP,
		TIMECHEST,
		UI,
		SMART_MSG,
		LEADERBOARD,
		CHECK_CARDS,
        MONKEY,
        FAST_MENUS,
		TUTO_BUG,
		TUTO_DEBUG,
		Count
	}
	
	public enum SpecialCheatCodesList
	{
		L_XXX,
		SIMU_XXX,
		W_X,
		CHEST_X,
		GRID_XXXXX,
		CARDS_X,
		SHUFFLE_XX,
		COMPAT_XX,
		MAXFPS_XX,
		LANG_XX,
		GEMS_XXXX,
		COINS_XXXX,
		FSPIN_XXXX,
		PSPIN_XXXX,
		SKILL_XXXX,
		GIVECARD_XXXXXX,
		XP_XXXX,
		XPLVL_XX,
		TUTO_X,
		WIN_SCORE_XX,
		LAG_XX,
		POW_X,
		ADD_SCORE_XXXX,
		REM_SCORE_XXXX,
		QUEST_X,
		Count
	}
	
	public enum UsedClues
	{
		All,
		Row,
		Col,
		None
	}
	
	public enum ViewFxPrefab
	{
		 FeedBack
		,TutoClueHighlight
		,TutoCellHighlight
		,TutoFinger
		,TutoArrow
		,TutoArrowStraight
		,TutoAnimationBlock
		,TutoCellPending
		,DrawFxNormal
		,DrawFxLastColor
		,DrawFxWrong
		,LastColorJumper
		,LastColorGrid
		,LastColorTileWipe
		,ScoreGaugeFxSmall
		,ScoreGaugeFxMed
		,ScoreGaugeFxBig
		,Count
	}
	public enum ViewPrefabs
	{
		 Game
		,Preview
		,Cell
		,CellGlow
		,Clue
		,CellSelection
		,GridLine
		,GridBorder
		,CellFull
        ,HiddenClueBackground
		,CardCoreloopView 
		,BonusPointCell1
		,BonusPointCell2
		,BonusPointCell3
		,BonusMultiplier
		,BonusSoftCurrency
		,BonusTime
		,PowerUpTrail
		,PowerUpSpawn
        ,PatternTileRefusedFx
        ,GridRotationFx
		,CellErrorAnimation
		,PowerUpReadyToUseGridFX
		,BonusMoves
		,Count
	}

	
	/// <summary>
	/// Each of the seven bricks has its own case. The default is reached only by a value cast from
	/// outside the enum, such as (GridBrick)7, and returns Ticket. The names do not pair one to
	/// one: Freeze maps to GB_Iceblock and Timed maps to GB_Timer.
	/// </summary>
	public static GameEnums.FontAsset GetFontAsset(GameEnums.GridBrick eBrick)
	{
		switch (eBrick)
		{
			case GameEnums.GridBrick.Bomb:		return GameEnums.FontAsset.GB_Bomb;
			case GameEnums.GridBrick.Freeze:	return GameEnums.FontAsset.GB_Iceblock;
			case GameEnums.GridBrick.Hidden:	return GameEnums.FontAsset.GB_Hidden;
			case GameEnums.GridBrick.Pattern:	return GameEnums.FontAsset.GB_Pattern;
			case GameEnums.GridBrick.Shape:		return GameEnums.FontAsset.GB_Shape;
			case GameEnums.GridBrick.Timed:		return GameEnums.FontAsset.GB_Timer;
			case GameEnums.GridBrick.Turning:	return GameEnums.FontAsset.GB_Turning;
			default:							return GameEnums.FontAsset.Ticket;
		}
	}

	/// <summary>
	/// The parameter is a Power despite its name. Reveal and Shield map to their PU_ assets, and
	/// any other cast value maps to Ticket.
	/// </summary>
	public static GameEnums.FontAsset GetFontAsset(GameEnums.Power eBrick)
	{
		switch (eBrick)
		{
			case GameEnums.Power.Reveal:		return GameEnums.FontAsset.PU_Reveal;
			case GameEnums.Power.Shield:		return GameEnums.FontAsset.PU_Shield;
			default:							return GameEnums.FontAsset.Ticket;
		}
	}
}

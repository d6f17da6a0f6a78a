// Tests of the meta game's managers: shuffle, cards, chests, XP, objectives, skill rank, unlocks.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Static helpers shared by the tests below: a game with the meta managers in place, a coroutine
/// driven to its end on the engine loop, and the first-launch unlock followed by the starter cards.
/// </summary>
public static class MetaBoot
{
	// The minimal init, then the managers of GameSingleton.Init built the same way and in the same order.
	// Managers reach each other through GameSingleton.instance only, so the fields Init assigns are set here.
	public static GameSingleton Start()
	{
		// The managers are added on top of the minimal game. Managers loaded with GameBoot.Load
		// come after the card manager, so keep this order when adding a manager.
		GameSingleton game = GameBoot.Start();
		TierAsset[] tierAssets = GameBoot.LoadTierAssets();											// Init 1342 (LoadTierAssets 1681)
		GameBoot.Set( game, "m_cardManager", new CardManager( tierAssets ) );						// Init 1345
		GameBoot.Set( game, "m_shuffleManager", new ShuffleManager() );								// Init 1352
		GameBoot.Set( game, "m_shuffleRuleManager", GameBoot.Load( game, new ShuffleRuleManager() ) );		// Init 1355-1356
		GameBoot.Set( game, "m_chestRewardManager", GameBoot.Load( game, new ChestRewardManager() ) );		// Init 1359-1360
		GameBoot.Set( game, "m_skillRankManager", GameBoot.Load( game, new SkillRankManager() ) );			// Init 1363-1364
		GameBoot.Set( game, "m_unlockManager", GameBoot.Load( game, new UnlockManager() ) );					// Init 1367-1368
		GameBoot.Set( game, "m_chestSlotManager", new ChestSlotManager() );							// Init 1371
		GameBoot.Set( game, "m_tutoManager", game.gameObject.AddComponent<TutoManager>() );			// Init 1385
		GameBoot.Set( game, "m_offlineActionManager", new OfflineActionManager() );					// Init 1392
		GameBoot.Set( game, "m_xpManager", new XpManager() );										// Init 1401
		GameBoot.Set( game, "m_popupManager", new PopupManager() );									// Init 1403
		GameBoot.Set( game, "m_networkManager", game.gameObject.AddComponent<NetworkManager>() );	// Init 1442
		// These two calls come only after every manager field above is assigned, as in Init.
		// Moving them earlier would run them against managers that are not yet reachable through
		// the game.
		game.skillRankManager.Setup();														// Init 1446
		game.xpManager.Init( game.inventory );												// Init 1448
		GameBoot.Set( game, "m_gridCollectionManager", game.gameObject.AddComponent<GridCollectionManager>() );	// Init 1510
		GameBoot.Set( game, "m_trackingManager", game.gameObject.AddComponent<TrackingManager>() );	// Init 1517
		return game;
	}

	// Runs a coroutine of the game on the frame loop to its end.
	public static void Run( GameSingleton game, IEnumerator routine )
	{
		// bDone is captured by the delegate and set only when Wrap has finished the routine.
		// RunUntil drives frames until it turns true or its limit of 2000 runs out, and the Assert
		// fails the test if the routine never ends.
		bool bDone = false;
		game.StartCoroutine( Wrap( routine, delegate { bDone = true; } ) );
		Assert.True( EngineLoop.RunUntil( () => bDone, 2000 ) );
	}

	static IEnumerator Wrap( IEnumerator routine, Action onDone )
	{
		// In a Unity coroutine, yielding an IEnumerator runs it as a nested coroutine, so onDone
		// fires only after the routine and everything it yields are done.
		yield return routine;
		onDone();
	}

	// First launch: the Unlocks document gives TierCard 1 (tier 0), then the starter cards as GameState.MainMenu does.
	public static void UnlockStarterCards( GameSingleton game )
	{
		// The unlock comes first so that tier 0 is open before the default cards are added.
		game.unlockManager.CheckUnlocks();
		game.tutoManager.bTutoOn = false;
		game.cardManager.AddDefaultCards();
	}
}

/// <summary>
/// Each test builds its own game through MetaBoot.Start or makes the manager it needs directly.
/// Several tests end by checking that GameBoot.errors stayed empty.
/// </summary>
public class MetaTests
{
	//------------------------------------------------------------------ unlocks
	[Fact]
	public void FirstLaunchUnlockGrantsTierCardOneOnceAndOpensTierZero()
	{
		GameSingleton game = MetaBoot.Start();
		// Before any unlock check, tier 0 is still locked.
		Assert.True( game.cardManager.IsTierLocked( 0 ) );

		GameInventory.GameItem[] given = game.unlockManager.CheckUnlocks();

		Assert.Single( given );
		Assert.Equal( GameInventory.ItemType.TierCard, given[ 0 ].eType );
		Assert.Equal( 1, game.inventory.GetItemValue( GameInventory.ItemType.TierCard, 1 ) );
		Assert.False( game.cardManager.IsTierLocked( 0 ) );
		// A second CheckUnlocks gives nothing, which shows the TierCard is granted only once.
		Assert.Empty( game.unlockManager.CheckUnlocks() );
		Assert.Empty( GameBoot.errors );
	}

	//------------------------------------------------------------------ shuffle
	[Fact]
	public void ShuffleChoosesAnUnlockedCardItsChestAndALevel()
	{
		GameSingleton game = MetaBoot.Start();
		MetaBoot.UnlockStarterCards( game );
		// Seeding UnityEngine.Random makes the shuffle's draws repeat on every run. The Common
		// chest expected below holds for this seed.
		UnityEngine.Random.InitState( 7 );

		MetaBoot.Run( game, game.shuffleManager.Shuffle( true ) );

		CardModel card = game.shuffleManager.cardModel;
		Assert.Contains( card, game.cardManager.GetUnlockedCards( CardManager.NO_CARD_ID ) );
		Assert.Equal( GameInventory.Chest.Common, game.shuffleManager.eChosenChestType );
		Assert.NotNull( game.shuffleManager.chosenLevelModel );
		// A single Shuffle raises the chosen card's counter from 0 to 1.
		Assert.Equal( 1, card.nShuffleCounter );
		Assert.Empty( GameBoot.errors );
	}

	//------------------------------------------------------------------ cards
	[Fact]
	public void CardRewardUnlocksACardAndLevelUpSpendsItsCopies()
	{
		GameSingleton game = MetaBoot.Start();
		game.unlockManager.CheckUnlocks();
		// The item is a Card with index 4 and value 3, so card 4 receives three copies.
		GameInventory.GameItem[] rewards = { new GameInventory.GameItem( GameInventory.ItemType.Card, 4, 3, GameInventory.ItemSource.Chest ) };

		game.GiveRewards( ref rewards, "Test", null, "Test", false, false );

		CardModel card = game.cardManager.GetCardModel( 4u );
		Assert.False( card.bIsLocked );
		Assert.Equal( 3, card.nOccurrencesCount );
		Assert.True( game.cardManager.HasTierNewCards( 0 ) );
		Assert.Equal( GameParams.CARD_PRACTICES_START, game.inventory.GetItemValue( GameInventory.ItemType.CardPractice, 4 ) );
		// With 3 copies the card can level up. LevelUp leaves 1 copy, so going from level 0 to 1
		// spent 2 copies.
		Assert.True( card.HasEnoughOccurrencesToLevelUp() );
		card.LevelUp();
		Assert.Equal( 1, card.nLevel );
		Assert.Equal( 1, card.nOccurrencesCount );
	}

	//------------------------------------------------------------------ chests
	[Fact]
	public void ChestSlotsFillUpAndAStartedTimerGoesFromWaitingToReady()
	{
		// Built directly without a game, since the slot logic needs no other manager.
		ChestSlotManager slots = new ChestSlotManager();
		uint nNow = (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();

		// Slots fill in index order, so the i-th add returns i. Once all MAX_SLOTS are taken, the
		// next add returns -1.
		for( int i = 0; i < ChestSlotManager.MAX_SLOTS; ++i )
			Assert.Equal( i, slots.AddItem( GameInventory.Chest.Common ) );
		Assert.Equal( -1, slots.AddItem( GameInventory.Chest.Rare ) );
		// Slot 1 gets a timer 600 s ahead, so it is waiting. Slot 2 gets a timer one second in the
		// past, so it is ready. The other slots hold chests with no timer started.
		slots.GetItem( 1 ).nTimer = nNow + 600;
		slots.GetItem( 2 ).nTimer = nNow - 1;

		Assert.Equal( 1, slots.GetWaitingSlotIndex() );
		// The range 598 to 600 allows for the seconds that may pass between reading nNow and this
		// check.
		Assert.InRange( slots.GetWaitingTimeLeft(), 598u, 600u );
		Assert.Equal( 2, slots.GetReadySlotIndex() );
		// Two slots count as started, the two given a timer above.
		Assert.Equal( 2, slots.GetStartedSlotCount() );
		Assert.Equal( GameInventory.Chest.Common, slots.UseItem( 2 ) );
		// Using slot 2 empties it, and it becomes the lowest free index because slots 0 and 1
		// still hold chests.
		Assert.Equal( 2, slots.GetFirstAvailableSlotIndex() );
	}

	[Fact]
	public void CommonChestGivesCardsAndCoinsFromTheChestRewardsDocument()
	{
		GameSingleton game = MetaBoot.Start();
		MetaBoot.UnlockStarterCards( game );
		// The seed fixes which cards and how many coins are drawn.
		UnityEngine.Random.InitState( 3 );

		GameInventory.GameItem[] items = game.chestRewardManager.GetRewards( GameInventory.Chest.Common );

		int nCards = 0;
		foreach( GameInventory.GameItem item in items )
		{
			// Card items add their copy counts. Experience is skipped, and any other item must be
			// Virtual currency between 20 and 40.
			if( item.eType == GameInventory.ItemType.Card )
				nCards += item.nValue;
			else if( item.eType != GameInventory.ItemType.Experience )
			{
				Assert.Equal( GameInventory.ItemType.Currency, item.eType );
				Assert.Equal( (int)GameInventory.Currency.Virtual, item.nIndex );
				Assert.InRange( item.nValue, 20, 40 );
			}
		}
		Assert.InRange( nCards, 1, 2 );
		Assert.Equal( 60u, game.chestRewardManager.GetTimeWait( GameInventory.Chest.Common, 0 ) );
		// Legendary gets null, as the chest rewards document has no entry for that chest type.
		Assert.Null( game.chestRewardManager.GetRewards( GameInventory.Chest.Legendary ) );
	}

	//------------------------------------------------------------------ XP
	[Fact]
	public void XpLevelsLoadToLevelOneAndLevelUpReachesTheNextThreshold()
	{
		GameSingleton game = MetaBoot.Start();
		// GameBoot.Load loads the XP document into the existing manager and hands the same manager
		// back.
		XpManager xp = GameBoot.Load( game, game.xpManager );

		Assert.Equal( 1, xp.GetCurrentLevel() );
		// The level 2 threshold is 100 XP: 99 stays at level 1 and 100 reaches level 2.
		Assert.Equal( 1, xp.GetLevelForXp( 99 ) );
		Assert.Equal( 2, xp.GetLevelForXp( 100 ) );
		Assert.False( xp.CanLevelUp() );

		// 120 XP passes the 100 threshold. After one LevelUp, 120 falls short of the next
		// threshold, so no further level-up is possible.
		game.inventory.AddItemValue( GameInventory.ItemType.Experience, 0, 120, GameInventory.ItemSource.Unknown );
		Assert.True( xp.CanLevelUp() );
		xp.LevelUp();

		Assert.Equal( 2, xp.GetCurrentLevel() );
		Assert.False( xp.CanLevelUp() );
	}

	//------------------------------------------------------------------ objectives
	[Fact]
	public void QuestProgressCompletesOnceAtItsAmount()
	{
		GameSingleton game = MetaBoot.Start();
		List<string> completed = new List<string>();
		// The callback collects the id of each quest reported as completed.
		game.objectives.AddCallback( delegate( ObjectiveManager.Progress p ) { completed.Add( p.sId ); } );
		game.objectives.AddProgress( "q1", 3, null, 0, 0 );

		// Trace: WinLevel brings q1 to 1, FillCells is another type and leaves it, +2 reaches the
		// amount 3 and completes it, and the last +1 takes it to 4. The value keeps counting past
		// the amount, but the completion is reported only once.
		game.objectives.AddProgressValue( ObjectiveManager.ObjectiveType.WinLevel );
		game.objectives.AddProgressValue( ObjectiveManager.ObjectiveType.FillCells, 5 );
		game.objectives.AddProgressValue( ObjectiveManager.ObjectiveType.WinLevel, 2 );
		game.objectives.AddProgressValue( ObjectiveManager.ObjectiveType.WinLevel );

		ObjectiveManager.Progress progress = game.objectives.GetProgress( "q1" );
		Assert.True( progress.bCompleted );
		Assert.Equal( 4, progress.nValue );
		Assert.Equal( new[] { "q1" }, completed );
	}

	//------------------------------------------------------------------ skill rank
	[Fact]
	public void WinningTheShuffledGridAddsTheSkillPointsOfItsGrade()
	{
		GameSingleton game = MetaBoot.Start();
		MetaBoot.UnlockStarterCards( game );
		// The player starts with 1500 skill points, held as Skill item index 0.
		game.inventory.AddItemValue( GameInventory.ItemType.Skill, 0, 1500, GameInventory.ItemSource.Unknown );
		MetaBoot.Run( game, game.shuffleManager.Shuffle( true ) );
		// The grid the shuffle picked, whose difficulty the points below are computed from.
		uint nDifficulty = (uint)game.shuffleManager.currentGridSolverHeader.m_nDifficulty;

		// Skill 1500 of [0,3000] against difficulty 125 of [0,250]: ratio 1, multipliers [10,5,1.5,1.5].
		Assert.Equal( new[] { -11, 6, 10, 16 }, game.skillRankManager.GetSkillPoints( 1500, 125 ) );
		int nAdded = game.skillRankManager.UpdatePlayerSkill( SkillRankData.SkillClass.Gold );

		// UpdatePlayerSkill adds the Gold entry of the points for the shuffled grid's own
		// difficulty.
		Assert.Equal( game.skillRankManager.GetSkillPoints( 1500, nDifficulty )[ (int)SkillRankData.SkillClass.Gold ], nAdded );
		Assert.True( nAdded > 0 );
		Assert.Equal( 1500 + nAdded, game.inventory.GetItemValue( GameInventory.ItemType.Skill, 0 ) );
		Assert.Equal( 1500 + nAdded, game.skillRankManager.GetCurrentSkill() );
	}

	//------------------------------------------------------------------ an unfinished grid
	[Fact]
	public void ShuffleAfterAnUnfinishedGridCostsSkillAndKeepsTheHistory()
	{
		GameSingleton game = MetaBoot.Start();
		MetaBoot.UnlockStarterCards( game );
		game.inventory.AddItemValue( GameInventory.ItemType.Skill, 0, 1500, GameInventory.ItemSource.Unknown );
		// Shuffle(false) charges no skill points, so nLastSkillPoints stays 0. SetLastResult then
		// leaves that grid aborted and pending.
		UnityEngine.Random.InitState( 4 );
		MetaBoot.Run( game, game.shuffleManager.Shuffle( false ) );
		Assert.Equal( 0, game.shuffleManager.nLastSkillPoints );
		game.shuffleManager.SetLastResult( GameContext.GameResult.Abort, ShuffleManager.GridStatus.Pending );	// as LaunchCoreloop

		// This Shuffle finds the pending grid unfinished and charges skill. The current skill is
		// expected to equal 1500 plus the negative nLastSkillPoints.
		MetaBoot.Run( game, game.shuffleManager.Shuffle( true ) );

		Assert.True( game.shuffleManager.nLastSkillPoints < 0 );
		Assert.Equal( 1500 + game.shuffleManager.nLastSkillPoints, game.skillRankManager.GetCurrentSkill() );
		// The history holds two entries separated by ';'. The first belongs to the aborted grid
		// and ends with '#' and the numeric value of Abort.
		string[] history = game.shuffleManager.SerializeHistory().Split( ';' );
		Assert.Equal( 2, history.Length );
		Assert.EndsWith( "#" + (int)GameContext.GameResult.Abort, history[ 0 ] );
	}

	[Fact]
	public void PendingShuffleDealsItsCardAndChestOutsideTheRules()
	{
		GameSingleton game = MetaBoot.Start();
		MetaBoot.UnlockStarterCards( game );
		CardModel card = game.cardManager.GetCardModel( 6u );
		// Queues card 6 with an Epic chest. The next Shuffle deals exactly these instead of
		// drawing them, then clears the pending card.
		game.shuffleManager.SetShufflePending( card, GameInventory.Chest.Epic, false, true );

		MetaBoot.Run( game, game.shuffleManager.Shuffle( true ) );

		Assert.Same( card, game.shuffleManager.cardModel );
		Assert.Equal( GameInventory.Chest.Epic, game.shuffleManager.eChosenChestType );
		Assert.Null( game.shuffleManager.pendingCardModel );
		Assert.Equal( "0_", game.shuffleManager.SerializeHistory() );	// counter untouched, no result kept
	}

	[Theory]
	[InlineData( 910, 4, 290 )]		// due 910 s ago: one at the due time and one per 300 s since, next in 290 s
	[InlineData( 5000, 5, -1 )]		// long overdue: capped at MAX_FREE_SHUFFLE 5, timer off
	public void FreeShufflesRefillPerElapsedPeriodUpToTheCap( int nSecondsOverdue, int nExpectedAdded, int nExpectedNextIn )
	{
		GameSingleton game = MetaBoot.Start();
		MetaBoot.UnlockStarterCards( game );
		uint nNow = (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();
		game.shuffleManager.DeserializeStatus( "0_" + ( nNow - nSecondsOverdue ) + "_1_0_0_1_0" );	// a saved status with its free-shuffle timer

		int nAdded;
		// GetNextFreeTimer adds the refilled shuffles to the inventory itself, so the Shuffle item
		// goes from 0 to nAdded. It returns the next absolute due time, or 0 when the cap is
		// reached.
		uint nNextTimer = game.shuffleManager.GetNextFreeTimer( out nAdded );

		Assert.Equal( nExpectedAdded, nAdded );
		Assert.Equal( nExpectedAdded, game.inventory.GetItemValue( GameInventory.ItemType.Shuffle, 0 ) );
		// Trace for 910 s overdue: one shuffle at the due time plus 910 / 300 = 3 later ones gives
		// 4, and the next is due at 4 × 300 − 910 = 290 s from now.
		Assert.Equal( nExpectedNextIn < 0 ? 0u : nNow + (uint)nExpectedNextIn, nNextTimer );
	}

	//------------------------------------------------------------------ XP
	const string XP_LEVELS = "<XP_LEVELS><LEVELDEF nLevel='1' nXP='0'/>"
		+ "<LEVELDEF nLevel='2' nXP='100'><REWARD eType='Currency' eIndex='Virtual' nValue='50'/><REWARD eType='DeckSlot' nIndex='1' nValue='1'/></LEVELDEF>"
		+ "<LEVELDEF nLevel='3' nXP='300' sRankTitleId='title_3'/><XPRARITY eRarity='Rare' nValue='25'/></XP_LEVELS>";

	[Fact]
	public void EachLevelUpGivesThatLevelsRewardsAndTitle()
	{
		GameSingleton game = MetaBoot.Start();
		game.unlockManager.CheckUnlocks();
		XpManager xp = game.xpManager;
		xp.LoadDefinitions( XP_LEVELS );
		// 350 XP passes both thresholds (100 and 300), so two level-ups follow.
		game.inventory.AddItemValue( GameInventory.ItemType.Experience, 0, 350, GameInventory.ItemSource.Unknown );

		xp.LevelUp();
		Assert.Equal( 2, xp.GetCurrentLevel() );
		// Reaching level 2 grants its REWARD entries: 50 Virtual currency and DeckSlot 1.
		Assert.Equal( 50, game.inventory.GetItemValue( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Virtual ) );
		Assert.Equal( 1, game.inventory.GetItemValue( GameInventory.ItemType.DeckSlot, 1 ) );
		Assert.True( xp.CanLevelUp() );
		xp.LevelUp();

		Assert.Equal( 3, xp.GetCurrentLevel() );
		Assert.Equal( "title_3", xp.sCurrentTitleId );
		// 350 is at least the 300 of level 3, so GetLevelForXp gives 3.
		Assert.Equal( 3, xp.GetLevelForXp( 350 ) );
		Assert.Equal( 25, xp.GetXpGainedForQuality( CardAsset.Quality.Rare ) );
		// DeckSlot 1 counts as unlocked at level 2 because its reward sits under that level.
		Assert.Equal( 2, xp.GetItemTypeUnlockLevel( GameInventory.ItemType.DeckSlot, 1 ) );
	}

	[Fact]
	public void LoadingTheLevelsGivesBackMissingUnlocksOfReachedLevelsOnly()
	{
		GameSingleton game = MetaBoot.Start();
		game.unlockManager.CheckUnlocks();
		// Experience index 1 holds the saved level (2), and index 0 holds the XP (150).
		game.inventory.AddItemValue( GameInventory.ItemType.Experience, 1, 2, GameInventory.ItemSource.Unknown );	// a saved level 2
		game.inventory.AddItemValue( GameInventory.ItemType.Experience, 0, 150, GameInventory.ItemSource.Unknown );

		game.xpManager.LoadDefinitions( XP_LEVELS );

		Assert.Equal( 2, game.xpManager.GetCurrentLevel() );
		// Loading hands back the missing DeckSlot unlock of the reached level 2, but not its
		// currency reward.
		Assert.Equal( 1, game.inventory.GetItemValue( GameInventory.ItemType.DeckSlot, 1 ) );
		Assert.Equal( 0, game.inventory.GetItemValue( GameInventory.ItemType.Currency, (int)GameInventory.Currency.Virtual ) );
		// Trace: (150 − 100) / (300 − 100) = 50 / 200 = 0.25 of the way from level 2 to level 3.
		Assert.Equal( 0.25f, game.xpManager.GetEarnedRatioXP() );
	}

	//------------------------------------------------------------------ objectives
	const string OBJECTIVES = "<OBJECTIVES>"
		+ "<QUEST sId='q1' eType='WinLevel'><WinLevel nAmount='1'/><REWARD eType='Chest' eIndex='Common' nValue='1'/></QUEST>"
		+ "<QUEST sId='q2' eType='WinLevel'><WinLevel nAmount='1'/><REWARD eType='Chest' eIndex='Common' nValue='1'/></QUEST>"
		+ "<QUEST sId='qc' eType='WinLevelWithCard'><WinLevelWithCard nAmount='1'><OR><CARD_ID/><CARD_RARITY sId='Epic'/></OR></WinLevelWithCard><REWARD eType='Chest' eIndex='Rare' nValue='1'/></QUEST>"
		+ "<ACHIEVEMENT sId='a1' eType='WinMission'><WinMission nAmount='2'/><REWARD eType='Chest' eIndex='Epic' nValue='1'/></ACHIEVEMENT>"
		+ "</OBJECTIVES>";

	[Fact]
	public void OnlyTheFirstQuestOfADifficultyProgressesAndCompletedQuestsCountAsMissions()
	{
		GameSingleton game = MetaBoot.Start();
		game.objectives.LoadDefinitions( OBJECTIVES );
		// Progress is cleared first, so only the quests added below take part.
		game.objectives.ResetProgress();
		game.objectives.AddProgress( "q1", 1, null, 0, 0 );
		game.objectives.AddProgress( "q2", 1, null, 0, 0 );

		// Both quests are WinLevel with amount 1, but this single win moves only q1. Its
		// completion also adds 1 to achievement a1.
		game.objectives.AddProgressValue( ObjectiveManager.ObjectiveType.WinLevel );

		Assert.True( game.objectives.GetProgress( "q1" ).bCompleted );
		Assert.Equal( 0, game.objectives.GetProgress( "q2" ).nValue );
		Assert.Equal( 1, game.objectives.GetProgress( "a1" ).nValue );	// through GameSingleton.OnObjectiveCompleted
		// Once q1 is removed, the next win goes to q2. Its completion brings a1 to its amount of
		// 2.
		game.objectives.RemoveProgress( "q1" );	// rewarded
		game.objectives.AddProgressValue( ObjectiveManager.ObjectiveType.WinLevel );
		Assert.True( game.objectives.GetProgress( "q2" ).bCompleted );
		Assert.True( game.objectives.GetProgress( "a1" ).bCompleted );
	}

	[Fact]
	public void CardQuestMatchesItsOverriddenCardOrRarityAndAsksTheShuffleForIt()
	{
		GameSingleton game = MetaBoot.Start();
		game.objectives.LoadDefinitions( OBJECTIVES );
		// The "3" given for qc is expected to show up as the card the shuffle rule context asks
		// for.
		game.objectives.AddProgress( "qc", 2, new[] { "3" }, 0, 0 );
		// q1 is added with a time 10 s in the past, so the WinLevel below is expected to leave it
		// at 0.
		game.objectives.AddProgress( "q1", 1, null, 1, (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime() - 10 );	// expired
		MetaBoot.UnlockStarterCards( game );
		ShuffleRuleManager.RuleContext context = new ShuffleRuleManager.RuleContext();

		game.objectives.UpdateShuffleRuleContext( context );
		// Of the three wins with a card, only two count toward qc, which stops at its amount 2.
		// The card 3 win is one of them.
		game.objectives.AddProgressValue( ObjectiveManager.ObjectiveType.WinLevelWithCard, 1, game.cardManager.GetCardModel( 1u ) );
		game.objectives.AddProgressValue( ObjectiveManager.ObjectiveType.WinLevelWithCard, 1, game.cardManager.GetCardModel( 3u ) );
		game.objectives.AddProgressValue( ObjectiveManager.ObjectiveType.WinLevelWithCard, 1, game.cardManager.GetCardModel( 6u ) );
		game.objectives.AddProgressValue( ObjectiveManager.ObjectiveType.WinLevel );

		Assert.Equal( 3u, Assert.Single( context.questCardNeededList ).nCardId );
		Assert.True( game.objectives.GetProgress( "qc" ).bCompleted );
		Assert.Equal( 2, game.objectives.GetProgress( "qc" ).nValue );
		Assert.Equal( 0, game.objectives.GetProgress( "q1" ).nValue );
	}

	[Fact]
	public void SavedProgressTheServerHasNotConfirmedIsSentAgainAfterLoading()
	{
		GameSingleton game = MetaBoot.Start();
		game.objectives.LoadDefinitions( OBJECTIVES );
		game.objectives.AddProgress( "q1", 3, null, 0, 0 );
		// One win gives q1 a value of 1 that is still waiting to be confirmed when the progress is
		// serialized.
		game.objectives.AddProgressValue( ObjectiveManager.ObjectiveType.WinLevel );	// sent: waiting for the answer
		string sSave = game.objectives.SerializeProgress( false );

		ObjectiveManager loaded = new ObjectiveManager();
		loaded.LoadDefinitions( OBJECTIVES );
		loaded.DeserializeProgress( sSave, false );

		// After the load, the value is back and the entry is still marked for sync.
		// SerializeProgress(true) therefore writes it out again.
		Assert.Equal( 1, loaded.GetProgress( "q1" ).nValue );
		Assert.True( loaded.GetProgress( "q1" ).IsSyncDirty() );
		Assert.StartsWith( "q1#1#", loaded.SerializeProgress( true ) );
	}

	//------------------------------------------------------------------ skill rank
	[Theory]
	[InlineData( 0u, 10u, new[] { -6, 6, 10, 16 } )]		// skill 0 raised to the range minimum 100: ratio 1, first item
	[InlineData( 1000u, 250u, new[] { -1, 11, 17, 26 } )]	// ratio 2.5: the item of ratio 2
	[InlineData( 1000u, 1u, new[] { -30, 1, 2, 4 } )]		// ratio 0.01: the fail loss kept within the points range
	public void SkillPointsUseTheItemOfTheRatioAndStayInRange( uint nSkill, uint nDifficulty, int[] nExpected )
	{
		SkillRankData data = new SkillRankData();
		lwXmlReader xr = new lwXmlReader();
		xr.Init( "<SKILL_RANKS><PARAMS nPlayerSkillRange='[100,1000]' nGridDifficultyRange='[0,100]' nSkillPointsRange='[-30,30]'/>"
			+ "<ITEMS><ITEM fRatio='0' fMultipliers='[5,5,1.5,1.5]'/><ITEM fRatio='2' fMultipliers='[1,4,1.5,1.5]'/></ITEMS></SKILL_RANKS>" );
		// Read must come before GetSkillPoints, since the ranges and the ratio items all come from
		// this document.
		data.Read( xr );

		Assert.Equal( nExpected, data.GetSkillPoints( nSkill, nDifficulty ) );
	}

	// The search the CORELOOP start uses for a random grid (SelreniaTools.GetRandomLevel) sets no tactic
	// requirement: it finds a shipped grid even though the solver used tactics on it.
	[Fact]
	public void SearchWithNoTacticRequirementFindsAGridOfTheAskedSize()
	{
		GameSingleton game = MetaBoot.Start();
		GridModel found = null;
		// The size is 5 by 5. The delegate keeps the last grid the search reports.
		game.gridCollectionManager.SearchWithCriteria( 5, 5, 2, 7, 0, 250, delegate( int nCollection, int nGrid, GridModel grid ) { found = grid; } );
		// The result of RunUntil is not asserted here. The NotNull check below is what fails the
		// test if no grid turned up.
		EngineLoop.RunUntil( () => found != null, 200 );

		Assert.NotNull( found );
		Assert.Equal( 5u, found.nGridWidth );
		Assert.Equal( 5u, found.nGridHeight );
	}
}

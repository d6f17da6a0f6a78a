// Tests of the card-side meta rules: shuffle rules, cards, chest rewards and tier unlocks.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// Card and tier data made by the tests, filled field by field as the asset loader fills serialized fields.
public static class MetaCardData
{
	/// <summary>
	/// Builds a card asset the way the asset loader would, by writing its non-public serialized
	/// fields. The grid is always 5 by 5, and each brick given becomes one brick entry carrying
	/// only its type. The card gets two levels: level 0 needs 0 copies and gives chest percents
	/// Common 60, Rare 30, Epic 10; level 1 needs 2 copies and gives all-zero percents. Every card
	/// made here therefore deals the same 60/30/10 chest rates at level 0, whichever card the
	/// shuffle picks.
	/// </summary>
	public static CardAsset Card( uint nId, CardAsset.Quality eQuality, int nDifficultyMin = 0, int nDifficultyMax = 100, params GameEnums.GridBrick[] bricks )
	{
		// A ScriptableObject has to come from CreateInstance rather than a constructor, so the
		// fields are filled afterwards.
		CardAsset card = ScriptableObject.CreateInstance<CardAsset>();
		card.name = "Card_" + nId;
		// Each name must match a non-public instance field exactly. For an unknown name, GetField
		// returns null and the SetValue call throws a NullReferenceException, so a renamed field
		// fails the test during setup.
		Set( card, "m_nId", nId );
		Set( card, "m_eQuality", eQuality );
		Set( card, "m_nGridWidth", 5 );
		Set( card, "m_nGridHeight", 5 );
		Set( card, "m_nDifficultyMin", nDifficultyMin );
		Set( card, "m_nDifficultyMax", nDifficultyMax );
		Set( card, "m_sNameLocalizedKey", "card_" + nId );
		CardAsset.GameBrickData[] brickData = new CardAsset.GameBrickData[ bricks.Length ];
		for( int i = 0; i < bricks.Length; ++i )
			brickData[ i ].eType = bricks[ i ];
		Set( card, "m_gameBricks", brickData );
		// Chest percents in enum order: Bag, Common, Rare, Epic, Legendary, Tutorial, Starter, Bag2, Bag3, ...
		Set( card, "m_levelsData", new[] { Level( 0, new float[] { 0, 60, 30, 10, 0, 0, 0, 0, 0, 0, 0, 0 } ), Level( 2, new float[ 12 ] ) } );
		return card;
	}

	/// <summary>
	/// Every level gets 10 points per cell and an empty power list. The chest-percent array is
	/// stored as passed in.
	/// </summary>
	static CardAsset.LevelData Level( int nCardsRequired, float[] fChestPercents )
	{
		CardAsset.LevelData level = new CardAsset.LevelData();
		level.nCardsRequired = nCardsRequired;
		level.nPointsPerCell = 10;
		level.powers = new CardAsset.PowerData[ 0 ];
		level.fChestPercents = fChestPercents;
		return level;
	}

	/// <summary>
	/// The tier lists the given cards in the order passed.
	/// </summary>
	public static TierAsset Tier( params CardAsset[] cards )
	{
		TierAsset tier = ScriptableObject.CreateInstance<TierAsset>();
		Set( tier, "m_cards", cards );
		return tier;
	}

	static void Set( object target, string sField, object value )
	{
		target.GetType().GetField( sField, BindingFlags.NonPublic | BindingFlags.Instance ).SetValue( target, value );
	}

	// A rule context as ShuffleManager.Shuffle builds it, for the given cards.
	public static ShuffleRuleManager.RuleContext Context( bool bManual, params CardModel[] cards )
	{
		// Only the fields listed here are set. A test that needs the latest unlocked tier, the
		// abort flag or quest cards sets them on the returned context itself.
		ShuffleRuleManager.RuleContext context = new ShuffleRuleManager.RuleContext();
		context.bManualShuffle = bManual;
		context.nShuffleCounter = 1;
		context.shuffleResults = new List<ShuffleManager.ShuffleResult>();
		context.availableCards = new List<ShuffleRuleManager.WeightedCard>();
		foreach( CardModel card in cards )
			context.availableCards.Add( new ShuffleRuleManager.WeightedCard( card ) );
		// The unlocked count equals the number of cards passed. The quest rule's force threshold
		// uses it: with three cards and ratio 1 it reaches 4.
		context.nUnlockedCardCount = cards.Length;
		return context;
	}

	/// <summary>
	/// Wraps the rule fragment in the two root elements LoadDefinitions reads. An empty fragment
	/// gives a manager with no rules.
	/// </summary>
	public static ShuffleRuleManager Rules( string sRules )
	{
		ShuffleRuleManager rules = new ShuffleRuleManager();
		rules.LoadDefinitions( "<SHUFFLE_RULES><RULES>" + sRules + "</RULES></SHUFFLE_RULES>" );
		return rules;
	}

	/// <summary>
	/// Only the dealt card is returned. The difficulty range and rate outputs are thrown away; the
	/// grid-history test calls Apply itself to check them.
	/// </summary>
	public static CardModel Apply( ShuffleRuleManager rules, ShuffleRuleManager.RuleContext context, out float[] fChestRates )
	{
		CardModel card;
		Vec2i v2Range;
		int nRate;
		rules.Apply( context, out card, out fChestRates, out v2Range, out nRate );
		return card;
	}

	/// <summary>
	/// The constructor takes only the id, the manual flag and the difficulty, so the card and the
	/// game result are set afterwards.
	/// </summary>
	public static ShuffleManager.ShuffleResult Result( CardModel card, bool bManual, int nGridDifficulty, GameContext.GameResult eResult )
	{
		ShuffleManager.ShuffleResult result = new ShuffleManager.ShuffleResult( card.GetId(), bManual, nGridDifficulty );
		result.cardModel = card;
		result.eGameResult = eResult;
		return result;
	}
}

/// <summary>
/// xUnit creates a new instance for each test, so every test gets fresh copies of the three card
/// models below. Common has no bricks and difficulty 0–100. Rare has a Bomb brick and difficulty
/// 150–250, outside the 40–120 range the grid-history test derives. Epic has a Bomb brick and
/// difficulty 0–100.
/// </summary>
public class CardTests
{
	readonly CardModel common = new CardModel( MetaCardData.Card( 1, CardAsset.Quality.Common ), 0, 0 );
	readonly CardModel rare = new CardModel( MetaCardData.Card( 2, CardAsset.Quality.Rare, 150, 250, GameEnums.GridBrick.Bomb ), 1, 0 );
	readonly CardModel epic = new CardModel( MetaCardData.Card( 3, CardAsset.Quality.Epic, 0, 100, GameEnums.GridBrick.Bomb ), 1, 1 );

	//------------------------------------------------------------------ shuffle rules
	[Fact]
	public void NoRulesDealEveryCardWithItsOwnChestRates()
	{
		// With no rules, the weights alone pick the card. After 200 manual deals with seed 1, each
		// of the three cards is expected to have come up.
		ShuffleRuleManager rules = MetaCardData.Rules( "" );
		HashSet<CardModel> dealt = new HashSet<CardModel>();
		float[] fChestRates = null;
		// Seeding Unity's generator makes the sequence of picks repeatable, so the deal counts
		// give the same result on every run.
		UnityEngine.Random.InitState( 1 );
		for( int i = 0; i < 200; ++i )
			dealt.Add( MetaCardData.Apply( rules, MetaCardData.Context( true, common, rare, epic ), out fChestRates ) );

		Assert.Equal( 3, dealt.Count );
		Assert.Equal( 60f, fChestRates[ (int)GameInventory.Chest.Common ] );
		Assert.Equal( 30f, fChestRates[ (int)GameInventory.Chest.Rare ] );
		Assert.Equal( 10f, fChestRates[ (int)GameInventory.Chest.Epic ] );
	}

	[Fact]
	public void ACardWeightedToZeroForOlderTiersIsNeverDealt()
	{
		// Weights [100,0] apply to automatic shuffles here, since the context is not manual.
		// Common is expected to get weight 0, so all 1000 deals must be rare.
		ShuffleRuleManager rules = MetaCardData.Rules(
			"<RULE eRuleType='ForceCardWeightOnLatestUnlockedTiers'><PARAMS nAutomaticShuffleCardWeights='[100,0]' nManualShuffleCardWeights='[100,0]'/></RULE>" );
		float[] fChestRates;
		UnityEngine.Random.InitState( 5 );
		for( int i = 0; i < 1000; ++i )
		{
			ShuffleRuleManager.RuleContext context = MetaCardData.Context( false, common, rare );
			// Context leaves the latest tier index unset, so it is set again on each fresh
			// context.
			context.nLatestUnlockedTierIndex = 1;
			Assert.Same( rare, MetaCardData.Apply( rules, context, out fChestRates ) );
		}
	}

	[Theory]
	[InlineData( true, 2 )]		// aborted game: only cards up to Rare, chest rates lowered from the low end
	[InlineData( false, 3 )]	// finished game: the rule does nothing
	public void GameAbortRuleKeepsLowRaritiesAndOverridesChestRates( bool bGameAbort, int nCardsLeft )
	{
		// The Rare cap removes epic from the list, leaving 2 of 3 cards. The expected Common 80
		// and Rare 15 are the card's 60 and 30 moved by +20 and −15, taken from the low end. Epic
		// has no entry in the list and is expected at 0.
		ShuffleRuleManager rules = MetaCardData.Rules(
			"<RULE eRuleType='ForceCardRarityAndChestRatesOnGameAbort'><PARAMS eCardRarity='Rare' bChestRateLowToHigh='true' nChestRates='[+20,-15]'/></RULE>" );
		ShuffleRuleManager.RuleContext context = MetaCardData.Context( true, common, rare, epic );
		context.bGameAbort = bGameAbort;
		float[] fChestRates;

		CardModel card = MetaCardData.Apply( rules, context, out fChestRates );

		// Apply filters availableCards in place, so its count afterwards shows how many cards the
		// rule removed.
		Assert.Equal( nCardsLeft, context.availableCards.Count );
		if( bGameAbort )
		{
			Assert.NotSame( epic, card );
			Assert.Equal( new[] { 80f, 15f, 0f }, new[] { fChestRates[ (int)GameInventory.Chest.Common ], fChestRates[ (int)GameInventory.Chest.Rare ], fChestRates[ (int)GameInventory.Chest.Epic ] } );
		}
	}

	[Theory]
	[InlineData( true, 2 )]		// manual-only rule on a manual shuffle: the last card is excluded
	[InlineData( false, 3 )]	// manual-only rule on an automatic shuffle: skipped
	public void RepeatExclusionRuleFollowsItsShuffleMode( bool bManual, int nCardsLeft )
	{
		// The rates are 100, so the exclusion happens every time the rule runs. On an automatic
		// shuffle, nAutomaticShuffleRates is also 100, yet no card is removed; only the
		// eShuffleMode attribute can account for that.
		ShuffleRuleManager rules = MetaCardData.Rules(
			"<RULE eRuleType='ExcludeCardOnRepeatingCards' eShuffleMode='Manual'><PARAMS nManualShuffleRate='100' nAutomaticShuffleRates='[100]'/></RULE>" );
		ShuffleRuleManager.RuleContext context = MetaCardData.Context( bManual, common, rare, epic );
		// The single history entry makes rare the last card dealt, which is the card the rule
		// excludes.
		context.shuffleResults.Add( MetaCardData.Result( rare, true, 50, GameContext.GameResult.Win ) );
		float[] fChestRates;

		CardModel card = MetaCardData.Apply( rules, context, out fChestRates );

		Assert.Equal( nCardsLeft, context.availableCards.Count );
		if( bManual )
			Assert.NotSame( rare, card );
	}

	[Fact]
	public void RepeatExclusionKeepsTheOnlyCardLeft()
	{
		// The only card is also the last one dealt. Removing it would leave nothing to deal, and
		// the test expects common to be dealt anyway.
		ShuffleRuleManager rules = MetaCardData.Rules(
			"<RULE eRuleType='ExcludeCardOnRepeatingCards'><PARAMS nManualShuffleRate='100' nAutomaticShuffleRates='[100]'/></RULE>" );
		ShuffleRuleManager.RuleContext context = MetaCardData.Context( true, common );
		context.shuffleResults.Add( MetaCardData.Result( common, true, 50, GameContext.GameResult.Win ) );
		float[] fChestRates;

		Assert.Same( common, MetaCardData.Apply( rules, context, out fChestRates ) );
	}

	[Fact]
	public void RarityRateOfZeroIsNeverForced()
	{
		// The shuffle range [0,5] covers a context whose counter is 1. With rates [0,100], each of
		// the 1000 automatic deals is expected to be rare.
		ShuffleRuleManager rules = MetaCardData.Rules(
			"<RULE eRuleType='ForceCardRarityOnConsecutiveAutomaticShuffles'><PARAMS nShufflesRange='[0,5]' nCardRarityRates='[0,100]'/></RULE>" );
		float[] fChestRates;
		UnityEngine.Random.InitState( 9 );
		for( int i = 0; i < 1000; ++i )
			Assert.Same( rare, MetaCardData.Apply( rules, MetaCardData.Context( false, common, rare ), out fChestRates ) );
	}

	[Theory]
	[InlineData( true, 1 )]		// the last two cards share the Bomb brick: cards with bombs are left out
	[InlineData( false, 3 )]	// nothing shared: every card stays
	public void BricksRepeatedOnTheLastShufflesAreLeftOut( bool bBothBombs, int nCardsLeft )
	{
		// Only the last two history entries count. With bBothBombs they are epic and rare, which
		// share Bomb, so both bomb cards are removed and only common stays. Otherwise they are
		// common, which has no bricks, and rare, so no brick is shared. The older first entry
		// never counts.
		ShuffleRuleManager rules = MetaCardData.Rules( "<RULE eRuleType='ExcludeCardsOnRepeatingGridBricks'><PARAMS nConsecutiveShuffles='2'/></RULE>" );
		ShuffleRuleManager.RuleContext context = MetaCardData.Context( false, common, rare, epic );
		context.shuffleResults.Add( MetaCardData.Result( common, false, 50, GameContext.GameResult.Win ) );
		context.shuffleResults.Add( MetaCardData.Result( bBothBombs ? epic : common, false, 50, GameContext.GameResult.Win ) );
		context.shuffleResults.Add( MetaCardData.Result( rare, false, 50, GameContext.GameResult.Win ) );
		float[] fChestRates;

		CardModel card = MetaCardData.Apply( rules, context, out fChestRates );

		Assert.Equal( nCardsLeft, context.availableCards.Count );
		if( bBothBombs )
			Assert.Same( common, card );
	}

	[Fact]
	public void GridHistoryRuleWeightsCardsInsideTheWonToLostDifficultyRange()
	{
		// The four history entries lie within the 3–10 size limits. Cards whose difficulty range
		// overlaps the derived range get weight 300. The grid difficulty rate 250 comes back
		// through nRate.
		ShuffleRuleManager rules = MetaCardData.Rules(
			"<RULE eRuleType='ForceGridDifficultyWeightOnGridResultHistory'><PARAMS nGridResultHistorySizeMin='3' nGridResultHistorySizeMax='10' nCardWeightRate='300' nGridDifficultyWeightRate='250' nGridDifficultyRangeMargin='10'/></RULE>" );
		ShuffleRuleManager.RuleContext context = MetaCardData.Context( false, common, rare, epic );
		context.shuffleResults.Add( MetaCardData.Result( common, false, 20, GameContext.GameResult.Win ) );
		context.shuffleResults.Add( MetaCardData.Result( common, false, 40, GameContext.GameResult.Win ) );
		context.shuffleResults.Add( MetaCardData.Result( rare, false, 130, GameContext.GameResult.Lose ) );
		// The expected medians of 30 and 130 leave out this entry with result Count.
		context.shuffleResults.Add( MetaCardData.Result( rare, false, 999, GameContext.GameResult.Count ) );
		CardModel card;
		float[] fChestRates;
		Vec2i v2Range;
		int nRate;

		rules.Apply( context, out card, out fChestRates, out v2Range, out nRate );

		// Won median 30, lost median 130, margin 10% of 100 pulls both in by 10.
		Assert.Equal( 40, v2Range.x );
		Assert.Equal( 120, v2Range.y );
		Assert.Equal( 250, nRate );
		// Common and epic (0–100) overlap 40–120 and get 300. Rare (150–250) does not, so it keeps
		// its starting weight of 100.
		Assert.Equal( new[] { 300, 100, 300 }, context.availableCards.ConvertAll( wc => wc.nWeight ).ToArray() );
	}

	[Fact]
	public void QuestCardIsForcedOnceItWaitedLongEnoughAndHeldBackBefore()
	{
		ShuffleRuleManager rules = MetaCardData.Rules( "<RULE eRuleType='ForceCardNeededForQuest'><PARAMS fCardCountRatioForce='1' fCardCountRatioExclude='0'/></RULE>" );
		ShuffleRuleManager.RuleContext context = MetaCardData.Context( false, common, rare, epic );
		// The quest object keeps its own shuffle count, so the same instance carries the count
		// across both contexts below.
		ShuffleRuleManager.QuestCardNeeded quest = new ShuffleRuleManager.QuestCardNeeded( rare.GetId() );
		context.questCardNeededList = new List<ShuffleRuleManager.QuestCardNeeded> { quest };
		float[] fChestRates;

		quest.nShuffleCount = 1;	// at or under the exclude count (0 + 1): held back
		Assert.NotSame( rare, MetaCardData.Apply( rules, context, out fChestRates ) );

		quest.nShuffleCount = 4;	// at the force count (3 cards x 1 + 1): dealt, count restarts
		// A fresh context restores all three cards, so the second deal does not start from the
		// list the first Apply left.
		context = MetaCardData.Context( false, common, rare, epic );
		context.questCardNeededList = new List<ShuffleRuleManager.QuestCardNeeded> { quest };
		Assert.Same( rare, MetaCardData.Apply( rules, context, out fChestRates ) );
		Assert.Equal( 0, quest.nShuffleCount );
	}

	//------------------------------------------------------------------ cards
	[Fact]
	public void CopiesCountTowardTheNextLevelOnlyAndTheUpgradeCountFollows()
	{
		// Card 1 is a shipped card, which starts with one copy after the starter unlock.
		GameSingleton game = MetaBoot.Start();
		MetaBoot.UnlockStarterCards( game );
		CardManager cards = game.cardManager;
		CardModel card = cards.GetCardModel( 1u );

		Assert.False( cards.AddCardOccurrence( 1u, 1 ) );	// already owned: not a new card
		// Two copies after adding one shows the starter unlock had already given one, enough for
		// the next level's requirement.
		Assert.Equal( 2, card.nOccurrencesCount );
		Assert.Equal( 1, cards.nCardUpgradeNotif );

		Assert.Same( card, cards.GetUpgradableCard() );
		card.LevelUp();
		// Levelling up spends the copies, so the count restarts at 0 for the next level.
		Assert.Equal( 0, card.nOccurrencesCount );
		Assert.False( card.bIsLocked );
		cards.AddCardOccurrence( 1u, 5 );
		Assert.False( card.CanLevelUp( false ) );		// level 1 is the last level of the shipped cards
		// int.MaxValue is a count no number of copies reaches, so level 1 can never be passed.
		Assert.Equal( int.MaxValue, card.GetCurrentCardsRequired( 1 ) );
	}

	//------------------------------------------------------------------ chest rewards
	[Theory]
	[InlineData( 0, true )]		// enough chests opened: the first card is the Common not owned yet
	[InlineData( 5, false )]	// too few chests opened: the two owned Commons
	public void ChestCardsFollowTheNewCardRule( int nMinChests, bool bExpectNew )
	{
		// CheckUnlocks runs the first-launch unlocks. Cards 1 and 2 are then owned, which leaves
		// card 3 as the Common not owned yet.
		GameSingleton game = MetaBoot.Start();
		game.unlockManager.CheckUnlocks();
		game.cardManager.AddCardOccurrence( 1u, 1 );
		game.cardManager.AddCardOccurrence( 2u, 1 );
		// The threshold is set before GetRewards reads it. A threshold of 0 is met at once, while
		// 5 is not met yet.
		GameParams.MIN_CHESTS_FOR_NEW_CARDS = new[] { nMinChests };
		// Occurrences 100;0;0;0 make every random card Common. nValue 2 on the one item gives two
		// card rewards.
		game.chestRewardManager.LoadDefinitions( "<CARDS_RARITY><ITEM nTierId='0' sOccurences='100;0;0;0'/></CARDS_RARITY>"
			+ "<CHEST_REWARD><CHEST nId='1' nTimeWait='60'><TIER nId='0'><ITEM eType='Card' eIndex='Random' nValue='2'/></TIER></CHEST></CHEST_REWARD>" );
		UnityEngine.Random.InitState( 11 );

		GameInventory.GameItem[] items = game.chestRewardManager.GetRewards( GameInventory.Chest.Common );

		Assert.Equal( 2, items.Length );
		Assert.Equal( bExpectNew, Array.Exists( items, item => item.nIndex == 3 ) );
	}

	[Theory]
	[InlineData( 0, 3 )]		// two distinct Commons, one extra copy from fParam 3
	[InlineData( 1999, 3 )]		// skill rank 1: no card perk yet
	[InlineData( 2000, 4 )]		// skill rank 2 of SkillRankConfig: BonusCardsPerChest 1
	public void FixedRarityChestItemDealsDistinctCardsPlusExtraAndPerkCopies( int nSkill, int nExpectedCopies )
	{
		// The skill value is added to the inventory before the rewards are drawn, so the rank
		// comes from it.
		GameSingleton game = MetaBoot.Start();
		MetaBoot.UnlockStarterCards( game );
		game.inventory.AddItemValue( GameInventory.ItemType.Skill, 0, nSkill, GameInventory.ItemSource.Unknown );
		// With this threshold of 5 no new card can appear, just as in the previous test, so both
		// rewards come from the owned Commons.
		GameParams.MIN_CHESTS_FOR_NEW_CARDS = new[] { 5 };
		game.chestRewardManager.LoadDefinitions( "<CARDS_RARITY><ITEM nTierId='0' sOccurences='60;30;8;2'/></CARDS_RARITY>"
			+ "<CHEST_REWARD><CHEST nId='2' nTimeWait='60'><TIER nId='0'><ITEM eType='Card' eIndex='Common' nValue='2' fParam='3'/></TIER></CHEST></CHEST_REWARD>" );
		UnityEngine.Random.InitState( 2 );

		GameInventory.GameItem[] items = game.chestRewardManager.GetRewards( GameInventory.Chest.Rare );

		Assert.Equal( 2, items.Length );
		Assert.NotEqual( items[ 0 ].nIndex, items[ 1 ].nIndex );
		// For example, at skill 2000: two distinct cards give 2 copies, fParam 3 adds 1, and the
		// perk adds 1, for 4 in all.
		Assert.Equal( nExpectedCopies, items[ 0 ].nValue + items[ 1 ].nValue );
		foreach( GameInventory.GameItem item in items )
			Assert.Equal( CardAsset.Quality.Common, game.cardManager.GetCardModel( (uint)item.nIndex ).eQuality );
	}

	[Fact]
	public void PerkBonusCardsNeedACardInTheChest()
	{
		// The same 2000 skill grants the card perk, but the chest holds only a currency item.
		GameSingleton game = MetaBoot.Start();
		MetaBoot.UnlockStarterCards( game );
		game.inventory.AddItemValue( GameInventory.ItemType.Skill, 0, 2000, GameInventory.ItemSource.Unknown );
		game.chestRewardManager.LoadDefinitions( "<CARDS_RARITY><ITEM nTierId='0' sOccurences='60;30;8;2'/></CARDS_RARITY>"
			+ "<CHEST_REWARD><CHEST nId='2' nTimeWait='60'><TIER nId='0'><ITEM eType='Currency' eIndex='Virtual' nValue='20' fParam='20'/></TIER></CHEST></CHEST_REWARD>" );

		GameInventory.GameItem[] items = game.chestRewardManager.GetRewards( GameInventory.Chest.Rare );

		// The perk adds no card when no card is in the chest, so the single currency item is the
		// only reward.
		Assert.Equal( GameInventory.ItemType.Currency, Assert.Single( items ).eType );
	}

	//------------------------------------------------------------------ unlocks
	[Fact]
	public void UnlockingTheNextTierThroughARewardGivesOneOfItsLowestQualityCards()
	{
		// Tier 0 comes from the shipped assets and tier 1 is built here: one Rare, then two
		// Commons. ReloadTierAsset swaps these in before the unlock definitions are read.
		GameSingleton game = MetaBoot.Start();
		TierAsset[] tiers = { lwAssetHolder.GetArrayAssetElement<TierAsset>( "Tiers", 0 ),
			MetaCardData.Tier( MetaCardData.Card( 20, CardAsset.Quality.Rare ), MetaCardData.Card( 21, CardAsset.Quality.Common ), MetaCardData.Card( 22, CardAsset.Quality.Common ) ) };
		game.cardManager.ReloadTierAsset( tiers );
		game.unlockManager.LoadDefinitions( "<UNLOCKS>"
			+ "<UNLOCK eConditionType='FirstLaunch' nConditionValue='1'><REWARD eType='TierCard' nIndex='1' nValue='1'/></UNLOCK>"
			+ "<UNLOCK eConditionType='UniqueCardsInTier' nConditionParam='1' nConditionValue='2'><REWARD eType='TierCard' nIndex='2' nValue='1'/></UNLOCK>"
			+ "</UNLOCKS>" );
		// The first-launch rule runs here. Card 2 is then added, and tier 1 is expected to still
		// be locked.
		game.unlockManager.CheckUnlocks();
		game.cardManager.AddCardOccurrence( 2u, 1 );
		Assert.True( game.cardManager.IsTierLocked( 1 ) );
		GameInventory.GameItem[] rewards = { new GameInventory.GameItem( GameInventory.ItemType.Card, 1, 1, GameInventory.ItemSource.Chest ) };

		// The rewards are passed by ref because GiveRewards can hand back a longer array. Here it
		// grows to two entries, with the tier-unlock card appended after the chest card.
		game.GiveRewards( ref rewards, "Test", null, "Test", false, false );

		Assert.False( game.cardManager.IsTierLocked( 1 ) );
		Assert.Equal( 1, game.cardManager.GetLatestUnlockedTierIndex() );
		Assert.Equal( 2, rewards.Length );
		// The appended card is one of the two Commons, never the Rare 20, so one card of tier 1 is
		// unlocked and 20 stays locked.
		Assert.Contains( (uint)rewards[ 1 ].nIndex, new[] { 21u, 22u } );
		Assert.Equal( 1, game.cardManager.GetTierCardsUnlockedCount( 1 ) );
		Assert.True( game.cardManager.GetCardModel( 20u ).bIsLocked );
		Assert.True( game.save.m_bNewTierUnlocked );
	}
}

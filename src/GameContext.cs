/*
 * Holds the state of the level being played (level model, card, score goals, feature flags) and
 * runs its start and end. SetCurrentLevelModel fills in the level, card and goals. GameStart
 * stamps the start time and reports the start to tracking and the network. FinishGame writes the
 * result into the shared GameStats, updates the shuffle and tutorial managers and can save.
 * GameStop reads that result, computes coins, skill class and skill points, updates player and
 * card statistics, and sends a LevelEnd record. The work goes through the GameSingleton instance,
 * and most level methods dereference m_levelModel and m_levelGoals, so a level must be set before
 * they run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class GameContext
{
    /// <summary>
    /// GameStart compares eBeginAction with Retry to decide whether the start counts as a retry;
    /// Count is the number of real values.
    /// </summary>
    public enum GameAction
    {
        Menu = 0,
        Retry = 1,
        Next = 2,
        Count = 3
    }
    /// <summary>
    /// FinishGame counts a completed level only for Solo levels.
    /// </summary>
    public enum GameLevelType
    {
        Solo = 0,
        Received = 1,
        Count = 2
    };
    /// <summary>
    /// Stored in GameStats.eResult, mapped one to one onto tracking results in GameStop, and cast
    /// to int for LevelEnd.
    /// </summary>
    public enum GameResult
    {
        Win = 0,
        Lose = 1,
        Abort = 2,
        Retry = 3,
        Count = 4
    }

    /// <summary>
    /// Only exposed through the read-only gameMode property and never assigned here, so it keeps
    /// the default Classic (0).
    /// </summary>
    public enum GameMode
    {
        Classic = 0,
        Blitz = 1,
    };

    /// <summary>
    /// GameStart reads it to label a restart after a win, loss or pause.
    /// </summary>
    public GameAction eBeginAction;
    public GameAction eQuitAction;

    private LevelModel m_levelModel;
    private LevelView m_levelView;
    private GameMenu m_gameMenu;
    private LevelGoals m_levelGoals;
    private bool m_bTutoLevel;
    private bool m_bIsEndOfFTUE;
    /// <summary>
    /// Unlike the other flags, this one and the other fields initialized to true start enabled.
    /// </summary>
    private bool m_bLockedCells = true;
    private bool m_bUnlockAll;
    private bool m_bDontRevealAfterError = true;
    private bool m_bIsInSimulation;
    private bool m_bMustShowNewVersion;
    private bool m_bDisableGridSeparators = true;
    private SimulatorManager m_simulatorManager;
    private GameLevelType m_eGameLevelType;
    private GameMode m_gameMode;
    private bool m_bCanChangeLanguage = true;
    private bool m_bCaptureDuringSimu;
    private bool m_bSaveDifficultyCurveLog;
    private bool m_bNeedToUpdateAssetBundle;
    private bool m_bAllowTileDrag;
    private bool m_bAllowSmartMessage;
    private bool m_bForceSolverToPlaceBonus;
    private bool m_bDamagePatternWhenDrawing;
    int m_nForcedWonStars = -1;
    private bool m_bAllowLuckyFeature;
    /// <summary>
    /// Built up by CheckAndSaveDifficultyLog while m_bSaveDifficultyCurveLog is set; it starts
    /// null, and the first append treats null as empty.
    /// </summary>
    private string m_sDifficultyCurveLog;
    /// <summary>
    /// Both indices default to -1 and are overwritten on every SetCurrentLevelModel call.
    /// </summary>
    int m_nCurrentCollection = -1;
    int m_nCurrentGridIndex = -1;
    /// <summary>
    /// -1 means no compatibility test is running; any value of 0 or more turns bIsInCompatTest on,
    /// and FinishGame then advances it once per finished level.
    /// </summary>
    int m_nCompatLevel = -1;
    private bool m_bCanPlayGridFromCollection = true;
    private bool m_bDisableAllBonusOnError = true;
    /// <summary>
    /// Stamped by GameStart and sent as the begin time in the LevelEnd record built by GameStop.
    /// </summary>
    private uint m_nLevelStartTime;
    Color[] m_paletteColorArray;
    /// <summary>
    /// uint.MaxValue is the sentinel for "no quick play card"; bIsInQuickPlay tests against it.
    /// </summary>
    uint m_nQuickPlayCardId = uint.MaxValue;
    bool m_bFastTransition = true;
    private CardModel m_currentCardModel;


    /// <summary>
    /// In GameStop, online mode cancels the coin reward on a win, and it lets skill points update
    /// even when the level was aborted.
    /// </summary>
    public bool m_bOnlineMode;

    public delegate void OnMenuChanged();
    public OnMenuChanged onMenuChanged;

    public SimulatorManager simulatorManager { get { return m_simulatorManager; } }
    public LevelModel currentLevelModel { get { return m_levelModel; } }
    public LevelView currentLevelView { get { return m_levelView; } set { m_levelView = value; } }
    /// <summary>
    /// The setter stores the menu first, then notifies any onMenuChanged subscribers.
    /// </summary>
    public GameMenu currentMenu { get { return m_gameMenu; } set { m_gameMenu = value; if (onMenuChanged != null) onMenuChanged(); } }
    public LevelGoals levelGoals { get { return m_levelGoals; } }
    public bool bTutoLevel { get { return m_bTutoLevel; } }
    public bool bIsEndOfFTUE { get { return m_bIsEndOfFTUE; } set { m_bIsEndOfFTUE = value; } }
    public bool bLockedCells { get { return m_bLockedCells; } set { m_bLockedCells = value; } }
    public bool unlockAll { get { return m_bUnlockAll; } set { m_bUnlockAll = value; } }
    /// <summary>
    /// Entering or leaving simulation also switches difficulty-curve logging on or off to match.
    /// </summary>
    public bool isInSimulation { get { return m_bIsInSimulation; } set { m_bIsInSimulation = value; m_bSaveDifficultyCurveLog = value; } }
    public bool mustShowNewVersion { get { return m_bMustShowNewVersion; } set { m_bMustShowNewVersion = value; } }
    public bool bDontRevealAfterError { get { return m_bDontRevealAfterError; } }
    public bool bDisableGridSeparators { get { return m_bDisableGridSeparators; } }
    public GameLevelType eGameLevelType { get { return m_eGameLevelType; } set { m_eGameLevelType = value; } }
    public GameMode gameMode { get { return m_gameMode; } }
    public bool bCanChangeLanguage { get { return m_bCanChangeLanguage; } }
    public bool bCaptureDuringSimu
    {
        get { return m_bCaptureDuringSimu; }
        set { m_bCaptureDuringSimu = value; }
    }
    public bool bSaveDifficultyCurveLog { set { m_bSaveDifficultyCurveLog = value; } }
    public bool bNeedToUpdateAssetBundle { get { return m_bNeedToUpdateAssetBundle; } set { m_bNeedToUpdateAssetBundle = value; } }
    public bool bAllowTileDrag { get { return m_bAllowTileDrag; } set { m_bAllowTileDrag = value; } }
    public bool bAllowSmartMessage { get { return m_bAllowSmartMessage; } set { m_bAllowSmartMessage = value; } }
    public bool bForceSolverToPlaceBonus { get { return m_bForceSolverToPlaceBonus; } set { m_bForceSolverToPlaceBonus = value; } }
    public bool bDamagePatternWhenDrawing { get { return m_bDamagePatternWhenDrawing; } }
    public int nForcedWonStars { get { return m_nForcedWonStars; } set { m_nForcedWonStars = value; } }
    public string sDifficultyCurveLog { get { return m_sDifficultyCurveLog; } }
    /// <summary>
    /// Reads through m_levelGoals, so it needs a prior SetCurrentLevelModel call with bUpdateScore
    /// set.
    /// </summary>
    public lwEnumArray<LevelGoals.Kind, int> nCurrentLevelScoreGoals { get { return m_levelGoals.nScoreGoals; } }
    public int nCurrentCollection { get { return m_nCurrentCollection; } }
    public int nCurrentGridIndex { get { return m_nCurrentGridIndex; } }
    public int nCompatLevel { get { return m_nCompatLevel; } set { m_nCompatLevel = value; } }
    public bool bIsInCompatTest { get { return m_nCompatLevel >= 0; } }

    public bool bAllowLuckyFeature { get { return m_bAllowLuckyFeature; } }

    public bool bCanPlayGridFromCollection { get { return m_bCanPlayGridFromCollection; } }
    public bool bDisableAllBonusOnError { get { return m_bDisableAllBonusOnError; } }
    public Color[] paletteColorArray { get { return m_paletteColorArray; } set { m_paletteColorArray = value; } }
    public uint nQuickPlayCardId { get { return m_nQuickPlayCardId; } set { m_nQuickPlayCardId = value; } }
    /// <summary>
    /// The setter ignores the value it is given: assigning either true or false resets the card id
    /// to the sentinel, which ends quick play.
    /// </summary>
    public bool bIsInQuickPlay { get { return m_nQuickPlayCardId != uint.MaxValue; } set { m_nQuickPlayCardId = uint.MaxValue; } }
    public bool bFastTransition { get { return m_bFastTransition; } set { m_bFastTransition = value; } }



    public CardModel currentCardModel { get { return m_currentCardModel; } }


    /// <summary>
    /// Clears only the unlock-all flag and the palette; level, card and goals are left as they are.
    /// </summary>
    public void Reset()
    {
        m_bUnlockAll = false;
        m_paletteColorArray = null;
    }

    /// <summary>
    /// Replaces the current level, card and grid location in one call. The goals object is created
    /// on first use and re-initialized afterwards. With bUpdateScore false, the goals from the
    /// previous level stay in place.
    /// </summary>
    public void SetCurrentLevelModel(LevelModel levelModel, CardModel cardModel = null, int nCollectionIndex = -1, int nGridIndex = -1,
        bool bTutoLevel = false, bool bUpdateScore = true)
    {
        m_levelModel = levelModel;
        m_currentCardModel = cardModel;
        m_nCurrentCollection = nCollectionIndex;
        m_nCurrentGridIndex = nGridIndex;
        m_bTutoLevel = bTutoLevel;
        if (bUpdateScore)
        {
            // The compatibility-test state is read at this moment, so nCompatLevel must already be
            // set before a test level is loaded.
            if (m_levelGoals == null)
                m_levelGoals = new LevelGoals(levelModel, bIsInCompatTest);
            else
                m_levelGoals.Init(levelModel, bIsInCompatTest);
        }
    }

    public void GameStart(LevelModel levelModel)
    {
        GameSingleton inst = lwSingletonMonoBehaviour<GameSingleton>.instance;
        ShuffleManager shuffleManager = inst.shuffleManager;

        // Kept so that GameStop can report when the level began.
        m_nLevelStartTime = lwTools.GetTimeSinceUnixEpoch(false);

        TrackingManager.LevelRetry eLevelRetry = TrackingManager.LevelRetry.None;
        // The previous result still held in stats decides the retry type; Abort, or any non-retry
        // begin action, leaves the type None.
        if (eBeginAction == GameContext.GameAction.Retry)
        {
            switch (inst.stats.eResult)
            {
                case GameResult.Win:
                    eLevelRetry = TrackingManager.LevelRetry.AfterWin;
                    break;
                case GameResult.Lose:
                    eLevelRetry = TrackingManager.LevelRetry.AfterLose;
                    break;
                case GameResult.Retry:
                    eLevelRetry = TrackingManager.LevelRetry.Pause;
                    break;
            }
        }
        // The tracking event also reports how many retries have been counted for this level.
        inst.tracking.EventLevelStarted(shuffleManager.nGridIndex, m_bTutoLevel, shuffleManager.eChosenChestType, levelModel,
                                        m_currentCardModel, eLevelRetry, inst.stats.GetRetryCount());
        inst.network.LevelBegin(shuffleManager.nCardId);
    }

    /// <summary>
    /// Called after the result is in stats.eResult. On a win it computes the coins (base amount,
    /// bag multiplier, lucky-animal bonus, perk bonus) and grants them, then turns the score into a
    /// skill class. It updates skill points, tracks the play, updates player and card statistics,
    /// and sends a LevelEnd record to the network.
    /// </summary>
    public void GameStop()
    {
        GameSingleton inst = lwSingletonMonoBehaviour<GameSingleton>.instance;
        
        GameStats stats = inst.stats;
        ShuffleManager shuffleManager = inst.shuffleManager;
        // The coin count already in stats is the starting amount; copying it to the after-double
        // value first means paths that grant nothing still report it.
        int nCurrency = stats.nSoftCurrencyCount;
        stats.nSoftCurrencyAfterDouble = nCurrency;
        SkillRankData.SkillClass eSkillClass = SkillRankData.SkillClass.Fail;
        uint nDailyQuestSkillPoints = 0;

        bool bIsLevelWon = stats.eResult == GameResult.Win;
        if (bIsLevelWon)
        {
            // Online and quick-play wins grant no coins, and the stats keep the count copied
            // above.
            if (m_bOnlineMode || bIsInQuickPlay)
            {
                nCurrency = 0;
            }
            else
            {
                // Tutorial win coins, when any are pending, replace the tier-based amount entirely
                // and skip the bag multiplier.
                int nBaseCurrency = inst.tutoManager.GetAndResetMetaTutoWinCoins();
                if (nBaseCurrency == 0)
                {
                    TierModel tierModel = inst.cardManager.GetLatestUnlockedTierModel();
                    // Without a card the base stays 0, so the bag multiplier below also gives 0.
                    if (m_currentCardModel != null)
                        nBaseCurrency = tierModel.GetVirtualCurrencyLevelWin(m_currentCardModel.eQuality);

                    // Each bag chest type uses its own entry of COINSBAG_MULTIPLIERS; other chest
                    // types leave the base unchanged.
                    switch (shuffleManager.eChosenChestType)
                    {
                        case GameInventory.Chest.Bag: nBaseCurrency *= GameParams.COINSBAG_MULTIPLIERS[0]; break;
                        case GameInventory.Chest.Bag2: nBaseCurrency *= GameParams.COINSBAG_MULTIPLIERS[1]; break;
                        case GameInventory.Chest.Bag3: nBaseCurrency *= GameParams.COINSBAG_MULTIPLIERS[2]; break;
                    }
                }
                nCurrency += nBaseCurrency;

                if (shuffleManager.bFavoriteOnShuffle)
                {
                    // The bonus is at least 1 coin: with 10 coins and a 0.3 percentage, 3 coins
                    // are added for 13, while 2 coins at 0.1 rounds to 0 and is raised to 1.
                    nCurrency += Mathf.Max(1, Mathf.RoundToInt(nCurrency * GetLuckyAnimalPercentage()));
                    stats.nSoftCurrencyAfterDouble = nCurrency;
                }

                // The perk bonus is added after the lucky-animal bonus, so it is never scaled by
                // it.
                nCurrency += inst.skillRankManager.GetCurrentPerkTypeValue(SkillRankConfig.PerkActionType.BonusCoinsPerVictory);

                stats.nSoftCurrencyCount = nCurrency;
                stats.nSoftCurrencyAfterDouble = nCurrency;
                // Only the reported after-double value is doubled; the reward granted below is
                // nCurrency.
                if (inst.inventory.IsCoinsDoublerOwned())
                    stats.nSoftCurrencyAfterDouble = nCurrency * 2;

                if (nCurrency > 0)
                {
                    GameInventory.GameItem gameItemSC = new GameInventory.GameItem(GameInventory.ItemType.Currency, 1, nCurrency, GameInventory.ItemSource.LevelEnd);
                    GameInventory.GameItem[] rewards = { gameItemSC };
                    inst.GiveRewards(ref rewards, "Win", null, "Win", false, true);
                }
            }

            // Until the tutorial's first steps are done, every win counts as Gold. A kind outside
            // the three medals leaves the class Fail and the quest points 0.
            LevelGoals.Kind eLevelGoalKind = inst.tutoManager.bFirstStepsDone ? m_levelGoals.GetKindFromScore(stats.nScore) : LevelGoals.Kind.Gold;
            switch (eLevelGoalKind)
            {
                case LevelGoals.Kind.Bronze:
                    eSkillClass = SkillRankData.SkillClass.Bronze;
                    nDailyQuestSkillPoints = 1;
                    break;
                case LevelGoals.Kind.Silver:
                    eSkillClass = SkillRankData.SkillClass.Silver;
                    nDailyQuestSkillPoints = 2;
                    break;
                case LevelGoals.Kind.Gold:
                    eSkillClass = SkillRankData.SkillClass.Gold;
                    nDailyQuestSkillPoints = 3;
                    break;
            }
        }

        stats.eSkillClass = eSkillClass;
        // Skill points change for any result except Abort, where they change only online. Retry
        // results and quick play never change them.
        if (stats.eResult != GameContext.GameResult.Abort || m_bOnlineMode)
        {
            if (stats.eResult != GameContext.GameResult.Retry && !bIsInQuickPlay)
            {
                // Skill changes between StartQueueing and StopQueueing are grouped by the skill
                // rank manager.
                inst.skillRankManager.StartQueueing();
                if (stats.bTutoLevel)
                {
                    int[] tutoSkillRankArray = inst.tutoManager.GetMetaTutoWinSkillRank();
                    // Only on a win, where eSkillClass is Bronze, Silver or Gold; the tutorial
                    // table is indexed by the class value minus one.
                    if (tutoSkillRankArray != null && bIsLevelWon)
                        stats.nSkillPoints = inst.skillRankManager.AddPlayerSkill(tutoSkillRankArray[(int)eSkillClass - 1]);
                }
                else
                {
                    stats.nSkillPoints = inst.skillRankManager.UpdatePlayerSkill(eSkillClass);
                }
                inst.skillRankManager.StopQueueing();
            }
        }

        // Count stays as the tracking result if stats.eResult holds no known value.
        TrackingManager.LevelResult eLevelResult = TrackingManager.LevelResult.Count;
        switch (stats.eResult)
        {
            case GameResult.Win: eLevelResult = TrackingManager.LevelResult.Win; break;
            case GameResult.Lose: eLevelResult = TrackingManager.LevelResult.Lose; break;
            case GameResult.Abort: eLevelResult = TrackingManager.LevelResult.Abort; break;
            case GameResult.Retry: eLevelResult = TrackingManager.LevelResult.Retry; break;
        }

        inst.tracking.EventLevelPlayed(shuffleManager.nGridIndex, stats.bTutoLevel, shuffleManager.eChosenChestType, m_levelModel, m_currentCardModel,
                                           (int)(stats.fDuration), eLevelResult, stats.nErrorCount, stats.nScore, stats.GetRetryCount(), stats.nUsedPowerUps);
        inst.leaderboard.ResetLastLevelLeaderboardProgress();

        GridModel gridModel = m_levelModel.gridModel;
        // The record carries both timestamps: m_nLevelStartTime from GameStart and the current
        // unbiased time, cast to uint.
        GameContext.LevelEnd gameEndLevel = new GameContext.LevelEnd(
            shuffleManager.nCardId,
            shuffleManager.eChosenChestType,
            shuffleManager.nGridCollectionIndex,
            shuffleManager.nGridIndex, 
            (int)stats.eResult,
            stats.nScore, 
            stats.bTutoLevel, 
            stats.fDuration,
            m_nLevelStartTime,
            (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime(),
            gridModel.nGridWidth, 
            gridModel.nGridHeight, 
            gridModel.nColorCount,
            shuffleManager.currentGridSolverHeader.m_nDifficulty,
            m_levelModel.GetActiveGridBricks(),
            stats.nUsedPowerUps,
            stats.nSoftCurrencyAfterDouble,
            stats.nErrorCount,
            stats.nSkillPoints);

        // Lifetime player statistics skip tutorial first steps and quick play; card statistics
        // below are not gated this way.
        if (inst.tutoManager.bFirstStepsDone && !bIsInQuickPlay)
            inst.save.m_playerStatsData.UpdateEndLevel(
            bIsLevelWon, 
            (uint)stats.nErrorCount, 
            (uint)stats.cellsFilledCount, 
            stats.fDuration, 
            (uint)stats.nScore, 
            (uint)stats.moveCount, 
            (uint)stats.nRequestedColorChangedCount, 
            m_levelModel.GetActiveGridBricks(), 
            nDailyQuestSkillPoints);

        if (m_currentCardModel != null)
        {
            // Both "beaten" checks run before UpdateData records this game, so they compare
            // against earlier bests.
            if (bIsLevelWon)
            {
                stats.bCardScoreBeaten = (uint)stats.nScore > m_currentCardModel.levelStats.m_nScoreBest;

                uint highestScoreCardId;
                int previousTotalHighScore = inst.cardManager.GetHighScore(out highestScoreCardId);
                stats.bHighScoreBeaten = stats.nScore > previousTotalHighScore;
                
                m_currentCardModel.nLastWonGridIndex = shuffleManager.nGridIndex;

            }

            // Losses are recorded as well as wins.
            m_currentCardModel.levelStats.UpdateData(bIsLevelWon, (uint)stats.nErrorCount, (uint)stats.cellsFilledCount, stats.fDuration, (uint)stats.nScore, (uint)stats.moveCount, (uint)stats.nRequestedColorChangedCount, nDailyQuestSkillPoints);

            // The card change is queued for offline replay and also sent directly.
            inst.offlineActions.AddCardUpdate(m_currentCardModel);
            inst.network.CardInfoUpdate(m_currentCardModel, null, null);
        }
        // The serialized player stats and the ids of playing friends travel with the level end.
        inst.network.LevelEnd(gameEndLevel, inst.save.m_playerStatsData.Serialize(), inst.social.friendsPlayingAndMe.GetIds());
    }

    /// <summary>
    /// Only the goals are restarted; a null goals object makes this a no-op.
    /// </summary>
    public void Restart()
    {
        if (m_levelGoals != null)
            m_levelGoals.Restart();
    }

    /// <summary>
    /// Records eGameResult in the shared stats for GameStop and GameStart to read. It advances the
    /// compatibility test, counts a completed Solo win, tells the shuffle manager whether a loss
    /// looked voluntary, and runs the end-level tutorial check. It saves by default.
    /// </summary>
    public void FinishGame(GameResult eGameResult, bool bSave = true)
    {
        GameSingleton inst = lwSingletonMonoBehaviour<GameSingleton>.instance;
        GameSave save = inst.save;

        if (bIsInCompatTest)
            ++m_nCompatLevel;

        // The post-increment hands CompleteLevel the old count: with 4 completions it logs 4, the
        // saved count becomes 5, and the tutorial check below receives 5.
        if (eGameLevelType == GameLevelType.Solo && eGameResult == GameResult.Win && inst.tutoManager.bFirstStepsDone)
            CompleteLevel(save.m_nLevelCompleteCount++);

        inst.stats.eResult = eGameResult;
        ShuffleManager.GridStatus gridStatus = ShuffleManager.GridStatus.None;
        // Only losses are tested for being voluntary; every other result is reported with
        // GridStatus.None.
        if (eGameResult == GameResult.Lose && IsVoluntaryLose(inst.stats))
            gridStatus = ShuffleManager.GridStatus.VoluntaryLose;
        inst.shuffleManager.SetLastResult(eGameResult, gridStatus);
        inst.tutoManager.ManageTutoEndLevel(TutoManager.EndLevelTutoCheck.COMPLETED_LEVEL, save.m_nLevelCompleteCount);

        if (bSave)
            inst.Save(GameSave.Context.FinishGame);
    }

    /// <summary>
    /// A null item is ignored. When a menu is open and a popup type is given, the item goes to the
    /// reward popup and is not added here; otherwise it goes straight into the inventory and the
    /// game saves.
    /// </summary>
    public void AddItemReward(GameInventory.GameItem gameItem, ItemRewardMenu.PopupType eRewardPopupType)
    {
        if (gameItem != null)
        {
            if (m_gameMenu != null && eRewardPopupType != ItemRewardMenu.PopupType.None)
            {
                m_gameMenu.OpenRewardItemMenu(gameItem, eRewardPopupType);
            }
            else
            {
                GameSingleton inst = lwSingletonMonoBehaviour<GameSingleton>.instance;
                inst.inventory.AddItem(gameItem, true);
                inst.Save(GameSave.Context.AddItemReward);
            }
        }
    }

    /// <summary>
    /// Called only from FinishGame, for counted Solo wins.
    /// </summary>
    private void CompleteLevel(int nLevelCount)
    {
        lwSingletonMonoBehaviour<GameSingleton>.instance.social.LogAchievedLevelEvent(nLevelCount);
        lwSingletonMonoBehaviour<GameSingleton>.instance.shop.OnCompleteLevel();
    }

    /// <summary>
    /// Does nothing until a goals object exists.
    /// </summary>
    public void ForceLevelScoreGoal(int nScoreGoalBronze, int nScoreGoalSilver, int nScoreGoalGold)
    {
        if (m_levelGoals != null)
            m_levelGoals.ForceLevelScoreGoals(nScoreGoalBronze, nScoreGoalSilver, nScoreGoalGold);
    }

    /// <summary>
    /// Does nothing until a goals object exists.
    /// </summary>
    public void ForceTimerMaxDuration(float fTimerMaxDuration)
    {
        if (m_levelGoals != null)
            m_levelGoals.ForceTimerMaxDuration(fTimerMaxDuration);
    }

    /// <summary>
    /// Each call replaces any previous simulator.
    /// </summary>
    public void LoadSimuScript(string sName)
    {
        m_simulatorManager = new SimulatorManager(sName);
    }

    /// <summary>
    /// Entries are separated by a blank line and are kept only while logging is on, which the
    /// isInSimulation setter also controls.
    /// </summary>
    public void CheckAndSaveDifficultyLog(string sDifficultyCurveLog)
    {
        if (m_bSaveDifficultyCurveLog)
            m_sDifficultyCurveLog += sDifficultyCurveLog + "\n\n";
    }

    /// <summary>
    /// Evaluates the configured formula as a percentage and returns it as a fraction: a formula
    /// result of 25 gives 0.25. GameStop multiplies the win coins by it.
    /// </summary>
    public float GetLuckyAnimalPercentage()
    {
        lwMathEval evaluator = new lwMathEval();
        evaluator.AddSymbolHandler(LuckyAnimalMultiplierSymbolHandler);
        float fPercentage = (float)evaluator.Execute(GameParams.LUCKY_ANIMAL.sFormula);
        return fPercentage * 0.01f;
    }

    /// <summary>
    /// Resolves only LUCKY_ANIMALS_COUNT, as the number of unlocked slots; any other symbol is left
    /// untouched for the evaluator to handle.
    /// </summary>
    void LuckyAnimalMultiplierSymbolHandler(lwMathEval.SymbolEventArgs e)
    {
        GameSingleton inst = lwSingletonMonoBehaviour<GameSingleton>.instance;

        switch (e.sName)
        {
            case "LUCKY_ANIMALS_COUNT":
                e.fResult = inst.cardManager.GetUnlockedSlotCount();
                e.eStatus = lwMathEval.SymbolStatus.Ok;
                break;
        }
    }

    /// <summary>
    /// Only the out-of-time and bomb game-over types can qualify; every other type returns false.
    /// The score must reach the bronze goal times CONTINUE_TARGET: with a bronze goal of 1000 and a
    /// target of 0.5, a score of 500 qualifies.
    /// </summary>
    public bool CanContinue(GameEnums.GameContinueType eType)
    {
        GameSingleton inst = lwSingletonMonoBehaviour<GameSingleton>.instance;

        bool bCanContinue = false;
        switch (eType)
        {
            case GameEnums.GameContinueType.OutOfTime:
            case GameEnums.GameContinueType.GameOverBomb:
                bCanContinue = inst.stats.nScore >= m_levelGoals.nScoreGoals[LevelGoals.Kind.Bronze] * GameParams.CONTINUE_TARGET;
                break;
        }

        return bCanContinue;
    }

    /// <summary>
    /// The level-end record sent to the network. It has 19 fields in a fixed order, shared by
    /// Serialize, Deserialize and ToDictionary.
    /// </summary>
    public class LevelEnd
    {
        /// <summary>
        /// Separates the 19 top-level fields; '&amp;' separates entries inside the two array
        /// fields.
        /// </summary>
        private const char SEPARATOR = '#';

        private uint m_nCardId;
        private GameInventory.Chest m_eChest;
        private int m_nGridCollectionIndex;
        private int m_nGridIndex;
        private int m_nResult;
        private int m_nScore;
        private bool m_bTutorial;
        private float m_fDuration;
        private uint m_nTimeBegin;
        private uint m_nTimeEnd;
        private uint m_nGridWidth;
        private uint m_nGridHeight;
        private int m_nGridColors;
        private int m_nGridDifficulty;
        private bool[] m_bGridBricks;
        private int[] m_nPowerUps;
        private int m_nVirtualCurrency;
        private int m_nErrorCount;
        private int m_nSkillPoints;

        /// <summary>
        /// Any string with fewer than 19 fields leaves every member at its default.
        /// </summary>
        public LevelEnd(string sData)
        {
            Deserialize(sData);
        }

        public LevelEnd(uint nCardId, GameInventory.Chest eChest, int nGridCollectionIndex, int nGridIndex, int nResult, int nScore, bool bTutorial, float fDuration, uint nTimeBegin, uint nTimeEnd, uint nGridWidth, uint nGridHeight, int nGridColors, int nGridDifficulty, bool[] bGridBricks, int[] nPowerUps, int nVirtualCurrency, int nErrorCount, int nSkillPoints)
        {
            m_nCardId = nCardId;
            m_eChest = eChest;
            m_nGridCollectionIndex = nGridCollectionIndex;
            m_nGridIndex = nGridIndex;
            m_nResult = nResult;
            m_nScore = nScore;
            m_bTutorial = bTutorial;
            m_fDuration = fDuration;
            m_nTimeBegin = nTimeBegin;
            m_nTimeEnd = nTimeEnd;
            m_nGridWidth = nGridWidth;
            m_nGridHeight = nGridHeight;
            m_nGridColors = nGridColors;
            m_nGridDifficulty = nGridDifficulty;
            m_bGridBricks = bGridBricks;
            m_nPowerUps = nPowerUps;
            m_nVirtualCurrency = nVirtualCurrency;
            m_nErrorCount = nErrorCount;
            m_nSkillPoints = nSkillPoints;
        }

        /// <summary>
        /// Writes the fields in constructor order, with booleans as '1' or '0' and arrays joined by
        /// '&amp;'. Both arrays must be non-null. Deserialize reads tokens by position, so any
        /// change in order must be made in both methods.
        /// </summary>
        public string Serialize()
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(m_nCardId);
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append((int)m_eChest);
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_nGridCollectionIndex);
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_nGridIndex);
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_nResult);
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_nScore);
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_bTutorial ? '1' : '0');
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_fDuration);
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_nTimeBegin);
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_nTimeEnd);
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_nGridWidth);
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_nGridHeight);
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_nGridColors);
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_nGridDifficulty);
            stringBuilder.Append(SEPARATOR);
            for (int i = 0; i < m_bGridBricks.Length; i++)
            {
                if (i > 0)
                    stringBuilder.Append('&');

                stringBuilder.Append(m_bGridBricks[i] ? '1' : '0');
            }
            stringBuilder.Append(SEPARATOR);
            for (int i = 0; i < m_nPowerUps.Length; i++)
            {
                if (i > 0)
                    stringBuilder.Append('&');

                stringBuilder.Append(m_nPowerUps[i]);
            }
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_nVirtualCurrency);
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_nErrorCount);
            stringBuilder.Append(SEPARATOR);
            stringBuilder.Append(m_nSkillPoints);

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reads fields by position; tokens beyond the nineteenth are ignored. The lwParseTools
        /// ...Safe helpers are used for every field.
        /// </summary>
        public void Deserialize(string sData)
        {
            string[] sToks = sData.Split(SEPARATOR);

            if (sToks.Length < 19)
                return;

            m_nCardId = lwParseTools.ParseUIntSafe(sToks[0]);
            m_eChest = lwParseTools.ParseEnumSafe<GameInventory.Chest>(sToks[1]);
            m_nGridCollectionIndex = lwParseTools.ParseIntSafe(sToks[2]);
            m_nGridIndex = lwParseTools.ParseIntSafe(sToks[3]);
            m_nResult = lwParseTools.ParseIntSafe(sToks[4]);
            m_nScore = lwParseTools.ParseIntSafe(sToks[5]);
            // Only the exact value 1 reads back as true, matching the '1' written by Serialize.
            m_bTutorial = lwParseTools.ParseIntSafe(sToks[6]) == 1;
            m_fDuration = lwParseTools.ParseFloatSafe(sToks[7]);
            m_nTimeBegin = lwParseTools.ParseUIntSafe(sToks[8]);
            m_nTimeEnd = lwParseTools.ParseUIntSafe(sToks[9]);
            m_nGridWidth = lwParseTools.ParseUIntSafe(sToks[10]);
            m_nGridHeight = lwParseTools.ParseUIntSafe(sToks[11]);
            m_nGridColors = lwParseTools.ParseIntSafe(sToks[12]);
            m_nGridDifficulty = lwParseTools.ParseIntSafe(sToks[13]);

            // Any nonzero entry counts as a brick, so "1&0&1" becomes true, false, true.
            string[] sBricks = sToks[14].Split('&');
            m_bGridBricks = new bool[sBricks.Length];
            for (int i = 0; i < sBricks.Length; i++)
            {
                m_bGridBricks[i] = (lwParseTools.ParseIntSafe(sBricks[i]) != 0);
            }
            string[] sPowerups = sToks[15].Split('&');
            m_nPowerUps = new int[sPowerups.Length];
            for (int i = 0; i < sPowerups.Length; i++)
            {
                m_nPowerUps[i] = lwParseTools.ParseIntSafe(sPowerups[i]);
            }

            m_nVirtualCurrency = lwParseTools.ParseIntSafe(sToks[16]);
            m_nErrorCount = lwParseTools.ParseIntSafe(sToks[17]);
            m_nSkillPoints = lwParseTools.ParseIntSafe(sToks[18]);
        }

        /// <summary>
        /// Keys are the field names without their prefix. The chest is stored as its int value, and
        /// the two arrays are stored as the same array objects.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> answer = new Dictionary<string, object>();

            answer.Add("nCardId", m_nCardId);
            answer.Add("eChest", (int)m_eChest);
            answer.Add("nGridCollectionIndex", m_nGridCollectionIndex);
            answer.Add("nGridIndex", m_nGridIndex);
            answer.Add("eResult", m_nResult);
            answer.Add("nScore", m_nScore);
            answer.Add("bTutorial", m_bTutorial);
            answer.Add("fDuration", m_fDuration);
            answer.Add("nTimeBegin", m_nTimeBegin);
            answer.Add("nTimeEnd", m_nTimeEnd);
            answer.Add("nGridWidth", m_nGridWidth);
            answer.Add("nGridHeight", m_nGridHeight);
            answer.Add("nGridColors", m_nGridColors);
            answer.Add("nGridDifficulty", m_nGridDifficulty);
            answer.Add("aGridBricks", m_bGridBricks);
            answer.Add("aPowerUps", m_nPowerUps);
            answer.Add("nVirtualCurrency", m_nVirtualCurrency);
            answer.Add("nErrorCount", m_nErrorCount);
            answer.Add("nSkillPoints", m_nSkillPoints);

            return answer;
        }
    }

    /// <summary>
    /// A loss counts as voluntary when both ratios reach their thresholds: cells per second of
    /// play, and errors per cell. For example, a 100-cell grid lost after 20 seconds with 30 errors
    /// gives 5 cells per second and 0.3 errors per cell.
    /// </summary>
    public bool IsVoluntaryLose(GameStats stats)
    {
        float fGridSize = m_levelModel.gridModel.cellArray.nArraySize;
        return fGridSize / stats.fDuration >= GameParams.VOLUNTARY_LOSE.fTimeRatio &&
                (stats.nErrorCount / fGridSize) >= GameParams.VOLUNTARY_LOSE.fErrorRatio;
    }
};

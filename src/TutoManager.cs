/*
 * Runs the game's tutorials on two levels. Grid tutorials are TutoGrid objects read from tutorial
 * XML, tracked by id in a current list and a completed list. The meta tutorial is a step counter
 * with a chest index and reward fields, and it picks the screens, forced shuffles and menus the
 * player goes through. Loading runs as coroutines that parse the XML, rebuild the completed list
 * from the save and start every grid whose entry conditions hold. Gameplay events reach the grids
 * through TutoTestLevelEvent, TutoTestSelectedCell and TestHudBtn, and each completion re-runs the
 * start check so follow-up grids join the current list. Progress is stored as one '#'-separated
 * string through Serialize and Deserialize, and most state changes call SaveAndSend.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using UnityEngine.UI;

/// <summary>
/// Unity component; Awake builds the lists and menu slots, so other methods must not be called on
/// it before Awake has run.
/// </summary>
public class TutoManager : MonoBehaviour
{
    // Enums for Behavior
    public enum BooleanBehavior
    {
        /// <summary>
        /// Grid behaviours that IsTutoBehavior looks up across the running grids. Three of them are
        /// on by default and the rest are off by default.
        /// </summary>
        TUTO_CLUE_HELP,
        TUTO_STARS_DECELERATION,
        TUTO_ENDCLUE_INDIVIDUALLY,
        TUTO_GREYEDCELL,
        TUTO_CHANGE_COLOR_AUTO,
        TUTO_FORCE_GREYEDCELL,
        TUTO_FORCE_LAST_COLOR,
        TUTO_NO_LAST_COLOR,
        TUTO_NO_BONUS,
        TUTO_BONUS_CYCLE_REDUCED,
    };

    /// <summary>
    /// Events a TutoGrid raises through OnTutoEvent. They are forwarded to the delegate set with
    /// SetTutoEventDelegate; HIGHLIGHT_CLUE is also raised by UpdateClueHighlight.
    /// </summary>
    public enum TutorialEvent
    {
        STEP_START,
        STEP_END,
        STEP_CANCEL,
        STEP_TIMER,
        HIGHLIGHT_CLUE,
        ADJUST_SCORE,
    };

    /// <summary>
    /// Checks passed to ManageTutoEndLevel so each running grid can decide whether the end of a
    /// level finishes it.
    /// </summary>
    public enum EndLevelTutoCheck
    {
        COMPLETED_LEVEL,
        ERROR_AVERAGE,
    }

    /// <summary>
    /// Indexes into m_menuTutoArray; Count sizes that array and is not a real slot.
    /// </summary>
    public enum MenuTutoType
    {
        Launch,
        TreasureHunt,
        Count,
    }

    /// <summary>
    /// Milestones that HasReachedFlag compares with the meta tutorial step; the step at which each
    /// flag is reached comes from MetaTuto.GetFlagStep.
    /// </summary>
    public enum FlagType
    {
        Tuto1,
        Tuto2,
        Tuto3,
        Training1Done,
        Training2Done,
        FirstSteps,
        UnlockGoals,
        UnlockQuests,
        UnlockCollection,
        UnlockMulti,
        UnlockLeaderboardSolo,
        UnlockLeaderboardWorld,
        UnlockStats,
        UnlockPerks,
        UnlockShopStarterPack,
        Count,
    }

    /// <summary>
    /// Grid objects handed to the grids when they test level events; GetGridInfo returns a default
    /// struct with null members when no provider delegate is set.
    /// </summary>
    public struct GridInfo
    {
        public GridModel m_gridModel;
        public GridController m_gridController;
        public PointsCellManager m_pointsCellManager;
        public PowerCellManager m_powerCellManager;
    }

    // PUBLIC
    public delegate void EventDelegate(TutorialEvent nEvent, string sTutoId, int nNumStep, object data);
    /// <summary>
    /// Supplies the current GridInfo on demand. SendFakeEvent uses it to re-test grids outside a
    /// real level event.
    /// </summary>
    public delegate GridInfo GetGridInfoDelegate();

    /// <summary>
    /// Separates the attributes written by Serialize and split by Deserialize, so no attribute
    /// value may contain it.
    /// </summary>
    private const char SERIALIZATION_ATTRIBUTE_SEPARATOR = '#';

    /// <summary>
    /// Loaded from the META_TUTO element; stays null when tutorials are off or no such element was
    /// read, and many methods fall back to "finished" or "unlocked" in that case.
    /// </summary>
    private MetaTuto m_metaTuto;
    /// <summary>
    /// Every grid tutorial read from XML, kept one per id: a later GRID_TUTO with the same id
    /// replaces the earlier one.
    /// </summary>
    private List<TutoGrid> m_allGameTutos;
    /// <summary>
    /// Ids of the grids now running. This list is changed only after a loop over it ends, because
    /// CompleteTuto can append new ids while a loop is running.
    /// </summary>
    private List<string> m_currentTutoGrid;
    /// <summary>
    /// Ids of finished grids, rebuilt from the save by CheckCompletedTutoWithSave.
    /// </summary>
    private List<string> m_completeTutoGrid;
    private bool m_bIsReady;
    private EventDelegate m_cbkEvent;
    private GetGridInfoDelegate m_cbkGetGridInfo;
    private TutoAnimation m_tutoAnimation;
    private bool m_bIsMaskPresent;
    private bool m_bIsPopupPresent;
    /// <summary>
    /// Player groups given to the last load; an AB_TEST_GROUP element is applied only when its
    /// value is in this array.
    /// </summary>
    private string[] m_sCurrentGroupList;
    private string m_sUsedGroup;
    /// <summary>
    /// Index into the meta tutorial steps. HasReachedFlag and most meta logic compare against it,
    /// and NextMetaStep and GetNextMetaTutoStep move it.
    /// </summary>
    private int m_nCurrentMetaTutoStep;
    /// <summary>
    /// Index of the tutorial chest handed out next; NextTutoChest advances it.
    /// </summary>
    private int m_nCurrentMetaChest;
    /// <summary>
    /// The reward set by ForceShuffle while a meta tutorial step is in progress; ResetChest clears
    /// the chest and coins.
    /// </summary>
    private int m_nMetaTutoWinCoins;
    private int[] m_nMetaTutoWinSkillRanks;
    /// <summary>
    /// Set by GetNextMetaTutoStep from the chosen grid step; TestMetaTutoWinMenu reads them after
    /// the grid is played.
    /// </summary>
    private bool m_bMetaTutoWinMenu;
    private string m_sMetaTutoWinCondition;
    private bool m_bShuffleUnlocked;
    /// <summary>
    /// One slot per MenuTutoType, holding the pending menu tutorial name and its running instance.
    /// </summary>
    private MenuTutoData[] m_menuTutoArray;
    /// <summary>
    /// Serialized and tested when a finished non-repeating grid with a level name is checked: a
    /// result other than Win restarts that grid instead of completing it.
    /// </summary>
    private GameContext.GameResult m_eLastGridResult;
    private bool m_bCollectionSeen;
    private bool m_bCollectionMessageSeen;
    private bool m_bChestUnlocked;
    private bool m_bLuckyStackUnlocked;
    private bool m_bPerksSeen;
    private bool m_bLeaderboardSeen;
    private bool m_bFingerPlayEnabled;
    private string m_sTutoId = string.Empty;
    /// <summary>
    /// Raw meta tutorial state from Deserialize. It is kept until MetaTuto exists, then applied in
    /// ReadXmlReader, and written back by Serialize when MetaTuto is null.
    /// </summary>
    private string m_sMetaTutoToSave = string.Empty;
    /// <summary>
    /// Chest.Count is the reset value used by ResetChest and by Deserialize when parsing fails.
    /// </summary>
    private GameInventory.Chest m_eMetaTutoWinChest = GameInventory.Chest.Count;
    private int m_nMetaTutoStepCount = -1;
    private bool m_bMetaTutoWinScore = true;
    /// <summary>
    /// When false, the loading coroutines do nothing, HasReachedFlag and most unlock checks return
    /// true, and GetCurrentMetaTutoStep reports 999.
    /// </summary>
    private bool m_bTutoOn = true;

    public bool isReady
    {
        get
        {
            return m_bIsReady;
        }
    }

    /// <summary>
    /// Each flag property below is true once the meta step reaches the step for that flag, and
    /// always true when tutorials are off or no meta tutorial is loaded.
    /// </summary>
    public bool bIsTuto1
    {
        get
        {
            return HasReachedFlag(FlagType.Tuto1);
        }
    }
    public bool bIsTuto2
    {
        get
        {
            return HasReachedFlag(FlagType.Tuto2);
        }
    }
    public bool bTraining1Done
    {
        get
        {
            return HasReachedFlag(FlagType.Training1Done);
        }
    }
    public bool bTraining2Done
    {
        get
        {
            return HasReachedFlag(FlagType.Training2Done);
        }
    }

    // TUTORIAL DONE
    public bool bFirstStepsDone
    {
        get
        {
            return HasReachedFlag(FlagType.FirstSteps);
        }
    }

    private string m_sTutoSpecificTxt = string.Empty;
    public string sTutoSpecificTxt
    {
        get { return m_sTutoSpecificTxt; }
		set { m_sTutoSpecificTxt = value; }
	}

	public string sTutoId
	{
		get { return m_sTutoId; }
	}

    public string[] sCurrentGroupList
    {
        get { return m_sCurrentGroupList; }
    }

    public string sUsedGroup
    {
        get { return m_sUsedGroup; }
    }

    public TutoAnimation tutoAnimation
    {
        get { return m_tutoAnimation; }
    }

    public GameInventory.Chest eMetaTutoWinChest
    {
        get { return m_eMetaTutoWinChest; }
    }

    public bool bMetaTutoWinScore
    {
        get { return m_bMetaTutoWinScore; }
    }

	/// <summary>
	/// True once UnlockShuffle has run, and also whenever tutorials are off; goals, stats, perks
	/// and bPerksSeen reuse it.
	/// </summary>
	public bool bShuffleUnlocked
	{
        get { return m_bShuffleUnlocked || !m_bTutoOn; }
	}

	// GOALS
	public bool bGoalsUnlocked
	{
        get { return HasReachedFlag(FlagType.UnlockGoals) || bShuffleUnlocked; }
	}

	// QUESTS
	public bool bQuestsUnlocked
	{
        get { return HasReachedFlag(FlagType.UnlockQuests); }
	}

	// SHOP STARTER PACK
	public bool bShopStarterPackUnlocked
	{
		get { return HasReachedFlag(FlagType.UnlockShopStarterPack); }
	}

	// COLLECTION UNLOCKED
	public bool bIsCollectionUnlocked
	{
		get { return HasReachedFlag(FlagType.UnlockCollection); }
	}

	public bool bIsLeaderboardSoloUnlocked
	{
		get { return HasReachedFlag(FlagType.UnlockLeaderboardSolo); }
	}
	
	public bool bIsLeaderboardWorldUnlocked
	{
		get { return HasReachedFlag(FlagType.UnlockLeaderboardWorld); }
	}
	
	// STATS
	public bool bStatsUnlocked
	{
        get { return HasReachedFlag(FlagType.UnlockStats) || bShuffleUnlocked; }
	}

	// PERKS
	public bool bPerksUnlocked
	{
        get { return HasReachedFlag(FlagType.UnlockPerks) || bShuffleUnlocked; }
	}

    public bool isMaskPresent
    {
        get { return m_bIsMaskPresent; }
        set { m_bIsMaskPresent = value; }
    }

    public bool bIsPopupPresent
    {
        get { return m_bIsPopupPresent; }
        set { m_bIsPopupPresent = value; }
    }

    public bool bIsLaunchTutoNameSet
    {
        get { return !string.IsNullOrEmpty(sLaunchTutoName); }
    }

    /// <summary>
    /// A launch tutorial counts as running only when a name is set and ExecuteMenuTuto has created
    /// its instance.
    /// </summary>
    public bool bIsInLaunchTuto
    {
        get { return bIsLaunchTutoNameSet && launchTutoInstanceMenu != null; }
    }

    public bool bIsInUnlockChestTuto
    {
        // The kind of launch tutorial is found by a substring of its name, so a name matching more
        // than one of these patterns makes more than one property true.
        get { return bIsInLaunchTuto && sLaunchTutoName.Contains("ForceUnlockChest"); }
    }

    public bool bIsInOpenChestTuto
    {
        get { return bIsInLaunchTuto && sLaunchTutoName.Contains("OpenChest"); }
    }

    public bool bIsInFingerPlayTuto
    {
        get { return bIsInLaunchTuto && sLaunchTutoName.Contains("FingerPlay"); }
    }

    public bool bFingerPlayEnabled
    {
        get { return m_bFingerPlayEnabled; }
        set { m_bFingerPlayEnabled = value; }
    }

    public int nMetaTutoChest
    {
        get { return m_nCurrentMetaChest; }
    }

    public int nMetaTutoStepCount
    {
        get { return m_nMetaTutoStepCount; }
        set { m_nMetaTutoStepCount = value; }
    }

    public string sLaunchTutoName
    {
        // Reads the Launch slot of m_menuTutoArray; the array exists only between Awake and
        // OnDestroy.
        get { return m_menuTutoArray[(int)MenuTutoType.Launch].m_sTutoName; }
    }

    public MetaTutoMenu launchTutoInstanceMenu
    {
        get { return m_menuTutoArray[(int)MenuTutoType.Launch].m_tutoInstance; }
    }

    public bool bIsTreasureHuntTutoNameSet
    {
        get { return !string.IsNullOrEmpty(sTreasureHuntTutoName); }
    }

    public bool bIsInTreasureHuntTuto
    {
        get { return bIsTreasureHuntTutoNameSet && treasureHuntTutoInstanceMenu != null; }
    }

    public string sTreasureHuntTutoName
    {
        get { return m_menuTutoArray[(int)MenuTutoType.TreasureHunt].m_sTutoName; }
    }

    public MetaTutoMenu treasureHuntTutoInstanceMenu
    {
        get { return m_menuTutoArray[(int)MenuTutoType.TreasureHunt].m_tutoInstance; }
    }

    public GameContext.GameResult eLastGridResult
    {
        get { return m_eLastGridResult; }
    }

    //POPUP TUTO
    private bool m_bCardUpgraded = false;
    public bool bCardUpgraded
    {
        get { return m_bCardUpgraded; }
        set { m_bCardUpgraded = value; }
    }

    public bool bCollectionSeen
	{
		get{ return m_bCollectionSeen; }
		set{ m_bCollectionSeen = value; }
	}

	public bool bPerksSeen
	{
		// Reads as seen whenever shuffle is unlocked, whatever was stored.
		get{ return m_bPerksSeen || bShuffleUnlocked; }
		set{ m_bPerksSeen = value; }
	}

	public bool bLeaderboardSeen
	{
		get{ return m_bLeaderboardSeen; }
		set{ m_bLeaderboardSeen = value; }
	}

	public bool bChestUnlocked
	{
		get { return m_bChestUnlocked; }
		set { m_bChestUnlocked = value; }
	}

	public bool bLuckyStackUnlocked
	{
		get { return m_bLuckyStackUnlocked; }
		set { m_bLuckyStackUnlocked = value; }
	}

	public bool bTutoOn
	{
		get { return m_bTutoOn; }
		set { m_bTutoOn = value; }
	}

	/// <summary>
	/// Reads the coin reward and clears it, so a second call returns 0 until ForceShuffle or
	/// Deserialize sets it again.
	/// </summary>
	public int GetAndResetMetaTutoWinCoins()
    {
        int nCoins = m_nMetaTutoWinCoins;
        m_nMetaTutoWinCoins = 0;
        return nCoins;
    }

    public int[] GetMetaTutoWinSkillRank()
    {
        return m_nMetaTutoWinSkillRanks;
    }

    // orderString of type "1,3,6-10,13" ou "1,3,13,6-10" if we want to order result
    public static List<int> CreateListFromParam(string sParam, bool bToOrder = true, bool bCanHaveDouble = false)
    {
        List<int> intList = new List<int>();
        string[] sValueList = sParam.Split(',');
        for (int i = 0; i < sValueList.Length; i++)
        {
            string[] sSubValueList = sValueList[i].Split('-');
            // A single number is added unless it is already present, or always when doubles are
            // allowed.
            if (sSubValueList.Length == 1)
            {
                int value = 0;
                if (int.TryParse(sSubValueList[0], out value))
                {
                    if (!intList.Contains(value) || bCanHaveDouble)
                    {
                        intList.Add(value);
                    }
                }
            }
            else if (sSubValueList.Length >= 2)
            {
                int nSubValueListMax = sSubValueList.Length - 1;
                for (int j = 0; j < nSubValueListMax; j++)
                { 
                    CreateSegment(sSubValueList[j], sSubValueList[j + 1], bToOrder, bCanHaveDouble, ref intList);
                }
            }
        }
        return intList;
    }

    /// <summary>
    /// Appends the inclusive range between s0 and s1 to list, or does nothing when either end is
    /// not a number. A descending range such as "3-1" is swapped to 1..3. With bToOrder it is
    /// appended as 1,2,3; without it, each value is inserted at the list's original end, so later
    /// values land in front and the result reads 3,2,1.
    /// </summary>
    private static void CreateSegment(string s0, string s1, bool bToOrder, bool bCanHaveDouble, ref List<int> list)
    {
        int c0 = 0;
        int c1 = 0;

        // The insertion point for reversed ranges is fixed to the count before this segment, which
        // is what makes each new value go in front of the earlier ones.
        int nListCount = list.Count;

        if (int.TryParse(s0, out c0) && int.TryParse(s1, out c1))
        {
            bool bInverse = false;
            if (c0 > c1)
            {
                int nSwap = c0;
                c0 = c1;
                c1 = nSwap;
                bInverse = !bToOrder;
            }

            for (int j = c0; j <= c1; j++)
            {
                if (!list.Contains(j) || bCanHaveDouble)
                {
                    if (bInverse)
                    {
                        // Compares only with the element just before the insertion point. In
                        // "3-1,6-4" it stops a value from being put right after an equal value
                        // already there.
                        if (nListCount == 0 || list[nListCount - 1] != j) // on teste seulement le premier element pour le 3-1,6-4
                        {
                            list.Insert(nListCount, j);
                        }
                    }
                    else
                    {
                        // Even when doubles are allowed this skips a value equal to the last one,
                        // so the shared end of "1-3-5" appears once.
                        if (list.Count == 0 || list[list.Count - 1] != j)
                        {
                            list.Add(j);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Joins the values with commas in list order, e.g. [1,6,7] gives "1,6,7"; an empty list gives
    /// an empty string. Ranges are not compressed back into dashes.
    /// </summary>
    public static string CreateParamFromList(List<int> list)
    {
        string result = string.Empty;
        for (int i = 0; i < list.Count; i++)
        {
            if (result != string.Empty)
                result += ",";
            result += list[i].ToString();
        }

        return result;
    }

	public void SetTutoEventDelegate(EventDelegate dlg)
    {
        m_cbkEvent = dlg;
    }

    public void SetGridInfoDelegate(GetGridInfoDelegate dlg)
    {
        m_cbkGetGridInfo = dlg;
    }

	/// <summary>
	/// With bRestartRepeat false, grids flagged repeat keep their progress and only the others
	/// restart.
	/// </summary>
	public void RestartCurrentTutos(bool bRestartRepeat = true)
	{
		for (int i = 0; i < m_currentTutoGrid.Count; ++i)
		{
			TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
			if (!grid.repeat || bRestartRepeat)
			{
				grid.Restart();
			}
		}
	}

    /// <summary>
    /// Matches on the grid's own id; an id in the current list with no loaded grid would throw on
    /// the null grid.
    /// </summary>
    public bool IsPlayingCurrentTuto(string sId)
    {
        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            if (grid.sId == sId)
            {           
                return true;
            }
        }

        return false;
    }

    public bool IsPlayingCurrentTutoStep(string sId, int nStep)
    {
        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            if (grid.sId == sId)
            {
                if (grid.nCurrentStep == nStep)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only the first running grid with a forced level is checked, and its started state is the
    /// answer.
    /// </summary>
    public bool IsPlayingLevelTuto()
    {
        for (int i = 0, nCount = m_currentTutoGrid.Count; i < nCount; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            if (grid != null && grid.IsForcedLevel())
            {
                return grid.IsStarted();
            }
        }

        return false;
    }

    /// <summary>
    /// Compares element by element in order. Two nulls are equal, one null is not, and the same
    /// groups in another order count as different.
    /// </summary>
    public bool AreTheSamePlayerGroups(string[] sGroupArray)
    {
        if (m_sCurrentGroupList == null || sGroupArray == null)
        {
            return m_sCurrentGroupList == sGroupArray;
        }

        int nMax = sGroupArray.Length;
        if (m_sCurrentGroupList.Length != nMax)
            return false;

        for (int i = 0; i < nMax; i++)
        {
            if (m_sCurrentGroupList[i] != sGroupArray[i])
                return false;
        }

        return true; 
    }

	/// <summary>
	/// Main entry for gameplay events. Each running grid that is compatible with the others tests
	/// the event and may change bValid, lvlEvent or data. A grid that reports done is restarted
	/// when it repeats, or when it is a level grid, tutorials are on, first steps are done and the
	/// last result was not a win; otherwise it is completed. Alternative ids reported by a grid are
	/// completed together with their own skip chains. Completed ids are removed after the loop,
	/// then SendFakeEvent re-tests when any grid finished, and CheckTutoCanEnd runs last.
	/// </summary>
	public void TutoTestLevelEvent(ref bool bValid, ref LevelController.LevelEvent lvlEvent, GridInfo gridInfo, ref object data)
	{
        if (m_currentTutoGrid == null)
            return;

        // Counter changes are ignored entirely, so no grid sees them.
        if (lvlEvent == LevelController.LevelEvent.COUNTER_CHANGE)
            return;

        if (lvlEvent == LevelController.LevelEvent.SLCT)
        {
            if (IsTutoBehavior(BooleanBehavior.TUTO_CLUE_HELP))
            {
                // For SLCT events the data must be a GridController.CellSelectionData; any other
                // type here throws an invalid cast.
                GridController.CellSelectionData pData = (GridController.CellSelectionData)data;
                UpdateClueHighlight(pData.nCurrentLine, gridInfo.m_gridModel, pData.nColorIdx);
            }
        }

        bool bTest = false;
        List<string> completeTuto = new List<string>();
        // Count is read on each pass, so grids that CompleteTuto starts during this loop are also
        // tested in the same call.
        for (int j = 0; j < m_currentTutoGrid.Count; ++j)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[j]);
            if (grid.IsIncompatible(m_currentTutoGrid))
                continue;

            string sAlternative = string.Empty;
			// sAlternative is filled by the grid when its test names another tutorial to mark
			// complete.
			bool bLevelTesting = grid.TutoTestLevelEvent(ref bValid, ref lvlEvent, gridInfo, ref data, ref sAlternative);
            if (bLevelTesting)
            {
                CheckIfTxtChangeAndMoviePutOnAlternative(grid, sAlternative);

                bool bRestart = m_bTutoOn && grid.HasLevelName() && bFirstStepsDone && (m_eLastGridResult != GameContext.GameResult.Win);
                if (grid.repeat || bRestart)
                {
                    grid.Restart();
                }
                else
                {
                    completeTuto.Add(m_currentTutoGrid[j]);
                    CompleteTuto(m_currentTutoGrid[j]);
                }
                bTest = true;
            }
            // An alternative id is completed even when the grid itself did not finish this time.
            if (!string.IsNullOrEmpty(sAlternative))
            {
                completeTuto.Add(sAlternative);
                CompleteTuto(sAlternative);

                // Follows the chain: each completed alternative may name its own skip alternative,
                // and every link is completed until one names none or is not a loaded grid.
                while (!string.IsNullOrEmpty(sAlternative))
                {
                    TutoGrid newGrid = GetTutoGrid(sAlternative);
                    sAlternative = string.Empty;
                    if (newGrid != null)
                    {
                        sAlternative = newGrid.GetAlternativeTutoCompleteWhenSkipped();
                        if (sAlternative != string.Empty)
                        {
                            completeTuto.Add(sAlternative);
                            CompleteTuto(sAlternative);
                        }
                    }
                }
            }
        }
        // Removal happens only now so the indexes used in the loop above stay valid.
        for (int i = 0; i < completeTuto.Count; ++i)
        {
            m_currentTutoGrid.Remove(completeTuto[i]);
        }

        // The fake event gives grids that just restarted, or just started, a chance to move on
        // without waiting for the next real event.
        if (bTest)
            CheckTutoCanContinue();

        CheckTutoCanEnd();
    }


    public void TutoTestSelectedCell(ref bool bValid, int nCellId)
    {
		for (int i = 0; i < m_currentTutoGrid.Count; ++i)
		{
			TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            grid.TutoTestSelectedCell(ref bValid, nCellId);
        }
    }

    public void TestHudBtn(ref bool bValid, HUD.Events evt)
    {
		for (int i = 0; i < m_currentTutoGrid.Count; ++i)
		{
			TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            grid.TestHudBtn(ref bValid, evt);
        }
    }

    /// <summary>
    /// True when every loaded grid whose id contains "POWERUP" is in the completed list; with no
    /// such grids it is true.
    /// </summary>
    public bool IsPowerUpTutoDone()
    {
        for (int i = 0; i < m_allGameTutos.Count; ++i)
        {
            string sTutoId = m_allGameTutos[i].sId;

            if (sTutoId.Contains("POWERUP") && !m_completeTutoGrid.Contains(sTutoId))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the level of the first running grid that forces one. When bChange is true it also
    /// copies that grid's specific text into sTutoSpecificTxt.
    /// </summary>
    public bool GetTutorialLevel(out string sLevelName, bool bChange = true)
    {
        sLevelName = string.Empty;
        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            if (grid != null && grid.IsForcedLevel())
            {
                sLevelName = grid.sLevelName;
                if (bChange)
                    m_sTutoSpecificTxt = grid.sTutoSpecificTxt;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Example: if GetFlagStep returns 5 for a flag, the flag is reached once the meta step is 5 or
    /// more. A negative flag step means never reached while tutorials are on.
    /// </summary>
    public bool HasReachedFlag(FlagType eFlagType)
    {
        if (m_bTutoOn && m_metaTuto != null)
        {
            int nFlag = m_metaTuto.GetFlagStep(eFlagType);
            return nFlag >= 0 && m_nCurrentMetaTutoStep >= nFlag;
        }
        return true;
    }

    public int GetCurrentMetaTutoStep()
    {
        if (m_bTutoOn)
        {
            return m_nCurrentMetaTutoStep;
        }
        else
        {
            return 999;
        }
    }

    /// <summary>
    /// Step 0 is the start, so any step above 0 means the meta tutorial has begun.
    /// </summary>
    public bool HasStartedMetaTuto()
    {
        return m_nCurrentMetaTutoStep > 0;
    }

    /// <summary>
    /// Same completion pattern as TutoTestLevelEvent: ids are collected while looping and removed
    /// afterwards, because CompleteTuto can add to the current list.
    /// </summary>
    public void ManageTutoEndLevel(EndLevelTutoCheck check, object data)
    {
        List<string> completeTuto = new List<string>();
        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            if (grid.CheckTutoGridEndLevel(check, data))
            {
                completeTuto.Add(m_currentTutoGrid[i]);
                CompleteTuto(m_currentTutoGrid[i]);
            }
        }
        for (int i = 0; i < completeTuto.Count; ++i)
        {
            m_currentTutoGrid.Remove(completeTuto[i]);
        }
    }

    /// <summary>
    /// The first running grid with help data wins; grids later in the list are not consulted.
    /// </summary>
    public TutoHelpData GetCurrentHelpData()
    {
        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            TutoHelpData pData = grid.tutoHelpData;
            if (pData != null)
            {
                return pData;
            }
        }

        return null;
    }

    public GameEnums.ErrorType[] GetCurrentCheckedError()
    {
        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            GameEnums.ErrorType[] errorType = grid.CheckedError;

            if (errorType != null)
                return errorType;
        }

        return null;
    }

    /// <summary>
    /// Only the "NoError" condition is tested, and it passes when nErrorCount is 0. Any other
    /// condition, or no condition, just returns whether a win menu was asked for.
    /// </summary>
    public bool TestMetaTutoWinMenu(int nErrorCount)
    {
        if (m_bMetaTutoWinMenu && !string.IsNullOrEmpty(m_sMetaTutoWinCondition))
        {
            switch (m_sMetaTutoWinCondition)
            {
                case "NoError":
                    return nErrorCount == 0;
            }
        }

        return m_bMetaTutoWinMenu;
    }

    public bool IsTutoComplete(string sTutoId)
	{
		return m_completeTutoGrid.Contains(sTutoId);
	}

	public bool IsTutoInCurrentList(string sTutoId)
	{
		return m_currentTutoGrid.Contains(sTutoId);
	}

	/// <summary>
	/// A grid that is started but no longer in the current list counts as not started.
	/// </summary>
	public bool IsTutoStarted(string sTutoId)
	{
		TutoGrid grid = GetTutoGrid(sTutoId);
		if (grid != null && grid.IsStarted())
		{
			return IsTutoInCurrentList(sTutoId); 
		}

		return false;
	}

    /// <summary>
    /// Every running grid must allow the part. With no grid running, every part is allowed.
    /// </summary>
    public bool NeedHudTutoPart(ClassicHUD.HudTutoPart part)
    {
        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            if (grid != null)
            {
                if (!grid.IsHudTutoPartEnable(part))
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The first running grid with a non-negative value decides; -1 means no grid forces a power
    /// cell. The three getters that follow work the same way.
    /// </summary>
    public int GetForcedPowerCellId()
    {
        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            if (grid != null)
            {
                if (grid.nForcedPowerCellId >= 0)
                    return grid.nForcedPowerCellId;
            }
        }

        return -1;
    }

    public float GetForcedPowerFill()
    {
        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            if (grid != null)
            {
                if (grid.fForcedPowerFill >= 0)
                    return grid.fForcedPowerFill;
            }
        }

        return -1;
    }

    public TutoGrid.ForcedBonusCellData GetForcedBonusCellData()
    {
        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            if (grid != null)
            {
                if (grid.forcedBonusCellData != null && grid.forcedBonusCellData.m_nCellId >= 0)
                    return grid.forcedBonusCellData;
            }
        }

        return null;
    }

    public int GetForcedScorGoal()
    {
        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            if (grid != null)
            {
                if (grid.nScoreGoal >= 0)
                    return grid.nScoreGoal;
            }
        }

        return -1;
    }

    public TutoGrid.NewFeatureData GetNewFeatureData()
    {
        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            if (grid != null)
            {
                if (grid.newFeatureData != null && !string.IsNullOrEmpty(grid.newFeatureData.m_sPrefabName))
                    return grid.newFeatureData;
            }
        }

        return null;
    }

    public string GetAnimationName()
    {
        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            if (grid != null)
            {
                if (!string.IsNullOrEmpty(grid.sTutorialAnimation))
                    return grid.sTutorialAnimation;
            }
        }

        return string.Empty;
    }


    /// <summary>
    /// Loads the prefab named sTutoAnimationName from the "TutorialPrefabs" asset list and places
    /// it at the parent's origin with unit scale. The Init callback destroys the animation and
    /// clears m_tutoAnimation, so tutoAnimation returns null once it ends.
    /// </summary>
    public void LaunchTutoAnimation(string sTutoAnimationName, Transform trParent)
    {
        GameObject prefabToInstantiate = lwAssetHolder.GetArrayAssetElement<GameObject>("TutorialPrefabs", "Tutorial/Prefabs/" + sTutoAnimationName);
        GameObject animPrefab = Instantiate(prefabToInstantiate) as GameObject;
        animPrefab.transform.SetParent(trParent, false);
        animPrefab.transform.localPosition = Vector3.zero;
        animPrefab.transform.localScale = Vector3.one;
        m_tutoAnimation = animPrefab.GetComponent<TutoAnimation>();
        m_tutoAnimation.Init(delegate() { m_tutoAnimation.DestroyMe(); m_tutoAnimation = null; });
    }

    /// <summary>
    /// TUTO_STARS_DECELERATION, TUTO_GREYEDCELL and TUTO_CHANGE_COLOR_AUTO are true unless some
    /// running grid turns them off. Every other behaviour is false unless some running grid turns
    /// it on. With no running grids, the first three are true and the rest false.
    /// </summary>
    public bool IsTutoBehavior(BooleanBehavior beha)
    {
        bool bExpectedState = true;
        switch (beha)
        {
            case BooleanBehavior.TUTO_STARS_DECELERATION:
            case BooleanBehavior.TUTO_GREYEDCELL:
            case BooleanBehavior.TUTO_CHANGE_COLOR_AUTO:
                bExpectedState = false;
                break;
        }

        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            if (grid != null && grid.IsTutoBehavior(beha) == bExpectedState)
                return bExpectedState;
        }

        return !bExpectedState;
    }

    /// <summary>
    /// The first running grid that limits clues decides; otherwise all clues are used.
    /// </summary>
    public GameEnums.UsedClues GetUsedClues()
    {
        for (int i = 0; i < m_currentTutoGrid.Count; ++i)
        {
            TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
            if (grid != null && grid.usedClues != GameEnums.UsedClues.None)
                return grid.usedClues;
        }

        return GameEnums.UsedClues.All;
    }

	/// <summary>
	/// Loads the tutorial design at asset index 0.
	/// </summary>
	public IEnumerator ReadTutoXml(bool bJustReadVersion = false, System.Action<string> versionCbk = null, bool bJustCache = false, string[] sGroupList = null)
    {
		yield return StartCoroutine(ReadTutoXmlWithId(0, bJustReadVersion, versionCbk, bJustCache, sGroupList));
	}

	/// <summary>
	/// Resolves sName in the "TutorialDesign" asset list and loads it; an unknown name makes this a
	/// no-op.
	/// </summary>
	public IEnumerator ReadTutoXmlWithName(string sName, bool bJustReadVersion = false, System.Action<string> versionCbk = null, bool bJustCache = false, string[] sGroupList = null)
    {
		int nAssetId = lwAssetHolder.GetIndexFromName("TutorialDesign", sName, true);
		if (nAssetId >= 0)
        {
			yield return StartCoroutine(ReadTutoXmlWithId(nAssetId, bJustReadVersion, versionCbk, bJustCache, sGroupList));
		}
    }

	/// <summary>
	/// Stores sGroupList so AB_TEST_GROUP elements can be matched while parsing. The text arrives
	/// through a callback, so it is only parsed after LoadText has finished.
	/// </summary>
	private IEnumerator ReadTutoXmlWithId(int nAssetId, bool bJustReadVersion = false, System.Action<string> versionCbk = null, bool bJustCache = false, string[] sGroupList = null)
	{
        if (m_bTutoOn)
        {
            Debug.Log("Use tutorial file : " + lwAssetHolder.GetAssetName("TutorialDesign", nAssetId));
            m_sCurrentGroupList = sGroupList;

            string sTutoXml = string.Empty;
            yield return SelreniaTools.LoadText("TutorialDesign",  nAssetId, (sXml) => { sTutoXml = sXml; }, bJustCache);
            yield return ReadString(sTutoXml, bJustReadVersion, versionCbk);
        }
    }

    /// <summary>
    /// Moves the meta tutorial to its last step, unlocks shuffle and marks grid tutorials complete
    /// both here and in the save. Grids whose id contains "POWER" or "BRICK" are left alone unless
    /// the matching flag is set. The current list is cleared and the start check runs once at the
    /// end, rather than after every skip.
    /// </summary>
    public void SkipAllTutos(bool bSave = true, bool bSkipPowers = false, bool bSkipBricks = false, bool bForceShuffle = true, bool bUnlockDynamic = false)
    {
        GameSingleton gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
        if (m_metaTuto != null)
        {
            m_nCurrentMetaTutoStep = m_metaTuto.nStepCount;
            // Sets the current chest index through the out parameter; the step number it returns
            // is not used here.
            m_metaTuto.FindGridTutoStep("TUTO_FAKE", out m_nCurrentMetaChest, bForceShuffle, false, null);
        }
        else
        {
            // With no meta tutorial loaded, a fixed 17-field string in the Serialize layout is
            // applied instead.
            Deserialize("52#2#Count#0#20-25-30#2229999#1#Win#1#1#1#1#0#1#1#1#0");
        }

        UnlockShuffle();

        foreach (TutoGrid value in m_allGameTutos)
        {
            if ((bSkipPowers || !value.sId.Contains("POWER")) && (bSkipBricks || !value.sId.Contains("BRICK")))
            {
                // bSave false adds the id to the completed list without CompleteTuto, so no start
                // check or save happens for each grid.
                SkipTuto(value.sId, false);

                // Save as completed
                gameSingleton.save.AddTuto(value.sId);
            }
        }

        m_currentTutoGrid.Clear();
        CheckTutoCanStart();

        if (bUnlockDynamic)
        {
            ValidMetaTutoConditions(MetaTutoType.LaunchMenu, "ForceUnlockChest");
            ValidMetaTutoConditions(MetaTutoType.LaunchMenu, "TreasureHuntUnlock");
            ValidMetaTutoConditions(MetaTutoType.TreasureHuntMenu, "TreasureHuntShow");
        }

        // Written straight to the save; IsMultiUnlocked reads the save's treasure hunt state when
        // tutorials are on.
        gameSingleton.save.m_nTreasureHuntUnlockTime = 1;

        if (bSave)
        {
            gameSingleton.Save(GameSave.Context.SkipAllTutos);
        }
    }

    /// <summary>
    /// With bSave the id goes through CompleteTuto, which also starts follow-up grids and saves.
    /// Without it, the id is only added to the completed list.
    /// </summary>
    public void SkipTuto(string sTuto, bool bSave = true)
    {
        if (!m_completeTutoGrid.Contains(sTuto))
        {
            if (bSave)
            {
                CompleteTuto(sTuto);
            }
            else
            {
                m_completeTutoGrid.Add(sTuto);
            }
        }

        if (m_currentTutoGrid.Contains(sTuto))
        {
            m_currentTutoGrid.Remove(sTuto);
        }
    }

    /// <summary>
    /// Destroys all grids and clears both lists before reading design 0 again. sTutoVersionInSave
    /// is not read.
    /// </summary>
    public IEnumerator Reload(string sTutoVersionInSave = "", System.Action<string> versionCbk = null, string[] sGroupList = null)
	{
        if (m_bTutoOn)
        {
            Clear(true);
            yield return StartCoroutine(ReadTutoXml(false, versionCbk, false, sGroupList));
        }
    }

    /// <summary>
    /// Passes the current shuffle manager and level model so grids can test start conditions
    /// against them; the other start checks pass null.
    /// </summary>
    public void CheckTutoOnEnterCoreloop()
    {
        GameSingleton gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
        ShuffleManager shuffle = gameSingleton.shuffleManager;
        LevelModel modelLevel = gameSingleton.context.currentLevelModel;
        CheckTutoCanStart(shuffle, modelLevel);
    }

    public void CheckTutoOnEnterTutoGridStep()
    {
        CheckTutoCanStart();
    }

	/// <summary>
	/// Restarts the grid with this id, forces its entry conditions and adds it to the current list,
	/// removing it from the completed list if needed. Nothing happens when the id is unknown or
	/// already running.
	/// </summary>
	public void ForceStartTutoId(string sTutoId)
    {
        for (int i = 0, nCount = m_allGameTutos.Count; i < nCount; ++i)
		{
			TutoGrid grid = m_allGameTutos[i];
			
            if (!m_currentTutoGrid.Contains(grid.sId))
            {
                if (grid.sId == sTutoId)
                {
                    if (IsTutoComplete(grid.sId))
                    {
                        m_completeTutoGrid.Remove(grid.sId);
                    }

                    grid.Restart();
                    grid.ForceEntryConditions();
                    m_currentTutoGrid.Add(grid.sId);
                    
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Takes the grid out of both lists and resets its entry and exit conditions, so a later start
    /// check can start it again from scratch.
    /// </summary>
    public void ForceStopTutoId(string sTutoId)
	{
		TutoGrid grid = GetTutoGrid(sTutoId);
		if (grid != null)
		{
			if (m_currentTutoGrid.Contains(sTutoId))
			{
				m_currentTutoGrid.Remove(sTutoId);
			}

            if (m_completeTutoGrid.Contains(sTutoId))
            {
                m_completeTutoGrid.Remove(sTutoId);
            }

            grid.ResetEntryConditions();
            grid.ResetExitConditions();
		}
	}

	/// <summary>
	/// Starts every grid that is neither complete nor running and whose CanStart passes. Grids with
	/// a negative nExcluPrio all start. Among the others only the lowest priority under 255 starts,
	/// and ties keep the earlier grid. Example: candidates with priorities 3, 1, 2 in list order
	/// restart the 3 and the 1 as each becomes best, then the 1 is chosen.
	/// </summary>
	private void CheckTutoCanStart(ShuffleManager shuffle = null, LevelModel level = null)
	{
        GameSingleton gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
        GameSave save = gameSingleton.save;
		List<int> availableList = new List<int>();

        int nHighestPrio = 255;
        int nTmpIdx = -1;
		for (int i = 0, nCount = m_allGameTutos.Count; i < nCount; ++i)
		{
            TutoGrid grid = m_allGameTutos[i];

			if (!IsTutoComplete(grid.sId) && !m_currentTutoGrid.Contains(grid.sId))
			{
				if (grid.CanStart(this, save, shuffle, level))
				{
                    if (grid.nExcluPrio < 0)
                    {
                        availableList.Add(i);
                    }
                    else if (grid.nExcluPrio < nHighestPrio)
                    {                       
                        // Each grid that becomes the best so far is restarted, so a grid later
                        // beaten by a lower priority has still been restarted.
                        grid.Restart();
                        nHighestPrio = grid.nExcluPrio;
                        nTmpIdx = i;
                    }
				}
			}
		}
        if (nTmpIdx >= 0)
        {
            TutoGrid grid = m_allGameTutos[nTmpIdx];
            // The chosen exclusive grid is tested again after its restart before it is added.
            if (grid.CanStart(this, save, shuffle, level))
            {
                availableList.Add(nTmpIdx);
            }
        }

		int nMaxAvailable = availableList.Count;
		if (nMaxAvailable > 0)
		{
			for (int i = 0; i < nMaxAvailable; ++i)
			{
				TutoGrid grid = m_allGameTutos[availableList[i]];
				m_currentTutoGrid.Add(grid.sId);
			}
		}
	}

	private void CheckTutoCanContinue()
	{
		SendFakeEvent();
	}

    public void SimulateWin()
    {
        FinishCurrentTuto();
    }

	/// <summary>
	/// Rebuilds the completed list from the ids in the save and empties the current list before the
	/// start check.
	/// </summary>
	public void CheckCompletedTutoWithSave()
	{
		m_completeTutoGrid.Clear();
		m_currentTutoGrid.Clear();

		List<string> gameTutos = lwSingletonMonoBehaviour<GameSingleton>.instance.save.m_sTutos;
		for (int i = 0; i < gameTutos.Count; ++i)
		{
			m_completeTutoGrid.Add(gameTutos[i]);
		}

		CheckTutoCanStart(); // On lance pas le tuto tout de suite
	}

	public void UpdateGameParams()
	{
	}

	// LABTESTS
	public void SkipToTutorials(string[] sTutoTargets, bool bFinalTargets)
    {   
        if (sTutoTargets == null || sTutoTargets.Length == 0)
            return;

        List<string> toBeValidatedMetaStep = new List<string>();
        for (int i = 0; i < sTutoTargets.Length; ++i)
        {
            string sTargetName = sTutoTargets[i];

            if (m_completeTutoGrid.Contains(sTargetName))
                continue;

            bool bTest = false;
            TutoGrid tuto = GetTutoGrid(sTargetName);
            if (tuto != null)
            {
                List<TutoConditionData> entryConditions = tuto.entryConditions;
                for (int j = 0; j < entryConditions.Count; ++j)
                {
                    TutoConditionData preCondition = entryConditions[j];
                    if (!preCondition.m_bDone)
                    {
                        preCondition.m_bDone = true;
                        if (preCondition.m_type == TutoConditionData.TutoConditionType.TutoDone)
                        {
                            if (!toBeValidatedMetaStep.Contains(preCondition.m_sParam))
                            {
                                toBeValidatedMetaStep.Add(preCondition.m_sParam);
                                bTest = true;
                            }
                        }
                    }   
                }
            }

            // Prerequisites found along the way are completed here; final targets stay incomplete
            // so they can run.
            if (tuto != null && !bFinalTargets)
            {
                SkipTuto(sTargetName, true);
            }
            else if (!bTest)
            {
                // GRID_TUTO_0XX
                int nLastDash = sTargetName.LastIndexOf("_");
                int nLevel;

                if (nLastDash >= 0 && sTargetName.Substring(0, nLastDash) == "TUTO" && int.TryParse(sTargetName.Substring(nLastDash + 1), out nLevel))
                {
                    string[] sBeforGridTutoArray = { "TUTO_00A", "TUTO_00B", "TUTO_00C", "TUTO_00D", "TUTO_00E" };

                    for (int j = 0; j < sBeforGridTutoArray.Length; ++j)
                    {
                        if (!toBeValidatedMetaStep.Contains(sBeforGridTutoArray[j]))
                        {
                            toBeValidatedMetaStep.Add(sBeforGridTutoArray[j]);
                        }
                    }

                    for (int j = 0; j < nLevel; ++j)
                    {
                        string sLevelVal = "TUTO_" + j.ToString("000");
                        if (!toBeValidatedMetaStep.Contains(sLevelVal))
                        {
                            toBeValidatedMetaStep.Add(sLevelVal);
                        }
                    }
                }
            }          
        }

        if (toBeValidatedMetaStep.Count > 0)
        {
            SkipToTutorials(toBeValidatedMetaStep.ToArray(), false);
        }

        if (bFinalTargets)
        {
            // FindGridTutoStep returns the meta step of the first target, clamped to at least 0.
            // It also sets the chest index and calls back for each tutorial to skip on the way.
            m_nCurrentMetaTutoStep = Mathf.Max(m_metaTuto.FindGridTutoStep(sTutoTargets[0], out m_nCurrentMetaChest, true, true, (sTutoId) =>
            {
                SkipTuto(sTutoId, true);
            }), 0);

            m_currentTutoGrid.Clear();

            CheckTutoCanStart();

            SaveAndSend(GameSave.Context.SkipToTutorials);
        }
    }

	/// <summary>
	/// Writes 17 attributes in a fixed order: meta step, chest index, win chest, win coins, skill
	/// ranks, meta tutorial state, shuffle flag, last grid result, then nine '0'/'1' flags.
	/// Deserialize reads by position, so the order must match it exactly. Any exception is logged
	/// and yields an empty string.
	/// </summary>
	public string Serialize()
	{
		try
		{
			StringBuilder sbTuto = new StringBuilder();

			sbTuto.Append (m_nCurrentMetaTutoStep.ToString());
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbTuto.Append (m_nCurrentMetaChest.ToString());
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);

			sbTuto.Append (m_eMetaTutoWinChest.ToString());
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbTuto.Append (m_nMetaTutoWinCoins.ToString());
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			// Skill ranks are joined with '-', which keeps them inside a single '#' field.
			sbTuto.Append(SelreniaTools.GetStringFromSkillRanks(m_nMetaTutoWinSkillRanks, "-"));
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);

			// When MetaTuto has not been loaded yet, the raw state kept from Deserialize is
			// written back, so it is not lost.
			sbTuto.Append((m_metaTuto != null) ? m_metaTuto.Serialize() : m_sMetaTutoToSave);
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);

			sbTuto.Append((m_bShuffleUnlocked) ? '1' : '0');
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbTuto.Append (m_eLastGridResult.ToString());
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);

			sbTuto.Append((m_bCollectionSeen) ? '1' : '0');
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbTuto.Append((m_bCardUpgraded) ? '1' : '0');
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbTuto.Append((m_bCollectionMessageSeen) ? '1' : '0');
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbTuto.Append((m_bChestUnlocked) ? '1' : '0');
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbTuto.Append((m_bLuckyStackUnlocked) ? '1' : '0');
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
			sbTuto.Append((m_bTutoOn) ? '1' : '0');
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);

			sbTuto.Append((m_bPerksSeen) ? '1' : '0');
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);

			sbTuto.Append((m_bLeaderboardSeen) ? '1' : '0');
			sbTuto.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);

			sbTuto.Append((m_bFingerPlayEnabled) ? '1' : '0');

			return sbTuto.ToString();
		}
		catch (System.Exception e)
		{
			Debug.LogError("Serializing TutoManager " + e.Message);
			return string.Empty;
		}
	}

	/// <summary>
	/// Fields are applied only when the split gives at least 17 parts; with fewer, the stored meta
	/// state is cleared and the other fields keep their values. Bad numbers fall back to 0, a bad
	/// chest to Chest.Count and a bad result to Win. Shuffle needs exactly "1", while the later
	/// flags are true for anything but "0". Errors are logged together with the raw data.
	/// </summary>
	public void Deserialize(string sData)
	{
        try
		{
            if (!string.IsNullOrEmpty(sData))
			{
                m_sMetaTutoToSave = string.Empty;
				string[] sDataArray = sData.Split(SERIALIZATION_ATTRIBUTE_SEPARATOR);
                if (sDataArray.Length > 16)
                {
                    m_nCurrentMetaTutoStep = lwParseTools.ParseIntSafe(sDataArray[0], 0);
                    m_nCurrentMetaChest = lwParseTools.ParseIntSafe(sDataArray[1], 0);
                    m_eMetaTutoWinChest = lwParseTools.ParseEnumSafe<GameInventory.Chest>(sDataArray[2], GameInventory.Chest.Count);
                    m_nMetaTutoWinCoins = lwParseTools.ParseIntSafe(sDataArray[3], 0);
                    m_nMetaTutoWinSkillRanks = SelreniaTools.GetSkillRanksFromString(sDataArray[4], '-');
                    m_sMetaTutoToSave = sDataArray[5];
                    m_bShuffleUnlocked = sDataArray[6] == "1";
                    m_eLastGridResult = lwParseTools.ParseEnumSafe<GameContext.GameResult>(sDataArray[7], GameContext.GameResult.Win);
                    m_bCollectionSeen = sDataArray[8] != "0";
                    m_bCardUpgraded = sDataArray[9] != "0";
                    m_bCollectionMessageSeen = sDataArray[10] != "0";
                    m_bChestUnlocked = (sDataArray[11] != "0");
                    m_bLuckyStackUnlocked = (sDataArray[12] != "0");
                    m_bTutoOn = (sDataArray[13] != "0");
                    m_bPerksSeen = (sDataArray[14] != "0");
                    m_bLeaderboardSeen = sDataArray[15] != "0";
                    m_bFingerPlayEnabled = sDataArray[16] != "0";
                }

				// Also runs when too few fields were read, passing an empty string to MetaTuto.
				DeserializeMetaTuto(m_sMetaTutoToSave);
			}
        }
        catch (System.Exception e)
        {
            Debug.LogError("TutoManager " + e.Message + "\n\nData-" + sData);
		}
    }

    /// <summary>
    /// Clears the grids and lists, zeroes the meta step and chest and all seen and unlocked flags,
    /// and resets both menu slots. m_bTutoOn is kept. ResetChest also saves and sends.
    /// </summary>
    public void Reset()
    {
        Clear(true);

        m_nCurrentMetaTutoStep = 0;
        m_nCurrentMetaChest = 0;
        m_bShuffleUnlocked = false;
        m_bCollectionSeen = false;
        m_bPerksSeen = false;
        m_bLeaderboardSeen = false;
        m_bCardUpgraded = false;
        m_bCollectionMessageSeen = false;
        m_bChestUnlocked = false;
        m_bLuckyStackUnlocked = false;

        for (int i = 0; i < m_menuTutoArray.Length; ++i)
        {
            m_menuTutoArray[i].Reset();
        }

        m_eLastGridResult = GameContext.GameResult.Win;
        m_bFingerPlayEnabled = false;

        ResetChest();

        m_sMetaTutoToSave = string.Empty;
        if (m_metaTuto != null)
        {
            m_metaTuto.Reset();
        }
    }

    public void SetLastResult(GameContext.GameResult eResult)
    {
        m_eLastGridResult = eResult;
    }

    /// <summary>
    /// Runs only once. It grants free shuffles up to the cap: if MAX_FREE_SHUFFLE were 3 and the
    /// inventory held 1, it would give 2. It reports the grant to the network and tracking,
    /// re-enables the foot menu, refreshes the shop, and saves.
    /// </summary>
    public void UnlockShuffle()
    {
        if (!m_bShuffleUnlocked)
        {
            m_bShuffleUnlocked = true;
            GameSingleton gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;

            int nMaxFreeShuffle = GameParams.MAX_FREE_SHUFFLE - gameSingleton.inventory.GetItemValue(GameInventory.ItemType.Shuffle, 0);
            GameInventory.GameItem shuffleItem = new GameInventory.GameItem(GameInventory.ItemType.Shuffle, 0, nMaxFreeShuffle, GameInventory.ItemSource.Tutorial);
            GameInventory.GameItem[] eReward = { shuffleItem };
            gameSingleton.GiveRewards(ref eReward, "Tutorial", null, "Tutorial", false, true);

            gameSingleton.network.ShuffleAddFree(nMaxFreeShuffle, GameInventory.ItemSource.Tutorial);
            gameSingleton.tracking.EventTutorialShuffle();

            if (gameSingleton.footMenu != null)
            {
                gameSingleton.footMenu.Enable(true);
            }

            if (gameSingleton.shopMenu != null)
            {
                gameSingleton.shopMenu.ForceRefresh(); // To unlock tuto retry button
            }

            SaveAndSend(GameSave.Context.UnlockShuffle);
        }
    }

    /// <summary>
    /// Advances and saves before checking, so the step count grows even when it passes the last
    /// step; the return is true while steps remain.
    /// </summary>
    public bool NextMetaStep()
    {
        m_nCurrentMetaTutoStep++;

        SaveAndSend(GameSave.Context.NextMetaStep);

        return !IsMetaTutorialFinished();
    }

    /// <summary>
    /// Finished when there is no meta tutorial, or when the current index has no step. A negative
    /// index counts as unfinished.
    /// </summary>
    public bool IsMetaTutorialFinished()
    {
        return m_metaTuto == null || (m_nCurrentMetaTutoStep >= 0 && m_metaTuto.GetMetaStep(m_nCurrentMetaTutoStep) == null);
    }

    public bool IsDynamicMetaTutoFinished()
    {
        return m_metaTuto == null || m_metaTuto.AreMetaTutoConditionsDone();
    }

    public bool IsAllMetaTutoFinished()
    {
        return IsMetaTutorialFinished() && IsDynamicMetaTutoFinished() && !bIsInLaunchTuto;
    }

    /// <summary>
    /// Finds the first step that is neither a forced shuffle nor a grid tutorial, skipping null
    /// steps. Example: steps GridTuto, GridTuto, ForceShuffle, LaunchMenu give index 3, so this is
    /// true from step 3. It expects a loaded meta tutorial when tutorials are on.
    /// </summary>
    public bool IsFirstInGameTutosEnded()
    {
        if (m_bTutoOn)
        {
            int nIdx = 0;
            while (nIdx < m_metaTuto.nStepCount)
            {
                MetaTutoStep step = m_metaTuto.GetMetaStep(nIdx);
                if (step != null && step.eType != MetaTutoType.ForceShuffle && step.eType != MetaTutoType.GridTuto)
                    break;
                nIdx++;
            }

            return m_nCurrentMetaTutoStep >= nIdx;
        }
        else
        {
            return true;
        }
    }


    /// <summary>
    /// Checks whether the step now running, or the next one when bIncrementState is set, may be
    /// played from eContext. End-shuffle and launch-menu-start contexts accept only launch menu
    /// steps. The play button rejects a launch menu step and sets bGoToNext. The listed end and
    /// failure contexts accept anything, and all other contexts reject grid tutorials. A missing
    /// step is accepted. It expects a loaded meta tutorial.
    /// </summary>
    public bool CanTestMetaTutoContext(MetaTutoStep.Context eContext, bool bIncrementState, out bool bGoToNext)
    {
        bool bValid = true;
        bGoToNext = false;
        int nTestState = m_nCurrentMetaTutoStep + (bIncrementState ? 1 : 0);
        MetaTutoStep step = m_metaTuto.GetMetaStep(nTestState);
        if (step != null)
        {
            switch (eContext)
            {
                case MetaTutoStep.Context.EndShuffle:
                    if (step.eType != MetaTutoType.LaunchMenu)
                    {
                        bValid = false;
                    }
                    break;
                case MetaTutoStep.Context.PlayButton:
                    if (step.eType == MetaTutoType.LaunchMenu)
                    {
                        Debug.LogWarning("CanTestMetaTutoContext rejeted! LaunchMenu on PlayButton!");
                        bGoToNext = true;
                        bValid = false;
                    }
                    break;
                case MetaTutoStep.Context.LaunchMenuStart:
                    if (step.eType != MetaTutoType.LaunchMenu)
                    {
                        bValid = false;
                    }
                    break;
                case MetaTutoStep.Context.EndLaunchTuto:
                case MetaTutoStep.Context.EndTreasureHuntTuto:
                case MetaTutoStep.Context.EndCoreloop:
                case MetaTutoStep.Context.ForceShuffleFailed:
                case MetaTutoStep.Context.LaunchGridFailed:
                case MetaTutoStep.Context.LaunchMenuFailed:
                case MetaTutoStep.Context.WaitCurtainsAndLaunchMenu:
                case MetaTutoStep.Context.Flag:
                    break;
                default:
                    if (step.eType == MetaTutoType.GridTuto)
                    {
                        Debug.LogWarning("GridTuto canceled! Not good context " + eContext);
                        bValid = false;
                    }
                    break;
            }
        }

        return bValid;
    }

    /// <summary>
    /// Picks the meta step to play and, when bIncrementState is set, advances to it first. A
    /// WaitState step whose game state is not the current one blocks advancing. A grid step with
    /// step above 0 and both win flags goes back one step instead when the last result was not a
    /// win. Example: at step 4 after a loss the index drops to 3 and step 3 is returned without
    /// advancing. Grid steps that are missing or already complete are skipped by recursion.
    /// </summary>
    public MetaTutoStep GetNextMetaTutoStep(out string sLevelName, out int rotationAngle, MetaTutoStep.Context eContext, ref bool bIncrementState)
    {
        sLevelName = string.Empty;
        rotationAngle = 0;
        if (m_metaTuto == null)
            return null;


        // Win-menu fields are cleared on every call, so only a grid step chosen now can set them
        // again.
        m_sTutoSpecificTxt = string.Empty;

        MetaTutoStep retMetaStep = null;

        m_bMetaTutoWinMenu = false;
        m_bMetaTutoWinScore = true;
        m_sMetaTutoWinCondition = null;


        retMetaStep = m_metaTuto.GetMetaStep(m_nCurrentMetaTutoStep);

        if (retMetaStep != null && retMetaStep.eType == MetaTutoType.WaitState)
        {
            GameState.StateType eTutoState = lwParseTools.ParseEnumSafe<GameState.StateType>(retMetaStep.sParam, GameState.StateType.Count);
            if (lwSingletonMonoBehaviour<GameSingleton>.instance.state.currentState != eTutoState)
            {
                retMetaStep = null;
                bIncrementState = false;
            }
        }

        if (retMetaStep != null && retMetaStep.eType == MetaTutoType.GridTuto && m_nCurrentMetaTutoStep > 0 && retMetaStep.bWinScore && retMetaStep.bWinScreen)
        {
            if (m_eLastGridResult == GameContext.GameResult.Win)
            {
                retMetaStep = null;
            }
            else
            {
                m_nCurrentMetaTutoStep--;
                retMetaStep = m_metaTuto.GetMetaStep(m_nCurrentMetaTutoStep);
                bIncrementState = false;
            }
        }
        else
        {
            // The first fetch only feeds the checks above; the step returned is fetched again
            // below.
            retMetaStep = null;
        }

        // NextMetaStep is evaluated only when advancing. It saves, and a false return means the
        // meta tutorial is finished, so null is returned.
        if (!bIncrementState || NextMetaStep())
        {
            retMetaStep = m_metaTuto.GetMetaStep(m_nCurrentMetaTutoStep);
            if (retMetaStep != null)
            {
                switch (retMetaStep.eType)
                {
                    case MetaTutoType.GridTuto:
                        {
                            TutoGrid newGridTuto = GetTutoGrid(retMetaStep.sParam);
                            if (newGridTuto == null || IsTutoComplete(newGridTuto.sId))
                            {
                                Debug.LogWarning("META_TUTO:(" + eContext + ") GridTuto '" + retMetaStep.sParam + ((newGridTuto == null) ? "' not found." : "' already completed."));
                                bIncrementState = true;
                                // Recursion advances one step per skipped grid, until a playable
                                // step is reached or the meta tutorial ends.
                                return GetNextMetaTutoStep(out sLevelName, out rotationAngle, eContext, ref bIncrementState);
                            }

                            sLevelName = newGridTuto.sLevelName;
                            rotationAngle = newGridTuto.rotationAngle;
                            m_bMetaTutoWinMenu = retMetaStep.bWinScreen;
                            m_bMetaTutoWinScore = retMetaStep.bWinScore;
                            m_sMetaTutoWinCondition = retMetaStep.sWinCondition;

                            Debug.Log("META_TUTO:(" + eContext + ") executing GridTuto '" + retMetaStep.sParam + "' with grid '" + sLevelName + "'.");
                        }
                        break;
                    case MetaTutoType.ForceShuffle:
                        Debug.Log("META_TUTO:(" + eContext + ") Forced shuffle to card '" + retMetaStep.sParam + "' and chest '" + retMetaStep.eChestType + "' coins '" + retMetaStep.nCoins + "' skill '" + SelreniaTools.GetStringFromSkillRanks(retMetaStep.nSkillRanks, "-") + "'.");
                        ForceShuffle(retMetaStep.sParam, retMetaStep.eChestType, retMetaStep.nCoins, retMetaStep.nSkillRanks);
                        break;
                    case MetaTutoType.ForceCard:
                        Debug.Log("META_TUTO:(" + eContext + ") Force card '" + retMetaStep.sParam + "'.");
                        break;
                    case MetaTutoType.OpenChest:
                        Debug.Log("META_TUTO:(" + eContext + ") opening Chest Menu.");
                        break;
                    case MetaTutoType.LaunchMenu:
                        Debug.Log("META_TUTO:(" + eContext + ") going to Launch Menu (" + retMetaStep.sParam + ").");
                        break;
                    case MetaTutoType.CardCollection:
                        Debug.Log("META_TUTO:(" + eContext + ") going to Collection Menu (" + retMetaStep.sParam + ").");
                        break;
                    case MetaTutoType.OpenPopup:
                        Debug.Log("META_TUTO:(" + eContext + ") OpenPopup");
                        break;
                    case MetaTutoType.Flag:
                        Debug.Log("META_TUTO:(" + eContext + ") Flag: " + retMetaStep.sParam);
                        break;
                    case MetaTutoType.WaitState:
                        Debug.Log("META_TUTO:(" + eContext + ") WaitState: " + retMetaStep.sParam);
                        break;
                    case MetaTutoType.TreasureHuntMenu:
                        Debug.Log("META_TUTO:(" + eContext + ") going to Treasure Hunt Menu (" + retMetaStep.sParam + ").");
                        break;
                }
            }
        }
        return retMetaStep;
    }

    /// <summary>
    /// Starts the menu tutorial named by the current meta step again, but only when that step is of
    /// the menu type matching eMenuTutoType and MetaTuto knows the name. bForceTuto is false, so a
    /// name already pending in the slot is kept.
    /// </summary>
    public void ResetMenuTuto(MenuTutoType eMenuTutoType)
    {
        if (m_metaTuto != null)
        {
            MetaTutoStep metaStep = m_metaTuto.GetMetaStep(m_nCurrentMetaTutoStep);
            if (metaStep != null && !string.IsNullOrEmpty(metaStep.sParam))
            {
                bool bTest = false;
                switch (eMenuTutoType)
                {
                    case MenuTutoType.Launch:
                        bTest = metaStep.eType == MetaTutoType.LaunchMenu;
                        break;
                    case MenuTutoType.TreasureHunt:
                        bTest = metaStep.eType == MetaTutoType.TreasureHuntMenu;
                        break;
                }

                if (bTest && m_metaTuto.GetMenuTuto(metaStep.sParam) != null)
                {
                    StartMenuTuto(eMenuTutoType, metaStep.sParam, false);
                }
            }
        }
    }

    public void CheckMetaTutoConditions(MetaTutoCondition.ConditionType eType = MetaTutoCondition.ConditionType.Count)
    {
        if (m_metaTuto != null)
        {
            m_metaTuto.CheckMetaTutoConditions(eType);
        }
    }

    public bool ValidMetaTutoConditions(MetaTutoStep currentStep)
    {
        if (m_metaTuto != null)
        {
            return m_metaTuto.ValidMetaTutoConditions(currentStep);
        }
        return false;
    }

    /// <summary>
    /// Finds the dynamic condition step for this menu type and name and validates it; false when
    /// there is no meta tutorial or no such step.
    /// </summary>
    public bool ValidMetaTutoConditions(MetaTutoType eMenuTutoType, string sTutoName)
    {
        if (m_metaTuto != null)
        {
            MetaTutoStep metaStep = m_metaTuto.GetMenuTutoConditionFromName(eMenuTutoType, sTutoName);
            if (metaStep != null)
            {
                return m_metaTuto.ValidMetaTutoConditions(metaStep);
            }
        }
        return false;
    }

	/// <summary>
	/// Inside a tutorial the chest, coins and skill ranks are kept as the reward for the next win.
	/// Outside one, the pending reward is cleared with ResetChest, which saves. The forced card is
	/// applied either way.
	/// </summary>
	public void ForceShuffle(string sCardId, GameInventory.Chest eChestType, int nCoins, int[] nSkillRanks, bool bInTuto = true, bool bUpdateScore = true)
    {
        if (bInTuto)
        {
            m_eMetaTutoWinChest = eChestType;
            m_nMetaTutoWinCoins = nCoins;
            m_nMetaTutoWinSkillRanks = nSkillRanks;
        }
        else
        {
            ResetChest();
        }

        lwSingletonMonoBehaviour<GameSingleton>.instance.ForceCardFromString(sCardId, eChestType, bInTuto, bUpdateScore);
    }

    /// <summary>
    /// Only records the name; the instance is created later by ExecuteMenuTuto.
    /// </summary>
    public void StartMenuTuto(MenuTutoType eMenuTuto, string sTuto, bool bForceTuto = false)
    {
        m_menuTutoArray[(int)eMenuTuto].StartMenuTuto(sTuto, bForceTuto);
    }

    /// <summary>
    /// Call for each menu update. When a name is pending and both slot and menu allow it, the
    /// instance is fetched and header and footer are locked. A finished instance validates its
    /// dynamic condition step, restores the UI, frees the slot and shows the next popup. Returns
    /// true only when the tutorial finished and no dynamic step matched.
    /// </summary>
    public bool ExecuteMenuTuto(MenuTutoType eMenuTuto, GameMenu menu, bool bReset)
    {
        GameSingleton gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
        MenuTutoData menuTuto = m_menuTutoArray[(int)eMenuTuto];

        if (menuTuto.CanStartMenuTuto() && menu.CanStartMenuTuto())
        {
            // Expects a loaded meta tutorial; the instance may still be null when MetaTuto has no
            // tutorial by this name, and then nothing below runs.
            menuTuto.m_tutoInstance = m_metaTuto.GetMenuTuto(menuTuto.m_sTutoName);
            gameSingleton.SetHeaderFooterInteractable(false);
            gameSingleton.footMenu.TemporaryHideSpecialOffer(true);

            if (bIsInFingerPlayTuto)
            {
                bFingerPlayEnabled = true;
            }
        }

        if (menuTuto.m_tutoInstance != null)
        {
            if (bReset)
            {
                menuTuto.m_tutoInstance.Reset();
            }

            // Execute returns true when the menu tutorial is finished; until then the slot keeps
            // its instance and this returns false.
            if (menuTuto.m_tutoInstance.Execute(menu))
            {
                bool bIsNotForcedShuffleFail = true;
                MetaTutoType eMetaTutoConditionType = MetaTutoType.LaunchMenu;
                switch (eMenuTuto)
                {
                    case MenuTutoType.Launch:
                        eMetaTutoConditionType = MetaTutoType.LaunchMenu;
                        break;
                    case MenuTutoType.TreasureHunt:
                        eMetaTutoConditionType = MetaTutoType.TreasureHuntMenu;
                        break;
                }
                MetaTutoStep dynamicStep = m_metaTuto.GetMenuTutoConditionFromName(eMetaTutoConditionType, menuTuto.m_sTutoName);
                if (dynamicStep != null)
                {
                    m_metaTuto.ValidMetaTutoConditions(dynamicStep);
                    SaveAndSend(GameSave.Context.ValidMetaTutoConditions);
                    bIsNotForcedShuffleFail = false;
                }
                gameSingleton.SetHeaderFooterInteractable(true);
                gameSingleton.footMenu.TemporaryHideSpecialOffer(false);
                menuTuto.Reset();

                if (gameSingleton.context.currentMenu != null && gameSingleton.context.currentMenu.CanDisplayPopup())
                {
                    gameSingleton.popupManager.DisplayNextPopup();
                }

                return bIsNotForcedShuffleFail;
            }
        }
        return false;
    }

    public void ResetChest()
    {
        m_eMetaTutoWinChest = GameInventory.Chest.Count;
        m_nMetaTutoWinCoins = 0;
        SaveAndSend(GameSave.Context.ResetChest);
    }

    public MetaTutoChest GetCurrentTutoChest()
    {
        if (m_metaTuto != null)
            return m_metaTuto.GetChest(m_nCurrentMetaChest);
        return null;
    }

    public MetaTutoChest GetTutoChestByIndex(int nIdx)
    {
        // Accepts indexes 0 to 3 only; any other index returns null.
        if (m_metaTuto != null && nIdx >= 0 && nIdx < 4)
            return m_metaTuto.GetChest(nIdx);
        return null;
    }

    public MetaTutoChest GetTutoChestBySlot(int nSlot)
    {
        if (m_metaTuto != null)
            return m_metaTuto.GetChestBySlot(nSlot);

        Debug.LogError("GetTutoChestBySlot " + nSlot + " has no tutorial chest!");
        return null;
    }

    /// <summary>
    /// Gives the current tutorial chest the slot it was placed in and moves on to the next chest,
    /// which saves.
    /// </summary>
    public void AddTutoChest(int nNumSlot)
    {
        MetaTutoChest tutoChest = GetCurrentTutoChest();
        if (tutoChest != null)
        {
            tutoChest.SetNumSlot(nNumSlot);
            NextTutoChest();
        }
    }

    public int GetFirstFreeChestSlotIdx()
    {
        if (m_metaTuto != null)
            return m_metaTuto.GetFirstFreeChestSlotIdx();

        return -1;
    }

    public void OpenTutoChest(int nNumSlot)
    {
        MetaTutoChest tutoChest = GetTutoChestBySlot(nNumSlot);
        if (tutoChest != null)
        {
            tutoChest.SetOpened();
        }
    }

    public void NextTutoChest()
    {
        m_nCurrentMetaChest++;
        SaveAndSend(GameSave.Context.NextTutoChest);
    }

    /// <summary>
    /// The chest index is advanced as chests are placed, so 0 or 1 means the first chest has not
    /// been passed.
    /// </summary>
    public bool IsFirstTutoChest()
    {
        return m_nCurrentMetaChest <= 1;
    }

    public bool IsFirstTutoChestForNotifs()
    {
        return m_nCurrentMetaChest == 2;
    }

    /// <summary>
    /// Shows the collection hint at most once, and only after shuffle is unlocked. When a card was
    /// already upgraded, the hint is just marked seen. Otherwise a tooltip points at the collection
    /// button, but only while some card can be upgraded; if none can, nothing is marked and the
    /// next call tries again.
    /// </summary>
    public void TestCollectionUpgradeTuto(string sMessageId)
    {
        if (!m_bCollectionMessageSeen && m_bShuffleUnlocked)
        {
            GameSingleton gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
            if (m_bCardUpgraded)
            {
                m_bCollectionMessageSeen = true;
                SaveAndSend(GameSave.Context.TestCollectionUpgradeTuto);
            }
            else
            {
                CardModel card = gameSingleton.cardManager.GetUpgradableCard();
                if (card != null)
                {
                    Tooltip tooltip = gameSingleton.GetTooltip(Tooltip.Type.Tutorial);
                    tooltip.m_parameters.rtTargets.Add(gameSingleton.footMenu.rtCollectionButton);
                    tooltip.m_parameters.sText = gameSingleton.langManager.GetString(sMessageId);
                    tooltip.m_parameters.bInputPassedToTarget = true;
                    tooltip.ShowWithoutThumbnail(null);

                    m_bCollectionMessageSeen = true;
                    SaveAndSend(GameSave.Context.CollectionMessageSeen);
                }
            }
        }
    }

    /// <summary>
    /// When tutorials are off the multi mode is always unlocked; otherwise the save's treasure hunt
    /// state decides.
    /// </summary>
    public bool IsMultiUnlocked()
    {
        if (m_bTutoOn)
        {
            return lwSingletonMonoBehaviour<GameSingleton>.instance.save.IsTreasureHuntUnlocked();
        }
        else
        {
            return true;
        }
    }

    // INTERNAL
    void Awake()
    {
		m_allGameTutos = new List<TutoGrid>();
		m_currentTutoGrid = new List<string>();
		m_completeTutoGrid = new List<string>();

        m_menuTutoArray = new MenuTutoData[(int)MenuTutoType.Count];
        for (int i = 0; i < m_menuTutoArray.Length; ++i)
        {
            m_menuTutoArray[i] = new MenuTutoData();
            switch ((MenuTutoType)i)
            {
                case MenuTutoType.Launch :
                    m_menuTutoArray[i].Init(typeof(LaunchMenu));
                    break;
                case MenuTutoType.TreasureHunt:
                    m_menuTutoArray[i].Init(typeof(TreasureHuntMenu));
                    break;    
            }
        }
        GameSingleton.AddCheatCodeCbk(OnCheatCode);
    }

    void OnDestroy()
    {
        // Clear uses the lists, so it must run before they are set to null.
        Clear(true);

        m_allGameTutos = null;
        m_currentTutoGrid = null;
        m_completeTutoGrid = null;
        m_menuTutoArray = null;

        GameSingleton.RemoveCheatCodeCbk(OnCheatCode);
    }

    /// <summary>
    /// Applies saved state to MetaTuto; when that state shows the meta tutorial finished, any
    /// pending reward is cleared.
    /// </summary>
    private void DeserializeMetaTuto(string sData)
    {
        if (m_metaTuto != null)
        {
            m_metaTuto.Deserialize(sData);
            if (IsMetaTutorialFinished())
            {
                ResetChest();
            }
        }
    }

    /// <summary>
    /// With bDestroyAllGameTutos the grids are destroyed and dropped; otherwise each one restarts
    /// and stays loaded. Both id lists are emptied either way.
    /// </summary>
    private void Clear(bool bDestroyAllGameTutos = true)
	{
		// dispose tutoGrid
		if (m_allGameTutos != null)
		{
			for (int i = 0; i < m_allGameTutos.Count; ++i)
			{
				if (bDestroyAllGameTutos)
				{
					m_allGameTutos[i].Destroy();
				}
				else
				{
					m_allGameTutos[i].Restart();
				}
			}

			if (bDestroyAllGameTutos)
				m_allGameTutos.Clear();
		}

		m_currentTutoGrid.Clear();
		m_completeTutoGrid.Clear();
	}

	/// <summary>
	/// Parses the XML, then either reports only the tutorial id to versionCbk or finishes loading.
	/// Finishing calls the callback too and rebuilds the lists from the save. If the XML fails to
	/// initialise, the rest still runs with whatever was loaded before.
	/// </summary>
	private IEnumerator ReadString(string sXml, bool bReadJustVersion = false, System.Action<string> versionCbk = null)
	{
        lwXmlReader xr = new lwXmlReader();
        if (xr.Init(sXml))
		{
			yield return StartCoroutine(ReadXmlReader(xr, bReadJustVersion));
			xr.Close();
		}

		if (bReadJustVersion)
        {
            if (versionCbk != null)
				versionCbk(m_sTutoId);
		}
		else
        {
            UpdateGameParams();
			InitAfterRead(versionCbk);
		}	
	}

	/// <summary>
	/// Walks the elements in document order. SUB_META_TUTO needs a META_TUTO read before it,
	/// because it adds to m_metaTuto. AB_TEST_GROUP and INCLUDE load other designs by nesting
	/// coroutines. Each nested load also runs InitAfterRead, so the lists are rebuilt again after
	/// it.
	/// </summary>
	private IEnumerator ReadXmlReader(lwXmlReader xr, bool bReadJustVersion = false)
	{
		bool bIsTutoIdRead = false;
		while (xr.Read())
		{
			if (xr.IsNodeElement())
			{
                switch (xr.Name.ToUpper())
                {
                    case "TUTORIALS":
                        {
                            // Keeps the previous id when the attribute is missing.
                            m_sTutoId = xr.GetAttribute("TutoId", m_sTutoId);
                            bIsTutoIdRead = true;
                        }
                        break;
                    case "GRID_TUTO":
                        {
                            if (!bReadJustVersion)
                            {
                                TutoGrid tuto = new TutoGrid(OnTutoEvent);
                                tuto.ReadTutoGrid(ref xr);

                                // A grid with an id already loaded replaces the old one, so an
                                // included or group file can override grids.
                                TutoGrid oldTuto = GetTutoGrid(tuto.sId);
                                if (oldTuto != null)
                                {
                                    m_allGameTutos.Remove(oldTuto);
                                }

                                m_allGameTutos.Add(tuto);
                            }
                        }
                        break;
                    case "META_TUTO":
                        {
                            if (!bReadJustVersion)
                            {
                                // The saved state is applied as soon as MetaTuto exists, since
                                // Deserialize may have run before the XML was read.
                                m_metaTuto = new MetaTuto(xr.ReadSubtree());
                                DeserializeMetaTuto(m_sMetaTutoToSave);
                            }
                        }
                        break;
                    case "SUB_META_TUTO":
                        {
                            if (!bReadJustVersion)
                            {
                                m_metaTuto.AddSubMetaTuto(xr.ReadSubtree());
                            }
                        }
                        break;
                    case "AB_TEST_GROUP":
                        {
                            if (!bReadJustVersion)
                            {
                                string sGroupId = xr.GetAttribute("value", string.Empty);
                                // Applies only groups the player belongs to; with no group list
                                // every AB_TEST_GROUP element is ignored.
                                if (m_sCurrentGroupList != null && !string.IsNullOrEmpty(sGroupId) && System.Array.IndexOf(m_sCurrentGroupList, sGroupId) >= 0)
                                {
                                    m_sUsedGroup = sGroupId;
                                    string sFile = xr.GetAttribute("file", string.Empty);
                                    if (string.IsNullOrEmpty(sFile))
                                    {
                                        lwXmlReader xrGroup = xr.ReadSubtree();
                                        yield return StartCoroutine(ReadXmlReader(xrGroup, false));
                                    }
                                    else
                                    {
                                        // A group file replaces every grid loaded so far, whereas
                                        // an inline group adds to them.
                                        m_allGameTutos.Clear();

                                        yield return StartCoroutine(ReadTutoXmlWithName(sFile, false, null, true, m_sCurrentGroupList));
                                    }
                                }
                            }
                        }
                        break;
                    case "INCLUDE":
                        {
                            if (!bReadJustVersion)
                            {
                                string sFile = xr.GetAttribute("file", string.Empty);
                                if (!string.IsNullOrEmpty(sFile))
                                {
                                    yield return StartCoroutine(ReadTutoXmlWithName(sFile, false, null, true, m_sCurrentGroupList));
                                }
                            }
                        }
                        break;
                }
			}

			// In version-only mode, reading stops right after the TUTORIALS element.
			if (bIsTutoIdRead && bReadJustVersion)
				break;
		}		
	}

	/// <summary>
	/// A STEP_TIMER event starts a timer coroutine for that step before it is forwarded; the data
	/// must then be a TutoGridStep.TutoTimerData. Every event is then forwarded to the outside
	/// delegate.
	/// </summary>
	private void OnTutoEvent(TutorialEvent nEvent, string sTutoId, int nNumStep, object data)
	{
		switch (nEvent)
		{
			case TutorialEvent.STEP_TIMER :
				{
					TutoGridStep.TutoTimerData timerData = (TutoGridStep.TutoTimerData)data;
					StartCoroutine(TutoTimer(timerData.fTimer, sTutoId, nNumStep));
				}
				break;
		}
		OnGridTutoEvent(nEvent, sTutoId, nNumStep, data);
	}

	/// <summary>
	/// Rebuilding the lists from the save is what starts the first grids after a load.
	/// </summary>
	private void InitAfterRead(System.Action<string> versionCbk = null)
    {
        if (versionCbk != null)
        {
            versionCbk(m_sTutoId);
        }

		CheckCompletedTutoWithSave();
	}

	/// <summary>
	/// Completes every running grid whose end condition holds; ids are removed only after the loop,
	/// because CompleteTuto may add entries.
	/// </summary>
	private void CheckTutoCanEnd()
	{
		List<string> completeTuto = new List<string>();
		for (int i = 0; i < m_currentTutoGrid.Count; ++i)
		{
			TutoGrid grid = GetTutoGrid(m_currentTutoGrid[i]);
			if (grid.CanEnd(this))
			{
				completeTuto.Add(grid.sId);
				CompleteTuto(grid.sId);
			}
		}
		for (int i = 0; i < completeTuto.Count; ++i)
		{
			m_currentTutoGrid.Remove(completeTuto[i]);
		}
	}

	/// <summary>
	/// Adds the id without checking for duplicates and then starts follow-up grids. The game is
	/// saved and the network told only when the save reports the id as newly added.
	/// </summary>
	private void CompleteTuto(string sId)
	{
		m_completeTutoGrid.Add(sId);

		CheckTutoCanStart();

        GameSingleton gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
        if (gameSingleton.save.AddTuto(sId))
        {
            gameSingleton.Save(GameSave.Context.CompleteTuto);
            // SEND NEW TUTO TO METATUTO
            if (gameSingleton.network != null)
            {
                gameSingleton.network.UserSetTutorials();
            }
        }
    }

	/// <summary>
	/// Linear search by id; returns null when no grid with that id is loaded.
	/// </summary>
	private TutoGrid GetTutoGrid(string sId)
	{
		for (int i = 0; i < m_allGameTutos.Count; ++i)
		{
			if (m_allGameTutos[i].sId == sId)
			{
				return m_allGameTutos[i];
			}
		}

		return null;
	}

	private void OnGridTutoEvent(TutorialEvent nEvent, string sTutoId, int nNumStep, object data)
    {
        if (m_cbkEvent != null)
        {
            m_cbkEvent(nEvent, sTutoId, nNumStep, data);
        }
    }

	/// <summary>
	/// After the delay the grid's timer step ends, and a fake event lets the grids move on. The
	/// grid is looked up by id again, so it must still be loaded when the delay ends.
	/// </summary>
	private IEnumerator TutoTimer(float fTimer, string sId, int nStepId)
	{
		yield return new WaitForSeconds(fTimer);

		TutoGrid tutoGrid = GetTutoGrid(sId);
		tutoGrid.EndTimer(nStepId);

        SendFakeEvent();
	}

    public GridInfo GetGridInfo()
    {
        if (m_cbkGetGridInfo != null)
            return m_cbkGetGridInfo();

        return default(GridInfo);
    }

    /// <summary>
    /// Runs every running grid's test with LevelEvent.Count and null data. Grids can then react to
    /// state changes such as a timer ending or a step completing without a real gameplay event.
    /// </summary>
    private void SendFakeEvent()
    {
        bool bTest = true;
        GridInfo gridInfo = GetGridInfo();
        object data = null;
        LevelController.LevelEvent lvlEvent = LevelController.LevelEvent.Count;
        TutoTestLevelEvent(ref bTest, ref lvlEvent, gridInfo, ref data);
    }

    /// <summary>
    /// Force-ends and completes running grids when a level model is active. sLevelName stays empty,
    /// so only grids with no level name pass the name test. A LevelComplete exit condition is met
    /// only when the current grid's id contains its parameter as three digits; for example, "18"
    /// needs "018" in the id.
    /// </summary>
    private void FinishCurrentTuto()
    {
        LevelModel levelModel = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelModel;
        if (levelModel != null)
        {
            List<string> completeTuto = new List<string>();
            string sLevelName = string.Empty;
            for (int i = 0; i < m_currentTutoGrid.Count; ++i)
            {
                string sCurrentTuto = m_currentTutoGrid[i];
                TutoGrid grid = GetTutoGrid(sCurrentTuto);

                bool bLevName = string.IsNullOrEmpty(grid.sLevelName) || grid.sLevelName == sLevelName;

                bool bExit = true;
                if (grid.exitConditions != null) // Grid like 19B have a LevelComplete condition of another grid. So this grid can't be finished until the 18x is not complete.
                {
                    for (int j = 0; j < grid.exitConditions.Count; ++j)
                    {
                        if (grid.exitConditions[j].m_type == TutoConditionData.TutoConditionType.LevelComplete)
                        {
                            if (!sCurrentTuto.Contains(int.Parse(grid.exitConditions[j].m_sParam).ToString("000")))
                            {
                                bExit = false;
                            }
                        }
                    }
                }

                if (bLevName && bExit)
                {
                    grid.ForceEnd();
                    completeTuto.Add(sCurrentTuto);
                    CompleteTuto(sCurrentTuto);
                }
            }

            for (int i = 0; i < completeTuto.Count; ++i)
            {
                m_currentTutoGrid.Remove(completeTuto[i]);
            }

            completeTuto.Clear();
        }
    }

    /// <summary>
    /// The WIN cheat finishes the running tutorials the same way SimulateWin does.
    /// </summary>
    private void OnCheatCode(int nCode)
    {
        GameEnums.CheatCodesList eCode = (GameEnums.CheatCodesList)(nCode);
        switch (eCode)
        {
            case GameEnums.CheatCodesList.WIN:
                FinishCurrentTuto();
                break;
        }
    }

    /// <summary>
    /// Works out which clue line a two-cell selection covers. Both end cells must differ, and both
    /// must have the selected colour. Different X positions mean a row, the same X a column. Only
    /// when both ends map to the same hint and clue is a coordinate sent; otherwise HIGHLIGHT_CLUE
    /// is sent with null.
    /// </summary>
    private void UpdateClueHighlight(int[] nIdArray, GridModel gridModel, byte nColorId)
    {
        GridView.ClueCoordonate clueCoordonates = null;

        if (nIdArray != null && nIdArray.Length == 2 && nIdArray[0] != nIdArray[1])
        {
            int nFirstId = nIdArray[0], nLastId = nIdArray[1];
            CellModel cellModelFirst = gridModel.cellArray.GetCellModel(nFirstId);
            CellModel cellModelLast = gridModel.cellArray.GetCellModel(nLastId);
            if (cellModelFirst.colorIndex == nColorId && cellModelLast.colorIndex == nColorId)
            {
                int firstX = gridModel.GetCellX(nFirstId);
                int lastX = gridModel.GetCellX(nLastId);
                bool bDirection = !(firstX == lastX);
                int firstHintId = -1;
                int lastHintId = -1;
                int firstClueHintId = GridModel.GetCellCorrespondingHint(gridModel, nFirstId, bDirection, nColorId, ref firstHintId);
                int lastClueHintId = GridModel.GetCellCorrespondingHint(gridModel, nLastId, bDirection, nColorId, ref lastHintId);

                // Same Colors Line
                if (firstHintId == lastHintId && firstClueHintId == lastClueHintId)
                {
                    clueCoordonates = new GridView.ClueCoordonate(bDirection, firstHintId, firstClueHintId, nColorId);
                }
            }
        }

        OnTutoEvent(TutorialEvent.HIGHLIGHT_CLUE, string.Empty, 0, clueCoordonates);
    }

	/// <summary>
	/// When the grid reported no alternative, and its skip alternative and that alternative's text
	/// are both non-empty, the specific text is switched to it. The assignment to sAlternative
	/// stays local and does not reach the caller.
	/// </summary>
	private void CheckIfTxtChangeAndMoviePutOnAlternative(TutoGrid grid, string sAlternative)
	{
		if(string.IsNullOrEmpty(sAlternative))
		{
			sAlternative = grid.GetAlternativeTutoCompleteWhenSkipped();
			if (sAlternative != string.Empty)
			{
				string sNewText = grid.GetAlternativeSpecificText();
				if (sNewText != string.Empty)
				{
					m_sTutoSpecificTxt = sNewText;
				}
			}
		}
	}

	/// <summary>
	/// Saves with the given context, then pushes the tutorial data to the network when a network
	/// object exists.
	/// </summary>
	public void SaveAndSend(GameSave.Context eContext)
	{
		GameSingleton gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
		gameSingleton.Save(eContext);
		if (gameSingleton.network != null)
		{
			gameSingleton.network.UserSetTutorialData();
		}
	}

    private void LogTuto(string sLog)
    {      
    }

    /// <summary>
    /// Holds one menu tutorial: the pending name set by StartMenuTuto, and the running instance set
    /// by ExecuteMenuTuto. Reset clears both; m_type stays as set by Init.
    /// </summary>
    public class MenuTutoData
    {
        public MetaTutoMenu m_tutoInstance = null;
        public string m_sTutoName = null;
        public System.Type m_type = null;

        public MenuTutoData() { }

        public void Init(System.Type type)
        {
            m_type = type;
        }

        public void Reset()
        {
            m_tutoInstance = null;
            m_sTutoName = null;
        }

        /// <summary>
        /// An empty name is ignored, and a pending name is replaced only when bForceTuto is set.
        /// </summary>
        public void StartMenuTuto(string sTuto, bool bForceTuto = false)
        {
            if (!string.IsNullOrEmpty(sTuto))
            {
                if (bForceTuto || string.IsNullOrEmpty(m_sTutoName))
                {
                    m_sTutoName = sTuto;
                }
            }
        }

        /// <summary>
        /// Ready when a name is pending and nothing is running yet.
        /// </summary>
        public bool CanStartMenuTuto()
        {
            return m_tutoInstance == null && !string.IsNullOrEmpty(m_sTutoName);
        }
    }
}

/*
 * Describes one step of the meta tutorial, parsed once from XML attributes into read-only fields
 * that callers read through properties. The constructor decodes the bWin attribute into a
 * win-screen flag, a score flag and an optional extra win condition, then reads the reward values
 * and a dash-separated list of skill ranks. GetGameStateType maps the step's type to the game
 * state it runs in, and CheckTracking sends the step's funnel event when tracking data is
 * configured.
 */
using UnityEngine;
using System;

public class MetaTutoStep
{
    public enum ConditionType
    {
        MinPreviousErrorCount,
        CollectionSeen,
        ShuffleUnlocked,
        Count
    }

    public MetaTutoType eType { get { return m_eType; } }
    public string sParam { get { return m_sParam; } }
    public bool bWinScreen { get { return m_bWinScreen; } }
    public bool bWinScore { get { return m_bWinScore; } }
    public GameInventory.Chest eChestType { get { return m_eChestType; } }
    public int nCoins { get { return m_nCoins; } }
    public int[] nSkillRanks { get { return m_nSkillRanks; } }
    public ConditionType eConditionType { get { return m_eConditionType; } }
    public string sConditionParam { get { return m_sConditionParam; } }
    public string sWinCondition { get { return m_sWinCondition; } }
    public int nTrackingStep { get { return m_nTrackingStep; } }
    public string sTrackingName { get { return m_sTrackingName; } }
    public int nStepCount { get { return m_nStepCount; } }

    /// <summary>
    /// Fallbacks mark unset values: ConditionType.Count for no condition, and -1 for the tracking
    /// step and step count.
    /// </summary>
    public MetaTutoStep(lwXmlReader xr)
    {
        m_eType = xr.GetAttributeEnum<MetaTutoType>("eType", MetaTutoType.GridTuto);
        m_sParam = xr.GetAttribute("sParam");
        m_eConditionType = xr.GetAttributeEnum<ConditionType>("eStepConditionType", ConditionType.Count);
        m_sConditionParam = xr.GetAttribute("sStepConditionParam", string.Empty);
        m_nTrackingStep = xr.GetAttributeInt("nTrackingStep", -1);
        m_sTrackingName = xr.GetAttribute("sTrackingName", string.Empty);
        m_nStepCount = xr.GetAttributeInt("nStepCount", -1);

        // Parse if a step can win
        string sWinCondition = xr.GetAttribute("bWin", "true");
        m_sWinCondition = null;
        // bWin may carry an extra condition after a pipe. For example, "NoScore|X" stores "X" as
        // m_sWinCondition and goes on with "NoScore"; only the first two pieces are used.
        if (sWinCondition.Contains("|"))
        {
            string[] data = sWinCondition.Split('|');
            sWinCondition = data[0];
            m_sWinCondition = data[1];
        }
        // NoScore shows the win screen without a score. Any other value keeps the score and takes
        // the win-screen flag from the text, with true passed as the parse fallback; for example,
        // "false" gives score true and screen false.
        if (sWinCondition == "NoScore")
        {
            m_bWinScreen = true;
            m_bWinScore = false;
        }
        else
        {
            m_bWinScore = true;
            m_bWinScreen = lwParseTools.ParseBoolSafe(sWinCondition, true);
        }

        // Rewards values
        m_eChestType = xr.GetAttributeEnum<GameInventory.Chest>("eChest", GameInventory.Chest.Tutorial);
        m_nCoins = xr.GetAttributeInt("nCoins", 0);

        // 5-4-3-2-1-0-0
        string sSkillRanks = xr.GetAttribute("nSkillRanks", string.Empty);
        // Splits the rank list on '-'. An absent attribute passes an empty string to the parser.
        m_nSkillRanks = SelreniaTools.GetSkillRanksFromString(sSkillRanks, '-');
    }

    public GameState.StateType GetGameStateType()
    {
        // Count stands for any state: OpenChest returns it explicitly, and it is also returned for
        // any type without a case here.
        switch (m_eType)
        {
            case MetaTutoType.ForceShuffle:
            case MetaTutoType.LaunchMenu:
            case MetaTutoType.StartTreasureHuntTimer:
                return GameState.StateType.LAUNCH;
            case MetaTutoType.GridTuto:
                return GameState.StateType.CORELOOP;
            case MetaTutoType.CardCollection:
                return GameState.StateType.COLLECTION;
            case MetaTutoType.OpenChest:
                return GameState.StateType.Count; // Compatible with all states
            case MetaTutoType.TreasureHuntMenu:
                return GameState.StateType.TREASUREHUNT;
        }
        return GameState.StateType.Count;
    }

    /// <summary>
    /// Send the tracking event for this step
    /// </summary>
    public void CheckTracking(string sExtraName = null, int nStepOffset = 0)
    {
        // Only sends when a positive tracking step and a name were set, so the -1 fallback
        // disables it. With sExtraName, the offset and suffix apply: step 5, offset 2, name "Tuto"
        // and extra "_B" send (7, "Tuto_B"). Without sExtraName, nStepOffset is ignored.
        if (m_nTrackingStep > 0 && !string.IsNullOrEmpty(m_sTrackingName))
        {
            if (!string.IsNullOrEmpty(sExtraName))
            {
                lwSingletonMonoBehaviour<GameSingleton>.instance.tracking.EventFunnel(m_nTrackingStep + nStepOffset, m_sTrackingName + sExtraName);
            }
            else
            {
                lwSingletonMonoBehaviour<GameSingleton>.instance.tracking.EventFunnel(m_nTrackingStep, m_sTrackingName);
            }
        }
    }

    public enum Context
    {
        PlayButton,
        EndLaunchTuto,
        EndTreasureHuntTuto,
        EndCoreloop,
        EndCardUpgrade,
        EndOpenCrate,
        EndForceCard,
        EndShuffle,
        OpenChestFailed,
        ForceShuffleFailed,
        OpenPopupFailed,
        LaunchGridFailed,
        LaunchMenuFailed,
        TreasureHuntMenuFailed,
        LaunchMenuStart,
        WaitCurtainsAndLaunchMenu,
        ExitMainMenu,
        Flag,
        WaitState,
        Count
    }

    private readonly MetaTutoType m_eType;
    private readonly string m_sParam;
    private readonly bool m_bWinScreen;
    private readonly bool m_bWinScore;
    private readonly GameInventory.Chest m_eChestType;
    private readonly int m_nCoins;
    private readonly int[] m_nSkillRanks;
    private readonly ConditionType m_eConditionType;
    private readonly string m_sConditionParam;
    private readonly string m_sWinCondition;
    private readonly int m_nTrackingStep;
    private readonly string m_sTrackingName;
    private readonly int m_nStepCount;
}

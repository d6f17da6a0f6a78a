using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

/**
 * @file WinMenu.cs
 * @brief Management of the menu appearing when the player wins
*/

/**
 * @class WinMenu
 * @brief Management of the menu appearing when the player wins
*/
public class WinMenu : WinLoseMenu
{
    ///@cond UNITY_DOCUMENTATION
    [System.Serializable]
    private class RewardNameArray : lwEnumArray<GameInventory.Chest, string> { }

    [System.Flags]
    private enum AnimatorParameter
    {
        GoalLevelReached    = 1 << 0,
        OnSkip              = 1 << 1,
        HasQuestToDisplay   = 1 << 2,
        HasWorldLeaderboard = 1 << 3,
        HasFriendLeaderboard= 1 << 4,
    }

    [System.Serializable]
    private struct AnimatorData
    {
        [SerializeField] public Animator animator;
        [SerializeField] [lwMaskField] public AnimatorParameter parameters;
    }
    ///@endcond

    // ----------------------------------------------------------------------------
    #region INSPECTOR_ATTRIBUTES
    ///@cond UNITY_DOCUMENTATION
    [Header("Win Menu")]
    [SerializeField] private RectTransform m_rewardRootTransform;
    [SerializeField] private RewardNameArray m_rewardNames;
    [SerializeField] private TextMeshProUGUI m_rewardNameText;
    [SerializeField] private RectTransform m_tapToContinueRect;
    [SerializeField] private TextMeshProUGUI m_softCurrencyText;
    [SerializeField] private TextMeshProUGUI m_skillRankText;
    [SerializeField] private TextMeshProUGUI m_skillRankDeltaText;
    [SerializeField] private string m_skillRankDeltaFormat;
    [SerializeField] private QuestItem m_questItem;
    [SerializeField] private RectTransform m_leaderboardsParentTransform;
    [HideInInspector] [SerializeField] private AnimatorData[] m_childrenAnimators;
    [SerializeField] private RectTransform m_scoreParentTransform;
    [SerializeField] private RectTransform m_scoreGoalReachedTextParentTransform;
    [SerializeField] private RectTransform m_scoreGoalReachedIconParentTransform;
    [SerializeField] private TextMeshProUGUI m_textPersonnalJackpot;
    [SerializeField] private TextMeshProUGUI m_textPersonnalJackpotIncrement;

    private static readonly int ms_goalLevelReachedAnimationInteger = Animator.StringToHash("GoalLevelReached"); // Warning: Should match Animator's enum casted as int
    private static readonly int ms_onSkipAnimationTrigger = Animator.StringToHash("OnSkip");
    private static readonly int ms_hasQuestToDisplayAnimationInteger = Animator.StringToHash("HasQuestToDisplay");
    private static readonly int ms_hasWorldLeaderboardAnimationBoolean = Animator.StringToHash("HasWorldLeaderboard");
    private static readonly int ms_hasFriendLeaderboardAnimationBoolean = Animator.StringToHash("HasFriendLeaderboard");

    private bool m_hasFlowEnded;
    private CanvasGroup m_tapToContinueCanvasGroup;
    private GameInventory.Chest m_currentChest;
    private GameObject m_currentRewardObject;
    private Queue<ObjectiveManager.Progress> m_questsToUpdate;
    private bool m_shouldShowWorldLeaderboard;
    private bool m_shouldShowFriendLeaderboard;
    private uint m_newWorldLeaderboardRank;
    private uint m_newFriendsLeaderboardRank;
    private int m_nPersonalJackpot;
    ///@endcond
    #endregion

    #region PUBLIC
    public void OnSkillRankUpdated()
    {
        m_skillRankText.text = (lwSingletonMonoBehaviour<GameSingleton>.instance.skillRankManager.GetCurrentSkill()
                                + lwSingletonMonoBehaviour<GameSingleton>.instance.stats.nSkillPoints).ToString();
    }

    public void OnQuestAnimationEnd()
    {
        if (m_questsToUpdate.Count == 0)
        {
            return;
        }

        m_questsToUpdate.Dequeue();

        if (m_questsToUpdate.Count > 0)
        {
            ObjectiveManager.Progress questProgress = m_questsToUpdate.Peek();
            m_questItem.InitProgression(questProgress, true, OnQuestAnimationEnd);
        }

        for (int i = 0; i < m_childrenAnimators.Length; i++)
        {
            if ((m_childrenAnimators[i].parameters & AnimatorParameter.HasQuestToDisplay) != 0)
            {
                m_childrenAnimators[i].animator.SetBool(ms_hasQuestToDisplayAnimationInteger, m_questsToUpdate.Count > 0);
            }
        }
    }

    public void ShowLeaderboards()
    {
        if (m_shouldShowWorldLeaderboard)
        {
            GameObject leaderboardGameObject = lwAssetHolder.GetArrayAssetElement<GameObject>("MenuWinLose", 25);
            GameObject leaderBoardGameObjectInstance = Instantiate(leaderboardGameObject);
            RectTransform leaderBoardGameObjectInstanceRectTransform = leaderBoardGameObjectInstance.GetComponent<RectTransform>();
            Vector2 leaderBoardGameObjectSize = leaderBoardGameObjectInstanceRectTransform.rect.size;

            leaderBoardGameObjectInstanceRectTransform.SetParent(m_leaderboardsParentTransform, false);

            LeaderboardWinMenu leaderboardWinMenu = leaderBoardGameObjectInstance.GetComponent<LeaderboardWinMenu>();

            leaderboardWinMenu.Init(m_newWorldLeaderboardRank);

            LayoutElement leaderBoardGameObjectLayoutElement = leaderBoardGameObjectInstance.AddComponent<LayoutElement>();
            leaderBoardGameObjectLayoutElement.minWidth = leaderBoardGameObjectSize.x;
            leaderBoardGameObjectLayoutElement.minHeight = leaderBoardGameObjectSize.y;
            leaderBoardGameObjectLayoutElement.preferredWidth = leaderBoardGameObjectSize.x;
            leaderBoardGameObjectLayoutElement.preferredHeight = leaderBoardGameObjectSize.y;
        }

        if (m_shouldShowFriendLeaderboard)
        {
            GameObject leaderboardGameObject = lwAssetHolder.GetArrayAssetElement<GameObject>("MenuWinLose", 24);
            GameObject leaderBoardGameObjectInstance = Instantiate(leaderboardGameObject);
            RectTransform leaderBoardGameObjectInstanceRectTransform = leaderBoardGameObjectInstance.GetComponent<RectTransform>();
            Vector2 leaderBoardGameObjectSize = leaderBoardGameObjectInstanceRectTransform.rect.size;

            leaderBoardGameObjectInstanceRectTransform.SetParent(m_leaderboardsParentTransform, false);

            LeaderboardWinMenu leaderboardWinMenu = leaderBoardGameObjectInstance.GetComponent<LeaderboardWinMenu>();

            leaderboardWinMenu.Init(m_newFriendsLeaderboardRank);

            LayoutElement leaderBoardGameObjectLayoutElement = leaderBoardGameObjectInstance.AddComponent<LayoutElement>();
            leaderBoardGameObjectLayoutElement.minWidth = leaderBoardGameObjectSize.x;
            leaderBoardGameObjectLayoutElement.minHeight = leaderBoardGameObjectSize.y;
            leaderBoardGameObjectLayoutElement.preferredWidth = leaderBoardGameObjectSize.x;
            leaderBoardGameObjectLayoutElement.preferredHeight = leaderBoardGameObjectSize.y;
        }
    }

    public void OnFlowEnd()
    {
        m_hasFlowEnded = true;
        if (lwSingletonMonoBehaviour<GameSingleton>.instance.context.isInSimulation)
        {
            OnPointerClick(null);
        }
    }

    public override void Init(ClassicHUD hud)
    {
        base.Init(hud);

        hud.AttachScoreToWinMenu(m_scoreParentTransform);
        hud.AttachScoreGoalReachedToWinMenu(m_scoreGoalReachedTextParentTransform, m_scoreGoalReachedIconParentTransform);
    }
    #endregion

    #region NON_PUBLIC
    protected override void Awake()
    {
        base.Awake();

        m_tapToContinueCanvasGroup = m_tapToContinueRect.GetComponentInParent<CanvasGroup>();

        EventTrigger trigger = m_tapToContinueRect.gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener(OnPointerClick);
        trigger.triggers = new List<EventTrigger.Entry> { entry };
    }

    protected override void Start()
    {
        base.Start();

        GameSingleton gameSingleton = lwSingletonMonoBehaviour<GameSingleton>.instance;
        GameStats stats = gameSingleton.stats;
        m_hasFlowEnded = false;

        m_softCurrencyText.text = string.Format("+{0}", stats.nSoftCurrencyCount);
        m_skillRankText.text = gameSingleton.skillRankManager.GetCurrentSkill().ToString();
        m_skillRankDeltaText.text = string.Format(m_skillRankDeltaFormat, stats.nSkillPoints);
        m_questsToUpdate = new Queue<ObjectiveManager.Progress>(gameSingleton.objectives.GetProgressList(ObjectiveManager.ObjectiveCategory.Quest, true));

        if (m_questsToUpdate.Count > 0)
        {
            ObjectiveManager.Progress questProgress = m_questsToUpdate.Peek();
            m_questItem.InitProgression(questProgress, true, OnQuestAnimationEnd);
        }

        if (m_pGame.context.m_bOnlineMode == false && m_pGame.context.bIsInQuickPlay == false)
        {
            m_currentChest = gameSingleton.shuffleManager.eChosenChestType;
            m_rewardNameText.text = gameSingleton.langManager.GetString(m_rewardNames[m_currentChest]);

            GameObject rewardGameObject = lwAssetHolder.GetArrayAssetElement<GameObject>("WinMenuReward", (int)m_currentChest);
            m_currentRewardObject = Instantiate(rewardGameObject);
            m_currentRewardObject.transform.SetParent(m_rewardRootTransform, false);
            m_pGame.sound.PlayEndGame(SoundManager.EndGame.ChestLandVictoryScreen, false, true);
            m_currentChest = gameSingleton.shuffleManager.eChosenChestType;

        }

        uint unused;

        m_shouldShowWorldLeaderboard = gameSingleton.leaderboard.GetLeaderboardProgress(PlayerRankModel.Type.World, stats.nScore, out unused, out m_newWorldLeaderboardRank);
        m_shouldShowFriendLeaderboard = gameSingleton.leaderboard.GetLeaderboardProgress(PlayerRankModel.Type.Friend, stats.nScore, out unused, out m_newFriendsLeaderboardRank);

        LevelGoals.Kind goalReached = gameSingleton.tutoManager.bFirstStepsDone ? gameSingleton.context.levelGoals.GetKindFromScore(stats.nScore) : LevelGoals.Kind.Gold;

        Animator animator = GetComponentInChildren<Animator>();
        bool isOnline = m_pGame.context.m_bOnlineMode;
        animator.SetBool("bOnline", isOnline);

        TreasureReward jackpot = m_pGame.treasureHuntController.GetTreasureMainReward(TreasureType.Personal);
        if (isOnline && jackpot != null && !(jackpot.IsAllFound()))
        {
            animator.SetBool("HasPersonalToDisplay", true);
            m_nPersonalJackpot = jackpot.m_reward.nValue;

            m_textPersonnalJackpot.text = m_nPersonalJackpot.ToString();
            int increment = m_pGame.treasureHuntController.GetPersonalJackPotIncrement(goalReached);
            m_textPersonnalJackpotIncrement.text = "+ " + increment;
            m_nPersonalJackpot += increment;
        }
        else
        {
            animator.SetBool("HasPersonalToDisplay", false);
        }

        for (int i = 0; i < m_childrenAnimators.Length; i++)
        {
            if ((m_childrenAnimators[i].parameters & AnimatorParameter.GoalLevelReached) != 0)
            {
                m_childrenAnimators[i].animator.SetInteger(ms_goalLevelReachedAnimationInteger, (int)goalReached);
            }

            if ((m_childrenAnimators[i].parameters & AnimatorParameter.HasQuestToDisplay) != 0)
            {
                m_childrenAnimators[i].animator.SetBool(ms_hasQuestToDisplayAnimationInteger, m_questsToUpdate.Count > 0);
            }

            if ((m_childrenAnimators[i].parameters & AnimatorParameter.HasWorldLeaderboard) != 0)
            {
                m_childrenAnimators[i].animator.SetBool(ms_hasWorldLeaderboardAnimationBoolean, m_shouldShowWorldLeaderboard);
            }

            if ((m_childrenAnimators[i].parameters & AnimatorParameter.HasFriendLeaderboard) != 0)
            {
                m_childrenAnimators[i].animator.SetBool(ms_hasFriendLeaderboardAnimationBoolean, m_shouldShowFriendLeaderboard);
            }
        }
    }

    private void OnPointerClick(BaseEventData baseEventData)
    {
        if (m_tapToContinueCanvasGroup == null
            || m_tapToContinueCanvasGroup.interactable)
        {
            if (m_hasFlowEnded)
            {
                if (m_currentRewardObject != null)
                {
                    OnNext(CurtainsTransition.AnimType.FadeOutThenFadeIn);
                    Vector3 ancientLocalScale = m_currentRewardObject.transform.localScale;
                    m_currentRewardObject.transform.SetParent(lwSingletonMonoBehaviour<GameSingleton>.instance.curtains.m_goVisibleRoot.transform, true);
                    m_currentRewardObject.transform.localScale = ancientLocalScale;
                    WinMenuReward winMenuReward = m_currentRewardObject.AddComponent<WinMenuReward>();
                    winMenuReward.rewardType = m_currentChest;
                }
                else
                {
                    TreasureHuntMenu treasureHuntMenu = m_pGame.state.GetMenu(GameState.StateType.TREASUREHUNT) as TreasureHuntMenu;
                    if (treasureHuntMenu != null && treasureHuntMenu.m_bFromInGame)
                    {
                        m_pGame.state.TreasureHunt();
                        treasureHuntMenu.LaunchCrossFadeAfterGame(this);
                    }
                }
            }
            else
            {
                for (int i = 0; i < m_childrenAnimators.Length; i++)
                {
                    if ((m_childrenAnimators[i].parameters & AnimatorParameter.OnSkip) != 0)
                    {
                        SelreniaTools.SetAnimParamTrigger(m_childrenAnimators[i].animator, ms_onSkipAnimationTrigger);
                    }
                }
            }
        }
    }

    private void OnIncrementPersonalJackpot()
    {
        m_textPersonnalJackpot.text = m_nPersonalJackpot.ToString();
    }

    #endregion
}

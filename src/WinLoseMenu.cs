using UnityEngine;
using UnityEngine.UI;
using TMPro;

/**
 * @file WinLoseMenu.cs
 * @brief Factorization of the common attributes and methods between the WinMenu and the LoseMenu
*/

/**
 * @class WinLoseMenu
 * @brief Factorization of the common attributes and methods between the WinMenu and the LoseMenu
*/
public class WinLoseMenu : GameMenu
{
    // ----------------------------------------------------------------------------
    public enum ButtonType
    {
        Menu,
        Next,
        Retry,

        Count
    }

    // ----------------------------------------------------------------------------
    #region INSPECTOR_ATTRIBUTES
    public RectTransform m_rootRt;
    public Image m_imgLevelBkg;
    public TextMeshProUGUI m_scoreValue;
    public Button m_btnShare;
    public RectTransform m_buttonsRt;
    public RectTransform m_friendsRt;
    ///@cond UNITY_DOCUMENTATION
    [Header("Buttons")]
    [SerializeField] private CanvasGroup m_btnCanvasGroup;
    public Button m_btnNext;
    public Button m_btnRetry;
    public Button m_btnMenu;
    public TextMeshProUGUI m_txtRetryCost;
    public Animator m_animator;

    ///@endcond
    #endregion

    // ----------------------------------------------------------------------------
    #region UNCONFIGURABLE_PROTECTED_ATTRIBUTES
    protected ClassicHUD m_hud;
    ///@cond UNITY_DOCUMENTATION
    // Scoring
    [Header("Scoring")]
    protected int m_nCurrentScore = 0;

    // Friends
    [Header("Friends")]
    protected string m_sLevelName = string.Empty;
    protected SocialFriendRanking m_ranking = new SocialFriendRanking();
    // Buttons management
    protected ButtonType m_buttonType = ButtonType.Count;
    ///@endcond
    #endregion

    // ----------------------------------------------------------------------------
    #region PROPERTIES
    protected CanvasGroup mainCanvasGroup { get { return m_btnCanvasGroup; } }
    #endregion

    // ----------------------------------------------------------------------------
    #region INIT
    public virtual void Init(ClassicHUD hud)
    {
        m_hud = hud;
    }
    #endregion

    // ----------------------------------------------------------------------------
    #region EXIT

    /**
    * @fn OnMenu()
    * @brief event OnClick called when clicking on button "Menu" in the win menu
    */
    public void OnMenu(CurtainsTransition.AnimType curtainsAnimType)
    {
        // While a test grid is being played, the Menu exit is routed through the Next branch, so
        // the level type decides where the player goes.
        m_buttonType = m_pGame.bTestingGrid ? ButtonType.Next : ButtonType.Menu;
        ExitWinLose(curtainsAnimType);
    }

    /**
    * @fn OnNext()
    * @brief event OnClick called when clicking on button "Next" in the win menu
    */
    public void OnNext(CurtainsTransition.AnimType curtainsAnimType)
    {
        // Blocks further button clicks so a second tap cannot start a second transition while the
        // curtains play.
        m_btnCanvasGroup.interactable = false;

        OnMenu(curtainsAnimType);
    }

    /**
    * @fn ExitWinLose()
    * @brief Treat how to exit the WinLose Menu depending on the type of button clicked
    */
    public void ExitWinLose(CurtainsTransition.AnimType curtainsAnimType)
    {
        // ButtonType.Retry and Count fall through without any event; Retry exits through OnRetry
        // instead.
        switch (m_buttonType)
        {
            case ButtonType.Menu:
                m_hud.TriggerEvent(HUD.Events.Menu, curtainsAnimType);
                break;

            case ButtonType.Next:
                // Only Solo and Received level types trigger an event; any other level type leaves
                // the menu open.
                switch (m_pGame.context.eGameLevelType)
                {
                    case GameContext.GameLevelType.Solo:
                        // NextLevel is sent without a curtain animation type, so the value passed
                        // in is not used on this path.
                        m_hud.TriggerEvent(HUD.Events.NextLevel, null);
                        break;

                    case GameContext.GameLevelType.Received:
                        m_hud.TriggerEvent(HUD.Events.Menu, curtainsAnimType);
                        break;
                }
                break;
        }
    }

    /**
    * @fn OnRetry()
    * @brief event OnClick called when clicking on button "Retry" in the lost menu
    */
    public void OnRetry()
    {
        // Disabled before the curtains close so the retry cannot be triggered twice.
        m_btnCanvasGroup.interactable = false;
        m_pGame.curtains.Close(CurtainsTransition.TargetScene.Game, () =>
        {
            // The popup is closed and Restart is raised only once the curtains have fully closed
            // over the game scene.
            ClosePopup(true);
            m_hud.TriggerEvent(HUD.Events.Restart, GameContext.GameResult.Win);
        }, false, 0f, CurtainsTransition.AnimType.Swipe);
    }

    // ----------------------------------------------------------------------------
    #region SIMULATION
    //////////////////////////////////	Event for animator

    /**
    * @fn OnEndOfAnimator()
    * @brief called by the animator at the very end of animation
    */
    public void OnEndOfAnimator()
    {
        CheckSimulation();
    }

    //////////////////////////////////	End of Events for animator
    #endregion
    #endregion

    // ----------------------------------------------------------------------------
    #region UNITY_CALLBACKS
    protected override void Awake()
    {
        base.Awake();

        // In simulation the result screen drives itself: after 2 seconds it reads the next
        // simulator command.
        if (m_pGame.context.isInSimulation)
        {
            Invoke("CheckSimulation", 2f);
        }

        SelreniaTools.AdjustCanvasCameraFromScreenHeight(m_pGame.context.currentMenu.gameObject.GetComponent<CanvasScaler>(), m_pGame.mainCamera);
    }

    protected override void OnDestroy()
    {
        // Ranking items are destroyed before m_ranking is cleared, because nothing can reach them
        // afterwards.
        m_ranking.DestroyItems();
        m_rootRt = null;
        m_imgLevelBkg = null;
        m_scoreValue = null;
        m_btnShare = null;
        m_buttonsRt = null;
        m_friendsRt = null;
        m_btnCanvasGroup = null;
        m_btnNext = null;
        m_btnRetry = null;
        m_btnMenu = null;
        m_txtRetryCost = null;
        m_animator = null;
        m_hud = null;
        m_ranking = null;

        base.OnDestroy();
    }

    protected override void OnSocialEvent(SocialManager.SocialEvent eEvent, object oParams)
    {
        base.OnSocialEvent(eEvent, oParams);
        switch (eEvent)
        {
            case SocialManager.SocialEvent.GetFriendsPlaying:
                AskForRanking();
                break;
        }
    }
    #endregion

    // ----------------------------------------------------------------------------
    #region PRIVATE_METHODS
    /**
    * @fn AskForRanking()
    * @brief get the ranking of the friends for the current level to attach it 
    * to the friends change root at bottom right corner
    */
    private void AskForRanking()
    {
        // Requested only once the friends-playing list has arrived through the social event.
        m_ranking.RequestLevel(m_sLevelName, m_friendsRt, m_friendsRt);
    }

    /**
    * @fn CheckSimulation()
    * @brief Check if a simulation command was activated
    */
    private void CheckSimulation()
    {
        GameContext context = m_pGame.context;

        if (context.isInSimulation)
        {
            SimulatorManager simMgr = context.simulatorManager;

            if (simMgr != null)
            {
                string sCommand = simMgr.GetCommand();

                // A RETRY command is consumed before use, so the next check reads the following
                // command.
                if (sCommand == "RETRY")
                {
                    simMgr.RemoveCommand();
                    Invoke("OnRetry", 0.5f);
                    return;
                }
            }

            // Any command other than RETRY, or a missing simulator, leaves through the Menu exit
            // after half a second.
            Invoke("OnMenuSimulation", 0.5f);
        }
    }

    /**
    * @fn OnMenuSimulation()
    * @brief parameterless Menu exit used by the simulation
    */
    private void OnMenuSimulation()
    {
        OnMenu(CurtainsTransition.AnimType.Swipe);
    }
    #endregion
}

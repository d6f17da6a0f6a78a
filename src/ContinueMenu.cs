/*
 * Drives the end-of-game popup that offers a paid continue, a retry or giving up. Awake registers
 * shop callbacks and requests the game-over offer, which OnShopGetItems stores and prices. Init
 * then records the continue type and flags, builds a type-specific banner, and fills the chest,
 * label, score and skill widgets. OnYes either confirms directly in a tutorial or starts a
 * purchase whose outcome returns through OnShopBuyItem. ConfirmContinueOrRetry then runs a
 * coroutine that closes the popup, fires HUD events after short delays and only at its end sets
 * eResult, while OnNo gives up at once.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class ContinueMenu : GameMenu
{
    #region Enum
    /// <summary>
    /// Outcome of the popup as seen by callers; it stays None until a choice has fully played out.
    /// </summary>
    public enum Result
    {
        None,
        Continue,
        Retry,
        GiveUp,
        /// <summary>
        /// Count is never assigned as a result by this class.
        /// </summary>
        Count,
    }
    #endregion

    #region Inner class
    public struct InitParams
    {
        /// <summary>
        /// Selects both the banner prefab index and the action ConfirmContinueOrRetry takes.
        /// </summary>
        public GameEnums.GameContinueType eType;
        /// <summary>
        /// When false, labels and the confirm action fall back to the GoalNotReached (retry) path,
        /// whatever eType says.
        /// </summary>
        public bool bContinue;
        /// <summary>
        /// Only read for the GameOverBomb case, to count remaining bombs.
        /// </summary>
        public GridModel currentGridModel;
    }
    #endregion

    #region Properties
    /// <summary>
    /// GiveUp is set immediately by OnNo, but Continue and Retry are set only after the coroutine's
    /// delays and HUD events, so polling code sees them last.
    /// </summary>
    public Result eResult { get { return m_eResult; } }
    #endregion

    #region Prefab refs
    [Header("Prefab refs")]
    [SerializeField] private TextMeshProUGUI m_priceText;
    [SerializeField] private lwLocalizedTextMP m_locaContinueText;
    [SerializeField] private Transform m_trBannerRoot;
    [SerializeField] private Transform m_trScoreRoot;
    [SerializeField] private Transform m_trCrateObject;
    [SerializeField] private Animator m_animPopup;
    [SerializeField] private ScoreCounterBase m_txtYourScore;
    [SerializeField] private ScoreCounterBase m_txtGoalScore;
    [SerializeField] private Transform m_trScoreCrateAnchor;
    [SerializeField] private Image m_imgCrateFull;
    [SerializeField] private GameObject m_goGiveUpRoot;
    [SerializeField] private GameObject m_goFreeRoot;
    [SerializeField] private TextMeshProUGUI m_txtRetry;
    [SerializeField] private TextMeshProUGUI m_txtSkillPoints;
    [SerializeField] private bool m_bShowFreePanel;
    #endregion

    #region Public methods
    /// <summary>
    /// Relies on m_pGame being ready, so it is meant to run after Awake.
    /// </summary>
    public void Init(ClassicHUD hud, InitParams initParams, bool bInTuto, bool bCanGiveUpInTuto = false)
    {
        // Init 
        m_hud = hud;
        m_eContinueType = initParams.eType;
        m_bCanContinue = initParams.bContinue;
        m_currentGridModel = initParams.currentGridModel;
        m_bIsInTuto = bInTuto;
        // Resets the outcome so a reused menu does not report a previous choice.
        m_eResult = Result.None;

        // Create banner
        CreateBanner(m_eContinueType, m_bCanContinue);

        // Crate sprite
        if (m_imgCrateFull != null)
        {
            // The full-crate sprite array is indexed by the chest enum's integer value.
            SpriteArray arrayCratesFull = lwAssetHolder.GetArrayAssetElement<SpriteArray>("FullCrate", 0);

            // Last crate won has not been added to the inventory
            GameInventory.Chest eChest = m_pGame.shuffleManager.eChosenChestType;
            // With no free chest slot the bag sprite is shown instead of the chosen chest.
            if (m_pGame.chestSlotManager.HasAnyAvailableSlot())
            {
                eChest = m_pGame.shuffleManager.eChosenChestType;
            }
            else
            {
                eChest = GameInventory.Chest.Bag;
            }
            m_imgCrateFull.sprite = arrayCratesFull[(int)eChest];
            switch(eChest)
            {
                case GameInventory.Chest.Bag3:
                case GameInventory.Chest.Bag2:
                case GameInventory.Chest.Bag:
                    // Bag-type chests get 1.4x scale; other chest types keep their prefab scale.
                    m_imgCrateFull.transform.localScale = Vector3.one * 1.4f;
                    break;
            }
        }

        m_pGame.sound.PlayEndGame(SoundManager.EndGame.Lose, false);

        if (m_goFreeRoot != null)
        {
            // The free panel is shown only when the serialized flag is set and the player is in
            // the tutorial.
            m_goFreeRoot.SetActive(m_bShowFreePanel && m_bIsInTuto);
        }

        // Set text
        if (!m_pGame.context.bIsInQuickPlay)
        {
            if (bInTuto)
            {
                // In the tutorial the score retry label is used whatever the continue type.
                m_locaContinueText.SetTextId(m_scoreRetryLabel);
                m_goGiveUpRoot.SetActive(bCanGiveUpInTuto);
                // Adding left times x subtracts x, so the retry text is centred horizontally; e.g.
                // x = 120 becomes 0.
                m_txtRetry.transform.localPosition += Vector3.left * m_txtRetry.transform.localPosition.x;
            }
            else
            {
                // Same fallback as ConfirmContinueOrRetry, so the label matches the action that
                // will run; a type outside the three cases leaves the prefab text.
                GameEnums.GameContinueType eTransformedType = m_bCanContinue ? m_eContinueType : GameEnums.GameContinueType.GoalNotReached;
                switch (eTransformedType)
                {
                    case GameEnums.GameContinueType.GoalNotReached:
                        m_locaContinueText.SetTextId(m_scoreRetryLabel);
                        break;
                    case GameEnums.GameContinueType.OutOfTime:
                        m_locaContinueText.SetTextId(m_timeRetryLabel);
                        break;
                    case GameEnums.GameContinueType.GameOverBomb:
                        m_locaContinueText.SetTextId(m_bombRetryLabel);
                        break;
                }
            }
        }

        // Set score widget if displayed
        bool bUseScoreDrawer = !m_pGame.context.bIsInQuickPlay && m_eContinueType == GameEnums.GameContinueType.GoalNotReached;
        if (bUseScoreDrawer)
        {
            m_txtYourScore.SetNewScore(m_pGame.stats.nScore);
            // The goal shown is the bronze threshold of the current level.
            m_txtGoalScore.SetNewScore(m_pGame.context.nCurrentLevelScoreGoals[LevelGoals.Kind.Bronze]);
            // Moves the crate onto the score anchor so it sits beside the score counters.
            m_trCrateObject.localPosition = m_trScoreCrateAnchor.localPosition;
            m_trCrateObject.localScale = m_trScoreCrateAnchor.localScale;

            if (!bCanGiveUpInTuto)
            {
                // Zeroes the parent's x to centre it, then raises it by 50 units.
                m_trCrateObject.parent.localPosition += Vector3.left * m_trCrateObject.parent.localPosition.x;
                m_trCrateObject.parent.localPosition += Vector3.up * 50.0f;
            }
        }
        else if (m_trScoreRoot != null)
        {
            // The score block is destroyed rather than hidden, so later code must not rely on it.
            Destroy(m_trScoreRoot.gameObject);
        }

        if (m_txtSkillPoints != null)
        {
            int nCurrentSkill = m_pGame.skillRankManager.GetCurrentSkill();
            int nDifficulty = m_pGame.shuffleManager.currentGridSolverHeader.m_nDifficulty;
            // Both values are cast to uint; only the first entry of the returned array is
            // displayed.
            int[] nSkillPoints = m_pGame.skillRankManager.GetSkillPoints((uint)nCurrentSkill, (uint)nDifficulty);
            m_txtSkillPoints.text = nSkillPoints[0].ToString();
        }
    }

    /// <summary>
    /// Tutorial continues skip the shop entirely; otherwise the tap only starts a purchase and the
    /// result arrives in OnShopBuyItem.
    /// </summary>
    public void OnYes()
    {
        if (m_bIsInTuto)
        {
            ConfirmContinueOrRetry();
        }
        else
        {
            // Ignored until OnShopGetItems has delivered a game-over offer.
            if (m_shopInfo == null)
            {
                return;
            }

            m_pGame.sound.PlayEndGame(SoundManager.EndGame.ContinueRetry, false);
            m_pGame.shop.TryToBuyItem(m_shopInfo);
        }
    }

    public void OnNo()
    {
        // Closes with destruction and the decline sound before signalling game over.
        ClosePopup(true, true);
        m_hud.TriggerEvent(HUD.Events.GameOver, CurtainsTransition.AnimType.Wipe);
        m_eResult = Result.GiveUp;
    }

    public void OnEndOfApparition()
    {
        // Waits in a coroutine because the banner animator may not be ready when the appearance
        // animation ends.
        StartCoroutine(ShowBannerRoutine());
        
        if (m_pGame.context.isInSimulation)
        {
            // Invoked by method name, so renaming CheckSimulation breaks this silently;
            // simulations give up automatically after one second.
            Invoke("CheckSimulation", 1.0f);
        }
    }

    public override void ClosePopup(bool bDestroyMenu, bool bPlayDeclineSound = true)
    {
        if (bPlayDeclineSound)
        {
            m_pGame.sound.PlayMenuUI(SoundManager.Menu.GeneralDecline, false);
        }

        // Sets the popup animator's "Retry" trigger before handing off to CloseMenu.
        m_animPopup.SetTrigger("Retry");
        CloseMenu(bDestroyMenu, null, 3.0f);
    }
    #endregion

    #region MonoBehaviour method
    protected override void Awake()
    {
        base.Awake();
        // Callbacks are registered before the request so a response arriving during GetItems is
        // still handled.
        m_pGame.shop.AddGetItemsCallback(OnShopGetItems);
        m_pGame.shop.AddBuyItemCallback(OnShopBuyItem);
        m_pGame.shop.GetItems(ShopManager.ContextType.GameOver);
    }

    protected override void OnDestroy()
    {
        m_hud = null;
        m_currentGridModel = null;
        m_animBanner = null;
        m_textBanner = null;

        // The game or shop may already be torn down at destruction, so removal is guarded.
        if(m_pGame != null && m_pGame.shop != null)
        {
            m_pGame.shop.RemoveGetItemsCallback(OnShopGetItems);
            m_pGame.shop.RemoveBuyItemCallback(OnShopBuyItem);
        }

        base.OnDestroy();
    }
    #endregion

    #region Internal methods
    private void CheckSimulation()
    {
        OnNo();
    }

    /// <summary>
    /// Closes the popup, waits fDelay1, fires evt with data, waits fDelay2, then resumes play; a
    /// delay of zero or less skips its wait.
    /// </summary>
    private IEnumerator ResumeRoutine(HUD.Events evt, object data = null, float fDelay1 = 0f, float fDelay2 = 0f)
    {
        ClosePopup(true, true);

        if (fDelay1 > 0f)
        {
            yield return new WaitForSeconds(fDelay1);
        }

        m_hud.TriggerEvent(evt, data);

        if (fDelay2 > 0f)
        {
            yield return new WaitForSeconds(fDelay2);
        }

        // Resume game
        m_hud.TriggerEvent(HUD.Events.Continue, false);

        // Set last so eResult only reports Continue after both HUD events have fired.
        m_eResult = Result.Continue;
    }

    private IEnumerator RetryRoutine(float fDelay)
    {
        ClosePopup(true, true);

        if (fDelay > 0f)
        {
            yield return new WaitForSeconds(fDelay);
        }

        // Restart level with retry
        m_hud.TriggerEvent(HUD.Events.Restart, GameContext.GameResult.Retry);

        m_eResult = Result.Retry;
    }

    /// <summary>
    /// The two arrays are read as parallel, indexed by the same j, so shopContexts must be at least
    /// as long as sContextIds.
    /// </summary>
    private void OnShopGetItems(string[] sContextIds, ShopManager.ShopContext[] shopContexts)
    {
        if (sContextIds == null || shopContexts == null)
        {
            Debug.LogError("No shop context!");
            return;
        }

        for (int j = 0; j < sContextIds.Length; j++)
        {
            string sContextId = sContextIds[j];
            ShopManager.ShopContext context = shopContexts[j];

            if (sContextId == ShopManager.ContextType.GameOver.ToString() && context.shopInfos.Count > 0)
            {
                // Takes the first offer of the game-over context; if several such contexts arrive,
                // the last one wins.
                m_shopInfo = context.shopInfos[0];
                if (m_shopInfo != null && m_priceText != null)
                {
                    // Tutorial without the free panel shows the localized free text instead of a
                    // price.
                    if (m_bIsInTuto && !m_bShowFreePanel)
                    {
                        m_priceText.text = m_pGame.langManager.GetString(m_sIdFree);
                    }
                    else
                    {
                        // Price is the computed value of the first spent item followed by a sprite
                        // tag with index 1.
                        m_priceText.text = m_pGame.inventory.ComputeItemValue(m_shopInfo.itemsSpend[0]) + "<sprite=1>";
                    }
                }
            }
        }
    }

    private void OnShopBuyItem(ShopManager.ShopInfo shopInfo, bool bBought)
    {
        GameContext context = m_pGame.context;

        // In simulation every purchase callback schedules the automatic give-up, regardless of the
        // item.
        if (context.isInSimulation)
        {
            Invoke("CheckSimulation", 1.0f);
        }
        else if (shopInfo.sItemId == m_shopInfo.sItemId && bBought)
        {
            ConfirmContinueOrRetry();
        }
    }

    private void ConfirmContinueOrRetry()
    {
        // A refused continue always becomes a retry of the level.
        GameEnums.GameContinueType eType = m_bCanContinue ? m_eContinueType : GameEnums.GameContinueType.GoalNotReached;

        // Continue and close the popup
        switch (eType)
        {
            case GameEnums.GameContinueType.OutOfTime:
                // Adds CONTINUE_TIME_ADDED time after 0.5 s, then resumes after a further 1.5 s.
                StartCoroutine(ResumeRoutine(HUD.Events.MoreTime, GameParams.CONTINUE_TIME_ADDED, 0.5f, 1.5f));
                break;
            case GameEnums.GameContinueType.GameOverBomb:
                int nRemainingBombCount = m_currentGridModel.GetRemainingBombCount();
                // The second 1.5 s wait happens only when bombs remain on the grid; with none the
                // game resumes right after the event.
                StartCoroutine(ResumeRoutine(HUD.Events.MoreBombTurns, GameParams.CONTINUE_BOMB_ADDED, 0.5f, nRemainingBombCount > 0 ? 1.5f : 0.0f));
                break;
            case GameEnums.GameContinueType.GoalNotReached:
                StartCoroutine(RetryRoutine(0.5f));
                break;
        }

        // Recorded immediately, before the coroutine finishes, and with the fallback type rather
        // than the raw one.
        m_pGame.stats.AddContinueType(eType);
    }

    private void CreateBanner(GameEnums.GameContinueType continueType, bool bContinue = true)
    {
        // The prefab is picked by the stored continue type.
        GameObject gameObject = (GameObject)Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>("MenuContinue", (int)m_eContinueType));

        m_animBanner = gameObject.GetComponentInChildren<Animator>();
        m_textBanner = gameObject.GetComponentInChildren<TextMeshProUGUI>();
        // Parents the banner under the banner root at zero position and unit scale.
        lwTools.SetParent(gameObject.GetComponent<RectTransform>(), m_trBannerRoot, Vector2.zero, Vector3.one);

        lwLocalizedTextMP locaText = m_textBanner.gameObject.GetComponent<lwLocalizedTextMP>();
        if(locaText != null)
        {
            switch (continueType)
            {
                case GameEnums.GameContinueType.GameOverBomb:
                    // Bomb and time banners show the continue message when continuing is allowed
                    // and the plain title otherwise; GoalNotReached keeps the prefab text.
                    locaText.SetTextId(bContinue ? m_bombContinueMessage : m_bombTitle);
                    break;
                case GameEnums.GameContinueType.OutOfTime:
                    locaText.SetTextId(bContinue ? m_timeContinueMessage : m_timeTitle);
                    break;
            }
        }

        // To avoid glitch while calling "OnEndOfApparition" immediatly
        m_animBanner.Update(0.0f);
    }

    private IEnumerator ShowBannerRoutine()
    {
        // Polls once per frame until the banner animator exists, is initialized and is active.
        while (m_animBanner == null || !m_animBanner.isInitialized || !m_animBanner.isActiveAndEnabled)
        {
            yield return null;
        }

        m_animBanner.SetTrigger("Apparition");
    }
    #endregion

    #region Internal members
    private ClassicHUD m_hud;
    private ShopManager.ShopInfo m_shopInfo;
    private Result m_eResult = Result.None;
    private Animator m_animBanner;
    private TextMeshProUGUI m_textBanner;
    /// <summary>
    /// Count marks "not initialized" until Init stores the real type.
    /// </summary>
    private GameEnums.GameContinueType m_eContinueType = GameEnums.GameContinueType.Count;
    private GridModel m_currentGridModel;
    private bool m_bIsInTuto;
    private bool m_bCanContinue;

    #region Localization
    /// <summary>
    /// Localization ids passed to SetTextId or the language manager.
    /// </summary>
    [Header("Localization")]
    [SerializeField]
    private string m_scoreRetryLabel;
    [SerializeField]
    private string m_timeRetryLabel;
    [SerializeField]
    private string m_bombRetryLabel;
    [SerializeField]
    private string m_timeContinueMessage;
    [SerializeField]
    private string m_timeTitle;
    [SerializeField]
    private string m_bombContinueMessage;
    [SerializeField]
    private string m_bombTitle;
    #endregion

    #region Tutorial
    /// <summary>
    /// Localization id of the free price text shown in the tutorial.
    /// </summary>
    [SerializeField] private string m_sIdFree;
    #endregion
    #endregion
}

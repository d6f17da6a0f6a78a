/*
 * Shows the level-up popup for the level that the XP manager reports as next. It plays a chain of
 * animator triggers that reveal the coin reward, an optional coin doubler and an optional
 * tier-card or leaderboard unlock, then waits for a tap before applying the level. Init fills the
 * labels and flags from the level's reward list. Each later step is started by
 * ShowNextStepAnimation from the step counter, which OnStepAnimationShown advances. Ambient volume
 * is restored at the last step, and the menus hidden in Init come back in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelUpMenu : GameMenu
{
    /// <summary>
    /// Trigger names sent to the reveal and hide animators; they must match trigger parameters in
    /// those animator controllers, or SetTrigger has no effect.
    /// </summary>
    private const string APPARITION_TRIGGER = "Apparition";
    private const string DISPARITION_TRIGGER = "Disparition";

    [SerializeField]
    private Animator m_levelUpAnimator;
    [SerializeField]
    private Animator m_rewardSoftCurrencyAnimator;
    [SerializeField]
    private Animator m_rewardSoftCurrencyDoublerAnimator;
    [SerializeField]
    private Animator m_rewardTierCardAnimator;
    [SerializeField]
    private Animator m_tapToContinueAnimator;

    [SerializeField]
    private TextMeshProUGUI m_oldLevelValue;
    [SerializeField]
    private TextMeshProUGUI m_newLevelValue;
    [SerializeField]
    private TextMeshProUGUI m_coinRewardValue;
    [SerializeField]
    private TextMeshProUGUI m_cardTierText1;
    [SerializeField]
    private TextMeshProUGUI m_cardTierText2;
    /// <summary>
    /// TextID
    /// </summary>
    [Header("Localization")]
    [SerializeField]
    private string m_tierUnlockMessage1;
    /// <summary>
    /// TextID
    /// </summary>
    [SerializeField]
    private string m_tierUnlockMessage2;
    /// <summary>
    /// TextID
    /// </summary>
    [SerializeField]
    private string m_worldLeaderboardTitle;
    /// <summary>
    /// TextID
    /// </summary>
    [SerializeField]
    private string m_featureUnlockedMessage;

    /// <summary>
    /// Order of the reveal sequence: ShowNextStepAnimation casts m_nAnimationStep to this enum, so
    /// the numeric order (ShowLevelUp = 0 up to EndAnimation = 6) is the order in which steps play.
    /// </summary>
    private enum AnimationStep
    {
        ShowLevelUp,
        ShowRewardSC,
        ShowCoinsDoubler,
        HideRewardSCAndRewardTitle,
        ShowRewardTierUnlock,
        ShowTapToContinue,
        EndAnimation
    }

    /// <summary>
    /// -1 means no step has run yet, and the first OnStepAnimationShown call raises it to 0
    /// (ShowLevelUp). m_nCoinsRewardIndex stays -1 when the level has no virtual-currency reward,
    /// which turns off the doubled display.
    /// </summary>
    private int m_nAnimationStep = -1;
    private int m_nCoinsRewardIndex = -1;

    private XpManager.PlayerLevelDefinition m_levelDefWon;
    private XpManager m_xpManager;
    private bool m_bCanClose;
    /// <summary>
    /// Set when a tier card is among the rewards, and also reused when the world leaderboard unlock
    /// takes over the same panel; when false, the tier reveal step is skipped.
    /// </summary>
    private bool m_bHasUnlockedTierCard;

    public override void Init(object param)
    {
        // The parameter must be an XpManager; any other type fails the cast.
        Init((XpManager)param);
    }

    private void Init(XpManager xpManager)
    {
        // Ambient volume drops to 0.25 over 2.5 here and goes back to 1 at the EndAnimation step.
        m_pGame.sound.ChangeAmbianceVolume(0.25f, 2.5f);
        m_xpManager = xpManager;
        m_pGame.SetEventSystemEnabled(true);

        // The next level's definition is only read here; XpManager.LevelUp is not called until the
        // closing tap. Example: nLevel 5 shows 4 as the old level and 5 as the new one.
        m_levelDefWon = m_xpManager.GetNextPlayerLevelDefinition();
        m_oldLevelValue.text = (m_levelDefWon.nLevel - 1).ToString();
        m_newLevelValue.text = m_levelDefWon.nLevel.ToString();
        for (int i = 0; i < m_levelDefWon.rewardItems.Length; ++i)
        {
            GameInventory.GameItem rewardItem = m_levelDefWon.rewardItems[i];
            switch (rewardItem.eType)
            {
                case GameInventory.ItemType.Currency:
                    // Only virtual currency fills the coin label; if several such entries exist,
                    // the last one sets both the text and m_nCoinsRewardIndex.
                    if (rewardItem.nIndex == (int)GameInventory.Currency.Virtual)
                    {
                        m_coinRewardValue.text = "x" + rewardItem.nValue;
                        m_nCoinsRewardIndex = i;
                    }
                    break;
                case GameInventory.ItemType.TierCard:
                    {
                        m_bHasUnlockedTierCard = true;
                        int nCardTierIndex = rewardItem.nIndex;

                        // The localized message gets %VALUE% replaced by the tier index; for index
                        // 3 the token becomes 3.
                        m_cardTierText1.SetText(m_pGame.langManager.GetString(m_tierUnlockMessage1).Replace("%VALUE%", nCardTierIndex.ToString()));
                        m_cardTierText2.SetText(m_pGame.langManager.GetString(m_tierUnlockMessage2));
                    }
                    break;
                case GameInventory.ItemType.DeckSlot:
                    // Only a deck-slot reward with index 0 sets the new-slot bit, OR-ed in so
                    // other pending card notifications are kept.
                    if (rewardItem.nIndex == 0) m_pGame.cardManager.nNewCardNotif |= CardManager.NewCardNotif.NewSlot;
                    break;
            }
        }

        // With no tier card this level, the same panel and flag announce the world leaderboard, if
        // the tutorial has unlocked it and the feature is enabled; a tier card takes precedence.
        if (!m_bHasUnlockedTierCard && m_pGame.tutoManager.bIsLeaderboardWorldUnlocked && m_pGame.HasLeaderBoardFeatureEnabled())
        {
            m_bHasUnlockedTierCard = true;
            m_cardTierText1.SetText(m_pGame.langManager.GetString(m_worldLeaderboardTitle));
            m_cardTierText2.SetText(m_pGame.langManager.GetString(m_featureUnlockedMessage));
        }

        // Hidden for the popup's lifetime and re-enabled in OnDestroy.
        m_pGame.footMenu.Enable(false);
        m_pGame.headMenu.Enable(false);

        m_pGame.sound.PlayMenuUI(SoundManager.Menu.LevelUpAppears, false, true);

        //Vérifie si le multiplicateur de coins est débloqué pour le jouer dès la fin de la première aninmation
        m_rewardSoftCurrencyDoublerAnimator.gameObject.SetActive(m_pGame.inventory.IsCoinsDoublerOwned());

        // Puts the popup on the Overlay sorting layer, through its own Canvas if it has one,
        // otherwise through the helper with sorting order 20.
        Canvas canvas = GetComponent<Canvas>();
        if (canvas != null)
        {
            canvas.sortingLayerName = "Overlay";
        }
        else
        {
            SelreniaTools.SetSorting(gameObject, "Overlay", 20, false);
        }

        // Particle renderers, inactive ones included, move to the same layer and have the menu's
        // order (the canvas order or 20) added to their own, so they keep their relative order
        // above the menu; the addition accumulates, so Init is expected to run once per instance.
        ParticlePlayground.PlaygroundParticlesC[] particles = GetComponentsInChildren<ParticlePlayground.PlaygroundParticlesC>(true);
        foreach (ParticlePlayground.PlaygroundParticlesC particle in particles)
        {
            particle.particleSystemRenderer2.sortingLayerName = "Overlay";
            if(canvas != null)
            {
                particle.particleSystemRenderer2.sortingOrder += canvas.sortingOrder;
            }
            else
            {
                particle.particleSystemRenderer2.sortingOrder += 20;
            }
        }
    }

    /// <summary>
    /// This is the only place that increments m_nAnimationStep; the doubler step also calls it
    /// directly to skip itself.
    /// </summary>
    public void OnStepAnimationShown()
    {
        ++m_nAnimationStep;
        ShowNextStepAnimation();
    }

    /// <summary>
    /// Doubles only the displayed amount, e.g. a 150-coin reward then reads x300; the reward data
    /// is left unchanged. Nothing happens without a doubler or a coin reward.
    /// </summary>
    public void OnDoubleCoinsAnimation()
    {
        //Animation de double sur les coins
        if (m_pGame.inventory.IsCoinsDoublerOwned() && m_nCoinsRewardIndex != -1)
        {
            m_coinRewardValue.text = "x" + (m_levelDefWon.rewardItems[m_nCoinsRewardIndex].nValue * 2);
        }
    }

    /// <summary>
    /// Gère un étape de l'animation
    /// </summary>
    public void ShowNextStepAnimation()
    {
        switch ((AnimationStep)m_nAnimationStep)
        {
            //Première animation pour afficher le level up
            case AnimationStep.ShowLevelUp:
                m_pGame.sound.PlayMenuUI(SoundManager.Menu.LevelUpIncrease, false, true);
                m_levelUpAnimator.SetTrigger(APPARITION_TRIGGER);
                break;
            //Deuxième animation pour afficher les monnaies en récompence
            case AnimationStep.ShowRewardSC:
                m_pGame.sound.PlayMenuUI(SoundManager.Menu.LevelUpReward, false, true);
                m_rewardSoftCurrencyAnimator.SetTrigger(APPARITION_TRIGGER);
                break;
            // Without the doubler, this step is skipped at once by advancing to
            // HideRewardSCAndRewardTitle.
            case AnimationStep.ShowCoinsDoubler:
                if (m_pGame.inventory.IsCoinsDoublerOwned())
                {
                    m_rewardSoftCurrencyDoublerAnimator.SetTrigger(APPARITION_TRIGGER);
                }
                else
                {
                    OnStepAnimationShown();
                }
                break;
            //Troisième animation pour supprimer l'éventuelle récompense d'une carte.
            case AnimationStep.HideRewardSCAndRewardTitle:
                // Without an unlock panel, the counter is set to EndAnimation - 1, which is
                // ShowTapToContinue (5), and that step plays at once, skipping the tier reveal.
                // With a panel, the coin widgets are hidden so the tier card can appear next.
                if (!m_bHasUnlockedTierCard)
                {
                    //Si il n'y a pas de couche récompense on finit l'animation ici.
                    m_nAnimationStep = (int)AnimationStep.EndAnimation - 1;
                    ShowNextStepAnimation();
                }
                else
                {
                    m_rewardSoftCurrencyAnimator.SetTrigger(DISPARITION_TRIGGER);
                    if (m_pGame.inventory.IsCoinsDoublerOwned())
                    {
                        m_rewardSoftCurrencyDoublerAnimator.SetTrigger(DISPARITION_TRIGGER);
                    }
                }
                break;
            //Quatrième animation pour afficher le palier débloqué.
            case AnimationStep.ShowRewardTierUnlock:
                m_pGame.sound.PlayMenuUI(SoundManager.Menu.LevelUpReward, false, true);
                m_rewardTierCardAnimator.SetTrigger(APPARITION_TRIGGER);
                break;
            //Cinquième animation pour afficher le reste du texte utilisateur
            case AnimationStep.ShowTapToContinue:
                m_tapToContinueAnimator.SetTrigger(APPARITION_TRIGGER);
                break;
            //On active le tapping pour sortir du menu
            case AnimationStep.EndAnimation:
                // Final step: ambient volume returns to full and taps are accepted from here on;
                // step numbers past this one match no case and do nothing.
                m_pGame.sound.ChangeAmbianceVolume(1f, 2.5f);
                m_bCanClose = true;
                break;
        }
    }

    protected override void Update()
    {
        base.Update();
        // The flag is cleared after the first tap, so LevelUp runs only once even if more clicks
        // arrive before the menu closes.
        if (m_bCanClose && Input.GetMouseButtonDown(0))
        {
            LevelUp();
            m_bCanClose = false;
        }
    }

    private void LevelUp()
    {
        // The level is applied only now; the tutorial then checks its conditions, and the game
        // saves with the LevelUp context before the menu closes and is destroyed.
        m_xpManager.LevelUp();
        m_pGame.tutoManager.CheckMetaTutoConditions(MetaTutoCondition.ConditionType.Count);
        m_pGame.Save(GameSave.Context.LevelUp);
        CloseMenu(true);
    }

    protected override void OnDestroy()
    {
        // The null checks allow teardown when the game or its menus are already gone. The head
        // menu goes back to its Show state before queued currency operations are dequeued.
        if (m_pGame != null)
        {
            if (m_pGame.footMenu != null) m_pGame.footMenu.Enable(true);
            if (m_pGame.headMenu != null)
            {
                m_pGame.headMenu.Enable(true);
                m_pGame.headMenu.PlayState(HeadMenu.AnimState.Show);
                m_pGame.currencyMgr.DequeueOperations();
            }
        }

        base.OnDestroy();
    }
}

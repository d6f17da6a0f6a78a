/*
 * Shows the details of one chest slot and turns its single action button into that slot's next
 * step: unlock, skip, open or open free. Init binds the popup to a ChestSlotView and subscribes to
 * its events. It then fills in the chest art, the per-state panels and labels, and the reward
 * summary. Later, State and Texts events from the view rerun RefreshState or RefreshTexts. During
 * a chest tutorial, Init places a tooltip over the action button, and the back button is refused
 * until the unlock click ends the tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static GameInventory;

public class ChestSlotInfoPopup : GameMenu
{
    /// <summary>
    /// Indexed by the integer value of ChestSlotView.State. RefreshState activates only the panel
    /// whose index equals the displayed state.
    /// </summary>
    [SerializeField]
    private GameObject[] m_goPanels;

    /// <summary>
    /// Also indexed by the state cast to int. RefreshTexts reads it for every state except Idle, so
    /// it needs an entry for each of those states.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI[] m_txtTimers;

    [SerializeField]
    private TextMeshProUGUI m_txtPrice;

    [SerializeField]
    private TextMeshProUGUI m_txtFreePrice;

    [SerializeField]
    private TextMeshProUGUI m_txtAds;

    [SerializeField]
    private TextMeshProUGUI m_txtChest;

    [SerializeField]
    private TextMeshProUGUI m_txtCoins;

    [SerializeField]
    private TextMeshProUGUI m_txtCards;

    [SerializeField]
    private GameObject m_ticketPart;
    [SerializeField]
    private TextMeshProUGUI m_txtTickets;

    [SerializeField]
    private Image m_imgChest;

    [SerializeField]
    private Transform m_trArrow;

    [SerializeField]
    private Button m_actionButton;

    [SerializeField]
    private Button m_adsButton;

    [SerializeField]
    private GameObject m_goFreeRoot;

    [SerializeField]
    private RectTransform m_rtGuarantees;

    /// <summary>
    /// When true, a Free slot shows m_goFreeRoot and writes its price into m_txtFreePrice instead
    /// of putting a free label on the button.
    /// </summary>
    [SerializeField]
    private bool m_bShowFreePanel = false;

    [SerializeField]
    [Header("Localization")]
    private string m_unlockButtonLabel;     // E.g. "Unlock"
    [SerializeField]
    private string m_chestCollectLabel;     // E.g. "Collect"
    [SerializeField]
    private string m_chestVideoAdsMessage;  // E.g. "Watch an ad to obtain +%TIME% minutes countdown on your chest."

    [SerializeField]
    private string m_guarantedMessage;  // E.g. guaranted
    [SerializeField]
    private string m_sIdOpen;   // E.g. BUTTON_CHEST_COLLECT
    [SerializeField]
    private string m_sIdFree;   // E.g. BUTTON_CHEST_COLLECT

    private ChestSlotView m_chestSlotView;

    private bool m_bIsInTutorial;

    /// <summary>
    /// Set by SetChestInfos for the first tutorial chest. It keeps the Free-state click in OnClick
    /// from taking the unlock branch.
    /// </summary>
    private bool m_bIsFirstFreeChest;

    /// <summary>
    /// Set by the first click on a free chest with no waiting time left. After that, RefreshState
    /// and RefreshTexts stop presenting it as ReadyToUnlock, and the next click opens it.
    /// </summary>
    private bool m_bIsFreeChestUnlocked;

    /// <summary>
    /// True only in the open-chest tutorial. There it makes the tooltip block other input and hides
    /// the close button, so the action button is the only way on.
    /// </summary>
    private bool m_bTutoForceClick = false;

    public void Init(ChestSlotView chestSlotView)
    {
        m_chestSlotView = chestSlotView;
        // Paired with RemoveEventCallback in OnDestroy, so the view stops calling into a destroyed
        // popup.
        m_chestSlotView.AddEventCallback(OnChestSlotViewEvent);
        m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn);

        if(m_trArrow != null && m_chestSlotView != null)
        {
            PlaceArrow();
        }

        // SetChestInfos runs after RefreshState, so for the first tutorial chest its open label
        // replaces the label that RefreshTexts just wrote into m_txtPrice.
        SetChest();
        RefreshState();
        SetChestInfos();
        if (m_pGame.tutoManager.bIsInOpenChestTuto|| m_pGame.tutoManager.bIsInUnlockChestTuto)
        {
            m_bIsInTutorial = true;
            m_bTutoForceClick = m_pGame.tutoManager.bIsInOpenChestTuto;

            Tooltip tooltip = m_pGame.GetTooltip(Tooltip.Type.FilterOnly);
            // The tooltip highlights the action button and passes taps through to it. It cannot be
            // tapped closed and blocks other input only when the click is forced.
            tooltip.m_parameters.rtTargets.Add(m_actionButton.GetComponent<RectTransform>());
            tooltip.m_parameters.bInputPassedToTarget = true;
            tooltip.m_parameters.bUseInputBlocker = m_bTutoForceClick;
            tooltip.m_parameters.bTapToClose = false;
            tooltip.m_parameters.eFingerType = Tooltip.FingerType.Right;
            tooltip.m_parameters.fBackgroundAlpha = 0.1f;
            tooltip.ShowWithoutThumbnail(null);

            if (m_bTutoForceClick)
            {
                m_bShowCloseButton = false;
            }
        }
    }

    /// <summary>
    /// Refuses the back button while the tutorial flag is set. Only the ReadyToUnlock branch of
    /// OnClick clears that flag.
    /// </summary>
    public override bool OnBackButton()
    {
        return !m_bIsInTutorial;
    }

    public void OnAdsClick()
    {
        if (m_chestSlotView == null)
        {
            return;
        }

        if (m_pGame.adsManager != null)
        {
            // The reward arrives asynchronously through OnVideoComplete.
            m_pGame.adsManager.LoadAndShowVideo(AdsManager.AdSource.TimerChest, OnVideoComplete);
        }
    }

    public void OnClick()
    {
        if(m_chestSlotView == null)
        {
            return;
        }

        // Dispatches on the view's real state, not on the state remapped for display in
        // RefreshState.
        switch (m_chestSlotView.eCurrentState)
        {
            case ChestSlotView.State.ReadyToUnlock:
                {
                    // The popup stays open after unlocking, so RefreshState is rerun to swap in
                    // the waiting panel and labels.
                    m_chestSlotView.OnClickUnlock();
                    RefreshState();

                    Chest type = m_chestSlotView.GetChestType();
                    // Records the first unlock of a non-tutorial chest once and saves it, so later
                    // unlocks skip this step.
                    if (!m_pGame.tutoManager.bChestUnlocked && type != Chest.Tutorial)
                    {
                        m_pGame.tutoManager.bChestUnlocked = true;
                        m_pGame.tutoManager.SaveAndSend(GameSave.Context.ChestSlotInfoPopup);
                    }

                    // The unlock was the tutorial's goal, so the close button comes back, the
                    // tooltip is dismissed, and the back button is accepted again.
                    if (m_bIsInTutorial)
                    {
                        if (m_btnClose != null)
                        {
                            m_btnClose.gameObject.SetActive(true);
                        }

                        m_pGame.ForceCloseCurrentTooltip();
                        m_bIsInTutorial = false;
                    }
                }
                break;

            case ChestSlotView.State.WaitingUnlock:
                {
                    m_chestSlotView.OnClickSkip();
                    ClosePopup();
                }
                break;

            case ChestSlotView.State.SkipTimer:
                {
                    m_chestSlotView.OnClickSkip();
                    ClosePopup();
                } break;

            case ChestSlotView.State.ReadyToOpen:
                {
                    m_chestSlotView.OnClickOpen();
                    ClosePopup();
                } break;

            case ChestSlotView.State.Free:
                {
                    // The first click on a free chest with no time left and not in the first-chest
                    // tutorial only unlocks it. Any later click opens it for free and closes the
                    // popup.
                    if (m_pGame.chestSlotManager.GetWaitingTimeLeft() == 0 && !m_bIsFirstFreeChest && !m_bIsFreeChestUnlocked)
                    {
                        // Set before OnClickUnlock so any refresh the view triggers already treats
                        // this free chest as unlocked.
                        m_bIsFreeChestUnlocked = true;
                        m_chestSlotView.OnClickUnlock();
                        // The button is hidden for 0.5 seconds so it cannot be pressed again right
                        // away. It then reappears with refreshed texts that now offer the free
                        // open.
                        m_actionButton.gameObject.SetActive(false);

                        StartCoroutine(SelreniaTools.Delay(0.5f, () =>
                        {
                            m_actionButton.gameObject.SetActive(true);
                            RefreshTexts();
                        }));
                    }
                    else
                    {
                        m_pGame.ForceCloseCurrentTooltip();
                        m_chestSlotView.OnClickOpenFree();
                        ClosePopup();
                    }
                } break;
        }
    }

    protected override void OnDestroy()
    {
        if (m_chestSlotView != null)
        {
            m_chestSlotView.RemoveEventCallback(OnChestSlotViewEvent);
            m_chestSlotView = null;
        }
        base.OnDestroy();
    }

    private void OnVideoComplete( AdsManager.AdStatus status )
    {
        if (status == AdsManager.AdStatus.Rewarded)
        {
            int nTime = m_pGame.adsManager.GetSourceReward(AdsManager.AdSource.TimerChest);
            // The reward is in minutes and the view takes seconds: a reward of 15 passes 900. Only
            // a Rewarded status changes the timer.
            m_chestSlotView.OnUpdateTimer((uint)(nTime * 60));
        }
    }

    private void SetChest()
    {
        if(m_chestSlotView == null)
        {
            return;
        }

        if (m_imgChest != null)
        {
            m_imgChest.overrideSprite = m_chestSlotView.GetChestSprite();
        }

        if (m_txtChest != null)
        {
            Chest eChestType = m_chestSlotView.GetChestType();
            // The displayed rarity comes from GetChestDisplay with the slot number, so the name
            // can differ from the chest's real type.
            Chest eDisplayedChestType = m_pGame.GetChestDisplay(eChestType,m_chestSlotView.nSlot);

            m_txtChest.text = m_pGame.langManager.GetString( GameParams.localizationKeys.GetChestRarityLocalizedKey(eDisplayedChestType) );
        }
    }

    private void RefreshState()
    {
        if (m_chestSlotView == null)
        {
            return;
        }

        ChestSlotView.State eState = m_chestSlotView.eCurrentState;
        // Free has no panel of its own. It shows the ReadyToUnlock panel while no waiting time is
        // left and it has not been unlocked here, and the WaitingUnlock panel otherwise.
        if(eState == ChestSlotView.State.Free)
        {
            if (m_pGame.chestSlotManager.GetWaitingTimeLeft() == 0 && !m_bIsFreeChestUnlocked)
            {
                eState = ChestSlotView.State.ReadyToUnlock;
            }
            else
            {
                eState = ChestSlotView.State.WaitingUnlock;
            }
        }

        bool bIsUnlocked = m_pGame.tutoManager.bShuffleUnlocked;
        bool bIsSkipState = m_chestSlotView.eCurrentState == ChestSlotView.State.SkipTimer;
        bool bIsAdsOk = m_pGame.adsManager.IsSourceEnabled(AdsManager.AdSource.TimerChest);
        // The ad button appears only when the shuffle tutorial flag is set, the real state is
        // SkipTimer and the ad source is enabled. The video is preloaded only in that case.
        bool bAdButtonActive = bIsUnlocked && bIsSkipState && bIsAdsOk;

        // Start preload ads
        if (m_pGame.adsManager != null && bAdButtonActive)
        {
            m_pGame.adsManager.PreloadVideo(AdsManager.AdSource.TimerChest);
        }

        m_adsButton.gameObject.SetActive(bAdButtonActive);
        for (int i = 0; i < m_goPanels.Length; ++i)
        {
            GameObject go = m_goPanels[i];
            if(go != null)
            {
                go.SetActive(i == (int)eState);
            }
        }

        RefreshTexts();
    }

    private void RefreshTexts()
    {
        if (m_chestSlotView == null)
        {
            return;
        }

        // Uses the real state, so Free keeps its own label branch below even though its panel was
        // remapped.
        ChestSlotView.State eState = m_chestSlotView.eCurrentState;
        if(eState == ChestSlotView.State.Idle)
        {
            return;
        }

        TextMeshProUGUI text = m_txtTimers[(int)eState];
        if(eState == ChestSlotView.State.Free)
        {
            // Free free chest has the same timer panel than waiting unlock
            text = m_txtTimers[(int)ChestSlotView.State.WaitingUnlock];
        }

        if (text != null && eState != ChestSlotView.State.WaitingUnlock)
        {
            // Only ReadyToUnlock adds a colour attribute to the sprite tag. For example, SkipTimer
            // writes "<sprite=9> " followed by the timer text.
            string sTimer = (eState == ChestSlotView.State.ReadyToUnlock) ? " color=#5F90E8FF" : string.Empty;
            text.text = "<sprite=" + 9 + sTimer +"> " + m_chestSlotView.GetTimerText(false);
        }

        if (m_goFreeRoot != null)
        {
            m_goFreeRoot.SetActive(m_bShowFreePanel && eState == ChestSlotView.State.Free);
        }

        if (m_txtPrice != null)
        {
            lwLanguageManager langManager = m_pGame.langManager;

            string sLabel = string.Empty;
            switch (eState)
            {
                case ChestSlotView.State.ReadyToUnlock:
                    sLabel = langManager.GetString(m_unlockButtonLabel);
                    break;
                case ChestSlotView.State.WaitingUnlock:
                    sLabel = langManager.GetString(m_sIdOpen) + " : " + m_chestSlotView.GetPriceText();
                    break;
                case ChestSlotView.State.SkipTimer:
                    sLabel = langManager.GetString(m_sIdOpen)+ " : " + m_chestSlotView.GetPriceText();
                    break;
                // With the free panel, the label is the upper-cased open text plus " : " and the
                // price goes into its own text. Without it, the label follows the same test as
                // RefreshState: unlock, or open plus the free text.
                case ChestSlotView.State.Free:
                    {
                        if (m_bShowFreePanel)
                        {
                            sLabel = langManager.GetString(m_sIdOpen).ToUpper()+ " : ";
                            m_txtFreePrice.text = m_chestSlotView.GetPriceText();
                        }
                        else
                        {
                            if (m_pGame.chestSlotManager.GetWaitingTimeLeft() == 0 && !m_bIsFreeChestUnlocked)
                            {
                                sLabel = langManager.GetString(m_unlockButtonLabel);
                            }else
                            {
                                sLabel = langManager.GetString(m_sIdOpen) + " : " + langManager.GetString(m_sIdFree);
                            }
                        }
                    }
                    break;
                case ChestSlotView.State.ReadyToOpen:
                    sLabel = langManager.GetString(m_chestCollectLabel);
                    break;
            }
            m_txtPrice.text = sLabel;
        }

        // Ads
        if (m_txtAds.gameObject.activeInHierarchy)
        {
            string sAds = m_pGame.langManager.GetString(m_chestVideoAdsMessage);
            int nTime = m_pGame.adsManager.GetSourceReward(AdsManager.AdSource.TimerChest);
            sAds = sAds.Replace("%TIME%", nTime.ToString());
            m_txtAds.text = sAds;
        }
    }

    private void SetChestInfos()
    {
        GameInventory.Chest eType = m_chestSlotView.GetChestType();
        // Tutorial chests take their coin and card counts from the tutorial data for this slot and
        // never show tickets.
        if (eType == GameInventory.Chest.Tutorial)
        {
            MetaTutoChest oTutoChest = m_pGame.tutoManager.GetTutoChestBySlot(m_chestSlotView.nSlot);
            if (oTutoChest != null)
            {
                m_txtCoins.text = oTutoChest.GetItemCount(ItemType.Currency).ToString();
                m_txtCards.text = oTutoChest.GetItemCount(ItemType.Card).ToString();

                if(oTutoChest.m_bFirst)
                {
                    m_txtPrice.text = m_pGame.langManager.GetString(m_sIdOpen);
                    m_bIsFirstFreeChest = true;
                }

                m_ticketPart.gameObject.SetActive(false);
            }
        }
        else
        {
            ChestRewardManager manager = m_pGame.chestRewardManager;

            // Coins
            Vec2i vRange = manager.GetItemValueRange(eType, ItemType.Currency, 1);
            // Coins are shown as a range built from the value range for currency index 1.
            m_txtCoins.text = SelreniaTools.GetRangeString(vRange);

            // Cards
            Vec2i vRangeTotal = manager.GetItemValueRange(eType, ItemType.Card, (int)Card.Epic);
            vRangeTotal += manager.GetItemValueRange(eType, ItemType.Card, (int)Card.Common);
            vRangeTotal += manager.GetItemValueRange(eType, ItemType.Card, (int)Card.Random);
            vRangeTotal += manager.GetItemValueRange(eType, ItemType.Card, (int)Card.Rare);
            vRangeTotal += manager.GetItemValueRange(eType, ItemType.Card, (int)Card.Legendary);
            m_txtCards.text = vRangeTotal.y.ToString();

            // Tickets
            if (m_pGame.tutoManager.IsMultiUnlocked())
            {
                Vec2i vRangeTickets = manager.GetItemValueRange(eType, ItemType.Ticket, 0);
                m_txtTickets.text = SelreniaTools.GetRangeString(vRangeTickets);
            }
            else
            {
                m_ticketPart.gameObject.SetActive(false);
            }
        }

        // Guaranteed Cards
        // Display only rare, epic and legendary cards
        int nNbrCards;
        int[] pnCardsPerRarity;
        m_pGame.chestRewardManager.GetCardProbas(eType, out nNbrCards, out pnCardsPerRarity);

        TextMeshProUGUI txtProto = lwAssetHolder.GetArrayAssetElement<TextMeshProUGUI>("LaunchMenu", 1);
        string guaranted = m_pGame.langManager.GetString(m_guarantedMessage);

        // pnCardsPerRarity is indexed by Card value. Each positive Rare, Epic or Legendary count
        // adds one text line under m_rtGuarantees, for example "2 " plus the plural rarity name in
        // lower case and the guaranteed text.
        for (int i = 0; i < pnCardsPerRarity.Length; i++)
        {
            if (pnCardsPerRarity[i] <= 0)
            {
                continue;
            }

            Card eRarity = (Card)i;
            if(eRarity == Card.Rare || eRarity == Card.Epic || eRarity == Card.Legendary)
            {
                TextMeshProUGUI txt = Instantiate(txtProto);
                txt.text = pnCardsPerRarity[i] +" " + SelreniaTools.GetCardRarityName(eRarity, pnCardsPerRarity[i] > 1).ToLower() + " " +  guaranted;
                txt.transform.SetParent(m_rtGuarantees);
            }
        }
    }

    private void OnChestSlotViewEvent(ChestSlotView.EventType eEvent)
    {
        switch (eEvent)
        {
            case ChestSlotView.EventType.State:
                // A State event runs RefreshState, which itself ends with RefreshTexts. A Texts
                // event only refreshes the texts.
                RefreshState();
                break;

            case ChestSlotView.EventType.Texts:
                RefreshTexts();
                break;
        }
    }

    private void PlaceArrow()
    {
        // Aligns the arrow horizontally with the slot it points at, keeping its own y and z.
        m_trArrow.position = new Vector3(m_chestSlotView.transform.position.x, m_trArrow.position.y, m_trArrow.position.z);

        RectTransform rtArrow = m_trArrow.GetComponent<RectTransform>();
        RectTransform rtParent = m_trArrow.parent.GetComponent<RectTransform>();

        // If the arrow sits too close to a side of its parent, that edge of the popup root is
        // pushed out. Example: parent width 800, arrow width 50 and anchored x 380 exceed 350.
        // nValue is then (int)-(400 - 150 - 380) = 130, so offsetMax.x becomes 130. An x of -380
        // would set offsetMin.x to -130 instead.
        if (Mathf.Abs(rtArrow.anchoredPosition.x) > rtParent.rect.width * 0.5f - rtArrow.rect.width)
        {
            int nValue = (int)(-(rtParent.rect.width * 0.5 - (rtArrow.rect.width + 100) - Mathf.Abs(rtArrow.anchoredPosition.x)));

            if (rtArrow.anchoredPosition.x < 0)
            {
                m_rtPopupRoot.offsetMin = new Vector2(-nValue, m_rtPopupRoot.offsetMin.y);
            }else
            {
                m_rtPopupRoot.offsetMax = new Vector2(nValue, m_rtPopupRoot.offsetMax.y);
            }
        }

        // Realigned because changing the popup root's offsets can move the arrow's parent.
        m_trArrow.position = new Vector3(m_chestSlotView.transform.position.x, m_trArrow.position.y, m_trArrow.position.z);
    }
}

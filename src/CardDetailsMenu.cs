/*
 * Shows one card in a popup with three tabs (infos, upgrades, stats), lets the player upgrade the
 * card or spend a practice ticket to play it, and supports swiping sideways to the neighbouring
 * card of a collection menu. Init stores the callbacks, styles the tabs by card quality, refreshes
 * costs and buttons, may start a tutorial tooltip, and then builds the active tab; the infos and
 * stats views are created only when their tab is first shown and are then reused. Upgrades and
 * practice purchases go through the shop: OnUpgrade and OnPlay call TryToBuyItem, and
 * OnShopBuyItem, registered in Awake, runs UpgradeCard or UseTicketAndPlay once a purchase
 * succeeds. m_bLocalEventHappening keeps input locked while a level-up animation or a swipe is
 * running.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CardDetailsMenu : CardMenu
{
    /// <summary>
    /// Values double as indices into m_toggleTabs and as the nIndex passed to OnSelectTab, so their
    /// order must match the toggles.
    /// </summary>
    private enum Tab
    {
        Infos,
        Upgrades,
        Stats
    }

    private enum Chest
    {
        Starter,
        Common,
        Rare,
        Epic,
        Legendary
    }

    [Serializable]
    private class SpritePerChestArray : lwEnumArray<Chest, Sprite>
    {
    }

    /// <summary>
    /// Fraction of the canvas width the popup must be dragged before releasing it swipes to another
    /// card; with a 1000-unit canvas that is 150 units.
    /// </summary>
    private const float CARD_SWIPE_THRESHOLD = 0.15f;

    /// <summary>
    /// Expressed in canvas widths per second, so a full-width slide takes 0.2 seconds whatever the
    /// screen size.
    /// </summary>
    private const float SWIPE_SPEED = 5f;

    [SerializeField]
    private CardView.ColorPerQualityArray m_qualityColorArray;

    [SerializeField]
    private CardView.SpritePerQualityArray m_qualityTabSpriteArray;

    [SerializeField]
    private RectTransform m_rtPopup;

    [SerializeField]
    private Toggle[] m_toggleTabs;

    [SerializeField]
    private Image m_imgTabsBar;

    [SerializeField]
    private RectTransform m_rtInfosTab;

    [SerializeField]
    private CardUpgradeView m_upgradeView;

    [SerializeField]
    private RectTransform m_rtStatsTab;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtCardName;

    [SerializeField]
    private Button m_btnUpgrade;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtUpgradeLabel;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtUpgradeCost;

    [SerializeField]
    private Button m_btnPlay;

    [SerializeField]
    private GameObject m_goFreeRoot;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtPracticeCost;

    /// <summary>
    /// Used only in tutorial mode: it decides whether the free panel is shown, and when true the
    /// cost label keeps the numeric price instead of the free text.
    /// </summary>
    [SerializeField]
    private bool m_bShowFreePanel;

    [SerializeField]
    [Header("Localization")]
    private string m_tutoLuckyMessage;

    [SerializeField]
    private string m_tutoUpgradeMessage;

    [SerializeField]
    private string m_tooltipGridMessage;

    [SerializeField]
    private string m_cardUpgradeMessage;

    [SerializeField]
    private string m_cardMaxUpgradeMessage;

    [SerializeField]
    private string m_practiceItemText;

    [SerializeField]
    private string m_sIdFree;

    /// <summary>
    /// Called with the shown card after a practice ticket is consumed; when null, Play only closes
    /// the popup.
    /// </summary>
    private Action<CardModel> m_cbkPlay;

    private Action<CardModel> m_cbkClose;

    private FootMenu.OnButtonPushed m_cbkTuto;

    /// <summary>
    /// Upgrades is the default tab; Init switches to Infos when the popup is opened over a
    /// LaunchMenu.
    /// </summary>
    private Tab m_eTab = Tab.Upgrades;

    private CardInfosView m_infosView;

    private CardRankingsView m_statsView;

    /// <summary>
    /// Stays null until OnShopGetItems receives the CardPractice context, which can arrive after
    /// Init.
    /// </summary>
    private ShopManager.ShopInfo m_practiceShopInfo;

    private bool m_bIsInTutorial;

    private bool m_bCanSwipe;

    /// <summary>
    /// True while a level-up animation or a swipe runs; it blocks drags and keeps the canvas group
    /// non-interactable.
    /// </summary>
    private bool m_bLocalEventHappening;

    /// <summary>
    /// Pointer x of the previous drag event; -1 means no drag is in progress, so the first event of
    /// a drag only records its position.
    /// </summary>
    private float m_fPrevPosX = -1f;

    /// <summary>
    /// Taken from the local CardUpgrade context in Awake; OnUpgrade rewrites its first spend item
    /// with the current price before each purchase.
    /// </summary>
    private ShopManager.ShopInfo m_upgradeShopInfo;

    public bool bIsInTutorial => m_bIsInTutorial;

    /// <summary>
    /// The close callback receives the card shown at closing time, which after swipes may differ
    /// from the card the popup was opened with.
    /// </summary>
    public override void ClosePopup(bool bDestroyMenu, bool bPlayDeclineSound = true)
    {
        base.ClosePopup(bDestroyMenu, bPlayDeclineSound);
        if (m_cbkClose != null)
        {
            m_cbkClose(m_cardModel);
        }
    }

    /// <summary>
    /// Keeps input locked during a local animation even when a caller re-enables the menu, so taps
    /// cannot land mid-animation.
    /// </summary>
    public override void SetInteractive(bool bInteractive)
    {
        base.SetInteractive(bInteractive);
        if (bInteractive && m_bLocalEventHappening)
        {
            m_canvasGroup.interactable = false;
        }
    }

    /// <summary>
    /// The answer depends only on the tutorial flag, so the back button is handled differently
    /// while a tutorial tooltip is guiding the player.
    /// </summary>
    public override bool OnBackButton()
    {
        return !m_bIsInTutorial;
    }

    /// <summary>
    /// Also called by SwipeCard to repopulate the popup for the next card with the same callbacks.
    /// InitTooltipUpgrade runs before RefreshUpgradeButton and RefreshPopup because it can set
    /// m_bIsInTutorial, which changes the button colours and the cost text.
    /// </summary>
    public void Init(CardModel cardModel, Action<CardModel> cbkPlay, Action<CardModel> cbkClose, bool bCanSwipe)
    {
        lwLanguageManager langManager = m_pGame.langManager;
        m_cardModel = cardModel;
        m_cbkPlay = cbkPlay;
        m_cbkClose = cbkClose;
        m_bCanSwipe = bCanSwipe;
        if (m_pGame.context.currentMenu is LaunchMenu)
        {
            m_eTab = Tab.Infos;
            m_toggleTabs[(int)m_eTab].isOn = true;
        }
        // The base Init stores the model and builds powers; bricks are skipped here by the
        // InitGridDetails override until the infos view exists.
        Init(cardModel);
        int quality = (int)m_cardModel.eQuality;
        for (int i = 0; i < m_toggleTabs.Length; i++)
        {
            m_toggleTabs[i].graphic.GetComponent<Image>().sprite = m_qualityTabSpriteArray[quality];
        }
        m_imgTabsBar.color = m_qualityColorArray[quality];
        m_txtCardName.text = langManager.GetString(m_cardModel.sNameLocalizedKey);
        RefreshUpgradeCost();
        RefreshPracticeCost();
        // Play is hidden when neither the lucky feature nor playing a grid from the collection is
        // allowed, or during the tutorial before shuffle is unlocked; the upgrade button is then
        // moved to x = 0, e.g. from 200 to 0, to centre it.
        if ((!m_pGame.context.bAllowLuckyFeature && !m_pGame.context.bCanPlayGridFromCollection) || (m_pGame.tutoManager.bTutoOn && !m_pGame.tutoManager.bShuffleUnlocked))
        {
            m_btnPlay.gameObject.SetActive(false);
            m_btnUpgrade.transform.localPosition += Vector3.left * m_btnUpgrade.transform.localPosition.x;
        }
        InitTooltipUpgrade();
        RefreshUpgradeButton();
        RefreshPopup(!m_bIsInTutorial);
    }

    /// <summary>
    /// Only starts a purchase when the card is below max level and has enough occurrences; the
    /// level-up itself happens in OnShopBuyItem once the shop reports success.
    /// </summary>
    public void OnUpgrade()
    {
        bool bHasReachedMaxLevel = m_cardModel.bHasReachedMaxLevel;
        bool bHasEnoughOccurrences = m_cardModel.HasEnoughOccurrencesToLevelUp();
        if (!(bHasReachedMaxLevel || !bHasEnoughOccurrences))
        {
            // The price is 0 in tutorial mode and is written into the shared shop info so the shop
            // charges the price of the current level.
            int itemValue = (m_bIsInTutorial ? 0 : m_cardModel.GetCurrentVirtualCost(1));
            m_upgradeShopInfo.itemsSpend[0] = new GameInventory.GameItem(GameInventory.ItemType.Currency, 1, itemValue, GameInventory.ItemSource.Unlock);
            m_pGame.shop.TryToBuyItem(m_upgradeShopInfo, itemValue.ToString());
            // The free panel is hidden as soon as an upgrade purchase is attempted.
            m_goFreeRoot.SetActive(value: false);
        }
    }

    /// <summary>
    /// Runs after a successful upgrade purchase: switches to the Upgrades tab so the animation is
    /// visible, levels the card, tracks, queues and sends the change, saves, then locks input until
    /// OnLevelUpAnimComplete.
    /// </summary>
    private void UpgradeCard()
    {
        if (m_eTab != Tab.Upgrades)
        {
            OnSelectTab((int)Tab.Upgrades);
        }
        // Ambience is lowered to 0.25 over 2.5 s here and restored to 1 in OnLevelUpAnimComplete.
        m_pGame.sound.PlayMenuUI(SoundManager.Menu.ColUpgradeBtn, false, true);
        m_pGame.sound.ChangeAmbianceVolume(0.25f, 2.5f);
        // Read before LevelUp, the same way OnUpgrade computed the price it charged.
        int currentVirtualCost = (m_bIsInTutorial ? 0 : m_cardModel.GetCurrentVirtualCost(1));
        m_cardModel.LevelUp(!m_bIsInTutorial);
        GameInventory.GameItem item = new GameInventory.GameItem(GameInventory.ItemType.Currency, 1, currentVirtualCost, GameInventory.ItemSource.CardLevelUp);
        string id = $"Card_{m_cardModel.GetId()}";
        m_pGame.tracking.EventItemOut("CardUpgrade", id, item, "CardUpgrade", null);
        m_pGame.offlineActions.AddCardUpdate(m_cardModel);
        m_pGame.network.CardInfoUpdate(m_cardModel, null, null);
        // Once the card can no longer level up, it stops counting toward the upgrade notification,
        // so the foot menu and the collection knobs are refreshed.
        if (!m_cardModel.HasEnoughOccurrencesToLevelUp())
        {
            m_pGame.cardManager.nCardUpgradeNotif--;
            m_pGame.footMenu.UpdateCollectionNotifications();
            CardCollectionMenu collectionMenu = m_pGame.context.currentMenu as CardCollectionMenu;
            if (collectionMenu != null)
            {
                collectionMenu.RefreshKnobs();
            }
        }
        m_pGame.Save(GameSave.Context.UpgradeCard);
        m_bLocalEventHappening = true;
        m_canvasGroup.interactable = false;
        m_btnUpgrade.interactable = false;
        m_pGame.ForceCloseCurrentTooltip();
        m_upgradeView.Refresh(m_bIsInTutorial, OnLevelUpAnimComplete);
    }

    /// <summary>
    /// With no play callback the popup just closes; with a ticket it is consumed, the card played
    /// and the popup closed; otherwise a practice purchase starts and OnShopBuyItem consumes the
    /// bought ticket, leaving the popup open.
    /// </summary>
    public void OnPlay()
    {
        if (m_cbkPlay == null || UseTicketAndPlay())
        {
            ClosePopup(bDestroyMenu: true);
        }
        else
        {
            m_pGame.shop.TryToBuyItem(m_practiceShopInfo, m_cardModel.GetId().ToString());
        }
    }

    /// <summary>
    /// Reselecting the current tab does nothing, so no sound plays and the view is not rebuilt.
    /// </summary>
    public void OnSelectTab(int nIndex)
    {
        if (m_eTab != (Tab)nIndex)
        {
            m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn, false, true);
            SelectTab((Tab)nIndex);
        }
    }

    /// <summary>
    /// Moves the popup horizontally by the pointer delta converted from screen pixels to canvas
    /// units, e.g. 60 px at scale factor 2 moves it 30 units.
    /// </summary>
    public void OnBackgroundDrag()
    {
        if (!m_bCanSwipe || m_bLocalEventHappening)
        {
            return;
        }
        if (m_fPrevPosX >= 0f)
        {
            float fDeltaX = Input.mousePosition.x;
            fDeltaX -= m_fPrevPosX;
            fDeltaX /= m_canvas.scaleFactor;
            m_rtPopup.anchoredPosition += new Vector2(fDeltaX, 0f);
        }
        m_fPrevPosX = Input.mousePosition.x;
    }

    /// <summary>
    /// Past the threshold the card swipes; a popup dragged left (negative x) asks for the next card
    /// (+1), one dragged right for the previous (-1). Otherwise it slides back to the centre.
    /// </summary>
    public void OnBackgroundDragEnd()
    {
        if (m_bCanSwipe && !m_bLocalEventHappening)
        {
            if (Mathf.Abs(m_rtPopup.anchoredPosition.x) > GetCanvasSize().x * 0.15f)
            {
                StartCoroutine(SwipeCard(m_rtPopup.anchoredPosition.x < 0f));
            }
            else
            {
                CenterPopup();
            }
            m_fPrevPosX = -1f;
        }
    }

    /// <summary>
    /// Callbacks are registered before requesting the practice items so the reply is handled; the
    /// upgrade shop info is read at once from local data as the first info of the first returned
    /// context.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_pGame.shop.AddGetItemsCallback(OnShopGetItems);
        m_pGame.shop.AddBuyItemCallback(OnShopBuyItem);
        m_pGame.shop.GetItems(ShopManager.ContextType.CardPractice);
        m_upgradeShopInfo = m_pGame.shop.GetLocalItems(new string[] { ShopManager.ContextType.CardUpgrade.ToString() })[0].shopInfos[0];
    }

    /// <summary>
    /// Each reference is checked before unregistering, so teardown still works when the game, shop
    /// or foot menu is null.
    /// </summary>
    protected override void OnDestroy()
    {
        if (m_pGame != null)
        {
            if (m_pGame.shop != null)
            {
                m_pGame.shop.RemoveGetItemsCallback(OnShopGetItems);
                m_pGame.shop.RemoveBuyItemCallback(OnShopBuyItem);
            }
            if (m_cbkTuto != null && m_pGame.footMenu != null)
            {
                m_pGame.footMenu.RemoveOnButtonPushedCallback(m_cbkTuto);
                m_cbkTuto = null;
            }
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Bricks go under m_rtBricksRoot, which comes from the infos view, so they are built only
    /// after RefreshPopup has instantiated that view and assigned its roots.
    /// </summary>
    protected override void InitGridDetails()
    {
        if (m_infosView != null)
        {
            base.InitGridDetails();
        }
    }

    /// <summary>
    /// Active only during the tutorial before shuffle is unlocked. The first branch points at the
    /// Play button when the lucky feature is allowed, not yet unlocked and a deck slot is owned;
    /// the second points at the upgrade button for the first card upgrade when some card is
    /// upgradable. Either branch sets tutorial mode and locks the header and footer.
    /// </summary>
    private void InitTooltipUpgrade()
    {
        if (m_pGame.tutoManager.bTutoOn && !m_pGame.tutoManager.bShuffleUnlocked)
        {
            if (m_pGame.context.bAllowLuckyFeature && !m_pGame.tutoManager.bLuckyStackUnlocked && m_pGame.inventory.GetItemValue(GameInventory.ItemType.DeckSlot, 0) > 0)
            {
                string str = m_pGame.langManager.GetString(m_tutoLuckyMessage);
                Tooltip tooltip = m_pGame.GetTooltip(Tooltip.Type.Tutorial);
                tooltip.ResetParameters();
                tooltip.m_parameters.rtTargets.Add(m_btnPlay.GetComponent<RectTransform>());
                tooltip.m_parameters.sText = str;
                tooltip.m_parameters.bInputPassedToTarget = true;
                tooltip.m_parameters.bTapToClose = false;
                tooltip.m_parameters.eFingerType = Tooltip.FingerType.Right;
                tooltip.ShowWithoutThumbnail(null);
                m_bIsInTutorial = true;
            }
            else if (!m_pGame.tutoManager.bCardUpgraded && m_pGame.cardManager.GetUpgradableCard() != null)
            {
                if (m_eTab != Tab.Upgrades)
                {
                    OnSelectTab((int)Tab.Upgrades);
                }
                // The event system is off for the one-second delay, so nothing can be tapped
                // before the tooltip appears.
                m_pGame.SetEventSystemEnabled(bEnabled: false);
                StartCoroutine(SelreniaTools.Delay(1f, delegate
                {
                    m_pGame.SetEventSystemEnabled(bEnabled: true);
                    string str2 = m_pGame.langManager.GetString(m_tutoUpgradeMessage);
                    Tooltip tooltip2 = m_pGame.GetTooltip(Tooltip.Type.Tutorial);
                    tooltip2.ResetParameters();
                    tooltip2.m_parameters.rtTargets.Add(m_btnUpgrade.GetComponent<RectTransform>());
                    tooltip2.m_parameters.sText = str2;
                    tooltip2.m_parameters.bInputPassedToTarget = true;
                    tooltip2.m_parameters.bTapToClose = false;
                    tooltip2.m_parameters.eFingerType = Tooltip.FingerType.Right;
                    tooltip2.ShowWithoutThumbnail(null);
                }));
                m_bIsInTutorial = true;
                m_goFreeRoot.SetActive(m_bShowFreePanel);
                // Refreshed after the tutorial flag is set so the button colours and the free text
                // reflect tutorial mode.
                RefreshUpgradeButton();
                RefreshUpgradeCost();
            }
            if (m_bIsInTutorial)
            {
                m_pGame.SetHeaderFooterInteractable(bInteractable: false);
            }
        }
        SelreniaTools.SetSorting(base.gameObject, "Popup", -1, bEnableInputs: false);
    }

    /// <summary>
    /// Shows only the active tab's root, creates the infos or stats view the first time its tab is
    /// shown, then initialises the active tab with the current card.
    /// </summary>
    private void RefreshPopup(bool bDisplayTooltip)
    {
        m_rtInfosTab.gameObject.SetActive(m_eTab == Tab.Infos);
        m_upgradeView.gameObject.SetActive(m_eTab == Tab.Upgrades);
        m_rtStatsTab.gameObject.SetActive(m_eTab == Tab.Stats);
        if (m_eTab == Tab.Infos && m_infosView == null)
        {
            m_infosView = UnityEngine.Object.Instantiate(lwAssetHolder.GetArrayAssetElement<CardInfosView>("CardCollection", 9));
            // The infos view supplies the powers and bricks roots to the base class, so bricks and
            // powers are rebuilt under it right after.
            m_rtPowersRoot = m_infosView.m_rtPowersRoot;
            m_rtBricksRoot = m_infosView.m_rtBricksRoot;
            InitGridDetails();
            InitPowers();
            RectTransform component = m_infosView.GetComponent<RectTransform>();
            lwTools.SetParent(component, m_rtInfosTab, Vector2.zero, Vector3.one);
            component.sizeDelta = Vector2.zero;
        }
        else if (m_eTab == Tab.Stats && m_statsView == null)
        {
            m_statsView = UnityEngine.Object.Instantiate(lwAssetHolder.GetArrayAssetElement<CardRankingsView>("CardCollection", 10));
            RectTransform component2 = m_statsView.GetComponent<RectTransform>();
            lwTools.SetParent(component2, m_rtStatsTab, Vector2.zero, Vector3.one);
            component2.sizeDelta = Vector2.zero;
        }
        switch (m_eTab)
        {
            case Tab.Infos:
                m_infosView.Init(m_cardModel);
                break;
            case Tab.Upgrades:
                m_upgradeView.Init(this, m_cardModel, m_dragLayer);
                break;
            case Tab.Stats:
                m_statsView.SetCard(m_cardModel, m_dragLayer);
                break;
        }
    }

    /// <summary>
    /// Slides the popup off the side it was dragged toward, moves it to the opposite side, loads
    /// the neighbour card and slides it back to the centre. With a 1000-unit canvas released at
    /// -200: it ends at -1000 after 800/5000 = 0.16 s, jumps to +1000, and returns in 0.2 s. With
    /// no neighbour it only recentres.
    /// </summary>
    private IEnumerator SwipeCard(bool bRight)
    {
        if (!m_bCanSwipe)
        {
            yield break;
        }
        CardCollectionMenu menu = m_pGame.context.currentMenu as CardCollectionMenu;
        CardModel nextCardModel = menu.GetCardModel(m_cardModel, (!bRight) ? (-1) : 1);
        if (nextCardModel == null)
        {
            CenterPopup();
            yield break;
        }
        m_bLocalEventHappening = true;
        m_canvasGroup.interactable = false;
        float fStartValue = m_rtPopup.anchoredPosition.x;
        float fEndValue = GetCanvasSize().x;
        if (fStartValue < 0f)
        {
            fEndValue *= -1f;
        }
        float fSpeed = 5f * GetCanvasSize().x;
        float fDuration = Mathf.Abs(fEndValue - m_rtPopup.anchoredPosition.x) / fSpeed;
        float fStartTime = Time.time;
        while (Time.time < fStartTime + fDuration)
        {
            float fRatio = (Time.time - fStartTime) / fDuration;
            m_rtPopup.anchoredPosition = new Vector2(Mathf.SmoothStep(fStartValue, fEndValue, fRatio), m_rtPopup.anchoredPosition.y);
            yield return null;
        }
        // Places the popup just off the opposite edge so the new card enters from there.
        m_rtPopup.anchoredPosition = new Vector2(0f - fEndValue, m_rtPopup.anchoredPosition.y);
        Init(nextCardModel, m_cbkPlay, m_cbkClose, m_bCanSwipe);
        fStartValue = m_rtPopup.anchoredPosition.x;
        fEndValue = 0f;
        fDuration = Mathf.Abs(m_rtPopup.anchoredPosition.x) / fSpeed;
        fStartTime = Time.time;
        while (Time.time < fStartTime + fDuration)
        {
            float fRatio2 = (Time.time - fStartTime) / fDuration;
            m_rtPopup.anchoredPosition = new Vector2(Mathf.SmoothStep(fStartValue, fEndValue, fRatio2), m_rtPopup.anchoredPosition.y);
            yield return null;
        }
        m_rtPopup.anchoredPosition = new Vector2(fEndValue, m_rtPopup.anchoredPosition.y);
        m_canvasGroup.interactable = true;
        m_bLocalEventHappening = false;
    }

    private void SelectTab(Tab eNewTab)
    {
        m_eTab = eNewTab;
        RefreshPopup(bDisplayTooltip: false);
    }

    /// <summary>
    /// The two arrays are parallel; only the first info of a non-empty CardPractice context is
    /// kept, and the practice price is refreshed.
    /// </summary>
    private void OnShopGetItems(string[] sContextIds, ShopManager.ShopContext[] shopContexts)
    {
        if (sContextIds == null || shopContexts == null)
        {
            Debug.LogError("No shop context!");
            return;
        }
        for (int i = 0; i < sContextIds.Length; i++)
        {
            string text = sContextIds[i];
            ShopManager.ShopContext shopContext = shopContexts[i];
            if (text == ShopManager.ContextType.CardPractice.ToString() && shopContext.shopInfos.Count > 0)
            {
                m_practiceShopInfo = shopContext.shopInfos[0];
                if (m_practiceShopInfo != null)
                {
                    RefreshPracticeCost();
                }
            }
        }
    }

    /// <summary>
    /// Purchases are matched to this popup by item id; failed purchases are ignored.
    /// </summary>
    private void OnShopBuyItem(ShopManager.ShopInfo shopInfo, bool bBought)
    {
        if (!bBought)
        {
            return;
        }
        if (m_upgradeShopInfo != null && shopInfo.sItemId == m_upgradeShopInfo.sItemId)
        {
            RefreshUpgradeButton();
            UpgradeCard();
        }
        if (m_practiceShopInfo != null && shopInfo.sItemId == m_practiceShopInfo.sItemId && m_cbkPlay != null)
        {
            UseTicketAndPlay();
        }
    }

    /// <summary>
    /// Called by the upgrade view when its level-up animation ends. During the tutorial's first
    /// upgrade it opens the level tooltip, whose close action ends tutorial mode and unlocks the
    /// header and footer, and marks the upgrade step done and saved.
    /// </summary>
    private void OnLevelUpAnimComplete()
    {
        if (m_infosView != null)
        {
            m_infosView.OnLevelUpAnimComplete();
        }
        if (m_pGame.tutoManager.bTutoOn && !m_pGame.tutoManager.bCardUpgraded)
        {
            m_upgradeView.OpenTooltipOnUpgradeLevel(m_cardModel.nLevel, delegate
            {
                m_bIsInTutorial = false;
                m_pGame.SetHeaderFooterInteractable(bInteractable: true);
            });
            m_pGame.tutoManager.bCardUpgraded = true;
            m_pGame.tutoManager.SaveAndSend(GameSave.Context.OnLevelUpAnimComplete);
        }
        m_canvasGroup.interactable = true;
        m_bLocalEventHappening = false;
        RefreshUpgradeButton();
        RefreshUpgradeCost();
        m_pGame.sound.ChangeAmbianceVolume(1f, 2.5f);
    }

    /// <summary>
    /// The button is enabled only below max level with enough occurrences; currency only colours
    /// the cost: white or red, at 0.6 alpha when the button is disabled outside tutorial mode.
    /// </summary>
    private void RefreshUpgradeButton()
    {
        bool bHasReachedMaxLevel = m_cardModel.bHasReachedMaxLevel;
        bool flag = m_bIsInTutorial || m_cardModel.HasEnoughCurrencyToLevelUp();
        bool flag2 = m_cardModel.HasEnoughOccurrencesToLevelUp();
        m_btnUpgrade.interactable = !bHasReachedMaxLevel && flag2;
        m_txtUpgradeLabel.text = m_pGame.langManager.GetString((!bHasReachedMaxLevel) ? m_cardUpgradeMessage : m_cardMaxUpgradeMessage);
        m_txtUpgradeLabel.color = (m_btnUpgrade.interactable ? Color.white : new Color(1f, 1f, 1f, 0.6f));
        if (m_btnUpgrade.interactable || m_bIsInTutorial)
        {
            m_txtUpgradeCost.color = (flag ? Color.white : Color.red);
        }
        else
        {
            m_txtUpgradeCost.color = (flag ? new Color(1f, 1f, 1f, 0.6f) : new Color(1f, 0f, 0f, 0.6f));
        }
    }

    /// <summary>
    /// Tutorial mode without the free panel shows the free text, a card below max level shows its
    /// price with sprite 0, and a maxed card shows nothing.
    /// </summary>
    private void RefreshUpgradeCost()
    {
        if (m_bIsInTutorial && !m_bShowFreePanel)
        {
            m_txtUpgradeCost.text = m_pGame.langManager.GetString(m_sIdFree);
        }
        else if (!m_cardModel.bHasReachedMaxLevel)
        {
            m_txtUpgradeCost.text = $"{m_cardModel.GetCurrentVirtualCost(1)}<sprite={0}>";
        }
        else
        {
            m_txtUpgradeCost.text = string.Empty;
        }
    }

    /// <summary>
    /// Uses the swipe speed of 5 canvas widths per second: from 150 units off centre on a 1000-unit
    /// canvas it takes 150 / 5 / 1000 = 0.03 s.
    /// </summary>
    private void CenterPopup()
    {
        float fStartValue = m_rtPopup.anchoredPosition.x;
        float newx = 0f;
        float fSpeed = 5f;
        float fTimePlaying = Mathf.Abs(newx - fStartValue) / fSpeed / GetCanvasSize().x;
        StartCoroutine(SelreniaTools.LerpRoutine(fStartValue, newx, fTimePlaying, bSmooth: true, delegate (float fValue)
        {
            m_rtPopup.anchoredPosition = new Vector2(fValue, m_rtPopup.anchoredPosition.y);
        }, null));
    }

    /// <summary>
    /// Owned tickets are shown through the %VALUE% text, which also shows 0 while the practice shop
    /// info is unknown; otherwise the price of the first spend item is shown with sprite 1.
    /// </summary>
    private void RefreshPracticeCost()
    {
        if (m_cardModel == null || !(m_txtPracticeCost != null))
        {
            return;
        }
        int itemValue = m_pGame.inventory.GetItemValue(GameInventory.ItemType.CardPractice, (int)m_cardModel.GetId());
        if (itemValue > 0 || m_practiceShopInfo == null)
        {
            string str = m_pGame.langManager.GetString(m_practiceItemText);
            m_txtPracticeCost.text = str.Replace("%VALUE%", itemValue.ToString());
            return;
        }
        int practiceCost = m_pGame.inventory.ComputeItemValue(m_practiceShopInfo.itemsSpend[0]);
        m_txtPracticeCost.text = $"{practiceCost}<sprite={1}>";
    }

    /// <summary>
    /// Consumes one practice ticket for this card, records it offline, sends it, saves, then plays;
    /// without a ticket it returns false and changes nothing. Callers check m_cbkPlay for null
    /// before calling.
    /// </summary>
    private bool UseTicketAndPlay()
    {
        uint id = m_cardModel.GetId();
        GameInventory.GameItem gameItem = new GameInventory.GameItem(GameInventory.ItemType.CardPractice, (int)id, 1, GameInventory.ItemSource.CardPractice);
        if (m_pGame.inventory.HasItems(new GameInventory.GameItem[] { gameItem }))
        {
            m_pGame.inventory.RemoveItem(gameItem, true);
            m_pGame.offlineActions.AddItemRemove(gameItem);
            m_pGame.network.CardInfoPractice(id);
            m_pGame.Save(GameSave.Context.UseTicketAndPlay);
            m_cbkPlay(m_cardModel);
            return true;
        }
        return false;
    }
}

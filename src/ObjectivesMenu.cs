/*
 * Runs the objectives menu: it shows quest widgets built from the objective manager's progress
 * list, with a reroll countdown and a locked or coming-soon panel. Init, WakeUpMenu, the tab
 * buttons, reward closing and network results all go through UpdateList, which refreshes the
 * title, the item widgets and the coming-soon panel, then restarts a once-per-second timer
 * refresh. Update watches the clock and asks the server for new objectives once the saved
 * next-objective time passes. m_nRequestTime gates those requests between the ask and its network
 * result. Awake registers the shop and network callbacks and OnDestroy removes them.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class ObjectivesMenu : GameMenu
{
    // ================================================================
    const int MAX_QUESTS = 3;
    // ================================================================

    // WIDGETS ========================================================
    [SerializeField] lwLocalizedTextMP m_localizedTitle;
    /// <summary>
    /// Its height sets how far the content is pushed down while the timer is visible.
    /// </summary>
    [SerializeField] RectTransform m_rtTimer;
    [SerializeField] TextMeshProUGUI m_txtTimer;
    [SerializeField] RectTransform m_rtContent;
    [SerializeField] GameObject m_goComingSoon;
    // ================================================================

    // LABEL KEYS =====================================================
    [Header("Localization")]
    [SerializeField] string m_questTabLabel;
    [SerializeField] string m_achievementTabLabel;
    [SerializeField] string m_sTimerLabel;
    [SerializeField] string m_sLockedLabel;
    [SerializeField] string m_sComingSoonLabel;
    // ================================================================

    // PRIVATE ========================================================
    private ShopManager.ShopInfo m_shopInfo;
    /// <summary>
    /// Starts on the quest tab, which is also the only category that ever shows items.
    /// </summary>
    private ObjectiveManager.ObjectiveCategory m_eCategory = ObjectiveManager.ObjectiveCategory.Quest;
    private ObjectiveItem[] m_items;
    private bool m_bActive;
    /// <summary>
    /// Zero means a new-objectives request is waiting for its network result. Otherwise it is the
    /// earliest time Update may ask again. Starting at 1 lets the first Update ask as soon as the
    /// saved time has passed.
    /// </summary>
    private uint m_nRequestTime = 1;
    // ================================================================

    public override void Init(object param)
    {
        base.Init(param);
        UpdateList();
    }

    public override void WakeUpMenu()
    {
        base.WakeUpMenu();
        if(!m_bIsPopup)
        {
            // Only the full-screen menu re-runs Init here, which rebuilds the list; a popup keeps
            // what it built earlier.
            Init(null);
            m_pGame.curtains.Open(CurtainsTransition.TargetScene.Menu, 0, null);
            m_pGame.StopSample(WatchTimers.Context.Quests);
            if(!m_pGame.tutoManager.bShuffleUnlocked)
                ShowTutoHomeFinger(5);
        }
        m_bActive = true;
    }

    public override void SleepMenu()
    {
        base.SleepMenu();
        StopTutoHomeFinger();
        m_bActive = false;
    }

    public void OnQuests()
    {
        if(m_eCategory != ObjectiveManager.ObjectiveCategory.Quest)
        {
            m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn);
            m_eCategory = ObjectiveManager.ObjectiveCategory.Quest;
            UpdateList();
        }
    }

    public void OnAchievements()
    {
        if(m_eCategory != ObjectiveManager.ObjectiveCategory.Achievement)
        {
            m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn);
            m_eCategory = ObjectiveManager.ObjectiveCategory.Achievement;
            UpdateList();
        }
    }

    protected override void Awake()
    {
        // A popup with no progress, opened before the next objectives are due, closes itself. It
        // returns before base.Awake, so it registers no callbacks and never sets m_bActive.
        GameSingleton game = GameSingleton.instance;
        // Do not show objectives while waiting for new ones
        if(m_bIsPopup && !game.objectives.HasProgress() && (uint) UnbiasedTime.Instance.GetTimeSinceUnixEpochTime() < game.save.m_nNextObjectiveTime)
        {
            ClosePopup();
            return;
        }

        base.Awake();
        m_bActive = true;
        m_pGame.shop.AddGetItemsCallback(OnShopGetItems);
        m_pGame.network.AddResultCallback(OnNetworkEvent);
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void OnDestroy()
    {
        if(m_pGame != null)
        {
            m_pGame.shop.RemoveGetItemsCallback(OnShopGetItems);
            m_pGame.network.RemoveResultCallback(OnNetworkEvent);
        }

        DestroyItems();
        m_shopInfo = null;

        base.OnDestroy();
    }

    protected override void Update()
    {
        base.Update();
        // Nothing is polled on the achievements tab or while quests are locked.
        if(!m_bActive || !CanShowItems())
            return;

        // With the request time set to now+3 after each result, an overdue next-objective time
        // makes Update ask again at most every three seconds.
        uint nCurTime = (uint) UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();

        // Check quést reset
        if(m_nRequestTime > 0 && nCurTime >= m_pGame.save.m_nNextObjectiveTime && nCurTime >= m_nRequestTime)
            GetNewObjectives();
    }

    void UpdateList()
    {
        UpdateTitle();
        UpdateItems();
        UpdateNotifs();
        UpdateComingSoon();

        // Cancelling first keeps repeated UpdateList calls from stacking several repeating
        // invokes; the zero delay draws the timer at once.
        CancelInvoke("RefreshRerollTimer");
        InvokeRepeating("RefreshRerollTimer", 0f, 1f);
    }

    void UpdateTitle()
    {
        m_localizedTitle.SetTextId(m_eCategory == ObjectiveManager.ObjectiveCategory.Quest ? m_questTabLabel : m_achievementTabLabel);
    }

    void UpdateNotifs()
    {
    }

    void UpdateComingSoon()
    {
        if(m_goComingSoon != null)
        {
            if(CanShowItems())
            {
                m_goComingSoon.SetActive(false);
            }
            else
            {
                m_goComingSoon.SetActive(true);
                // Locked quests show the locked label, and the achievements tab shows the
                // coming-soon label.
                string sLabel = m_eCategory == ObjectiveManager.ObjectiveCategory.Quest ? m_sLockedLabel : m_sComingSoonLabel;
                m_goComingSoon.GetComponentInChildren<lwLocalizedTextMP>().SetTextId(sLabel);
            }
        }
    }

    void RefreshRerollTimer()
    {
        // Hide timer if no expires quests
        if(m_items == null)
        {
            ShowRerollTimer(false);
            return;
        }
        // The timer is needed when any slot is empty, already claimed, or expired, meaning it is
        // waiting for new objectives.
        bool bNeedTimer = false;
        for(int i = 0; i < m_items.Length; i++)
        {
            if(m_items[i].progress == null || m_items[i].progress.bGotReward || m_items[i].progress.HasExpired())
            {
                bNeedTimer = true;
                break;
            }
        }
        if(!bNeedTimer)
        {
            ShowRerollTimer(false);
            return;
        }

        // Show timer if expired quests
        uint nExpire = m_pGame.save.m_nNextObjectiveTime;
        uint nCurTime = (uint) UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();
        // For example, next time 1000 and now 940 gives a 60-second countdown. At 1000 the timer
        // hides, and the subtraction below only runs while the result is positive.
        bNeedTimer = nExpire > nCurTime;
        ShowRerollTimer(bNeedTimer);
        if(!bNeedTimer)
            return;

        // Update timer
        lwLanguageManager langManager = m_pGame.langManager;
        string sTime = langManager.GetTime(nExpire - nCurTime, GameParams.localizationKeys.timeUnitShortTexts, "", "CATNorthNum");
        // The localized label must contain %VALUE% for the formatted time to appear.
        m_txtTimer.text = langManager.GetString(m_sTimerLabel).Replace("%VALUE%", sTime);
    }

    void ShowRerollTimer(bool bShow)
    {
        m_rtTimer.gameObject.SetActive(bShow);
        // Shows the timer and pushes the content down by the timer's height, or hides it and puts
        // the content back at 0.
        m_rtContent.anchoredPosition = new Vector2(m_rtContent.anchoredPosition.x, bShow ? -m_rtTimer.sizeDelta.y : 0);
    }

    bool CanShowItems()
    {
        return (m_eCategory == ObjectiveManager.ObjectiveCategory.Quest && m_pGame != null && m_pGame.tutoManager.bQuestsUnlocked);
    }

    void UpdateItems()
    {
        if(!CanShowItems())
        {
            DestroyItems();
            return;
        }

        List<ObjectiveManager.Progress> progressList = m_pGame.objectives.GetProgressList(m_eCategory, false);
        // At least MAX_QUESTS slots are built. One progress entry gives three slots, the last two
        // with null progress. Five entries give five slots.
        int count = Mathf.Max(progressList.Count, MAX_QUESTS);

        // The array is sized when it is null and grown when more slots are needed, keeping the
        // existing widgets until DestroyItems clears it.
        if(m_items == null)
            m_items = new ObjectiveItem[count];
        else if(m_items.Length < count)
            System.Array.Resize(ref m_items, count);

        for(int i = 0; i < count; i++)
        {
            ObjectiveManager.Progress pProgress = i < progressList.Count ? progressList[i] : null;
            ObjectiveItem item = m_items[i];
            
            // Destroy if needed
            if(item != null)
            {
                // A widget is kept only when its progress is the same and its type still fits the
                // state. A QuestItem is re-initialised, and a QuestCompletedItem is left
                // untouched. Any other widget is destroyed and rebuilt.
                if(item.progress == pProgress)
                {
                    if(item is QuestItem && (pProgress == null || pProgress.bGotReward || !pProgress.bCompleted))
                    {
                        (item as QuestItem).Init(pProgress, m_shopInfo);
                        continue;
                    }
                    else if(item is QuestCompletedItem && pProgress != null && pProgress.bCompleted && !pProgress.bGotReward)
                    {
                        continue;
                    }
                }
                Destroy(item.gameObject);
            }
            
            // Create item
            if(pProgress == null || pProgress.bGotReward || !pProgress.bCompleted)
            {
                // Empty, claimed or unfinished slots get a QuestItem. A completed, unclaimed quest
                // gets a QuestCompletedItem wired to the reward open and close handlers.
                item = CreateItem<QuestItem>(GameEnums.ObjectivesPrefabs.QuestItem, delegate(QuestItem questItem){
                    questItem.Init(pProgress, m_shopInfo);
                });
            }
            else
            {
                item = CreateItem<QuestCompletedItem>(GameEnums.ObjectivesPrefabs.QuestCompletedItem, delegate(QuestCompletedItem questItem){
                    questItem.Init(pProgress, OnRewardOpen, OnRewardClose);
                });
            }
            Transform tr = item.transform;
            tr.SetParent(m_rtContent);
            // The sibling index keeps the on-screen order the same as the array order.
            tr.SetSiblingIndex(i);
            tr.localScale = Vector3.one;
            m_items[i] = item;
        }
    }

    T CreateItem<T>(GameEnums.ObjectivesPrefabs ePrefab, System.Action<T> cbkInit) where T:ObjectiveItem
    {
        // The prefab is the element of the "Objectives" asset array at the enum's index. The init
        // callback runs right after instantiation, before the caller parents it.
        T pItem = Instantiate(lwAssetHolder.GetArrayAssetElement<T>("Objectives", (int) ePrefab));
        cbkInit(pItem);
        return pItem;
    }

    void DestroyItems()
    {
        if(m_items != null)
        {
            lwTools.DestroyGameObjectArray(m_items);
            // Nulling the array makes the next UpdateItems allocate a fresh one.
            m_items = null;
        }
    }

    void OnShopGetItems(string[] sContextIds, ShopManager.ShopContext[] shopContexts)
    {
        // The two arrays are read in parallel by index. The loop stops at the first context id
        // that is not the objective context.
        for(int i = 0; i < sContextIds.Length; i++)
        {
            string sContextId = sContextIds[i];
            ShopManager.ShopContext context = shopContexts[i];
            if(sContextId != ShopManager.ContextType.Objective.ToString())
                return;

            if(m_eCategory == ObjectiveManager.ObjectiveCategory.Quest && m_items != null)
            {
                // The stored offer is also passed to QuestItems built later by UpdateItems.
                m_shopInfo = context.GetFirstBuyable();
                for(int j = 0; j < m_items.Length; j++)
                {
                    // Only widgets carrying a QuestFullItem component get the new offer.
                    QuestFullItem itemFull = m_items[j].GetComponent<QuestFullItem>();
                    if(itemFull != null)
                        itemFull.SetShopInfo(m_shopInfo);
                }
            }
        }
    }

    void OnNetworkEvent(NetworkManager.NetMessage msg)
    {
        switch(msg.eMethod)
        {
            case NetworkManager.RequestMethod.ObjectiveGetNews:
                // Every result, error or not, sets the next allowed request to three seconds
                // later, reopening the gate GetNewObjectives closed. Only a successful result
                // redraws the list.
                m_nRequestTime = (uint) UnbiasedTime.Instance.GetTimeSinceUnixEpochTime() + 3;
                if(!msg.HasError())
                    UpdateList();
                break;
            case NetworkManager.RequestMethod.ObjectiveGetReward:
                if(!msg.HasError())
                    UpdateNotifs();
                break;
            case NetworkManager.RequestMethod.ObjectiveCancel:
                if(!msg.HasError())
                {
                    UpdateList();
                    // After a successful cancel, objectives are added again from the card unlock
                    // data. That result redraws the list even on error.
                    m_pGame.network.ObjectiveAdd(m_pGame.cardManager.GetUnlockDictionary());
                }
                break;
            case NetworkManager.RequestMethod.ObjectiveAdd:
                UpdateList();
                break;
        }
    }

    void OnRewardOpen()
    {
        m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn);
        // Opening a reward asks for new objectives at once, without the time check in Update.
        GetNewObjectives();
    }

    void OnRewardClose(GameInventory.GameItem[] items)
    {
        UpdateList();
    }

    void GetNewObjectives()
    {
        // Zero blocks further requests from Update until the ObjectiveGetNews result arrives.
        m_nRequestTime = 0;
        m_pGame.network.ObjectiveGetNews(m_pGame.cardManager.GetUnlockDictionary());
    }
}

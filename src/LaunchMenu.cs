/*
 * Runs the launch screen: a play button that starts a level, a shuffle control that rolls the next
 * level and card, a row of chest slot views, a leaderboard button, and an idle animation that
 * plays after a period without input. WakeUpMenu registers network and shop callbacks and starts
 * WaitForShuffleInit, which opens the curtains and then either resumes a pending or auto-launched
 * shuffle or enables the play button; SleepMenu and OnDestroy undo those registrations. A shuffle
 * runs through LaunchShuffleInternal, which spends an inventory item, syncs the server, saves and
 * calls SetLevel before animating, while the shuffle component's Begin and End events turn input
 * off and back on. The meta tutorial drives this menu through string parameters to find target
 * rects, toggle elements, poll waiting states and run steps. The idle timer is shared by
 * IdleRoutine, LockIdleRoutine and ResetIdleTimer through a lock counter whose increments and
 * decrements must stay paired.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class LaunchMenu : GameMenu
{
	//-------------------------------------------------------
	[Header("Elements")]
	[SerializeField]
	private UIShuffleComponent m_shuffleComponent;
	[SerializeField]
	private Button m_playButton;
	[SerializeField]
	private TMPro.TextMeshProUGUI m_playText;
	[SerializeField]
	private Animator m_animatorQuestNotifIcon;

	/// <summary>
	/// Read once by WaitForShuffleInit, which clears it before starting the animation, so the flag
	/// affects a single wake-up only.
	/// </summary>
	[HideInInspector]
	public static bool s_bAutoLaunchShuffleAnimation = false;

	//-------------------------------------------------------
	[Header("Chest Slots")]
	[SerializeField]
	private GameObject m_goChestSlotPrefab;
	[SerializeField]
	private Transform[] m_trChestSlotArray;
	[SerializeField]
	private RectTransform m_newChestAnimationStartTransform;

	//-------------------------------------------------------
	[SerializeField]
	[Header("Idle behaviour")]
	private Animator m_idleAnimator;
	[SerializeField]
	private float m_idleDuration;

	//-------------------------------------------------------
	[Header("Leaderboard")]
	[SerializeField]
	private Button m_btnLeaderboard;

	//-------------------------------------------------------
	[Header("Others")]
	[SerializeField]
	private Animator m_mainAnimator;
	[SerializeField]
	private CanvasLayoutSelfController m_layoutCtrl;

	//-------------------------------------------------------
	[SerializeField]
	[Header("Tuto")]
	private GameObject m_goTutoProgress;

	//-------------------------------------------------------
	[SerializeField]
	[Header("Localization")]
	private string m_tutoLeaderboardIntroTitle;
	[SerializeField]
	private string m_tutoLeaderboardIntroDescription;
	[SerializeField]
	private string m_tutoCollectionUpgradeMessage;

	//-------------------------------------------------------
	private ChestSlotView[] m_chestSlots;
	/// <summary>
	/// Cached from OnShopGetItems; OnShopBuyItem searches them to tell whether a bought item was a
	/// shuffle or a chest purchase, and both stay null until the shop answers.
	/// </summary>
	private ShopManager.ShopContext m_shopContextShuffle;
	private ShopManager.ShopContext m_shopContextChest;
	/// <summary>
	/// True while ShowLeaderboardButtonRoutine is running; CanStartMenuTuto returns false during
	/// that time so the menu tutorial cannot start over the leaderboard intro.
	/// </summary>
	private bool m_bWillShowLeaderboardButton;
	/// <summary>
	/// Slot remembered by the "ChestSlotInfoOpen" and "ChestUnlocked" checks, so that a later
	/// "ChestOpen" check polls the same slot whatever suffix its own parameter carries.
	/// </summary>
	private int m_nLastCheckedSlot;

	//-------------------------------------------------------
	private static readonly int ms_hasShuffleButtonAnimationBoolean = Animator.StringToHash("HasShuffleButton");
	/// <summary>
	/// Animator parameter names are hashed once here, so SetBool and SetTrigger avoid string
	/// lookups on every call.
	/// </summary>
	private static readonly int ms_shuffleAnimationTrigger = Animator.StringToHash("Shuffle");
	private static readonly int ms_questNotifAnimationBoolean = Animator.StringToHash("Active");

	/// <summary>
	/// Handle of the running IdleRoutine, or null when none runs; ResetIdleTimer and
	/// LockIdleRoutine stop it through this handle.
	/// </summary>
	private Coroutine m_idleRoutine;
	/// <summary>
	/// Count of active idle locks. IdleRoutine only accumulates time while it is zero, and
	/// LockIdleRoutine restarts the routine when it drops back to zero.
	/// </summary>
	private int m_idleRoutineLock;

	/// <summary>
	/// Passed to ExecuteMenuTuto so the tutorial can tell the first frame after a wake-up; Update
	/// clears it and SleepMenu sets it again.
	/// </summary>
	private bool m_bFirstUpdate = true;

	//-------------------------------------------------------
	public Button playButton { get { return m_playButton; } }
	public UIShuffleComponent shuffleComponent { get { return m_shuffleComponent; } }
	public bool bWillShowLeaderboardButton { get { return m_bWillShowLeaderboardButton; } }

	//-------------------------------------------------------
	public void OnPlay(bool bCheckSlotAvailable)
	{
		// The button is disabled until WaitForShuffleInit enables it and again during shuffle
		// animations, so taps in those windows do nothing.
		if (!m_playButton.interactable)
			return;

		// Remove finger tuto
		m_pGame.tutoManager.bFingerPlayEnabled = false;

		// Un-hinted
		if (!m_pGame.tutoManager.bShuffleUnlocked)
		{
			// Sound
			m_pGame.sound.PlayMenuUI(SoundManager.Menu.Play, false, true);

			// Before shuffle is unlocked, a matching meta tuto step can take over the play press.
			// Only when none handles it is the core loop launched, with bChangeState false, so no
			// curtain close or state change happens here.
			if (!m_pGame.TestMetaTutoStep(MetaTutoStep.Context.PlayButton, true, CurtainsTransition.AnimType.Swipe))
			{
				// Launch CoreLoop
				LaunchCoreloop(false);
			}
			// Disables both the play button and the chest slots so a second tap cannot launch
			// again.
			EnablePlayButtonText(false, true);
		}
		// Hinted
		else
		{
			// Check if slot is available
			if (bCheckSlotAvailable && !m_pGame.chestSlotManager.HasAnyAvailableSlot() && m_pGame.shuffleManager.eChosenChestType != GameInventory.Chest.Bag && m_pGame.shuffleManager.eChosenChestType != GameInventory.Chest.Bag2 && m_pGame.shuffleManager.eChosenChestType != GameInventory.Chest.Bag3)
			{
				// Reached when bCheckSlotAvailable is true, no chest slot is free and the chosen
				// chest is none of the three bag types. A confirm popup is shown instead of
				// launching, and its yes button replays the press with a Bag.
				m_pGame.context.currentMenu.OpenPopup<GenericConfirmPopup>(GameEnums.MenuPrefab.SlotsFullInfoPopup, (GenericConfirmPopup menu) =>
				{
					// Sound
					m_pGame.sound.PlayMenuUI(SoundManager.Menu.OpenWindow, false, true);
					menu.Init();
					menu.buttonYes.onClick.AddListener(() =>
					{
						ForcePlayWithBag();
					});
				});
			}
			else
			{
				// Sound
				m_pGame.sound.PlayMenuUI(SoundManager.Menu.Play, false, true);
				// Launch CoreLoop
				LaunchCoreloop();
			}
		}
	}

	//-------------------------------------------------------
	public void OnShuffle()
	{
		// Presses made while the shuffle button is still animating are dropped.
		if (m_shuffleComponent.shuffleButton.isShuffleButtonAnimating)
			return;

		// Free shuffles are spent first, then premium ones, and the shop opens only when both are
		// zero. Example: free 0 and premium 2 spends one Premium shuffle.
		int nFreeShuffle = m_pGame.inventory.GetItemValue(GameInventory.ItemType.Shuffle, (int)GameInventory.Shuffle.Free);
		m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn, false, true);

		if (nFreeShuffle > 0)
		{
			LaunchShuffle(GameInventory.Shuffle.Free);
		}
		else
		{
			int nPremiumShuffle = m_pGame.inventory.GetItemValue(GameInventory.ItemType.Shuffle, (int)GameInventory.Shuffle.Premium);
			if (nPremiumShuffle > 0)
			{
				LaunchShuffle(GameInventory.Shuffle.Premium);
			}
			else
			{
				m_pGame.OpenShuffleShop();
			}
		}
	}

	//-------------------------------------------------------
	public void OnLeaderboard()
	{
		m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn, false, true);
		m_pGame.popupManager.AddPopupToQueue(GameEnums.MenuPrefab.Leaderboard, PlayerRankModel.Type.World, new PopupManager.ShowConditions(GameState.StateMask.Launch));
		m_pGame.popupManager.DisplayNextPopup();
	}

	//-------------------------------------------------------
	private void ForcePlayWithBag()
	{
		// Switches the chosen chest to Bag and calls OnPlay(false). The slot check is skipped, and
		// Bag would pass it anyway.
		m_pGame.shuffleManager.ForceChosenChestType(GameInventory.Chest.Bag);
		OnPlay(false);
	}

	//-------------------------------------------------------
	private void LaunchShuffle(GameInventory.Shuffle eShuffleType)
	{
		StartCoroutine(LaunchShuffleInternal(eShuffleType));
	}

	//------------------------------------------------
	private System.Collections.IEnumerator LaunchShuffleInternal(GameInventory.Shuffle eShuffleType)
	{
		// Shuffle.Count means "nothing to spend". The pending-resume paths pass it to rerun a
		// shuffle without taking an item from the inventory.
		bool bUse = eShuffleType != GameInventory.Shuffle.Count;
		ShuffleManager sm = m_pGame.shuffleManager;
		// Waits for the shuffle manager's coroutine to finish, so the chosen chest, level and card
		// read below come from this shuffle.
		yield return StartCoroutine(sm.Shuffle(bUse));

		// Use the shuffle
		if (bUse == true)
		{
			// Exactly one item of the given shuffle type is removed, both as a live removal and as
			// a queued offline action.
			GameInventory.GameItem itemSpend = new GameInventory.GameItem(GameInventory.ItemType.Shuffle, (int)eShuffleType, 1, GameInventory.ItemSource.Unknown);
			m_pGame.inventory.RemoveItem(itemSpend, true); // In-Game + Server
			m_pGame.offlineActions.AddItemRemove(itemSpend); // Offline Debt

			// Track item out
			m_pGame.tracking.EventItemOut("Shuffle", null, itemSpend, "Shuffle", null);
			m_pGame.tracking.EventShuffle(eShuffleType, sm.eChosenChestType, sm.chosenLevelModel, sm.cardModel);
		}

		// The status update goes to the server on every path, including the non-spending ones,
		// along with the flag that tells which kind it was.
		m_pGame.network.ShuffleUpdate(sm.SerializeStatus(), bUse, sm.nLastSkillPoints);
		m_pGame.Save(GameSave.Context.LaunchShuffleInternal);
		// Pushes the newly chosen level into the game context before the animation starts, so a
		// play press right after the animation uses it.
		SetLevel();

		// Launch the shuffle animation
		LaunchShuffleAnimation();
	}

	//-------------------------------------------------------
	public void LaunchShuffleAnimation()
	{
		// While the manager still reports a pending shuffle, a non-spending shuffle runs first.
		// LaunchShuffleInternal calls this method again when it ends, and the animation starts
		// only once the pending flag is off.
		if (m_pGame.shuffleManager.bPending)
		{
			LaunchShuffle(GameInventory.Shuffle.Count);
		}
		else
		{
			m_shuffleComponent.StartShuffleAnimation();
		}
	}

	//-------------------------------------------------------
	public ChestSlotView GetChestSlot(int nIndex)
	{
		// Returns null before Awake builds the views and after OnDestroy releases them. The index
		// itself is not range-checked.
		return m_chestSlots != null ? m_chestSlots[nIndex] : null;
	}

	//-------------------------------------------------------
	public void PlayMainAnimation(string sAnim)
	{
		// Command strings come from tutorial animation steps, and names not listed here are
		// ignored. "Pause" and "Unpause" freeze and resume the animator through its speed, not by
		// disabling it.
		switch (sAnim)
		{
			case "Start":
				{
					m_mainAnimator.enabled = true;
					m_mainAnimator.SetBool("NewFTUE", true);
				}
				break;
			case "Continue":
				{
					m_mainAnimator.SetTrigger("TapGrid");
				}
				break;
			case "Pause":
				{
					m_mainAnimator.speed = 0;
					break;
				}
			case "Unpause":
				{
					m_mainAnimator.speed = 1;
					break;
				}
		}
	}

	//-------------------------------------------------------
	public void EnablePlayButtonText(bool bEnable, bool bImpactChestSlots = true)
	{
		// Enable button
		if (m_playText != null)
			m_playText.color = bEnable ? Color.white : Color.gray;
		// Text and button are null-checked separately. With bImpactChestSlots false only the play
		// button changes; the "Play" tuto parameter uses that form.
		if (m_playButton != null)
			m_playButton.interactable = bEnable;

		// Enable chest slots
		if (bImpactChestSlots)
			EnableChestSlots(bEnable);
	}

	public void ShowChestSlots(bool bEnable)
	{
		// Toggles the parent of the first slot anchor, so every anchor under that same parent is
		// shown or hidden with it.
		if (m_trChestSlotArray != null && m_trChestSlotArray[0] != null) m_trChestSlotArray[0].transform.parent.gameObject.SetActive(bEnable);
	}

	//-------------------------------------------------------
	public void EnableChestSlots(bool bEnable)
	{
		// Slots that are null are skipped, and the call does nothing before Awake builds the
		// array.
		if (m_chestSlots != null)
		{
			for (int i = 0; i < m_chestSlots.Length; i++)
			{
				if (m_chestSlots[i] != null) m_chestSlots[i].SetEnabled(bEnable);
			}
		}
	}

	/// <summary>
	/// Triggered by UI "Options" button.
	/// </summary>
	public void OnSettings()
	{
		// At most one options popup is opened; a press while one is already open only plays the
		// click sound.
		GameMenu currentMenu = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentMenu;
		m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn, false, true);

		// Open Options menu if there's no options menu opened
		if (currentMenu.GetPopup<OptionsMenu>() == null)
		{
			lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentMenu.OpenPopup<OptionsMenu>(GameEnums.MenuPrefab.Options, (OptionsMenu optionsMenu) =>
			{
				optionsMenu.Init();
			});
		}
	}

	//-------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();
		// Paired with the removal in OnDestroy.
		m_layoutCtrl.AddLayoutReadyCallback(OnLayoutReady);
		// The menu starts with play and chest slots disabled; WaitForShuffleInit or the shuffle
		// End event enables them later.
		EnablePlayButtonText(false);
		SetQuestNotifIcon(false);

		// Initialize the meta-tuto
		if (m_pGame.tutoManager.bTutoOn)
		{
			m_pGame.tutoManager.ResetMenuTuto(TutoManager.MenuTutoType.Launch);
		}

		// Initialize the idle status
		m_idleRoutineLock = 0;

		// Initialize the chest slot views
		if (m_goChestSlotPrefab != null)
		{
			// One view per anchor. The view's index matches the anchor's position in
			// m_trChestSlotArray, and GetChestSlot and the tutorial slot numbers rely on that.
			m_chestSlots = new ChestSlotView[m_trChestSlotArray.Length];
			for (int i = 0; i < m_chestSlots.Length; i++)
			{
				GameObject go = Instantiate(m_goChestSlotPrefab);
				go.transform.SetParent(m_trChestSlotArray[i], Vector3.zero, Vector3.one);

				ChestSlotView chestSlotView = go.GetComponent<ChestSlotView>();
				chestSlotView.Init(i, m_newChestAnimationStartTransform);
				// Each view reports its events to RefreshChests, which refreshes all slots when a
				// chest lands.
				chestSlotView.AddEventCallback(RefreshChests);
				m_chestSlots[i] = chestSlotView;
			}
		}

		// Deactivate the idle animator
		m_idleAnimator.enabled = false;

		// Register chests interactions for idle behaviour
		for (int slot = 0; slot < m_trChestSlotArray.Length; slot++)
		{
			// Runs after the slot views are parented, so buttons inside the instantiated views
			// also reset the idle timer when clicked.
			Button[] chestButtons = m_trChestSlotArray[slot].GetComponentsInChildren<Button>();
			for (int iB = 0; iB < chestButtons.Length; iB++)
			{
				chestButtons[iB].onClick.AddListener(ResetIdleTimer);
			}
		}
	}

	//-------------------------------------------------------
	protected override void OnDestroy()
	{
		// The layout callback is removed and the reference dropped so it cannot fire into a
		// destroyed menu.
		if (m_layoutCtrl != null)
		{
			m_layoutCtrl.RemoveLayoutReadyCallback(OnLayoutReady);
			m_layoutCtrl = null;
		}

		if (m_chestSlots != null)
		{
			lwTools.DestroyGameObjectArray(m_chestSlots);
			m_chestSlots = null;
		}
		// Also removes the callbacks added in WakeUpMenu, which covers a destruction that is not
		// preceded by SleepMenu, and gives header and footer their interactivity back.
		if (m_pGame != null)
		{
			m_pGame.network.RemoveResultCallback(OnNetworkEvent);
			m_pGame.shop.RemoveGetItemsCallback(OnShopGetItems);
			m_pGame.shop.RemoveBuyItemCallback(OnShopBuyItem);
			m_pGame.ForceCloseCurrentTooltip();
			m_pGame.SetHeaderFooterInteractable(true);
		}
		base.OnDestroy();
	}

	//-------------------------------------------------------
	protected override void Start()
	{
		base.Start();

		// Explicitly call WakeUpMenu, since MenuManager doesn't for the first one.
		if (bNeedWakeUp)
			WakeUpMenu();
	}

	//-------------------------------------------------------
	public override void WakeUpMenu()
	{
		// Network
		base.WakeUpMenu();
		// These registrations are paired with removals in SleepMenu and OnDestroy, so every
		// wake-up needs a matching sleep or destroy.
		m_pGame.network.AddResultCallback(OnNetworkEvent);
		m_pGame.shop.AddGetItemsCallback(OnShopGetItems);
		m_pGame.shop.AddBuyItemCallback(OnShopBuyItem);

		// Brain signal
		m_pGame.brainNetwork.Restart();

		// Unlock possible idle from sleeping
		m_idleRoutineLock = 0;
		// SleepMenu stopped all coroutines, so the lock count is reset and a fresh idle countdown
		// starts from zero.
		m_idleRoutine = StartCoroutine(IdleRoutine());

		// Sound
		m_pGame.sound.SetAmbMain();

		if (m_pGame.context.bIsInCompatTest)
		{
			int nCompatLevel = m_pGame.context.nCompatLevel;
			m_pGame.compatInfo.SetInfo(nCompatLevel);
		}
		m_pGame.CheckShowNewVersionPopup();
		// The curtains open and the first action (pending shuffle, auto animation or waiting for a
		// play press) is chosen inside this coroutine.
		StartCoroutine(WaitForShuffleInit());

		// Tuto progress
		m_goTutoProgress.SetActive(false);

		// Leaderboard removal
		m_btnLeaderboard.gameObject.SetActive(m_pGame.tutoManager.bIsLeaderboardSoloUnlocked);
		// With the tutorial on, the first leaderboard intro wins over the play-button finger; the
		// finger appears only when no intro is due.
		if (m_pGame.tutoManager.bTutoOn)
		{
			// Show leaderboard button tuto on its first unlock
			if (m_pGame.tutoManager.bIsLeaderboardSoloUnlocked && !m_pGame.tutoManager.bLeaderboardSeen)
			{
				StartCoroutine(ShowLeaderboardButtonRoutine());
			}
			// Else display usual finger on play button
			else if (m_pGame.tutoManager.bFingerPlayEnabled)
			{
				Tooltip tt = m_pGame.GetTooltip(Tooltip.Type.FilterOnly);
				// Shows a bare finger pointing at the play button, with no tooltip text.
				tt.ShowOnlyFinger(new RectTransform[] { playButton.GetComponent<RectTransform>() }, 0.8f, 0.5f, Tooltip.FingerType.Right);
			}
		}

		// Request shop infos for popups
		m_pGame.shop.GetItems(ShopManager.ContextType.Chest);

		// Rate.
		if (m_pGame.ShouldDisplayRateMyAppPopup())
		{
			// The rate popup is queued at the lowest possible priority value and restricted to the
			// Launch state before the queue is asked to show its next item.
			m_pGame.popupManager.AddPopupToQueue(GameEnums.MenuPrefab.RateMyApp, null, new PopupManager.ShowConditions(GameState.StateMask.Launch, int.MinValue));
			m_pGame.popupManager.DisplayNextPopup();
		}
	}

	//-------------------------------------------------------
	public override void SleepMenu()
	{
		base.SleepMenu();
		// Stops every coroutine of this menu, including the idle timer, the leaderboard intro and
		// WaitForShuffleInit; WakeUpMenu restarts what is needed.
		StopAllCoroutines();
		m_pGame.network.RemoveResultCallback(OnNetworkEvent);
		m_pGame.shop.RemoveGetItemsCallback(OnShopGetItems);
		m_pGame.shop.RemoveBuyItemCallback(OnShopBuyItem);
		m_pGame.ForceCloseCurrentTooltip();
		if (WinMenuReward.instance != null)
			WinMenuReward.instance.AskForDestruction();

		// The next Update after a wake-up then reports a first update to the menu tutorial again.
		m_bFirstUpdate = true;
	}

	//-------------------------------------------------------
	protected override void DataRefresh()
	{
		base.DataRefresh();
		// Also refreshes the displayed card whenever menu data is refreshed.
		m_shuffleComponent.RefreshCard();
	}

	//-------------------------------------------------------
	void OnLayoutReady(bool bVertical)
	{
		// Acts only on a vertical layout and only once every meta tutorial has finished.
		if (bVertical && m_pGame.tutoManager.IsAllMetaTutoFinished())
		{
			SplitElements();
		}
	}

	//-------------------------------------------------------
	System.Collections.IEnumerator ShowLeaderboardButtonRoutine()
	{
		// Block tuto until routine is over or step validated
		m_bWillShowLeaderboardButton = true;

		// First let the game greet us
		while (!m_pGame.curtains.isOpened)
			yield return null;
		// Waits until the curtains are open, then waits 2 seconds if popups are queued and 0.5
		// seconds otherwise, then until no tooltip or popup is on screen, so the intro never
		// covers them.
		if (m_pGame.popupManager.nPopupToShowCount > 0) yield return new WaitForSeconds(2.0f);
		else yield return new WaitForSeconds(0.5f);
		while (m_pGame.HasTooltip() || nPopupCount > 0)
			yield return null;

		// Then, display the tooltip
		Tooltip tt = m_pGame.GetTooltip(Tooltip.Type.Normal);
		// Builds a tap-to-close tooltip with an arrow, anchored left of the leaderboard button and
		// lifted 150 units; input does not pass through to the button.
		tt.m_parameters.rtTargets.Add(m_btnLeaderboard.GetComponent<RectTransform>());
		tt.m_parameters.sTitle = m_pGame.langManager.GetString(m_tutoLeaderboardIntroTitle);
		tt.m_parameters.sText = m_pGame.langManager.GetString(m_tutoLeaderboardIntroDescription);
		tt.m_parameters.bInputPassedToTarget = false;
		tt.m_parameters.bTapToClose = true;
		tt.m_parameters.eFingerType = Tooltip.FingerType.None;
		tt.m_parameters.bUseArrow = true;
		tt.m_parameters.eAlignment = Tooltip.Alignment.Left;
		tt.m_parameters.fTooltipSizeOffsetLeft = 320;
		tt.m_parameters.v2TooltipOffset = Vector2.up * 150f;

		tt.ShowWithoutThumbnail(null);
		// Waits until the player closes the tooltip and no popup remains.
		while (m_pGame.HasTooltip() || nPopupCount > 0)
			yield return null;

		// Marks the intro as seen and saves, so WakeUpMenu does not run it again; the tutorial
		// block on CanStartMenuTuto is lifted at the same moment.
		m_bWillShowLeaderboardButton = false;
		m_pGame.tutoManager.bLeaderboardSeen = true;
		m_pGame.tutoManager.SaveAndSend(GameSave.Context.ShowLeaderboardButtonRoutine);
	}

	//-------------------------------------------------------
	System.Collections.IEnumerator WaitForShuffleInit()
	{
		m_shuffleComponent.WakeUp();

		// Open curtains
		m_pGame.curtains.Open(CurtainsTransition.TargetScene.Menu, 0.0f, () =>
		{
			// The curtain callback can fire after the menu is gone, hence the null check. Currency
			// operations are dequeued only when no leaderboard reward is waiting to be claimed,
			// and skill rank operations every time.
			if (m_pGame != null)
			{
				// if no quest is claimable, we can request server transactions execution
				if (!m_pGame.leaderboard.CheckRewardsToClaim()) m_pGame.currencyMgr.DequeueOperations();
				m_pGame.skillRankManager.DequeueOperations();
			}
		});

		m_pGame.StopSample(WatchTimers.Context.LaunchMenu);

		// Don't wait for user input when autolaunching shuffle.
		if (s_bAutoLaunchShuffleAnimation)
		{
			// The flag is cleared before use so it triggers a single automatic animation.
			s_bAutoLaunchShuffleAnimation = false;
			// Both branches defer by one frame through their helper coroutines before starting any
			// shuffle work.
			StartCoroutine(StartShuffleAnimationOnNextFrame());
		}
		// Shuffle Pending
		else if (m_pGame.shuffleManager.bPending)
		{
			StartCoroutine(CallOnShuffleOnNextFrame());
		}
		// Wait for user input
		else
		{
			// Buttons are enabled only if no shuffle animation is already running, because the End
			// event enables them otherwise.
			if (!m_shuffleComponent.bShuffling)
			{
				EnablePlayButtonText(true);
				RefreshQuestNotifIcon();
			}
			SetLevel();
			// The launch-start tuto step is tested only until the launch tuto name has been set.
			if (!m_pGame.tutoManager.bIsLaunchTutoNameSet)
			{
				m_pGame.TestMetaTutoStep(MetaTutoStep.Context.LaunchMenuStart, true, CurtainsTransition.AnimType.Swipe);
			}
		}

		// Optim Mode
		if (m_pGame.context.isInSimulation)
		{
			// In simulation mode the menu waits for the curtains and for the skill gauge animation
			// to finish, then launches the core loop with no player input.
			while (!m_pGame.curtains.isOpened)
				yield return null;

			// Ensure we wait for the end of the potential animation to apply skill gauge
			while (m_pGame.headMenu.skillGauge.bIsInAnimation)
				yield return null;

			CheckSimulation();
		}
		yield break;
	}

	//-------------------------------------------------------
	override protected void Update()
	{
		base.Update();

		// The menu tutorial runs every frame; a true result means the launch tutorial is over,
		// which triggers the end step.
		if (m_pGame.tutoManager.ExecuteMenuTuto(TutoManager.MenuTutoType.Launch, this, m_bFirstUpdate))
		{
			// END OF LAUNCH META TUTO
			m_pGame.TestMetaTutoStep(MetaTutoStep.Context.EndLaunchTuto, true, CurtainsTransition.AnimType.Swipe);
		}

		m_bFirstUpdate = false;
	}

	//-------------------------------------------------------
	public override bool CanStartMenuTuto()
	{
		// The tutorial may start only when the base menu allows it, play is enabled and the
		// leaderboard intro is not pending.
		return
				base.CanStartMenuTuto() &&
				m_playButton.interactable &&
				!bWillShowLeaderboardButton;
	}

	//-------------------------------------------------------
	public override bool CanDisplayPopup()
	{
		// Popups are blocked during the launch tutorial and whenever play is disabled, which
		// covers shuffle animations and start-up.
		return !m_pGame.tutoManager.bIsInLaunchTuto && m_playButton.interactable;
	}

	//-------------------------------------------------------
	public override RectTransform[] GetRectTransformArrayFromParam(string sParam, ref bool bAbortTuto)
	{
		RectTransform[] rtReturn = null;

		// The tutorial parameter has the form "Name" or "Name|Slot". The slot computed here is
		// replaced by the out value of SplitParamWithSlot. Example: "Slot|2" returns the rect of
		// chest slot 2.
		int nSlot = Mathf.Max(m_pGame.chestSlotManager.GetFirstValidSlotIndex(), 0);
		sParam = SplitParamWithSlot(sParam, out nSlot);
		switch (sParam) {
			case "Slot":
				rtReturn = new RectTransform[1] { GetChestSlot(nSlot).GetComponent<RectTransform>() };
				break;
			case "Shuffle":
				rtReturn = new RectTransform[1] { shuffleComponent.shuffleButton.GetComponent<RectTransform>() };
				break;
			case "OpenChestBtn":
				rtReturn = new RectTransform[1] { GetChestSlot(nSlot).GetComponent<RectTransform>() };
				break;
			// Uses the slot the chest slot manager reports as ready and ignores any slot suffix.
			// When no chest is ready, the tutorial is told to abort.
			case "ReadyChest":
				int nReadySlot = m_pGame.chestSlotManager.GetReadySlotIndex();
				if (nReadySlot >= 0)
				{
					rtReturn = new RectTransform[1] { GetChestSlot(nReadySlot).GetComponent<RectTransform>() };
				}
				else
				{
					// Cannot show the tutorial. Indeed, the player may has triggered the action
					// we're waiting for manually.
					bAbortTuto = true;
					return null;
				}
				break;
			case "Play":
				rtReturn = new RectTransform[1] { playButton.GetComponent<RectTransform>() };
				break;
			case "Collection":
				rtReturn = new RectTransform[1] { m_pGame.footMenu.rtCollectionButton };
				break;
			case "Quests":
				rtReturn = new RectTransform[1] { m_pGame.footMenu.rtQuestsButton };
				break;
			case "Card":
				rtReturn = new RectTransform[1] { shuffleComponent.rtCardViewRoot };
				break;
			case "Goals":
				// "Goals" highlights two rects at once: the goals area and the skill gauge.
				rtReturn = new RectTransform[2] { shuffleComponent.rtGoalsRoot, m_pGame.headMenu.skillGauge.GetComponent<RectTransform>() };
				break;
			case "Profile":
				rtReturn = new RectTransform[1] { m_pGame.headMenu.skillGauge.GetComponent<RectTransform>() };
				break;
		}

		// Names not listed return null without setting the abort flag.
		return rtReturn;
	}

	//-------------------------------------------------------
	public override void SetEnableFromParam(string sParam, bool bEnable)
	{
		switch (sParam)
		{
			case "Play":
				// Only the play button changes here; the chest slots are left as they are.
				EnablePlayButtonText(bEnable, false);
				break;
			case "ChestSlots":
				EnableChestSlots(bEnable);
				break;
		}
	}

	//-------------------------------------------------------
	public override bool GetWaitingStateFromParam(string sParam)
	{
		// Returns true when the named condition is met. Names not listed, and slot checks whose
		// slot view is null, return true, so the tutorial does not stall on them.
		bool bState = true;
		int nSlot = Mathf.Max(m_pGame.chestSlotManager.GetFirstValidSlotIndex(), 0);
		sParam = SplitParamWithSlot(sParam, out nSlot);
		ChestSlotView chestSlot = GetChestSlot(nSlot);
		switch (sParam)
		{
			case "ChestLanding":
				if (chestSlot != null)
				{
					bState = !chestSlot.bIsInLandingAnimation;
				}
				break;
			case "ChestSlotInfoOpen":
				if (chestSlot != null)
				{
					bState = GetPopup<ChestSlotInfoPopup>() != null;
					m_nLastCheckedSlot = nSlot;
				}
				break;
			case "ChestUnlock":
				if (chestSlot != null)
				{
					// Depends on the declaration order of ChestSlotView.State: any state declared
					// at or after Locked counts, and the same holds for Unlocked below.
					bState = chestSlot.eCurrentState >= ChestSlotView.State.Locked;
				}
				break;
			case "ChestUnlocked":
				if (chestSlot != null)
				{
					bState = chestSlot.eCurrentState >= ChestSlotView.State.Unlocked;
					m_nLastCheckedSlot = nSlot;
				}
				break;
			case "ChestOpen":
				// Polls the slot stored by an earlier "ChestSlotInfoOpen" or "ChestUnlocked" check
				// instead of the parsed slot.
				chestSlot = GetChestSlot(m_nLastCheckedSlot);
				if (chestSlot != null)
				{
					bState = chestSlot.eCurrentState == ChestSlotView.State.Empty;
				}
				break;
			case "ShuffleTap":
				bState = shuffleComponent.bShuffling;
				break;
			case "Shuffle":
				bState = !shuffleComponent.bShuffling;
				break;
			case "ChestPopup":
				// Satisfied when the info popup is open or the slot has already reached Unlocked,
				// so an unlock done without the popup also lets the step pass.
				bState = GetPopup<ChestSlotInfoPopup>() != null || (chestSlot != null && chestSlot.eCurrentState >= ChestSlotView.State.Unlocked);
				break;
			case "ChestPopupOpened":
				bState = GetPopup<ChestSlotInfoPopup>() != null;
				break;
			case "ChestPopupClosed":
				bState = GetPopup<ChestSlotInfoPopup>() == null;
				break;
		}
		return bState;
	}

	//-------------------------------------------------------
	public override bool ExecuteTutoMenuStep(MetaTutoMenu.MenuStepType eType, string sParam)
	{
		switch (eType)
		{
			// Force shuffle
			case MetaTutoMenu.MenuStepType.Shuffle:
				{
					bool bAnimateShuffle = true;
					if (!string.IsNullOrEmpty(sParam))
					{
						// Fields are separated by '|': a name, a chest type, an integer, skill
						// ranks split by '-', a flag and an animate flag; the third to sixth are
						// optional. Example: "A|Bag|5" forces a Bag with value 5, no skill ranks,
						// flag false and animation on.
						string[] sSplit = sParam.Split('|');
						m_pGame.tutoManager.ForceShuffle(sSplit[0], lwParseTools.ParseEnumSafe<GameInventory.Chest>(sSplit[1], GameInventory.Chest.Tutorial),
						                                 sSplit.Length > 2 ? lwParseTools.ParseIntSafe(sSplit[2], 0) : 0,
						                                 sSplit.Length > 3 ? SelreniaTools.GetSkillRanksFromString(sSplit[3], '-') : null,
						                                 sSplit.Length > 4 && lwParseTools.ParseBoolSafe(sSplit[4], false));
						// A sixth field that fails to parse counts as false, which turns the
						// animation off; when the field is absent the animation plays.
						if (sSplit.Length > 5)
							bAnimateShuffle = lwParseTools.ParseBoolSafe(sSplit[5], false);
					}

					if (bAnimateShuffle)
						LaunchShuffleAnimation();
					break;
				}

			// Unlock
			case MetaTutoMenu.MenuStepType.Unlock:
				switch (sParam)
				{
					case "Shuffle":
						// Unlocking shuffle also refreshes the button and makes it both visible
						// and active right away.
						m_pGame.tutoManager.UnlockShuffle();
						shuffleComponent.shuffleButton.Refresh(0);
						shuffleComponent.shuffleButton.SetShuffleButtonVisible(true);
						shuffleComponent.shuffleButton.SetShuffleButtonActive(true);
						break;
				}
				break;

			// Play animation
			case MetaTutoMenu.MenuStepType.Animation:
				PlayMainAnimation(sParam);
				break;
		}
		// Every step counts as executed, including types not handled here.
		return true;
	}

	//-------------------------------------------------------
	private string SplitParamWithSlot(string sParam, out int nSlot)
	{
		GameSingleton game = lwSingletonMonoBehaviour<GameSingleton>.instance;
		// Specify slot
		if (!string.IsNullOrEmpty(sParam) && sParam.Contains("|"))
		{
			string[] sSplit = sParam.Split('|');
			sParam = sSplit[0];
			string sSlot = sSplit[1];
			switch (sSlot)
			{
				case "Free":
					{
						// A negative index from the manager is clamped to 0. Example:
						// "ChestLanding|Shortest" with no valid shortest slot (-1) targets slot 0.
						nSlot = Mathf.Max(game.tutoManager.GetFirstFreeChestSlotIdx(), 0);
						break;
					}
				case "Shortest":
					{
						nSlot = Mathf.Max(game.chestSlotManager.GetShortestValidSlotIndex(), 0);
						break;
					}
				default:
					{
						// Any other suffix is parsed as a slot index, and text that does not parse
						// gives slot 0.
						nSlot = lwParseTools.ParseIntSafe(sSplit[1], 0);
						break;
					}
			}
		}
		// First one by default
		else
		{
			// Without a suffix the first valid slot is used, also clamped to 0.
			nSlot = Mathf.Max(game.chestSlotManager.GetFirstValidSlotIndex(), 0);
		}
		return sParam;
	}

	//-------------------------------------------------------
	void OnEnable()
	{
		// Paired with the unsubscriptions in OnDisable so the shuffle component and the cheat code
		// hook never keep a disabled menu alive.
		m_shuffleComponent.onShuffleAnimationEvent += OnShuffleAnimationEvent;
		GameSingleton.AddSpecialCheatCodeCbk(OnSpecialCheatCode);
	}

	//-------------------------------------------------------
	void OnDisable()
	{
		GameSingleton.RemoveSpecialCheatCodeCbk(OnSpecialCheatCode);
		m_shuffleComponent.onShuffleAnimationEvent -= OnShuffleAnimationEvent;
	}

	//-------------------------------------------------------
	void SplitElements()
	{
	}

	//-------------------------------------------------------
	void OnClickCard(CardView cardView)
	{
		// Tapping the card opens the collection through the footer menu.
		m_pGame.footMenu.OnCollection();
	}

	//-------------------------------------------------------
	void SetLevel()
	{
		ShuffleManager shuffleManager = m_pGame.shuffleManager;
		// Copies the manager's chosen level, card, grid indices, tutorial flag and score flag into
		// the game context.
		m_pGame.context.SetCurrentLevelModel(shuffleManager.chosenLevelModel, m_pGame.shuffleManager.cardModel, shuffleManager.nGridCollectionIndex, shuffleManager.nGridIndex, shuffleManager.bIsTutoLevel, shuffleManager.bUpdateScore);
	}

	//-------------------------------------------------------
	private void LaunchCoreloop(bool bChangeState = true)
	{
		// Menu input and the head menu are turned off before the state change so nothing can be
		// pressed during the transition.
		m_canvasGroup.interactable = false;
		m_pGame.headMenu.PlayState(HeadMenu.AnimState.Hide);

		m_pGame.stats.StartLevel(m_pGame.context.bTutoLevel, m_pGame.GetScorePrefillPoints());

		// The shuffle is marked pending with an Abort result and saved before leaving. If the
		// level is not finished, the next WaitForShuffleInit sees the pending flag and reruns a
		// non-spending shuffle.
		m_pGame.shuffleManager.bPending = true;
		m_pGame.shuffleManager.SetLastResult(GameContext.GameResult.Abort, ShuffleManager.GridStatus.Pending);

		m_pGame.Save(GameSave.Context.LaunchCoreloop);

		// With bChangeState false (the tuto path in OnPlay) the curtains stay open and the state
		// is not changed here.
		if (bChangeState)
		{
			m_pGame.curtains.Close(CurtainsTransition.TargetScene.Game, () => {
				m_pGame.ChangeState(GameState.StateType.CORELOOP);
			}, true, 0.0f, CurtainsTransition.AnimType.Wipe);
		}
	}

	//------------------------------------------------
	private void CheckSimulation()
	{
		// Simulation mode plays each rolled level straight away.
		LaunchCoreloop();
	}

	//-------------------------------------------------------
	private System.Collections.IEnumerator CallOnShuffleOnNextFrame()
	{
		yield return null;
		LaunchShuffle(GameInventory.Shuffle.Count);
	}

	//-------------------------------------------------------
	private System.Collections.IEnumerator StartShuffleAnimationOnNextFrame()
	{
		yield return null;
		LaunchShuffleAnimation();
	}

	//-------------------------------------------------------
	private void OnShuffleAnimationEvent(UIShuffleComponent.ShuffleAnimationEvent a_event)
	{
		switch (a_event)
		{
			case UIShuffleComponent.ShuffleAnimationEvent.Begin:
				// Begin takes an idle lock. If the idle animation is showing, it plays its shuffle
				// trigger and is switched off once all its layers finish; that coroutine takes a
				// second lock of its own.
				LockIdleRoutine( true );
				if (m_idleAnimator.enabled)
				{
					m_idleAnimator.SetTrigger(ms_shuffleAnimationTrigger);
					StartCoroutine(DeactivateAnimatorWhenAnimationsHaveEnded());
				}
				// Play, quest icon and the whole event system are disabled for the animation.
				EnablePlayButtonText(false);
				SetQuestNotifIcon(false);
				lwSingletonMonoBehaviour<GameSingleton>.instance.SetEventSystemEnabled(false);
				break;
			case UIShuffleComponent.ShuffleAnimationEvent.End:
				// Releases the Begin lock; the idle timer restarts only once the deactivation
				// coroutine has also released its lock and the count is back to zero.
				LockIdleRoutine( false );
				if (!m_pGame.tutoManager.bIsInLaunchTuto)
				{
					// Play stays disabled during the launch tutorial, which enables it itself
					// through SetEnableFromParam.
					EnablePlayButtonText(true);
				}
				m_pGame.tutoManager.TestCollectionUpgradeTuto(m_tutoCollectionUpgradeMessage);
				RefreshQuestNotifIcon();
				lwSingletonMonoBehaviour<GameSingleton>.instance.SetEventSystemEnabled(true);
				break;
		}
	}

	private void RefreshShuffleButton(int nAddedPremiumCount = 0, bool bUpdateShuffleButton = true)
	{
		if(m_shuffleComponent != null)
		{
			m_shuffleComponent.RefreshShuffleButton(nAddedPremiumCount, bUpdateShuffleButton);
		}
	}

	//-------------------------------------------------------
	private void RefreshQuestNotifIcon()
	{
		SetQuestNotifIcon(m_pGame.objectives.IsGridLinkedToQuest());
	}

	//-------------------------------------------------------
	private void SetQuestNotifIcon(bool bActive)
	{
		m_animatorQuestNotifIcon.SetBool(ms_questNotifAnimationBoolean, bActive);
	}

	//-------------------------------------------------------
	private void OnNetworkEvent(NetworkManager.NetMessage msg)
	{
		switch (msg.eMethod)
		{
			case NetworkManager.RequestMethod.UserLogin:
			case NetworkManager.RequestMethod.UserSetFacebook:
				// A successful login or social link refreshes the shuffle component without
				// updating the button; a shuffle update refreshes and updates it even when the
				// request failed.
				if(!msg.HasError())
				{
					RefreshShuffleButton(0, false);
				}
				break;

			case NetworkManager.RequestMethod.ShuffleUpdate:
				RefreshShuffleButton(0, true);
				break;
		}
	}

	//-------------------------------------------------------
	private void OnShopGetItems(string[] sContextIds, ShopManager.ShopContext[] shopContexts)
	{
		// The two arrays are parallel, and contexts are matched against the enum names of the
		// context types.
		for (int i = 0; i < sContextIds.Length; i++ )
		{
			string sContext = sContextIds[i];
			ShopManager.ShopContext context = shopContexts[i];
			if (sContext == ShopManager.ContextType.Shuffle.ToString())
			{
				m_shopContextShuffle = context;
			}
			else if (sContext == ShopManager.ContextType.Chest.ToString())
			{
				m_shopContextChest = context;
				if (m_chestSlots != null)
				{
					for (int iS = 0; iS < m_chestSlots.Length; iS++)
					{
						// Every slot view gets the chest shop context.
						m_chestSlots[iS].SetShopContext(m_shopContextChest);
					}
				}
			}
		}
	}

	//-------------------------------------------------------
	private void OnShopBuyItem(ShopManager.ShopInfo shopInfo, bool bBought)
	{
		if (!bBought)
			return;

		// The shuffle context is searched first. Only the first shuffle item in the purchase is
		// used, and its value is passed on as the added premium count.
		if(m_shopContextShuffle != null && m_shopContextShuffle.SearchByItemId(shopInfo.sItemId) != null)
		{
			// When bought a shuffle, update shuffle button
			for(int i = 0; i < shopInfo.itemsGet.Length; i++)
			{
				if(shopInfo.itemsGet[i].eType == GameInventory.ItemType.Shuffle)
				{
					RefreshShuffleButton(shopInfo.itemsGet[i].nValue);
					break;
				}
			}
		}
		else if (m_shopContextChest != null && m_shopContextChest.SearchByItemId(shopInfo.sItemId) != null && m_chestSlots != null)
		{
			// When bought a slot, update chest
			for (int i = 0; i < m_chestSlots.Length; i++)
			{
				// A chest-context purchase makes every slot skip its timer.
				m_chestSlots[i].OnSkipTimer();
			}
		}
	}

	//-------------------------------------------------------
	private bool OnSpecialCheatCode(string sLeft, string sRight)
	{
		// Returns true only when a forced card was applied and its animation started. Spin codes
		// refresh the shuffle button but still return false.
		GameEnums.SpecialCheatCodesList eCheatCode = SelreniaTools.ConvertSpecialCheatCode(sLeft, sRight);
		switch(eCheatCode)
		{
			case GameEnums.SpecialCheatCodesList.SHUFFLE_XX:
				if (m_pGame.ForceCardFromString(sRight, GameInventory.Chest.Count, false, true))
				{
					LaunchShuffleAnimation();
					return true;
				}
				break;
			case GameEnums.SpecialCheatCodesList.FSPIN_XXXX:
			case GameEnums.SpecialCheatCodesList.PSPIN_XXXX:
				shuffleComponent.RefreshShuffleButton();
				break;
			default:
				break;
		}
		return false;
	}

	//-------------------------------------------------------
	private System.Collections.IEnumerator IdleRoutine()
	{
		// Does nothing if the idle animator is already on, so clicks during the idle animation do
		// not stop it.
		if (!m_idleAnimator.enabled)
		{
			float elapsedTime = 0f;
			while (elapsedTime < m_idleDuration)
			{
				// Yields before adding time, so the starting frame is not counted. Time passes
				// only while unlocked: with m_idleDuration 10 and 3 seconds locked, the idle
				// starts after about 13 seconds.
				yield return null;
				if (m_idleRoutineLock == 0)
				{
					elapsedTime += Time.deltaTime;
				}
			}
			if (m_idleAnimator.isInitialized)
			{
				// Reset the animator to its base state
				m_idleAnimator.Rebind();
			}
			m_idleAnimator.enabled = true;
			// Tells the idle animation whether the shuffle button is shown.
			m_idleAnimator.SetBool( ms_hasShuffleButtonAnimationBoolean, m_shuffleComponent.bShuffleButtonActive );
		}
		// Clears the handle so later stop and restart calls treat the timer as finished.
		m_idleRoutine = null;
	}

	//-------------------------------------------------------
	private void LockIdleRoutine(bool requestLock)
	{
		// Every call with true must be matched by one with false: the first stops the timer and
		// increments the count, the second decrements it and restarts the timer at zero.
		if( requestLock )
		{
			if (m_idleRoutine != null)
			{
				StopCoroutine(m_idleRoutine);
				m_idleRoutine = null;
			}
			++ m_idleRoutineLock;
		}
		else
		{
			-- m_idleRoutineLock;
			if( m_idleRoutineLock == 0 )
			{
				m_idleRoutine = StartCoroutine(IdleRoutine());
			}
		}
	}

	//-------------------------------------------------------
	private void ResetIdleTimer()
	{
		// Restarts the countdown from zero, but only while no lock is held; a locked timer is
		// started again by the last LockIdleRoutine(false).
		if (m_idleRoutine != null)
		{
			StopCoroutine(m_idleRoutine);
			m_idleRoutine = null;
		}
		if( m_idleRoutineLock == 0 )
		{
			m_idleRoutine = StartCoroutine(IdleRoutine());
		}
	}

	//-------------------------------------------------------
	private void RefreshChests(ChestSlotView.EventType eEvent)
	{
		switch (eEvent)
		{
			case ChestSlotView.EventType.Landing:
				// A landing in any slot makes every slot view update at once.
				for(int i = 0; i < m_chestSlots.Length; i++)
				{
					m_chestSlots[i].UpdateNow();
				}
				break;
		}
	}

	//-------------------------------------------------------
	private System.Collections.IEnumerator DeactivateAnimatorWhenAnimationsHaveEnded()
	{
		// Holds a lock so the idle timer cannot restart while the idle animator is still playing
		// out.
		LockIdleRoutine(true);

		bool isAnimationPlaying = true;
		while (isAnimationPlaying)
		{
			// Each pass waits one frame, then checks every layer; a transition in progress or a
			// state whose normalized time is below 1 keeps the loop going.
			isAnimationPlaying = false;
			yield return null;

			int layerIndex = 0;
			while (!isAnimationPlaying && layerIndex < m_idleAnimator.layerCount)
			{
				if (m_idleAnimator.IsInTransition(layerIndex))
				{
					isAnimationPlaying = true;
				}
				else
				{
					AnimatorStateInfo stateInfo = m_idleAnimator.GetCurrentAnimatorStateInfo(layerIndex);
					if (stateInfo.normalizedTime < 1f)
					{
						isAnimationPlaying = true;
					}
				}
				++layerIndex;
			}
		}

		// The animator is switched off before the lock is released, so a timer restarted by that
		// release sees it disabled and counts down normally.
		m_idleAnimator.enabled = false;

		LockIdleRoutine(false);
	}
}

/*
 * Shows a ranked player list (world, friends or treasure hunt score) and the reward views, fed by
 * LeaderboardManager data and online events. Awake registers for layout readiness. Start
 * subscribes to ranking and online callbacks and starts LateStart, which waits for the layout
 * before the first Refresh with a server request and the scroll to the local player's row. Refresh
 * chooses the view state m_eView, fetches and sorts m_models, updates the header widgets and
 * rebuilds the list. In World view the first three rows are separate instances outside the pooled
 * content; the other rows are pool items sized by GetItemSize and filled by OnItemChangedPosition.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;

public class LeaderboardMenu : GameMenu, IPooledScrollRectManager
{
	public override void Init(object userdata)
	{
		base.Init(userdata);
		// userdata is unboxed to PlayerRankModel.Type, so any other type throws.
		Init((PlayerRankModel.Type)userdata);
	}

	public void Init(PlayerRankModel.Type eType)
	{
		m_eMainLeaderboardType = eType;
		m_goTabs.SetActive(m_eMainLeaderboardType != PlayerRankModel.Type.TreasureHuntScore);

		// The first time the menu opens, the flag is saved at once. A profile-creation popup opens
		// only for players with no Facebook login and no user name.
		if (!m_pGame.save.m_bHasOpenedLeaderboardYet)
		{
			m_pGame.save.m_bHasOpenedLeaderboardYet = true;
			m_pGame.Save(GameSave.Context.HasOpenedLeaderboardYet);
			if (!m_pGame.IsLoggedInWithFacebook() && string.IsNullOrEmpty(m_pGame.save.m_sUserName))
			{
				m_pGame.context.currentMenu.OpenPopup<GameMenu>(GameEnums.MenuPrefab.CreateProfilePopup, (Action<GameMenu>)null, "Popup");
			}
		}
	}

	public void OnBack()
	{
		m_eView = ViewType.World; // Force world
		// m_eView was just set to World, so the switch goes to OnWorld, and Refresh then chooses
		// the real view again.
		switch (m_eView)
		{
			case ViewType.Friends:
				OnFriends();
				break;

			case ViewType.World:
			case ViewType.CompactRewards:
			case ViewType.WholeRewards:
				OnWorld();
				break;

			default:
				CloseMenu();
				break;
		}
	}
	public void OnScrollStart()
	{
		// The disconnected banner is dimmed to 0.3 alpha while dragging; OnScrollEnd restores it
		// to 1.
		m_cgDisconnectedBanner.alpha = 0.3f;
	}

	public void OnScrollChanged(Vector2 newValue)
	{
		if (!m_bStarted)
		{
			return; // Setting scrollbar throughout the layout update order
		}

		// ScrollRect reports y = 1 at the top, so the separator under the top three appears only
		// once the list has moved below about 0.999, e.g. at 0.95 but not at 0.9995.
		bool bSetBreakActive = m_eView == ViewType.World && m_models != null && m_models.Length > 3 // 4 at least because first 3 players are forced in prefab
							&& m_srPlayers.content.rect.height > m_srPlayers.viewport.rect.height // it must be scrollable
							&& newValue.y < 0.999f;
		SetWorldPlayersBreak(bSetBreakActive);
	}

	public void OnScrollEnd()
	{
		m_cgDisconnectedBanner.alpha = 1.0f;
	}

	public void OnWorld()
	{
		// This is a tab action, so it plays the press sound. It sends no server request and reuses
		// cached items.
		Refresh(m_eMainLeaderboardType, false, true);
	}

	public void OnFriends()
	{
		Refresh(PlayerRankModel.Type.Friend, false, true);
	}

	public void OnRewards()
	{
		// WholeRewards is set first because Refresh keeps that view as it is, instead of working
		// out World or CompactRewards.
		m_eView = ViewType.WholeRewards;
		OnWorld();
	}


	/// <summary>
	/// Called by the scroll pool when an item is bound to an index. In World view, pooled items for
	/// indices 0 to 2 are skipped because separate instances parented to content.parent show those
	/// ranks. Those instances fail the parent test, so they still get filled. The rank shown is
	/// nIndex + 1, which matches the order sorted in FillList.
	/// </summary>
	public void OnItemChangedPosition(RectTransform rtItem, int nIndex)
	{
		// Top 3 are already forced on prefab
		if (m_eView == LeaderboardMenu.ViewType.World && nIndex < 3 && rtItem.parent == m_srPlayers.content)
		{
			return;
		}

		float fItemHeight = GetItemSize(nIndex);
		rtItem.sizeDelta = new Vector2(rtItem.sizeDelta.x, fItemHeight);
		rtItem.GetComponent<PlayerRankView>().Init(m_models[nIndex], nIndex + 1, GetCurrentPlayerType(), uint.MaxValue, true);
	}

	public void OnBuildOver()
	{
		if (m_srPlayers.content.rect.height > m_srPlayers.viewport.rect.height)
		{
			// Aims to scroll the content so the bottom of the local row sits 75% of the viewport
			// down, clamped to the largest scroll offset. Example: self height 1040 and viewport
			// 600 give 590.
			float fNormalizedTargetPos = m_fSelfHeight - m_srPlayers.viewport.rect.height * 0.75f;
			if (fNormalizedTargetPos > 0)
			{
				m_srPlayers.content.anchoredPosition = new Vector2(0, Mathf.Min(fNormalizedTargetPos, m_srPlayers.content.rect.height - m_srPlayers.viewport.rect.height));
				m_scrollRectPool.ForceUpdate();
				SetWorldPlayersBreak(true);
			}
			else
			{
				// A target of zero or less means the row already fits in the upper part of the
				// viewport, or m_fSelfHeight is still -1. The list stays at the top and the
				// separator is hidden.
				m_srPlayers.content.anchoredPosition = new Vector2(0, 0);
				m_scrollRectPool.ForceUpdate();
				SetWorldPlayersBreak(false);
			}
		}
	}

	public float GetItemSize(int nIndex)
	{
		// Must match the 94 and +10 used in SetPlayersPosition, or pooled rows and the top-three
		// offsets drift apart.
		return m_models[nIndex].nUserId == m_pGame.network.nUserId ? 94 + 10 : 94;
	}


	protected override void Awake()
	{
		base.Awake();

		Init();

		m_vContentDefaultOffsetMax = m_rtContent.offsetMax;
		// The tall offset stretches the content by the tab bar height; RefreshLayout uses it when
		// the tabs are hidden.
		m_vContentTallOffsetMax = m_vContentDefaultOffsetMax + new Vector2(0, m_goTabs.GetComponent<RectTransform>().sizeDelta.y);

		// Registered here, before LateStart, which polls m_bIsLayoutReady.
		m_layoutCtrl.AddLayoutReadyCallback(OnLayoutReady);
		m_scrollRectPool = m_srPlayers.GetComponent<ScrollRectPoolExtension>();
	}

	protected override void Start()
	{
		base.Start();

		lwEffectMgr effLoad = lwEffectMgr.GetGameObjectEffectMng(m_imgLoading.gameObject);
		// The loading icon gets an endless rotation effect (-360 degrees every 4 seconds) and
		// starts hidden until a Refreshing event.
		effLoad.AddEffect(new lwEffectRotation(Vector3.zero, new Vector3(0.0f, 0.0f, -360.0f), 4.0f, true, true, -1));
		m_imgLoading.gameObject.SetActive(false);
		m_imgDisconnected.gameObject.SetActive(false);
		m_btnBack.gameObject.SetActive(false);

		m_pGame.leaderboard.AddEventCallback(OnRankingEvent);
		m_pGame.onlineEvents.AddCallback(OnOnlineEvent);

		m_pGame.tracking.EventButtonClicked(TrackingManager.ClickElement.Leaderboard, TrackingManager.ClickButton.LeaderboardIcon, true);
		SelreniaTools.SetSorting(m_rtTopBreak.gameObject, "Popup", 101);

		StartCoroutine(LateStart());

		m_pGame.StopSample(WatchTimers.Context.Leaderboard); // Warning: if come from game over, the start is sample when opening game over !
	}


	protected override void OnDestroy()
	{
		// The removals are skipped when m_pGame was never set.
		if (m_pGame != null)
		{
			if (m_layoutCtrl != null)
			{
				m_layoutCtrl.RemoveLayoutReadyCallback(OnLayoutReady);
				m_layoutCtrl = null;
			}
			m_pGame.leaderboard.RemoveEventCallback(OnRankingEvent);
			m_pGame.onlineEvents.RemoveCallback(OnOnlineEvent);
		}

		base.OnDestroy();
	}



	PlayerRankModel.Type GetCurrentPlayerType()
	{
		// Treasure hunt overrides the view. Otherwise only the Friends view maps to Friend, and
		// World plus both reward views map to World.
		if (m_eMainLeaderboardType == PlayerRankModel.Type.TreasureHuntScore)
		{
			return PlayerRankModel.Type.TreasureHuntScore;
		}
		else
		{
			return (m_eView == ViewType.Friends) ? PlayerRankModel.Type.Friend : PlayerRankModel.Type.World;
		}
	}

	IEnumerator LateStart()
	{
		m_rtPlayers.gameObject.SetActive(true);
		// Waits for a vertical layout-ready callback and for the canvas and the scroll rect to be
		// active and enabled.
		while (!m_bIsLayoutReady || !m_canvas.isActiveAndEnabled || !m_srPlayers.isActiveAndEnabled)
		{
			yield return null;
		}

		yield return null; // Extra frame for items sizes

		Refresh(m_eMainLeaderboardType, true, false);

		ScrollToSelfPosition();

		// Set last, so OnScrollChanged ignores scroll changes raised while the first list is built
		// and positioned.
		m_bStarted = true;
	}

	void OnLayoutReady(bool bVertical)
	{
		// Only a vertical layout pass marks readiness, and the flag is never cleared.
		if (bVertical)
		{
			m_bIsLayoutReady = true;
		}
	}

	void OnRankingEvent(LeaderboardManager.Event eEvent, bool bError, object oData)
	{
		switch (eEvent)
		{
			case LeaderboardManager.Event.Refreshing:
				// Connection is assumed while a request runs. GetRanking then sets it from the
				// error flag and redraws from the current player type without a new request.
				m_bConnected = true;
				m_imgLoading.gameObject.SetActive(true);
				RefreshDisconnectedBanner();
				break;

			case LeaderboardManager.Event.GetRanking:
				m_bConnected = !bError;
				m_imgLoading.gameObject.SetActive(false);
				Refresh();
				break;

			case LeaderboardManager.Event.RefreshSelfName:
				RefreshSelfName((string)oData);
				break;
			
		}

		// Runs after every event, including ones not handled above.
		m_imgDisconnected.gameObject.SetActive(!m_bConnected);
	}

	void OnOnlineEvent(OnlineEventManager.EventData data)
	{
		if (data.eType != OnlineEventManager.EventType.LeaderBoard)
		{
			return;
		}

		// Outside Friends view, a stopped leaderboard event triggers a full world refresh. A
		// start, or a stop in Friends view, only updates the info text.
		if (m_eView != ViewType.Friends 
			&& data.eStatus == OnlineEventManager.EventStatus.Stopped)
		{
			OnWorld();
		}
		else if (data.eStatus == OnlineEventManager.EventStatus.Started || data.eStatus == OnlineEventManager.EventStatus.Stopped)
		{
			RefreshInfoText();
		}
	}


	void Refresh()
	{
		Refresh(GetCurrentPlayerType(), false, false);
	}

	void Refresh(PlayerRankModel.Type ePlayersType, bool bAskServerData, bool bTabClick)
	{
		LeaderboardManager leaderboard = m_pGame.leaderboard;
		bool bIsFriend = ePlayersType == PlayerRankModel.Type.Friend;

		// The view is chosen in this order: Friend type goes to Friends; WholeRewards stays as it
		// is; a disabled feature, no right to play or no items gives CompactRewards; anything else
		// is World.
		if (bIsFriend)
		{
			m_eView = ViewType.Friends;
		}
		else if (m_eView == ViewType.WholeRewards)
		{
			m_goTabs.SetActive(false);
		}
		else if (! m_pGame.HasLeaderBoardFeatureEnabled() || !leaderboard.bCanPlayWorldLeaderboard || !leaderboard.HasItems(m_eMainLeaderboardType))
		{
			m_eView = ViewType.CompactRewards;
		}
		else
		{
			m_eView = ViewType.World;
		}

		// WholeRewards is the only view that sends no tab click to tracking.
		if (m_eView != ViewType.WholeRewards)
		{
			TrackingManager.ClickButton eClickButon = bIsFriend ? TrackingManager.ClickButton.LeaderboardFriendTag : TrackingManager.ClickButton.LeaderboardWorldTag;
			m_pGame.tracking.EventButtonClicked(TrackingManager.ClickElement.Leaderboard, eClickButon, true);
		}
		if (bTabClick)
		{
			m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn);
		}



		if (m_eView == ViewType.Friends || m_eView == ViewType.World)
		{
			m_models = leaderboard.GetItems(ePlayersType, bAskServerData);
			if (m_eView == LeaderboardMenu.ViewType.World && (m_models == null || m_models.Length == 0)) // World has been forced for LB2=>LB1 but there is no LB1 score in the endtime range
			{
				m_eView = LeaderboardMenu.ViewType.CompactRewards; // Still in grace window
			}
		}
		else
		{
			m_models = null;
		}

		// m_models and m_eView must be final before these steps, because the layout, title, timer,
		// rewards, info text and list all read them.
		RefreshLayout();
		m_btnBack.gameObject.SetActive(m_eView == ViewType.WholeRewards);
		RefreshTitle();
		RefreshTimer();

		m_txtSubTitle.gameObject.SetActive(m_eView == ViewType.CompactRewards);
		RefreshRewardsButton();

		m_rewardsView.Enable(m_eView == ViewType.CompactRewards || m_eView == ViewType.WholeRewards);

		m_btnFacebook.gameObject.SetActive(bIsFriend);
		if (bIsFriend)
		{
			m_btnFacebook.Refresh();
		}

		// RefreshInfoText may call OnWorld and so run Refresh again. On that second pass its
		// stored flag is already true, so it does not loop.
		RefreshInfoText();

		FillList(bAskServerData);
		RefreshDisconnectedBanner();

		// The not-available overlay follows the tutorial unlock: solo unlock for friends, world
		// unlock for every other type.
		m_goNotAvailableRoot.SetActive(bIsFriend ? !m_pGame.tutoManager.bIsLeaderboardSoloUnlocked : !m_pGame.tutoManager.bIsLeaderboardWorldUnlocked);
	}

	void RefreshLayout()
	{ 
		// Tabs exist only when the main type is World and the view is not WholeRewards. Otherwise
		// the content takes the tall offset to fill the tab space.
		bool bhasTab = m_eMainLeaderboardType == PlayerRankModel.Type.World && m_eView != ViewType.WholeRewards;
		
		m_goTabs.SetActive(bhasTab);
		m_imgContentBkg.gameObject.SetActive(bhasTab);
		m_rtContent.offsetMax = bhasTab ? m_vContentDefaultOffsetMax : m_vContentTallOffsetMax;
	}

	void RefreshRewardsButton()
	{
		bool bActive = m_eView == ViewType.World;
		m_rtRewardsButton.gameObject.SetActive(bActive);

		if (bActive)
		{
			List<LeaderboardRewardModel> rewards = m_pGame.leaderboard.m_rewardInfos;
			// The button stays visible in World view but is made non-interactive at 0.35 alpha
			// when there are no reward infos or the feature is off.
			bool bEnable = rewards != null && rewards.Count > 0 && m_pGame.HasLeaderBoardFeatureEnabled();
			m_btnRewards.interactable = bEnable;
			m_btnRewards.GetComponent<CanvasGroup>().alpha = bEnable ? 1.0f : 0.35f;
		}
	}


	void FillList(bool bAskServerData)
	{
		m_rtPlayers.gameObject.SetActive(m_models != null && m_models.Length > 0);

		if (m_models != null)
		{
			// Sorting here makes array index + 1 the displayed rank for pooled and top-three rows.
			System.Array.Sort(m_models, PlayerRankModel.CompareHighScore);
		}

		// Order matters: old views are cleared, the pool and top three are rebuilt from the new
		// models, and the separator stays hidden until the player scrolls.
		ResetList();
		SetPlayersPosition();
		SetWorldPlayersBreak(false);

		StartCoroutine(RefreshBorderSize());
	}

	void ResetList()
	{
		// The pool is emptied on every refresh and set up again only for a non-empty model list,
		// so an empty or null list leaves it empty.
		m_scrollRectPool.Empty();
		for (int i = 0; i < m_prvTop3.Length;i++)
		{
			if (m_prvTop3[i] != null)
			{
				Destroy(m_prvTop3[i].gameObject);
				m_prvTop3[i] = null;
			}
		}

		if (m_models != null && m_models.Length > 0)
		{
			m_scrollRectPool.Init(this, GetItemPrefab().gameObject, m_models.Length);
		}
	}

	/// <summary>
	/// Row offsets build downward from 0 in World view only. Example with self at index 1: i=0
	/// moves to -94; at i=1 the self row is 104 tall, so m_fSelfHeight = |-94 - 104| = 198. When
	/// the local player is missing, m_fSelfHeight keeps its previous value.
	/// </summary>
	void SetPlayersPosition()
	{
		if (m_models == null)
		{
			return;
		}

		float fCurrentHeight = 0; // From 0 to -N
		PlayerRankView lbViewPrefab = GetItemPrefab();

		for (int i = 0; i < m_models.Length; i++)
		{
			float fItemHeight = 94;
			if (m_models[i].nUserId == m_pGame.network.nUserId)
			{
				fItemHeight += 10;
				m_fSelfHeight = Mathf.Abs(fCurrentHeight - fItemHeight);
			}

			if (m_eView == ViewType.World)
			{
				if (i < 3)
				{
					PlayerRankView prvPlayer = Instantiate(lbViewPrefab);
					RectTransform rtPlayer = prvPlayer.GetComponent<RectTransform>();

					// Parented to the scroll content's parent, so the top three stay fixed while
					// the pooled list scrolls under them.
					lwTools.SetParent(rtPlayer, m_srPlayers.content.parent, new Vector2(0, fCurrentHeight), Vector3.one);
					rtPlayer.sizeDelta = new Vector2(0, fItemHeight);
					fCurrentHeight -= fItemHeight;

					rtPlayer.GetComponent<RectTransformDisablerOnScroll>().scrollContainer = m_srPlayers;
					OnItemChangedPosition(rtPlayer, i);

					m_prvTop3[i] = prvPlayer;
				}
				else
				{
					if ( i == 3) // end of separation
					{
						// The separator sits at the top of rank 4, e.g. -282, or -292 when the
						// local player is in the top three.
						m_rtTopBreak.anchoredPosition = new Vector2(0, fCurrentHeight);
					}
					fCurrentHeight -= fItemHeight;
				}
			}
		}
	}

	void RefreshTitle()
	{
		string sTextId;
		switch (m_eView)
		{
			case ViewType.Friends: sTextId = m_friendsLeaderboardTitle; break;
			case ViewType.WholeRewards: sTextId = m_rewardsTitle; break;
			default: sTextId = m_worldLeaderboardTitle; break; // CompactRewards is also global
		}

		m_txtTitle.text = m_pGame.langManager.GetString(sTextId);
	}

	void RefreshTimer()
	{
		// The countdown is hidden for Friends, for a disabled feature and for treasure hunt.
		// Otherwise it counts to the current end if that is still ahead, then to the next start,
		// and is hidden when both have passed.
		if (m_eView == ViewType.Friends || !m_pGame.HasLeaderBoardFeatureEnabled() || m_eMainLeaderboardType == PlayerRankModel.Type.TreasureHuntScore)
		{
			m_timerTimeLeft.gameObject.SetActive(false);
		}
		else
		{
			LeaderboardManager leaderboard = m_pGame.leaderboard;
			uint nCurrentTimestamp = (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();
			if (leaderboard.nWorldLeaderboardEndTime > nCurrentTimestamp)
			{
				m_timerTimeLeft.gameObject.SetActive(true);
				m_timerTimeLeft.Init(leaderboard.nWorldLeaderboardEndTime, m_timeLeftMessage);
			}
			else if (leaderboard.nNextWorldLeaderboardStartTime > nCurrentTimestamp)
			{
				m_timerTimeLeft.gameObject.SetActive(true);
				m_timerTimeLeft.Init(leaderboard.nNextWorldLeaderboardStartTime, m_timeLeftNextLeaderboardMessage);
			}
			else
			{
				m_timerTimeLeft.gameObject.SetActive(false);
			}
		}
	}

	void SetWorldPlayersBreak(bool bActive)
	{
		m_rtTopBreak.gameObject.SetActive(bActive);
	}

	void RefreshInfoText()
	{
		// The previous flag is kept so that moving from not playable to playable while in
		// CompactRewards switches to World once. The flag starts true, so the first call never
		// switches.
		bool bIsPlayingInLeaderboard = m_bPlayingInLeaderboard;
		m_bPlayingInLeaderboard = false;

		// Normal msg
		string sMessage = string.Empty;
		if (!m_pGame.HasLeaderBoardFeatureEnabled())
		{
			sMessage = m_pGame.langManager.GetString(m_comingSoonMessage);
		}
		else
		{
			LeaderboardManager leaderboard = m_pGame.leaderboard;
			if (!m_pGame.network.bLoggedIn)
			{
				sMessage = m_pGame.langManager.GetString(m_onlineFeatureMessage);
			}
			else if (!leaderboard.bCanPlayWorldLeaderboard)
			{
				if (!m_pGame.tutoManager.bIsLeaderboardWorldUnlocked)
				{
					sMessage = m_pGame.langManager.GetString(m_notAllowedLeaderboardMessage);
					sMessage = sMessage.Replace("%VALUE%", "*TODO:new unlock condition*");
				}
				else
				{
					sMessage = m_pGame.langManager.GetString(m_noCurrentLeaderboardMessage);
				}
			}
			else if (!leaderboard.HasItems(m_eMainLeaderboardType))
			{
				// With no items and an end time already past but a next start still ahead, neither
				// branch sets text, so the info label stays hidden.
				uint nNow = (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();
				if (leaderboard.nWorldLeaderboardEndTime > nNow)
				{
					sMessage = m_pGame.langManager.GetString(m_noScoreLeaderboardMessage);
				}
				else if (leaderboard.nNextWorldLeaderboardStartTime <= nNow)
				{
					sMessage = m_pGame.langManager.GetString(m_noCurrentLeaderboardMessage);
				}
			}
			else
			{
				m_bPlayingInLeaderboard = true;

				if (!bIsPlayingInLeaderboard && m_eView == LeaderboardMenu.ViewType.CompactRewards)
				{
					OnWorld();
				}
			}
		}

		m_txtInfo.text = sMessage;
		// Shown only in World or CompactRewards, and only for a non-empty message.
		m_txtInfo.gameObject.SetActive((m_eView == ViewType.World || m_eView == ViewType.CompactRewards) && !string.IsNullOrEmpty(m_txtInfo.text));
	}

	void RefreshSelfName(string sName)
	{
		if (m_models != null)
		{
			// Only the first row matching the local user id is renamed. The top-three instances
			// and pooled views then re-read their names, the pooled ones through a call by method
			// name.
			for (int i = 0; i < m_models.Length; i++)
			{
				if (m_models[i].nUserId == m_pGame.network.nUserId)
				{
					m_models[i].sName = sName;
					break;
				}
			}
		}

		if (m_prvTop3 != null)
		{
			for (int i = 0; i < m_prvTop3.Length; i++)
			{
				if (m_prvTop3[i] != null)
				{
					m_prvTop3[i].RefreshName();
				}
			}
		}

		m_scrollRectPool.CallOnPool<PlayerRankView>("RefreshName");
	}


	IEnumerator RefreshBorderSize()
	{
		// An inactive scroll rect gets no resize. Otherwise one frame is skipped so the rect has
		// its laid-out height.
		if (m_srPlayers == null || !m_srPlayers.gameObject.activeInHierarchy)
		{
			yield break;
		}

		yield return null;

		float fHeight = 0;
		if (m_models != null)
		{
			// Example: 3 rows give 94 * 3 + 10 = 292. This is capped at the scroll rect height,
			// e.g. 600, and 30 is added, so the height is 322.
			fHeight = 94 * m_models.Length;
			fHeight += 10; // add for self separation
		}

		float fSrHeight = m_srPlayers.GetComponent<RectTransform>().rect.height;
		m_imgPlayersBorder.rectTransform.sizeDelta = new Vector2(30, (fHeight < fSrHeight ? fHeight : fSrHeight) + 30);
	}

	void RefreshDisconnectedBanner()
	{
		// The banner is shown only in World view while disconnected.
		m_cgDisconnectedBanner.gameObject.SetActive(!m_bConnected && m_eView == ViewType.World);
	}


	void ScrollToSelfPosition()
	{
		if (m_models == null)
		{
			return;
		}

		float fSelfPosition = -1.0f;
		for (int i = 0; i < m_models.Length; i++)
		{
			if (m_models[i].nUserId == m_pGame.network.nUserId)
			{
				// The offset is the local row's size times its index. Example with self at index
				// 10: 104 * 10 = 1040.
				fSelfPosition = GetItemSize(i) * i;

				// A local player in the top three of World view is already pinned on screen, so
				// the list simply goes to the top.
				if (m_eView == LeaderboardMenu.ViewType.World && i < 3)
				{
					m_srPlayers.verticalNormalizedPosition = 1.0f;
					return;
				}
				break;
			}
		}

		if (fSelfPosition == -1)
		{
			return;
		}

		float fsrHeight = m_srPlayers.GetComponent<RectTransform>().rect.height;
		float fContentHeight = m_srPlayers.content.rect.height;
		// Centres the row: content 2000 and viewport 600 with offset 1040 give (2000 - 1040 - 300)
		// / 1400 ≈ 0.47.
		m_srPlayers.verticalNormalizedPosition = (fContentHeight - fSelfPosition - fsrHeight * 0.5f) / (fContentHeight - fsrHeight);
	}

	PlayerRankView GetItemPrefab()
	{
		// The same prefab serves the top-three instances and the pooled items.
		return lwAssetHolder.GetArrayAssetElement<PlayerRankView>("Leaderboard", 0);
	}



	[SerializeField]
	GameObject m_goNotAvailableRoot = null;


	[Header("Header")]
	[SerializeField]                Button            m_btnBack            = null;
	[SerializeField]                Image             m_imgLoading         = null;
	[SerializeField]                Image             m_imgDisconnected    = null;
	[SerializeField]                TextMeshProUGUI   m_txtTitle           = null;
	[SerializeField]                CountdownTimer    m_timerTimeLeft      = null;
	[SerializeField]                GameObject        m_goTabs             = null;

	[Header("Content")]
	[SerializeField]				CanvasLayoutSelfController m_layoutCtrl= null;
	[SerializeField]				RectTransform		m_rtContent			= null;
	[SerializeField]				Image				m_imgContentBkg		= null;
	[SerializeField]                CanvasGroup			m_cgDisconnectedBanner= null;
	[SerializeField]                TextMeshProUGUI     m_txtSubTitle        = null;
	[SerializeField]				RectTransform       m_rtRewardsButton    = null;
	[SerializeField]				Button				m_btnRewards		 = null;
	[SerializeField]				RewardsMenu			m_rewardsView        = null;

	[SerializeField]                RectTransform       m_rtPlayers          = null;
	[SerializeField]                ScrollRect          m_srPlayers          = null;
	[SerializeField]                RectTransform       m_rtTopBreak        = null;
	[SerializeField]                Image               m_imgPlayersBorder   = null;
	[SerializeField]                TextMeshProUGUI     m_txtInfo            = null;

	[Header("Localization")]
	[SerializeField]                string m_worldLeaderboardTitle      = null;
	[SerializeField]                string m_friendsLeaderboardTitle    = null;
	[SerializeField]                string m_rewardsTitle               = null;
	[SerializeField]                string m_timeLeftMessage             = null;
	[SerializeField]                string m_timeLeftNextLeaderboardMessage = null;
	[SerializeField]				string m_comingSoonMessage			= null;
	[SerializeField]                string m_onlineFeatureMessage = null;
	[SerializeField]				string m_notAllowedLeaderboardMessage= null;
	[SerializeField]				string m_noCurrentLeaderboardMessage = null;
	[SerializeField]				string m_noScoreLeaderboardMessage	= null;


	PlayerRankModel.Type    m_eMainLeaderboardType  = PlayerRankModel.Type.World;
	enum ViewType { Friends, World, CompactRewards, WholeRewards }	// Last 2 cannot have Compact view on & off in same time for UI
	ViewType                m_eView                 = ViewType.World;

	PlayerRankModel[]       m_models          = null;
	/// <summary>
	/// Holds rank 1 to 3 instances in World view; ResetList destroys them and nulls their slots.
	/// </summary>
	PlayerRankView[]		m_prvTop3		  = new PlayerRankView[3];

	ScrollRectPoolExtension m_scrollRectPool;
	bool m_bStarted   = false;
	bool m_bIsLayoutReady = false;

	Vector2	m_vContentDefaultOffsetMax;
	Vector2	m_vContentTallOffsetMax;

	bool m_bConnected = true;
	bool m_bPlayingInLeaderboard = true;

	/// <summary>
	/// Distance from the list top to the bottom of the local row, set in SetPlayersPosition; -1
	/// until the local player is found.
	/// </summary>
	float m_fSelfHeight = -1;
}

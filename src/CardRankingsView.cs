/*
 * Shows the stats and friend ranking of one card. SetCard stores the card and a swipe layer, fills
 * two stats widgets from the card's level statistics, then builds the ranking list. Leaderboard
 * events, registered in Awake, rebuild the list or patch the local player's name. The drag
 * handlers hand horizontal drags to the swipe layer and lock vertical scrolling until the drag
 * ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class CardRankingsView : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
	// inspector serialized fields
	[SerializeField] private ScrollRect			m_scrollRect;
	[SerializeField] private Transform			m_rankListContent;
	[SerializeField] private ButtonFacebook		m_btnFacebook;
	[SerializeField] private Color				m_colGradient;
	[SerializeField] private GameObject			m_goInfoBanner;
	[SerializeField] private GameObject			m_goInfosBkg;
	[SerializeField] private TextMeshProUGUI	m_infoText;
	/// <summary>
	/// SetCard fills index 1 with the win ratio and session grid and index 2 with the average
	/// gauges; it never touches index 0.
	/// </summary>
	[SerializeField] private StatsItem[]		m_statsItems;

	// Localization
	[SerializeField, Header("Localization")] private string m_leaderboardConnectionMessage;
	[SerializeField] private string m_leaderboardNoScoreMessage;

	// events members
	private CardModel			m_cardModel;
	private PlayerRankModel[]	m_players;
	private PlayerRankView[]	m_playerRankViews;

	// internal
	private EventTrigger m_swipeDragLayer;

	private const float TOP_PADDING		= 0f;
	private const float BOTTOM_PADDING	= 50f;
	
	// init
	//-------------------------------------------------------------------------
	//
	public void SetCard(CardModel card, EventTrigger loseEventsCatcher) {
		m_cardModel = card;
		m_swipeDragLayer = loseEventsCatcher;

        LevelStatsData stats = card.levelStats;
        if(stats != null)
        {
			StatsParameters parameters = lwAssetHolder.GetArrayAssetElement<StatsParameters>("StatsParameters");

			float[] values = new float[3];
			// With no games played the ratio is 0 rather than a division by zero; 3 wins out of 4
			// games gives 0.75.
			float winRatio = stats.m_nPlayed > 0 ? ((float)stats.m_nWins / (float)stats.m_nPlayed) : 0f;
			values[0]=winRatio;
			values[1]= (float)stats.m_nPlayed;
			values[2]= stats.m_nScoreCumul;
			m_statsItems[1].Init(values, new float[] { values[1] });
			m_statsItems[1].Refresh(null, StatsMenu.StatsParts.WinRatioAndSessionGrid);

			float sessionCount = (float)stats.m_nPlayed;
			float[] rawValues = new float[4];
			values = new float[4];
			// No sessions: every gauge and raw value is zero.
			if (sessionCount == 0) {
				rawValues[0] = 0;
				values[0] = 0;
				rawValues[1] = 0;
				values[1] = 0;
				rawValues[2] = 0;
				values[2] = 0;
				rawValues[3] = 0;
				values[3] = 0;

			} else {
				rawValues[0] = (float)stats.m_nErrors / sessionCount;
				// Errors per session go through the configured curve, and the result is divided by
				// 5.
				float wisdom = parameters.m_wisdomCurve.Evaluate(rawValues[0])/5f;
				values[0] = wisdom;

				rawValues[1] = (float)((stats.m_fTotalGameTime)/sessionCount);
				float value = Mathf.Clamp(rawValues[1], parameters.m_vAvgTimeRange.x, parameters.m_vAvgTimeRange.y);
				// Inverted normalisation: a shorter average time fills more. With a range of 30 to
				// 90 and an average of 45, the gauge shows 1 - 15/60 = 0.75.
				values[1] = 1f-(value-parameters.m_vAvgTimeRange.x)/(parameters.m_vAvgTimeRange.y-parameters.m_vAvgTimeRange.x);

				rawValues[2] = (float)(stats.m_nColorChanges/sessionCount);
				value = Mathf.Clamp(rawValues[2], parameters.m_vAvgColorChangeRange.x, parameters.m_vAvgColorChangeRange.y);
				values[2] = 1f-(value-parameters.m_vAvgColorChangeRange.x)/(parameters.m_vAvgColorChangeRange.y-parameters.m_vAvgColorChangeRange.x);

				// Divides by moves rather than sessions, and is not inverted, so more cells
				// revealed per move fills more.
				rawValues[3] = (float)(stats.m_nRevealedCells)/(float)stats.m_nMoves;
				value = Mathf.Clamp(rawValues[3], parameters.m_vAvgCellsInOneMoveRange.x, parameters.m_vAvgCellsInOneMoveRange.y);
				values[3] = (value-parameters.m_vAvgCellsInOneMoveRange.x)/(parameters.m_vAvgCellsInOneMoveRange.y-parameters.m_vAvgCellsInOneMoveRange.x);
			}


			m_statsItems[2].Init(values, rawValues);
			m_statsItems[2].Refresh(null, StatsMenu.StatsParts.AveragesGauges);
        }
        else
        {
            // Without stats, every widget except index 0 is hidden.
            for (int i = 1; i < m_statsItems.Length; i++)
            {
                m_statsItems[i].gameObject.SetActive(false);
            }
        }

		// Passing true asks the leaderboard for fresh data as well as building from what it
		// returns now.
		FillList(true);
	}
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	#region Drag Functions

	//-------------------------------------------------------------------------
	//
	public void OnBeginDrag(PointerEventData eventData) {
		if (m_swipeDragLayer != null) {
			// Only a drag that starts mostly horizontal goes to the swipe layer. Turning vertical
			// scrolling off is also the flag OnDrag and OnEndDrag read to know a swipe is in
			// progress.
			if (Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y)) {
				m_swipeDragLayer.OnBeginDrag(eventData);
				m_scrollRect.vertical = false;
			}
		}
	}
	//
	public void OnDrag(PointerEventData eventData) {
		if (!m_scrollRect.vertical && m_swipeDragLayer != null) {
			m_swipeDragLayer.OnDrag(eventData);
		}
	}
	//
	public void OnEndDrag(PointerEventData eventData) {
		if (!m_scrollRect.vertical) {
			if (m_swipeDragLayer != null) {
				m_swipeDragLayer.OnEndDrag(eventData);
			}
			// Vertical scrolling comes back only at the end of a drag that was handed to the swipe
			// layer.
			m_scrollRect.vertical = true;
		}
	}
	#endregion
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	#region Unity API

	//-------------------------------------------------------------------------
	//
	void Awake() {
		// Removed in OnDestroy only while the singleton is still valid, which skips cleanup when
		// the singleton is already gone.
		lwSingletonMonoBehaviour<GameSingleton>.instance.leaderboard.AddEventCallback(OnRankingEvent);
	}
	// 
	void OnDestroy() {
		if (lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid()) {
			lwSingletonMonoBehaviour<GameSingleton>.instance.leaderboard.RemoveEventCallback(OnRankingEvent);
		}
	}
	#endregion
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	#region Event callbacks

	//-------------------------------------------------------------------------
	void OnRankingEvent(LeaderboardManager.Event eEvent, bool bError, object oData) {
		switch (eEvent) {
			case (LeaderboardManager.Event.Connected): {
				// Connected rebuilds with a refresh request; GetRanking rebuilds from the data
				// just received without asking again.
				FillList(true);
			} break;
			case (LeaderboardManager.Event.GetRanking): {
				FillList(false);
			} break;
			case (LeaderboardManager.Event.RefreshSelfName): {
				// Renames only the model entry; rows already built are not re-initialised here.
				RefreshSelfName((string)oData);
			} break;
		}
	}
	#endregion
	//-------------------------------------------------------------------------
	//
	//-------------------------------------------------------------------------
	#region Events private methods

	//-------------------------------------------------------------------------
	//
	void FillList(bool bRefresh) {
		bool bIsLogged = lwSingletonMonoBehaviour<GameSingleton>.instance.IsLoggedInWithFacebook();
		m_btnFacebook.gameObject.SetActive(!bIsLogged);
		uint nCardId = m_cardModel.GetId();
        // in case of friends only if you are logged and have score
        bool showInfoError = true;
        string infoLoc = string.Empty;
        if (!bIsLogged)
        {
            infoLoc = m_leaderboardConnectionMessage;
            showInfoError = false;
		}
        else if (m_cardModel.levelStats == null || m_cardModel.levelStats.m_nScoreBest == 0)
        {
            infoLoc = m_leaderboardNoScoreMessage;
            showInfoError = true;
		}
		// A null result means no data; the list is cleared and hidden, while the info banner logic
		// still runs.
		m_players = lwSingletonMonoBehaviour<GameSingleton>.instance.leaderboard.GetItems(PlayerRankModel.Type.Friend, nCardId, bRefresh);
		if (m_players != null) { // null player =  no internet, no error message
			// Destroys the rows from the previous build before the new array is sized.
			InitRankView(m_players.Length);
			// Sorted in place by this card's score, so the rank shown is the index plus one.
			PlayerRankModel.SortCardScore(m_players, nCardId);
			PlayerRankView prefab = GetItemPrefab();
			for (int i = 0; i < m_players.Length; i++) {
				m_playerRankViews[i] = GameObject.Instantiate<PlayerRankView>(prefab);
				LazyUITools.MakeNonLazy(m_playerRankViews[i].gameObject);
				m_playerRankViews[i].Init(m_players[i], i + 1, PlayerRankModel.Type.Friend, nCardId);
				// adjust element height
				var element = m_playerRankViews[i].gameObject.AddComponent<LayoutElement>();
				// Every row gets a fixed layout height of 94.
				element.preferredHeight = 94f;
				lwTools.SetParent(m_playerRankViews[i].transform, m_rankListContent, Vector3.zero, Vector3.one);
			}
		}
		else {
			InitRankView(0);
		}

        if (infoLoc == string.Empty)
        {
            m_goInfoBanner.SetActive(false);
        }
        else
        {
            m_goInfoBanner.SetActive(true);
            if (m_goInfosBkg != null)
            {
                m_goInfosBkg.SetActive(showInfoError);
            }
            if (m_infoText != null)
            {
                m_infoText.text = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager.GetString(infoLoc);
            }
        }
	}
	//
	void InitRankView(int nCount) {
		if (m_playerRankViews != null) {
			for (int i = 0; i < m_playerRankViews.Length; i++) {
				// Each previous row object is destroyed, and the old array slot is cleared.
				GameObject.Destroy(m_playerRankViews[i].gameObject);
				m_playerRankViews[i] = null;
			}
		}
		if (nCount == 0)
			m_playerRankViews = null;
		else
			m_playerRankViews = new PlayerRankView[nCount];
		// The list container is hidden whenever there are no rows.
		m_rankListContent.parent.gameObject.SetActive(nCount > 0);
	}
	//
	void RefreshSelfName(string sName) {
		if (m_players == null)
			return;
		for (int j = 0; j < m_players.Length; j++) {
			// Only the first entry matching the local user id is renamed.
			if (m_players[j].nUserId == lwSingletonMonoBehaviour<GameSingleton>.instance.network.nUserId) {
				m_players[j].sName = sName;
				break;
			}
		}
	}
	#endregion
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	#region Asset

	//-------------------------------------------------------------------------
	PlayerRankView GetItemPrefab() {
		return lwAssetHolder.GetArrayAssetElement<PlayerRankView>("Leaderboard");
	}
	#endregion
}

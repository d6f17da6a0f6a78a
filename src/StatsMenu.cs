/*
 * Builds the profile statistics page. Once the scroll layout reports a non-vertical ready state,
 * it instantiates one StatsItem per entry of m_partList, fills each with values computed from the
 * saved player stats, and plays their animations as they scroll into view. m_statsItems is
 * parallel to m_partList, and parts are matched by value with IndexOf and Contains, so each part
 * should appear only once in the list. OnScrollChanged queues visible waiting items in
 * m_statsToPlayList, and only the head of that queue plays; OnEndItemAnimation pops it and starts
 * the next, so the items animate one after another.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;


/// <summary>
/// 
/// Implement base class in a statmenu game object

// * KiviatDiagram : intellect, speed, mastery, endurance, wisdom
// * Grid & win ratio
// * Animated big values : grid played, total score, best score
// * Gauges avg: errors, time per grid, color changes, cells revealed per move
// * Gauges avg: bricks 
/// </summary>
public class StatsMenu : ProfileMenuChild
{
    // PUBLIC PARAMETERS
    public enum StatsParts
    {
        KiviatDiagram,
        WinRatioAndSessionGrid,
        BigValuesCounter,
        AveragesGauges,
        BricksGauges
    }

    [SerializeField]
    private Transform m_rectTransformParent;
    
    [SerializeField]
    private lwScrollRect m_scrollRect;

    [SerializeField]
    private CanvasLayoutSelfController m_layoutCtrl;

    [SerializeField]
    private TextMeshProUGUI m_skillRankText;

    [SerializeField]
    private string m_skillRankLocalizationKey;

    /// <summary>
    /// This order is the order in which items are created and the index used for m_statsItems; the
    /// enum value of each entry selects its prefab in MenuStatsParts.
    /// </summary>
    [HideInInspector]
    public List<StatsParts> m_partList = new List<StatsParts>()
    {
        StatsParts.KiviatDiagram,
        StatsParts.WinRatioAndSessionGrid,
        StatsParts.BigValuesCounter,
        StatsParts.AveragesGauges,
        StatsParts.BricksGauges
    };

    // PRIVATE PARAMETERS
    
    private float m_fDragOffset;
    /// <summary>
    /// Set once by OnLayoutReady and never cleared; it gates LateStart and OnScrollChanged.
    /// </summary>
    private bool m_bIsLayoutReady;
    private StatsItem[] m_statsItems;
    /// <summary>
    /// Parts that are visible and still waiting to animate, in the order they became visible; index
    /// 0 is the one allowed to play.
    /// </summary>
    private List<StatsParts> m_statsToPlayList;
    private RectTransform m_rtScroll;
    private StatsParameters m_statsParams;

    /// <summary>
    /// Ignores the user data; the page builds itself from the saved stats.
    /// </summary>
    override public void SetUserData(object userdata)
    {
        
    }


    protected override void Awake ()
    {
        base.Awake();

        m_statsToPlayList = new List<StatsParts>();
        m_statsParams = lwAssetHolder.GetArrayAssetElement<StatsParameters>("StatsParameters", 0);

        // The callback is removed in OnDestroy; only a non-vertical report marks the layout ready.
        m_layoutCtrl.AddLayoutReadyCallback(OnLayoutReady);
        m_rtScroll = m_scrollRect.GetComponent<RectTransform>();        

        // SET SKILL
        string skillText = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager.GetString(m_skillRankLocalizationKey);
        // The localized string is expected to contain a %VALUE% token; without one, the text is
        // shown unchanged.
        skillText = skillText.Replace("%VALUE%",  lwSingletonMonoBehaviour<GameSingleton>.instance.skillRankManager.GetCurrentSkill().ToString());

        m_skillRankText.text = skillText;
    }

    protected override void Start ()
    {
        base.Start();
        StartCoroutine(LateStart());
    }
    
    protected override void OnDestroy ()
    {
        base.OnDestroy();

        if(m_layoutCtrl != null)
        {
            m_layoutCtrl.RemoveLayoutReadyCallback(OnLayoutReady);
            m_layoutCtrl = null;
        }
    }

    private void OnLayoutReady (bool bVertical)
    {
        if(!bVertical)
            m_bIsLayoutReady = true;
    }

    private IEnumerator LateStart()
    {
        // Waits frame by frame until the layout is ready, then one more frame before building the
        // items.
        while(!m_bIsLayoutReady)
            yield return null;
        yield return null;      // Avoid 4 animations started at the same time

        InitParts();

        yield return null;

        // The first visibility check runs one frame after the items are created.
        OnScrollChanged();
    }

    private void InitParts()
    {
        // The separator prefab sits at index m_partList.Count, just after the part prefabs; with
        // the default five parts it is element 5.
        GameObject rootItemPrefab = lwAssetHolder.GetArrayAssetElement<GameObject>("MenuStatsParts", m_partList.Count);
        m_statsItems = new StatsItem[m_partList.Count];

        PlayerStatsData playerStatsData = lwSingletonMonoBehaviour<GameSingleton>.instance.save.m_playerStatsData;

        for(int i = 0; i < m_partList.Count; i++)
        {
            if(i != 0)  // Avoid Instantiate in case of the first item (cross animation)
            {
                // Separators fall between items (item, separator, item, and so on), with none
                // before the first.
                GameObject rootStatsItem = Instantiate(rootItemPrefab);
                lwTools.SetParent(rootStatsItem.transform, m_rectTransformParent, Vector3.zero, Vector3.one);
            }

            // The prefab is picked by the enum value, not by i, so a reordered m_partList still
            // loads the right prefab.
            m_statsItems[i] = Instantiate(lwAssetHolder.GetArrayAssetElement<StatsItem>("MenuStatsParts", (int)m_partList[i]));

            lwTools.SetParent(m_statsItems[i].transform, m_rectTransformParent, Vector3.zero, Vector3.one);

            float[] fValues, fTextValues;
            GetStatsValues(playerStatsData, m_partList[i], out fValues, out fTextValues);
            // The Kiviat and big-value parts pass null text values.
            m_statsItems[i].Init(fValues, fTextValues);
        }
    }

    /// <summary>
    /// Returns per-part arrays: fValues drives the graphs (raw counts for BigValuesCounter), and
    /// fTextValues holds raw figures for labels or stays null. Every ratio whose divisor is zero
    /// becomes 0.
    /// </summary>
    private void GetStatsValues(PlayerStatsData playerStatsData, StatsParts statsParts, out float[] fValues, out float[] fTextValues)
    {
        fTextValues     = null;
        fValues         = null;

        switch(statsParts)
        {
            // INTELLECT=0 / SPEED=1 / MASTERY=2 / ENDURANCE=3 / WISDOM=4 
            case StatsParts.KiviatDiagram:
                {
                    // Each axis is a raw ratio mapped through its curve, divided by 5 and floored
                    // at 0.1 so no axis collapses: a curve output of 2.5 gives 0.5, and an output
                    // of 0 gives 0.1.
                    fValues = new float[5];
                    // Intelect // Nb Grids won / Nb Grids played
                    float f1 = (playerStatsData.m_nGridsPlayed != 0) ? (float)playerStatsData.m_nGridsWin / playerStatsData.m_nGridsPlayed : 0;
                    f1 = m_statsParams.m_intellectCurve.Evaluate(f1) / 5f;
                    fValues[0] = Mathf.Max(0.1f, f1);

                    // Wisdom // Nb errors / Nb Grids played
                    float f4 = (playerStatsData.m_nGridsPlayed != 0) ? (float)playerStatsData.m_nErrorsCount / playerStatsData.m_nGridsPlayed : 0;
                    f4 = m_statsParams.m_wisdomCurve.Evaluate(f4) / 5f;
                    fValues[4] = Mathf.Max(0.1f, f4);
                    
                    // Endurance // Nb Grids played / Nb total of days playing
                    float f3 = (playerStatsData.m_nPlayedDayCount != 0) ? (float)playerStatsData.m_nGridsPlayed / playerStatsData.m_nPlayedDayCount : 0;
                    f3 = m_statsParams.m_enduranceCurve.Evaluate(f3) / 5f;
                    fValues[3] = Mathf.Max(0.1f, f3);

                    // Mastery // nThresholdCount
                    float f2 = (playerStatsData.m_nGridsPlayed != 0) ? (float)playerStatsData.m_nThresholdCount / playerStatsData.m_nGridsPlayed : 0;
                    f2 = m_statsParams.m_masteryCurve.Evaluate(f2) / 5f;
                    fValues[2] = Mathf.Max(0.1f, f2);

                    // Speed // nCellsRevealed / Total grid game time in seconds
                    float f5 = (playerStatsData.m_fTotalGridGameTime != 0) ? (float)(playerStatsData.m_nCellsRevealed / playerStatsData.m_fTotalGridGameTime) : 0;
                    f5 = m_statsParams.m_speedCurve.Evaluate(f5) / 5f;
                    fValues[1] = Mathf.Max(0.1f, f5);
                    break;
                }
            case StatsParts.WinRatioAndSessionGrid:
                {
                    fValues = new float[2];
                    fTextValues = new float[1];

                    fValues[0] = (playerStatsData.m_nGridsPlayed != 0) ? (float)playerStatsData.m_nGridsWin / playerStatsData.m_nGridsPlayed : 0;           // Win Ratio

                    fTextValues[0] = (playerStatsData.m_nSessionPlayed != 0) ? (float)playerStatsData.m_nGridsPlayed / playerStatsData.m_nSessionPlayed : 0;   // Grid per session

                    // Uses the endurance curve on grids per session, then maps 0–1 onto 0.5–1, so
                    // a curve output of 2.5 gives 0.5 and then 0.75.
                    fValues[1] = m_statsParams.m_enduranceCurve.Evaluate(fTextValues[0]) / 5f;       // Grid per session ratio to display
                    fValues[1] = 0.5f + fValues[1] * 0.5f;      // But keep this image filled at least half (for alignment with others)
                    break;
                }
            case StatsParts.BigValuesCounter:
                {
                    CardModel pHighScoreModel = lwSingletonMonoBehaviour<GameSingleton>.instance.cardManager.GetHighScore();
                    fValues = new float[3];
                    fValues[0] = playerStatsData.m_nGridsPlayed;
                    fValues[1] = playerStatsData.m_nTotalScore;
                    // The best score comes from the high-score card; with no card it is 0.
                    fValues[2] = (pHighScoreModel != null) ? pHighScoreModel.levelStats.m_nScoreBest : 0;
                    break;
                }
            case StatsParts.AveragesGauges:
                {
                    fValues = new float[4];
                    fTextValues = new float[4];

                    // WISDOM           // Nb errors / Nb Grids played
                    fTextValues[0] = (playerStatsData.m_nGridsPlayed != 0) ? (float)playerStatsData.m_nErrorsCount / playerStatsData.m_nGridsPlayed : 0;
                    float f1 = m_statsParams.m_wisdomCurve.Evaluate(fTextValues[0]) / 5f;
                    fValues[0] = f1;

                    // TIME PER LEVEL   // total game time / nb grids played
                    fTextValues[1] = (playerStatsData.m_nGridsPlayed != 0) ? (float)(playerStatsData.m_fTotalGridGameTime / playerStatsData.m_nGridsPlayed) : 0;
                    // The time and colour-change gauges are inverted so that lower averages fill
                    // more: with a range of 30–120 and an average of 60, the gauge is 1 - 30/90 ≈
                    // 0.67, and any average at or below 30 fills fully.
                    float fClampedTimePerLevel = Mathf.Clamp(fTextValues[1], m_statsParams.m_vAvgTimeRange.x, m_statsParams.m_vAvgTimeRange.y);
                    fValues[1] = 1f - (fClampedTimePerLevel - m_statsParams.m_vAvgTimeRange.x) / (m_statsParams.m_vAvgTimeRange.y - m_statsParams.m_vAvgTimeRange.x);

                    // COLOR CHANGE     // color change count / nb grids played
                    fTextValues[2] = (playerStatsData.m_nGridsPlayed != 0) ? (float)playerStatsData.m_nColorChange / playerStatsData.m_nGridsPlayed : 0;
                    float fClampedColorChange = Mathf.Clamp(fTextValues[2], m_statsParams.m_vAvgColorChangeRange.x, m_statsParams.m_vAvgColorChangeRange.y);
                    fValues[2] = 1f - (fClampedColorChange - m_statsParams.m_vAvgColorChangeRange.x) / (m_statsParams.m_vAvgColorChangeRange.y - m_statsParams.m_vAvgColorChangeRange.x);

                    // CELL REVEAL PER MOVE     // reveal cells / total moves
                    fTextValues[3] = (playerStatsData.m_nMoves != 0) ? (float)playerStatsData.m_nCellsRevealed / playerStatsData.m_nMoves : 0;
                    float fClampedCellReveal = Mathf.Clamp(fTextValues[3], m_statsParams.m_vAvgCellsInOneMoveRange.x, m_statsParams.m_vAvgCellsInOneMoveRange.y);
                    // Cells per move is not inverted: more cells per move fills more.
                    fValues[3] = (fClampedCellReveal - m_statsParams.m_vAvgCellsInOneMoveRange.x) / (m_statsParams.m_vAvgCellsInOneMoveRange.y - m_statsParams.m_vAvgCellsInOneMoveRange.x);

                    break;
                }
            case StatsParts.BricksGauges:
                {
                    int nValuesCount = playerStatsData.m_nGridWithBricks.Length - 1;        // -1 => exclude 0 bricks, 100% grids

                    fTextValues = new float[nValuesCount];
                    fValues = new float[nValuesCount];
                    
                    // Holds the largest bucket count rather than a sum, so the biggest bar is
                    // always full: counts 4, 8 and 2 become 0.5, 1 and 0.25.
                    float fTotalBricks = 0;

                    for (int i = 0; i < nValuesCount; i++)
                    {
                        fTextValues[i] = playerStatsData.m_nGridWithBricks[i];
                        if (fTextValues[i] > fTotalBricks)
                            fTotalBricks = fTextValues[i];
                    }

                    for(int i=0;i < nValuesCount;i++)
                        fValues[i] = (fTotalBricks > 0) ? fTextValues[i] / fTotalBricks : 0f;

                    break;
                }
        }
    }

    public void OnScrollChanged()
    {
        // Does nothing before the layout is ready or before InitParts has built the items.
        if(!m_bIsLayoutReady)
            return;

        if(m_statsItems != null)
        {
            bool bCheckForAnimation = false;
            for (int i = 0; i < m_statsItems.Length; i++)
            {
                // Only waiting items are queued or dequeued; the others are left as they are.
                if(m_statsItems[i].animState == StatsItem.AnimState.wait)
                {
                    bCheckForAnimation = true;
                    bool bIsVisible = m_statsItems[i].CheckClipping(m_rtScroll);
                    StatsParts statsItem = m_partList[i];
                    if(bIsVisible)
                    {
                        if(!m_statsToPlayList.Contains(statsItem))
                            m_statsToPlayList.Add(statsItem);
                    }
                    else
                    {
                        // Scrolling a waiting item out of view drops it from the queue, so it
                        // plays the next time it becomes visible.
                        if(m_statsToPlayList.Contains(statsItem))
                            m_statsToPlayList.Remove(statsItem);
                    }
                }
            }

            if(bCheckForAnimation)
                CheckIfAnimationToPlay();
        }
    }

    private void CheckIfAnimationToPlay()
    {
        if(m_statsToPlayList.Count > 0)
        {
            // Maps the queued part back to its item index and plays it only if it is still
            // waiting, so a call while the head is animating does nothing.
            int i = m_partList.IndexOf(m_statsToPlayList[0]);
            if(m_statsItems[i].animState == StatsItem.AnimState.wait)
                m_statsItems[i].Refresh(OnEndItemAnimation, m_statsToPlayList[0]);
        }
    }

    private void OnEndItemAnimation(StatsParts statsParts)
    {
        // Only the end of the head item advances the queue; any other index leaves the queue
        // unchanged.
        int i = m_statsToPlayList.IndexOf(statsParts);
        if(i == 0)
        {
            m_statsToPlayList.RemoveAt(0);
            CheckIfAnimationToPlay();
        }
    }

}

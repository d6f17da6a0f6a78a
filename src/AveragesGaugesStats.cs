/*
 * Fills four average gauges and their numeric labels, animating them one after another from zero
 * to the values in the inherited m_fGraphsValues and m_fTextsValues arrays. Awake first shows
 * every gauge at zero. RefreshSubRoutine then gives each gauge m_fAnimTime of real time, shapes
 * its progress with GetCurveCoeff and passes the ratio to SetAverageValue.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class AveragesGaugesStats : StatsItem
{
    public enum AverageEnum
    {
        /// <summary>
        /// Each value is also the index into m_AvgTexts, m_AvgImages and the inherited value
        /// arrays, so the enum order must match the arrays' order.
        /// </summary>
        AvgErrors = 0,
        AvgTime,
        AvgColorChange,
        AvgCellsInMove,
    }

    private const int AVG_GAUGE_COUNT   = 4;

    public TextMeshProUGUI[] m_AvgTexts = new TextMeshProUGUI[AVG_GAUGE_COUNT];
    public Image[] m_AvgImages = new Image[AVG_GAUGE_COUNT];
    public float m_fAnimTime = 1f;
    
    protected override void Awake()
    {
        base.Awake();
        for (int i = 0; i < AVG_GAUGE_COUNT; ++i)
        {
            SetAverageValue(0f, (AverageEnum)i);
        }
    }

    protected override IEnumerator RefreshSubRoutine()
    {
        int nAvgIndex        = 0;
        while(nAvgIndex < AVG_GAUGE_COUNT)
        {
            AverageEnum avgEnum          = (AverageEnum)nAvgIndex;
            // Real time keeps the animation moving even while Time.timeScale is zero.
            float       fStartTime        = Time.realtimeSinceStartup;
            bool        bAnimPlaying      = true;

            while(bAnimPlaying)
            {
                float fElapsedTime  = Time.realtimeSinceStartup - fStartTime;
                if (fElapsedTime < m_fAnimTime)
                {
                    float fCoeff        = fElapsedTime / m_fAnimTime;
                    fCoeff              = GetCurveCoeff(fCoeff);
                    SetAverageValue(fCoeff, avgEnum);

                    yield return null;
                }
                else 
                {
                    // The last frame of each gauge is set to ratio 1, so the exact value is shown
                    // however far the previous frame fell short.
                    SetAverageValue(1f, avgEnum);
                    bAnimPlaying        = false;

                    yield return null;
                }
            }

            ++nAvgIndex;
        }
    }

    private void SetAverageValue(float fRatio, AverageEnum avgEnum)
    {
        int nAvgIndex = (int)avgEnum;

        float fGaugeValue   = 0f;
        float fTextValue    = 0f;

        // With no values yet, or an index past the array end, the gauge and text show 0. Example:
        // ratio 0.5, graph value 0.8 and text value 3.2 give fill 0.4 and text "1.60".
        if (m_fGraphsValues != null && m_fGraphsValues.Length > nAvgIndex)
        {
            fGaugeValue         = fRatio * m_fGraphsValues[nAvgIndex];
            fTextValue          = fRatio * m_fTextsValues[nAvgIndex];
        }

        m_AvgImages[nAvgIndex].fillAmount   = fGaugeValue;
        m_AvgTexts[nAvgIndex].text          = fTextValue.ToString("F2");
    }
}

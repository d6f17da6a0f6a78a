/*
 * Animates brickCount - 1 bar gauges, growing each bar's vertical scale and its integer label from
 * zero to the inherited m_fGraphsValues and m_fTextsValues entries. Awake shows every bar at zero.
 * RefreshSubRoutine animates the bars one after another, each over m_fAnimTime of real time and
 * eased by GetCurveCoeff.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class BricksGaugesStats : StatsItem
{
    /// <summary>
    /// BRICK_COUNT bounds both loops and has to equal the length of both inspector arrays below.
    /// </summary>
    readonly int BRICK_COUNT = GameEnums.brickCount - 1;    

    public TextMeshProUGUI[] m_bricksTexts = new TextMeshProUGUI[GameEnums.brickCount-1];
    public Image[] m_brickImages = new Image[GameEnums.brickCount-1];
    public float m_fAnimTime = 1f;

    protected override void Awake()
    {
        base.Awake();
        for (int i = 0; i < BRICK_COUNT; ++i)
        {
            SetBrickValue(0f, i);
        }
    }

    protected override IEnumerator RefreshSubRoutine()
    {
        int nBrickIndex       = 0;
        while(nBrickIndex < BRICK_COUNT)
        {
            float   fStartTime      = Time.realtimeSinceStartup;
            bool    bAnimPlaying    = true;

            while(bAnimPlaying)
            {
                float fElapsedTime  = Time.realtimeSinceStartup - fStartTime;
                if (fElapsedTime < m_fAnimTime)
                {
                    float fCoeff        = fElapsedTime / m_fAnimTime;
                    fCoeff              = GetCurveCoeff(fCoeff);
                    SetBrickValue(fCoeff, nBrickIndex);

                    yield return null;
                }
                else 
                {
                    SetBrickValue(1f, nBrickIndex);
                    bAnimPlaying    = false;

                    yield return null;
                }
            }

            ++nBrickIndex;
        }
    }

    private void SetBrickValue(float fRatio, int nBrickId)
    {
        float fGaugeValue   = 0f;
        float fTextValue    = 0f;
        
        if (m_fGraphsValues != null && m_fGraphsValues.Length > nBrickId)
        {
            fGaugeValue         = fRatio * m_fGraphsValues[nBrickId];
            fTextValue          = fRatio * m_fTextsValues[nBrickId];
        }

        // Bar height is set through localScale.y, so a graph value of 0.5 draws the bar at half
        // its height.
        m_brickImages[nBrickId].rectTransform.localScale    = new Vector3(1f, fGaugeValue, 1f);
        // The label is truncated, so ratio 0.5 on a text value of 7 shows "3".
        m_bricksTexts[nBrickId].text                        = ((int)fTextValue).ToString();
    }
}

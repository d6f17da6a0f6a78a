/*
 * Stats panel that animates a win/lose ratio and a grids-per-session bar. RefreshSubRoutine waits
 * a frame, grows the win and lose values over m_fWinRatioTime, then grows the bar and its label
 * over m_fGridsBySessionTime, using real time so time scale does not affect it. Graph value 0 is
 * the win share, graph value 1 the bar height and text value 0 the label.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;

public class WinRatioStats : StatsItem
{
    public TextMeshProUGUI  m_winRatioText;
    public TextMeshProUGUI  m_loseRatioText;
    public TextMeshProUGUI  m_GridsPerSessionText;
    public Image            m_loseImage;
    public Image            m_winImage;
    public Image            m_gridsPerSessionImage;

    [SerializeField]
    private AnimationCurve  m_gridBySessionCurve;

    public float m_fWinRatioTime = 1f;
    public float m_fGridsBySessionTime = 1f;

    protected override void Awake()
    {
        base.Awake();

        // Starts from empty gauges and a 0.0 label so the animation grows from zero.
        SetWinLoseRatio(0, 0);
        SetGridsPerSession(0, 0);
    }

    protected override IEnumerator RefreshSubRoutine()
    {
        yield return null;

        // STEP ONE WIN/LOSE RATIO ANIMATION
        float fStartTime = Time.realtimeSinceStartup;
        float fWin = m_fGraphsValues[0];
        float fLose = 1f - fWin;
        bool bWinRatioAnimPlaying = true;

        while (bWinRatioAnimPlaying)
        {
            float fElapsedTime = Time.realtimeSinceStartup - fStartTime;
            // The last pass sets the exact targets, so the end state does not depend on frame
            // timing.
            if (fElapsedTime < m_fWinRatioTime)
            {
                float fCoeff = fElapsedTime / m_fWinRatioTime;
                fCoeff = GetCurveCoeff(fCoeff, null);
                SetWinLoseRatio(fCoeff * fWin, fCoeff * fLose);
                yield return null;
            }
            else
            {
                SetWinLoseRatio(fWin, fLose);
                bWinRatioAnimPlaying = false;
            }
        }

        // STEP TWO : GRIDS SESSIONS RATIO
        fStartTime = Time.realtimeSinceStartup;
        bool bGridsBySessionAnimPlaying = true;

        while (bGridsBySessionAnimPlaying)
        {
            float fElapsedTime = Time.realtimeSinceStartup - fStartTime;
            if (fElapsedTime < m_fGridsBySessionTime)
            {
                float fCoeff = fElapsedTime / m_fGridsBySessionTime;
                fCoeff = GetCurveCoeff(fCoeff, m_gridBySessionCurve);

                SetGridsPerSession(fCoeff * m_fGraphsValues[1], fCoeff * m_fTextsValues[0]);
                yield return null;
            }
            else
            {
                SetGridsPerSession(m_fGraphsValues[1], m_fTextsValues[0]);
                bGridsBySessionAnimPlaying = false;
            }
        }
    }

    private void SetWinLoseRatio(float fWin, float fLose)
    {
        // Percentages are truncated, so they can sum to less than 100: 0.735 and 0.265 show as 73
        // % and 26 %.
        m_winRatioText.text = ((int)(fWin * 100f)).ToString() + " %";
        m_loseRatioText.text = ((int)(fLose * 100f)).ToString() + " %";
        m_loseImage.fillAmount = fLose;
        m_winImage.fillAmount = fWin;
    }

    private void SetGridsPerSession(float fGrids, float fText)
    {
        // Scales the bar's Y axis so that 1 is full height; the label shows one decimal, for
        // example 3.46 as 3.5.
        m_gridsPerSessionImage.transform.localScale = new Vector3(1f, fGrids, 1f);
        m_GridsPerSessionText.text = fText.ToString("F1");
    }

}

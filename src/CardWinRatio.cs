using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/* Inherits the all functions of StatsItem
 * It displays:
 *  Percentage of the win:  WinRatio
 *  Percentage of the loses:  LoseRatio
 *  As diagram:
 *      LoseImage:  ratio is set as fill amount of an image
 *                  this is located behind the winImage, so it is visible first
 *      WinImage:   ratio is set as fill amount of an image
 *                  this is located above the loseImage, so it holds it
 */
public class CardWinRatio : StatsItem
{

    public TextMeshProUGUI
        m_winRatioText,
        m_loseRatioText,
        m_playedGameText,
        m_totalScoreText;

    public Image
        m_loseImage,
        m_winImage;

    public float
        m_fWinRatioTime = 1,
        m_fGridsBySessionTime = 1;

    protected override void Awake()
    {
        base.Awake();

        SetWinLoseRatio(0, 0);

        m_playedGameText.text = string.Empty;
        m_totalScoreText.text = string.Empty;
    }

    protected override IEnumerator RefreshSubRoutine()
    {
        int nPlayedGridsCount = (int)m_fGraphsValues[1];
        m_playedGameText.text = nPlayedGridsCount.ToString();
        m_totalScoreText.text = ((int)m_fGraphsValues[2]).ToString();

        yield return null;

        // The lose share is only the complement of the win share when at least one game was
        // played; with zero games both bars and texts stay at 0 instead of showing a 100 % loss.
        float
            fWin = m_fGraphsValues[0],
            fLose = nPlayedGridsCount > 0 ? 1 - fWin : 0,
            fStartTime = Time.realtimeSinceStartup;

        bool bWinRatioAnimPlaying = true;
        while (bWinRatioAnimPlaying)
        {
            // Real time is used, so the animation still runs when Time.timeScale is 0, for example
            // while the game is paused.
            float fElapsedTime = Time.realtimeSinceStartup - fStartTime;
            if (fElapsedTime < m_fWinRatioTime)
            {
                float fCoeff = (fElapsedTime) / m_fWinRatioTime;

                fCoeff = GetCurveCoeff(fCoeff, null);
                SetWinLoseRatio(fCoeff * fWin, fCoeff * fLose);
                yield return null;
            }
            else
            {
                // The last step writes the exact target values, since the final frame inside the
                // loop stops short of a coefficient of 1.
                SetWinLoseRatio(fWin, fLose);
                bWinRatioAnimPlaying = false;
            }
        }
    }

    private void SetWinLoseRatio(float fWin, float fLose)
    {
        // Casting truncates rather than rounds, so 0.999 displays as 99 %.
        m_winRatioText.text = ((int)(fWin * 100)).ToString() + " %";
        m_loseRatioText.text = ((int)(fLose * 100)).ToString() + " %";

        m_loseImage.fillAmount = fLose;
        m_winImage.fillAmount = fWin;
    }
}

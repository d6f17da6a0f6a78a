/*
 * Animates one decimal digit as a strip of two texts on a moving root. Scroll moves the root at
 * constant speed and wraps it back by one digit height each time it passes, updating the shown
 * digits as it goes. At the end it snaps to the target digit. Init must set the digit's place
 * first.
 */
using UnityEngine;
using System.Collections;

using TMPro;

public class DigitScroller : MonoBehaviour
{
    private const float ROOT_Y_OFFSET = 3f;
    private const float DIGIT_DISTANCE = 41f;

    [SerializeField]
    private RectTransform m_rtRoot;

    [SerializeField]
    private TextMeshProUGUI m_txtTopDigit;
    [SerializeField]
    private TextMeshProUGUI m_txtBottomDigit;

    /// <summary>
    /// The place value is 10 to this power; for example, index 1 is the tens digit.
    /// </summary>
    private int m_nDigitIndex = -1;

    public void Init(int nDigitIndex, int nDigit)
    {
        m_nDigitIndex = nDigitIndex;
        m_txtBottomDigit.text = nDigit.ToString();
    }

    public IEnumerator Scroll( int nPrevNumber, int nTargetNumber, float fDuration)
    {
        int nDenominator = SelreniaTools.IntPow(10, m_nDigitIndex);
        // The integer difference of both numbers truncated to this place sets the speed. For the
        // tens digit going from 120 to 150 over 1 second: (12 - 15) / 1 * 41 = -123 px/s, moving
        // down. With a duration of 0 the loop below never runs.
        float fPxPerSec = (nPrevNumber / nDenominator - nTargetNumber / nDenominator) / fDuration * DIGIT_DISTANCE;

        int nStartDigit = GetNumberDigit(nPrevNumber);
        int nEndDigit = GetNumberDigit(nTargetNumber);

        int nCurrentDigit = nStartDigit;

        float fStartTime = Time.time;
        while (Time.time < fStartTime + fDuration)
        {
            float fOffset = fPxPerSec * Time.deltaTime;
            m_rtRoot.anchoredPosition += new Vector2(0, fOffset);            
            // Counts whole digit heights moved past the rest offset; truncation toward zero
            // handles both directions.
            int nLoops = (int)((m_rtRoot.anchoredPosition.y - ROOT_Y_OFFSET) / DIGIT_DISTANCE);
            if (nLoops != 0)
            {
                m_rtRoot.anchoredPosition += new Vector2(0, -DIGIT_DISTANCE * nLoops);
            }

            // C# % keeps the sign, so 10 is added before the second % to wrap below 0 back to 9.
            nCurrentDigit = ((nCurrentDigit - nLoops) % 10 + 10) % 10;
            m_txtBottomDigit.text = nCurrentDigit.ToString();
            m_txtTopDigit.text = ((nCurrentDigit + 1) % 10).ToString();

            yield return null;
        }
        
        // Back to the rest offset; the bottom text then shows the exact final digit, even if speed
        // and frame time drifted.
        m_rtRoot.anchoredPosition = new Vector2(0, ROOT_Y_OFFSET);

        m_txtBottomDigit.text = nEndDigit.ToString();
    }

    private int GetNumberDigit(int nNumber)
    {
        // For 4721 at index 1: 4721 / 10 = 472, and 472 % 10 = 2.
        return nNumber / SelreniaTools.IntPow(10, m_nDigitIndex) % 10;
    }
}

/*
 * Displays a number as a row of DigitScroller instances, with index 0 as the units digit placed
 * rightmost, under a generated parent rect that is re-centered as digits are added. Init builds
 * the digits on the first call and snaps existing ones to a new value on later calls. Scroll
 * animates every needed digit toward a target, creating digits when the larger number needs more
 * places, and can call back after the duration.
 */
using UnityEngine;
using System.Collections.Generic;

public class NumberScroller : MonoBehaviour
{
    [SerializeField]
    private float m_fDigitSpacing = 32f;

    private List<DigitScroller> m_digits;

    private RectTransform m_rtDigitsParent = null;

    public void Init(int nNumber)
    {
        if (m_digits == null)
            m_digits = new List<DigitScroller>();

        if (m_rtDigitsParent == null)
        {
            GameObject go = new GameObject("DigitParent");
            m_rtDigitsParent = go.AddComponent<RectTransform>();
            lwTools.SetParent(m_rtDigitsParent, transform, Vector2.zero, Vector3.one);
        }

        if (m_digits.Count > 0)
        {
            // A zero-duration scroll from n-1 to n snaps the digits of n without animating.
            Scroll(nNumber - 1, nNumber, 0f);

            // Digits above the new number's length are set as well.
            int nCovered = 0;
            // Counts decimal places; for example, 305 gives 3, and digits above that are snapped
            // to n as well.
            for (int n = nNumber; n > 0; n /= 10)
                nCovered++;
            for (int i = nCovered; i < m_digits.Count; i++)
                StartCoroutine(m_digits[i].Scroll(nNumber - 1, nNumber, 0f));
        }
        else
        {
            // Adds digits from the units digit upward; 305 adds 5, 0 and 3. A first call with 0
            // creates no digits.
            while (nNumber > 0)
            {
                AddDigit(m_digits.Count, nNumber % 10);

                nNumber /= 10;
            }
        }
    }

    public void Scroll(int nPrevNumber, int nTargetNumber, float fDuration, System.Action cbkEnd = null)
    {
        // Equal values call back immediately and change nothing.
        if (nPrevNumber == nTargetNumber)
        {
            if (cbkEnd != null)
                cbkEnd();
            return;
        }

        // Using the larger value makes sure enough digits exist: 99 to 100 needs 3. Digits beyond
        // that count are not scrolled.
        int nGreatest = Mathf.Max(nPrevNumber, nTargetNumber);

        int nDigitIndex = 0;
        while (nGreatest > 0)
        {
            if (nDigitIndex >= m_digits.Count)
            {
                AddDigit(m_digits.Count, nGreatest % 10);
            }

            StartCoroutine(m_digits[nDigitIndex].Scroll(nPrevNumber, nTargetNumber, fDuration));

            nGreatest /= 10;
            nDigitIndex++;
        }

        if (cbkEnd != null)
            StartCoroutine(SelreniaTools.Delay(fDuration, cbkEnd));
    }

    private void AddDigit(int nDigitIndex, int nDigit)
    {
        DigitScroller newDigit = Instantiate<DigitScroller>(lwAssetHolder.GetArrayAssetElement<DigitScroller>("MenuMisc", 1));
        newDigit.Init(nDigitIndex, nDigit);
        // Each digit sits fDigitSpacing further left than the previous one.
        lwTools.SetParent(newDigit.GetComponent<RectTransform>(), m_rtDigitsParent, new Vector2(-m_fDigitSpacing * nDigitIndex, 0), Vector3.one);
        // Uses the count before the new digit is added. With the third digit (count 2), the parent
        // moves to 32, centering digits at 0, -32 and -64.
        m_rtDigitsParent.anchoredPosition = new Vector2(m_digits.Count * m_fDigitSpacing * 0.5f, 0);

        m_digits.Add(newDigit);
    }
}

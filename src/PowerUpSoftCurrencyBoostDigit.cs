/*
 * One digit of a rolling counter. The current text scrolls from the center slot to the out slot
 * while the next text scrolls from the in slot to the center, over the requested duration. Animate
 * resets both texts to their starting positions on every call. Awake caches the Animator that
 * EndAnimation triggers.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class PowerUpSoftCurrencyBoostDigit : MonoBehaviour
{

    [SerializeField]
    private TextMeshProUGUI m_currentText;
    [SerializeField]
    private TextMeshProUGUI m_nextText;
    [SerializeField]
    private RectTransform m_currentTextPosition;
    [SerializeField]
    private RectTransform m_inTextPosition;
    [SerializeField]
    private RectTransform m_outTextPosition;

    private Animator m_animator;

    private static readonly int ms_endCountdownAnimationTrigger = Animator.StringToHash("OnEndCountdown");

    public void Init(string currentText)
    {
        m_currentText.text = currentText;
        m_currentText.transform.position = m_currentTextPosition.position;
        m_nextText.text = string.Empty;
        m_nextText.transform.position = m_inTextPosition.position;
    }

    public void Animate(string currentText, string nextText, float requestedDuration)
    {
        m_currentText.text = currentText;
        m_currentText.transform.position = m_currentTextPosition.position;
        m_nextText.text = nextText;
        m_nextText.transform.position = m_inTextPosition.position;

        // When both strings match, nothing moves: the current text stays centered and the next
        // text waits at the in slot.
        if (currentText != nextText)
            StartCoroutine(DoAnimation(requestedDuration));
    }

    public void EndAnimation()
    {
        m_animator.SetTrigger(ms_endCountdownAnimationTrigger);
    }

    private void Awake()
    {
        m_animator = GetComponent<Animator>();
    }

    IEnumerator DoAnimation(float duration)
    {

        float elapsedTime = 0.0f;
        while (elapsedTime < duration)
        {
            // Progress is elapsed time over duration; at 0.25 seconds of a 0.5-second run, both
            // texts are halfway. A duration of zero or less skips the loop and goes straight to
            // the final positions.
            float t = Mathf.Clamp01(elapsedTime / duration);

            m_currentText.transform.position = Vector3.Lerp(m_currentTextPosition.position, m_outTextPosition.position, t);
            m_nextText.transform.position = Vector3.Lerp(m_inTextPosition.position, m_currentTextPosition.position, t);

            yield return null; // wait next frame
            // Elapsed time grows only after the yield, so the first frame shows the starting
            // positions.
            elapsedTime += Time.deltaTime;
        }

        // The loop exits before progress reaches 1, so the final positions are set exactly here.
        m_currentText.transform.position = m_outTextPosition.position;
        m_nextText.transform.position = m_currentTextPosition.position;
    }
}

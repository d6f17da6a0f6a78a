/*
 * Shows a localized countdown in the TextMeshPro label on the same GameObject. Init stores the end
 * time in Unix seconds, the text id and an optional end callback, writes the text once, then
 * repeats UpdateTimer every second. Each tick rewrites the text from the unbiased clock. Once that
 * clock reaches the end time, the queued callbacks run once and all repeating invokes on this
 * component stop.
 */
using System;
using UnityEngine;

using TMPro;

public class CountdownTimer : MonoBehaviour {

	[Header("Timed event")]
	TextMeshProUGUI m_txtTimeLeft;

	uint m_nEndOfOffer = 1578258500;
	Action m_cbkEndOfTimer;
	string m_sTextId;

	public bool m_bShortText = false;

	void Awake() {

		m_txtTimeLeft = GetComponent<TextMeshProUGUI>();
    	m_txtTimeLeft.text = string.Empty;
	}

	public void DisableAndDisplay(string sText) {

		CancelInvoke("UpdateTimer");
		// Subtracting the delegate from itself leaves null, so every queued end callback is
		// dropped.
		m_cbkEndOfTimer -= m_cbkEndOfTimer;
		m_txtTimeLeft.text = sText;
	}

	public void Init(uint nEndOfOffer, string sTextId, Action cbkEndOfTimer = null) {

		m_sTextId = sTextId;
		m_nEndOfOffer = nEndOfOffer;

		// Callbacks accumulate across repeated Init calls until the timer ends, DisableAndDisplay
		// or a removal clears them.
		m_cbkEndOfTimer += cbkEndOfTimer;
		WriteTimer();
		InvokeRepeating("UpdateTimer", 1.0f, 1.0f);
	}

	void UpdateTimer() {
        
		uint nCurrentTime = (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();
		WriteTimer();
		if (m_nEndOfOffer <= nCurrentTime) {
			OnTimerEnded();
        }
    }

	void WriteTimer() {

		lwLanguageManager langManager = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;
		uint nCurrentTime = (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();
		// The remaining time is clamped to zero so the unsigned subtraction cannot wrap: with end
		// 1000 and now 1005 it gives 0, not a value near uint.MaxValue.
		uint nSecondsLeft = m_nEndOfOffer > nCurrentTime ? m_nEndOfOffer - nCurrentTime : 0;
		string sTimeLeft = langManager.GetTime(nSecondsLeft, m_bShortText ? GameParams.localizationKeys.timeUnitShortTexts : GameParams.localizationKeys.timeUnitLongTexts);
		// The localized string must contain the %TIME% placeholder; without it, the text shows no
		// time.
		m_txtTimeLeft.text = langManager.GetString(m_sTextId).Replace("%TIME%", sTimeLeft);
	}

	void OnTimerEnded() {

		if (m_cbkEndOfTimer != null) {
			// The delegate is cleared before it is invoked, so each queued callback runs at most
			// once per end of timer.
			Action cbkEnded = m_cbkEndOfTimer;
			m_cbkEndOfTimer = null;
			cbkEnded();
        }
        CancelInvoke();
    }
}

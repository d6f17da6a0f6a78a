/*
 * Plays an error animation on a grid cell and reports each phase through an optional callback. It
 * first shakes a given transform, then reveals the fill image either by filling it or by blinking
 * it against the error image. Init places both images, sets the fill colour and stores the
 * callback, and ShowError then starts the coroutine. The coroutine records the last event it
 * reported in m_currentEvent. StopErrorRoutine cancels the coroutine and can replay the events it
 * never reached, so a listener that is interrupted still receives the rest of the sequence.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class CellErrorAnim : MonoBehaviour 
{
	public enum CellErrorEvent
	{
		START_SHAKE,
		END_SHAKE,
		END_FILL,
		END_ANIM,
		Count
	};

	public enum CellErrorAnimType
	{
		FILL,
		BLINK,
		Count
	}

	public Image					m_errorImage;
	public Image					m_fillImage;

	Action<CellErrorEvent>			m_onRevealCellAction;
	bool							m_bIsInErrorAnimation;
	/// <summary>
	/// Overwritten from the parameters at the start of every routine, so this default only matters
	/// before the first ShowError.
	/// </summary>
	CellErrorAnimType				m_animType = CellErrorAnimType.BLINK;
	/// <summary>
	/// Count means that no event has been reported yet in the current routine.
	/// </summary>
	CellErrorEvent					m_currentEvent = CellErrorEvent.Count;
		
	public bool						isInErrorAnim { get { return m_bIsInErrorAnimation; } }

	public void Init(Vector2 v2Pos, Vector2 v2Size, Color color, Action<CellErrorEvent> action = null)
	{
		gameObject.SetActive(true);
		SetPositionAndSize(v2Pos, v2Size);
		SetColor(color);
		m_onRevealCellAction = action;
	}

	public void ShowError(GameParams.CellErrorParam param, Transform trToShake)
	{
		StartCoroutine(ShowErrorRoutine(param, trToShake));
	}

	public void SetPositionAndSize(Vector2 v2Pos, Vector2 v2Size)
	{
		RectTransform rect = m_fillImage.GetComponent<RectTransform>();
		rect.anchoredPosition = v2Pos;
		rect.sizeDelta = v2Size;

		rect = m_errorImage.GetComponent<RectTransform>();
		rect.anchoredPosition = v2Pos;
		rect.sizeDelta = v2Size;
	}

	public void SetColor(Color color)
	{
		// in cancel mode, color must not be seen, but we want to experiment the effect on cancel AND on valid cell
		// so use another variable like BlackAndWhite
		if (lwSingletonMonoBehaviour<GameSingleton>.instance.context.bDontRevealAfterError)
		{
			// A clear colour keeps the fill image invisible while the animation itself still runs.
			color = Color.clear;
		}
		m_fillImage.color = color;
	}

	public void SetFillRatio(float fRatio)
	{
		m_fillImage.fillAmount = fRatio;
	}

	public void ShowErrorImage(bool bShow)
	{
		m_errorImage.gameObject.SetActive(bShow);
	}

	public void ShowFillImage(bool bShow)
	{
		m_fillImage.gameObject.SetActive(bShow);
	}

	public void StopErrorRoutine(bool bCallAction = true)
	{
		StopAllCoroutines();

		if (bCallAction && m_onRevealCellAction != null)
		{
			int nBegin = (int)CellErrorEvent.Count;
			// Fires every event after the last one reported: after END_SHAKE (1), nEnd is 1, so
			// END_FILL (2) and END_ANIM (3) fire; with no event reported yet, nEnd is -1 and all
			// four fire; after END_ANIM none fire.
			int nEnd = m_currentEvent == CellErrorEvent.Count ? -1 : (int)m_currentEvent;
			for (int i = 0; i < nBegin; i++)
			{
				if (nEnd < i)
				{
					m_onRevealCellAction((CellErrorEvent)i);
				}
			}
		}

		ShowFillImage(false);
		m_bIsInErrorAnimation = false;
	}

	IEnumerator ShowErrorRoutine(GameParams.CellErrorParam param, Transform trToShake)
	{
		m_bIsInErrorAnimation = true;
		// An integer that matches neither FILL nor BLINK skips the reveal step entirely, and the
		// routine goes straight on to END_FILL.
		m_animType = (CellErrorAnimType)param.nCellAnimType;
		m_currentEvent = CellErrorEvent.Count;

		SetFillRatio(0.0f);
		ShowErrorImage(true);
		ShowFillImage(false);
		if (m_onRevealCellAction != null)
			m_onRevealCellAction(CellErrorEvent.START_SHAKE);
		m_currentEvent = CellErrorEvent.START_SHAKE;
		yield return StartCoroutine(SelreniaTools.ShakeRoutine(trToShake, param.fShakeDuration, param.fShakeAmplitude, 0.05f));
		if (m_onRevealCellAction != null)
			m_onRevealCellAction(CellErrorEvent.END_SHAKE);
		m_currentEvent = CellErrorEvent.END_SHAKE;
		yield return new WaitForSeconds(param.fDelayAfterShake);

		float	fTime = Time.time;
		float	fDuration = 1;
		switch (m_animType)
		{
			case CellErrorAnimType.FILL:
				ShowFillImage(true);
                fDuration = param.fFillCellDuration;
				while (Time.time - fTime < fDuration)
				{
					// Linear fill: with a duration of 0.5 s and 0.25 s elapsed, the ratio is 0.5.
					float fRatio = (Time.time - fTime) / fDuration;
					SetFillRatio(fRatio);
					yield return null;
				}
				// The loop exits before the ratio reaches exactly 1, so the fill is completed
				// here.
				SetFillRatio(1.0f);

				break;

			case CellErrorAnimType.BLINK:
				ShowFillImage(true);
				SetFillRatio(1.0f);
				int nFreq = param.nBlinkCellFrequency;
                fDuration = param.fBlinkCellDuration;
				while (Time.time - fTime < fDuration)
				{
					float fRatio = (Time.time - fTime) / fDuration;
					// Each of nFreq cycles shows the fill for its first half and the error image
					// for its second half; with nFreq 2, a ratio of 0.1 shows the fill and 0.3
					// shows the error image.
					bool bShowRealColor = fRatio % (1.0f / nFreq) < (0.5f / nFreq);
					ShowFillImage(bShowRealColor);
					ShowErrorImage(!bShowRealColor);
					yield return null;
				}					
				break;
		}

		if (m_onRevealCellAction != null)
			m_onRevealCellAction(CellErrorEvent.END_FILL);
		m_currentEvent = CellErrorEvent.END_FILL;
		// The error image goes away before the delay while the fill stays visible, so the revealed
		// colour remains on screen until the end.
		ShowErrorImage(false);
        yield return new WaitForSeconds(param.fDelayAfterAnim);
        ShowFillImage(false);
        if (m_onRevealCellAction != null)
            m_onRevealCellAction(CellErrorEvent.END_ANIM);
        m_currentEvent = CellErrorEvent.END_ANIM;

        m_bIsInErrorAnimation = false;
	}

	void Awake()
	{
	}
}

/*
 * Shows a debug message after a delay for a set time, either as a box drawn by OnGUI or as a
 * TextMeshPro label built at runtime. Both Init overloads start ShowMessageRoutine, which sets
 * m_bShowMessage while the message is up and then runs a callback. In the TMP overload, that
 * callback destroys the label and clears m_textMP. The move and fade effects act only on that
 * label, so call them after the TMP overload; they stop once m_textMP is null.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.UI;
using TMPro;

public class lwDebugGUI : MonoBehaviour
{
	public enum GuiType
	{
		onGUI,
		uGUI,
		Count,
	}

	private string m_sMessage;
	private Rect m_rect;
	private bool m_bShowMessage;
	private GuiType m_eGuiType;

	private TextMeshProUGUI m_textMP;
	public TextMeshProUGUI text { get { return m_textMP; } }
	

	public void Init (string sMessage, float fWaitTime, float fShowTime, Rect rect, System.Action action = null)
	{
		m_sMessage = sMessage;
		m_rect = rect;
		m_eGuiType = GuiType.onGUI;
		StartCoroutine (ShowMessageRoutine (null, fWaitTime, fShowTime, action));
	}

	// TMP with RectTranform
	public void Init (string sMessage, float fWaitTime, float fShowTime,
		Transform trParent, Rect rect, Color color, float fSize = -1.0f, System.Action action = null)
	{
		m_sMessage = sMessage;
		m_eGuiType = GuiType.uGUI;
		
		GameObject go = new GameObject ("DebugText");
		go.transform.SetParent (trParent ?? transform);
		// rect.position becomes the local position and rect.size the RectTransform's sizeDelta.
		go.transform.localPosition = rect.position;
		go.transform.localScale = Vector3.one;
		go.transform.localRotation = Quaternion.identity;
		go.layer = LayerMask.NameToLayer ("UI");
		RectTransform rectTr = go.AddComponent<RectTransform> ();
		rectTr.sizeDelta = rect.size;

		m_textMP = go.AddComponent<TextMeshProUGUI> ();
		m_textMP.text = sMessage;
		m_textMP.color = color;
		// A negative fSize, such as the default -1, turns on auto sizing instead of a fixed font
		// size.
		if ( fSize < 0.0f )	m_textMP.enableAutoSizing = true;
		else	m_textMP.fontSize = fSize;
		SelreniaTools.SetSorting (go, "Overlay");
		// Kept hidden until the wait time passes, when ShowMessageRoutine activates it.
		go.SetActive (false);
		
		StartCoroutine (ShowMessageRoutine (go, fWaitTime, fShowTime,
			() => {
				Destroy (m_textMP.gameObject);
				m_textMP = null;
				if ( action != null )	action.Invoke();
			}));
	}


	public void AddMoveEffect (Vector2 v2Speed)
	{
		StartCoroutine (AddMoveEffectRoutine (v2Speed));
	}

	public void AddFadeEffect (float fDuration, float fDelay = 0.0f, float fStartAlpha = 1.0f, float fEndAlpha = 0.0f)
	{
		StartCoroutine (AddFadeEffectRoutine (fDuration, fDelay, fStartAlpha, fEndAlpha));
	}


	public void KillMe ()
	{
		Destroy (gameObject);
	}


	private IEnumerator ShowMessageRoutine (GameObject go, float fWaitTime, float fShowTime, System.Action action = null)
	{
		if ( fWaitTime > 0.0f )
			yield return new WaitForSeconds (fWaitTime);

		m_bShowMessage = true;
		if ( go != null ) go.SetActive (true);
		// With a show time of zero or less the message stays up for a single frame.
		if ( fShowTime > 0.0f )
			yield return new WaitForSeconds (fShowTime);
		else
			yield return null;

		m_bShowMessage = false;
		if ( action != null )	action.Invoke();
	}


	private IEnumerator AddMoveEffectRoutine (Vector2 v2Speed)
	{
		RectTransform rt = m_textMP.rectTransform;
		// Ends once the label is destroyed at the end of its show time.
		while ( m_textMP != null ) {
			rt.anchoredPosition += v2Speed * Time.deltaTime;
			yield return null;
		}
	}

	private IEnumerator AddFadeEffectRoutine (float fDuration, float fDelay = 0.0f, float fStartAlpha = 1.0f, float fEndAlpha = 0.0f)
	{
		if ( fDelay > 0.0f )	yield return new WaitForSeconds (fDelay);
		if ( m_textMP == null )	yield break;

		Color color = m_textMP.color;
		float fTime = Time.time;
		// Example: fDuration 2, start alpha 1, end alpha 0; one second in, fRatio is 0.5 and alpha
		// 0.5.
		while ( Time.time - fTime < fDuration && m_textMP != null ) {
			float fRatio = (Time.time - fTime) / fDuration;
			color.a = Mathf.Lerp (fStartAlpha, fEndAlpha, fRatio);
			m_textMP.color = color;
			yield return null;
		}
		if ( m_textMP == null )	yield break;
	
		// Sets the exact end alpha, since the loop exits before fRatio reaches 1.
		color.a = fEndAlpha;
		m_textMP.color = color;
	}


	void OnGUI ()
	{
		// Only the first Init overload sets onGUI, so a TMP message never also draws a box.
		if ( m_bShowMessage && m_eGuiType == GuiType.onGUI )
			GUI.Box (m_rect, m_sMessage);
	}
}

/*
 * Shows localized strings from m_data in a TextMeshPro label, either cycling through them on a
 * timer or picking one from a progress ratio. Init shows entry 0 and, when m_bAuto is set, starts
 * a coroutine that shows each entry for its fTime seconds and then starts over. Restart stops that
 * coroutine first. Every change goes through SetNumText, which looks the string id up in the
 * language manager.
 */
using System;
using System.Collections;
using UnityEngine;
using TMPro;

public class TextsCycle : MonoBehaviour
{
	/*---------------------------------------------------------------------*/
	[Serializable]
	public struct TextData
	{
		public string sTextId;
		public float fTime;
		public float fRatio;
	}

	/*---------------------------------------------------------------------*/
	public TextMeshProUGUI m_text;
	public TextData[] m_data;
	public bool m_bAuto = true;

	/// <summary>
	/// Index of the entry on screen, or -1 before any entry has been shown.
	/// </summary>
	int m_nNumText = -1;

	Coroutine m_routine;

	/*---------------------------------------------------------------------*/
	public int numText
	{
		get { return m_nNumText; }
	}

	/*---------------------------------------------------------------------*/
	public IEnumerator TextsCycleRoutine()
	{
		while (m_text != null && m_data != null && m_data.Length > 0)
		{
			int nTextCount = m_data.Length;

			for (int i = 0; i < nTextCount; i++)
			{
				SetNumText(i);

				yield return new WaitForSeconds(m_data[i].fTime);
			}

			// inifinite loop protection
			yield return null;
		}
	}
	/*---------------------------------------------------------------------*/
	public void SetNumText(int nNumText)
	{
		// Invalid indices and the index already shown are ignored, so the string is not looked up
		// again.
		if (m_text != null && m_data != null && nNumText >= 0 && nNumText < m_data.Length && nNumText != m_nNumText)
		{
			lwLanguageManager lang = GameSingleton.instance.langManager;

			m_nNumText = nNumText;
			m_text.text = lang.GetString(m_data[nNumText].sTextId);
		}
	}

	public int GetNumTextForRatio(float fRatio)
	{
		if (m_data != null)
		{
			int nTextCount = m_data.Length;

			for (int i = 0; i < nTextCount; i++)
			{
				// Returns the first entry whose fRatio is at least the argument. With fRatios 0.3,
				// 0.7 and 1, a ratio of 0.5 selects entry 1; a ratio above all of them gives -1,
				// which SetNumText ignores.
				if (fRatio <= m_data[i].fRatio)
				{
					return i;
				}
			}
		}
		return -1;
	}

	public void ApplyCycleRatio(float fRatio)
	{
		SetNumText(GetNumTextForRatio(fRatio));
	}

	/*---------------------------------------------------------------------*/
	public void Init()
	{
		SetNumText(0);

		if (m_bAuto)
		{
			m_routine = StartCoroutine(TextsCycleRoutine());
		}
	}

	public void Restart()
	{
		if (m_bAuto && m_routine != null)
		{
			StopCoroutine(m_routine);
		}

		Init();
	}

	/*---------------------------------------------------------------------*/
	void Start()
	{
		Init();
	}

	/*---------------------------------------------------------------------*/
}

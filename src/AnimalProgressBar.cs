/*
 * Drives a progress bar widget made of a fill image, an effect marker that rides the fill edge, a
 * level badge and a count text. The badge background switches between a normal, an upgradable and
 * a max look. SetImageProgress sets the fill, places the marker and picks normal or upgradable
 * from the fill amount. SetMax then layers the max state on top. SetTextProgression and
 * UpdateLevelText write the texts. Objects listed for the upgradable and max states are switched
 * on and off together with the matching background.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class AnimalProgressBar : MonoBehaviour
{
	public enum FillOrigin {
		Left,
		Right
	}

	/// <summary>
	/// Root toggled by SetHidden; Start falls back to this component's own GameObject when it is
	/// left unassigned.
	/// </summary>
	[SerializeField] private GameObject m_goProgressBar = null;
	[SerializeField] public RectTransform m_rtLevelBkg = null;		// Can be changed via inspector.
	[SerializeField] private TextMeshProUGUI m_txtLevel = null;
	/// <summary>
	/// SetLocked shows or hides every entry. The first entry's rect width is the span
	/// SetFillingFXPosition maps a ratio onto.
	/// </summary>
	[SerializeField] public RectTransform[] m_rtProgressArray = null;

	[SerializeField] protected Image m_imgProgress = null;
	[SerializeField] public Image m_imgProgressFx = null;

	[SerializeField] public Image m_imgLevelBkgNormal = null;
	[SerializeField] public Image m_imgLevelBkgUpgradable = null;
	[SerializeField] public Image m_imgLevelBkgMax = null;

	[SerializeField] protected TextMeshProUGUI m_txtProgress = null;
	[SerializeField] protected Color m_colNormalProgressText;
	[SerializeField] protected Color m_colUpgradableTextColor;
	[SerializeField] protected Color m_colMaxProgressText = new Color(0.95f, 0.28f, 0.05f);
	[SerializeField] protected GameObject[] m_goActivateOnUpgradable;
	[SerializeField] protected GameObject[] m_goActivateOnMax;

	// ===============================================================================
	void Start()
	{
		if (m_goProgressBar == null)
			m_goProgressBar = this.gameObject;
	}

	// ===============================================================================
	void UpdateLevelBkg(float fProgress, bool bMax)
	{
		// Exactly one of the three background images is left active. bMax wins over fProgress, so
		// a bar flagged max shows the max look even when full. The three images are used without
		// null checks and must be assigned; either object array may be null.
		if (bMax)
		{
			m_imgLevelBkgMax.gameObject.SetActive(true);
			m_imgLevelBkgNormal.gameObject.SetActive(false);
			m_imgLevelBkgUpgradable.gameObject.SetActive(false);
			if (m_goActivateOnMax != null)
			{
				for (int i = 0; i < m_goActivateOnMax.Length; i++)
				{
					m_goActivateOnMax[i].SetActive(true);
				}
			}
			if (m_goActivateOnUpgradable != null)
			{
				for (int i = 0; i < m_goActivateOnUpgradable.Length; i++)
				{
					m_goActivateOnUpgradable[i].SetActive(false);
				}
			}
		} else if (fProgress >= 1f)
		{
			m_imgLevelBkgMax.gameObject.SetActive(false);
			m_imgLevelBkgNormal.gameObject.SetActive(false);
			m_imgLevelBkgUpgradable.gameObject.SetActive(true);
			if (m_goActivateOnMax != null)
			{
				for (int i = 0; i < m_goActivateOnMax.Length; i++)
				{
					m_goActivateOnMax[i].SetActive(false);
				}
			}
			if (m_goActivateOnUpgradable != null)
			{
				for (int i = 0; i < m_goActivateOnUpgradable.Length; i++)
				{
					m_goActivateOnUpgradable[i].SetActive(true);
				}
			}
		} else
		{
			m_imgLevelBkgMax.gameObject.SetActive(false);
			m_imgLevelBkgNormal.gameObject.SetActive(true);
			m_imgLevelBkgUpgradable.gameObject.SetActive(false);
			if (m_goActivateOnMax != null)
			{
				for (int i = 0; i < m_goActivateOnMax.Length; i++)
				{
					m_goActivateOnMax[i].SetActive(false);
				}
			}
			if (m_goActivateOnUpgradable != null)
			{
				for (int i = 0; i < m_goActivateOnUpgradable.Length; i++)
				{
					m_goActivateOnUpgradable[i].SetActive(false);
				}
			}
		}
	}

	// ===============================================================================
	public void SetImageProgress(float fProgress, bool bShowFx = true)
	{
		m_imgProgress.fillAmount = fProgress;

		// The edge effect only shows for a partial fill, because at 0 or at 1 there is no moving
		// edge to mark. Passing bShowFx as false suppresses it too.
		bool bFx = (fProgress > 0.0f && fProgress < 1.0f);
		if (!bShowFx)
		{
			bFx = false;
		}
		m_imgProgressFx.gameObject.SetActive(bFx);

		// Update Fx to fit image
		if (bFx)
		{
			RectTransform rtFx = m_imgProgressFx.rectTransform;
			// Anchoring both corners at the fill fraction pins the effect at that horizontal point
			// of the parent, vertically centred; 0.25 puts it a quarter of the way across.
			rtFx.anchorMin = new Vector2(fProgress, 0.5f);
			rtFx.anchorMax = new Vector2(fProgress, 0.5f);
		}

		// Always passes bMax as false, so this call alone can only select the normal or the
		// upgradable state.
		UpdateLevelBkg(fProgress, false);
	}

	public void SetFillOrigin(FillOrigin eOrigin)
	{
		// The enum's Left = 0 and Right = 1 are passed as the raw fillOrigin integer, matching
		// Unity's horizontal origin values.
		m_imgProgress.fillOrigin = (int)eOrigin;
	}

	// ===============================================================================
	public void SetHidden(bool bHidden)
	{
		m_goProgressBar.SetActive(!bHidden);
		m_txtProgress.gameObject.SetActive(!bHidden);
	}

	// ===============================================================================
	public void SetLocked(bool bLocked)
	{
		// Locking hides all progress pieces plus the optional level background and level text;
		// unlocking shows them again.
		for (int i = 0; i < m_rtProgressArray.Length; ++i)
			m_rtProgressArray[i].gameObject.SetActive(!bLocked);

		if (m_rtLevelBkg != null)
			m_rtLevelBkg.gameObject.SetActive(!bLocked);
		if (m_txtLevel != null)
			m_txtLevel.gameObject.SetActive(!bLocked);
	}

	// ===============================================================================
	public virtual void SetTextProgression(int nOccurences, int nMax)
	{
		if (m_txtProgress != null)
		{
			// The colour is reset on every call so that a previous MAX colour does not carry over.
			m_txtProgress.color = m_colNormalProgressText;

			// Reaching or passing the target enlarges the count and tints it with the upgradable
			// colour through rich text, so 10 of 10 shows the count at 120% size followed by /10.
			if (nOccurences < nMax)
			{
				m_txtProgress.text = nOccurences + "/" + nMax;
			} else
			{
				m_txtProgress.text = "<size=120%><color=#" + m_colUpgradableTextColor.ToHexadecimalString() + ">" + nOccurences + "</size></color>" + "/" + nMax;
			}

			// int.MaxValue as the target replaces the whole text with MAX in the max colour.
			if (nMax == int.MaxValue)
			{
				ProgressTextMax();
			}
		}
	}

	// ===============================================================================
	public virtual void SetMax()
	{
		ProgressTextMax();

		// Order matters here. SetImageProgress resets the background to the upgradable state, so
		// the max state must be applied after it. A progress of 1 also hides the edge effect.
		SetImageProgress(1f, true);
		UpdateLevelBkg(1.0f, true);
	}

	private void ProgressTextMax()
	{
		m_txtProgress.text = "MAX";
		m_txtProgress.color = m_colMaxProgressText;
	}

	// ===============================================================================
	public void SetFillingFXPosition(Transform tr, float fRatio)
	{
		Rect rectProgress = m_rtProgressArray[0].rect;
		Vector3 vPos = tr.localPosition;

		// Mathf.Lerp clamps the ratio to 0..1, so x stays within the first progress rect's width;
		// a width of 200 and a ratio of 0.3 give x = 60. Only x changes.
		vPos.x = Mathf.Lerp(0.0f, rectProgress.width, fRatio);

		tr.localPosition = vPos;
	}

	// ===============================================================================
	public void UpdateLevelText(int nLevel, bool bMax)
	{
		if (m_txtLevel != null)
		{
			m_txtLevel.text = nLevel.ToString();
			// Only the max case touches the outline colour; other calls leave whatever outline is
			// already set.
			if (bMax)
			{
				m_txtLevel.outlineColor = new Color(0.85f, 0.23f, 0.0f);
			}
		}
	}
}

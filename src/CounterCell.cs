/*
 * Positions and colours a counter badge. A negative value shows a trash-bin icon and a positive
 * value shows the number, both in a text colour derived from the background colour.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class CounterCell : MonoBehaviour
{
	[SerializeField] Image m_trashBin;
	[SerializeField] Image m_bkgImg;
	[SerializeField] Image m_backgroundBorderImage;
	[SerializeField] Image m_bkgShadowImg;
	[SerializeField] TextMeshProUGUI m_counterValue;
	[SerializeField] bool m_bMaskBkgOnCancel;

	RectTransform		m_rectTransform;

	public void UpdateCounter(bool bEnable, int nValue, Vector3 vPos, Color c)
	{
		SetEnable(bEnable);

		UpdatePosition(vPos);

		Color counterColor = SelreniaTools.GetTextColorFromBkgColor(c);
		m_backgroundBorderImage.color = counterColor;

		// Zero changes neither the icon nor the number, so whatever was shown before stays visible
		// and only the colours are updated.
		if (nValue < 0)
		{
			SetTrashBin(counterColor);
		}
		else if (nValue > 0)
		{
			SetCounterValue(nValue, counterColor);
		}

		m_bkgImg.color = c;
	}

	public void SetEnable(bool bEnable)
	{
		gameObject.SetActive(bEnable);
	}

	// Use this for initialization
	void Awake ()
	{
		m_rectTransform = gameObject.GetComponent<RectTransform>();
	}

	void SetTrashBin(Color c)
	{
		m_counterValue.gameObject.SetActive(false);
		// When this flag is set, the backgrounds are hidden in trash-bin mode and shown again by
		// SetCounterValue.
		if (m_bMaskBkgOnCancel)
		{ 
			m_bkgImg.gameObject.SetActive(false);
			m_bkgShadowImg.gameObject.SetActive(false);
		}
		m_trashBin.gameObject.SetActive(true);
		m_trashBin.color = c;
	}

	void SetCounterValue(int nValue, Color c)
	{
		m_counterValue.gameObject.SetActive(true);
		if (m_bMaskBkgOnCancel)
		{
			m_bkgImg.gameObject.SetActive(true);
			m_bkgShadowImg.gameObject.SetActive(true);
		}
		m_trashBin.gameObject.SetActive(false);
		m_counterValue.text = nValue.ToString();
		m_counterValue.color = c;
	}

	void UpdatePosition(Vector3 vPos)
	{
		// anchoredPosition is a Vector2, so the z component of vPos is dropped.
		m_rectTransform.anchoredPosition = vPos;
	}
}

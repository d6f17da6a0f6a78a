/*
 * Extends ScrollRect with two optional ways of hiding content outside the viewport. With
 * m_bDeactivateChildren, each scroll event enables only the Graphic components whose world rect
 * overlaps this object's. With m_bClipChildren, Update sets the CanvasGroup alpha of each direct
 * content child to 1 or 0 by visibility, recomputing only after the normalized scroll position
 * changes. Clipping waits for the Init coroutine, which caches the viewport rect once the
 * component is active and two more frames have passed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class lwScrollRect : ScrollRect
{
	public bool m_bClipChildren;
	public bool m_bDeactivateChildren;

	private Rect m_scrollRect;
	private Vector2 m_vScrollRectOffset;
	private RectTransform m_rtSelf;

	/// <summary>
	/// Starts outside the usual 0 to 1 normalized range, so the first clipping pass normally runs.
	/// </summary>
	private Vector2 m_vPrevScrollPos = new Vector2(-1,-1);
	private bool m_bInitialized;

	protected override void Start()
	{
		base.Start();
		m_rtSelf = GetComponent<RectTransform>();

		StartCoroutine(Init());
	}

	private IEnumerator Init()
	{
		while(!isActiveAndEnabled)
			yield return null;

		yield return null;
		yield return null;

		m_scrollRect = GetComponent<RectTransform>().rect;
		// Half the viewport size with x negated; a 400 by 300 rect gives (-200, 150).
		m_vScrollRectOffset = new Vector2(-m_scrollRect.size.x, m_scrollRect.size.y) * .5f;
		m_bInitialized = true;

		onValueChanged.AddListener(OnScroll);
	}

	private void OnScroll(Vector2 v2Position)
	{
		UpdateChildrenDeactivation();
	}

	public void UpdateChildrenDeactivation() {
		if (m_bDeactivateChildren)
			{
			Graphic[] childrenGraphics = content.GetComponentsInChildren<Graphic>();
			for (int i = 0; i < childrenGraphics.Length; i++)
			{
				childrenGraphics[i].enabled = m_rtSelf.GetWorldRect().Overlaps(childrenGraphics[i].rectTransform.GetWorldRect());
			}
			}
	}

	private void Update()
	{
		ClipChildren();
	}

	private void ClipChildren()
	{
		if (!m_bClipChildren || !m_bInitialized)
			return;

		if (m_vPrevScrollPos.x == horizontalNormalizedPosition && m_vPrevScrollPos.y == verticalNormalizedPosition)
			return;

		Vector2 v2VisibleRect = content.anchoredPosition + m_vScrollRectOffset;

		int iChildren = content.childCount;
		for (int i = 0; i < iChildren; ++i)
		{
			RectTransform child = content.GetChild(i) as RectTransform;
			
			Vector2 child_offsetMin = child.offsetMin;
			Vector2 child_offsetMax = child.offsetMax;

			// Child is partially visible
			bool bIsVisible =	m_scrollRect.Contains(v2VisibleRect + child_offsetMin + Vector2.one) ||
								m_scrollRect.Contains(v2VisibleRect + child_offsetMax - Vector2.one);

			// Partial visibility might not be enough
			// We need to check the center of the child too
			Vector2 child_center = (child_offsetMax - child_offsetMin) * .5f;
			// Half the child's size is compared with half the viewport's. A child larger than the
			// view can cover it while both inset corners lie outside, so its centre is tested too.
			if (child_center.sqrMagnitude > m_vScrollRectOffset.sqrMagnitude)
			{
				bIsVisible |= m_scrollRect.Contains(v2VisibleRect + child_offsetMin + child_center);
			}

			CanvasGroup cg = child.GetComponent<CanvasGroup>();

			// A visible child without a CanvasGroup is left alone; a CanvasGroup is added only
			// when the child first needs hiding.
			if (cg == null)
			{
				if (bIsVisible)
					continue;

				cg = child.gameObject.AddComponent<CanvasGroup>();
			}
			
			cg.alpha = bIsVisible ? 1f : 0f;
		}

		m_vPrevScrollPos.x = horizontalNormalizedPosition;
		m_vPrevScrollPos.y = verticalNormalizedPosition;
	}
}

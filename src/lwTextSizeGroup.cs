/*
 * Keeps a group of TextMeshProUGUI labels at one shared font size. Recalculate switches
 * auto-sizing on and marks the layout for rebuild; two LateUpdate calls later, Harmonize takes the
 * smallest resulting size, switches auto-sizing off and applies that size to every label. The
 * counter starts at 2, so this also happens once after the component starts updating.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class lwTextSizeGroup : UIBehaviour
{
	[SerializeField]
	private List<TextMeshProUGUI> m_texts = new List<TextMeshProUGUI>();

	/// <summary>
	/// Counts down every LateUpdate; Harmonize runs only when it reaches exactly 0, then the count
	/// goes negative until Recalculate resets it.
	/// </summary>
	private int m_nRecalculating = 2;

	public lwTextSizeGroup()
	{
	}

	public void AddText(TextMeshProUGUI text, bool bRecalculateSize = false)
	{
		m_texts.Add(text);
		if( bRecalculateSize ) {
			Recalculate();
		}
	}

	public void RemoveText(TextMeshProUGUI text, bool bRecalculateSize = false)
	{
		// Recalculation happens only if the text was actually in the group.
		if( m_texts.Contains(text) ) {
			m_texts.Remove(text);
			if( bRecalculateSize ) {
				Recalculate();
			}
		}
	}

	[ContextMenu("Recalculate")]
	public void Recalculate() {
		for (int i = 0; i < m_texts.Count; ++i) {
			m_texts[i].enableAutoSizing = true;
		}
		m_nRecalculating = 2;

		LayoutRebuilder.MarkLayoutForRebuild (GetComponent<RectTransform> ());
	}

	[ContextMenu("Harmonize")]
	public void Harmonize() {
		// get min
		float fMinSize = float.MaxValue;
		// On an empty list the minimum stays float.MaxValue, but no label is assigned it.
		for (int i = 0; i < m_texts.Count; ++i) {
			fMinSize = Mathf.Min( m_texts[i].fontSize, fMinSize );
			m_texts[i].enableAutoSizing = false;
		}

		for( int i = 0; i < m_texts.Count ; ++i ) {
			m_texts [i].fontSize = fMinSize;
		}
	}

	void LateUpdate()
	{
		m_nRecalculating--;
		if( m_nRecalculating == 0 ) {
			Harmonize();
		}
	}
}

/*
 * Shows the tooltip laid out against this element's own RectTransform, passed as the reference
 * rect before showing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TooltippableRect : TooltippableBase {
	public override void SetParameters() {
		base.SetParameters();
		this.m_tooltip.m_parameters.rtReferenceRect = base.GetComponent<RectTransform>();
	}

	public override void ShowTooltip(Action cbkClose = null) {
		this.m_tooltip.ShowUsingRectTransform(cbkClose);
	}
}

/*
 * Shows the shared tooltip with a sprite set in the Inspector, copied into the tooltip parameters
 * before showing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Tooltippable : TooltippableBase {
	[SerializeField]
	private Sprite m_sprite;

	public override void SetParameters() {
		base.SetParameters();
		this.m_tooltip.m_parameters.spImage = this.m_sprite;
	}

	public override void ShowTooltip(Action cbkClose = null) {
		this.m_tooltip.ShowUsingSprite(cbkClose);
	}
}

/*
 * Shows the tooltip with the sprite of this object's Image. Awake makes the Image a raycast target
 * so it receives clicks, and both overrides do nothing while the component is disabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TooltippableImage : TooltippableBase {
	protected override void Awake() {
		base.Awake();
		this.m_img = base.GetComponent<Image>();
		this.m_img.raycastTarget = true;
	}

	public override void SetParameters() {
		if (!base.enabled) {
			return;
		}
		base.SetParameters();
		// The sprite is read at click time, so a sprite changed at runtime is shown.
		this.m_tooltip.m_parameters.spImage = this.m_img.sprite;
	}

	public override void ShowTooltip(Action cbkClose = null) {
		if (!base.enabled) {
			return;
		}
		this.m_tooltip.ShowUsingSprite(cbkClose);
	}

	private Image m_img;
}

/*
 * Shows a sprite effect that ends when EndAnimationDlg is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class FxShowSprite : FxBaseView {

	public override void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data) {
		base.Init(dlg, prefId, data);
	}

	public void EndAnimationDlg() {
		EndFx();
	}
}

/*
 * Places a tile-wipe effect at an anchored position and hands it back through the end delegate. It
 * does this after the duration, or at once when the duration is not positive. It calls the
 * delegate directly instead of EndFx, and does nothing further when the delegate is null.
 */
using UnityEngine;

public class FxLastColorTileWipe : FxBaseView {

	public struct fxLastColorTileWipeData {
		public Vector2	vPos; 
		public float	fDuration;

		public fxLastColorTileWipeData(Vector2 _vPos, float _fDuration) {
			vPos = _vPos;
			fDuration = _fDuration;
		}
	}

	fxLastColorTileWipeData m_fxLastColorTileWipeData;

	public override void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data) {
		base.Init(dlg, prefId, data);
		m_fxLastColorTileWipeData = (fxLastColorTileWipeData)data;
		RectTransform tr = gameObject.GetComponent<RectTransform>();
		tr.anchoredPosition = m_fxLastColorTileWipeData.vPos;
		if (dlg != null) {
			if (m_fxLastColorTileWipeData.fDuration > 0f) {
				StartCoroutine(SelreniaTools.Delay(m_fxLastColorTileWipeData.fDuration, delegate {
					dlg(this);
				}));
			} else {
				dlg(this);
			}
		}
	}
}

/*
 * Sizes and places an animated rectangle over the grid, then sets the animator's end flag after a
 * positive duration. StopFX only flips that flag; the effect ends when OnEndDone is called.
 */
using UnityEngine;

public class FxLastColorGrid : FxBaseView {

	public struct fxLastColorGridData {
		public Vector2 vCenter;
		public Vector2 vSize;
		public float fDuration;

		public fxLastColorGridData(Vector2 _vStart, Vector2 _vEnd, float _fDuration) {
			vCenter = _vStart;
			vSize = _vEnd;
			fDuration = _fDuration;
		}
	}

	[SerializeField]
	private Animator m_animator;

	fxLastColorGridData	m_fxLastColorGridData;

	public override void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data) {
		base.Init(dlg, prefId, data);
		m_fxLastColorGridData = (fxLastColorGridData)data;
		RectTransform tr	= gameObject.GetComponent<RectTransform>();

		tr.anchoredPosition	= m_fxLastColorGridData.vCenter;
		tr.sizeDelta		= m_fxLastColorGridData.vSize;
		// A zero or negative duration leaves the grid showing until StopFX is called from
		// elsewhere.
		if (m_fxLastColorGridData.fDuration > 0f) {
			StartCoroutine(SelreniaTools.Delay(m_fxLastColorGridData.fDuration, StopFX));
		}
	}

	public void StopFX() {
		m_animator.SetBool("OnFxLastColorEnd", true);
	}

	public void OnEndDone() {
		EndFx();
	}
}

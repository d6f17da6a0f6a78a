/*
 * Moves a UI element along an arc from a start point to an end point and tints its particle
 * systems with the given colour. Init records the start time and a unit vector perpendicular to
 * the path. Update then interpolates each frame until the duration has passed, snaps to the end,
 * ends the effect and fires the explosion trigger.
 */
using UnityEngine;
using ParticlePlayground;

public class FxLastColorJumper : FxBaseView {
	public struct fxLastColorJumperData {
		public Vector2 vStart;
		public Vector2 vEnd;
		public Color color;
		public float fDuration;

		public fxLastColorJumperData(Vector2 a_vStart, Vector2 a_vEnd, Color a_color, float a_fDuration) {
			vStart = a_vStart;
			vEnd = a_vEnd;
			fDuration = a_fDuration;
			color = a_color;
		}
	}

	[SerializeField]
	private Animator m_animator;
	[SerializeField]
	private PlaygroundParticlesC[] m_particlesToColorArray;

	fxLastColorJumperData	m_fxLastColorJumperData;
	float					m_fStartAnimTime = -1f;
	Vector2					m_vOrtho;

	public override void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data) {
		base.Init(dlg, prefId, data);

		m_fxLastColorJumperData = (fxLastColorJumperData)data;
		m_fStartAnimTime		= Time.time;

		// Rotates the path direction a quarter turn, with the sign chosen so the result's y is not
		// negative. Example: paths along (1,0) and (-1,0) both give (0,1), so horizontal jumps bow
		// upward.
		m_vOrtho = m_fxLastColorJumperData.vEnd - m_fxLastColorJumperData.vStart;
		m_vOrtho.Normalize();
		float tmp = m_vOrtho.y;
		if (m_vOrtho.x < 0f) {
			m_vOrtho.y = -m_vOrtho.x;
			m_vOrtho.x = tmp;
		} else {
			m_vOrtho.y = m_vOrtho.x;
			m_vOrtho.x = -tmp;
		}

		if (m_particlesToColorArray != null) {
			for (int i = 0; i < m_particlesToColorArray.Length; i++) {
				SelreniaTools.SetPlaygroundParticlesColor(m_particlesToColorArray[i], m_fxLastColorJumperData.color);
			}
		}
	}

	public void Update() {
		RectTransform tr = GetComponent<RectTransform>();
		if (m_fStartAnimTime > 0.0f) {
			float fRatio = (Time.time - m_fStartAnimTime) / m_fxLastColorJumperData.fDuration;
			if (fRatio > 1.0f) {
				m_fStartAnimTime = -1f;
				tr.anchoredPosition = m_fxLastColorJumperData.vEnd;
				EndFx();
				if (m_animator != null) {
					m_animator.SetTrigger("Explo");
				}
			} else {
				Vector2 vAnimedPos = m_fxLastColorJumperData.vStart + (m_fxLastColorJumperData.vEnd - m_fxLastColorJumperData.vStart) * fRatio;
				// The sine term goes from 0 to 1 at the midpoint and back to 0, so the arc peaks
				// 300 units off the straight line halfway through.
				vAnimedPos += Mathf.Sin(fRatio * Mathf.PI) * m_vOrtho * 300;
				tr.anchoredPosition = vAnimedPos;
			}
		}
	}
}

/*
 * Plays a particle trail that travels from a start point to an end point over the given duration,
 * and can also fade in a glow sprite. The move effect's completion callback calls EndAnimationDlg,
 * which ends the effect, so the trail's travel time decides when this view finishes.
 */
using UnityEngine;

public class FxEndLineParticle : FxBaseView {

	private FxEndLineParticleData m_data;

	public ParticleSystem m_particlesSystem;
	public SpriteRenderer m_sprGlow;

	public struct FxEndLineParticleData {
		public Vector3 m_vStartPosition;
		public Vector3 m_vEndPosition;
		public float m_fDuration;
		public bool m_bShowGlow;

		public FxEndLineParticleData(Vector3 vStart, Vector3 vEnd, float fDuration, bool bShowGlow) {
			m_vStartPosition = vStart;
			m_vEndPosition = vEnd;
			m_fDuration = fDuration;
			m_bShowGlow = bShowGlow;
		}
	}

	public override void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data) {
		base.Init(dlg, prefId, data);

		// The data must be a boxed FxEndLineParticleData, or this cast throws.
		m_data = (FxEndLineParticleData)data;
		m_particlesSystem.transform.position = m_data.m_vStartPosition;
		m_particlesSystem.Play();
		lwEffectMgr mng = lwEffectMgr.GetGameObjectEffectMng(m_particlesSystem.gameObject);
		lwEffectMove moveFX = new lwEffectMove();
		moveFX.InitWithTime(m_data.m_vStartPosition, m_data.m_vEndPosition, m_data.m_fDuration, false, false);
		mng.AddEffect(moveFX, EndAnimationDlg, null);
		
		if (m_data.m_bShowGlow) {
			m_sprGlow.gameObject.SetActive(true);
			mng = lwEffectMgr.GetGameObjectEffectMng(m_sprGlow.gameObject);
			// Clearing first stops any glow tween still running from an earlier use of this object
			// before the new fade is added.
			mng.ClearFx(true);
			lwEffectSpriteAlphaTint effect = new lwEffectSpriteAlphaTint(0.2f, 1.0f, 0.0f, lwEffectMgr.LoopType.TYPE_NONE, 1);
			mng.AddEffect(effect, null, null);
		} else {
			m_sprGlow.gameObject.SetActive(false);
		}
	}

	public void EndAnimationDlg(object data) {
		EndFx();
	}
}

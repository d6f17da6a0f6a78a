/*
 * Shows a short text popup that scales in, slides back inside horizontal bounds if it overflows
 * them, drifts up, and then ends itself. Setup starts a scale tween over half the animation time.
 * Its callback OnEndScale starts an upward move, and that move's callback OnEndMove ends the
 * effect, either at once or after the wait time.
 */
using UnityEngine;
using TMPro;

public class FxFeedBackPop : FxBaseView {

	public struct FxFeedBackData {
		public string sMessage;
		public Vector3 vPos;
		public float fStartScale;
		public float fEndScale;
		public float fAnimTime;
		public float fMaxX;
		public float fMinX;
		public float fWaitTime;

		public FxFeedBackData(string _sMessage, Vector3 _vPos, float _fStartScale, float _fEndScale, float _fAnimTime, float _fMinX, float _fMaxX, float _fWaitTime) {
			sMessage = _sMessage;
			vPos = _vPos;
			fStartScale = _fStartScale;
			fEndScale = _fEndScale;
			fAnimTime = _fAnimTime;
			fMaxX = _fMaxX;
			fMinX = _fMinX;
			fWaitTime = _fWaitTime;
		}
	}

	public lwEffectMgr		m_FxMng;
	public TextMeshProUGUI	m_textMesh;

	float m_fAnimTime;
	float m_fWaitTime		= -1.0f;
	float m_fScaleRatio		= 0.5f;

	public override void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data) {
		base.Init(dlg, prefId, data);
		FxFeedBackData fbData = (FxFeedBackData)data;
		Setup(fbData);
	}

	public void Setup(FxFeedBackData fbData) {
		
		m_fAnimTime = fbData.fAnimTime;
		gameObject.transform.localPosition = fbData.vPos;
		SetMessage(fbData.sMessage);
		float fOutsideX = ComputeMoveX(fbData.fMinX, fbData.fMaxX, fbData.vPos.x);
		m_fWaitTime = fbData.fWaitTime;
		
		Vector3 vStartScale = Vector3.one * fbData.fStartScale;
		Vector3 vEndScale = Vector3.one * fbData.fEndScale;
		m_FxMng.AddEffect(new lwEffectScale(vStartScale, vEndScale, m_fAnimTime / 2.0f, false, true), OnEndScale, null);
		// A zero shift means the text already fits, so no sideways move is queued.
		if (fOutsideX != 0f) {
			lwEffectMove moveFx = new lwEffectMove();
			Vector3 vStart = fbData.vPos;
			vStart.x += fOutsideX;
			moveFx.InitWithTime(fbData.vPos, vStart, m_fAnimTime / 2.0f, false, true);
			m_FxMng.AddEffect(moveFx);
		}

		gameObject.transform.localScale = vStartScale;
	}

	/// <summary>
	/// Returns how far to slide the text so that both edges fit between fMinX and fMaxX, using half
	/// the text rect width as the half-extent. The right edge is checked first. Example: width 200,
	/// fX 480 and fMaxX 540 give a right edge of 580 and a shift of -40.
	/// </summary>
	float ComputeMoveX(float fMinX, float fMaxX, float fX) {
		float fMove = 0f;
		float fSpriteSize = GetSpriteSize() / 2.0f;
		if (fX + fSpriteSize > fMaxX) {
			fMove = fMaxX - (fX + fSpriteSize);
		} else if (fX - fSpriteSize < fMinX) {
			fMove = fSpriteSize - (fX - fMinX);
		}
		return fMove;
	}

	public void SetMessage(string sMessage) {
		if (m_textMesh != null) {
			m_textMesh.text = sMessage;
		}
	}

	public float GetSpriteSize() {
		return (m_textMesh.rectTransform.sizeDelta.x);
	}

	public void OnEndScale(object data) {
		Vector3 vStart = gameObject.transform.localPosition;
		Vector3 vEnd = vStart;
		vEnd.y += 10;

		lwEffectMove moveFx = new lwEffectMove();
		// With the 0.5 scale ratio and a 1 second animation time, this rise takes 0.5 seconds and
		// moves the popup 10 units up.
		moveFx.InitWithTime(vStart, vEnd, (1.0f - m_fScaleRatio) * m_fAnimTime, false, true);
		m_FxMng.AddEffect(moveFx, OnEndMove, null);
	}

	public void OnEndMove(object data) {
		if (m_fWaitTime < 0.0f) {
			KillMe();
		} else if (m_fWaitTime > 0.0f) {
			Invoke("KillMe", m_fWaitTime);
		}
	}

	public void KillMe() {
		EndFx();
	}
}

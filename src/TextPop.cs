/*
 * Pops up a floating text. Init places it, sets the text and colour on the TextMesh pair or else
 * on the UI Text, and scales it from the start to the end scale over half of fAnimTime, optionally
 * drifting by fMoveX over the same half. When the scale effect ends, OnEndScale moves it 50 units
 * up. OnEndMove then destroys it immediately, after a delay, or never, depending on m_fWaitTime.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextPop : MonoBehaviour
{
	public lwEffectMgr	m_FxMng;
	public TextMesh		m_txtMesh;
	public TextMesh		m_outlineTxtMesh;
	public Text			m_text;

	float				m_fAnimTime;
	float				m_fWaitTime = -1f;
	float				m_fScaleRatio = .5f;

	void Start()
	{
	}

	void Update()
	{
	}

	public void Init(Vector3 vPos , string sTxt , float fStartScale , float fEndScale , float fAnimTime, Color c , float fMoveX = 0.0f )
	{
		m_fAnimTime = fAnimTime;
		gameObject.transform.position = vPos;

		if(m_txtMesh != null) {
			m_txtMesh.text = sTxt;
			m_txtMesh.color = c;
			if(m_outlineTxtMesh != null) {
				m_outlineTxtMesh.text = sTxt;
			}
		}else if(m_text != null) {
			m_text.text = sTxt;
			m_text.color = c;
		}

		Vector3 vScale1 = new Vector3(fStartScale,fStartScale,fStartScale);
		Vector3 vScale2 = new Vector3(fEndScale,fEndScale,fEndScale);

		m_FxMng.AddEffect(new lwEffectScale(vScale1,vScale2,fAnimTime/2 , false , false),OnEndScale);
		if (fMoveX != 0.0f) {
			lwEffectMove scoreMove = new lwEffectMove();
			Vector3 endPos = vPos;
			endPos.x += fMoveX;
			scoreMove.InitWithTime(vPos, endPos, fAnimTime / 2, false, false);
			m_FxMng.AddEffect(scoreMove);

		}
		gameObject.transform.localScale = vScale1;

	}

	public float GetTextSize() {
		float scaleSize = 2.0f;
		if (m_text != null) {
			// Rough width estimate; for example, pixelsPerUnit 1, fontSize 20 and 5 characters
			// give 20*5/4 = 25, and -1 means there is no UI Text.
			return m_text.pixelsPerUnit*m_text.fontSize*m_text.text.Length/(2*scaleSize);
		}
		return -1;
	}

	public void OnEndScale( System.Object data )
	{
		Vector3 vPos1 = gameObject.transform.position;
		Vector3 vPos2 = vPos1;
		vPos2.y += 50;
		lwEffectMove move = new lwEffectMove();
		// With m_fScaleRatio 0.5 the rise lasts (1 - 0.5) * m_fAnimTime, for example 1 s for an
		// fAnimTime of 2.
		move.InitWithTime(vPos1,vPos2,(1-m_fScaleRatio)*m_fAnimTime , false , false);
		m_FxMng.AddEffect(move,OnEndMove);
	}

	public void OnEndMove( System.Object data )
	{
		// A negative wait destroys the object at once, a positive one delays KillMe by that many
		// seconds, and zero keeps the object.
		if(m_fWaitTime < 0)
			KillMe();
		else if(m_fWaitTime > 0)
			Invoke("KillMe",m_fWaitTime);
	}

	public void KillMe()
	{
		Destroy(gameObject);
	}

}

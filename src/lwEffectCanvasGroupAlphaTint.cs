/*
 * Fades a CanvasGroup's alpha as an lwEffectBase: lwEffectMgr supplies the cycle progress t, and
 * the loop type decides whether the fade repeats or bounces.
 */
using UnityEngine;

//----------------------------------------------------------------------------
// lwEffectCanvasGroupAlphaTint
// Fades the alpha of the GameObject's CanvasGroup (added when missing) from
// alphaMin to alphaMax over the duration.
//----------------------------------------------------------------------------
public class lwEffectCanvasGroupAlphaTint : lwEffectBase
{
	private float m_fAlphaFrom;
	private float m_fAlphaTo;
	private CanvasGroup m_canvasGroup = null;

	//------------------------------------------------
	public lwEffectCanvasGroupAlphaTint( float animDuration, float alphaMin = 0f, float alphaMax = 1f, lwEffectMgr.LoopType loopType = lwEffectMgr.LoopType.OneShot )
		: base( animDuration, loopType, -1, false )
	{
		m_fAlphaFrom = alphaMin;
		m_fAlphaTo = alphaMax;
	}

	//------------------------------------------------
	protected override void Apply( GameObject go, float t )
	{
		// The group is looked up on the first Apply and then cached; adding one when it is absent
		// lets a GameObject without a group still fade.
		if( m_canvasGroup == null )
		{
			m_canvasGroup = go.GetComponent<CanvasGroup>();
			if( m_canvasGroup == null )
			{
				m_canvasGroup = go.AddComponent<CanvasGroup>();
			}
		}
		// Mathf.Lerp clamps t, so with the defaults 0 and 1, a progress of 0.25 gives alpha 0.25.
		m_canvasGroup.alpha = Mathf.Lerp( m_fAlphaFrom, m_fAlphaTo, t );
	}
}

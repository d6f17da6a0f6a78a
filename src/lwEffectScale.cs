/*
 * Interpolates localScale linearly between two vectors as an lwEffectBase, with the manager
 * supplying the progress t of each cycle.
 */
using UnityEngine;

//----------------------------------------------------------------------------
// lwEffectScale
// Scales the GameObject (localScale) from one scale to another over the duration.
//----------------------------------------------------------------------------
public class lwEffectScale : lwEffectBase
{
	private Vector3 m_vFrom;
	private Vector3 m_vTo;

	//------------------------------------------------
	public lwEffectScale( Vector3 vFrom, Vector3 vTo, float fDuration, bool bLoop = false, bool bLocal = false )
		: base( fDuration, LoopFromBool( bLoop ), -1, bLocal )
	{
		m_vFrom = vFrom;
		m_vTo = vTo;
	}

	/// <summary>
	/// This overload takes the loop type and count directly, which allows PingPong or a bounded
	/// number of cycles.
	/// </summary>
	public lwEffectScale( Vector3 vFrom, Vector3 vTo, float fDuration, lwEffectMgr.LoopType eLoopType, bool bLocal = false, int nLoopCount = -1 )
		: base( fDuration, eLoopType, nLoopCount, bLocal )
	{
		m_vFrom = vFrom;
		m_vTo = vTo;
	}

	//------------------------------------------------
	protected override void Apply( GameObject go, float t )
	{
		// bLocal has no effect here; scaling from (1,1,1) to (2,2,2) at t = 0.5 gives
		// (1.5,1.5,1.5).
		go.transform.localScale = Vector3.Lerp( m_vFrom, m_vTo, t );
	}
}

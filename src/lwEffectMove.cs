using UnityEngine;

//----------------------------------------------------------------------------
// lwEffectMove
// Moves the GameObject in a straight line from one position to another over the
// duration; world position, or local position with bLocal.
//----------------------------------------------------------------------------
public class lwEffectMove : lwEffectBase
{
	private Vector3 m_vFrom;
	private Vector3 m_vTo;

	//------------------------------------------------
	public lwEffectMove()
		: base( 0f, lwEffectMgr.LoopType.OneShot, -1, false )
	{
	}

	/// <summary>
	/// Sets the move; the effect starts now.
	/// </summary>
	public void InitWithTime( Vector3 vFrom, Vector3 vTo, float fDuration, bool bLoop = false, bool bLocal = false )
	{
		m_vFrom = vFrom;
		m_vTo = vTo;
		m_fDuration = fDuration;
		m_eLoopType = LoopFromBool( bLoop );
		m_bLocal = bLocal;
		m_fStartTime = lwEffectMgr.GetCurrenTime();
	}

	//------------------------------------------------
	protected override void Apply( GameObject go, float t )
	{
		SetPosition( go.transform, Vector3.Lerp( m_vFrom, m_vTo, t ) );
	}
}

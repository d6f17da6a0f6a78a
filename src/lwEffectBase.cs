using UnityEngine;

//----------------------------------------------------------------------------
// lwEffectBase
// Base of the timed effects run by lwEffectMgr on its GameObject.
// An effect starts at its creation time (lwEffectMgr.GetCurrenTime()), or at the
// time given to SetStartTime so several effects can share one phase. Each frame
// the manager asks it to apply the progress t (0..1) of its current cycle:
//   OneShot / TYPE_NONE : one cycle, then the effect ends on t = 1;
//   Infinite            : the cycle restarts from t = 0;
//   PingPong            : t goes 0 -> 1 -> 0 ...
// nLoopCount > 0 limits Infinite to that many cycles and PingPong to that many
// round trips (the effect then ends on its last value); otherwise they never end.
// bLocal makes position/rotation effects work in the parent's space.
//----------------------------------------------------------------------------
public abstract class lwEffectBase
{
	public delegate void lwEndEffectCbk( object param );

	protected float m_fStartTime;
	protected float m_fDuration;
	protected lwEffectMgr.LoopType m_eLoopType;
	protected int m_nLoopCount;
	protected bool m_bLocal;

	//------------------------------------------------
	protected lwEffectBase( float fDuration, lwEffectMgr.LoopType eLoopType, int nLoopCount, bool bLocal )
	{
		m_fStartTime = lwEffectMgr.GetCurrenTime();
		m_fDuration = fDuration;
		m_eLoopType = eLoopType;
		m_nLoopCount = nLoopCount;
		m_bLocal = bLocal;
	}

	protected static lwEffectMgr.LoopType LoopFromBool( bool bLoop )
	{
		return bLoop ? lwEffectMgr.LoopType.Infinite : lwEffectMgr.LoopType.OneShot;
	}

	//------------------------------------------------
	public float startTime
	{
		get { return m_fStartTime; }
	}

	public void SetStartTime( float fStartTime )
	{
		m_fStartTime = fStartTime;
	}

	//------------------------------------------------
	/// <summary>
	/// Applies the effect for the time fTime; returns true once the effect is over (its last value
	/// is then applied).
	/// </summary>
	internal bool UpdateEffect( GameObject go, float fTime )
	{
		float fElapsed = Mathf.Max( 0f, fTime - m_fStartTime );
		bool bPingPong = ( m_eLoopType == lwEffectMgr.LoopType.PingPong );
		bool bLooping = bPingPong || ( m_eLoopType == lwEffectMgr.LoopType.Infinite );

		if( m_fDuration <= 0f )
		{
			if( bLooping && m_nLoopCount <= 0 )
			{
				Apply( go, 0f );
				return false;
			}
			Apply( go, bPingPong ? 0f : 1f );
			return true;
		}

		float fCycles = fElapsed / m_fDuration;
		int nCycle = Mathf.FloorToInt( fCycles );
		int nCycleCount = !bLooping ? 1 : ( m_nLoopCount > 0 ? ( bPingPong ? m_nLoopCount * 2 : m_nLoopCount ) : -1 );
		if( nCycleCount > 0 && nCycle >= nCycleCount )
		{
			Apply( go, bPingPong ? 0f : 1f );
			return true;
		}

		float t = fCycles - nCycle;
		if( bPingPong && ( nCycle & 1 ) == 1 )
		{
			t = 1f - t;
		}
		Apply( go, t );
		return false;
	}

	/// <summary>
	/// Sets the target property for the progress t (0..1) of the current cycle.
	/// </summary>
	protected abstract void Apply( GameObject go, float t );

	//------------------------------------------------
	// Helpers for position effects
	//------------------------------------------------
	protected Vector3 GetPosition( Transform tr )
	{
		return m_bLocal ? tr.localPosition : tr.position;
	}

	protected void SetPosition( Transform tr, Vector3 vPosition )
	{
		if( m_bLocal )
		{
			tr.localPosition = vPosition;
		}
		else
		{
			tr.position = vPosition;
		}
	}
}

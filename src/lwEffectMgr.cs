using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------------------------------------
// lwEffectMgr
// Runs the effects (lwEffectBase) of its GameObject: every effect added runs at
// the same time as the others, advanced in Update from the effect clock
// (GetCurrenTime). When an effect ends it is removed and its end callback is
// called with its parameter; a callback may add new effects or clear them.
// The effect clock is the real time since startup or the game time
// (Time.time), chosen for every manager by SetUseOfRealTime.
//----------------------------------------------------------------------------
public class lwEffectMgr : MonoBehaviour
{
	public enum LoopType
	{
		TYPE_NONE,
		OneShot,
		Infinite,
		PingPong,
		// Same loop as PingPong, under the spelling some callers use.
		PINGPONG = PingPong,
	}

	private class EffectEntry
	{
		public lwEffectBase m_effect;
		public lwEffectBase.lwEndEffectCbk m_endCbk;
		public object m_param;
		public bool m_bRemoved;
	}

	private static bool s_bUseRealTime = true;

	private List<EffectEntry> m_effects = new List<EffectEntry>();

	//------------------------------------------------
	// Static
	//------------------------------------------------
	/// <summary>
	/// The manager of the GameObject, added to it when it has none.
	/// </summary>
	public static lwEffectMgr GetGameObjectEffectMng( GameObject go )
	{
		lwEffectMgr mgr = go.GetComponent<lwEffectMgr>();
		if( mgr == null )
		{
			mgr = go.AddComponent<lwEffectMgr>();
		}
		return mgr;
	}

	public static void SetUseOfRealTime( bool bUseRealTime )
	{
		s_bUseRealTime = bUseRealTime;
	}

	public static float GetCurrenTime()
	{
		return s_bUseRealTime ? Time.realtimeSinceStartup : Time.time;
	}

	//------------------------------------------------
	// Effects
	//------------------------------------------------
	public void AddEffect( lwEffectBase effect, lwEffectBase.lwEndEffectCbk endCbk = null, object param = null )
	{
		EffectEntry entry = new EffectEntry();
		entry.m_effect = effect;
		entry.m_endCbk = endCbk;
		entry.m_param = param;
		m_effects.Add( entry );
	}

	/// <summary>
	/// Stops every running effect where it is. With bSilent the end callbacks are not called;
	/// otherwise they are called after the list is emptied.
	/// </summary>
	public void ClearFx( bool bSilent = false )
	{
		List<EffectEntry> cleared = new List<EffectEntry>( m_effects );
		m_effects.Clear();
		for( int i = 0; i < cleared.Count; ++i )
		{
			cleared[i].m_bRemoved = true;
		}

		if( !bSilent )
		{
			for( int i = 0; i < cleared.Count; ++i )
			{
				if( cleared[i].m_endCbk != null )
				{
					cleared[i].m_endCbk( cleared[i].m_param );
				}
			}
		}
	}

	//------------------------------------------------
	// MonoBehaviour
	//------------------------------------------------
	void Update()
	{
		if( m_effects.Count == 0 )
		{
			return;
		}

		float fTime = GetCurrenTime();
		EffectEntry[] running = m_effects.ToArray();
		for( int i = 0; i < running.Length; ++i )
		{
			EffectEntry entry = running[i];
			// Cleared by an earlier callback of this frame.
			if( entry.m_bRemoved )
			{
				continue;
			}

			if( entry.m_effect.UpdateEffect( gameObject, fTime ) )
			{
				entry.m_bRemoved = true;
				m_effects.Remove( entry );
				if( entry.m_endCbk != null )
				{
					entry.m_endCbk( entry.m_param );
				}
			}
		}
	}
}

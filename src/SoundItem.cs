/*
 * Wraps an FMOD Studio event instance so callers can test whether it is in the PLAYING state and
 * stop it immediately.
 */
using UnityEngine;
using FMOD.Studio;

public class SoundItem 
{
	readonly EventInstance m_eventInstance;
	
	public SoundItem(EventInstance eventInstance)
	{
		m_eventInstance = eventInstance;
	}
	
	public bool IsPlaying()
	{
		PLAYBACK_STATE state;
		
		m_eventInstance.getPlaybackState(out state);
		
		return state == PLAYBACK_STATE.PLAYING;
	}

	public void Stop()
	{
		m_eventInstance.stop(STOP_MODE.IMMEDIATE);
	}
}

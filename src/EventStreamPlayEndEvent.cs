/*
 * Builds a "playtime_end" event. The constructor stores the session duration, a numeric type and a
 * first-play flag held as an int, all taken as given.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamPlayEndEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected int						session_duration;
	[SerializeField]
	protected int						type;
	[SerializeField]
	protected int						firstplay;

	public EventStreamPlayEndEvent(int nSessionDuration, int nType, int nFirstPlay) : base("playtime_end")
	{
		session_duration = nSessionDuration;
		type = nType;
		firstplay = nFirstPlay;
	}
}

/*
 * Builds a "playtime_start" event that carries nothing beyond its name.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamPlayStartEvent : EventStreamBasicEvent
{
	public EventStreamPlayStartEvent() : base("playtime_start")
	{
	}
}

/*
 * Builds a "levelup" event holding only the new level number.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamPlayerLevelUpEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected int						level;

	public EventStreamPlayerLevelUpEvent(int nLevel) : base("levelup")
	{
		level = nLevel;
	}
}

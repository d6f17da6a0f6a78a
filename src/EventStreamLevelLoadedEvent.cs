/*
 * Builds a "map_loading_time" event whose only payload is a loading time, stored as given.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamLevelLoadedEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected int						loading_time;

	public EventStreamLevelLoadedEvent(int nLoadingTime ) : base("map_loading_time")
	{
		loading_time = nLoadingTime;
	}
}

// Stand-in for the Net.Zenlevel event-stream analytics: sent events are kept in memory, nothing leaves the device.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Net.Zenlevel
{
	// An analytics event: its name and the serialized fields of the subclass are the payload.
	[Serializable]
	public class EventStreamBasicEvent
	{
		[SerializeField]
		protected string event_name;

		public EventStreamBasicEvent(string eventName)
		{
			event_name = eventName;
		}

		public string eventName
		{
			get { return event_name; }
		}
	}

	// The fields sent with every event, as an asset; the game's subclass declares them.
	public class EventStreamContext : ScriptableObject
	{
	}

	// The sender: every event sent is appended to sentEvents, in order.
	public static class EventStream
	{
		static readonly List<EventStreamBasicEvent> s_sentEvents = new List<EventStreamBasicEvent>();

		public static IReadOnlyList<EventStreamBasicEvent> sentEvents
		{
			get { return s_sentEvents; }
		}

		public static void Send(EventStreamBasicEvent evt)
		{
			s_sentEvents.Add(evt);
		}
	}
}

// Stand-in for the FMOD Studio API (FMOD.Studio): buses keep their volume, events are created and listed, but no bank is loaded, so an event is over as soon as it starts.
using System.Collections.Generic;

namespace FMOD.Studio
{
	public enum PLAYBACK_STATE
	{
		PLAYING,
		STOPPED,
	}

	public enum STOP_MODE
	{
		IMMEDIATE,
	}

	// The Studio system: buses and event descriptions by path, made the first time a path is asked for.
	public class System
	{
		readonly Dictionary<string, Bus> m_buses = new Dictionary<string, Bus>();
		readonly Dictionary<string, EventDescription> m_events = new Dictionary<string, EventDescription>();

		public RESULT getBus(string path, out Bus bus)
		{
			if (!m_buses.TryGetValue(path, out bus))
			{
				bus = new Bus();
				m_buses.Add(path, bus);
			}
			return RESULT.OK;
		}

		internal EventDescription GetEvent(string path)
		{
			EventDescription description;
			if (!m_events.TryGetValue(path, out description))
			{
				description = new EventDescription();
				m_events.Add(path, description);
			}
			return description;
		}
	}

	// A mixer bus with no parent: its final volume is its own volume.
	public class Bus
	{
		float m_volume = 1f;

		public RESULT setVolume(float volume)
		{
			m_volume = volume;
			return RESULT.OK;
		}

		public RESULT getVolume(out float volume, out float finalvolume)
		{
			volume = m_volume;
			finalvolume = m_volume;
			return RESULT.OK;
		}
	}

	// An event path and its instances that are not released yet.
	public class EventDescription
	{
		readonly List<EventInstance> m_instances = new List<EventInstance>();

		public RESULT getInstanceList(out EventInstance[] array)
		{
			array = m_instances.ToArray();
			return RESULT.OK;
		}

		internal EventInstance CreateInstance()
		{
			EventInstance instance = new EventInstance(this);
			m_instances.Add(instance);
			return instance;
		}

		internal void Remove(EventInstance instance)
		{
			m_instances.Remove(instance);
		}
	}

	// One playing of an event. With no bank loaded the event has no length: it is stopped once started.
	public class EventInstance
	{
		readonly EventDescription m_description;

		internal EventInstance(EventDescription description)
		{
			m_description = description;
		}

		public RESULT start()
		{
			return RESULT.OK;
		}

		public RESULT stop(STOP_MODE mode)
		{
			return RESULT.OK;
		}

		public RESULT release()
		{
			m_description.Remove(this);
			return RESULT.OK;
		}

		public RESULT getPlaybackState(out PLAYBACK_STATE state)
		{
			state = PLAYBACK_STATE.STOPPED;
			return RESULT.OK;
		}

		// A stopped event has no channel group.
		public RESULT getChannelGroup(out ChannelGroup group)
		{
			group = null;
			return RESULT.OK;
		}
	}
}

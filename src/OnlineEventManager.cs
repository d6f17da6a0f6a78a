/*
 * Keeps a list of server-run timed events and moves their status forward over time. Load builds
 * new EventData objects from the server list, applies the local clock to each through GetStatusAt,
 * compares them with the previous list by id and type, then swaps the list in and notifies.
 * Between loads, Update re-checks every event's times once a second. Serialize and Deserialize
 * store the list as JSON under "aEvents"; Deserialize restores it silently.
 */
using System.Collections.Generic;
using UnityEngine;

//----------------------------------------------------------------------------
// OnlineEventManager
// Timed events run by the server (world leaderboard seasons, item sales).
// The server's list (user.getEvents "aEvents") is loaded with Load; each
// event is {sId, eType, eStatus, nTimeStart, nTimePreStop, nTimeEnd,
// aParams}. Between two loads the local clock moves a started event to
// PreStop then Stopped at its times. Listeners hear of every new event and
// every status change. Saved in "Online_Events".
//----------------------------------------------------------------------------
public class OnlineEventManager : MonoBehaviour
{
	/// <summary>
	/// The listener receives the EventData object held in the list, not a copy.
	/// </summary>
	public delegate void EventCallback( EventData eventData );

	public enum EventType
	{
		LeaderBoard = 0,
		ItemSales,
	}

	/// <summary>
	/// The declared order matters: GetStatusAt compares statuses with '&gt;', so Started &lt;
	/// PreStop &lt; Stopped.
	/// </summary>
	public enum EventStatus
	{
		Started = 0,
		PreStop,
		Stopped,
	}

	//------------------------------------------------------------------------
	public class EventData
	{
		public string						sId			= string.Empty;
		public EventType					eType		= EventType.LeaderBoard;
		public EventStatus					eStatus		= EventStatus.Started;
		public uint							nTimeStart	= 0;
		public uint							nTimePreStop = 0;	// 0: none
		public uint							nTimeEnd	= 0;	// 0: ends when the server says
		/// <summary>
		/// When the server sends "aParams", its dictionary replaces this empty one by reference.
		/// </summary>
		public Dictionary<string, object>	sParamsDic	= new Dictionary<string, object>();

		//--------------------------------------------------------------------
		public EventData( Dictionary<string, object> dic )
		{
			// A missing id becomes an empty string, so Find can still compare ids without null
			// checks.
			sId = lwDicTools.GetValueString( dic, "sId" ) ?? string.Empty;
			eType = ReadEnum<EventType>( dic, "eType", EventType.LeaderBoard );
			eStatus = ReadEnum<EventStatus>( dic, "eStatus", EventStatus.Started );
			nTimeStart = lwDicTools.GetValueUInt32( dic, "nTimeStart", 0 );
			nTimePreStop = lwDicTools.GetValueUInt32( dic, "nTimePreStop", 0 );
			nTimeEnd = lwDicTools.GetValueUInt32( dic, "nTimeEnd", 0 );
			Dictionary<string, object> paramsDic = lwDicTools.GetValueDictionary( dic, "aParams" );
			if( paramsDic != null )
				sParamsDic = paramsDic;
		}

		//--------------------------------------------------------------------
		public Dictionary<string, object> ToDictionary()
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add( "sId", sId );
			// Enums are written as ints; ReadEnum reads them back whether they come as numbers or
			// names.
			dic.Add( "eType", (int)eType );
			dic.Add( "eStatus", (int)eStatus );
			dic.Add( "nTimeStart", nTimeStart );
			dic.Add( "nTimePreStop", nTimePreStop );
			dic.Add( "nTimeEnd", nTimeEnd );
			dic.Add( "aParams", sParamsDic );
			return dic;
		}

		//--------------------------------------------------------------------
		// Status the local clock gives (never earlier than the known one).
		//--------------------------------------------------------------------
		public EventStatus GetStatusAt( uint nNow )
		{
			EventStatus eTimeStatus = EventStatus.Started;
			// The end time is tested before the pre-stop time, so an event past both is Stopped.
			// Example: preStop 200, end 300; at now 250 the result is PreStop, and at now 300 it
			// is Stopped.
			if( nTimeEnd != 0 && nNow >= nTimeEnd )
				eTimeStatus = EventStatus.Stopped;
			else if( nTimePreStop != 0 && nNow >= nTimePreStop )
				eTimeStatus = EventStatus.PreStop;

			// The later of the clock status and the known status wins. A status never moves back,
			// and a Stopped sent by the server stays Stopped.
			return eTimeStatus > eStatus ? eTimeStatus : eStatus;
		}

		//--------------------------------------------------------------------
		// Enums come as a number or a name.
		//--------------------------------------------------------------------
		private static T ReadEnum<T>( Dictionary<string, object> dic, string sKey, T eDefault ) where T : struct
		{
			object value = lwDicTools.GetValue( dic, sKey );
			if( value is string )
				return lwParseTools.ParseEnumSafe<T>( (string)value, eDefault );
			if( value == null )
				return eDefault;
			// A non-string value is read as an int and converted with Enum.ToObject.
			return (T)System.Enum.ToObject( typeof( T ), lwDicTools.GetValueInt32( dic, sKey, 0 ) );
		}
	}

	/// <summary>
	/// Load replaces this list wholesale; Update and SearchFirstRunning only read it or set
	/// statuses on its entries.
	/// </summary>
	private List<EventData>	m_events		= new List<EventData>();
	private EventCallback	m_cbkEvents		= null;
	/// <summary>
	/// This is a realtimeSinceStartup threshold, so the once-a-second check ignores Time.timeScale.
	/// </summary>
	private float			m_fNextCheck	= 0.0f;

	//------------------------------------------------------------------------
	public void AddCallback( EventCallback cbk )
	{
		m_cbkEvents += cbk;
	}

	public void RemoveCallback( EventCallback cbk )
	{
		m_cbkEvents -= cbk;
	}

	//------------------------------------------------------------------------
	// First event of this type that is running (started or about to stop).
	//------------------------------------------------------------------------
	public EventData SearchFirstRunning( EventType eType )
	{
		for( int i = 0; i < m_events.Count; ++i )
		{
			// The first match in server list order wins.
			if( m_events[i].eType == eType && m_events[i].eStatus != EventStatus.Stopped )
				return m_events[i];
		}
		return null;
	}

	//------------------------------------------------------------------------
	// Replaces the list with the server's. Returns true when something
	// changed: new events and status changes are told to the listeners,
	// events gone from the list are told as Stopped.
	//------------------------------------------------------------------------
	public bool Load( List<object> eventList )
	{
		// A null list leaves everything as it is, while an empty list makes every running event
		// Stopped.
		if( eventList == null )
			return false;

		uint nNow = Now();
		List<EventData> newEvents = new List<EventData>();
		for( int i = 0; i < eventList.Count; ++i )
		{
			Dictionary<string, object> dic = eventList[i] as Dictionary<string, object>;
			if( dic == null )
				continue;
			EventData eventData = new EventData( dic );
			// The local clock is applied before comparing, so an event the server still calls
			// Started but whose end has passed is reported Stopped.
			eventData.eStatus = eventData.GetStatusAt( nNow );
			newEvents.Add( eventData );
		}

		List<EventData> changed = new List<EventData>();
		for( int i = 0; i < newEvents.Count; ++i )
		{
			// Events are matched on both id and type, so the same sId under two types counts as
			// two events.
			EventData old = Find( m_events, newEvents[i].sId, newEvents[i].eType );
			if( old == null || old.eStatus != newEvents[i].eStatus )
				changed.Add( newEvents[i] );
		}
		for( int i = 0; i < m_events.Count; ++i )
		{
			EventData old = m_events[i];
			// Already-stopped events that vanish are not reported again. A vanished event is set
			// to Stopped on its old object, which is dropped from the new list.
			if( old.eStatus != EventStatus.Stopped && Find( newEvents, old.sId, old.eType ) == null )
			{
				old.eStatus = EventStatus.Stopped;
				changed.Add( old );
			}
		}

		// The list is swapped in before notifying, so listeners that query the manager see the new
		// list.
		m_events = newEvents;
		// Events from the new list are notified first, then the vanished ones, each once.
		for( int i = 0; i < changed.Count; ++i )
			Notify( changed[i] );

		return changed.Count > 0;
	}

	//------------------------------------------------------------------------
	private static EventData Find( List<EventData> events, string sId, EventType eType )
	{
		for( int i = 0; i < events.Count; ++i )
		{
			if( events[i].sId == sId && events[i].eType == eType )
				return events[i];
		}
		return null;
	}

	//------------------------------------------------------------------------
	private void Notify( EventData eventData )
	{
		if( m_cbkEvents != null )
			m_cbkEvents( eventData );
	}

	//------------------------------------------------------------------------
	// Once a second, events whose time has come change status.
	//------------------------------------------------------------------------
	void Update()
	{
		if( Time.realtimeSinceStartup < m_fNextCheck )
			return;
		m_fNextCheck = Time.realtimeSinceStartup + 1.0f;

		uint nNow = Now();
		for( int i = 0; i < m_events.Count; ++i )
		{
			EventStatus eStatus = m_events[i].GetStatusAt( nNow );
			// A status only ever changes forward here, so each step notifies exactly once.
			if( eStatus != m_events[i].eStatus )
			{
				m_events[i].eStatus = eStatus;
				Notify( m_events[i] );
			}
		}
	}

	//------------------------------------------------------------------------
	public string Serialize()
	{
		Dictionary<string, object> root = new Dictionary<string, object>();
		List<object> list = new List<object>();
		for( int i = 0; i < m_events.Count; ++i )
			list.Add( m_events[i].ToDictionary() );
		root.Add( "aEvents", list );
		// Uses the same keys as the EventData constructor, so Deserialize can read the result
		// back.
		return lwJSON.Serialize( root );
	}

	//------------------------------------------------------------------------
	// Restores the saved list without telling the listeners.
	//------------------------------------------------------------------------
	public void Deserialize( string sData )
	{
		// The list is cleared first, so empty or unparsable data leaves no events.
		m_events.Clear();
		if( string.IsNullOrEmpty( sData ) )
			return;

		Dictionary<string, object> root = lwJSON.Deserialize( sData ) as Dictionary<string, object>;
		List<object> list = root != null ? lwDicTools.GetValueList( root, "aEvents" ) : null;
		for( int i = 0; list != null && i < list.Count; ++i )
		{
			Dictionary<string, object> dic = list[i] as Dictionary<string, object>;
			if( dic != null )
				m_events.Add( new EventData( dic ) );
		}
	}

	//------------------------------------------------------------------------
	private static uint Now()
	{
		// Seconds since the Unix epoch, truncated to uint; the same clock base as the event times.
		return (uint)UnbiasedTime.Instance.GetTimeSinceUnixEpochTime();
	}
}

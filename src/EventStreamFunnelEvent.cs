/*
 * Builds a "funnel" event. The constructor passes that name to the base class and stores a step
 * number, a step name, a first-play flag held as an int, and a registration date string.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamFunnelEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected int						step;
	[SerializeField]
	protected string					name;
	[SerializeField]
	protected int						firstplay;
	/// <summary>
	/// The registration date is stored as the caller's string, with no parsing or check.
	/// </summary>
	[SerializeField]
	protected string					registration_date;

	public EventStreamFunnelEvent(int nStep, string sName, int nFirstPlay, string sRegistrationDate ) : base("funnel")
	{
		step = nStep;
		name = sName;
		firstplay = nFirstPlay;
		registration_date = sRegistrationDate;
	}
}

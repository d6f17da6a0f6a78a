/*
 * Builds a "facebook_connect" event. The constructor passes that name to the base class and stores
 * the area, the first-launch date string and a click value.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamFacebookConnectEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected string					position_area;
	[SerializeField]
	protected string					first_launch_date;
	/// <summary>
	/// This is an int rather than a bool, so callers may pass any integer and it is stored
	/// unchanged.
	/// </summary>
	[SerializeField]
	protected int						fbconnect_click;

	public EventStreamFacebookConnectEvent(string sPositionArea, string sFirstLaunchDate, int nFbConnectClick ) : base("facebook_connect")
	{
		position_area = sPositionArea;
		first_launch_date = sFirstLaunchDate;
		fbconnect_click = nFbConnectClick;
	}
}

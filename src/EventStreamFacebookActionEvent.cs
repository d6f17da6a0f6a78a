/*
 * Builds a "facebook_action" event. The constructor stores the screen area, the first-launch date,
 * a numeric action type and a receiver name alongside the name it passes to the base class.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamFacebookActionEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected string					position_area;
	[SerializeField]
	protected string					first_launch_date;
	[SerializeField]
	protected int						fbaction_type;
	[SerializeField]
	protected string					receiver_name;

	/// <summary>
	/// The first-launch date arrives as an already formatted string and is kept as is. Any date
	/// format is the caller's responsibility.
	/// </summary>
	public EventStreamFacebookActionEvent(string sPositionArea, string sFirstLaunchDate, int nFbActionType, string sReceiverName ) : base("facebook_action")
	{
		position_area = sPositionArea;
		first_launch_date = sFirstLaunchDate;
		fbaction_type = nFbActionType;
		receiver_name = sReceiverName;
	}
}

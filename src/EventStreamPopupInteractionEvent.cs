/*
 * Builds a "popup_interaction" event. The constructor stores two ints, a popup id and a status,
 * alongside the name passed to the base class.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamPopupInteractionEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected int						popup_id;
	[SerializeField]
	protected int						popup_status;

	public EventStreamPopupInteractionEvent( int nPopupId, int nPopupStatus ) : base("popup_interaction")
	{
		popup_id = nPopupId;
		popup_status = nPopupStatus;
	}
}

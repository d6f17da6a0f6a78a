/*
 * Builds a "button_clicked" event. The constructor passes that name to the base class and stores
 * the element and button ids as given, unchecked.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamButtonClickedEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected string					element_id;
	[SerializeField]
	protected string					button_id;

	public EventStreamButtonClickedEvent ( string sElementId, string sButtonId ) : base("button_clicked")
	{
		element_id = sElementId;
		button_id = sButtonId;
	}
}

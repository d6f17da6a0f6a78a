/*
 * Builds an "objective_completed" event. The constructor passes that name to the base class and
 * stores a numeric objective type, a string id and a value.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamObjectiveCompletedEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected int						objective_type;
	[SerializeField]
	protected string					objective_id;
	[SerializeField]
	protected int						objective_value;

	public EventStreamObjectiveCompletedEvent ( int nObjectiveType, string sObjectiveId, int nObjectiveValue ) : base("objective_completed")
	{
		objective_type = nObjectiveType;
		objective_id = sObjectiveId;
		objective_value = nObjectiveValue;
	}
}

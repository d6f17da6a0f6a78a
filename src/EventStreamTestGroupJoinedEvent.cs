/*
 * Builds an "abtest" event. The constructor stores a test id string and the group number the
 * player was placed in.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamTestGroupJoinedEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected string					test_id;
	[SerializeField]
	protected int						test_group;

	public EventStreamTestGroupJoinedEvent ( string sId, int nGroup ) : base("abtest")
	{
		test_id = sId;
		test_group = nGroup;
	}
}

/*
 * Builds a "booster_used" event. The constructor hands that name to the base class and stores
 * where the booster was used, which booster, and how many.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamBoosterUsedEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected string					position_area;
	[SerializeField]
	protected string					booster_id;
	[SerializeField]
	protected int						booster_amount;

	/// <summary>
	/// The amount is stored as passed, with no range check, so zero or negative counts reach the
	/// event unchanged.
	/// </summary>
	public EventStreamBoosterUsedEvent(string sPositionArea, string sBoosterId, int nBoosterAmount ) : base("booster_used")
	{
		position_area = sPositionArea;
		booster_id = sBoosterId;
		booster_amount = nBoosterAmount;
	}
}

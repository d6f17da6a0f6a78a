/*
 * Builds an "item_outgoing" event for items a player spent or lost. The constructor passes that
 * name to the base class and copies thirteen arguments into serialized fields in the order they
 * are declared.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamItemOutEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected bool					adminflag;
	[SerializeField]
	protected bool					premium;
	[SerializeField]
	protected int					item_amount;
	[SerializeField]
	protected string				item_id;
	[SerializeField]
	protected string				item_name;
	[SerializeField]
	protected string				item_type;
	[SerializeField]
	protected string				item_subtype;
	[SerializeField]
	protected string				item_quality;
	[SerializeField]
	protected int					item_level;
	[SerializeField]
	protected string				reason;
	[SerializeField]
	protected string				shop;
	/// <summary>
	/// This stands where the incoming event has item_source. The outgoing event records where in
	/// the UI the item left instead.
	/// </summary>
	[SerializeField]
	protected string				position_area;
	[SerializeField]
	protected string				transaction_id;

	/// <summary>
	/// Ten of the parameters are strings or ints that sit next to others of the same type, so
	/// argument order matters. For example, passing shop and position area swapped would still
	/// compile.
	/// </summary>
	public EventStreamItemOutEvent ( bool bAdminFlag, bool bPremium, int nItemAmount, string sItemId, string sItemName, string sItemType, string sItemSubType, string sItemQuality, int nItemLevel, string sReason, string sShop, string sPositionArea, string sTransactionId ) : base("item_outgoing")
	{
		adminflag = bAdminFlag;
		premium = bPremium;
		item_amount = nItemAmount;
		item_id = sItemId;
		item_name = sItemName;
		item_type = sItemType;
		item_subtype = sItemSubType;
		item_quality = sItemQuality;
		item_level = nItemLevel;
		reason = sReason;
		shop = sShop;
		position_area = sPositionArea;
		transaction_id = sTransactionId;
	}
}

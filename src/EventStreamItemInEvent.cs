/*
 * Builds an "item_incoming" event describing items a player gained. The constructor passes that
 * name to the base class and copies thirteen arguments into serialized fields in declaration
 * order. Nothing is checked or derived.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamItemInEvent : EventStreamBasicEvent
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
	/// <summary>
	/// Incoming events carry a source here. The outgoing event has a position_area field in this
	/// slot instead.
	/// </summary>
	[SerializeField]
	protected string				item_source;
	[SerializeField]
	protected string				reason;
	[SerializeField]
	protected string				shop;
	[SerializeField]
	protected string				transaction_id;

	/// <summary>
	/// Arguments follow field order exactly. Swapping two same-typed arguments, such as item name
	/// and item type, compiles fine but records wrong data.
	/// </summary>
	public EventStreamItemInEvent ( bool bAdminFlag, bool bPremium, int nItemAmount, string sItemId, string sItemName, string sItemType, string sItemSubType, string sItemQuality, int nItemLevel, string sItemSource, string sReason, string sShop, string sTransactionId ) : base("item_incoming")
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
		item_source = sItemSource;
		reason = sReason;
		shop = sShop;
		transaction_id = sTransactionId;
	}
}

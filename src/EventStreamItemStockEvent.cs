/*
 * Builds a "stock" event reporting how much of an item a player holds. The constructor passes that
 * name to the base class and stores eight values, including a login count.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamItemStockEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected bool					adminflag;
	/// <summary>
	/// The stock event has no premium flag, item id or transaction id. Items are identified here by
	/// name, type, subtype, quality and level only.
	/// </summary>
	[SerializeField]
	protected int					item_amount;
	[SerializeField]
	protected int					item_level;
	[SerializeField]
	protected string				item_name;
	[SerializeField]
	protected string				item_type;
	[SerializeField]
	protected string				item_subtype;
	[SerializeField]
	protected string				item_quality;
	[SerializeField]
	protected int					login_count;

	public EventStreamItemStockEvent ( bool bAdminFlag, int nItemAmount, int nItemLevel, string sItemName, string sItemType, string sItemSubType, string sItemQuality, int nLoginCount ) : base("stock")
	{
		adminflag = bAdminFlag;
		item_amount = nItemAmount;
		item_level = nItemLevel;
		item_name = sItemName;
		item_type = sItemType;
		item_subtype = sItemSubType;
		item_quality = sItemQuality;
		login_count = nLoginCount;
	}
}

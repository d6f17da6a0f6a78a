/*
 * Builds the event sent under the name "appsflyer_attribution". The constructor passes that name
 * to EventStreamBasicEvent and copies its nine string arguments into serialized fields, one
 * argument per field. Nothing is parsed or validated.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamAppsFlyerEvent : EventStreamBasicEvent
{
	[SerializeField]
	protected string					af_attr_campaign;
	[SerializeField]
	protected string					af_attr_mediasource;
	[SerializeField]
	protected string					af_attr_status;
	[SerializeField]
	protected string					af_attr_siteid;
	[SerializeField]
	protected string					af_attr_sub1;
	[SerializeField]
	protected string					af_attr_sub2;
	[SerializeField]
	protected string					af_attr_sub3;
	[SerializeField]
	protected string					af_attr_sub4;
	[SerializeField]
	protected string					af_attr_sub5;

	/// <summary>
	/// Arguments map positionally from campaign through sub5, matching field order. A null or empty
	/// string is stored unchanged, so callers must format every value before constructing.
	/// </summary>
	public EventStreamAppsFlyerEvent ( string sAfAttrCampaign, string sAfAttrMediasource, string sAfAttrStatus, string sAfAttrSiteId, string sAfAttrSub1, string sAfAttrSub2, string sAfAttrSub3, string sAfAttrSub4, string sAfAttrSub5 ) : base("appsflyer_attribution")
	{
		af_attr_campaign = sAfAttrCampaign;
		af_attr_mediasource = sAfAttrMediasource;
		af_attr_status = sAfAttrStatus;
		af_attr_siteid = sAfAttrSiteId;
		af_attr_sub1 = sAfAttrSub1;
		af_attr_sub2 = sAfAttrSub2;
		af_attr_sub3 = sAfAttrSub3;
		af_attr_sub4 = sAfAttrSub4;
		af_attr_sub5 = sAfAttrSub5;
	}
}

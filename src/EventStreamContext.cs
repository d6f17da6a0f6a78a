/*
 * Defines three serializable analytics events built on EventStreamBasicEvent. Each constructor
 * passes a fixed event name to the base class and copies its arguments into protected fields
 * marked SerializeField, so Unity serialization includes them with the event. Nothing is validated
 * or converted: a value is stored exactly as given.
 */
using System;
using UnityEngine;
using Net.Zenlevel;

[Serializable]
public class EventStreamAppLoadedEvent : EventStreamBasicEvent
{
    [SerializeField]
    protected int loading_time;

    public EventStreamAppLoadedEvent(int nLoadingTime)
        : base("app_loading_time")
    {
		loading_time = nLoadingTime;
    }
}
[Serializable]
public class EventStreamAdWatchedEvent : EventStreamBasicEvent
{
    [SerializeField]
    protected string ad_type;
    [SerializeField]
    protected string ad_status;
    [SerializeField]
    protected string ad_source;
    [SerializeField]
    protected string network_reach;

    /// <summary>
    /// All four strings are stored as passed, so null or empty values reach the serialized event
    /// unchanged.
    /// </summary>
    public EventStreamAdWatchedEvent(String sAdType, String sAdStatus, String sAdSource, String sNetworkReach)
        : base("ad_watched")
    {
		ad_type = sAdType;
		ad_status = sAdStatus;
		ad_source = sAdSource;
		network_reach = sNetworkReach;
    }
}
[Serializable]
public class EventStreamAccountMergedEvent : EventStreamBasicEvent
{
    [SerializeField]
    protected int merge_source;
    [SerializeField]
    protected int merge_uid;

    public EventStreamAccountMergedEvent(int nMergeSource, int nMergeUid)
        : base("account_merged")
    {
		merge_source = nMergeSource;
		merge_uid = nMergeUid;
    }
}

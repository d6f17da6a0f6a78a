/*
 * Wraps the shared rewarded-video ad instance to preload or show videos, turning its events into a
 * single status callback plus tracking events, and keeps on/off and reward settings for each ad
 * source. Init must run before the load calls, because it fetches the game singleton and the ad
 * instance, subscribes the handlers and builds the shared request. Each PreloadVideo or
 * LoadAndShowVideo call replaces the stored source, mode and callback, so events report against
 * the latest request only. Per-source settings come from XML or from a JSON dictionary keyed by
 * source name, and Serialize writes that same JSON shape.
 */
using UnityEngine;
using System.Collections.Generic;
using GoogleMobileAds.Api;

public class AdsManager {
	public enum AdSource {
		None = 0,
		TimerChest,
		ExtraShuffle,
		ChangeQuest,
		SpecialOffer,
		ExtraCommonCard,
		TinyGemPack,
		TinyCoinPack,
		TicketMultiplayer,
	}

	public enum AdType {
		Video = 0,
		Interstitial = 1,
	}

	public enum AdStatus {
		Started = 0,
		Opened = 1,
		Loaded = 2,
		Rewarded = 3,
		Closed = 4,
		NetworkError = 5,
		FailedToLoadNoFill = 6,
		NoMoreAds = 7,
		LeftApp = 8,
	}

	/// <summary>
	/// Counts every member including None, so 9 here; it sizes m_adParams, which is indexed by each
	/// member's integer value, so the values must stay contiguous from 0.
	/// </summary>
	public static readonly int AdSourceCount = System.Enum.GetValues(typeof(AdSource)).Length;

	private class AdParams {
		private bool m_bActive;
		private int m_nReward;

		public AdParams(lwXmlReader xr) {
			m_bActive = xr.GetAttributeBool("bActive", false);
			m_nReward = xr.GetAttributeInt("nReward", 0);
		}

		public AdParams(Dictionary<string, object> sDataDic = null) {
			m_bActive = lwDicTools.GetValueBool(sDataDic, "bActive", false);
			m_nReward = lwDicTools.GetValueInt32(sDataDic, "nReward", 0);
		}

		public bool bActive { get { return m_bActive; } }
		public int nReward { get { return m_nReward; } }

		public Dictionary<string, object> ToDictionary() {
			Dictionary<string, object> sResult = new Dictionary<string, object>();
			sResult.Add("bActive", m_bActive);
			sResult.Add("nReward", m_nReward);
			return sResult;
		}
	}

	public delegate void OnEndVideoAds(AdStatus eAdStatus);

	private OnEndVideoAds m_cbkEndVideoAds = null;
	/// <summary>
	/// Each slot stays null until settings for that source are deserialized, and the None slot is
	/// never filled.
	/// </summary>
	private AdParams[] m_adParams = new AdParams[AdSourceCount];
	private bool m_bInitGameParams = false;

	private GameSingleton m_pGame;

	/// <summary>
	/// Set true by PreloadVideo and false by LoadAndShowVideo; it decides whether a load event
	/// shows the video or only reports Loaded.
	/// </summary>
	private bool m_bOnlyPreloadVideo;
	private string m_sRewardAdsId;
	private AdSource m_eAdSource;
	private RewardBasedVideoAd m_rewardBasedVideoAd;
	private AdRequest m_adRequest;

	public void Init() {
		m_pGame = lwSingletonMonoBehaviour<GameSingleton>.instance;

		AdRequest.Builder builder = new AdRequest.Builder();

		m_sRewardAdsId = "ca-app-pub-0000000000000000/0000000000";

		m_rewardBasedVideoAd = RewardBasedVideoAd.Instance;
		m_rewardBasedVideoAd.OnAdStarted += OnVideoAdStarted;
		m_rewardBasedVideoAd.OnAdOpening += OnVideoAdOpened;
		m_rewardBasedVideoAd.OnAdLoaded += OnVideoAdLoaded;
		m_rewardBasedVideoAd.OnAdRewarded  += OnVideoAdRewarded;
		m_rewardBasedVideoAd.OnAdClosed += OnVideoAdClosed;
		m_rewardBasedVideoAd.OnAdFailedToLoad += OnVideoAdFailedToLoad;
		m_rewardBasedVideoAd.OnAdLeavingApplication += OnVideoAdLeavingApplication;

		m_adRequest = builder.Build();
	}

	/// <summary>
	/// Removes every handler added in Init, since the ad instance is shared and would otherwise
	/// keep calling into this object.
	/// </summary>
	public void Destroy() {
		m_adRequest = null;
		if(m_rewardBasedVideoAd!=null) {
			m_rewardBasedVideoAd.OnAdStarted -= OnVideoAdStarted;
			m_rewardBasedVideoAd.OnAdOpening -= OnVideoAdOpened;
			m_rewardBasedVideoAd.OnAdLoaded -= OnVideoAdLoaded;
			m_rewardBasedVideoAd.OnAdClosed -= OnVideoAdClosed;
			m_rewardBasedVideoAd.OnAdRewarded -= OnVideoAdRewarded;
			m_rewardBasedVideoAd.OnAdFailedToLoad -= OnVideoAdFailedToLoad;
			m_rewardBasedVideoAd.OnAdLeavingApplication -= OnVideoAdLeavingApplication;
			m_rewardBasedVideoAd = null;
		}
		m_pGame = null;
	}

	#region Events

	/// <summary>
	/// If a video is already loaded, the callback gets Loaded at once; otherwise Loaded arrives
	/// through OnVideoAdLoaded, and a failed load is neither tracked nor reported.
	/// </summary>
	public void PreloadVideo(AdSource eSource, OnEndVideoAds cbkEndVideoAds = null) {
		m_cbkEndVideoAds = cbkEndVideoAds;
		m_bOnlyPreloadVideo = true;
		m_eAdSource = eSource;

		if(m_rewardBasedVideoAd!=null) {
			if(m_rewardBasedVideoAd.IsLoaded()) {
				TriggerEndVideoCallback(AdStatus.Loaded);
			} else {
				m_rewardBasedVideoAd.LoadAd(m_adRequest, m_sRewardAdsId);
			}
		}
	}

	/// <summary>
	/// When nothing is loaded yet, the loading screen stays up until OnVideoAdLoaded hides it and
	/// shows the video, or until OnVideoAdFailedToLoad hides it.
	/// </summary>
	public void LoadAndShowVideo(AdSource eSource, OnEndVideoAds cbkEndVideoAds) {
		m_cbkEndVideoAds = cbkEndVideoAds;
		m_bOnlyPreloadVideo = false;
		m_eAdSource = eSource;

		if(m_rewardBasedVideoAd!=null) {
			if(m_rewardBasedVideoAd.IsLoaded()) {
				m_rewardBasedVideoAd.Show();
			} else {
				m_pGame.ShowLoading();
				m_rewardBasedVideoAd.LoadAd(m_adRequest, m_sRewardAdsId);
			}
		}
	}

	private void OnVideoAdStarted(object sender, System.EventArgs args) {
		Debug.Log("OnVideoAdStarted sender="+sender+" // "+args);
		m_pGame.tracking.EventAdWatched(m_eAdSource, AdType.Video, AdStatus.Started);
	}

	private void OnVideoAdOpened(object sender, System.EventArgs args) {
		Debug.Log("OnVideoAdOpened sender="+sender+" // "+args);
		m_pGame.tracking.EventAdWatched(m_eAdSource, AdType.Video, AdStatus.Opened);
	}

	private void OnVideoAdLoaded(object sender, System.EventArgs args) {
		Debug.Log("OnVideoAdLoaded sender="+sender);
		m_pGame.tracking.EventAdWatched(m_eAdSource, AdType.Video, AdStatus.Loaded);

		if(m_bOnlyPreloadVideo) {
			TriggerEndVideoCallback(AdStatus.Loaded);
		} else {
			m_pGame.HideLoading();
			m_rewardBasedVideoAd.Show();
		}
	}

	private void OnVideoAdClosed(object sender, System.EventArgs args) {
		Debug.Log("OnVideoAdClosed sender="+sender+" // "+args);
		m_pGame.tracking.EventAdWatched(m_eAdSource, AdType.Video, AdStatus.Closed);
		TriggerEndVideoCallback(AdStatus.Closed);
	}

	private void OnVideoAdLeavingApplication(object sender, System.EventArgs args) {
		Debug.Log("OnVideoAdLeavingApplication sender="+sender+" // "+args);
		m_pGame.tracking.EventAdWatched(m_eAdSource, AdType.Video, AdStatus.LeftApp);
	}

	private void OnVideoAdRewarded(object sender, Reward args) {
		Debug.Log("OnVideoAdRewarded sender="+sender+" args.Type="+args.Type+" args.Amount="+args.Amount);
		m_pGame.tracking.EventAdWatched(m_eAdSource, AdType.Video, AdStatus.Rewarded);
		// The callback is kept after Rewarded, so the later Closed event still reaches it.
		TriggerEndVideoCallback(AdStatus.Rewarded);
	}

	private void OnVideoAdFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
		if(m_bOnlyPreloadVideo)
			return;
		
		Debug.Log("OnVideoAdFailedToLoad sender="+sender+" // "+args.Message);
		AdStatus eStatus = AdStatus.NetworkError;
		// The match uses the lowercased message: "no ad returned from any ad server" gives
		// NoMoreAds and "no fill" gives FailedToLoadNoFill, each with its own warning popup; any
		// other message stays NetworkError with no popup.
		string sMessage = args.Message.ToLower();
		m_pGame.HideLoading();
		if(sMessage.Contains("no ad returned from any ad server")) {
			eStatus = AdStatus.NoMoreAds;
			m_pGame.ShowWarningPopup(GameParams.localizationKeys.adsNoAdToDisplayMessage);
		} else if(sMessage.Contains("no fill")) {
			eStatus = AdStatus.FailedToLoadNoFill;
			m_pGame.ShowWarningPopup(GameParams.localizationKeys.adsNoAdDisplayedMessage);
		}

		m_pGame.tracking.EventAdWatched(m_eAdSource, AdType.Video, eStatus);
		TriggerEndVideoCallback(eStatus);
	}

	/// <summary>
	/// The callback runs before it is cleared, and only the three failure statuses clear it, so
	/// Loaded, Rewarded and Closed can reach the same callback in turn.
	/// </summary>
	private void TriggerEndVideoCallback(AdStatus eAdStatus) {
		if(m_cbkEndVideoAds!=null) {
			m_cbkEndVideoAds(eAdStatus);

			switch(eAdStatus) {
				case AdStatus.NetworkError:
				case AdStatus.FailedToLoadNoFill:
				case AdStatus.NoMoreAds:
					m_cbkEndVideoAds = null;
					break;
			}
		}
	}
	#endregion
		
	#region Setup params
	
	/// <summary>
	/// Sources with no loaded settings, and None, count as disabled.
	/// </summary>
	public bool IsSourceEnabled(AdSource eSource) {
		AdParams pParams = GetParams(eSource);
		if(pParams!=null) {
			return pParams.bActive;
		}
		return false;
	}
	
	/// <summary>
	/// Returns 0 for sources with no settings.
	/// </summary>
	public int GetSourceReward(AdSource eSource) {
		AdParams pParams = GetParams(eSource);
		if(pParams!=null) {
			return pParams.nReward;
		}
		return 0;
	}
	
	public bool IsGameParamsLoaded() {
		return m_bInitGameParams;
	}
	
	/// <summary>
	/// Writes only sources that have settings, keyed by enum name, for example
	/// {"TimerChest":{"bActive":true,"nReward":5}}; Deserialize(string) reads this shape back.
	/// </summary>
	public string Serialize() {
		Dictionary<string, object> sDic = new Dictionary<string, object>();
		for(int i=0; i<m_adParams.Length; i++) {
			if(m_adParams[i]!=null) {
				sDic.Add(((AdSource)i).ToString(), m_adParams[i].ToDictionary());
			}
		}
		return lwJSON.Serialize(sDic);
	}

	/// <summary>
	/// Reads AD elements until the reader ends, ignoring any whose eSource is missing or None; a
	/// later element for the same source overwrites an earlier one. Only this overload marks the
	/// game params as loaded.
	/// </summary>
	public void Deserialize(lwXmlReader xr) {
		while(xr.Read()) {
			if(xr.IsNodeElement()) {
				if(xr.Name == "AD") {
					AdSource eSource = xr.GetAttributeEnum<AdSource>("eSource", AdSource.None);
					if(eSource!=AdSource.None) {
						m_adParams[(int)eSource] = new AdParams(xr);
					}
				}
			}
		}

		m_bInitGameParams = true;
	}

	/// <summary>
	/// Parse errors are logged together with the raw data instead of being thrown.
	/// </summary>
	public void Deserialize(string sData) {
		if(string.IsNullOrEmpty(sData))
			return;
		
		try {
			Dictionary<string, object> sDic = lwJSON.Deserialize(sData) as Dictionary<string, object>;
			Deserialize(sDic);
		} catch(System.Exception e) {
			UnityEngine.Debug.LogError("AdsManager " + e.Message + "\n\nData-" + sData);
		}
	}

	/// <summary>
	/// Each entry overwrites its source's slot and other slots keep their earlier values; keys that
	/// are unknown or None are skipped.
	/// </summary>
	public void Deserialize(Dictionary<string, object> sDataDic) {
		if(sDataDic==null)
			return;
		
		foreach(KeyValuePair<string, object> data in sDataDic) {
			AdSource eSource = lwParseTools.ParseEnumSafe<AdSource>(data.Key, AdSource.None);
			if(eSource!=AdSource.None) {
				m_adParams[(int)eSource] = new AdParams(data.Value as Dictionary<string, object>);
			}
		}
	}

	private AdParams GetParams(AdSource eSource) {
		return m_adParams[(int)eSource];
	}
	#endregion

	/// <summary>
	/// Maps the items a player receives to the ad source that rewards them: several items mean a
	/// special offer, and a single item is matched by type and index, so one Real currency item
	/// gives TinyGemPack; any unmatched item gives None.
	/// </summary>
	internal AdSource GetSource(GameInventory.GameItem[] itemsGet) {
		AdSource eSource = AdSource.None;
		if(itemsGet.Length>1) {
			// Only special offers return more than one game-item
			eSource = AdSource.SpecialOffer;
		} else {
			switch(itemsGet[0].eType) {
				case GameInventory.ItemType.Currency:
					switch((GameInventory.Currency)itemsGet[0].nIndex) {
						case GameInventory.Currency.Real:
							eSource = AdSource.TinyGemPack;
							break;
						case GameInventory.Currency.Virtual:
							eSource = AdSource.TinyCoinPack;
							break;
					}
					break;
				case GameInventory.ItemType.Shuffle:
					eSource = AdSource.ExtraShuffle;
					break;
				case GameInventory.ItemType.Ticket:
					switch((GameInventory.Ticket)itemsGet[0].nIndex) {
						case GameInventory.Ticket.Multiplayer:
							eSource = AdSource.TicketMultiplayer;
							break;
					}
					break;
			}
		}
		return eSource;
	}
}

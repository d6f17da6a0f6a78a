// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): a load succeeds on the next frame; Show plays the loaded video to its end
// (opening, started, rewarded with the ad unit's reward, closed), after which nothing is loaded; with nothing loaded it does nothing.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class Reward : EventArgs
	{
		internal Reward(string type, double amount)
		{
			Type = type;
			Amount = amount;
		}

		public string Type { get; private set; }

		public double Amount { get; private set; }
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class RewardBasedVideoAd
	{
		static readonly RewardBasedVideoAd s_instance = new RewardBasedVideoAd();

		public static RewardBasedVideoAd Instance
		{
			get { return s_instance; }
		}

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdStarted;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdLeavingApplication;

		// The ad unit whose video is loaded, null when none is.
		string m_loadedAdUnitId;
		// The frame hook that answers the load under way; a second load while one is under way is answered by it.
		AdLoader m_loading;

		public void LoadAd(AdRequest request, string adUnitId)
		{
			if (m_loading == null)
			{
				m_loading = new GameObject("RewardBasedVideoAd").AddComponent<AdLoader>();
				m_loading.m_ad = this;
				m_loading.m_adUnitId = adUnitId;
			}
		}

		public bool IsLoaded()
		{
			return m_loadedAdUnitId != null;
		}

		// Every ad unit here gives one "Reward".
		public void Show()
		{
			if (m_loadedAdUnitId == null)
			{
				return;
			}
			m_loadedAdUnitId = null;
			Raise(OnAdOpening, EventArgs.Empty);
			Raise(OnAdStarted, EventArgs.Empty);
			Raise(OnAdRewarded, new Reward("Reward", 1));
			Raise(OnAdClosed, EventArgs.Empty);
		}

		void Raise<T>(EventHandler<T> handler, T args)
		{
			if (handler != null)
			{
				handler(this, args);
			}
		}

		// Answers a load in its first Update, as the SDK answers on the main thread.
		sealed class AdLoader : MonoBehaviour
		{
			internal RewardBasedVideoAd m_ad;
			internal string m_adUnitId;

			void Update()
			{
				Destroy(gameObject);
				m_ad.m_loading = null;
				m_ad.m_loadedAdUnitId = m_adUnitId;
				m_ad.Raise(m_ad.OnAdLoaded, EventArgs.Empty);
			}
		}
	}
}

// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): no ad network answers, so every load fails with "no ad network", nothing is ever loaded and no video is ever watched to the end.
using System;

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

		public void LoadAd(AdRequest request, string adUnitId)
		{
			EventHandler<AdFailedToLoadEventArgs> handler = OnAdFailedToLoad;
			if (handler != null)
			{
				handler(this, new AdFailedToLoadEventArgs { Message = "no ad network" });
			}
		}

		// No load ever succeeds.
		public bool IsLoaded()
		{
			return false;
		}

		// Nothing is loaded, so there is nothing to show.
		public void Show()
		{
		}
	}
}

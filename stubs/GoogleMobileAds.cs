// Stand-in for the ad network (GoogleMobileAds.Api): an ad service is not rebuilt here. Ads load at
// once; showing one prints a line; a rewarded video plays to its end and hands over its reward.
using System;

namespace GoogleMobileAds.Api
{
    public class BannerView
    {
        public event EventHandler<EventArgs> OnAdLoaded;

        public void LoadAd() => this.OnAdLoaded?.Invoke(this, EventArgs.Empty);

        public void Show() => Console.WriteLine("ad: banner shown");

        public void Hide() => Console.WriteLine("ad: banner hidden");

        public void Destroy() => Console.WriteLine("ad: banner gone");
    }

    public class InterstitialAd
    {
        private readonly string adUnitId;

        public InterstitialAd(string adUnitId) => this.adUnitId = adUnitId;

        public event EventHandler<EventArgs> OnAdLoaded;

        public void LoadAd() => this.OnAdLoaded?.Invoke(this, EventArgs.Empty);

        public void Show() => Console.WriteLine("ad: interstitial " + this.adUnitId);
    }

    public class RewardedAd
    {
        public event EventHandler<EventArgs> OnAdLoaded;

        public event EventHandler<EventArgs> OnUserEarnedReward;

        public void LoadAd() => this.OnAdLoaded?.Invoke(this, EventArgs.Empty);

        public void Show()
        {
            Console.WriteLine("ad: rewarded video played");
            this.OnUserEarnedReward?.Invoke(this, EventArgs.Empty);
        }
    }
}

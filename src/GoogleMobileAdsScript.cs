/*
 * Wraps the game's ad calls. The banner is a single object that is made once and then reused. Each
 * interstitial or rewarded-video request builds a new ad, which shows itself as soon as its load
 * event fires. OnSuccessfull reports every load with a label: "banner", the ad unit id, or
 * "rewarded video". OnRewardedVideo passes on the earned reward. The isRemoveAds flag is never
 * cleared once set, and it stops banner and interstitial requests but not RequestRewardedVideo.
 */
using System;
using GoogleMobileAds.Api;
using UnityEngine;

/// <summary>
/// The ad network: a banner on the menus, full-screen ads and the rewarded video. After
/// SetRemoveAds no banner or full-screen ad shows, whoever asks.
/// </summary>
public class GoogleMobileAdsScript : MonoBehaviour
{
    private BannerView bannerView;

    private bool isRemoveAds;

    public event Action<object> OnRewardedVideo;

    public event Action<object, string> OnSuccessfull;

    public void RequestBanner()
    {
        if (this.isRemoveAds)
        {
            return;
        }

        // The banner is created and loaded only on the first call; later calls just show the one
        // already made.
        if (this.bannerView == null)
        {
            this.bannerView = new BannerView();
            this.bannerView.OnAdLoaded += (sender, e) => this.OnSuccessfull?.Invoke(this, "banner");
            this.bannerView.LoadAd();
        }
        this.bannerView.Show();
    }

    public void BannerShow()
    {
        if (!this.isRemoveAds && this.bannerView != null)
        {
            this.bannerView.Show();
        }
    }

    public void BannerHide()
    {
        if (this.bannerView != null)
        {
            this.bannerView.Hide();
        }
    }

    public void SetRemoveAds()
    {
        this.isRemoveAds = true;
        if (this.bannerView != null)
        {
            // Destroying and nulling the banner makes later BannerShow and BannerHide calls do
            // nothing.
            this.bannerView.Destroy();
            this.bannerView = null;
        }
    }

    public void RequestInterstitial(string adUnitId)
    {
        if (this.isRemoveAds)
        {
            return;
        }

        // Each call makes a new ad, and the load handler captures it so the ad can show itself.
        var interstitialAd = new InterstitialAd(adUnitId);
        interstitialAd.OnAdLoaded += (sender, e) =>
        {
            this.OnSuccessfull?.Invoke(this, adUnitId);
            interstitialAd.Show();
        };
        interstitialAd.LoadAd();
    }

    public void RequestRewardedVideo()
    {
        var rewardedAd = new RewardedAd();
        rewardedAd.OnUserEarnedReward += (sender, e) => this.OnRewardedVideo?.Invoke(this);
        rewardedAd.OnAdLoaded += (sender, e) =>
        {
            this.OnSuccessfull?.Invoke(this, "rewarded video");
            rewardedAd.Show();
        };
        rewardedAd.LoadAd();
    }
}

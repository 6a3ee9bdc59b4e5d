// Stand-in for the AnyThink (TopOn) ad-mediation SDK for Unity: auto-loaded interstitial and rewarded video ads
// and banners of AnyThinkAds.Api. No ad is ever loaded here: none is ever ready, showing does nothing,
// and no event (so no reward) is ever raised.
using System;
using System.Collections.Generic;

namespace AnyThinkAds.Api
{
    /// <summary>
    /// In this stub, auto ads never load. Readiness checks always give false, where the AnyThink
    /// SDK reports whether an auto-loaded ad is ready. Showing does nothing, and the load-failure,
    /// video-failure and reward events are never raised.
    /// </summary>
    public class ATInterstitialAutoAdClient
    {
        public event EventHandler<ATAdErrorEventArgs> onAdLoadFailureEvent;
        public event EventHandler<ATAdEventArgs> onAdVideoFailureEvent;
    }

    public class ATInterstitialAutoAd
    {
        public static readonly ATInterstitialAutoAd Instance = new ATInterstitialAutoAd();

        public ATInterstitialAutoAdClient client = new ATInterstitialAutoAdClient();

        public void addAutoLoadAdPlacementID(string[] placementIdList)
        {
        }

        public void removeAutoLoadAdPlacementID(string[] placementIdList)
        {
        }

        public bool autoLoadInterstitialAdReadyForPlacementID(string placementId)
        {
            return false;
        }

        public void showAutoAd(string placementId)
        {
        }
    }

    public class ATRewardedAutoVideoClient
    {
        public event EventHandler<ATAdErrorEventArgs> onAdLoadFailureEvent;
        public event EventHandler<ATAdEventArgs> onRewardEvent;
    }

    public class ATRewardedAutoVideo
    {
        public static readonly ATRewardedAutoVideo Instance = new ATRewardedAutoVideo();

        public ATRewardedAutoVideoClient client = new ATRewardedAutoVideoClient();

        public void addAutoLoadAdPlacementID(string[] placementIdList)
        {
        }

        public void removeAutoLoadAdPlacementID(string[] placementIdList)
        {
        }

        public bool autoLoadRewardedVideoReadyForPlacementID(string placementId)
        {
            return false;
        }

        public void showAutoAd(string placementId)
        {
        }
    }

    public class ATBannerAdLoadingExtra
    {
        public const string kATBannerAdShowingPisitionBottom = "kATBannerAdShowingPisitionBottom";
    }

    public class ATBannerAd
    {
        public static readonly ATBannerAd Instance = new ATBannerAd();

        public void loadBannerAd(string placementId, Dictionary<string, object> extra)
        {
        }

        public void showBannerAd(string placementId, string position)
        {
        }
    }
}

/*
 * Wraps the AnyThink ad SDK as a singleton. Advertisment.Init_Ads calls InitializeSDKDelayed; half
 * a second later this sets the channel values, requests the user's location, picks the GDPR level
 * from Advertisment's stored age and consent, and starts the SDK with this object as its init
 * listener. On initSuccess, inited is set, rewarded auto-loading starts at once and interstitial
 * auto-loading two seconds later, and both send load failures to one shared counter. Advertisment
 * polls the Loaded methods and calls the Show methods, and a completed rewarded ad is passed back
 * to Advertisment.Reward. If thirty load failures occur before any ad is shown and nothing is
 * ready, auto-loading is removed and inited is cleared, which stops further show attempts.
 */
using UnityEngine;
using AnyThinkAds.Api;
using System.Collections.Generic;
using System;
using AnyThinkAds.ThirdParty.LitJson;

public class AdvertismentChinese : MonoBehaviour, ATSDKInitListener
{
    /// <summary>
    /// Application credentials passed to ATSDKAPI.initSDK.
    /// </summary>
    private const string SdkAppId = "unexpected_platform";
    private const string SdkKey = "unexpected_platform";

    public static AdvertismentChinese AC;

    /// <summary>
    /// Each format uses one placement ID to register, poll, show and remove auto-loading, so all
    /// these calls must use the same value.
    /// </summary>
    private static string mPlacementId_interstitial_all = "unexpected_platform";
    /// <summary>
    /// Set by initSuccess and cleared by the give-up path in onAdLoadFail; Advertisment checks it
    /// before each load query and each show.
    /// </summary>
    public bool inited;
    
    private static string interstitialShowingScenario = "unexpected_platform";

    private static string mPlacementId_rewardvideo_all = "unexpected_platform";
    private static string rewardvideoShowingScenario = "unexpected_platform";

    private static string mPlacementId_banner_all = "unexpected_platform";
    private static string bannerShowingScenario = "unexpected_platform";

    private int screenWidth;



    private void Awake()
    {
        // Only the first instance is kept; a later copy destroys its whole object.
        if (AC != null)
        {
            UnityEngine.Object.Destroy(gameObject);
            return;
        }
        AC = this;
    }

    /// <summary>
    /// Calls the GetOAID method on the current Android activity through the Unity player class;
    /// this works only on an Android device.
    /// </summary>
    void TestLbrary()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("GetOAID");
    }

    public void OnJavaMsg(string msg)
    {
        Debug.Log(msg);
    }

    /// <summary>
    /// Matches the Unity log-callback signature and writes the message and stack trace back to the
    /// log.
    /// </summary>
    public void LogCallback(string condition, string stackTrace, LogType type)
    {
        Debug.Log(condition);
        Debug.Log(stackTrace);
    }

    // Use this for initialization
    void Start()
    {
    }

    public void InitializeSDKDelayed()
    {
        // Invoked by name after 0.5 s, so InitializeSDK runs half a second after
        // Advertisment.Init_Ads asks for it.
        Invoke("InitializeSDK", 0.5f);
    }
    public void InitializeSDK()
    {
        //Step 2:  Set your ChannelID and SubChannelID which are provided by operations or sales
        ATSDKAPI.setChannel("unity3d_test_channel");
        ATSDKAPI.setSubChannel("unity3d_test_Subchannel");

        /*
         * To decide if you should users the Location Service
         * at ATGetUserLocationListener to get locationInEU result
         */
        ATSDKAPI.getUserLocation(new GetLocationListener());

        // Relies on Advertisment.AD being present. Age 14 with npa 0 gives PERSONALIZED, while age
        // 12 or npa 1 gives NONPERSONALIZED; the level is set before initSDK is called.
        if (Advertisment.AD.npa_value == 1 || Advertisment.AD.age_value < 13) //для Европы ставится в зависимости от Non Personalized Ads (Запрет персонализированной рекламы) или возраст реального пользователя
            ATSDKAPI.setGDPRLevel(ATSDKAPI.NONPERSONALIZED);
        else
            ATSDKAPI.setGDPRLevel(ATSDKAPI.PERSONALIZED);

        
        // Passing this object as the listener is what routes the outcome to initSuccess or
        // initFail.
        ATSDKAPI.initSDK(SdkAppId, SdkKey, this);
    }

    /*********************
    * Callback of SDK initialization - begin 
   *********************/

    /* init fail callback */
    public void initFail(string msg)
    {
        // Only logs; inited stays false, so Advertisment never queries or shows ads after a failed
        // start.
        Debug.Log("Developer callback SDK initFail:" + msg);
    }

    /* init success callback */
    public void initSuccess()
    {
        inited = true;
        // Interstitial setup waits two seconds, while rewarded setup runs at once; both attach
        // onAdLoadFail, so their failures add to one counter.
        Invoke("InitializeInterstitialAds", 2f);
        InitializeRewardedAds();
    }
    /*********************
    * Callback of SDK initialization - end 
   *********************/

    #region InterstitialAds
    public void InitializeInterstitialAds()
    {

        /* Add listener*/
        ATInterstitialAutoAd.Instance.client.onAdLoadFailureEvent += onAdLoadFail;
        // Interstitial load failures go into the shared counter; video failures are only logged.
        ATInterstitialAutoAd.Instance.client.onAdVideoFailureEvent += onAdVideoFailure;

        /*
         *waterFall AutoLoad
         */
        string[] placementIdList = 
            {
            mPlacementId_interstitial_all
        };

        // Auto-loading keeps an ad ready for this placement, which InterstitialAdsLoaded then
        // polls.
        ATInterstitialAutoAd.Instance.addAutoLoadAdPlacementID(placementIdList);

    }

    public void InterstitialAdsShow()
    {
        ATInterstitialAutoAd.Instance.showAutoAd(mPlacementId_interstitial_all);
        // Clearing adsNeverShowed ends the failure-limit check in onAdLoadFail for the rest of the
        // session.
        adsNeverShowed = false;
    }

    public bool InterstitialAdsLoaded()
    {
        Debug.Log("InterstitialAdsLoaded check");

        // True only when the auto-loaded interstitial for this placement is ready to show.
        return ATInterstitialAutoAd.Instance.autoLoadInterstitialAdReadyForPlacementID(mPlacementId_interstitial_all);
    }
    #endregion
    #region RewardedVideoAds
    private void InitializeRewardedAds()
    {
        /* Add listener*/
        ATRewardedAutoVideo.Instance.client.onAdLoadFailureEvent += onAdLoadFail;
        // The SDK's reward event goes to Reward, which forwards it to Advertisment.
        ATRewardedAutoVideo.Instance.client.onRewardEvent += Reward;

        /*
         *waterFall AutoLoad
         */
        string[] placementIdList =  {
            mPlacementId_rewardvideo_all
        };

        ATRewardedAutoVideo.Instance.addAutoLoadAdPlacementID(placementIdList);

    }

    public void RewardedAdsShow()
    {
        ATRewardedAutoVideo.Instance.showAutoAd(mPlacementId_rewardvideo_all);
        // Like the interstitial show, this ends the failure-limit check.
        adsNeverShowed = false;

    }

    public bool RewardedAdsLoaded()
    {
        return ATRewardedAutoVideo.Instance.autoLoadRewardedVideoReadyForPlacementID(mPlacementId_rewardvideo_all);
    }

    public void Reward(object sender, ATAdEventArgs erg)
    {
        // Advertisment.AD must exist, because the bonus is chosen there by the active scene and
        // panels.
        Advertisment.AD.Reward();
    }


    #endregion


    #region BannerAds
    private void InitializeBannerAds()
    {
        screenWidth = Screen.width;
        Dictionary<string, object> localExtra = new Dictionary<string, object>();

        // Loads a banner with no extra options; BannerAdsShow later places it at the bottom of the
        // screen.
        ATBannerAd.Instance.loadBannerAd(mPlacementId_banner_all, localExtra);
    }

    public void BannerAdsShow()
    {
        ATBannerAd.Instance.showBannerAd(mPlacementId_banner_all, ATBannerAdLoadingExtra.kATBannerAdShowingPisitionBottom);

        adsNeverShowed = false;

    }
    public void BannerAdsHide()
    {
    }
    public bool BannerAdsLoaded()
    {
        return false;
    }

    #endregion

    #region Callback of Rewarded Video Ad
    public void onAdVideoFailure(object sender, ATAdEventArgs erg)
    {
        Debug.Log("Developer callback onAdVideoFailure :" + erg.placementId);

    }

    /// <summary>
    /// Counts failures from both formats together and is never reset.
    /// </summary>
    int loadFailCount = 0;
    public void onAdLoadFail(object sender, ATAdErrorEventArgs erg)
    {
        loadFailCount++;
        Debug.Log("Load fail count = " + loadFailCount);
        Debug.Log("Developer callback onAdLoadFail : : " + erg.placementId + "--erg.errorCode:" + erg.errorCode + "--msg:" + erg.errorMessage);
        // The limit is checked only while no ad has been shown and the SDK is still marked as
        // started.
        if (adsNeverShowed && inited)
        {
            // The check first passes on the 30th failure. If nothing is ready then, ads are
            // switched off; if either format is ready, adsNeverShowed is cleared and the check
            // stops for good.
            if (loadFailCount > 29) //достигли лимита неудач по загрузке
            {
                if (!RewardedAdsLoaded() && !InterstitialAdsLoaded())
                {
                    Debug.Log("Disable Ads");
                    // With inited cleared, Advertisment's checks return early, and removing both
                    // placements stops further automatic load requests.
                    inited = false;
                    //откажемся от механизма проверки загрузки рекламы
                    string[] placementIdList =  {
                        mPlacementId_rewardvideo_all
                    };
                    ATRewardedAutoVideo.Instance.removeAutoLoadAdPlacementID(placementIdList);
                    string[] placementIdListInter =  {
                    mPlacementId_interstitial_all
                }; ATInterstitialAutoAd.Instance.removeAutoLoadAdPlacementID(placementIdListInter);


                }
                else adsNeverShowed = false; //следующие запросы будем слать по требованию
            }

        }
    }
    public void onAdLoad(object sender, ATAdEventArgs erg)
    {
        // These callbacks only log, serializing the SDK's callback info with LitJson where it is
        // available.
        Debug.Log("Developer callback onAdLoad :" + erg.placementId);
    }
    public void onAdClick(object sender, ATAdEventArgs erg)
    {
        Debug.Log("Developer callback onAdClick :" + erg.placementId
                + "->" + JsonMapper.ToJson(erg.callbackInfo.toDictionary()));

    }
    public void onAdClose(object sender, ATAdRewardEventArgs erg)
    {
        Debug.Log("Developer callback onAdClose :" + erg.placementId);

    }
    public void onAdVideoStart(object sender, ATAdEventArgs erg)
    {
        Debug.Log("Developer onAdVideoStart------->" + JsonMapper.ToJson(erg.callbackInfo.toDictionary()));
    }

    public void onAdVideoEnd(object sender, ATAdEventArgs erg)
    {
        Debug.Log("Developer onAdVideoEnd------->" + JsonMapper.ToJson(erg.callbackInfo.toDictionary()));
    }

    public void onAdVideoClosed(object sender, ATAdEventArgs erg)
    {
        Debug.Log("Developer onAdVideoClosed------->" + JsonMapper.ToJson(erg.callbackInfo.toDictionary()));
    }

    public void onAdVideoPlayFail(object sender, ATAdErrorEventArgs erg)
    {
        Debug.Log("Developer onAdVideoPlayFail------->" + JsonMapper.ToJson(erg.errorMessage));
    }
    #endregion


    /// <summary>
    /// Receives the location result that InitializeSDK requests.
    /// </summary>
    private class GetLocationListener : ATGetUserLocationListener
    {

        public void didGetUserLocation(int location)
        {
            Debug.Log("Developer callback didGetUserLocation(): " + location);

            // Opens the SDK's consent dialog only for a user located in the EU whose GDPR level is
            // still unknown.
            if (location == ATSDKAPI.kATUserLocationInEU)
            {
                /*
                 * Check the GDPR ConsentInfo
                 *
                 */
                if (ATSDKAPI.getGDPRLevel() == ATSDKAPI.UNKNOWN)
                {
                    ATSDKAPI.showGDPRAuth();
                }

            }
        }

    }

    /// <summary>
    /// Logs each download event for an ad with its byte counts, file name and app name.
    /// </summary>
    private class ATDownloadListener : ATDownloadAdListener
    {

        public void onDownloadFail(string placementId, ATCallbackInfo callbackInfo,
                                    long totalBytes, long currBytes, string fileName, string appName)
        {
            Debug.Log("Developer onDownloadFail------->" + JsonMapper.ToJson(callbackInfo.toDictionary())
                + "\n, totalBytes: " + totalBytes + ", currBytes:" + currBytes
                + "\n, fileName: " + fileName + ", appName: " + appName);
        }

        public void onDownloadFinish(string placementId, ATCallbackInfo callbackInfo,
                                        long totalBytes, string fileName, string appName)
        {
            Debug.Log("Developer onDownloadFinish------->" + JsonMapper.ToJson(callbackInfo.toDictionary())
               + "\n, totalBytes: " + totalBytes
               + "\n, fileName: " + fileName + ", appName: " + appName);
        }

        public void onDownloadPause(string placementId, ATCallbackInfo callbackInfo,
                                        long totalBytes, long currBytes, string fileName, string appName)
        {
            Debug.Log("Developer onDownloadPause------->" + JsonMapper.ToJson(callbackInfo.toDictionary())
               + "\n, totalBytes: " + totalBytes + ", currBytes:" + currBytes
               + "\n, fileName: " + fileName + ", appName: " + appName);
        }

        public void onDownloadStart(string placementId, ATCallbackInfo callbackInfo,
                                        long totalBytes, long currBytes, string fileName, string appName)
        {
            Debug.Log("Developer onDownloadStart------->" + JsonMapper.ToJson(callbackInfo.toDictionary())
               + "\n, totalBytes: " + totalBytes + ", currBytes:" + currBytes
               + "\n, fileName: " + fileName + ", appName: " + appName);
        }

        public void onDownloadUpdate(string placementId, ATCallbackInfo callbackInfo,
                                        long totalBytes, long currBytes, string fileName, string appName)
        {
            Debug.Log("Developer onDownloadUpdate------->" + JsonMapper.ToJson(callbackInfo.toDictionary())
               + "\n, totalBytes: " + totalBytes + ", currBytes:" + currBytes + "\n, fileName: " + fileName + ", appName: " + appName);
        }

        public void onInstalled(string placementId, ATCallbackInfo callbackInfo, string fileName, string appName)
        {
            Debug.Log("Developer onInstalled------->" + JsonMapper.ToJson(callbackInfo.toDictionary())
              + "\n, fileName: " + fileName + ", appName: " + appName);
        }

    }

    /// <summary>
    /// Starts true and is cleared by any show call or by onAdLoadFail once an ad is found ready;
    /// while true it lets the failure limit switch ads off.
    /// </summary>
    private bool adsNeverShowed = true;

}

/*
 * Keeps one persistent ad controller. At startup it decides whether ads run, stores the player's
 * age and non-personalized-ad choice in PlayerPrefs, and sends rewarded and interstitial requests
 * to the AdvertismentChinese singleton. Start hides settings buttons according to the Is_Chinese,
 * For_Distribution and noadv flags. It then takes one of three paths: load the saved consent and
 * call Init_Ads, open the GDPR panel, or save default values and initialize. Init_Ads starts the
 * provider only when the system or game language is Chinese, and every show or load check also
 * needs the provider's inited flag. GetAdsSettings later takes the interstitial interval from a
 * remote colon-separated file, and Reward turns a finished rewarded ad into a menu or in-game
 * bonus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;


public class Advertisment : MonoBehaviour
{

    /// <summary>
    /// Inspector flags: Is_Pro forces noadv in Start, while Is_Chinese and For_Distribution only
    /// decide which settings buttons Start hides.
    /// </summary>
    public bool Is_Pro;
    public bool Is_Chinese;
    public bool For_Distribution;
    public bool Yandex;
    public bool Huawei;
    public bool is_Russian_IP;
    public bool paidColors;
    public bool GooglePlayVersion;

    public bool first_start = true;

    public static Advertisment AD;

    /// <summary>
    /// noadv stops every show and load check in this class; nointerstitialadv stops only
    /// ShowInterstitial.
    /// </summary>
    public bool noadv;
    public bool nointerstitialadv;
    public bool nobanner;

    /// <summary>
    /// Start of the interstitial cooldown; the far-past value lets the first ShowInterstitial call
    /// pass the interval test.
    /// </summary>
    private DateTime lastAdShowedTime = new DateTime(2000, 1, 1);
    /// <summary>
    /// PlayerPrefs keys for the region flag, the age and the non-personalized flag; Start treats
    /// the region key alone as the sign that consent was already recorded.
    /// </summary>
    private string europe = "EEA";
    private string age = "Age";
    /// <summary>
    /// AdvertismentChinese.InitializeSDK reads this: an age below 13, or npa_value equal to 1,
    /// selects the non-personalized GDPR level.
    /// </summary>
    public int age_value = 15;
    private string npa = "NPA";

    private System.DateTime today;
    private System.DateTime start_day;


    /// <summary>
    /// Seconds between interstitials; GetAdsSettings can overwrite both, and for a non-Russian
    /// system language the first takes the second's value.
    /// </summary>
    public float interstitialPeriod = 150;
    public float interstitialPeriodEurope = 60;
    public int customBannerProb = -1;

    private bool ads_not_yet_displayed = true;
    public int europe_value = 0;
    public int npa_value = 0;
    
    public int customBannerAppearCount = 0;

    /// <summary>
    /// Keys of the saved email and last sync date that Start uses to restore pro status.
    /// </summary>
    private string email = "EMail";
    private string sync_date = "SyncDate";

    private void Awake()
    {
        // A second copy removes its component and its object, so AD keeps pointing at the first
        // instance.
        if (AD != null)
        {
            Destroy(this);
            Destroy(gameObject);
            return;
        }
        AD = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Keeps the ad state across scene loads; Awake makes sure only one such object survives.
        DontDestroyOnLoad(gameObject);
        noadv = true;
        ///prepare addressables
        IAPManager.IAPM.allAreFree = true;
        AddressablesManager.AM.LoadAddressables();
        
        // Pro status returns when a non-empty email is saved and the sync date parses to less than
        // eight whole days from now, in either direction because of Mathf.Abs; a sync 7 days 23
        // hours ago gives Days 7 and passes, 8 days gives 8 and fails.
        if (PlayerPrefs.HasKey(email) && PlayerPrefs.GetString(email) != "" && PlayerPrefs.HasKey(sync_date) && DateTime.TryParse(PlayerPrefs.GetString(sync_date), out DateTime date))
        {
            if (Mathf.Abs((DateTime.Now - date).Days) < 8)
            {
                if (WebSyncManager.WSM != null)
                {
                    WebSyncManager.WSM.SetToPro();

                }
            }

        }


        nointerstitialadv = false;
        nobanner = false;
        if (Is_Pro) { noadv = true; }


        if (!Is_Chinese)
        {
            GameObject.Find("Canvas").transform.Find("Panel_Settings_Menu").transform.Find("Button_Show_Privacy_Chinese").gameObject.SetActive(false);
            GameObject.Find("Canvas").transform.Find("Panel_Settings_Menu").transform.Find("Button_Show_Terms_Chinese").gameObject.SetActive(false);
        }


        // When noadv is set, the early return skips consent handling, GetAdsSettings and
        // LateStart, so first_start is not cleared by this object.
        if (noadv || Is_Chinese) //если тренга нет - не спрашивать разрешение тоже, т.к. окно удалилось
        {
            if (GameObject.Find("Button_Ad"))
            {
                GameObject.Find("Button_Ad").SetActive(false);
            }
            GameObject.Find("Canvas").transform.Find("Panel_Settings_Menu").transform.Find("Button_Privacy_Protection_Settings").gameObject.SetActive(false); //всегда отключать этот элемент
            if (Is_Chinese || For_Distribution)
            {
                GameObject.Find("Canvas").transform.Find("Panel_Settings_Menu").transform.Find("Button_Privacy_Settings").gameObject.SetActive(false);
            }
            if (noadv) return;
        }

        // Three paths: saved consent is reused, a Google Play build asks through the GDPR panel,
        // and any other build saves defaults without asking.
        if (PlayerPrefs.HasKey(europe))
        {
            europe_value = PlayerPrefs.GetInt(europe);
            age_value = PlayerPrefs.GetInt(age);
            npa_value = PlayerPrefs.GetInt(npa);
            Init_Ads();
        }
        else if (GooglePlayVersion)  //выводим диалог только для Google Play Version
        {
            GameObject.Find("Canvas").transform.Find("Panel_Dialog_GDPR").gameObject.SetActive(true);
        }
        else
        {
            // Age 14 with personalized ads allowed gives npa 0 and an age of at least 13, so
            // InitializeSDK picks the personalized level; europe_value is written as whatever it
            // holds now.
            SaveRegionPrefs(14, false);
            Init_Ads();
        }


        // Both are started by name string, so renaming GetAdsSettings or LateStart breaks these
        // calls without a compile error.
        StartCoroutine("GetAdsSettings");
        Invoke("LateStart", 1f);
    }

    /// <summary>
    /// Clears first_start one second after Start has run.
    /// </summary>
    void LateStart()
    {
        first_start = false;

    }



    public void Init_Ads()
    {
        // For any other language the provider is not started, inited stays false, and every show
        // and load check in this class fails.
        if (IsSystemOrGameLanguageChinese())
        {
            AdvertismentChinese.AC.InitializeSDKDelayed();
        }
    }



    public void ShowPrivacyOptionsForm()
    {
    }



    /// <summary>
    /// Calls HideBanner each time the application regains focus.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            HideBanner();

        }
    }

    public void HideBanner()
    {
    }


    public void ShowBanner()
    {
    }


    /// <summary>
    /// Shows the rewarded ad.
    /// </summary> 
    public void ShowRewardedAd()
    {
        if (noadv) return;
        bool adshowed = false;


        // A Chinese language with a started provider takes the first branch; any other case
        // reaches the second branch, which uses the same provider, so an ad plays only when inited
        // is set and a rewarded ad is loaded.
        if (IsSystemOrGameLanguageChinese() && AdvertismentChinese.AC.inited)
        {
            if (AdvertismentChinese.AC.RewardedAdsLoaded())
            {
                AdvertismentChinese.AC.RewardedAdsShow();
                adshowed = true;
            }
        }
        else if (!adshowed && AdvertismentChinese.AC.inited && AdvertismentChinese.AC.RewardedAdsLoaded())
        {
            AdvertismentChinese.AC.RewardedAdsShow();

        }
    }




    public bool RewardedAdIsLoaded()
    {
        // False when ads are off, the provider is not started, or nothing is loaded.
        if (noadv) return false;

        if (AdvertismentChinese.AC.inited && AdvertismentChinese.AC.RewardedAdsLoaded())
        {
            return true;
        }
        return false;
    }



    public void Reward()
    {
        // AdvertismentChinese.Reward calls this when the SDK reports a reward. In main_menu the
        // bonus goes to the mission panel, the free-play panel, or both, whichever are active; in
        // any other scene controls.CTRL grants a train.
        if (SceneManager.GetActiveScene().name == "main_menu")
        {
            if (GameObject.Find("Canvas").transform.Find("Panel_Mission_Menu").gameObject.activeSelf)
            {
                GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().skip_mission_invoke();
            }
            if (GameObject.Find("Canvas").transform.Find("Panel_FreePlay_Menu").gameObject.activeSelf)
            {
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().unlock_reward();
            }
        }
        else
        {
            controls.CTRL.AddTrainByAdsSuccess();
        }
    }


    /// <summary>
    /// Shows the intersitial ad.
    /// </summary> 
    public void ShowInterstitial()
    {
        if (noadv) return;

        if (nointerstitialadv) { return; }


        bool adshowed = false;
        // With interstitialPeriod 150 and the last ad at 12:00:00, a call at 12:02:00 gives 120 s
        // and is skipped; one at 12:02:30 gives 150 s and may show.
        bool condition = (DateTime.Now - lastAdShowedTime).TotalSeconds >= (interstitialPeriod);

        if (condition)
        {
            if (IsSystemOrGameLanguageChinese() && AdvertismentChinese.AC.inited)
            {
                if (AdvertismentChinese.AC.InterstitialAdsLoaded())                {
                    AdvertismentChinese.AC.InterstitialAdsShow();
                    adshowed = true;
                }

            }
            else          
            if (!adshowed && AdvertismentChinese.AC.inited && AdvertismentChinese.AC.InterstitialAdsLoaded())
            {
                AdvertismentChinese.AC.InterstitialAdsShow();
                adshowed = true;
            }

            // The timestamp moves only when an ad actually plays, so an unloaded ad does not
            // restart the wait.
            if (adshowed) lastAdShowedTime = DateTime.Now;
        }
    }



    /// <summary>
    /// Stores age and the non-personalized flag (true becomes 1); europe_value is saved unchanged,
    /// and Save writes PlayerPrefs to disk.
    /// </summary>
    public void SaveRegionPrefs(int player_Age, bool NonPersonalizedAds)
    {
        age_value = player_Age;
        npa_value = (NonPersonalizedAds ? 1 : 0);

        PlayerPrefs.SetInt(europe, europe_value);
        PlayerPrefs.SetInt(age, age_value);
        PlayerPrefs.SetInt(npa, npa_value);
        PlayerPrefs.Save();

    }
    /// <summary>
    /// Resets europe_value to 0 and sets it to 1 when a successful response contains "true"
    /// anywhere in its text; a failed request leaves 0.
    /// </summary>
    private IEnumerator GetRegion()
    {

        //https://support.google.com/admob/answer/9860432
        //https://adservice.google.com/getconfig/pubvendors
        europe_value = 0;
        UnityWebRequest www = UnityWebRequest.Get("https://adservice.google.com/getconfig/pubvendors");
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
            if (www.downloadHandler.text.Contains("true"))
            {
                europe_value = 1;
            }
    }

    /// <summary>
    /// Chains two requests: the first returns the external IP, which is put into the second
    /// request's path.
    /// </summary>
    private IEnumerator GetCountry()
    {
        UnityWebRequest webRequest = UnityWebRequest.Get("https://api.ipify.org");
        yield return webRequest.SendWebRequest();
        if (webRequest.result == UnityWebRequest.Result.Success)
        {
            string extIP;
            extIP = webRequest.downloadHandler.text;
            string URI = "https://ipapi.co/" + extIP + "/json/";
            webRequest = UnityWebRequest.Get(URI);

            yield return webRequest.SendWebRequest();
            if (webRequest.result == UnityWebRequest.Result.Success)
            {
                // This is a substring test on the whole response body; the flag is only ever set
                // here, never cleared.
                if (webRequest.downloadHandler.text.Contains("RU"))
                {
                    is_Russian_IP = true;
                }
            }


        }
    }

    private IEnumerator GetAdsSettings()
    {

        UnityWebRequest www = UnityWebRequest.Get("https://ads-settings.example/interstitialAds_v7.html");
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {

            // Example: "150:60:1" gives 150 and 60 and sets allAreFree; then a non-Russian system
            // language uses 60 as the interval. If the request fails, the defaults and the
            // language override are both skipped.
            string[] s = www.downloadHandler.text.Split(':');
            if (s != null)
            {
                if (s.Length > 0)
                {
                    // The invariant culture makes "60.5" parse on any device locale; a non-numeric
                    // field throws and ends the coroutine before later fields are applied.
                    interstitialPeriod = float.Parse(s[0], CultureInfo.InvariantCulture);
                }

                if (s.Length > 1)
                {
                    interstitialPeriodEurope = float.Parse(s[1], CultureInfo.InvariantCulture);
                }

                if (s.Length > 2)
                {
                    if (int.Parse(s[2]) > 0)
                    {
                        IAPManager.IAPM.allAreFree = true;
                    }

                }

                if (Application.systemLanguage != SystemLanguage.Russian)
                    interstitialPeriod = interstitialPeriodEurope;
            }
        }
    }


    public bool IsSystemOrGameLanguageChinese()
    {
        // CurrentLanguage is compared with the enum name "Chinese", so this also holds when the
        // player picks Chinese in the game on a device with another system language.
        if (Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.ChineseTraditional || LocalDictionary.CurrentLanguage == SystemLanguage.Chinese.ToString())
        {
            return true;
        }
        return false;
    }
}

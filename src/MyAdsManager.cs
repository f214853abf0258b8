/*
 * Chooses and shows banner, interstitial and rewarded-video ads across AdMob, Audience Network and
 * Unity Ads from a JSON config, and reports ad events to Firebase. RequestAdConfig fetches the
 * config and stores it on disk with an MD5 hash. OnLoadConfigFinish checks that hash before
 * parsing and falls back to the config bundled in Resources. InitAds then sorts the three lists by
 * descending weight and creates each ad through the matching network controller. Show and
 * readiness checks act on the first ready entry in that order, while reload checks visit every
 * entry; interstitial and reward results reach the game through one stored callback each, run once
 * and then cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using SimpleJSON;
using Firebase.Analytics;
using UnityEngine.Advertisements;

[System.Serializable]
public class MyAdsManager : MonoBehaviour
{
    /// <summary>
    /// Network codes matched against each entry's adtype number from the config in every switch
    /// below; an entry with any other code stays in its list but is never created, shown or
    /// reloaded.
    /// </summary>
    public const int ADTYPE_ADMOB = 0;
    public const int ADTYPE_FAN = 1;
    public const int ADTYPE_UNITY = 2;
    /// <summary>
    /// Per-format entries parsed from the config; InitAds sorts them by descending weight, and that
    /// order decides which network is tried first.
    /// </summary>
    public List<MyAdType> listInterstitial = new List<MyAdType>();
    public List<MyAdType> listBanner = new List<MyAdType>();
    public List<MyAdType> listRewardedVideo = new List<MyAdType>();
    /// <summary>
    /// Pending reward callback; set by ShowRewardVideo and cleared by OnRewardSuccess after it runs
    /// once, so a second result for the same show reaches no one.
    /// </summary>
    public System.Action<bool> m_OnRewardResult;
    /// <summary>
    /// Pending interstitial callback, set only by ShowInterstitialGameOver; OnInterstitialFinish
    /// invokes it and then clears it.
    /// </summary>
    private System.Action m_OnInterstitialFinish;
    /// <summary>
    /// Replaced by the config's unity_id when ParseAdConfig runs, and passed to
    /// Advertisement.Initialize by InitUnityAds.
    /// </summary>
    public string UNITY_GAME_ID = "YOUR_UNITY_GAME_ID";
    public int m_Counter;
    /// <summary>
    /// Set true only when ShowBanner found a ready banner and false when none was ready; HideBanner
    /// does not reset it.
    /// </summary>
    public bool SHOWING_BANNER;
    /// <summary>
    /// Singleton reference, set by the first Awake or by getInstance.
    /// </summary>
    public static MyAdsManager instance;

    /// <summary>
    /// Place names stored in interstitialPlace; tracking tells only PLACE_SHOW_GAME_OVER apart, and
    /// every other place is reported under the restart events.
    /// </summary>
    public const string PLACE_REPLAY_FROM_GAME_OVER = "replay_from_game_over";
    public const string PLACE_REPLAY_FROM_MENU = "replay_from_menu";
    public const string PLACE_HOME = "home";
    public const string PLACE_RESUME = "resume";
    public const string PLACE_SHOW_GAME_OVER = "show_game_over";

    /// <summary>
    /// Last place given to an interstitial request, read by the two interstitial tracking methods.
    /// </summary>
    public string interstitialPlace = string.Empty;
    public bool USE_LOADING = true;

    /// <summary>
    /// Keeps the first instance and destroys the GameObject of any later copy before
    /// DontDestroyOnLoad is reached, so only one manager survives scene changes.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Creates a host GameObject when none exists; AddComponent runs Awake at once on the new
    /// active object, which sets instance and marks the object to persist across scenes.
    /// </summary>
    public static MyAdsManager getInstance()
    {
        if (instance == null)
        {
            GameObject manager = new GameObject { name = "MyAdsManager" };
            instance = manager.AddComponent<MyAdsManager>();
        }
        return instance;
    }

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Rebuilds the cache from the bundled asset: the text and its MD5 go to the same two files
    /// RequestAdConfig writes, so the next hash check in OnLoadConfigFinish passes, and then the
    /// text is parsed. Any exception, including from hashing or saving, returns false.
    /// </summary>
    public bool LoadDefaultData()
    {
        try
        {
            string config = LoadConfigFromAsset();
            string md5 = MyUtils.Md5Sum(config);

            MyUtils.SaveStringToFile(config, "ad_config");
            MyUtils.SaveStringToFile(md5, "ad_config_md5");
            return ParseAdConfig(config);
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    public static string LoadConfigFromAsset()
    {
        try
        {
            // The path ends with the lowercased OS type, so each platform reads its own file under
            // Resources/Data; a missing asset makes Resources.Load return null, the .text access
            // throws, and the catch returns an empty string.
            string configString = Resources.Load<TextAsset>("Data/ad_config_" + GameConfig.GetOSType().ToLower()).text;
            return configString;
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Read default ad_config from asset fail " + ex.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Sorts each list with CompareAdType so the highest weight comes first; every selection loop
    /// below depends on this order.
    /// </summary>
    void SortListAds()
    {
        listInterstitial.Sort(new CompareAdType());
        listBanner.Sort(new CompareAdType());
        listRewardedVideo.Sort(new CompareAdType());
    }

    /// <summary>
    /// Returns the game-over interval between interstitials for the current mode: jump mode uses
    /// the classic setting, drop mode the hanging setting, and any other mode the shoot setting. A
    /// setting of 0 becomes 1 because the result is used as a modulo divisor, and modulo by 0
    /// throws.
    /// </summary>
    private int GetFreqAdFullGameOver()
    {
        int gameMode = ApplicationConfig.getInstance().m_GameMode;
        if (gameMode == GameConfig.MODE_JUMP)
        {
            if (ApplicationConfig.getInstance().CF_FREQ_ADFULL_GAME_OVER_CLASSIC == 0)
            {
                return 1;
            }
            else
            {
                return ApplicationConfig.getInstance().CF_FREQ_ADFULL_GAME_OVER_CLASSIC;
            }
        }

        if (gameMode == GameConfig.MODE_DROP)
        {
            if (ApplicationConfig.getInstance().CF_FREQ_ADFULL_GAME_OVER_HANGING == 0)
            {
                return 1;
            }
            else
            {
                return ApplicationConfig.getInstance().CF_FREQ_ADFULL_GAME_OVER_HANGING;
            }
        }
        if (ApplicationConfig.getInstance().CF_FREQ_ADFULL_GAME_OVER_SHOOT == 0)
        {
            return 1;
        }
        else
        {
            return ApplicationConfig.getInstance().CF_FREQ_ADFULL_GAME_OVER_SHOOT;
        }
    }

    /// <summary>
    /// Same rule for the home screen: a 0 setting becomes 1 so the modulo in ShowInterstitialHome
    /// never divides by zero.
    /// </summary>
    private int GetFreqAdFullHome()
    {
        if (ApplicationConfig.getInstance().CF_FREQ_ADFULL_HOME == 0)
        {
            return 1;
        }
        return ApplicationConfig.getInstance().CF_FREQ_ADFULL_HOME;
    }

    /// <summary>
    /// Asks the server for a config; every branch of the callback, failed request, good answer or
    /// parse error, ends in OnLoadConfigFinish, so ads are initialised from whatever config is on
    /// disk or bundled.
    /// </summary>
    public void RequestAdConfig()
    {
        APIConfig.getInstance().RequestAdConfig((RequestResult result) =>
        {
            // A failed request leaves the saved files untouched, so the previous download or the
            // default is reused.
            if (!result.request_state)
            {
                Debug.Log("Ads Manager Admob Error While Sending: " + result.request_data);
                OnLoadConfigFinish();
            }
            else
            {
                try
                {
                    Debug.Log("Ads Manager Admob Received: " + result.request_data);
                    string json = result.request_data;
                    JSONNode node = JSON.Parse(json);
                    // Only the nested config string is persisted, and it is hashed as it is now.
                    // OnLoadConfigFinish later re-hashes the file to detect a write that did not
                    // complete or was changed. An answer without it keeps the cached config.
                    string config = node["data"]["config"].Value;
                    string md5 = MyUtils.Md5Sum(config);

                    if (config != string.Empty)
                    {
                        MyUtils.SaveStringToFile(config, "ad_config");
                        MyUtils.SaveStringToFile(md5, "ad_config_md5");
                    }
                    OnLoadConfigFinish();
                }
                catch (Exception ex)
                {
                    Debug.LogError("Parse data fail: " + ex.Message);
                    OnLoadConfigFinish();
                }
            }
        });
    }

    /// <summary>
    /// Replaces all three lists from a JSON object holding unity_id plus banner, interstitial and
    /// reward_video arrays whose items carry adtype, weight and id. Example:
    /// {"banner":[{"adtype":0,"weight":2,"id":"x"}]} yields one AdMob banner of weight 2. The lists
    /// are cleared first, so after an exception they keep only the entries added before it and
    /// false is returned.
    /// </summary>
    public bool ParseAdConfig(string data)
    {
        Debug.Log("Ads Manager Start parse adconfig: " + data);
        listBanner.Clear();
        listInterstitial.Clear();
        listRewardedVideo.Clear();
        try
        {
            JSONNode node = JSON.Parse(data);
            UNITY_GAME_ID = node["unity_id"].Value;
            for (int i = 0; i < node["banner"].Count; i++)
            {
                int type = node["banner"][i]["adtype"].AsInt;
                float weight = node["banner"][i]["weight"].AsFloat;
                string id = node["banner"][i]["id"].Value;
                listBanner.Add(new MyAdType(type, weight, id));
                Debug.Log("Ads Manager Ads list banner add: " + type + " " + id);
            }

            for (int i = 0; i < node["interstitial"].Count; i++)
            {
                int type = node["interstitial"][i]["adtype"].AsInt;
                float weight = node["interstitial"][i]["weight"].AsFloat;
                string id = node["interstitial"][i]["id"].Value;
                listInterstitial.Add(new MyAdType(type, weight, id));
                Debug.Log("Ads Manager Ads list interstitial add: " + type + " " + id);
            }

            for (int i = 0; i < node["reward_video"].Count; i++)
            {
                int type = node["reward_video"][i]["adtype"].AsInt;
                float weight = node["reward_video"][i]["weight"].AsFloat;
                string id = node["reward_video"][i]["id"].Value;
                listRewardedVideo.Add(new MyAdType(type, weight, id));
                Debug.Log("Ads Manager Ads list video add: " + type + " " + id);
            }
            return true;
        }
        catch (Exception ex)
        {
            Debug.LogError("Parse ad config fail : " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Verifies the cache by re-hashing the saved text and comparing it with the saved hash; a
    /// mismatch or a failed parse replaces the cache with the bundled default. InitAds runs in
    /// every case, whatever the parse result, so it then works with whatever the last parse left in
    /// the lists.
    /// </summary>
    public void OnLoadConfigFinish()
    {
        string configData = MyUtils.ReadStringFromFile("ad_config");
        string md5File = MyUtils.ReadStringFromFile("ad_config_md5");
        string md5Config = MyUtils.Md5Sum(configData);

        Debug.LogWarning("Ad config on load finish:" + configData);

        if (md5File.Equals(md5Config))
        {
            if (!ParseAdConfig(configData))
            {
                LoadDefaultData();
            }
        }
        else
        {
            LoadDefaultData();
        }

        InitAds();
    }

    /// <summary>
    /// Resets both network controllers, sorts the lists and creates every configured ad. The three
    /// creators share one try, so an exception in InitBanner skips interstitial and rewarded
    /// creation; CheckReloadBanner and Unity Ads initialisation still run after it.
    /// </summary>
    void InitAds()
    {
        Debug.Log("Ads Manager Ads : Init Ads".Colored(Colors.green));
        AdmobController.getInstance().ClearAds();
        AudienceNetworkController.getInstance().ClearAds();
        SortListAds();

        try
        {
            InitBanner();
            InitInterstitial();
            InitRewardedVideo();
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Init ads error: " + ex.Message);
        }
        CheckReloadBanner();
        InitUnityAds();
    }

    /// <summary>
    /// Creates one interstitial per AdMob or Audience Network entry and stores it in that
    /// controller under the entry's adID; Unity entries are skipped here, as Unity Ads is started
    /// once by InitUnityAds with the game ID.
    /// </summary>
    void InitInterstitial()
    {
        for (int i = 0; i < listInterstitial.Count; i++)
        {
            MyAdType adType = listInterstitial[i];
            switch (adType.adType)
            {
                case MyAdsManager.ADTYPE_ADMOB:
                    AdmobController.getInstance().listInterstitial[adType.adID] = AdmobController.getInstance().CreateInterstitial(adType);
                    break;
                case MyAdsManager.ADTYPE_FAN:
                    AudienceNetworkController.getInstance().listInterstitial[adType.adID] = AudienceNetworkController.getInstance().CreateInterstitial(adType);
                    break;
                case MyAdsManager.ADTYPE_UNITY:
                    break;
            }
        }
    }

    /// <summary>
    /// Same pattern as InitInterstitial, for rewarded videos.
    /// </summary>
    void InitRewardedVideo()
    {
        for (int i = 0; i < listRewardedVideo.Count; i++)
        {
            MyAdType adType = listRewardedVideo[i];
            switch (adType.adType)
            {
                case MyAdsManager.ADTYPE_ADMOB:
                    AdmobController.getInstance().listRewardedVideo[adType.adID] = AdmobController.getInstance().CreateRewardedVideo(adType);
                    break;
                case MyAdsManager.ADTYPE_FAN:
                    AudienceNetworkController.getInstance().listRewardedVideo[adType.adID] = AudienceNetworkController.getInstance().CreateRewardedVideo(adType);
                    break;
                case MyAdsManager.ADTYPE_UNITY:
                    break;
            }
        }
    }

    /// <summary>
    /// Same pattern for banners; InitAds runs it first.
    /// </summary>
    void InitBanner()
    {
        for (int i = 0; i < listBanner.Count; i++)
        {
            MyAdType adType = listBanner[i];
            switch (adType.adType)
            {
                case MyAdsManager.ADTYPE_ADMOB:
                    AdmobController.getInstance().listBanner[adType.adID] = AdmobController.getInstance().CreateBanner(adType);
                    break;
                case MyAdsManager.ADTYPE_FAN:
                    AudienceNetworkController.getInstance().listBanner[adType.adID] = AudienceNetworkController.getInstance().CreateBanner(adType);
                    break;
                case MyAdsManager.ADTYPE_UNITY:
                    break;
            }
        }
    }

    /// <summary>
    /// Called from InitAds and again by the reload checks whenever a Unity placement is not ready,
    /// so it can run many times in one session.
    /// </summary>
    void InitUnityAds()
    {
        Debug.Log("Unity Ads init : " + UNITY_GAME_ID);
        Advertisement.Initialize(UNITY_GAME_ID);
    }

    /// <summary>
    /// Shows an interstitial on every freq-th game over once more than two have been counted, and
    /// otherwise reports finish at once. Example with freq 3: count 2 only finishes, counts 1 and 4
    /// give remainder 1 and start a reload, counts 3 and 6 try to show. With freq 1 the remainder
    /// is never 1, so the reload step is not reached here.
    /// </summary>
    public void ShowInterstitialGameOver(string placeShow, System.Action callback)
    {
        m_OnInterstitialFinish = callback;
        interstitialPlace = placeShow;
        int gameMode = ApplicationConfig.getInstance().m_GameMode;
        int count = GameConfig.GetCountGameOver(gameMode);
        int freqFullGameOver = GetFreqAdFullGameOver();
        if (count % freqFullGameOver == 0 && count > 2)
        {
            // A shown ad returns here; the network was handed OnInterstitialFinish, which runs the
            // stored callback when it is called.
            if (getInstance().ShowInterstitial())
            {
                return;
            }
            else
            {
                // When showing fails the finish path runs inside ShowInterstitial, here and again
                // below; the callback is cleared after its first run, so the caller hears once,
                // while the popup hide and reload checks repeat.
                OnInterstitialFinish();
            }
        }
        if (count % freqFullGameOver == 1)
        {
            CheckReloadInterstitial();
        }

        OnInterstitialFinish();
    }

    /// <summary>
    /// Same frequency rule as the game-over path, counted by how many times the home scene has
    /// opened; it leaves m_OnInterstitialFinish as it is.
    /// </summary>
    public void ShowInterstitialHome()
    {
        interstitialPlace = PLACE_HOME;
        int count = GameConfig.GetCountOpenScene(SceneConfig.GetSceneHome());
        int freqFullHome = GetFreqAdFullHome();

        Debug.Log("Show ad home: countHome: " + count + " freq: " + freqFullHome);
        if (count % freqFullHome == 0 && count > 2)
        {
            if (getInstance().ShowInterstitial())
            {
                return;
            }
            else
            {
                OnInterstitialFinish();
            }
        }
        if (count % freqFullHome == 1)
        {
            CheckReloadInterstitial();
        }
        OnInterstitialFinish();
    }

    /// <summary>
    /// Sends the start event before checking readiness, so every attempt is counted. Returns true
    /// whenever some entry was ready at the check; the outcome of the actual show goes only into
    /// the success or fail event.
    /// </summary>
    public bool ShowInterstitial()
    {
        Debug.Log("Ads Manager Show interstitial");
        TrackInterstitialStart();
        if (!CanShowInterstitial())
        {
            OnInterstitialFinish();
            TrackInterstitialFinish(false);
            return false;
        }
        Debug.Log("Ads Manager Do Show interstitial");

        bool isSuccess = ShowInterstitialByWeight();
        TrackInterstitialFinish(isSuccess);
        return true;
    }

    /// <summary>
    /// True if any entry of any network is ready; unlike CanShowRewardVideo it starts no loading
    /// when none is.
    /// </summary>
    public bool CanShowInterstitial()
    {
        for (int i = 0; i < listInterstitial.Count; i++)
        {
            MyAdType adType = listInterstitial[i];
            switch (adType.adType)
            {
                case MyAdsManager.ADTYPE_ADMOB:
                    if (AdmobController.getInstance().CanShowInterstitial(adType))
                    {
                        return true;
                    }
                    break;
                case MyAdsManager.ADTYPE_FAN:
                    if (AudienceNetworkController.getInstance().CanShowInterstitial(adType))
                    {
                        return true;
                    }
                    break;
                case MyAdsManager.ADTYPE_UNITY:
                    if (Advertisement.IsReady(adType.adID))
                    {
                        return true;
                    }
                    break;
            }
        }
        return false;
    }

    /// <summary>
    /// Picks no random share despite its name: it shows the first ready entry in sorted order and
    /// passes OnInterstitialFinish to the network controller as its completion handler, while Unity
    /// entries go through ShowUnityInterstitial. If none is ready it runs the finish path itself.
    /// </summary>
    private bool ShowInterstitialByWeight()
    {
        Debug.Log("Ads Manager Show interstitial by weight");
        for (int i = 0; i < listInterstitial.Count; i++)
        {
            MyAdType adType = listInterstitial[i];
            Debug.Log("Ads Manager Show selected ads: " + adType.adID + " - " + adType.adType);
            switch (adType.adType)
            {
                case MyAdsManager.ADTYPE_ADMOB:

                    if (AdmobController.getInstance().CanShowInterstitial(adType))
                    {
                        AdmobController.getInstance().ShowInterstitial(adType, OnInterstitialFinish);
                        Debug.Log("Ads Manager Show interstitial Admob: " + adType.adID);
                        return true;
                    }
                    break;
                case MyAdsManager.ADTYPE_FAN:
                    if (AudienceNetworkController.getInstance().CanShowInterstitial(adType))
                    {
                        AudienceNetworkController.getInstance().ShowInterstitial(adType, OnInterstitialFinish);
                        Debug.Log("Ads Manager Show interstitial FAN: " + adType.adID);
                        return true;
                    }
                    break;
                case MyAdsManager.ADTYPE_UNITY:
                    if (Advertisement.IsReady(adType.adID))
                    {
                        ShowUnityInterstitial(adType);
                        Debug.Log("Ads Manager Show interstitial Unity: " + adType.adID);
                        return true;
                    }
                    break;
            }
        }
        OnInterstitialFinish();
        return false;
    }

    /// <summary>
    /// Asks each network to load every entry that is not ready; a Unity entry that is not ready
    /// re-runs Advertisement.Initialize instead, once per such entry.
    /// </summary>
    public void CheckReloadInterstitial()
    {
        Debug.Log("Ads Manager Check reload interstitial");
        for (int i = 0; i < listInterstitial.Count; i++)
        {
            MyAdType adType = listInterstitial[i];

            switch (adType.adType)
            {
                case MyAdsManager.ADTYPE_ADMOB:
                    if (!AdmobController.getInstance().CanShowInterstitial(adType))
                    {
                        Debug.Log("Ads Manager Check reload interstitial Admob: " + adType.adID);
                        AdmobController.getInstance().ReloadInterstitial(adType);
                    }
                    break;
                case MyAdsManager.ADTYPE_FAN:
                    if (!AudienceNetworkController.getInstance().CanShowInterstitial(adType))
                    {
                        Debug.Log("Ads Manager Check reload interstitial FAN: " + adType.adID);
                        AudienceNetworkController.getInstance().ReloadInterstitial(adType);
                    }
                    break;
                case MyAdsManager.ADTYPE_UNITY:
                    Debug.Log("Ads Manager Check reload interstitial Unity: " + adType.adID);
                    if (!Advertisement.IsReady(adType.adID))
                    {
                        InitUnityAds();
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Returns false without touching banners while playing if the hide-while-playing setting is
    /// above 0, and hides everything when ads are removed. Otherwise it hides all banners first so
    /// only the one picked below stays visible, and starts reloads if none was ready.
    /// </summary>
    public bool ShowBanner()
    {
        if (ApplicationConfig.getInstance().CF_HIDE_BANNER_WHEN_PLAYING > 0)
        {
            if (ApplicationConfig.getInstance().mIsPlaying)
            {
                return false;
            }
        }

        if (GameConfig.GetIsRemoveAds())
        {
            HideAllAds();
            return false;
        }
        HideBanner();

        if (ShowBannerBySelector())
        {
            SHOWING_BANNER = true;
            return true;
        }
        CheckReloadBanner();
        SHOWING_BANNER = false;
        return false;
    }

    /// <summary>
    /// Shows the first ready AdMob or Audience Network banner and hides the other network's banner
    /// for that entry; Unity entries are never used for banners.
    /// </summary>
    bool ShowBannerBySelector()
    {
        for (int i = 0; i < listBanner.Count; i++)
        {
            MyAdType adType = listBanner[i];
            switch (adType.adType)
            {
                case MyAdsManager.ADTYPE_ADMOB:
                    if (AdmobController.getInstance().CanShowBanner(adType))
                    {
                        AudienceNetworkController.getInstance().HideBanner(adType);
                        AdmobController.getInstance().ShowBanner(adType);
                        Debug.Log("Ads Manager Show banner admob");
                        return true;
                    }
                    break;
                case MyAdsManager.ADTYPE_FAN:
                    if (AudienceNetworkController.getInstance().CanShowBanner(adType))
                    {
                        AudienceNetworkController.getInstance().ShowBanner(adType);
                        AdmobController.getInstance().HideBanner(adType);
                        Debug.Log("Ads Manager Show banner FAN");
                        return true;
                    }
                    break;
            }
        }
        return false;
    }

    /// <summary>
    /// Does nothing unless the hide-while-playing setting is above 0, the same check ShowBanner
    /// makes.
    /// </summary>
    public void HideBannerWhenPlaying()
    {
        if (ApplicationConfig.getInstance().CF_HIDE_BANNER_WHEN_PLAYING <= 0)
        {
            return;
        }
        HideBanner();
    }

    public void HideBanner()
    {
        AdmobController.getInstance().HideBannerAll();
        AudienceNetworkController.getInstance().HideBannerAll();
    }

    /// <summary>
    /// Starts a load for every banner entry that is not ready and returns false in every case.
    /// </summary>
    public bool CheckReloadBanner()
    {
        for (int i = 0; i < listBanner.Count; i++)
        {
            MyAdType adType = listBanner[i];
            switch (adType.adType)
            {
                case MyAdsManager.ADTYPE_ADMOB:
                    if (!AdmobController.getInstance().CanShowBanner(adType))
                    {
                        AdmobController.getInstance().ReloadBanner(adType);
                        Debug.Log("Ads Manager Reload banner admob");
                    }
                    break;
                case MyAdsManager.ADTYPE_FAN:
                    if (!AudienceNetworkController.getInstance().CanShowBanner(adType))
                    {
                        AudienceNetworkController.getInstance().ReloadBanner(adType);
                        Debug.Log("Ads Manager Reload banner FAN");
                    }
                    break;
            }
        }
        return false;
    }

    /// <summary>
    /// True when any rewarded entry is ready; when none is it starts reloads before returning
    /// false, so a failed check also prepares the next attempt.
    /// </summary>
    public bool CanShowRewardVideo()
    {
        for (int i = 0; i < listRewardedVideo.Count; i++)
        {
            MyAdType adType = listRewardedVideo[i];
            switch (adType.adType)
            {
                case MyAdsManager.ADTYPE_ADMOB:
                    if (AdmobController.getInstance().CanShowRewardedVideo(adType))
                    {
                        return true;
                    }
                    break;
                case MyAdsManager.ADTYPE_FAN:
                    if (AudienceNetworkController.getInstance().CanShowRewardedVideo(adType))
                    {
                        return true;
                    }
                    break;
                case MyAdsManager.ADTYPE_UNITY:
                    if (Advertisement.IsReady(adType.adID))
                    {
                        return true;
                    }
                    break;
            }
        }
        CheckReloadRewardVideo();
        return false;
    }

    /// <summary>
    /// Replaces any callback still pending from an earlier call, so only the latest caller is told
    /// a result.
    /// </summary>
    public void ShowRewardVideo(Action<bool> onFinish)
    {
        Debug.Log("Ads Manager Show reward video");
        m_OnRewardResult = onFinish;

        if (CanShowRewardVideo())
        {
            ShowRewardVideoByWeight();
        }
        else
        {
            // With no video ready the caller is told false at once.
            CheckReloadRewardVideo();
            OnRewardSuccess(false);
        }
    }

    /// <summary>
    /// AdMob and Audience Network report through a lambda into OnRewardSuccess, Unity through
    /// ShowUnityRewardVideo; ShowRewardVideo ignores the return value.
    /// </summary>
    bool ShowRewardVideoByWeight()
    {
        // show theo thu tu uu tien
        for (int i = 0; i < listRewardedVideo.Count; i++)
        {
            MyAdType adType = listRewardedVideo[i];
            switch (adType.adType)
            {
                case MyAdsManager.ADTYPE_ADMOB:
                    if (AdmobController.getInstance().CanShowRewardedVideo(adType))
                    {
                        Debug.Log("Ads Manager Show rewarded Admob: " + adType.adID);
                        AdmobController.getInstance().ShowRewardedVideo(adType, (bool isRewared) => { OnRewardSuccess(isRewared); });
                        return true;
                    }
                    break;
                case MyAdsManager.ADTYPE_FAN:
                    if (AudienceNetworkController.getInstance().CanShowRewardedVideo(adType))
                    {
                        Debug.Log("Ads Manager Show rewarded FAN: " + adType.adID);
                        AudienceNetworkController.getInstance().ShowRewardedVideo(adType, (bool isRewared) => { OnRewardSuccess(isRewared); });
                        return true;
                    }
                    break;
                case MyAdsManager.ADTYPE_UNITY:
                    if (Advertisement.IsReady(adType.adID))
                    {
                        Debug.Log("Ads Manager Show rewarded Unity: " + adType.adID);
                        ShowUnityRewardVideo(adType);
                        return true;
                    }
                    break;
            }
        }
        return false;
    }

    /// <summary>
    /// Sends two events per attempt: the base event with game_mode as a parameter, and one whose
    /// name has the current mode code appended; only PLACE_SHOW_GAME_OVER uses the game-over
    /// events.
    /// </summary>
    private void TrackInterstitialStart()
    {
        if (interstitialPlace == PLACE_SHOW_GAME_OVER)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_INTERSTITIAL_GAME_OVER, "game_mode", ApplicationConfig.getInstance().m_GameMode);
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_INTERSTITIAL_GAME_OVER + "_" + GameConfig.GetCurrentGameModeCode());
        }
        else
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_INTERSTITIAL_RESTART, "game_mode", ApplicationConfig.getInstance().m_GameMode);
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_INTERSTITIAL_RESTART + "_" + GameConfig.GetCurrentGameModeCode());
        }
    }

    /// <summary>
    /// Same two-event pattern for the outcome, choosing success or fail events by isSuccess and
    /// game-over or restart events by interstitialPlace.
    /// </summary>
    private void TrackInterstitialFinish(bool isSuccess)
    {
        if (isSuccess)
        {
            if (interstitialPlace == PLACE_SHOW_GAME_OVER)
            {
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_INTERSTITIAL_GAME_OVER_SUCCESS, "game_mode", ApplicationConfig.getInstance().m_GameMode);
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_INTERSTITIAL_GAME_OVER_SUCCESS + "_" + GameConfig.GetCurrentGameModeCode());
            }
            else
            {
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_INTERSTITIAL_RESTART_SUCCESS, "game_mode", ApplicationConfig.getInstance().m_GameMode);
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_INTERSTITIAL_RESTART_SUCCESS + "_" + GameConfig.GetCurrentGameModeCode());
            }
        }
        else
        {
            if (interstitialPlace == PLACE_SHOW_GAME_OVER)
            {
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_INTERSTITIAL_GAME_OVER_FAIL, "game_mode", ApplicationConfig.getInstance().m_GameMode);
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_INTERSTITIAL_GAME_OVER_FAIL + "_" + GameConfig.GetCurrentGameModeCode());
            }
            else
            {
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_INTERSTITIAL_RESTART_FAIL, "game_mode", ApplicationConfig.getInstance().m_GameMode);
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_INTERSTITIAL_RESTART_FAIL + "_" + GameConfig.GetCurrentGameModeCode());
            }
        }
    }

    /// <summary>
    /// Common end of every interstitial path: runs the stored callback at most once by clearing it,
    /// hides the popup and starts loading any interstitial not ready. One request can reach it
    /// several times, so the steps after the callback must tolerate repeats.
    /// </summary>
    public void OnInterstitialFinish()
    {
        Debug.Log("Ads Manager on interstitial finish");
        if (m_OnInterstitialFinish != null)
        {
            m_OnInterstitialFinish();
        }
        m_OnInterstitialFinish = null;
        MyPopup.getInstance().HidePopup();
        CheckReloadInterstitial();
    }

    /// <summary>
    /// Delivers one reward result and clears the callback; results arriving with no pending
    /// callback are ignored.
    /// </summary>
    public void OnRewardSuccess(bool isSuccess)
    {
        if (m_OnRewardResult != null)
        {
            m_OnRewardResult(isSuccess);
        }
        m_OnRewardResult = null;
    }

    /// <summary>
    /// Every Unity outcome, finished, skipped or failed, ends the same way through
    /// OnInterstitialFinish.
    /// </summary>
    void ShowUnityInterstitial(MyAdType selectedAds)
    {
        ShowOptions options = new ShowOptions();
        options.resultCallback = result =>
        {
            switch (result)
            {
                case ShowResult.Finished:
                    OnInterstitialFinish();
                    break;
                case ShowResult.Skipped:
                    OnInterstitialFinish();
                    break;
                case ShowResult.Failed:
                    OnInterstitialFinish();
                    break;
            }
        };
        Advertisement.Show(selectedAds.adID, options);
    }

    /// <summary>
    /// Only Finished counts as rewarded; skipped and failed both report false.
    /// </summary>
    void ShowUnityRewardVideo(MyAdType selectedAds)
    {
        ShowOptions options = new ShowOptions();
        options.resultCallback = result =>
        {
            switch (result)
            {
                case ShowResult.Finished:
                    OnRewardSuccess(true);
                    break;
                case ShowResult.Skipped:
                    OnRewardSuccess(false);
                    break;
                case ShowResult.Failed:
                    OnRewardSuccess(false);
                    break;
            }
        };
        Advertisement.Show(selectedAds.adID, options);
    }

    /// <summary>
    /// Starts a load for every rewarded entry that is not ready; Unity entries re-run
    /// Advertisement.Initialize, once per not-ready entry.
    /// </summary>
    public void CheckReloadRewardVideo()
    {
        Debug.Log("Ads Manager Check reload video");
        for (int i = 0; i < listRewardedVideo.Count; i++)
        {
            MyAdType adType = listRewardedVideo[i];
            switch (adType.adType)
            {
                case MyAdsManager.ADTYPE_ADMOB:
                    if (!AdmobController.getInstance().CanShowRewardedVideo(adType))
                    {
                        Debug.Log("Ads Manager Check reload video admob:" + adType.adID + " - " + adType.adType);
                        AdmobController.getInstance().ReloadRewardedVideo(adType);
                    }
                    break;
                case MyAdsManager.ADTYPE_FAN:
                    if (!AudienceNetworkController.getInstance().CanShowRewardedVideo(adType))
                    {
                        Debug.Log("Ads Manager Check reload video FAN:" + adType.adID + " - " + adType.adType);
                        AudienceNetworkController.getInstance().ReloadRewardedVideo(adType);
                    }
                    break;
                case MyAdsManager.ADTYPE_UNITY:
                    if (!Advertisement.IsReady(adType.adID))
                    {
                        Debug.Log("Ads Manager Check reload video Unity:" + adType.adID + " - " + adType.adType);
                        InitUnityAds();
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Only the banner is shown here; interstitials and videos are shown on request.
    /// </summary>
    public void ShowAllAds()
    {
        if (GameConfig.GetIsRemoveAds())
        {
            return;
        }
        ShowBanner();
    }

    public void HideAllAds()
    {
        HideBanner();
    }

    /// <summary>
    /// Used by the tracking methods: placement.ToString() becomes both an event-name suffix and the
    /// place_ment value, e.g. ads_show_Banner.
    /// </summary>
    public enum AdPlacement
    {
        Banner,
        Interstitial,
        RewaredVideo,
        NativeBanner,
        Native
    }

    /// <summary>
    /// Sends the same payload twice, under an event named for the placement and under the general
    /// ads_show event, so per-placement and total counts both exist.
    /// </summary>
    public void TrackAdsShow(MyAdType adType, AdPlacement placement)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("ad_id", adType.adID);
        data.Add("weight", adType.weight);
        data.Add("ad_network", adType.GetAdTypeName());
        data.Add("place_ment", placement.ToString());
        MyFirebase.getInstance().TrackEvent("ads_show_" + placement.ToString(), data);
        MyFirebase.getInstance().TrackEvent("ads_show", data);
    }

    /// <summary>
    /// Same payload and two-event pattern as TrackAdsShow, for clicks.
    /// </summary>
    public void TrackAdsClick(MyAdType adType, AdPlacement placement)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("ad_id", adType.adID);
        data.Add("weight", adType.weight);
        data.Add("ad_network", adType.GetAdTypeName());
        data.Add("place_ment", placement.ToString());
        MyFirebase.getInstance().TrackEvent("ads_click_" + placement.ToString(), data);
        MyFirebase.getInstance().TrackEvent("ads_click", data);
    }

    /// <summary>
    /// Same pattern for load failures.
    /// </summary>
    public void TrackAdsLoadFail(MyAdType adType, AdPlacement placement)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("ad_id", adType.adID);
        data.Add("weight", adType.weight);
        data.Add("ad_network", adType.GetAdTypeName());
        data.Add("place_ment", placement.ToString());
        MyFirebase.getInstance().TrackEvent("ads_load_fail_" + placement.ToString(), data);
        MyFirebase.getInstance().TrackEvent("ads_load_fail", data);
    }

    public void TrackAdsLoadSuccess(MyAdType adType, AdPlacement placement)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("ad_id", adType.adID);
        data.Add("weight", adType.weight);
        data.Add("ad_network", adType.GetAdTypeName());
        data.Add("place_ment", placement.ToString());
        MyFirebase.getInstance().TrackEvent("ads_load_success_" + placement.ToString(), data);
        MyFirebase.getInstance().TrackEvent("ads_load_success", data);
    }

    /// <summary>
    /// Same pattern for rewarded outcomes; TrackAdsRewardedFail below mirrors it.
    /// </summary>
    public void TrackAdsRewardedSuccess(MyAdType adType, AdPlacement placement)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("ad_id", adType.adID);
        data.Add("weight", adType.weight);
        data.Add("ad_network", adType.GetAdTypeName());
        data.Add("place_ment", placement.ToString());
        MyFirebase.getInstance().TrackEvent("ads_reward_success_" + placement.ToString(), data);
        MyFirebase.getInstance().TrackEvent("ads_reward_success", data);
    }

    public void TrackAdsRewardedFail(MyAdType adType, AdPlacement placement)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("ad_id", adType.adID);
        data.Add("weight", adType.weight);
        data.Add("ad_network", adType.GetAdTypeName());
        data.Add("place_ment", placement.ToString());
        MyFirebase.getInstance().TrackEvent("ads_reward_fail_" + placement.ToString(), data);
        MyFirebase.getInstance().TrackEvent("ads_reward_fail", data);
    }

    /// <summary>
    /// One config entry: network code, weight used for ordering and tracking, and the network's ad
    /// or placement ID.
    /// </summary>
    public class MyAdType
    {
        public int adType;
        public float weight;
        public string adID;
        public bool canShow;

        public MyAdType(int adType, float weight, string adID)
        {
            this.adType = adType;
            this.weight = weight;
            this.adID = adID;
        }

        /// <summary>
        /// Network label for tracking; a code outside the three constants gives unknow.
        /// </summary>
        public string GetAdTypeName()
        {
            switch (adType)
            {
                case ADTYPE_ADMOB:
                    return "admob";
                case ADTYPE_FAN:
                    return "FAN";
                case ADTYPE_UNITY:
                    return "unity";
            }
            return "unknow";
        }
    }

    /// <summary>
    /// Orders by descending weight: the difference is scaled by 1000 and truncated to int. Example:
    /// x 0.5 and y 0.8 give 300, so y sorts first; weights closer than 0.001 give 0 and count as
    /// equal, and List.Sort may then place them in any order.
    /// </summary>
    public class CompareAdType : IComparer<MyAdType>
    {
        public CompareAdType() { }
        public int Compare(MyAdType x, MyAdType y)
        {
            return (int)((y.weight - x.weight) * 1000);
        }
    }
}

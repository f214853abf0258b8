/*
 * Holds the game's tunable thresholds and ad settings in one instance that persists across scenes,
 * and chooses the value for the current mode through m_GameMode. At startup, StartRequestConfig
 * stores the caller's callback and requests the base config from the server. If that request
 * succeeds, the JSON and its MD5 are written to files. Either way, OnLoadConfigFinish then parses
 * the cached copy if its hash still matches, and otherwise parses the bundled resource. After that
 * it either initializes Firebase, or requests the ad config and reports completion. When
 * LoadConfigFromFirebase runs after initialization, it overwrites the fields again and invokes the
 * stored callback.
 */
using System;
using UnityEngine;

public class ApplicationConfig : MonoBehaviour
{
    public bool m_IsTutorial;
    public bool mIsPlaying;
    /// <summary>
    /// Holds a GameConfig.MODE_* id. The per-mode getters below pick the JUMP field, the DROP
    /// field, or the SHOOT field for every other mode, based on this value.
    /// </summary>
    public int m_GameMode = GameConfig.MODE_JUMP;

    /// <summary>
    /// Stays 0 unless the base config has a numeric entry for it, or the remote config supplies
    /// one.
    /// </summary>
    public int CF_COMPETITOR_BY_BEST_SCORE;
    /// <summary>
    /// The defaults here are used only until ParseBaseConfig or LoadConfigFromFirebase overwrites
    /// them.
    /// </summary>
    public int CF_SCORE_SHOW_POPUP_RATE_DROP = 100;
    public int CF_SCORE_SHOW_POPUP_RATE_JUMP = 150;
    public int CF_SCORE_SHOW_POPUP_RATE_SHOOT = 200;

    public int CF_SCORE_SHOW_POPUP_LOGIN_DROP = 30;
    public int CF_SCORE_SHOW_POPUP_LOGIN_JUMP = 100;
    public int CF_SCORE_SHOW_POPUP_LOGIN_SHOOT = 100;

    public int CF_COIN_TO_SHOW_X4_DROP = 50;
    public int CF_COIN_TO_SHOW_X4_JUMP = 100;
    public int CF_COIN_TO_SHOW_X4_SHOOT = 100;

    /// <summary>
    /// ParseBaseConfig raises this to at least 5. The remote-config path assigns the raw value with
    /// no such floor.
    /// </summary>
    public int CF_GAMEOVER_SHOW_SKIN_OFFER = 5;
    public int CF_HIDE_BANNER_WHEN_PLAYING;
    public int CF_ENABLE_NATIVE_BANNER;

    /// <summary>
    /// The base config can overwrite this flag, and OnLoadConfigFinish reads it only after parsing,
    /// so the parsed file decides which path startup takes.
    /// </summary>
    public bool FIREBASE_REMOTE_CONFIG_ENABLE = true;
    public int CF_HOME_THEME = SceneConfig.HOME_THEME_DEFAULT;

    /// <summary>
    /// Only LoadConfigFromFirebase sets these four fields. The base config parser leaves them at
    /// their defaults.
    /// </summary>
    public int CF_FREQ_ADFULL_HOME = 2;
    public int CF_FREQ_ADFULL_GAME_OVER_CLASSIC = 1;
    public int CF_FREQ_ADFULL_GAME_OVER_HANGING = 2;
    public int CF_FREQ_ADFULL_GAME_OVER_SHOOT = 1;

    public int CF_NUMBER_LIFE_SHOOT = 1;

    public static ApplicationConfig instance;

    /// <summary>
    /// Set by StartRequestConfig. Invoked with true either from OnLoadConfigFinish or from
    /// LoadConfigFromFirebase, depending on the remote-config flag.
    /// </summary>
    public Action<bool> m_OnLoadConfigFinish;

    /// <summary>
    /// The first instance becomes the singleton and survives scene loads. Any later copy destroys
    /// its own GameObject and returns before DontDestroyOnLoad.
    /// </summary>
    void Awake()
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
    /// Creates a GameObject on demand. Unity runs Awake inside AddComponent, so the created
    /// instance is also registered and kept across scenes.
    /// </summary>
    public static ApplicationConfig getInstance()
    {
        if (instance == null)
        {
            GameObject go = new GameObject();
            go.name = "ApplicationConfig";
            instance = go.AddComponent<ApplicationConfig>();
        }

        return instance;
    }

    /// <summary>
    /// Returns a fixed value per mode: 30 for JUMP and 10 for DROP. DRAW, SHOOT and any other mode
    /// (for example FLAPPY_DUNK) get 0.
    /// </summary>
    public static int GetScoreToShowSaveLife()
    {
        if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_DRAW)
        {
            return 0;
        }
        else if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_SHOOT)
        {
            return 0;
        }
        else if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
        {
            return 30;
        }
        else if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_DROP)
        {
            return 10;
        }

        return 0;
    }

    // Use this for initialization
    void Start()
    {
    }

    public void StartRequestConfig(Action<bool> onFinish)
    {
        this.m_OnLoadConfigFinish = onFinish;
        // The callback runs whether the request failed or succeeded. A failed request still ends
        // in OnLoadConfigFinish, which falls back to whatever cache an earlier run left.
        APIConfig.getInstance().RequestBaseConfig((RequestResult result) =>
        {
            if (!result.request_state)
            {
                Debug.Log("Base config Error While Sending: " + result.request_data);
            }
            else
            {
                //succeed
                Debug.Log("Base config Received: " + result.request_data);
                string json_text = result.request_data;

                // The MD5 is saved beside the JSON so that LoadConfigFromCache can reject a file
                // whose contents no longer match it.
                string md5_json = MyUtils.Md5Sum(json_text);

                MyUtils.SaveStringToFile(json_text, "base_config");
                MyUtils.SaveStringToFile(md5_json, "base_config_md5");
            }

            OnLoadConfigFinish();
        });
    }

    /// <summary>
    /// The cache is tried first and the bundled default only if that fails. This order must come
    /// before the flag check below, because parsing can change FIREBASE_REMOTE_CONFIG_ENABLE.
    /// </summary>
    public void OnLoadConfigFinish()
    {
        if (!LoadConfigFromCache())
        {
            LoadDefaultConfig();
        }

        if (FIREBASE_REMOTE_CONFIG_ENABLE)
        {
            MyFirebase.getInstance().InitializeFirebase();
        }
        else
        {            
            // On this branch the completion callback fires at once. On the Firebase branch it
            // waits for LoadConfigFromFirebase.
            MyAdsManager.getInstance().RequestAdConfig();
            if (this.m_OnLoadConfigFinish != null)
            {
                this.m_OnLoadConfigFinish(true);
            }
        }

    }

    /// <summary>
    /// With the default fields, mode 1 (DROP) returns 100 and mode 0 (JUMP) returns 150. Mode 2, 3
    /// or any other value returns the SHOOT value, 200.
    /// </summary>
    public int ScoreShowRate()
    {
        if (m_GameMode == GameConfig.MODE_JUMP)
        {
            return CF_SCORE_SHOW_POPUP_RATE_JUMP;
        }
        else if (m_GameMode == GameConfig.MODE_DROP)
        {
            return CF_SCORE_SHOW_POPUP_RATE_DROP;
        }
        else
        {
            return CF_SCORE_SHOW_POPUP_RATE_SHOOT;
        }
    }

    /// <summary>
    /// Same mode selection as ScoreShowRate: JUMP, then DROP, then SHOOT for everything else.
    /// </summary>
    public int ScoreShowLogin()
    {
        if (m_GameMode == GameConfig.MODE_JUMP)
        {
            return CF_SCORE_SHOW_POPUP_LOGIN_JUMP;
        }
        else if (m_GameMode == GameConfig.MODE_DROP)
        {
            return CF_SCORE_SHOW_POPUP_LOGIN_DROP;
        }
        else
        {
            return CF_SCORE_SHOW_POPUP_LOGIN_SHOOT;
        }
    }

    /// <summary>
    /// Same mode selection again; the defaults give 100, 50 and 100 coins.
    /// </summary>
    public int CoinToShowX4()
    {
        if (m_GameMode == GameConfig.MODE_JUMP)
        {
            return CF_COIN_TO_SHOW_X4_JUMP;
        }
        else if (m_GameMode == GameConfig.MODE_DROP)
        {
            return CF_COIN_TO_SHOW_X4_DROP;
        }
        else
        {
            return CF_COIN_TO_SHOW_X4_SHOOT;
        }
    }

    /// <summary>
    /// The payload is parsed twice, because data.config holds a JSON document encoded as a string.
    /// Fields are assigned in order, so if an exception occurs partway, the fields set before it
    /// keep their new values even though the method returns false.
    /// </summary>
    public bool ParseBaseConfig(string data)
    {
        Debug.Log("Base Config Start parse config: " + data);
        try
        {
            var N = SimpleJSON.JSON.Parse(data);
            string config = N["data"]["config"].Value;
            Debug.Log("Base Config data: " + config);
            var n = SimpleJSON.JSON.Parse(config);

            FIREBASE_REMOTE_CONFIG_ENABLE = n["firebase_remote_config_enable"].AsInt > 0;

            // These nine keys are read without presence checks. A missing key replaces the field
            // with whatever AsInt yields instead of keeping the default, unlike the guarded keys
            // below.
            CF_SCORE_SHOW_POPUP_RATE_DROP = n["score_show_rate"]["drop"].AsInt;
            CF_SCORE_SHOW_POPUP_RATE_JUMP = n["score_show_rate"]["jump"].AsInt;
            CF_SCORE_SHOW_POPUP_RATE_SHOOT = n["score_show_rate"]["shoot"].AsInt;

            CF_SCORE_SHOW_POPUP_LOGIN_DROP = n["score_show_login"]["drop"].AsInt;
            CF_SCORE_SHOW_POPUP_LOGIN_JUMP = n["score_show_login"]["jump"].AsInt;
            CF_SCORE_SHOW_POPUP_LOGIN_SHOOT = n["score_show_login"]["shoot"].AsInt;

            CF_COIN_TO_SHOW_X4_DROP = n["coin_show_x4"]["drop"].AsInt;
            CF_COIN_TO_SHOW_X4_JUMP = n["coin_show_x4"]["jump"].AsInt;
            CF_COIN_TO_SHOW_X4_SHOOT = n["coin_show_x4"]["shoot"].AsInt;

            if (n["gameover_show_skin_offer"].IsNumber)
            {
                CF_GAMEOVER_SHOW_SKIN_OFFER = n["gameover_show_skin_offer"].AsInt;
            }

            // Enforces a minimum of 5: a configured 3 becomes 5, and 7 stays 7.
            if (CF_GAMEOVER_SHOW_SKIN_OFFER < 5)
            {
                CF_GAMEOVER_SHOW_SKIN_OFFER = 5;
            }

            if (n["competitor_by_best_score"] != null && n["competitor_by_best_score"].IsNumber)
            {
                CF_COMPETITOR_BY_BEST_SCORE = n["competitor_by_best_score"].AsInt;
            }

            if (n["home_theme"] != null && n["home_theme"].IsNumber)
            {
                CF_HOME_THEME = n["home_theme"].AsInt;
            }

            return true;
        }
        catch (System.Exception)
        {
            Debug.Log("Base config Parse fail");
            return false;
        }
    }

    /// <summary>
    /// Both files are read and the data is re-hashed. The data is parsed only when the stored hash
    /// equals the recomputed one; a mismatch returns false without touching any field.
    /// </summary>
    public bool LoadConfigFromCache()
    {
        string data = MyUtils.ReadStringFromFile("base_config");
        string cached_md5 = MyUtils.ReadStringFromFile("base_config_md5");

        string current_md5 = MyUtils.Md5Sum(data);

        if (cached_md5.Equals(current_md5))
        {
            return ParseBaseConfig(data);
        }
        return false;
    }

    /// <summary>
    /// Loads the bundled TextAsset at Resources path data/base_config. If the asset is absent,
    /// reading .text throws, which is caught and reported as false.
    /// </summary>
    public bool LoadDefaultConfig()
    {
        try
        {
            string data = Resources.Load<TextAsset>("data/base_config").text;
            return ParseBaseConfig(data);
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Does nothing, not even the completion callback, unless the remote-config flag is set and
    /// Firebase reports that it is initialized. Each value is read as a long and cast to int.
    /// </summary>
    public void LoadConfigFromFirebase()
    {
        Debug.Log("Load config from Firebase");

        if (FIREBASE_REMOTE_CONFIG_ENABLE && MyFirebase.getInstance().firebaseInitialized)
        {
            try
            {
                CF_SCORE_SHOW_POPUP_RATE_DROP = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_SCORE_SHOW_RATE_DROP).LongValue;
                CF_SCORE_SHOW_POPUP_RATE_JUMP = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_SCORE_SHOW_RATE_JUMP).LongValue;
                CF_SCORE_SHOW_POPUP_RATE_SHOOT = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_SCORE_SHOW_RATE_SHOOT).LongValue;

                CF_SCORE_SHOW_POPUP_LOGIN_DROP = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_SCORE_SHOW_LOGIN_DROP).LongValue;
                CF_SCORE_SHOW_POPUP_LOGIN_JUMP = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_SCORE_SHOW_LOGIN_JUMP).LongValue;
                CF_SCORE_SHOW_POPUP_LOGIN_SHOOT = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_SCORE_SHOW_LOGIN_SHOOT).LongValue;

                CF_COIN_TO_SHOW_X4_DROP = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_COIN_SHOW_X4_DROP).LongValue;
                CF_COIN_TO_SHOW_X4_JUMP = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_COIN_SHOW_X4_JUMP).LongValue;
                CF_COIN_TO_SHOW_X4_SHOOT = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_COIN_SHOW_X4_SHOOT).LongValue;

                CF_GAMEOVER_SHOW_SKIN_OFFER = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_GAME_OVER_SHOW_SKIN_OFFER).LongValue;

                CF_COMPETITOR_BY_BEST_SCORE = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_COMPETITOR_BY_BEST_SCORE).LongValue;

                CF_HOME_THEME = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_HOME_THEME).LongValue;

                // Ads Full limit
                CF_FREQ_ADFULL_HOME = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_FREQ_AD_FULL_HOME).LongValue;
                // The CLASSIC field takes the JUMP key and the HANGING field takes the DROP key.
                CF_FREQ_ADFULL_GAME_OVER_CLASSIC = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_FREQ_AD_FULL_JUMP).LongValue;
                CF_FREQ_ADFULL_GAME_OVER_HANGING = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_FREQ_AD_FULL_DROP).LongValue;
                CF_FREQ_ADFULL_GAME_OVER_SHOOT = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_FREQ_AD_FULL_SHOOT).LongValue;

                CF_NUMBER_LIFE_SHOOT = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_NUMBER_LIFE_SHOOT).LongValue;

                CF_HIDE_BANNER_WHEN_PLAYING = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_HIDE_BANNER_WHEN_PLAYING).LongValue;
                CF_ENABLE_NATIVE_BANNER = (int)MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_ENABLE_NATIVE_BANNER).LongValue;

                // The ad config string is cached with its MD5 in the same file pair pattern as the
                // base config.
                string ad_config = MyFirebase.GetRemoteConfigValue(MyFirebase.KEY_AD_CONFIG).StringValue;

                string current_md5 = MyUtils.Md5Sum(ad_config);
                MyUtils.SaveStringToFile(ad_config, "ad_config");
                MyUtils.SaveStringToFile(current_md5, "ad_config_md5");
                Debug.Log("Ad config from Firebase:" + ad_config);
            }
            catch (Exception e)
            {
                // Fields read before the failing key keep their remote values until the cache
                // re-parse below overwrites the ones the base config covers. The ad config is then
                // requested from the ad manager instead.
                Debug.LogError("Get firebase config fail: " + e.Message);
                LoadConfigFromCache();
                MyAdsManager.getInstance().RequestAdConfig();
            }

            // Runs after both success and failure, so the callback still reports true when the
            // remote read threw.
            if (this.m_OnLoadConfigFinish != null)
            {
                this.m_OnLoadConfigFinish(true);
            }

            MyAdsManager.getInstance().OnLoadConfigFinish();
        }
    }
}

/*
 * Wraps Firebase analytics and remote config in one instance that survives scene loads.
 * InitializeFirebase must run before remote values can be read. Once dependencies are available,
 * it registers defaults taken from ApplicationConfig's current values, fetches and activates the
 * remote values, and then calls ApplicationConfig.LoadConfigFromFirebase. The TrackEvent
 * overloads, SetUserProperty and TrackScreen send straight to FirebaseAnalytics and never check
 * firebaseInitialized.
 */
using System;
using System.Collections.Generic;
using Firebase;
using Firebase.Analytics;
using Firebase.Extensions;
using Firebase.RemoteConfig;
using UnityEngine;

/// <summary>
/// Analytics and remote config through Firebase: event, user-property and remote-config key names,
/// and the calls that log them.
/// </summary>
public class MyFirebase : MonoBehaviour
{
    /// <summary>
    /// Event names for TrackEvent. They follow Screen_Action, and many actions have Fail or Success
    /// companions.
    /// </summary>
    public static class Event
    {
        public const string EVENT_GAME_OVER = "GameOver";
        public const string EVENT_GAME_OVER_DROP = "GameOverDrop";
        public const string EVENT_GAME_OVER_DROP_CLICK_BACK = "GameOverDrop_ClickBack";
        public const string EVENT_GAME_OVER_DROP_CLICK_LOGIN = "GameOverDrop_ClickLogin";
        public const string EVENT_GAME_OVER_DROP_CLICK_LOGIN_CANCEL = "GameOverDrop_ClickLoginCancel";
        public const string EVENT_GAME_OVER_DROP_CLICK_RANK = "GameOverDrop_ClickRank";
        public const string EVENT_GAME_OVER_DROP_CLICK_RETRY = "GameOverDrop_ClickRetry";
        public const string EVENT_GAME_OVER_DROP_CLICK_X2 = "GameOverDrop_ClickX2";
        public const string EVENT_GAME_OVER_DROP_CLICK_X2_FAIL = "GameOverDrop_ClickX2Fail";
        public const string EVENT_GAME_OVER_DROP_CLICK_X2_SUCCESS = "GameOverDrop_ClickX2Success";
        public const string EVENT_GAME_OVER_DROP_CLICK_X4 = "GameOverDrop_ClickX4";
        public const string EVENT_GAME_OVER_DROP_CLICK_X4_SUCCESS = "GameOverDrop_ClickX4Success";
        public const string EVENT_GAME_OVER_DROP_SHOW_LOGIN = "GameOverDrop_ShowLogin";
        public const string EVENT_GAME_OVER_JUMP = "GameOverJump";
        public const string EVENT_GAME_OVER_JUMP_CLICK_BACK = "GameOverJump_ClickBack";
        public const string EVENT_GAME_OVER_JUMP_CLICK_LOGIN = "GameOverJump_ClickLogin";
        public const string EVENT_GAME_OVER_JUMP_CLICK_LOGIN_CANCEL = "GameOverJump_ClickLoginCancel";
        public const string EVENT_GAME_OVER_JUMP_CLICK_RANK = "GameOverJump_ClickRank";
        public const string EVENT_GAME_OVER_JUMP_CLICK_RETRY = "GameOverJump_ClickRetry";
        public const string EVENT_GAME_OVER_JUMP_CLICK_X2 = "GameOverJump_ClickX2";
        public const string EVENT_GAME_OVER_JUMP_CLICK_X2_FAIL = "GameOverJump_ClickX2Fail";
        public const string EVENT_GAME_OVER_JUMP_CLICK_X2_SUCCESS = "GameOverJump_ClickX2Success";
        public const string EVENT_GAME_OVER_JUMP_CLICK_X4 = "GameOverJump_ClickX4";
        public const string EVENT_GAME_OVER_JUMP_CLICK_X4_SUCCESS = "GameOverJump_ClickX4Success";
        public const string EVENT_GAME_OVER_JUMP_SHOW_LOGIN = "GameOverJump_ShowLogin";
        public const string EVENT_GAME_OVER_SHOOT = "GameOverShoot";
        public const string EVENT_GAME_START = "GameStart";
        public const string EVENT_HOME_CLICK_LOGIN = "Home_ClickLogin";
        public const string EVENT_HOME_CLICK_NO_ADS = "Home_ClickNoAds";
        public const string EVENT_HOME_CLICK_NO_ADS_FAIL = "Home_ClickNoAdsFail";
        public const string EVENT_HOME_CLICK_NO_ADS_SUCCESS = "Home_ClickNoAdsSuccess";
        public const string EVENT_HOME_CLICK_PLAY_DRAW = "Home_ClickPlayDraw";
        public const string EVENT_HOME_CLICK_PLAY_DROP = "Home_ClickPlayDrop";
        public const string EVENT_HOME_CLICK_PLAY_DUNK_SHOOT = "Home_ClickPlayDunkShoot";
        public const string EVENT_HOME_CLICK_PLAY_JUMP = "Home_ClickPlayJump";
        public const string EVENT_HOME_CLICK_RANK = "Home_ClickRank";
        public const string EVENT_HOME_CLICK_SETTING = "Home_ClickSetting";
        public const string EVENT_HOME_CLICK_SKIN = "Home_ClickSkin";
        public const string EVENT_HOME_SHOW = "Home_Show";
        public const string EVENT_INTERSTITIAL_GAME_OVER = "InterstitialGameOver";
        public const string EVENT_INTERSTITIAL_GAME_OVER_FAIL = "InterstitialGameOverFail";
        public const string EVENT_INTERSTITIAL_GAME_OVER_SUCCESS = "InterstitialGameOverSuccess";
        public const string EVENT_INTERSTITIAL_RESTART = "InterstitialRestart";
        public const string EVENT_INTERSTITIAL_RESTART_FAIL = "InterstitialRestartFail";
        public const string EVENT_INTERSTITIAL_RESTART_SUCCESS = "InterstitialRestartSuccess";
        public const string EVENT_LEADER_BOARD_CLICK_DROP = "LeaderBoard_ClickDrop";
        public const string EVENT_LEADER_BOARD_CLICK_JUMP = "LeaderBoard_ClickJump";
        public const string EVENT_LEADER_BOARD_CLICK_LOGIN = "LeaderBoard_ClickLogin";
        public const string EVENT_LEADER_BOARD_CLICK_SHOOT = "LeaderBoard_ClickShoot";
        public const string EVENT_POPUP_SKIN_CLICK_BACK = "PopupSkin_ClickBack";
        public const string EVENT_POPUP_SKIN_CLICK_LOGIN = "PopupSkin_ClickLogin";
        public const string EVENT_POPUP_SKIN_CLICK_LOGIN_CANCEL = "PopupSkin_ClickLoginCancel";
        public const string EVENT_POPUP_SKIN_CLICK_MORE = "PopupSkin_ClickMore";
        public const string EVENT_POPUP_SKIN_CLICK_TRY_ADS = "PopupSkin_ClickTryAds";
        public const string EVENT_POPUP_SKIN_CLICK_TRY_ADS_SUCCESS = "PopupSkin_ClickTryAdsSuccess";
        public const string EVENT_POPUP_SKIN_CLICK_UNLOCK_COIN = "PopupSkin_ClickUnlockCoin";
        public const string EVENT_POPUP_SKIN_CLICK_UNLOCK_COIN_FAIL = "PopupSkin_ClickUnlockCoinFail";
        public const string EVENT_POPUP_SKIN_CLICK_UNLOCK_COIN_SUCCESS = "PopupSkin_ClickUnlockCoinSuccess";
        public const string EVENT_POPUP_SKIN_SHOW = "PopupSkin_Show";
        public const string EVENT_RATE_CLICK_CANCEL = "Rate_ClickCancel";
        public const string EVENT_RATE_CLICK_RATE = "Rate_ClickRate";
        public const string EVENT_RATE_CLICK_RATE_LOWER_5 = "Rate_ClickRateLower5";
        public const string EVENT_RATE_SHOW = "Rate_Show";
        public const string EVENT_SAVE_ME_DROP_CLICK_CANCEL = "SaveMeDrop_ClickCancel";
        public const string EVENT_SAVE_ME_DROP_CLICK_SAVE_ADS = "SaveMeDrop_ClickSaveAds";
        public const string EVENT_SAVE_ME_DROP_CLICK_SAVE_ADS_FAIL = "SaveMeDrop_ClickSaveAdsFail";
        public const string EVENT_SAVE_ME_DROP_CLICK_SAVE_ADS_SUCCESS = "SaveMeDrop_ClickSaveAdsSuccess";
        public const string EVENT_SAVE_ME_DROP_CLICK_SAVE_COIN = "SaveMeDrop_ClickSaveCoin";
        public const string EVENT_SAVE_ME_DROP_CLICK_SAVE_COIN_FAIL = "SaveMeDrop_ClickSaveCoinFail";
        public const string EVENT_SAVE_ME_DROP_CLICK_SAVE_COIN_SUCCESS = "SaveMeDrop_ClickSaveCoinSuccess";
        public const string EVENT_SAVE_ME_DROP_SHOW = "SaveMeDrop_Show";
        public const string EVENT_SAVE_ME_JUMP_CLICK_CANCEL = "SaveMeJump_ClickCancel";
        public const string EVENT_SAVE_ME_JUMP_CLICK_SAVE_ADS = "SaveMeJump_ClickSaveAds";
        public const string EVENT_SAVE_ME_JUMP_CLICK_SAVE_ADS_FAIL = "SaveMeJump_ClickSaveAdsFail";
        public const string EVENT_SAVE_ME_JUMP_CLICK_SAVE_ADS_SUCCESS = "SaveMeJump_ClickSaveAdsSuccess";
        public const string EVENT_SAVE_ME_JUMP_CLICK_SAVE_COIN = "SaveMeJump_ClickSaveCoin";
        public const string EVENT_SAVE_ME_JUMP_CLICK_SAVE_COIN_FAIL = "SaveMeJump_ClickSaveCoinFail";
        public const string EVENT_SAVE_ME_JUMP_CLICK_SAVE_COIN_SUCCESS = "SaveMeJump_ClickSaveCoinSuccess";
        public const string EVENT_SAVE_ME_JUMP_SHOW = "SaveMeJump_Show";
        public const string EVENT_SCENE_SKIN_CLICK_SELECT = "SceneSkin_ClickSelect";
        public const string EVENT_SCENE_SKIN_CLICK_TRY_ADS = "SceneSkin_ClickTryAds";
        public const string EVENT_SCENE_SKIN_CLICK_TRY_ADS_FAIL = "SceneSkin_ClickTryAdsFail";
        public const string EVENT_SCENE_SKIN_CLICK_TRY_ADS_SUCCESS = "SceneSkin_ClickTryAdsSuccess";
        public const string EVENT_SCENE_SKIN_CLICK_UNLOCK_COIN = "SceneSkin_ClickUnlockCoin";
        public const string EVENT_SCENE_SKIN_CLICK_UNLOCK_COIN_FAIL = "SceneSkin_ClickUnlockCoinFail";
        public const string EVENT_SCENE_SKIN_CLICK_UNLOCK_COIN_SUCCESS = "SceneSkin_ClickUnlockCoinSuccess";
        public const string EVENT_SCENE_SKIN_SHOW = "SceneSkin_Show";
    }

    /// <summary>
    /// Names for SetUserProperty.
    /// </summary>
    public static class UserProperty
    {
        public const string PROPERTY_CURRENT_COIN = "current_coin";
        public const string PROPERTY_CURRENT_SKIN = "current_skin";
        public const string PROPERTY_LAST_GAME_MODE = "last_game_mode";
        public const string PROPERTY_SCORE_AVERAGE_DROP = "score_average_drop";
        public const string PROPERTY_SCORE_AVERAGE_JUMP = "score_average_jump";
        public const string PROPERTY_SCORE_AVERAGE_SHOOT = "score_average_shoot";
        public const string PROPERTY_SCORE_BEST_DROP = "score_best_drop";
        public const string PROPERTY_SCORE_BEST_JUMP = "score_best_jump";
        public const string PROPERTY_SCORE_BEST_SHOOT = "score_best_shoot";
        public const string PROPERTY_SCORE_LAST_DROP = "score_last_drop";
        public const string PROPERTY_SCORE_LAST_JUMP = "score_last_jump";
        public const string PROPERTY_SCORE_LAST_SHOOT = "score_last_shoot";
        public const string PROPERTY_SESSION_COUNT = "session_count";
    }

    /// <summary>
    /// Parameter names for the TrackEvent overloads that take one parameter.
    /// </summary>
    public static class EventParam
    {
        public const string PARAM_SKIN_NAME = "skin_name";
    }

    /// <summary>
    /// Remote config keys. Each one gets a default in SetRemoteDefaults, and each can be read with
    /// GetRemoteConfigValue.
    /// </summary>
    public const string KEY_AD_CONFIG = "ad_config";
    public const string KEY_COIN_SHOW_X4_DROP = "coin_show_x4_drop";
    public const string KEY_COIN_SHOW_X4_JUMP = "coin_show_x4_jump";
    public const string KEY_COIN_SHOW_X4_SHOOT = "coin_show_x4_shoot";
    public const string KEY_COMPETITOR_BY_BEST_SCORE = "competitor_by_best_score";
    public const string KEY_ENABLE_NATIVE_BANNER = "enable_native_banner";
    public const string KEY_FREQ_AD_FULL_DROP = "freq_ad_full_drop";
    public const string KEY_FREQ_AD_FULL_HOME = "freq_ad_full_home";
    public const string KEY_FREQ_AD_FULL_JUMP = "freq_ad_full_jump";
    public const string KEY_FREQ_AD_FULL_SHOOT = "freq_ad_full_shoot";
    public const string KEY_GAME_OVER_SHOW_SKIN_OFFER = "game_over_show_skin_offer";
    public const string KEY_HIDE_BANNER_WHEN_PLAYING = "hide_banner_when_playing";
    public const string KEY_HOME_THEME = "home_theme";
    public const string KEY_NUMBER_LIFE_SHOOT = "number_life_shoot";
    public const string KEY_SCORE_SHOW_LOGIN_DROP = "score_show_login_drop";
    public const string KEY_SCORE_SHOW_LOGIN_JUMP = "score_show_login_jump";
    public const string KEY_SCORE_SHOW_LOGIN_SHOOT = "score_show_login_shoot";
    public const string KEY_SCORE_SHOW_RATE_DROP = "score_show_rate_drop";
    public const string KEY_SCORE_SHOW_RATE_JUMP = "score_show_rate_jump";
    public const string KEY_SCORE_SHOW_RATE_SHOOT = "score_show_rate_shoot";

    /// <summary>
    /// Set by Awake or getInstance. Only the first instance is kept.
    /// </summary>
    public static MyFirebase instance;

    /// <summary>
    /// Set once the dependency check passes, before remote values have been fetched.
    /// </summary>
    public bool firebaseInitialized;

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

        // Only reached by the first instance, since duplicates return after Destroy.
        DontDestroyOnLoad(gameObject);
    }

    public static MyFirebase getInstance()
    {
        if (instance == null)
        {
            GameObject go = new GameObject();
            go.name = "MyFirebase";
            instance = go.AddComponent<MyFirebase>();
        }

        return instance;
    }

    /// <summary>
    /// Checks the dependencies, sets the remote defaults from the current config, fetches and
    /// activates, then hands over to ApplicationConfig.LoadConfigFromFirebase on the main thread.
    /// </summary>
    public void InitializeFirebase()
    {
        // ContinueWithOnMainThread runs the callback on the main thread, so the engine and
        // ApplicationConfig can be used inside it. If the dependencies are not available, nothing
        // further happens and firebaseInitialized stays false.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWithOnMainThread(task =>
        {
            if (task.Result != DependencyStatus.Available)
            {
                Debug.LogError("Could not resolve all Firebase dependencies: " + task.Result);
                return;
            }

            firebaseInitialized = true;
            // Defaults are registered before the fetch, so any key missing on the server still
            // reads as ApplicationConfig's own value.
            SetRemoteDefaults();
            // A cache age of zero fetches fresh values on every start.
            FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero).ContinueWithOnMainThread(fetch =>
            {
                // Activation runs whether or not the fetch succeeded. After a failed fetch, values
                // already active or the defaults remain. LoadConfigFromFirebase then reads
                // whatever is active.
                FirebaseRemoteConfig.ActivateFetched();
                ApplicationConfig.getInstance().LoadConfigFromFirebase();
            });
        });
    }

    /// <summary>
    /// Each Add uses a distinct key, since Dictionary.Add throws on a duplicate.
    /// </summary>
    private void SetRemoteDefaults()
    {
        ApplicationConfig config = ApplicationConfig.getInstance();
        Dictionary<string, object> defaults = new Dictionary<string, object>();
        defaults.Add(KEY_SCORE_SHOW_RATE_DROP, config.CF_SCORE_SHOW_POPUP_RATE_DROP);
        defaults.Add(KEY_SCORE_SHOW_RATE_JUMP, config.CF_SCORE_SHOW_POPUP_RATE_JUMP);
        defaults.Add(KEY_SCORE_SHOW_RATE_SHOOT, config.CF_SCORE_SHOW_POPUP_RATE_SHOOT);
        defaults.Add(KEY_SCORE_SHOW_LOGIN_DROP, config.CF_SCORE_SHOW_POPUP_LOGIN_DROP);
        defaults.Add(KEY_SCORE_SHOW_LOGIN_JUMP, config.CF_SCORE_SHOW_POPUP_LOGIN_JUMP);
        defaults.Add(KEY_SCORE_SHOW_LOGIN_SHOOT, config.CF_SCORE_SHOW_POPUP_LOGIN_SHOOT);
        defaults.Add(KEY_COIN_SHOW_X4_DROP, config.CF_COIN_TO_SHOW_X4_DROP);
        defaults.Add(KEY_COIN_SHOW_X4_JUMP, config.CF_COIN_TO_SHOW_X4_JUMP);
        defaults.Add(KEY_COIN_SHOW_X4_SHOOT, config.CF_COIN_TO_SHOW_X4_SHOOT);
        defaults.Add(KEY_GAME_OVER_SHOW_SKIN_OFFER, config.CF_GAMEOVER_SHOW_SKIN_OFFER);
        defaults.Add(KEY_COMPETITOR_BY_BEST_SCORE, config.CF_COMPETITOR_BY_BEST_SCORE);
        defaults.Add(KEY_HOME_THEME, config.CF_HOME_THEME);
        defaults.Add(KEY_FREQ_AD_FULL_HOME, config.CF_FREQ_ADFULL_HOME);
        // The jump, drop and shoot frequency keys take their defaults from the CLASSIC, HANGING
        // and SHOOT fields respectively.
        defaults.Add(KEY_FREQ_AD_FULL_JUMP, config.CF_FREQ_ADFULL_GAME_OVER_CLASSIC);
        defaults.Add(KEY_FREQ_AD_FULL_DROP, config.CF_FREQ_ADFULL_GAME_OVER_HANGING);
        defaults.Add(KEY_FREQ_AD_FULL_SHOOT, config.CF_FREQ_ADFULL_GAME_OVER_SHOOT);
        defaults.Add(KEY_NUMBER_LIFE_SHOOT, config.CF_NUMBER_LIFE_SHOOT);
        defaults.Add(KEY_HIDE_BANNER_WHEN_PLAYING, config.CF_HIDE_BANNER_WHEN_PLAYING);
        defaults.Add(KEY_ENABLE_NATIVE_BANNER, config.CF_ENABLE_NATIVE_BANNER);
        // The ad_config default is read whole from a file named ad_config.
        defaults.Add(KEY_AD_CONFIG, MyUtils.ReadStringFromFile("ad_config"));
        FirebaseRemoteConfig.SetDefaults(defaults);
    }

    public static ConfigValue GetRemoteConfigValue(string key)
    {
        // Gives the active value for the key, or its default when nothing was fetched.
        return FirebaseRemoteConfig.GetValue(key);
    }

    public void TrackEvent(string eventName)
    {
        FirebaseAnalytics.LogEvent(eventName);
    }

    /// <summary>
    /// An empty parameter name logs the event alone.
    /// </summary>
    public void TrackEvent(string eventName, string paramName)
    {
        // An empty string is passed, so the string overload below is chosen. With a non-empty
        // parameter name, that parameter is logged with an empty value.
        TrackEvent(eventName, paramName, string.Empty);
    }

    public void TrackEvent(string eventName, string paramName, float value)
    {
        if (string.IsNullOrEmpty(paramName))
        {
            FirebaseAnalytics.LogEvent(eventName);
            return;
        }
        // Float values are logged as doubles.
        FirebaseAnalytics.LogEvent(eventName, paramName, (double)value);
    }

    public void TrackEvent(string eventName, string paramName, string value)
    {
        if (string.IsNullOrEmpty(paramName))
        {
            FirebaseAnalytics.LogEvent(eventName);
            return;
        }
        FirebaseAnalytics.LogEvent(eventName, paramName, value);
    }

    public void TrackEvent(string eventName, Parameter[] parameters)
    {
        FirebaseAnalytics.LogEvent(eventName, parameters);
    }

    public void TrackEvent(string eventName, Dictionary<string, object> data)
    {
        List<Parameter> parameters = new List<Parameter>();
        foreach (KeyValuePair<string, object> pair in data)
        {
            // Each value picks a parameter kind. int and long become long parameters, and float
            // and double become double parameters. Everything else, including short or decimal, is
            // logged as a string. For example, {"score": 12, "skin": "red"} logs 12 as a long and
            // "red" as a string.
            if (pair.Value is int || pair.Value is long)
            {
                parameters.Add(new Parameter(pair.Key, Convert.ToInt64(pair.Value)));
            }
            else if (pair.Value is float || pair.Value is double)
            {
                parameters.Add(new Parameter(pair.Key, Convert.ToDouble(pair.Value)));
            }
            else
            {
                // Concatenating with an empty string turns a null value into an empty string
                // instead of throwing.
                parameters.Add(new Parameter(pair.Key, string.Empty + pair.Value));
            }
        }
        FirebaseAnalytics.LogEvent(eventName, parameters.ToArray());
    }

    public void SetUserProperty(string name, string value)
    {
        FirebaseAnalytics.SetUserProperty(name, value);
    }

    public void TrackScreen(string screenName)
    {
        // The screen name is also sent as the screen class.
        FirebaseAnalytics.SetCurrentScreen(screenName, screenName);
    }
}

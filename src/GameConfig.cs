/*
 * Holds the static constants for mode ids, timings and prices, plus helpers that keep settings,
 * counters, scores and coins in PlayerPrefs. Every setter and counter calls PlayerPrefs.Save
 * straight away. Each counter reads the stored value, adds one and writes it back. Per-mode keys
 * are built by appending the numeric mode id, such as best_2.
 */
using UnityEngine;

public class GameConfig
{
    public static string URL_APP_ANDROID = "market://details?id=slamdunk.basketball.game";
    public static string URL_APP_IOS = "http://itunes.apple.com/app/id1414709587";
    public static string BUNDLE_ID_ANDROID = "slamdunk.basketball.game";
    public static string BUNDLE_ID_IOS = "slamdunk.basketball.game";

    public static int GAME_ID = 8;
    public static int GAME_ID_ADS_CONFIG = 12;

    /// <summary>
    /// These ids are the values stored in ApplicationConfig.m_GameMode and switched on by
    /// SceneConfig.GetSceneGame.
    /// </summary>
    public static int MODE_JUMP = 0;
    public static int MODE_DROP = 1;
    public static int MODE_SHOOT = 2;
    public static int MODE_DRAW = 3;
    public static int MODE_FLAPPY_DUNK = 4;
    public static int MODE_DRAW_PUZZLE = 5;

    public static float TIME_FOR_JUMP = 4;
    public static float TIME_FOR_SAVE_LIFE = 8;
    public static float TIME_FOR_SHOW_ADS_X2_BUTTON = 3;

    public static int PRICE_FOR_SAVE_LIFE = 2000;

    /// <summary>
    /// An unknown id falls back to "jump", so 9 returns "jump".
    /// </summary>
    public static string GetGameModeCode(int game_mode)
    {
        if (game_mode == MODE_JUMP)
        {
            return "jump";
        }
        else if (game_mode == MODE_DROP)
        {
            return "drop";
        }
        else if (game_mode == MODE_SHOOT)
        {
            return "shoot";
        }
        else if (game_mode == MODE_FLAPPY_DUNK)
        {
            return "flappy";
        }
        else if (game_mode == MODE_DRAW)
        {
            return "draw";
        }
        else if (game_mode == MODE_DRAW_PUZZLE)
        {
            return "draw_puzzle";
        }
        return "jump";
    }

    public static string GetCurrentGameModeCode()
    {
        return GetGameModeCode(ApplicationConfig.getInstance().m_GameMode);
    }
    /// <summary>
    /// Sound and vibration count as on when no key has been saved yet. Remove-ads counts as off.
    /// </summary>
    public static bool GetSoundOn()
    {
        return PlayerPrefs.GetInt("sound", 1) > 0;
    }
    public static void SetSoundOn(bool isOn)
    {
        PlayerPrefs.SetInt("sound", isOn ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static bool GetVibrateOn()
    {
        return PlayerPrefs.GetInt("vibrate", 1) > 0;
    }
    public static void SetVibrateOn(bool isOn)
    {
        PlayerPrefs.SetInt("vibrate", isOn ? 1 : 0);
        PlayerPrefs.Save();
    }
    public static bool GetIsRemoveAds()
    {
        return PlayerPrefs.GetInt("remove_ads", 0) > 0;
    }
    public static void SetIsRemoveAds(bool removeAds)
    {
        PlayerPrefs.SetInt("remove_ads", removeAds ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Speeds of 12 or more score 2 and anything slower scores 1, so 11.9 gives 1 and 12 gives 2.
    /// </summary>
    public static int GetScoreFromSpeed(float ballSpeed)
    {
        if (ballSpeed >= 12f)
        {
            return 2;
        }
        return 1;
    }

    /// <summary>
    /// The log statement reads the pref a second time; the returned value comes from the later
    /// read.
    /// </summary>
    public static int GetCountOpenScene(string sceneName)
    {
        Debug.Log("Get count open scene: " + sceneName + " " + PlayerPrefs.GetInt("count_open_scene_" + sceneName, 0));
        return PlayerPrefs.GetInt("count_open_scene_" + sceneName, 0);
    }
    public static void CountOpenScene(string sceneName)
    {
        int openScene = GetCountOpenScene(sceneName);
        openScene++;
        Debug.Log("Set count open scene: " + sceneName + " " + openScene);
        PlayerPrefs.SetInt("count_open_scene_" + sceneName, openScene);
        PlayerPrefs.Save();
    }

    public static int GetCountGameOver(int game_mode)
    {
        return PlayerPrefs.GetInt("count_game_over_" + game_mode, 0);
    }

    public static void CountShowAdFull()
    {
        int countAdFull = GetCountShowAdFull();
        countAdFull++;
        PlayerPrefs.SetInt("count_show_ad_full", countAdFull);
        PlayerPrefs.Save();

    }
    public static int GetCountShowAdFull()
    {
        return PlayerPrefs.GetInt("count_show_ad_full", 0);
    }
    public static void CountGameOver(int game_mode)
    {
        int countGameOver = GetCountGameOver(game_mode);
        countGameOver++;
        PlayerPrefs.SetInt("count_game_over_" + game_mode, countGameOver);
        PlayerPrefs.Save();
    }
    public static int GetCountSession()
    {
        return PlayerPrefs.GetInt("count_session", 0);
    }
    /// <summary>
    /// Returns the incremented value, so the first call on a fresh install returns 1.
    /// </summary>
    public static int CountSession()
    {
        int countSession = GetCountSession();
        countSession++;
        PlayerPrefs.SetInt("count_session", countSession);
        PlayerPrefs.Save();
        return countSession;
    }

    public static int GetBestScoreCurrentMode()
    {
        int game_mode = ApplicationConfig.getInstance().m_GameMode;
        return GetBestScore(game_mode);
    }

    public static int GetBestScore(int game_mode)
    {
        return PlayerPrefs.GetInt("best_" + game_mode, 0);
    }

    public static float GetScoreAverage(int game_mode)
    {
        return PlayerPrefs.GetFloat("average_" + game_mode, 0);

    }
    /// <summary>
    /// Rebuilds the total from the stored mean times the play count, adds the new score, then
    /// divides again. For example, a mean of 10 over 2 plays plus a score of 16 gives 36 / 3 = 12.
    /// </summary>
    public static float SaveScoreAverage(int game_mode, int score)
    {
        int countPlay = PlayerPrefs.GetInt("count_play_" + game_mode, 0);
        float averageScore = GetScoreAverage(game_mode);

        float totalScore = averageScore * countPlay;
        totalScore += score;
        countPlay += 1;

        averageScore = totalScore / countPlay;

        PlayerPrefs.SetFloat("average_" + game_mode, averageScore);
        PlayerPrefs.SetInt("count_play_" + game_mode, countPlay);
        PlayerPrefs.Save();

        return averageScore;
    }

    /// <summary>
    /// The comparison is strict: a score equal to the saved best returns false and writes nothing.
    /// </summary>
    public static bool SaveBestScore(int score, int game_mode)
    {
        int saveScore = GetBestScore(game_mode);
        if (score > saveScore)
        {
            PlayerPrefs.SetInt("best_" + game_mode, score);
            PlayerPrefs.Save();

            return true;
        }
        return false;
    }

    /// <summary>
    /// Does the same as SaveBestScore, using the mode in ApplicationConfig.
    /// </summary>
    public static bool SaveBestScoreCurrentMode(int score)
    {
        int game_mode = ApplicationConfig.getInstance().m_GameMode;
        int saveScore = GetBestScore(game_mode);
        if (score > saveScore)
        {
            PlayerPrefs.SetInt("best_" + game_mode, score);
            PlayerPrefs.Save();

            return true;
        }
        return false;
    }

    /// <summary>
    /// Coins are stored under the key "c".
    /// </summary>
    public static int GetCoin()
    {
        return PlayerPrefs.GetInt("c", 0);
    }
    public static void SaveCoin(int coin)
    {
        PlayerPrefs.SetInt("c", coin);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Adds the amount to the stored total, saves it locally, then sends the new total to the
    /// server with no callback. A negative argument subtracts, and nothing stops the total from
    /// going below zero.
    /// </summary>
    public static int ReceiveCoin(int coinReceive)
    {
        int coin = GetCoin();
        coin += coinReceive;

        SaveCoin(coin);

        APIConfig.getInstance().RequestSetUserCoin(coin, null);

        return coin;
    }

    public static void SaveOneSignalUserID(string user_id)
    {
        PlayerPrefs.SetString("onesignal_user_id", user_id);
        PlayerPrefs.Save();
    }

    public static string GetOneSignalUserID()
    {
        return PlayerPrefs.GetString("onesignal_user_id", string.Empty);
    }

    public static bool IsSaveOneSignalID()
    {
        return PlayerPrefs.GetInt("is_save_onesignal_user_id", 0) > 0;
    }

    public static void SetIsSaveOneSignalID(bool isSave)
    {
        PlayerPrefs.SetInt("is_save_onesignal_user_id", isSave ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The rate popup is allowed until SetCanShowPopupRate(false) is stored.
    /// </summary>
    public static bool CanShowPopupRate()
    {
        return PlayerPrefs.GetInt("can_show_rate", 1) > 0;
    }

    public static void SetCanShowPopupRate(bool canShow)
    {
        PlayerPrefs.SetInt("can_show_rate", canShow ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static int GetCountShowPopupRate()
    {
        return PlayerPrefs.GetInt("count_show_rate", 0);
    }

    public static void CountShowPopupRate()
    {
        int countShowRate = GetCountShowPopupRate();
        countShowRate += 1;

        PlayerPrefs.SetInt("count_show_rate", countShowRate);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// This counter is separate from count_show_rate: one counts checks and the other counts popups
    /// actually shown.
    /// </summary>
    public static int GetCountCheckShowPopupRate()
    {
        return PlayerPrefs.GetInt("count_check_show_rate", 0);
    }

    public static void CountCheckShowPopupRate()
    {
        int countCheckShowRate = GetCountCheckShowPopupRate();
        countCheckShowRate += 1;

        PlayerPrefs.SetInt("count_check_show_rate", countCheckShowRate);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// These three getters return the Android values unconditionally.
    /// </summary>
    public static string GetAppURL()
    {
        return URL_APP_ANDROID;
    }

    public static string GetOSType()
    {
        return "ANDROID";
    }

    public static string GetBundleID()
    {
        return BUNDLE_ID_ANDROID;

    }
}

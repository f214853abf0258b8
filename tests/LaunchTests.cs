/*
 * Drives the launch path and the services behind it, using GameTest's engine loop helpers. It
 * covers the splash scene's config fetch and md5-checked cache, login and rank posting, saving the
 * push id, picking interstitials and rewarded videos by weight, analytics logging, choosing a
 * competitor, and the score rules. Each test works through singletons and then advances with
 * RunUntil or EngineLoop.Run. It reads the outcome from scene names, cached files, config fields
 * or captured console text. Tests that seed ad_config or base_config also write its md5, because
 * the loaders ignore a file whose md5 does not match.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Launch, login, ads, tracking and push (jobs 1, 14, 15, 18, 19) and the rules they rest on.</summary>
public class LaunchTests : GameTest
{
    /// <summary>
    /// Loads the splash scene, steps once, then adds SceneSplash to a fresh object named after the
    /// scene; the tests then wait on the launch sequence it drives.
    /// </summary>
    private static void StartSplash()
    {
        SceneManager.LoadScene(SceneConfig.SCENE_SPLASH);
        // LoadScene takes effect only on the next frame, so the step keeps the new object from
        // being created in the outgoing scene.
        EngineLoop.Step();
        new GameObject(SceneConfig.SCENE_SPLASH).AddComponent<SceneSplash>();
    }

    /// <summary>
    /// Primes the login answer with LogInAs, asks for a login and waits until IsLoginFB reports
    /// success, so callers can rely on a logged-in user.
    /// </summary>
    private static void LogIn(string id)
    {
        LogInAs(id, "Player " + id);
        MyFacebookUtil.getInstance().DoLoginFB();
        RunUntil(() => MyFacebookUtil.IsLoginFB());
    }

    [Fact]
    public void LaunchFetchesConfigsThenTutorialFirstAndHomeAfter()
    {
        // First launch: waits until the splash has routed to the dunk-shoot scene and the fetched
        // ad config has been written to the cache.
        StartSplash();
        RunUntil(() => SceneManager.GetActiveScene().name == SceneConfig.SCENE_GAME_MODE_DUNK_SHOOT
            && MyUtils.ReadStringFromFile("ad_config").Contains("scoreboard-standin-unity"));

        // One session is counted, and the first session runs the tutorial.
        Assert.Equal(1, GameConfig.GetCountSession());
        Assert.True(ApplicationConfig.getInstance().m_IsTutorial);
        string cached = MyUtils.ReadStringFromFile("base_config");
        // The cached base config is saved with its own md5, which later loads check before using
        // it.
        Assert.Equal(MyUtils.Md5Sum(cached), MyUtils.ReadStringFromFile("base_config_md5"));
        // the scoreboard's own values (it answers over https only), not the bundled ones
        Assert.Equal(6, ApplicationConfig.getInstance().CF_GAMEOVER_SHOW_SKIN_OFFER);
        Assert.Equal(60, ApplicationConfig.getInstance().CF_SCORE_SHOW_POPUP_RATE_DROP);
        // The interstitial ids come from the fetched ad config, in this order.
        Assert.Equal(new[] { "standin-fan-interstitial", "standin-admob-interstitial", "video" },
            MyAdsManager.getInstance().listInterstitial.ConvertAll(a => a.adID));
        Assert.Single(RankManager.getInstance().m_ListTournaments[GameConfig.MODE_JUMP]);

        // Resetting the loop and starting the splash again acts as a second launch: it now goes to
        // home and counts a second session.
        EngineLoop.Reset();
        StartSplash();
        RunUntil(() => SceneManager.GetActiveScene().name == SceneConfig.SCENE_HOME);
        Assert.Equal(2, GameConfig.GetCountSession());
    }

    [Fact]
    public void BaseConfigCacheIsUsedOnlyWhenItsMd5MatchesElseTheBundledOne()
    {
        ApplicationConfig config = ApplicationConfig.getInstance();
        // The server shape nests the config as a JSON string inside data.config, so it is escaped
        // twice; it sets drop to 70 and the skin offer to 3.
        string server = "{\"data\":{\"config\":\"{\\\"score_show_rate\\\":{\\\"drop\\\":70},\\\"gameover_show_skin_offer\\\":3}\"}}";
        MyUtils.SaveStringToFile(server, "base_config");
        MyUtils.SaveStringToFile(MyUtils.Md5Sum(server), "base_config_md5");
        // The md5 matches, so the cache is used and the load reports true.
        Assert.True(config.LoadConfigFromCache());
        Assert.Equal(70, config.CF_SCORE_SHOW_POPUP_RATE_DROP);
        Assert.Equal(5, config.CF_GAMEOVER_SHOW_SKIN_OFFER); // the floor of 5
        Assert.False(config.FIREBASE_REMOTE_CONFIG_ENABLE); // absent key switches remote config off
        Assert.Equal(0, config.CF_SCORE_SHOW_POPUP_LOGIN_JUMP); // absent key reads 0

        // With a mismatched md5, OnLoadConfigFinish falls back to the bundled config, which sets
        // drop back to 100 and switches remote config on again.
        MyUtils.SaveStringToFile("tampered", "base_config_md5");
        config.OnLoadConfigFinish();
        Assert.Equal(100, config.CF_SCORE_SHOW_POPUP_RATE_DROP); // bundled Data/base_config
        Assert.True(config.FIREBASE_REMOTE_CONFIG_ENABLE);
    }

    [Fact]
    public void RemoteConfigWhenEnabledStoresTheAdConfigAndFinishes()
    {
        ApplicationConfig config = ApplicationConfig.getInstance();
        bool finished = false;
        // The callback receives the outcome; the test waits for a true one.
        config.m_OnLoadConfigFinish = ok => finished = ok;
        config.OnLoadConfigFinish(); // no cache: the bundled config enables remote config
        RunUntil(() => finished);
        // Remote config requires the Firebase layer to be initialized; afterwards the ad config is
        // cached with a matching md5, just like the base config.
        Assert.True(MyFirebase.getInstance().firebaseInitialized);
        Assert.Equal(150, config.CF_SCORE_SHOW_POPUP_RATE_JUMP);
        Assert.Equal(MyUtils.Md5Sum(MyUtils.ReadStringFromFile("ad_config")), MyUtils.ReadStringFromFile("ad_config_md5"));
    }

    [Fact]
    public void LoginStoresTheUserRegistersItAndTheRanksCarryIt()
    {
        FBUserInfo seen = null;
        // Subscribes before the login so the success event and its user info are caught.
        MyFacebookUtil.getInstance().OnLoginSuccess += user => seen = user;
        // A local best of 42 exists before the login; the rank must later list it under the new
        // user.
        GameConfig.SaveBestScore(42, GameConfig.MODE_DROP);
        LogIn("login-1");
        Assert.Equal("Player login-1", seen.m_FBName);

        // the local best above the server's is kept and posted
        RunUntil(() =>
        {
            // Reloads the drop rank every 30 frames rather than every frame, until an entry for
            // login-1 shows the score 42.
            if (Time.frameCount % 30 == 0) RankManager.getInstance().LoadRank(GameConfig.MODE_DROP);
            return RankManager.getInstance().m_ListRank[GameConfig.MODE_DROP].Exists(r => r.m_UserInfo.m_FBID == "login-1" && r.m_Score == 42);
        });
    }

    [Fact]
    public void CancelledLoginReportsLoginFail()
    {
        string failure = null;
        MyFacebookUtil.getInstance().OnLoginFail += message => failure = message;
        // No answer is primed with LogInAs, so the login does not succeed and the fail event
        // carries the text checked below.
        MyFacebookUtil.getInstance().DoLoginFB();
        RunUntil(() => failure != null);
        Assert.Equal("Login fail", failure);
        Assert.False(MyFacebookUtil.IsLoginFB());
    }

    [Fact]
    public void PushIdIsSavedAndSubmittedWithThePreviousOne()
    {
        LogIn("push-1");
        // An older id is saved first; creating the manager must replace it, and IsSaveOneSignalID
        // turns true once the new id is stored.
        GameConfig.SaveOneSignalUserID("old-id");
        OneSignalManager.getInstance();
        RunUntil(() => GameConfig.IsSaveOneSignalID());
        Assert.NotEqual("old-id", GameConfig.GetOneSignalUserID());
        // The expected id is the content of onesignal_device_id.txt under persistentDataPath, with
        // whitespace trimmed.
        Assert.Equal(File.ReadAllText(Path.Combine(Application.persistentDataPath, "onesignal_device_id.txt")).Trim(), GameConfig.GetOneSignalUserID());
    }

    [Fact]
    public void InterstitialShowsOnEveryFreqthGameOverAfterTheSecondByWeight()
    {
        // The ad shows can only be observed through their log lines, so the console is captured.
        StringWriter console = CaptureConsole();
        MyAdsManager ads = MyAdsManager.getInstance();
        ApplicationConfig.getInstance().m_GameMode = GameConfig.MODE_DROP; // freq 2
        // Two Admob interstitials (adtype 0) weighted 0.2 and 0.9; the heavier one is expected to
        // be the one shown.
        string config = "{\"interstitial\":[{\"adtype\":0,\"weight\":0.2,\"id\":\"low\"},{\"adtype\":0,\"weight\":0.9,\"id\":\"high\"}]}";
        MyUtils.SaveStringToFile(config, "ad_config");
        MyUtils.SaveStringToFile(MyUtils.Md5Sum(config), "ad_config_md5");
        // Rereads the ad config just written; the 0.2 s run gives the ads time to load.
        ads.OnLoadConfigFinish();
        EngineLoop.Run(0.2f);
        int finished = 0;
        var shown = new List<int>();
        // For each of four game overs, counts the show log lines before and after the call. With
        // frequency 2, game over 2 is not past the second and 3 is not a multiple of 2, so only
        // the fourth shows an ad.
        for (int count = 1; count <= 4; count++)
        {
            GameConfig.CountGameOver(GameConfig.MODE_DROP);
            int before = console.ToString().Split("Ads Manager Do Show interstitial").Length;
            ads.ShowInterstitialGameOver(MyAdsManager.PLACE_SHOW_GAME_OVER, () => finished++);
            // The callback runs whether or not an ad was shown, so waiting for it keeps each round
            // in step.
            RunUntil(() => finished == count);
            if (console.ToString().Split("Ads Manager Do Show interstitial").Length > before) shown.Add(count);
            EngineLoop.Run(0.2f);
        }
        Assert.Equal(new[] { 4 }, shown);
        // Carriage returns are removed so the match works with either line ending.
        Assert.Contains("Admob show interstitial: high", console.ToString().Replace("\r", ""));

        // a shown interstitial says so, and its close runs the callback once
        int closes = 0;
        Assert.True(AdmobController.getInstance().ShowInterstitial(ads.listInterstitial[0], () => closes++));
        EngineLoop.Run(0.2f);
        Assert.Equal(1, closes);
    }

    [Fact]
    public void RewardedVideoRewardsOnceOnEachNetworkAndNoVideoAnswersFalse()
    {
        StringWriter console = CaptureConsole();
        MyAdsManager ads = MyAdsManager.getInstance();
        var results = new List<bool>();
        // With no config loaded there is no video, so the callback answers false during the call
        // itself.
        ads.ShowRewardVideo(results.Add);
        Assert.Equal(new[] { false }, results);

        // Admob at weight 0.9 (adtype 0) and Audience Network at 0.5 (adtype 1).
        string config = "{\"reward_video\":[{\"adtype\":0,\"weight\":0.9,\"id\":\"admob-video\"},{\"adtype\":1,\"weight\":0.5,\"id\":\"fan-video\"}]}";
        MyUtils.SaveStringToFile(config, "ad_config");
        MyUtils.SaveStringToFile(MyUtils.Md5Sum(config), "ad_config_md5");
        ads.OnLoadConfigFinish();
        ads.OnLoadConfigFinish(); // the config read again creates the shared Admob video again
        // Reloads the videos after the double read, so both networks have one ready.
        ads.CheckReloadRewardVideo();
        EngineLoop.Run(0.2f);
        ads.ShowRewardVideo(results.Add); // Admob, the heavier
        EngineLoop.Run(0.2f);
        ads.ShowRewardVideo(results.Add); // then Audience Network
        EngineLoop.Run(0.2f);
        Assert.Equal(new[] { false, true, true }, results);
        // Two success lines split the console text into three pieces, one reward for each network.
        Assert.Equal(3, console.ToString().Split("ads_reward_success_").Length);
        Assert.DoesNotContain("ads_reward_fail", console.ToString());
    }

    [Fact]
    public void EventsAndUserPropertiesReachAnalytics()
    {
        StringWriter console = CaptureConsole();
        // Events, parameters and user properties are checked only through the console lines the
        // analytics wrapper writes.
        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_HOME_CLICK_RANK, string.Empty);
        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_POPUP_SKIN_SHOW, MyFirebase.EventParam.PARAM_SKIN_NAME, "fire");
        MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_CURRENT_COIN, "25");
        string text = console.ToString();
        Assert.Contains("Home_ClickRank", text);
        Assert.Matches("PopupSkin_Show.*skin_name.*fire", text);
        Assert.Matches("current_coin.*25", text);

        // a game over is counted as one, not as a retry
        GameTracking.getInstance().CountGameOverPersession();
        Assert.Equal(1, GameTracking.getInstance().GetCountGameOverPersession());
        Assert.Equal(0, GameTracking.getInstance().GetRetryCount());
    }

    [Theory]
    [InlineData(40, 50, "c")] // the threshold is the larger of score and step
    [InlineData(60, 10, "c")]
    [InlineData(80, 10, null)]
    public void NextCompetitorIsTheFirstAboveTheThreshold(int score, int step, string expected)
    {
        // The competitors arrive out of order (70, 30, 50); the pick is the lowest score strictly
        // above max(score, step). For 40 and 50 the threshold is 50, so b at 50 is not above it
        // and c at 70 is chosen; for 80 nothing is above, so the result is null.
        RankManager.getInstance().ParseCompetitorData("{\"data\":[{\"username\":\"c\",\"best_score\":70},{\"username\":\"a\",\"best_score\":30},{\"username\":\"b\",\"best_score\":50}]}", GameConfig.MODE_JUMP);
        ApplicationConfig.getInstance().CF_COMPETITOR_BY_BEST_SCORE = 0;
        Assert.Equal(expected, RankManager.getInstance().getNextCompetitor(GameConfig.MODE_JUMP, score, step)?.m_UserInfo.m_FBID);
    }

    [Fact]
    public void ScoreRulesKeepTheBestAndTheRunningAverage()
    {
        // 10 is a new best, so the save returns true; the same 10 again is not, so it returns
        // false.
        Assert.True(GameConfig.SaveBestScore(10, GameConfig.MODE_JUMP));
        Assert.False(GameConfig.SaveBestScore(10, GameConfig.MODE_JUMP));
        GameConfig.SaveScoreAverage(GameConfig.MODE_JUMP, 10);
        // The average is a running one: after 10 and 20 it is (10 + 20) / 2 = 15.
        Assert.Equal(15f, GameConfig.SaveScoreAverage(GameConfig.MODE_JUMP, 20));
    }
}

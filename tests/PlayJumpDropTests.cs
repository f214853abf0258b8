/*
 * Plays the jump and drop modes in real scenes. Play presses a home button, waits for the mode's
 * scene, and builds the camera, scene script, bound components and UI by hand before the first
 * step. Tests then tap through MainGameUI or score directly with DunkHitted and a speed, advance
 * time with EngineLoop, and read labels, config values and coins. Arrange must run before the
 * scene starts, because the revive countdown relies on its ring sitting in the revive panel and on
 * the timer slider's maximum. The rules checked include scoring by speed and streak, the
 * four-second jump timer, lives, revives, rewards and rivals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jump, drop, game over and revive, the rival during play (jobs 5 to 8) and the rules they rest
/// on: the score by speed and streak, the jump timer, the drop's free retry and tutorial, lives and
/// revives, the reward, the new-record label.</summary>
public class PlayJumpDropTests : PlayScene
{
    /// <summary>
    /// Presses a home play button and, once the mode's scene is loaded, builds what it holds: the
    /// camera, the scene script on the bottom trigger with its "Ground" and "Top" and its other fields
    /// bound (the hit listener tagged, the revive ring inside the revive panel); 'setup' adds the
    /// ball and the scene's hoop; then the scene starts.
    /// </summary>
    private static T Play<T>(Action<SceneHome> playButton, Action<T> setup) where T : MyScene
    {
        // The home object stays inactive, so SceneHome's own start-up never runs; only the button
        // handler is called.
        GameObject home = new GameObject(SceneConfig.SCENE_HOME);
        home.SetActive(false);
        playButton(home.AddComponent<SceneHome>());
        // The scene name is the type name without its "Scene" prefix; for example SceneModeDrop
        // waits for ModeDrop.
        RunUntil(() => SceneManager.GetActiveScene().name == typeof(T).Name.Substring("Scene".Length));
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        T scene = new GameObject(typeof(T).Name).AddComponent<T>();
        // A wide 40 by 2 trigger on the scene object serves as the bottom the ball falls into.
        BoxCollider2D bottom = scene.gameObject.AddComponent<BoxCollider2D>();
        bottom.isTrigger = true;
        bottom.size = new Vector2(40, 2);
        // Finds the public fields m_Ground and m_Top by reflection and gives each an empty object
        // of the matching name.
        foreach (string name in new[] { "Ground", "Top" }) typeof(T).GetField("m_" + name).SetValue(scene, new GameObject(name));
        Bind(scene, typeof(BallController), typeof(DunkManager));
        scene.GetComponentInChildren<DunkHitListener>().tag = GameTags.DunkHitListener;
        Arrange(scene.GetComponentInChildren<MainGameUI>());
        setup(scene);
        // One step lets the scene start up with everything above already in place.
        EngineLoop.Step();
        return scene;
    }

    /// <summary>The scene's own arrangement of MainGameUI: the revive countdown runs while its ring shows,
    /// inside the revive panel; the timer slider goes to 100.</summary>
    private static MainGameUI Arrange(MainGameUI ui)
    {
        // With worldPositionStays false, the ring keeps its local layout under the revive panel,
        // so hiding the panel also hides the ring.
        ui.m_ImgSaveLife.transform.SetParent(ui.m_UISecondChance.transform, false);
        ui.m_SliderTimer.maxValue = 100;
        return ui;
    }

    /// <summary>
    /// Every hoop is a new copy of the BasketBoard prefab loaded from Resources, placed unrotated
    /// at the given point.
    /// </summary>
    private static DunkManager Hoop(Vector3 at) => Object.Instantiate(Resources.Load<DunkManager>("Prefabs/GamePlay/BasketBoard"), at, Quaternion.identity);

    private static SceneModeJump PlayJump(Vector3 hoop) => Play<SceneModeJump>(home => home.OnClickPlayJump(), s =>
    {
        // The jump ball starts at (0, 1); the hoop goes wherever the test asks.
        BuildBall(new Vector3(0, 1, 0), 4f);
        s.m_CurrentBasket = Hoop(hoop);
    });

    private static SceneModeDrop PlayDrop(Action<SceneModeDrop> more = null) => Play<SceneModeDrop>(home => home.OnClickPlayDrop(), s =>
    {
        // The drop hoop starts at the origin; 'more' lets a test adjust the scene before it
        // starts.
        s.m_CurrentDunk = Hoop(Vector3.zero);
        more?.Invoke(s);
    });

    /// <summary>Taps when the swinging ball turns back on the given side (+1 right), over that side's hoop.</summary>
    private static void TapAtTurn(SceneModeDrop drop, int side)
    {
        // The turn is when the ball is more than 2 units out on that side and its horizontal speed
        // has stopped or reversed; multiplying by side serves both sides. The ball can be missing
        // between swings, so its presence is checked first.
        RunUntil(() => drop.m_CurrentBall && drop.m_CurrentBall.transform.position.x * side > 2
            && drop.m_CurrentBall.GetComponent<Rigidbody2D>().velocity.x * side <= 0);
        drop.m_MainGameUI.OnTouchScreenDown();
    }

    private static MainGameUI BuildUI(int mode, int score)
    {
        ApplicationConfig.getInstance().m_GameMode = mode;
        MainGameUI ui = Arrange(BuildMainGameUI());
        EngineLoop.Step();
        ui.UpdateScore(score, score);
        return ui;
    }

    private static void LogIn(string id)
    {
        LogInAs(id, "Player " + id);
        MyFacebookUtil.getInstance().DoLoginFB();
        // Waits for this user's id rather than the logged-in flag, because an earlier login may
        // still be active.
        RunUntil(() => MyFacebookUtil.GetFBUserInfo().m_FBID == id);
    }

    [Fact]
    public void JumpTapCarriesTheBallThroughTheHoopThenTheNextComesAndTheTimeOutEndsTheTry()
    {
        SceneModeJump jump = PlayJump(new Vector3(4.4f, 7, 0));
        DunkManager first = jump.m_CurrentBasket;
        MainGameUI ui = jump.m_MainGameUI;
        // A short run lets the ball settle before the tap.
        EngineLoop.Run(0.3f);
        ui.OnTouchScreenDown();
        RunUntil(() => ui.m_LbScore.text == "2"); // through the hoop falling at 12 or more
        float scoredAt = Time.time;
        RunUntil(() => !first); // it slides out
        // The next hoop comes in on the left, mirrored by a negative x scale, and the ball now
        // travels left.
        Assert.True(jump.m_CurrentBasket.transform.position.x < 0 && jump.m_CurrentBasket.transform.localScale.x < 0);
        Assert.Equal(BallController.MOVE_LEFT, Object.FindObjectOfType<BallController>().m_Direct);

        // The time out comes four seconds after the score, within 0.1 s; the game over panel then
        // opens and one jump game over is counted.
        RunUntil(() => ui.m_LbGuide.text == "TIME OUT");
        Assert.InRange(Time.time - scoredAt, 3.9f, 4.1f);
        RunUntil(() => ui.m_UIGameOver.activeSelf);
        Assert.Equal(1, GameConfig.GetCountGameOver(GameConfig.MODE_JUMP));
    }

    [Fact]
    public void DropTapReleasesTheSwingingBallIntoTheHoopThenTheSidesSwitch()
    {
        SceneModeDrop drop = PlayDrop();
        MainGameUI ui = drop.m_MainGameUI;
        // Before the first tap, the guide asks for one.
        Assert.Equal("TAP TO DUNK", ui.m_LbGuide.text);
        TapAtTurn(drop, 1);
        RunUntil(() => ui.m_LbScore.text == "1");

        // After the score the hanging ball moves to the right, so the next hoop arrives from the
        // left and settles at x = -4.
        RunUntil(() => drop.m_CurrentHangingBall.name.StartsWith("Ball_Hanging_Right"));
        EngineLoop.Run(1f); // the hoop slides in on the left
        Assert.Equal(-4f, drop.m_CurrentDunk.transform.position.x, 2);
        TapAtTurn(drop, -1);
        RunUntil(() => drop.m_Score > 1);
    }

    [Fact]
    public void MissesTakeALifeThenOfferARevivalThatRunsOutIntoTheSummaryWithX2ByVideo()
    {
        // Loading the ad config readies the video used later for the x2 reward.
        MyAdsManager.getInstance().OnLoadConfigFinish();
        // Starts with two lives, so the first miss only uses one.
        SceneModeDrop drop = PlayDrop(s => s.m_MainGameUI.m_LifeCount = 2);
        MainGameUI ui = drop.m_MainGameUI;
        foreach (float speed in new[] { 12f, 12f, 12f, 12f, 5f })
        {
            drop.m_DunkHitListener.DunkHitted(speed); // 2, 2+2, 2+3, 2+4, then 1 ends the streak: 18
            EngineLoop.Run(0.1f);
        }

        ui.OnTouchScreenDown(); // the ball hanging at the far side falls past the hoop
        // The first miss uses a life: the guide asks again and the life label drops to 1.
        RunUntil(() => ui.m_LbGuide.text == "Miss...Try again !");
        Assert.Equal("1", ui.m_LbSaveLifeCount.text);
        GameObject hanging = drop.m_CurrentHangingBall;
        // Waits for the next hanging ball; with one life left, the next miss opens the revive
        // offer at 2000 coins instead.
        RunUntil(() => drop.m_CurrentHangingBall != hanging);
        EngineLoop.Run(0.1f);
        ui.OnTouchScreenDown();
        RunUntil(() => ui.m_UISecondChance.activeSelf);
        Assert.Equal("2000", ui.m_LbSaveByCoinPrice.text);

        RunUntil(() => ui.m_UIGameOver.activeSelf, 12f); // 8 s to choose
        RunUntil(() => ui.m_LayoutBtns.activeSelf);
        // The summary shows score 18, four perfects, two combos and a best combo of 4. The reward
        // is (18 / 10 = 1, plus 4 + 2 + 4) × 10 = 110.
        Assert.Equal(new[] { "18", "4", "2", "4", "110" }, new[] { ui.m_LbScoreGameOver.text, ui.m_LbGameOver_Perfect.text,
            ui.m_LbGameOver_TotalCombo.text, ui.m_LbGameOver_BestCombo.text, ui.m_LbGameOver_Reward.text });
        Assert.Equal(18, GameConfig.GetBestScore(GameConfig.MODE_DROP));
        Assert.Equal(18f, GameConfig.GetScoreAverage(GameConfig.MODE_DROP));
        Assert.Equal(1, GameConfig.GetCountGameOver(GameConfig.MODE_DROP));

        // The x2 video doubles the reward to 220 and credits it, and then the retry button
        // appears.
        ui.OnClickShowAdsX2();
        RunUntil(() => ui.m_BtnRetry.gameObject.activeSelf);
        Assert.Equal("220", ui.m_LbGameOver_Reward.text);
        Assert.Equal(220, GameConfig.GetCoin());
        ui.OnClickBack();
        RunUntil(() => SceneManager.GetActiveScene().name == SceneConfig.GetSceneHome());
    }

    [Fact]
    public void RivalAboveTheBestIsShownStruckOutOnceWhenBeatenThenTheNextIsChosen()
    {
        // Two rivals post bests of 7010 and 7020 under their own logins before the player logs in
        // with a best of 7000.
        foreach (var (id, best) in new[] { ("p2-rival-a", 7010), ("p2-rival-b", 7020) })
        {
            LogIn(id);
            bool posted = false;
            APIConfig.getInstance().PostScore(GameConfig.MODE_DROP, best, null, r => posted = r.request_state);
            RunUntil(() => posted);
        }
        LogIn("p2-player");
        GameConfig.SaveBestScore(7000, GameConfig.MODE_DROP);
        ApplicationConfig.getInstance().CF_COMPETITOR_BY_BEST_SCORE = 1; // the scoreboard's setting

        SceneModeDrop drop = PlayDrop();
        MainGameUI ui = drop.m_MainGameUI;
        // The rival shown is the lowest score above the player's best: 7010.
        RunUntil(() => ui.m_CurrentCompetitor.m_LbScore.text == "7010");
        Assert.True(ui.m_LbVS.gameObject.activeSelf);
        Assert.Equal("Player p2-player", ui.m_You.m_LbUserName.text);
        Assert.Equal("Player p2-rival-a", ui.m_CurrentCompetitor.m_LbUserName.text);

        drop.m_Score = 7008;
        foreach (float speed in new[] { 5f, 12f, 12f }) drop.m_DunkHitListener.DunkHitted(speed); // 7009, 7011, 7015
        // Passing 7010 strikes that rival out at once; after a while the next rival replaces it,
        // not struck out.
        Assert.True(ui.m_CurrentCompetitor.m_ImgDelete.gameObject.activeSelf);
        Assert.Equal("7015", ui.m_You.m_LbScore.text);
        RunUntil(() => ui.m_CurrentCompetitor.m_LbUserName.text == "Player p2-rival-b");
        Assert.False(ui.m_CurrentCompetitor.m_ImgDelete.gameObject.activeSelf);

        StringWriter console = CaptureConsole();
        MyFacebookUtil.getInstance().DoLoginFB(); // a login posts the best with the rivals beaten
        RunUntil(() => console.ToString().Contains("List competitors:"));
        // Only the rival actually beaten is listed in the post.
        Assert.Contains("List competitors: [\"p2-rival-a\"]", console.ToString());

        ui.CheckToShowGameOver(); // the run beat the best it started from: a new record, posted
        Assert.Equal("BEST 7000", ui.m_LbScoreGameOverBest.text);
        // The post made at this game over lists no rivals.
        Assert.Contains("List competitors: []", console.ToString());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DunkScoresTwoAtSpeedTwelveElseOnePlusTheStreakFromTheSecondPerfect(bool jump)
    {
        // The same scoring rule is run in both modes.
        MyScene scene = jump ? PlayJump(new Vector3(4, 8, 0)) : PlayDrop();
        MainGameUI ui = scene.GetComponentInChildren<MainGameUI>();
        EngineLoop.Run(0.1f);
        var shown = new List<string>();
        // The first 12 scores 2; from the second perfect the streak adds 2 and then 3, giving 2, 6
        // and 11. Then 11.9 is under 12, so it scores 1 (total 12), ends the streak and clears the
        // perfect label.
        foreach (float speed in new[] { 12f, 12f, 12f, 11.9f })
        {
            scene.GetComponentInChildren<DunkHitListener>().DunkHitted(speed);
            shown.Add(ui.m_LbScore.text + " " + ui.m_LbPerfectCount.text);
            EngineLoop.Run(0.1f);
        }
        Assert.Equal(new[] { "2 Perfect x1", "6 Perfect x2", "11 Perfect x3", "12 " }, shown);
    }

    [Fact]
    public void JumpTimerWaitsForTheFirstScoreAndEachDunkRestartsItsFourSeconds()
    {
        SceneModeJump jump = PlayJump(new Vector3(4, 8, 0));
        MainGameUI ui = jump.m_MainGameUI;
        // Five seconds pass without a score and without a time out, because the timer waits for
        // the first dunk.
        EngineLoop.Run(5f);
        jump.m_DunkHitListener.DunkHitted(5f);
        EngineLoop.Run(3f);
        Assert.InRange(ui.m_SliderTimer.value, 20f, 30f); // a quarter of the time left
        jump.m_DunkHitListener.DunkHitted(5f);
        // The second dunk restarts the full four seconds: at 3.9 s the guide is unchanged, and by
        // 4.1 s it reads TIME OUT.
        EngineLoop.Run(3.9f);
        Assert.Equal("TAP TO DUNK", ui.m_LbGuide.text);
        EngineLoop.Run(0.2f);
        Assert.Equal("TIME OUT", ui.m_LbGuide.text);
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(2, false)]
    public void DropMissAtScoreZeroGetsOneFreeRetryInTheFirstSessionOnly(int sessions, bool retry)
    {
        // One counted session makes this the first session; two make it a later one.
        for (int i = 0; i < sessions; i++) GameConfig.CountSession();
        SceneModeDrop drop = PlayDrop();
        MainGameUI ui = drop.m_MainGameUI;
        EngineLoop.Step();
        drop.CheckGameOver(); // the ball reached the bottom
        // At score zero in the first session, a miss shows a retry guide instead of the game over;
        // a miss with the following ball ends the game.
        Assert.Equal(retry, ui.m_LbGuide.text == "Oh no. Try again!");
        Assert.Equal(!retry, ui.m_UIGameOver.activeSelf);
        if (!retry) return;
        GameObject hanging = drop.m_CurrentHangingBall;
        RunUntil(() => drop.m_CurrentHangingBall != hanging);
        drop.CheckGameOver();
        Assert.True(ui.m_UIGameOver.activeSelf);
    }

    [Fact]
    public void DropRestartAfterGameOverBringsANewHoop()
    {
        GameConfig.CountSession();
        GameConfig.CountSession(); // no free retry
        SceneModeDrop drop = PlayDrop();
        DunkManager hoop = drop.m_CurrentDunk;
        drop.CheckGameOver(); // the game over hides the hoop
        drop.RestartGame();
        // The old hoop is destroyed and a new one takes its place.
        RunUntil(() => !hoop);
        Assert.True(drop.m_CurrentDunk);
    }

    [Fact]
    public void DropTutorialHoldsEachBallAtTheTurnOverTheHoopUntilTheTapThenEndsAfterThreeDunks()
    {
        ApplicationConfig.getInstance().m_IsTutorial = true;
        SceneModeDrop drop = PlayDrop(s =>
        {
            // The tutorial controller is wired to the scene and its UI before the scene starts.
            var tutorial = new GameObject("Tutorial").AddComponent<TutorialController>();
            tutorial.m_SceneHanging = s;
            tutorial.m_MainGameUI = s.m_MainGameUI;
        });
        MainGameUI ui = drop.m_MainGameUI;
        var guides = new List<string>();
        for (int score = 1; score <= 3; score++)
        {
            // The tap comes only once the touch trigger shows, which is when the tutorial holds
            // the ball over the hoop.
            RunUntil(() => ui.m_TouchTrigger.activeSelf);
            guides.Add(ui.m_LbGuide.text);
            ui.OnTouchScreenDown();
            RunUntil(() => drop.m_Score == score);
            EngineLoop.Run(0.2f);
            guides.Add(ui.m_LbGuide.text);
        }
        // Every ball gets the same prompt; the praise after the third dunk is the call to play,
        // and it clears the tutorial flag.
        Assert.Equal(new[] { "TAP TO DUNK", "NICE", "TAP TO DUNK", "COOL", "TAP TO DUNK", "SO EASY. PLAY NOW !" }, guides);
        Assert.False(ApplicationConfig.getInstance().m_IsTutorial);
    }

    [Fact]
    public void LivesGoFirstThenOneRevivalByCoinsPerGame()
    {
        // 4500 coins pays for one 2000-coin revive and leaves 2500.
        GameConfig.SaveCoin(4500);
        MainGameUI ui = BuildUI(GameConfig.MODE_DROP, 15);
        ui.m_LifeCount = 2;
        int continued = -1;
        ui.OnContinueGame = score => continued = score;
        ui.CheckToShowGameOver();
        Assert.Equal(new[] { "Miss...Try again !", "1" }, new[] { ui.m_LbGuide.text, ui.m_LbSaveLifeCount.text });
        // Losing a life continues the game at the same score, 15.
        RunUntil(() => continued == 15);

        continued = -1;
        ui.CheckToShowGameOver();
        Assert.True(ui.m_UISecondChance.activeSelf);
        // Paying continues the game during the call itself and takes 2000 coins.
        ui.OnClickSaveByCoin();
        Assert.Equal(15, continued);
        Assert.Equal(2500, GameConfig.GetCoin());
        EngineLoop.Run(9f); // the revival's countdown is over
        Assert.True(ui.m_UIMainGame.activeSelf);

        // A second miss in the same game goes straight to the game over, because the revive is
        // offered only once per game.
        ui.CheckToShowGameOver();
        Assert.True(ui.m_UIGameOver.activeSelf);
    }

    [Fact]
    public void TooFewCoinsForTheRevivalAsksToEarnMoreThenOffersItAgain()
    {
        MyAdsManager.getInstance().OnLoadConfigFinish();
        EngineLoop.Run(0.2f);
        // 1999 coins is one short of the price.
        GameConfig.SaveCoin(1999);
        MainGameUI ui = BuildUI(GameConfig.MODE_DROP, 15);
        ui.CheckToShowGameOver();
        // Two seconds drain part of the ring, so that a refill can be detected.
        EngineLoop.Run(2f);
        float ring = ui.m_ImgSaveLife.fillAmount;
        ui.OnClickSaveByCoin();
        Assert.StartsWith("Not enough coin", MyPopup.getInstance().transform.Find("PopupMessage/Msg").GetComponent<Text>().text);
        // Closing the message brings the offer back with a fresh countdown, and no coins are
        // taken.
        MyPopup.getInstance().OnClickCenter();
        Assert.True(ui.m_UISecondChance.activeSelf);
        Assert.True(ui.m_ImgSaveLife.fillAmount > ring); // a fresh countdown
        Assert.Equal(1999, GameConfig.GetCoin());
    }

    [Fact]
    public void ReviveByAdWithNoVideoReadyKeepsTheCountdownAndTheX2VideoAfterCancelPays()
    {
        GameConfig.SaveCoin(2000);
        MainGameUI ui = BuildUI(GameConfig.MODE_DROP, 15);
        ui.CheckToShowGameOver();
        ui.OnClickSaveByAds(); // no video is ready yet
        EngineLoop.Run(1f);
        // The ring kept draining, so asking for an ad that was not ready did not pause the
        // countdown.
        Assert.True(ui.m_ImgSaveLife.fillAmount < 0.95f);
        ui.OnClickSaveCancel();
        // The ad config is loaded only now, so a video is ready for the x2.
        MyAdsManager.getInstance().OnLoadConfigFinish();
        RunUntil(() => ui.m_LayoutBtns.activeSelf);
        ui.OnClickShowAdsX2();
        // Waits for either coins to arrive or the game to resume, then checks that the earlier ad
        // request did not cause a revive.
        RunUntil(() => GameConfig.GetCoin() > 2000 || ui.m_UIMainGame.activeSelf);
        Assert.False(ui.m_UIMainGame.activeSelf); // no revive
        RunUntil(() => ui.m_BtnRetry.gameObject.activeSelf);
        // The reward for 15 with no perfects is 1 × 10 = 10, doubled to 20, for a total of 2020.
        Assert.Equal(2020, GameConfig.GetCoin());
    }

    [Fact]
    public void RewardIsTheScoreTenthsPerfectsCombosAndBestComboTimesTenAndClaimCreditsIt()
    {
        MainGameUI ui = BuildUI(GameConfig.MODE_JUMP, 57);
        // Perfects 1, 2 and 3 form a streak that CountCombo closes; the last perfect opens another
        // streak, which the game over counts as a combo. That gives 57 / 10 = 5, 4 perfects, 2
        // combos and a best combo of 3.
        foreach (int perfect in new[] { 1, 2, 3, 0, 1 })
        {
            if (perfect == 0) ui.CountCombo();
            else ui.ShowPerfectCount(perfect);
        }
        ui.CheckToShowGameOver();
        RunUntil(() => ui.m_LayoutBtns.activeSelf);
        Assert.Equal("140", ui.m_LbGameOver_Reward.text); // (5 + 4 + 2 + 3) * 10: a combo more at game over
        ui.OnClickClaimNormal();
        // Claiming credits the shown reward once.
        Assert.Equal(140, GameConfig.GetCoin());
    }

    [Theory]
    [InlineData(20, "BEST 20")]
    [InlineData(18, "NEW RECORD")] // reaching the best is enough
    public void NewRecordShowsOnceTheCountedScoreReachesTheOldBest(int best, string label)
    {
        // A best of 20 is not reached by 18, so the label shows the old best; a best of 18 is
        // reached exactly.
        GameConfig.SaveBestScore(best, GameConfig.MODE_JUMP);
        MainGameUI ui = BuildUI(GameConfig.MODE_JUMP, 18);
        ui.CheckToShowGameOver();
        RunUntil(() => ui.m_LayoutBtns.activeSelf);
        Assert.Equal(label, ui.m_LbScoreGameOverBest.text);
    }
}

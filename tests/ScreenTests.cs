/*
 * Drives the game's screens end to end inside the engine loop and checks their visible state,
 * saved settings, server data and console output. Each scene's objects are built by hand under an
 * inactive root with the screen component's fields wired, then activated and stepped so the
 * component starts with everything bound. Tests then call the screens' click handlers directly and
 * wait with RunUntil for asynchronous work such as logins, server replies, scene loads and ads.
 * ServerCall turns the callback-style server requests into blocking calls, and LogIn makes later
 * requests run as a named player.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Home, skin shop, skin offer, leaderboard, settings, rate, remove-ads result and level select
/// (jobs 2, 9, 10, 11, 12, 13, 16, 17) and the rules they rest on.</summary>
public class ScreenTests : GameTest
{
    /// <summary>
    /// Colour compared exactly against leaderboard name labels to tell whether a row is highlighted
    /// as the logged-in player's own, so each channel is given as a fraction of 255.
    /// </summary>
    private static readonly Color s_Highlight = new Color(248f / 255f, 194f / 255f, 83f / 255f);

    /// <summary>
    /// Sets the id and the display name "Player " plus id, starts the Facebook login and returns
    /// only once IsLoginFB is true. Later server calls therefore run as this player, and
    /// leaderboard tests look for that display name.
    /// </summary>
    private static void LogIn(string id)
    {
        LogInAs(id, "Player " + id);
        MyFacebookUtil.getInstance().DoLoginFB();
        RunUntil(() => MyFacebookUtil.IsLoginFB());
    }

    /// <summary>
    /// With a parent, the new object is attached with worldPositionStays false so its local
    /// transform stays as created. Without one it becomes a scene root. The component is returned
    /// so callers can reach its gameObject.
    /// </summary>
    private static T Add<T>(string name, Component parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// SceneManager.LoadScene finishes on the next frame, so one step is needed before the new
    /// scene is active.
    /// </summary>
    private static void OpenScene(string name)
    {
        SceneManager.LoadScene(name);
        EngineLoop.Step();
    }

    /// <summary>The objects of the home scene that SceneHome binds.</summary>
    private static SceneHome OpenHome()
    {
        // The root is kept inactive while fields are assigned: SceneHome's Awake waits for
        // SetActive(true), so it binds the wired objects, and the following step runs its Start.
        OpenScene(SceneConfig.SCENE_HOME);
        var root = new GameObject(SceneConfig.SCENE_HOME);
        root.SetActive(false);
        SceneHome home = root.AddComponent<SceneHome>();
        // Index 0 is the one that switches to the synced skin, while index 1 still shows the
        // default sprite right after opening.
        home.m_ImageBallSkin = new[] { Add<Image>("Ball", home), Add<Image>("BallMini", home) };
        home.m_AvaTop1 = Enumerable.Range(0, 3).Select(i => Add<RemoteImage>("Top" + i, home)).ToArray();
        home.mLayoutMiniGame = new GameObject("MiniGame");
        home.m_PopupIAP = new GameObject("PopupIAP");
        home.m_BtnRemoveAds = new GameObject("BtnRemoveAds");
        root.SetActive(true);
        EngineLoop.Step();
        return home;
    }

    /// <summary>The skin shop scene: a skin list item per listed skin, the ball, walls, buttons and the coin widget.</summary>
    private static SceneSkin BuildSkinShop()
    {
        // Tagged MainCamera so that Camera.main resolves to it in the otherwise empty scene.
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var root = new GameObject(SceneConfig.SCENE_SKIN);
        root.SetActive(false);
        SceneSkin shop = root.AddComponent<SceneSkin>();
        shop.m_FitCamera = Add<FitCamera>("FitCamera", shop);
        shop.m_LeftWall = new GameObject("LeftWall");
        shop.m_RightWall = new GameObject("RightWall");
        shop.m_Ground = new GameObject("Ground");
        shop.m_Top = new GameObject("Top");
        shop.m_ScrollRect = Add<ScrollRect>("Scroll", shop);
        shop.m_LVSkins = Add<GridLayoutGroup>("Skins", shop.m_ScrollRect);
        // One item per skin in the manager's list, in its order, each with its own skin, select
        // and lock images, which the tests read.
        foreach (BallSkin skin in BallSkinManager.getInstance().m_ListSkin)
        {
            ItemSkinController item = Add<ItemSkinController>("item_skin_" + skin.m_SkinName, shop.m_LVSkins);
            item.m_BallSkin = skin;
            item.m_ImgBallSkin = Add<Image>("Skin", item);
            item.m_ImgSelect = Add<Image>("Select", item);
            item.m_ImgLock = Add<Image>("Lock", item);
        }
        // The ball is a separate root carrying a Rigidbody2D and a BallController, and its shadow
        // prefab is another bare object.
        shop.m_CurrentBall = Add<Rigidbody2D>("Ball").gameObject.AddComponent<BallController>();
        shop.m_CurrentBall.m_PrefBallShadow = Add<BallShadow>("Shadow").gameObject;
        shop.m_BtnUnlockCoin = Add<Button>("BtnUnlockCoin", shop);
        shop.m_BtnUnlockAd = Add<Button>("BtnUnlockAd", shop);
        shop.m_BtnSelect = Add<Button>("BtnSelect", shop);
        shop.m_BtnTryAds = Add<Button>("BtnTryAds", shop);
        shop.m_LbCountAdsView = Add<Text>("CountAds", shop);
        shop.m_LbPriceUnlock = Add<Text>("Price", shop);
        shop.m_UserInfo = Add<UIUserInfoController>("UserInfo", shop);
        shop.m_UserInfo.m_LbCoin = Add<Text>("Coin", shop.m_UserInfo);
        root.SetActive(true);
        EngineLoop.Step();
        return shop;
    }

    /// <summary>
    /// First throws if no listed item carries that skin name.
    /// </summary>
    private static ItemSkinController Item(SceneSkin shop, string skin) =>
        shop.listSkins.First(i => i.m_BallSkin.m_SkinName == skin);

    /// <summary>
    /// Reads the text of MyPopup's PopupMessage/Msg child; this throws if no MyPopup exists or the
    /// path is missing.
    /// </summary>
    private static string PopupMessage() =>
        Object.FindObjectOfType<MyPopup>().transform.Find("PopupMessage/Msg").GetComponent<Text>().text;

    private static void PostScore(int mode, int score) =>
        Assert.True(ServerCall(cb => APIConfig.getInstance().PostScore(mode, score, null, cb)));

    /// <summary>
    /// The callback stores the reply, and RunUntil steps the engine until it arrives, then the
    /// request's success flag is returned.
    /// </summary>
    private static bool ServerCall(System.Action<System.Action<RequestResult>> request)
    {
        RequestResult result = null;
        request(r => result = r);
        RunUntil(() => result != null);
        return result.request_state;
    }

    // ---------- one per job ----------

    [Fact]
    public void HomeShowsTheSkinTheTopAvatarsAndSyncsTheUsersCoinsAndSkins()
    {
        // Captured before anything else so the later check for "Show ad home" sees all output.
        StringWriter console = CaptureConsole();
        LogIn("home-1");
        // another device left 700 coins and the fire skin, worn, on the server; the jump board has a top player
        BallSkinManager.UnlockSkin("fire");
        BallSkinManager.SetCurrentSkin("fire");
        // The skin is sent before the coins, then UnlockSkin with false undoes the local unlock,
        // so the fire skin is held only on the server and home must read it back.
        Assert.True(ServerCall(cb => APIConfig.getInstance().RequestSetUserSkin(cb)));
        Assert.True(ServerCall(cb => APIConfig.getInstance().RequestSetUserCoin(700, cb)));
        BallSkinManager.UnlockSkin("fire", false);
        PostScore(GameConfig.MODE_JUMP, 9_000_002); // far above any play score, so no rival of the play tests
        RankManager.getInstance().LoadRank(GameConfig.MODE_JUMP);
        // Waits until the jump board has at least one row so the home avatars have something to
        // show.
        RunUntil(() => RankManager.getInstance().m_ListRank[GameConfig.MODE_JUMP].Count > 0);

        SceneHome home = OpenHome();
        // The coin widget is added after OpenHome has already started SceneHome.
        UIUserInfoController coins = Add<UIUserInfoController>("UserInfo", home); // the home scene's coin widget
        coins.m_LbCoin = Add<Text>("Coin", coins);
        Assert.Equal("ball_default", home.m_ImageBallSkin[1].overrideSprite.name);
        // With rows loaded, exactly the first of the three avatar slots is on.
        Assert.Equal(new[] { true, false, false }, home.m_AvaTop1.Select(a => a.gameObject.activeSelf));
        // Waits for both the coin sync and the skin sync.
        RunUntil(() => GameConfig.GetCoin() == 700 && home.m_ImageBallSkin[0].overrideSprite.name == "ball_fire");
        Assert.Equal("700", coins.m_LbCoin.text);

        // OnClickMiniGame toggles the layout's x scale between 1 and 0.
        home.OnClickMiniGame();
        Assert.Equal(1f, home.mLayoutMiniGame.transform.localScale.x);
        home.OnClickMiniGame();
        Assert.Equal(0f, home.mLayoutMiniGame.transform.localScale.x);

        // the home interstitial is tried only once a game has ended this session
        Assert.DoesNotContain("Show ad home", console.ToString());
        // CountRetry records a finished game, and only after it does reopening home try the
        // interstitial.
        GameTracking.getInstance().CountRetry();
        OpenHome();
        Assert.Contains("Show ad home", console.ToString());
    }

    [Fact]
    public void SkinShopListsTheSkinsWithTheirStateAndSelectsAnUnlockedOne()
    {
        // Ice is unlocked and fire stays locked, giving one item of each state next to the worn
        // default.
        BallSkinManager.UnlockSkin("ice");
        OpenHome().OnClickBallSkin();
        RunUntil(() => SceneManager.GetActiveScene().name == SceneConfig.SCENE_SKIN);
        SceneSkin shop = BuildSkinShop();

        Assert.Equal(new[] { "default", "fire", "ice" }, shop.listSkins.Select(i => i.m_BallSkin.m_SkinName));
        // Lock icons: default and ice unlocked, fire locked.
        Assert.Equal(new[] { false, true, false }, shop.listSkins.Select(i => i.m_ImgLock.gameObject.activeSelf));
        Assert.True(Item(shop, "default").m_ImgSelect.gameObject.activeSelf);
        Assert.False(shop.m_BtnSelect.gameObject.activeSelf); // the worn skin needs no select

        Item(shop, "fire").OnClickSelect();
        // A locked skin shows unlock by coin, unlock by ad and try, and hides select; the price
        // label reads 200 and the ad counter starts at 0 of 3.
        Assert.Equal(new[] { true, true, true, false }, new[] { shop.m_BtnUnlockCoin, shop.m_BtnUnlockAd, shop.m_BtnTryAds, shop.m_BtnSelect }.Select(b => b.gameObject.activeSelf));
        Assert.Equal("200", shop.m_LbPriceUnlock.text);
        Assert.Equal("0/3", shop.m_LbCountAdsView.text);

        // An unlocked but unworn skin shows select and hides coin unlock, and shop.OnClickSelect
        // then wears it, moves the check mark and reskins the ball.
        Item(shop, "ice").OnClickSelect();
        Assert.True(shop.m_BtnSelect.gameObject.activeSelf);
        Assert.False(shop.m_BtnUnlockCoin.gameObject.activeSelf);
        shop.OnClickSelect();
        Assert.Equal("ice", BallSkinManager.GetCurrentSkin());
        Assert.Equal(new[] { false, false, true }, shop.listSkins.Select(i => i.m_ImgSelect.gameObject.activeSelf));
        Assert.Equal("ice", shop.m_CurrentBall.m_BallSkin.m_SkinName);
    }

    [Fact]
    public void SkinOfferOnTheScheduledRetryUnlocksWithCoinsThenTheRetryGoesOn()
    {
        LogIn("offer-1");
        // The fire skin costs 200, so the offer can be paid and 100 coins remain.
        GameConfig.SaveCoin(300);
        // The loop runs threshold plus one times; as the theory test shows with 5, the sixth game
        // over is an offer turn.
        for (int i = 0; i <= ApplicationConfig.getInstance().CF_GAMEOVER_SHOW_SKIN_OFFER; i++) GameConfig.CountGameOver(GameConfig.MODE_JUMP);
        var gameUI = new GameObject("MainGameUI");
        gameUI.SetActive(false);
        // DoRestartGame is called directly on an inactive MainGameUI, not through its startup.
        gameUI.AddComponent<MainGameUI>().DoRestartGame();
        EngineLoop.Step();

        PopupSkinOffer offer = PopupSkinOffer.getInstance();
        Assert.True(offer.m_PopupBG.activeInHierarchy);
        Assert.Equal("fire", offer.m_SkinOffer.m_SkinName); // the one the player can afford
        Assert.Equal("ball_fire", offer.m_ImgSkin.sprite.name);
        Assert.Equal("200", offer.m_LbPriceCoin.text);
        // The offer holds the restart back, so the jump scene only loads after it is dealt with.
        Assert.NotEqual(SceneConfig.SCENE_GAME_MODE_JUMP, SceneManager.GetActiveScene().name);

        offer.OnClickUnlockCoin();
        RunUntil(() => SceneManager.GetActiveScene().name == SceneConfig.SCENE_GAME_MODE_JUMP);
        Assert.Equal(100, GameConfig.GetCoin());
        Assert.Equal("fire", BallSkinManager.GetCurrentSkin());
        Assert.False(offer.m_PopupBG.activeInHierarchy);
    }

    [Fact]
    public void LeaderboardOpensOnTheCurrentModeWithTheServersRowsAndSwitchesTabs()
    {
        LogIn("board-1");
        // Posted far above any other score so this player tops the drop board.
        PostScore(GameConfig.MODE_DROP, 9_000_001);
        // The board opens on the tab of m_GameMode.
        ApplicationConfig.getInstance().m_GameMode = GameConfig.MODE_DROP;

        OpenHome().OnClickRank();
        PopupLeaderBoard board = Object.FindObjectOfType<PopupLeaderBoard>();
        UILeaderBoardController drop = board.m_Rank[GameConfig.MODE_DROP];
        RunUntil(() => drop.m_ListItem[0].m_LbName.text == "Player board-1");
        // The shown tab has x scale 1 and the others 0, in the order of board.m_Rank.
        Assert.Equal(new[] { 0f, 1f, 0f }, board.m_Rank.Select(t => t.transform.localScale.x));
        Assert.Equal("9000001", drop.m_ListItem[0].m_LbScore.text);
        Assert.Equal("1", drop.m_ListItem[0].m_RankTag.m_LbRank.text);
        Assert.Equal(s_Highlight, drop.m_ListItem[0].m_LbName.color);
        Assert.Equal("9000001", drop.m_MyRank.m_LbScore.text);
        // The player is logged in, so the login button is hidden.
        Assert.False(board.m_BtnLoginFB.gameObject.activeSelf);

        board.OnClickRankShoot();
        Assert.Equal(new[] { 0f, 0f, 1f }, board.m_Rank.Select(t => t.transform.localScale.x));
        // The active tab's label takes mColorTabActive.
        Assert.Equal(board.mColorTabActive, board.m_LbBtn[GameConfig.MODE_SHOOT].color);
    }

    [Fact]
    public void SettingsShowTheSavedTogglesAndSoundOffSilencesClicks()
    {
        // Vibrate saved off before opening, so the checkbox must reflect the saved value.
        GameConfig.SetVibrateOn(false);
        SceneHome home = OpenHome();
        // Captured after OpenHome so only output from the settings click counts.
        StringWriter console = CaptureConsole();
        home.OnClickSetting();
        Assert.Contains("AudioSource: play click", console.ToString());
        PopupSetting setting = PopupSetting.getInstance();
        Assert.True(setting.m_LayoutBG.activeSelf);
        Assert.True(setting.m_CbSound.isOn);
        Assert.False(setting.m_CbVibrate.isOn);
        EngineLoop.Step();

        // Toggling the checkboxes saves to GameConfig at once, with no confirm step.
        setting.m_CbSound.isOn = false;
        setting.m_CbVibrate.isOn = true;
        Assert.False(GameConfig.GetSoundOn());
        Assert.True(GameConfig.GetVibrateOn());
        // Only output after this length is searched, so the earlier click sound is ignored.
        int heard = console.ToString().Length;
        home.OnClickSetting();
        Assert.DoesNotContain("AudioSource: play", console.ToString().Substring(heard));
        setting.Hide();
        Assert.False(setting.m_LayoutBG.activeSelf);
    }

    [Fact]
    public void RateWithFiveStarsOpensTheStoreAndStopsThePrompt()
    {
        StringWriter console = CaptureConsole();
        PopupRate rate = PopupRate.NewInstance();
        // Five stars followed by rate opens the store URL and stops later prompts.
        rate.OnClickStar(5);
        rate.OnClickRate();
        EngineLoop.Step();
        Assert.Contains("Application.OpenURL: " + GameConfig.GetAppURL(), console.ToString());
        Assert.False(GameConfig.CanShowPopupRate());
        // After the step the popup has been destroyed, so Unity's overloaded == reports it as
        // null.
        Assert.True(rate == null);
    }

    [Fact]
    public void RemoveAdsSuccessSavesTheFlagAndHidesTheBanner()
    {
        MyAdsManager.getInstance().OnLoadConfigFinish();
        // Ads config loaded and 0.2 s run so a banner is up to be hidden.
        EngineLoop.Run(0.2f);
        SceneHome home = OpenHome();
        StringWriter console = CaptureConsole();
        home.OnRemoveAdsSuccess();
        Assert.True(GameConfig.GetIsRemoveAds());
        Assert.Matches("banner .* hidden", console.ToString());
        // ShowBanner returns false once remove-ads is saved.
        Assert.False(MyAdsManager.getInstance().ShowBanner());
    }

    [Fact]
    public void LevelSelectOpensFromHomeAndBackReturnsHome()
    {
        // The draw-puzzle button sets the mode before loading level select.
        OpenHome().OnClickPlayDrawPuzzle();
        RunUntil(() => SceneManager.GetActiveScene().name == SceneConfig.SCENE_LEVEL_SELECT);
        Assert.Equal(GameConfig.MODE_DRAW_PUZZLE, ApplicationConfig.getInstance().m_GameMode);
        // SceneLevelSelect on a bare object is enough, since OnClickBack needs none of its fields.
        new GameObject(SceneConfig.SCENE_LEVEL_SELECT).AddComponent<SceneLevelSelect>().OnClickBack();
        RunUntil(() => SceneManager.GetActiveScene().name == SceneConfig.SCENE_HOME);
    }

    // ---------- rules ----------

    [Fact]
    public void SkinRulesCurrentTryingUnlockedAndFree()
    {
        BallSkinManager.SetCurrentSkin("fire");
        Assert.Equal("default", BallSkinManager.GetCurrentSkin()); // a locked choice falls back
        // Passing false on the default skin leaves it unlocked.
        BallSkinManager.UnlockSkin("default", false);
        Assert.True(BallSkinManager.IsUnlockSkin("default"));
        BallSkinManager.UnlockSkin("fire");
        Assert.Equal("fire", BallSkinManager.GetCurrentSkin());
        BallSkinManager.SetSkinTrying("ice");
        Assert.Equal("ice", BallSkinManager.GetCurrentSkin()); // a trial wins, locked or not

        // A bare item with a made-up skin that has no coin or ad price.
        ItemSkinController item = Add<ItemSkinController>("item");
        item.m_ImgSelect = Add<Image>("Select", item);
        item.m_ImgLock = Add<Image>("Lock", item);
        item.m_BallSkin = Add<BallSkin>("free");
        item.m_BallSkin.m_SkinName = "free";
        item.UpdateState();
        Assert.True(item.m_IsUnlocked); // no price in coins or ads
        // Any ad price makes the skin locked, so UpdateState turns the lock icon on.
        item.m_BallSkin.m_PriceAds = 1;
        item.UpdateState();
        Assert.True(item.m_ImgLock.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(5, false)]
    [InlineData(6, true)]
    [InlineData(7, false)]
    [InlineData(11, true)]
    public void SkinOfferComesOnEveryNthGameOverAfterTheFirstN(int gameOvers, bool offered)
    {
        // With a threshold of 5, the offer comes on the 6th and 11th game over and not on the 5th
        // or 7th: one every fifth after the first five.
        ApplicationConfig.getInstance().CF_GAMEOVER_SHOW_SKIN_OFFER = 5;
        // Counted for the current mode, the one the offer check reads.
        for (int i = 0; i < gameOvers; i++) GameConfig.CountGameOver(ApplicationConfig.getInstance().m_GameMode);
        Assert.Equal(offered, PopupSkinOffer.getInstance().CheckSkinToOffer());
    }

    [Fact]
    public void SkinOfferPrefersAnAffordableSkinElseAnyLockedOne()
    {
        // Six game overs, the same count the theory test shows to be an offer turn at a threshold
        // of 5.
        for (int i = 0; i < 6; i++) GameConfig.CountGameOver(GameConfig.MODE_JUMP);
        PopupSkinOffer offer = PopupSkinOffer.getInstance();
        // Runs the check 30 times and collects the offered names, with null where nothing was
        // offered.
        string[] Offers() => Enumerable.Range(0, 30).Select(_ => offer.CheckSkinToOffer() ? offer.m_SkinOffer.m_SkinName : null).ToArray();

        GameConfig.SaveCoin(0); // nothing affordable: any locked skin
        string[] none = Offers();
        Assert.Contains("fire", none);
        Assert.Contains("ice", none);
        GameConfig.SaveCoin(300); // fire affordable: mostly fire, ice only on the random fallback
        // At least 22 of 30 allows for the random fallback to ice.
        Assert.True(Offers().Count(s => s == "fire") >= 22);
        BallSkinManager.UnlockSkin("fire");
        // With fire unlocked, ice is the only locked skin left.
        Assert.All(Offers(), s => Assert.Equal("ice", s));
        BallSkinManager.UnlockSkin("ice");
        Assert.False(offer.CheckSkinToOffer()); // nothing left to offer
    }

    [Fact]
    public void SkinOfferLoginPromptLeavesLaterLoginsAloneOnceTheOfferIsClosed()
    {
        GameConfig.SaveCoin(300);
        for (int i = 0; i <= ApplicationConfig.getInstance().CF_GAMEOVER_SHOW_SKIN_OFFER; i++) GameConfig.CountGameOver(GameConfig.MODE_JUMP);
        PopupSkinOffer offer = PopupSkinOffer.getInstance();
        Assert.True(offer.CheckSkinToOffer());
        // Shown while logged out, so unlocking by coin can only prompt a login.
        offer.Show(null);
        // Two prompts are opened and cancelled, leaving two pending logins behind the closed
        // offer.
        for (int i = 0; i < 2; i++)
        {
            offer.OnClickUnlockCoin(); // logged out: the login prompt
            MyPopup.getInstance().OnClickRight(); // LOGIN, then cancelled
            EngineLoop.Run(0.2f);
        }
        offer.OnClickClose();
        BallSkinManager.UnlockSkin(offer.m_SkinOffer.m_SkinName); // later, in the skin shop

        LogIn("offer-2");
        EngineLoop.Run(0.5f);
        // The later login neither wears the offered skin nor reports it as already unlocked.
        Assert.Equal("default", BallSkinManager.GetCurrentSkin());
        Assert.DoesNotContain("already unlocked", PopupMessage());
    }

    [Fact]
    public void CoinUnlockNeedsTheCoinsAndALoginAndSetsTheServersCoinsFirst()
    {
        // 100 coins is below the 200 price, so the first click only shows a message.
        GameConfig.SaveCoin(100);
        OpenScene(SceneConfig.SCENE_SKIN);
        SceneSkin shop = BuildSkinShop();
        Item(shop, "fire").OnClickSelect();
        shop.OnClickUnlockCoin();
        Assert.StartsWith("Not enough coin", PopupMessage());

        GameConfig.SaveCoin(300);
        shop.OnClickUnlockCoin();
        // Enough coins but logged out: the login message and no unlock.
        Assert.StartsWith("You need log in Facebook", PopupMessage());
        Assert.False(BallSkinManager.IsUnlockSkin("fire"));

        LogIn("unlock-1");
        // The login reloads the shop, which resets the choice to the worn default item, so fire
        // must be selected again.
        RunUntil(() => shop.m_CurrentSkinChoose == Item(shop, "default")); // the skins reloaded on login
        Item(shop, "fire").OnClickSelect();
        shop.OnClickUnlockCoin();
        RunUntil(() => BallSkinManager.IsUnlockSkin("fire"));
        // 300 minus the 200 price.
        Assert.Equal(100, GameConfig.GetCoin());
        Assert.Equal("100", shop.m_UserInfo.m_LbCoin.text);
        Assert.Equal("fire", BallSkinManager.GetCurrentSkin());
        Assert.False(Item(shop, "fire").m_ImgLock.gameObject.activeSelf);

        // the server holds the new balance and skins: a device with none reads them back
        GameConfig.SaveCoin(0);
        // Both the coins and the local fire unlock are cleared, so only the server can restore
        // them.
        BallSkinManager.UnlockSkin("fire", false);
        Assert.True(ServerCall(cb => APIConfig.getInstance().RequestGetUserCoin(cb)));
        Assert.True(ServerCall(cb => APIConfig.getInstance().RequestGetUserSkin(cb)));
        Assert.Equal(100, GameConfig.GetCoin());
        Assert.Equal("fire", BallSkinManager.GetCurrentSkin());
    }

    [Fact]
    public void UnlockByAdsCountsEachVideoAndTheLastOneUnlocksTheSkin()
    {
        // Ads config loaded so reward videos can become available.
        MyAdsManager.getInstance().OnLoadConfigFinish();
        OpenScene(SceneConfig.SCENE_SKIN);
        SceneSkin shop = BuildSkinShop();
        Item(shop, "fire").OnClickSelect();
        // Counter text expected after each video. The third unlocks the skin instead of showing 3
        // of 3, so the wait also ends on unlock.
        foreach (string seen in new[] { "1/3", "2/3", "unlocked" })
        {
            RunUntil(() => MyAdsManager.getInstance().CanShowRewardVideo());
            shop.OnClickUnlockAds();
            RunUntil(() => shop.m_LbCountAdsView.text == seen || BallSkinManager.IsUnlockSkin("fire"));
        }
        // Three ad views are kept for the skin after the unlock.
        Assert.Equal(3, BallSkinManager.GetCountAdsUnclockSkin("fire"));
        Assert.False(Item(shop, "fire").m_ImgLock.gameObject.activeSelf);
        Assert.Equal("fire", BallSkinManager.GetCurrentSkin());
        // The shop stays open after the unlock.
        Assert.Equal(SceneConfig.SCENE_SKIN, SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ALoginReloadsTheSkinsOfTheOpenShopOnly()
    {
        OpenScene(SceneConfig.SCENE_SKIN);
        BuildSkinShop();
        OpenScene(SceneConfig.SCENE_SKIN); // opened again: the first one is gone
        BuildSkinShop();
        StringWriter console = CaptureConsole();
        LogIn("skin-2");
        EngineLoop.Run(1f);
        // Exactly one reload line mentioning skin, so only the live shop reloaded, and no
        // exception came from the destroyed one.
        Assert.Single(console.ToString().Split('\n'), line => line.StartsWith("User data get coin") && line.Contains("skin"));
        Assert.DoesNotContain("Exception", console.ToString());
    }

    [Fact]
    public void LeaderboardHighlightsOnlyTheLoggedInPlayersOwnRow()
    {
        // The saved best score fills the player's own row even while logged out.
        GameConfig.SaveBestScore(9_000_003, GameConfig.MODE_JUMP); // posted on login
        PopupLeaderBoard board = PopupLeaderBoard.CreateInstance();
        board.ShowRankCurrentMode();
        UILeaderBoardController jump = board.m_Rank[GameConfig.MODE_JUMP];
        // Logged out, the player's own row is named YOU and the login button shows.
        RunUntil(() => jump.m_MyRank.m_LbName.text == "YOU");
        Assert.True(board.m_BtnLoginFB.gameObject.activeSelf);
        Assert.Equal("9000003", jump.m_MyRank.m_LbScore.text);
        // Unranked, so ImgBrown stays off.
        Assert.False(jump.m_MyRank.m_RankTag.m_ImgBrown.gameObject.activeSelf); // unranked: no cup
        // Neither the listed rows nor the player's own row use the highlight.
        Assert.All(jump.m_ListItem.Append(jump.m_MyRank), row => Assert.NotEqual(s_Highlight, row.m_LbName.color));

        // The id is set before the board's login button is clicked, so that login completes as
        // this player and the button hides.
        LogInAs("board-2", "Player board-2");
        board.OnClickLoginFB();
        RunUntil(() => !board.m_BtnLoginFB.gameObject.activeSelf);
        // Reopening the jump tab reloads it with the logged-in player's row.
        board.OnClickRankJump();
        RunUntil(() => jump.m_MyRank.m_LbName.text == "Player board-2");
        Assert.Equal(s_Highlight, jump.m_MyRank.m_LbName.color);
        // Active rows of other players never get the highlight.
        Assert.All(jump.m_ListItem.Where(r => r.gameObject.activeSelf && r.m_ObjRank.m_UserInfo.m_FBID != "board-2"),
            row => Assert.NotEqual(s_Highlight, row.m_LbName.color));
    }

    [Fact]
    public void RateWithFewerStarsIsOnlyTrackedAndLaterCloses()
    {
        StringWriter console = CaptureConsole();
        PopupRate rate = PopupRate.NewInstance();
        rate.OnClickStar(3);
        // Stars up to the chosen one are on and the rest off.
        Assert.Equal(new[] { true, true, true, false, false }, rate.m_ListStars.Select(s => s.isOn));
        rate.OnClickRate();
        // Fewer than five stars: no store link, and the prompt stays allowed.
        Assert.DoesNotContain("Application.OpenURL", console.ToString());
        Assert.True(GameConfig.CanShowPopupRate());

        PopupRate later = PopupRate.NewInstance();
        // Later destroys the popup after a step but leaves the prompt allowed.
        later.OnClickLater();
        EngineLoop.Step();
        Assert.True(later == null);
        Assert.True(GameConfig.CanShowPopupRate());
    }

    [Fact]
    public void APopupShownOverAnotherStaysUntilItsOwnClose()
    {
        // MyPopup is shared; one step makes it as if it had been up since launch.
        MyPopup popup = MyPopup.getInstance();
        EngineLoop.Step(); // up since the launch
        PopupRate rate = PopupRate.NewInstance();
        rate.OnClickStar(4);
        // Four stars show a short thank-you message in the shared popup.
        rate.OnClickRate(); // "Thank you" for a second
        // A message shown over it, whose close callback opens the loading panel.
        popup.ShowPopupMsg("REVIVE", "Not enough coin", () => popup.ShowPopupLoading("Waiting"));
        // After 1.5 s the thank-you timer has run, yet the newer message must still be up.
        EngineLoop.Run(1.5f);
        Assert.True(popup.transform.Find("PopupMessage").gameObject.activeSelf);
        popup.OnClickCenter();
        EngineLoop.Run(0.5f);
        // The centre click runs the message's callback, so the loading panel is up.
        Assert.True(popup.transform.Find("PopupLoading").gameObject.activeSelf); // the one its callback showed
    }

    [Fact]
    public void FailedRestoreClearsRemoveAdsAndBringsTheButtonBack()
    {
        GameConfig.SetIsRemoveAds(true);
        SceneHome home = OpenHome();
        home.m_BtnRemoveAds.SetActive(false);
        // A failed restore clears the flag, shows the remove-ads button again and hides the
        // purchase popup.
        home.OnRestoreComplete(false);
        Assert.False(GameConfig.GetIsRemoveAds());
        Assert.True(home.m_BtnRemoveAds.activeSelf);
        Assert.False(home.m_PopupIAP.activeSelf);
        // A successful restore sets the flag back.
        home.OnRestoreComplete(true);
        Assert.True(GameConfig.GetIsRemoveAds());
    }
}

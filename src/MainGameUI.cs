/*
 * Drives the in-game HUD and the end-of-run screens for one scene: score and timer display, lives,
 * a one-time revive paid by rewarded video or coins, the animated game-over summary with its coin
 * reward and optional doubled payout, and a live race against ranked rivals. Gameplay reports
 * events inward through UpdateScore, ShowPerfectCount, UpdateTimer and CheckToShowGameOver, and is
 * resumed through the OnContinueGame callback. A miss spends a life and then either resumes via
 * NextLife, offers the revive screen, or runs ShowGameOver, which counts up the results and then
 * reveals reward or exit buttons. The shared flag m_WaitForSaveLife decides whether a finished
 * rewarded video revives the player or pays the extra reward, and it also ends the revive
 * countdown. Best scores, coins and analytics go through GameConfig, RankManager and MyFirebase.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using Firebase.Analytics;
using DG.Tweening;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;

public class MainGameUI : MonoBehaviour
{
    #region params
	[Header("Touch trigger")]
	public GameObject m_TouchTrigger;

    // UI MAIN GAME
    [Header("UI Main Game")]
    public GameObject m_UIMainGame;

    public int m_MaxLife = 3;

    /// <summary>
    /// Lives left in the current run. Each miss in CheckToShowGameOver takes one, and play
    /// continues only while it stays above zero, so with a value of 1 the first miss goes straight
    /// to the revive or game-over choice.
    /// </summary>
    public int m_LifeCount = 1;

    /// <summary>
    /// Score gap used when asking RankManager for the next rival; RandomStepScore replaces this
    /// value before each competitor request.
    /// </summary>
    public int m_StepScore = 10;

    /// <summary>
    /// Timer fill color while at least 20 percent remains; LoadSkin swaps in the ball skin's color
    /// but keeps this alpha.
    /// </summary>
    public Color m_SliderColorStart;
    /// <summary>
    /// Timer fill color once less than 20 percent remains.
    /// </summary>
    public Color m_SliderColorEnd;

    public Text m_LbScore;
    public Text m_LbGuide;
    public ScoreBonus m_LbScoreBonus;
    public Text m_LbPerfectCount;
    public Slider m_SliderTimer;
    public Image m_SliderProgress;
    public Animator m_AnimGuide;

    // UI GAMEOVER
    [Header("UI Game Over")]
    public GameObject m_UIGameOver;

    /// <summary>
    /// Revive panel; the panel-switching methods below keep only one of this, m_UIMainGame and
    /// m_UIGameOver active.
    /// </summary>
    public GameObject m_UISecondChance;

    // game over scores
    public Text m_LbScoreGameOverBest;
    /// <summary>
    /// Written live by UpdateScore and overwritten again during the game-over count-up.
    /// </summary>
    public Text m_LbScoreGameOver;
    public Text m_LbGameOverGuide;
    public RemoteImage m_Top1Ava;
    private bool m_IsNewRecord = false;

    public Animator m_AnimGameOver;

    /// <summary>
    /// Set once the login popup has been shown, so CheckToShowPopupRate holds back a rating popup
    /// for this run.
    /// </summary>
    public bool m_IsShowLogin = false;

    // MORE LIFE
    [Header("More life")]
    public Image m_ImgSaveLifeBg;
    public Image m_ImgSaveLife;
    public Button m_BtnSaveByAd;
    public Button m_BtnSaveByCoin;
    public Button m_BtnSaveCancel;
    public Button m_BtnSaveByAdIngame;
    public Button m_BtnReplayInGame;
    public Text m_LbSaveLifeCount;
    public Text m_LbSaveLifeCountGameOver;
    public Image m_ImgLife;
    public Text m_LbSaveByCoinPrice;
    /// <summary>
    /// Revives used this run; CanSaveLife offers one only while this is zero, and it is logged as
    /// rescue_count.
    /// </summary>
    private int m_CountSaveLife = 0;
    /// <summary>
    /// Reward multiplier; ShowGameOverBtnRewardX2 sets it to 2 before the x2 button appears, and
    /// values above 2 pick the x4 analytics event names.
    /// </summary>
    private int m_RewardX = 4;
    private int m_Score;
    private int m_OldBestScore;
    /// <summary>
    /// Displayed score during the game-over count-up, rising in float steps toward m_Score.
    /// </summary>
    private float m_ScoreCountEffect = 0;
    /// <summary>
    /// True while a revive purchase is in progress. It routes OnWatchVideoSuccess and
    /// OnWatchVideoFail to their revive branch instead of the reward branch, and it ends
    /// StartCountTimerSaveLife without a game over.
    /// </summary>
    private bool m_WaitForSaveLife = false;

    // Layout summary
    public GameObject m_LayoutBtns;

    public GameObject m_LayoutCountText;

    public Text m_LbGameOver_Perfect;
    public Text m_LbGameOver_TotalCombo;
    public Text m_LbGameOver_BestCombo;
    public Text m_LbGameOver_Reward;

    /// <summary>
    /// Animated counters for the summary labels; each rises toward its integer target below and is
    /// truncated for display.
    /// </summary>
    private float m_CountPerfect;
    private float m_CountTotalCombo;
    private float m_CountBestCombo;
    private float m_CountReward;

    /// <summary>
    /// Run totals: perfect hits, combo count, longest perfect streak, and the coin reward computed
    /// by CalcReward.
    /// </summary>
    private int m_Perfect;
    private int m_TotalCombo;
    private int m_BestCombo;
    private int m_Reward;
    private int m_CurrentCoin;
    private bool m_ReceiveX2Reward = false;

    public UIUserInfoController m_UIUserInfo;

    // Video Ads Reward
    [Header("Video Ads reward")]
    public Button m_BtnAdsX2;
    public Button m_BtnClaimReward;
    public Button m_BtnBack;
    public Button m_BtnRetry;
    public Image m_PrgAdsX2;
    /// <summary>
    /// Extra coins from the multiplier, set in OnClickShowAdsX2 as (m_RewardX - 1) times the base
    /// reward.
    /// </summary>
    private int m_RewardMore;
    public Text m_LbRewardX;

    // UI Competitor
    [Header("Thách Đấu")]
    public GameObject m_UICompetitor;
    public GameObject m_PrefCompetitor;
    public Text m_LbVS;
    public CompetitorController m_You;
    /// <summary>
    /// Rival card; when null, UpdateCompetitorScore and NextCompetitor skip the race.
    /// </summary>
    public CompetitorController m_CurrentCompetitor;

    // On Continue game callback
    public Action<int> OnContinueGame;

    /// <summary>
    /// Receives every tap that OnTouchScreenDown does not turn into a restart.
    /// </summary>
    public Action m_OnTouchScreen;

    /// <summary>
    /// Social IDs of rivals beaten this run, sent with the score in OnLoginFBSuccess.
    /// </summary>
    private List<string> m_ListDefeatedCompetitor = new List<string>();

    #endregion params

    #region regionLoop

    /// <summary>
    /// Hooks login and competitor-load events, then resets the UI and run counters before the
    /// delayed AnimStartGame starts the race. ResetInfo must run before any rival is beaten,
    /// because beating one saves a new best and the start-of-run best would be lost. Play is then
    /// marked running and the banner hidden.
    /// </summary>
    void Start()
	{
        MyFacebookUtil.getInstance().OnLoginSuccess += OnLoginFBSuccess;
        MyFacebookUtil.getInstance().OnLoginFail += OnLoginFBFail;
        RankManager.getInstance().m_OnLoadCompetitorSuccess += OnLoadCompetitorSuccess;

        LoadSkin();
        ResetUI();
		ResetInfo();

        m_UICompetitor.gameObject.SetActive(false);

        Invoke("AnimStartGame", 0.1f);

        TrackingStart();
        ApplicationConfig.getInstance().mIsPlaying = true;
        MyAdsManager.getInstance().HideBannerWhenPlaying();
	}

    /// <summary>
    /// Unhooks every handler, including the popup button handlers, so the shared instances stop
    /// calling into this component once it is destroyed.
    /// </summary>
    void OnDestroy()
    {
        MyFacebookUtil.getInstance().OnLoginSuccess -= OnLoginFBSuccess;
        MyFacebookUtil.getInstance().OnLoginFail -= OnLoginFBFail;
        MyPopup.getInstance().m_OnClickBtnLeft -= OnClickLoginFBLater;
        MyPopup.getInstance().m_OnClickBtnRight -= OnClickLoginFB;
        RankManager.getInstance().m_OnLoadCompetitorSuccess -= OnLoadCompetitorSuccess;
    }

    /// <summary>
    /// Zeroes the run totals and starts a fresh defeated-rival list; m_CountSaveLife and
    /// m_ScoreCountEffect are left as they are.
    /// </summary>
    private void ResetInfo() 
	{
		m_Score = 0;
        m_Perfect = 0;
        m_CountPerfect = 0;
        m_CountTotalCombo = 0;
        m_TotalCombo = 0;
		m_BestCombo = 0;
		m_CountBestCombo = 0;
		m_Reward = 0;
		m_CountReward = 0;
        m_ListDefeatedCompetitor = new List<string>();
        // The best before this run: a beaten rival saves a higher one during play.
        m_OldBestScore = GameConfig.GetBestScoreCurrentMode();
    }

    /// <summary>
    /// Handles a login started from the new-record popup: tries to store the run score as the best
    /// for the mode, then posts whichever value is the best, together with the rivals beaten this
    /// run.
    /// </summary>
    void OnLoginFBSuccess(FBUserInfo fbUserInfo)
    {
        MyPopup.getInstance().ShowPopupLoading("Thanks for your logging !", true, 2f);
        int bestScore = GameConfig.GetBestScoreCurrentMode();
        if(GameConfig.SaveBestScoreCurrentMode(m_Score))
        {
            bestScore = m_Score;
            m_IsNewRecord = true;
        }
        m_UIUserInfo.UpdateAvatar();
        RankManager.getInstance().PostScore(ApplicationConfig.getInstance().m_GameMode, bestScore, m_ListDefeatedCompetitor);
    }

    /// <summary>
    /// Shows a short failure notice; the game-over screen stays as it was.
    /// </summary>
    void OnLoginFBFail(string error)
    {
        MyPopup.getInstance().ShowPopupLoading("Login fail", true, 2f);
    }

    /// <summary>
    /// A tap restarts the game, after 0.1 s, only when the game-over panel and its guide label are
    /// both visible; any other tap is forwarded to m_OnTouchScreen when a handler is set.
    /// </summary>
    public void OnTouchScreenDown() 
	{
		if(m_UIGameOver.activeSelf && m_LbGameOverGuide.gameObject.activeSelf)
		{
			Invoke("DoRestartGame", 0.1f);
			return;
		}

        if(m_OnTouchScreen != null)
        {
            m_OnTouchScreen();
        }
    }

	/// <summary>
	/// Takes the current ball skin's color for the timer fill but keeps the inspector alpha: a
	/// start color with alpha 0.5 and an opaque red skin give red at alpha 0.5. Without a skin
	/// object or BallSkin component the inspector color stays.
	/// </summary>
	private void LoadSkin() 
	{
		GameObject skinObject = BallSkinManager.GetCurrentSkinBall();
        if (skinObject != null)
        {
            BallSkin skin = skinObject.GetComponentInChildren<BallSkin>();
            if (skin != null)
            {
                var alpha = m_SliderColorStart.a;
                m_SliderColorStart = skin.m_Color;
                m_SliderColorStart.a = alpha;
            }
        }
    }

	/// <summary>
	/// Shows the guide text, optionally animated. A positive timeShow schedules DoHideGuide; zero
	/// or less leaves the text up until HideGuide is called.
	/// </summary>
	public void ShowGuide(string guide, float timeShow, bool anim = true) 
	{
		m_LbGuide.gameObject.SetActive(true);
		m_LbGuide.text = guide;

		if(anim)
		{
			m_AnimGuide.Play("Guide_Show");
        }

        if (timeShow > 0)
        {
            Invoke("DoHideGuide", timeShow);
        }
	}

    /// <summary>
    /// Parameterless wrapper so Invoke, which cannot pass arguments, can hide the guide with
    /// animation.
    /// </summary>
    public void DoHideGuide()
    {
        HideGuide(true);
    }

	/// <summary>
	/// The animated path only plays Guide_Hide and leaves the label object active; the instant path
	/// deactivates it.
	/// </summary>
	public void HideGuide(bool anim = true) {
		if(anim)
		{
			m_AnimGuide.Play("Guide_Hide");
		}
		else
		{
			m_LbGuide.gameObject.SetActive(false);
		}
	}
    #endregion regionLoop
    #region region_video_res
    // action call back to resume game when ads reward complete
    public void ShowRewardVideo()
    {
        // Serves both the revive and the x2 reward; callers set m_WaitForSaveLife beforehand to
        // choose which branch the success or failure handler takes. The loading popup stays up
        // until one of those handlers hides or replaces it.
        if (MyAdsManager.getInstance().CanShowRewardVideo())
        {
            MyPopup.getInstance().ShowPopupLoading("Waiting", false, 2f);
            MyAdsManager.getInstance().ShowRewardVideo((bool rewarded) => {
               
                if (rewarded)
                {
                    OnWatchVideoSuccess();
                }
                else
                {
                    OnWatchVideoFail();
                }
            });
        }
        else 
        {
            MyPopup.getInstance().ShowPopupLoading("Can not load video", true, 2f);
            // No video plays, so no revive is pending: the countdown goes on and a later x2 video
            // pays the reward.
            m_WaitForSaveLife = false;
        }
    }

    /// <summary>
    /// Closes the loading popup and applies the payout: a pending revive resumes play, otherwise
    /// the extra-reward count-up starts, and that coroutine credits the coins when it ends. Event
    /// names depend on game mode and, in the reward branch, on m_RewardX.
    /// </summary>
    public void OnWatchVideoSuccess() 
    {
        MyPopup.getInstance().HidePopup();

            if (m_WaitForSaveLife)
            {
                OnSaveLifeSuccess();

            if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
            {
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_JUMP_CLICK_SAVE_ADS_SUCCESS, string.Empty);
            }
            else
            {
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_DROP_CLICK_SAVE_ADS_SUCCESS, string.Empty);
            }
        }
            else
            {
            m_ReceiveX2Reward = true;
            StopCoroutine("StartCountTimeWaitVideoAds");
            StartCoroutine(StartCountRewardEffect());

            if (m_RewardX > 2)
            {
                if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
                {
                    MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_JUMP_CLICK_X4_SUCCESS, string.Empty);
                }
                else
                {
                    MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_DROP_CLICK_X4_SUCCESS, string.Empty);
                }
            }
            else
            {
                if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
                {
                    MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_JUMP_CLICK_X2_SUCCESS, string.Empty);
                }
                else
                {
                    MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_DROP_CLICK_X2_SUCCESS, string.Empty);
                }
            }
        }
    }

    /// <summary>
    /// In the revive path, OnSaveLifeFail sends the player back to the revive screen with a fresh
    /// countdown; in the reward path only analytics are logged and the reward buttons stay as they
    /// were.
    /// </summary>
    public void OnWatchVideoFail() 
    {
        MyPopup.getInstance().ShowPopupLoading(string.Empty, true, 2f);

            if (m_WaitForSaveLife)
            {
                OnSaveLifeFail();

            if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
            {
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_JUMP_CLICK_SAVE_ADS_FAIL, string.Empty);
            }
            else
            {
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_DROP_CLICK_SAVE_ADS_FAIL, string.Empty);
            }
        }
            else
            {
            if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
            {
                if (m_RewardX > 2)
                {
                    MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_JUMP_CLICK_X4, string.Empty);
                }
                else
                {
                    MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_JUMP_CLICK_X2_FAIL, string.Empty);
                }
            }
            else
            {
                if (m_RewardX > 2)
                {
                    MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_DROP_CLICK_X4, string.Empty);
                }
                else
                {
                    MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_DROP_CLICK_X2_FAIL, string.Empty);
                }
            }
        }
    }

    #endregion region_video_res
    #region region_GAME_SAVE
    /// <summary>
    /// Revive is offered only when none has been used this run, the score reaches the configured
    /// minimum, and either a rewarded video is ready or the balance covers the price. The coin
    /// button can therefore appear with too few coins when a video is ready; OnClickSaveByCoin
    /// checks the balance again.
    /// </summary>
    private bool CanSaveLife()
    {
        int showSaveLifeMinScore = ApplicationConfig.GetScoreToShowSaveLife();
        return m_CountSaveLife == 0 && m_Score >= showSaveLifeMinScore && (MyAdsManager.getInstance().CanShowRewardVideo() || GameConfig.GetCoin() >= GameConfig.PRICE_FOR_SAVE_LIFE);
    }

    /// <summary>
    /// Converts remaining time to a 0–100 slider value: time 3 of maxTime 10 gives 30, drawn in the
    /// start color, while values below 20 use the end color. The slider hides at 100 or more, so it
    /// shows only once time starts running down.
    /// </summary>
    public void UpdateTimer(float time, float maxTime)
	{
		m_SliderTimer.value = time / maxTime * 100;
		m_SliderProgress.color = m_SliderTimer.value >= 20 ? m_SliderColorStart : m_SliderColorEnd;
		m_SliderTimer.gameObject.SetActive(m_SliderTimer.value >= 100 ? false : true);
	}

	/// <summary>
	/// Returns the screens to in-play state: only the main panel shown, timer and score hidden,
	/// revive images set to the skin sprite. The top avatar and life icon are scaled to zero so
	/// ShowGameOverBtns and AnimStartGame can grow them back in.
	/// </summary>
	public void ResetUI() 
	{
		m_SliderTimer.gameObject.SetActive(false);

		m_LbScore.gameObject.SetActive(false);

        m_ImgSaveLifeBg.sprite = BallSkinManager.GetCurrentSkinSprite();
        m_ImgSaveLife.sprite = BallSkinManager.GetCurrentSkinSprite();

        m_UISecondChance.SetActive(false);
        m_UIGameOver.SetActive(false);
		m_UIMainGame.SetActive(true);

		// With 0 this clears the perfect label only; the perfect and streak totals are untouched.
		ShowPerfectCount(0);
        m_Top1Ava.transform.localScale = new Vector3(0, 0, 1);
        UpdateLifeCount();

        if(m_ImgLife != null)
        {
            m_ImgLife.transform.localScale = new Vector3(0, 0, 0);
        }
	}

	/// <summary>
	/// Returns early without the in-game count label, because the pulse tween at the end scales
	/// that label.
	/// </summary>
	public void UpdateLifeCount() 
	{
        if(m_LbSaveLifeCount == null)
        {
            return;
        }

        if (m_LbSaveLifeCount != null)
        {
            m_LbSaveLifeCount.text = string.Empty + GetLifeRemain();
        }

        if (m_LbSaveLifeCountGameOver != null)
        {
            m_LbSaveLifeCountGameOver.text = string.Empty + GetLifeRemain();
        }

        if (m_BtnSaveByAdIngame != null)
        {
            // The in-game revive button is usable only while a life remains.
            m_BtnSaveByAdIngame.interactable = GetLifeRemain() > 0;
        }

        if (m_ImgLife != null)
        {
            m_ImgLife.gameObject.SetActive(GetLifeRemain() > 0);
        }

        // Pulses the count label: up to 1.2 in 0.1 s, back to 1 in another 0.1 s.
        Sequence s = DOTween.Sequence();
        s.Append(m_LbSaveLifeCount.transform.DOScale(1.2f, 0.1f));
        s.Append(m_LbSaveLifeCount.transform.DOScale(1f, 0.1f));
        s.Play();
    }

    public int GetLifeRemain()
    {
        return m_LifeCount;
    }

	/// <summary>
	/// A call with zero bonus is ignored entirely, m_Score included, so the score is stored only
	/// when points were added.
	/// </summary>
	public void UpdateScore(int score, int scoreBonus) 
	{
        if(scoreBonus == 0)
        {
            return;
        }

        m_Score = score;
		m_LbScore.text = string.Empty + score;
        m_LbScoreGameOver.text = string.Empty + score;

		m_LbScore.gameObject.SetActive(score > 0);
		m_LbScoreBonus.ShowScoreBonus(scoreBonus);

		// Bonuses of 2 or more pop the score label with scale 1.5 + 0.1 × bonus, capped at 3: a
		// bonus of 5 gives 2.0, while 20 gives 3.5 and is cut to 3. ScaleScoreDown returns it to 1
		// after 0.1 s.
		if(scoreBonus >= 2)
		{
			float scale = 1.5f + scoreBonus * 0.1f;
			scale = scale > 3 ? 3 : scale;

			iTween.ScaleTo(m_LbScore.gameObject, new Vector3(1f, 1f, 1f) * scale, 0.1f);
			Invoke("ScaleScoreDown", 0.1f);
		}

        // Every scoring call also advances the race against the current rival.
        UpdateCompetitorScore(score);
	}

	private void ScaleScoreDown()
	{
		iTween.ScaleTo(m_LbScore.gameObject, new Vector3(1f, 1f, 1f), 0.1f);
	}

	/// <summary>
	/// perfectCount is the current perfect streak. Each nonzero call counts one perfect hit and
	/// keeps the longest streak in m_BestCombo; zero only clears the label.
	/// </summary>
	public void ShowPerfectCount(int perfectCount) 
	{
		if(perfectCount == 0)
		{
			m_LbPerfectCount.text = string.Empty;
		}
		else 
		{
			m_LbPerfectCount.text = "Perfect x" + perfectCount;
            m_Perfect += 1;

            if (perfectCount > m_BestCombo)
            {
                m_BestCombo = perfectCount;
            }
        }
    }

    /// <summary>
    /// Counts one combo toward m_TotalCombo, which feeds CalcReward.
    /// </summary>
    public void CountCombo()
    {
        m_TotalCombo += 1;
    }
    #endregion region_GAME_SAVE
    #region region_BUTTON_FUNC

    /// <summary>
    /// Reloads the current game scene. When a skin offer is due, the reload waits for the offer
    /// popup's callback; otherwise the load starts at once and an interstitial may follow, with an
    /// optional fake progress popup that is hidden when the ad ends.
    /// </summary>
    public void DoRestartGame()
    {
        if (PopupSkinOffer.getInstance().CheckSkinToOffer())
        {
            PopupSkinOffer.getInstance().Show(() =>
            {
                SceneConfig.getInstance().LoadScene(SceneConfig.GetSceneGameCurrent(), true, true);
            });
        }
        else
        {
            SceneConfig.getInstance().LoadScene(SceneConfig.GetSceneGameCurrent(), true, true);

            if (MyAdsManager.getInstance().CanShowInterstitial())
            {
                if (MyAdsManager.getInstance().USE_LOADING)
                {
                    MyPopup.getInstance().ShowFakeProgress("waiting", 3, true);
                }

                MyAdsManager.getInstance().ShowInterstitialGameOver("replay_from_game_over", () => {

                    MyPopup.getInstance().HidePopup();
                });
            }
        }
    }

    public void DoGoHome() 
	{
        SceneConfig.getInstance().DoGoHome(true, true);
    }

    #endregion region_BUTTON_FUNC
    #region region_SHOW_AND_SAVE_LIFE
    // Decrease current life count by 1.
    public void CheckToShowGameOver() 
	{
		// Ignored while the main panel is hidden, so a second miss reported during the revive or
		// game-over screen cannot take another life.
		if(!m_UIMainGame.activeSelf) return;

		HideGuide(true);
        
        m_LifeCount -= 1;
        UpdateLifeCount();

        // Three outcomes: with lives left, play resumes after NextLife's delay; otherwise the
        // revive screen if CanSaveLife allows it; otherwise the game-over summary. Play is marked
        // stopped in the last two.
        if (GetLifeRemain() > 0)
        {
            NextLife();
            ApplicationConfig.getInstance().mIsPlaying = true;
        }
        else if (CanSaveLife()) 
        {
            ShowSaveLife();
            TrackingSaveMe();
            ApplicationConfig.getInstance().mIsPlaying = false;
        }
        else 
        {
            ShowGameOver();
            ApplicationConfig.getInstance().mIsPlaying = false;
        }

        // Runs in every outcome, including a plain life loss.
        MyAdsManager.getInstance().ShowBanner();
        MyAdsManager.getInstance().CheckReloadRewardVideo();
	}

    /// <summary>
    /// Revive screen: the ad button appears at once, the coin button after 1.3 s and Cancel after
    /// 1.5 s, while the countdown starts immediately.
    /// </summary>
    private void ShowSaveLife() 
	{
        m_UIMainGame.SetActive(false);
        m_UIGameOver.SetActive(false);
        m_UISecondChance.SetActive(true);

		m_WaitForSaveLife = false;

        m_BtnSaveByAd.gameObject.SetActive(true);
        m_BtnSaveByCoin.gameObject.SetActive(false);
        m_BtnSaveCancel.gameObject.SetActive(false);

        Invoke("ShowBtnSaveByCoin", 1.3f);
        Invoke("ShowBtnSaveCancel", 1.5f);
        
        StartCountSafeLife();

        m_LbSaveByCoinPrice.text = string.Empty + GameConfig.PRICE_FOR_SAVE_LIFE;
    }

    private void ShowBtnSaveByCoin() 
	{
        m_BtnSaveByCoin.gameObject.SetActive(true);
    }

    private void ShowBtnSaveCancel()
    {
        m_BtnSaveCancel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Guarded because both the end of the countdown and the Cancel button lead here, and a second
    /// call must not repeat the saves, the reward count-up or the tracking.
    /// </summary>
    private void ShowGameOver() 
	{
        if(m_UIGameOver.gameObject.activeSelf)
        {
            return;
        }

        // Adds one combo when the run had any perfect streak, before CalcReward reads the totals.
        if(m_BestCombo > 0)
        {
            CountCombo();
        }

        // The reward label stays hidden during the count-up; ShowGameOverBtnRewardX2 shows it
        // later.
        m_LbGameOver_Reward.gameObject.SetActive(false);
        CalcReward();

        BallSkinManager.SetSkinTrying(string.Empty);

        GameConfig.SaveScoreAverage(ApplicationConfig.getInstance().m_GameMode, m_Score);

        m_UIMainGame.SetActive(false);
        m_UISecondChance.SetActive(false);
        m_UIGameOver.SetActive(true);

        m_AnimGameOver.Play("GameOver_Show");

        m_LbGameOverGuide.gameObject.SetActive(false);
		m_LayoutBtns.gameObject.SetActive(false);

        // m_OldBestScore is the best read as the run started, before a beaten rival could save part
        // of this run's score. The label and the "NEW RECORD" switch in StartCountScoreEffect
        // compare against this value.
        m_LbScoreGameOverBest.text = "BEST " + m_OldBestScore;

        // A run that beat the best it started from is a new record. Either branch ends with the
        // score posted: through PostScore here, or through OnLoginFBSuccess after a login.
        GameConfig.SaveBestScore(m_Score, ApplicationConfig.getInstance().m_GameMode);
        if (m_Score > m_OldBestScore)
        {
            // The login popup replaces the post when the player has no stored social ID, had an
            // earlier best above zero, and scored at least the login threshold; the score is then
            // posted from OnLoginFBSuccess once the login succeeds.
            if (MyFacebookUtil.GetFBUserInfo().m_FBID.Equals(string.Empty) && m_OldBestScore > 0 && m_Score >= ApplicationConfig.getInstance().ScoreShowLogin() && UnityEngine.Random.Range(1, 2) % 2 == 1)
            {
                ShowPopupLoginFB();
            }
            else
            {
                m_IsNewRecord = true;
                RankManager.getInstance().PostScore(ApplicationConfig.getInstance().m_GameMode, m_Score, new List<string>());
            }
        }

        // The count-up runs while the rank avatar is set up below; the buttons appear only after
        // it ends.
        StartCoroutine(StartCountScoreEffect());

        // Shows the top-ranked player's avatar. If this run reached the top score and the player
        // is logged in, the player's info is written into that rank entry, the same object held in
        // RankManager's list, so the avatar shown is the player's own.
        ObjRank top1 = null;
        int gameMode = ApplicationConfig.getInstance().m_GameMode;
        if (RankManager.getInstance().m_ListRank[gameMode].Count > 0)
        {
            top1 = RankManager.getInstance().m_ListRank[gameMode][0];
        }

        if (top1 == null)
        {
            m_Top1Ava.gameObject.SetActive(false);
        }
        else
        {
            m_Top1Ava.gameObject.SetActive(true);
            m_Top1Ava.transform.localScale = new Vector3(0, 0, 1);
            if(m_Score >= top1.m_Score)
            {
                if(MyFacebookUtil.IsLoginFB())
                {
                    top1.m_UserInfo = MyFacebookUtil.GetFBUserInfo();
                }
            }

            m_Top1Ava.LoadImageFromURL(top1.m_UserInfo.getAvatarURL(128));
        }

        TrackingGameOver();
    }


    /// <summary>
    /// Shows the rating popup only when allowed, no login popup was shown, at least three sessions
    /// exist, and the run reaches both the rating threshold and the stored best. Each qualifying
    /// check is counted, and a check that leaves an even count stops there, so a count of 2 shows
    /// nothing.
    /// </summary>
    public void CheckToShowPopupRate()
    {
        if (GameConfig.CanShowPopupRate() && !m_IsShowLogin && GameConfig.GetCountSession() >= 3
            && m_Score >= ApplicationConfig.getInstance().ScoreShowRate() && m_Score >= GameConfig.GetBestScoreCurrentMode())
        {
            GameConfig.CountCheckShowPopupRate();
            if(GameConfig.GetCountCheckShowPopupRate() % 2 == 0)
            {
                return;
            }

            GameConfig.CountShowPopupRate();
            PopupRate.NewInstance();
        }
    }

    /// <summary>
    /// Reward = (score / 10 + perfects + total combos + best streak) × 10 with integer division:
    /// score 259, 5 perfects, 3 combos and a best streak of 4 give (25 + 5 + 3 + 4) × 10 = 370. No
    /// coins are credited here; that waits for a claim or the x2 payout.
    /// </summary>
    public void CalcReward() 
	{
		m_Reward = (m_Score/10 + m_Perfect + m_TotalCombo + m_BestCombo  ) * 10;
        m_CurrentCoin = GameConfig.GetCoin();

        m_UIUserInfo.UpdateCoin(m_CurrentCoin, false);
    }

	/// <summary>
	/// Left button of the new-record popup: logs the cancel and closes the popup. ShowGameOver does
	/// not post the score on this path.
	/// </summary>
	public void OnClickLoginFBLater()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_JUMP_CLICK_LOGIN_CANCEL, string.Empty);
        }
        else
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_DROP_CLICK_LOGIN_CANCEL, string.Empty);
        }

        MyPopup.getInstance().HidePopup();
    }

    /// <summary>
    /// Right button: keeps a loading popup up and starts the login, whose result arrives in
    /// OnLoginFBSuccess or OnLoginFBFail.
    /// </summary>
    public void OnClickLoginFB()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_JUMP_CLICK_LOGIN, string.Empty);
        }
        else
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_DROP_CLICK_LOGIN, string.Empty);
        }
        MyPopup.getInstance().ShowPopupLoading("Waiting", false, 2f);
        MyFacebookUtil.getInstance().DoLoginFB();
    }

    /// <summary>
    /// Flags the login popup as shown so the rating popup is held back for this run.
    /// </summary>
    public void ShowPopupLoginFB()
    {
        m_IsShowLogin = true;
        MyPopup.getInstance().ShowPopupMsg("NEW RECORD", "Login your Facebook and challenge other players with your record ?", "Later", OnClickLoginFBLater, "OK", OnClickLoginFB);
        if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_JUMP_SHOW_LOGIN, string.Empty);
        }
        else
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_DROP_SHOW_LOGIN, string.Empty);
        }
    }

    /// <summary>
    /// Counts every summary label up over about 1.5 s. Steps are fixed once from the first frame's
    /// deltaTime: score 300 at 0.02 s gives 300 / 1.5 × 0.02 = 4 per tick, about 75 ticks. Floors
    /// keep small totals moving: 1 for the score, 0.2 for the counts and 15 for the reward.
    /// </summary>
    public IEnumerator StartCountScoreEffect() 
	{
        UpdateLabelCount();
        float timeCount = 1.5f;

        float stepTime = Time.deltaTime;

        float stepCountScore = (m_Score / timeCount) * stepTime;
        if(stepCountScore < 1)
        {
            stepCountScore = 1;
        }

        float minStep = 0.2f;

        float stepCountPerfect = (m_Perfect / timeCount) * stepTime;
        if (stepCountPerfect < minStep)
        {
            stepCountPerfect = minStep;
        }

        float stepCountTotalCombo = (m_TotalCombo / timeCount) * stepTime;
        if (stepCountTotalCombo < minStep)
        {
            stepCountTotalCombo = minStep;
        }

        float stepCountCombo = (m_BestCombo / timeCount) * stepTime;
        if (stepCountCombo < minStep)
        {
            stepCountCombo = minStep;
        }

        float stepCountReward = (m_Reward / timeCount) * stepTime;
        if (stepCountReward < 15)
        {
            stepCountReward = 15;
        }

        bool finishCountScore = false;
        bool finishCountPerfect = false;
        bool finishCountTotalCombo = false;
        bool finishCountCombo = false;
        bool finishCountReward = false;

        // Runs until every counter is done. A counter finishes only when a step goes past its
        // target and is clamped to it, so a target of 0 finishes on the first tick.
        while (!finishCountScore || !finishCountPerfect || !finishCountTotalCombo || !finishCountCombo || !finishCountReward) 
		{
			float timer = Time.deltaTime;
			// Waits roughly one frame per tick.
			yield return new WaitForSeconds(timer);

            m_ScoreCountEffect += stepCountScore;
            if(m_ScoreCountEffect > m_Score)
            {
                m_ScoreCountEffect = m_Score;
                finishCountScore = true;
            }

            m_CountPerfect += stepCountPerfect;
            if (m_CountPerfect > m_Perfect)
            {
                m_CountPerfect = m_Perfect;
                finishCountPerfect = true;
            }

            m_CountTotalCombo += stepCountTotalCombo;
            if (m_CountTotalCombo > m_TotalCombo)
            {
                m_CountTotalCombo = m_TotalCombo;
                finishCountTotalCombo = true;
            }

            m_CountBestCombo += stepCountCombo;
            if (m_CountBestCombo > m_BestCombo)
            {
                m_CountBestCombo = m_BestCombo;
                finishCountCombo = true;
            }

            m_CountReward += stepCountReward;
            if(m_CountReward > m_Reward)
            {
                m_CountReward = m_Reward;
                finishCountReward = true;
            }

            UpdateLabelCount();

            // Switches the best label once the counted score reaches the best from the start of
            // the run; with a starting best of 0 that happens on the first tick, and a run below
            // that best never switches.
            if (m_ScoreCountEffect >= m_OldBestScore && !m_LbScoreGameOverBest.text.Equals("NEW RECORD"))
            {
                m_LbScoreGameOverBest.text = "NEW RECORD";
            }
        }

        // Buttons appear 0.5 s after every counter has finished.
        float delayShowBtns = 0.5f;
        Invoke("ShowGameOverBtns", delayShowBtns);
    }

    /// <summary>
    /// Counters are truncated to whole numbers for display. The coin sound plays only when the
    /// reward text changes and the count is above zero, not on every tick.
    /// </summary>
    private void UpdateLabelCount()
    {
        m_LbScoreGameOver.text = string.Empty + (int)m_ScoreCountEffect;
        m_LbGameOver_Perfect.text = string.Empty + (int)m_CountPerfect;
        m_LbGameOver_TotalCombo.text = string.Empty + (int)m_CountTotalCombo;
        m_LbGameOver_BestCombo.text = string.Empty + (int)m_CountBestCombo;

        string rewardText = string.Empty + (int)m_CountReward;
        if(!m_LbGameOver_Reward.text.Equals(rewardText))
        {
            m_LbGameOver_Reward.text = rewardText;

            if(m_CountReward > 0)
            {
                SoundManager.getInstance().PlaySound(SoundConfig.sfx_coin);
            }
        }
    }

    /// <summary>
    /// Counts the extra coins up on the reward label, shown as base plus counted extra. The step
    /// comes from the base reward over 1 s with a floor of 15: base 370 at 0.02 s gives 7.4, raised
    /// to 15, so an extra 370 takes 25 ticks (375, clamped to 370) and the label ends at 740.
    /// </summary>
    public IEnumerator StartCountRewardEffect()
    {
        HideGameOverBtns();

        // reward way more
        m_CurrentCoin = GameConfig.GetCoin();
        m_CountReward = 0;

        float timeCount = 1f;
        float stepTime = Time.deltaTime;
        float stepCountReward = (m_Reward / timeCount) * stepTime;

        if (stepCountReward < 15)
        {
            stepCountReward = 15;
        }

        bool finishCountReward = false;

        // Unlike the summary count-up, this loop finishes when the count reaches the target
        // exactly as well.
        while (!finishCountReward)
        {
            float timer = Time.deltaTime;
            yield return new WaitForSeconds(timer);

            m_CountReward += stepCountReward;
            if (m_CountReward >= m_RewardMore)
            {
                m_CountReward = m_RewardMore;
                finishCountReward = true;
            }

            m_LbGameOver_Reward.text = string.Empty + (int)(m_Reward + m_CountReward);
        }

        float delayShowBtns = 0.5f;

        // Coins are credited only after the count-up loop finishes, the base reward with the extra
        // one, since the claim button is gone. Stopping the coroutine early would skip the credit.
        GameConfig.ReceiveCoin(m_Reward + m_RewardMore);
        m_UIUserInfo.UpdateCoin(GameConfig.GetCoin(), true);

        // Afterward only Back and Retry are offered, so the reward cannot be taken again.
        Invoke("ShowGameOverBtnNoReward", delayShowBtns);
    }

    /// <summary>
    /// Runs after the count-up: a positive reward offers Claim and x2 and may show the rating
    /// popup, while a zero reward goes straight to Back and Retry. The top avatar grows from its
    /// zero scale in 0.3 s.
    /// </summary>
    public void ShowGameOverBtns() 
	{
		m_LayoutBtns.gameObject.SetActive(true);

		if(m_Reward > 0)
		{
            m_PrgAdsX2.fillAmount = 0;
            ShowGameOverBtnRewardX2();
            CheckToShowPopupRate();
        }
		else 
		{
			ShowGameOverBtnNoReward();
		}

        iTween.ScaleTo(m_Top1Ava.gameObject, new Vector3(1, 1, 1), 0.3f);
        MyAdsManager.getInstance().CheckReloadInterstitial();
    }

    /// <summary>
    /// Fixes the multiplier at 2 before the x2 button appears, so OnClickShowAdsX2 computes a
    /// doubled payout and the x2 event names are used. Back and Retry stay hidden until a reward
    /// choice is made.
    /// </summary>
    private void ShowGameOverBtnRewardX2()
    {
        m_RewardX = 2;
        m_LbRewardX.text = "X" + m_RewardX;

        m_LayoutBtns.gameObject.SetActive(true);

        MyUtils.AnimShowByScale(m_LbGameOver_Reward.gameObject, 0, m_LbGameOver_Reward.transform.localScale.x);
        MyUtils.AnimShowByScale(m_BtnClaimReward.gameObject, 0.2f, m_BtnClaimReward.transform.localScale.x);
        MyUtils.AnimShowByScale(m_BtnAdsX2.gameObject, 0.4f, m_BtnAdsX2.transform.localScale.x);

        m_BtnBack.gameObject.SetActive(false);
        m_BtnRetry.gameObject.SetActive(false);

        m_LbGameOver_Reward.gameObject.SetActive(m_Reward > 0);
    }

    /// <summary>
    /// Final button state: the reward buttons are hidden and Back and Retry are shown.
    /// </summary>
    private void ShowGameOverBtnNoReward()
    {
        m_LayoutBtns.gameObject.SetActive(true);

        m_BtnClaimReward.gameObject.SetActive(false);
        m_BtnAdsX2.gameObject.SetActive(false);

        MyUtils.AnimShowByScale(m_BtnBack.gameObject, 0, m_BtnBack.transform.localScale.x);
        MyUtils.AnimShowByScale(m_BtnRetry.gameObject, 0.2f, m_BtnRetry.transform.localScale.x);
    }

    private void HideGameOverBtns()
    {
        m_LayoutBtns.gameObject.SetActive(false);
    }

    /// <summary>
    /// In-game retry counts the retry and restarts; the event name is the jump retry event with an
    /// _ingame suffix, sent with the retry count.
    /// </summary>
    public void OnClickReplayInGame()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        GameTracking.getInstance().CountRetry();

        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_JUMP_CLICK_RETRY + "_ingame", "retry_count", GameTracking.getInstance().GetRetryCount());
        DoRestartGame();
    }

    /// <summary>
    /// In-game revive follows the same CanSaveLife rules as the revive screen, including one revive
    /// per run; when they fail, only the click event is logged.
    /// </summary>
    public void OnClickSaveByAdsInGame()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_JUMP_CLICK_SAVE_ADS + "_ingame", string.Empty);
        if (CanSaveLife())
        {
            m_WaitForSaveLife = true;
            ShowRewardVideo();
        }
    }

    /// <summary>
    /// Revive by video from the revive screen; success resumes play through OnSaveLifeSuccess.
    /// </summary>
    public void OnClickSaveByAds()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_JUMP_CLICK_SAVE_ADS, string.Empty);
        }
        else
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_DROP_CLICK_SAVE_ADS, string.Empty);
        }

        StopCoroutine("StartCountTimerSaveLife");
        // The countdown coroutine ends at its next m_WaitForSaveLife check while this flag is set;
        // ShowRewardVideo clears it again when no video is ready.
        m_WaitForSaveLife = true;
        ShowRewardVideo();
    }

    /// <summary>
    /// Revive by coins. The balance is checked again because CanSaveLife may have opened the screen
    /// on video readiness alone. ReceiveCoin with the negated price takes the coins, and its return
    /// value is shown as the new balance.
    /// </summary>
    public void OnClickSaveByCoin()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_JUMP_CLICK_SAVE_COIN, string.Empty);
        }
        else
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_DROP_CLICK_SAVE_COIN, string.Empty);
        }

        StopCoroutine("StartCountTimerSaveLife");
        m_WaitForSaveLife = true;

        int currentCoin = GameConfig.GetCoin();
        if (currentCoin >= GameConfig.PRICE_FOR_SAVE_LIFE)
        {
            currentCoin = GameConfig.ReceiveCoin(-GameConfig.PRICE_FOR_SAVE_LIFE);

            m_UIUserInfo.UpdateCoin(currentCoin, false);

            OnSaveLifeSuccess();
            if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
            {
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_JUMP_CLICK_SAVE_COIN_SUCCESS, string.Empty);
            }
            else
            {
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_DROP_CLICK_SAVE_COIN_SUCCESS, string.Empty);
            }
        }
        else 
        {
            // Too few coins: the popup's callback calls OnSaveLifeFail, which reopens the revive
            // screen with a fresh countdown.
            MyPopup.getInstance().ShowPopupMsg("REVIVE", "Not enough coin to revive. Play and earn more coin to use this function.", () => {

                OnSaveLifeFail();

                if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
                {
                    MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_JUMP_CLICK_SAVE_COIN_FAIL, string.Empty);
                }
                else
                {
                    MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_DROP_CLICK_SAVE_COIN_FAIL, string.Empty);
                }
            });
        }
    }

    /// <summary>
    /// Declines the revive and goes to the summary; ShowGameOver's guard blocks a second entry if
    /// the countdown also ends.
    /// </summary>
    public void OnClickSaveCancel()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_JUMP_CLICK_CANCEL, string.Empty);
        }
        else
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_DROP_CLICK_CANCEL, string.Empty);
        }

        StopCoroutine("StartCountTimerSaveLife");
        ShowGameOver();
    }

    /// <summary>
    /// Image clamps fillAmount to 0–1, so 100 starts the ring full. The flag is cleared so the
    /// countdown does not stop at its first check.
    /// </summary>
    public void StartCountSafeLife()
    {
        m_ImgSaveLife.fillAmount = 100;
        m_WaitForSaveLife = false;

        StartCoroutine(StartCountTimerSaveLife());
    }

    /// <summary>
    /// Drains the ring by deltaTime / TIME_FOR_SAVE_LIFE per tick: with a value of 5 and 0.02 s
    /// ticks that is 0.004 each, about 250 ticks. It stops without a game over when a revive
    /// purchase sets m_WaitForSaveLife or the ring is no longer shown; only a drained ring that is
    /// still visible leads to ShowGameOver.
    /// </summary>
    public IEnumerator StartCountTimerSaveLife()
    {
        while (m_ImgSaveLife.fillAmount > 0 && m_ImgSaveLife.gameObject.activeInHierarchy)
        {
            if (m_WaitForSaveLife)
            {
                yield break;
            }

            float step = Time.deltaTime;
            yield return new WaitForSeconds(step);
            m_ImgSaveLife.fillAmount -= step / GameConfig.TIME_FOR_SAVE_LIFE;
        }

        if (m_ImgSaveLife.gameObject.activeInHierarchy)
        {
            ShowGameOver();
        }
    }

    /// <summary>
    /// Resumes play after a paid revive: shows the main panel, hands the score back through
    /// OnContinueGame, and counts the revive so CanSaveLife refuses another this run. m_LifeCount
    /// itself is not changed here.
    /// </summary>
    public void OnSaveLifeSuccess()
    {
		m_WaitForSaveLife = false;

        m_UIGameOver.gameObject.SetActive(false);
        m_UISecondChance.gameObject.SetActive(false);
        m_UIMainGame.gameObject.SetActive(true);

        if(OnContinueGame != null)
        {
            OnContinueGame.Invoke(m_Score);
        }

        m_CountSaveLife += 1;
        UpdateLifeCount();
        ApplicationConfig.getInstance().mIsPlaying = true;
        MyAdsManager.getInstance().HideBannerWhenPlaying();
    }

    /// <summary>
    /// Reopens the revive screen only if the player is still on it, which restarts its countdown
    /// and button reveal.
    /// </summary>
    public void OnSaveLifeFail()
    {
		m_WaitForSaveLife = false;

        if (m_UISecondChance.gameObject.activeSelf)
        {
            ShowSaveLife();
        }
    }

    /// <summary>
    /// Follows the life already taken by CheckToShowGameOver: the guide shows for 2 s, and after a
    /// 1 s delay the main panel returns and OnContinueGame resumes play with the current score.
    /// </summary>
    public void NextLife()
	{
        ShowGuide("Miss...Try again !", 2f, true);

        Sequence s = DOTween.Sequence();
        s.AppendInterval(1.0f);
        s.AppendCallback(()=> {
            m_WaitForSaveLife = false;

            m_UIGameOver.gameObject.SetActive(false);
            m_UISecondChance.gameObject.SetActive(false);

            m_UIMainGame.gameObject.SetActive(true);

            if (OnContinueGame != null)
            {
                OnContinueGame.Invoke(m_Score);
            }
        });

        s.Play();
    }

    #endregion region_SHOW_AND_SAVE_LIFE
    #region button functions

    public void OnClickRank() 
	{
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_JUMP_CLICK_RANK, string.Empty);
        }
        else
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_DROP_CLICK_RANK, string.Empty);
        }

        PopupLeaderBoard.CreateInstance().ShowRankCurrentMode();
	}

    public void OnClickMenu()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        // Menu and Back both end in DoGoHome.
        DoGoHome();
    }

    public void OnClickBack()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_JUMP_CLICK_BACK, string.Empty);
        }
        else
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_DROP_CLICK_BACK, string.Empty);
        }

        DoGoHome();
    }

    public void OnClickReplay()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_JUMP_CLICK_RETRY, string.Empty);
        }
        else
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_DROP_CLICK_RETRY, string.Empty);
        }

        DoRestartGame();
    }

    /// <summary>
    /// Credits only the base reward and removes the reward buttons; Back and Retry follow after 0.5
    /// s.
    /// </summary>
    public void OnClickClaimNormal()
    {
        GameConfig.ReceiveCoin(m_Reward);
        m_UIUserInfo.UpdateCoin(GameConfig.GetCoin(), true);

        if (m_CountReward > 0)
        {
            SoundManager.getInstance().PlaySound(SoundConfig.sfx_coin);
        }

        m_BtnClaimReward.gameObject.SetActive(false);
        m_BtnAdsX2.gameObject.SetActive(false);
        m_LbGameOver_Reward.gameObject.SetActive(false);

        Invoke("ShowGameOverBtnNoReward", 0.5f);
    }

    /// <summary>
    /// Starts the x2 video from the game-over screen. m_WaitForSaveLife is expected to be false
    /// here, so that OnWatchVideoSuccess takes the reward branch.
    /// </summary>
    public void OnClickShowAdsX2()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);

        MyPopup.getInstance().ShowPopupLoading("Waiting", false, 2f);
        // Only the extra coins are stored; the base reward is credited with them once the video
        // pays. With m_RewardX 2 and a reward of 370, m_RewardMore is 370 and the total is 740.
        m_RewardMore = (m_RewardX - 1) * m_Reward;

        if (m_RewardX > 2)
        {
            if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
            {
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_JUMP_CLICK_X4, string.Empty);
            }
            else
            {
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_DROP_CLICK_X4, string.Empty);
            }
        }
        else
        {
            if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
            {
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_JUMP_CLICK_X2, string.Empty);
            }
            else
            {
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_DROP_CLICK_X2, string.Empty);
            }
        }

        ShowRewardVideo();
    }

    /// <summary>
    /// Rival step from the average score: half the average, at least 50, then a random integer from
    /// 80 percent up to just below 120 percent of that. An average of 300 gives 150 and a step in
    /// 120..179; an average of 60 gives 30, raised to 50, then 40..59.
    /// </summary>
    public void RandomStepScore()
    {
        float averageScore = GameConfig.GetScoreAverage(ApplicationConfig.getInstance().m_GameMode);
        int step = 2;
        m_StepScore = (int)(averageScore / step);
        if (m_StepScore < 50)
        {
            m_StepScore = 50;
        }

        m_StepScore = UnityEngine.Random.Range((int)(m_StepScore * 0.8f), (int)(m_StepScore * 1.2f));
    }
    #endregion button functions
    #region region_COMPETITOR

    /// <summary>
    /// Runs 0.1 s after Start: the race loads after another 0.5 s, and the life icon, scaled to
    /// zero by ResetUI, waits 1 s, then pops to 1.4 and settles at 1.
    /// </summary>
    public void AnimStartGame()
    {
        m_UICompetitor.gameObject.SetActive(false);

        Invoke("LoadCompetitor", 0.5f);

        if (m_ImgLife != null)
        {
            Sequence s = DOTween.Sequence();

            s.AppendInterval(1f);

            s.Append(m_ImgLife.transform.DOScale(1.4f, 0.3f));
            s.Append(m_ImgLife.transform.DOScale(1f, 0.1f));
            s.Play();
        }
    }

    private void HideCompetitor()
    {
        m_UICompetitor.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the player's own card at score 0 and looks for the first rival right away.
    /// </summary>
    private void LoadCompetitor()
    {
        m_UICompetitor.gameObject.SetActive(true);
        int gameMode = ApplicationConfig.getInstance().m_GameMode;

        ObjRank myRank = RankManager.getInstance().GetMyRank(gameMode);
        m_You.AnimShow();
        m_You.UpdateUserInfo(myRank);
        m_You.UpdateScore(0, false);

        m_LbVS.gameObject.SetActive(false);

        CheckForNextCompetitor(0f);
    }

    /// <summary>
    /// Shows the next rival above the current score. Before asking, the player's rank entry and
    /// saved best are raised when this run has reached the entry's score. Without a rival the card
    /// is marked inactive and VS is hidden.
    /// </summary>
    private void NextCompetitor()
    {
        if (m_CurrentCompetitor != null)
        {
            int gameMode = ApplicationConfig.getInstance().m_GameMode;
            ObjRank myRank = RankManager.getInstance().GetMyRank(gameMode);

            if (myRank.m_Score <= m_Score)
            {
                GameConfig.SaveBestScore(m_Score, gameMode);

                myRank.m_Score = m_Score;
            }

            ObjRank competitor = RankManager.getInstance().getNextCompetitor(gameMode, m_Score, m_StepScore);
            if (competitor != null)
            {
                m_CurrentCompetitor.m_IsActive = true;
                m_CurrentCompetitor.UpdateUserInfo(competitor);
                m_CurrentCompetitor.AnimShow();
                m_LbVS.gameObject.SetActive(true);
            }
            else
            {
                m_CurrentCompetitor.m_IsActive = false;
                m_LbVS.gameObject.SetActive(false);
            }
        }
        else
        {
            m_LbVS.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called by RankManager once a RequestCompetitor call has loaded rivals; the rival is shown
    /// without delay.
    /// </summary>
    private void OnLoadCompetitorSuccess(int game_mode)
    {
        NextCompetitor();
    }

    /// <summary>
    /// Uses a rival that RankManager already holds, shown after the given delay. When none is left,
    /// it draws a new step and requests more, and the answer returns through
    /// OnLoadCompetitorSuccess.
    /// </summary>
    private void CheckForNextCompetitor(float delay)
    {
        int gameMode = ApplicationConfig.getInstance().m_GameMode;

        ObjRank competitor = RankManager.getInstance().getNextCompetitor(gameMode, m_Score, m_StepScore);
        if (competitor == null)
        {
            // request
            float averageScore = GameConfig.GetScoreAverage(gameMode);
            RandomStepScore();
            RankManager.getInstance().RequestCompetitor(m_Score, averageScore, m_StepScore, gameMode);
        }
        else
        {
            Invoke("NextCompetitor", delay);
        }
    }

    /// <summary>
    /// Updates the player's card. The first time the score passes the rival's, it marks the rival
    /// beaten, records its social ID for PostScore, saves a new best mid-run if reached, and
    /// fetches the next rival after 3 s. That mid-run save is why ResetInfo keeps the best from the
    /// start of the run.
    /// </summary>
    private void UpdateCompetitorScore(int score)
    {
        if (m_You == null)
        {
            return;
        }

        if (m_CurrentCompetitor == null)
        {
            return;
        }

        m_You.UpdateScore(score, true);

        if (score > m_CurrentCompetitor.m_RankInfo.m_Score)
        {
            if (m_CurrentCompetitor.m_IsDefeated == false)
            {
                m_CurrentCompetitor.AnimDefeated();

                if (m_CurrentCompetitor.m_RankInfo != null && m_CurrentCompetitor.m_RankInfo.m_UserInfo != null)
                {
                    m_ListDefeatedCompetitor.Add(m_CurrentCompetitor.m_RankInfo.m_UserInfo.m_FBID);
                }

                int gameMode = ApplicationConfig.getInstance().m_GameMode;
                if (score > GameConfig.GetBestScore(gameMode))
                {
                    GameConfig.SaveBestScore(score, gameMode);

                    if(RankManager.getInstance().m_MyRank[gameMode] != null)
                    {
                        RankManager.getInstance().m_MyRank[gameMode].m_Score = score;
                    }
                }

                CheckForNextCompetitor(3f);
            }
        }
    }

    #endregion region_COMPETITOR
    #region region_TRACKING
    /// <summary>
    /// Logs the run start with the player's coins, scores, retry and session counts, skin and mode,
    /// and records the mode as a user property.
    /// </summary>
    public void TrackingStart()
    {
        int gameMode = ApplicationConfig.getInstance().m_GameMode;

        MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_LAST_GAME_MODE, string.Empty + gameMode);

        List<Parameter> logProperty = new List<Parameter>();
        logProperty.Add(new Parameter("coin", GameConfig.GetCoin()));
        logProperty.Add(new Parameter("best_score", GameConfig.GetBestScore(gameMode)));
        logProperty.Add(new Parameter("average_score", GameConfig.GetScoreAverage(gameMode)));
        logProperty.Add(new Parameter("rescue_count", m_CountSaveLife));
        logProperty.Add(new Parameter("retry_count", GameTracking.getInstance().GetRetryCount()));
        logProperty.Add(new Parameter("game_mode", gameMode));
        logProperty.Add(new Parameter("skin", BallSkinManager.GetCurrentSkin()));
        logProperty.Add(new Parameter("session_count", GameConfig.GetCountSession()));
        logProperty.Add(new Parameter("game_over_per_session", GameTracking.getInstance().GetCountGameOverPersession()));

        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_START, logProperty.ToArray());
    }

    /// <summary>
    /// Counts the game over before logging, so the logged per-session count includes this run. The
    /// generic event is always sent; the per-mode event and score properties are sent only for the
    /// jump, drop and shoot modes.
    /// </summary>
    public void TrackingGameOver()
    {
        int gameMode = ApplicationConfig.getInstance().m_GameMode;
        GameConfig.CountGameOver(gameMode);
        GameTracking.getInstance().CountGameOverPersession();

        MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_CURRENT_COIN, string.Empty + GameConfig.GetCoin());
        MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_CURRENT_SKIN, BallSkinManager.GetCurrentSkin());
        MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_SESSION_COUNT, string.Empty + GameConfig.GetCountSession());
        MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_LAST_GAME_MODE, string.Empty + gameMode);

        List<Parameter> logProperty = new List<Parameter>();
        logProperty.Add(new Parameter("coin", GameConfig.GetCoin()));
        logProperty.Add(new Parameter("best_score", GameConfig.GetBestScore(gameMode)));
        logProperty.Add(new Parameter("average_score", GameConfig.GetScoreAverage(gameMode)));
        logProperty.Add(new Parameter("score", m_Score));
        logProperty.Add(new Parameter("rescue_count", m_CountSaveLife));
        logProperty.Add(new Parameter("retry_count", GameTracking.getInstance().GetRetryCount()));
        logProperty.Add(new Parameter("game_mode", gameMode));
        logProperty.Add(new Parameter("skin", BallSkinManager.GetCurrentSkin()));
        logProperty.Add(new Parameter("session_count", GameConfig.GetCountSession()));
        logProperty.Add(new Parameter("game_over_per_session", GameTracking.getInstance().GetCountGameOverPersession()));
        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER, logProperty.ToArray());

        if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_JUMP, logProperty.ToArray());

            MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_SCORE_AVERAGE_JUMP, string.Empty + GameConfig.GetScoreAverage(GameConfig.MODE_JUMP));
            MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_SCORE_BEST_JUMP, string.Empty + GameConfig.GetBestScore(GameConfig.MODE_JUMP));
            MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_SCORE_LAST_JUMP, string.Empty + m_Score);
        }
        else if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_DROP)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_DROP, logProperty.ToArray());

            MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_SCORE_AVERAGE_DROP, string.Empty + GameConfig.GetScoreAverage(GameConfig.MODE_DROP));
            MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_SCORE_BEST_DROP, string.Empty + GameConfig.GetBestScore(GameConfig.MODE_DROP));
            MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_SCORE_LAST_DROP, string.Empty + m_Score);
        }
        else if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_SHOOT)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_GAME_OVER_SHOOT, logProperty.ToArray());

            MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_SCORE_AVERAGE_SHOOT, string.Empty + GameConfig.GetScoreAverage(GameConfig.MODE_SHOOT));
            MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_SCORE_BEST_SHOOT, string.Empty + GameConfig.GetBestScore(GameConfig.MODE_SHOOT));
            MyFirebase.getInstance().SetUserProperty(MyFirebase.UserProperty.PROPERTY_SCORE_LAST_SHOOT, string.Empty + m_Score);
        }
    }

    /// <summary>
    /// Logs that the revive screen appeared, with the revives used so far, which is 0 whenever
    /// CanSaveLife allowed the screen.
    /// </summary>
    public void TrackingSaveMe()
    {
        if (ApplicationConfig.getInstance().m_GameMode == GameConfig.MODE_JUMP)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_JUMP_SHOW, "rescue_count", m_CountSaveLife);
        }
        else
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SAVE_ME_DROP_SHOW, "rescue_count", m_CountSaveLife);
        }
    }
    #endregion region_TRACKING
}

/*
 * Runs the jump game mode. Taps make the ball jump, and each dunk reported by DunkHitListener goes
 * through OnDunkHitted into DoGetScore. DoGetScore adds the points, flips the side, spawns the
 * next basket board and restarts a per-basket countdown. After the first point, an empty countdown
 * calls CheckGameOver, which stops play and enables this object's trigger collider. The ball
 * touching that trigger, or a 5 second fallback, then runs ForceTimeOut, which hands over to the
 * game over UI. The flags m_CanPlay and m_CanCountTime, plus the ball's m_CanControll, are the
 * shared state that scoring, continuing and timing out switch on and off.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneModeJump : MyScene
{
    [Header("Game Object")]
    private GameObject m_PrefabsBasketBoard;
    private BallController m_BallController;
    /// <summary>
    /// The basket currently in play. Start falls back to the object tagged BasketBoard when this is
    /// unset, and each score replaces it with a new instance.
    /// </summary>
    public DunkManager m_CurrentBasket;
    public GameObject m_LeftWall, m_RightWall, m_Ground, m_Top;
    /// <summary>
    /// Trigger on this object, kept disabled except between CheckGameOver and the ball reaching it,
    /// so OnTriggerStay2D only acts while a time-out is pending.
    /// </summary>
    private BoxCollider2D m_ColliderCheckGameOver;

    [Header("Main Game UI")]
    public MainGameUI m_MainGameUI;
    public SplashEffect m_SplashEffect;

    [Header("Game Info")]
    private float m_Time;
    private int m_Score; //score
    private int m_CountDunk; //count number dunk
    private int m_PerfectCount; //dunk in a line
    private bool m_CanPlay, m_CanCountTime;
    /// <summary>
    /// Side of the next basket. ChangeDirect negates it on every score, and NextBasketBoard
    /// multiplies the basket's x position by it and mirrors the board when it equals MOVE_LEFT.
    /// </summary>
    private int m_Direct = BallController.MOVE_RIGHT;
    public DunkHitListener m_DunkHitListener;
    /// <summary>
    /// Horizontal distance of a basket from the centre; SetupScreenAndCamera sets it to half the
    /// visible width minus 1.
    /// </summary>
    private float m_Dunk_PosX = 5;
    public FitCamera m_FitCamera;
    public CameraControl m_CameraShake;
    /// <summary>
    /// Both are overwritten from the camera in SetupScreenAndCamera, so inspector values only last
    /// until Start runs.
    /// </summary>
    public float m_Height = 10;
    public float m_Width = 10;

    [Header("Effect")]
    public ParticleSystem mCongratsEffect;

    //====================
    // INIT DATA
    //====================
    public void Start()
    {
        base.Start();
        ApplicationConfig.getInstance().m_GameMode = GameConfig.MODE_JUMP;
        LoadPrefabs();
        SetupScreenAndCamera();

        m_CanPlay = false;
        m_CanCountTime = false;
        // Play opens 0.05 s later in EnableCanPlayGame; ResetGameData below also clears m_CanPlay,
        // but it runs before this Invoke fires, so play still opens.
        Invoke("EnableCanPlayGame", 0.05f);

        m_BallController = FindObjectOfType<BallController>();
        m_BallController.LoadBallShadow();
        m_BallController.DoJumpUp(0.1f);

        m_MainGameUI.ShowGuide("TAP TO DUNK", 0f, true);

        if (m_CurrentBasket == null)
        {
            // Fallback lookup by tag; GetComponent on a missing tagged object would throw, so the
            // scene needs one tagged BasketBoard when the field is empty.
            m_CurrentBasket = GameObject.FindGameObjectWithTag(GameTags.BasketBoard).GetComponent<DunkManager>();
        }
        m_CurrentBasket.SetBall(m_BallController);

        //init game
        ResetGameData();
        UpdateScore(0);

        if (m_DunkHitListener == null)
        {
            m_DunkHitListener = GameObject.FindGameObjectWithTag(GameTags.DunkHitListener).GetComponent<DunkHitListener>();
        }
        // Dunks detected by the listener are routed to OnDunkHitted, which turns ball speed into
        // points and calls DoGetScore.
        m_DunkHitListener.OnDunkHitted = OnDunkHitted;

        m_MainGameUI.m_OnTouchScreen = OnTouchScreen;
        m_MainGameUI.OnContinueGame = OnContinueGame;

        // The collider on this same object stays disabled until CheckGameOver needs it.
        m_ColliderCheckGameOver = GetComponent<BoxCollider2D>();
        m_ColliderCheckGameOver.enabled = false;
    }

    private void LoadPrefabs()
    {
        m_PrefabsBasketBoard = Resources.Load<GameObject>("Prefabs/GamePlay/BasketBoard");
    }

    private void EnableCanPlayGame()
    {
        m_CanPlay = true;
    }

    private void OnTouchScreen()
    {
        DoJump();
    }

    private void DoJump()
    {
        // Taps before the 0.05 s start delay, or after a time-out has cleared m_CanPlay, are
        // ignored.
        if (m_CanPlay && m_BallController != null)
        {
            m_BallController.DoJump();
        }
    }

    //=====================
    // GAME LOGIC
    //=====================

    private void ResetGameData()
    {
        // m_CountDunk is not reset here, so the basket-variation counter carries across restarts.
        m_Score = 0;
        m_PerfectCount = 0;
        m_Direct = BallController.MOVE_RIGHT;
        // Play opens from the caller: Start's short delay, or RestartGame.
        m_CanPlay = false;

        // The timer refills to full, but it only ticks again once m_CanCountTime is set and the
        // score is above zero.
        m_Time = GameConfig.TIME_FOR_JUMP;
        UpdateScore(0);
    }

    private void SetupScreenAndCamera()
    {
        m_FitCamera.SetupScreenAndCamera(10f);
        // Example: with 12 units visible horizontally, baskets sit 5 units from the centre, one
        // unit in from each edge.
        m_Dunk_PosX = (m_FitCamera.widthToBeSeen / 2) - 1;
        m_Height = m_FitCamera.heightToBeSeen;
        m_Width = m_FitCamera.widthToBeSeen;
        // Walls go one unit outside each visible edge, and the top marker goes at the visible
        // height.
        m_LeftWall.transform.position = new Vector3(-m_FitCamera.widthToBeSeen / 2 - 1, 0, 0);
        m_RightWall.transform.position = new Vector3(m_FitCamera.widthToBeSeen / 2 + 1, 0, 0);
        m_Top.transform.position = new Vector3(0, m_Height, 0);
    }

    private void Update()
    {
        UpdateTimer();
    }

    private void UpdateTimer()
    {
        // The countdown runs only while playing, only after StartCountTime or a score has set
        // m_CanCountTime, and only once at least one point is scored, so the first basket has no
        // time limit.
        if (!m_CanPlay) return;
        if (!m_CanCountTime) return;
        if (m_Score <= 0) return;

        m_Time -= Time.deltaTime;
        if (m_Time <= 0)
        {
            // Clamped at zero for the UI. Once CheckGameOver clears m_CanPlay, later frames return
            // early, so it is not called again.
            m_Time = 0;
            CheckGameOver();
        }
        m_MainGameUI.UpdateTimer(m_Time, GameConfig.TIME_FOR_JUMP);
    }

    public void StartGame()
    {
        // Takes over the side the ball is currently heading to.
        m_Direct = m_BallController.m_Direct;
        m_Score = 0;
        UpdateScore(0);

        // m_Score is zero here, so the timer set by StartCountTime will not tick until the first
        // score.
        StartCountTime();
    }

    public void RestartGame()
    {
        m_MainGameUI.ResetUI();
        ResetGameData();
        UpdateScore(0);

        // Unlike Start, a restart opens play at once without the short delay.
        m_CanPlay = true;
    }

    //=====================
    // CALLBACK
    //=====================

    public void CheckGameOver()
    {
        // The guard makes repeated calls no-ops until something reopens play.
        if (!m_CanPlay) return;
        m_CanPlay = false;
        m_BallController.m_CanControll = false;

        m_MainGameUI.ShowGuide("TIME OUT", 0, true);
        // If the ball rests in the trigger, OnTriggerStay2D brings the time-out forward to 0.2 s;
        // otherwise it fires after 5 s. CancelInvoke first keeps a single pending ForceTimeOut.
        m_ColliderCheckGameOver.enabled = true;
        CancelInvoke("ForceTimeOut");
        Invoke("ForceTimeOut", 5f);
    }

    public void NextBasketBoard()
    {
        m_CurrentBasket = Instantiate(m_PrefabsBasketBoard).GetComponent<DunkManager>();
        if (m_Direct == BallController.MOVE_LEFT)
        {
            // A negative x scale mirrors the board for the left side.
            m_CurrentBasket.transform.localScale = new Vector3(-1, 1, 1);
        }
        m_CurrentBasket.m_DunkHitListener = m_DunkHitListener;

        m_BallController.m_Direct = m_Direct;

        float height = 65;
        float amplitude = 0;
        float rotate = 0;
        bool isHorizol = true;

        // height is a percentage of m_Width. The int Random.Range excludes its upper bound, so the
        // first 14 points give 75 to 84, then 85 to 104, then 85 to 119.
        if (m_Score < 15)
        {
            height = Random.Range(75, 85);
        }
        else if (m_Score < 30)
        {
            height = Random.Range(85, 105);
        }
        else
        {
            height = Random.Range(85, 120);
        }

        // m_CountDunk counts baskets since the last varied one. From 15 points, once it reaches a
        // random threshold of 2 to 5, the basket is pulled inward by 0.5 to 2.5 units and the
        // counter restarts. That basket is also tilted by -20 to 19 degrees when the counter is at
        // least 3, and from 30 points it stands vertical with a 1 in 3 chance (Random.Range(1, 4)
        // gives 1, 2 or 3).
        m_CountDunk++;
        if (m_Score >= 15)
        {
            if (m_CountDunk >= Random.Range(2, 6))
            {
                if (m_CountDunk >= 3)
                {
                    rotate = Random.Range(-20, 20);
                }

                if (m_Score >= 30)
                {
                    if (Random.Range(1, 4) >= 3)
                    {
                        isHorizol = false; //dunk doc
                    }
                }
                amplitude = Random.Range(0.5f, 2.5f);
                m_CountDunk = 0;
            }
        }

        // Example: m_Direct -1, m_Dunk_PosX 5, amplitude 1, m_Width 10 and height 90 give (-4, 9,
        // 0).
        Vector3 pos = new Vector3(m_Direct * (m_Dunk_PosX - amplitude), m_Width * (height / 100f), 0);
        m_CurrentBasket.SetPositionInfo(m_Direct, pos, isHorizol, rotate);

        m_CurrentBasket.SetBall(m_BallController);
        m_CurrentBasket.Show();

        // Every new basket restarts the countdown at full time.
        StartCountTime();
    }

    public void DoGetScore(int score)
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_score);

        m_MainGameUI.HideGuide(true);

        // The total is raised before UpdateScore so the UI shows the new total along with this
        // dunk's bonus.
        m_Score += score;
        UpdateScore(score);

        // A score reopens everything a time-out closes and disables the trigger, so a dunk landing
        // during the pending time-out cancels the game over.
        m_CanCountTime = true;
        m_CanPlay = true;
        m_BallController.m_CanControll = true;
        if (m_ColliderCheckGameOver.enabled)
        {
            m_ColliderCheckGameOver.enabled = false;
        }

        // The direction flips before NextBasketBoard reads it, so baskets alternate sides.
        ChangeDirect();
        NextBasketBoard();

        CancelInvoke("ForceTimeOut");
    }

    private void ChangeDirect()
    {
        m_Direct = -m_Direct;
    }

    public void UpdateScore(int scoreBonus)
    {
        m_MainGameUI.UpdateScore(m_Score, scoreBonus);
    }

    public void StartCountTime()
    {
        m_Time = GameConfig.TIME_FOR_JUMP;
        m_CanCountTime = true;
        UpdateTimer();
    }

    public void ShowCongrats(Vector3 pos)
    {
        if (mCongratsEffect != null)
        {
            // Only x follows the dunk; the effect keeps its own y and z.
            Vector3 tempPos = mCongratsEffect.transform.position;
            tempPos.x = pos.x;
            mCongratsEffect.transform.position = tempPos;
            mCongratsEffect.Play();
        }
    }

    //==============
    // CALLBACK
    //==============
    public void OnDunkHitted(float ballSpeed)
    {
        // GetScoreFromSpeed maps the ball speed to points. A result of 2 or more is a combo dunk;
        // anything lower ends the streak.
        int score = GameConfig.GetScoreFromSpeed(ballSpeed);

        // oldCombo is read before CountCombo so the congrats effect plays only on the dunk that
        // first lifts the combo to 3.
        if (score >= 2)
        {
            //count combo
            int oldCombo = m_BallController.m_CountCombo;
            if (m_BallController != null)
            {
                m_BallController.CountCombo();
            }

            Color splashColor = Color.white;
            // From a combo of 3 on, each combo dunk shakes the camera, colours the splash with the
            // ball skin, fires a bolt from the ground under the ball and turns on night mode.
            if (m_BallController.m_CountCombo >= 3)
            {
                m_CameraShake.Shake(1.2f, 4, 20);
                splashColor = m_BallController.m_SkinColor;

                Vector3 startPos = m_Ground.transform.position;
                startPos.x = m_BallController.transform.position.x;
                m_BallController.m_BallEffect.StartBoltEffect(startPos);

                m_SplashEffect.StartNightMode();

                if (oldCombo < 3)
                {
                    ShowCongrats(startPos);
                }
            }
            m_SplashEffect.StartEffect(splashColor);

            //sound
            SoundManager.getInstance().PlaySound(SoundConfig.sfx_score_combo);

            // Streak bonus: the first combo dunk adds nothing; afterwards the streak length is
            // added. Example: the third in a row with base 2 scores 2 + 3 = 5.
            m_PerfectCount += 1;
            if (m_PerfectCount >= 2)
            {
                score += m_PerfectCount;
            }
        }
        else
        {
            // The UI is told about an ended combo only if a streak existed; then counters reset
            // and night mode stops.
            if (m_PerfectCount > 0)
            {
                m_MainGameUI.CountCombo();
            }
            m_PerfectCount = 0;
            m_BallController.ResetCombo();

            m_SplashEffect.StopNightMode();
        }

        m_MainGameUI.ShowPerfectCount(m_PerfectCount);

        DoGetScore(score);
    }

    //when user watch ads and continue play
    public void OnContinueGame(int saveLifeCount)
    {
        // Continuing restores play and control but leaves m_CanCountTime off, so the countdown,
        // drawn full, resumes only after the next score.
        m_CanPlay = true;
        m_BallController.m_CanControll = true;

        m_MainGameUI.UpdateTimer(GameConfig.TIME_FOR_JUMP, GameConfig.TIME_FOR_JUMP);
        m_CanCountTime = false;
        m_MainGameUI.HideGuide(true);

        // Cancels any pending time-out so it cannot end the continued game.
        CancelInvoke("ForceTimeOut");
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        // Ignored while the main game UI is hidden.
        if (!m_MainGameUI.m_UIMainGame.activeSelf) return;

        // Only acts while a time-out is pending (play and control both off) and the colliding
        // object is the ball. Disabling the trigger makes the 0.2 s reschedule happen once.
        if (!m_CanPlay && !m_BallController.m_CanControll &&
            collision.gameObject.CompareTag(GameTags.Ball))
        {
            CancelInvoke("ForceTimeOut");
            Invoke("ForceTimeOut", 0.2f);
            m_ColliderCheckGameOver.enabled = false;
        }
    }

    private void ForceTimeOut()
    {
        // Bails out if the UI is hidden or control was given back by a score or continue, so a
        // stale invoke does not end a running game.
        if (!m_MainGameUI.m_UIMainGame.activeSelf) return;
        if (m_BallController.m_CanControll) return;

        m_CanPlay = false;

        //reset combo
        m_BallController.ResetCombo();
        // The perfect counter shown in the UI is zeroed, but m_PerfectCount itself is only cleared
        // by a low-scoring dunk or a reset.
        m_MainGameUI.ShowPerfectCount(0);

        m_MainGameUI.CheckToShowGameOver();
    }
}

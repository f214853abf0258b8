/*
 * Runs an endless "draw to dunk" mode: the player draws a line with limited ink, the ball rolls
 * along it into a basket placed below and to one side, and each dunk spawns the next basket
 * further down on the opposite side. Start sizes the walls and bounds to the camera, shuffles the
 * basket prefabs, and wires callbacks from the drawing component, bounce detectors, dunk listener
 * and UI. Drawing events drive the ink slider and the shot: OnDrawEnd hides the current basket and
 * wakes the target. OnDunkHitted scores from the ink left, and a trigger collider kept below the
 * target, plus timed Invoke calls, end the run.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SceneModeDunkLineEndless : MyScene
{
    [Header("Drawing")]
    public Slider mSliderInk;
    public Text mLbInkPercent;
    public Text mLbInkPerfect;
    public Text mLbInkGood;
    public Image mSliderInkProgress;
    /// <summary>
    /// Source of OnDrawStart, OnDrawLine and OnDrawEnd; its canDraw flag is switched together with
    /// m_CanPlay.
    /// </summary>
    public DrawingPhysics2D mDrawPhysics2D;
    /// <summary>
    /// Prefab for the next target basket. It is replaced on every NextBasketBoard, and
    /// OnContinueGame reuses it to rebuild the target.
    /// </summary>
    public BasketDunkLine mPrefBasket;

    [Header("Prefabs")]
    public BasketDunkLine mPrefabTestBasket;
    public List<BasketDunkLine> mListPrefBasketSpecial = new List<BasketDunkLine>();
    public List<BasketDunkLine> mListPrefBasket = new List<BasketDunkLine>();
    public List<OrbitanController> mListPrefOrbitans = new List<OrbitanController>();
    public LifeController mPrefLife;

    private BallController m_BallController;
    /// <summary>
    /// Basket the ball starts from. It is destroyed and replaced by the target in
    /// ChangeCurrentBasket.
    /// </summary>
    public BasketDunkLine m_CurrentBasket;
    public BasketDunkLine m_TargetBasket;

    /// <summary>
    /// +1 or -1 side multiplier for the next basket's X. DoGetScore flips it before each new
    /// basket, so baskets alternate sides.
    /// </summary>
    private int m_Direct = BallController.MOVE_RIGHT;
    /// <summary>
    /// Recomputed in SetupScreenAndCamera as half the visible width minus one unit.
    /// </summary>
    private float m_Dunk_PosX = 5f;
    public float m_Height = 10f;
    public float m_Width = 10f;
    [Header("Game Info")]
    public float mBasketDistanceY = 7.0f;
    /// <summary>
    /// Inset from m_Dunk_PosX toward the centre for the basket's X position.
    /// </summary>
    public float mBasketPosX = 2.0f;
    public GameObject mBasketRig;
    public PreDrawShootPath mPreDraw;
    public GameMsgController mMsgController;

    public Color mColorMsgBounce;
    public Color mColorMsgPEFECT;
    public Color mColorMsgScore;

    public GameObject m_BoundLeft;
    public GameObject m_BoundRight;
    public GameObject m_LeftWall;
    public GameObject m_RightWall;
    public GameObject m_Ground;
    public GameObject m_Top;
    /// <summary>
    /// Trigger on this object. NextBasketBoard keeps it 10 units below the target basket, and
    /// entering it with the ball ends the run.
    /// </summary>
    private BoxCollider2D m_ColliderCheckGameOver;

    [Header("Main Game UI")]
    public MainGameUI m_MainGameUI;
    public SplashEffect m_SplashEffect;
    private float m_Time = 0;
    private int m_Score = 0;

    private int m_BounceCount = 0;
    private bool m_CollideWithEdge = false;

    private int m_CountDunk = 0;
    /// <summary>
    /// Index into the shuffled mListPrefBasket. -1 means nothing has been picked since the last
    /// shuffle.
    /// </summary>
    private int mBasketID;
    /// <summary>
    /// Consecutive dunks with at least 66% ink left. It raises the bonus and resets on any weaker
    /// dunk.
    /// </summary>
    private int m_PerfectCount = 0;
    private bool m_CanPlay = false;

    public float m_TargetPosY = 0f;
    public BounceDetector m_BounceLeft;
    public BounceDetector m_BouceRight;
    public DunkHitListener m_DunkHitListener;
    public FitCamera m_FitCamera;
    public CameraControl m_CameraShake;
    public MyCamera2DFollow m_FollowCamera;
    public ParticleSystem m_PrefBounceEffect;

    public void Start()
    {
        base.Start();

        ApplicationConfig.getInstance().m_GameMode = GameConfig.MODE_DRAW;

        m_ColliderCheckGameOver = GetComponent<BoxCollider2D>();

        m_BouceRight.m_OnBounce = OnBounce;
        m_BounceLeft.m_OnBounce = OnBounce;

        LoadPrefabs();
        SetupScreenAndCamera();

        // This must follow SetupScreenAndCamera, because that is where m_Width is taken from the
        // camera.
        mPreDraw.mBoundLeft = -this.m_Width / 2f;
        mPreDraw.mBoundRight = this.m_Width / 2f;

        DisableCanPlayGame();
        ResetGameData();
        // Shuffles the prefab list and sets mBasketID to -1, so the first NextBasketBoard uses
        // index 0.
        ResetListBasket();

        UpdateScore(0);

        if (m_DunkHitListener == null)
        {
            m_DunkHitListener =
                GameObject.FindGameObjectWithTag(GameTags.DunkHitListener)
                    .GetComponent<DunkHitListener>();
        }

        m_DunkHitListener.OnDunkHitted = OnDunkHitted;

        m_MainGameUI.m_OnTouchScreen = OnTouchScreen;
        m_MainGameUI.OnContinueGame = OnContinueGame;
        m_BallController = FindObjectOfType<BallController>();
        m_BallController.LoadBallShadow();
        m_BallController.DoJumpUp(0.1f);

        // The current basket here is the one already placed in the scene. Its Y becomes the
        // reference for the first target.
        m_CurrentBasket.SetBall(m_BallController);
        m_CurrentBasket.SetCurrentBasket(true);
        m_TargetPosY = m_CurrentBasket.transform.position.y;

        // Any target basket placed in the scene is discarded, and NextBasketBoard builds a fresh
        // one relative to the current basket.
        if (m_TargetBasket != null)
        {
            Destroy(m_TargetBasket.gameObject);
        }

        NextBasketBoard();

        // init huong dan
        if (!ApplicationConfig.getInstance().m_IsTutorial)
        {
            m_MainGameUI.ShowGuide("DRAW TO DUNK", 0f, true);
        }

        // Re-enables play shortly after startup, since Start first disables and then resets play
        // state.
        Invoke("EnableCanPlayGame", 0.05f);

        ShowGuide();

        mDrawPhysics2D.OnDrawEnd += OnDrawEnd;
        mDrawPhysics2D.OnDrawLine += OnDrawLine;
        mDrawPhysics2D.OnDrawStart += OnDrawStart;

        mDrawPhysics2D.startColor = m_BallController.m_SkinColor;
        mDrawPhysics2D.endColor = m_BallController.m_SkinColor;
        mDrawPhysics2D.startColor.a = 1f;
        mDrawPhysics2D.endColor.a = 1f;

        Color colorSliderInk = m_BallController.m_SkinColor;
        colorSliderInk.a = 1f;
        mSliderInkProgress.color = colorSliderInk;
    }

    private void OnEnable()
    {
        // NotificationCenter calls OnLifeTrigger by this name, so a renamed method stops receiving
        // life pickups.
        NotificationCenter.DefaultCenter.AddObserver(this, "OnLifeTrigger");
    }

    private void OnDisable()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnLifeTrigger");
    }

    #region Load Resources

    /// <summary>
    /// Fills the prefab lists from Resources on every Start, replacing anything assigned in the
    /// inspector. The first loaded basket becomes the default mPrefBasket.
    /// </summary>
    private void LoadPrefabs()
    {
        mListPrefBasketSpecial.Clear();
        mListPrefBasketSpecial.AddRange(
            Resources.LoadAll<BasketDunkLine>(
                "Prefabs/GamePlay/DunkLine/Basket"));
        mListPrefBasket.Clear();
        mListPrefBasket.AddRange(Resources.LoadAll<BasketDunkLine>(
            "Prefabs/GamePlay/DunkLine/Basket"));
        mListPrefOrbitans.Clear();
        mListPrefOrbitans.AddRange(
            Resources.LoadAll<OrbitanController>(
                "Prefabs/GamePlay/DunkLine/OrbitanController"));

        if (mListPrefBasket.Count > 0)
        {
            mPrefBasket = mListPrefBasket[0];
        }
    }

    #endregion

    #region Load Basket, Orbitan

    private OrbitanController GetRandomOrbitan()
    {
        // Random.Range with int arguments excludes the upper bound. With an empty list it returns
        // 0, which fails the bounds check.
        int id = UnityEngine.Random.Range(0, mListPrefOrbitans.Count);
        if (id < mListPrefOrbitans.Count)
        {
            return mListPrefOrbitans[id];
        }

        return null;
    }

    private BasketDunkLine GetRandomBasketSpecial()
    {
        int id = UnityEngine.Random.Range(0, mListPrefBasketSpecial.Count);
        if (id < mListPrefBasketSpecial.Count)
        {
            return mListPrefBasketSpecial[id];
        }

        return mPrefBasket;
    }

    private BasketDunkLine GetRandomBasket()
    {
        int id = UnityEngine.Random.Range(0, mListPrefBasket.Count);
        if (id < mListPrefBasket.Count)
        {
            return mListPrefBasket[id];
        }

        return mPrefBasket;
    }

    /// <summary>
    /// Walks the shuffled list in order and reshuffles when the index passes the end. Example with
    /// 3 prefabs: indices 0, 1, 2 are used; at 3 the list is reshuffled, the index becomes -1 and
    /// is clamped to 0. It returns null only when the list is empty.
    /// </summary>
    private BasketDunkLine GetCurrentBasketPrefab()
    {
        if (mBasketID >= mListPrefBasket.Count)
        {
            ResetListBasket();
        }

        if (mBasketID >= mListPrefBasket.Count)
        {
            return null;
        }

        if (mBasketID < 0)
        {
            mBasketID = 0;
        }

        return mListPrefBasket[mBasketID];
    }

    /// <summary>
    /// Fisher–Yates shuffle. Each slot i swaps with a random slot from i to the end, inclusive.
    /// </summary>
    private void ResetListBasket()
    {
        mBasketID = -1;

        for (int i = 0; i < mListPrefBasket.Count; i++)
        {
            BasketDunkLine temp = mListPrefBasket[i];
            int j = UnityEngine.Random.Range(i, mListPrefBasket.Count);

            mListPrefBasket[i] = mListPrefBasket[j];
            mListPrefBasket[j] = temp;
        }
    }
    #endregion

    #region game play

    private void EnableCanPlayGame()
    {
        m_CanPlay = true;
        mDrawPhysics2D.canDraw = true;
    }

    private void DisableCanPlayGame()
    {
        m_CanPlay = false;
        mDrawPhysics2D.canDraw = false;
    }

    private void OnTouchScreen()
    {
    }

    private void DoJump()
    {
        if (m_CanPlay && m_BallController != null)
        {
            m_BallController.DoJump();
        }
    }

    private void ResetGameData()
    {
        mBasketID = -1;
        m_Score = 0;
        m_PerfectCount = 0;
        m_Direct = BallController.MOVE_RIGHT;
        EnableCanPlayGame();
        // The timer is set here, but nothing shown reads it.
        m_Time = GameConfig.TIME_FOR_JUMP;

        UpdateScore(0);
    }

    private void SetupScreenAndCamera()
    {
        // The 12f is passed to FitCamera, and the visible width and height are then read back from
        // it.
        m_FitCamera.SetupScreenAndCamera(12f);

        // Example: a visible width of 12 gives a dunk X of 5. NextBasketBoard subtracts
        // mBasketPosX (2), which puts baskets at X = ±3.
        m_Dunk_PosX = m_FitCamera.widthToBeSeen / 2f - 1f;

        m_Height = m_FitCamera.heightToBeSeen;
        m_Width = m_FitCamera.widthToBeSeen;

        // The walls sit one unit outside the visible edges, while the bounds sit exactly on them.
        m_LeftWall.transform.position =
            new Vector3(-m_FitCamera.widthToBeSeen / 2 - 1f, 0f, 0f);
        m_RightWall.transform.position =
            new Vector3(m_FitCamera.widthToBeSeen / 2 + 1f, 0f, 0f);
        m_BoundLeft.transform.position =
            new Vector3(-m_FitCamera.widthToBeSeen / 2, 0f, 0f);
        m_BoundRight.transform.position =
            new Vector3(m_FitCamera.widthToBeSeen / 2, 0f, 0f);
        m_Top.transform.position =
            new Vector3(0f, m_FitCamera.heightToBeSeen, 0f);
    }

    private void Update()
    {
    }

    public void StartGame()
    {
        m_Direct = m_BallController.m_Direct;
        m_Score = 0;
        UpdateScore(0);
    }

    public void RestartGame()
    {
        m_MainGameUI.ResetUI();
        ResetGameData();

        UpdateScore(0);
        EnableCanPlayGame();
    }

    /// <summary>
    /// Promotes the target basket to current after a dunk. The old current basket is destroyed, and
    /// the new one is unparented from mBasketRig so later rig moves don't affect it. Its orbitan is
    /// hidden and children named "trap" are destroyed so they don't trouble the next shot.
    /// </summary>
    public void ChangeCurrentBasket()
    {
        Destroy(m_CurrentBasket.gameObject);
        m_CurrentBasket = m_TargetBasket;
        m_CurrentBasket.SetCurrentBasket(true);
        m_CurrentBasket.name = "BasketBoard_Current";
        m_CurrentBasket.transform.SetParent(null);
        m_CurrentBasket.m_HasBall = true;

        if (m_BallController.m_BallEffect.m_BoltJump != null)
        {
            m_BallController.m_BallEffect.m_BoltJump.EndObject =
                m_CurrentBasket.gameObject;
        }

        if (m_CurrentBasket.
            GetComponentInChildren<OrbitanController>() !=
            null)
        {
            m_CurrentBasket.
                GetComponentInChildren<OrbitanController>().
                AnimHide();
        }

        Transform[] children = m_CurrentBasket.
            GetComponentsInChildren<Transform>();
        foreach (Transform child in children)
        {
            if (child.gameObject.name.Equals("trap"))
            {
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Builds the next target basket relative to m_CurrentBasket, so the current basket must
    /// already be the one the ball rests in. It also resets the ink to 100%, clears drawn lines,
    /// and moves the game-over trigger and side bounds down to the new level.
    /// </summary>
    public void NextBasketBoard()
    {
        // Passing 0 used ink sets the slider to 100% and highlights the Perfect label.
        OnDrawLine(0f);
        mDrawPhysics2D.canDraw = true;
        mDrawPhysics2D.ClearLines();

        mSliderInk.gameObject.SetActive(false);
        m_FollowCamera.m_Offset =
            new Vector3(0f, -m_FitCamera.heightToBeSeen * 2f / 3f, 0f);
        m_FollowCamera.StartFollow(m_BallController.transform);

        OrbitanController prefOrbitan = null;

        float nextPosY = mBasketDistanceY;
        float nextPosX;
        float deltaRotation;


        // Advances before fetching, so after a reset to -1 the first basket used is index 0.
        mBasketID++;

        mPrefBasket = GetCurrentBasketPrefab();

        nextPosY = mBasketDistanceY;
        deltaRotation = 0;

        if (mPrefabTestBasket != null)
        {
            mPrefBasket = mPrefabTestBasket;
        }

        nextPosX = mBasketPosX;

        m_TargetBasket = Instantiate(mPrefBasket.gameObject).GetComponent<BasketDunkLine>();
        m_TargetBasket.SetCurrentBasket(false);
        m_TargetBasket.name = "BasketBoard_Target";
        m_TargetBasket.m_IsActive = true;
        Vector3 scaleB = mPrefBasket.transform.localScale;
        // Baskets on the left are mirrored on X so they face the ball.
        if (m_Direct == BallController.MOVE_LEFT)
        {
            m_TargetBasket.transform.localScale = new Vector3(-scaleB.x,
                scaleB.y, scaleB.z);
        }

        m_TargetBasket.m_DunkHitListener = m_DunkHitListener;

        m_BallController.m_Direct = m_Direct;

        // Example: a current basket at Y = 0 with mBasketDistanceY 7 gives a target at Y = -7. The
        // game-over trigger then sits at -17.
        m_TargetPosY = m_CurrentBasket.transform.position.y - nextPosY;

        transform.position = new Vector3(0f, m_TargetPosY - 10f, 0f);
        m_BoundLeft.transform.position = new Vector3(
            m_BoundLeft.transform.position.x,
            m_TargetPosY,
            0f);
        m_BoundRight.transform.position = new Vector3(
            m_BoundRight.transform.position.x,
            m_TargetPosY,
            0f);
        m_BounceLeft.transform.position = new Vector3(
            m_BounceLeft.transform.position.x,
            m_TargetPosY,
            0f);
        m_BouceRight.transform.position = new Vector3(
            m_BouceRight.transform.position.x,
            m_TargetPosY,
            0f);

        // m_Direct picks the side. MOVE_LEFT gives the negative X of the same offset.
        Vector3 pos = new Vector3(m_Direct * (m_Dunk_PosX - nextPosX),
            m_TargetPosY, 0f);

        m_TargetBasket.transform.SetParent(mBasketRig.transform);
        m_TargetBasket.SetPositionInfo(m_Direct, pos, false, deltaRotation);
        m_TargetBasket.SetBall(m_BallController);

        m_TargetBasket.Show();

        if (prefOrbitan != null)
        {
            OrbitanController orbitanController = Instantiate(prefOrbitan);
            orbitanController.transform.SetParent(m_TargetBasket.transform);
            orbitanController.transform.localPosition = Vector3.zero;
            orbitanController.HideTrail();
        }

        // This runs after the target is placed, because the life is positioned from the target's
        // m_DunkPosStart.
        CheckAddLife();
    }

    /// <summary>
    /// Only when lives are below the maximum, Range(0, 4) yields 0 to 3, and only 1 spawns a life.
    /// That is a one-in-four chance per basket, placed one unit above the target's dunk start.
    /// </summary>
    public void CheckAddLife()
    {
        if (mPrefLife == null)
        {
            return;
        }

        if (m_MainGameUI.GetLifeRemain() < m_MainGameUI.m_MaxLife)
        {
            int r = UnityEngine.Random.Range(0, 4);
            if (r == 1)
            {
                var life = Instantiate(mPrefLife);
                life.transform.position = m_TargetBasket.m_DunkPosStart + new Vector3(0, 1f, 0);
            }
        }
    }

    /// <summary>
    /// Applies a dunk. It restores control, flips the side, cancels pending game-over checks, and
    /// after 1.5 s promotes the target and builds the next basket. Drawing stays off until
    /// NextBasketBoard turns it back on.
    /// </summary>
    public void DoGetScore(int score)
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_score);

        m_MainGameUI.HideGuide(true);
        m_Score += score;

        UpdateScore(score);
        EnableCanPlayGame();

        m_BallController.m_CanControll = true;
        m_BounceCount = 0;
        m_CollideWithEdge = false;
        ChangeDirect();

        OnBallReturnBasket();
        CancelInvoke("ForceTimeOut");
        CancelInvoke("CheckBallStopMove");
        Invoke("ChangeCurrentBasket", 1.5f);
        Invoke("NextBasketBoard", 1.5f);
        mDrawPhysics2D.canDraw = false;
    }

    private void ChangeDirect()
    {
        m_Direct = -m_Direct;
    }

    public void UpdateScore(int scoreBonus)
    {
        m_MainGameUI.UpdateScore(m_Score, scoreBonus);
    }

    #endregion

    #region dunk line

    /// <summary>
    /// Scores a dunk from the ink left on the slider. Base 1, +2 at 66% or more, +1 at 33% or more.
    /// A streak of perfects adds the streak length from the second one on. Examples: first perfect
    /// = 3, second = 1+2+2 = 5, third = 1+2+3 = 6, a good dunk = 2, anything under 33% = 1.
    /// </summary>
    public void OnDunkHitted(float ballSpeed)
    {
        List<GameMsgController.ObjGameMsg> msgs =
            new List<GameMsgController.ObjGameMsg>();

        int scoreEarned = 1;
        int comboPoint = 0;
        string msgInk = string.Empty;
        var currentInkPercent =
            (int) ((mSliderInk.value * 100f) / mSliderInk.maxValue);

        // Calculate score earned
        if (currentInkPercent >= 66)
        {
            comboPoint = 2;
            msgInk = this.mLbInkPerfect.text;
        }
        else if (currentInkPercent >= 33)
        {
            comboPoint = 1;
            msgInk = this.mLbInkGood.text;
        }

        scoreEarned += comboPoint;

        if (comboPoint >= 2)
        {
            if (m_BallController != null)
            {
                m_BallController.CountCombo();
            }

            // The splash stays white until the ball's combo count reaches 3. From then on it uses
            // the skin colour, with a camera shake and a bolt effect.
            Color splashColor = Color.white;
            if (m_BallController.m_CountCombo >= 3)
            {
                m_CameraShake.Shake(1.2f, 4, 20f);
                splashColor = m_BallController.m_SkinColor;

                m_BallController.m_BallEffect.StartBoltEffect();
            }

            m_SplashEffect.StartEffect(splashColor);
            SoundManager.getInstance().PlaySound(SoundConfig.sfx_score_combo);

            m_PerfectCount++;
            if (m_PerfectCount >= 2)
            {
                scoreEarned += m_PerfectCount;
            }

            msgs.Add(new GameMsgController.ObjGameMsg(
                m_PerfectCount > 1
                    ? "PERFECT X" + m_PerfectCount
                    : "PERFECT",
                this.mLbInkPerfect.color, 1f));
        }
        else
        {
            // A perfect streak broken by a weaker dunk is reported to the UI before the count is
            // cleared.
            if (m_PerfectCount > 0)
            {
                m_MainGameUI.CountCombo();
            }

            m_PerfectCount = 0;
            m_BallController.ResetCombo();

            if (comboPoint > 0)
            {
                msgs.Add(new GameMsgController.ObjGameMsg(msgInk,
                    this.mLbInkGood.color,
                    1f));
            }
        }

        m_MainGameUI.ShowPerfectCount(m_PerfectCount);

        msgs.Add(new GameMsgController.ObjGameMsg("+" + scoreEarned,
            this.mColorMsgScore, 2f));

        for (int i = 0; i < msgs.Count; i++)
        {
            var msg = Instantiate(mMsgController);
            // Earlier messages are placed higher: with 2 messages, the first sits 0.7 units above
            // the basket and the score sits on it. Each one also appears 0.2 s after the previous.
            msg.transform.position = m_TargetBasket.transform.position +
                                   new Vector3(0, 0.7f, 0) *
                                   (msgs.Count - 1 - i);

            msg.ShowWithDelay(msgs[i], i * 0.2f);
        }

        msgs.Clear();

        DoGetScore(scoreEarned);
    }

    /// <summary>
    /// Resumes after a lost run. The current basket is shown again, the ball is put 0.5 units above
    /// it and bounced up, and the target is replaced by a fresh instance of mPrefBasket. The fresh
    /// instance copies the old target's transform and parent, so its state resets while its place
    /// stays the same.
    /// </summary>
    public void OnContinueGame(int saveLifeCount)
    {
        EnableCanPlayGame();
        m_CurrentBasket.gameObject.SetActive(true);
        m_CurrentBasket.EnableAllCollider();

        m_BallController.m_CanControll = true;
        m_BallController.m_RigidBody.position =
            m_CurrentBasket.transform.position + new Vector3(0, 0.5f, 0);
        m_BallController.DoJumpUp();

        m_MainGameUI.HideGuide(true);
        CancelInvoke("ForceTimeOut");

        OnDrawLine(0f);
        mDrawPhysics2D.canDraw = true;
        mDrawPhysics2D.ClearLines();

        OnBallReturnBasket();

        if (m_FollowCamera != null)
        {
            m_FollowCamera.StartFollow(m_BallController.transform);
        }


        BasketDunkLine newTargetBasket =
            Instantiate(mPrefBasket.gameObject).GetComponent
                <BasketDunkLine>();
        newTargetBasket.transform.position = m_TargetBasket.transform.position;
        newTargetBasket.transform.rotation = m_TargetBasket.transform.rotation;
        newTargetBasket.transform.localScale = m_TargetBasket.transform.localScale;
        newTargetBasket.transform.parent = m_TargetBasket.transform.parent;

        Destroy(m_TargetBasket.gameObject);

        m_TargetBasket = newTargetBasket;
        m_TargetBasket.SetCurrentBasket(false);
        m_TargetBasket.name = "BasketBoard_Target";
        m_TargetBasket.m_IsActive = true;
        m_TargetBasket.m_DunkHitListener = m_DunkHitListener;

        m_TargetBasket.transform.SetParent(mBasketRig.transform);
        m_TargetBasket.SetBall(m_BallController);
    }

    #endregion

    /// <summary>
    /// Each frame the ball stays in the trigger, the timeout is pushed back 0.2 s. The collider is
    /// then disabled until DoStartShoot turns it on for the next shot.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!m_MainGameUI.m_UIMainGame.activeSelf)
        {
            return;
        }

        if (collision.gameObject.CompareTag(GameTags.Ball))
        {
            CancelInvoke("ForceTimeOut");
            Invoke("ForceTimeOut", 0.2f);
            m_ColliderCheckGameOver.enabled = false;
        }
    }

    /// <summary>
    /// Ends the run: control and drawing are disabled, the combo is reset, and the UI decides
    /// whether to show game over. It does nothing while the main game UI is hidden.
    /// </summary>
    private void ForceTimeOut()
    {
        if (!m_MainGameUI.m_UIMainGame.activeSelf)
        {
            return;
        }

        m_BallController.m_CanControll = false;
        DisableCanPlayGame();
        m_BallController.ResetCombo();
        m_MainGameUI.ShowPerfectCount(0);
        m_MainGameUI.CheckToShowGameOver();

        if (m_FollowCamera != null)
        {
            m_FollowCamera.StopFollow();
        }
    }

    #region Draw Guide, draw touch down to up

    public GameObject mSprGuide;

    /// <summary>
    /// The guide loops forever: it appears, slides from the current basket down and to the left,
    /// fades, then hides. It is destroyed on the first draw, which kills the linked sequence.
    /// </summary>
    private void ShowGuide()
    {
        mSprGuide = GameObject.Find("SprGuide");
        if (mSprGuide == null)
        {
            return;
        }

        // The hand guide starts at the current basket and slides one unit left and three units
        // down.
        Vector3 pos = m_CurrentBasket.transform.position;
        Vector3 posTarget = pos - new Vector3(1f, 3f, 0f);
        mSprGuide.transform.position = pos;
        mSprGuide.gameObject.SetActive(false);

        Sequence s = DOTween.Sequence();
        s.SetLoops(-1);
        s.SetLink(mSprGuide);
        s.AppendInterval(1f);
        s.AppendCallback(() => { mSprGuide.gameObject.SetActive(true); });
        s.AppendInterval(0.2f);
        s.Append(
            mSprGuide.transform.DOMove(posTarget, 0.8f));
        s.AppendInterval(0.5f);
        s.Append(
            mSprGuide.GetComponent<SpriteRenderer>().DOFade(0f, 0.5f));
        s.AppendCallback(() => { mSprGuide.gameObject.SetActive(false); });

        s.Play();
    }

    private void HideGuide()
    {
        if (mSprGuide == null)
        {
            return;
        }

        Destroy(mSprGuide);
    }

    public void OnDrawStart()
    {
        m_FollowCamera.StopFollow();
        mPreDraw.SetColorDraw(m_BallController.m_SkinColor);
        HideGuide();
        m_MainGameUI.HideGuide(true);

        mSliderInk.gameObject.SetActive(true);
    }

    /// <summary>
    /// Takes the fraction of ink used and turns it into the percent remaining. Example: 0.25 used
    /// gives 75%, which enlarges the Perfect label and dims Good. 0.5 used gives 50%, which
    /// enlarges Good. The same 66 and 33 thresholds set the score in OnDunkHitted.
    /// </summary>
    public void OnDrawLine(float drawed)
    {
        float percent = 100 - ((drawed) * 100f);
        mSliderInk.value = percent;
        mLbInkPercent.text = string.Empty + (int) (percent) + "%";

        if (percent >= 66f)
        {
            this.mLbInkPerfect.transform.localScale =
                new Vector3(1.2f, 1.2f, 1.2f);
            this.mLbInkPerfect.color = new Color(this.mLbInkPerfect.color.r,
                this.mLbInkPerfect.color.g,
                this.mLbInkPerfect.color.b,
                1f);

            this.mLbInkGood.transform.localScale =
                new Vector3(1f, 1f, 1f);
            this.mLbInkGood.color = new Color(this.mLbInkGood.color.r,
                this.mLbInkGood.color.g,
                this.mLbInkGood.color.b,
                0.5f);
        }
        else if (percent >= 33f)
        {
            this.mLbInkPerfect.transform.localScale =
                new Vector3(1f, 1f, 1f);
            this.mLbInkPerfect.color = new Color(this.mLbInkPerfect.color.r,
                this.mLbInkPerfect.color.g,
                this.mLbInkPerfect.color.b,
                0.5f);

            this.mLbInkGood.transform.localScale =
                new Vector3(1.2f, 1.2f, 1.2f);
            this.mLbInkGood.color = new Color(this.mLbInkGood.color.r,
                this.mLbInkGood.color.g,
                this.mLbInkGood.color.b,
                1f);
        }
        else
        {
            this.mLbInkPerfect.transform.localScale =
                new Vector3(1f, 1f, 1f);
            this.mLbInkPerfect.color = new Color(this.mLbInkPerfect.color.r,
                this.mLbInkPerfect.color.g,
                this.mLbInkPerfect.color.b,
                0.5f);

            this.mLbInkGood.transform.localScale =
                new Vector3(1f, 1f, 1f);
            this.mLbInkGood.color = new Color(this.mLbInkGood.color.r,
                this.mLbInkGood.color.g,
                this.mLbInkGood.color.b,
                0.5f);
        }
    }

    /// <summary>
    /// With no ink left, a stop check runs after 2 s. The shot itself starts 0.1 s after the
    /// stroke, and only while the current basket is still shown, because DoStartShoot hides it.
    /// </summary>
    public void OnDrawEnd()
    {
        if (mSliderInk.value <= 0f)
        {
            CancelInvoke("CheckBallStopMove");
            Invoke("CheckBallStopMove", 2f);
        }

        if (m_CurrentBasket.gameObject.activeInHierarchy)
        {
            Invoke("DoStartShoot", 0.1f);

            if (m_TargetBasket != null)
            {
                m_TargetBasket.EnableAllCollider();
                m_TargetBasket.WakeUp(true);
            }
        }
    }

    /// <summary>
    /// A ball that has nearly stopped ends the run after 0.2 s. A moving ball gets 3 s more unless
    /// a dunk or return cancels the check.
    /// </summary>
    private void CheckBallStopMove()
    {
        CancelInvoke("ForceTimeOut");

        if (m_BallController.m_RigidBody.velocity.magnitude <= 0.01f)
        {
            Invoke("ForceTimeOut", 0.2f);
        }
        else
        {
            Invoke("ForceTimeOut", 3f);
        }
    }

    #endregion

    #region Camera Tracking

    public void OnBallReturnBasket()
    {
        // Keeps the camera two thirds of the visible height below the ball, the same offset
        // NextBasketBoard sets.
        m_FollowCamera.m_Offset =
            new Vector3(0f, -m_FitCamera.heightToBeSeen * 2f / 3f, 0f);
        CancelInvoke("ForceTimeOut");
    }

    #endregion


    /// <summary>
    /// Arms the game-over trigger and removes the current basket so the ball can fall away from it.
    /// </summary>
    public void DoStartShoot()
    {
        m_ColliderCheckGameOver.enabled = true;
        m_CollideWithEdge = false;
        m_CurrentBasket.DisableAllCollider();
        m_CurrentBasket.gameObject.SetActive(false);
    }

    #region Collision Effect

    public void OnBounce(Vector3 contactPoint)
    {
        m_BounceCount++;
        // Effects spawn only at speeds of 2 or more, so slow rolling contacts stay quiet. Each
        // effect is destroyed after 2 s.
        if (m_BallController.m_RigidBody.velocity.magnitude >= 2f)
        {
            var effect = Instantiate(m_PrefBounceEffect);
            effect.Play();
            effect.transform.position = contactPoint;
            Destroy(effect.gameObject, 2f);
        }
    }

    public void OnCollisionWithEdge(Vector3 contactPoint)
    {
        m_CollideWithEdge = true;
        if (m_BallController.m_RigidBody.velocity.magnitude >= 2f)
        {
            var effect = Instantiate(m_PrefBounceEffect);
            effect.Play();
            effect.transform.position = contactPoint;
            Destroy(effect.gameObject, 2f);
        }
    }

    /// <summary>
    /// Called through NotificationCenter when a life pickup is triggered.
    /// </summary>
    private void OnLifeTrigger()
    {
        m_MainGameUI.m_LifeCount++;
        m_MainGameUI.UpdateLifeCount();
    }

    #endregion
}

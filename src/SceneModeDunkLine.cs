/*
 * Runs a draw-to-dunk scene in which the player draws ink lines that guide the ball from the
 * current basket down to a target basket placed below it. Start wires the bounce detectors, the
 * dunk hit listener, the UI and the drawing events, fits walls to the camera and spawns the first
 * target. Ending a drawing hides the current basket so the ball falls. A dunk hit scores by the
 * ink left and then, after 1.5 s, turns the target into the current basket and spawns a new target
 * on the other side. A trigger on this object and a ball-stopped check both lead to ForceTimeOut,
 * which stops play and asks the UI about game over.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class SceneModeDunkLine : MyScene
{
    [HeaderAttribute("Drawing")]
    public Slider mSliderInk;
    public Text mLbInkPercent;
    /// <summary>
    /// This label and mLbInkGood are also message sources: their text and colour are reused for the
    /// dunk messages, and OnDrawLine toggles their alpha and scale.
    /// </summary>
    public Text mLbInkPerfect;
    public Text mLbInkGood;
    public Image mSliderInkProgress;
    public DrawingPhysics2D mDrawPhysics2D;
    public BasketDunkLine mPrefBasket;

    [HeaderAttribute("Prefabs")]
    public BasketDunkLine mPrefabTestBasket;
    /// <summary>
    /// Both basket lists are refilled from the same Resources folder in LoadPrefabs. Only
    /// mListPrefBasket is shuffled in place by ResetListBasket.
    /// </summary>
    public List<BasketDunkLine> mListPrefBasketSpecial;
    public List<BasketDunkLine> mListPrefBasket;
    public List<OrbitanController> mListPrefOrbitans;
    public LifeController mPrefLife;

    private BallController m_BallController;
    /// <summary>
    /// The basket the ball rests in before drawing. DoStartShoot hides it when a shot starts.
    /// </summary>
    public BasketDunkLine m_CurrentBasket;
    /// <summary>
    /// The next basket, always placed mBasketDistanceY below the current one.
    /// </summary>
    public BasketDunkLine m_TargetBasket;
    public GameObject mBasketRig;
    [HeaderAttribute("Game Info")]
    public float mBasketDistanceY = 7;
    /// <summary>
    /// Inward offset of the target from m_Dunk_PosX.
    /// </summary>
    public float mBasketPosX = 2;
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
    /// The BoxCollider2D on this object. NextBasketBoard moves it 10 units below each target, and
    /// it acts as the game-over trigger.
    /// </summary>
    private BoxCollider2D m_ColliderCheckGameOver;

    [HeaderAttribute("Main Game UI")]
    public MainGameUI m_MainGameUI;
    public SplashEffect m_SplashEffect;

    private float m_Time = 0;
    private int m_Score = 0;
    private int m_BounceCount = 0;
    private bool m_CollideWithEdge = false;
    private int m_CountDunk = 0;
    /// <summary>
    /// Index into the shuffled mListPrefBasket. A value of -1 means nothing has been taken yet,
    /// because NextBasketBoard increments it before each lookup.
    /// </summary>
    private int mBasketID = 0;
    /// <summary>
    /// Number of consecutive perfect dunks. It drives the bonus score and the "PERFECT X" message.
    /// </summary>
    private int m_PerfectCount = 0;
    /// <summary>
    /// Side sign for the next target. It multiplies the target's x position and is negated by
    /// ChangeDirect on every score.
    /// </summary>
    private int m_Direct = BallController.MOVE_RIGHT;
    /// <summary>
    /// Half the visible width minus 1, set in SetupScreenAndCamera.
    /// </summary>
    private float m_Dunk_PosX = 5;

    /// <summary>
    /// Gates DoJump and is always toggled together with mDrawPhysics2D.canDraw.
    /// </summary>
    private bool m_CanPlay = false;
    public float m_TargetPosY = 0;
    public float m_Height = 10f;
    public float m_Width = 10f;    
    public BounceDetector m_BounceLeft;
    public BounceDetector m_BouceRight;
    public DunkHitListener m_DunkHitListener;
    public FitCamera m_FitCamera;
    public CameraControl m_CameraShake;
    public MyCamera2DFollow m_FollowCamera;
    public ParticleSystem m_PrefBounceEffect;
    public GameObject mSprGuide;

    // Use this for initialization
    public void Start()
    {
        base.Start();
        ApplicationConfig.getInstance().m_GameMode = GameConfig.MODE_DRAW;
        m_ColliderCheckGameOver = GetComponent<BoxCollider2D>();
        m_BouceRight.m_OnBounce = OnBounce;
        m_BounceLeft.m_OnBounce = OnBounce;

        // LoadPrefabs must run before ResetListBasket shuffles the list. SetupScreenAndCamera must
        // run before m_Width is used for the pre-draw bounds.
        LoadPrefabs();
        SetupScreenAndCamera();
        mPreDraw.mBoundLeft = -m_Width / 2f;
        mPreDraw.mBoundRight = m_Width / 2f;

        DisableCanPlayGame();
        // ResetGameData sets mBasketID to -1, and ResetListBasket shuffles the list, so the first
        // NextBasketBoard call takes index 0 of the fresh order.
        ResetGameData();
        ResetListBasket();
        UpdateScore(0);

        // Falls back to finding the listener by tag when no inspector reference is set.
        if (m_DunkHitListener == null)
        {
            m_DunkHitListener = GameObject.FindGameObjectWithTag(GameTags.DunkHitListener).GetComponent<DunkHitListener>();
        }
        m_DunkHitListener.OnDunkHitted = OnDunkHitted;

        m_MainGameUI.m_OnTouchScreen = OnTouchScreen;
        m_MainGameUI.OnContinueGame = OnContinueGame;

        m_BallController = FindObjectOfType<BallController>();
        m_BallController.LoadBallShadow();
        m_BallController.DoJumpUp(0.1f);
        // The ball starts in the current basket, which is marked as current and pointed back at
        // this scene.
        m_CurrentBasket.SetBall(m_BallController);
        m_CurrentBasket.SetCurrentBasket(true);
        m_CurrentBasket.m_SceneModeDunkLine = this;

        m_TargetPosY = m_CurrentBasket.transform.position.y;
        // A target basket already placed in the scene is discarded, so that NextBasketBoard builds
        // the first target from the prefab list.
        if (m_TargetBasket != null)
        {
            Destroy(m_TargetBasket.gameObject);
        }
        NextBasketBoard();

        if (!ApplicationConfig.getInstance().m_IsTutorial)
        {
            m_MainGameUI.ShowGuide("DRAW TO DUNK", 0f, true);
        }

        // Play is re-enabled after a short delay.
        this.Invoke("EnableCanPlayGame", 0.05f);
        ShowGuide();

        mDrawPhysics2D.OnDrawEnd += OnDrawEnd;
        mDrawPhysics2D.OnDrawLine += OnDrawLine;
        mDrawPhysics2D.OnDrawStart += OnDrawStart;

        // Line, slider and ink colours follow the ball skin, with alpha forced to fully opaque.
        mDrawPhysics2D.startColor = m_BallController.m_SkinColor;
        mDrawPhysics2D.endColor = m_BallController.m_SkinColor;
        mDrawPhysics2D.startColor.a = 1;
        mDrawPhysics2D.endColor.a = 1;
        Color _color = m_BallController.m_SkinColor;
        _color.a = 1;
        mSliderInkProgress.color = _color;
    }

    void OnEnable()
    {
        // The notification name matches OnLifeTrigger below. It is registered only while this
        // component is enabled.
        NotificationCenter.DefaultCenter.AddObserver(this, "OnLifeTrigger");
    }

    void OnDisable()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this, "OnLifeTrigger");
    }

    /// <summary>
    /// Clearing each list first means the contents loaded from Resources replace anything assigned
    /// in the inspector. The fallback mPrefBasket is the first loaded prefab, taken before any
    /// shuffle.
    /// </summary>
    private void LoadPrefabs()
    {
        mListPrefBasketSpecial.Clear();
        mListPrefBasketSpecial.AddRange(Resources.LoadAll<BasketDunkLine>("Prefabs/GamePlay/DunkLine/Basket"));
        mListPrefBasket.Clear();
        mListPrefBasket.AddRange(Resources.LoadAll<BasketDunkLine>("Prefabs/GamePlay/DunkLine/Basket"));
        mListPrefOrbitans.Clear();
        mListPrefOrbitans.AddRange(Resources.LoadAll<OrbitanController>("Prefabs/GamePlay/DunkLine/OrbitanController"));

        if (mListPrefBasket.Count > 0)
        {
            mPrefBasket = mListPrefBasket[0];
        }
    }

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound. With an empty list it returns 0,
    /// the check 0 &lt; 0 fails, and null is returned.
    /// </summary>
    private OrbitanController GetRandomOrbitan()
    {
        int _idx = UnityEngine.Random.Range(0, mListPrefOrbitans.Count);
        if (_idx < mListPrefOrbitans.Count)
        {
            return mListPrefOrbitans[_idx];
        }
        return null;
    }

    /// <summary>
    /// Same index scheme as GetRandomOrbitan, but an empty list falls back to mPrefBasket.
    /// </summary>
    private BasketDunkLine GetRandomBasketSpecial()
    {
        int _idx = UnityEngine.Random.Range(0, mListPrefBasketSpecial.Count);
        if (_idx < mListPrefBasketSpecial.Count)
        {
            return mListPrefBasketSpecial[_idx];
        }
        return mPrefBasket;
    }

    private BasketDunkLine GetRandomBasket()
    {
        int _idx = UnityEngine.Random.Range(0, mListPrefBasket.Count);
        if (_idx < mListPrefBasket.Count)
        {
            return mListPrefBasket[_idx];
        }
        return mPrefBasket;
    }

    /// <summary>
    /// When the index runs past the end, the list is reshuffled, which sets mBasketID to -1; the
    /// index is then clamped to 0. For example, with 3 prefabs, id 3 triggers a reshuffle and
    /// returns the first prefab of the new order.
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
    /// In-place Fisher–Yates shuffle: each slot i swaps with a random slot in [i, Count). Resetting
    /// mBasketID to -1 makes the next increment start at 0.
    /// </summary>
    private void ResetListBasket()
    {
        mBasketID = -1;
        for (int i = 0; i < mListPrefBasket.Count; i++)
        {
            BasketDunkLine _temp = mListPrefBasket[i];
            int _rand = UnityEngine.Random.Range(i, mListPrefBasket.Count);
            mListPrefBasket[i] = mListPrefBasket[_rand];
            mListPrefBasket[_rand] = _temp;
        }
    }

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

    /// <summary>
    /// Resets score, perfect streak and direction, and leaves play enabled.
    /// </summary>
    private void ResetGameData()
    {
        mBasketID = -1;
        m_Score = 0;
        m_PerfectCount = 0;
        m_Direct = BallController.MOVE_RIGHT;
        EnableCanPlayGame();
        m_Time = GameConfig.TIME_FOR_JUMP;
        UpdateScore(0);
    }   

    /// <summary>
    /// Fits the camera, then places the walls 1 unit outside the visible edges, the bounds exactly
    /// on the edges and the top at the visible height. For example, a visible width of 8 gives
    /// walls at ±5, bounds at ±4 and m_Dunk_PosX = 3.
    /// </summary>
    private void SetupScreenAndCamera()
    {
        m_FitCamera.SetupScreenAndCamera(12f);
        m_Dunk_PosX = m_FitCamera.widthToBeSeen / 2f - 1f;
        m_Height = m_FitCamera.heightToBeSeen;
        m_Width = m_FitCamera.widthToBeSeen;
        m_LeftWall.transform.position = new Vector3(-m_FitCamera.widthToBeSeen / 2f - 1f, 0, 0);
        m_RightWall.transform.position = new Vector3(m_FitCamera.widthToBeSeen / 2f + 1f, 0, 0);
        m_BoundLeft.transform.position = new Vector3(-m_FitCamera.widthToBeSeen / 2f, 0);
        m_BoundRight.transform.position = new Vector3(m_FitCamera.widthToBeSeen / 2f, 0);
        m_Top.transform.position = new Vector3(0, m_Height);
    }

    // Update is called once per frame
    void Update()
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
    /// Promotes the target to current, destroys the old current basket and detaches the new one
    /// from the rig so it stays put. It is scheduled with the same 1.5 s delay as NextBasketBoard,
    /// which reads m_CurrentBasket's position.
    /// </summary>
    public void ChangeCurrentBasket()
    {
        Destroy(m_CurrentBasket.gameObject);
        m_CurrentBasket = m_TargetBasket;
        m_CurrentBasket.SetCurrentBasket(true);
        m_CurrentBasket.name = "BasketBoard_Current";
        m_CurrentBasket.m_SceneModeDunkLine = this;
        m_CurrentBasket.transform.SetParent(null);
        m_CurrentBasket.m_HasBall = true;
        if (m_BallController.m_BallEffect.m_BoltJump != null)
        {
            m_BallController.m_BallEffect.m_BoltJump.EndObject = m_CurrentBasket.gameObject;
        }

        if (m_CurrentBasket.GetComponentInChildren<OrbitanController>() != null)
        {
            m_CurrentBasket.GetComponentInChildren<OrbitanController>().AnimHide();
        }

        // GetComponentsInChildren includes nested children, so every descendant named "trap" is
        // removed.
        foreach (Transform _child in m_CurrentBasket.GetComponentsInChildren<Transform>())
        {
            if (_child.gameObject.name.Equals("trap"))
            {
                Destroy(_child.gameObject);
            }
        }
    }

    /// <summary>
    /// Prepares a fresh attempt and spawns the next target below the current basket.
    /// </summary>
    public void NextBasketBoard()
    {
        // Passing 0 refills the ink display to 100%. Existing lines are cleared, and the slider
        // stays hidden until OnDrawStart.
        OnDrawLine(0);        
        mDrawPhysics2D.canDraw = true;
        mDrawPhysics2D.ClearLines();
        mSliderInk.gameObject.SetActive(false);
        // Keeps the ball in the upper part of the view by offsetting the camera two thirds of the
        // visible height downward.
        m_FollowCamera.m_Offset = new Vector3(0, -m_FitCamera.heightToBeSeen * 2f / 3f, 0);
        m_FollowCamera.StartFollow(m_BallController.transform, false);

        OrbitanController _orbitanController = null;
        float _disY = mBasketDistanceY;
        float _posX = 0;
        float _deltaRotation = 0;
        // The index is incremented before lookup, so -1 becomes 0 on the first call.
        mBasketID++;
        mPrefBasket = GetCurrentBasketPrefab();

        // A test prefab, when set, overrides the shuffled choice.
        if (mPrefabTestBasket != null)
        {
            mPrefBasket = mPrefabTestBasket;
        }

        _posX = mBasketPosX;

        m_TargetBasket = Instantiate<GameObject>(mPrefBasket.gameObject).GetComponent<BasketDunkLine>();
        m_TargetBasket.SetCurrentBasket(false);
        m_TargetBasket.name = "BasketBoard_Target";
        m_TargetBasket.m_SceneModeDunkLine = this;
        m_TargetBasket.m_IsActive = true;
        Vector3 _scale = mPrefBasket.transform.localScale;

        // Left-side targets mirror the prefab's x scale.
        if (m_Direct == BallController.MOVE_LEFT)
        {
            m_TargetBasket.transform.localScale = new Vector3(-_scale.x, _scale.y, _scale.z);
        }
        m_TargetBasket.m_DunkHitListener = m_DunkHitListener;

        m_BallController.m_Direct = m_Direct;

        // For example, a current basket at y 0 with a gap of 7 gives a target at y -7 and the
        // game-over trigger at y -17.
        m_TargetPosY = m_CurrentBasket.transform.position.y - _disY;
        transform.position = new Vector3(0, m_TargetPosY - 10f);

        // The bounds and bounce detectors follow the target's height so they stay level with it.
        m_BoundLeft.transform.position = new Vector3(m_BoundLeft.transform.position.x, m_TargetPosY, 0);
        m_BoundRight.transform.position = new Vector3(m_BoundRight.transform.position.x, m_TargetPosY, 0);
        m_BounceLeft.transform.position = new Vector3(m_BounceLeft.transform.position.x, m_TargetPosY, 0);
        m_BouceRight.transform.position = new Vector3(m_BouceRight.transform.position.x, m_TargetPosY, 0);

        // For example, m_Dunk_PosX 3 and _posX 2 place the target at x = 1 times m_Direct.
        Vector3 _posNext = new Vector3(m_Direct * (m_Dunk_PosX - _posX), m_TargetPosY);
        m_TargetBasket.transform.SetParent(mBasketRig.transform);
        m_TargetBasket.SetPositionInfo(m_Direct, _posNext, false,
            _deltaRotation);

        m_TargetBasket.SetBall(m_BallController);
        m_TargetBasket.Show();

        if (_orbitanController != null)
        {
            OrbitanController _orbi = Instantiate<OrbitanController>(_orbitanController);
            _orbi.transform.SetParent(m_TargetBasket.transform);
            _orbi.transform.localPosition = Vector3.zero;
            _orbi.HideTrail();
        }

        CheckAddLife();
    }

    /// <summary>
    /// Runs only when lives are below the maximum. Range(0,4) yields 0–3, so a life spawns with a 1
    /// in 4 chance, 1 unit above the target's dunk start point.
    /// </summary>
    public void CheckAddLife()
    {
        if (mPrefLife == null)
        {
            return;
        }
        if (m_MainGameUI.GetLifeRemain() < m_MainGameUI.m_MaxLife)
        {
            int _rand = UnityEngine.Random.Range(0, 4);
            if (_rand == 1)
            {
                LifeController _life = Instantiate<LifeController>(mPrefLife);
                _life.transform.position = m_TargetBasket.m_DunkPosStart + new Vector3(0, 1, 0);
            }
        }
    }

    /// <summary>
    /// Adds the score, resets the bounce and edge state, flips the side, and cancels pending
    /// time-outs so a scored shot cannot end the game. Drawing stays off until NextBasketBoard
    /// re-enables it 1.5 s later.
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
        this.Invoke("ChangeCurrentBasket", 1.5f);
        this.Invoke("NextBasketBoard", 1.5f);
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

    /// <summary>
    /// Grades the dunk by the ink remaining: 66% or more is perfect (+2), 33% or more is good (+1),
    /// otherwise just 1. For example, 70% gives a score of 3; as the second perfect in a row,
    /// m_PerfectCount becomes 2 and the score becomes 3 + 2 = 5.
    /// </summary>
    public void OnDunkHitted(float ballSpeed)
    {
        List<GameMsgController.ObjGameMsg> _listMsg = new List<GameMsgController.ObjGameMsg>();
        int _score = 1;
        int _pefect = 0;
        string _msgContent = string.Empty;
        // The int cast truncates, so 65.9% counts as 65 and grades as good.
        int _penCent = (int)(mSliderInk.value * 100 / mSliderInk.maxValue);
        if (_penCent >= 66)
        {
            _pefect = 2;
            _msgContent = mLbInkPerfect.text;
        }
        else if (_penCent >= 33)
        {
            _pefect = 1;
            _msgContent = mLbInkGood.text;
        }

        _score += _pefect;

        if (_pefect >= 2)
        {
            if (m_BallController != null)
            {
                m_BallController.CountCombo();
            }
            Color _color = Color.white;
            // Reaching three or more combo hits shakes the camera, tints the splash with the skin
            // colour and starts the bolt effect.
            if (m_BallController.m_CountCombo >= 3)
            {
                m_CameraShake.Shake(1.2f, 4, 20f);
                _color = m_BallController.m_SkinColor;
                m_BallController.m_BallEffect.StartBoltEffect();
            }
            m_SplashEffect.StartEffect(_color);
            SoundManager.getInstance().PlaySound(SoundConfig.sfx_score_combo);

            m_PerfectCount++;
            if (m_PerfectCount >= 2)
            {
                _score += m_PerfectCount;
            }

            _listMsg.Add(new GameMsgController.ObjGameMsg((m_PerfectCount > 1) ? "PERFECT X" + m_PerfectCount : "PERFECT", mLbInkPerfect.color, 1));
        }
        else
        {
            // A non-perfect dunk that breaks a perfect streak reports it to the UI before the
            // streak resets.
            if (m_PerfectCount > 0)
            {
                m_MainGameUI.CountCombo();
            }
            m_PerfectCount = 0;
            m_BallController.ResetCombo();
            if (_pefect > 0)
            {
                _listMsg.Add(new GameMsgController.ObjGameMsg(_msgContent, mLbInkGood.color, 1));
            }
        }

        m_MainGameUI.ShowPerfectCount(m_PerfectCount);

        // The score message is always added last, so it is the lowest on screen and the last to
        // appear.
        _listMsg.Add(new GameMsgController.ObjGameMsg("+" + _score, mColorMsgScore, 2));

        for (int i = 0; i < _listMsg.Count; i++)
        {
            GameMsgController _msg = Instantiate<GameMsgController>(mMsgController);
            // Earlier messages sit higher. With two messages, i=0 is placed 0.7 above the target
            // and i=1 at the target, shown 0.2 s apart.
            _msg.transform.position = m_TargetBasket.transform.position + new Vector3(0, 0.7f, 0) * (_listMsg.Count - 1 - i);
            _msg.ShowWithDelay(_listMsg[i], 0.2f * i);            
        }
        _listMsg.Clear();
        DoGetScore(_score);
    }

    /// <summary>
    /// Resumes after a lost shot. It restores the current basket that DoStartShoot hid, puts the
    /// ball 0.5 above it, refills the ink, and replaces the target with a fresh copy of mPrefBasket
    /// at the same position, rotation, scale and parent.
    /// </summary>
    public void OnContinueGame(int saveLifeCount)
    {
        EnableCanPlayGame();
        m_CurrentBasket.gameObject.SetActive(true);
        m_CurrentBasket.EnableAllCollider();
        m_BallController.m_CanControll = true;
        m_BallController.m_RigidBody.position = m_CurrentBasket.transform.position + new Vector3(0, 0.5f);
        m_BallController.DoJumpUp();
        m_MainGameUI.HideGuide(true);
        CancelInvoke("ForceTimeOut");

        OnDrawLine(0);
        mDrawPhysics2D.canDraw = true;
        mDrawPhysics2D.ClearLines();

        OnBallReturnBasket();
        if (m_FollowCamera != null)
        {
            m_FollowCamera.StartFollow(m_BallController.transform, false);
        }

        BasketDunkLine _newTargetBasket = Instantiate<GameObject>(mPrefBasket.gameObject).GetComponent<BasketDunkLine>();

        _newTargetBasket.transform.position = m_TargetBasket.transform.position;
        _newTargetBasket.transform.rotation = m_TargetBasket.transform.rotation;
        _newTargetBasket.transform.localScale = m_TargetBasket.transform.localScale;
        _newTargetBasket.transform.parent = m_TargetBasket.transform.parent;

        Destroy(m_TargetBasket.gameObject);
        m_TargetBasket = _newTargetBasket;
        m_TargetBasket.SetCurrentBasket(false);
        m_TargetBasket.name = "BasketBoard_Target";
        m_TargetBasket.m_SceneModeDunkLine = this;        
        m_TargetBasket.m_IsActive = true;
        m_TargetBasket.m_DunkHitListener = m_DunkHitListener;
        m_TargetBasket.transform.SetParent(mBasketRig.transform);
        m_TargetBasket.SetBall(m_BallController);
    }

    /// <summary>
    /// While the ball is inside the trigger, a 0.2 s time-out is re-armed and the collider is
    /// disabled. This makes the check fire once per shot until DoStartShoot turns it back on.
    /// Nothing happens while the main game UI is hidden.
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
    /// Ends the shot: it stops control and drawing, clears the combo display, and lets the UI
    /// decide on game over.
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

    /// <summary>
    /// Loops forever: wait 1 s, show the guide sprite, move it 1 left and 3 down over 0.8 s, then
    /// fade and hide it. SetLink ties the sequence to the sprite, so destroying the sprite stops
    /// the loop.
    /// </summary>
    private void ShowGuide()
    {
        mSprGuide = GameObject.Find("SprGuide");
        if (mSprGuide == null)
        {
            return;
        }

        Vector3 _beg = m_CurrentBasket.transform.position;
        Vector3 _end = _beg - new Vector3(1, 3);
        mSprGuide.transform.position = _beg;
        mSprGuide.gameObject.SetActive(false);
        Sequence _seq = DOTween.Sequence();
        _seq.SetLoops(-1);
        _seq.SetLink(mSprGuide);
        _seq.AppendInterval(1f);
        _seq.AppendCallback(() =>
        {
            mSprGuide.gameObject.SetActive(true);
        });
        _seq.AppendInterval(0.2f);
        _seq.Append(mSprGuide.transform.DOMove(_end, 0.8f));
        _seq.AppendInterval(0.5f);
        _seq.Append(mSprGuide.GetComponent<SpriteRenderer>().DOFade(0f, 0.5f));
        _seq.AppendCallback(() =>
        {
            mSprGuide.gameObject.SetActive(false);
        });

        _seq.Play();
    }

    private void HideGuide()
    {
        if (mSprGuide == null)
        {
            return;
        }

        Destroy(mSprGuide);        
    }

    /// <summary>
    /// Camera follow stops so the view stays still while the player draws. The guide is removed on
    /// the first stroke.
    /// </summary>
    public void OnDrawStart()
    {
        m_FollowCamera.StopFollow();
        mPreDraw.SetColorDraw(m_BallController.m_SkinColor);
        HideGuide();
        m_MainGameUI.HideGuide(true);
        mSliderInk.gameObject.SetActive(true);
    }

    /// <summary>
    /// drawed is the ink used, and the display shows what remains. For example, drawed 0.25 gives
    /// 75%, which highlights the perfect label. The thresholds match those in OnDunkHitted.
    /// </summary>
    public void OnDrawLine(float drawed)
    {
        float _percentage = 100 - drawed * 100;
        mSliderInk.value = _percentage;
        mLbInkPercent.text = "" + (int)_percentage + "%";
        if (_percentage >= 66)
        {
            mLbInkPerfect.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            mLbInkPerfect.color = new Color(mLbInkPerfect.color.r, mLbInkPerfect.color.g, mLbInkPerfect.color.b, 1);
            mLbInkGood.transform.localScale = new Vector3(1, 1, 1);
            mLbInkGood.color = new Color(mLbInkGood.color.r, mLbInkGood.color.g, mLbInkGood.color.b, 0.5f);
        }
        else if (_percentage >= 33)
        {
            mLbInkPerfect.transform.localScale = new Vector3(1, 1, 1);
            mLbInkPerfect.color = new Color(mLbInkPerfect.color.r, mLbInkPerfect.color.g, mLbInkPerfect.color.b, 0.5f);
            mLbInkGood.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            mLbInkGood.color = new Color(mLbInkGood.color.r, mLbInkGood.color.g, mLbInkGood.color.b, 1);
        }
        else
        {
            mLbInkPerfect.transform.localScale = new Vector3(1, 1, 1);
            mLbInkPerfect.color = new Color(mLbInkPerfect.color.r, mLbInkPerfect.color.g, mLbInkPerfect.color.b, 0.5f);
            mLbInkGood.transform.localScale = new Vector3(1, 1, 1);
            mLbInkGood.color = new Color(mLbInkGood.color.r, mLbInkGood.color.g, mLbInkGood.color.b, 0.5f);
        }
    }

    /// <summary>
    /// With the ink exhausted, a stop check is scheduled after 2 s. The shot is released only when
    /// the current basket is still shown, and the target is woken at the same time.
    /// </summary>
    public void OnDrawEnd()
    {
        if (mSliderInk.value <= 0)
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
    /// A near-still ball ends the shot after 0.2 s. A moving ball gets 3 s unless a score cancels
    /// the time-out first.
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
            Invoke("ForceTimeOut", 3);
        }
    }

    public void OnBallReturnBasket()
    {
        m_FollowCamera.m_Offset = new Vector3(0, -m_FitCamera.heightToBeSeen * 2f / 3f, 0);
        CancelInvoke("ForceTimeOut");
    }

    /// <summary>
    /// Hiding the current basket and its colliders lets the ball fall onto the drawn lines. This
    /// also re-arms the game-over trigger.
    /// </summary>
    public void DoStartShoot()
    {        
        m_ColliderCheckGameOver.enabled = true;
        m_CollideWithEdge = false;
        m_CurrentBasket.DisableAllCollider();
        m_CurrentBasket.gameObject.SetActive(false);
    }

    /// <summary>
    /// Every bounce is counted, but particles appear only at speeds of 2 or more. Each particle
    /// object is destroyed after 2 s.
    /// </summary>
    public void OnBounce(Vector3 contactPoint)
    {
        m_BounceCount++;
        if (m_BallController.m_RigidBody.velocity.magnitude >= 2f)
        {
            ParticleSystem _particle = Instantiate<ParticleSystem>(m_PrefBounceEffect);
            _particle.Play();
            _particle.transform.position = contactPoint;
            Destroy(_particle.gameObject, 2);
        }
    }

    public void OnCollisionWithEdge(Vector3 contactPoint)
    {
        m_CollideWithEdge = true;
        if (m_BallController.m_RigidBody.velocity.magnitude >= 2f)
        {
            ParticleSystem _particle = Instantiate<ParticleSystem>(m_PrefBounceEffect);
            _particle.Play();
            _particle.transform.position = contactPoint;
            Destroy(_particle.gameObject, 2);
        }
    }

    /// <summary>
    /// Triggered by the "OnLifeTrigger" notification registered in OnEnable.
    /// </summary>
    void OnLifeTrigger()
    {
        m_MainGameUI.m_LifeCount++;
        m_MainGameUI.UpdateLifeCount();
    }
}

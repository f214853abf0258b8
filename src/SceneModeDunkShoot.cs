/*
 * Runs one dunk-shooting session, in which the ball goes from the current basket to a target
 * basket placed on alternating sides. Start loads basket prefabs, sizes walls and bounds to the
 * camera, hooks callbacks into the bounce detectors, dunk listener, UI and ball, and spawns the
 * first target. A dunk reaches OnDunkHitted, which scores bounces, edge contact and perfect
 * streaks; DoGetScore then flips direction, promotes the target to current and schedules
 * NextBasketBoard. Game over runs through a delayed ForceTimeOut that shooting, the bottom trigger
 * and trap hits schedule and that returning to a basket or scoring cancels. A screenshot can be
 * taken just before some dunks and offered for sharing after the score.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using DG.Tweening;
using Firebase.Analytics;
using UnityEngine.UI;

/// <summary>
/// Start fetches its own BoxCollider2D as the fall-out trigger, so this component must share a
/// GameObject with that collider.
/// </summary>
public class SceneModeDunkShoot : MyScene {	

	/// <summary>
	/// When assigned, NextBasketBoard always spawns this prefab with no orbitan and no movement,
	/// overriding the random choice.
	/// </summary>
	[Header("Target Basket")]
	public BasketDunkShoot mPrefBasketTest;

	/// <summary>
	/// LoadPrefabs replaces this from Resources at Start; it is the default target and the fallback
	/// when a random list is empty.
	/// </summary>
	public BasketDunkShoot mPrefBasketNormal;
	/// <summary>
	/// LoadPrefabs clears these lists and refills them from Resources, so their inspector contents
	/// do not survive Start.
	/// </summary>
	public List<BasketDunkShoot> mListPrefMoveBasket;
	public List<BasketDunkShoot> mListPrefBasketFix;
	public List<OrbitanController> mListPrefOrbitans;
	public LifeController mPrefLife;

	private BallController m_BallController;
	/// <summary>
	/// The basket holding the ball; ChangeCurrentBasket replaces it with m_TargetBasket after each
	/// score.
	/// </summary>
	public BasketDunkShoot m_CurrentBasket;
	public BasketDunkShoot m_TargetBasket;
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
	/// NextBasketBoard moves it to 4.5 units below the current basket; DoStartShoot enables it, and
	/// aiming or the ball's first contact disables it.
	/// </summary>
	BoxCollider2D m_ColliderCheckGameOver;
	
	[Header("Main Game UI")]
	public MainGameUI m_MainGameUI;

    public SplashEffect m_SplashEffect;

    public Image mBG;

	
	[Header("Game Info")]
	private float m_Time;
	
	private int m_Score;
	/// <summary>
	/// Per-shot state read by OnDunkHitted; OnBounce raises the count and OnCollisionWithEdge sets
	/// the flag.
	/// </summary>
	private int m_BounceCount;
	private bool m_CollideWithEdge = false;
	
	/// <summary>
	/// ChangeDirect negates it after each score, so successive targets alternate sides.
	/// </summary>
	private int m_Direct = BallController.MOVE_RIGHT;
	/// <summary>
	/// SetupScreenAndCamera sets it to half the visible width minus one, so the 5 applies only
	/// before that.
	/// </summary>
	private float m_Dunk_PosX = 5;
	/// <summary>
	/// Counts baskets spawned since the last moving basket; NextBasketBoard compares it against a
	/// random threshold.
	/// </summary>
	private int m_CountDunk = 0;

	/// <summary>
	/// Number of consecutive dunks without edge contact; an edge hit resets it to zero.
	/// </summary>
	private int m_PerfectCount;

	private bool m_CanPlay;

	public float m_TargetPosY;

	public BounceDetector m_BounceLeft;
	public BounceDetector m_BouceRight;

	public DunkHitListener m_DunkHitListener;

	public FitCamera m_FitCamera;
	public float m_Height = 10;
	public float m_Width = 10;
	public CameraControl m_CameraShake;
	public MyCamera2DFollow m_FollowCamera;
	public ParticleSystem m_PrefBounceEffect;
	public GameObject mSprGuide;

	[Header("Share Image")]
	public PreDunkDetector mPreDunkDetector;
	public Texture2D mTexScreenShot;
	/// <summary>
	/// OnPreDunk requests a capture only while mCountCapture is zero or below, and ShowLayoutShare
	/// increments it, so the share layout is offered at most once.
	/// </summary>
	public bool mShouldCapture = false;
	public int mCountCapture = 0;
	
	#region SCENE MODE STARS

	public SceneModeDunkShoot()
	{
	}
	
    public void Start() {
		base.Start();
		ApplicationConfig.getInstance().m_GameMode = GameConfig.MODE_SHOOT;

		// SetupScreenAndCamera must run before the mPreDraw bounds, which read the m_Width it
		// sets, and LoadPrefabs must run before NextBasketBoard picks prefabs.
		m_ColliderCheckGameOver = GetComponent<BoxCollider2D>();
		m_BouceRight.m_OnBounce = OnBounce;
		m_BounceLeft.m_OnBounce = OnBounce;
		
		LoadPrefabs();

		SetupScreenAndCamera();
		
		// With a visible width of 12, the drawn path is limited to x from -6 to 6.
		mPreDraw.mBoundLeft = -m_Width / 2;
		mPreDraw.mBoundRight = m_Width / 2;
		m_CanPlay = false;
		ResetGameData();
		UpdateScore(0);
		if (m_DunkHitListener == null) {
			m_DunkHitListener = GameObject.FindGameObjectWithTag (GameTags.DunkHitListener).GetComponent<DunkHitListener> ();
		}
		m_DunkHitListener.OnDunkHitted = OnDunkHitted;

		m_MainGameUI.m_OnTouchScreen = OnTouchScreen;
		m_MainGameUI.OnContinueGame = OnContinueGame;
		
		m_BallController = FindObjectOfType<BallController>();
		m_BallController.LoadBallShadow ();
		// m_CurrentBasket comes from the scene, and its height is the base that NextBasketBoard
		// adds the random rise to.
		m_BallController.DoJumpUp(0.1f);
		m_BallController.mOnCollideWithDestroy = OnBallCollideWithDestroy;
					
		m_CurrentBasket.SetBall(m_BallController);
		m_CurrentBasket.SetCurrentBasket(true);
		m_CurrentBasket.SetPreDrawPath(mPreDraw);
		m_CurrentBasket.m_SceneModeDunkShoot = this;
		
		m_TargetPosY = m_CurrentBasket.transform.position.y;

		// A target already in the scene is removed so that NextBasketBoard creates the only one.
		if (m_TargetBasket != null)
		{
			Destroy (m_TargetBasket.gameObject);	
		}
		NextBasketBoard();
		
		if (!ApplicationConfig.getInstance().m_IsTutorial) {
			m_MainGameUI.ShowGuide ("DRAG TO SHOOT", 0f, true);
		}

		// ResetGameData has just cleared m_CanPlay, and this opens play again 0.05 seconds later.
		Invoke ("EnableCanPlayGame",0.05f);

		ShowGuide();
		if (mPreDunkDetector != null) {
			mPreDunkDetector.OnPreDunk = OnPreDunk;
		}
    }

    /// <summary>
    /// NotificationCenter calls OnLifeTrigger by name, so that method must keep its name.
    /// </summary>
    private void OnEnable() {
		NotificationCenter.DefaultCenter.AddObserver (this, "OnLifeTrigger");
	}

	private void OnDisable() {
		NotificationCenter.DefaultCenter.RemoveObserver (this, "OnLifeTrigger");
	}

	private void LoadPrefabs() {
		mPrefBasketNormal = Resources.Load<BasketDunkShoot>("Prefabs/GamePlay/DunkShoot/Basket/B_Normal");
		mListPrefMoveBasket.Clear();
		mListPrefMoveBasket.AddRange(Resources.LoadAll<BasketDunkShoot>("Prefabs/GamePlay/DunkShoot/MoveBasket"));
		mListPrefBasketFix.Clear();
		mListPrefBasketFix.AddRange(Resources.LoadAll<BasketDunkShoot>("Prefabs/GamePlay/DunkShoot/FixBasket"));
		mListPrefOrbitans.Clear();
		mListPrefOrbitans.AddRange(Resources.LoadAll<OrbitanController>("Prefabs/GamePlay/DunkShoot/OrbitanController"));
	}

	/// <summary>
	/// Random.Range with ints excludes its upper bound, so the index is below Count whenever the
	/// list has items.
	/// </summary>
	private OrbitanController GetRandomOrbitan() {
		int randIndex = UnityEngine.Random.Range(0, mListPrefOrbitans.Count);
		if (randIndex < mListPrefOrbitans.Count) {
			return mListPrefOrbitans[randIndex];
		}
		return mListPrefOrbitans[0];
	}

	/// <summary>
	/// On an empty list Range(0, 0) returns 0, which fails the check, and the normal basket is
	/// returned.
	/// </summary>
	private BasketDunkShoot  GetRandomMoveBasket() {
		int randIndex = UnityEngine.Random.Range(0, mListPrefMoveBasket.Count);
		if (randIndex < mListPrefMoveBasket.Count) {
			return mListPrefMoveBasket[randIndex];
		}
		return mPrefBasketNormal;
	}

	private BasketDunkShoot  GetRandomBasketFix() {
		int randIndex = UnityEngine.Random.Range(0, mListPrefBasketFix.Count);
		if (randIndex < mListPrefBasketFix.Count) {
			return mListPrefBasketFix[randIndex];
		}
		return mPrefBasketNormal;
	}
	
	private void EnableCanPlayGame()
	{
		m_CanPlay = true;
	}
	
	
	private void OnTouchScreen()
	{
	}

	private void DoJump ()
	{
		if (m_CanPlay && m_BallController != null) {		
			m_BallController.DoJump ();
		}
	}
	
	
	/// <summary>
	/// Resets score, streak, direction and lives, but leaves m_CountDunk and m_BounceCount
	/// unchanged.
	/// </summary>
	void ResetGameData()
	{
		m_Score = 0;
		m_PerfectCount = 0;
		m_Direct = BallController.MOVE_RIGHT;
		// Play opens from the caller: Start's short delay, or RestartGame.
		m_CanPlay = false;
		m_Time = GameConfig.TIME_FOR_JUMP;
		UpdateScore(0);
		m_MainGameUI.m_LifeCount = ApplicationConfig.getInstance().CF_NUMBER_LIFE_SHOOT;
	}
	
	/// <summary>
	/// Example: a visible width of 12 puts the walls at ±7, the bounds at ±6 and m_Dunk_PosX at 5,
	/// with m_Top at the visible height.
	/// </summary>
	void SetupScreenAndCamera()
	{
		m_FitCamera.SetupScreenAndCamera(12);
		m_Dunk_PosX = (m_FitCamera.widthToBeSeen/2) - 1;
		m_Height = m_FitCamera.heightToBeSeen;
		m_Width = m_FitCamera.widthToBeSeen;

		m_LeftWall.transform.position = new Vector3 (-m_FitCamera.widthToBeSeen / 2 -1, 0, 0);
		m_RightWall.transform.position = new Vector3 (m_FitCamera.widthToBeSeen / 2 + 1, 0, 0);

		m_BoundLeft.transform.position = new Vector3 (-m_FitCamera.widthToBeSeen / 2, 0, 0);
		m_BoundRight.transform.position = new Vector3 (m_FitCamera.widthToBeSeen / 2, 0, 0);
		m_Top.transform.position = new Vector3 (0, m_Height, 0);
	}

	void Update ()
	{
	}
	

	public void StartGame()
	{
		m_Direct = m_BallController.m_Direct;
		m_Score = 0;
		UpdateScore(0);
	}
	
	/// <summary>
	/// ResetGameData closes play, and the last line reopens it at once without the delay Start
	/// uses.
	/// </summary>
	public void RestartGame()
	{
		m_MainGameUI.ResetUI ();
		ResetGameData();
		UpdateScore(0);
		m_CanPlay = true;
	}

	/// <summary>
	/// Needs an existing m_TargetBasket. The new current basket is detached from mBasketRig so that
	/// the rig no longer moves it, and the pre-dunk detector, which was its child, is detached and
	/// sent to the origin until NextBasketBoard reattaches it to the next target.
	/// </summary>
	public void ChangeCurrentBasket()
	{
		m_CurrentBasket.SetCurrentBasket(false);
		m_CurrentBasket.AnimHide();
		m_CurrentBasket = m_TargetBasket;
		m_CurrentBasket.SetCurrentBasket(true);
		m_CurrentBasket.SetPreDrawPath (mPreDraw);
		m_CurrentBasket.name = "BasketBoard_Current";
		m_CurrentBasket.m_SceneModeDunkShoot = this;
		m_CurrentBasket.transform.SetParent(null);
		m_CurrentBasket.m_HasBall = true;
		if (m_BallController.m_BallEffect.m_BoltJump != null) {
			m_BallController.m_BallEffect.m_BoltJump.EndObject = m_CurrentBasket.gameObject;
		}
		mPreDunkDetector.transform.SetParent(null);
		mPreDunkDetector.transform.position = new Vector3 (0,0,0);
	}

	/// <summary>
	/// Below score 5 the target is a plain normal basket. From 5, one of three equal cases adds an
	/// orbitan, swaps in a fixed-basket variant or changes nothing. From 10, once m_CountDunk
	/// reaches a draw from 2 to 5, a moving basket replaces the prefab, keeps any orbitan and
	/// resets the count. Example: a count of 3 against a draw of 4 gives no move.
	/// </summary>
	public void NextBasketBoard()
	{
		mShouldCapture = false;

		BasketDunkShoot newBasketPref = mPrefBasketNormal;
		OrbitanController orbitan = null;

		float posX = 0;
		float angleRot = 0;
	

		m_CountDunk += 1;
		bool isNextMove = false;
		if (m_Score >= 5) {
			int randType = UnityEngine.Random.Range(0, 3);
			switch (randType) {
			case 0: {
					orbitan = GetRandomOrbitan();
					break;
				}
			case 1: {
					newBasketPref = GetRandomBasketFix();
					break;
				}
			case 2: {
					break;
				}
			}
		}
		if (m_Score >= 10 && m_CountDunk >= UnityEngine.Random.Range(2, 6)) {
			newBasketPref = GetRandomMoveBasket();
			m_CountDunk = 0;
			isNextMove = true;
		}
		// A capture is armed only for a moving basket that carries an orbitan while the ball's
		// combo is above 3.
		if (isNextMove && orbitan != null && m_BallController.m_BallEffect.m_ComboCount > 3) {
			mShouldCapture = true;
		}
		if (mPrefBasketTest != null) {
			newBasketPref = mPrefBasketTest;
			orbitan = null;
			isNextMove = false;
		}

		// Static targets sit 1.5 to 2 units in from m_Dunk_PosX. For moving ones m_Dunk_PosX -
		// posX is the random 0 to 2.5 itself, so m_Dunk_PosX 5 with a draw of 1 gives posX 4 and x
		// = ±1.
		posX = UnityEngine.Random.Range (1.5f, 2f);
		if (isNextMove) {
			posX = m_Dunk_PosX - UnityEngine.Random.Range(0, 2.5f);
		}

		float rangeRandomAngle = newBasketPref.m_RangeRandomAngle;
		angleRot = UnityEngine.Random.Range(-rangeRandomAngle, rangeRandomAngle);

		m_TargetBasket = Instantiate(newBasketPref.gameObject).GetComponent<BasketDunkShoot>();
		m_TargetBasket.SetCurrentBasket(false);

		m_TargetBasket.name = "BasketBoard_Target";

		m_TargetBasket.m_SceneModeDunkShoot = this;
		m_TargetBasket.m_IsActive = true;
		Vector3 newBSScale = newBasketPref.transform.localScale;
		// Mirrors from the prefab's scale rather than the instance's, so repeated spawns never
		// compound the flip.
		if (m_Direct == BallController.MOVE_LEFT) {
			m_TargetBasket.transform.localScale = new Vector3(-newBSScale.x, newBSScale.y, newBSScale.z);

		}

		m_TargetBasket.m_DunkHitListener = m_DunkHitListener;

		m_BallController.m_Direct = m_Direct;

		// The target rises a random amount between the new basket's two height limits above the
		// current basket.
		float rangeHeigh = UnityEngine.Random.Range(m_TargetBasket.m_RandHeigh1, m_TargetBasket.m_RandHeigh2);
		m_TargetPosY = m_CurrentBasket.transform.position.y + rangeHeigh;
		m_ColliderCheckGameOver.offset = new Vector2 (m_ColliderCheckGameOver.offset.x, m_CurrentBasket.transform.position.y - 4.5f);
			
		// Side bounds and bounce detectors are lifted to the target height so that wall bounces
		// register around the target.
		m_BoundLeft.transform.position = new Vector3(m_BoundLeft.transform.position.x,m_TargetPosY,0);
		m_BoundRight.transform.position = new Vector3(m_BoundRight.transform.position.x,m_TargetPosY,0);
		m_BounceLeft.transform.position = new Vector3(m_BounceLeft.transform.position.x,m_TargetPosY,0);
		m_BouceRight.transform.position = new Vector3(m_BouceRight.transform.position.x,m_TargetPosY,0);
		// m_Direct is +1 or -1 here, which puts the basket on the side the ball is moving toward.
		// Example: m_Dunk_PosX 4, posX 1.5, direction left gives x = -2.5.
		Vector3 randomPos = new Vector3 (m_Direct * (m_Dunk_PosX - posX), m_TargetPosY, 0);
		m_TargetBasket.transform.SetParent (mBasketRig.transform);
		m_TargetBasket.SetPositionInfo (m_Direct, randomPos, false,angleRot);
		
		m_TargetBasket.SetBall(m_BallController);
		
		m_TargetBasket.Show();

		// The orbitan becomes a child centred on the basket, so it travels with moving baskets.
		if (orbitan != null) {
			OrbitanController newOrbitan = Instantiate (orbitan);
			newOrbitan.transform.SetParent (m_TargetBasket.transform);
			newOrbitan.transform.localPosition = Vector3.zero;
			newOrbitan.HideTrail ();
		}

		// Parenting the detector with a zero local offset keeps it on the target even when the
		// basket moves.
		mPreDunkDetector.transform.position = randomPos;
		mPreDunkDetector.transform.SetParent(m_TargetBasket.transform);
		mPreDunkDetector.transform.localPosition = new Vector3(0, 0, 0);
		// Runs after m_TargetBasket is assigned because the life pickup is placed relative to it.
		CheckAddLife();
		string basketName = newBasketPref.name;
		string orbitanName = orbitan != null ? orbitan.name : string.Empty;
		List<Parameter> param = new List<Parameter> ();
		param.Add (new Parameter ("basket_name", basketName));
		param.Add (new Parameter ("is_moving", isNextMove ? 1 : 0));
		param.Add (new Parameter ("orbitan_name", orbitanName));
		MyFirebase.getInstance ().TrackEvent ("NextBasket_Shoot", param.ToArray());
		MyFirebase.getInstance().SetUserProperty("LastBasket_Shoot", basketName + (orbitan != null ? "_" + orbitan.name : string.Empty));
	}

	/// <summary>
	/// When lives are below the maximum, Range(0, 4) == 1 gives a one-in-four chance of spawning a
	/// pickup one unit above the target's m_DunkPosStart.
	/// </summary>
	public void CheckAddLife()
	{
		if (mPrefLife == null) {
			return;
		}
		if (m_MainGameUI.GetLifeRemain () < m_MainGameUI.m_MaxLife) {
			int randomLife = UnityEngine.Random.Range (0, 4);
			if (randomLife == 1) {
				LifeController lifeController = Instantiate (mPrefLife);
				lifeController.transform.position = m_TargetBasket.m_DunkPosStart + new Vector3 (0, 1f, 0);
			}
		}
	}
	
	/// <summary>
	/// ChangeDirect runs before the delayed NextBasketBoard so that the new target appears on the
	/// opposite side. With a captured screenshot the next basket waits 2 seconds, the share layout
	/// opens at 1.5 seconds, and ball control stays off until a share callback restores it.
	/// </summary>
	public void DoGetScore(int score)
	{		
		SoundManager.getInstance().PlaySound(SoundConfig.sfx_score);
		m_MainGameUI.HideGuide(true);

		m_Score += score;
		UpdateScore(score);

		m_CanPlay = true;
		m_BallController.m_CanControll = true;
		m_BounceCount = 0;
		m_CollideWithEdge = false;
		ChangeDirect();
		ChangeCurrentBasket();

		OnBallReturnBasket ();
		CancelInvoke("ForceTimeOut");
		if (mTexScreenShot) {
			m_MainGameUI.ShowGuide("CRAZY !!!!!", 2f, true);
			Invoke("NextBasketBoard", 2f);
			Invoke("ShowLayoutShare", 1.5f);
			m_CurrentBasket.m_BallController.m_CanControll = false;
		} else {
			Invoke("NextBasketBoard", 0.5f);
		}
	}
	
	
	void ChangeDirect()
	{
		m_Direct = -m_Direct;
	}
	
	
	public void UpdateScore(int scoreBonus)
	{
		m_MainGameUI.UpdateScore(m_Score,scoreBonus);
	}

	/// <summary>
	/// Example: one clean bounce gives 1 + 1 = 2, plus 1*2 + 2 + 2 = 6 perfect bonus, which is 8.
	/// If the streak reaches 2 it adds 2 more, giving 10 and the messages "PERFECT X2", "BOUNCE"
	/// and "+10". An edge hit with no bounces gives 1.
	/// </summary>
	public void OnDunkHitted(float ballSpeed) {
		List<GameMsgController.ObjGameMsg> listObjMsg = new List<GameMsgController.ObjGameMsg> ();
		int scoreBonus = 1 + m_BounceCount;
		int scorePerfectBonus = m_BounceCount*2 + (m_CollideWithEdge == true ? 0 : 2);
		if (!m_CollideWithEdge && m_BounceCount > 0) {
			scorePerfectBonus += 2;
		}
		scoreBonus += scorePerfectBonus;

		m_BallController.DoIdle ();
		if (!m_CollideWithEdge) {
			if (m_BallController != null) {
				m_BallController.CountCombo ();
			}

            Color splashColor = Color.white;
            // At three or more combos the camera shakes, the splash uses the ball's skin colour,
            // the bolt effect starts and the background dims.
            if (m_BallController.m_CountCombo >= 3)
            {                
                m_CameraShake.Shake(1.2f, 4, 20);
                splashColor = m_BallController.m_SkinColor;
                m_BallController.m_BallEffect.StartBoltEffect();
                if (mBG != null) {
                    mBG.color = new Color(.5f,.5f,.5f);
                }
            }
            m_SplashEffect.StartEffect(splashColor);

			SoundManager.getInstance().PlaySound(SoundConfig.sfx_score_combo);
			m_PerfectCount += 1;
			if (m_PerfectCount >= 2) {
				scoreBonus += m_PerfectCount;
			}
			listObjMsg.Add (new GameMsgController.ObjGameMsg (m_PerfectCount > 1 ? "PERFECT X" + m_PerfectCount : "PERFECT", mColorMsgPEFECT, 1f));
		} else {
			// An edge hit breaks the streak; the UI combo counter ticks only if a streak existed.
			if (m_PerfectCount > 0) {			
				m_MainGameUI.CountCombo ();
			}
			m_PerfectCount = 0;
			m_BallController.ResetCombo ();
            if (mBG != null) {
                mBG.color =  Color.white;
            }
        }
		m_MainGameUI.ShowPerfectCount (m_PerfectCount);
		if (!m_CollideWithEdge) {
		}

		if (m_BounceCount > 0) {
			listObjMsg.Add (new GameMsgController.ObjGameMsg ("BOUNCE", mColorMsgBounce, 1f));
		}
		listObjMsg.Add (new GameMsgController.ObjGameMsg ("+" + scoreBonus, mColorMsgScore, 2));
		// Messages stack downward at 0.7 units apiece, so the first appears highest, and each
		// shows 0.2 seconds after the previous one.
		for (int i = 0; i < listObjMsg.Count; i++) {
			GameMsgController msgController = Instantiate (mMsgController);
			msgController.transform.position = m_TargetBasket.transform.position + (new Vector3 (0, 0.7f, 0) * (listObjMsg.Count - 1 - i));
			msgController.ShowWithDelay (listObjMsg [i], i * 0.2f);
		}		
		listObjMsg.Clear ();

		// Called last because it swaps the baskets that the message positions above were read
		// from.
		DoGetScore(scoreBonus);
	}

	public void OnContinueGame(int saveLifeCount) {
		m_CanPlay = true;
		// Both rigidbody and transform are set so the ball is placed 0.5 above the current basket
		// at once.
		Vector3 posBall = m_CurrentBasket.transform.position + new Vector3 (0, 0.5f, 0);
		m_BallController.m_RigidBody.position = posBall;
		m_BallController.transform.position = posBall;
			
		m_BallController.gameObject.SetActive (true);
		m_BallController.m_CanControll = true;
		m_BallController.DoJumpUp ();
		m_MainGameUI.HideGuide (true);
		m_CurrentBasket.EnableAllCollider ();
		m_BallController.m_IsActive = true;
		CancelInvoke("ForceTimeOut");
		OnBallReturnBasket ();
		if (m_FollowCamera != null) {
			m_FollowCamera.StartFollow(m_BallController.transform,false);
		}
	}
	
	/// <summary>
	/// The first ball contact schedules ForceTimeOut 0.2 seconds later and disables the trigger, so
	/// it fires once per shot until DoStartShoot enables it again.
	/// </summary>
	void OnTriggerStay2D(Collider2D collision)
	{
		if (!m_MainGameUI.m_UIMainGame.activeSelf) {
			return;
		}
		if (collision.gameObject.CompareTag(GameTags.Ball))
		{
			CancelInvoke("ForceTimeOut");
			Invoke("ForceTimeOut",0.2f);
			m_ColliderCheckGameOver.enabled = false;
		}
	}
	
	/// <summary>
	/// Ignored once the main game UI is hidden; otherwise it locks control, clears the combo and
	/// lets the UI decide on game over.
	/// </summary>
	void ForceTimeOut()
	{
		if (!m_MainGameUI.m_UIMainGame.activeSelf) {
			return;
		}
		m_BallController.m_CanControll = false;
		m_CanPlay = false;
		m_BallController.ResetCombo();
		m_MainGameUI.ShowPerfectCount(0);
		m_MainGameUI.CheckToShowGameOver();
		if (m_FollowCamera != null) {
			m_FollowCamera.StopFollow ();
		}
	}

	/// <summary>
	/// A trap hit waits 2 seconds, time for the boom effect, before the timeout runs.
	/// </summary>
	public void OnBallCollideWithDestroy(GameObject trap) {
		CancelInvoke("ForceTimeOut");
		Invoke("ForceTimeOut",2f);
		m_BallController.StartEffectBoom ();
	}

	/// <summary>
	/// Each loop takes 3 seconds: wait 1, show, wait 0.2, slide 1 left and 3 down over 0.8, wait
	/// 0.5, fade over 0.5, hide.
	/// </summary>
	void ShowGuide() {
		mSprGuide = GameObject.Find("SprGuide");
		if (mSprGuide == null) {
			return;
		}
		Vector3 posStart = m_CurrentBasket.transform.position;
		Vector3 posEnd = posStart - new Vector3(1, 3, 0);
		mSprGuide.transform.position = posStart;
		mSprGuide.gameObject.SetActive(false);
		Sequence mySequence = DOTween.Sequence();
		// A loop count of -1 repeats the guide animation until HideGuide destroys the sprite on
		// the first aim, which kills the linked sequence.
		mySequence.SetLoops(-1);
		mySequence.SetLink(mSprGuide);

		mySequence.AppendInterval(1.0f);
		mySequence.AppendCallback(() => {
			mSprGuide.gameObject.SetActive(true);
		});
		mySequence.AppendInterval(.2f);
		mySequence.Append(mSprGuide.transform.DOMove(posEnd, .8f));
		mySequence.AppendInterval(.5f);
		mySequence.Append(mSprGuide.GetComponent<SpriteRenderer>().DOFade(0, .5f));
		mySequence.AppendCallback(() => {
			mSprGuide.gameObject.SetActive(false);
		});
		mySequence.Play();
	}

	void HideGuide() {
		if (mSprGuide == null) {
			return;
		}
		Destroy(mSprGuide);
	}


	/// <summary>
	/// Disabling the fall trigger here keeps a ball pulled low during aiming from counting as a
	/// fall.
	/// </summary>
	public void OnStartAiming() {
		m_FollowCamera.StopFollow();
		m_ColliderCheckGameOver.enabled = false;
		mPreDraw.SetColorDraw(m_BallController.m_SkinColor);
		HideGuide();
		m_MainGameUI.HideGuide(true);
	}

	/// <summary>
	/// Cancelling the timeout here is what stops a shot that lands back in a basket from ending the
	/// game.
	/// </summary>
	public void OnBallReturnBasket() {
		m_FollowCamera.m_Offset = new Vector3 (0,-m_FitCamera.heightToBeSeen/5,0);
		CancelInvoke("ForceTimeOut");
	}

	/// <summary>
	/// Any shot that is not resolved within 6 seconds ends in ForceTimeOut; the target's colliders
	/// are enabled so it can catch the ball.
	/// </summary>
	public void OnStartShoot() {
		
		Invoke("DoStartShoot", .1f);
		CancelInvoke("ForceTimeOut");
		Invoke("ForceTimeOut",6f);
		if (m_TargetBasket != null) {
			m_TargetBasket.EnableAllCollider();
		}
	}

	/// <summary>
	/// Camera follow and the fall trigger start 0.1 seconds after the shot, and the edge flag is
	/// cleared for the new shot.
	/// </summary>
	public void DoStartShoot() {
		m_FollowCamera.m_Offset = new Vector3 (0, -m_FitCamera.heightToBeSeen/2, 0);
		m_FollowCamera.StartFollow(m_BallController.transform,false);
		

		m_ColliderCheckGameOver.enabled = true;
		m_CollideWithEdge = false;
	}

	/// <summary>
	/// Every bounce adds to the score bonus, but a particle appears only at speeds of 2 or more and
	/// is destroyed after 2 seconds.
	/// </summary>
	public void OnBounce(Vector3 contactPoint) {
		m_BounceCount += 1;
		if (m_BallController.m_RigidBody.velocity.magnitude >= 2f) {
			ParticleSystem particleBounce = Instantiate (m_PrefBounceEffect);
			particleBounce.Play ();
			particleBounce.transform.position = contactPoint;
			Destroy (particleBounce.gameObject, 2f);
		}
	}

	/// <summary>
	/// Edge contact marks the shot as not perfect, which ends the streak in OnDunkHitted.
	/// </summary>
	public void OnCollisionWithEdge(Vector3 contactPoint) {
		m_CollideWithEdge = true;
		if (m_BallController.m_RigidBody.velocity.magnitude >= 2f) {
			ParticleSystem particleBounce = Instantiate (m_PrefBounceEffect);
			particleBounce.Play ();
			particleBounce.transform.position = contactPoint;
			Destroy (particleBounce.gameObject, 2f);
		}
	}

	/// <summary>
	/// The capture runs asynchronously; OnCaptureFinish stores the texture, and DoGetScore checks
	/// it to choose the share path.
	/// </summary>
	public void OnPreDunk(bool isPreDunk) {
		if (mShouldCapture && mCountCapture <= 0) {
			ScreenCapture.getInstance ().CaptureScreen (OnCaptureFinish);
		}
	}

	public void OnCaptureFinish(Texture2D tex) {
		mTexScreenShot = tex;
	}

	/// <summary>
	/// Clearing the texture afterwards sends later scores down the normal path; both the share and
	/// cancel callbacks return ball control.
	/// </summary>
	public void ShowLayoutShare() {
		if (mTexScreenShot != null) {
			mCountCapture += 1;
			MyFirebase.getInstance().TrackEvent("ShareScreenShot_Show","score", (float) m_Score);
			LayoutShareImage.showLayoutShare(mTexScreenShot, ()=> {
                m_CurrentBasket.m_BallController.m_CanControll = true;
                MyFirebase.getInstance().TrackEvent("ShareScreenShot_ClickShare","score", (float) m_Score);
			}
			, ()=> {
                m_CurrentBasket.m_BallController.m_CanControll = true;
                MyFirebase.getInstance().TrackEvent("ShareScreenShot_ClickCancel","score", (float) m_Score);
			});
			mTexScreenShot = null;
		}
	}

	/// <summary>
	/// Answers the "OnLifeTrigger" notification by adding one life and refreshing the UI.
	/// </summary>
	void OnLifeTrigger() {
		m_MainGameUI.m_LifeCount += 1;
		m_MainGameUI.UpdateLifeCount();
	}


	#endregion
}

/*
 * Runs a drop-mode round in which a hanging ball and a basket board appear on opposite sides. A
 * tap releases the ball, and the board's hit listener reports its speed through OnDunkHitted,
 * which turns it into a score. A score flips the side, and after m_DelayNextBall a new ball and
 * board are spawned. A miss is detected either by this object's trigger or by the 8-second timeout
 * each tap schedules; both end in CheckGameOver. ForceTimeOut is called only through Invoke and is
 * cancelled on scoring, continuing and at the start of CheckGameOver, so a stale timer cannot end
 * play for a later ball.
 */
using UnityEngine;

public class SceneModeDrop : MyScene {

	public MainGameUI m_MainGameUI;
	public int m_Score = 0;
	private int m_CountTryAgain = 0;
	private int m_CountDunk = 0;

	private GameObject m_PrefabsHangingBallLeft;
	private GameObject m_PrefabsHangingBallRight;
	private GameObject m_PrefabsBasketBoard;

	public BallController m_CurrentBall;
	public GameObject m_CurrentHangingBall;
	public DunkManager m_CurrentDunk;

	/// <summary>
	/// Side sign: it multiplies the board's x position and picks the hanging-ball prefab, starts as
	/// MOVE_RIGHT after each reset, and is negated on every score.
	/// </summary>
	public int m_Direct = 0;
	/// <summary>
	/// These three defaults are overwritten from the camera's visible area in SetupScreenAndCamera.
	/// </summary>
	public float m_Dunk_PosX = 5;
	public float m_Height = 18;
	public float m_Width = 10;
	/// <summary>
	/// Gates both taps and CheckGameOver; it becomes false at game over and is set true again only
	/// by ResetGameData, RestartGame or OnContinueGame.
	/// </summary>
	private bool m_CanPlay = false;

	public bool m_GameOver = false;

	public FitCamera m_FitCamera;
	public DunkHitListener m_DunkHitListener;

	public GameObject m_LeftWall;
	public GameObject m_RightWall;
	public GameObject m_Ground;
	public GameObject m_Top;

	/// <summary>
	/// Consecutive hits scoring at least 2; each new ball copies this value. m_PerfectCount tracks
	/// the same streak but also adds bonus points.
	/// </summary>
	private int m_CountCombo = 0;
	private int m_PerfectCount = 0;

	public SplashEffect m_SplashEffect;
	public CameraControl m_CameraShake;

	/// <summary>
	/// Optional hooks, invoked with each new hanging ball and with each awarded score.
	/// </summary>
	public System.Action<BallHangingController> m_OnNextBall;
	public System.Action<int> m_OnGetScore;
	public float m_DelayNextBall;

	/// <summary>
	/// Start this instance.
	/// </summary>
	public void Start () {
		base.Start ();
		ApplicationConfig.getInstance ().m_GameMode = GameConfig.MODE_DROP;

		SetupScreenAndCamera ();

		LoadPrefabs ();

		//FIND OBJECT
		if (GameObject.FindGameObjectWithTag (GameTags.Ball) != null) {
			// The ball placed in the scene is picked up here, so the first NextHangingBall call
			// deactivates and destroys it like any previous ball.
			m_CurrentBall = GameObject.FindGameObjectWithTag (GameTags.Ball).GetComponent<BallController> ();
		}
			
		// The hanging ball and board placed in the scene are removed, and the first playable ones
		// come from the delayed calls below; m_CurrentDunk must be assigned before Start runs.
		Destroy (m_CurrentHangingBall);
		Destroy (m_CurrentDunk.gameObject);

		ResetGameData ();
		m_MainGameUI.ResetUI ();

		//START GAME
		m_MainGameUI.m_OnTouchScreen = OnTouchScreen;

		// The tap guide is skipped in tutorial mode.
		if (!ApplicationConfig.getInstance ().m_IsTutorial) {
			m_MainGameUI.ShowGuide ("TAP TO DUNK", 0, true);
		}
		UpdateScore (0);


		// OnDunkHitted is the only scoring path, so the listener is located by tag when it is not
		// assigned.
		if (m_DunkHitListener == null) {
			m_DunkHitListener = GameObject.FindGameObjectWithTag (GameTags.DunkHitListener).GetComponent<DunkHitListener> ();
		}
		m_DunkHitListener.OnDunkHitted = OnDunkHitted;
		m_MainGameUI.OnContinueGame = OnContinueGame;
	
		// Ball and board spawn after the same delay, so both are built with the same m_Direct.
		Invoke ("NextHangingBall", m_DelayNextBall);
		Invoke ("NextBasketBoard", m_DelayNextBall);
	}

	private void LoadPrefabs(){
		m_PrefabsHangingBallLeft = (GameObject)Resources.Load ("Prefabs/GamePlay/balls/Ball_Hanging_Left");
		m_PrefabsHangingBallRight = (GameObject)Resources.Load ("Prefabs/GamePlay/balls/Ball_Hanging_Right");
		m_PrefabsBasketBoard = (GameObject)Resources.Load ("Prefabs/GamePlay/BasketBoard");
	}

	private void ResetGameData(){	
		m_Score = 0;
		m_CountTryAgain = 0;
		m_Direct = BallController.MOVE_RIGHT;
		m_CanPlay = true;
		UpdateScore (0);
	}

	private void SetupScreenAndCamera(){
		m_FitCamera.SetupScreenAndCamera (10);

		// Example: a visible width of 10 puts the board at x = ±4 and the walls at x = -6 and 6,
		// one unit beyond each edge.
		m_Dunk_PosX = m_FitCamera.widthToBeSeen / 2 - 1;
		m_Height = m_FitCamera.heightToBeSeen;
		m_Width = m_FitCamera.widthToBeSeen;

		m_LeftWall.transform.position = new Vector3 (- m_FitCamera.widthToBeSeen / 2 - 1, 0, 0);
		m_RightWall.transform.position = new Vector3 (m_FitCamera.widthToBeSeen / 2 + 1, 0, 0);
		m_Top.transform.position = new Vector3 (m_Top.transform.position.x, m_Height, m_Top.transform.position.z);
		// The ground and this trigger object both sit 15 units below the top; with a height of 18
		// that is y = 3.
		m_Ground.transform.position = new Vector3 (m_Ground.transform.position.x, m_Height - 15, m_Ground.transform.position.z);

		transform.position = new Vector3 (transform.position.x, m_Height - 15, transform.position.z);
	}

	private void OnTouchScreen(){
		DoJump ();
	}

	/// <summary>
	/// Dos the jump.
	/// </summary>
	private void DoJump(){
		// Each tap schedules a fresh 8-second ForceTimeOut; if no score cancels it, the ball is
		// judged a miss.
		if (m_CanPlay && m_CurrentHangingBall != null) {
			m_CurrentHangingBall.GetComponent<BallHangingController> ().DoJump ();
			Invoke ("ForceTimeOut", 8);
		}
	}

	/// <summary>
	/// Unlike Start and OnContinueGame, this spawns the ball and board at once, with no delay, and
	/// leaves the combo counters as they are.
	/// </summary>
	public void RestartGame(){
		ResetGameData ();
		m_MainGameUI.ResetUI ();
		UpdateScore (0);
		m_CanPlay = true;
		NextHangingBall ();
		NextBasketBoard ();
	}

    /// <summary>
    /// Checks the game over.
    /// </summary>
    public void CheckGameOver(){
		if(m_CanPlay){
            CancelInvoke("ForceTimeOut");

            // Free retry: allowed only for a score of 0, with no retry used yet, at most one
            // session, and at most 5 game overs in this mode. It spawns a new ball after 2 s,
            // keeps the current board and leaves m_CanPlay true.
            if (m_Score == 0 && m_CountTryAgain == 0 && GameConfig.GetCountSession() <= 1 && GameConfig.GetCountGameOver(ApplicationConfig.getInstance().m_GameMode) <= 5){
                m_CountTryAgain++;
                m_MainGameUI.ShowGuide("Oh no. Try again!", 2, true);
                Invoke("NextHangingBall", 2);
            }
            else{
                // Clearing m_CanPlay blocks further taps and makes later timeouts or trigger hits
                // do nothing.
                m_CanPlay = false;

                if (m_CurrentDunk)
                {
                    m_CurrentDunk.AnimHide();
                }
                m_MainGameUI.CheckToShowGameOver();
            }   
		}
	}

	/// <summary>
	/// The previous board is animated out before the new one is made; a left-side board is mirrored
	/// with a negative x scale.
	/// </summary>
	public void NextBasketBoard(){
		if (m_CurrentDunk) {
			m_CurrentDunk.AnimHide ();
		}

		DunkManager dunk = Instantiate (m_PrefabsBasketBoard).GetComponent<DunkManager>();
		if (m_Direct == BallController.MOVE_LEFT) {
			dunk.transform.localScale = new Vector3 (-1, 1, 1);
		}
		dunk.m_DunkHitListener = m_DunkHitListener;

		float height = 65;
		float posX = 0;
		float rotate = 0;
		bool back = true;

		// Height is a percentage of the visible width measured down from the top; integer
		// Random.Range excludes its maximum, so below score 15 the value is 55 to 64.
		if (m_Score < 15) {
			height = Random.Range (55, 65);
		} else if (m_Score < 30) {
			height = Random.Range (65, 85);
		} else {
			height = Random.Range (65, 100);
		}

		m_CountDunk++;
		// From score 15, each board adds to m_CountDunk and is compared with a new threshold from
		// 2 to 6. When the count reaches it, the board is moved 0.5 to 2.5 units inward and the
		// counter resets. The board is also tilted -20 to 19 degrees if the count is at least 4,
		// and from score 30 it loses its back with a 1 in 3 chance.
		if (m_Score >= 15 && m_CountDunk >= Random.Range (2, 7)) {
			if(m_CountDunk >= 4){
				rotate = Random.Range (-20, 20);
			}
			if(m_Score >= 30 && Random.Range(1, 4) >= 3){
				back = false;
			}
			posX = Random.Range (0.5f, 2.5f);
			m_CountDunk = 0;
		}

		// Example: m_Direct 1, m_Dunk_PosX 4, posX 0, m_Height 18, m_Width 10 and height 60 give
		// (4, 18 - 6, 0) = (4, 12, 0).
		Vector3 position = new Vector3(m_Direct * (m_Dunk_PosX - posX), m_Height - m_Width * (height / 100), 0);
		dunk.SetPositionInfo (m_Direct, position, back, rotate);

		dunk.SetBall (m_CurrentBall);
		dunk.Show ();
		m_CurrentDunk = dunk;
	}

	/// <summary>
	/// Dos the change direct.
	/// </summary>
	private void ChangeDirect(){
		m_Direct = -m_Direct;
	}

    /// <summary>
    /// Nexts the hanging ball.
    /// </summary>
    public void NextHangingBall()
    {
        // Destroying the previous hanging ball after 5.5 s leaves time for its leftover animation;
        // a null reference here is skipped by Unity's Destroy.
        GameObject lastHang = m_CurrentHangingBall;
        Destroy(lastHang, 5.5f);

        if (m_CurrentBall != null)
        {
            BallController lastBall = m_CurrentBall;
            lastBall.m_IsActive = false;
            // Retagging stops OnTriggerStay2D, which matches only the Ball tag, from judging the
            // old ball as a miss.
            lastBall.tag = GameTags.BallInactive;
            lastBall.ResetComboWithDelay(0.5f);
            Destroy(lastBall.gameObject, 5.45f);
        }

        // The prefab is chosen opposite to the direction, so the ball hangs on the side away from
        // the board.
        m_CurrentHangingBall = (m_Direct == BallController.MOVE_RIGHT) ? Instantiate(m_PrefabsHangingBallLeft) : Instantiate(m_PrefabsHangingBallRight);
        BallHangingController hangController = m_CurrentHangingBall.GetComponent<BallHangingController>();
        m_CurrentBall = hangController.m_BallController;
        // The new ball inherits the running combo.
        m_CurrentBall.m_CountCombo = m_CountCombo;

        if (m_OnNextBall != null)
        {
            m_OnNextBall(hangController);
        }
    }

	/// <summary>
	/// Dos the get score.
	/// </summary>
	/// <param name="score">Score.</param>
	public void DoGetScore(int score){
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_score);

		// Cancelling the pending timeout keeps the scored ball from being judged a miss.
		CancelInvoke ("ForceTimeOut");
		m_Score += score;
		UpdateScore (score);
		// The side is flipped before the delayed spawns below, so the next ball and board use the
		// new side.
		ChangeDirect ();

		if (m_CurrentBall != null) {
			m_CurrentBall.m_IsActive = false;
		}

		Invoke ("NextHangingBall", m_DelayNextBall);
		Invoke ("NextBasketBoard", m_DelayNextBall);

		if (!ApplicationConfig.getInstance ().m_IsTutorial) {
			m_MainGameUI.HideGuide (true);
		}

		if (m_OnGetScore != null) {
			m_OnGetScore (score);
		}
	}

	/// <summary>
	/// Updates the score.
	/// </summary>
	/// <param name="scoreBonus">Score bonus.</param>
	public void UpdateScore(int scoreBonus){
		m_MainGameUI.UpdateScore (m_Score, scoreBonus);
	}

	/// <summary>
	/// Raises the trigger stay2 d event.
	/// </summary>
	/// <param name="col">Col.</param>
	void OnTriggerStay2D(Collider2D col) {
		if (col.gameObject.CompareTag (GameTags.Ball)) {
			BallController ball = col.gameObject.GetComponent<BallController>();
			// Only an active ball counts. Deactivating and retagging it here stops later stay
			// events from repeating this, and the 0.2 s ForceTimeOut then runs the game-over
			// check.
			if (ball != null && ball.m_IsActive) {
				Destroy (m_CurrentHangingBall, 1.5f);
				if (m_CurrentBall != null) {
					m_CurrentBall.m_IsActive = false;
					m_CurrentBall.tag = GameTags.BallInactive;
					m_CurrentBall.ResetComboWithDelay (0.5f);
					Destroy (m_CurrentBall.gameObject, 1.45f);
				}
				Invoke ("ForceTimeOut", 0.2f);
			}
		}
	}

    /// <summary>
    /// Raises the dunk hitted event.
    /// </summary>
    /// <param name="ballSpeed">Ball speed.</param>
    public void OnDunkHitted(float ballSpeed)
    {
        // A score of 2 or more counts as a perfect hit; anything lower ends the streak.
        int score = GameConfig.GetScoreFromSpeed(ballSpeed);
        if (score >= 2)
        {
            CountCombo();

            Color colorEffect = Color.white;

            // From the third consecutive perfect hit, the camera shakes and the splash uses the
            // skin color; the bolt is placed at ground height under the current ball, which must
            // exist.
            if (m_CountCombo >= 3)
            {
                m_CameraShake.Shake(1.2f, 4, 20);

                colorEffect = m_CurrentBall.m_SkinColor;

                Vector3 posBolt = m_Ground.transform.position;
                posBolt.x = m_CurrentBall.transform.position.x;
                m_CurrentBall.m_BallEffect.StartBoltEffect(posBolt);

                m_SplashEffect.StartNightMode();
            }

            m_SplashEffect.StartEffect(colorEffect);

            // Bonus points start with the second consecutive perfect hit: with a base of 2, the
            // first scores 2, the second 2 + 2 = 4 and the third 2 + 3 = 5.
            m_PerfectCount++;
            if (m_PerfectCount >= 2)
            {
                score += m_PerfectCount;
            }
        }
        else
        {
            // Missing a perfect after a streak notifies the UI once, then resets both counters and
            // ends night mode.
            if (m_PerfectCount > 0)
            {
                m_MainGameUI.CountCombo();
            }

            m_PerfectCount = 0;
            ResetCombo();

            m_SplashEffect.StopNightMode();
        }

        // After a hit that is not perfect, this shows 0 because the count was just reset.
        m_MainGameUI.ShowPerfectCount(m_PerfectCount);
        DoGetScore(score);
    }

	/// <summary>
	/// Raises the continue game event.
	/// </summary>
	/// <param name="saveLifeCount">Save life count.</param>
	public void OnContinueGame(int saveLifeCount){
		// ResetGameData clears the score, the retry count and the direction, so the score is saved
		// first and restored after it.
		int lastScore = m_Score;
		ResetGameData ();
		m_Score = lastScore;
		m_CanPlay = true;
		UpdateScore (0);
		Invoke ("NextHangingBall", m_DelayNextBall);
		Invoke ("NextBasketBoard", m_DelayNextBall);
		// Any timeout from the failed ball is cancelled so it cannot end the continued game.
		CancelInvoke ("ForceTimeOut");
	}

	/// <summary>
	/// Counts the combo.
	/// </summary>
	public void CountCombo(){
		m_CountCombo++;
	}

	/// <summary>
	/// Resets the combo.
	/// </summary>
	public void ResetCombo(){
		m_CountCombo = 0;
	}

	/// <summary>
	/// Forces the time out.
	/// </summary>
	private void ForceTimeOut(){
		// This method is called only by name through Invoke and CancelInvoke strings, so renaming
		// it would silently stop the timeouts.
		CheckGameOver ();
	}
}

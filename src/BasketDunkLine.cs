/*
 * A hoop that rises into place, waits for play, and reacts when the ball hits it. Start keeps the
 * spawn position as the resting point, sets a hidden point 8 units below it, and wires the hit and
 * edge callbacks. Show moves the hoop up with iTween, and when the tween completes it restarts the
 * DOTweenPath and shows its line; AnimHide moves the hoop back down and then destroys it. A hit is
 * accepted only while m_IsActive is set; it notifies the listener, freezes movement and may play
 * the burn effects. Trigger callbacks report the ball's return to the scene, but only while this
 * is the current basket.
 */
using DG.Tweening;
using UnityEngine;

public class BasketDunkLine : MonoBehaviour
{

	public PreDrawShootPath m_PreDrawShootPath;
	public DunkHitListener m_DunkHitListener;
	public DunkHitDetectModeShoot m_DunkHitDetect;
	public IScoreManager m_ScoreManager;

	public float m_HitSpeed;
	public bool m_IsActive = false;
	public bool m_IsCurrentBasket = false;

	/// <summary>
	/// Start sets this from the sign of the spawn x: BallController.MOVE_RIGHT when x &gt; 0,
	/// otherwise MOVE_LEFT, so x = 0 gives MOVE_LEFT.
	/// </summary>
	public int m_Direct = 1;

	private float m_DeltaPos = 6f;
	private float m_SpeedShow = 8f;
	private float m_SpeedShoot = 25f;

	/// <summary>
	/// Resting position on screen; m_DunkPosEnd is the off-screen point 8 units below it, and both
	/// the show and hide tweens use it.
	/// </summary>
	public Vector3 m_DunkPosStart;
	public Vector3 m_DunkPosEnd;

	private BallController m_BallController;
	public NetController m_NetController;

	public ParticleSystem m_BurnParticle;
	public ParticleSystem m_SmokeParticle;

	public Rigidbody2D[] m_ListRigidBody;

	public Rigidbody2D m_RigidBody;

	public SpriteRenderer[] listSPR;

	public bool m_HasBoard = true;
	public GameObject m_BasketBoard;
	/// <summary>
	/// Dark grey tint that AnimBurn puts on every sprite in listSPR.
	/// </summary>
	private Color colorBurn = new Color (0.2f, 0.2f, 0.2f);

	public bool m_HasBall = false;
	public SceneModeDunkLine m_SceneModeDunkLine;

	public LineRenderer m_NetLineRender;
	Vector3 m_NetOriginPos;

	public BasketEdgeController m_EdgeLeft;
	public BasketEdgeController m_EdgeRight;

	public LineMovePath m_LineMovePath;

	// Use this for initialization
	void Start()
	{
		m_RigidBody = GetComponent<Rigidbody2D>();
		m_ScoreManager = GameObject.FindGameObjectWithTag(GameTags.ScoreManager).GetComponent<IScoreManager>();
		// SetPositionInfo leaves the transform at the end point, so the next line puts it back at
		// the start point; passing m_HasBoard keeps the board setting from the inspector.
		SetPositionInfo(transform.position.x > 0 ? BallController.MOVE_RIGHT : BallController.MOVE_LEFT, transform.position, m_HasBoard);
		transform.position = m_DunkPosStart;

		if (m_DunkHitListener == null)
		{
			m_DunkHitListener = GameObject.FindGameObjectWithTag(GameTags.DunkHitListener).GetComponent<DunkHitListener>();
		}

		// From here on, hits come in through DoHitted and rim contacts through
		// OnBallCollisionWithEdge.
		m_DunkHitDetect.OnHitted = DoHitted;
		m_NetOriginPos = m_NetLineRender.GetPosition(0);

		m_HasBall = false;

		m_EdgeLeft.m_OnCollisionWithEdge = OnBallCollisionWithEdge;
		m_EdgeRight.m_OnCollisionWithEdge = OnBallCollisionWithEdge;

		// The path stays paused until Show's tween completes and calls EnableMovement.
		DisableMovement();
	}

	public void SetBall(BallController ball)
	{
		m_BallController = ball;
		m_DunkHitDetect.m_BallRigidBody = m_BallController.GetComponent<Rigidbody2D>();
	}

	/// <summary>
	/// deltaRotation is added to the current z angle rather than replacing it, so two calls with 15
	/// give 30. A position of (3, 2, 0) gives an end point of (3, -6, 0).
	/// </summary>
	public void SetPositionInfo(int direct, Vector3 position, bool hasBoard = true, float deltaRotation = 0)
	{
		m_HasBoard = hasBoard;
		m_Direct = direct;
		m_DunkPosStart = position;
		m_DunkPosEnd = new Vector3(m_DunkPosStart.x, m_DunkPosStart.y - 8, m_DunkPosStart.z);
		transform.position = m_DunkPosEnd;

		Vector3 newAngle = transform.rotation.eulerAngles + new Vector3(0, 0, deltaRotation);
		transform.rotation = Quaternion.Euler(newAngle);
		if (m_BasketBoard != null)
		{
			m_BasketBoard.SetActive(m_HasBoard);
		}
	}

	/// <summary>
	/// Only a basket that SetCurrentBasket made non-current is active, and AnimHitted clears the
	/// flag, so each activation scores at most one hit.
	/// </summary>
	public void DoHitted(float hitSpeed)
	{
		if (!m_IsActive)
		{
			return;
		}

		if (m_DunkHitListener == null)
		{
			m_DunkHitListener = GameObject.FindGameObjectWithTag(GameTags.DunkHitListener).GetComponent<DunkHitListener>();
		}

		this.m_HitSpeed = hitSpeed;
		m_DunkHitListener.DunkHitted(m_HitSpeed);

		DisableMovement();
		AnimHitted();
	}

	void AnimBurn()
	{
		foreach (SpriteRenderer spr in listSPR)
		{
			spr.color = colorBurn;
		}

		m_BurnParticle.Play();
		m_SmokeParticle.Play();

		m_NetController.AnimBurn();
		m_NetLineRender.startColor = Color.black;
		m_NetLineRender.endColor = Color.black;
		if (GameConfig.GetVibrateOn())
		{
			Handheld.Vibrate();
		}
	}

	/// <summary>
	/// Colliders go off and the path is paused first, so the basket neither collides nor drifts
	/// during the entry tween.
	/// </summary>
	public void Show()
	{
		DisableAllCollider();
		DisableMovement();
		AnimShow();
	}

	void AnimShow()
	{
		transform.position = m_DunkPosEnd;
		// iTween calls OnMoveToShowComplete by its name, so renaming that method silently drops
		// the callback.
		iTween.MoveTo(gameObject, iTween.Hash("position", m_DunkPosStart, "speed", m_SpeedShow,
			"easeType", iTween.EaseType.easeInOutBack, "oncomplete", "OnMoveToShowComplete"));
	}

	/// <summary>
	/// Hides the aim preview and destroys the LineMovePath component before the downward tween;
	/// OnMoveToHideComplete then destroys the whole basket.
	/// </summary>
	public void AnimHide()
	{
		if (m_PreDrawShootPath != null)
		{
			m_PreDrawShootPath.HidePath();
		}
			
		if (m_LineMovePath != null) {
			GameObject.Destroy (m_LineMovePath);
		}
		iTween.MoveTo(gameObject, iTween.Hash("position", m_DunkPosEnd, "speed", m_SpeedShow,
			"easeType", iTween.EaseType.easeInOutBack, "oncomplete", "OnMoveToHideComplete"));
	}

	/// <summary>
	/// The path is paused, not killed, so EnableMovement's DORestart(true) can replay it from the
	/// beginning.
	/// </summary>
	void DisableMovement()
	{
		DOTweenPath movePath = gameObject.GetComponent<DOTweenPath> ();
		if (movePath != null) {
			movePath.GetTween ().Pause ();
		}

		if (m_LineMovePath != null) {
			m_LineMovePath.HideLine ();
		}
	}

	void EnableMovement()
	{
		DOTweenPath movePath = gameObject.GetComponent<DOTweenPath> ();
		if (movePath != null) {
			movePath.DORestart (true);
		}

		if (m_LineMovePath != null) {
			m_LineMovePath.ShowLine ();
		}
	}

	/// <summary>
	/// Setting simulated to false takes each body and its colliders out of physics;
	/// EnableAllCollider reverses this and also switches them to continuous collision detection.
	/// </summary>
	public void DisableAllCollider()
	{
		foreach (Rigidbody2D rb in m_ListRigidBody)
		{
			rb.simulated = false;
		}

		if (m_RigidBody != null)
		{
			m_RigidBody.simulated = false;
		}
	}

	public void EnableAllCollider()
	{
		foreach (Rigidbody2D rb in m_ListRigidBody)
		{
			rb.simulated = true;
			rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
		}

		if (m_RigidBody != null)
		{
			m_RigidBody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
			m_RigidBody.simulated = true;
		}
	}

	/// <summary>
	/// Passes the flag to each NeedWakePhysics found under this object.
	/// </summary>
	public void WakeUp(bool wakeUp)
	{
		NeedWakePhysics[] wakePhysics = GetComponentsInChildren<NeedWakePhysics>();
		foreach (NeedWakePhysics wake in wakePhysics)
		{
			wake.WakeUp(wakeUp);
		}
	}

	/// <summary>
	/// The score comes from GameConfig.GetScoreFromSpeed. A score of 2 with a combo of 3 plays both
	/// the sound and the burn, a score of 2 with a combo of 2 plays only the sound, and a score of
	/// 1 plays neither.
	/// </summary>
	public void AnimHitted()
	{		
		m_IsActive = false;
		if (m_BallController == null)
		{
			// Used when SetBall was never called.
			m_BallController = GameObject.FindGameObjectWithTag(GameTags.Ball).GetComponent<BallController>();
		}

		int comboCount = m_BallController.m_CountCombo;
		int score = GameConfig.GetScoreFromSpeed(m_HitSpeed);


		if (score >= 2)
		{
			SoundManager.getInstance().PlaySound(SoundConfig.sfx_collision);
		}

		if (score >= 2 && comboCount >= 3)
		{
			AnimBurn();
		}
	}

	void OnMoveToHideComplete()
	{
		Destroy(gameObject);
	}

	void OnMoveToShowComplete()
	{
		EnableMovement ();
		OrbitanController orbit = GetComponentInChildren<OrbitanController> ();
		if (orbit != null) {
			orbit.ShowTrail ();
		}
	}

	/// <summary>
	/// The basket that holds the ball cannot be hit; every other basket can.
	/// </summary>
	public void SetCurrentBasket(bool current)
	{
		m_IsCurrentBasket = current;
		m_IsActive = !m_IsCurrentBasket;
	}

	void OnBallCollisionWithEdge(Vector3 contact)
	{
		if (m_SceneModeDunkLine != null)
		{
			m_SceneModeDunkLine.OnCollisionWithEdge(contact);
		}
	}

	void OnTriggerExit2D(Collider2D other)
	{
		if (other.CompareTag(GameTags.Ball))
		{
			m_HasBall = false;
		}


	}

	/// <summary>
	/// Uses Stay rather than Enter, so a ball already inside when the basket becomes current is
	/// still reported; m_HasBall limits the report to once until the ball leaves.
	/// </summary>
	void OnTriggerStay2D(Collider2D other)
	{
		if (!m_HasBall && other.CompareTag(GameTags.Ball) && m_IsCurrentBasket)
		{
			m_HasBall = true;
			if (m_SceneModeDunkLine != null)
			{
				m_SceneModeDunkLine.OnBallReturnBasket();
			}
		}
	}
}

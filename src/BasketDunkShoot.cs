/*
 * A drag-to-shoot hoop with the same show and hide lifecycle, except that it drops in from 10
 * units above and leaves 10 units below. While it is the current basket and holds the ball,
 * FixedUpdate reads the mouse. A press within 2 units of the hoop starts aiming: colliders go off,
 * the ball and net are pulled back, the hoop turns and the trajectory is previewed. On release the
 * ball is fired with DoShoot, state is restored, and colliders return after 0.2 s. Becoming
 * current also flings away and destroys "trap" children, and hits on non-current baskets notify
 * the listener and may play the burn effects.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class BasketDunkShoot : MonoBehaviour
{
	public PreDrawShootPath m_PreDrawShootPath;
	public DunkHitListener m_DunkHitListener;
	public DunkHitDetectModeShoot m_DunkHitDetect;
	public IScoreManager m_ScoreManager;

	public float m_HitSpeed;
	public bool m_IsActive = false;
	public bool m_IsCurrentBasket = false;

	public int m_Direct = 1;
	public float m_RangeRandomAngle = 20f;
	public float m_RandHeigh1 = 6f;
	public float m_RandHeigh2 = 8f;

	private float m_SpeedShow = 8f;
	/// <summary>
	/// Turns the clamped drag speed into launch velocity; a full drag gives 2 * 25 = 50 units per
	/// second.
	/// </summary>
	private float m_SpeedShoot = 25f;

	public Vector3 m_DunkPosStart;
	public Vector3 m_DunkPosEnd;

	public BallController m_BallController;
	public NetController m_NetController;

	public ParticleSystem m_BurnParticle;
	public ParticleSystem m_SmokeParticle;

	public Rigidbody2D[] m_ListRigidBody;

	public Rigidbody2D m_RigidBody;

	public SpriteRenderer[] listSPR;

	public bool m_HasBoard = true;
	public GameObject m_BasketBoard;
	private Color colorBurn = new Color (0.2f, 0.2f, 0.2f);

	public bool m_HasBall = false;
	public SceneModeDunkShoot m_SceneModeDunkShoot;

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
		SetPositionInfo(transform.position.x > 0 ? BallController.MOVE_RIGHT : BallController.MOVE_LEFT, transform.position, m_HasBoard, 0);
		transform.position = m_DunkPosStart;

		if (m_DunkHitListener == null)
		{
			m_DunkHitListener = GameObject.FindGameObjectWithTag(GameTags.DunkHitListener).GetComponent<DunkHitListener>();
		}

		m_DunkHitDetect.OnHitted = DoHitted;
		m_NetOriginPos = m_NetLineRender.GetPosition(0);

		m_HasBall = false;

		m_EdgeLeft.m_OnCollisionWithEdge = OnBallCollisionWithEdge;
		m_EdgeRight.m_OnCollisionWithEdge = OnBallCollisionWithEdge;

		DisableMovement();
	}

	public void SetBall(BallController ball)
	{
		m_BallController = ball;
		m_DunkHitDetect.m_BallRigidBody = m_BallController.GetComponent<Rigidbody2D>();
	}

	public void SetPositionInfo(int direct, Vector3 position, bool hasBoard = true, float deltaRotation = 0)
	{
		m_HasBoard = hasBoard;
		m_Direct = direct;
		m_DunkPosStart = position;
		// A position of (3, 2, 0) gives an end point of (3, 12, 0), so Show drops the hoop in from
		// above.
		m_DunkPosEnd = new Vector3(m_DunkPosStart.x, m_DunkPosStart.y + 10, m_DunkPosStart.z);
		transform.position = m_DunkPosEnd;

		Vector3 newAngle = transform.rotation.eulerAngles + new Vector3(0, 0, deltaRotation);
		transform.rotation = Quaternion.Euler(newAngle);
		if (m_BasketBoard != null)
		{
			m_BasketBoard.SetActive(m_HasBoard);
		}
	}

	public void DoHitted(float hitSpeed)
	{
		if (!m_IsActive)
		{
			return;
		}

		// Hits are also ignored while the ball is inactive; DisableAllCollider clears the ball's
		// flag during aiming and show, and EnableAllCollider sets it again.
		if (m_BallController != null && !m_BallController.m_IsActive)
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

	public void Show()
	{
		// Builds the path line first, so EnableMovement has a line to show once the entry tween
		// finishes.
		UpdateMovePathOffset ();
		DisableAllCollider();
		DisableMovement();
		AnimShow();
	}

	void AnimShow()
	{
		transform.position = m_DunkPosEnd;
		iTween.MoveTo(gameObject, iTween.Hash("position", m_DunkPosStart, "speed", m_SpeedShow,
			"easeType", iTween.EaseType.easeInOutBack, "oncomplete", "OnMoveToShowComplete"));
	}

	public void AnimHide()
	{
		if (m_PreDrawShootPath != null)
		{
			m_PreDrawShootPath.HidePath();
		}

		if (m_LineMovePath != null) {
			GameObject.Destroy (m_LineMovePath);
		}

		// Overwrites the end point, so the hoop leaves downward even though it came in from above.
		m_DunkPosEnd = new Vector3(m_DunkPosStart.x, m_DunkPosStart.y - 10f, m_DunkPosStart.z);
		iTween.MoveTo(gameObject, iTween.Hash("position", m_DunkPosEnd, "speed", m_SpeedShow,
			"easeType", iTween.EaseType.easeInOutBack, "oncomplete", "OnMoveToHideComplete"));
	}

	/// <summary>
	/// ForceInit makes the path's points available before the tween plays; they are sampled with a
	/// subdivision value of 10. Points below the start y are treated as offsets and shifted by the
	/// start position, so with a start of (0, 5, 0) the point (1, -2, 0) becomes (1, 3, 0) while
	/// (1, 6, 0) is left unchanged. Each call creates a new, hidden LineMovePath instance.
	/// </summary>
	public void UpdateMovePathOffset()
	{
		DOTweenPath movePath = gameObject.GetComponent<DOTweenPath> ();
		GameObject dot = Resources.Load<GameObject> ("Prefabs/GamePlay/Dot");


		if (movePath != null) {
			movePath.tween.ForceInit ();
			Vector3[] movePoints = movePath.tween.PathGetDrawPoints (10);
			for (int i = 0; i < movePoints.Length; i++) {
				if (movePoints [i].y < m_DunkPosStart.y) {
					movePoints [i] = movePoints [i] + m_DunkPosStart;
				}
			}

			m_LineMovePath = GameObject.Instantiate<LineMovePath> (Resources.Load<LineMovePath> ("Prefabs/GamePlay/LineMovePath"));
			m_LineMovePath.SetMovePoints (movePoints, m_DunkPosStart);
			m_LineMovePath.HideLine ();

		}
	}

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

		// Also deactivates the ball, which makes DoHitted ignore hits.
		if (m_BallController) {
			m_BallController.m_IsActive = false;
		}
	}

	public void EnableAllCollider()
	{
		foreach (Rigidbody2D rb in m_ListRigidBody)
		{
			rb.simulated = true;
		}

		if (m_RigidBody != null)
		{
			m_RigidBody.simulated = true;
		}

		if (m_BallController) {
			m_BallController.m_IsActive = true;
		}
	}

	public void AnimHitted()
	{		
		m_IsActive = false;
		if (m_BallController == null)
		{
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
	/// m_BallController must be set whenever a "trap" child exists, because its gravity scale is
	/// copied in the loop below.
	/// </summary>
	public void SetCurrentBasket(bool current)
	{
		m_IsCurrentBasket = current;
		m_IsActive = !m_IsCurrentBasket;

		if (current) {

			if (GetComponentInChildren<OrbitanController> () != null) {
				GetComponentInChildren<OrbitanController> ().AnimHide ();
			}

			Transform[] children = GetComponentsInChildren<Transform> ();

			foreach (Transform ch in children) {
				// Each body under a child named exactly "trap" becomes dynamic and gets a random
				// velocity of up to 20 with y forced to be non-negative, a spin between 0 and 30,
				// and the ball's gravity. Its colliders are disabled so it falls through
				// everything, and after 2 seconds both the body and the trap are destroyed.
				if (ch.gameObject.name.Equals ("trap")) {
					Rigidbody2D[] rigidChildrens = ch.GetComponentsInChildren<Rigidbody2D> ();

					foreach (Rigidbody2D r in rigidChildrens) {
						r.bodyType = RigidbodyType2D.Dynamic;
						Vector2 randomForce = UnityEngine.Random.insideUnitCircle * 20;
						if (randomForce.y < 0) {
							randomForce.y = -randomForce.y;
						}
						r.velocity = randomForce;
						r.angularVelocity = UnityEngine.Random.Range (0f, 30f);
						r.gravityScale = m_BallController.m_RigidBody.gravityScale;
						foreach (Collider2D colr in r.GetComponentsInChildren<Collider2D>()) {
							colr.enabled = false;
						}
						Destroy (r.gameObject, 2);
					}
					Destroy (ch.gameObject, 2);
				}
			}

		}
	}

	/// <summary>
	/// Drag runs before the net update, and UpdateNet returns early while dragging, so it cannot
	/// undo the net pull that CheckDrag sets.
	/// </summary>
	void FixedUpdate ()
	{
		CheckDrag ();
		UpdateNet ();
	}

	private bool isDragging = false;

	void UpdateNet()
	{
		if (isDragging)
		{
			return;
		}

		if (m_HasBall && m_SceneModeDunkShoot != null)
		{
			// The net vertex follows the ball 0.6 below its height relative to the hoop, capped at
			// the original y so the net only stretches downward; a ball 0.2 below the hoop gives
			// -0.8.
			float deltaY = m_BallController.transform.position.y - transform.position.y - 0.6f;
			if (deltaY > m_NetOriginPos.y)
			{
				deltaY = m_NetOriginPos.y;
			}

			m_NetLineRender.SetPosition(0, new Vector3(0, deltaY, 0));
		}
		else
		{
			m_NetLineRender.SetPosition(0, m_NetOriginPos);
		}
	}

	public void SetPreDrawPath(PreDrawShootPath preDraw)
	{
		m_PreDrawShootPath = preDraw;
		if (m_PreDrawShootPath == null)
		{
			m_PreDrawShootPath = GameObject.FindObjectOfType<PreDrawShootPath>();
		}
	}

	/// <summary>
	/// Returns the vector from the mouse's world point to the hoop centre, with z cleared; it
	/// points away from the finger, which is the direction of the shot.
	/// </summary>
	Vector3 GetDeltaPosMouse()
	{
		Vector2 mousePos = Input.mousePosition;
		Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(new Vector3 (mousePos.x, mousePos.y, 0));

		Vector3 myPos = transform.position;

		Vector3 deltaPos = myPos - mouseWorldPos;
		deltaPos.z = 0;

		return deltaPos;
	}

	/// <summary>
	/// Aiming needs all of the following: this is the current basket, the ball is held, the ball is
	/// set and it is controllable.
	/// </summary>
	void CheckDrag ()
	{

		if (!m_IsCurrentBasket)
		{
			return;
		}

		if (!m_HasBall)
		{
			return;
		}

		if (m_BallController == null)
		{
			return;
		}

		if (!m_BallController.m_CanControll)
		{
			return;
		}

		if (Input.GetMouseButton (0)) {

			// Aiming starts once, only when the press is within 2 units of the hoop centre.
			if (!isDragging && GetDeltaPosMouse ().magnitude <= 2f)
			{
				isDragging = true;
				OnStartAiming ();
			}
		}

		if (isDragging) {
			Vector3 deltaPos = GetDeltaPosMouse ();
			float maxSpeed = 2f;
			float maxLength = 0.5f;

			// Speed and pull length both use half the drag distance but have different caps. A
			// drag of 3 gives a speed of 1.5 and a pull capped at 0.5; a drag of 5 gives a speed
			// capped at 2.
			float speed = deltaPos.magnitude / 2f;
			if (speed > maxSpeed)
			{
				speed = maxSpeed;
			}

			float deltaLength = deltaPos.magnitude / 2f;
			if (deltaLength > maxLength)
			{
				deltaLength = maxLength;
			}

			m_NetLineRender.SetPosition(0, new Vector3(0, -deltaLength - 0.6f, 0));

			// The ball is moved up to 0.5 units toward the finger and its spin is stopped.
			Vector3 newPos = transform.position - deltaPos.normalized * deltaLength;
			m_BallController.m_RigidBody.MovePosition(newPos);
			m_BallController.m_RigidBody.angularVelocity = 0f;

			// Subtracting 90 makes the hoop's up axis face the shot. A finger straight below gives
			// a delta of (0, d), an angle of 90 and a rotation of 0.
			float angleToShoot = Mathf.Atan2(deltaPos.y, deltaPos.x) * Mathf.Rad2Deg;
			transform.rotation = Quaternion.Euler (0, 0, angleToShoot - 90);

			Vector3 shootVelocity = deltaPos.normalized * speed * m_SpeedShoot;

			if (m_PreDrawShootPath != null)
			{
				m_PreDrawShootPath.StartDrawPath (m_BallController.m_RigidBody.position, shootVelocity, m_BallController.m_RigidBody.gravityScale);
			}

			// Either check fires the shot, so the release is still caught if the frame where the
			// button goes up falls between fixed steps.
			if (Input.GetMouseButtonUp(0) || !Input.GetMouseButton (0))
			{
				m_BallController.DoShoot (shootVelocity);
				OnStartShoot ();
			}
		}
	}

	/// <summary>
	/// The ball's collider is turned off with the hoop's, so the pulled-back ball does not collide
	/// with the rim.
	/// </summary>
	void OnStartAiming()
	{
		DisableAllCollider();
		m_SceneModeDunkShoot.OnStartAiming();
		m_BallController.mCollider.enabled = false;
	}

	void OnStartShoot()
	{
		m_HasBall = false;
		transform.rotation = Quaternion.Euler (0, 0, 0);

		isDragging = false;
		m_BallController.mCollider.enabled = true;

		m_NetLineRender.SetPosition(0, m_NetOriginPos);
		// Colliders return only after 0.2 seconds, while the launched ball moves away; Invoke
		// finds EnableAllCollider by its name.
		Invoke("EnableAllCollider", 0.2f);
		m_SceneModeDunkShoot.OnStartShoot();
	}

	void OnBallCollisionWithEdge(Vector3 contact)
	{
		if (m_SceneModeDunkShoot != null)
		{
			m_SceneModeDunkShoot.OnCollisionWithEdge(contact);
		}
	}

	/// <summary>
	/// Trigger events are ignored while dragging, so moving the ball inside the hoop does not
	/// change m_HasBall or report a return.
	/// </summary>
	void OnTriggerExit2D(Collider2D other)
	{
		if (isDragging)
		{
			return;
		}

		if (other.CompareTag(GameTags.Ball))
		{
			m_HasBall = false;
		}


	}

	void OnTriggerStay2D(Collider2D other)
	{
		if (isDragging)
		{
			return;
		}

		if (!m_HasBall && other.CompareTag(GameTags.Ball) && m_IsCurrentBasket)
		{
			m_HasBall = true;
			if (m_SceneModeDunkShoot != null)
			{
				m_SceneModeDunkShoot.OnBallReturnBasket();
			}
		}
	}
}

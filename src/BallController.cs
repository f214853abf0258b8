/*
 * Drives one ball. Start caches the collider and Rigidbody2D, finds the scene objects named
 * Bound_Left and Bound_Right, spawns a shadow and puts the current skin in as a child. Jumps set
 * the rigidbody velocity from m_AngleJump and m_SpeedJump, mirrored by m_Direct, and then ask the
 * skin's BallEffect for trail, sound and bolt effects. Crossing a bound trigger while moving
 * outward moves the ball to the opposite edge. Combo counts are kept here and passed to
 * BallEffect.UpdateEffect. LoadBallSkin has to have run before any jump, teleport or combo call,
 * because those use m_BallEffect without a null check.
 */
using UnityEngine;

public class BallController : MonoBehaviour {
    #region var
    public static int MOVE_LEFT = -1;
    public static int MOVE_RIGHT =  1;
    private Vector2 V_LEFT;
    private Vector2 V_RIGHT;
    public bool m_IsActive = true;
    public bool m_CanControll = true;
    public float m_SpeedJump = 25f;
    public float m_AngleJump = 80f;
    /// <summary>
    /// Sign multiplier on the horizontal jump component. It is applied before normalising, so a
    /// value other than 1 or -1 tilts the angle rather than changing the speed.
    /// </summary>
    public int m_Direct = 1;
    public Rigidbody2D m_RigidBody;
    private GameObject m_BoundLeft;
    private GameObject m_BoundRight;
    public Color m_SkinColor = Color.white;
    public BallEffect m_BallEffect;
    public BallSkin m_BallSkin;
    public int m_CountCombo = 0;
    public GameObject m_PrefBallShadow;
    private BallShadow m_BallShadow;
    [SerializeField] private ParticleSystem m_JumpTrail;
    public Collider2D mCollider;
    /// <summary>
    /// Called with the other object when an active ball enters a trigger tagged
    /// GameTags.DestroyBall. When it is null, the hit is ignored.
    /// </summary>
    public System.Action<GameObject> mOnCollideWithDestroy;
    #endregion

    #region Mothod

    private void Start() {
        mCollider = GetComponent<Collider2D>();
        m_RigidBody = GetComponent<Rigidbody2D>();
        // Starting spin of 50 degrees per second.
        m_RigidBody.angularVelocity = 50f;
        // The teleports read these, so the scene needs objects with exactly these names.
        m_BoundLeft = GameObject.Find("Bound_Left");
        m_BoundRight = GameObject.Find("Bound_Right");
        // The shadow is loaded first so that the skin step can point the jump bolt at it.
        LoadBallShadow();
        LoadBallSkin();
        //reset
        float x = Mathf.Cos(m_AngleJump * Mathf.Deg2Rad);
        float y = Mathf.Sin(m_AngleJump * Mathf.Deg2Rad);
        V_LEFT = new Vector2(x * m_Direct, y).normalized * m_SpeedJump;
        V_RIGHT = new Vector2(x * m_Direct, y).normalized * m_SpeedJump;
    }

    public void LoadBallSkin() {
        LoadBallSkin(BallSkinManager.GetCurrentSkin());
    }

    public void LoadBallSkin(string name) {
        GameObject prefSkin = BallSkinManager.GetSkinBall(name);
        if (prefSkin != null) {
            // xóa skin cũ
            Transform[] childs = this.gameObject.GetComponentsInChildren<Transform>();
            foreach(Transform child in childs) {
                if (child.gameObject == this.gameObject) continue;
                if (child.gameObject.name.Equals("Ball_3D")) continue;
                if (child.gameObject.name.Equals("jump_trail")) continue;
                Destroy(child.gameObject);
            }
            GameObject objSkin = Instantiate(prefSkin);
            // Parenting and zeroing the local position centres the new skin on the ball.
            objSkin.transform.SetParent(this.gameObject.transform);
            objSkin.transform.localPosition = Vector3.zero;
            // The skin prefab needs a BallEffect, since LoadEffect below is called on it without a
            // check.
            m_BallEffect = objSkin.GetComponentInChildren<BallEffect>();
            m_BallSkin = objSkin.GetComponentInChildren<BallSkin>();
            if (m_BallSkin != null) {
                m_SkinColor = m_BallSkin.m_Color;
            }
            // hidden sprite
            SpriteRenderer[] sprs = objSkin.gameObject.GetComponentsInChildren<SpriteRenderer>();
            foreach(SpriteRenderer spr in sprs) {
                if (spr.gameObject.name.Equals("sprBall")) {
                 	spr.enabled = false;   
                }
            }
            m_BallEffect.LoadEffect();
            // The jump bolt runs from the ball (set in LoadEffect) to the shadow.
            if(m_BallEffect.m_BoltJump != null) {
                if (m_BallShadow == null) {
                    LoadBallShadow();
                }
                if(m_BallShadow != null) {
                    m_BallEffect.m_BoltJump.EndObject = m_BallShadow.gameObject;
                }
            }
        }
    }

    /// <summary>
    /// The shadow is a separate object, not a child, so it would outlive the ball unless destroyed
    /// here.
    /// </summary>
    private void OnDestroy() {
        if (m_BallShadow != null) {
             Destroy(m_BallShadow.gameObject);   
        }
    }

    /// <summary>
    /// Reuses an existing shadow and drops it to the Ground object's height. With no active Ground,
    /// the shadow keeps its own height and is hidden.
    /// </summary>
    public void LoadBallShadow() {
        if (m_BallShadow == null) { 
            m_BallShadow    = Instantiate(m_PrefBallShadow).GetComponent<BallShadow>();
        }
        float groundPositionY = m_BallShadow.transform.position.y;
        GameObject ground = GameObject.Find("Ground");
        if(ground != null) {
            groundPositionY = ground.transform.position.y;
        }
        m_BallShadow.transform.position = new Vector3(m_BallShadow.transform.position.x, groundPositionY, m_BallShadow.transform.position.z);
        m_BallShadow.UpdateTarget(gameObject);
        m_BallShadow.gameObject.SetActive((ground != null && ground.activeInHierarchy)? true: false);
    }
    
    // teleport to left bound
    public void DoTeleToLeft() {
        // The ball lands half a unit inside the left bound. ResetTrail stops the trail from
        // drawing a streak across the jump.
        transform.position = new Vector3(m_BoundLeft.transform.position.x + 0.5f, transform.position.y, transform.position.z);
        m_BallEffect.ResetTrail();
    }
    // teleport to right bound
    public void DoTeleToRight() {
        transform.position = new Vector3(m_BoundRight.transform.position.x - 0.5f, transform.position.y, transform.position.z);
        m_BallEffect.ResetTrail();
    }

    public void DoDisappear() {
        // The ball is removed after one second.
        Destroy(this.gameObject, 1);
    }

    public void DoShoot(Vector2 velocity) {
        if (!m_CanControll) return;
        m_RigidBody.velocity = velocity;
        if(m_JumpTrail != null) {
            m_JumpTrail.Play();
        }
        m_BallEffect.StartJumpEffect();
    }

    public void DoJump() {
        if (!m_CanControll) return;
        float x = Mathf.Cos(m_AngleJump * Mathf.Deg2Rad);
        float y = Mathf.Sin(m_AngleJump * Mathf.Deg2Rad);
        // At 80° with speed 25 and m_Direct 1, the velocity is about (0.17, 0.98) × 25 = (4.3,
        // 24.6). With m_Direct -1, the x part is negated.
        m_RigidBody.velocity = new Vector2(x * m_Direct, y).normalized * m_SpeedJump;
        if (m_JumpTrail != null) {
            m_JumpTrail.Play();
        }
        m_BallEffect.StartJumpEffect();
    }

    public void DoJumpUp(float delay) {
        // Invoke only calls parameterless methods, so this schedules the overload below.
        Invoke("DoJumpUp", delay);
    }

    public void DoIdle() {
        m_RigidBody.velocity = new Vector2(0, 0);
    }

    /// <summary>
    /// Unlike DoJump, this ignores m_CanControll, re-enables the collider and skips the BallEffect
    /// jump effects.
    /// </summary>
    public void DoJumpUp() {
        mCollider.enabled = true;
        float x = Mathf.Cos(90f * Mathf.Deg2Rad);
        float y = Mathf.Sin(90f * Mathf.Deg2Rad);
        // cos 90° is nearly 0, so the ball goes straight up at half speed: 25 / 2 = 12.5.
        m_RigidBody.velocity = new Vector2(x * m_Direct, y).normalized * m_SpeedJump/2;
        if (m_JumpTrail != null) {
            m_JumpTrail.Play();
        }
    }

    
    private void OnTriggerEnter2D(Collider2D col) {
        // Guards against triggers that arrive before Start has cached the rigidbody.
        if (m_RigidBody == null) return;
        Vector2 velocity = m_RigidBody.velocity;
        // The direction check keeps the wrap from repeating. A ball moved to the right edge still
        // moves left, so Bound_Right, which needs x > 0, does not send it back.
        if(col.gameObject.name.Equals("Bound_Left") && velocity.x < 0) {
            DoTeleToRight();
            return;
        }
        else if (col.gameObject.name.Equals("Bound_Right") && velocity.x > 0) {
            DoTeleToLeft();
            return;
        }
        if (m_IsActive && mOnCollideWithDestroy != null && col.gameObject.CompareTag(GameTags.DestroyBall)) {
            mOnCollideWithDestroy(col.gameObject);
        }
    }

    public void StartEffectBoom() {
        m_IsActive = false;
        // The velocity is read before deactivation and handed to every fragment.
        Vector2 velocity = m_RigidBody.velocity;
        gameObject.SetActive(false);
        // The integer Range excludes its maximum, so 4 or 5 fragments appear.
        int fragCount = Random.Range(4, 6);
        BallFragController frag = Resources.Load<BallFragController>("Prefabs/GamePlay/balls/Frags/frag");
        for (int i = 0; i < fragCount; i++) {
            BallFragController objFrag = Instantiate(frag.gameObject).GetComponent<BallFragController>();
            objFrag.transform.localScale = new Vector3(1, 1, 1) * Random.Range(0.3f, 1f);
            // Each fragment is placed randomly within one unit of the ball, including along z.
            objFrag.transform.position = Random.insideUnitSphere * 1f + this.transform.position;
            objFrag.LoadSprite();
            objFrag.AnimDisappear(velocity);
            objFrag.GetComponent<Rigidbody2D>().AddExplosionForce(100f, this.transform.position, 2f);
        }
    }

    
    public void StartEffectCombo(float delayTime, int comboCount) {
        // The count is stored at once, but the effect only changes after the delay.
        m_CountCombo = comboCount;
        Invoke("StartEffectCombo", delayTime);
    }

    public void ResetComboWithDelay(float delayTime) {
        Invoke("ResetCombo", delayTime);
    }

    public void StartEffectCombo() {
        m_BallEffect.UpdateEffect(m_CountCombo);
    }

    public void CountCombo() {
        // For example, going from 2 to 3 switches BallEffect to tier 3 and fires the dunk
        // particles.
        m_CountCombo++;
        m_BallEffect.UpdateEffect(m_CountCombo);
    }

    public void ResetCombo() {
        m_CountCombo = 0;
        m_BallEffect.UpdateEffect(m_CountCombo);
    }

    #endregion
}

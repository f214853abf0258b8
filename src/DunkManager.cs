using UnityEngine;

/// <summary>
/// The hoop of the jump and drop modes: slides in from its side of the screen, reports one dunk to
/// the listener, then slides back out and is destroyed.
/// </summary>
public class DunkManager : MonoBehaviour
{
    public DunkHitListener m_DunkHitListener;
    public DunkHitDetect m_DunkHitDetect;
    public GameObject m_BasketBoard;

    public bool m_IsActive = true;

    public Vector3 m_DunkPosStart;
    public Vector3 m_DunkPosEnd;

    // The hidden spot is this far beyond the start on the hoop's own side, e.g. start x 4 gives
    // hidden x 10, off a view 10 units wide.
    private float m_DeltaPos = 6f;
    private float m_SpeedShow = 8f;
    private bool m_HasPosition = false;

    // Use this for initialization
    void Start()
    {
        // A hoop placed in the scene was never positioned: it stays where it stands, on its side.
        if (!m_HasPosition)
        {
            Vector3 position = transform.position;
            SetPositionInfo(position.x > 0 ? BallController.MOVE_RIGHT : BallController.MOVE_LEFT, position, m_BasketBoard.activeSelf);
            transform.position = position;
        }

        if (m_DunkHitListener == null)
        {
            m_DunkHitListener = GameObject.FindGameObjectWithTag(GameTags.DunkHitListener).GetComponent<DunkHitListener>();
        }

        m_DunkHitDetect.OnHitted = DoHitted;
    }

    public void SetBall(BallController ball)
    {
        m_DunkHitDetect.m_BallRigidBody = ball.GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// Puts the hoop at its hidden spot beside the given position; the rotation is added to the
    /// current one.
    /// </summary>
    public void SetPositionInfo(int direct, Vector3 position, bool hasBoard = true, float deltaRotation = 0)
    {
        m_HasPosition = true;
        m_DunkPosStart = position;
        m_DunkPosEnd = position + new Vector3(direct * m_DeltaPos, 0, 0);
        transform.position = m_DunkPosEnd;
        transform.Rotate(0, 0, deltaRotation);
        m_BasketBoard.SetActive(hasBoard);
    }

    /// <summary>
    /// The first dunk is passed on; the hoop then leaves, so it never reports a second one.
    /// </summary>
    public void DoHitted(float hitSpeed)
    {
        if (!m_IsActive)
        {
            return;
        }

        Debug.Log("DunkManager hitted, speed " + hitSpeed);
        m_DunkHitListener.DunkHitted(hitSpeed);

        AnimHide();
    }

    public void Show()
    {
        m_IsActive = true;
        transform.position = m_DunkPosEnd;
        iTween.MoveTo(gameObject, iTween.Hash("position", m_DunkPosStart, "speed", m_SpeedShow,
            "easeType", iTween.EaseType.easeInOutBack));
    }

    public void AnimHide()
    {
        m_IsActive = false;
        // The "oncomplete" name must match the method name, since iTween calls it by string.
        iTween.MoveTo(gameObject, iTween.Hash("position", m_DunkPosEnd, "speed", m_SpeedShow,
            "easeType", iTween.EaseType.easeInOutBack, "oncomplete", "OnMoveToHideComplete"));
    }

    void OnMoveToHideComplete()
    {
        Destroy(gameObject);
    }
}

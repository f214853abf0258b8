/*
 * Follows a target ball horizontally each frame, keeping its own height and depth, and shrinks as
 * the ball rises.
 */
using UnityEngine;

public class BallShadow : MonoBehaviour {
    private GameObject m_Ball;
    private float MIN_SCALE = 0.6f;
    private float MAX_SCALE = 1f;

    #region Methods
    void Start () {
        
	}
	
	void Update () {
        UpdatePostion();
	}

    void UpdatePostion() {
        if (m_Ball == null) return;
        this.transform.position = new Vector3(m_Ball.transform.position.x, this.transform.position.y, this.transform.position.z);
        float scale = 1f;
        // Ball y 8 gives 1 - 8/40 = 0.8. A y of 16 or more clamps to 0.6, and 0 or less clamps to
        // 1.
        scale = 1f - m_Ball.transform.position.y / 40f;
        if (scale < MIN_SCALE) {
            scale = MIN_SCALE;
        } else if (scale > MAX_SCALE) {
            scale = MAX_SCALE;
        }
        this.transform.localScale = new Vector3(scale, scale, scale);
    }

    public void UpdateTarget(GameObject target) {
        m_Ball = target;
    }
    #endregion
}

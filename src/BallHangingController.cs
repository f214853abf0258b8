/*
 * A ball held by a rope at the height of the scene object named Top. Only while the rope is
 * active, DoJump hides it, plays the jump sound and applies the ball's stored combo effect. In
 * tutorial mode, it also turns on the ball's physics.
 */
using UnityEngine;

public class BallHangingController : MonoBehaviour {
    public GameObject m_Rope;
    public BallController m_BallController;
    #region Methods
    void Start () {
        GameObject top = GameObject.Find("Top");
        if (top != null) {
            this.transform.position = new Vector3(this.transform.position.x, top.transform.position.y, 0);
        }
    }

    public void DoJump() {
		if(!m_Rope.activeSelf) return;
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_jump);

        m_Rope.SetActive(false);
		if(m_BallController != null) {
            m_BallController.StartEffectCombo();
            if(ApplicationConfig.getInstance().m_IsTutorial) {
                if (!m_BallController.GetComponent<Rigidbody2D>().simulated) {
                    m_BallController.GetComponent<Rigidbody2D>().simulated = true;
                }
            }
        }        
    }
    #endregion
}

/*
 * A single fragment of a burst ball. LoadSprite gives it the current skin's ball sprite under a
 * random mask. AnimDisappear sets its velocity, waits half of a random 2–4 s lifetime, fades it
 * over the other half and destroys it.
 */
using UnityEngine;

public class BallFragController : MonoBehaviour {
    public SpriteRenderer mBallRender;
    public SpriteMask mMask;
    public Rigidbody2D mBody2D;
    private float timeLive = 3f;

    #region 
    void Start () {
        if(mBody2D == null) {
            mBody2D = GetComponent<Rigidbody2D>();
        }
	}

    public void ApplyVelocity(Vector2 v) {
        mBody2D.velocity = v;
    }

    private void LoadRandomMask() {
        // The integer Range picks one of frag_1 to frag_5.
        mMask.sprite = Resources.Load<Sprite>("Prefabs/GamePlay/balls/Frags/images/frag_" + Random.Range(1, 6));
    }

    private void LoadBall() {
        mBallRender.sprite = BallSkinManager.GetCurrentSkinSprite();
    }

    public void AnimDisappear(Vector2 v) {
        timeLive = Random.Range(2f, 4f);
        mBody2D.velocity = v;
        Invoke("AnimDisappear", timeLive / 2f);
    }

    private void AnimDisappear() {
        iTween.FadeTo(mBallRender.gameObject, 0f, timeLive/2f);
        Destroy(this.gameObject, timeLive);
    }

    public void LoadSprite() {
        LoadRandomMask();
        LoadBall();
    }
    #endregion
}

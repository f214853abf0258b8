/*
 * Displays a coloured text message after a delay, makes it pop in, drift upward and fade out, then
 * destroys its own object. Start hides the label, and ShowWithDelay stores the message and
 * schedules AnimShow.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class GameMsgController : MonoBehaviour {
	public Text mLbMsg;
	public ObjGameMsg mGameMsg;
	// Use this for initialization
	void Start () {
		mLbMsg.text = string.Empty;
		mLbMsg.gameObject.SetActive (false);
	}
	
	public void ShowWithDelay(ObjGameMsg objMsg, float delay)
	{
		mGameMsg = objMsg;
		// Invoke looks the method up by its string name, so renaming AnimShow silently stops the
		// message from ever showing.
		Invoke ("AnimShow", delay);
	}

	/// <summary>
	/// Animations the show.
	/// </summary>
	void AnimShow()
	{
		mLbMsg.gameObject.SetActive (true);
		mLbMsg.text = mGameMsg.mMsg;
		mLbMsg.color = mGameMsg.mColor;

		// Starting at 0.2 lets the scale sequence overshoot to 1.8 over 0.2s and settle at 1 over
		// 0.1s.
		transform.localScale = new Vector3 (0.2f, 0.2f, 0.2f);

		float timeMove = 0.2f;

		Sequence seqScale = DOTween.Sequence ();
		seqScale.Append (transform.DOScale (new Vector3 (1.8f, 1.8f, 1.8f), 0.2f));
		seqScale.Append (transform.DOScale (new Vector3 (1f, 1f, 1f), 0.1f));
		seqScale.Play ();

		//show text
		Sequence seqMove = DOTween.Sequence ();
		// Runs alongside the scale sequence: 0.2s rise of 1.6 units, 1s hold, 0.3s fade, so the
		// object is destroyed about 1.5s after AnimShow.
		seqMove.Append (transform.DOBlendableLocalMoveBy (new Vector3 (0f, 1.6f, 0f), timeMove,false));
		seqMove.AppendInterval (1f);
		seqMove.Append (mLbMsg.DOFade (0f, 0.3f));

		//on running finish
		seqMove.AppendCallback (() => {
			OnShowFinish();	
		});
		seqMove.Play ();
	}

	/// <summary>
	/// Destroys the message once the show is finished.
	/// </summary>
	void OnShowFinish()
	{
		Destroy (gameObject);
	}

	[System.Serializable]
	public class ObjGameMsg {
		public string mMsg = string.Empty;
		public Color mColor;
		public float mScale = 1f;
		public ObjGameMsg(string msg, Color color, float scale)
		{
			mMsg = msg;
			mColor = color;
			mScale = scale;
		}
	}
}

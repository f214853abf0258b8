/*
 * Drives one persistent popup object in two modes: a message panel with either a single center
 * button or a left and right pair, and a loading panel whose image either spins or fills as a
 * progress bar. Each Show call first runs ResetPopup to hide both panels and clear the button
 * callbacks. AnimShow then fades the background in and cancels pending hides and coroutines.
 * Hiding fades the background out at once but defers the reset through Invoke, so a show that
 * follows can still cancel it. Loading popups queue their own hide, after timeShow or after a ten
 * second cap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class MyPopup : MonoBehaviour
{
    #region SerializeField
    [SerializeField]
    private float m_RotateSpeed = 90f;
    [SerializeField]
    private Button m_BtnLeft;
	[SerializeField]
	private Button m_BtnRight;
    [SerializeField]
    private Button m_BtnCenter;
    [SerializeField]
    private Text m_LbTitle;
    [SerializeField]
    private Text m_LbMsg;
    [SerializeField]
    private Text m_LbMsgLoading;
    [SerializeField]
    private Text m_LbBtnLeft;
    [SerializeField]
    private Text m_LbBtnRight;
    [SerializeField]
    private Text m_LbBtnCenter;
    [SerializeField]
	private Animation m_Anim;
    [SerializeField]
    private Image m_PopupMessage;
    [SerializeField]
    private Image m_PopupLoading;
    [SerializeField]
    private Image m_PopupBG;
    [SerializeField]
    private Image m_ImgLoading;
    #endregion

    public Action m_OnClickBtnLeft;
    public Action m_OnClickBtnRight;
    public Action m_OnClickBtnCenter;

    /// <summary>
    /// While true, Update spins the loading image; ShowPopupProgress clears it so fillAmount shows
    /// progress instead, and ResetPopup sets it back.
    /// </summary>
    private bool m_RotateProgress = true;
    /// <summary>
    /// Called by EndFakeProgress once its wait ends; unlike the button callbacks, ResetPopup does
    /// not clear it.
    /// </summary>
    public Action m_OnProgressSuccess;

	public static MyPopup instance;

	/// <summary>
	/// Keeps the first instance and destroys any later copy, so a scene that holds its own MyPopup
	/// does not add a second one.
	/// </summary>
	private void Awake() {
		if (instance == null)
			instance = this;
		else
		{
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
	}

    /// <summary>
    /// Loads the prefab only when no instance exists yet; the new object's Awake registers it as
    /// well.
    /// </summary>
    public static MyPopup getInstance()
    {
        if (instance == null)
        {
            GameObject o = Instantiate(Resources.Load<GameObject>("Prefabs/UI/MyPopup"));
            o.name = "MyPopup";
            instance = o.GetComponent<MyPopup>();
        }
        return instance;
    }

    void Start()
	{
		ResetPopup ();
	}

    void Update()
    {
        if (m_RotateProgress)
        {
            // Adds m_RotateSpeed degrees per second around z: at 90 and 60 frames per second that
            // is 1.5 degrees a frame.
            var eulerAngles = m_ImgLoading.transform.rotation.eulerAngles + new Vector3(0, 0, Time.deltaTime * m_RotateSpeed);
            m_ImgLoading.transform.rotation = Quaternion.Euler(eulerAngles);
        }
    }

    public void ShowPopupMsg(string title, string msg, Action onClickCenter)
	{
		ResetPopup ();
        m_PopupMessage.gameObject.SetActive(true);
		m_LbTitle.text = title;
		m_LbMsg.text = msg;
        m_OnClickBtnCenter = onClickCenter;
        m_BtnLeft.gameObject.SetActive(false);
        m_BtnRight.gameObject.SetActive(false);
        m_BtnCenter.gameObject.SetActive(true);
        AnimShow();
    }

    public void ShowPopupMsg(string title, string msg, string left, Action onClickLeft, string right, Action onClickRight)
	{
		ResetPopup ();
        m_PopupMessage.gameObject.SetActive(true);
		m_LbTitle.text = title;
		m_LbMsg.text = msg;
        m_LbBtnLeft.text = left;
        m_OnClickBtnLeft = onClickLeft;
        m_LbBtnRight.text = right;
        m_OnClickBtnRight = onClickRight;
        m_BtnLeft.gameObject.SetActive(true);
        m_BtnRight.gameObject.SetActive(true);
        m_BtnCenter.gameObject.SetActive(false);
        AnimShow();
    }

	/// <summary>
	/// With autoHide false the popup still hides after 10 seconds, so a loading popup that nobody
	/// closes does not stay up.
	/// </summary>
	public void ShowPopupLoading(string msg = "Loading...", bool autoHide = false, float timeShow = 2f)
	{
		ResetPopup ();
        m_PopupLoading.gameObject.SetActive(true);
        m_LbMsgLoading.text = msg;
        m_ImgLoading.sprite = BallSkinManager.GetCurrentSkinSprite();
        AnimShow();
		CancelInvoke ("HidePopup");
		if (autoHide)
			Invoke ("HidePopup", timeShow);
		else
			Invoke ("HidePopup", 10);
	}

    public void ShowPopupProgress(string msg = "Loading...", bool autoHide = false, float timeShow = 2f)
    {
        ResetPopup();
        // Set after ResetPopup, which fills the image to 1, so the bar starts empty.
        m_ImgLoading.fillAmount = 0;
        m_RotateProgress = false;
        m_PopupLoading.gameObject.SetActive(true);
        m_LbMsgLoading.text = msg;
        m_ImgLoading.sprite = BallSkinManager.GetCurrentSkinSprite();
        AnimShow();
        CancelInvoke("HidePopup");
        if (autoHide)
            Invoke("HidePopup", timeShow);
        else
            Invoke("HidePopup", 10);
    }

    /// <summary>
    /// Takes a fraction, not a percentage: 0.5 fills half the image, and Unity clamps fillAmount
    /// into 0 to 1.
    /// </summary>
    public void SetProgress(float percent)
    {
        m_ImgLoading.fillAmount = percent;
    }

    public void ShowFakeProgress(string msg = "Loading...", float timeShow = 1f, bool autoHide = true, Action onEndProgress = null)
    {
        m_OnProgressSuccess = onEndProgress;
        // Passes autoHide false so only the ten second cap is queued; the coroutine decides
        // whether to hide after timeShow. It must start after this call, because AnimShow stops
        // all coroutines.
        ShowPopupLoading(msg, false, timeShow);
        StartCoroutine(EndFakeProgress(timeShow, autoHide));
    }

    /// <summary>
    /// Hides before calling the callback; the reset is deferred, so a popup that the callback shows
    /// cancels it and stays.
    /// </summary>
    IEnumerator EndFakeProgress(float timeShow = 1f, bool autoHide = true)
    {
        yield return new WaitForSeconds(timeShow);
        if (autoHide)
            HidePopup();
        if (m_OnProgressSuccess != null)
            m_OnProgressSuccess();
    }

    public void HidePopup()
    {
        AnimHide();
    }

    /// <summary>
    /// Puts the loading image back to spinning mode, full fill and zero rotation, so a progress
    /// popup does not leave an empty or tilted image for the next loading popup.
    /// </summary>
    private void ResetPopup()
	{
		m_PopupBG.gameObject.SetActive (false);
        m_PopupMessage.gameObject.SetActive(false);
        m_PopupLoading.gameObject.SetActive(false);
        m_OnClickBtnRight = null;
        m_OnClickBtnLeft = null;
        m_OnClickBtnCenter = null;
        m_RotateProgress = true;
        m_ImgLoading.fillAmount = 1;
        m_ImgLoading.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
    }

    /// <summary>
    /// Only the center button closes the popup itself; left and right leave closing to their
    /// callbacks. It closes before its callback runs, so a popup the callback shows stays.
    /// </summary>
    public void OnClickCenter()
	{
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        HidePopup();
        if (m_OnClickBtnCenter != null)
            m_OnClickBtnCenter();
	}

	public void OnClickRight()
	{
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        if (m_OnClickBtnRight != null)
            m_OnClickBtnRight();
    }

	public void OnClickLeft()
	{
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        if (m_OnClickBtnLeft != null)
            m_OnClickBtnLeft();
    }

    /// <summary>
    /// Cancels every pending Invoke on this object, including a queued hide, and the end of an
    /// earlier fake progress, so a popup shown right after is not torn down.
    /// </summary>
    private void AnimShow()
    {
        CancelInvoke();
        StopAllCoroutines();
        m_PopupBG.gameObject.SetActive(true);
        // The zero-time call snaps the background transparent; the second fades it to an alpha of
        // about 0.78 over half a second.
        iTween.FadeTo(m_PopupBG.gameObject, 0f, 0f);
        iTween.FadeTo(m_PopupBG.gameObject, 0.784313738f, 0.5f);
    }

    private void AnimHide()
    {
        // Drops any queued hide; the reset then runs through the Invoke queue rather than at once,
        // and an AnimShow before it runs cancels it.
        CancelInvoke();
        Invoke("AnimHideComplete", 0f);
        iTween.FadeTo(m_PopupBG.gameObject, 0f, 0f);
    }

    private void AnimHideComplete()
	{
		ResetPopup();
	}
}

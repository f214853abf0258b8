/*
 * Runs the home screen: on start it refreshes the skin images and top-rank avatars, asks the
 * server for the user's coins and skin, and updates the matching UI only when each request
 * succeeds. Each play button plays a click sound, logs an analytics event, stores its game mode in
 * ApplicationConfig and loads that mode's scene, so the loaded scene reads the mode set here. The
 * remove-ads buttons only switch popups; the purchase or restore outcome arrives later through
 * OnRemoveAdsSuccess, OnRemoveAdsFail or OnRestoreComplete, which persist the remove-ads flag and
 * hide or show ads.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SceneHome : MyScene {

	public GameObject m_PopupIAP;
	public GameObject m_BtnRemoveAds;
	public GameObject m_BtnRemoveAdsAndroid;
	public GameObject m_BtnRemoveAdsiOS;

	public Image[] m_ImageBallSkin;
	public Text m_LbCoin;

	public GameObject mLayoutMiniGame;
	public bool mShowMiniGame = false;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () {
		// Unity calls this Start rather than MyScene's, so the base setup runs only through this
		// explicit call, before any UI is touched.
		base.Start ();
		UpdateUI();

		// Both callbacks run when their request completes; if request_state is false nothing is
		// refreshed and the values drawn by UpdateUI stay on screen.
		APIConfig.getInstance ().RequestGetUserCoin (delegate(RequestResult obj) {
			if(obj.request_state){
				UIUserInfoController.UpdateCoinAllInstance();
			}
		});

		APIConfig.getInstance ().RequestGetUserSkin (delegate(RequestResult obj) {
			if(obj.request_state){
				UpdateBallSkin ();
			}
		});

		MyAdsManager.getInstance ().CheckReloadRewardVideo ();

		// The interstitial appears only after at least one game over this session, so the first
		// visit to the home screen shows none.
		if(GameTracking.getInstance().total_game_over_per_sesssion > 0){
			MyAdsManager.getInstance ().ShowInterstitialHome ();
		}

		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_HOME_SHOW, string.Empty, 0);
	}

	/// <summary>
	/// Slot i shows the top entry of rank list i, so m_ListRank needs at least as many lists as
	/// this array has slots; a slot whose list is empty is hidden instead of showing a stale
	/// avatar.
	/// </summary>
	public RemoteImage[] m_AvaTop1 = new RemoteImage[3];
	public void UpdateUI(){
		UpdateBallSkin ();

		for (int i = 0; i < m_AvaTop1.Length; i++) {
			if (RankManager.getInstance ().m_ListRank [i].Count > 0) {
				m_AvaTop1 [i].gameObject.SetActive (true);
				m_AvaTop1 [i].LoadImageFromURL (RankManager.getInstance ().m_ListRank [i] [0].m_UserInfo.getAvatarURL (128));
			} else {
				m_AvaTop1 [i].gameObject.SetActive (false);
			}
		}
	}

	public void OnClickMiniGame(){
		Vector3 scale = mLayoutMiniGame.transform.localScale;
		// The layout is shown or hidden by scaling its x to 1 or 0 rather than deactivating it,
		// and mShowMiniGame records which of the two states is current.
		if (mShowMiniGame) {
			mShowMiniGame = false;
			mLayoutMiniGame.transform.localScale = new Vector3 (0, 1, 1);
		} else {
			mShowMiniGame = true;
			mLayoutMiniGame.transform.localScale = new Vector3 (1, 1, 1);
		}
	}

	public void OnClickPlayDrawPuzzle(){
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		// The "_puzzle" suffix keeps puzzle-mode plays apart from plain draw plays, which log the
		// same base event name.
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_HOME_CLICK_PLAY_DRAW + "_puzzle", string.Empty, 1);
		ApplicationConfig.getInstance ().m_GameMode = GameConfig.MODE_DRAW_PUZZLE;
		SceneConfig.getInstance ().LoadScene (SceneConfig.SCENE_LEVEL_SELECT, true, true);
	}

	public void OnClickPlayDraw(){
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_HOME_CLICK_PLAY_DRAW, string.Empty, 1);
		ApplicationConfig.getInstance ().m_GameMode = GameConfig.MODE_DRAW;
		SceneConfig.getInstance ().LoadScene (SceneConfig.SCENE_GAME_MODE_DUNK_LINE, true, true);
	}

	public void OnClickPlayJump(){
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_HOME_CLICK_PLAY_JUMP, string.Empty, 1);
		ApplicationConfig.getInstance ().m_GameMode = GameConfig.MODE_JUMP;
		SceneConfig.getInstance ().LoadScene (SceneConfig.SCENE_GAME_MODE_JUMP, true, true);
	}

	public void OnClickPlayDrop(){
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_HOME_CLICK_PLAY_DROP, string.Empty, 1);
		ApplicationConfig.getInstance ().m_GameMode = GameConfig.MODE_DROP;
		SceneConfig.getInstance ().LoadScene (SceneConfig.SCENE_GAME_MODE_DROP, true, true);
	}

	public void OnClickPlayDunkShoot(){
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_HOME_CLICK_PLAY_DUNK_SHOOT, string.Empty, 1);
		ApplicationConfig.getInstance ().m_GameMode = GameConfig.MODE_SHOOT;
		// Shoot mode has no fixed scene; it loads whichever scene GetSceneGameCurrent returns.
		SceneConfig.getInstance ().LoadScene (SceneConfig.GetSceneGameCurrent(), true, true);
	}

	public void OnClickSetting(){
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_HOME_CLICK_SETTING, string.Empty, 1);
		PopupSetting.getInstance ().Show ();
	}

	public void OnClickRemoveAds(){
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_HOME_CLICK_NO_ADS, string.Empty, 1);
		// Nothing here completes the purchase; the loading popup stays until OnRemoveAdsSuccess or
		// OnRemoveAdsFail replaces it.
		HidePopupIAP ();
		MyPopup.getInstance ().ShowPopupLoading ("Purchasing...", false, 2);
	}

	public void OnClickRemoveAdsByRestore(){
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		MyFirebase.getInstance ().TrackEvent ("Home_ClickButton", "Remove_Ads_Restore", 1);
		HidePopupIAP ();
		MyPopup.getInstance ().ShowPopupLoading ("Restoring...", false, 2);
	}

	public void OnRemoveAdsSuccess(){
		// The loading popup is closed first so the thank-you message replaces it, then the flag is
		// saved and ads are hidden.
		MyPopup.getInstance ().HidePopup ();
		GameConfig.SetIsRemoveAds (true);
		MyAdsManager.getInstance ().HideAllAds ();
		MyPopup.getInstance ().ShowPopupLoading ("Complete ! Thanks for your purchase. Play now !", true, 2);
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_HOME_CLICK_NO_ADS_SUCCESS, string.Empty, 1);
	}

	public void OnRemoveAdsFail(string msg){
		MyPopup.getInstance ().ShowPopupLoading (msg, true, 2);
		HidePopupIAP ();
		// A failure puts the remove-ads button back and clears the saved flag, so ads are shown
		// again.
		m_BtnRemoveAds.gameObject.SetActive (true);
		GameConfig.SetIsRemoveAds (false);
		MyAdsManager.getInstance ().ShowAllAds ();
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_HOME_CLICK_NO_ADS_FAIL, string.Empty, 1);
	}

	/// <summary>
	/// Restore reuses the purchase handlers; a failed restore reports the fixed "Restore fail"
	/// message.
	/// </summary>
	public void OnRestoreComplete(bool success){
		if (success) {
			OnRemoveAdsSuccess ();
		} else {
			OnRemoveAdsFail ("Restore fail");
		}
	}

	public void ShowPopupIAP(){
		m_PopupIAP.gameObject.SetActive (true);
	}

	public void HidePopupIAP(){
		m_PopupIAP.gameObject.SetActive (false);
	}

	public void OnClickLoginFB(){
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_HOME_CLICK_LOGIN, string.Empty, 1);
		MyFacebookUtil.getInstance ().DoLoginFB ();
	}

	/// <summary>
	/// Raises the click ball skin event.
	/// </summary>
	public void OnClickBallSkin(){
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_HOME_CLICK_SKIN, string.Empty, 1);
		SceneConfig.getInstance ().LoadScene (SceneConfig.SCENE_SKIN, true, true);
	}

	/// <summary>
	/// Updates the ball skin.
	/// </summary>
	public void UpdateBallSkin(){
		// One sprite is applied to every preview image, so all of them match the current skin;
		// this runs both from UpdateUI and when the server skin arrives.
		Sprite spr = BallSkinManager.GetCurrentSkinSprite ();
		for (int i = 0; i < m_ImageBallSkin.Length; i++) {
			m_ImageBallSkin [i].overrideSprite = spr;
		}
	}

	/// <summary>
	/// Raises the click rank event.
	/// </summary>
	public void OnClickRank(){
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_HOME_CLICK_RANK, string.Empty, 1);
		PopupLeaderBoard.CreateInstance ().ShowRankCurrentMode ();
	}
}

/*
 * Runs the leaderboard popup: a tab per game mode, a Facebook login button and Firebase screen
 * tracking. CreateInstance reuses a popup already in the scene or loads one from Resources. Show
 * and Hide toggle the m_UILeaderBoard panel rather than this object. Choosing a tab highlights its
 * label, reveals its rank panel and asks RankManager to load that mode's ranking. The login button
 * is visible only while no Facebook login is active, and it is refreshed whenever MyFacebookUtil
 * reports a successful login.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupLeaderBoard : MonoBehaviour
{

	public Button m_BtnLoginFB;


	public Color mColorTabActive;
	public Color mColorTabInActive;

	public GameObject m_UILeaderBoard;
	public Text[] m_LbBtn = new Text[3];
	public UILeaderBoardController[] m_Rank = new UILeaderBoardController[3];


	/// <summary>
	/// Finds any PopupLeaderBoard already in the scene before instantiating the prefab, so repeated
	/// calls return the same popup.
	/// </summary>
	public static PopupLeaderBoard CreateInstance ()
	{
		PopupLeaderBoard obj = FindObjectOfType<PopupLeaderBoard> ();
		if (obj == null) {
			obj = Instantiate (Resources.Load<PopupLeaderBoard> ("Prefabs/UI/PopupLeaderBoard"));
			obj.gameObject.name = "PopupLeaderBoard";
		}
		return obj;
	}

	// Use this for initialization
	void Start ()
	{
		// Subscribing in Start and unsubscribing in OnDestroy keeps the login event from calling
		// into a destroyed popup.
		MyFacebookUtil.getInstance ().OnLoginSuccess += UpdateUI;
	}

	void OnDestroy ()
	{
		MyFacebookUtil.getInstance ().OnLoginSuccess -= UpdateUI;
	}

	public void ShowRankDefault ()
	{
		ShowRank (GameConfig.MODE_DROP);
		Show ();
	}

	public void Show ()
	{
		MyFirebase.getInstance ().TrackScreen ("LeaderBoard");
		this.m_UILeaderBoard.gameObject.SetActive (true);
		// Shown only when no Facebook login is active; UpdateUI reapplies the same rule after a
		// login.
		m_BtnLoginFB.gameObject.SetActive (!MyFacebookUtil.IsLoginFB ());
	}

	public void Hide ()
	{		
		// On hide, screen tracking goes back to the active scene's name.
		MyFirebase.getInstance ().TrackScreen (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name);
		this.m_UILeaderBoard.gameObject.SetActive (false);
	}

	public void ShowRankCurrentMode ()
	{
		ShowRank (ApplicationConfig.getInstance ().m_GameMode);
		Show ();
	}

	public void UpdateUI (FBUserInfo user)
	{
		m_BtnLoginFB.gameObject.SetActive (!MyFacebookUtil.IsLoginFB ());
	}

	public void OnClickClose ()
	{
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		Hide ();
	}

	public void OnClickLoginFB ()
	{		
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_LEADER_BOARD_CLICK_LOGIN, string.Empty, 1f);
		MyFacebookUtil.getInstance ().DoLoginFB ();
	}

	public void OnClickRankJump ()
	{
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_LEADER_BOARD_CLICK_JUMP, string.Empty, 1f);
		ShowRank (GameConfig.MODE_JUMP);
	}

	public void OnClickRankShoot ()
	{
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_LEADER_BOARD_CLICK_SHOOT, string.Empty, 1f);
		ShowRank (GameConfig.MODE_SHOOT);
	}

	public void OnClickRankDrop ()
	{
		SoundManager.getInstance ().PlaySound (SoundConfig.sfx_click);
		MyFirebase.getInstance ().TrackEvent (MyFirebase.Event.EVENT_LEADER_BOARD_CLICK_DROP, string.Empty, 1f);
		ShowRank (GameConfig.MODE_DROP);
	}

	/// <summary>
	/// Needs gameMode between 0 and 2, because it indexes the three-element tab arrays directly.
	/// Every panel is first squashed to zero width and every label greyed. Then only the chosen tab
	/// is restored and coloured. The ranking load is asynchronous, and its result arrives through
	/// RankManager's callbacks.
	/// </summary>
	public void ShowRank (int gameMode)
	{
		
		for (int i = 0; i < 3; i++) {			
			m_Rank [i].transform.localScale = new Vector3 (0, 1, 1);
			m_LbBtn [i].color = mColorTabInActive;
		}

		m_Rank [gameMode].transform.localScale = new Vector3 (1, 1, 1);
		m_LbBtn [gameMode].color = mColorTabActive;

		RankManager.getInstance ().LoadRank (gameMode);
	}
}

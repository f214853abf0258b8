/*
 * Draws one leaderboard row from an ObjRank: display name, score, rank tag and an avatar loaded
 * from a URL. The parameterless UpdateUI redraws the row from whatever m_ObjRank already holds,
 * while the other overload stores a new rank first. Passing null hides the row instead of drawing
 * it. The name label is tinted when the row's ID matches the logged-in user's ID.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemRankController : MonoBehaviour
{
	
	public ObjRank m_ObjRank;
	public Text m_LbName;
	public Text m_LbScore;
	public RemoteImage m_ImgAvatar;
	public RankNumberTag m_RankTag;


	/// <summary>
	/// The two name colours are given as RGB components divided by 255. m_ColorOrigin is for other
	/// players' rows and m_ColorHighlight is for the current user's row.
	/// </summary>
	Color m_ColorOrigin = new Color (224f / 255f, 224f / 255f, 224f / 255f);
	Color m_ColorHighlight = new Color (248f / 255f, 194f / 255f, 83f / 255f);


	// Use this for initialization
	void Start ()
	{		
		
	}

	public void UpdateUI ()
	{
		UpdateUI (m_ObjRank);
	}

	public void UpdateUI (ObjRank rank)
	{
		m_ObjRank = rank;

		// A null rank collapses the row to zero height and deactivates it, so the row takes no
		// space. A non-null rank restores scale 1 and reactivates it, so a pooled row can be
		// reused in either direction.
		if (m_ObjRank == null) {
			this.transform.localScale = new Vector3 (1, 0, 1);
			this.gameObject.SetActive (false);
			return;
		} else {
			this.transform.localScale = new Vector3 (1, 1, 1);
			this.gameObject.SetActive (true);
		}

		m_LbName.text = m_ObjRank.m_UserInfo.m_FBName;
		m_LbScore.text = string.Empty + m_ObjRank.m_Score;
		m_RankTag.UpdateRank (m_ObjRank.m_Rank);
		m_ImgAvatar.LoadImageFromURL (m_ObjRank.m_UserInfo.getAvatarURL (128));

		// Both conditions must hold for the highlight: the IDs must be equal and a login must be
		// active. The ID comparison runs first and calls Equals on m_FBID, so that field must not
		// be null.
		if (m_ObjRank.m_UserInfo.m_FBID.Equals (MyFacebookUtil.GetFBUserInfo ().m_FBID) && MyFacebookUtil.IsLoginFB ()) {
			m_LbName.color = m_ColorHighlight;
		} else {
			m_LbName.color = m_ColorOrigin;
		}


	}
}

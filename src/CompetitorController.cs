/*
 * Shows an opponent's avatar, name and score from an ObjRank, with a defeat mark and show and hide
 * animations. AnimShow and AnimDefeated do nothing unless another component has set m_IsActive; a
 * defeat clears that flag and hides the panel one second later.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CompetitorController : MonoBehaviour {

	public ObjRank m_RankInfo;

	public Text m_LbUserName;
	public Text m_LbScore;
	public RemoteImage m_ImgAvatar;
	public Image m_ImgDelete;
	public Animation m_Anim;

	public bool m_IsDefeated = false;
	public bool m_IsActive = false;

	// Use this for initialization
	void Start ()
	{
		m_Anim = GetComponent<Animation>();
		if (m_RankInfo == null)
		{
			UpdateUserInfo(new ObjRank());
		}
	}

	/// <summary>
	/// A null rank is replaced by an empty ObjRank, and its m_UserInfo is then read directly.
	/// </summary>
	public void UpdateUserInfo(ObjRank objRank)
	{
		m_RankInfo = objRank;
		if (m_RankInfo == null)
		{
			m_RankInfo = new ObjRank();
		}
		m_ImgAvatar.LoadImageFromURL(m_RankInfo.m_UserInfo.getAvatarURL(128));
		m_LbUserName.text = m_RankInfo.m_UserInfo.m_FBName;
		UpdateScore(m_RankInfo.m_Score);
	}

	/// <summary>
	/// Reuses the stored rank, so one must already be set; Start supplies an empty one if none is.
	/// </summary>
	public void UpdateUserInfo()
	{
		m_ImgAvatar.LoadImageFromURL(m_RankInfo.m_UserInfo.getAvatarURL(128));
		m_LbUserName.text = m_RankInfo.m_UserInfo.m_FBName;
		UpdateScore(m_RankInfo.m_Score);
	}

	public void UpdateScore(int score, bool scaleEffect = false)
	{
		m_RankInfo.m_Score = score;
		m_LbScore.text = string.Empty + score;
		if (scaleEffect)
		{
			// The score label grows to twice its size over 0.2 seconds, then shrinks back to 1
			// over another 0.2 seconds.
			Sequence seq = DOTween.Sequence();
			seq.Append(m_LbScore.transform.DOScale(2f, 0.2f));
			seq.Append(m_LbScore.transform.DOScale(1, 0.2f));
			seq.Play();
		}
	}

	public void AnimDefeated()
	{
		if (!m_IsActive)
		{
			return;
		}

		m_IsActive = false;

		Invoke("Hide", 1f);
		m_IsDefeated = true;
		m_ImgDelete.gameObject.SetActive(true);
	}

	void Hide()
	{
		if (m_Anim == null)
		{
			m_Anim = GetComponent<Animation>();
		}
		// CancelInvoke also cancels any AnimShow still waiting from AnimShowWithDelay.
		CancelInvoke();
		m_Anim.Stop();
		m_Anim.Play("HideCompetitor");
	}

	public void AnimShow()
	{
		if (!m_IsActive)
		{
			return;
		}

		if (m_Anim == null)
		{
			m_Anim = GetComponent<Animation>();
		}
		CancelInvoke();
		m_Anim.Stop();
		m_Anim.Play("ShowCompetitor");
		m_IsDefeated = false;
		m_ImgDelete.gameObject.SetActive(false);
	}

	/// <summary>
	/// AnimShow checks m_IsActive when it runs, not when it is scheduled.
	/// </summary>
	public void AnimShowWithDelay(float delay)
	{
		Invoke("AnimShow", delay);
	}
}

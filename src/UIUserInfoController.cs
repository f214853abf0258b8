using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The coin and avatar widget; every live widget can be refreshed from the saved coins at once.
/// </summary>
public class UIUserInfoController : MonoBehaviour
{
    public Text m_LbCoin;
    public Text m_LbName;
    public RemoteImage m_ImgAvatar;

    private static List<UIUserInfoController> m_ListInstance = new List<UIUserInfoController>();
    private int m_ShownCoin;

    void Awake()
    {
        m_ListInstance.Add(this);
    }

    void Start()
    {
        UpdateCoin(GameConfig.GetCoin(), false);
        UpdateAvatar();
    }

    void OnDestroy()
    {
        m_ListInstance.Remove(this);
    }

    public static void UpdateCoinAllInstance()
    {
        foreach (UIUserInfoController info in m_ListInstance.ToArray())
        {
            if (info != null)
            {
                info.UpdateCoin(GameConfig.GetCoin(), false);
            }
        }
    }

    /// <summary>
    /// With anim the shown value counts up (or down) to the new one.
    /// </summary>
    public void UpdateCoin(int coin, bool anim)
    {
        StopCoroutine("CountCoin");
        if (anim && gameObject.activeInHierarchy)
        {
            StartCoroutine("CountCoin", coin);
        }
        else
        {
            m_ShownCoin = coin;
            m_LbCoin.text = string.Empty + coin;
        }
    }

    IEnumerator CountCoin(int coin)
    {
        int from = m_ShownCoin;
        float time = 0;
        while (time < 1f)
        {
            time += Time.deltaTime;
            m_ShownCoin = (int)Mathf.Lerp(from, coin, time);
            m_LbCoin.text = string.Empty + m_ShownCoin;
            yield return null;
        }
        m_ShownCoin = coin;
        m_LbCoin.text = string.Empty + coin;
    }

    /// <summary>
    /// Shows the logged-in user's avatar and name.
    /// </summary>
    public void UpdateAvatar()
    {
        FBUserInfo user = MyFacebookUtil.GetFBUserInfo();
        if (m_LbName != null)
        {
            m_LbName.text = user.m_FBName;
        }
        if (m_ImgAvatar != null)
        {
            m_ImgAvatar.LoadImageFromURL(user.getAvatarURL(128));
        }
    }
}

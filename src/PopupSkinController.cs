/*
 * Shows the skin popup by switching its object on, and on hide refreshes the home scene's ball
 * skin before switching it off.
 */
using UnityEngine;

/// <summary>
/// Quản lý hiển thị Popup SKin
/// </summary>
public class PopupSkinController : MonoBehaviour
{
    public SceneHome m_SceneHome;

    public void ShowPopupSkin ()
    {
        gameObject.SetActive(true);
    }

    public void HidePopupSkin()
    {
        m_SceneHome.UpdateBallSkin();
        gameObject.SetActive(false);
    }
}

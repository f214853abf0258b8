/*
 * Shows a texture on a prefab loaded from Resources. showLayoutShare creates the prefab, and Show
 * binds the texture and the two callbacks to the buttons. On Share the texture is written as PNG
 * to one fixed file, replacing the previous one, before the share callback runs.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The layout that offers to share a screenshot: the picture with Share and Cancel. Share saves
/// the image under the persistent data path; either button then calls its action and closes.
/// </summary>
public class LayoutShareImage : MonoBehaviour
{
    public const string SHARE_IMAGE_FILE = "share_image.png";

    public Image m_ImgScreenShot;
    public Button m_BtnShare;
    public Button m_BtnCancel;

    private Texture2D m_Texture;
    private Action m_OnShare;
    private Action m_OnCancel;

    public static void showLayoutShare(Texture2D tex, Action onShare, Action onCancel)
    {
        LayoutShareImage layout = Instantiate(Resources.Load<LayoutShareImage>("Prefabs/UI/LayoutShareImage"));
        layout.Show(tex, onShare, onCancel);
    }

    void Show(Texture2D tex, Action onShare, Action onCancel)
    {
        m_Texture = tex;
        m_OnShare = onShare;
        m_OnCancel = onCancel;
        // The sprite covers the whole texture and is pivoted at its centre.
        m_ImgScreenShot.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        m_BtnShare.onClick.AddListener(OnClickShare);
        m_BtnCancel.onClick.AddListener(OnClickCancel);
    }

    public void OnClickShare()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        string path = Path.Combine(Application.persistentDataPath, SHARE_IMAGE_FILE);
        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllBytes(path, m_Texture.EncodeToPNG());
        Debug.Log("LayoutShareImage saved " + path);
        Close(m_OnShare);
    }

    public void OnClickCancel()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        Close(m_OnCancel);
    }

    void Close(Action action)
    {
        if (action != null)
        {
            action();
        }
        // The callback runs before Destroy. Destroy takes effect at the end of the frame, so the
        // layout still exists during the callback.
        Destroy(gameObject);
    }
}

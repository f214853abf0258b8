using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Shows a picture downloaded from a URL on this object's Image. An empty URL or a failed download
/// keeps the current sprite; the same URL is not downloaded twice.
/// </summary>
[RequireComponent(typeof(Image))]
public class RemoteImage : MonoBehaviour
{
    private string m_Url = string.Empty;

    public void LoadImageFromURL(string url)
    {
        if (string.IsNullOrEmpty(url) || url.Equals(m_Url))
        {
            return;
        }
        if (gameObject.activeInHierarchy)
        {
            m_Url = url;
            StartCoroutine(DownloadImage(url));
        }
    }

    IEnumerator DownloadImage(string url)
    {
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log("Load image fail: " + url + " " + www.error);
            m_Url = string.Empty;
            yield break;
        }

        Texture2D texture = new Texture2D(2, 2);
        if (url.Equals(m_Url) && texture.LoadImage(www.downloadHandler.data))
        {
            GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}

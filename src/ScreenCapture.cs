using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Reads the screen into a texture at the end of the frame.
/// </summary>
public class ScreenCapture : MonoBehaviour
{
    public static ScreenCapture instance;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public static ScreenCapture getInstance()
    {
        if (instance == null)
        {
            GameObject go = new GameObject();
            go.name = "ScreenCapture";
            instance = go.AddComponent<ScreenCapture>();
        }

        return instance;
    }

    /// <summary>
    /// Hands the screenshot to onCapture once the frame is drawn.
    /// </summary>
    public void CaptureScreen(Action<Texture2D> onCapture)
    {
        StartCoroutine(DoCapture(onCapture));
    }

    IEnumerator DoCapture(Action<Texture2D> onCapture)
    {
        yield return new WaitForEndOfFrame();
        Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        tex.Apply();
        Debug.Log("ScreenCapture " + tex.width + "x" + tex.height);
        if (onCapture != null)
        {
            onCapture(tex);
        }
    }
}

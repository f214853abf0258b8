using System.Collections;
using UnityEngine;

/// <summary>
/// A full-screen sprite on this object flashes in a colour and fades out; night mode darkens the
/// camera's background and restores it.
/// </summary>
public class SplashEffect : MonoBehaviour
{
    public SpriteRenderer m_SprSplash;
    public float m_SplashAlpha = 0.6f;
    public float m_FadeTime = 0.5f;
    public Color m_NightColor = new Color(0.1f, 0.1f, 0.15f, 1f);

    private Color m_DayColor;
    private bool m_IsNight = false;

    void Awake()
    {
        m_SprSplash.enabled = false;
    }

    public void StartEffect(Color color)
    {
        Debug.Log("SplashEffect StartEffect " + color);
        FitToScreen();
        StopAllCoroutines();
        StartCoroutine(DoFade(color));
    }

    IEnumerator DoFade(Color color)
    {
        m_SprSplash.enabled = true;
        float time = 0;
        while (time < m_FadeTime)
        {
            m_SprSplash.color = new Color(color.r, color.g, color.b, m_SplashAlpha * (1f - time / m_FadeTime));
            time += Time.deltaTime;
            yield return null;
        }
        m_SprSplash.enabled = false;
    }

    public void StartNightMode()
    {
        if (m_IsNight)
        {
            return;
        }
        m_IsNight = true;
        m_DayColor = Camera.main.backgroundColor;
        Camera.main.backgroundColor = m_NightColor;
    }

    public void StopNightMode()
    {
        if (!m_IsNight)
        {
            return;
        }
        m_IsNight = false;
        Camera.main.backgroundColor = m_DayColor;
    }

    /// <summary>
    /// Centres the splash on the camera and scales its unit sprite to cover the view.
    /// </summary>
    void FitToScreen()
    {
        Camera cam = Camera.main;
        float height = cam.orthographicSize * 2f;
        transform.position = new Vector3(cam.transform.position.x, cam.transform.position.y, transform.position.z);
        transform.localScale = new Vector3(height * cam.aspect, height, 1);
    }
}

/*
 * On Start, reports the active scene name for screen tracking and scene-open counting, then shows
 * the banner ad one second later.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class MyScene : MonoBehaviour
{
    // Use this for initialization
    public void Start()
    {
        this.TrackView();
        GameConfig.CountOpenScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // Invoke finds the method by its name string, so renaming StartShowAds stops the banner.
        Invoke("StartShowAds", 1);
    }

    public void TrackView()
    {
        MyFirebase.getInstance().TrackScreen(SceneManager.GetActiveScene().name);
    }

    void StartShowAds()
    {
        MyAdsManager.getInstance().ShowBanner();
    }
}

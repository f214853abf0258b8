/*
 * Rating prompt created fresh from a prefab on each NewInstance call, tracking a show event as it
 * spawns. Star toggles pick a rating that defaults to five. Rate opens the app URL and stops
 * further prompts only for five stars. Both buttons destroy the prompt; Rate first shows a short
 * thank-you through MyPopup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupRate : MonoBehaviour
{
    public GameObject m_PopupBG;
    public GameObject m_LayoutBG;
    public List<Toggle> m_ListStars;
    private int m_StarRate = 5;

    public static PopupRate NewInstance()
    {
        GameObject o = Instantiate(Resources.Load<GameObject>("Prefabs/UI/PopupRate"));
        o.name = "PopupRate";
        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_RATE_SHOW);
        return o.GetComponent<PopupRate>();
    }

    void Start()
    {
        
    }

    /// <summary>
    /// Lights the first starClick toggles: with 3, indexes 0 to 2 turn on and the rest turn off.
    /// </summary>
    public void OnClickStar(int starClick)
    {
        m_StarRate = starClick;
        for(int i = 0; i < m_ListStars.Count; i++)
        {
            var star = m_ListStars[i];
            star.isOn = (i < m_StarRate);
        }
    }

    public void OnClickLater()
    {
        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_RATE_CLICK_CANCEL);
        Destroy(gameObject);
    }

    public void OnClickRate()
    {
        if (m_StarRate >= 5)
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_RATE_CLICK_RATE);

            GameConfig.SetCanShowPopupRate(false);
            Application.OpenURL(GameConfig.GetAppURL());
        }
        else
        {
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_RATE_CLICK_RATE_LOWER_5);
        }
        MyPopup.getInstance().ShowFakeProgress("Thank you very much !");
        Destroy(gameObject);
    }
}

/*
 * Runs the Facebook login flow from one persistent instance. DoLoginFB asks for public_profile. On
 * success, OnLoginResult fetches the user's name through the Graph API, saves the id and name in
 * PlayerPrefs, signs in with the game server for the current game mode, and calls OnLoginSuccess.
 * Every failure path calls OnLoginFail with a message. Logged-in state is read back from
 * PlayerPrefs, so it lasts across restarts.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// Facebook login: initialises the SDK, logs in, keeps the logged-in user (PlayerPrefs), registers
/// it with the server and tells the listeners.
/// </summary>
public class MyFacebookUtil : MonoBehaviour
{
    private const string KEY_FB_ID = "fb_user_id";
    private const string KEY_FB_NAME = "fb_user_name";

    public static MyFacebookUtil instance;

    public Action<FBUserInfo> OnLoginSuccess;
    public Action<string> OnLoginFail;

    private static FBUserInfo m_UserInfo;

    void Awake()
    {
        // Only the first instance is kept and survives scene loads; later copies destroy
        // themselves.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        if (!FB.IsInitialized)
        {
            FB.Init();
        }
    }

    public static MyFacebookUtil getInstance()
    {
        if (instance == null)
        {
            // AddComponent runs Awake at once, which also calls FB.Init when needed.
            GameObject go = new GameObject();
            go.name = "MyFacebookUtil";
            instance = go.AddComponent<MyFacebookUtil>();
        }

        return instance;
    }

    /// <summary>
    /// The stored user; never null, with an empty id and name when logged out.
    /// </summary>
    public static FBUserInfo GetFBUserInfo()
    {
        if (m_UserInfo == null)
        {
            m_UserInfo = new FBUserInfo(PlayerPrefs.GetString(KEY_FB_ID, string.Empty), PlayerPrefs.GetString(KEY_FB_NAME, string.Empty));
        }
        else
        {
            // The existing object is updated in place, so any holder of an earlier reference sees
            // the latest stored values.
            m_UserInfo.CopyValue(new FBUserInfo(PlayerPrefs.GetString(KEY_FB_ID, string.Empty), PlayerPrefs.GetString(KEY_FB_NAME, string.Empty)));
        }
        return m_UserInfo;
    }

    public static bool IsLoginFB()
    {
        // Being logged in means a non-empty id is stored.
        return !GetFBUserInfo().m_FBID.Equals(string.Empty);
    }

    public void DoLoginFB()
    {
        FB.LogInWithReadPermissions(new List<string>() { "public_profile" }, OnLoginResult);
    }

    private void OnLoginResult(ILoginResult result)
    {
        if (result.Cancelled || !string.IsNullOrEmpty(result.Error) || result.AccessToken == null)
        {
            string message = string.IsNullOrEmpty(result.Error) ? "Login fail" : result.Error;
            Debug.Log("Login Facebook fail: " + message);
            if (OnLoginFail != null)
            {
                OnLoginFail(message);
            }
            return;
        }

        // The id comes from the access token, and only the name is taken from the Graph result.
        string userId = result.AccessToken.UserId;
        FB.API("/me?fields=id,name", HttpMethod.GET, (IGraphResult graph) =>
        {
            if (!string.IsNullOrEmpty(graph.Error))
            {
                if (OnLoginFail != null)
                {
                    OnLoginFail(graph.Error);
                }
                return;
            }

            string userName = graph.ResultDictionary["name"].ToString();
            PlayerPrefs.SetString(KEY_FB_ID, userId);
            PlayerPrefs.SetString(KEY_FB_NAME, userName);
            PlayerPrefs.Save();
            Debug.Log("Login Facebook success: " + userId + " " + userName);

            // Runs after the id and name are saved, and before OnLoginSuccess.
            APIConfig.getInstance().LoginWithFB(ApplicationConfig.getInstance().m_GameMode);
            if (OnLoginSuccess != null)
            {
                OnLoginSuccess(GetFBUserInfo());
            }
        });
    }
}

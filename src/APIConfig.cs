/*
 * Wraps every call the game makes to its score and config backend in a persistent singleton
 * MonoBehaviour. Each public method checks its preconditions, such as the Facebook login state,
 * then starts a coroutine. The coroutine builds a form from the Facebook user ID, GameConfig
 * values and its own arguments, posts it to one fixed endpoint and waits for the reply. Callers
 * get a RequestResult on the main thread: false with the transport error text on network or HTTP
 * failure, otherwise true with the raw response body, which most callers parse themselves. Score,
 * tournament and user-data writes carry an MD5 sign built from the sent fields plus passPhrase.
 * The skin and coin helpers parse their replies and merge them into BallSkinManager and
 * GameConfig.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System;
using SimpleJSON;
using System.Collections.Generic;

/// <summary>
/// Every request runs as a coroutine on this component. Deactivating or destroying its GameObject
/// stops requests in flight, and their callbacks then never fire.
/// </summary>
public class APIConfig : MonoBehaviour
{


    /// <summary>
    /// Set by Awake on the first instance to wake. getInstance creates one on demand while it is
    /// still null.
    /// </summary>
    public static APIConfig instance;

    /// <summary>
    /// Each endpoint below receives a form POST from its own coroutine. The reply body is handed
    /// back unchanged unless the calling method parses it itself.
    /// </summary>
    private string API_LOGIN_FB = "https://api.scoreboard.example/api/save_game_user";
    private string API_POST_SCORE = "https://api.scoreboard.example/api/submit_score";
    private string API_GET_RANK = "https://api.scoreboard.example/api/get_rank";
    private string API_GET_COMPETITOR = "https://api.scoreboard.example/api/get_my_competitor";
    private string API_GET_COMPETITOR_BY_STEP = "https://api.scoreboard.example/api/get_my_competitor_with_step";
    private string API_SUBMIT_KEY_PUSH = "https://api.scoreboard.example/api/submit_key_push";
    private string API_GET_AD_CONFIG = "https://api.scoreboard.example/api/game_ads_config";
    private string API_GET_BASE_CONFIG = "https://api.scoreboard.example/api/game_base_config";
    private string API_GET_USER_DATA = "https://api.scoreboard.example/api/get_user_data";
    private string API_SET_USER_DATA = "https://api.scoreboard.example/api/save_user_data";
    private string API_GET_LIST_TOURNAMENT = "https://api.scoreboard.example/api/game_get_tournament";
    private string API_TOURNAMENT_DETAIL = "https://api.scoreboard.example/api/game_get_tournament_result";
    private string API_ADD_TOURNAMENT_TRACK = "https://api.scoreboard.example/api/game_add_tournament_track";

    /// <summary>
    /// Appended last to every string hashed for a sign field. Changing it changes every signature
    /// sent by DoPostScore, DoRequestSetUserData and DoPostScoreToTournament.
    /// </summary>
    private string passPhrase = "YOUR_PASS_PHRASE";

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // A later APIConfig, for example one placed in another scene, destroys its whole
            // GameObject. It returns before DontDestroyOnLoad, so only the first instance
            // survives.
            Destroy(gameObject);
            return;
        }
        // Keeps the singleton and its running request coroutines alive across scene loads.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Use this instead of reading instance directly, because instance stays null until some
    /// APIConfig has woken.
    /// </summary>
    public static APIConfig getInstance()
    {
        if (instance == null)
        {
            // Creates a GameObject named APIConfig when none exists. AddComponent runs Awake at
            // once, which already assigns instance and calls DontDestroyOnLoad. The assignment
            // below stores that same component.
            GameObject obj = new GameObject();
            obj.name = "APIConfig";
            instance = obj.AddComponent<APIConfig>();
        }
        return instance;
    }

    public void CheckInternetConnection(Action<bool> callback)
    {
        StartCoroutine(DoCheckInternetConnection(callback));
    }

    /// <summary>
    /// Reports reachability by fetching a fixed page with the legacy WWW class. Any error gives
    /// false, otherwise true. The callback is called directly, so it must not be null.
    /// </summary>
    IEnumerator DoCheckInternetConnection(Action<bool> callback)
    {
        using WWW www = new WWW("http://google.com");
        yield return www;
        if (www.error != null)
        {
            callback(false);
        }
        else
        {
            callback(true);
        }

    }

    /// <summary>
    /// Returns without starting a request, and without calling callback, when the stored Facebook
    /// ID is empty.
    /// </summary>
    public void DoSubmitKeyPush(string oldKey, string newKey, Action<RequestResult> callback)
    {
        FBUserInfo userInfo = MyFacebookUtil.GetFBUserInfo();
        if (userInfo.m_FBID.Equals(string.Empty))
        {
            return;
        }
        StartCoroutine(SubmitKeyPush(oldKey, newKey, callback));
    }

    /// <summary>
    /// oldKey and newKey are sent as given. The reply decides the GameConfig flag that records
    /// whether the push key was saved.
    /// </summary>
    IEnumerator SubmitKeyPush(string oldKey, string newKey, Action<RequestResult> callback)
    {
        FBUserInfo userInfo = MyFacebookUtil.GetFBUserInfo();

        WWWForm form = new WWWForm();
        form.AddField("username", userInfo.m_FBID);

        form.AddField("game_id", GameConfig.GAME_ID);
        form.AddField("old_key", oldKey);
        form.AddField("new_key", newKey);
        form.AddField("os", GameConfig.GetOSType());

        form.AddField("language", Application.systemLanguage.ToString());

        // Decodes the encoded form body only for the debug log. The form object itself is what
        // gets posted; the other coroutines follow the same pattern.
        string requestParams = System.Text.Encoding.UTF8.GetString(form.data);
        Debug.Log("OneSignal Submit Key Push Params: " + requestParams);
        using UnityWebRequest uwr = UnityWebRequest.Post(API_SUBMIT_KEY_PUSH, form);
        yield return uwr.SendWebRequest();
        // isNetworkError covers transport failures and isHttpError covers non-success HTTP codes.
        // In this branch the saved-key flag is left as it was.
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            if (callback != null)
            {
                callback(new RequestResult(false, uwr.error));
            }
        }
        else
        {
            string text = uwr.downloadHandler.text;
            try
            {
                JSONNode node = JSON.Parse(text);
                string status = node["status"].Value;
                // A status of "0" in the JSON reply counts as success and sets the flag to true.
                // Any other status sets it to false and reports a fixed message instead of the
                // body.
                if (status.Equals("0"))
                {
                    GameConfig.SetIsSaveOneSignalID(true);
                    if (callback != null)
                    {
                        callback(new RequestResult(true, text));
                    }
                }
                else
                {
                    GameConfig.SetIsSaveOneSignalID(false);
                    if (callback != null)
                    {
                        callback(new RequestResult(false, "Can't save key to database."));
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while parsing or reading the reply, such as a body that is not
                // JSON, also clears the flag.
                GameConfig.SetIsSaveOneSignalID(false);
                if (callback != null)
                {
                    callback(new RequestResult(false, "Parse JSON error."));
                }
            }
        }
    }

    public void LoadRank(int game_mode, Action<RequestResult> callback)
    {
        StartCoroutine(DoLoadRank(game_mode, callback));
    }

    /// <summary>
    /// Sent without checking IsLoginFB, using whatever m_FBID GetFBUserInfo holds at that moment.
    /// </summary>
    IEnumerator DoLoadRank(int game_mode, Action<RequestResult> callback)
    {
        FBUserInfo userInfo = MyFacebookUtil.GetFBUserInfo();

        WWWForm form = new WWWForm();
        form.AddField("username", userInfo.m_FBID);

        form.AddField("game_id", GameConfig.GAME_ID);
        form.AddField("game_mode", game_mode);
        // game_type is 0 in every request of this class that sends it.
        form.AddField("game_type", 0);

        form.AddField("language", Application.systemLanguage.ToString());

        string requestParams = System.Text.Encoding.UTF8.GetString(form.data);
        Debug.Log("Get score: " + requestParams);
        using UnityWebRequest uwr = UnityWebRequest.Post(API_GET_RANK, form);
        yield return uwr.SendWebRequest();
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            if (callback != null)
            {
                callback(new RequestResult(false, uwr.error));
            }
        }
        else
        {
            string text = uwr.downloadHandler.text;
            if (callback != null)
            {
                callback(new RequestResult(true, text));
            }
        }
    }

    public void LoginWithFB(int game_mode = 0, Action<RequestResult> callback = null)
    {
        // With no active Facebook login, this reports failure through the callback with a message
        // and starts no request. The user-data helpers further down return without calling back.
        if (!MyFacebookUtil.IsLoginFB())
        {
            if (callback != null)
            {
                callback(new RequestResult(false, "Need login Facebook !"));
            }
            return;
        }

        StartCoroutine(DoLoginWithFB(game_mode, callback));
    }

    IEnumerator DoLoginWithFB(int game_mode = 0, Action<RequestResult> callback = null)
    {
        FBUserInfo userInfo = MyFacebookUtil.GetFBUserInfo();

        WWWForm form = new WWWForm();
        form.AddField("username", userInfo.m_FBID);
        // The avatar URL is requested at size 128, the same size PostScore sends.
        form.AddField("avatar_url", userInfo.getAvatarURL(128));
        form.AddField("fullname", userInfo.m_FBName);

        form.AddField("game_id", GameConfig.GAME_ID);
        form.AddField("game_mode", game_mode);
        form.AddField("game_type", 0);

        form.AddField("language", Application.systemLanguage.ToString());

        string requestParams = System.Text.Encoding.UTF8.GetString(form.data);
        Debug.Log("Login: " + requestParams);
        using UnityWebRequest uwr = UnityWebRequest.Post(API_LOGIN_FB, form);
        yield return uwr.SendWebRequest();
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            if (callback != null)
            {
                callback(new RequestResult(false, uwr.error));
            }
        }
        else
        {
            string text = uwr.downloadHandler.text;
            if (callback != null)
            {
                callback(new RequestResult(true, text));
            }
        }
    }

    public void PostScore(int game_mode, int score, List<string> listCompetitor, Action<RequestResult> callback)
    {
        if (!MyFacebookUtil.IsLoginFB())
        {
            if (callback != null)
            {
                callback(new RequestResult(false, "Need login Facebook !"));
            }
            return;
        }

        StartCoroutine(DoPostScore(game_mode, score, listCompetitor, callback));
    }

    IEnumerator DoPostScore(int game_mode, int score, List<string> listCompetitor, Action<RequestResult> callback)
    {

        FBUserInfo userInfo = MyFacebookUtil.GetFBUserInfo();
        // The int score is turned to text by string concatenation because the left operand is a
        // string. For example, ID "123" with score 450 hashes "123450" followed by passPhrase. A
        // different score or ID changes the sign.
        string sign = MyUtils.Md5Sum(userInfo.m_FBID + score + passPhrase);

        WWWForm form = new WWWForm();
        form.AddField("username", userInfo.m_FBID);
        form.AddField("avatar_url", userInfo.getAvatarURL(128));
        form.AddField("fullname", userInfo.m_FBName);

        form.AddField("best_score", score);

        form.AddField("game_id", GameConfig.GAME_ID);
        form.AddField("game_mode", game_mode);
        form.AddField("game_type", 0);

        form.AddField("sign", sign);

        form.AddField("language", Application.systemLanguage.ToString());

        JSONArray jArray = new JSONArray();
        // A null list becomes an empty one, so the competitors field is always sent, as "[]" when
        // empty.
        if (listCompetitor == null)
        {
            listCompetitor = new List<string>();
        }
        foreach (string player in listCompetitor)
        {
            jArray.Add(player);
        }

        // SimpleJSON serializes the names as one JSON array of strings, for example ["a","b"],
        // sent in a single form field.
        string competitors = jArray.ToString();
        Debug.Log("List competitors: " + competitors);
        form.AddField("competitors", competitors);

        string requestParams = System.Text.Encoding.UTF8.GetString(form.data);
        Debug.Log("Post score: " + requestParams);
        using UnityWebRequest uwr = UnityWebRequest.Post(API_POST_SCORE, form);
        yield return uwr.SendWebRequest();
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            if (callback != null)
            {
                callback(new RequestResult(false, uwr.error));
            }
        }
        else
        {
            string text = uwr.downloadHandler.text;
            if (callback != null)
            {
                callback(new RequestResult(true, text));
            }
        }
    }

    public void RequestCompetitor(int score, float score_average, int step, int game_mode, Action<RequestResult> callback)
    {
        StartCoroutine(DoRequestCompetitor(score, score_average, step, game_mode, callback));
    }

    /// <summary>
    /// Posts to the step-based competitor endpoint. It sends the current score, the step, the
    /// average, and the locally stored best score for this mode, with no login check.
    /// </summary>
    IEnumerator DoRequestCompetitor(int score, float score_average, int step, int game_mode, Action<RequestResult> callback)
    {
        FBUserInfo userInfo = MyFacebookUtil.GetFBUserInfo();

        WWWForm form = new WWWForm();
        form.AddField("username", userInfo.m_FBID);

        form.AddField("game_id", GameConfig.GAME_ID);
        form.AddField("game_mode", game_mode);
        form.AddField("game_type", 0);
        form.AddField("score", score);
        form.AddField("step", step);
        form.AddField("old_best_score", GameConfig.GetBestScore(game_mode));
        // WWWForm.AddField has string and int overloads but none for float. The average is
        // therefore turned into text by concatenating it with an empty string.
        form.AddField("score_average", "" + score_average);

        form.AddField("language", Application.systemLanguage.ToString());

        string requestParams = System.Text.Encoding.UTF8.GetString(form.data);
        Debug.Log("Request Next Competitor: " + requestParams);
        using UnityWebRequest uwr = UnityWebRequest.Post(API_GET_COMPETITOR_BY_STEP, form);
        yield return uwr.SendWebRequest();
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            if (callback != null)
            {
                callback(new RequestResult(false, uwr.error));
            }
        }
        else
        {
            string text = uwr.downloadHandler.text;
            if (callback != null)
            {
                callback(new RequestResult(true, text));
            }
        }
    }

    /// <summary>
    /// Returns silently when not logged in, so callback is not called in that case.
    /// </summary>
    public void RequestGetUserSkin(Action<RequestResult> callback)
    {
        if (!MyFacebookUtil.IsLoginFB())
        {
            return;
        }

        StartCoroutine(DoRequestGetUserData(
            "skin",
            (RequestResult obj) =>
            {
                if (obj.request_state)
                {
                    string text = obj.request_data;
                    try
                    {
                        JSONNode node = JSON.Parse(text);
                        // The reply holds the stored record as a string at data.value. That string
                        // is itself JSON and is parsed a second time, in a shape like
                        // {"data":{"value":"{\"current_skin\":\"x\",\"unlock_skin\":[\"x\"]}"}}.
                        string value = node["data"]["value"].Value;
                        JSONNode skinData = JSON.Parse(value);

                        string current_skin = skinData["current_skin"].Value;
                        BallSkinManager.SetCurrentSkin(current_skin);

                        // Every skin in m_ListSkin is locked first. Then only the names listed in
                        // unlock_skin are unlocked, so the server list replaces the local unlock
                        // state instead of merging with it.
                        foreach (BallSkin skin in BallSkinManager.getInstance().m_ListSkin)
                        {
                            BallSkinManager.UnlockSkin(skin.m_SkinName, false);
                        }

                        for (int i = 0; i < skinData["unlock_skin"].Count; i++)
                        {
                            string skinName = skinData["unlock_skin"][i].Value;
                            BallSkinManager.UnlockSkin(skinName, true);
                        }

                        // On success the callback receives the original response, not the decoded
                        // skin data.
                        if (callback != null)
                        {
                            callback(obj);
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure from either parse or the skin updates reports "Parse data
                        // error." instead of the server body.
                        if (callback != null)
                        {
                            callback(new RequestResult(false, "Parse data error."));
                        }
                    }

                }
                else
                {
                    if (callback != null)
                    {
                        callback(obj);
                    }
                }
            }
            ));
    }

    /// <summary>
    /// Returns silently when not logged in. Otherwise it uploads the local skin state under the key
    /// "skin".
    /// </summary>
    public void RequestSetUserSkin(Action<RequestResult> callback = null)
    {
        if (!MyFacebookUtil.IsLoginFB())
        {
            return;
        }
        string value = string.Empty;

        // Builds the two-key shape that RequestGetUserSkin reads back: current_skin plus an array
        // of every skin in m_ListSkin that IsUnlockSkin reports as unlocked.
        JSONObject jsonObj = new JSONObject();
        jsonObj.Add("current_skin", BallSkinManager.GetCurrentSkin());
        JSONArray jsonArray = new JSONArray();
        foreach (BallSkin skin in BallSkinManager.getInstance().m_ListSkin)
        {
            if (BallSkinManager.IsUnlockSkin(skin.m_SkinName))
            {
                jsonArray.Add(skin.m_SkinName);
            }
        }
        jsonObj.Add("unlock_skin", jsonArray);

        // This JSON text becomes the value field and is also part of the signed string in
        // DoRequestSetUserData.
        value = jsonObj.ToString();

        StartCoroutine(
            DoRequestSetUserData("skin", value, callback)
            );
    }

    /// <summary>
    /// Returns silently when not logged in. Otherwise it reconciles the server coin balance with
    /// the local one.
    /// </summary>
    public void RequestGetUserCoin(Action<RequestResult> callback)
    {
        if (!MyFacebookUtil.IsLoginFB())
        {
            return;
        }

        StartCoroutine(DoRequestGetUserData(
            "coin",
            (RequestResult obj) =>
            {
                if (obj.request_state)
                {
                    string text = obj.request_data;
                    try
                    {
                        JSONNode node = JSON.Parse(text);
                        string value = node["data"]["value"].Value;
                        // The stored value must be a plain integer string. Anything int.Parse
                        // rejects ends in the catch below with "Parse data error."
                        int curCoin = int.Parse(value);
                        // Keeps the larger balance. Server 120 with local 100 saves 120 locally.
                        // Server 80 with local 100 pushes 100 back to the server with no callback.
                        // Equal values are simply re-saved locally.
                        if (curCoin >= GameConfig.GetCoin())
                        {
                            GameConfig.SaveCoin(curCoin);
                        }
                        else
                        {
                            RequestSetUserCoin(GameConfig.GetCoin(), null);
                        }
                        if (callback != null)
                        {
                            callback(obj);
                        }
                    }
                    catch (Exception)
                    {
                        if (callback != null)
                        {
                            callback(new RequestResult(false, "Parse data error."));
                        }
                    }

                }
                else
                {
                    if (callback != null)
                    {
                        callback(obj);
                    }
                }
            }
            ));
    }

    public void RequestSetUserCoin(int coin, Action<RequestResult> callback)
    {
        if (!MyFacebookUtil.IsLoginFB())
        {
            return;
        }
        // Coins are stored as a decimal string, so 250 is sent as "250" and signed in that form.
        string value = string.Empty + coin;
        StartCoroutine(
            DoRequestSetUserData("coin", value, callback)
            );
    }

    /// <summary>
    /// Shared reader for key/value user data. key selects the record, here "skin" or "coin", and
    /// the raw body goes to the callback.
    /// </summary>
    IEnumerator DoRequestGetUserData(string key, Action<RequestResult> callback)
    {
        FBUserInfo userInfo = MyFacebookUtil.GetFBUserInfo();

        WWWForm form = new WWWForm();
        form.AddField("game_id", GameConfig.GAME_ID);
        form.AddField("bundle_id", GameConfig.GetBundleID());
        form.AddField("os", GameConfig.GetOSType());
        form.AddField("key", key);
        // The username field identifies which user's record is read. It is taken from the current
        // Facebook info at the moment the coroutine starts.
        form.AddField("username", userInfo.m_FBID);

        form.AddField("language", Application.systemLanguage.ToString());

        string requestParams = System.Text.Encoding.UTF8.GetString(form.data);
        Debug.Log("User data get coin: " + requestParams);
        Debug.Log("URL: " + API_GET_USER_DATA);
        using UnityWebRequest uwr = UnityWebRequest.Post(API_GET_USER_DATA, form);
        yield return uwr.SendWebRequest();
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            Debug.Log("User data Error While Sending: " + uwr.error);
            if (callback != null)
            {
                callback(new RequestResult(false, uwr.error));
            }
        }
        else
        {
            Debug.Log("User data Received: " + uwr.downloadHandler.text);
            string text = uwr.downloadHandler.text;
            if (callback != null)
            {
                callback(new RequestResult(true, text));
            }
        }
    }

    IEnumerator DoRequestSetUserData(string key, string value, Action<RequestResult> callback)
    {
        FBUserInfo userInfo = MyFacebookUtil.GetFBUserInfo();
        // The sign covers ID, key and value in that order. ID "123", key "coin" and value "250"
        // hash "123coin250" followed by passPhrase. Changing any of them, or their order, changes
        // sign.
        string sign = MyUtils.Md5Sum(userInfo.m_FBID + key + value + passPhrase);

        WWWForm form = new WWWForm();
        form.AddField("game_id", GameConfig.GAME_ID);
        form.AddField("bundle_id", GameConfig.GetBundleID());
        form.AddField("os", GameConfig.GetOSType());
        form.AddField("key", key);
        form.AddField("value", value);
        form.AddField("sign", sign);
        form.AddField("username", userInfo.m_FBID);

        form.AddField("language", Application.systemLanguage.ToString());

        string requestParams = System.Text.Encoding.UTF8.GetString(form.data);
        Debug.Log("User data set data: " + requestParams);
        Debug.Log("URL: " + API_SET_USER_DATA);
        using UnityWebRequest uwr = UnityWebRequest.Post(API_SET_USER_DATA, form);
        yield return uwr.SendWebRequest();
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            Debug.Log("User data Error While Sending: " + uwr.error);
            if (callback != null)
            {
                callback(new RequestResult(false, uwr.error));
            }
        }
        else
        {
            Debug.Log("User data Received: " + uwr.downloadHandler.text);
            string text = uwr.downloadHandler.text;
            if (callback != null)
            {
                callback(new RequestResult(true, text));
            }
        }
    }

    public void RequestAdConfig(Action<RequestResult> callback)
    {
        StartCoroutine(DoRequestAdConfig(callback));
    }

    IEnumerator DoRequestAdConfig(Action<RequestResult> callback)
    {
        string bundle_id = GameConfig.GetBundleID();
        string os = GameConfig.GetOSType();
        WWWForm form = new WWWForm();
        // Looked up with GAME_ID_ADS_CONFIG rather than GAME_ID, together with bundle ID and OS.
        // No user fields are sent, so this does not depend on a Facebook login.
        form.AddField("game_id", GameConfig.GAME_ID_ADS_CONFIG);
        form.AddField("bundle_id", bundle_id);
        form.AddField("os", os);

        string requestParams = System.Text.Encoding.UTF8.GetString(form.data);
        Debug.Log("Admob Get ad config: " + requestParams);
        using UnityWebRequest uwr = UnityWebRequest.Post(API_GET_AD_CONFIG, form);
        yield return uwr.SendWebRequest();
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            Debug.Log("Admob Error While Sending: " + uwr.error);
            if (callback != null)
            {
                callback(new RequestResult(false, uwr.error));
            }
        }
        else
        {
            Debug.Log("Admob Received: " + uwr.downloadHandler.text);
            string text = uwr.downloadHandler.text;
            if (callback != null)
            {
                callback(new RequestResult(true, text));
            }
        }
    }

    public void RequestBaseConfig(Action<RequestResult> callback)
    {
        StartCoroutine(DoRequestBaseConfig(callback));
    }

    /// <summary>
    /// Same request shape as the ad config, but keyed by GAME_ID and posted to the base config
    /// endpoint. No login is needed.
    /// </summary>
    IEnumerator DoRequestBaseConfig(Action<RequestResult> callback)
    {
        string bundle_id = GameConfig.GetBundleID();
        string os = GameConfig.GetOSType();
        WWWForm form = new WWWForm();
        form.AddField("game_id", GameConfig.GAME_ID);
        form.AddField("bundle_id", bundle_id);
        form.AddField("os", os);

        string requestParams = System.Text.Encoding.UTF8.GetString(form.data);
        Debug.Log("Get base config: " + requestParams);
        using UnityWebRequest uwr = UnityWebRequest.Post(API_GET_BASE_CONFIG, form);
        yield return uwr.SendWebRequest();
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            Debug.Log("Base config Error While Sending: " + uwr.error);
            if (callback != null)
            {
                callback(new RequestResult(false, uwr.error));
            }
        }
        else
        {
            Debug.Log("Base config Received: " + uwr.downloadHandler.text);
            string text = uwr.downloadHandler.text;
            if (callback != null)
            {
                callback(new RequestResult(true, text));
            }
        }
    }

    public void RequestGetTournamentList(int game_mode, Action<RequestResult> callback)
    {
        StartCoroutine(DoRequestGetTournamentList(game_mode, callback));
    }

    /// <summary>
    /// Sends only game ID, mode and type. No user identity goes into the form.
    /// </summary>
    IEnumerator DoRequestGetTournamentList(int game_mode, Action<RequestResult> callback)
    {
        FBUserInfo userInfo = MyFacebookUtil.GetFBUserInfo();

        WWWForm form = new WWWForm();

        form.AddField("game_id", GameConfig.GAME_ID);
        form.AddField("game_mode", game_mode);
        form.AddField("game_type", 0);

        string requestParams = System.Text.Encoding.UTF8.GetString(form.data);
        Debug.Log("Request Get List Tournament: " + requestParams);
        using UnityWebRequest uwr = UnityWebRequest.Post(API_GET_LIST_TOURNAMENT, form);
        yield return uwr.SendWebRequest();
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            if (callback != null)
            {
                callback(new RequestResult(false, uwr.error));
            }
        }
        else
        {
            string text = uwr.downloadHandler.text;
            if (callback != null)
            {
                callback(new RequestResult(true, text));
            }
        }
    }

    /// <summary>
    /// The login check lives here only. It resolves the Facebook ID and delegates to the string
    /// overload, which posts any username it is given.
    /// </summary>
    public void PostScoreToTournament(int score, int game_mode, Action<RequestResult> callback)
    {
        if (!MyFacebookUtil.IsLoginFB())
        {
            if (callback != null)
            {
                callback(new RequestResult(false, "Need login Facebook !"));
            }
            return;
        }

        FBUserInfo userInfo = MyFacebookUtil.GetFBUserInfo();
        string username = userInfo.m_FBID;
        PostScoreToTournament(username, score, game_mode, callback);
    }

    public void PostScoreToTournament(string username, int score, int game_mode, Action<RequestResult> callback)
    {
        StartCoroutine(DoPostScoreToTournament(username, score, game_mode, callback));
    }

    IEnumerator DoPostScoreToTournament(string username, int score, int game_mode, Action<RequestResult> callback)
    {

        // value_2 is 0 and enters the signature as the digit 0. ID "123" with score 450 hashes
        // "1234500" followed by passPhrase. The ints become text because the left operand is a
        // string.
        string sign = MyUtils.Md5Sum(username + score + 0 + passPhrase);

        WWWForm form = new WWWForm();

        form.AddField("username", username);

        form.AddField("game_id", GameConfig.GAME_ID);
        form.AddField("game_mode", game_mode);
        form.AddField("game_type", 0);
        // The score travels as value_1 and the constant 0 as value_2. Both are covered by the sign
        // computed above.
        form.AddField("value_1", score);
        form.AddField("value_2", 0);

        form.AddField("sign", sign);


        string requestParams = System.Text.Encoding.UTF8.GetString(form.data);
        Debug.Log("Post score to tournament: " + requestParams);
        using UnityWebRequest uwr = UnityWebRequest.Post(API_ADD_TOURNAMENT_TRACK, form);
        yield return uwr.SendWebRequest();
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            if (callback != null)
            {
                callback(new RequestResult(false, uwr.error));
            }
        }
        else
        {
            string text = uwr.downloadHandler.text;
            if (callback != null)
            {
                callback(new RequestResult(true, text));
            }
        }
    }

    public void RequestGetTournamentDetail(int tour_id, int game_mode, Action<RequestResult> callback)
    {
        StartCoroutine(DoRequestGetTournamentDetail(tour_id, game_mode, callback));
    }

    /// <summary>
    /// Sends the user ID, tour_id and GAME_ID. The raw result body is passed to the callback for
    /// the caller to parse.
    /// </summary>
    IEnumerator DoRequestGetTournamentDetail(int tour_id, int game_mode, Action<RequestResult> callback)
    {
        FBUserInfo userInfo = MyFacebookUtil.GetFBUserInfo();

        WWWForm form = new WWWForm();

        form.AddField("username", userInfo.m_FBID);

        form.AddField("tour_id", tour_id);
        form.AddField("game_id", GameConfig.GAME_ID);

        string requestParams = System.Text.Encoding.UTF8.GetString(form.data);
        Debug.Log("Request Get Tournament Detail: " + requestParams);
        using UnityWebRequest uwr = UnityWebRequest.Post(API_TOURNAMENT_DETAIL, form);
        yield return uwr.SendWebRequest();
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            if (callback != null)
            {
                callback(new RequestResult(false, uwr.error));
            }
        }
        else
        {
            string text = uwr.downloadHandler.text;
            if (callback != null)
            {
                callback(new RequestResult(true, text));
            }
        }
    }
}

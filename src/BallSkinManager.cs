/*
 * Loads ball skins from Resources under one folder and keeps skin state in PlayerPrefs: the chosen
 * skin, unlock flags, ad and free-try counters, and a skin on trial. GetCurrentSkin returns the
 * trial skin if one is set, otherwise the saved skin if it is unlocked, otherwise "default". The
 * sprite, prefab and path lookups all start from that name. The singleton, kept across scene
 * loads, supplies only the list used by GetRandomSkin.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallSkinManager : MonoBehaviour {
    public List<BallSkin> m_ListSkin = new List<BallSkin>();

    #region Singleton
    //1 thể hiện duy nhất trong game
    private static BallSkinManager instance;

    public static BallSkinManager getInstance() {
        if (instance == null) {
            // With no live instance, the component is read straight from the prefab asset without
            // instantiating it.
            GameObject prefab = (GameObject)Resources.Load("Prefabs/BallSkinManager");
            instance = prefab.GetComponent<BallSkinManager>();
        }
        return instance;
    }

    void Awake() {
        // The first copy to wake becomes the instance, and later copies destroy themselves.
        if (instance == null) {
            instance = this;
        }
        //Ngược lại 
        else {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);

    }

    #endregion
    public static Sprite GetCurrentSkinSprite() {
        return GetSkinSprite(GetCurrentSkin());
    }

    public static GameObject GetCurrentSkinBall() {
        return GetSkinBall(GetCurrentSkin());
    }

    public static string GetCurrentSkinPath() {
        return GetSkinPath(GetCurrentSkin());
    }

    public static Sprite GetSkinSprite(string name) {
        GameObject objSkin = GetSkinBall(name);
        // Returns null if the prefab has no child named sprBall.
        SpriteRenderer[] sprs = objSkin.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer spr in sprs) {
            if (spr.gameObject.name.Equals("sprBall")) {
                return spr.sprite;
            }
        }
        return null;
    }

    public static string GetSkinPath(string name) {
        return "Prefabs/GamePlay/balls/skin/" + name;
    }

    public static GameObject GetSkinBall(string name) {
        string path = GetSkinPath(name);
        // Gives null when nothing loads as a GameObject at that path. LoadBallSkin then leaves the
        // ball unchanged.
        return Resources.Load(path) as GameObject;
    }

    public static string GetCurrentSkin() {
        string trying = GetSkinTrying();
        // An empty trial value means no skin is being tried.
        if (trying.Equals(string.Empty)) {
            string currentSkin = PlayerPrefs.GetString("current_skin", "default");
            // A saved skin that is locked falls back. For example, a saved "red" with unlock_red
            // at 0 returns "default".
            if (IsUnlockSkin(currentSkin)) {
                return currentSkin;
            }
            return "default";
        }
        return trying;
    }

    public static void SetCurrentSkin(string name) {
        PlayerPrefs.SetString("current_skin", name);
        PlayerPrefs.Save();
    }

    public static bool IsCurrentSkin(string name) {
        return GetCurrentSkin().Equals(name);
    }

    public static bool IsUnlockSkin(string name) {
        // "default" counts as unlocked without any stored flag.
        if (name.Equals("default")) return true;
        return PlayerPrefs.GetInt("unlock_" + name, 0) > 0;
    }

    public static void UnlockSkin(string name, bool unlock = true) {
        PlayerPrefs.SetInt("unlock_" + name, (unlock) ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Increments, saves and returns the count, so the first call turns 0 into 1.
    /// </summary>
    public static int CountAdsUnlockSkin(string name) {
        int count = GetCountAdsUnclockSkin(name);
        count++;
        PlayerPrefs.SetInt("ads_to_unlock_" + name, count);
        PlayerPrefs.Save();
        return count;
    }

    public static int GetCountAdsUnclockSkin(string name) {
        return PlayerPrefs.GetInt("ads_to_unlock_" + name, 0);
    }

    public static int CountTryFree(string name) {
        int count = GetCountTryFree(name);
        count++;
        PlayerPrefs.SetInt("skin_count_try_free_" + name, count);
        PlayerPrefs.Save();
        return count;
    }

    public static int GetCountTryFree(string name) {
        return PlayerPrefs.GetInt("skin_count_try_free_" + name, 0);
    }

    public static void SetSkinTrying(string name) {
        PlayerPrefs.SetString("skin_trying", name);
        PlayerPrefs.Save();
    }

    public static string GetSkinTrying() {
        return PlayerPrefs.GetString("skin_trying", string.Empty);
    }

    public static string GetRandomSkin() {
        // The maximum is exclusive, so any list index can come up. An empty list leaves nothing to
        // index.
        int index = Random.Range(0, getInstance().m_ListSkin.Count);
        BallSkin skin = getInstance().m_ListSkin[index];
        return skin.m_SkinName;
    }
}

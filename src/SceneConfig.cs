/*
 * Maps game modes to scene names and loads scenes, either directly or through a coroutine that
 * drives a progress popup. The asynchronous load is split into two halves. The first is a timed
 * fake phase that fills progress to about 0.5. The second maps Unity's real load progress onto the
 * range 0.5 to 1. The coroutine runs on this persistent singleton, so it continues across the
 * scene change it triggers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneConfig : MonoBehaviour {

    public static string SCENE_SPLASH = "SceneSplash";
    public static string SCENE_HOME = "SceneHome";
    public static string SCENE_HOME_PUZZLE = "SceneHomePuzzle";

    public static string SCENE_GAME_MODE_DROP = "ModeDrop";
    public static string SCENE_GAME_MODE_DUNK_SHOOT = "ModeDunkShoot";
    public static string SCENE_GAME_MODE_DUNK_LINE = "ModeDunkLine";
    public static string SCENE_GAME_MODE_DUNK_LINE_PUZZLE = "ModeDunkLinePuzzle";
    public static string SCENE_GAME_MODE_FLAPPY_DUNK = "ModeFlappyDunk";
    public static string SCENE_GAME_MODE_JUMP = "ModeJump";
    public static string SCENE_TUTORIAL = "SceneTutorial";
    public static string SCENE_SKIN = "SceneSkin";
    public static string SCENE_LEVEL_SELECT = "SceneLevelSelect";

    /// <summary>
    /// Left at its implicit value of 0. It is the default for ApplicationConfig.CF_HOME_THEME.
    /// </summary>
    public static int HOME_THEME_DEFAULT;
    public static int HOME_THEME_PUZZLE = 1;


    public static SceneConfig instance;

    void Awake()
    {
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
    }

    public static SceneConfig getInstance()
    {
        if (instance == null)
        {
            GameObject go = new GameObject();
            go.name = "SceneConfig";
            instance = go.AddComponent<SceneConfig>();
        }

        return instance;
    }

    public static string GetSceneGameCurrent()
    {
        return GetSceneGame(ApplicationConfig.getInstance().m_GameMode);
    }

    /// <summary>
    /// MODE_DRAW_PUZZLE and any unknown id fall through to the jump scene.
    /// </summary>
    public static string GetSceneGame(int gameMode)
    {
        if (gameMode == GameConfig.MODE_JUMP)
        {
            return SCENE_GAME_MODE_JUMP;
        }
        else if (gameMode == GameConfig.MODE_DROP)
        {
            return SCENE_GAME_MODE_DROP;
        }
        else if (gameMode == GameConfig.MODE_SHOOT)
        {
            return SCENE_GAME_MODE_DUNK_SHOOT;
        }
        else if (gameMode == GameConfig.MODE_DRAW)
        {
            return SCENE_GAME_MODE_DUNK_LINE;
        }
        else if (gameMode == GameConfig.MODE_FLAPPY_DUNK)
        {
            return SCENE_GAME_MODE_FLAPPY_DUNK;
        }

        return SCENE_GAME_MODE_JUMP;
    }

    /// <summary>
    /// The theme argument is ignored; every theme maps to SCENE_HOME.
    /// </summary>
    public static string GetSceneHome(int homeTheme)
    {
        return SCENE_HOME;
    }

    public static string GetSceneHome()
    {
        return GetSceneHome(ApplicationConfig.getInstance().CF_HOME_THEME);
    }

    public void LoadScene(string sceneName, bool isAsync = true, bool showProgress = true)
    {
        if (isAsync)
        {
            LoadSceneAsync(sceneName, showProgress);
        }
        else
        {
            SceneManager.LoadScene(sceneName);
        }
    }

    public void DoGoHome(bool isAsync = true, bool showProgress = true)
    {
        if (isAsync)
        {
            LoadSceneAsync(GetSceneHome(), showProgress);
        }
        else
        {
            SceneManager.LoadScene(GetSceneHome());
        }
    }

    public void LoadSceneAsync(string sceneName, bool showProgress = true, float fakeDuration = 0.5f, Action<float> progressCallback = null, Action finishCallback = null)
    {
        StartCoroutine(DoLoadSceneAsync(sceneName, showProgress, fakeDuration, progressCallback, finishCallback));
    }

    public IEnumerator DoLoadSceneAsync(string sceneName, bool showProgress = true, float fakeDuration = 0.5f, Action<float> progressCallback = null, Action finishCallback = null)
    {
        #region Fake process

        if (showProgress)
        {
            MyPopup.getInstance().ShowPopupProgress("Loading...", false, 2f);
        }
        // With the defaults, fakeDuration 0.5 and freq 10, each pass waits 0.05 s and adds 5
        // points. About ten passes therefore reach 50, which is 0.5. The clamp to 1 would apply
        // only from 90 points, after 18 passes.
        float endTime = Time.time + fakeDuration;
        float freq = 10;
        float progress = 0;

        // SetProgress is called here and in both loops even when showProgress is false and no
        // popup was opened.
        MyPopup.getInstance().SetProgress(0);

        while (Time.time < endTime)
        {
            yield return new WaitForSeconds(fakeDuration / freq);
            progress = progress + 100 / freq / 2;
            float prg = progress / 100f;
            if (prg >= 0.9f)
            {
                prg = 1;
            }
            MyPopup.getInstance().SetProgress(prg);
            if (progressCallback != null)
            {
                progressCallback(prg);
            }
        }

        #endregion

        // The Application loads the Scene in the background as the current Scene runs.

        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);

        while (!operation.isDone)
        {
            // Yielding a bool just waits one frame before progress is read again.
            yield return operation.isDone;
            Debug.Log("loading progress: " + operation.progress);
            // Maps progress into the second half: 0 becomes 0.5 and 0.9 becomes 0.95. Unity
            // reports at most 0.9 until the scene activates.
            float prg = (operation.progress * 100 / 2 + 50) / 100;
            MyPopup.getInstance().SetProgress(prg);
            if (progressCallback != null)
            {
                progressCallback(prg);
            }
        }
        Debug.Log("load done");
        // The popup is hidden only if this call opened it, and the finish callback runs after
        // that.
        if (showProgress)
        {
            MyPopup.getInstance().HidePopup();
        }

        if (finishCallback != null)
        {
            finishCallback();
        }
    }
}

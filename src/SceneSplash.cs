/*
 * Sets up the app on launch: frame rate fixed at 60, the OneSignalManager instance created, remote
 * config requested with an empty callback and rankings for all three modes preloaded. After one
 * second it goes to the tutorial or to home.
 */
using UnityEngine;

public class SceneSplash : MyScene
{
    void Start()
    {
        base.Start();

        Application.targetFrameRate = 60;

        OneSignalManager.getInstance();

        ApplicationConfig.getInstance().StartRequestConfig((bool isSuccess) =>
        {
        });

        // A session count of 1 or less counts as the first launch and opens the dunk shoot scene
        // in tutorial mode.
        if (GameConfig.CountSession() <= 1)
        {
            Invoke("GoToTutorial", 1f);
        }
        else
        {
            Invoke("GoToHome", 1f);
        }

        RankManager.getInstance().LoadRank(GameConfig.MODE_JUMP);
        RankManager.getInstance().LoadRank(GameConfig.MODE_SHOOT);
        RankManager.getInstance().LoadRank(GameConfig.MODE_DROP);
    }

    private void GoToHome()
    {
        ApplicationConfig.getInstance().m_IsTutorial = false;
        SceneConfig.getInstance().DoGoHome(true, false);
    }

    private void GoToTutorial()
    {
        ApplicationConfig.getInstance().m_IsTutorial = true;
        SceneConfig.getInstance().LoadScene(SceneConfig.SCENE_GAME_MODE_DUNK_SHOOT, true, false);
    }
}

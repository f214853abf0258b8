/*
 * Keeps the current chapter for each game mode, and the current level for each mode and chapter,
 * in PlayerPrefs. Both default to 1 when unset, and setters save at once. For example, mode 2 and
 * chapter 3 use the key current_level_2_chap_3.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
		
    }
	
    // Update is called once per frame
    void Update ()
    {
		
    }

    public static int GetCurrentChap(int gameMode)
    {
        return PlayerPrefs.GetInt("current_chap_" + gameMode, 1);
    }

    public static void SetCurrentChap(int gameMode, int chap)
    {
        PlayerPrefs.SetInt("current_chap_" + gameMode, chap);
        PlayerPrefs.Save();
    }

    public static int GetCurrentLevel(int gameMode, int chap)
    {
        return PlayerPrefs.GetInt("current_level_" + gameMode + "_chap_" + chap, 1);
    }

    public static void SetCurrentLevel(int gameMode, int chap, int level)
    {
        PlayerPrefs.SetInt("current_level_" + gameMode + "_chap_" + chap, level);

        PlayerPrefs.Save();
    }

}

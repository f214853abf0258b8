/*
 * Keeps per-mode retry and game-over counts for the current run only, in Hashtables keyed by mode
 * id with boxed int values. Nothing is written to PlayerPrefs. The no-argument overloads use
 * ApplicationConfig's current mode, and the singleton setup follows ApplicationConfig.
 */
using System.Collections;
using UnityEngine;

public class GameTracking : MonoBehaviour
{
    public static GameTracking instance;

    Hashtable retry_count = new Hashtable();
    Hashtable game_over_per_session = new Hashtable();

    /// <summary>
    /// Both CountRetry and CountGameOverPersession increment this total. A round that calls both
    /// adds 2.
    /// </summary>
    public int total_game_over_per_sesssion;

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

    public static GameTracking getInstance()
    {
        if (instance == null)
        {
            GameObject go = new GameObject();
            go.name = "GameTracking";
            instance = go.AddComponent<GameTracking>();
        }

        return instance;
    }

    public void CountRetry()
    {        
        CountRetry(ApplicationConfig.getInstance().m_GameMode);
    }

    /// <summary>
    /// The first call for a mode stores 1. Later calls unbox the value, increment it and store it
    /// back.
    /// </summary>
    public void CountRetry(int game_mode)
    {
        if (retry_count.ContainsKey(game_mode))
        {
            int c = (int)retry_count[game_mode];
            c++;
            retry_count[game_mode] = c;
        }
        else
        {
            retry_count[game_mode] = 1;
        }

        total_game_over_per_sesssion ++;
    }

    public int GetRetryCount()
    {
        return GetRetryCount(ApplicationConfig.getInstance().m_GameMode);
    }

    /// <summary>
    /// Asking about an unseen mode inserts a 0 entry for it as a side effect, then returns 0.
    /// </summary>
    public int GetRetryCount(int game_mode)
    {
        if (retry_count.ContainsKey(game_mode))
        {
            int c = (int)retry_count[game_mode];
            return c;
        }
        else
        {
            retry_count[game_mode] = 0;
            return 0;
        }
    }

    public void CountGameOverPersession()
    {        
        CountGameOverPersession(ApplicationConfig.getInstance().m_GameMode);
    }

    public void CountGameOverPersession(int game_mode)
    {
        if (game_over_per_session.ContainsKey(game_mode))
        {
            int c = (int)game_over_per_session[game_mode];
            c++;
            game_over_per_session[game_mode] = c;
        }
        else
        {
            game_over_per_session[game_mode] = 1;
        }

        total_game_over_per_sesssion ++;
    }

    public int GetCountGameOverPersession()
    {
        return GetCountGameOverPersession(ApplicationConfig.getInstance().m_GameMode);
    }

    /// <summary>
    /// Behaves like GetRetryCount, including inserting 0 for an unseen mode.
    /// </summary>
    public int GetCountGameOverPersession(int game_mode)
    {
        if (game_over_per_session.ContainsKey(game_mode))
        {
            int c = (int)game_over_per_session[game_mode];
            return c;
        }
        else
        {
            game_over_per_session[game_mode] = 0;
            return 0;
        }
    }
}

/*
 * Loads, caches and parses leaderboard data per game mode. That data covers the overall ranking,
 * the tournament list, tournament rankings and score competitors. Most loaders request through
 * APIConfig, save the raw response to a file keyed by mode, parse it into the per-mode arrays and
 * then invoke an Action callback with the mode. The rank and tournament-rank loaders fall back to
 * the cached file when a request fails. The tournament list parse sets m_CurrentTournament, which
 * LoadRankTournament needs before it will query the server. The local best score from GameConfig
 * is merged into the user's own rank. When the local value is higher, it is posted to the server.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class RankManager : MonoBehaviour {
    /// <summary>
    /// Sizes every per-mode array, so any game_mode passed to this class must be in the range 0 to
    /// 3.
    /// </summary>
    public static int numberGameMode = 4;
    [System.Serializable]
    public enum RankTime
    {
        RankCurrent = 0, 
        RankAllTime = 1,
    }

    public static RankManager instance;
	/// <summary>
	/// Each callback receives the game mode whose data has just been parsed into the arrays below.
	/// </summary>
	public Action<int> m_OnLoadRankSuccess;
	public Action<int> m_OnLoadTournamentSuccess;
    public Action<int> m_OnLoadCompetitorSuccess;
    public Action<int> m_OnLoadTournamentListSuccess;

    /// <summary>
    /// Index is the game mode. InitData replaces the list arrays and m_MyRank; m_MyRank entries
    /// stay null until the first ParseRankData.
    /// </summary>
    public List<ObjRank>[] m_ListRank = new List<ObjRank>[numberGameMode];
    public List<ObjRank>[] m_ListCompetitor = new List<ObjRank>[numberGameMode];
    public ObjRank[] m_MyRank = new ObjRank[numberGameMode];

    public List<ObjTournament>[] m_ListTournaments = new List<ObjTournament>[numberGameMode];
    public ObjTournament[] m_CurrentTournament = new ObjTournament[numberGameMode];
	public List<ObjRank>[] m_ListRankTournament = new List<ObjRank>[numberGameMode];
	public ObjRank[] m_MyRankTournament = new ObjRank[numberGameMode];

    /// <summary>
    /// Set while a competitor request is in flight, so repeated calls to RequestCompetitor send
    /// only one request at a time.
    /// </summary>
    bool m_LoadingCompetitor;



    /// <summary>
    /// Keeps a single RankManager across scenes and only initialises data for the surviving
    /// instance.
    /// </summary>
    void Awake () {
		if (instance == null) {
            instance = this;
        } else {
            Destroy(this.gameObject);
            return;
        }
		DontDestroyOnLoad(this.gameObject);
		InitData();
        
    }

    public static RankManager getInstance ()
    {
        if (instance == null)
        {
            GameObject go = new GameObject();
            go.name = "RankManager";
            instance = go.AddComponent<RankManager>();
        }

        return instance;
    }

    /// <summary>
    /// Called with no argument, so only mode 0's tournament list is fetched at startup.
    /// </summary>
    void Start() {
        LoadListTournament();
    }


    /// <summary>
    /// Gives every list slot an empty list, so parsers can call Clear without null checks.
    /// m_MyRankTournament is left as it is here.
    /// </summary>
    public void InitData()
    {
        m_ListRank = new List<ObjRank>[numberGameMode];
        for (int i = 0; i < m_ListRank.Length; i++)
        {
            m_ListRank[i] = new List<ObjRank>();
        }

        m_ListCompetitor = new List<ObjRank>[numberGameMode];
        for (int i = 0; i < m_ListCompetitor.Length; i++)
        {
            m_ListCompetitor[i] = new List<ObjRank>();
        }

        m_MyRank = new ObjRank[numberGameMode];

       
        m_ListRankTournament = new List<ObjRank>[numberGameMode];
		m_ListTournaments = new List<ObjTournament>[numberGameMode];
		m_CurrentTournament = new ObjTournament[numberGameMode];

		for (int i = 0; i < m_ListRankTournament.Length; i++)
		{
			m_ListRankTournament[i] = new List<ObjRank>();
		}

		for (int i = 0; i < m_ListTournaments.Length; i++)
		{
			m_ListTournaments[i] = new List<ObjTournament>();
		}
    }

    /// <summary>
    /// Invokes the success callback even when the cache file yields nothing parseable. Listeners
    /// then see the empty or partial state left by ParseRankData.
    /// </summary>
    public void LoadRankFromCache(int game_mode = 0)
    {
        string json = MyUtils.ReadStringFromFile("rank_" + game_mode);
        ParseRankData(json, game_mode);

        // Send event load top users success
        if (m_OnLoadRankSuccess != null)
        {
            m_OnLoadRankSuccess.Invoke(game_mode);
        }
    }

    /// <summary>
    /// On a failed request this falls back to the last saved response for the mode. On success it
    /// caches the response, parses it and notifies listeners.
    /// </summary>
    public void LoadRank(int game_mode = 0)
    {        
        APIConfig.getInstance().LoadRank(game_mode, (result) =>
        {
            // error while send request
            if (!result.request_state)
            {
                Debug.Log("Error While Sending: " + result.request_data);

                LoadRankFromCache(game_mode);

            }

            // received response
            else
            {
                Debug.Log("Received: " + result.request_data);

                string response = result.request_data;

                // The raw response is saved before parsing, so the cache holds exactly what the
                // server sent.
                MyUtils.SaveStringToFile(response, "rank_" + game_mode);

                ParseRankData(response, game_mode);

                // Send event load top users success
                if (m_OnLoadRankSuccess != null)
                {
                    m_OnLoadRankSuccess.Invoke(game_mode);
                }
            }
        });
    }

	/// <summary>
	/// Unlike the rank loaders, a failed request here has no cache fallback and fires no callback.
	/// </summary>
	public void LoadListTournament(int game_mode = 0)
	{
		APIConfig.getInstance().RequestGetTournamentList(game_mode, (result) =>
			{
				// error while send request
				if (!result.request_state)
				{
					Debug.Log("Error While Sending: " + result.request_data);
				}

				// received response
				else
				{
					Debug.Log("Received: " + result.request_data);

					string response = result.request_data;

					MyUtils.SaveStringToFile(response, "list_tournament_" + game_mode);

					ParseListTournamentData(response, game_mode);

					// Send event load tournament list success
					if (m_OnLoadTournamentListSuccess != null)
					{
						m_OnLoadTournamentListSuccess.Invoke(game_mode);
					}
				}
			});
	}

	public void LoadRankTournamentFromCache(int game_mode = 0)
	{
		// The cache key is "rank_tournament" followed directly by the mode number, the same key
		// LoadRankTournament writes.
		string json = MyUtils.ReadStringFromFile("rank_tournament" + game_mode);

		Debug.Log ("Rank: load tournament from cache " + json);
		ParseRankTournamentData(json, game_mode);

		// Send event load top users success
		if (m_OnLoadTournamentSuccess != null)
		{
			m_OnLoadTournamentSuccess.Invoke(game_mode);
		}
	}

	public void LoadRankTournament(int game_mode = 0)
	{
		// Until a Running tournament has been parsed for this mode there is no tour_id to request,
		// so only cached data is used.
		if (m_CurrentTournament [game_mode] == null) {
			LoadRankTournamentFromCache (game_mode);
			return;
		}
		APIConfig.getInstance().RequestGetTournamentDetail(m_CurrentTournament[game_mode].tour_id, game_mode, (result) =>
			{
				// error while send request
				if (!result.request_state)
				{
					Debug.Log("Error While Sending: " + result.request_data);

					LoadRankTournamentFromCache(game_mode);

				}

				// received response
				else
				{
					Debug.Log("Received: " + result.request_data);
					string response = result.request_data;

					MyUtils.SaveStringToFile(response, "rank_tournament" + game_mode);

					ParseRankTournamentData(response, game_mode);

					// Send event load top users success
					if (m_OnLoadTournamentSuccess != null)
					{
						m_OnLoadTournamentSuccess.Invoke(game_mode);
					}
				}
			});
	}

	/// <summary>
	/// Posting is skipped entirely in debug builds. The response is only logged.
	/// </summary>
	public void PostScore(int game_mode, int score=0, List<string> listCompetitor = null)
    {
        if (Debug.isDebugBuild)
        {
            //Debug or demo case, no need to send report
            return;
        }

        APIConfig.getInstance().PostScore(game_mode, score, listCompetitor, (obj) =>
             {
                if (!obj.request_state)
                {
                    Debug.Log("Error While Sending: " + obj.request_data);
                }
                else
                {
                    Debug.Log("POST Received: " + obj.request_data);
                }
            });
    }

	/// <summary>
	/// Takes score before game_mode, the opposite order to PostScore.
	/// </summary>
	public void PostScoreTournament(int score, int game_mode=0)
	{
		if (Debug.isDebugBuild)
		{
			//Debug or demo case, no need to send report
			return;
		}

		APIConfig.getInstance().PostScoreToTournament(score, game_mode, (obj) =>
			{
				if (!obj.request_state)
				{
					Debug.Log("Error While Sending: " + obj.request_data);
				}
				else
				{
					Debug.Log("POST Received: " + obj.request_data);
				}
			});
	}

    /// <summary>
    /// Builds a fresh list from the "data" array and then swaps it into the mode's slot. If parsing
    /// throws partway through, the entries read so far are still stored.
    /// </summary>
    public void ParseListTournamentData(string data, int game_mode)
    {
        List<ObjTournament> result = new List<ObjTournament>();

        Debug.Log("Parse data start: " + data);
        try
        {
            JSONNode response = SimpleJSON.JSON.Parse(data);            

            for (int i = 0; i < response["data"].Count; i++)
            {
                ObjTournament obj = new ObjTournament();
                obj.tour_id = response["data"][i]["id"].AsInt;
                obj.game_mode = response["data"][i]["game_mode"].AsInt;
                obj.game_type = response["data"][i]["game_type"].AsInt;
                obj.time_start = response["data"][i]["time_start"].AsLong;
                obj.time_end = response["data"][i]["time_end"].AsLong;
                obj.top_name= response["data"][i]["top_name"].Value;
                obj.top_desc = response["data"][i]["top_desc"].Value;
                obj.top_rule_url = response["data"][i]["top_rule_url"].Value;
                obj.top_banner = response["data"][i]["top_banner"].Value;
                obj.state = (ObjTournament.TournamentState)response["data"][i]["state"].AsInt;
				result.Add(obj);

				// A clone of each Running entry overwrites the current tournament, so the last
				// Running one in the array wins. If none is Running, the previous value stays.
				if (obj.state == ObjTournament.TournamentState.Running) {
					m_CurrentTournament [game_mode] = obj.Clone ();
				}
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Parse data fail: " + ex);
        }

        m_ListTournaments[game_mode].Clear();
        m_ListTournaments[game_mode] = result;
    }

	/// <summary>
	/// The server nests JSON inside string fields. "data.user" and "data.current" are each parsed a
	/// second time. The user's own entry takes ID and name from the local Facebook user, rank from
	/// temp_rank and score from count_1_value. If "user" is not a string, the own rank stays at
	/// score 0 and rank 0.
	/// </summary>
	public void ParseRankTournamentData(string data, int game_mode)
	{
		List<ObjRank> result = new List<ObjRank>();
		ObjRank myRank = new ObjRank();

		Debug.Log("Parse data start: " + data);
		try
		{
			JSONNode response = SimpleJSON.JSON.Parse(data);
			if (response["data"]["user"].IsString)
			{
				string strUser = response["data"]["user"].Value;
				JSONNode user = SimpleJSON.JSON.Parse(strUser);
				myRank.m_UserInfo.m_FBID = MyFacebookUtil.GetFBUserInfo().m_FBID;
				myRank.m_UserInfo.m_FBName = MyFacebookUtil.GetFBUserInfo().m_FBName;
				myRank.m_Rank = user["temp_rank"].AsInt;
				myRank.m_Score = user["count_1_value"].AsInt;
			}

			// "current" is expected to be a JSON string holding the array of ranked entries.
			string str = response["data"]["current"].Value;
			JSONNode jsonTour = SimpleJSON.JSON.Parse(str);

			for (int i = 0; i < jsonTour.Count; i++)
			{
				ObjRank obj = new ObjRank();
                obj.m_UserInfo.m_FBID = jsonTour[i]["user_id"].Value;
                obj.m_UserInfo.m_FBName = jsonTour[i]["fullname"].Value;
                obj.m_Rank = jsonTour[i]["rank"].AsInt;
                obj.m_Score = jsonTour[i]["count_1_value"].AsInt;
				result.Add(obj);
			}
		}
		catch (Exception ex)
		{
			Debug.Log("Parse data fail: " + ex);
		}

		// The own rank is replaced even when parsing failed, so a parse failure leaves an all-zero
		// entry for the mode.
		m_ListRankTournament[game_mode].Clear();
		m_ListRankTournament[game_mode] = result;
		m_MyRankTournament[game_mode] = myRank;
	}

	/// <summary>
	/// Reads "data.my" for the user's own rank and "data.all" for the ranking list. Then it
	/// reconciles the user's score with the locally saved best score.
	/// </summary>
	public void ParseRankData(string data, int game_mode)
	{
		List<ObjRank> result = new List<ObjRank> ();
		ObjRank myRank = new ObjRank ();

		Debug.Log ("Parse data start: " + data);
		try {
			JSONNode response = SimpleJSON.JSON.Parse (data);

			if (response["data"]["my"].IsObject) {
				myRank.m_UserInfo.m_FBID = MyFacebookUtil.GetFBUserInfo ().m_FBID;
				myRank.m_UserInfo.m_FBName = MyFacebookUtil.GetFBUserInfo ().m_FBName;
				myRank.m_Rank = response["data"]["my"]["rank"].AsInt;
				myRank.m_Score = response["data"]["my"]["best_score"].AsInt;
			}

			// The local best wins over a lower server score and is posted back. For example, a
			// server best_score of 120 against a local best of 150 sets the score to 150 and posts
			// 150 with an empty competitor list.
			if (myRank.m_Score < GameConfig.GetBestScore (game_mode)) {
				myRank.m_Score = GameConfig.GetBestScore (game_mode);
				PostScore (game_mode, myRank.m_Score, new List<string> ());
			}


			for (int i = 0; i < response["data"]["all"].Count; i++) {
				ObjRank obj = new ObjRank ();
                obj.m_UserInfo.m_FBID = response["data"]["all"][i]["username"].Value;
                obj.m_UserInfo.m_FBName = response["data"]["all"][i]["fullname"].Value;
                obj.m_Rank = response["data"]["all"][i]["rank"].AsInt;
                obj.m_Score = response["data"]["all"][i]["best_score"].AsInt;
				result.Add (obj);
			}

		} catch (Exception ex) {
			Debug.Log ("Parse data fail: " + ex);
		}

		// Clear and AddRange keep the same list instance, unlike the other parsers, which swap in
		// a new list.
		m_ListRank[game_mode].Clear();
		m_ListRank[game_mode].AddRange (result);
		m_MyRank[game_mode] = myRank;
		// Writes the reconciled score back to the local store for this mode.
		GameConfig.SaveBestScore (myRank.m_Score, game_mode);
	}

	/// <summary>
	/// Returns the user's rank for a mode even before any server data has arrived. A missing entry,
	/// or one with an empty ID, is replaced by a new ObjRank built from the local best score and
	/// the Facebook user info. An empty name shows as "YOU". A score lower than the local best is
	/// raised to it.
	/// </summary>
	public ObjRank GetMyRank(int game_mode){
		ObjRank myRank = RankManager.getInstance ().m_MyRank [game_mode];
		if (myRank == null || (myRank.m_UserInfo != null && myRank.m_UserInfo.m_FBID.Equals(string.Empty))) {
			myRank = new ObjRank ();
			myRank.m_Score = GameConfig.GetBestScore (game_mode);
			myRank.m_UserInfo = MyFacebookUtil.GetFBUserInfo ();
		}

		if (myRank.m_UserInfo.m_FBName.Equals (string.Empty)) {
			myRank.m_UserInfo.m_FBName = "YOU";
		}

		if (myRank.m_Score < GameConfig.GetBestScore (game_mode)) {
			myRank.m_Score = GameConfig.GetBestScore (game_mode);
			// Also raises the score on the cached entry in m_MyRank, so later reads see the same
			// value.
			RankManager.getInstance ().m_MyRank [game_mode].m_Score = GameConfig.GetBestScore (game_mode);
		}

		return myRank;
	}

    /// <summary>
    /// Ignores the call while a request is pending. Score selection depends on
    /// CF_COMPETITOR_BY_BEST_SCORE: 0 uses pScore, and above 0 uses the best score of the current
    /// mode.
    /// </summary>
    public void RequestCompetitor(int pScore, float score_average, int step, int game_mode)
    {
        if (m_LoadingCompetitor)
        {
            return;
        }

        m_LoadingCompetitor = true;
        // Set CF_COMPETITOR_BY_BEST_SCORE = 0: range competitor base on pScore
        // Set CF_COMPETITOR_BY_BEST_SCORE > 0: range competitor base on best score

        int score = pScore;
        if (ApplicationConfig.getInstance().CF_COMPETITOR_BY_BEST_SCORE > 0)
        {
            score = GameConfig.GetBestScoreCurrentMode();
        }
        
        APIConfig.getInstance().RequestCompetitor(score, score_average, step, game_mode, (result) =>
            {
                // The flag is cleared before the result is checked, so a failed request also
                // allows a new one.
                m_LoadingCompetitor = false;

                // error while send request
                if (!result.request_state)
                {
                    Debug.Log("Error While Sending: " + result.request_data);
                }

                // received response
                else
                {
                    Debug.Log("Received: " + result.request_data);

                    string response = result.request_data;

                    MyUtils.SaveStringToFile(response, "competitor_" + game_mode);

                    ParseCompetitorData(response, game_mode);

                    // The callback fires only when the parsed list holds a competitor above the
                    // threshold getNextCompetitor uses.
                    if (m_OnLoadCompetitorSuccess != null && getNextCompetitor(game_mode, score, step) != null)
                    {
                        m_OnLoadCompetitorSuccess.Invoke(game_mode);
                    }
                }
            });
    }

    /// <summary>
    /// Replaces the mode's competitor list with entries from the "data" array. On a parse failure,
    /// whatever was read before the exception is kept.
    /// </summary>
    public void ParseCompetitorData(string data, int game_mode)
    {
        List<ObjRank> result = new List<ObjRank>();

        Debug.Log("Parse competitor start: " + data);
        try
        {
            JSONNode response = SimpleJSON.JSON.Parse(data);

            for (int i = 0; i < response["data"].Count; i++)
            {
                ObjRank obj = new ObjRank();
                obj.m_UserInfo.m_FBID = response["data"][i]["username"].Value;
                obj.m_UserInfo.m_FBName = response["data"][i]["fullname"].Value;
                obj.m_Rank = response["data"][i]["rank"].AsInt;
                obj.m_Score = response["data"][i]["best_score"].AsInt;
                result.Add(obj);
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Parse competitor fail: " + ex);
        }

        m_ListCompetitor[game_mode].Clear();
        m_ListCompetitor[game_mode] = result;
    }

    /// <summary>
    /// Finds the lowest-scoring competitor above a threshold, or returns null when the list is
    /// empty or nobody qualifies.
    /// </summary>
    public ObjRank getNextCompetitor(int game_mode, int score, int stepScore)
    {
        Debug.Log("Next competitor");
        ObjRank myRank = GetMyRank(game_mode);

        List<ObjRank> lsRank = m_ListCompetitor[game_mode];
        // With the config flag at 0, the threshold is the larger of score and stepScore. For
        // example, score 40 and step 50 give 50, and competitors scoring 30, 50, 70 and 90 return
        // the 70 entry.
        int min_score_range = Mathf.Max(score, stepScore);
        if (lsRank != null && lsRank.Count > 0)
        {            

            // Sorts the stored list ascending in place, so the first match is the closest score
            // above the threshold.
            lsRank.Sort(new CompareRank());

            foreach (ObjRank rank in lsRank)
            {
                Debug.Log("Name:" + rank.m_UserInfo.m_FBName + " Score:" + rank.m_Score);
                bool found = false;

                // With the flag above 0, the comparison is against the user's own score from
                // GetMyRank, and min_score_range is ignored.
                if (ApplicationConfig.getInstance().CF_COMPETITOR_BY_BEST_SCORE > 0)
                {
                    found = rank.m_Score > myRank.m_Score;
                }
                else
                {
                    found = rank.m_Score > min_score_range;
                }

                if (found)
                {
                    Debug.Log("Found:" + rank.m_UserInfo.m_FBName + " Score:" + rank.m_Score);
                    return rank;
                }
            }
            return null;
        }
        else
        {
            return null;
        }
    }


}

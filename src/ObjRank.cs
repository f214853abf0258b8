/*
 * Holds the data behind leaderboards and tournaments. ObjRank pairs a user record with a score and
 * a rank, and two orderings sort it ascending by score. ObjTournament carries one tournament's
 * fields as parsed from server JSON. Its state enum matches the integer codes the server sends.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using SimpleJSON;

[System.Serializable]
public class ObjRank : IComparable<ObjRank>
{
	public FBUserInfo m_UserInfo;
	public int m_Score;
	public int m_Rank;

	/// <summary>
	/// A fresh rank always has a non-null user record, so callers can set m_FBID and m_FBName on it
	/// straight away.
	/// </summary>
	public ObjRank ()
	{
		this.m_UserInfo = new FBUserInfo ();
		this.m_Score = 0;
		this.m_Rank = 0;
	}

	public int CompareTo (ObjRank obj)
	{
		// Sorts by score alone, lowest first. Rank and user are ignored, so two entries with equal
		// scores compare as 0.
		return m_Score.CompareTo (obj.m_Score);
	}

}

public class CompareRank : IComparer<ObjRank>
{
	/// <summary>
	/// Returns the sign of the score difference, so List.Sort puts lower scores first. For example,
	/// scores 30 and 50 give -20, which places 30 before 50.
	/// </summary>
	public int Compare (ObjRank x, ObjRank y)
	{
		return (x.m_Score - y.m_Score);
	}
}


public class ObjTournament
{
	public int tour_id;
	public int game_mode;
	public int game_type;
	public long time_start;
	public long time_end;
	public string top_name;
	public string top_desc;
	public string top_rule_url;
	public string top_banner;
	public TournamentState state;

	/// <summary>
	/// Makes a field-by-field copy, so later changes to the copy's fields leave the source
	/// untouched.
	/// </summary>
	public ObjTournament Clone()
	{
		return new ObjTournament()
		{
			tour_id = this.tour_id,
			game_mode = this.game_mode,
			game_type = this.game_type,
			time_start=this.time_start,
			time_end=this.time_end,
			top_name=this.top_name,
			top_desc=this.top_desc,
			top_rule_url=this.top_rule_url,
			top_banner=this.top_banner,
			state = this.state,
		};
	}

	/// <summary>
	/// The numeric values are what the parser casts the server's "state" integer into.
	/// </summary>
	public enum TournamentState
	{
		Prepare = 0,
		Running = 1,
		Done = 2,
	}

}

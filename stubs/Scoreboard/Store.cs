// Stand-in of the game's online scoreboard server: the in-memory state (users, best scores, user data, push keys, tournaments).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Scoreboard
{
    public sealed class User
    {
        public string Username;
        public string Fullname = string.Empty;
        public string AvatarUrl = string.Empty;
    }

    public sealed class Best
    {
        public int Score;
        public long Seq; // order in which the score was reached: the earlier one ranks first on a tie
    }

    public sealed class Ranked
    {
        public string Username;
        public int Score;
        public int Rank;
    }

    public sealed class Tournament
    {
        public int Id;
        public int GameMode;
        public int GameType;
        public long TimeStart; // unix seconds
        public long TimeEnd;
        public string Name;
        public string Desc;
        public string RuleUrl;
        public string Banner;

        /// <summary>ObjTournament.TournamentState: 0 prepare, 1 running, 2 done.</summary>
        public int State(long now)
        {
            return now < TimeStart ? 0 : (now < TimeEnd ? 1 : 2);
        }
    }

    /// <summary>Everything the server keeps; callers hold the lock on it while they use it.</summary>
    public sealed class Store
    {
        public const string PassPhrase = "YOUR_PASS_PHRASE"; // APIConfig.passPhrase

        readonly Dictionary<string, User> users = new Dictionary<string, User>();
        readonly Dictionary<string, Dictionary<string, Best>> boards = new Dictionary<string, Dictionary<string, Best>>();
        readonly Dictionary<string, string> userData = new Dictionary<string, string>();
        readonly Dictionary<string, string> pushKeys = new Dictionary<string, string>();
        public readonly List<Tournament> Tournaments = new List<Tournament>();
        long seq;

        public Store(long now)
        {
            // The server's own tournament: one for jump (mode 0), running for a week from the start.
            Tournaments.Add(new Tournament
            {
                Id = 1, GameMode = 0, GameType = 0, TimeStart = now, TimeEnd = now + 7 * 24 * 3600,
                Name = "Jump week", Desc = "Best jump score of the week wins.",
                RuleUrl = string.Empty, Banner = string.Empty,
            });
        }

        public static string BoardKey(int mode, int type) { return "mode " + mode + " type " + type; }
        public static string TourKey(int id) { return "tour " + id; }

        public User SaveUser(string username, string fullname, string avatarUrl)
        {
            if (!users.TryGetValue(username, out User u))
            {
                u = new User { Username = username };
                users[username] = u;
            }
            if (!string.IsNullOrEmpty(fullname)) u.Fullname = fullname;
            if (!string.IsNullOrEmpty(avatarUrl)) u.AvatarUrl = avatarUrl;
            return u;
        }

        public User GetUser(string username)
        {
            users.TryGetValue(username, out User u);
            return u ?? new User { Username = username };
        }

        /// <summary>Keeps the best score of a user on a board; true when the score raised it.</summary>
        public bool Submit(string board, string username, int score)
        {
            if (!boards.TryGetValue(board, out Dictionary<string, Best> b))
            {
                b = new Dictionary<string, Best>();
                boards[board] = b;
            }
            if (b.TryGetValue(username, out Best best) && best.Score >= score) return false;
            b[username] = new Best { Score = score, Seq = ++seq };
            return true;
        }

        /// <summary>The board ordered by score desc; equal scores share a rank (1, 2, 2, 4).</summary>
        public List<Ranked> Ranking(string board)
        {
            List<Ranked> list = new List<Ranked>();
            if (!boards.TryGetValue(board, out Dictionary<string, Best> b)) return list;
            foreach (KeyValuePair<string, Best> e in b.OrderByDescending(e => e.Value.Score).ThenBy(e => e.Value.Seq))
            {
                int rank = list.Count > 0 && list[list.Count - 1].Score == e.Value.Score ? list[list.Count - 1].Rank : list.Count + 1;
                list.Add(new Ranked { Username = e.Key, Score = e.Value.Score, Rank = rank });
            }
            return list;
        }

        public void SetData(string username, string key, string value) { userData[username + "\n" + key] = value; }

        public string GetData(string username, string key)
        {
            userData.TryGetValue(username + "\n" + key, out string value);
            return value;
        }

        public void SetPushKey(string username, string key) { pushKeys[username] = key; }

        public static bool SignOk(string sign, string signedText)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(signedText));
            return string.Equals(sign, Convert.ToHexString(hash), StringComparison.OrdinalIgnoreCase);
        }
    }
}

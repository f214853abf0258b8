// Stand-in of the game's online scoreboard server: answers the /api/<name> endpoints that APIConfig calls, over https.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipelines;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Scoreboard
{
    public static class Program
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";
        public const string ApiHost = "api.scoreboard.example";

        static int tlsPort;

        static readonly Store store = new Store(DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        static readonly JsonSerializerOptions jsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static int Main(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            string urls = builder.Configuration["urls"];
            if (string.IsNullOrWhiteSpace(urls))
            {
                urls = DefaultUrl;
                builder.WebHost.UseUrls(urls);
            }
            foreach (string url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || uri.Host != "127.0.0.1")
                {
                    Console.Error.WriteLine("scoreboard: listens on 127.0.0.1 only, e.g. --urls http://127.0.0.1:5080 (got " + url + ")");
                    return 2;
                }
            }
            // The game calls https://api.scoreboard.example through the proxy setting: a CONNECT to this
            // address is carried to a second endpoint, on TLS with a certificate made for that host at
            // each start, whose PEM goes to the file named by --cert for the client to trust.
            X509Certificate2 certificate = Certificate(ApiHost);
            string certFile = builder.Configuration["cert"];
            if (!string.IsNullOrWhiteSpace(certFile)) File.WriteAllText(certFile, certificate.ExportCertificatePem());
            builder.WebHost.UseUrls(urls + ";https://127.0.0.1:0");
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.ConfigureEndpointDefaults(l => l.Use(Tunnel));
                k.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate);
            });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);

            WebApplication app = builder.Build();
            Map(app, "save_game_user", SaveGameUser);
            Map(app, "submit_score", SubmitScore);
            Map(app, "get_rank", GetRank);
            Map(app, "get_my_competitor_with_step", GetCompetitor);
            Map(app, "save_user_data", SaveUserData);
            Map(app, "get_user_data", GetUserData);
            Map(app, "submit_key_push", SubmitKeyPush);
            Map(app, "game_base_config", f => Config("base_config.json", f));
            Map(app, "game_ads_config", f => Config("ad_config.json", f));
            Map(app, "game_get_tournament", GetTournaments);
            Map(app, "game_get_tournament_result", GetTournamentResult);
            Map(app, "game_add_tournament_track", AddTournamentTrack);
            // Anything else (avatar pictures, other paths) gets the framework's 404.
            app.Start();
            tlsPort = new Uri(app.Urls.First(u => u.StartsWith("https:", StringComparison.Ordinal))).Port;
            app.WaitForShutdown();
            return 0;
        }

        /// <summary>A self-signed certificate for the host.</summary>
        static X509Certificate2 Certificate(string host)
        {
            CertificateRequest request = new CertificateRequest("CN=" + host, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(host);
            request.CertificateExtensions.Add(names.Build());
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        }

        /// <summary>How a client reaches an https URL through a proxy: "CONNECT host:port" is answered, then
        /// the connection is carried to the TLS endpoint. Any other request is served as it comes.</summary>
        static ConnectionDelegate Tunnel(ConnectionDelegate next)
        {
            return async connection =>
            {
                PipeReader input = connection.Transport.Input;
                while (true)
                {
                    ReadResult read = await input.ReadAsync();
                    string head = Encoding.ASCII.GetString(read.Buffer.ToArray());
                    int end = head.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    bool connect = head.StartsWith("CONNECT ", StringComparison.Ordinal);
                    if (connect && end >= 0)
                    {
                        input.AdvanceTo(read.Buffer.GetPosition(end + 4));
                        break;
                    }
                    if (read.IsCompleted || !connect && !"CONNECT ".StartsWith(head, StringComparison.Ordinal))
                    {
                        input.AdvanceTo(read.Buffer.Start);
                        await next(connection);
                        return;
                    }
                    input.AdvanceTo(read.Buffer.Start, read.Buffer.End);
                }
                await connection.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                using (TcpClient tls = new TcpClient())
                {
                    await tls.ConnectAsync(IPAddress.Loopback, tlsPort);
                    NetworkStream stream = tls.GetStream();
                    await Task.WhenAny(input.AsStream().CopyToAsync(stream), stream.CopyToAsync(connection.Transport.Output.AsStream()));
                }
            };
        }

        /// <summary>Maps /api/name for POST (form body) and GET (query) over https, runs the handler under the
        /// store lock and prints one line per request.</summary>
        static void Map(WebApplication app, string name, Func<Dictionary<string, string>, (JsonObject body, string note)> handler)
        {
            app.MapMethods("/api/" + name, new[] { "GET", "POST" }, async (HttpContext ctx) =>
            {
                if (!ctx.Request.IsHttps) return Results.NotFound();
                Dictionary<string, string> form = new Dictionary<string, string>();
                foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> kv in ctx.Request.Query) form[kv.Key] = kv.Value.ToString();
                if (ctx.Request.HasFormContentType)
                {
                    IFormCollection body = await ctx.Request.ReadFormAsync();
                    foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> kv in body) form[kv.Key] = kv.Value.ToString();
                }
                (JsonObject json, string note) result;
                lock (store) { result = handler(form); }
                Console.WriteLine("scoreboard " + ctx.Request.Method + " " + name + " " + result.note);
                return Results.Text(result.json.ToJsonString(jsonOut), "application/json; charset=utf-8");
            });
        }

        static string S(Dictionary<string, string> f, string key) { return f.TryGetValue(key, out string v) ? v : string.Empty; }

        static int I(Dictionary<string, string> f, string key)
        {
            return int.TryParse(S(f, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : 0;
        }

        static JsonObject Ok(JsonNode data) { return new JsonObject { ["status"] = "0", ["message"] = "ok", ["data"] = data }; }
        static JsonObject Fail(string message) { return new JsonObject { ["status"] = "1", ["message"] = message }; }

        static string Board(Dictionary<string, string> f) { return Store.BoardKey(I(f, "game_mode"), I(f, "game_type")); }

        /// <summary>A rank row as RankManager reads it: username, fullname, rank, best_score.</summary>
        static JsonObject Row(Ranked r)
        {
            User u = store.GetUser(r.Username);
            return new JsonObject
            {
                ["username"] = r.Username,
                ["fullname"] = u.Fullname.Length > 0 ? u.Fullname : r.Username,
                ["avatar_url"] = u.AvatarUrl,
                ["rank"] = r.Rank,
                ["best_score"] = r.Score,
            };
        }

        static (JsonObject, string) SaveGameUser(Dictionary<string, string> f)
        {
            string username = S(f, "username");
            if (username.Length == 0) return (Fail("username missing"), "username empty -> refused");
            User u = store.SaveUser(username, S(f, "fullname"), S(f, "avatar_url"));
            JsonObject data = new JsonObject { ["username"] = u.Username, ["fullname"] = u.Fullname, ["avatar_url"] = u.AvatarUrl };
            return (Ok(data), "user=" + username + " name=\"" + u.Fullname + "\" mode=" + S(f, "game_mode"));
        }

        static (JsonObject, string) SubmitScore(Dictionary<string, string> f)
        {
            string username = S(f, "username");
            string score = S(f, "best_score");
            string where = "user=" + username + " mode=" + S(f, "game_mode") + " score=" + score;
            if (username.Length == 0) return (Fail("username missing"), where + " -> refused: no username");
            if (!Store.SignOk(S(f, "sign"), username + score + Store.PassPhrase)) return (Fail("bad sign"), where + " -> refused: bad sign");
            store.SaveUser(username, S(f, "fullname"), S(f, "avatar_url"));
            bool raised = store.Submit(Board(f), username, I(f, "best_score"));
            Ranked mine = store.Ranking(Board(f)).First(r => r.Username == username);
            int beaten = 0;
            try { beaten = JsonNode.Parse(S(f, "competitors"))?.AsArray().Count ?? 0; } catch (Exception) { }
            return (Ok(Row(mine)), where + " competitors=" + beaten + " -> best=" + mine.Score + " rank=" + mine.Rank + (raised ? " (new best)" : ""));
        }

        static (JsonObject, string) GetRank(Dictionary<string, string> f)
        {
            string username = S(f, "username");
            List<Ranked> ranking = store.Ranking(Board(f));
            JsonArray all = new JsonArray();
            foreach (Ranked r in ranking.Take(50)) all.Add(Row(r));
            JsonObject data = new JsonObject { ["all"] = all };
            Ranked mine = ranking.FirstOrDefault(r => username.Length > 0 && r.Username == username);
            if (mine != null) data["my"] = Row(mine);
            return (Ok(data), "user=" + username + " mode=" + S(f, "game_mode") + " -> " + all.Count + " rows, my rank=" + (mine != null ? mine.Rank.ToString() : "none"));
        }

        /// <summary>Users of the mode whose best is above the given score, nearest first, the asking user left out.</summary>
        static (JsonObject, string) GetCompetitor(Dictionary<string, string> f)
        {
            string username = S(f, "username");
            int score = I(f, "score");
            JsonArray list = new JsonArray();
            foreach (Ranked r in store.Ranking(Board(f)).Where(r => r.Score > score && r.Username != username).OrderBy(r => r.Score).Take(10)) list.Add(Row(r));
            return (Ok(list), "user=" + username + " mode=" + S(f, "game_mode") + " score=" + score + " step=" + S(f, "step") + " -> " + list.Count + " above");
        }

        static (JsonObject, string) SaveUserData(Dictionary<string, string> f)
        {
            string username = S(f, "username"), key = S(f, "key"), value = S(f, "value");
            string where = "user=" + username + " key=" + key + " value=" + value;
            if (username.Length == 0 || key.Length == 0) return (Fail("username or key missing"), where + " -> refused: no username/key");
            if (!Store.SignOk(S(f, "sign"), username + key + value + Store.PassPhrase)) return (Fail("bad sign"), where + " -> refused: bad sign");
            store.SetData(username, key, value);
            return (Ok(new JsonObject { ["key"] = key, ["value"] = value }), where + " -> saved");
        }

        static (JsonObject, string) GetUserData(Dictionary<string, string> f)
        {
            string username = S(f, "username"), key = S(f, "key");
            string value = store.GetData(username, key);
            string where = "user=" + username + " key=" + key;
            if (value == null) return (Fail("no data"), where + " -> no data");
            return (Ok(new JsonObject { ["key"] = key, ["value"] = value }), where + " -> value=" + value);
        }

        static (JsonObject, string) SubmitKeyPush(Dictionary<string, string> f)
        {
            string username = S(f, "username");
            string where = "user=" + username + " old_key=" + S(f, "old_key") + " new_key=" + S(f, "new_key") + " os=" + S(f, "os");
            if (username.Length == 0 || S(f, "new_key").Length == 0) return (Fail("username or new_key missing"), where + " -> refused");
            store.SetPushKey(username, S(f, "new_key"));
            return (new JsonObject { ["status"] = "0", ["message"] = "ok" }, where + " -> saved");
        }

        /// <summary>The config file of the server's data folder, as text inside data.config.</summary>
        static (JsonObject, string) Config(string file, Dictionary<string, string> f)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "data", file);
            string where = "game_id=" + S(f, "game_id") + " bundle_id=" + S(f, "bundle_id") + " os=" + S(f, "os");
            try
            {
                string text = File.ReadAllText(path);
                JsonNode.Parse(text); // refuse to hand out a broken file
                return (Ok(new JsonObject { ["config"] = text }), where + " -> " + file + " (" + text.Length + " chars)");
            }
            catch (Exception e)
            {
                return (Fail("config unavailable"), where + " -> " + file + " unavailable: " + e.Message);
            }
        }

        static (JsonObject, string) GetTournaments(Dictionary<string, string> f)
        {
            int mode = I(f, "game_mode"), type = I(f, "game_type");
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonArray list = new JsonArray();
            foreach (Tournament t in store.Tournaments.Where(t => t.GameMode == mode && t.GameType == type))
            {
                list.Add(new JsonObject
                {
                    ["id"] = t.Id, ["game_mode"] = t.GameMode, ["game_type"] = t.GameType,
                    ["time_start"] = t.TimeStart, ["time_end"] = t.TimeEnd,
                    ["top_name"] = t.Name, ["top_desc"] = t.Desc, ["top_rule_url"] = t.RuleUrl, ["top_banner"] = t.Banner,
                    ["state"] = t.State(now),
                });
            }
            return (Ok(list), "mode=" + mode + " -> " + list.Count + " tournaments");
        }

        /// <summary>data.current and data.user are JSON text inside strings, as RankManager parses them twice.</summary>
        static (JsonObject, string) GetTournamentResult(Dictionary<string, string> f)
        {
            string username = S(f, "username");
            int id = I(f, "tour_id");
            string where = "user=" + username + " tour_id=" + id;
            if (!store.Tournaments.Any(t => t.Id == id)) return (Fail("no such tournament"), where + " -> no such tournament");
            List<Ranked> ranking = store.Ranking(Store.TourKey(id));
            JsonArray current = new JsonArray();
            foreach (Ranked r in ranking.Take(50))
            {
                User u = store.GetUser(r.Username);
                current.Add(new JsonObject
                {
                    ["user_id"] = r.Username, ["fullname"] = u.Fullname.Length > 0 ? u.Fullname : r.Username,
                    ["avatar_url"] = u.AvatarUrl, ["rank"] = r.Rank, ["count_1_value"] = r.Score,
                });
            }
            JsonObject data = new JsonObject { ["tour_id"] = id, ["current"] = current.ToJsonString(jsonOut) };
            Ranked mine = ranking.FirstOrDefault(r => username.Length > 0 && r.Username == username);
            if (mine != null)
            {
                data["user"] = new JsonObject { ["user_id"] = mine.Username, ["temp_rank"] = mine.Rank, ["count_1_value"] = mine.Score }.ToJsonString(jsonOut);
            }
            return (Ok(data), where + " -> " + current.Count + " rows, my rank=" + (mine != null ? mine.Rank.ToString() : "none"));
        }

        static (JsonObject, string) AddTournamentTrack(Dictionary<string, string> f)
        {
            string username = S(f, "username");
            int mode = I(f, "game_mode"), type = I(f, "game_type");
            string where = "user=" + username + " mode=" + mode + " value_1=" + S(f, "value_1") + " value_2=" + S(f, "value_2");
            if (username.Length == 0) return (Fail("username missing"), where + " -> refused: no username");
            if (!Store.SignOk(S(f, "sign"), username + S(f, "value_1") + S(f, "value_2") + Store.PassPhrase)) return (Fail("bad sign"), where + " -> refused: bad sign");
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Tournament tour = store.Tournaments.FirstOrDefault(t => t.GameMode == mode && t.GameType == type && t.State(now) == 1);
            if (tour == null) return (Fail("no running tournament"), where + " -> no running tournament");
            store.Submit(Store.TourKey(tour.Id), username, I(f, "value_1"));
            Ranked mine = store.Ranking(Store.TourKey(tour.Id)).First(r => r.Username == username);
            return (Ok(new JsonObject { ["tour_id"] = tour.Id, ["temp_rank"] = mine.Rank, ["count_1_value"] = mine.Score }),
                where + " -> tour " + tour.Id + " best=" + mine.Score + " rank=" + mine.Rank);
        }
    }
}

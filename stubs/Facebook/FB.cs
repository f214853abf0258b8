// Stand-in for the Facebook SDK (Facebook.Unity.FB): logs in the user named by the settings FB_TEST_USER_ID and FB_TEST_USER_NAME, cancels when they are unset.
using System;
using System.Collections.Generic;
using System.Text.Json;
using StubServices;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET
    }

    public static class FB
    {
        private sealed class State
        {
            public bool initialized;
            public AccessToken token;
            public string userName;
        }

        private static readonly PerSession<State> s_State = new PerSession<State>(() => new State());

        public static bool IsInitialized
        {
            get { return s_State.Value.initialized; }
        }

        /// <summary>Completes on the next frame: IsInitialized turns true, then onInitComplete runs.</summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            State state = s_State.Value;
            ServiceRunner.NextFrame(() =>
            {
                state.initialized = true;
                Debug.Log("Facebook: initialized");
                if (onInitComplete != null) onInitComplete();
            });
        }

        /// <summary>
        /// Answers on the next frame. With FB_TEST_USER_ID and FB_TEST_USER_NAME set the user is logged
        /// in (the result's AccessToken.UserId is the id); with either unset the login is cancelled.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            State state = s_State.Value;
            ServiceRunner.NextFrame(() =>
            {
                string id = Environment.GetEnvironmentVariable("FB_TEST_USER_ID");
                string name = Environment.GetEnvironmentVariable("FB_TEST_USER_NAME");
                Result result;
                if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(name))
                {
                    Debug.Log("Facebook: login cancelled (FB_TEST_USER_ID or FB_TEST_USER_NAME unset)");
                    result = new Result(new Dictionary<string, object> { { "cancelled", true } });
                    result.Cancelled = true;
                }
                else
                {
                    state.token = new AccessToken(id, "test-token-" + id);
                    state.userName = name;
                    Debug.Log("Facebook: logged in as " + name + " (" + id + ")");
                    result = new Result(new Dictionary<string, object> { { "user_id", id }, { "access_token", state.token.TokenString } });
                    result.AccessToken = state.token;
                }
                if (callback != null) callback(result);
            });
        }

        /// <summary>
        /// Answers on the next frame. "me" (or "/me", any fields) gives the logged-in user's id and name;
        /// anything else, or no login, gives an error.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            State state = s_State.Value;
            ServiceRunner.NextFrame(() =>
            {
                string path = (query ?? string.Empty).Split('?')[0].Trim('/');
                Result result;
                if (state.token == null)
                {
                    result = new Result(null);
                    result.Error = "Not logged in";
                }
                else if (path != "me")
                {
                    result = new Result(null);
                    result.Error = "Unsupported graph query: " + query;
                }
                else
                {
                    result = new Result(new Dictionary<string, object> { { "id", state.token.UserId }, { "name", state.userName } });
                }
                Debug.Log("Facebook: graph " + method + " " + query + " -> " + (result.Error ?? result.RawResult));
                if (callback != null) callback(result);
            });
        }

        private sealed class Result : ILoginResult, IGraphResult
        {
            public Result(Dictionary<string, object> data)
            {
                ResultDictionary = data;
                RawResult = data == null ? null : JsonSerializer.Serialize(data);
            }

            public string Error { get; set; }
            public bool Cancelled { get; set; }
            public string RawResult { get; private set; }
            public IDictionary<string, object> ResultDictionary { get; private set; }
            public AccessToken AccessToken { get; set; }
        }
    }
}

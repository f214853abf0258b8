// Stand-in for the Facebook SDK's results and access token (Facebook.Unity IResult, ILoginResult, IGraphResult, AccessToken).
using System.Collections.Generic;

namespace Facebook.Unity
{
    public interface IResult
    {
        /// <summary>Null unless the call failed.</summary>
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
        /// <summary>The new token; null when cancelled.</summary>
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public class AccessToken
    {
        internal AccessToken(string userId, string tokenString)
        {
            UserId = userId;
            TokenString = tokenString;
        }

        public string UserId { get; private set; }
        public string TokenString { get; private set; }
    }
}

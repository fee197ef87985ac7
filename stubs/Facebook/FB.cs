// Stand-in for the Facebook Unity SDK (Facebook.Unity): no Facebook here; a small table of stand-in users answers the calls.
using System.Collections.Generic;
using System.Linq;
using Solitaire.Data;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IAppRequestResult : IResult { }

    public static class FB
    {
        public static readonly (string Id, string Name, bool Plays)[] Users =
        {
            ("20001", "John Smith", true),
            ("20002", "Emma Brown", true),
            ("20003", "Liam Jones", true),
            ("20004", "Olivia Davis", false),
        };

        private const string TokenKey = "fb.token.user_id";

        public static bool IsLoggedIn
        {
            get { return PlayerPrefs.GetString(TokenKey, string.Empty) != string.Empty; }
        }

        public static void Init()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            // Unlike the SDK, which shows a login dialog, this stub logs in at once as the first
            // listed user and ignores the permissions asked for.
            PlayerPrefs.SetString(TokenKey, Users[0].Id);
            callback(new Result(null, null));
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            // Any query not starting with /me/friends answers with the first user's profile, and
            // the method is ignored, unlike the Graph API.
            var result = !IsLoggedIn ? null : query.StartsWith("/me/friends")
                ? new Dictionary<string, object> { { "data", Users.Skip(1).Where(u => u.Plays).Select(ToJson).ToList<object>() } } : ToJson(Users[0]);
            callback(new Result(result != null ? null : "Not logged in", result));
        }

        public static void AppRequest(string message, FacebookDelegate<IAppRequestResult> callback)
        {
            callback(new Result(IsLoggedIn ? null : "Not logged in", null));
        }

        private static Dictionary<string, object> ToJson((string Id, string Name, bool Plays) user)
        {
            string url = string.Format("{0}:{1}/avatar/fb{2}.png", IPSettings.BillingAddress, IPSettings.BillingPort, user.Id);
            var picture = new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", url } } } };
            return new Dictionary<string, object> { { "id", user.Id }, { "name", user.Name }, { "picture", picture } };
        }

        private class Result : ILoginResult, IGraphResult, IAppRequestResult
        {
            public Result(string error, IDictionary<string, object> resultDictionary)
            {
                this.Error = error;
                this.ResultDictionary = resultDictionary;
            }

            public string Error { get; private set; }
            public IDictionary<string, object> ResultDictionary { get; private set; }
        }
    }
}

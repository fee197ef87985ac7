// Stand-in for the VK Unity plug-in (com.playGenesis.VkUnityPlugin): no VK here; a small table of stand-in users answers the calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Solitaire.Data;
using UnityEngine;

namespace com.playGenesis.VkUnityPlugin
{
    public class VkApi
    {
        public static readonly (long Id, string FirstName, string LastName, bool Plays)[] Users =
        {
            (1001, "Ivan", "Petrov", true),
            (1002, "Maria", "Ivanova", true),
            (1003, "Oleg", "Smirnov", true),
            (1004, "Anna", "Kuznetsova", false),
            (1005, "Pavel", "Sokolov", false),
        };

        public static readonly VkApi VkApiInstance = new VkApi();
        private static int lastId;

        public event Action LoggedIn;
        public event Action LoggedOut;

        public static VKToken CurrentToken
        {
            get { return new VKToken { user_id = PlayerPrefs.GetString(VKToken.Key, string.Empty) }; }
        }

        public bool IsUserLoggedIn
        {
            get { return CurrentToken.user_id != string.Empty; }
        }

        /// <summary>
        /// Signs in at once as the first table user and raises LoggedIn, with none of the VK
        /// authorization the real plug-in goes through.
        /// </summary>
        public void Login()
        {
            PlayerPrefs.SetString(VKToken.Key, Users[0].Id.ToString());
            if (this.LoggedIn != null)
                this.LoggedIn();
        }

        public void Logout()
        {
            VKToken.ResetToken();
            if (this.LoggedOut != null)
                this.LoggedOut();
        }

        /// <summary>
        /// Answers from the fixed table and calls the callback before returning, where the plug-in
        /// sends the request to the VK API and calls back later.
        /// </summary>
        public void Call(VKRequest request)
        {
            var parts = request.url.Split('?');
            var args = parts.Skip(1).SelectMany(q => q.Split('&')).Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty);
            object response = this.IsUserLoggedIn ? Answer(parts[0], args) : null;
            if (response != null)
                request.response = JsonSerializer.Serialize(new Dictionary<string, object> { { "response", response } });
            else if (this.IsUserLoggedIn)
                request.error = new Error { error_code = "100", error_msg = "One of the parameters specified was missing or invalid" };
            else
                request.error = new Error { error_code = "5", error_msg = "User authorization failed" };
            request.CallBackFunction(request);
        }

        private static object Answer(string method, Dictionary<string, string> args)
        {
            string value;
            switch (method)
            {
                case "users.get":
                    var ids = args["user_ids"].Split(',');
                    var users = Users.Where(u => ids.Contains(u.Id.ToString())).Select(ToJson).ToList();
                    return users.Count == ids.Length ? users : null;
                case "apps.getFriendsList":
                    bool invite = args.TryGetValue("type", out value) && value == "invite";
                    var friends = Users.Skip(1).Where(u => u.Plays != invite).Select(ToJson).Take(int.Parse(args["count"])).ToList();
                    return new Dictionary<string, object> { { "count", friends.Count }, { "items", friends } };
                case "apps.sendRequest":
                    return args.TryGetValue("user_id", out value) && Users.Skip(1).Any(u => u.Id.ToString() == value) ? (object)++lastId : null;
                case "wall.post":
                    return new Dictionary<string, object> { { "post_id", ++lastId } };
                case "groups.join":
                    return 1;
                default:
                    return null;
            }
        }

        private static object ToJson((long Id, string FirstName, string LastName, bool Plays) user)
        {
            string photo = string.Format("{0}:{1}/avatar/vk{2}.png", IPSettings.BillingAddress, IPSettings.BillingPort, user.Id);
            return new Dictionary<string, object>
            {
                { "id", user.Id }, { "first_name", user.FirstName }, { "last_name", user.LastName },
                { "photo_50", photo }, { "photo_200", photo },
            };
        }
    }

    public class VKToken
    {
        internal const string Key = "vk.token.user_id";

        public string user_id;

        public static void ResetToken()
        {
            PlayerPrefs.SetString(Key, string.Empty);
        }
    }

    public class VKRequest
    {
        public string url;
        public Action<VKRequest> CallBackFunction;
        public string response;
        public Error error;
    }

    public class Error
    {
        public string error_code;
        public string error_msg;
    }

    public class VKUser
    {
        public long id;
        public string first_name;
        public string last_name;
        public string photo_50;
        public string photo_200;

        public static VKUser Deserialize(object data)
        {
            var fields = (Dictionary<string, object>)data;
            return new VKUser
            {
                id = (long)fields["id"],
                first_name = (string)fields["first_name"],
                last_name = (string)fields["last_name"],
                photo_50 = (string)fields["photo_50"],
                photo_200 = (string)fields["photo_200"],
            };
        }
    }
}

/*
 * Wraps the Facebook SDK. The constructor calls FB.Init, and Login asks for profile and friends
 * permissions. A successful login triggers a second Graph request for the user's id, name and
 * picture, which raises OnLoggedIn. GetFriends makes the same kind of request for friends and
 * passes back either an array of User or the error text. ToUser builds every User from a
 * dictionary whose avatar sits under picture.data.url.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;

namespace Solitaire.Global.Model
{
    public class FacebookModel
    {
        public class User
        {
            public string Id;
            public string Name;
            public string Avatar;
        }

        public event Action<User> OnLoggedIn;

        public FacebookModel()
        {
            FB.Init();
        }

        public bool LoggedIn
        {
            get { return FB.IsLoggedIn; }
        }

        public void Login()
        {
            FB.LogInWithReadPermissions(new[] { "public_profile", "user_friends" }, this.OnLoginResult);
        }

        public void GetFriends(Action<User[]> onFriends, Action<string> onError)
        {
            FB.API("/me/friends?fields=id,name,picture", HttpMethod.GET, result =>
                {
                    if (result.Error != null)
                    {
                        DebugOut.Log("Facebook friends: {0}", result.Error);
                        onError.SafeInvoke(result.Error);
                        return;
                    }
                    // Each entry of data is a dictionary shaped like the /me response, so both
                    // paths share ToUser.
                    var data = (List<object>)result.ResultDictionary["data"];
                    onFriends(data.Select(ToUser).ToArray());
                });
        }

        public void InviteMoreFriends()
        {
            FB.AppRequest(TextManager.GetString("*Come play Solitaire with me!"), result =>
                DebugOut.Log("Facebook invitation: {0}", result.Error ?? "sent"));
        }

        private void OnLoginResult(ILoginResult result)
        {
            // IsLoggedIn is checked as well, since a result without an error does not by itself
            // mean a session exists.
            if (result.Error != null || !FB.IsLoggedIn)
            {
                DebugOut.Log("Facebook login: {0}", result.Error);
                return;
            }
            // OnLoggedIn fires only after this second request succeeds; if it fails, the error is
            // logged and no event is raised.
            FB.API("/me?fields=id,name,picture", HttpMethod.GET, me =>
                {
                    if (me.Error != null)
                    {
                        DebugOut.Log("Facebook user: {0}", me.Error);
                        return;
                    }
                    this.OnLoggedIn.SafeInvoke(ToUser(me.ResultDictionary));
                });
        }

        private static User ToUser(object data)
        {
            var fields = (IDictionary<string, object>)data;
            var picture = (IDictionary<string, object>)((IDictionary<string, object>)fields["picture"])["data"];
            return new User { Id = (string)fields["id"], Name = (string)fields["name"], Avatar = (string)picture["url"] };
        }
    }
}

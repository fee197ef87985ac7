/*
 * Wraps the VK Unity plugin for login, logout, user info, friend lists, invites, group joins and
 * wall posts, and reports each result through C# events. Each public action builds a VKRequest
 * URL, passes it to VkApi.VkApiInstance.Call, and names a private callback. The callback checks
 * r.error, raises either the matching error event or the success event, and parses the MiniJSON
 * response when the event needs data. A logged-in flag, stored through PlayerPrefsBool, is shared
 * by the methods: the login, logout and user-info callbacks update it, and Share and GetUserInfo
 * check it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.playGenesis.VkUnityPlugin;
using com.playGenesis.VkUnityPlugin.MiniJSON;
using Solitaire.Utilities;

namespace Solitaire.Global.Model
{
    public class VKModel
    {
        public delegate void OnLoggedVKDelegate(string user_id);
        public delegate void OnLoggedOutVKDelegate();
    
        public delegate void OnLoginVKErrorDelegate(Exception error);

        public delegate void OnGotVKUserInfoDelegate(VKUser user);
        public delegate void OnGetVKUserErrorDelegate(Error error);

        public delegate void OnGotVKFriendsDelegate(List<VKUser> friends);
        public delegate void OnGetVKFriendsErrorDelegate(Error error);

        public delegate void OnInviteVKFriendDelegate(VKRequest request);
        public delegate void OnInviteVKFriendErrorDelegate(Error error);
        
        public delegate void OnJoinVKGroupDelegate();
        public delegate void OnJoinVKGroupErrorDelegate(Error error);

        /// <summary>
        /// Kept under the key "VKLoggedIn" through PlayerPrefsBool, defaulting to false. It is set
        /// to true in onLoggedIn and OnGotUserInfo and to false in Logout and onLoggedOut.
        /// </summary>
        private PlayerPrefsBool isLoggedIn = new PlayerPrefsBool("VKLoggedIn", false);
        

        public event OnLoggedOutVKDelegate OnLoggedOutVK;
        public event OnLoggedVKDelegate OnLoggedVK;

        public event OnGotVKUserInfoDelegate OnGotVKUserInfo;
        public event OnLoginVKErrorDelegate OnLoginVKError;
        public event OnGetVKUserErrorDelegate OnGetVKUserError;

        public event OnGotVKFriendsDelegate OnGotVKFriends;
        public event OnGetVKFriendsErrorDelegate OnGetVKFriendsError;
        public event OnInviteVKFriendDelegate OnInviteVKFriend;
        public event OnInviteVKFriendErrorDelegate OnInviteVKFriendError;
        public event OnJoinVKGroupDelegate OnJoinVKGroup;
        public event OnJoinVKGroupErrorDelegate OnJoinVKGroupError;

        public event Action OnShareSuccess;
        public event Action<Error> OnShareFailure;

        public bool IsLoggedIn
        {
            get { return isLoggedIn.Value; }
            private set { isLoggedIn.Value = value; }
        }
        
        public void Init()
        {
        }

        /// <summary>
        /// attachments is appended as given, without escaping, while message is passed through
        /// Uri.EscapeDataString.
        /// </summary>
        public void Share(string message, string attachments = null)
        {
            // The call goes ahead if either the plugin or the stored flag reports a login. It is
            // refused only when both say logged out, and then it reports a made-up Error with code
            // "5".
            if (!VkApi.VkApiInstance.IsUserLoggedIn && !IsLoggedIn)
            {
                OnShareFailure.SafeInvoke( new Error {error_code = "5", error_msg = "Not logged in"});
                return;
            }

            // Example: message "Hi there" with no attachments gives
            // "wall.post?message=Hi%20there"; with attachments "photo1" it gives
            // "wall.post?message=Hi%20there&attachments=photo1".
            string url = string.Format("wall.post?message={0}{1}", Uri.EscapeDataString(message),
                string.IsNullOrEmpty(attachments)? string.Empty : string.Format("&attachments={0}", attachments));
            var request = new VKRequest { url = url, CallBackFunction = CallOnShareSuccess };

            VkApi.VkApiInstance.Call(request);
        }

        void CallOnShareSuccess(VKRequest r)
        {
            if (r.error != null)
            {
                UnityEngine.Debug.Log(r.error.error_msg);
                OnShareFailure.SafeInvoke(r.error);
                return;
            }
            OnShareSuccess.SafeInvoke();
            
        }

        public void Login()
        {
            // Removing the handler before adding it keeps repeated Login calls from attaching
            // onLoggedIn more than once.
            VkApi.VkApiInstance.LoggedIn -= onLoggedIn;
            VkApi.VkApiInstance.LoggedIn += onLoggedIn;
            VkApi.VkApiInstance.Login();
        }

        public void Logout()
        {
            // The stored flag is cleared right away, before the plugin confirms logout;
            // onLoggedOut clears it again when the plugin confirms.
            IsLoggedIn = false;
            VkApi.VkApiInstance.LoggedOut += onLoggedOut;
            VkApi.VkApiInstance.Logout();
            VKToken.ResetToken();
        }

        public void GetUserInfo()
        {
            if (!VkApi.VkApiInstance.IsUserLoggedIn && !IsLoggedIn)
            {
                if (OnGetVKUserError != null)
                {
                    OnGetVKUserError(new Error() { error_code = "5", error_msg = "Not logged in" });
                }
                return;
            }

            var request = new VKRequest { url = "users.get?user_ids=" + VkApi.CurrentToken.user_id +"&fields=photo_200", CallBackFunction = OnGotUserInfo };
            VkApi.VkApiInstance.Call(request);
        }

        public void JoinVkGroup(string group)
        {
            string url = string.Format("groups.join?group_id={0}", group);
            var request = new VKRequest { url = url, CallBackFunction = HandleVkJoinGroup };
            VkApi.VkApiInstance.Call(request);
        }

        private void HandleVkJoinGroup(VKRequest r)
        {
            if (r.error != null)
            {
                if (OnJoinVKGroupError != null)
                {
                    OnJoinVKGroupError(r.error);
                }
                return;
            }
            if (OnJoinVKGroup != null)
            {
                OnJoinVKGroup();
            }

        }

        /// <summary>
        /// Unsubscribes itself first, so it runs only once per Login. An exception while
        /// unsubscribing is logged and reported through OnLoginVKError, but the login is still
        /// recorded and OnLoggedVK is still raised.
        /// </summary>
        void onLoggedIn()
        {
            try
            {
                VkApi.VkApiInstance.LoggedIn -= onLoggedIn;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.Log(ex.Message);

                if (OnLoginVKError != null)
                {
                    OnLoginVKError(ex);
                }
            }
            IsLoggedIn = true;
            if (OnLoggedVK != null)
                OnLoggedVK(VkApi.CurrentToken.user_id);
        }
        /// <summary>
        /// Unsubscribes itself for the same reason as onLoggedIn. A failure here is only logged and
        /// does not stop the flag from being cleared.
        /// </summary>
        void onLoggedOut()
        {
            try
            {
                VkApi.VkApiInstance.LoggedOut -= onLoggedOut;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.Log(ex.Message);
            }

            IsLoggedIn = false;

            if (OnLoggedOutVK != null)
            {
                OnLoggedOutVK();
            }
        }

        private void OnGotUserInfo(VKRequest r)
        {
            if (r.error != null)
            {
                UnityEngine.Debug.Log(r.error.error_msg);
                if (OnGetVKUserError != null)
                {
                    OnGetVKUserError(r.error);
                }
                return;
            }

            // Expects a JSON object whose "response" key holds a list and takes its first element.
            // A different shape throws from the cast, the key lookup or the index, and no event is
            // raised.
            var response = Json.Deserialize(r.response) as Dictionary<string, object>;
            var res = (List<object>)response["response"];
            VKUser user = VKUser.Deserialize(res[0]);
            // A successful user lookup also marks the user as logged in.
            IsLoggedIn = true;
            if (OnGotVKUserInfo != null)
            {
                OnGotVKUserInfo(user);
            }
        }

        /// <summary>
        /// num is sent as count; invite picks type "invite" when true and "request" when false.
        /// </summary>
        public void GetFriends(int num, bool invite)
        {
            try
            {
                // Placeholders are out of order: {0} is the user id, {2} the type and {1} the
                // count. Example: num 20 with invite true gives
                // "...&extended=1&type=invite&count=20&fields=photo_50".
                var request = new VKRequest
                {
                    url = string.Format("apps.getFriendsList?user_id={0}&extended=1&type={2}&count={1}&fields=photo_50",
                        VkApi.CurrentToken.user_id, num.ToString(),
                        (invite) ? "invite" : "request"),
                    CallBackFunction = OnGetFriends
                };

                VkApi.VkApiInstance.Call(request);
            }
            catch
            {
                UnityEngine.Debug.Log("GetFriends doesn't work");
                if (OnGetVKFriendsError != null)
                {
                    OnGetVKFriendsError(new Error() { error_msg = "GetFriends doesn't work" });
                }
            }
        }

        void OnGetFriends(VKRequest r)
        {
            if (r.error != null)
            {
                if (OnGetVKFriendsError != null)
                {
                    OnGetVKFriendsError(r.error);
                }
                UnityEngine.Debug.Log(r.error.error_msg);
                return;
            }

            // Expects response.items to be a list; each item goes through VKUser.Deserialize, in
            // order, into the list passed to OnGotVKFriends.
            var response = Json.Deserialize(r.response) as Dictionary<string, object>;
            var item = (Dictionary<string, object>)response["response"];
            List<VKUser> friends = ((List<object>)item["items"]).Select(VKUser.Deserialize).ToList();

            if (OnGotVKFriends != null)
            {
                OnGotVKFriends(friends);
            }
        }

        /// <summary>
        /// Returns without raising any event when id is null or empty. Only the invitation text is
        /// URL-escaped.
        /// </summary>
        public void Invite(string id, string invitationText)
        {
            if (string.IsNullOrEmpty(id)) return;
            string url = string.Format("apps.sendRequest?user_id={0}&text={1}&type=invite", id, Uri.EscapeDataString(invitationText));
            UnityEngine.Debug.Log(url);
            var request = new VKRequest { url = url, CallBackFunction = OnAppSendRequest };

            VkApi.VkApiInstance.Call(request);
        }

        public void Invite(VKUser user, string invitationText)
        {
            Invite(user.id.ToString(), invitationText);
        }

        /// <summary>
        /// Returns the text between "user_id=" and the next '&amp;', or up to the end of the string
        /// if there is no '&amp;'. Example: "apps.sendRequest?user_id=42&amp;type=invite" gives
        /// "42". Returns an empty string when "user_id=" is absent.
        /// </summary>
        public string ExtractUserIdFromUrl(string url)
        {
            string match = "user_id=";
            int startIndex = url.IndexOf(match);
            if (startIndex < 0)
                return string.Empty;
            int endIndex = url.IndexOf('&', startIndex);
            if (endIndex < 0)
                endIndex = url.Length;
            return url.Substring(startIndex + match.Length,
                        endIndex - startIndex - match.Length);
        }

        /// <summary>
        /// On success the whole VKRequest is passed on, so listeners read the raw response
        /// themselves.
        /// </summary>
        void OnAppSendRequest(VKRequest r)
        {
            if (r.error != null)
            {
                UnityEngine.Debug.Log("Invite error");
                UnityEngine.Debug.LogFormat("{0}: {1}", r.error.error_code, r.error.error_msg);
                if (OnInviteVKFriendError != null)
                {
                    OnInviteVKFriendError(r.error);
                }
                return;
            }
            UnityEngine.Debug.Log(r.response);
            if (OnInviteVKFriend != null)
            {
                OnInviteVKFriend(r);
            }
        }
    }

}

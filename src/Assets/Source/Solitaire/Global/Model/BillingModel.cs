/*
 * Client for the billing server, covering login, profile refresh, offers, leaderboard, friends,
 * store receipts and unbinding of the current account. Each request is serialized to text and
 * posted from a coroutine. A typed response is then checked for status "OK", and the result is
 * passed to the matching public event. Two values are kept across calls: a flag saying an unbind
 * is pending and the last successful authentication response. While the unbind flag is set,
 * LoginBilling() and GetInfo() start an unbind instead. The unbind resets the local profile to a
 * guest, retries every seven seconds until the server accepts it, and then logs in again with an
 * empty request.
 */
using System;
using System.Collections;
using System.Text;

using UnityEngine;

using Solitaire.Data;
using Solitaire.Global.Model.Protocol;
using Solitaire.Utilities;

namespace Solitaire.Global.Model
{
    public class BillingModel
    {
        public delegate void OnOfferSuccessDelegate();
        public delegate void OnOfferErrorDelegate(string error);
        public delegate void OnLoggedBillingDelegate(AuthenticationProtocol.Response user);
        public delegate void OnInfoUpdateDelegate(AuthenticationProtocol.Response user);
        public delegate void OnLoginBillingErrorDelegate(string error);
        public delegate void OnUnbindingSuccessfulDelegate(string result);
        public delegate void OnUnbindingFailureDelegate(string result);
        public delegate void OnLeaderboardSuccessDelegate(LeaderboardProtocol.Response result);
        public delegate void OnLeaderboardErrorDelegate(string result);
        public delegate void OnFriendsSuccessDelegate(FriendsProtocol.Response result);
        public delegate void OnFriendsErrorDelegate(string result);

        private Texture2D avatarTexture;
        /// <summary>
        /// Stored under the key "MustUnbind" and constructed with true. While it is set, the
        /// parameterless LoginBilling() and GetInfo() divert to Unbind().
        /// </summary>
        private PlayerPrefsBool mustUnbindData = new PlayerPrefsBool("MustUnbind", true);
        /// <summary>
        /// Holds the last accepted authentication response under the key "authentication.response".
        /// Save() is called after each change, both here in Unbind and in the LastResponse setter.
        /// </summary>
        private PlayerPrefsClass<AuthenticationProtocol.Response> lastResponse = new PlayerPrefsClass<AuthenticationProtocol.Response>("authentication.response", new AuthenticationProtocol.Response());
        /// <summary>
        /// Used only to turn request text into the POST body bytes.
        /// </summary>
        private Encoding encoding = new UTF8Encoding();

        public event OnOfferSuccessDelegate OnOfferSuccess;
        public event OnOfferErrorDelegate OnOfferError;
        public event OnLoggedBillingDelegate OnLoggedBilling;
        public event OnInfoUpdateDelegate OnInfoUpdate;
        public event OnLoginBillingErrorDelegate OnLoginBillingError;
        public event OnUnbindingSuccessfulDelegate OnUnbindingSuccessful;
        public event OnUnbindingFailureDelegate OnUnbindingFailure;
        public event OnLeaderboardSuccessDelegate OnLeaderboardSuccess;
        public event OnLeaderboardErrorDelegate OnLeaderboardError;
        public event OnFriendsSuccessDelegate OnFriendsSuccess;
        public event OnFriendsErrorDelegate OnFriendsError;

        private bool mustUnbind
        {
            get { return mustUnbindData.Value; }
            set { mustUnbindData.Value = value; }
        }

        public bool UnbindPending
        {
            get { return mustUnbind; }
        }

        /// <summary>
        /// IsLoggedIn becomes true only after an "OK" authentication response. Nothing in this
        /// class sets it back to false, including Unbind().
        /// </summary>
        public BillingModel()
        {
            IsLoggedIn = false;
        }

        /// <summary>
        /// Logs in with the stored username and avatar. If an unbind is pending, no login is sent
        /// here. The login instead follows once the unbind succeeds, through
        /// OnResponseUnbindSuccess.
        /// </summary>
        public void LoginBilling()
        {
            if (mustUnbind)
            {
                Unbind();
                return;
            }

            var request = GetFilledRequest();
            
            SendCommand<AuthenticationProtocol.Request, AuthenticationProtocol.Response>(
                request,
                OnResponseAuthentication,
                OnResponseAuthenticationError,
                "billing");
        }

        /// <summary>
        /// Clears the unbind flag first, so this overload always contacts the server. The unbind
        /// success handler relies on it to log in with empty fields.
        /// </summary>
        public void LoginBilling(AuthenticationProtocol.Request request)
        {
            mustUnbind = false;

            SendCommand<AuthenticationProtocol.Request, AuthenticationProtocol.Response>(
                request,
                OnResponseAuthentication,
                OnResponseAuthenticationError,
                "billing");
        }

        public void ShowOffer()
        {
            SendCommand<OfferProtocol.Request, OfferProtocol.Response>(
                new OfferProtocol.Request(),
                OnResponseOffer,
                OnResponseOfferError,
                "billing");
        }

        public bool IsLoggedIn { get; private set; }

        /// <summary>
        /// Refreshes the profile. A non-"OK" status or a transport error is reported through
        /// OnLoginBillingError, the same event used for login failures.
        /// </summary>
        public void GetInfo()
        {
            if (mustUnbind)
            {
                Unbind();
                return;
            }

            SendCommand<GetInfoProtocol.Request, AuthenticationProtocol.Response>(
                new GetInfoProtocol.Request(),
                OnResponseUpdateInfo,
                OnResponseAuthenticationError,
                "billing");
        }

        /// <summary>
        /// Resets the local profile and fires OnInfoUpdate with the guest data before the server
        /// confirms the unbind. Each call starts another retry loop, and every loop stops once the
        /// flag clears.
        /// </summary>
        public void Unbind()
        {
            mustUnbind = true;

            LastLoadedAvatar = string.Empty;
            Avatar = null;
            // Avatar is cleared first because the AvatarTexture setter leaves the sprite untouched
            // when it is given null.
            AvatarTexture = null;

            lastResponse.Value.username = "Guest";
            lastResponse.Value.avatar = string.Empty;
            lastResponse.Save();

            if (OnInfoUpdate != null)
                OnInfoUpdate.Invoke(lastResponse.Value);

            CoroutineRunner.RunCoroutine(UnbindCoroutine());
        }

        private IEnumerator UnbindCoroutine()
        {
            // Sends one request, waits 7 seconds, then checks the flag again. A request does not
            // wait for the previous one to answer. If success arrives after 3 seconds, the loop
            // exits after the current wait and only one request has been sent.
            while (mustUnbind)
            {
                SendCommand<UnbindProtocol.Request>(
                    new UnbindProtocol.Request(),
                    OnResponseUnbindSuccess,
                    OnResponseUnbindError,
                    "billing");
                yield return new WaitForSeconds(7f);
            }
        }

        /// <summary>
        /// Leaderboard requests go to the "lb" path and use the Around type unless another type is
        /// given.
        /// </summary>
        public void GetLeaderboard(LeaderboardProtocol.LeaderboardType type = LeaderboardProtocol.LeaderboardType.Around)
        {
            SendCommand<LeaderboardProtocol.Request, LeaderboardProtocol.Response>(
                new LeaderboardProtocol.Request(type),
                onLeaderboardSuccess,
                onLeaderboardError,
                "lb");
        }

        public void AddFriends(string[] friends_ids)
        {
            SendCommand<FriendsProtocol.Request, FriendsProtocol.Response>(
                new FriendsProtocol.Request(friends_ids),
                onFriendsSuccess,
                onFriendsError,
                "friends");
        }

        /// <summary>
        /// A non-null texture produces a sprite covering the whole texture with a centered pivot,
        /// for example Rect(0,0,128,128) for a 128×128 image.
        /// </summary>
        public Texture2D AvatarTexture
        {
            get { return avatarTexture; }
            private set
            {
                avatarTexture = value;
                if (avatarTexture != null)
                    Avatar = Sprite.Create(avatarTexture, new Rect(0, 0, avatarTexture.width, avatarTexture.height), new Vector2(0.5f, 0.5f));
            }
        }

        public string LastLoadedAvatar { get; private set; }
        /// <summary>
        /// Records the source URL so LoadAvatarTexture can skip downloading again while the stored
        /// avatar URL is unchanged.
        /// </summary>
        public void SetAvatarTexture(Texture2D texture, string url)
        {
            LastLoadedAvatar = url;
            AvatarTexture = texture;
        }

        public Sprite Avatar { get; private set; }

        /// <summary>
        /// There are three paths. With no avatar URL, the callback gets nulls and any cached sprite
        /// is kept. With a new URL, the texture is downloaded, cached and then passed on. With the
        /// same URL, the cached texture and sprite are returned at once.
        /// </summary>
        public void LoadAvatarTexture(Action<Texture2D, Sprite> callback = null)
        {
            if (string.IsNullOrEmpty(LastResponse.avatar))
            {
                callback.SafeInvoke(null, null);
                return;
            }

            if (LastLoadedAvatar != LastResponse.avatar)
                CoroutineRunner.RunCoroutine(LastResponse.avatar.LoadTexture((texture) =>
                    {
                        // Reads LastResponse.avatar when the download completes, not when it
                        // started, so the texture is recorded under whatever URL is stored at that
                        // moment.
                        SetAvatarTexture(texture, LastResponse.avatar);
                        callback.SafeInvoke(AvatarTexture, Avatar);
                    }));
            else
                if (callback != null)
                    callback(AvatarTexture, Avatar);
        }

        /// <summary>
        /// The setter saves right away, so every accepted response is written as soon as it is
        /// assigned.
        /// </summary>
        public AuthenticationProtocol.Response LastResponse
        {
            get { return lastResponse.Value; }
            private set
            {
                lastResponse.Value = value;
                lastResponse.Save();
            }
        }

        /// <summary>
        /// Builds a login request from the stored username and avatar, with the second and third
        /// fields set to 0 and empty.
        /// </summary>
        private AuthenticationProtocol.Request GetFilledRequest()
        {
            return new AuthenticationProtocol.Request(LastResponse.username, 0, string.Empty, LastResponse.avatar);
        }

        /// <summary>
        /// A reply can arrive over the network and still carry a status other than "OK". Such a
        /// status goes to the error path, so OnFriendsError receives either the server status or
        /// the transport error text.
        /// </summary>
        private void onFriendsSuccess(FriendsProtocol.Response response)
        {
            if (response.status != "OK")
            {
                DebugOut.Log("AuthenticationModel.Response - status: {0}", response.status);
                onFriendsError(response.status);
                return;
            }

            if (OnFriendsSuccess != null)
                OnFriendsSuccess(response);
        }

        private void onFriendsError(string error)
        {
            if (OnFriendsError != null)
                OnFriendsError(error);
        }

        /// <summary>
        /// Follows the same status check as the friends handler, sending any status other than "OK"
        /// to OnLeaderboardError.
        /// </summary>
        private void onLeaderboardSuccess(LeaderboardProtocol.Response response)
        {
            if (response.status != "OK")
            {
                DebugOut.Log("AuthenticationModel.Response - status: {0}", response.status);
                onLeaderboardError(response.status);
                return;
            }

            if (OnLeaderboardSuccess != null)
                OnLeaderboardSuccess(response);
        }

        private void onLeaderboardError(string error)
        {
            if (OnLeaderboardError != null)
                OnLeaderboardError(error);
        }

        /// <summary>
        /// On success it sets IsLoggedIn, saves the response, then fires OnLoggedBilling followed
        /// by OnInfoUpdate with the same response.
        /// </summary>
        private void OnResponseAuthentication(AuthenticationProtocol.Response response)
        {
            if (response.status != "OK")
            {
                DebugOut.Log("AuthenticationModel.Response - status: {0}", response.status);
                OnResponseAuthenticationError(response.status);
                return;
            }

            IsLoggedIn = true;
            LastResponse = response;

            if (OnLoggedBilling != null)
                OnLoggedBilling(response);

            if (OnInfoUpdate != null)
                OnInfoUpdate(response);
        }

        private void OnResponseAuthenticationError(string error)
        {
            if (OnLoginBillingError != null)
                OnLoginBillingError(error);
        }

        /// <summary>
        /// An offer reply other than "OK" is passed to OnOfferError. OnOfferSuccess carries no
        /// data.
        /// </summary>
        private void OnResponseOffer(OfferProtocol.Response response)
        {
            if (response.status != "OK")
            {
                DebugOut.Log("OfferProtocol.Response - status: {0}", response.status);
                OnResponseOfferError(response.status);
                return;
            }

            if (OnOfferSuccess != null)
                OnOfferSuccess();
        }

        private void OnResponseOfferError(string error)
        {
            if (OnOfferError != null)
                OnOfferError(error);
        }

        /// <summary>
        /// Stores and broadcasts the refreshed profile without changing IsLoggedIn.
        /// </summary>
        private void OnResponseUpdateInfo(AuthenticationProtocol.Response response)
        {
            if (response.status != "OK")
            {
                DebugOut.Log("AuthenticationModel.Response - status: {0}", response.status);
                OnResponseAuthenticationError(response.status);
                return;
            }

            LastResponse = response;
            if (OnInfoUpdate != null)
                OnInfoUpdate(response);
        }

        /// <summary>
        /// Clearing the flag makes UnbindCoroutine exit after its current wait. It then logs in
        /// with a fully empty request through the overload that does not check the flag.
        /// </summary>
        private void OnResponseUnbindSuccess(string result)
        {
            mustUnbind = false;
            DebugOut.Log("Unbinding: {0}", result);
            if (OnUnbindingSuccessful != null)
                OnUnbindingSuccessful(result);

            LoginBilling(
                new AuthenticationProtocol.Request(
                    string.Empty,
                    0,
                    string.Empty,
                    string.Empty));
        }

        /// <summary>
        /// Only reports the failure, and the flag stays set, so the retry loop sends again after
        /// its next wait.
        /// </summary>
        private void OnResponseUnbindError(string error)
        {
            DebugOut.Log("Unbinding: {0}", error);
            if (OnUnbindingFailure != null)
                OnUnbindingFailure(error);
        }

        /// <summary>
        /// Starts the request and returns at once. Callbacks run later on the coroutine with the
        /// raw response text or the error string.
        /// </summary>
        public void SendCommand(string request, Action<string> successCallback = null, Action<string> errorCallback = null, string address = "billing")
        {
            CoroutineRunner.RunCoroutine(sendCommandCoroutine(request, successCallback, errorCallback, address));
        }

        private IEnumerator sendCommandCoroutine(
            string data, 
            Action<string> successCallback = null,
            Action<string> errorCallback = null,
            string address = "billing")
        {
            DebugOut.Log("cmd jsonString: {0}", data);

            // With address "billing", the URL takes the form
            // BillingAddress:BillingPort/billing/BillingGameName/. Passing body bytes to WWW makes
            // the request a POST.
            WWW wwwRequest = new WWW(
                string.Format("{0}:{1}/{2}/{3}/",
                    IPSettings.BillingAddress,
                    IPSettings.BillingPort,
                    address,
                    IPSettings.BillingGameName),
                encoding.GetBytes(data));
            yield return wwwRequest;

            // Only transport failures are detected here. Server-side failures arrive as normal
            // text and are checked by the typed handlers.
            if (wwwRequest.error == null)
            {
                DebugOut.Log("cmd request complete: {0}", wwwRequest.text);

                if (successCallback != null)
                    successCallback(wwwRequest.text);
            }
            else
            {
                DebugOut.Log("cmd request error: {0}", wwwRequest.error);

                if (errorCallback != null)
                    errorCallback(wwwRequest.error);
            }
        }

        /// <summary>
        /// Serializes the request and sends it. The response is handed back as plain text, which is
        /// how unbind replies reach their handlers.
        /// </summary>
        public void SendCommand<Request>(Request request, Action<string> successCallback = null, Action<string> errorCallback = null, string address = "billing")
            where Request : SerializableBase<Request>
        {
            SendCommand(request.Serialize(), successCallback, errorCallback, address);
        }

        /// <summary>
        /// Deserializes the response text before calling successCallback. This callback is invoked
        /// without a null check, so callers must supply one.
        /// </summary>
        public void SendCommand<Request, Response>(Request request, Action<Response> successCallback, Action<string> errorCallback = null, string address = "billing")
            where Request : SerializableBase<Request>
            where Response : SerializableBase<Response>
        {
            SendCommand(request,
                (result) =>
                {
                    successCallback(SerializableBase<Response>.Deserialize(result));
                },
                errorCallback,
                address);
        }

        /// <summary>
        /// The receipt string is deserialized locally, and only its Store and Payload fields are
        /// forwarded to the "store/receipt" path.
        /// </summary>
        public void SendReceipt(string receipt)
        {
            DebugOut.Log("Full receipt: {0}", receipt);

            StoreReceiptProtocol.IAP iap = SerializableBase<StoreReceiptProtocol.IAP>.Deserialize(receipt);

            SendCommand<StoreReceiptProtocol.Request, StoreReceiptProtocol.Response>(
                new StoreReceiptProtocol.Request(iap.Store, iap.Payload),
                onResponseReceipt,
                onErrorReceipt,
                "store/receipt");
        }

        /// <summary>
        /// An accepted receipt triggers GetInfo to refresh the profile. If an unbind is pending,
        /// GetInfo starts Unbind instead.
        /// </summary>
        private void onResponseReceipt(StoreReceiptProtocol.Response response)
        {
            if (response.status != "OK")
            {
                DebugOut.Log("OnResponseReceipt - status: {0}", response.status);
                return;
            }

            GetInfo();
        }

        /// <summary>
        /// Receipt failures, both transport errors and statuses other than "OK", are only logged
        /// and raise no event.
        /// </summary>
        private void onErrorReceipt(string error)
        {
            DebugOut.Log("request error: {0}", error);
        }
    }
}

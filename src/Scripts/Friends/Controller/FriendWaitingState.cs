/*
 * Drives the screen where the local player waits in a newly created Photon room for an invited
 * friend. OnEnter shows both players, starts the timer and runs the CreateRoom coroutine, which
 * waits for a connection to the master server before creating the room. Photon callbacks then
 * invite the friend once the room is joined, restart creation after a failure or a master
 * reconnect, and load the game scene when two players are present.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using Solitaire.Network; 
using Solitaire.Game.Model;
using Solitaire.Friends.View;
using Solitaire.Global.View;
using Solitaire.Game.View;
using Solitaire.Global.Model;
using Solitaire.Global.Controller;


namespace Solitaire.Friends.Controller {
    public class FriendWaitingState : State {
        public static string StateName { get { return "FriendWaitingState"; } }

        public FriendWaitingView FriendWaitingView;

        public override string Name { get { return StateName; } }

        public float ReconnectWaitTime = 2f;

        /// <summary>
        /// Set by InitFriend. The joined-room handler compares its Name with the friend list, so
        /// InitFriend has to run before the room is joined.
        /// </summary>
        Player friend;

        /// <summary>
        /// True only between OnEnter and OnExit. The Photon handlers stay subscribed from Init to
        /// Dispose and return early while this is false.
        /// </summary>
        bool active;

        /// <summary>
        /// Handle to the running CreateRoom coroutine, kept so that OnExit and a master reconnect
        /// can stop it.
        /// </summary>
        Coroutine createRoomCoroutine;

        public override void Init() {
            base.Init();
            
            FriendWaitingView.OnExitPressed += FriendWaitingView_OnExitPressed;
            PhotonController.Instance.Events.OnPhotonJoinRoomFailedEvent += PhotonComponent_OnPhotonJoinRoomFailedEvent;
            PhotonController.Instance.Events.OnPhotonCreateRoomFailedEvent += PhotonComponent_OnPhotonCreateRoomFailedEvent;
            PhotonController.Instance.Events.OnJoinedRoomEvent += PhotonComponent_OnJoinedRoomEvent;
            PhotonController.Instance.Events.OnConnectedToMasterEvent += PhotonComponent_OnConnectedToMasterEvent;
            PhotonController.Instance.Events.OnPhotonPlayerConnectedEvent += PhotonController_Instance_Events_OnPhotonPlayerConnectedEvent;
        }

        private void PhotonController_Instance_Events_OnPhotonPlayerConnectedEvent(PhotonPlayer player) {
            if(active && PhotonNetwork.inRoom && PhotonNetwork.room != null) {
                // A count of two means the friend has joined this room, so the game scene loads.
                if(PhotonNetwork.room.PlayerCount == 2) {
                    ScreenManager.GoToScene(Solitaire.Data.Scenes.GameScene);
                }
            }
        }

        public void InitFriend(Player friend, Sprite avatar) {
            this.friend = friend;

            FriendWaitingView.Player2.Init(friend, avatar);
        }

        private void FriendWaitingView_OnExitPressed() {            
            GoToState(FriendsState.StateName);
        }

        public override void OnEnter(State oldState) {
            base.OnEnter(oldState);
            active = true;

            // The avatar starts empty and is filled in when the avatar load calls back.
            FriendWaitingView.Player1.Init(Player.GetLocalParams(), (Sprite)null);
            StaticModel.Billing.LoadAvatarTexture(
                (tex, spr)=> {
                    FriendWaitingView.Player1.SetAvatar(spr, string.Empty);
                }
            );

            FriendWaitingView.Show();
            FriendWaitingView.Timer.Restart();
            FriendWaitingView.Timer.Play(1f);
            FriendWaitingView.TimerText.text = TimerHelper.GetFormattedTime(FriendWaitingView.Timer);
            createRoomCoroutine = StartCoroutine(CreateRoom());
            // Exit is usable once in a room. It is also enabled later by the offline waits and by
            // the failure and joined handlers.
            FriendWaitingView.ExitButton.interactable = PhotonController.Instance.InRoom;
        }

        public override void OnExit(State newState) {
            base.OnExit(newState);
            active = false;
            StopCoroutine(createRoomCoroutine);
            PhotonController.Instance.LeaveRoom();

            FriendWaitingView.Hide();
        }

        private IEnumerator CreateRoom(float startWaitTime = 0) {
            // The local player is reset before any wait, including the delayed retries that the
            // failure handlers start.
            Player.ResetLocalPlayer();
            yield return new WaitForSeconds(startWaitTime);
            // Polls every ReconnectWaitTime seconds, 2 by default, until connected, then polls
            // again until the client is on the master server.
            while (PhotonNetwork.connectionState != ConnectionState.Connected) {
                DebugOut.Log("*You are offline");
                FriendWaitingView.ExitButton.interactable = true;
                yield return new WaitForSeconds(ReconnectWaitTime);
            }
            while (PhotonNetwork.Server != ServerConnection.MasterServer) {
                DebugOut.Log("WAIT FOR MASTER SERVER CONNECTION");
                FriendWaitingView.ExitButton.interactable = true;
                yield return new WaitForSeconds(ReconnectWaitTime);
            }
            bool res = PhotonController.Instance.CreateRoom(false);
            DebugOut.Log("CREATING ROOM {0}", res);
        }

        public override void Dispose() {
            base.Dispose();

            // Unsubscribes only while a controller instance exists.
            if(PhotonController.UnsafeInstance == null) {
                return;
            }
            PhotonController.Instance.Events.OnPhotonJoinRoomFailedEvent -= PhotonComponent_OnPhotonJoinRoomFailedEvent;
            PhotonController.Instance.Events.OnPhotonCreateRoomFailedEvent -= PhotonComponent_OnPhotonCreateRoomFailedEvent;
            PhotonController.Instance.Events.OnJoinedRoomEvent -= PhotonComponent_OnJoinedRoomEvent;
            PhotonController.Instance.Events.OnConnectedToMasterEvent -= PhotonComponent_OnConnectedToMasterEvent;

            PhotonController.Instance.Events.OnPhotonPlayerConnectedEvent -= PhotonController_Instance_Events_OnPhotonPlayerConnectedEvent;
        }

        private void PhotonComponent_OnConnectedToMasterEvent() {
            if(!active) {
                return;
            }
            // Restarts room creation after a master reconnect, stopping the earlier attempt so
            // that only one runs.
            StopCoroutine(createRoomCoroutine);
            createRoomCoroutine = StartCoroutine(CreateRoom());
        }

        private void PhotonComponent_OnPhotonCreateRoomFailedEvent(object[] obj) {
            if(!active) {
                return;
            }
            DebugOut.Log("COULDN'T CREATE ROOM!");
            FriendWaitingView.ExitButton.interactable = true;
            // Starts a fresh attempt after a delay of ReconnectWaitTime seconds rather than
            // immediately.
            createRoomCoroutine = StartCoroutine(CreateRoom(ReconnectWaitTime));
        }

        private void PhotonComponent_OnPhotonJoinRoomFailedEvent(object[] obj) {
            if (!active) {
                return;
            }
            DebugOut.Log("COULDN'T JOIN!");
            FriendWaitingView.ExitButton.interactable = true;
            // A failed join is retried the same way as a failed create.
            createRoomCoroutine = StartCoroutine(CreateRoom(ReconnectWaitTime));
        }

        private void PhotonComponent_OnJoinedRoomEvent() {
            if(!active) {
                return;
            }

            FriendWaitingView.ExitButton.interactable = true;

            // Invites the first friend-list entry whose username equals the friend's name. Nothing
            // is sent if the list is null or has no match.
            if(NetworkingPeerExtension.Friends != null) {
                for(int i = 0; i < NetworkingPeerExtension.Friends.Length; ++i) {
                    if(NetworkingPeerExtension.Friends[i].username == friend.Name) {
                        PhotonNetwork.networkingPeer.InviteFriend(NetworkingPeerExtension.Friends[i].id, 1);
                        break;
                    }
                }
            }
        }
    }
}

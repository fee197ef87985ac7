/*
 * Handles an incoming room invite: on entry it reads the last invite from the static model and
 * shows it, and on accept it asks the Photon controller to join the invite's room. The Photon
 * join-failed and joined events are subscribed once in Init and removed in Dispose, and both
 * handlers act only while the state is active and accept has been pressed. A failed join starts a
 * five-second countdown that calls JoinRoom again. A successful join either sends the player to
 * the game scene or, when the room has fewer than two players, reports that the inviter left and
 * leaves the room.
 */
using System.Collections;
using DG.Tweening;
using Solitaire.Data;
using Solitaire.Network;
using Solitaire.Global.Model;
using UnityEngine;
using UnityEngine.UI;
using Solitaire.Global.View;

namespace Solitaire.Global.Controller
{
    public class InvitationState : State
    {
        public InvitationView InvitationView;
        private RoomInvite invite;
        /// <summary>
        /// Set in OnEnter and cleared in OnExit; JoinRoom checks it, so a retry countdown that
        /// finishes after the state was left joins nothing.
        /// </summary>
        private bool active;
        /// <summary>
        /// Set by the accept button and cleared when the inviter turns out to have left, so room
        /// events caused by other screens are ignored here.
        /// </summary>
        private bool acceptPressed;

        public static string StateName
        {
            get
            {
                return "InvitationState";
            }
        }

        public override string Name
        {
            get
            {
                return StateName;
            }
        }

        public override void Init()
        {
            base.Init();
            this.InvitationView.OnAcceptPressed += OnAcceptPressed;
            this.InvitationView.OnDeclinePressed += OnDeclinePressed;
            PhotonController.Instance.Events.OnPhotonJoinRoomFailedEvent += OnPhotonJoinRoomFailedEvent;
            PhotonController.Instance.Events.OnJoinedRoomEvent += OnJoinedRoomEvent;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Checks UnsafeInstance first, so teardown with no controller left returns early
            // instead of going through Instance.
            if(PhotonController.UnsafeInstance == null)
                return;
            PhotonController.Instance.Events.OnPhotonJoinRoomFailedEvent -= OnPhotonJoinRoomFailedEvent;
            PhotonController.Instance.Events.OnJoinedRoomEvent -= OnJoinedRoomEvent;
        }

        private IEnumerator RetryTimer()
        {
            // Counts 5, 4, 3, 2, 1 with one second per step, so the next join attempt starts about
            // five seconds after the failure.
            for(int i = 5; i > 0; i--)
            {
                this.InvitationView.InitNotification(string.Format(TextManager.GetString("*Unable to connect, retrying in {0}"), i), TextManager.GetString("*Cancel"));
                yield return new WaitForSeconds(1f);
            }
            this.InvitationView.MessageText.text = TextManager.GetString("*Retrying...");
            JoinRoom();
        }

        private void OnJoinedRoomEvent()
        {
            if(!Active || !acceptPressed) return;
            // A room with fewer than two players means the inviter is no longer in it, so the
            // player is told and the room is left instead of starting a game alone.
            if(PhotonNetwork.room != null && PhotonNetwork.room.PlayerCount < 2)
            {
                this.InvitationView.InitNotification(string.Format(TextManager.GetString("*{0} already left!"), invite.PlayerName), TextManager.GetString("*Return"));
                acceptPressed = false;
                PhotonController.Instance.LeaveRoom();
            }
            else
            {
                PhotonController.Instance.InRoom = true;
                DebugOut.Log("Joined room! {0}", PhotonController.Instance.InRoom);
                ScreenManager.GoToScene(Scenes.GameScene);
            }
        }

        private void OnPhotonJoinRoomFailedEvent(object[] obj)
        {
            if(!Active || !acceptPressed) return;
            StartCoroutine(RetryTimer());
        }

        public override void OnEnter(State oldState)
        {
            base.OnEnter(oldState);
            this.InvitationView.SetButtonsInteractable(true);
            invite = StaticModel.OneSignal.LastRoomInvite;
            this.InvitationView.Init(invite);
            this.InvitationView.Show();

            active = true;
        }

        public override void OnExit(State newState)
        {
            base.OnExit(newState);
            this.InvitationView.SetButtonsInteractable(false);
            this.InvitationView.Hide();

            active = false;
        }

        private void OnDeclinePressed()
        {
            GoToPreviousState();
        }

        private void OnAcceptPressed()
        {
            // Buttons are locked before joining so repeated presses cannot start parallel joins;
            // only OnEnter unlocks them again.
            this.InvitationView.SetButtonsInteractable(false);
            acceptPressed = true;
            JoinRoom();
        }

        private void JoinRoom()
        {
            if(!active)
                return;
            if(invite == null)
                return;
            // When not on the master server, any joined room is left, but the join request below
            // is still issued in either case.
            if((PhotonNetwork.Server) != ServerConnection.MasterServer)
            {
                DebugOut.Log("WAIT FOR MASTER SERVER CONNECTION");
                if(PhotonNetwork.room != null)
                    PhotonController.Instance.LeaveRoom();
            }
            PhotonController.Instance.JoinRoom(invite.RoomName);
        }
    }
}

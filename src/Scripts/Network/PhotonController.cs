/*
 * Photon room manager created on first use of Instance, on a GameObject that survives scene loads.
 * Its NetworkComponent raises the joined-room, random-join-failure and connection-failure events
 * that drive the state here. Before each create or join, the player's id, nickname and avatar are
 * copied from the last billing login response. A failed random join falls back to creating a
 * visible room. A lost connection rejoins the room if the player was in one and rejoining is still
 * on; otherwise it connects from the start.
 */
using ExitGames.Client.Photon;
using Solitaire.Global.Model;
using Solitaire.Network.Property;
using UnityEngine;

namespace Solitaire.Network
{
    public class PhotonController : MonoBehaviour
    {
        private static PhotonController instance;
        /// <summary>
        /// Set on joining a room and cleared by LeaveRoom or StopReconnecting; together with InRoom
        /// it decides whether a lost connection rejoins.
        /// </summary>
        private bool rejoin;

        public static PhotonController Instance
        {
            get
            {
                if (instance == null)
                {
                    var holder = new GameObject("PhotonController");
                    DontDestroyOnLoad(holder);
                    instance = holder.AddComponent<PhotonController>();
                    instance.Init();
                }
                return instance;
            }
        }

        /// <summary>
        /// Returns the instance without creating it; null until Instance has been read.
        /// </summary>
        public static PhotonController UnsafeInstance
        {
            get { return instance; }
        }

        public NetworkComponent Events { get; private set; }

        public bool InRoom { get; set; }

        public TypedLobby DefaultLobby
        {
            get { return TypedLobby.Default; }
        }

        private void Init()
        {
            this.Events = gameObject.AddComponent<NetworkComponent>();
            this.Events.OnJoinedRoomEvent += OnJoinedRoom;
            this.Events.OnPhotonRandomJoinFailedEvent += OnRandomJoinFailed;
            this.Events.OnConnectionFailEvent += OnConnectionFail;
            SetLocalPlayer();
        }

        public bool JoinOrCreateRandomRoom()
        {
            SetLocalPlayer();
            // Matches only rooms whose bet property equals the current theme's bet, with a player
            // limit of 2.
            return PhotonNetwork.JoinRandomRoom(BetProperties(), 2);
        }

        public bool CreateRoom(bool visible)
        {
            SetLocalPlayer();
            var options = new RoomOptions { IsVisible = visible, CustomRoomProperties = BetProperties() };
            // A null room name lets the Photon server choose one.
            return PhotonNetwork.CreateRoom(null, options, DefaultLobby);
        }

        public bool JoinRoom(string name)
        {
            SetLocalPlayer();
            return PhotonNetwork.JoinRoom(name);
        }

        public void LeaveRoom()
        {
            InRoom = false;
            this.rejoin = false;
            if (PhotonNetwork.room != null)
            {
                PhotonNetwork.LeaveRoom();
            }
        }

        public void StopReconnecting()
        {
            this.rejoin = false;
        }

        private void OnJoinedRoom()
        {
            InRoom = true;
            this.rejoin = true;
        }

        private void OnRandomJoinFailed(object[] codeAndMsg)
        {
            CreateRoom(true);
        }

        private void OnConnectionFail(DisconnectCause cause)
        {
            if (this.rejoin && InRoom)
            {
                PhotonNetwork.ReconnectAndRejoin();
            }
            else
            {
                PhotonNetwork.ConnectUsingSettings(Application.version);
            }
        }

        private void SetLocalPlayer()
        {
            // Before StaticModel.Init there is no billing model, so the earlier player settings
            // stay as they are.
            if (StaticModel.Billing == null)
            {
                return;
            }
            var user = StaticModel.Billing.LastResponse;
            PhotonNetwork.AuthValues = new AuthenticationValues(user.id.ToString());
            PhotonNetwork.player.NickName = user.username;
            PhotonNetwork.SetPlayerCustomProperties(NetworkComponent.GetFormatTable(new string[] { Property.Key.Player.Avatar.ToString("D") }, user.avatar));
        }

        private static Hashtable BetProperties()
        {
            // C0 carries the current theme's bet, and both random matching and room creation use
            // it.
            return new Hashtable { { "C0", RoomDefaultParams.Bets[GameParameters.Theme] } };
        }
    }
}

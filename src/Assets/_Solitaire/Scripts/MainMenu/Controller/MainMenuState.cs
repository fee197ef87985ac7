/*
 * Controls the main menu. Setup leaves any open room, wires the view's buttons, shows cached
 * billing info and subscribes for updates, connects to Photon or joins its lobby, and starts a
 * ten-second room-info poll whose replies arrive through a static callback and become per-table
 * player counts. Offline buttons load the game scene directly. An online table first checks the
 * balance and the connection, then sets a pending flag and asks Photon to join or create a random
 * room. The joined-room event starts the game only while that flag is set, and the failure and
 * disconnect handlers clear it and unlock the menu.
 */
using UnityEngine;
using Solitaire.Global.Controller;
using Solitaire.Network;
using Solitaire.Global.Model;
using Solitaire.MainMenu.View;
using System.Collections;
using Solitaire.Game.Model;
using Solitaire.Global.Model.Protocol;
using Solitaire.Network.Property;
using ExitGames.Client.Photon;
using Solitaire.Global.View;
using Solitaire.Utilities;
using System;
using Solitaire.Advertisements;
using Solitaire.Leaderboard.Controller;
using Solitaire.Data;

namespace Solitaire.MainMenu.Controller
{
    public class MainMenuState : State
    {
        public MainMenuView MainMenuView;
        public NotificationState NotificationState;

        public static string StateName { get { return "MainMenuState"; } }
        public override string Name { get { return StateName; } }

        /// <summary>
        /// Handle of the running room-info poll, or null while none runs; OnExit and OnEnter use it
        /// to stop and restart polling.
        /// </summary>
        private Coroutine roomInfoUpdateCoroutine;
        /// <summary>
        /// Set only after an online start passes its checks and cleared on join or create failure;
        /// it decides whether a joined room starts the game or is left, and whether a disconnect
        /// counts as a failed start.
        /// </summary>
        private bool startOnlineGame;

        public override void OnEnter(State oldState)
        {
            base.OnEnter(oldState);
            MainMenuView.gameObject.SetActive(true);
            MainMenuView.BlurredBackground.Hide();
            // The null check keeps a single poll running when the state is entered while polling
            // is already active.
            if (roomInfoUpdateCoroutine == null)
            {
                roomInfoUpdateCoroutine = StartCoroutine(GetRoomsInfo());
            }
        }

        public override void OnExit(State newState)
        {
            base.OnExit(newState);
            // The view is deactivated only in the callback passed to Show, after the blurred
            // background is up.
            MainMenuView.BlurredBackground.Show(() => MainMenuView.gameObject.SetActive(false));
            if (roomInfoUpdateCoroutine != null)
            {
                StopCoroutine(roomInfoUpdateCoroutine);
                roomInfoUpdateCoroutine = null;
            }
        }

        private IEnumerator GetRoomsInfo()
        {
            while (true)
            {
                DebugOut.Log("Request room info");
                // Only sends the request; the answer comes back through
                // NetworkingPeerExtension.OnRoomInfoUpdate, which Init points at UpdateRoomsInfo.
                PhotonNetwork.networkingPeer.GetRoomsInfo();
                yield return new WaitForSeconds(10.0f);
            }
        }

        /// <summary>
        /// Parses comma-separated entries whose second and third colon-separated fields are a bet
        /// and a player count; the first field is ignored. For example, if Bets held 100 at index
        /// 1, the entry "x:100:5" sets counts[1] to 5. Entries that are too short, not numeric, or
        /// carry a bet not in Bets are skipped. Tables with no entry show 0, and a repeated bet
        /// keeps the last count. Null or empty info leaves the view unchanged.
        /// </summary>
        private void UpdateRoomsInfo(string info)
        {
            if (string.IsNullOrEmpty(info))
            {
                return;
            }
            var rooms = info.Split(',');
            var counts = new int[RoomDefaultParams.Bets.Length];
            for (int i = 0; i < rooms.Length; i++)
            {
                var details = rooms[i].Split(':');
                int bet;
                if (details.Length < 2 || !int.TryParse(details[1], out bet))
                {
                    continue;
                }
                int count;
                if (details.Length < 3 || !int.TryParse(details[2], out count))
                {
                    continue;
                }
                var tableIndex = Array.IndexOf(RoomDefaultParams.Bets, bet);
                if (tableIndex < 0)
                {
                    continue;
                }
                counts[tableIndex] = count;
            }
            MainMenuView.InitPlayersCount(counts);
        }

        public override void Init()
        {
            base.Init();
            // Requests a rewarded ad up front so OnGetCoinsPressed can show it.
            AdController.Instance.RequestRewarded();

            // Leaves any room still joined on arrival, so the joined-room logic starts from a
            // clean state.
            if (PhotonController.Instance.InRoom)
            {
                PhotonController.Instance.LeaveRoom();
            }

            MainMenuView.OnContinueGamePressed += OnContinueGamePressed;
            MainMenuView.OnFriendsGamePressed += OnFriendsGamePressed;
            MainMenuView.OnGetCoinsPressed += OnGetCoinsPressed;
            MainMenuView.OnLeaderboardPressed += OnLeaderboardPressed;
            MainMenuView.OnMultiplayerPressed += OnMultiplayerPressed;
            MainMenuView.OnNewGamePressed += OnNewGamePressed;
            MainMenuView.OnProfilePressed += OnProfilePressed;
            MainMenuView.OnRulesPressed += OnRulesPressed;
            MainMenuView.OnStorePressed += OnStorePressed;
            
            NetworkingPeerExtension.OnRoomInfoUpdate = UpdateRoomsInfo;
            // Continue is only usable when a saved game exists.
            if (StaticModel.SavedGame.Data == null)
            {
                MainMenuView.ContinueGameButton.interactable = false;
            }
            // StaticModel.Init runs before the Billing calls below use it.
            StaticModel.Init();
            StaticModel.Billing.LoadAvatarTexture(AvatarLoaded);
            // Draws the last known billing response right away, then subscribes so later updates
            // redraw the player view.
            Billing_OnInfoUpdate(StaticModel.Billing.LastResponse);
            StaticModel.Billing.OnInfoUpdate += Billing_OnInfoUpdate;
            StaticModel.Billing.LoginBilling();
            InitPhoton();
            MainMenuView.SoundToggle.isOn = MainMenuView.SoundEnabled;
            roomInfoUpdateCoroutine = StartCoroutine(GetRoomsInfo());
        }

        /// <summary>
        /// Disables the menu's canvas group for two seconds while the rewarded ad is requested, so
        /// presses in that window are ignored.
        /// </summary>
        IEnumerator BlockForTime()
        {
            MainMenuView.CanvasGroup.SetEnabled(false);
            yield return new WaitForSeconds(2.0f);
            MainMenuView.CanvasGroup.SetEnabled(true);
        }

        void Billing_OnInfoUpdate(AuthenticationProtocol.Response user)
        {
            // Each billing update rebuilds the player view and reloads the avatar, which
            // AvatarLoaded applies.
            MainMenuView.PlayerView.Init(Player.GetPlayerFromParams(user));
            StaticModel.Billing.LoadAvatarTexture(AvatarLoaded);
        }

        void AvatarLoaded(Texture2D avaTex, Sprite ava)
        {
            // A null sprite leaves the current avatar in place.
            if (ava == null)
            {
                return;
            }
            MainMenuView.PlayerView.SetAvatar(ava, string.Empty);
        }

        void InitPhoton()
        {
            PhotonController.Instance.Events.OnPhotonJoinRoomFailedEvent += PhotonComponent_OnPhotonJoinRoomFailedEvent;
            PhotonController.Instance.Events.OnPhotonCreateRoomFailedEvent += PhotonComponent_OnPhotonCreateRoomFailedEvent;
            PhotonController.Instance.Events.OnJoinedRoomEvent += PhotonComponent_OnJoinedRoomEvent;
            PhotonController.Instance.Events.OnPhotonRandomJoinFailedEvent += PhotonComponent_OnRandomJoinedFailed;
            PhotonController.Instance.Events.OnConnectedToMasterEvent += PhotonComponent_OnConnectedToMasterEvent;
            PhotonController.Instance.Events.OnDisconnectedFromPhotonEvent += OnDisconnectedFromPhoton;
            // Shows local player data until billing info replaces it.
            MainMenuView.PlayerView.Init(Player.GetLocalParams());
            // When not connected, connecting is started and OnConnectedToMasterEvent later joins
            // the lobby; when already connected, the lobby is joined directly.
            if (PhotonNetwork.connectionState != ConnectionState.Connected)
            {
                DebugOut.Log("TRYING TO CONNECT");
                PhotonNetwork.ConnectUsingSettings(Application.version);
            }
            else
            {
                DebugOut.Log("TRYING TO CONNECT TO LOBBY");
                PhotonNetwork.JoinLobby(PhotonController.Instance.DefaultLobby);
            }
        }

        void OnDisconnectedFromPhoton()
        {
            // A disconnect while an online start is pending is handled as a failed room creation,
            // which shows the error, clears the flag and unlocks the menu.
            if (startOnlineGame)
            {
                PhotonComponent_OnPhotonCreateRoomFailedEvent(null);
            }
        }

        public override void Dispose()
        {
            StaticModel.Billing.OnInfoUpdate -= Billing_OnInfoUpdate;

            NetworkingPeerExtension.OnRoomInfoUpdate = null;

            // Billing and room-info hooks are cleared first; the Photon unsubscriptions are
            // skipped when the controller no longer exists, so Instance is not touched then.
            if (PhotonController.UnsafeInstance == null)
            {
                return;
            }
            PhotonController.Instance.Events.OnPhotonJoinRoomFailedEvent -= PhotonComponent_OnPhotonJoinRoomFailedEvent;
            PhotonController.Instance.Events.OnPhotonCreateRoomFailedEvent -= PhotonComponent_OnPhotonCreateRoomFailedEvent;
            PhotonController.Instance.Events.OnJoinedRoomEvent -= PhotonComponent_OnJoinedRoomEvent;
            PhotonController.Instance.Events.OnPhotonRandomJoinFailedEvent -= PhotonComponent_OnRandomJoinedFailed;
            PhotonController.Instance.Events.OnConnectedToMasterEvent -= PhotonComponent_OnConnectedToMasterEvent;
            PhotonController.Instance.Events.OnDisconnectedFromPhotonEvent -= OnDisconnectedFromPhoton;

        }

        public void StartSingleGame()
        {
            // Stops reconnection and drops any room before loading the game scene for an offline
            // game.
            PhotonController.Instance.StopReconnecting();
            PhotonController.Instance.LeaveRoom();
            StartGame();
        }

        void PhotonComponent_OnConnectedToMasterEvent()
        {
            DebugOut.Log("JOINED MASTER SERVER");
            PhotonNetwork.JoinLobby(PhotonController.Instance.DefaultLobby);
        }

        public void StartOnlineGame(int theme = 0)
        {
            DebugOut.Log("Online theme: {0}", theme);
            GameParameters.Theme = theme;
            Player.ResetLocalPlayer();
            // theme indexes RoomDefaultParams.Bets, so it must be a valid table index; a balance
            // below that table's bet sends the player to the store instead.
            if (StaticModel.Billing.LastResponse.balance < RoomDefaultParams.Bets[theme])
            {
                GoToState(StoreState.StateName);
                return;
            }
            // Matchmaking needs the master server; on any other server the player gets an error
            // and is taken out of a room if one is joined.
            if(PhotonNetwork.Server != ServerConnection.MasterServer)
            {
                DebugOut.Log("WAIT FOR MASTER SERVER CONNECTION");
                NotificationState.ShowNotification(TextManager.GetString("*Connection error"), TextManager.GetString("*Unable to connect.##Try again later!"), TextManager.GetString("*OK"));
                if (PhotonNetwork.room != null)
                {
                    PhotonController.Instance.LeaveRoom();
                }
                return;
            }
            if (PhotonNetwork.connectionState != ConnectionState.Connected)
            {
                DebugOut.Log("*You are offline");
                PhotonNetwork.ConnectUsingSettings(Application.version);
                NotificationState.ShowNotification(TextManager.GetString("*Connection error"), TextManager.GetString("*Unable to connect.##Try again later!"), TextManager.GetString("*OK"));
                return;
            }
            // Everything after this point waits on Photon: the canvas stays disabled until a
            // failure handler re-enables it or the joined-room event loads the game.
            startOnlineGame = true;

            var success = PhotonController.Instance.JoinOrCreateRandomRoom();
            MainMenuView.CanvasGroup.SetEnabled(false);
            DebugOut.Log("JOIN {0}", success);
            if (!success)
            {
                DebugOut.Log("COULDN'T JOIN RANDOM");
            }
            
        }

        void PhotonComponent_OnRandomJoinedFailed(object[] obj)
        {
            if (!Active)
            {
                return;
            }
        }

        /// <summary>
        /// Handlers ignore events while this state is inactive. The create-failure and join-failure
        /// handlers do the same work: show the connection error, clear the pending flag and unlock
        /// the menu.
        /// </summary>
        void PhotonComponent_OnPhotonCreateRoomFailedEvent(object[] obj)
        {
            if(!Active)
            {
                return;
            }
            DebugOut.Log("COULDN'T CREATE RANDOM!");
            NotificationState.ShowNotification(TextManager.GetString("*Connection error"), TextManager.GetString("*Unable to connect.##Try again later!"), TextManager.GetString("*OK"));
            startOnlineGame = false;
            MainMenuView.CanvasGroup.SetEnabled(true);
        }

        void PhotonComponent_OnPhotonJoinRoomFailedEvent(object[] obj)
        {
            if(!Active)
            {
                return;
            }
            DebugOut.Log("COULDN'T JOIN!");
            NotificationState.ShowNotification(TextManager.GetString("*Connection error"), TextManager.GetString("*Unable to connect.##Try again later!"), TextManager.GetString("*OK"));
            startOnlineGame = false;
            MainMenuView.CanvasGroup.SetEnabled(true);
        }

        void PhotonComponent_OnJoinedRoomEvent()
        {
            if(!Active)
            {
                return;
            }
            DebugOut.Log("ON JOINED IN MAIN MENU");
            // A room joined without a pending online start is left at once instead of starting a
            // game.
            if (startOnlineGame)
            {
                StartGame();
            }
            else
            {
                PhotonController.Instance.LeaveRoom();
            }
        }

        private void StartGame()
        {
            ScreenManager.GoToScene(Scenes.GameScene);
        }

        private void OnStorePressed()
        {
            GoToState(StoreState.StateName);
        }

        private void OnSettingsPressed()
        {
            
        }

        private void OnRulesPressed()
        {
            GoToState(RulesState.StateName);
        }
       
        private void OnProfilePressed()
        {
            ScreenManager.GoToScene(Scenes.ProfileScene);
        }
        
        /// <summary>
        /// Clearing the saved data is the only step that differs from Continue, so the game scene
        /// starts with no saved game to resume.
        /// </summary>
        private void OnNewGamePressed()
        {
            PhotonController.Instance.StopReconnecting();
            PhotonController.Instance.LeaveRoom();
            StaticModel.SavedGame.Data = null;
            StartGame();
        }

        private void OnMultiplayerPressed(int table)
        {
            StartOnlineGame(table);
        }

        private void OnLeaderboardPressed()
        {
            ScreenManager.GoToScene(Scenes.LeaderboardScene);
        }

        private void OnGetCoinsPressed()
        {
            StartCoroutine(BlockForTime());
            AdController.Instance.ShowRewarded();
        }

        private void OnFriendsGamePressed()
        {
            // Friends games need a Facebook or VK login; otherwise a prompt offers to go to the
            // profile scene.
            if (!StaticModel.Facebook.LoggedIn && !StaticModel.VK.IsLoggedIn)
            {   
                NotificationState.ShowNotification(
                    TextManager.GetString("*Authorization"),
                    TextManager.GetString("*Login with social network first!"),
                    TextManager.GetString("*OK"),
                    TextManager.GetString("*Cancel"), 
                    () => ScreenManager.GoToScene(Scenes.ProfileScene),
                    null
                 );
            }
            else
            {
                ScreenManager.GoToScene(Scenes.FriendsScene);
            }
        }

        private void OnContinueGamePressed()
        {
            PhotonController.Instance.StopReconnecting();
            PhotonController.Instance.LeaveRoom();
            // Logs the saved game's serialized form, or an empty string when none exists, before
            // loading the game scene.
            DebugOut.Log("{0}", StaticModel.SavedGame.Data != null ? StaticModel.SavedGame.Data.Serialize() : string.Empty);
            StartGame();
        }

        public override void OnBackPressed()
        {
            // When a sub-menu is open, back returns to the main buttons and hides whichever
            // sub-menu is showing; only from the main buttons does it ask to quit.
            if (MainMenuView.MultiplayerButtons.IsShowing || MainMenuView.SingleplayerButtons.IsShowing)
            {
                MainMenuView.MainButtons.Show();
                if (MainMenuView.SingleplayerButtons.IsShowing)
                {
                    MainMenuView.SingleplayerButtons.Hide();
                }
                if (MainMenuView.MultiplayerButtons.IsShowing)
                {
                    MainMenuView.MultiplayerButtons.Hide();
                }
            }
            else
            {
                NotificationState.ShowNotification(
                    TextManager.GetString("*Exit"),
                    TextManager.GetString("*Do you really want to exit?"),
                    TextManager.GetString("*Yes"),
                    TextManager.GetString("*No"),
                    () => Application.Quit(),
                    null);
            }
        }
    }
}

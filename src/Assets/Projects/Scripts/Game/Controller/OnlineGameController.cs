/*
 * Links a local solitaire game to a Photon room so two players can race on the same deal. Init
 * subscribes to Photon and scene events and picks one of two outgoing modes: in detailed mode each
 * executed or reverted game command is serialized into a byte-array queue sent under key 1;
 * otherwise only cards entering or leaving the foundation are queued as single bytes under key 4.
 * Incoming events with code 10 are unpacked by key into score changes, the opponent's foundation,
 * the end of the game or a magic effect. Player property changes update coins, scores, finish
 * times and the winner. OnDestroy undoes the Photon subscriptions and runs on the first
 * active-scene change.
 */
using Solitaire;
using Solitaire.Game.Model;
using Solitaire.Network;
using Solitaire.Utilities;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace Solitaire.Game.Controller
{
    using Model.Commands;
    using Solitaire.Global.Model;
    using Solitaire.Global.View;
    using Solitaire.Network.Property;
    using View;

    public class OnlineGameController
    {
        private CommandSerializer       commandSerializer;
        private OnlineCommandQueue<byte>    foundationQueue;
        private OnlineCommandQueue<byte[]>  commandQueue;
		private OnlineReconnectEventSender	reconnectEventSender;

        private bool detailedServerInteraction;
        private GameState controller;
        /// <summary>
        /// Highest cache slice index accepted from key 205; it starts at -1 so slice 0 is accepted.
        /// </summary>
        private int	lastCacheSliceIndex = -1;
        /// <summary>
        /// Set from the local player's Coins property (100 or more); true until that property first
        /// arrives.
        /// </summary>
        private bool EnoughToBuyMagic = true;
        public Player   LocalPlayer { private set; get; }
        public Player   RivalPlayer { private set; get; }
        public event Action<int> OnRivalScoreChanged;
        public event Action<int> OnLocalScoreChanged;

        /// <summary>
        /// The setter also wires the current game's events through InitServerInteraction, so
        /// controller must already be assigned when it runs.
        /// </summary>
        public bool DetailedServerInteraction
        {
            get
            {
                return detailedServerInteraction;
            }
            private set
            {
                detailedServerInteraction = value;
                InitServerInteraction(controller.Game);
            }
        }
        public OnlineGameController(GameState controller, bool detailedServerInteraction)
        {
            Init(controller, detailedServerInteraction);
        }
        /// <summary>
        /// Reads the room's ServerInteraction property as a byte, and a value of 1 selects detailed
        /// mode. Room and player property keys are enum values formatted with "D", which gives
        /// their decimal number as a string.
        /// </summary>
        public OnlineGameController(GameState controller)
        {
			lastCacheSliceIndex	= -1;
			EnoughToBuyMagic = true;
            DebugOut.Log("Online room {0}", PhotonNetwork.room == null);
            Init(controller, (byte)PhotonNetwork.room.CustomProperties[Solitaire.Network.Property.Key.Room.ServerInteraction.ToString("D")] == (byte)1);
        }

        /// <summary>
        /// Sends a table holding key 0; on the receiving side, key 0 in OnEventCallHandler calls
        /// FinallyDoMagic.
        /// </summary>
        public void SendMagic()
        {
            var table = NetworkComponent.GetEventTable(new byte[] { 0 }, new object[] { 0 });
            NetworkComponent.SendGameEvent(table);
        }

        /// <summary>
        /// Returns game by room.
        /// </summary>
        public Model.Game GetGame()
        {
            // A stored layout of card id bytes takes priority over a seed. If the room has
            // neither, game stays null, InitServerInteraction ignores it, and null is returned.
            bool allowStackFromFoundation = (bool)PhotonNetwork.room.CustomProperties[Solitaire.Network.Property.Key.Room.AllowStackFromFoundation.ToString("D")];
            Model.Game game = null;
            if (PhotonNetwork.room.CustomProperties.ContainsKey(Solitaire.Network.Property.Key.Room.GameLayout.ToString("D")) &&
                PhotonNetwork.room.CustomProperties[Solitaire.Network.Property.Key.Room.GameLayout.ToString("D")] != null)
            {
                byte[] cards = (byte[])PhotonNetwork.room.CustomProperties[Solitaire.Network.Property.Key.Room.GameLayout.ToString("D")];
                var array = new Card[cards.Length];
                for (int i = 0; i < cards.Length; i++)
                    array[i] = Card.FromID(cards[i]);
                game = new Model.Game(array, allowStackFromFoundation);

            }
            else if (PhotonNetwork.room.CustomProperties.ContainsKey(Solitaire.Network.Property.Key.Room.GameSeed.ToString("D")) &&
                    PhotonNetwork.room.CustomProperties[Solitaire.Network.Property.Key.Room.GameSeed.ToString("D")] != null)
            {
                int seed = (int)PhotonNetwork.room.CustomProperties[Solitaire.Network.Property.Key.Room.GameSeed.ToString("D")];
                game = new Model.Game(new CardDistributionGenerator(seed), allowStackFromFoundation);
            }
            // Hooks the new game's events to the outgoing queue for the current mode.
            InitServerInteraction(game);
            return game;
        }
        /// <summary>
        /// The room's "C0" property holds a bet, and its position in RoomDefaultParams.Bets becomes
        /// the theme index. A bet not in that list gives -1, so the theme is left unchanged.
        /// </summary>
        private void InitTheme()
        {
            if (PhotonNetwork.room.CustomProperties.ContainsKey("C0") &&
                PhotonNetwork.room.CustomProperties["C0"] != null)
            {
                int bet = (int)PhotonNetwork.room.CustomProperties["C0"];
                int index = Array.IndexOf(RoomDefaultParams.Bets, bet);
                DebugOut.Log("ONLINE THEME {0}", index);
                if (index >= 0)
                {
                    GameParameters.Theme = index;
                    controller.GameView.SetTheme(index);
                }
            }
        }
        /// <summary>
        /// controller is assigned before the DetailedServerInteraction setter runs, because the
        /// setter reads controller.Game. Only the queue for the chosen mode is created and the
        /// other stays null, matching the handlers that InitServerInteraction wires.
        /// </summary>
        private void Init(GameState controller, bool detailedServerInteraction = false)
        {
			commandSerializer	= new CommandSerializer();
            this.controller = controller;
            DetailedServerInteraction = detailedServerInteraction;

            PhotonNetwork.OnEventCall 						+= OnEventCallHandler;
            PhotonController.Instance.Events.OnPhotonPlayerPropertiesChangedEvent 	+= OnPhotonPlayerPropertiesChangedEvent;
            PhotonController.Instance.Events.OnPhotonPlayerConnectedEvent 			+= OnPhotonPlayerConnectedEvent;
            PhotonController.Instance.Events.OnPhotonPlayerDisconnectedEvent 		+= OnPhotonPlayerDisconnectedEvent;
            PhotonController.Instance.Events.OnPhotonPlayerActivityChangedEvent 	+= OnPhotonPlayerActivityChangedEvent;
            PhotonController.Instance.Events.OnDisconnectedFromPhotonEvent   		+= OnDisconnectedFromPhotonEvent;
            PhotonController.Instance.Events.OnConnectedToPhotonEvent 				+= Instance_Events_OnConnectedToPhotonEvent;
            PhotonController.Instance.Events.OnJoinedRoomEvent  					+= OnJoinedRoomEvent;
            // A scene change triggers teardown through SceneManager_activeSceneChanged.
            SceneManager.activeSceneChanged 										+= SceneManager_activeSceneChanged;

            if (DetailedServerInteraction)
            {
                commandQueue = new OnlineCommandQueue<byte[]>(controller);
                commandQueue.OnSendCommands += SendCommandQueue;
            }
            else
            {
                foundationQueue = new OnlineCommandQueue<byte>(controller);
                foundationQueue.OnSendCommands += SendFoundationQueue;
            }
			
			lastCacheSliceIndex	= -1;
			reconnectEventSender	= new OnlineReconnectEventSender();

            LocalPlayer = Player.GetLocalParams();
            // When the room already has players, the rival is looked up now; later arrivals go
            // through OnPhotonPlayerConnectedEvent.
            if (PhotonNetwork.playerList.Length > 0)
            {
                InitRivalPlayer();
            }
            InitTheme();
            controller.GameView.MenuView.NetworkTimer.OnTimeUpdate += Controller_GameView_MenuView_NetworkTimer_OnTimeUpdate;
        }

        /// <summary>
        /// After a reconnect, if Photon has no room but the flag still says the player was in one,
        /// the match cannot resume: the flag is cleared and the menu scene loaded.
        /// </summary>
        private void Instance_Events_OnConnectedToPhotonEvent()
        {
            if (PhotonNetwork.room == null)
            {
                if (PhotonController.Instance.InRoom)
                {
                    PhotonController.Instance.InRoom = false;
                    ScreenManager.GoToScene(Data.Scenes.MenuScene);
                }
            }
        }

        /// <summary>
        /// The magic button is enabled only when the player can afford it and the network timer
        /// shows more than 5 seconds; once the game reaches End the button is no longer updated
        /// here.
        /// </summary>
        private void Controller_GameView_MenuView_NetworkTimer_OnTimeUpdate(ITimer obj)
        {
            if (controller.Game.CurrentState != Model.Game.State.End)
            {
                controller.GameView.MenuView.MagicButton.interactable = EnoughToBuyMagic && obj.TotalSeconds > 5;
            }
        }

        private void OnJoinedRoomEvent()
        {
            controller.GameView.MenuView.Player1View.StopLoading();
        }

        private void OnDisconnectedFromPhotonEvent()
        {
            controller.GameView.MenuView.Player1View.ShowLoading();
        }

        /// <summary>
        /// Activity changes map to Player2View for the rival and Player1View for the local player,
        /// showing a loading indicator while that player is inactive.
        /// </summary>
        private void OnPhotonPlayerActivityChangedEvent(PhotonPlayer player)
        {
            if (!player.IsLocal)
            {
                if (player.IsInactive)
                {
                    controller.GameView.MenuView.Player2View.ShowLoading();
                }
                else
                {
                    controller.GameView.MenuView.Player2View.StopLoading();
                }
            }
            else
            {
                if (player.IsInactive)
                {
                    controller.GameView.MenuView.Player1View.ShowLoading();
                }
                else
                {
                    controller.GameView.MenuView.Player1View.StopLoading();
                }
            }
        }

        /// <summary>
        /// A departed rival is flagged as gone and its score zeroed. If the game has already ended,
        /// the second player's panel is cleared by passing null.
        /// </summary>
        private void OnPhotonPlayerDisconnectedEvent(PhotonPlayer player)
        {
            if (!player.IsLocal)
            {
                if (RivalPlayer != null)
                {
                    RivalPlayer.HasLeft = true;
                    RivalPlayer.Score = 0;
                    if (controller.Game.CurrentState == Model.Game.State.End)
                    {
                        controller.GameView.MenuView.InitPlayer2(null);
                    }
                }
            }
            if(player.IsLocal)
            {
                controller.GameView.MenuView.Player1View.ShowLoading();
            }
        }
        private void OnPhotonPlayerConnectedEvent(PhotonPlayer player)
        {
            if (!player.IsLocal)
			{
                RivalPlayer = Player.GetPlayerFromParams(player);
                controller.GameView.MenuView.InitPlayer2(RivalPlayer);
            }
            else
            {
                controller.GameView.MenuView.Player1View.StopLoading();
            }
        }
        /// <summary>
        /// If several remote players are listed, the last one wins. If none is found, RivalPlayer
        /// keeps its current value, which may be null, and that is passed to InitPlayer2.
        /// </summary>
        private void InitRivalPlayer()
        {
            var players = PhotonNetwork.playerList;

            for (int i = 0; i < players.Length; ++i)
                if (!players[i].IsLocal)
                {
                    RivalPlayer = Player.GetPlayerFromParams(players[i]);
                }

            controller.GameView.MenuView.InitPlayer2(RivalPlayer);
        }
        /// <summary>
        /// Removes itself first, so teardown runs once, on the first active-scene change after
        /// construction.
        /// </summary>
        private void SceneManager_activeSceneChanged(Scene arg0, Scene arg1)
        {
            SceneManager.activeSceneChanged -= SceneManager_activeSceneChanged;
            OnDestroy();
        }
        /// <summary>
        /// PhotonController events are only unsubscribed when UnsafeInstance is not null; the
        /// PhotonNetwork handler and the reconnect sender are always released.
        /// </summary>
        public void OnDestroy()
        {
            PhotonNetwork.OnEventCall 						-= OnEventCallHandler;
            if (PhotonController.UnsafeInstance != null)
            {
                PhotonController.Instance.Events.OnPhotonPlayerPropertiesChangedEvent 	-= OnPhotonPlayerPropertiesChangedEvent;
                PhotonController.Instance.Events.OnPhotonPlayerConnectedEvent 			-= OnPhotonPlayerConnectedEvent;
                PhotonController.Instance.Events.OnPhotonPlayerDisconnectedEvent 		-= OnPhotonPlayerDisconnectedEvent;
                PhotonController.Instance.Events.OnPhotonPlayerActivityChangedEvent 	-= OnPhotonPlayerActivityChangedEvent;
                PhotonController.Instance.Events.OnDisconnectedFromPhotonEvent   		-= OnDisconnectedFromPhotonEvent;
                PhotonController.Instance.Events.OnJoinedRoomEvent              		-= OnJoinedRoomEvent;
                PhotonController.Instance.Events.OnConnectedToPhotonEvent 				-= Instance_Events_OnConnectedToPhotonEvent;
            }
            reconnectEventSender.Dispose();
        }

        /// <summary>
        /// Subscribes to one of two event sources: command execute and revert in detailed mode,
        /// otherwise foundation card added and returned. A null game is ignored.
        /// </summary>
        public void InitServerInteraction(Model.Game game)
        {
            if (game == null)
            {
                return;
            }
            if (DetailedServerInteraction)
            {
                game.OnCommandExecuted += Controller_Game_OnCommandExecuted;
                game.OnCommandReverted += Controller_Game_OnCommandReverted;
                return;
            }
            
            game.Foundation.OnCardAdded    += Controller_Game_Foundation_OnCardAdded;
            game.Foundation.OnCardReturned += Controller_Game_Foundation_OnCardReturned;
        }

        /// <summary>
        /// A card returned from the foundation is encoded as 52 plus its id, so it can be told
        /// apart from an added card, which is sent as its plain id.
        /// </summary>
        private void Controller_Game_Foundation_OnCardReturned(Card card)
        {
            DebugOut.Log("CARD RETURNED FROM FOUNDATION: {0}", card);
            foundationQueue.AddCommand((byte)(52 + card.GetID()));
        }

        private void Controller_Game_Foundation_OnCardAdded(Card card)
        {
            DebugOut.Log("CARD ADDED TO FOUNDATION: {0}", card);
            foundationQueue.AddCommand((byte)card.GetID());
        }

        /// <summary>
        /// An undo is queued as a one-byte array holding 0, without serializing the reverted
        /// command.
        /// </summary>
        private void Controller_Game_OnCommandReverted(IGameCommand command)
        {
            commandQueue.AddCommand(new byte[1]);
        }

        /// <summary>
        /// The command writes itself into commandSerializer through double dispatch, and
        /// LastCommand is read right away, before another command can overwrite it.
        /// </summary>
        private void Controller_Game_OnCommandExecuted(IGameCommand command)
        {
            command.DoubleDispatch(commandSerializer, CommandStatus.Executed);
            commandQueue.AddCommand(commandSerializer.LastCommand);
        }
        
        /// <summary>
        /// Only event code 10 is handled. Its content is a hashtable whose entries are processed
        /// one by one, in enumeration order.
        /// </summary>
        private void OnEventCallHandler(byte eventCode, object content, int senderId)
        {
            if (eventCode != 10)
            {
                return;
            }
            var table = (ExitGames.Client.Photon.Hashtable)content;
            if (table == null)
            {
                return;
            }
            foreach (System.Collections.DictionaryEntry entry in table)
            {
                byte key;
                // Keys arrive either as bytes or as numeric strings; any other key type is
                // skipped.
                if (entry.Key is byte)
                {
                    key = (byte)entry.Key;
                }
                else
                {
                    string keyText = entry.Key as string;
                    if (keyText == null)
                    {
                        continue;
                    }
                    // A string key that is not a number aborts the rest of the table, not just
                    // this entry.
                    if (!byte.TryParse(keyText, out key))
                    {
                        DebugOut.LogError("Unable to parse event code");
                        return;
                    }
                }
				DebugOut.Log("Got event: {0}, {1}", entry.Key, entry.Value);
				switch (key)
				{
                     // Key 205 carries a cache slice index. A slice not newer than the last one
                     // accepted drops the rest of the event, although entries enumerated before it
                     // have already been applied.
                     case 205:
						if (!(entry.Value is int))
							break;
						int newSliceIndex	= (int)entry.Value;
						if (newSliceIndex <= lastCacheSliceIndex)
							return;
						lastCacheSliceIndex = newSliceIndex;
					break;
					// The score arrives as a byte and is passed to the game.
					case 2:
                        if (!(entry.Value is byte))
                            break;
                        byte score = (byte)entry.Value;
                        controller.Game.ChangeScore(score);
					break;
                    // Opponent foundation changes arrive in the same byte encoding that
                    // SendFoundationQueue sends.
                    case 4:
                        byte[] foundationCards = entry.Value as byte[];
                        if (foundationCards != null)
                            GotFoundationQueue(foundationCards);
					break;
                    case 6:
                        controller.GoToOnlineEndState();
					break;
					case 0:
						controller.FinallyDoMagic();
					break;
				}
            }
        }
        private void SendFoundationQueue(byte[] cards)
        {
            SendQueue(4, cards);
        }
        private void SendCommandQueue(byte[][] commands)
        {
            SendQueue(1, commands);
        }
        /// <summary>
        /// Hands the batch to reconnectEventSender under eventKey: 4 for foundation bytes, 1 for
        /// serialized commands.
        /// </summary>
        private void SendQueue<T>(byte eventKey, T[] events)
        {
            DebugOut.Log("TIME TO SEND QUEUE, queue length: {0}", events.Length);
			reconnectEventSender.SendGameEvent(eventKey, events);
        }
        /// <summary>
        /// Decodes the foundation bytes: values below 52 add that card id to the opponent's
        /// foundation, 52 to 103 remove card id minus 52, and 104 or more are skipped. For example,
        /// 62 removes card 10.
        /// </summary>
        private void GotFoundationQueue(byte[] cards)
        {
            for (int i = 0; i < cards.Length; ++i)
            {
                if (cards[i] >= 104)
                {
                    continue;
                }
                bool isTaken = cards[i] >= 52;
                Card c = Card.FromID((byte)(isTaken ? cards[i] - 52 : cards[i]));
                if (isTaken)
                {
                    controller.GameView.OpponentsFoundationView.RemoveCard(c);
                }
                else
                {
                    controller.GameView.OpponentsFoundationView.AddCard(c);
                }
            }
        }
		/// <summary>
		/// Sent under key 6, which receivers handle by calling GoToOnlineEndState.
		/// </summary>
		public void SendEndGame()
		{
			reconnectEventSender.SendGameEvent((byte)6, 0);
		}
		/// <summary>
		/// Only entries with string keys and non-null values are read; each is matched against the
		/// player property keys and applied to the local or rival side.
		/// </summary>
		private void OnPhotonPlayerPropertiesChangedEvent(PhotonPlayer player, ExitGames.Client.Photon.Hashtable properties)
        {
            foreach (System.Collections.DictionaryEntry entry in properties)
            {
                if (entry.Key.GetType()==typeof(String) && entry.Value != null)
                {
                    // Parse avatar.
                    if ((string)entry.Key == Solitaire.Network.Property.Key.Player.Avatar.ToString("D") && player.IsLocal)
                    {
                        DebugOut.Log("Avatar {0}", (string)entry.Value);
                    }

                    // Parse money.
                    if ((string)entry.Key == Solitaire.Network.Property.Key.Player.Coins.ToString("D"))
                    {
                        if (player.IsLocal)
                        {
                            // Magic needs at least 100 coins; this flag feeds the timer check that
                            // enables the magic button.
                            EnoughToBuyMagic = (int)entry.Value >= 100;
                            if (controller.GameView.MenuView.Player1View.Coins != null)
                            {
                                controller.GameView.MenuView.Player1View.Coins.text = ((int)entry.Value).ToString();
                            }
                        }
                        else
                        {
                            if (controller.GameView.MenuView.Player2View.Coins != null)
                            {
                                controller.GameView.MenuView.Player2View.Coins.text = ((int)entry.Value).ToString();
                            }
                        }
                    }

                    if ((string)entry.Key == Solitaire.Network.Property.Key.Player.Score.ToString("D"))
                    {
                        if (!player.IsLocal)
                        {
                            DelegateExtension.SafeInvoke(OnRivalScoreChanged, (byte)entry.Value);
                            RivalPlayer.Score = (byte)entry.Value;
                        }
                        else if (player.IsLocal)
                        {
                            LocalPlayer.Score = (byte)entry.Value;
                            DelegateExtension.SafeInvoke(OnLocalScoreChanged, LocalPlayer.Score);
                        }
                    }
                    else if ((string)entry.Key == Solitaire.Network.Property.Key.Player.EndTime.ToString("D"))
                    {
                        // An end time of int.MaxValue is skipped, so no finish time or checkmark
                        // is set from it.
                        if ((int)entry.Value == int.MaxValue)
                        {
                            continue;
                        }
                        if (!player.IsLocal)
                        {
                            DebugOut.Log("RIVAL END TIME: {0}", (int)entry.Value);
                            RivalPlayer.FinishTime = (int)entry.Value;
                            controller.GameView.MenuView.Player2View.ShowCheckmark();
                        }
                        else
                        {
                            DebugOut.Log("LOCAL END TIME: {0}", (int)entry.Value);
                            LocalPlayer.FinishTime = (int)entry.Value;
                            controller.GameView.MenuView.Player1View.ShowCheckmark();
                        }
                    }
                    else if ((string)entry.Key == Solitaire.Network.Property.Key.Player.Winner.ToString("D"))
                    {
                        if (!player.IsLocal)
                        {
                            RivalPlayer.Winner = (bool)entry.Value;
                        }
                        else
                        {
                            LocalPlayer.Winner = (bool)entry.Value;
                        }
                    }
                }
            }
        }
    }
}

// Stand-in for Photon PUN's game server: a plain in-process server (lobby, rooms, properties, events, server time, custom operations, simulated opponents).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ExitGames.Client.Photon;
using Photon;
using Solitaire.Game.Controller;
using Solitaire.Game.Model;
using Solitaire.Network;
using Solitaire.Network.Property;
using UnityEngine;
using Object = UnityEngine.Object;
using PlayerKey = Solitaire.Network.Property.Key.Player;
using RoomKey = Solitaire.Network.Property.Key.Room;

public static class GameServer
{
    public static int StartDelay = 5000;
    public static int GameDuration = 300000;
    public static int OpponentDelay = 3000;
    public static byte ServerInteraction;
    public static readonly List<NetworkingPeerExtension.Friend> Friends = new List<NetworkingPeerExtension.Friend>();

    private static readonly Dictionary<string, int> Coins = new Dictionary<string, int>();
    private static readonly Stopwatch clock = Stopwatch.StartNew();
    private static readonly List<GameRoom> rooms = new List<GameRoom>();
    private static readonly Queue<Action> inbox = new Queue<Action>();
    private static readonly CommandSerializer serializer = new CommandSerializer();
    private static PhotonHandler handler;
    private static int connectionGeneration;
    private static int roomCount;

    internal static int Now
    {
        get { return (int)clock.ElapsedMilliseconds; }
    }

    public static void Reset()
    {
        rooms.ForEach(r => r.Actors.ForEach(Stop));
        rooms.Clear();
        inbox.Clear();
        Friends.Clear();
        Coins.Clear();
        connectionGeneration++;
        PhotonNetwork.connectionState = ConnectionState.Disconnected;
        PhotonNetwork.room = null;
        PhotonNetwork.player = new PhotonPlayer();
        PhotonNetwork.OnEventCall = null;
    }

    public static void OpenInvitationRoom(string roomName, string inviterName, int bet)
    {
        Enter(Open(roomName, false, new Hashtable { { "C0", bet } }), Bot("inviter:" + roomName, inviterName, string.Empty));
    }

    public static void BotLeaves(string roomName)
    {
        var room = rooms.Find(r => r.View.Name == roomName);
        if (room != null)
        {
            room.Actors.Where(a => a.Bot).ToList().ForEach(a => Remove(room, a));
        }
    }

    public static void DropConnection()
    {
        if (PhotonNetwork.connectionState != ConnectionState.Connected)
        {
            return;
        }
        connectionGeneration++;
        PhotonNetwork.connectionState = ConnectionState.Disconnected;
        Post(() =>
        {
            Deliver(b => b.OnConnectionFail(DisconnectCause.DisconnectByServerTimeout));
            Deliver(b => b.OnDisconnectedFromPhoton());
        });
    }

    internal static bool Connect(bool rejoin)
    {
        if (PhotonNetwork.connectionState != ConnectionState.Disconnected)
        {
            return false;
        }
        PhotonNetwork.connectionState = ConnectionState.Connecting;
        var room = ClientRoom();
        if (room != null && !rejoin)
        {
            Remove(room, Local(room));
            room = null;
        }
        Post(() =>
        {
            PhotonNetwork.connectionState = ConnectionState.Connected;
            PhotonNetwork.Server = room != null ? ServerConnection.GameServer : ServerConnection.MasterServer;
            PhotonNetwork.room = room != null ? room.View : null;
            Deliver(b => b.OnConnectedToPhoton());
            if (room == null)
            {
                Deliver(b => b.OnConnectedToMaster());
            }
        });
        if (room != null)
        {
            Show(room);
        }
        return true;
    }

    internal static bool CreateRoom(RoomOptions options)
    {
        if (!Ready())
        {
            return false;
        }
        string name = "room" + (++roomCount);
        var room = Open(name, options.IsVisible, options.CustomRoomProperties);
        if (options.IsVisible)
        {
            room.Pending = Bot("bot:" + name, "Opponent", string.Empty);
            room.PendingAt = Now + OpponentDelay;
        }
        Enter(room, Human());
        return true;
    }

    internal static bool JoinRandomRoom(Hashtable expected, byte maxPlayers)
    {
        if (!Ready())
        {
            return false;
        }
        var room = rooms.Find(r => r.View.IsVisible && r.Start == 0 && r.Actors.Count < maxPlayers && expected.All(e => Equals(r.Props[e.Key], e.Value)));
        if (room == null)
        {
            Post(() => Deliver(b => b.OnPhotonRandomJoinFailed(new object[] { (short)32760, "No match found" })));
        }
        else
        {
            Enter(room, Human());
        }
        return true;
    }

    internal static bool JoinRoom(string name)
    {
        if (!Ready())
        {
            return false;
        }
        var room = rooms.Find(r => r.View.Name == name);
        // A room counts as full at two players, whatever its options say, whereas Photon checks
        // the room's own maximum player count.
        if (room == null || room.Start != 0 || room.Actors.Count >= 2)
        {
            Post(() => Deliver(b => b.OnPhotonJoinRoomFailed(new object[] { (short)32758, "Game does not exist" })));
        }
        else
        {
            Enter(room, Human());
        }
        return true;
    }

    internal static bool LeaveRoom()
    {
        var room = ClientRoom();
        PhotonNetwork.room = null;
        if (room == null)
        {
            return false;
        }
        Remove(room, Local(room));
        if (PhotonNetwork.connectionState == ConnectionState.Connected)
        {
            // PUN also calls OnLeftRoom once the client has left a room; this stub only reports
            // the return to the master server.
            Post(() =>
            {
                PhotonNetwork.Server = ServerConnection.MasterServer;
                Deliver(b => b.OnConnectedToMaster());
            });
        }
        return true;
    }

    internal static void SetPlayerProperties(Hashtable changes)
    {
        var room = ClientRoom();
        if (room != null && PhotonNetwork.inRoom)
        {
            SetProperties(room, Local(room), changes.Copy());
        }
    }

    internal static bool RaiseEvent(byte code, Hashtable content)
    {
        var room = ClientRoom();
        var data = content == null ? null : content[(byte)1] as Hashtable;
        // Photon relays a raised event to the other players in the room, but this stub forwards
        // none. It only acts on game events whose content holds a table under key 1, and returns
        // true for every other event while in a room.
        if (room == null || data == null || code != (byte)GameEvent.Game)
        {
            return room != null;
        }
        var actor = Local(room);
        object number = data["5"];
        if (room.End == 0 || room.Closed || actor.Ended || (number is int && (int)number <= actor.LastEvent))
        {
            return true;
        }
        if (data["4"] is byte[])
        {
            FoundationCards(room, actor, (byte[])data["4"]);
        }
        if (data["1"] is byte[][] && actor.Game != null)
        {
            Replay(actor.Game, (byte[][])data["1"]);
        }
        if (data.ContainsKey("0"))
        {
            Magic(room, actor);
        }
        if (data.ContainsKey("6"))
        {
            End(room, actor);
        }
        if (number is int)
        {
            actor.LastEvent = (int)number;
            SetProperty(room, actor, PlayerKey.LastEventNumber, actor.LastEvent);
        }
        return true;
    }

    internal static bool Operation(byte code, Dictionary<byte, object> parameters)
    {
        if (PhotonNetwork.connectionState != ConnectionState.Connected)
        {
            return false;
        }
        short operation = (short)parameters[(byte)OperationParameters.Code];
        var data = (Hashtable)parameters[(byte)OperationParameters.Data];
        string message = null;
        if (operation == LoadBalancingPeerExtension.RoomsInfoCode)
        {
            message = string.Join(",", RoomDefaultParams.Bets.Select(bet =>
                string.Format("table{0}:{0}:{1}", bet, rooms.Where(r => Equals(r.Props["C0"], bet)).Sum(r => r.Actors.Count))));
        }
        else if (operation == LoadBalancingPeerExtension.FriendRequestCode)
        {
            message = JsonUtility.ToJson(new FriendList { friends_online = Friends.ToArray() });
        }
        else if (operation == LoadBalancingPeerExtension.FriendInviteCode)
        {
            Invite((int)data[(byte)OperationDataParameters.OperationId]);
        }
        var result = new Hashtable
        {
            { (byte)OperationDataParameters.OperationSuccess, message != null },
            { (byte)OperationDataParameters.OperationResponseMessage, message }
        };
        var response = new OperationResponse
        {
            OperationCode = code,
            Parameters = new Dictionary<byte, object> { { (byte)OperationParameters.Code, operation }, { (byte)OperationParameters.Data, result } }
        };
        Post(() => PhotonNetwork.networkingPeer.OnOperationResponse(response));
        return true;
    }

    private static void Tick()
    {
        foreach (var room in rooms.ToArray())
        {
            if (room.Pending != null && Now >= room.PendingAt)
            {
                var bot = room.Pending;
                room.Pending = null;
                if (room.Start == 0 && room.Actors.Count < 2)
                {
                    Enter(room, bot);
                }
            }
            if (room.Start != 0 && room.End == 0 && Now >= room.Start)
            {
                Begin(room);
            }
            else if (room.End != 0 && !room.Closed && Now >= room.End)
            {
                Close(room);
            }
        }
        for (int n = inbox.Count; n > 0; n--)
        {
            inbox.Dequeue()();
        }
    }

    private static bool Ready()
    {
        return PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.room == null;
    }

    private static GameRoom ClientRoom()
    {
        return rooms.Find(r => r.View == PhotonNetwork.room && Local(r) != null);
    }

    private static Actor Local(GameRoom room)
    {
        return room.Actors.Find(a => a.View.IsLocal);
    }

    private static string Key(Enum key)
    {
        return key.ToString("D");
    }

    private static Actor Human()
    {
        PhotonNetwork.player.UserId = PhotonNetwork.AuthValues != null ? PhotonNetwork.AuthValues.UserId : string.Empty;
        return new Actor { View = PhotonNetwork.player, Props = PhotonNetwork.player.CustomProperties.Copy() };
    }

    private static Actor Bot(string id, string name, string avatar)
    {
        var props = new Hashtable { { Key(PlayerKey.Avatar), avatar } };
        return new Actor { View = new PhotonPlayer { NickName = name, UserId = id }, Props = props, Bot = true };
    }

    private static GameRoom Open(string name, bool visible, Hashtable properties)
    {
        var room = new GameRoom();
        room.View.Name = name;
        room.View.IsVisible = visible;
        if (properties != null)
        {
            room.Props.Merge(properties);
        }
        room.Props[Key(RoomKey.GameSeed)] = new System.Random().Next();
        room.Props[Key(RoomKey.AllowStackFromFoundation)] = true;
        room.Props[Key(RoomKey.ServerInteraction)] = ServerInteraction;
        rooms.Add(room);
        return room;
    }

    private static void Enter(GameRoom room, Actor actor)
    {
        int coins;
        if (!Coins.TryGetValue(actor.View.UserId, out coins))
        {
            Coins[actor.View.UserId] = coins = 1000;
        }
        actor.Props[Key(PlayerKey.Coins)] = coins;
        room.Actors.Add(actor);
        if (actor.Bot)
        {
            var props = actor.Props.Copy();
            ToClient(room, () =>
            {
                actor.View.CustomProperties = props;
                room.View.Players.Add(actor.View);
                Deliver(b => b.OnPhotonPlayerConnected(actor.View));
            });
        }
        else
        {
            Show(room);
        }
        if (room.Actors.Count == 2 && room.Start == 0)
        {
            room.Start = Now + StartDelay;
            SetProperty(room, null, RoomKey.GameStartTime, room.Start);
        }
    }

    private static void Show(GameRoom room)
    {
        var props = room.Props.Copy();
        var players = room.Actors.Select(a => Tuple.Create(a.View, a.Props.Copy())).ToList();
        Post(() =>
        {
            PhotonNetwork.Server = ServerConnection.GameServer;
            PhotonNetwork.room = room.View;
            room.View.CustomProperties = props;
            room.View.Players.Clear();
            foreach (var player in players)
            {
                player.Item1.CustomProperties = player.Item2;
                room.View.Players.Add(player.Item1);
            }
            Deliver(b => b.OnJoinedRoom());
        });
    }

    private static void Remove(GameRoom room, Actor actor)
    {
        room.Actors.Remove(actor);
        Stop(actor);
        if (actor.Bot)
        {
            ToClient(room, () =>
            {
                room.View.Players.Remove(actor.View);
                Deliver(b => b.OnPhotonPlayerDisconnected(actor.View));
            });
        }
        else if (room.Actors.All(a => a.Bot))
        {
            room.Actors.ForEach(Stop);
            rooms.Remove(room);
            return;
        }
        if (room.Start != 0 && room.End == 0)
        {
            room.Start = 0;
            SetProperty(room, null, RoomKey.GameStartTime, 0);
        }
    }

    private static void Begin(GameRoom room)
    {
        room.End = Now + GameDuration;
        SetProperty(room, null, RoomKey.GameEndTime, room.End);
        bool detailed = (byte)room.Props[Key(RoomKey.ServerInteraction)] == 1;
        foreach (var actor in room.Actors.Where(a => a.Bot || detailed))
        {
            actor.Game = new Game(new CardDistributionGenerator((int)room.Props[Key(RoomKey.GameSeed)]), (bool)room.Props[Key(RoomKey.AllowStackFromFoundation)]);
            actor.Game.Foundation.OnCardAdded += card => FoundationCards(room, actor, new[] { card.GetID() });
            actor.Game.Foundation.OnCardReturned += card => FoundationCards(room, actor, new[] { (byte)(52 + card.GetID()) });
            actor.Game.Start();
            if (actor.Bot)
            {
                var host = new GameObject(actor.View.NickName);
                Object.DontDestroyOnLoad(host);
                actor.Host = host.AddComponent<BotHost>();
                new BotPlayer(actor.Game, actor.Host).StartGame();
            }
        }
    }

    private static void Replay(Game game, byte[][] commands)
    {
        foreach (var bytes in commands)
        {
            var command = serializer.CommandFromBytes(bytes);
            if (command != null)
            {
                game.ExecuteCommand(command);
            }
            else if (bytes.Length == 1 && bytes[0] == 0)
            {
                game.UndoCommand();
            }
        }
    }

    private static void FoundationCards(GameRoom room, Actor actor, byte[] cards)
    {
        if (room.Closed || actor.Ended)
        {
            return;
        }
        actor.Score += cards.Sum(card => card < 52 ? 1 : card < 104 ? -1 : 0);
        SetProperty(room, actor, PlayerKey.Score, (byte)actor.Score);
        foreach (var other in room.Actors.Where(a => a != actor))
        {
            Send(room, other, new Hashtable { { "4", cards } });
        }
        if (actor.Score == 52)
        {
            SetProperty(room, actor, PlayerKey.Winner, true);
            End(room, actor);
        }
    }

    private static void Magic(GameRoom room, Actor actor)
    {
        int coins = Coins[actor.View.UserId];
        if (coins >= 100)
        {
            Coins[actor.View.UserId] = coins - 100;
            SetProperty(room, actor, PlayerKey.Coins, coins - 100);
            Send(room, actor, new Hashtable { { (byte)0, 0 } });
        }
    }

    private static void End(GameRoom room, Actor actor)
    {
        if (actor.Ended)
        {
            return;
        }
        actor.Ended = true;
        Stop(actor);
        SetProperty(room, actor, PlayerKey.EndTime, Now);
        Send(room, actor, new Hashtable { { (byte)6, 0 } });
        if (room.Actors.All(a => a.Bot || a.Ended))
        {
            Close(room);
        }
    }

    private static void Close(GameRoom room)
    {
        room.Closed = true;
        foreach (var actor in room.Actors.Where(a => !a.Ended))
        {
            actor.Ended = true;
            Stop(actor);
            Send(room, actor, new Hashtable { { (byte)6, 0 } });
        }
    }

    private static void Stop(Actor actor)
    {
        if (actor.Host != null)
        {
            Object.Destroy(actor.Host.gameObject);
        }
    }

    private static void Invite(int friendId)
    {
        var friend = Friends.Find(f => f.id == friendId);
        var room = ClientRoom();
        if (friend != null && room != null)
        {
            room.Pending = Bot(friend.id.ToString(), friend.username, friend.avatar);
            room.PendingAt = Now + OpponentDelay;
        }
    }

    private static void Send(GameRoom room, Actor to, Hashtable table)
    {
        if (to.Bot)
        {
            return;
        }
        var content = new Hashtable { { (byte)205, to.Slice++ } };
        content.Merge(table);
        ToClient(room, () =>
        {
            if (PhotonNetwork.OnEventCall != null)
            {
                PhotonNetwork.OnEventCall(10, content, 0);
            }
        });
    }

    private static void SetProperty(GameRoom room, Actor actor, Enum key, object value)
    {
        SetProperties(room, actor, new Hashtable { { Key(key), value } });
    }

    private static void SetProperties(GameRoom room, Actor actor, Hashtable changes)
    {
        (actor == null ? room.Props : actor.Props).Merge(changes);
        ToClient(room, () =>
        {
            if (actor == null)
            {
                room.View.CustomProperties.Merge(changes);
                Deliver(b => b.OnPhotonCustomRoomPropertiesChanged(changes));
            }
            else
            {
                actor.View.CustomProperties.Merge(changes);
                Deliver(b => b.OnPhotonPlayerPropertiesChanged(new object[] { actor.View, changes }));
            }
        });
    }

    private static void ToClient(GameRoom room, Action action)
    {
        if (PhotonNetwork.connectionState == ConnectionState.Connected)
        {
            Post(() =>
            {
                if (PhotonNetwork.room == room.View)
                {
                    action();
                }
            });
        }
    }

    private static void Post(Action action)
    {
        if (handler == null)
        {
            var host = new GameObject("PhotonHandler");
            Object.DontDestroyOnLoad(host);
            handler = host.AddComponent<PhotonHandler>();
        }
        int sent = connectionGeneration;
        inbox.Enqueue(() =>
        {
            if (sent == connectionGeneration)
            {
                action();
            }
        });
    }

    private static void Deliver(Action<PunBehaviour> callback)
    {
        // Only active, enabled PunBehaviour objects get callbacks here, while PUN classic invokes
        // these callback methods by name on any MonoBehaviour that declares them.
        foreach (var behaviour in Object.FindObjectsOfType<PunBehaviour>())
        {
            if (behaviour.isActiveAndEnabled)
            {
                callback(behaviour);
            }
        }
    }

    private class GameRoom
    {
        public readonly Room View = new Room();
        public readonly Hashtable Props = new Hashtable();
        public readonly List<Actor> Actors = new List<Actor>();
        public Actor Pending;
        public int PendingAt;
        public int Start;
        public int End;
        public bool Closed;
    }

    private class Actor
    {
        public PhotonPlayer View;
        public Hashtable Props;
        public bool Bot;
        public bool Ended;
        public int Score;
        public int LastEvent = -1;
        public int Slice;
        public Game Game;
        public BotHost Host;
    }

    [Serializable]
    private class FriendList
    {
        public NetworkingPeerExtension.Friend[] friends_online;
    }

    private class PhotonHandler : MonoBehaviour
    {
        private void Update()
        {
            Tick();
        }
    }

    private class BotHost : MonoBehaviour
    {
    }
}

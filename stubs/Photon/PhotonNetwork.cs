// Stand-in for Photon PUN's PhotonNetwork: the client's view of the connection, sending each request to the in-process GameServer.
using ExitGames.Client.Photon;

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    public static EventCallback OnEventCall;

    internal static NetworkingPeer networkingPeer = new NetworkingPeer();

    public static ConnectionState connectionState { get; internal set; }

    public static ServerConnection Server { get; internal set; }

    public static Room room { get; internal set; }

    public static PhotonPlayer player { get; internal set; } = new PhotonPlayer();

    public static AuthenticationValues AuthValues { get; set; }

    public static bool inRoom
    {
        get { return room != null && connectionState == ConnectionState.Connected; }
    }

    public static PhotonPlayer[] playerList
    {
        get { return room != null ? room.Players.ToArray() : new[] { player }; }
    }

    public static int ServerTimestamp
    {
        get { return GameServer.Now; }
    }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        return GameServer.Connect(false);
    }

    public static bool ReconnectAndRejoin()
    {
        return GameServer.Connect(true);
    }

    public static bool JoinLobby(TypedLobby typedLobby)
    {
        return connectionState == ConnectionState.Connected;
    }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        return GameServer.JoinRandomRoom(expectedCustomRoomProperties, expectedMaxPlayers);
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        // The room name and the lobby are ignored here, unlike PUN, which creates the room under
        // the given name.
        return GameServer.CreateRoom(roomOptions);
    }

    public static bool JoinRoom(string roomName)
    {
        return GameServer.JoinRoom(roomName);
    }

    public static bool LeaveRoom()
    {
        return GameServer.LeaveRoom();
    }

    public static void SetPlayerCustomProperties(Hashtable customProperties)
    {
        player.CustomProperties.Merge(customProperties);
        GameServer.SetPlayerProperties(customProperties);
    }

    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        // Reliability and send options are ignored here, and content that is not a Hashtable is
        // passed on as null, unlike PUN.
        return inRoom && GameServer.RaiseEvent(eventCode, eventContent as Hashtable);
    }

    public static void FetchServerTimestamp()
    {
    }
}

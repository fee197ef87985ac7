// Stand-in for Photon PUN (client types): plain data classes and callbacks as the game's scripts use them.
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }
            set { base[key] = value; }
        }

        public new IEnumerator<System.Collections.DictionaryEntry> GetEnumerator()
        {
            foreach (var pair in (Dictionary<object, object>)this)
            {
                yield return new System.Collections.DictionaryEntry(pair.Key, pair.Value);
            }
        }

        internal Hashtable Copy()
        {
            var copy = new Hashtable();
            copy.Merge(this);
            return copy;
        }

        internal void Merge(Hashtable changes)
        {
            foreach (System.Collections.DictionaryEntry entry in changes)
            {
                this[entry.Key] = entry.Value;
            }
        }
    }

    public class OperationResponse
    {
        public byte OperationCode;
        public Dictionary<byte, object> Parameters;
    }
}

namespace Photon
{
    public class PunBehaviour : UnityEngine.MonoBehaviour
    {
        public virtual void OnConnectedToPhoton() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer) { }
        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
        public virtual void OnLobbyStatisticsUpdate() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnReceivedRoomListUpdate() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
    }
}

public enum ConnectionState { Disconnected, Connecting, Connected }

public enum ServerConnection { MasterServer, GameServer }

public enum DisconnectCause { DisconnectByServerTimeout }

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

public class AuthenticationValues
{
    public AuthenticationValues(string userId)
    {
        UserId = userId;
    }

    public string UserId { get; private set; }
}

public class PhotonPlayer
{
    public string NickName { get; set; }
    public string UserId { get; internal set; }
    /// <summary>
    /// Never set in this stub, so it stays false, unlike PUN, where a player who has dropped but
    /// may rejoin shows as inactive.
    /// </summary>
    public bool IsInactive { get; }
    public bool IsLocal { get { return this == PhotonNetwork.player; } }
    public Hashtable CustomProperties { get; internal set; } = new Hashtable();
}

public class Room
{
    internal readonly List<PhotonPlayer> Players = new List<PhotonPlayer>();
    public string Name { get; internal set; }
    public bool IsVisible { get; internal set; }
    public Hashtable CustomProperties { get; internal set; } = new Hashtable();
    public int PlayerCount { get { return Players.Count; } }
}

public class RoomOptions
{
    public bool IsVisible = true;
    public Hashtable CustomRoomProperties;
}

public class RaiseEventOptions
{
    public int[] TargetActors;
    public bool Encrypt;
}

internal class LoadBalancingPeer
{
    public bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable)
    {
        // Reliability is ignored here, and the operation goes straight to GameServer in this
        // process instead of to a Photon server.
        return GameServer.Operation(customOpCode, customOpParameters);
    }
}

internal class NetworkingPeer : LoadBalancingPeer
{
    internal void OnOperationResponse(OperationResponse operationResponse)
    {
        this.ExtraOnOperationResponse(operationResponse);
    }
}

/*
 * Relays Photon callbacks to C# events and offers static helpers for the hashtables sent over
 * Photon. Each callback override forwards its arguments unchanged to the event of the same name
 * through SafeInvoke. Byte keys become strings through ToString, so key 5 is stored as "5". The
 * writers and GetProperty use that same form. GetPlayerProperty reaches it through the enum's "D"
 * format. Game events wrap a keyed table inside an outer table and raise it as a reliable,
 * encrypted event.
 */
using System;
using ExitGames.Client.Photon;
using Solitaire.Network.Property.Key;
using UnityEngine;

namespace Solitaire.Network
{
	public class NetworkComponent : Photon.PunBehaviour
	{
		#region Events

		public event Action OnConnectedToPhotonEvent;

		public event Action OnConnectedToMasterEvent;

		public event Action OnDisconnectedFromPhotonEvent;

		public event Action<DisconnectCause> OnFailedToConnectToPhotonEvent;

		public event Action<DisconnectCause> OnConnectionFailEvent;

		public event Action<PhotonPlayer, Hashtable> OnPhotonPlayerPropertiesChangedEvent;

		public event Action OnLobbyStatisticsUpdateEvent;

		public event Action OnJoinedLobbyEvent;

		public event Action OnLeftLobbyEvent;

		public event Action OnReceivedRoomListUpdateEvent;

		public event Action OnCreatedRoomEvent;

		public event Action OnJoinedRoomEvent;

		public event Action OnLeftRoomEvent;

		public event Action<Hashtable> OnPhotonCustomRoomPropertiesChangedEvent;

		public event Action<PhotonPlayer> OnPhotonPlayerConnectedEvent;

		public event Action<PhotonPlayer> OnPhotonPlayerDisconnectedEvent;

		public event Action<PhotonPlayer> OnPhotonPlayerActivityChangedEvent;

		public event Action<object[]> OnPhotonCreateRoomFailedEvent;

		public event Action<object[]> OnPhotonJoinRoomFailedEvent;

		public event Action<object[]> OnPhotonRandomJoinFailedEvent;

		#endregion

		#region Callbacks

		public override void OnConnectedToPhoton()
		{
			OnConnectedToPhotonEvent.SafeInvoke();
		}

		public override void OnConnectedToMaster()
		{
			OnConnectedToMasterEvent.SafeInvoke();
		}

		public override void OnDisconnectedFromPhoton()
		{
			OnDisconnectedFromPhotonEvent.SafeInvoke();
		}

		public override void OnFailedToConnectToPhoton(DisconnectCause cause)
		{
			OnFailedToConnectToPhotonEvent.SafeInvoke(cause);
		}

		public override void OnConnectionFail(DisconnectCause cause)
		{
			OnConnectionFailEvent.SafeInvoke(cause);
		}

		public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
		{
			OnPhotonRandomJoinFailedEvent.SafeInvoke(codeAndMsg);
		}

		public override void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer)
		{
			OnPhotonPlayerActivityChangedEvent.SafeInvoke(otherPlayer);
		}

		public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
		{
			// Expects element 0 to be the player and element 1 the changed properties; any other
			// types make the casts throw InvalidCastException.
			PhotonPlayer player = (PhotonPlayer)playerAndUpdatedProps[0];
			Hashtable props = (Hashtable)playerAndUpdatedProps[1];

			OnPhotonPlayerPropertiesChangedEvent.SafeInvoke(player, props);
		}

		public override void OnLobbyStatisticsUpdate()
		{
			OnLobbyStatisticsUpdateEvent.SafeInvoke();
		}

		public override void OnJoinedLobby()
		{
			OnJoinedLobbyEvent.SafeInvoke();
		}

		public override void OnLeftLobby()
		{
			OnLeftLobbyEvent.SafeInvoke();
		}

		public override void OnReceivedRoomListUpdate()
		{
			OnReceivedRoomListUpdateEvent.SafeInvoke();
		}

		public override void OnCreatedRoom()
		{
			OnCreatedRoomEvent.SafeInvoke();
		}

		public override void OnJoinedRoom()
		{
			OnJoinedRoomEvent.SafeInvoke();
		}

		public override void OnLeftRoom()
		{
			OnLeftRoomEvent.SafeInvoke();
		}

		public override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
		{
			OnPhotonCustomRoomPropertiesChangedEvent.SafeInvoke(propertiesThatChanged);
		}

		public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
		{
			OnPhotonPlayerConnectedEvent.SafeInvoke(newPlayer);
		}

		public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
		{
			OnPhotonPlayerDisconnectedEvent.SafeInvoke(otherPlayer);
		}

		public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
		{
			OnPhotonCreateRoomFailedEvent.SafeInvoke(codeAndMsg);
		}

		public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
		{
			OnPhotonJoinRoomFailedEvent.SafeInvoke(codeAndMsg);
		}
		#endregion

		public static Hashtable GetFormatTableFromArrays(byte[] keys, object[] values)
        {
			Hashtable table = new Hashtable();
			// Pairs keys and values by position: values must be at least as long as keys, extra
			// values are ignored, and a repeated key makes Add throw.
			for (int i = 0; i < keys.Length; i++)
            {
				table.Add(keys[i].ToString(), values[i]);
            }
			return table;
        }

		public static Hashtable GetFormatTable(byte[] keys, params object[] values)
		{
			return GetFormatTableFromArrays(keys, values);
		}

		public static Hashtable GetEventTableFromArrays(byte[] keys, object[] values)
		{
			// The keyed table sits under byte key 1, next to a fixed byte pair under key 0.
			return new Hashtable { { (byte)0, (byte)10 }, { (byte)1, GetFormatTable(keys, values) } };
		}

		public static Hashtable GetEventTable(byte[] keys, params object[] values)
		{
			return GetEventTableFromArrays(keys, values);
		}


		/// <summary>
		/// Keys are used as given here, not converted, so these tables can't be read back with the
		/// byte-key helpers.
		/// </summary>
		public static Hashtable GetFormatTable(string[] keys, params object[] values)
		{
			Hashtable table = new Hashtable();
			for (int i = 0; i < keys.Length; i++)
			{
				table.Add(keys[i], values[i]);
			}
			return table;
		}

		public static T GetPlayerProperty<T>(Player key, PhotonPlayer player)
        {
			Hashtable table = player.CustomProperties;
			// "D" gives the enum's decimal value, so a member with value 3 looks up "3", the same
			// string a byte key of 3 produces.
			if(table.ContainsKey(key.ToString("D")))
            {
				return (T)table[key.ToString("D")];
            }
			else
            {
				return default(T);
            }
        }

		/// <summary>
		/// Every key maps to null, which Photon treats as removing that custom property.
		/// </summary>
		public static Hashtable GetRemoveFormatTable(byte[] keys)
		{
			Hashtable table = new Hashtable();
			for (int i = 0; i < keys.Length; i++)
			{
				table.Add(keys[i].ToString(), null);
			}
			return table;
		}

		public static bool GetProperty<T>(Hashtable properties, byte key, out T value)
		{
			object val = null;
			properties.TryGetValue(key.ToString(), out val);

			// A missing key, a null value or a value of another type all return false with value
			// set to default.
			var valid = val != null && val is T;
			value = valid ? (T)val : default(T);

			return valid;
		}


		public static bool SendGameEvent<T>(byte eventKey, T val)
		{
			// Sending key 7 with value 42 builds {0: 10, 1: {"7": 42}} and raises it.
			return SendGameEvent(GetEventTable(new byte[] { eventKey }, new object[] { val }));
		}

		public static bool SendGameEvent(Hashtable table)
		{
			RaiseEventOptions options = new RaiseEventOptions();
			options.TargetActors = new int[1];
			options.Encrypt = true;
			PhotonNetwork.FetchServerTimestamp();
			// The true argument sends the event reliably under the GameEvent.Game code.
			return PhotonNetwork.RaiseEvent((byte)GameEvent.Game, table, true, options);
		}

		/// <summary>
		/// Unlike GetProperty, the key is looked up as given, and a stored value of the wrong type
		/// makes the cast throw instead of returning default.
		/// </summary>
		public static T TryGetValue<T>(object key, Hashtable table)
		{
			object value;
			if(table.TryGetValue(key, out value))
            {
				return (T)value;
            }
			return default(T);
		}
	}
}

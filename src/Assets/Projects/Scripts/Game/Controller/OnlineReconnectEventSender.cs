/*
 * Numbers outgoing Photon game events and keeps a copy of each so it can be resent after a
 * reconnect. Each event carries its number under key 5, taken from a running counter. When the
 * local player's LastEventNumber property changes, copies the server has confirmed are dropped
 * from the front of the list. On rejoining a room, the events after that number are sent again.
 * Dispose removes the two handlers the constructor adds.
 */
using Solitaire;
using Solitaire.Network;
using Solitaire.Utilities;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Solitaire.Game.Controller
{
	public class OnlineReconnectEventSender : IDisposable
	{
		List<Hashtable>	events;
		/// <summary>
		/// Number of the last confirmed event; events[0] holds number lastSentEvent + 1.
		/// </summary>
		int				lastSentEvent;
		/// <summary>
		/// Number the next sent event will get.
		/// </summary>
		int				lastEvent;
		
		public OnlineReconnectEventSender()
		{
			PhotonController.Instance.Events.OnJoinedRoomEvent                      += PhotonController_Instance_Events_OnJoinedRoomEvent;
			PhotonController.Instance.Events.OnPhotonPlayerPropertiesChangedEvent 	+= PhotonController_Instance_Events_OnPhotonPlayerPropertiesChangedEvent;
			
			events			= new List<Hashtable>();
			lastSentEvent	= -1;
			lastEvent		= 0;
		}
		
		private void PhotonController_Instance_Events_OnPhotonPlayerPropertiesChangedEvent(PhotonPlayer player, Hashtable properties)
        {
			if (!player.IsLocal)
				return;
			
			object eventNumber;
			int	lastSentOnServer	= -1;
			if (!properties.TryGetValue(Solitaire.Network.Property.Key.Player.LastEventNumber.ToString("D"), out eventNumber))
				return;
			lastSentOnServer	= (int)eventNumber;
			
			int diff = lastSentOnServer - lastSentEvent;
			DebugOut.Log("LastSentOnServer = {0}, lastSentEvent = {1}, diff = {2}, events.Length = {3}", lastSentOnServer, lastSentEvent, diff, events.Count);
			// For example, if lastSentEvent is 2 and the server reports 4, numbers 3 and 4 are
			// removed.
			if (diff > 0)
				events.RemoveRange(0, diff);
			lastSentEvent = lastSentOnServer;
        }
        
        private void PhotonController_Instance_Events_OnJoinedRoomEvent()
        {
			object	 eventNumber;
			int		 lastSentOnServer	= -1;
            DebugOut.Log("RECONNECTED");
            
			if (PhotonNetwork.player.CustomProperties.TryGetValue(Solitaire.Network.Property.Key.Player.LastEventNumber.ToString("D"), out eventNumber))
			{
				lastSentOnServer	= (int)eventNumber;
			}
			// Count of events numbered after the server's last one; if the property is absent,
			// lastSentOnServer stays -1.
			int diff	= ((lastEvent - 1) - lastSentOnServer);
			DebugOut.Log("RECONNECTED DIFF {0}", diff);
			if (diff > 0)
			{
				// This is the index of number lastSentOnServer + 1. For example, if events holds 3
				// to 7, lastSentEvent is 2, lastEvent is 8 and the server reports 4, then diff is
				// 3 and start is 2, so 5, 6 and 7 are resent.
				int start	= lastSentOnServer - lastSentEvent;
				
				DebugOut.Log("START = {0}, DIFF = {1}, LENGTH = {2}", start, diff, events.Count);
				for (int i = start; i < start + diff; ++i)
				{
					NetworkComponent.SendGameEvent(events[i]);
				}
			}
        }
		
		
		public bool SendGameEvent(byte[] eventKeys, params object[] vals)
		{
            DebugOut.Log("Sending event with number {0}", lastEvent);
            ArrayExtension.PushBack<byte>(ref eventKeys, 5);
			ArrayExtension.PushBack<object>(ref vals, lastEvent++);
            var table = NetworkComponent.GetEventTableFromArrays(eventKeys, vals);
            return SendGameEvent(table);
        }
        public bool SendGameEvent<T>(byte eventKey, T val)
        {
            DebugOut.Log("Sending event with number {0}", lastEvent);
            var table = NetworkComponent.GetEventTable(new byte[] { eventKey, 5 }, new object[] { val, lastEvent++ });
            return SendGameEvent(table);
        }
        private bool SendGameEvent(ExitGames.Client.Photon.Hashtable table)
        {
            bool sent = NetworkComponent.SendGameEvent(table);
            // The table is stored whatever the send returns, so it can be resent after a
            // reconnect.
            events.Add(table);
            return sent;
        }
        public void Dispose()
		{
			PhotonController.Instance.Events.OnJoinedRoomEvent                      -= PhotonController_Instance_Events_OnJoinedRoomEvent;
			PhotonController.Instance.Events.OnPhotonPlayerPropertiesChangedEvent	-= PhotonController_Instance_Events_OnPhotonPlayerPropertiesChangedEvent;
		}
	}
}

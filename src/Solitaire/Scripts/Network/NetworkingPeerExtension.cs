/*
 * Sends custom Photon operations and routes their replies. Each request wraps a sub-code and a
 * data hashtable under one shared custom operation code. ExtraOnOperationResponse filters replies
 * by that code, and CustomOperationResponse dispatches on the sub-code: it stores the online
 * friends list or passes room info text to a static callback. Callers set OnGotFriends or
 * OnRoomInfoUpdate before sending the matching request.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

internal static class LoadBalancingPeerExtension
{
	public const byte CustomOperationCode = 100;

	public const short RoomsInfoCode = 130;
	/// <summary>
	/// Sends an empty data table; the room info text comes back later through OnRoomInfoUpdate.
	/// </summary>
	public static void GetRoomsInfo(this LoadBalancingPeer LoadBalancingPeer)
    {
		var table = new Dictionary<byte, object>();
		table[(byte)OperationParameters.Code] = RoomsInfoCode;
		table[(byte)OperationParameters.Data] = new Hashtable();
		LoadBalancingPeer.OpCustom(CustomOperationCode, table, true);
	}


	public const short FriendRequestCode = 140;
	public static void SendFriendsRequest(this LoadBalancingPeer LoadBalancingPeer)
	{
		var table = new Dictionary<byte, object>();
		table[(byte)OperationParameters.Code] = FriendRequestCode;
		table[(byte)OperationParameters.Data] = new Hashtable();
		LoadBalancingPeer.OpCustom(CustomOperationCode, table, true);
	}



	public const short FriendInviteCode = 137;
	/// <summary>
	/// Packs the target player id and playerIndex into the data table under the id and redirect
	/// keys; playerIndex defaults to 1.
	/// </summary>
	public static void InviteFriend(this LoadBalancingPeer LoadBalancingPeer, int playerId, int playerIndex = 1)
	{
		var table = new Dictionary<byte, object>();
		table[(byte)OperationParameters.Code] = FriendInviteCode;
		var data = new Hashtable();
		data[(byte)OperationDataParameters.OperationId] = playerId;
		data[(byte)OperationDataParameters.OperationRedirectCode] = playerIndex;
		table[(byte)OperationParameters.Data] = data;
		LoadBalancingPeer.OpCustom(CustomOperationCode, table, true);
	}
}


public static class NetworkingPeerExtension
{

	public static Friend[] Friends { get; private set; }

	public static Action<Friend[]> OnGotFriends;

	public static Action<string> OnRoomInfoUpdate;

	internal static void ExtraOnOperationResponse(this NetworkingPeer NetworkingPeer, OperationResponse operationResponse)
    {
        switch (operationResponse.OperationCode)
		{
			case LoadBalancingPeerExtension.CustomOperationCode:
				CustomOperationResponse(operationResponse.Parameters);
				break;
			default:
				UnityEngine.Debug.LogWarning(string.Format("ExtraOperationResponse unhandled: {0}", operationResponse.ToString()));
				break;
		}

	}

	static void CustomOperationResponse(Dictionary<byte, object> dict)
	{
		if(!dict.ContainsKey((byte)OperationParameters.Code))
		{
			return;
        }

		// Dispatches on the sub-code that was sent with the request; any other sub-code is
		// ignored.
		switch ((short)dict[(byte)OperationParameters.Code])
		{
			case LoadBalancingPeerExtension.FriendRequestCode:
				var data = dict[(byte)OperationParameters.Data] as Hashtable;
				if((bool)data[(byte)OperationDataParameters.OperationSuccess])
				{
					// The response message is JSON with a friends_online array, which is read
					// through FriendContainer.
					Friends = JsonUtility.FromJson<FriendContainer>((string)data[(byte)OperationDataParameters.OperationResponseMessage]).friends_online;
					OnGotFriends.SafeInvoke(Friends);
					// The callback is cleared after one call, so each friends request needs a new
					// subscription, while Friends keeps the latest list.
					OnGotFriends = null;
				}
				break;
			case LoadBalancingPeerExtension.RoomsInfoCode:
				data = dict[(byte)OperationParameters.Data] as Hashtable;
				if ((bool)data[(byte)OperationDataParameters.OperationSuccess])
                {
					OnRoomInfoUpdate.SafeInvoke((string)data[(byte)OperationDataParameters.OperationResponseMessage]);
				}
				break;
		}
	}

	/// <summary>
	/// JsonUtility maps JSON keys to fields by name, so these field names must match the response
	/// keys.
	/// </summary>
	[Serializable]
	public class Friend
    {
		public int id;
		public string username;
		public string avatar;
	}

	[Serializable]
	class FriendContainer
    {
		public Friend[] friends_online;
	}
}

using Photon;

using Solitaire.Global.Model.Protocol;
using Solitaire.Network;

namespace Solitaire.Game.Model
{
	/// <summary>
	/// Defines the user profile. (May be redundant).
	/// </summary>
	public class Player
	{
		public Player (string userId, string name, string avatar, int score = 0, int rank = 0, int finishTime = int.MaxValue, bool winner = false, int coins = 0)
		{
			UserId = userId;
			Name = name;
			Avatar = avatar;
			Score = score;
			Winner = winner;
			HasLeft = false;
			FinishTime = finishTime;
			Rank = rank;
			Coins = coins;
		}

		/// <summary>
		/// The UserId is the Database's ID of the player.
		/// </summary>
		public string UserId { get; set; }

		/// <summary>
		/// The name of the player.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Location (URL) of player profile avatar. 
		/// </summary>
		public string Avatar { get; set; }

		/// <summary>
		/// The player solitaire score.
		/// </summary>
		public int Score { get; set; }

		/// <summary>
		/// The winner status of the player.
		/// </summary>
		public bool Winner { get; set; }

		/// <summary>
		/// A indication if the player has prematurely left the room.
		/// </summary>
		public bool HasLeft { get; set; }

		/// <summary>
		/// The time it took the player to finish the room. 
		/// </summary>
		public int FinishTime { get; set; }

		/// <summary>
		/// The player rank in the room.
		/// </summary>
		public int Rank { get; set; }

		/// <summary>
		/// The player earned coins in the room.
		/// </summary>
		public int Coins { get; set; }

		/// <summary>
		/// Gets the local player instance from the player custom properties.
		/// </summary>
		/// <returns>The local parameters.</returns>
		public static Player GetLocalParams ()
		{
			return GetPlayerFromParams (PhotonNetwork.player);
		}


		public static Player GetPlayerFromParams (AuthenticationProtocol.Response user)
		{
			return new Player (user.id.ToString (), user.username, user.avatar, coins: user.balance);
		}

		/// <summary>
		/// Gets the player instance from the player custom properties of Photon.
		/// </summary>
		/// <returns>The player from parameters.</returns>
		/// <param name="player">Player.</param>
		public static Player GetPlayerFromParams (PhotonPlayer player)
		{
			string userId = player.UserId;
			string userName = player.NickName;
			string userAvatar = NetworkComponent.TryGetValue<string> (Solitaire.Network.Property.Key.Player.Avatar.ToString ("D"), player.CustomProperties) ?? string.Empty;
			DebugOut.Log ("Player connected: {0} {1}", userName, userAvatar);

			int balance = 0;
			if (player.CustomProperties.ContainsKey (Solitaire.Network.Property.Key.Player.Coins.ToString ("D"))) {
				balance = NetworkComponent.TryGetValue<int> (Solitaire.Network.Property.Key.Player.Coins.ToString ("D"), player.CustomProperties);
			}
			int score = 0;
			if (player.CustomProperties.ContainsKey (Solitaire.Network.Property.Key.Player.Score.ToString ("D"))) {
				score = NetworkComponent.TryGetValue<byte> (Solitaire.Network.Property.Key.Player.Score.ToString ("D"), player.CustomProperties);
			}
			bool won = false;
			if (player.CustomProperties.ContainsKey (Solitaire.Network.Property.Key.Player.Winner.ToString ("D"))) {
				won = NetworkComponent.TryGetValue<bool> (Solitaire.Network.Property.Key.Player.Winner.ToString ("D"), player.CustomProperties);
			}
			int endTime = int.MaxValue;
			if (player.CustomProperties.ContainsKey (Solitaire.Network.Property.Key.Player.EndTime.ToString ("D"))) {
				endTime = NetworkComponent.TryGetValue<int> (Solitaire.Network.Property.Key.Player.EndTime.ToString ("D"), player.CustomProperties);
			}

			return new Player (userId, userName, userAvatar, score, winner: won, finishTime: endTime, coins: balance);
		}

		public static void ResetLocalPlayer ()
		{
			PhotonNetwork.SetPlayerCustomProperties (NetworkComponent.GetFormatTable (
				new string[] {
					Solitaire.Network.Property.Key.Player.Score.ToString ("D"),
					Solitaire.Network.Property.Key.Player.Winner.ToString ("D"),
					Solitaire.Network.Property.Key.Player.EndTime.ToString ("D"),
					Solitaire.Network.Property.Key.Player.LastEventNumber.ToString ("D"),
					"ready",
				},
				new object[] {
					(byte)0,
					false,
					int.MaxValue,
					-1,
					false,
				}));
		}

		public override string ToString()
		{
			return string.Format("[Player: UserId={0}, Name={1}, Avatar={2}, Score={3}, Winner={4}, HasLeft={5}, FinishTime={6}, Rank={7}]", UserId, Name, Avatar, Score, Winner, HasLeft, FinishTime, Rank);
		}
	}
}

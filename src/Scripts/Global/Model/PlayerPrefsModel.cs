/*
 * Keeps game state, settings and statistics in Unity PlayerPrefs. PlayerPrefsModel<T> loads its
 * data in the constructor through the virtual Init and Load. Setting Data saves at once. If
 * nothing can be deserialized, Load falls back to InitDefault and writes the result back.
 * SettingsModel and StatisticsModel expose typed preference values, each under its own key.
 * GameParameters holds static values that are never saved.
 */
using Solitaire.Game.Model;
using Solitaire.Utilities;
using UnityEngine;

namespace Solitaire.Global.Model
{
	public abstract class PlayerPrefsModel<T> where T : SerializableBase<T>
	{
		protected T data;

		public T Data
		{
			get
			{
				return data;
			}
			set
			{
				data = value;
				Save();
			}
		}

		public abstract string PlayerPrefsKey
		{
			get;
		}

		/// <summary>
		/// Init is virtual and PlayerPrefsKey is abstract, so subclass overrides run here before
		/// the subclass constructor body, and they must not rely on anything that body sets.
		/// </summary>
		public PlayerPrefsModel()
		{
			Init();
		}

		public virtual void Init()
		{
			Load();
		}

		public virtual void InitDefault()
		{
		}

		/// <summary>
		/// InitDefault is empty in the base class, so data stays null unless a subclass fills it.
		/// </summary>
		public virtual void Save()
		{
			if (data == null)
			{
				InitDefault();
			}
			if (data == null)
			{
				PlayerPrefs.SetString(PlayerPrefsKey, JsonUtility.ToJson(data));
			}
			else
			{
				PlayerPrefs.SetString(PlayerPrefsKey, data.Serialize());
			}
		}

		/// <summary>
		/// Returns true when stored data deserialized, and false when defaults were used and saved
		/// instead.
		/// </summary>
		public virtual bool Load()
		{
			bool result = true;
			
			data = SerializableBase<T>.Deserialize(PlayerPrefs.GetString(PlayerPrefsKey));
			if (data == null)
			{
				InitDefault();
				Save();
				result = false;
			}
			return result;
		}
	}

	/// <summary>
	/// Has no InitDefault override, so a first load leaves Data null.
	/// </summary>
	public class SavedGameModel : PlayerPrefsModel<SerializableGameState>
	{
		public override string PlayerPrefsKey
		{
			get
			{
				return "SavedGame";
			}
		}
	}

	public class SettingsModel
	{
        PlayerPrefsBool soundsEnabled = new PlayerPrefsBool("SoundsEnabled", true);
	
		public bool SoundsEnabled
		{
			get { return soundsEnabled.Value; } 
			set { soundsEnabled.Value = value; }
		}
	}

	public class GameParameters
	{
		/// <summary>
		/// Theme is static and unsaved, and starts at 0 on every launch.
		/// </summary>
		public static int Theme;

		public static bool AllowStackFromFoundation = true;
	}

	public class StatisticsModel
	{
		private PlayerPrefsInt singleGamesStarted = new PlayerPrefsInt("SingleGamesStarted", 0);
		private PlayerPrefsInt singleGamesFinished = new PlayerPrefsInt("SingleGamesFinished", 0);
		private PlayerPrefsFloat singleGamesBestTime = new PlayerPrefsFloat("SingleGamesBestTime", 0);
		private PlayerPrefsInt onlineGamesStarted = new PlayerPrefsInt("OnlineGamesStarted", 0);
		private PlayerPrefsInt onlineGamesWon = new PlayerPrefsInt("OnlineGamesWon", 0);
		private PlayerPrefsInt onlineGamesFinished = new PlayerPrefsInt("OnlineGamesFinished", 0);

		public int SingleGamesStarted
		{
			get
			{
				return this.singleGamesStarted.Value;
			}
			set
			{
				this.singleGamesStarted.Value = value;
			}
		}

		public int SingleGamesFinished
		{
			get
			{
				return this.singleGamesFinished.Value;
			}
			set
			{
				this.singleGamesFinished.Value = value;
			}
		}

		public float SingleGamesBestTime
		{
			get
			{
				return this.singleGamesBestTime.Value;
			}
			set
			{
				this.singleGamesBestTime.Value = value;
			}
		}

		public int OnlineGamesStarted
		{
			get
			{
				return this.onlineGamesStarted.Value;
			}
			set
			{
				this.onlineGamesStarted.Value = value;
			}
		}

		public int OnlineGamesWon
		{
			get
			{
				return this.onlineGamesWon.Value;
			}
			set
			{
				this.onlineGamesWon.Value = value;
			}
		}

		public int OnlineGamesFinished
		{
			get
			{
				return this.onlineGamesFinished.Value;
			}
			set
			{
				this.onlineGamesFinished.Value = value;
			}
		}
	}
}

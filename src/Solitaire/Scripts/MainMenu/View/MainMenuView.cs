/*
 * Main menu screen that holds no menu logic: each CallOn method plays the button sound and raises
 * an event for a controller to handle. Three sliding button groups (main, singleplayer and
 * multiplayer) are switched by the Show methods. The sound toggle writes straight through to the
 * shared settings in StaticModel.
 */
using System;
using Solitaire.Game.View;
using Solitaire.Global.Model;
using Solitaire.Global.Sound;
using Solitaire.Global.View;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.MainMenu.View
{
	public class MainMenuView : MonoBehaviour
	{
		public CanvasGroup CanvasGroup;
		public Button GetCoinsButton;
		public Button StoreButton;
		public Button ProfileButton;
		public PlayerView PlayerView;
		public Button LeaderboardButton;
		public Toggle SoundToggle;
		public Button RulesButton;
		public Button SingleplayerButton;
		public Button MultiplayerButton;
		public Button FriendsGameButton;
		public Text[] PlayersCountTexts;
		public Button[] TablesButtons;
		public Button MultiplayerBackButton;
		public Button NewGameButton;
		public Button ContinueGameButton;
		public Button BackButton;
		public SlidingMenu MainButtons;
		public SlidingMenu SingleplayerButtons;
		public SlidingMenu MultiplayerButtons;
		public BlurredBackground BlurredBackground;
		public Image OffSoundSprite;

		public event Action OnGetCoinsPressed;
		public event Action OnStorePressed;
		public event Action OnProfilePressed;
		public event Action OnLeaderboardPressed;
		public event Action OnRulesPressed;
		public event Action<int> OnMultiplayerPressed;
		public event Action OnFriendsGamePressed;
		public event Action OnNewGamePressed;
		public event Action OnContinueGamePressed;

		/// <summary>
		/// Fills the per-table player counts by position. Texts with no matching count keep their
		/// old value, and extra counts are ignored. For example, 3 texts with counts {5, 9} set the
		/// first two texts to 5 and 9 and leave the third unchanged.
		/// </summary>
		public void InitPlayersCount(int[] count)
		{
			for (int i = 0; i < PlayersCountTexts.Length; i++)
			{
				if (i < count.Length)
				{
					PlayersCountTexts[i].text = count[i].ToString();
				}
			}
		}

		/// <summary>
		/// The getter only reads the setting. The setter also shows the off-sound image when sound
		/// is disabled, so the image is updated only when a value is assigned.
		/// </summary>
		public bool SoundEnabled
		{
			get
			{
				return StaticModel.Settings.SoundsEnabled;
			}
			set
			{
				StaticModel.Settings.SoundsEnabled = value;
				OffSoundSprite.enabled = !value;
			}
		}

		public void CallOnGetCoinsPressed()
		{
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnGetCoinsPressed.SafeInvoke();
		}

		public void CallOnStorePressed()
		{
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnStorePressed.SafeInvoke();
		}

		public void CallOnProfilePressed()
		{
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnProfilePressed.SafeInvoke();
		}

		public void CallOnLeaderboardPressed()
		{
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnLeaderboardPressed.SafeInvoke();
		}

		public void CallOnRulesPressed()
		{
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnRulesPressed.SafeInvoke();
		}

		public void CallOnMultiplayerPressed(int table)
		{
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnMultiplayerPressed.SafeInvoke(table);
		}

		public void CallOnFriendsGamePressed()
		{
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnFriendsGamePressed.SafeInvoke();
		}

		public void CallOnOnNewGamePressed()
		{
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnNewGamePressed.SafeInvoke();
		}

		public void CallOnContinueGamePressed()
		{
			SoundManager.PlaySound(SoundManager.Sounds.Button);
			OnContinueGamePressed.SafeInvoke();
		}

		/// <summary>
		/// Only a submenu that is currently showing is hidden, so returning from either submenu
		/// slides it away before the main group comes back.
		/// </summary>
		public void ShowMainButtons()
		{
			if (MultiplayerButtons.IsShowing)
			{
				MultiplayerButtons.Hide();
			}
			if (SingleplayerButtons.IsShowing)
			{
				SingleplayerButtons.Hide();
			}
			MainButtons.Show();
		}

		public void ShowSingleplayerButtons()
		{
			// The exit direction is set before hiding, so the main group slides left for
			// singleplayer and right for multiplayer. The direction stays set until the next call
			// changes it.
			MainButtons.SlideDirection = new Vector2(-1, 0);
			MainButtons.Hide();
			SingleplayerButtons.Show();
		}

		public void ShowMultiplayerButtons()
		{
			MainButtons.SlideDirection = new Vector2(1, 0);
			MainButtons.Hide();
			MultiplayerButtons.Show();
		}
	}

}

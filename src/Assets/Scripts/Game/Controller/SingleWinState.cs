/*
 * Shows the single-player win screen, filling in the final score from GameState.Game and the
 * elapsed time from the menu timer as formatted by TimerHelper. On entry the Restart and Exit
 * buttons are locked, an interstitial ad is requested after one second, and the buttons unlock two
 * seconds after that. Restart resets GameState and returns to it; Exit and the back button both
 * load the menu scene.
 */
using Solitaire.Advertisements;
using Solitaire.Data;
using Solitaire.Game.View;
using Solitaire.Global.Controller;
using Solitaire.Global.View;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Game.Controller
{
	public class SingleWinState : State
	{
		public Solitaire.Game.View.SingleWinView SingleWinView;
		public GameState GameState;

		public SingleWinState() : base()
		{
		}

		public static string StateName { get { return "SingleWinState"; } }

		public override string Name { get { return StateName; } }

		public override void OnEnter(State oldState)
		{
			base.OnEnter(oldState);
			// The texts are filled before Show so the view appears with this game's score and
			// time.
			SingleWinView.ScoreText.text = string.Format(TextManager.GetString("*Score: {0}"), GameState.Game.Score);
			SingleWinView.TimeText.text = string.Format(TextManager.GetString("*Time: {0}"), TimerHelper.GetFormattedTime(GameState.GameView.MenuView.Timer));
			SingleWinView.Show();
			StartCoroutine(WaitAndShow());
		}

		/// <summary>
		/// The buttons stay locked for three seconds in total: one second before the ad request and
		/// two after it.
		/// </summary>
		System.Collections.IEnumerator WaitAndShow()
		{
			// wait
			SingleWinView.RestartButton.interactable = false;
			SingleWinView.ExitButton.interactable = false;
			yield return new WaitForSeconds(1.0f);
			AdController.Instance.ShowInterstitial();
			yield return new WaitForSeconds(2.0f);
			SingleWinView.RestartButton.interactable = true;
			SingleWinView.ExitButton.interactable = true;
		}

		public override void OnExit(State newState)
		{
			base.OnExit(newState);
			SingleWinView.Hide();
		}

		public override void Init()
		{
			base.Init();

			SingleWinView.OnRestartPressed += SingleWinView_OnRestartPressed;
			SingleWinView.OnExitPressed += SingleWinView_OnExitPressed;
		}

		void SingleWinView_OnExitPressed()
		{
			ScreenManager.GoToScene(Scenes.MenuScene);
		}

		void SingleWinView_OnRestartPressed()
		{
			// GameState is reset before it is entered again.
			GameState.Restart();
			GoToState(GameState.StateName);
		}

		public override void OnBackPressed()
		{
			SingleWinView_OnExitPressed();
		}
	}
}

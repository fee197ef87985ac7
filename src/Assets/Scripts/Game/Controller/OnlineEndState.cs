/*
 * Runs the end screen of an online match. Entering the state shows OnlineEndView, counts the
 * finished game and a possible win in StaticModel.Statistics, and fills the view with both players
 * and their avatar sprites from the game's menu view. A coroutine then keeps the exit button
 * disabled around an interstitial ad. Init must subscribe the exit handler before presses arrive,
 * and both that handler and the back key leave any Photon room and load the menu scene.
 */
using Solitaire.Advertisements;
using Solitaire.Data;
using Solitaire.Global.Controller;
using Solitaire.Global.Model;
using Solitaire.Global.View;
using Solitaire.Network;

using System.Collections;

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Game.Controller
{
	public class OnlineEndState : State
	{
		public Solitaire.Game.View.OnlineEndView OnlineEndView;
		public GameState GameState;

		public OnlineEndState() : base()
		{
		}

		public static string StateName { get { return "OnlineEndState"; } }

		public override string Name { get { return StateName; } }

		public override void OnEnter(State oldState)
		{
			base.OnEnter(oldState);
			OnlineEndView.Show();
			InitStats();
			// Exit stays disabled for one second, the ad is requested, then two more seconds pass
			// before it is enabled.
			StartCoroutine(WaitAndShow());
		}

		public override void OnExit(State newState)
		{
			base.OnExit(newState);
			OnlineEndView.Hide();
		}

		System.Collections.IEnumerator WaitAndShow()
		{
			// wait
			OnlineEndView.ExitButton.interactable = false;
			yield return new WaitForSeconds(1.0f);
			AdController.Instance.ShowInterstitial();
			yield return new WaitForSeconds(2.0f);
			OnlineEndView.ExitButton.interactable = true;
		}

		public override void Init()
		{
			base.Init();
			OnlineEndView.OnExitPressed += OnlineEndView_OnExitPressed;
		}

		void InitStats()
		{
			StaticModel.Statistics.OnlineGamesFinished++;
			// A tie is not a win; the rival leaving counts as a win regardless of score.
			if (GameState.OnlineController.RivalPlayer.Score < GameState.OnlineController.LocalPlayer.Score || GameState.OnlineController.RivalPlayer.HasLeft)
			{
				StaticModel.Statistics.OnlineGamesWon++;
			}
			OnlineEndView.Init(GameState.OnlineController.LocalPlayer, GameState.OnlineController.RivalPlayer, GameState.GameView.MenuView.Player1View.Avatar.sprite, GameState.GameView.MenuView.Player2View.Avatar.sprite);
		}

		void OnlineEndView_OnExitPressed()
		{
			if (PhotonController.Instance.InRoom)
			{
				PhotonController.Instance.LeaveRoom();
			}

			ScreenManager.GoToScene(Scenes.MenuScene);
		}

		public override void OnBackPressed()
		{
			OnlineEndView_OnExitPressed();
		}
	}
}

/*
 * Runs the pause menu as a game state: entering shows the menu and leaving hides it, while Init
 * wires the menu's buttons to handlers that either return to GameState or leave for the menu
 * scene. Whether End Game or Restart is visible is decided in Init from whether a Photon room is
 * joined, so a room game offers End Game and a game outside a room offers Restart.
 */
using Solitaire.Advertisements;
using Solitaire.Data;
using Solitaire.Global.Controller;
using Solitaire.Global.View;
using Solitaire.Network;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Game.Controller
{
	public class PauseState : State
	{
		public Solitaire.Game.View.PauseMenuView PauseMenuView;
		public GameState GameState;

		public PauseState() : base()
		{
		}

		public static string StateName { get { return "PauseState"; } }

		public override string Name { get { return StateName; } }

		public override void OnEnter(State oldState)
		{
			base.OnEnter(oldState);
			PauseMenuView.Show();
		}

		public override void OnExit(State newState)
		{
			base.OnExit(newState);
			PauseMenuView.Hide();
		}

		public override void Init()
		{
			base.Init();
			PauseMenuView.OnContinuePressed += PauseMenuView_OnContinuePressed;
			PauseMenuView.OnRestartPressed += PauseMenuView_OnRestartPressed;
			PauseMenuView.OnExitPressed += PauseMenuView_OnExitPressed;

			PauseMenuView.OnEndGamePressed += PauseMenuView_OnEndGamePressed;

			// Button visibility is set only here, so it reflects room membership at the time Init
			// runs and is not rechecked on later entries.
			PauseMenuView.EndGameButton.gameObject.SetActive(PhotonController.Instance.InRoom);
			PauseMenuView.RestartButton.gameObject.SetActive(!PhotonController.Instance.InRoom);
		}

		void PauseMenuView_OnEndGamePressed()
		{
			GameState.OnlineController.SendEndGame();
			// Disabling the button after sending keeps a repeated press from sending another
			// end-game message.
			PauseMenuView.EndGameButton.interactable = false;
			GoToState(GameState.StateName);
		}

		void PauseMenuView_OnExitPressed()
		{
			if (PhotonController.Instance.InRoom)
			{
				PhotonController.Instance.LeaveRoom();
			}
			AdController.Instance.ShowInterstitial();
			ScreenManager.GoToScene(Scenes.MenuScene);
		}

		void PauseMenuView_OnRestartPressed()
		{
			// Restart is called with true here, unlike the win screen's parameterless call, and
			// GameState is entered only after the restart.
			GameState.Restart(true);
			GoToState(GameState.StateName);

		}

		void PauseMenuView_OnContinuePressed()
		{
			GoToState(GameState.StateName);
		}
	}
}

/*
 * Drives the matchmaking wait screen: it hides the game board, shows a searching magnifier, and
 * reacts to room custom properties pushed through PhotonController's events. A nonzero game start
 * time marks this player ready and runs a countdown on the menu's network timer. A nonzero game
 * end time flags the game as started and switches to GameState, immediately if this state is
 * active or on its next entry otherwise. Losing the connection, or the opponent leaving a room
 * that is not visible, sends the player back to the menu scene. Photon handlers are added in Init
 * and removed when the active scene changes.
 */
using Solitaire.Advertisements;
using Solitaire.Data;
using Solitaire.Game.View;
using Solitaire.Global.Controller;
using Solitaire.Global.View;
using Solitaire.Network;
using System.Collections;

using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Solitaire.Game.Controller
{
	public class PlayerSearchState : State
	{
		public Solitaire.Game.View.PlayerSearchView PlayerSearchView;
		public GameState GameState;

		/// <summary>
		/// True while the countdown handlers are attached to timer, so StopListening detaches them
		/// and starts the exit-button delay only once per attach.
		/// </summary>
		bool listening;
		/// <summary>
		/// Set when a nonzero end time arrives, so OnEnter can start the game if the property
		/// arrived while another state was active.
		/// </summary>
		bool gameStarted;
		/// <summary>
		/// The menu view's network timer, taken from GameState in Init and shared with it.
		/// </summary>
		NetworkCountdownTimerComponent timer;

		public PlayerSearchState() : base()
		{
		}

		public static string StateName { get { return "PlayerSearchState"; } }

		public override string Name { get { return StateName; } }

		public override void OnEnter(State oldState)
		{
			base.OnEnter(oldState);
			GameState.GameView.GameContainer.gameObject.SetActive(false);
			PlayerSearchView.Show();
			if (gameStarted)
			{
				StartGame();
			}
		}

		/// <summary>
		/// Puts the view into its searching look: magnifier animating, countdown hidden, exit
		/// allowed.
		/// </summary>
		private void InitSearchView()
		{
			PlayerSearchView.Magnifier.gameObject.SetActive(true);
			PlayerSearchView.CountdownText.gameObject.SetActive(false);
			PlayerSearchView.AnimateMagnifier();
			PlayerSearchView.ExitButton.interactable = true;
		}

		public override void OnExit(State newState)
		{
			base.OnExit(newState);
			GameState.GameView.GameContainer.gameObject.SetActive(true);
			PlayerSearchView.Hide();

			PlayerSearchView.StopMagnifier();
			// Exit is disabled on leaving; only InitSearchView and waitAndShowButton enable it
			// again.
			PlayerSearchView.ExitButton.interactable = false;
		}

		public override void Init()
		{
			base.Init();
			InitSearchView();
			PlayerSearchView.OnExitPressed += PlayerSearchView_OnExitPressed;

			SceneManager.activeSceneChanged += UnityEngine_SceneManagement_SceneManager_activeSceneChanged;
			timer = GameState.GameView.MenuView.NetworkTimer;
			PhotonController.Instance.Events.OnPhotonCustomRoomPropertiesChangedEvent += UpdateRoomParams;
			PhotonController.Instance.Events.OnDisconnectedFromPhotonEvent += OnDisconnectedFromPhotonEvent;
			PhotonController.Instance.Events.OnPhotonPlayerDisconnectedEvent += OnPhotonPlayerDisconnectedEvent;

			// Applies properties already on the room at Init, so a start or end time set before
			// this point is still handled.
			if (PhotonController.Instance.InRoom)
			{
				UpdateRoomParams(PhotonNetwork.room.CustomProperties);
			}
		}

		void OnPhotonPlayerDisconnectedEvent(PhotonPlayer player)
		{
			// Acts only while active, and only for a room that is not visible with fewer than two
			// players, e.g. a two-player room dropping to one.
			if (Active && PhotonNetwork.room != null && !PhotonNetwork.room.IsVisible && PhotonNetwork.room.PlayerCount < 2)
			{
				// Move to other scene
				PlayerSearchView.Magnifier.gameObject.SetActive(false);
				PlayerSearchView.CountdownText.gameObject.SetActive(true);
				PlayerSearchView.CountdownText.text = TextManager.GetString("*Opponent has left");
				PlayerSearchView.CountdownText.fontSize = 30;

				if (PhotonController.Instance.InRoom)
				{
					PhotonController.Instance.LeaveRoom();
				}

				ScreenManager.GoToScene(Scenes.MenuScene);
			}
		}

		void OnDisconnectedFromPhotonEvent()
		{
			// Ignored unless this state is active.
			if (!Active)
			{
				return;
			}

			PhotonController.Instance.LeaveRoom();
			ScreenManager.GoToScene(Scenes.MenuScene);
		}

		private void StartGame()
		{
			// The state switch happens before GameState.StartGame is called.
			GoToState(GameState.StateName);
			GameState.StartGame();
		}

		private void UpdateRoomParams(ExitGames.Client.Photon.Hashtable properties)
		{
			foreach (System.Collections.DictionaryEntry entry in properties)
			{
				DebugOut.Log("Room property changed: {0}, {1}", entry.Key, entry.Value);
				// Only string keys are compared; each is matched against the enum's decimal text
				// from ToString("D"), so an underlying value of 3 would be the key "3".
				if (entry.Key.GetType() != typeof(string))
				{
					continue;
				}

				if ((string)entry.Key == Network.Property.Key.Room.GameStartTime.ToString("D"))
				{
					DebugOut.Log("GAME START CHAGNED active {0}", Active);

					// A null or zero start time means the countdown was cleared: the view returns
					// to searching and the timer stops.
					if (entry.Value == null || ((int)entry.Value) == 0)
					{
						DebugOut.Log("IT's EMPTY");
						PlayerSearchView.Magnifier.gameObject.SetActive(true);
						PlayerSearchView.CountdownText.gameObject.SetActive(false);
						timer.Stop();
					}
					else
					{
						// A nonzero start time sets this player's "ready" property to true, swaps
						// the magnifier for the countdown text, attaches the countdown handlers
						// and starts the timer from that value, with exit disabled until
						// StopListening.
						PhotonNetwork.SetPlayerCustomProperties(Network.NetworkComponent.GetFormatTable(new string[] { "ready" }, new object[] { true }));
						PlayerSearchView.Magnifier.gameObject.SetActive(false);
						PlayerSearchView.CountdownText.gameObject.SetActive(true);
						timer.OnTimeUpdate += Timer_OnTimeUpdate;
						timer.OnComplete += Timer_OnComplete;
						timer.Play((int)entry.Value, 1f);
						listening = true;
						PlayerSearchView.ExitButton.interactable = false;

						DebugOut.Log("COUNTDOWN");
					}
				}
				else if ((string)entry.Key == Network.Property.Key.Room.GameEndTime.ToString("D"))
				{
					// A null or zero end time only stops the timer.
					if (entry.Value == null || ((int)entry.Value) == 0)
					{
						timer.Stop();
					}
					else
					{
						// A nonzero end time detaches the countdown handlers, restarts the same
						// timer from the end-time value and flags the game as started.
						StopListening();
						timer.Play((int)entry.Value, 1f);
						DebugOut.Log("GAME START ONLINE");
						gameStarted = true;

						if (Active)
						{
							StartGame();
						}
					}
				}
			}
		}

		private void Timer_OnComplete(ITimer obj)
		{
			StopListening();
		}

		/// <summary>
		/// The listening check makes repeated calls from Timer_OnComplete and the end-time branch
		/// harmless; the handlers are removed and the delayed exit enabling is queued once.
		/// </summary>
		private void StopListening()
		{
			if (!listening)
			{
				return;
			}
			timer.OnTimeUpdate -= Timer_OnTimeUpdate;
			timer.OnComplete -= Timer_OnComplete;
			listening = false;
			StartCoroutine(waitAndShowButton());
		}

		System.Collections.IEnumerator waitAndShowButton()
		{
			// Exit is re-enabled three seconds later, and only if this state is still active then.
			yield return new WaitForSeconds(3.0f);
			if (Active)
			{
				PlayerSearchView.ExitButton.interactable = true;
			}
		}

		private void Timer_OnTimeUpdate(ITimer obj)
		{
			// Shows the timer's Seconds value on each update.
			PlayerSearchView.CountdownText.text = obj.Seconds.ToString();
		}

		void PlayerSearchView_OnExitPressed()
		{
			// This check also covers OnBackPressed, so back does nothing while exit is disabled
			// during the countdown.
			if (!PlayerSearchView.ExitButton.interactable)
			{
				return;
			}

			if (PhotonController.Instance.InRoom)
			{
				PhotonController.Instance.LeaveRoom();
			}
			ScreenManager.GoToScene(Scenes.MenuScene);
		}

		private void UnityEngine_SceneManagement_SceneManager_activeSceneChanged(Scene arg0, Scene arg1)
		{
			// The handler removes itself first so it runs once, then detaches the Photon handlers.
			SceneManager.activeSceneChanged -= UnityEngine_SceneManagement_SceneManager_activeSceneChanged;
			OnDestroy();
		}

		private void OnDestroy()
		{
			// Photon handlers are detached only when a controller instance exists; this method
			// runs from the scene-change handler as well as when Unity destroys the object.
			if (PhotonController.UnsafeInstance != null)
			{
				PhotonController.Instance.Events.OnPhotonCustomRoomPropertiesChangedEvent -= UpdateRoomParams;
				PhotonController.Instance.Events.OnDisconnectedFromPhotonEvent -= OnDisconnectedFromPhotonEvent;
				PhotonController.Instance.Events.OnPhotonPlayerDisconnectedEvent -= OnPhotonPlayerDisconnectedEvent;
			}
		}

		public override void OnBackPressed()
		{
			PlayerSearchView_OnExitPressed();
		}
	}
}

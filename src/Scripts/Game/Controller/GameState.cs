/*
 * Runs one solitaire game as a scene state. It builds or restores the model Game, listens to its
 * command events, and mirrors each executed, reverted or cancelled command onto the views. Card
 * and pile input becomes commands raised by GameView, and those commands run on the model only
 * while the game is not won. The model's events come back through DoubleDispatch into the
 * ProcessCommand overload for that command type, and every overload ends in UpdateAfterCommand.
 * Init fixes online or single mode once, from whether the Photon controller is in a room, and that
 * mode decides timers, saving, score display and how magic is sent.
 */
using DG.Tweening;
using Solitaire.Advertisements;
using Solitaire.Data;
using Solitaire.Game.Animation;
using Solitaire.Game.Model;
using Solitaire.Game.Model.Commands;
using Solitaire.Game.View;
using Solitaire.Global.Controller;
using Solitaire.Global.Model;
using Solitaire.Global.View;
using Solitaire.Network;
using Solitaire.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Solitaire.Game.Controller
{

	/// <summary>
	/// Implements ICommandDoubleDispatcher so that each command can call back the ProcessCommand
	/// overload for its own concrete type.
	/// </summary>
	public class GameState : State, ICommandDoubleDispatcher
	{

		#region Data

		public GameView GameView;
		public Model.Game Game;
		public AutoMagnetComponent AutoMagnetComponent;
		public GhostCardComponent GhostCardComponent;

		/// <summary>
		/// Created anew in every StartGame, and its last hint is reset after each command in
		/// UpdateAfterCommand.
		/// </summary>
		private HintHelper hintHelper;
		private OnlineGameController onlineController;

		#endregion
		public static string StateName { get { return "GameState"; } }
		public override string Name { get { return StateName; } }

		public override void OnEnter(State oldState)
		{
			base.OnEnter(oldState);
			// When online and not returning from the end screen, the view stays active and only
			// input is re-enabled. Every other case reactivates the view and lifts the blur.
			if (oldState.Name != OnlineEndState.StateName && Online)
			{
				GameView.AllCanvasGroup.interactable = true;
				GameView.AllCanvasGroup.blocksRaycasts = true;
			}
			else
			{
				this.GameView.gameObject.SetActive(true);
				// Tweens paused in OnExit resume only once the blur has been hidden, and only then
				// can the game area take input again.
				this.GameView.BlurredBackground.Hide(() =>
				{
					DOTween.PlayAll();
					GameView.GameAreaCanvasGroup.interactable = true;
					GameView.GameAreaCanvasGroup.blocksRaycasts = true;
				});
				// ShowAnimationAndGo turned off the whole canvas before the win state, so
				// returning from it must turn that canvas back on.
				if (oldState.Name == SingleWinState.StateName)
				{
					GameView.AllCanvasGroup.interactable = true;
					GameView.AllCanvasGroup.blocksRaycasts = true;
				}
			}
			Resume();
		}

		public override void OnExit(State newState)
		{
			base.OnExit(newState);
			// Offline, this saves the game unless it has been won. A won single game already
			// cleared its save in UpdateAfterCommand, and saving here would bring the finished
			// game back.
			if (Online || Game == null || !Game.CheckWin())
			{
				SaveGame(GameView.MenuView.Timer.TotalSeconds);
			}
			Pause();
			// Mirrors the branch in OnEnter: online play only blocks input, while other
			// transitions also drop the selection, freeze tweens and blur the game out.
			if (newState.Name != OnlineEndState.StateName && Online)
			{
				GameView.AllCanvasGroup.interactable = false;
				GameView.AllCanvasGroup.blocksRaycasts = false;
			}
			else
			{
				if (GameView.SelectedCard != null)
				{
					GameView.SelectedCard.Deselect();
				}
				DOTween.PauseAll();
				this.GameView.BlurredBackground.Show(() =>
				{
					GameView.GameAreaCanvasGroup.interactable = false;
					GameView.GameAreaCanvasGroup.blocksRaycasts = false;
					this.GameView.gameObject.SetActive(false);
				});
			}
		}


		public OnlineGameController OnlineController { get { return onlineController; } }

		public bool Online { get; private set; }

		private bool paused;
		/// <summary>
		/// Pause and Resume run only when the value actually changes, so setting the same value
		/// twice has no effect.
		/// </summary>
		public bool Paused
		{
			get
			{
				return paused;
			}
			set
			{
				if (paused != value)
				{
					if (value)
					{
						Pause();
					}
					else
					{
						Resume();
					}
				}
			}
		}

		public void GoToPauseMenu()
		{
			GoToState(PauseState.StateName);
		}

		public void Pause()
		{
			// Online, the timer is left running, so pausing stops only local play.
			if (!Online)
			{
				GameView.MenuView.Timer.Stop();
			}
			paused = true;
		}

		public void Resume()
		{
			if (!Online)
			{
				GameView.MenuView.MainTimer.Play();
			}
			paused = false;
		}

		private void Start()
		{
			Init();
		}

		/// <summary>
		/// Start calls Init, and Init may also be reached through the base state, so after the
		/// first run only base.Init executes.
		/// </summary>
		bool didInit = false;
		public override void Init()
		{
			base.Init();
			if (didInit)
			{
				return;
			}
			// Mode is fixed here for the life of this state, and every later Online check reads
			// this value.
			Online = PhotonController.Instance.InRoom;

			if (Online)
			{
				InitOnlineGame();
			}
			else
			{
				InitSingleGame();
			}
			AutoMagnetComponent.Init(this);

			InitGameEvents();

			// Every command built by the view goes through GameView_OnGenerateCommand, which drops
			// it once the game is won.
			GameView.OnGenerateCommand += GameView_OnGenerateCommand;

			Player.ResetLocalPlayer();
			GameView.MenuView.InitPlayer1(Player.GetLocalParams());

			GameView.FoundationView.OnClick += OnCardReceiverClick;
			for (int i = 0; i < GameView.TableauPileViews.Length; i++)
			{
				GameView.TableauPileViews[i].OnClick += OnCardReceiverClick;
			}
			// Only single games start here, always with theme 0. Online games do not call
			// StartGame from Init.
			if (!Online)
			{
				GameParameters.Theme = 0;
				StartGame();
			}
			GameView.SetTheme(GameParameters.Theme);
			didInit = true;
		}

		private void InitOnlineGame()
		{
			if (PhotonNetwork.room == null)
			{
				PhotonController.Instance.LeaveRoom();
				ScreenManager.GoToScene(Scenes.MenuScene);
			}

			onlineController = new OnlineGameController(this);
			// Online, the model comes from the controller, and both players' score changes arrive
			// as controller events.
			Game = onlineController.GetGame();
			onlineController.OnRivalScoreChanged += OnlineController_OnRivalScoreChanged;
			onlineController.OnLocalScoreChanged += OnlineController_OnLocalScoreChanged;


			this.GameView.OpponentsFoundationView.gameObject.SetActive(true);
			GameView.MenuView.Player2View.gameObject.SetActive(true);
			GameView.MenuView.MagicButtonContainer.SetActive(true);

		}

		private void InitSingleGame()
		{
			PhotonController.Instance.StopReconnecting();
			Model.SerializableGameState savedGame = StaticModel.SavedGame.Data;
			// A stored game is restored. Otherwise a new deal is created and saved at once with
			// zero elapsed time, so a save exists from the first move.
			if (savedGame != null)
			{
				Game = new Model.Game(savedGame);
			}
			else
			{
				Game = new Model.Game(new CardDistributionGenerator(), GameParameters.AllowStackFromFoundation);
				SaveGame(0);
			}

			this.GameView.OpponentsFoundationView.gameObject.SetActive(false);
			GameView.MenuView.Player2View.gameObject.SetActive(false);
			GameView.MenuView.MagicButtonContainer.SetActive(false);
			GameView.MoveGameContainer();
		}

		private void SaveGame(float time)
		{
			// Does nothing online. Offline it replaces the stored snapshot with the current game
			// and the given elapsed seconds.
			if (!Online)
			{
				StaticModel.SavedGame.Data = new Model.SerializableGameState(Game, time);
			}
		}

		private void OnlineController_OnLocalScoreChanged(int obj)
		{
			AnimateScore(GameView.MenuView.Player1View.ScoreText, obj);
		}

		private void OnlineController_OnRivalScoreChanged(int obj)
		{
			AnimateScore(GameView.MenuView.Player2View.ScoreText, obj);
		}

		private void InitGameEvents()
		{
			Game.OnCommandExecuted += Game_OnCommandExecuted;
			Game.OnCommandReverted += Game_OnCommandReverted;
			Game.OnCommandCancelled += Game_OnCommandCancelled;
			Game.OnScoreChanged += Game_OnScoreChanged;
		}

		private void Game_OnScoreChanged(int oldScore, int newScore)
		{
			if (!Online)
			{
				AnimateScore(GameView.MenuView.Player1View.ScoreText, newScore);
			}
		}

		private void AnimateScore(Text text, int score)
		{
			// An unchanged score skips the punch, so repeated events with the same value, such as
			// 120 then 120, do not animate again.
			if (text.text == score.ToString())
			{
				return;
			}
			text.text = score.ToString();
			// Completing the previous punch first returns the scale to normal before the new one
			// starts, so rapid score changes cannot leave the text enlarged.
			text.transform.DOKill(true);
			text.transform.DOPunchScale(new Vector3(1.1f, 1.1f, 1.1f), 0.5f, 5, 1f);
		}

		private void Game_OnCommandCancelled(IGameCommand command)
		{
			// These three handlers let the command pick its own ProcessCommand overload, tagged
			// with what the model did to it.
			command.DoubleDispatch(this, CommandStatus.Canceled);
		}

		private void Game_OnCommandReverted(IGameCommand command)
		{
			command.DoubleDispatch(this, CommandStatus.Reverted);
		}

		private void Game_OnCommandExecuted(IGameCommand command)
		{
			command.DoubleDispatch(this, CommandStatus.Executed);
		}

		private void GameView_OnGenerateCommand(IGameCommand command)
		{
			if (!Game.CheckWin())
				Game.ExecuteCommand(command);
		}
		#region cards callbacks
		/// <summary>
		/// Clicking a pile drops the currently selected card on it; with nothing selected the click
		/// is ignored.
		/// </summary>
		void OnCardReceiverClick(ICardReceiver obj)
		{

			if (GameView.SelectedCard != null)
			{
				obj.OnCardDrop(GameView.SelectedCard);
			}
		}

		void onCardClick(CardView card)
		{
			// Clicking the already selected card moves it automatically. It goes to the first
			// other tableau pile, in index order, that accepts it, and only then to the
			// foundation. For example, if piles 0 and 1 and the foundation all accept the card, it
			// goes to pile 0.
			if (GameView.SelectedCard == card)
			{
				for (int i = 0; i < Game.TableauPiles.Length; i++)
				{
					if (card.TableauPileIndex != i && Game.TableauPiles[i].CanStackCards(card.Card))
					{
						GameView.TableauPileViews[i].OnCardDrop(card);
						return;
					}
				}
				// Only a card outside the tableau, or the top card of its pile, may go to the
				// foundation.
				if (card.TableauPileView == null || card.IndexInTableauPile == card.TableauPileView.CardViews.Count - 1)
				{
					if (Game.Foundation.CanPutCard(card.Card))
					{
						GameView.FoundationView.OnCardDrop(card);
					}
				}
			}
			else if (card.TableauPileView != null && GameView.SelectedCard != null
				&& card.IndexInTableauPile == card.TableauPileView.CardViews.Count - 1
				&& Game.TableauPiles[card.TableauPileIndex].CanStackCards(GameView.SelectedCard.Card))
			{
				// Clicking the top card of a pile while another card is selected drops the
				// selected card onto that pile, when the model says it can stack there.
				card.TableauPileView.OnCardDrop(GameView.SelectedCard);
			}
			else
			{
				GameView.SelectedCard = card;
			}
		}

		void onCardStartDrag(CardView card)
		{
			GameView.SelectedCard = card;
		}

		void onCardDeselect(CardView card)
		{
			if (GameView.SelectedCard == card)
			{
				GameView.SelectedCard = null;
			}
		}

		void onCardStopDrag(CardView card)
		{

			// Picks, among the receivers whose bounds overlap the dragged card, the one whose
			// closest point lies nearest the card's centre. For example, if pile 3 is 10 units
			// away and the foundation 25, the card goes to pile 3. The foundation is checked
			// first, the card's own pile is skipped, and a tie keeps the earlier receiver.
			Bounds cardBounds = card.BoxCollider.bounds;
			Bounds pileBounds = GameView.FoundationView.GetBounds();
			Vector3 minDistancePoint = Vector3.zero;
			ICardReceiver minDistanceReceiver = null;
			if (pileBounds.Intersects(cardBounds))
			{
				minDistancePoint = pileBounds.ClosestPoint(cardBounds.center);
				minDistanceReceiver = GameView.FoundationView;
			}
			for (int i = 0; i < GameView.TableauPileViews.Length; i++)
			{
				if (card.TableauPileIndex == i)
				{
					continue;
				}
				pileBounds = GameView.TableauPileViews[i].GetBounds();
				if (pileBounds.Intersects(cardBounds))
				{
					Vector3 closestP = pileBounds.ClosestPoint(cardBounds.center);
					if (minDistanceReceiver == null
						|| Vector3.Distance(cardBounds.center, closestP) <
						Vector3.Distance(cardBounds.center, minDistancePoint))
					{
						minDistancePoint = closestP;
						minDistanceReceiver = GameView.TableauPileViews[i];
					}
				}
			}
			// With no overlapping receiver, no drop is sent at all.
			if (minDistanceReceiver != null)
				minDistanceReceiver.OnCardDrop(card);
		}

		/// <summary>
		/// Runs when the pool hands out a card. It hooks the card's events and resets its pile,
		/// glow and alpha, because pooled cards are reused.
		/// </summary>
		void initCard(CardView card)
		{
			card.OnStartDrag += onCardStartDrag;
			card.OnStopDrag += onCardStopDrag;
			card.OnClick += onCardClick;
			card.OnDeselected += onCardDeselect;
			card.TableauPileView = null;
			card.GlowColor = Color.green;
			card.GlowActive = false;
			card.Alpha = 1;
		}

		/// <summary>
		/// Runs when a card goes back to the pool. It removes each handler added in initCard, so a
		/// reused card does not fire twice, and kills its tweens so it stops animating.
		/// </summary>
		void deinitCard(CardView card)
		{
			card.OnStartDrag -= onCardStartDrag;
			card.OnStopDrag -= onCardStopDrag;
			card.OnClick -= onCardClick;
			card.OnDeselected -= onCardDeselect;
			card.GlowActive = false;
			card.transform.DOKill(false);
			card.DOKill(false);
			card.CanvasGroup.DOKill(false);
			card.CanvasGroup.alpha = 1;
		}

		#endregion
		#region global player actions

		public void Restart(bool showAd = false)
		{
			if (showAd)
			{
				AdController.Instance.ShowInterstitial();
			}
			GameView.CardPool.ReturnAllObjects();
			GameView.MenuView.Player1View.ScoreText.text = "0";
			GameView.MenuView.Timer.Restart();
			// The flag is read from the previous game before it is replaced. Events are then
			// subscribed on the new instance.
			Game = new Model.Game(new CardDistributionGenerator(), Game.AllowStackFromFoundation);
			SaveGame(0);
			InitGameEvents();
			StartGame();
		}

		public void Hint()
		{
			hintHelper.Hint(this);
		}
		public void Undo()
		{
			Game.UndoCommand();
		}

		public void Exit()
		{
			if (PhotonNetwork.inRoom)
			{
				PhotonNetwork.LeaveRoom();
			}
			ScreenManager.GoToScene(Scenes.MenuScene);
		}

		#endregion
		/// <summary>
		/// Wires views to the current Game and starts play. The pool actions are set before the
		/// ghost card is taken, so the ghost is also set up by initCard.
		/// </summary>
		public void StartGame()
		{

			StartCoroutine(Coroutines.WaitAndDo(3f, () =>
			{
				AdController.Instance.RequestInterstitial();
			}));
			if (Online)
			{
				StaticModel.Statistics.OnlineGamesStarted++;
			}
			else
			{
				StaticModel.Statistics.SingleGamesStarted++;
			}
			hintHelper = new HintHelper();
			GameView.MenuView.HintButton.interactable = true;
			if (Online)
			{
				GameView.MenuView.InitMainTimer(GameView.MenuView.NetworkTimer);
			}
			else
			{
				GameView.MenuView.InitMainTimer(GameView.MenuView.Timer);
			}
			GameView.MenuView.Countdown = Online;
			GameView.Init();
			// Resumes the elapsed time of a stored game, or starts from zero when nothing is
			// saved.
			GameView.MenuView.Timer.Restart(StaticModel.SavedGame.Data != null ? StaticModel.SavedGame.Data.TimeElapsed : 0);
			GameView.MenuView.Timer.Play();
			GameView.MenuView.Player1View.ScoreText.text = Game.Score.ToString();
			GameView.CardPool.GetAction = initCard;
			GameView.CardPool.ReturnAction = deinitCard;
			GameView.GhostCard = GameView.CardPool.GetObject();
			GameView.GhostCard.transform.parent = GameView.transform;
			GameView.GhostCard.gameObject.SetActive(false);

			GameView.StockWasteView.Initialize(Game.StockAndWaste, GameView.CardPool);
			GameView.FoundationView.Initialize(Game.Foundation, GameView.CardPool, Game.AllowStackFromFoundation);

			for (int i = 0; i < Game.TableauPiles.Length; i++)
			{
				List<Model.Card> pileCards = Game.TableauPiles[i].PeekCards(0);
				// Each tableau view gets the model pile's cards from index 0 along with the pile's
				// ShowCardsIndex.
				GameView.TableauPileViews[i].Init(pileCards, GameView.CardPool, Game.TableauPiles[i].ShowCardsIndex);
			}
			Game.Start();
			// Refreshes the undo button and hint, and checks for a win or starts auto magnet.
			// Because the status is Canceled, this does not save.
			UpdateAfterCommand(null, CommandStatus.Canceled);
		}

		public void DoMagic()
		{
			// Offline, magic runs as a local command. Online it is sent through the controller
			// instead of executed here.
			if (!Online)
			{
				GameView_OnGenerateCommand(new MagicCommand());
			}
			else
			{
				onlineController.SendMagic();
			}
		}

		public void FinallyDoMagic()
		{
			// Does nothing once the model is in its End state.
			if (Game.CurrentState != Model.Game.State.End)
			{
				GameView_OnGenerateCommand(new MagicCommand());
			}
		}

		/// <summary>
		/// Ends the model, picks the win or loss animation from its final state, stops the network
		/// timer, and switches to the end state after the animation.
		/// </summary>
		public void GoToOnlineEndState()
		{
			Game.EndGame();
			IGameAnimation animation;
			if (Game.CheckWin())
			{
				animation = new WinningAnimation();
			}
			else
			{
				animation = new LosingAnimation();
			}
			GameView.MenuView.NetworkTimer.Stop();
			StartCoroutine(ShowAnimationAndGo(animation, OnlineEndState.StateName));
		}

		/// <summary>
		/// Input stays disabled for the whole wait, 4 seconds by default, so no move can land
		/// during the animation.
		/// </summary>
		IEnumerator ShowAnimationAndGo(IGameAnimation animation, string stateName, float waitTime = 4)
		{
			GameView.gameObject.SetActive(true);
			animation.Play(GameView);
			GameView.AllCanvasGroup.interactable = false;
			GameView.AllCanvasGroup.blocksRaycasts = false;
			yield return new WaitForSeconds(waitTime);
			GoToState(stateName);
		}

		public override void OnBackPressed()
		{
			GoToState(PauseState.StateName);
		}

		void UpdateAfterCommand(IGameCommand command, CommandStatus status)
		{
			GameView.MenuView.UndoButton.interactable = Game.CanUndo;
			hintHelper.ResetLastHint();
			if (command != null)
			{
				if (status != CommandStatus.Canceled)
				{
					if (!command.AutoGenerated || status != CommandStatus.Executed)
					{
						GameView.SelectedCard = null;
					}
				}
				if (GameView.SelectedCard != null)
				{
					GameView.SelectedCard.SetGlowActive(true);
				}
				if (command.AutoGenerated)
				{
					if (AutoMagnetComponent.LastMagnetTimeMult > 0.5f)
					{
						AutoMagnetComponent.LastMagnetTimeMult -= 0.1f;
					}
				}
				else
				{
					AutoMagnetComponent.LastMagnetTimeMult = 1f;
				}
			}


			// On a single-game win, the save is cleared and the timer stops. The best time is kept
			// when it is lower or still 0, which means none yet. Then the win animation plays.
			if (Game.CheckWin() && !Online)
			{
				DebugOut.Log("WIN");

				StaticModel.Statistics.SingleGamesFinished++;
				StaticModel.SavedGame.Data = null;
				GameView.MenuView.Timer.Stop();
				if (GameView.MenuView.Timer.TotalSeconds < StaticModel.Statistics.SingleGamesBestTime ||
					StaticModel.Statistics.SingleGamesBestTime == 0)
				{
					StaticModel.Statistics.SingleGamesBestTime = GameView.MenuView.Timer.TotalSeconds;
				}
				StartCoroutine(ShowAnimationAndGo(new WinningAnimation(), SingleWinState.StateName));

			}
			else
			{
				AutoMagnetComponent.StartAutoMagnet();
				// Every other single-game outcome except a cancel is saved with the current
				// elapsed seconds.
				if (status != CommandStatus.Canceled && !Online)
				{
					SaveGame(GameView.MenuView.Timer.TotalSeconds);
				}
			}

		}

		public void ProcessCommand(MagicCommand command, CommandStatus status)
		{
			switch (status)
			{
				case CommandStatus.Executed:
					{
						// Index locates the card either in the stock and waste or in the tableau
						// named by Tableau. Revert and cancel change no view.
						if (command.StockAndWaste)
						{
							CardView cv = GameView.StockWasteView.GetMagicCard(command.Index);
							GameView.FoundationView.AddCard(cv, false);
							cv.MoveToPlace();
						}
						else
						{
							CardView cv = GameView.TableauPileViews[command.Tableau.Value].GetMagicCard(command.Index);
							GameView.FoundationView.AddCard(cv, false);
							cv.MoveToPlace();
						}
					}
					break;
				case CommandStatus.Reverted:
					break;
				case CommandStatus.Canceled:
					break;
			}
			UpdateAfterCommand(command, status);
		}

		public void ProcessCommand(FoundationFromTableauCommand command, CommandStatus status)
		{

			switch (status)
			{
				case CommandStatus.Executed:
					GameView.FoundationView.AddCard(GameView.TableauPileViews[command.Tableau].RemoveCard(), true);
					break;
				case CommandStatus.Reverted:
					// Undoing a foundation move switches the magnet toggle off. The card of that
					// suit comes back to the tableau, and ChangeShowIndex is applied.
					GameView.MenuView.MagnetButton.isOn = false;
					GameView.TableauPileViews[command.Tableau].AddCard(
						GameView.FoundationView.ReturnCard((byte)command.Suit), command.ChangeShowIndex, true);
					break;
				case CommandStatus.Canceled:
					// Cancels only log the model and view side by side, which helps when the two
					// disagree.
					DebugOut.Log("Can't complete command {0}: \nModel Tableau = {1}, \nView Tableau = {2}", command,
						Game.TableauPiles[command.Tableau], GameView.TableauPileViews[command.Tableau]);
					break;
			}
			UpdateAfterCommand(command, status);
		}

		public void ProcessCommand(FoundationFromWasteCommand command, CommandStatus status)
		{

			switch (status)
			{
				case CommandStatus.Executed:
					GameView.FoundationView.AddCard(GameView.StockWasteView.PopCard(), true);
					break;
				case CommandStatus.Reverted:
					GameView.MenuView.MagnetButton.isOn = false;
					GameView.StockWasteView.ReturnCard(
						GameView.FoundationView.ReturnCard((byte)command.Suit), true);
					break;
				case CommandStatus.Canceled:
					DebugOut.Log("Can't complete command {0}: \nModel Waste = {1}, \nView Waste = {2}",
						command, Game.StockAndWaste.PeekCard(),
						GameView.StockWasteView.PeekCard());
					break;
			}
			UpdateAfterCommand(command, status);
		}

		public void ProcessCommand(MoveCardStackCommand command, CommandStatus status)
		{

			switch (status)
			{
				case CommandStatus.Executed:
					// Cards from FromIndex upward leave the source pile. A revert takes them back
					// from ToIndex in the target pile and applies ChangeShowIndex.
					GameView.TableauPileViews[command.ToTableau].AddCards(
						GameView.TableauPileViews[command.FromTableau]
						.RemoveCards(command.FromIndex), false, false);
					break;
				case CommandStatus.Reverted:
					GameView.TableauPileViews[command.FromTableau].AddCards(
						GameView.TableauPileViews[command.ToTableau].RemoveCards(command.ToIndex), command.ChangeShowIndex, true);
					break;
				case CommandStatus.Canceled:
					DebugOut.Log("Can't complete command {0}: \nModel Tableau From = {1}, \nView Tableau From = {2}, " +
						"\n\nModel Tableau To = {3}, \nView Tableau To = {4}", command,
						Game.TableauPiles[command.FromTableau], GameView.TableauPileViews[command.FromTableau],
						Game.TableauPiles[command.ToTableau], GameView.TableauPileViews[command.ToTableau]);
					break;
			}
			UpdateAfterCommand(command, status);
		}

		public void ProcessCommand(NextStockCommand command, CommandStatus status)
		{

			switch (status)
			{
				case CommandStatus.Executed:
					// The waste's top card changes, so a selected waste card is deselected before
					// the view shows the model's new top card.
					if (GameView.SelectedCard != null && (GameView.SelectedCard.CardPlace as StockWasteView) == GameView.StockWasteView)
					{
						GameView.SelectedCard.Deselect();
					}
					GameView.StockWasteView.ShowNextCard(
						Game.StockAndWaste.PeekCard());
					break;
				case CommandStatus.Reverted:
					if (GameView.SelectedCard != null && (GameView.SelectedCard.CardPlace as StockWasteView) == GameView.StockWasteView)
					{
						GameView.SelectedCard.Deselect();
					}
					// Undo steps the waste view back to the card the model now shows on top.
					GameView.StockWasteView.ShowPrevCard(
						Game.StockAndWaste.PeekCard());
					break;
				case CommandStatus.Canceled:
					DebugOut.Log("Can't complete command {0}: \nModel Waste = {1}, \nView Waste = {2}", command,
						Game.StockAndWaste.PeekCard(), GameView.StockWasteView.PeekCard());
					break;
			}

			UpdateAfterCommand(command, status);
		}


		public void ProcessCommand(StackFromWasteCommand command, CommandStatus status)
		{

			switch (status)
			{
				case CommandStatus.Executed:
					// Moves the waste's top card onto the tableau pile, and a revert puts that
					// pile's top card back onto the waste.
					GameView.TableauPileViews[command.Tableau].AddCard(GameView.StockWasteView.PopCard(), false, false);
					break;
				case CommandStatus.Reverted:
					GameView.StockWasteView.ReturnCard(
						GameView.TableauPileViews[command.Tableau].RemoveCard(), true);
					break;
				case CommandStatus.Canceled:
					DebugOut.Log("Can't complete command {0}: \nModel Waste = {1}, \nView Waste = {2}, " +
						"\n\nModel Tableau {3}, \nView Tableau {4}", command,
						Game.StockAndWaste.PeekCard(), GameView.StockWasteView.PeekCard(),
						Game.TableauPiles[command.Tableau], GameView.TableauPileViews[command.Tableau]);
					break;
			}
			UpdateAfterCommand(command, status);
		}

		public void ProcessCommand(StackFromFoundationCommand command, CommandStatus status)
		{

			switch (status)
			{
				case CommandStatus.Executed:
					// Taking a card off the foundation also switches the magnet toggle off, and a
					// revert returns the tableau's top card to the foundation.
					GameView.MenuView.MagnetButton.isOn = false;
					GameView.TableauPileViews[command.Tableau].AddCard(
						GameView.FoundationView.ReturnCard((byte)command.Suit), false, false);
					break;
				case CommandStatus.Reverted:
					GameView.FoundationView.AddCard(
					GameView.TableauPileViews[command.Tableau].RemoveCard(), true);
					break;
				case CommandStatus.Canceled:
					DebugOut.Log(
						"Can't complete command {0}: \nModel foundation = {1}, \nView foundation = {2}, " +
						"\n\nModel Tableau {3}, \nView Tableau {4}", command, Game.Foundation,
						GameView.FoundationView, Game.TableauPiles[command.Tableau],
						GameView.TableauPileViews[command.Tableau]);
					break;
			}
			UpdateAfterCommand(command, status);
		}
	}
}

/*
 * Holds one solitaire deal, made up of stock and waste, tableau piles and foundation, and runs
 * moves as command objects against it. ExecuteCommand applies a command, records it for undo if it
 * is reversible, ends the game once the foundation is complete and then raises events. UndoCommand
 * pops the latest command and reverses it. Score moves when the foundation raises its card-added
 * or card-returned events, so placing or returning a foundation card updates it.
 */
using Solitaire.Game.Model.Commands;

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Solitaire.Game.Model
{
	public class Game
	{
		public delegate void OnGameScoreChangeDelegate (int oldScore, int newScore);

		private Stack<IGameCommand> history;

		/// <summary>
		/// Splits the layout in order: the first stockCards cards form the stock, then pile i takes
		/// the next i + 1 cards. With the defaults that is 24 + 1 + 2 + ... + 7 = 52 cards, so
		/// layout must hold at least that many.
		/// </summary>
		public Game (Card[] layout, bool allowStackFromFoundation = false, int stockCards = 24, int pilesNum = 7)
		{
			Card[] stock = new Card[stockCards];
			Card[][] piles = new Card[pilesNum][];
			for (int i = 0; i < stockCards; i++) {
				stock [i] = layout [i];
			}
			int layoutIndex = stockCards;
			for (int i = 0; i < piles.Length; i++) {
				piles [i] = new Card[i + 1];
				for (int j = 0; j < i + 1; j++) {
					piles [i] [j] = layout [layoutIndex++];
				}
			}
			Init (stock, piles, allowStackFromFoundation);
		}

		public Game (IEnumerable<Card> stock, IEnumerable<Card>[] piles, bool allowStackFromFoundation = false)
		{
			Init (stock, piles, allowStackFromFoundation);
		}

		/// <summary>
		/// Restores a saved game without calling Init, so CurrentState keeps its default, the first
		/// State value, BeforeStart.
		/// </summary>
		public Game (SerializableGameState gameState)
		{
			AllowStackFromFoundation = gameState.AllowStackFromFoundation;

			//StockAndWaste
			StockAndWaste = new StockAndWaste (
				gameState.Stock.Select (Card.FromID),
				gameState.Waste.Select (Card.FromID)
			);

			//TableauPiles
			TableauPiles = new TableauPile[gameState.TableauPiles.Length];
			for (int i = 0; i < TableauPiles.Length; i++) {
				TableauPiles [i] = new TableauPile (
					gameState.TableauPiles [i].Select (Card.FromID),
					gameState.ShowIndices [i]
				);
			}

			//Foundation
			Foundation = new Foundation (gameState.Foundation);
			Score = gameState.Score;
			Foundation.OnCardAdded += Foundation_OnCardAdded;
			Foundation.OnCardReturned += Foundation_OnCardReturned;

			// Saved commands are stored most recent first, as GetHistory returns them. Reversing
			// them before building the stack puts the most recent command back on top.
			history = new Stack<IGameCommand> (gameState.Commands.Reverse ());
		}

		public Game (CardDistributionGenerator generator, bool allowStackFromFoundation = false)
		{
			Init (generator.Stock, generator.Piles, allowStackFromFoundation);
		}

		public State CurrentState { get; private set; }

		public int Score { get; private set; }

		public Foundation Foundation { get; private set; }

		public StockAndWaste StockAndWaste { get; private set; }

		public TableauPile[] TableauPiles { get; private set; }

		public event Action<IGameCommand> OnCommandExecuted;

		public event Action<IGameCommand> OnCommandReverted;

		public event Action<IGameCommand> OnCommandCancelled;

		public event OnGameScoreChangeDelegate OnScoreChanged;

		public bool AllowStackFromFoundation { get; private set; }

		/// <summary>
		/// Listeners receive the old and new values before Score itself changes.
		/// </summary>
		public void ChangeScore (int delta)
		{
			if (OnScoreChanged != null) {
				OnScoreChanged (Score, Score + delta);
			}
			Score += delta;
		}

		private void UpdateFoundationScore (Suit suit)
		{
			ChangeScore (ScorePoints.FoundationPoints);
		}

		protected void callOnCommandExecuted (IGameCommand command)
		{
			DebugOut.Log ("Command executed: {0}", command);
			if (OnCommandExecuted != null) {
				OnCommandExecuted (command);
			}
		}

		protected void callOnCommandReverted (IGameCommand command)
		{
			DebugOut.Log ("Command reverted: {0}", command);
			if (OnCommandReverted != null) {
				OnCommandReverted (command);
			}
		}

		protected void callOnCommandCancelled (IGameCommand command)
		{
			DebugOut.Log ("Command cancelled: {0}", command);
			if (OnCommandCancelled != null) {
				OnCommandCancelled (command);
			}
		}

		private void Init (
		   IEnumerable<Card> stock,
		   IEnumerable<Card>[] piles,
		   bool allowStackFromFoundation = false)
		{
			AllowStackFromFoundation = allowStackFromFoundation;

			StockAndWaste = new StockAndWaste (stock);

			TableauPiles = new TableauPile[piles.Length];
			for (int i = 0; i < piles.Length; i++) {
				TableauPiles [i] = new TableauPile (piles [i], i);
			}

			Foundation = new Foundation ();
			Foundation.OnCardAdded += Foundation_OnCardAdded;
			Foundation.OnCardReturned += Foundation_OnCardReturned;

			history = new Stack<IGameCommand> ();

			CurrentState = State.BeforeStart;
		}

		public void Start ()
		{
			CurrentState = State.InProgress;
		}

		private void Foundation_OnCardReturned (Card card)
		{
			ChangeScore (ScorePoints.FoundationPenalty);
		}

		private void Foundation_OnCardAdded (Card card)
		{
			UpdateFoundationScore (card.Suit);
		}

		/// <summary>
		/// A reversible command is pushed for undo. One that is not reversible clears the history,
		/// so undo cannot step back past it. The win check runs before the executed event, so
		/// listeners already see State.End.
		/// </summary>
		public void ExecuteCommand (IGameCommand command)
		{
			if (command.Apply (this)) {
				if (command.Reversable (this)) {
					history.Push (command);
				} else {
					history.Clear ();
				}
				if (CheckWin ()) {
					EndGame ();
				}
				callOnCommandExecuted (command);
			} else {
				callOnCommandCancelled (command);
			}
		}

		public void EndGame ()
		{
			CurrentState = State.End;
		}

		public bool CheckWin ()
		{
			return Foundation.IsComplete ();
		}

		public bool CanUndo { get { return history.Count > 0; } }

		/// <summary>
		/// Does nothing when the history is empty. It does not recheck the win or change
		/// CurrentState.
		/// </summary>
		public void UndoCommand ()
		{
			if (CanUndo) {
				IGameCommand c = history.Pop ();
				c.Reverse (this);
				callOnCommandReverted (c);
			}
		}

		/// <summary>
		/// Returns the lowest pile index that accepts the card, skipping skipTableau. The default
		/// of -1 matches no pile.
		/// </summary>
		public int? FirstStackableTableauIndex (Card c, int skipTableau = -1)
		{
			for (int i = 0; i < TableauPiles.Length; i++) {
				if (i == skipTableau) {
					continue;
				}
				if (TableauPiles [i].CanStackCards (c)) {
					return i;
				}
			}
			return null;
		}

		public List<int> AllStackableTableauIndex (Card c, int skipTableau = -1)
		{
			var res = new List<int> ();
			for (int i = 0; i < TableauPiles.Length; i++) {
				if (i == skipTableau) {
					continue;
				}
				if (TableauPiles [i].CanStackCards (c)) {
					res.Add (i);
				}
			}
			return res;
		}

		/// <summary>
		/// Stack order, so the first element is the most recent command.
		/// </summary>
		public IGameCommand[] GetHistory ()
		{
			return history.ToArray ();
		}

		public enum State : int
		{
			BeforeStart, InProgress, End
		}
	}
}

/*
 * Plays an opponent's moves on a Game. StartGame runs a coroutine on the given MonoBehaviour that
 * waits, picks one command and executes it, then restarts itself until CheckWin is true.
 * FindCommand prefers foundation moves, then the tableau move from the pile with the highest
 * ShowCardsIndex, then cycles the stock looking for a waste card to play, breaking ties at random.
 * When nothing is found, foundation moves are switched off for a number of turns derived from the
 * highest foundation rank, so the bot tries other moves instead of repeating itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Solitaire.Game.Model.Commands;
using Solitaire.Utilities;

namespace Solitaire.Game.Model
{
	/// <summary>
	/// Klasa Bot opisuje turę przeciwnika.
	/// </summary>
	public class BotPlayer
	{
		private Game game = null;
		private MonoBehaviour monoBehaviour;

		private System.Random random;

		/// <summary>
		/// Turns left during which FindCommand runs with prioritizeFoundation false; it is
		/// decremented once per executed step.
		/// </summary>
		private int ignoreFoundationTurns = 0;

		/// <summary>
		/// Inicjalizuje tworzy <see cref="BotPlayer"/> korzystając z <paramref name="game"/>
		/// </summary>
		public BotPlayer(Game game, MonoBehaviour mono)
		{
			this.game = game;
			this.random = new System.Random();
			this.monoBehaviour = mono;
		}

		/// <summary>
		/// Zaczyna tę runkę
		/// </summary>
		public void StartGame()
		{
			monoBehaviour.StartCoroutine(WaitTimer_Elapsed());
		}

		/// <summary>
		/// Milliseconds between moves; WaitTimer_Elapsed multiplies by 0.001, so 1000 gives a
		/// one-second wait.
		/// </summary>
		private double GetInterval()
		{
			return 1000.0;
		}

		System.Collections.IEnumerator WaitTimer_Elapsed()
		{
			yield return new WaitForSeconds((float)GetInterval() * 0.001f);
			FindAndExecuteCommand();
			if (!game.CheckWin())
			{
				monoBehaviour.StartCoroutine(WaitTimer_Elapsed());
			}
		}

		private void FindAndExecuteCommand()
		{
			if (game.CheckWin())
			{
				return;
			}

			IGameCommand command = FindCommand(ignoreFoundationTurns == 0);
			if (ignoreFoundationTurns > 0)
			{
				ignoreFoundationTurns--;
			}
			if (command == null) //need to check if there is a point to go through all the stock, or we are in a loop!
			{
				byte maxFoundationRank = 0;
				for (int i = 0; i < 4; i++)
				{
					if ((byte)game.Foundation.GetCardRank((Suit)i) > maxFoundationRank)
					{
						maxFoundationRank = (byte)game.Foundation.GetCardRank((Suit)i);
					}
				}
				// Example: foundations topped at ranks 3, 5, 0 and 2 give 5, so 10 turns without
				// foundation priority.
				ignoreFoundationTurns += maxFoundationRank + 5;

				// The counter is now positive, so this call searches with prioritizeFoundation
				// false, which returns UndoCommand instead of null; the recursion stops after one
				// level.
				FindAndExecuteCommand();
			}
			else
			{
				game.ExecuteCommand(command);

				DebugOut.Log("Execute command: {0}", command.ToString());
			}
		}

		private IGameCommand FindCommand(bool prioritizeFoundation = true)
		{
			int mostCardsToMove = -1;
			IGameCommand bestCommand = null;
			if ((game.StockAndWaste.PeekCard() != null) && game.Foundation.CanPutCard(game.StockAndWaste.PeekCard()) && prioritizeFoundation)
			{
				return new FoundationFromWasteCommand();
			}
			for (int i = 0; i < game.TableauPiles.Length; i++)
			{

				if (game.TableauPiles[i].CardsCount == 0)
				{
					continue;
				}
				if (game.Foundation.CanPutCard(game.TableauPiles[i].LastCard) && prioritizeFoundation)
				{
					return new FoundationFromTableauCommand(i);
				}
				for (int j = 0; j < game.TableauPiles.Length; j++)
				{
					if (i == j)
						continue;
					// A pile shown from index 0 with a King at the bottom is never moved onto
					// another pile.
					if (game.TableauPiles[i].ShowCardsIndex == 0 && game.TableauPiles[i].PeekCards(0)[0].Rank == Rank.King)
					{
						continue;
					}
					if (game.TableauPiles[i].ShowCardsIndex >= mostCardsToMove && game.TableauPiles[j].CanStackCards(game.TableauPiles[i].PeekCards(game.TableauPiles[i].ShowCardsIndex)))
					{
						// On a tie, random.Next(10) is 6 to 9 in four of ten cases, keeping the
						// earlier choice.
						if (game.TableauPiles[i].ShowCardsIndex == mostCardsToMove && random.Next(10) > 5)
						{
							continue;
						}

						bestCommand = new MoveCardStackCommand(i, j, game.TableauPiles[i].ShowCardsIndex, -1);
						mostCardsToMove = game.TableauPiles[i].ShowCardsIndex;
					}
				}
			}
			if (bestCommand != null)
			{
				return bestCommand;
			}

			if (game.StockAndWaste.CardsCount > 0)
			{
				Card wasteCard = null;
				// Each NextStockCommand is really executed, so the stock is advanced once past its
				// card count; an early return leaves it wherever it stopped.
				for (int i = 0; i < game.StockAndWaste.CardsCount + 1; i++)
				{
					game.ExecuteCommand(new NextStockCommand());

					if ((game.StockAndWaste.PeekCard() != null) && game.Foundation.CanPutCard(game.StockAndWaste.PeekCard()) && prioritizeFoundation)
					{
						return new FoundationFromWasteCommand();
					}

					for (int j = 0; j < game.TableauPiles.Length; j++)
					{

						if ((game.StockAndWaste.PeekCard() != null) && game.TableauPiles[j].CanStackCards(game.StockAndWaste.PeekCard()))
						{
							// Next(100) above 50 happens for 49 of 100 values, so a later waste
							// match replaces the earlier one about half the time.
							if (bestCommand == null || random.Next(100) > 50)
							{
								wasteCard = game.StockAndWaste.PeekCard();
								bestCommand = new StackFromWasteCommand(j);
							}
						}

						if (!prioritizeFoundation)
						{
							for (int k = 0; k < 4; k++)
							{

								if (game.Foundation.GetCard((Suit)k) != null && game.TableauPiles[j].CanStackCards(game.Foundation.GetCard((Suit)k)))
								{
									if (bestCommand == null || random.Next(100) > 20)
									{
										wasteCard = game.StockAndWaste.PeekCard();
										bestCommand = new StackFromFoundationCommand((Suit)k, j);
									}
								}
							}
						}
					}
				}
				if (bestCommand != null && wasteCard != null)
				{
					// Advances the stock until the remembered card is on top again, so the
					// returned command acts on it.
					while (game.StockAndWaste.PeekCard() != wasteCard)
					{
						game.ExecuteCommand(new NextStockCommand());
					}

					DebugOut.Log("Waste card: {0}", wasteCard);
				}
			}

			if (bestCommand == null)
			{
				if (!prioritizeFoundation)
				{
					// With foundation moves suppressed and nothing else found, the bot undoes a
					// move.
					return new UndoCommand();
				}
			}
			return bestCommand;
		}
	}
}

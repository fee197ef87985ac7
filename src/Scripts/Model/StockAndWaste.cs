/*
 * Models the face-down stock and face-up waste as two double-ended stacks. NextCard moves the top
 * stock card onto the waste, and PrevCard does the reverse. When the source side is empty, the two
 * stacks trade places instead.
 */
using System.Collections.Generic;
using System.Linq;

using Solitaire.Utilities;

namespace Solitaire.Game.Model
{
	public class StockAndWaste
	{
		private DoubleDirectionStack<Card> stock;
		private DoubleDirectionStack<Card> waste;

		public StockAndWaste (IEnumerable<Card> cards)
		{
			stock = new DoubleDirectionStack<Card> (cards);
			waste = new DoubleDirectionStack<Card> ();
		}

		public StockAndWaste (IEnumerable<Card> stock, IEnumerable<Card> waste)
		{
			this.stock = new DoubleDirectionStack<Card> (stock);
			this.waste = new DoubleDirectionStack<Card> (waste);
		}

		public Card PeekCard () {
			return waste.Count > 0 ? waste.Peek () : null;
		}

		public Card GetCard ()
		{
			return waste.Count > 0 ? waste.Pop () : null;
		}

		public Card GetMagicCard (int index)
		{
			// The index counts over GetAllCards, stock first. Values below the stock count remove
			// from the stock, and the rest from the waste.
			bool isStock = index < stock.Count;
			Card c = GetAllCards () [index];
			if (isStock)
				stock.GetLinkedList ().Remove (c);
			else
				waste.GetLinkedList ().Remove (c);
			return c;
		}

		public void NextCard ()
		{
			if (stock.Count == 0) {
				if (waste.Count > 0) {
					swapStockAndWaste ();
				}
			} else {
				waste.Push (stock.Pop ());
			}
		}

		public void PrevCard ()
		{
			if (waste.Count == 0) {
				if (stock.Count > 0) {
					swapStockAndWaste ();
				}
			} else {
				stock.Push (waste.Pop ());
			}
		}

		private void swapStockAndWaste ()
		{
			// After the swap, the side holding the cards gets its PopLast flag flipped, so its
			// cards are taken from the other end without being reordered.
			StaticUtilities.Swap (ref stock, ref waste);

			if (waste.Count == 0) {
				stock.PopLast = !stock.PopLast;
			} else {
				waste.PopLast = !waste.PopLast;
			}
		}

		public void ReturnCard (Card c)
		{
			waste.Push (c);
		}

		public int StockCardsCount { get { return stock.Count; } }

		public int WasteCardsCount { get { return waste.Count; } }

		public int CardsCount { get { return StockCardsCount + WasteCardsCount; } }

		public List<Card> GetAllCards ()
		{
			return stock.ToOrder ().Concat (waste.ToOrder ()).ToList ();
		}
	}
}

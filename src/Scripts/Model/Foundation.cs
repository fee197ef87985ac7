/*
 * Keeps each suit's foundation pile as one byte, indexed by Suit, holding the rank of the top
 * card, with 0 meaning empty. A card goes on only when it is exactly one rank above the stored
 * value, and cards come back off one at a time. Each change raises an event that Game turns into a
 * score change.
 */
using System;
using System.Linq;

using UnityEngine;

namespace Solitaire.Game.Model
{
	public class Foundation
	{
		private byte[] foundation;

		public Foundation ()
		{
			foundation = new byte[4];
			for (int i = 0; i < foundation.Length; i++) {
				foundation [i] = 0;
			}
		}

		public Foundation (byte[] Ranks)
		{
			this.foundation = Ranks;
		}

		public event Action<Card> OnCardAdded;
		public event Action<Card> OnCardReturned;

		public int NumberOfSuits { get { return foundation.Length; } }

		public Card ReturnCard (Suit suit)
		{ 
			if ((byte)GetCardRank (suit) != 0) {
				Card c = GetCard (suit);
				foundation [(byte)suit] -= 1;
				if (OnCardReturned != null) {
					OnCardReturned (c);
				}
				return c;
			}
			return null;
		}

		public Card GetNextMinCard ()
		{
			// Looks for the lowest stored rank below King. The strict comparison keeps the lower
			// suit index on ties. For ranks 3, 1 and 5 it picks suit 1 and returns its next card,
			// rank value 2. If every suit is at King, it returns null.
			int min = (int)Rank.King + 1;
			int minSuit = foundation.Length + 1;

			for (int i = 0; i < foundation.Length; i++) {
				byte r = foundation [i];
				if (r < min - 1) {
					min = r + 1;
					minSuit = i;
				}
			}

			return minSuit == foundation.Length + 1
				? null
				: new Card ((Suit)minSuit, (Rank)min);
		}

		public Card GetCard (Suit suit)
		{
			var rank = GetCardRank (suit);
			return rank == 0
				? null
				: new Card (suit, GetCardRank (suit));
		}

		public Rank GetCardRank (Suit suit)
		{
			return (Rank)foundation [(byte)suit];
		}

		public bool CanPutCard (Card card)
		{
			// The byte values are promoted to int. A card that is more than one rank above the
			// stored value, or below it, gives a difference other than 1 and is refused.
			return card != null
				&& ((byte)card.Rank - foundation [(byte)card.Suit]) == 1;
		}

		public bool TryPutCard (Card card)
		{
			bool res = CanPutCard (card);
			if (res) {
				foundation [(byte)card.Suit] += 1;
				if (OnCardAdded != null) {
					OnCardAdded (card);
				}
			}
			return res;
		}

		public bool IsSuitComplete (byte suit)
		{
			return foundation [suit] >= (byte)Rank.King;
		}

		public bool IsSuitComplete (Suit suit)
		{
			return IsSuitComplete ((byte)suit);
		}

		public bool IsComplete ()
		{
			bool res = true;
			for (byte s = 0; s < foundation.Length; s++) {
				res = res && IsSuitComplete (s);
			}
			return res;
		}

		public override string ToString ()
		{
			return string.Format ("[Foundation {0}]", string.Join (", ", (foundation.Select ((r, s) => r > 0 ? new Card ((Suit)s, (Rank)r).ToString () : ((Suit)s).ToString ())).ToArray ()));
		}
	}
}

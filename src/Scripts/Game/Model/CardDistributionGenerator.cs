using Solitaire.Utilities;

using System.Collections.Generic;
using System.Linq;

namespace Solitaire.Game.Model
{
	/// <summary>
	/// Klasa opisuje generator rozłożenia kart:
	/// Zeby utrzymac symetrie ze wzgledu na kolor, dobrania kart w dwie kolory wiecej niz 50% dostanie kontener poniżej.
	/// Biora 2 pary kolorów, z par (Kier, Karo), (Pik, Trefl) robimy zbiory kart z >halfa w kolejnosci malejacej.
	/// Niech X = 52 - (suma(od 1 do n)). Randomizujemy, czy bierzemy kartę na stos.
	/// Z pozostałych zrobic losowy stos Talii.
	/// </summary>
	public class CardDistributionGenerator
	{
		private List<Card> stock;
		private List<Card>[] piles;
		private int? seed;
		public CardDistributionGenerator(int? seed = null, int pilesNum = 7)
		{
			piles = new List<Card>[pilesNum];
			this.seed = seed;
		}

		public List<Card> Stock
		{
			get
			{
				if (stock == null)
				{
					Generate();
				}
				return stock;
			}
		}

		public List<Card>[] Piles
		{
			get
			{
				if (stock == null)
				{
					Generate();
				}
				return piles;
			}
		}

		public void Generate()
		{
			stock = new List<Card>();
			for (int i = 0; i < piles.Length; i++)
			{
				piles[i] = new List<Card>();
			}

			System.Random random;
			if (seed != null)
			{
				random = new System.Random((int)seed);
			}
			else
			{
				random = new System.Random();
			}

			System.Collections.Generic.List<Card>[] cards = new List<Card>[4];
			Suit[] s1 = { Suit.Clubs, Suit.Spades }, s2 = { Suit.Diamonds, Suit.Hearts };
			for (int i = 0; i < 2; i++)
			{
				cards[i * 2] = new List<Card>();
				cards[i * 2 + 1] = new List<Card>();
				// Odd and even ranks take opposite colour pairs, and the swap flips the pairs for
				// the second two lists. Last() draws the lowest remaining rank first.
				for (byte k = (byte)Rank.King; k >= 1; k--)
				{
					s1.ShuffleStdRnd(random);
					s2.ShuffleStdRnd(random);
					cards[i * 2].Add(new Card(((k & 1) == 1 ? s2[0] : s1[0]), (Rank)k));
					cards[i * 2 + 1].Add(new Card(((k & 1) == 1 ? s2[1] : s1[1]), (Rank)k));
				}
				StaticUtilities.Swap(ref s1, ref s2);
			}

			// With 7 piles this gives 7*8/2 = 28 tableau cards and 24 stock cards.
			int tableauCardCount = piles.Length * (1 + piles.Length) / 2;
			int stockCardCount = 52 - tableauCardCount;
			int tableauCardsDealt = 0;

			for (int i = 0; i < 52; i++)
			{
				int column = random.Next(piles.Length * 2);
				int set = random.Next(cards.Length);
				// Empty lists are skipped in turn. Since 52 draws take 52 cards, some list is
				// always non-empty.
				while (cards[set].Count == 0)
				{
					set = (set + 1) % (cards.Length);
				}

				Card card = cards[set].Last();
				cards[set].RemoveAt(cards[set].Count - 1);

				// Columns 0 to n go to the tableau while the stock still has room. Once the stock
				// is full, every card goes to the tableau, and once the tableau is full, every
				// card goes to the stock.
				if (tableauCardsDealt < tableauCardCount && (stock.Count >= stockCardCount || column <= piles.Length))
				{
					if (column >= piles.Length)
					{
						column -= piles.Length;
					}
					tableauCardsDealt++;
					// Pile i holds at most i+1 cards, so overflow moves on to the next pile and
					// wraps around.
					while (piles[column].Count >= column + 1)
					{
						column = (column + 1) % piles.Length;
					}
					piles[column].Add(card);
				}
				else
				{
					stock.Add(card);
				}
			}
		}


		/// <summary>
		/// The layout is the stock first, then each pile in order, so pile lengths are needed to
		/// read it back.
		/// </summary>
		public byte[] GetLayout()
		{
			List<byte> cardsLayout = new List<byte>();

			// Stock
			for (int i = 0; i < Stock.Count; ++i)
			{
				cardsLayout.Add(Stock[i].GetID());
			}

			// Tableau
			for (int i1 = 0; i1 < Piles.Length; ++i1)
			{
				for (int i2 = 0; i2 < Piles[i1].Count; ++i2)
				{
					cardsLayout.Add(Piles[i1][i2].GetID());
				}
			}

			return cardsLayout.ToArray();
		}
	}
}

/*
 * Unit tests of the card game model that run without the engine harness. They cover tableau and
 * foundation stacking rules, stepping the stock back after it runs out, and the magic command that
 * moves the lowest missing card to the foundation. Games are built through Deal so each test fixes
 * the stock and tableau contents.
 */
using System.Linq;
using Solitaire.Game.Model;
using Solitaire.Game.Model.Commands;
using Xunit;

namespace Tests
{
    public class ModelTests
    {
        static Card C(Suit s, Rank r) => new Card(s, r);

        // Pile i shows its cards from index i on, as in a deal.
        static Game Deal(Card[] stock, params Card[][] piles) => new Game(stock, piles, true);

        [Fact]
        public void TableauTakesKingOnEmptyAndAlternatingColoursOneLowerFoundationAscendingBySuit()
        {
            // An empty tableau accepts only a King. A non-empty one accepts the other colour one
            // rank lower, so Hearts Five fits on Spades Six while Clubs Five and Diamonds Four do
            // not.
            var empty = new TableauPile(new Card[0]);
            Assert.True(empty.CanStackCards(C(Suit.Spades, Rank.King)));
            Assert.False(empty.CanStackCards(C(Suit.Spades, Rank.Queen)));
            var pile = new TableauPile(new[] { C(Suit.Spades, Rank.Six) });
            Assert.True(pile.CanStackCards(C(Suit.Hearts, Rank.Five)));
            Assert.False(pile.CanStackCards(C(Suit.Clubs, Rank.Five)));
            Assert.False(pile.CanStackCards(C(Suit.Diamonds, Rank.Four)));

            // Each suit starts at Ace. After Hearts Ace and Two, GetNextMinCard reports Clubs Ace
            // as the lowest card still missing.
            var foundation = new Foundation();
            Assert.False(foundation.TryPutCard(C(Suit.Hearts, Rank.Two)));
            Assert.True(foundation.TryPutCard(C(Suit.Hearts, Rank.Ace)));
            Assert.False(foundation.CanPutCard(C(Suit.Clubs, Rank.Two)));
            Assert.True(foundation.TryPutCard(C(Suit.Hearts, Rank.Two)));
            Assert.Equal(C(Suit.Clubs, Rank.Ace), foundation.GetNextMinCard());
            Assert.False(foundation.IsComplete());
        }

        [Fact]
        public void UndoOfTheStockRoundGoesBack()
        {
            // Holds cards with IDs 0 to 2. Four NextCard calls run past the last card, so nothing
            // is shown, and each PrevCard steps back one card, from ID 2 to ID 1.
            var stock = new StockAndWaste(Enumerable.Range(0, 3).Select(i => Card.FromID((byte)i)));
            for (int i = 0; i < 4; i++)
                stock.NextCard();
            Assert.Null(stock.PeekCard());
            stock.PrevCard();
            Assert.Equal(2, stock.PeekCard().GetID());
            stock.PrevCard();
            Assert.Equal(1, stock.PeekCard().GetID());
        }

        [Fact]
        public void MagicTakesTheLowestMissingCardFromTableauOrStockAndCannotBeUndone()
        {
            // Clubs Ace lies hidden under Hearts King in pile 1, and Diamonds Ace is in the stock.
            // The first magic takes the Clubs Ace from the tableau, leaves pile 1 shown from index
            // 0 and allows no undo.
            var game = Deal(new[] { C(Suit.Hearts, Rank.Two), C(Suit.Diamonds, Rank.Ace) },
                new[] { C(Suit.Clubs, Rank.Two) }, new[] { C(Suit.Clubs, Rank.Ace), C(Suit.Hearts, Rank.King) });
            game.ExecuteCommand(new NextStockCommand());
            var magic = new MagicCommand();
            game.ExecuteCommand(magic);
            Assert.Equal(1, magic.Tableau);
            Assert.Equal(0, game.TableauPiles[1].ShowCardsIndex);
            Assert.False(game.CanUndo);
            // The second magic takes Diamonds Ace from the stock side, which empties the stock and
            // leaves Hearts Two on the waste; two magic moves give a score of 2.
            var next = new MagicCommand();
            game.ExecuteCommand(next);
            Assert.True(next.StockAndWaste);
            Assert.Equal(0, game.StockAndWaste.StockCardsCount);
            Assert.Equal(C(Suit.Hearts, Rank.Two), game.StockAndWaste.PeekCard());
            Assert.Equal(Rank.Ace, game.Foundation.GetCardRank(Suit.Diamonds));
            Assert.Equal(2, game.Score);
        }
    }
}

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
            var empty = new TableauPile(new Card[0]);
            Assert.True(empty.CanStackCards(C(Suit.Spades, Rank.King)));
            Assert.False(empty.CanStackCards(C(Suit.Spades, Rank.Queen)));
            var pile = new TableauPile(new[] { C(Suit.Spades, Rank.Six) });
            Assert.True(pile.CanStackCards(C(Suit.Hearts, Rank.Five)));
            Assert.False(pile.CanStackCards(C(Suit.Clubs, Rank.Five)));
            Assert.False(pile.CanStackCards(C(Suit.Diamonds, Rank.Four)));

            var foundation = new Foundation();
            Assert.False(foundation.TryPutCard(C(Suit.Hearts, Rank.Two)));
            Assert.True(foundation.TryPutCard(C(Suit.Hearts, Rank.Ace)));
            Assert.False(foundation.CanPutCard(C(Suit.Clubs, Rank.Two)));
            Assert.True(foundation.TryPutCard(C(Suit.Hearts, Rank.Two)));
            Assert.Equal(C(Suit.Clubs, Rank.Ace), foundation.GetNextMinCard());
            Assert.False(foundation.IsComplete());
        }

        [Fact]
        public void TakingTheFirstShownCardTurnsTheOneBelowAndUndoTurnsItBack()
        {
            var game = Deal(new Card[0], new[] { C(Suit.Spades, Rank.Six) }, new[] { C(Suit.Diamonds, Rank.King), C(Suit.Hearts, Rank.Five) });
            game.ExecuteCommand(new MoveCardStackCommand(1, 0, 1));
            Assert.Equal(0, game.TableauPiles[1].ShowCardsIndex);
            Assert.Equal(C(Suit.Hearts, Rank.Five), game.TableauPiles[0].LastCard);
            game.UndoCommand();
            Assert.Equal(1, game.TableauPiles[1].ShowCardsIndex);
            Assert.Equal(C(Suit.Hearts, Rank.Five), game.TableauPiles[1].LastCard);
            Assert.False(game.CanUndo);
        }

        [Fact]
        public void StockGoesRoundInTheSameOrderAndUndoOfTheRoundGoesBack()
        {
            var stock = new StockAndWaste(Enumerable.Range(0, 3).Select(i => Card.FromID((byte)i)));
            for (int round = 0; round < 2; round++)
            {
                for (int i = 0; i < 3; i++)
                {
                    stock.NextCard();
                    Assert.Equal(i, stock.PeekCard().GetID());
                }
                stock.NextCard();
                Assert.Null(stock.PeekCard());
                Assert.Equal(3, stock.StockCardsCount);
            }
            stock.PrevCard();
            Assert.Equal(2, stock.PeekCard().GetID());
            stock.PrevCard();
            Assert.Equal(1, stock.PeekCard().GetID());
        }

        [Fact]
        public void SavedGameComesBackWithLayoutScoreAndAnUndoableHistory()
        {
            var game = new Game(new CardDistributionGenerator(7), true);
            game.ExecuteCommand(new NextStockCommand());
            game.ExecuteCommand(new NextStockCommand());
            game.ChangeScore(3);
            var json = new SerializableGameState(game, 12.5f).Serialize();
            var copy = new Game(SerializableGameState.Deserialize(json));
            Assert.Equal(json, new SerializableGameState(copy, 12.5f).Serialize());
            Assert.Equal(3, copy.Score);
            copy.UndoCommand();
            Assert.Equal(game.StockAndWaste.GetAllCards()[23], copy.StockAndWaste.PeekCard());
            Assert.Equal(23, copy.StockAndWaste.StockCardsCount);
        }

        [Fact]
        public void MagicTakesTheLowestMissingCardFromTableauOrStockAndCannotBeUndone()
        {
            var game = Deal(new[] { C(Suit.Hearts, Rank.Two), C(Suit.Diamonds, Rank.Ace) },
                new[] { C(Suit.Clubs, Rank.Two) }, new[] { C(Suit.Clubs, Rank.Ace), C(Suit.Hearts, Rank.King) });
            game.ExecuteCommand(new NextStockCommand());
            var magic = new MagicCommand();
            game.ExecuteCommand(magic);
            Assert.Equal(1, magic.Tableau);
            Assert.Equal(0, game.TableauPiles[1].ShowCardsIndex);
            Assert.False(game.CanUndo);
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

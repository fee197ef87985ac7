/*
 * Tests rules and input inside a single game, plus the BotPlayer. One test deals a real game and
 * then loads the fixed Layout through the saved-game path. It then drives cards directly through
 * their pointer and drag handlers, checking hints, moves, undo, the magnet, score, sounds and the
 * pause timer. The other test builds a Game without UI and lets a BotPlayer play it to the end.
 * Cards turns short codes into Card values so that layouts can be written as text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Solitaire.Data;
using Solitaire.Game.Controller;
using Solitaire.Game.Model;
using Solitaire.Game.View;
using Solitaire.Global.Model;
using Solitaire.MainMenu.Controller;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class GameTests
    {
        static Card C(Suit s, Rank r) => new Card(s, r);

        /// <summary>
        /// Each code is a rank letter then a suit letter. The suit is the index in "CDHS" and the
        /// rank the index in " A23456789TJQK"; the leading space makes A equal 1. For example, "TD"
        /// gives rank 10 and suit 1.
        /// </summary>
        static Card[] Cards(string names) => names.Split(' ').Select(n => C(
            (Suit)"CDHS".IndexOf(n[n.Length - 1]), (Rank)(" A23456789TJQK".IndexOf(n[0])))).ToArray();

        // Shown on top: AH, 2C, 5H (5D under it), 6S, 9D, 8H, 6C.
        static Game Layout() => new Game(Cards("AC AD AS 2D 2H 2S 3C 3D 3H 3S 4C 4D 4H 4S 5C 5S 6D 6H KC KH KS QH QS JS"), new[]
        {
            Cards("AH"), Cards("KD 2C"), Cards("QD 5D 5H"), Cards("JD JC JH 6S"), Cards("TD TC TH TS 9D"),
            Cards("9C 9H 9S 8D 8C 8H"), Cards("8S 7D 7C 7H 7S QC 6C"),
        }, true);

        [Fact]
        public void SingleGameDealsAndPlaysByClickDragUndoHintMagnetWithScoreAndTimer()
        {
            using (var h = new Harness(Scenes.MenuScene))
            {
                h.Until(() => h.State == MainMenuState.StateName);
                h.Call("MainMenuView.CallOnOnNewGamePressed");
                h.Until(() => h.State == GameState.StateName);
                var view = h.Find<GameState>().GameView;
                Assert.Equal(24, view.StockWasteView.GetStockCards().Count);
                // Pile i holds i cards and only its top card is face up.
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, view.TableauPileViews.Select(p => p.CardViews.Count));
                Assert.All(view.TableauPileViews, p => Assert.Equal(p.LastCard, p.CardViews.Single(c => c.FaceUp)));
                var first = view.StockWasteView.GetStockCards()[0].Card;
                // Twenty-four presses move every stock card to the waste. The twenty-fifth turns
                // the waste back over and leaves it empty, so the next press shows the first stock
                // card again.
                for (int i = 0; i < 25; i++)
                    view.StockWasteView.NextCardPress();
                Assert.Empty(view.StockWasteView.GetWasteCards());
                view.StockWasteView.NextCardPress();
                Assert.Equal(first, view.StockWasteView.PeekCard().Card);

                StaticModel.SavedGame.Data = new SerializableGameState(Layout(), 0);
                UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.GameScene);
                h.Frames(0.5f);
                var state = h.Find<GameState>();
                view = state.GameView;
                var piles = view.TableauPileViews;
                // The ghost card used for hints shows the same card, so it is excluded to get the
                // real one.
                CardView Find(string name) => Object.FindObjectsOfType<CardView>().First(v => v.Card == Cards(name)[0] && v != view.GhostCard);
                string Score() => view.MenuView.Player1View.ScoreText.text;

                var ghosts = new List<string>();
                for (int i = 0; i < 5; i++)
                {
                    state.Hint();
                    ghosts.Add(view.GhostCard.FaceUp ? view.GhostCard.Card.ToString() : "stock");
                    h.Until(() => view.MenuView.HintButton.interactable);
                }
                Assert.Equal(new[] { "Ace of Hearts", "Ace of Hearts", "Five of Hearts", "Five of Hearts", "stock" }, ghosts);

                Find("AH").OnPointerClick(null);
                Find("AH").OnPointerClick(null);
                Assert.Equal(Cards("AH")[0], piles[1].LastCard.Card);
                Find("AH").OnPointerClick(null);
                // Two more clicks take the card off pile 1 again, which scores the single point
                // checked next.
                Find("AH").OnPointerClick(null);
                Assert.Equal("1", Score());
                Assert.Equal("Card", h.Find<AudioSource>().clip.name);
                view.MenuView.CallOnHint();
                Assert.Equal("Button", h.Find<AudioSource>().clip.name);
                Find("5H").OnPointerClick(null);
                // A click selects the card and pointer-up on a pile drops it there.
                piles[3].OnPointerUp(null);
                Assert.Equal(Cards("5H")[0], piles[3].LastCard.Card);
                h.Frames(0.5f);

                var five = Find("5D");
                Assert.True(five.FaceUp);
                // The drag starts at the card's own position and ends over pile 6's top card; that
                // drop point decides the target pile.
                five.OnBeginDrag(new PointerEventData { position = five.transform.position });
                five.OnDrag(new PointerEventData { position = piles[6].LastCard.transform.position });
                five.OnEndDrag(null);
                Assert.Equal(five, piles[6].LastCard);
                // Moving the last face-up card off pile 2 turns the card beneath it face up, and
                // undo turns it back down.
                Assert.True(piles[2].LastCard.FaceUp);
                state.Undo();
                Assert.Equal(five, piles[2].LastCard);
                Assert.False(piles[2].CardViews[0].FaceUp);

                Find("AH").OnPointerClick(null);
                Find("AH").OnPointerClick(null);
                Assert.Equal(Cards("AH")[0], piles[1].LastCard.Card);
                // The score reads 0 at this point even though it read 1 earlier.
                Assert.Equal("0", Score());
                view.MenuView.MagnetButton.isOn = true;
                // Turning the magnet on makes a move without input, which raises the score to 1
                // and leaves 2C on top of pile 1.
                h.Until(() => Score() == "1");
                Assert.Equal(Cards("2C")[0], piles[1].LastCard.Card);

                float time = view.MenuView.Timer.TotalSeconds;
                Assert.True(time > 1);
                EngineHost.PressKey(KeyCode.Escape);
                h.Until(() => h.State == PauseState.StateName);
                // Re-read after the pause state is reached, so the check covers only time spent
                // paused.
                time = view.MenuView.Timer.TotalSeconds;
                h.Frames(2);
                Assert.Equal(time, view.MenuView.Timer.TotalSeconds);
            }
        }

        [Fact]
        public void BotPlaysADealtGameThroughTheGameUntilItWinsThenStops()
        {
            using (new Harness())
            {
                // Built without scene or views; counting OnCommandExecuted measures every move the
                // bot makes.
                var game = new Game(new CardDistributionGenerator(4), true);
                int moves = 0;
                game.OnCommandExecuted += c => moves++;
                game.Start();
                var bot = new BotPlayer(game, new GameObject("Bot").AddComponent<MonoBehaviour>());
                // The bot's private random source is replaced with a seeded one so its moves
                // repeat from run to run.
                typeof(BotPlayer).GetField("random", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(bot, new System.Random(1));
                bot.StartGame();
                // Each frame advances one second, giving the bot at most 300 seconds to win.
                for (int second = 0; second < 300 && !game.CheckWin(); second++)
                    EngineHost.Frame(1);
                Assert.Equal(Game.State.End, game.CurrentState);
                int done = moves;
                // Two more frames after the win must run no commands, so the bot stops once the
                // game ends.
                EngineHost.Frame(1);
                EngineHost.Frame(1);
                Assert.Equal(done, moves);
            }
        }
    }
}

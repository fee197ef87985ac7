/*
 * Tests the single-player game flow through a Harness. The flow covers pause, continue, restart
 * and exit, winning with its statistics, resuming a saved game in a fresh Harness that shares the
 * prefs file, and two UI pieces: the scene-change cover with its loader, and ScrollButton. NewGame
 * is the common start: it opens the menu scene, starts a new game and waits until the screen
 * transition ends. Layout turns a game into a serialised string, so two deals can be compared as
 * text. Field reads private fields through reflection for components that do not expose what a
 * test needs.
 */
using System.Linq;
using Solitaire.Data;
using Solitaire.Game.Controller;
using Solitaire.Game.Model;
using Solitaire.Game.View;
using Solitaire.Global.Model;
using Solitaire.Global.View;
using Solitaire.Login.Controller;
using Solitaire.MainMenu.Controller;
using Solitaire.MainMenu.View;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class GameFlowTests
    {
        /// <summary>
        /// Serialises the current model, so equal strings mean equal card layouts. Restart and
        /// resume checks compare these strings.
        /// </summary>
        static string Layout(GameState g) => new SerializableGameState(g.Game, 0).Serialize();

        /// <summary>
        /// Reads a private instance field by name. If the field does not exist, GetField returns
        /// null and the call throws NullReferenceException.
        /// </summary>
        static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// prefs is a prefs file path handed to the Harness. Passing another harness's PrefsFile
        /// lets a new harness see that one's saved game.
        /// </summary>
        static Harness NewGame(string prefs = null)
        {
            var h = new Harness(Scenes.MenuScene, prefs);
            h.Until(() => h.State == MainMenuState.StateName);
            h.Call("MainMenuView.CallOnOnNewGamePressed");
            // Waiting for ScreenManager to go inactive ensures the fade has finished, so input and
            // timers are not taken mid-transition.
            h.Until(() => h.State == GameState.StateName && !ScreenManager.IsActive);
            return h;
        }

        [Fact]
        public void PauseContinuesRestartsWithANewDealOrExits()
        {
            using (var h = NewGame())
            {
                var game = h.Find<GameState>();
                var timer = game.GameView.MenuView.Timer;
                h.Call("GameState.GoToPauseMenu");
                Assert.Equal(PauseState.StateName, h.State);
                float paused = timer.TotalSeconds;
                h.Call("PauseMenuView.CallOnContinue");
                h.Frames(1.5f);
                // The timer must move again after Continue; a timer left paused would fail this.
                Assert.True(timer.TotalSeconds > paused);

                // One automatic move is made first, so the captured layout differs from a fresh
                // deal even if the deal repeated.
                h.Call("GameState.DoMagic");
                string layout = Layout(game);
                h.Call("GameState.GoToPauseMenu");
                h.Call("PauseMenuView.CallOnRestart");
                Assert.Equal(GameState.StateName, h.State);
                Assert.NotEqual(layout, Layout(game));
                Assert.Equal(0, game.Game.Score);
                Assert.Equal("0", game.GameView.MenuView.Player1View.ScoreText.text);
                // Restart resets the timer as well as the score and its label; under one second
                // allows the frames already stepped.
                Assert.True(timer.TotalSeconds < 1);

                h.Call("GameState.GoToPauseMenu");
                h.Call("PauseMenuView.CallOnExit");
                h.Until(() => h.State == MainMenuState.StateName);
            }
        }

        /// <summary>
        /// Fifty-two DoMagic calls finish the game; the win screen is later expected to show a
        /// score of 52. The one-second step lets the win handling run.
        /// </summary>
        static void Win(Harness h)
        {
            for (int i = 0; i < 52; i++)
                h.Call("GameState.DoMagic");
            h.Frames(1);
        }

        [Fact]
        public void WinAnimatesShowsScoreAndTimeAndCountsStatistics()
        {
            using (var h = NewGame())
            {
                var game = h.Find<GameState>();
                // Two seconds are played first, so the recorded best time is at least 2.
                h.Frames(2);
                Win(h);
                var card = game.GameView.FoundationView.Cards[0][0];
                // Foundation cards stop being interactable after the win and are moved under their
                // TopParent for the win animation.
                Assert.False(card.Interactable);
                Assert.Same(card.TopParent, card.transform.parent);
                // Winning clears the saved game, so Continue has nothing to resume.
                Assert.Null(StaticModel.SavedGame.Data);
                Assert.Equal(1, StaticModel.Statistics.SingleGamesFinished);
                float best = StaticModel.Statistics.SingleGamesBestTime;
                Assert.True(best >= 2);
                h.Until(() => h.State == SingleWinState.StateName);
                Assert.Contains("Score: 52", Example.Program.Show());
                // The time text is built as "00:0" plus whole seconds, which holds only while the
                // best time is under ten seconds.
                Assert.Contains("Time: 00:0" + (int)best, Example.Program.Show());

                var view = h.Find<SingleWinView>();
                h.Until(() => view.RestartButton.interactable);
                view.RestartButton.onClick.Invoke();
                Assert.Equal(GameState.StateName, h.State);
                Assert.Equal(0, game.Game.Score);
                // The second game lasts longer than the first, so the best time must stay
                // unchanged while the finished count rises to 2.
                h.Frames(4);
                Win(h);
                Assert.Equal(2, StaticModel.Statistics.SingleGamesFinished);
                Assert.Equal(best, StaticModel.Statistics.SingleGamesBestTime);
                h.Until(() => h.State == SingleWinState.StateName && view.ExitButton.interactable);
                h.Call("SingleWinView.CallOnExit");
                h.Until(() => h.State == MainMenuState.StateName);
            }
        }

        [Fact]
        public void ContinueAfterQuitRestoresLayoutScoreTimeAndUndo()
        {
            using (var first = NewGame())
            {
                // Cards in id order: pile 1 is the King of Diamonds face down under the Ace of Hearts.
                StaticModel.SavedGame.Data = new SerializableGameState(new Game(Enumerable.Range(0, 52).Select(i => Card.FromID((byte)i)).ToArray()), 0);
                UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.GameScene);
                // Stepping three seconds here makes the saved elapsed time exceed 2, as checked
                // after the resume.
                first.Frames(3);
                var played = first.Find<GameState>();
                for (int i = 0; i < 3; i++)
                    first.Call("StockWasteView.NextCardPress");
                // Two clicks on the same card move it, and the card left on top of pile 1 is
                // turned face up.
                first.Call("CardView#AceofHearts.OnPointerClick", "0,0");
                first.Call("CardView#AceofHearts.OnPointerClick", "0,0");
                Assert.True(played.GameView.TableauPileViews[1].LastCard.FaceUp);
                string layout = Layout(played);
                // Read after the moves, so the saved data already holds the elapsed time and
                // command list that the new harness must restore.
                float time = StaticModel.SavedGame.Data.TimeElapsed;
                // A second harness on the same prefs file stands for a fresh launch. Disposing it
                // deletes that file; the outer Dispose then deletes it again, and File.Delete does
                // not throw on a missing file.
                using (var h = new Harness(Scenes.MenuScene, first.PrefsFile))
                {
                    h.Until(() => h.State == MainMenuState.StateName);
                    Assert.True(h.Find<MainMenuView>().ContinueGameButton.interactable);
                    h.Call("MainMenuView.CallOnContinueGamePressed");
                    h.Until(() => h.State == GameState.StateName && !ScreenManager.IsActive);
                    var game = h.Find<GameState>();
                    Assert.Equal(layout, Layout(game));
                    // The resumed timer starts from the saved time rather than from zero.
                    Assert.True(game.GameView.MenuView.Timer.TotalSeconds >= time && time > 2);
                    var pile = game.GameView.TableauPileViews[1];
                    // Undo works across the resume because the saved commands are replayed. This
                    // first undo puts pile 1 back and turns its first card face down again.
                    h.Call("GameState.Undo");
                    Assert.Equal(Card.FromID(26), pile.LastCard.Card);
                    Assert.False(pile.CardViews[0].FaceUp);
                    var waste = game.Game.StockAndWaste.WasteCardsCount;
                    h.Call("GameState.Undo");
                    // The second undo reverses a stock press, taking one card off the waste, and
                    // the view's top waste card must match the model's.
                    Assert.Equal(waste - 1, game.Game.StockAndWaste.WasteCardsCount);
                    Assert.Equal(game.Game.StockAndWaste.PeekCard(), game.GameView.StockWasteView.PeekCard().Card);

                    h.Call("GameState.Exit");
                    h.Until(() => h.State == MainMenuState.StateName);
                    h.Call("MainMenuView.CallOnOnNewGamePressed");
                    h.Until(() => h.State == GameState.StateName && !ScreenManager.IsActive);
                    // Starting a new game replaces the saved game, so it begins with no commands
                    // and a different layout.
                    Assert.Empty(StaticModel.SavedGame.Data.Commands);
                    Assert.NotEqual(layout, Layout(h.Find<GameState>()));
                }
            }
        }

        [Fact]
        public void SceneChangeFadesTheCoverAroundThePlayingLoader()
        {
            using (var h = new Harness())
            {
                var cover = Field<Image>(h.Find<ScreenManager>(), "blackScreenCover");
                h.Call("LoginView.CallOnGuestPress");
                // Guest login first fades the black cover to fully opaque before the scene
                // changes.
                h.Until(() => cover.color.a == 1);
                h.Until(() => h.Find<UndulatingSuitsLoaderAnimation>() != null);
                var suit = Field<Image[]>(h.Find<UndulatingSuitsLoaderAnimation>(), "images")[0].transform;
                var scale = suit.localScale;
                h.Frames(0.2f);
                // The loader's first suit image changes scale within 0.2 seconds, showing the
                // animation runs while loading. The state is still Login at that point.
                Assert.NotEqual(scale, suit.localScale);
                Assert.Equal(LoginState.StateName, h.State);
                h.Until(() => h.State == MainMenuState.StateName);
                // ScreenManager stays active for a moment after the menu state is entered, while
                // the cover fades back out.
                Assert.True(ScreenManager.IsActive);
                h.Until(() => !ScreenManager.IsActive);
                Assert.Equal(0, cover.color.a);
                Assert.False(suit.gameObject.activeInHierarchy);
            }
        }

        [Fact]
        public void ScrollButtonMovesItsContentOnlyWhileHeld()
        {
            using (var h = new Harness())
            {
                // Built directly, without a scene, so only the component's own frame updates move
                // the content.
                var button = new GameObject("Scroll").AddComponent<ScrollButton>();
                button.ScrollContent = new GameObject("Content").transform;
                h.Frames(0.1f);
                // Before any press, stepping frames leaves the content at the origin.
                Assert.Equal(Vector3.zero, button.ScrollContent.position);
                button.OnPointerDown(new PointerEventData());
                h.Frames(0.1f);
                float moved = button.ScrollContent.position.y;
                // Held for 0.1 seconds, the content rises by at least 2 units.
                Assert.True(moved >= 2);
                button.OnPointerUp(new PointerEventData());
                h.Frames(0.1f);
                // After release the position must stay exactly where it was, so no movement
                // carries on.
                Assert.Equal(moved, button.ScrollContent.position.y);
            }
        }
    }
}

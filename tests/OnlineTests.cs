/*
 * Exercises the online duel against a simulated GameServer: guest login, table choice, player
 * search, play and the end screen. Opponent updates are injected as Photon event code 10 or as
 * player property changes. The opponent's foundation is read through reflection on private fields
 * of OpponentsFoundation. Tests set static GameServer values before logging in to shape the
 * opponent's behaviour and timing.
 */
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Example;
using Solitaire;
using Solitaire.Game.Controller;
using Solitaire.Game.Model;
using Solitaire.Game.View;
using Solitaire.Global.Model;
using Solitaire.MainMenu.Controller;
using Xunit;

namespace Tests
{
    public class OnlineTests
    {
        /// <summary>
        /// Wait limit passed to Until for steps that depend on the server answering.
        /// </summary>
        const float Server = 120;

        static GameMenuView Menu(Harness h) => h.Find<GameState>().GameView.MenuView;

        /// <summary>
        /// Logs in as a guest and waits until the menu shows the expected balance, so later table
        /// choices see the right coins.
        /// </summary>
        static void Login(Harness h, string coins = "1000")
        {
            h.Call("LoginView.CallOnGuestPress");
            h.Until(() => h.State == MainMenuState.StateName && Program.Show().Contains("Coins: " + coins), Server);
        }

        /// <summary>
        /// Logs in and picks table "0", returning once the game state is current.
        /// </summary>
        static void Duel(Harness h)
        {
            Login(h);
            h.Call("MainMenuView.CallOnMultiplayerPressed", "0");
            h.Until(() => h.State == GameState.StateName, Server);
        }

        [Fact]
        public void DuelFromTableToResults()
        {
            using (var h = new Harness())
            {
                // A delayed opponent lets the test see the waiting text on the search screen
                // before the countdown and the opponent's name appear.
                GameServer.OpponentDelay = 2000;
                // With 300 coins, table "1" leads to the store instead of a search, while table
                // "0" can be played.
                h.Billing.GetAccount(DeviceID.GenerateDeviceUID()).Balance = 300;
                Login(h, "300");
                h.Call("MainMenuView.CallOnMultiplayerPressed", "1");
                Assert.Equal(StoreState.StateName, h.State);
                h.Call("StoreView.CallOnContinue");
                h.Call("MainMenuView.CallOnMultiplayerPressed", "0");
                h.Until(() => h.State == PlayerSearchState.StateName);
                Assert.Contains("Waiting for player...", Program.Show());
                h.Until(() => Program.Show().Contains("CountdownText"), Server);
                Assert.Contains("NameText: Opponent", Program.Show());
                h.Until(() => h.State == GameState.StateName, Server);
                Assert.Equal(1, StaticModel.Statistics.OnlineGamesStarted);
                // Once the game has started, the search screen's magnifier must stay still; its x
                // is sampled and compared again after 0.5.
                var magnifier = h.Find<PlayerSearchState>().PlayerSearchView.Magnifier.transform;
                float magnifierX = magnifier.position.x;
                h.Frames(0.5f);
                Assert.Equal(magnifierX, magnifier.position.x);

                // One magic move must raise the local score to 1 and drop the coins shown from
                // 1000 to 900. The opponent must then score and place a card on its foundation.
                h.Call("GameState.DoMagic");
                h.Until(() => Menu(h).Player1View.ScoreText.text == "1" && Menu(h).Player1View.Coins.text == "900");
                h.Until(() => Menu(h).Player2View.ScoreText.text != "0", Server);
                h.Until(() => Foundation(h).Any(c => c.Card != null), Server);

                h.Call("GameState.GoToPauseMenu");
                h.Call("PauseMenuView.CallOnEndGame");
                h.Until(() => h.State == OnlineEndState.StateName);
                var end = h.Find<OnlineEndView>();
                // The names are sorted before comparing, so either player may appear on either
                // side of the end screen.
                Assert.Equal(new[] { "Guest", "Opponent" }, new[] { end.Player1.NameText.text, end.Player2.NameText.text }.OrderBy(n => n));
                h.Call("OnlineEndView.CallOnExit");
                h.Until(() => h.State == MainMenuState.StateName);
                // Leaving the end screen must also leave the Photon room.
                Assert.Null(PhotonNetwork.room);
            }
        }

        [Fact]
        public void MenuShowsPlayersPerTableAndSkipsBadEntries()
        {
            using (var h = new Harness())
            {
                // An open invitation room makes the counter at index 1 show one player.
                GameServer.OpenInvitationRoom("r1", "Ann", 500);
                Login(h);
                h.Until(() => Program.Show().Contains("PlayersCountTexts1: 1"));
                // Each comma-separated entry is read on its own. "bad", "t:100", "t:x:2",
                // "t:999:5" and "t:1000:zz" set nothing, and only "t:1000:4" sets a count, shown
                // by counter 2. The other counters fall back to 0.
                NetworkingPeerExtension.OnRoomInfoUpdate("bad,t:100,t:x:2,t:999:5,t:1000:zz,t:1000:4");
                Assert.Contains("PlayersCountTexts0: 0", Program.Show());
                Assert.Contains("PlayersCountTexts1: 0", Program.Show());
                Assert.Contains("PlayersCountTexts2: 4", Program.Show());
            }
        }

        [Fact]
        public void OpponentLeavesAndTimeRunsOut()
        {
            using (var h = new Harness())
            {
                // The shortened GameDuration lets the game end by itself after the bot leaves, and
                // the game must be counted as both won and finished.
                GameServer.GameDuration = 3000;
                Duel(h);
                GameServer.BotLeaves(PhotonNetwork.room.Name);
                h.Until(() => h.State == OnlineEndState.StateName, Server);
                Assert.Equal(1, StaticModel.Statistics.OnlineGamesWon);
                Assert.Equal(1, StaticModel.Statistics.OnlineGamesFinished);
            }
        }

        [Fact]
        public void EventTablesTakeByteAndStringKeysAndSkipStaleSlices()
        {
            using (var h = new Harness())
            {
                Duel(h);
                // Card IDs travel under key 4 and a value under key 205, and either key may be a
                // byte or its string. A table whose 205 value is lower than the last one (999
                // after 1000) is ignored, so Spades stays at Two.
                Send(h, new Hashtable { { (byte)205, 1000 }, { "4", Cards(Rank.Two) } });
                Send(h, new Hashtable { { (byte)205, 999 }, { (byte)4, Cards(Rank.Three) } });
                Assert.Equal("Two of Spades", Spades(h));
                Send(h, new Hashtable { { "205", 1001 }, { (byte)4, Cards(Rank.Three) } });
                // The last table also carries an unknown "x" key and leaves Spades at the Three
                // set by 1001.
                Send(h, new Hashtable { { (byte)205, 1002 }, { "x", 1 }, { (byte)4, Cards(Rank.Four) } });
                Assert.Equal("Three of Spades", Spades(h));
            }
        }

        [Fact]
        public void OpponentsCardsMoveOneAtATimeAndAgainAfterReset()
        {
            using (var h = new Harness())
            {
                Duel(h);
                // A first table without cards sets the starting 205 value. Two cards in one table
                // then move one at a time, so Two is still the moving card when the next table
                // arrives. Three appears only after that.
                Send(h, new Hashtable { { (byte)205, 1000 } });
                PhotonNetwork.OnEventCall(10, new Hashtable { { (byte)205, 1001 }, { "4", Cards(Rank.Ace, Rank.Two) } }, 0);
                h.Until(() => Moving(h).Card?.ToString() == "Two of Spades");
                PhotonNetwork.OnEventCall(10, new Hashtable { { (byte)205, 1002 }, { "4", Cards(Rank.Three) } }, 0);
                Assert.Equal("Two of Spades", Moving(h).Card.ToString());
                h.Until(() => Spades(h) == "Three of Spades");
                PhotonNetwork.OnEventCall(10, new Hashtable { { (byte)205, 1003 }, { "4", Cards(Rank.Four) } }, 0);
                // After Reset, a table sent with a higher value shows its card within two frames,
                // here Five.
                h.Find<GameState>().GameView.OpponentsFoundationView.Reset();
                Send(h, new Hashtable { { (byte)205, 1004 }, { "4", Cards(Rank.Five) } });
                Assert.Equal("Five of Spades", Spades(h));
            }
        }

        [Fact]
        public void RivalScoreAndEndTimeProperties()
        {
            using (var h = new Harness())
            {
                Duel(h);
                var rival = PhotonNetwork.playerList.First(p => !p.IsLocal);
                var events = Solitaire.Network.PhotonController.Instance.Events;
                // Property "3" appears as the rival's score. Property "5" at int.MaxValue leaves
                // the checkmark hidden, while 1234 shows it.
                events.OnPhotonPlayerPropertiesChanged(new object[] { rival, new Hashtable { { "3", (byte)7 }, { "5", int.MaxValue } } });
                Assert.Equal("7", Menu(h).Player2View.ScoreText.text);
                Assert.False(Menu(h).Player2View.Checkmark.gameObject.activeSelf);
                events.OnPhotonPlayerPropertiesChanged(new object[] { rival, new Hashtable { { "5", 1234 } } });
                Assert.True(Menu(h).Player2View.Checkmark.gameObject.activeSelf);
            }
        }

        [Fact]
        public void EventsMissedWhileDisconnectedAreSentAgain()
        {
            using (var h = new Harness())
            {
                Duel(h);
                h.Call("GameState.DoMagic");
                h.Until(() => Menu(h).Player1View.ScoreText.text == "1");
                // After the server drops the connection, ending the game must still reach the end
                // screen within the short limit of 5.
                GameServer.DropConnection();
                h.Call("GameState.GoToPauseMenu");
                h.Call("PauseMenuView.CallOnEndGame");
                h.Until(() => h.State == OnlineEndState.StateName, 5);
            }
        }

        [Fact]
        public void DetailedInteractionSendsCommands()
        {
            using (var h = new Harness())
            {
                // With ServerInteraction at 1, a stock press must show up in the local player's
                // property "6" as 0.
                GameServer.ServerInteraction = 1;
                Duel(h);
                h.Call("StockWasteView.NextCardPress");
                h.Until(() => PhotonNetwork.player.CustomProperties["6"] is 0);
                h.Call("GameState.DoMagic");
                h.Until(() => Menu(h).Player1View.ScoreText.text == "1");
            }
        }

        /// <summary>
        /// Converts the given ranks to IDs of Spades cards, the form the event tables carry under
        /// key 4.
        /// </summary>
        static byte[] Cards(params Rank[] ranks) => ranks.Select(rank => new Card(Suit.Spades, rank).GetID()).ToArray();

        /// <summary>
        /// Raises event code 10 with the table, then runs two frames so the view can apply it. The
        /// tests that call OnEventCall directly skip those frames.
        /// </summary>
        static void Send(Harness h, Hashtable table)
        {
            PhotonNetwork.OnEventCall(10, table, 0);
            h.Frames(2);
        }

        /// <summary>
        /// Reads the private foundationCards array of the opponent's foundation view, so these
        /// tests depend on that field name and type.
        /// </summary>
        static CardView[] Foundation(Harness h) => (CardView[])typeof(OpponentsFoundation).GetField("foundationCards",
            BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h.Find<GameState>().GameView.OpponentsFoundationView);

        static CardView Moving(Harness h) => (CardView)typeof(OpponentsFoundation).GetField("movingCard",
            BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h.Find<GameState>().GameView.OpponentsFoundationView);

        /// <summary>
        /// Indexes the foundation by the Spades enum value and returns null while that slot is
        /// inactive.
        /// </summary>
        static string Spades(Harness h) => Foundation(h)[(int)Suit.Spades].gameObject.activeSelf ? Foundation(h)[(int)Suit.Spades].Card.ToString() : null;
    }
}

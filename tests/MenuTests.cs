/*
 * Drives the menu screens end to end through a Harness. Each test logs in as a guest or loads a
 * scene directly, then presses named buttons or the Escape key. It waits frame by frame until the
 * harness reports the expected state or the screen text matches. Leaderboard tests seed billing
 * accounts before opening the screen, then read the visible rows straight from the scene's
 * LeaderboardPlayerView objects. Dialog tests check that the accept action and the Escape key lead
 * to the right state.
 */
using System.Linq;
using Example;
using Solitaire.Data;
using Solitaire.Global.View;
using Solitaire.Leaderboard.Controller;
using Solitaire.Leaderboard.View;
using Solitaire.MainMenu.Controller;
using Solitaire.MainMenu.View;
using Solitaire.Login.Controller;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Starts a fresh harness, presses the guest login and returns once the main menu state is
        /// current; the caller owns the harness and disposes it with using.
        /// </summary>
        static Harness InMenu()
        {
            var h = new Harness();
            h.Call("LoginView.CallOnGuestPress");
            h.Until(() => h.State == MainMenuState.StateName);
            return h;
        }

        /// <summary>
        /// Fails the test unless Program.Click reports that the click landed, then runs frames for
        /// 0.1 so the state change caused by the click can happen before the next assertion.
        /// </summary>
        static void Click(Harness h, string name)
        {
            Assert.StartsWith("clicked", Program.Click(name));
            h.Frames(0.1f);
        }

        /// <summary>
        /// Builds one "place name" string per active leaderboard row and appends " *" when the
        /// row's background is active, which marks the local player's row. Inactive rows are left
        /// out, so a cleared board gives an empty array.
        /// </summary>
        static string[] Rows()
        {
            return Object.FindObjectsOfType<LeaderboardPlayerView>().Where(v => v.gameObject.activeInHierarchy)
                .Select(v => v.PlaceNumberText.text + " " + v.NameText.text + (v.Background.gameObject.activeSelf ? " *" : "")).ToArray();
        }

        [Fact]
        public void LeaderboardShowsEachKindWithTopThreeAndOwnRow()
        {
            using (var h = InMenu())
            {
                // Waits until the menu shows the starting 1000 coins before the accounts are
                // seeded.
                h.Until(() => Program.Show().Contains("Coins: 1000"));
                // Scores 300, 200 and 100 must rank Ann, Bob and Cid first to third, both on the
                // podium and in the rows, with the guest fourth on its own marked row.
                foreach (var (name, score) in new[] { ("Ann", 300), ("Bob", 200), ("Cid", 100) })
                {
                    h.Billing.GetAccount(name).Username = name;
                    h.Billing.GetAccount(name).Score = score;
                }
                Click(h, "LeaderboardButton");
                h.Until(() => h.State == LeaderboardState.StateName && Rows().Length == 4);
                var view = h.Find<LeaderboardView>();
                Assert.Equal(new[] { "Ann", "Bob", "Cid" }, new[] { view.FirstPlace, view.SecondPlace, view.ThirdPlace }.Select(p => p.NameText.text));
                Assert.Equal(new[] { "1 Ann", "2 Bob", "3 Cid", "4 Guest *" }, Rows());
                // Each toggle empties the rows at once, checked before any frame runs, and the
                // same four rows come back once the new answer arrives.
                foreach (var toggle in new[] { "WeekToggle", "MonthToggle", "AllTimeToggle" })
                {
                    Assert.StartsWith("clicked", Program.Click(toggle));
                    Assert.Empty(Rows());
                    h.Until(() => Rows().Length == 4 && view.ThirdPlace.gameObject.activeSelf);
                }
                Click(h, "ReturnButton");
                h.Until(() => h.State == MainMenuState.StateName);
            }
        }

        [Fact]
        public void LeaderboardAfterAnErrorAnswerShowsFewerThanThree()
        {
            using (var h = new Harness(Scenes.LeaderboardScene))
            {
                string error = null;
                Solitaire.Global.Model.StaticModel.Billing.OnLeaderboardError += e => error = e;
                Click(h, "WeekToggle");
                h.Until(() => error != null);
                // No account exists yet for this device, so the request fails with UNKNOWN_USER
                // and no rows; creating that account below makes the next request return a single
                // row.
                Assert.Equal("UNKNOWN_USER", error);
                Assert.Empty(Rows());
                h.Billing.GetAccount(Solitaire.DeviceID.GenerateDeviceUID());
                Click(h, "MonthToggle");
                h.Until(() => Rows().Length == 1);
                var view = h.Find<LeaderboardView>();
                // With one entry only the first podium place is shown, and the second and third
                // stay hidden.
                Assert.True(view.FirstPlace.gameObject.activeSelf);
                Assert.False(view.SecondPlace.gameObject.activeSelf || view.ThirdPlace.gameObject.activeSelf);
                EngineHost.PressKey(KeyCode.Escape);
                h.Until(() => h.State == MainMenuState.StateName);
            }
        }

        [Fact]
        public void RulesOpenAndCloseBackToTheMenu()
        {
            using (var h = InMenu())
            {
                // The state switches within the click's 0.1, but IsShowing is only checked as
                // false after one more frame following the close.
                Click(h, "RulesButton");
                Assert.Equal(RulesState.StateName, h.State);
                var rules = h.Find<RulesView>();
                Assert.True(rules.IsShowing);
                Click(h, "CloseButton");
                Assert.Equal(MainMenuState.StateName, h.State);
                h.Frames(1);
                Assert.False(rules.IsShowing);
            }
        }

        [Fact]
        public void NotificationOkRunsItsAction()
        {
            using (var h = InMenu())
            {
                // A friends game without a social login opens a notification, and its accept
                // button leads to the login state.
                Click(h, "FriendsGameButton");
                Assert.Equal(NotificationState.StateName, h.State);
                Assert.Contains("MessageText: Login with social network first!", Program.Show());
                Click(h, "AcceptButton");
                h.Until(() => h.State == LoginState.StateName);
            }
        }

        [Fact]
        public void BackKeyOnTheDialogRunsCancelOrTheOnlyButton()
        {
            using (var h = InMenu())
            {
                // On the main menu a first Escape opens a notification instead of quitting, a
                // second Escape closes it back to the menu, and no quit is requested.
                EngineHost.PressKey(KeyCode.Escape);
                h.Frames(0.1f);
                Assert.Equal(NotificationState.StateName, h.State);
                EngineHost.PressKey(KeyCode.Escape);
                h.Frames(0.1f);
                Assert.Equal(MainMenuState.StateName, h.State);
                Assert.False(EngineHost.QuitRequested);
                bool ok = false;
                // The null fourth argument leaves OK as the only button, so Escape must run the OK
                // action; the cancel action fails the test if it is ever called.
                h.Find<NotificationState>().ShowNotification("T", "M", "OK", null, () => ok = true, () => Assert.Fail("cancel"));
                EngineHost.PressKey(KeyCode.Escape);
                h.Frames(0.1f);
                Assert.True(ok);
                Assert.Equal(MainMenuState.StateName, h.State);
            }
        }
    }
}

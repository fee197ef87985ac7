/*
 * Drives the game's login, main menu, billing and VK flows through a Harness, then asserts on the
 * screen text that Show returns and on the shared StaticModel state. Tests act with Call, Click
 * and key presses, and let the game run with Frames or Until before checking. Restart carries the
 * saved prefs into a new Harness, so a test can check what survives a relaunch. Some tests stop
 * the Harness's billing server or start another on IPSettings.BillingPort to exercise failures and
 * retries.
 */
using System;
using System.Globalization;
using System.IO;
using Solitaire;
using Solitaire.Data;
using Solitaire.Global.Model;
using Solitaire.Global.Model.Protocol;
using Solitaire.Global.View;
using Solitaire.Login.Controller;
using Solitaire.MainMenu.Controller;
using Solitaire.MainMenu.View;
using UnityEngine;
using Xunit;
using static Example.Program;

namespace Tests
{
    public class AccountTests
    {
        /// <summary>
        /// The prefs file is read before Dispose and written back after it, so whatever Dispose
        /// does to that file is undone and the new Harness starts from the prefs the old one saved.
        /// </summary>
        static Harness Restart(Harness h)
        {
            string prefs = File.ReadAllText(h.PrefsFile);
            h.Dispose();
            File.WriteAllText(h.PrefsFile, prefs);
            return new Harness(prefsFile: h.PrefsFile);
        }

        /// <summary>
        /// Click's reply must start with "clicked", so a tap that reaches no control fails at once
        /// instead of in a later wait.
        /// </summary>
        static void Tap(string name) => Assert.StartsWith("clicked", Click(name));

        static Harness Menu(string login = "CallOnGuestPress")
        {
            var h = new Harness();
            h.Call("LoginView." + login);
            h.Until(() => h.State == MainMenuState.StateName && StaticModel.Billing.IsLoggedIn);
            return h;
        }

        [Fact]
        public void GuestSignsInAfterDecliningToQuit()
        {
            using (var h = new Harness())
            {
                // Escape on the login screen brings up the quit question; declining must leave the
                // game running at login, where a guest login then shows the starting 1000 coins.
                EngineHost.PressKey(KeyCode.Escape);
                h.Frames(0.5f);
                Assert.Contains("MessageText: Do you really want to exit?", Show());
                Tap("DeclineButton");
                h.Until(() => h.State == LoginState.StateName);
                h.Call("LoginView.CallOnGuestPress");
                h.Until(() => Show().Contains("Coins: 1000"));
                Assert.Contains("NameText: Guest", Show());
                Assert.False(EngineHost.QuitRequested);
            }
        }

        [Theory]
        [InlineData("ru-RU", "VKLoginButton", "FBLoginButton", "Ivan Petrov", "/avatar/vk1001.png")]
        [InlineData("en-US", "FBLoginButton", "VKLoginButton", "John Smith", "/avatar/fb20001.png")]
        public void SocialSignInFromTheSystemLanguagesButtonSendsTheUserToBillingAndIsKept(string language, string button, string hidden, string name, string avatar)
        {
            // The UI culture is set before the Harness is built, so the login screen offers the
            // social button for this language and must not show the other one.
            var system = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo(language);
            var h = new Harness();
            Assert.DoesNotContain(hidden, Show());
            Tap(button);
            CultureInfo.CurrentUICulture = system;
            h.Until(() => Show().Contains("NameText: " + name));
            Assert.EndsWith(avatar, StaticModel.Billing.LastResponse.avatar);
            using (h = Restart(h))
            {
                // No login call follows the restart, so reaching the main menu within the limit of
                // 5 shows the social login was kept in the prefs.
                h.Until(() => h.State == MainMenuState.StateName, 5);
                Assert.Contains("NameText: " + name, Show());
            }
        }

        [Fact]
        public void MainMenuShowsAccountKeepsSoundAndAsksBeforeQuitting()
        {
            var h = Menu();
            var view = h.Find<MainMenuView>();
            h.Until(() => view.PlayerView.Avatar.sprite != null);
            Assert.False(view.ContinueGameButton.interactable);
            // The balance is changed only on the server's account for this device; GetInfo must
            // fetch it and 1250 must reach the view.
            h.Billing.GetAccount(DeviceID.GenerateDeviceUID()).Balance = 1250;
            StaticModel.Billing.GetInfo();
            h.Until(() => Show().Contains("Coins: 1250"));
            Tap("SoundToggle");
            using (h = Restart(h))
            {
                h.Call("LoginView.CallOnGuestPress");
                h.Until(() => h.State == MainMenuState.StateName);
                view = h.Find<MainMenuView>();
                Assert.False(view.SoundToggle.isOn);
                // With the multiplayer buttons open, the first Escape only closes them and keeps
                // the main menu; the second asks about quitting, and accepting sets QuitRequested.
                view.ShowMultiplayerButtons();
                EngineHost.PressKey(KeyCode.Escape);
                h.Frames(1);
                Assert.False(view.MultiplayerButtons.IsShowing);
                Assert.Equal(MainMenuState.StateName, h.State);
                EngineHost.PressKey(KeyCode.Escape);
                h.Frames(0.5f);
                Tap("AcceptButton");
                Assert.True(EngineHost.QuitRequested);
            }
        }

        [Fact]
        public void PendingUnbindIsRetriedUntilServerAnswersThenGuestLogin()
        {
            using (var h = new Harness())
            {
                // With the billing server stopped the guest login can't finish, so after 10 frames
                // an unbind is still pending and nobody is logged in.
                h.Billing.Stop();
                h.Call("LoginView.CallOnGuestPress");
                h.Frames(10);
                Assert.True(StaticModel.Billing.UnbindPending);
                Assert.False(StaticModel.Billing.IsLoggedIn);
                // A new server on the same port lets the pending unbind go through and the guest
                // login complete; finally stops it so the port is free for later tests.
                var billing = new BillingServer(IPSettings.BillingPort);
                billing.Start();
                try
                {
                    h.Until(() => StaticModel.Billing.IsLoggedIn, 10);
                    Assert.False(StaticModel.Billing.UnbindPending);
                    Assert.Contains("NameText: Guest", Show());
                }
                finally
                {
                    billing.Stop();
                }
            }
        }

        [Fact]
        public void RefusedReceiptLeavesTheBalance()
        {
            // The refused answer is detected by its console line, so output goes to this buffer
            // until the original writer is put back in finally.
            var log = new StringWriter();
            var console = Console.Out;
            using (var h = Menu())
            {
                h.Frames(30); // the menu's own get_info answers first
                h.Billing.GetAccount(DeviceID.GenerateDeviceUID()).Balance = 5000;
                Console.SetOut(log);
                try
                {
                    StaticModel.Billing.SendReceipt("{\"Store\":\"GooglePlay\",\"Payload\":\"{\\\"json\\\":\\\"{}\\\"}\"}");
                    h.Until(() => log.ToString().Contains("status: REFUSED"), 5);
                    h.Frames(1);
                }
                finally
                {
                    Console.SetOut(console);
                }
                // The server-side balance was raised to 5000, yet after the refused receipt both
                // the last response and the screen keep the 1000 from the guest login.
                Assert.Equal(1000, StaticModel.Billing.LastResponse.balance);
                Assert.Contains("Coins: 1000", Show());
            }
        }

        [Fact]
        public void BillingErrorsLeaveTheAccountAsItWas()
        {
            using (var h = new Harness())
            {
                string error = null;
                StaticModel.Billing.OnLoginBillingError += e => error = e;
                // With MustUnbind at 0 and no login yet, GetInfo must fail with UNKNOWN_USER;
                // after the server stops, a login must report an error too and leave the client
                // logged out.
                PlayerPrefs.SetInt("MustUnbind", 0);
                StaticModel.Billing.GetInfo();
                h.Until(() => error != null, 5);
                Assert.Equal("UNKNOWN_USER", error);
                h.Billing.Stop();
                error = null;
                StaticModel.Billing.LoginBilling(new AuthenticationProtocol.Request("Anna"));
                h.Until(() => error != null, 5);
                Assert.False(StaticModel.Billing.IsLoggedIn);
            }
        }

        [Fact]
        public void SavedGameLoadOfBrokenDataGivesNone()
        {
            using (new Harness())
            {
                // A truncated JSON string stands as the saved game; Load must report failure and
                // leave Data null.
                PlayerPrefs.SetString("SavedGame", "{\"Tableau\": [");
                var model = new SavedGameModel();
                Assert.False(model.Load());
                Assert.Null(model.Data);
            }
        }

        [Fact]
        public void VkShareJoinGroupAndLogout()
        {
            using (var h = Menu("CallOnVKLogin"))
            {
                var vk = StaticModel.VK;
                string events = "";
                vk.OnShareSuccess += () => events += "shared ";
                vk.OnShareFailure += e => events += "share failed " + e.error_code + " ";
                vk.OnJoinVKGroup += () => events += "joined ";
                vk.OnLoggedOutVK += () => events += "logged out ";
                // No frames pass between these calls, so the expected order relies on each answer
                // arriving before its call returns; after Logout the VK stub answers the second
                // Share with error code 5.
                vk.Share("Hello");
                vk.JoinVkGroup("1");
                vk.Logout();
                vk.Share("Hello");
                Assert.Equal("shared joined logged out share failed 5 ", events);
                Assert.False(vk.IsLoggedIn);
            }
        }

        [Fact]
        public void ThreeQuickTapsOnVersionToggleTheDebugLog()
        {
            using (var h = Menu())
            {
                Assert.Contains("VersionText: v." + Application.version, Show());
                try
                {
                    // Three taps inside one frame count as quick: the first burst turns the debug
                    // log off, taps 0.3 apart leave it off, and a second burst turns it back on.
                    Action taps = () => { Tap("VersionText"); Tap("VersionText"); Tap("VersionText"); };
                    taps();
                    Assert.False(DebugOut.DebugLogEnabled);
                    h.Frames(1);
                    for (int i = 0; i < 3; i++)
                    {
                        h.Frames(0.3f);
                        Tap("VersionText");
                    }
                    Assert.False(DebugOut.DebugLogEnabled);
                    h.Frames(1);
                    taps();
                    Assert.True(DebugOut.DebugLogEnabled);
                }
                finally
                {
                    // The flag is static, so it is set back on for later tests even when an
                    // assertion fails.
                    DebugOut.DebugLogEnabled = true;
                }
            }
        }
    }
}

/*
 * Exercises the friends and invitation flows end to end through a Harness. Each test registers
 * friends with the in-process GameServer, logs in, drives views through Harness.Call or direct
 * view calls, and steps engine frames until a state or some screen text appears. FriendsScene and
 * Invited are the shared entry paths. FriendsScene reaches the friends screen after a VK login;
 * Invited reaches an accepted push invitation after a guest login. Friend looks up list rows by
 * display name, so it can prove either that a row is present or that it is absent. The tests then
 * check states, screen text and PhotonNetwork.room.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Solitaire;
using Solitaire.Friends.Controller;
using Solitaire.Friends.View;
using Solitaire.Game.Controller;
using Solitaire.Global.Controller;
using Solitaire.Global.Model;
using Solitaire.Global.View;
using Solitaire.MainMenu.Controller;
using Xunit;

namespace Tests
{
    public class FriendsTests
    {
        /// <summary>
        /// Passed as maxSeconds to Harness.Until for steps that wait on game-server answers. The
        /// wait fails only after 120 simulated seconds and also 120 real seconds.
        /// </summary>
        const float Server = 120;

        /// <summary>
        /// Adds an entry to the static GameServer.Friends list. The tests treat this list as the
        /// set of friends the server reports, and clearing it makes an invited friend unreachable.
        /// </summary>
        static void Online(int id, string name)
        {
            GameServer.Friends.Add(new NetworkingPeerExtension.Friend { id = id, username = name });
        }

        static void FriendsScene(Harness h)
        {
            // VK login rather than guest login, because the friends list and the VK friends screen
            // both hang off the VK account. The wait checks for the VK profile name so the menu is
            // known to be filled in before Friends is pressed.
            h.Call("LoginView.CallOnVKLogin");
            h.Until(() => h.State == MainMenuState.StateName && Program.Show().Contains("NameText: Ivan Petrov"));
            h.Call("MainMenuView.CallOnFriendsGamePressed");
            h.Until(() => h.State == FriendsState.StateName);
        }

        /// <summary>
        /// Returns null when no active FriendView shows that name. The search tests rely on this to
        /// assert that filtered-out rows are gone. Inactive or disabled rows are skipped on
        /// purpose.
        /// </summary>
        static FriendView Friend(string name) =>
            UnityEngine.Object.FindObjectsOfType<FriendView>().FirstOrDefault(f => f.isActiveAndEnabled && f.Player.Name == name);

        /// <summary>
        /// Builds the push payload with the room under "r", the inviter under "a" and a fixed "h"
        /// of "eu". The bet goes under "p" only when given, so callers that pass null send a
        /// payload with no bet key at all.
        /// </summary>
        static void Push(string room, string inviter, string bet = null)
        {
            var data = new Dictionary<string, object> { { "r", room }, { "h", "eu" }, { "a", inviter } };
            if (bet != null)
                data["p"] = bet;
            // Delivery is handled at once, without stepping frames. Callers can assert the
            // resulting state straight after this call.
            OneSignal.Deliver(data);
        }

        static void Invited(Harness h, string room)
        {
            h.Call("LoginView.CallOnGuestPress");
            // Waiting for the coin text, not just the menu state, ensures the guest profile has
            // loaded before the invitation arrives.
            h.Until(() => h.State == MainMenuState.StateName && Program.Show().Contains("Coins: 1000"));
            Push(room, "Maria");
            // Checked before accepting, so a push that failed to open the invitation screen fails
            // here rather than at a later wait.
            Assert.Equal(InvitationState.StateName, h.State);
            h.Call("InvitationView.CallOnAcceptPressed");
        }

        [Fact]
        public void ChallengedFriendJoinsTheDuel()
        {
            using (var h = new Harness())
            {
                Online(1002, "Maria Ivanova");
                Online(1003, "Oleg Smirnov");
                FriendsScene(h);
                h.Until(() => Friend("Oleg Smirnov") != null, Server);
                // The billing account stores friend ids as strings in the order they were added.
                // The list is expected to be saved once the friends screen has loaded it.
                Assert.Equal(new[] { "1002", "1003" }, h.Billing.GetAccount(DeviceID.GenerateDeviceUID()).Friends);
                // A lowercase query still matches the capitalised name, so the search is
                // case-insensitive. It hides non-matching rows rather than just reordering them.
                h.Call("FriendsView.CallOnSearchValueChanged", "oleg");
                Assert.Null(Friend("Maria Ivanova"));
                // Place numbers are given within the filtered list, so the only remaining row
                // shows 1.
                Assert.Equal("1", Friend("Oleg Smirnov").PlaceNumberText.text);
                Friend("Oleg Smirnov").CallOnInvitePressed();
                // The waiting screen opens synchronously on invite; only the match itself needs
                // server time.
                Assert.Equal(FriendWaitingState.StateName, h.State);
                h.Until(() => h.State == GameState.StateName, Server);
                Assert.Contains("NameText: Oleg Smirnov", Program.Show());
                // A friend duel runs in a room hidden from public matchmaking.
                Assert.False(PhotonNetwork.room.IsVisible);
            }
        }

        [Fact]
        public void FriendNotOnlineLeavesPlayerWaitingUntilExit()
        {
            using (var h = new Harness())
            {
                Online(1002, "Maria Ivanova");
                FriendsScene(h);
                h.Until(() => Friend("Maria Ivanova") != null, Server);
                // Clearing after the row is shown leaves the friend listed in the UI but absent on
                // the server, so the invite cannot be answered.
                GameServer.Friends.Clear();
                Friend("Maria Ivanova").CallOnInvitePressed();
                // The waiting timer counts up. Reaching two seconds with the state unchanged shows
                // the player is kept waiting rather than sent back.
                h.Until(() => h.Find<FriendWaitingView>().TimerText.text == "00:02", Server);
                Assert.Equal(FriendWaitingState.StateName, h.State);
                Assert.NotNull(PhotonNetwork.room);
                h.Call("FriendWaitingView.CallOnExit");
                Assert.Equal(FriendsState.StateName, h.State);
                h.Until(() => PhotonNetwork.room == null);

                // Second case: invite while the connection is down and exit at once. Three seconds
                // later no room may exist, so a reconnect finishing after the exit must not create
                // one.
                GameServer.DropConnection();
                Friend("Maria Ivanova").CallOnInvitePressed();
                h.Call("FriendWaitingView.CallOnExit");
                // Frames takes seconds, so this steps about three seconds of frames, not three
                // frames.
                h.Frames(3);
                Assert.Null(PhotonNetwork.room);

                // Third case: the room is created after a reconnect. Console output is captured
                // for the next three seconds to check that no "waiting for master server" message
                // keeps being logged once the room exists.
                GameServer.DropConnection();
                Friend("Maria Ivanova").CallOnInvitePressed();
                h.Until(() => PhotonNetwork.room != null, Server);
                var log = new StringWriter();
                var output = Console.Out;
                Console.SetOut(log);
                try
                {
                    h.Frames(3);
                }
                finally
                {
                    // Restored in finally so a failing frame step does not leave Console.Out
                    // redirected for later tests.
                    Console.SetOut(output);
                }
                Assert.DoesNotContain("WAIT FOR MASTER SERVER CONNECTION", log.ToString());
            }
        }

        [Fact]
        public void TablesAndChallengeNeedTheBet()
        {
            using (var h = new Harness())
            {
                // With a balance of 300 only the first table toggle stays usable, as the next
                // assertion checks.
                h.Billing.GetAccount(DeviceID.GenerateDeviceUID()).Balance = 300;
                Online(1002, "Maria Ivanova");
                FriendsScene(h);
                h.Until(() => Friend("Maria Ivanova") != null, Server);
                var view = h.Find<FriendsState>().FriendsView;
                Assert.Equal(new[] { true, false, false }, view.TableToggles.Select(t => t.interactable));
                Assert.True(Friend("Maria Ivanova").InviteButton.interactable);
                // Selecting a table the balance cannot cover disables the invite button, even
                // though the friend is online.
                view.CallOnToggleValueChanged(1);
                Assert.False(Friend("Maria Ivanova").InviteButton.interactable);
            }
        }

        [Fact]
        public void VkFriendIsInvitedAfterConfirming()
        {
            using (var h = new Harness())
            {
                FriendsScene(h);
                string sent = null;
                // Captures the request the VK layer would send instead of sending it.
                StaticModel.VK.OnInviteVKFriend += r => sent = r.url;
                h.Call("FriendsView.CallOnInviteNewFriendsPressed");
                Assert.Equal(VKFriendsState.StateName, h.State);
                Assert.NotNull(Friend("Pavel Sokolov"));
                Friend("Anna Kuznetsova").CallOnInvitePressed();
                Assert.Contains("Are you sure that you want to invite Anna Kuznetsova?", Program.Show());
                h.Call("NotificationView.CallOnAcceptPressed");
                // The request targets the chosen friend's VK id, and the player stays on the VK
                // friends screen afterwards.
                Assert.StartsWith("apps.sendRequest?user_id=1004&", sent);
                Assert.Equal(VKFriendsState.StateName, h.State);
                h.Find<VKFriendsState>().OnBackPressed();
                Assert.Equal(FriendsState.StateName, h.State);
            }
        }

        [Fact]
        public void PushInvitationJoinsTheInvitersRoom()
        {
            using (var h = new Harness())
            {
                h.Call("LoginView.CallOnGuestPress");
                h.Until(() => h.State == MainMenuState.StateName && Program.Show().Contains("Coins: 1000"));
                GameServer.OpenInvitationRoom("inv", "Maria", 500);
                // A payload without a room key is ignored: the state stays on the main menu and no
                // invitation is shown.
                OneSignal.Deliver(new Dictionary<string, object> { { "h", "eu" }, { "a", "Maria" } });
                Assert.Equal(MainMenuState.StateName, h.State);
                Push("inv", "Maria", "500");
                // The bet from the "p" key appears in the prompt text.
                Assert.Contains("Maria invites you to a 500 bet game.\nWill you accept?", Program.Show());
                h.Call("InvitationView.CallOnDeclinePressed");
                Assert.Equal(MainMenuState.StateName, h.State);
                // Declining does not block a later invitation for the same room.
                Push("inv", "Maria", "500");
                h.Call("InvitationView.CallOnAcceptPressed");
                h.Until(() => h.State == GameState.StateName, Server);
                Assert.Contains("NameText: Maria", Program.Show());
                // Joining the inviter's room is expected to set the game theme to 1.
                Assert.Equal(1, GameParameters.Theme);
            }
        }

        [Fact]
        public void FailedJoinCountsDownAndRetries()
        {
            using (var h = new Harness())
            {
                // The room "later" is not opened yet, so the first join attempt fails and the
                // invitation view starts a countdown.
                Invited(h, "later");
                h.Until(() => h.Find<InvitationView>().MessageText.text == "Unable to connect, retrying in 3", Server);
                // Opening the room during the countdown lets the next retry succeed without any
                // further input.
                GameServer.OpenInvitationRoom("later", "Maria", 100);
                h.Until(() => h.State == GameState.StateName, Server);
            }
        }

        [Fact]
        public void InviterWhoLeftIsReported()
        {
            using (var h = new Harness())
            {
                GameServer.OpenInvitationRoom("inv", "Maria", 100);
                // The inviter's bot has already left the room before the push arrives, so joining
                // finds no inviter.
                GameServer.BotLeaves("inv");
                Invited(h, "inv");
                h.Until(() => h.Find<InvitationView>().MessageText.text == "Maria already left!", Server);
                // After reporting that the inviter left, the player leaves the room without being
                // asked.
                h.Until(() => PhotonNetwork.room == null);
                h.Call("InvitationView.CallOnDeclinePressed");
                Assert.Equal(MainMenuState.StateName, h.State);
            }
        }
    }
}

/*
 * Shows the player's VK friends with invite buttons. Init wires the view's return, invite and
 * search events. OnEnter subscribes to the VK friends result and requests the list, and each
 * result is turned into Player objects for FriendsView.InitFriends. An invite press opens a
 * confirmation whose OK action sends the VK invite. OnExit and Dispose drop the friends
 * subscription, and both return and back lead to FriendsState.
 */
using Solitaire.Friends.View;
using Solitaire.Game.Model;
using Solitaire.Global.Controller;
using Solitaire.Global.Model;
using Solitaire.Global.View;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.playGenesis.VkUnityPlugin;

namespace Solitaire.Friends.Controller
{
    public class VKFriendsState : State
    {
        public FriendsView FriendsView;
        public NotificationState NotificationState;
        public SlidingMenu SlidingMenu;

        public static string StateName
        {
            get
            {
                return "VKFriendsState";
            }
        }

        public override string Name
        {
            get
            {
                return StateName;
            }
        }

        public override void Init()
        {
            base.Init();
            FriendsView.OnReturnPressed += FriendsView_OnReturnPressed;
            FriendsView.OnInviteFriendPressed += FriendsView_OnInviteFriendPressed;
            FriendsView.OnSearchValueChanged += FriendsView_OnSearchValueChanged;
            FriendsView.OnSearchValueEditEnded += FriendsView_OnSearchValueEditEnded;
        }

        public override void Dispose()
        {
            base.Dispose();
            StaticModel.VK.OnGotVKFriends -= StaticModel_VK_OnGotVKFriends;
        }

        void StaticModel_VK_OnGotVKFriends(List<VKUser> friends)
        {
            // Each VKUser becomes a Player through ConvertToPlayer, and the final true makes every
            // invite button clickable.
            FriendsView.InitFriends(friends.Select<VKUser, Player>(ConvertToPlayer).ToArray(), TextManager.GetString("*INVITE"), true);
        }

        private Player ConvertToPlayer(VKUser user)
        {
            // The numeric VK id becomes the Player's string UserId, first and last name are joined
            // by one space, and the photo_50 value is used as the avatar source.
            return new Player(user.id.ToString(), string.Format("{0} {1}", user.first_name, user.last_name), user.photo_50);
        }

        void FriendsView_OnSearchValueEditEnded(string name)
        {
            FriendsView.FilterFriends(name);
        }

        void FriendsView_OnSearchValueChanged(string obj)
        {
            FriendsView.FilterFriends(obj);
        }


        void FriendsView_OnInviteFriendPressed(FriendView friend)
        {
            DebugOut.Log("INVITE {0}", friend.Player.Name);
            // The invite is only sent from the OK callback; Cancel passes null, so declining does
            // nothing.
            NotificationState.ShowNotification(TextManager.GetString("*Invite friend"),
                string.Format(TextManager.GetString("*Are you sure that you want to invite {0}?"), friend.Player.Name),
                TextManager.GetString("*OK"), TextManager.GetString("*Cancel"), () =>
                {
                    StaticModel.VK.Invite(friend.Player.UserId, TextManager.GetString("*Come play Solitaire with me!"));
                }, null);
        }

        void FriendsView_OnReturnPressed()
        {
            GoToState(FriendsState.StateName);
        }

        public override void OnEnter(State oldState)
        {
            base.OnEnter(oldState);
            // Subscribing before GetFriends means the handler is already attached when the result
            // is raised.
            StaticModel.VK.OnGotVKFriends += StaticModel_VK_OnGotVKFriends;
            // Coming back from the confirmation dialog keeps the list already shown instead of
            // requesting it again; oldState must not be null here.
            if (oldState.Name != NotificationState.Name)
            {
                StaticModel.VK.GetFriends(30, true);
            }
            SlidingMenu.Show();
        }

        public override void OnExit(State newState)
        {
            base.OnExit(newState);
            // Without this, a result arriving after leaving would still rebuild the hidden list;
            // the matching removal in Dispose covers teardown without an exit.
            StaticModel.VK.OnGotVKFriends -= StaticModel_VK_OnGotVKFriends;
            SlidingMenu.Hide();
        }

        public override void OnBackPressed()
        {
            // The device back action takes the same path as the on-screen return button.
            FriendsView_OnReturnPressed();
        }
    }
}

/*
 * Runs the friends screen: it picks a table bet the player's balance can cover, fetches the
 * player's social friends, and lists them for a challenge. Friend ids come from Facebook when
 * logged in there, otherwise from VK. They are sent to Billing.AddFriends, and only on its success
 * is the friend list requested over Photon and handed to FriendsView. Billing handlers are
 * attached per request, and both are detached on either outcome. Choosing a friend primes
 * FriendWaitingState and switches to it, while returning leaves any Photon room and loads the menu
 * scene.
 */
namespace Solitaire.Friends.Controller
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Global.Controller;
    using Global.View;
    using Photon;
    using UnityEngine;
    using Solitaire.Game.Controller;
    using Friends.View;
    using Network;
    using Network.Property;
    using Global.Model;
    using Game.Model;
    using Game.View;
    using com.playGenesis.VkUnityPlugin;


    public class FriendsState : State
    {
        public FriendsView FriendsView;
        public FriendWaitingState FriendWaitingState;

        /// <summary>
        /// Other states pass this key to GoToState to reach this one, and Name returns the same
        /// value.
        /// </summary>
        public static string StateName 
        {
            get 
            {
                return "FriendsState";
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
            FriendsView.OnInviteNewFriendsPressed += FriendsView_OnInviteNewFriendsPressed;
            FriendsView.OnSearchValueChanged += FriendsView_OnSearchValueChanged;
            FriendsView.OnSearchValueEditEnded += FriendsView_OnSearchValueEditEnded;
            FriendsView.OnToggleValueChanged += FriendsView_OnToggleValueChanged;
            // Theme indexes both TableToggles and RoomDefaultParams.Bets, so the first table is
            // selected each time the screen initialises.
            GameParameters.Theme = 0;
            FriendsView.InitToggleBorders();
            FriendsView.TableToggleGroup.SetAllTogglesOff();
            FriendsView.TableToggles[GameParameters.Theme].isOn = true;
            // Any table whose bet exceeds the current balance is disabled and switched off; with a
            // balance of 500 and a bet of 1000, that toggle can't be picked.
            for (int i = 0; i < FriendsView.TableToggles.Length; i++)
            {
                FriendsView.TableToggles[i].interactable = (StaticModel.Billing.LastResponse.balance >= RoomDefaultParams.Bets[i]);
                if (!FriendsView.TableToggles[i].interactable)
                {
                    FriendsView.TableToggles[i].isOn = false;
                }
            }
            // Facebook is checked first, so when both accounts are logged in only Facebook friends
            // are used; with neither, no friend list is requested.
            if (StaticModel.Facebook.LoggedIn)
            {
                StaticModel.Facebook.GetFriends(GotFriends, null);
            }
            else if (StaticModel.VK.IsLoggedIn)
            {
                // The VK handler is attached before the request so the reply can't be missed, and
                // it detaches itself on arrival.
                StaticModel.VK.OnGotVKFriends += StaticModel_VK_OnGotVKFriends;
                StaticModel.VK.GetFriends(30, false);
            }
            FriendsView.InitSocial(StaticModel.VK.IsLoggedIn);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Detaches the VK handler in case no reply came; removing a handler that isn't
            // attached does nothing.
            StaticModel.VK.OnGotVKFriends -= StaticModel_VK_OnGotVKFriends;
        }

        void FriendsView_OnToggleValueChanged(int obj)
        {
            GameParameters.Theme = obj;
            FriendsView.SetEnableInvite(StaticModel.Billing.LastResponse.balance >= RoomDefaultParams.Bets[GameParameters.Theme]);
        }

        void StaticModel_VK_OnGotVKFriends(List<VKUser> friends)
        {
            StaticModel.VK.OnGotVKFriends -= StaticModel_VK_OnGotVKFriends;
            StaticModel.Billing.OnFriendsSuccess += StaticModel_Billing_OnFriendsSuccess;
            StaticModel.Billing.OnFriendsError += StaticModel_Billing_OnFriendsError;
            // VK ids are numeric and are converted to strings to match the Facebook ids sent by
            // GotFriends.
            StaticModel.Billing.AddFriends(friends.Select(x => x.id.ToString()).ToArray());
        }

        private Player ConvertToPlayer(FacebookModel.User user)
        {
            return new Player(user.Id, user.Name, user.Avatar);
        }

        private Player ConvertToPlayer(NetworkingPeerExtension.Friend user)
        {
            return new Player(user.id.ToString(), user.username, user.avatar);
        }

        private void GotFriends(FacebookModel.User[] users)
        {
            StaticModel.Billing.OnFriendsSuccess += StaticModel_Billing_OnFriendsSuccess;
            StaticModel.Billing.OnFriendsError += StaticModel_Billing_OnFriendsError;
            StaticModel.Billing.AddFriends(users.Select(x => x.Id).ToArray());
        }

        void StaticModel_Billing_OnFriendsError(string result)
        {
            // Both billing handlers are dropped on either outcome, so a later AddFriends call
            // doesn't fire this state's handlers twice.
            StaticModel.Billing.OnFriendsSuccess -= StaticModel_Billing_OnFriendsSuccess;
            StaticModel.Billing.OnFriendsError -= StaticModel_Billing_OnFriendsError;
        }

        void StaticModel_Billing_OnFriendsSuccess(Global.Model.Protocol.FriendsProtocol.Response result)
        {
            StaticModel.Billing.OnFriendsSuccess -= StaticModel_Billing_OnFriendsSuccess;
            StaticModel.Billing.OnFriendsError -= StaticModel_Billing_OnFriendsError;
            RequestFriends();
        }

        void RequestFriends()
        {
            // Plain assignment replaces any earlier callback rather than adding to it.
            NetworkingPeerExtension.OnGotFriends = GotPhotonFriends;
            LoadBalancingPeerExtension.SendFriendsRequest(PhotonNetwork.networkingPeer);
        }

        void GotPhotonFriends(NetworkingPeerExtension.Friend[] friends)
        {
            // Each Photon friend becomes a Player with its numeric id as a string, and each entry
            // is labelled with the localised challenge text.
            FriendsView.InitFriends(friends.Select<NetworkingPeerExtension.Friend, Player>(ConvertToPlayer).ToArray(), TextManager.GetString("*CHALLENGE"), false);
            // The invite button is set after the list is built, using the bet of whichever table
            // is selected at that moment.
            FriendsView.SetEnableInvite(StaticModel.Billing.LastResponse.balance >= RoomDefaultParams.Bets[GameParameters.Theme]);
        }

        void FriendsView_OnSearchValueEditEnded(string name)
        {
            // Filtering runs both while typing and when editing ends.
            FriendsView.FilterFriends(name);
        }

        void FriendsView_OnSearchValueChanged(string obj)
        {
            FriendsView.FilterFriends(obj);
        }

        /// <summary>
        /// Facebook opens its own invite flow and VK users go to VKFriendsState; with neither
        /// login, nothing happens.
        /// </summary>
        void FriendsView_OnInviteNewFriendsPressed()
        {
            if (StaticModel.Facebook.LoggedIn)
            {
                StaticModel.Facebook.InviteMoreFriends();
            }
            else if (StaticModel.VK.IsLoggedIn)
            {
                GoToState(VKFriendsState.StateName);
            }
        }

        void FriendsView_OnInviteFriendPressed(FriendView friend)
        {
            DebugOut.Log("INVITE {0}", friend.Player.Name);
            // The waiting state receives the friend and the avatar sprite already shown in the
            // list before the switch, so it has them on entry.
            FriendWaitingState.InitFriend(friend.Player, friend.Avatar.sprite);
            GoToState(FriendWaitingState.StateName);
        }

        void FriendsView_OnReturnPressed()
        {
            if(PhotonController.Instance.InRoom)
            {
                PhotonController.Instance.LeaveRoom();
            }
            ScreenManager.GoToScene(Data.Scenes.MenuScene);
        }

        public override void OnEnter(State oldState)
        {
            base.OnEnter(oldState);
            // The blurred background is hidden while this screen is active and shown again when
            // another state takes over.
            FriendsView.BlurredBackground.Hide(null);
        }

        public override void OnExit(State newState)
        {
            base.OnExit(newState);
            FriendsView.BlurredBackground.Show(null);
        }

        public override void OnBackPressed()
        {
            // The back button behaves exactly like the return button.
            FriendsView_OnReturnPressed();
        }
    }
}

/*
 * A friends list panel that pools FriendView rows under PlayersContainer. InitFriends reuses the
 * pooled rows, creates more when needed and hides the surplus. The activeFriends count limits
 * FilterFriends and SetEnableInvite to rows in current use. Buttons, the search field and table
 * toggles are re-raised as events for a controller, and avatars load asynchronously through
 * AvatarLoader.
 */
using System.Collections.Generic;

namespace Solitaire.Friends.View
{
    using System;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;
    using Solitaire.Game;
    using Solitaire.Game.Model;
    using Photon;
    using Network;
    using Global.Model;
    using Global.View;
    using Utilities;
    using Global.Sound;


    public class FriendsView : MonoBehaviour
    {
        public BlurredBackground BlurredBackground;
        public CanvasGroup CanvasGroup;
        public Button ReturnButton;
        public Button InviteNewFriends;
        public Button VKInviteNewFriends;
        public InputField NameInputField;
        public FriendView FriendViewPrefab;
        /// <summary>
        /// Pool of rows that grows and never shrinks; it stays null until the first InitFriends
        /// call.
        /// </summary>
        private List<FriendView> friendViews;

        public Transform PlayersContainer;

        public AvatarLoader AvatarLoader;

        public event Action OnReturnPressed;
        public event Action<FriendView> OnInviteFriendPressed;
        public event Action OnInviteNewFriendsPressed;
        public event Action<string> OnSearchValueChanged;
        public event Action<string> OnSearchValueEditEnded;
        public event Action<int> OnToggleValueChanged;

        public ToggleGroup TableToggleGroup;
        public Toggle[] TableToggles;
        public Image[] TogglesBorders;

        public void InitSocial(bool VK)
        {
            VKInviteNewFriends.gameObject.SetActive(VK);
            InviteNewFriends.gameObject.SetActive(!VK);
        }

        public void InitToggleBorders()
        {
            // TogglesBorders and TableToggles are treated as parallel arrays, so TableToggles must
            // be at least as long.
            for (int i = 0; i < TogglesBorders.Length; i++)
            {
                TogglesBorders[i].gameObject.SetActive(TableToggles[i].isOn);
            }
        }


        public void CallOnToggleValueChanged(int val)
        {
            // Borders are refreshed before listeners are told, so the visuals already match the
            // new choice.
            InitToggleBorders();
            OnToggleValueChanged.SafeInvoke(val);
        }


        /// <summary>
        /// Every keystroke is forwarded, so filtering follows live typing as well as the end of
        /// editing.
        /// </summary>
        public void CallOnSearchValueChanged(string text)
        {
            OnSearchValueChanged.SafeInvoke(text);
        }

        public void CallOnSearchValueEditEnded(string text)
        {
            OnSearchValueEditEnded.SafeInvoke(text);
        }


        public void CallOnReturnPressed()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            OnReturnPressed.SafeInvoke();
        }

        public void CallOnInviteNewFriendsPressed()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            OnInviteNewFriendsPressed.SafeInvoke();
        }

        private void CallOnInviteFriendPressed(FriendView fv)
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            OnInviteFriendPressed.SafeInvoke(fv);
        }

        public void FilterFriends(string name)
        {
            if (friendViews == null) return;
            // Visible rows are renumbered from 1; with row names "ab", "cd", "xab" and filter
            // "AB", rows one and three show as 1 and 2 and row two is hidden.
            int activeIndex = 1;
            for (int i = 0; i < activeFriends; i++)
            {
                // A null or empty filter shows everyone; otherwise both sides are lowercased,
                // making the match case-insensitive.
                bool active = string.IsNullOrEmpty(name) || friendViews[i].Player.Name.ToLower().Contains(name.ToLower());
                friendViews[i].gameObject.SetActive(active);
                if (active)
                {
                    friendViews[i].PlaceNumberText.text = activeIndex.ToString();
                    activeIndex++;
                }
            }
        }

        /// <summary>
        /// Number of pooled rows used by the last InitFriends; it is zero before that, so
        /// SetEnableInvite does nothing then.
        /// </summary>
        private int activeFriends;

        public void SetEnableInvite(bool enable)
        {
            for (int i = 0; i < activeFriends; i++)
            {
                friendViews[i].InviteButton.interactable = enable;
            }
        }

        public void InitFriends(Player[] players, string inviteText, bool enableInvite = false)
        {
			AvatarLoader.Clear();
            if (friendViews == null)
            {
                friendViews = new List<FriendView>();
            }
            activeFriends = players.Length;
            for (int i = 0; i < players.Length; i++)
            {
                if (i >= friendViews.Count)
                {
                    // A new row is subscribed only once, at creation, so reused rows never collect
                    // duplicate handlers.
                    friendViews.Add(Instantiate(FriendViewPrefab, PlayersContainer));
                    friendViews[i].OnInvitePressed += CallOnInviteFriendPressed;
                }
                // Reused rows are fully reset: clickability, visibility, player, place and invite
                // label.
                friendViews[i].InviteButton.interactable = enableInvite;
                friendViews[i].gameObject.SetActive(true);
                friendViews[i].Init(players[i], i + 1);
                friendViews[i].InviteText.text = inviteText;
                // The row is copied to a local so the callback targets this row; capturing
                // friendViews[i] would read the loop's final i.
                FriendView fv = friendViews[i];
                // UserId is the key the loader passes back as name, and the sprite is fetched by
                // that key.
                AvatarLoader.LoadImage(players[i].Avatar, players[i].UserId, (name, al) =>
                {
                    fv.SetAvatar(al.GetSprite(name), name);
                }, true);
            }
            // Leftover pooled rows are hidden; with 10 pooled rows and 4 players, rows 4 through 9
            // are deactivated.
            for (int i = players.Length; i < friendViews.Count; i++)
            {
                friendViews[i].gameObject.SetActive(false);
            }
        }
    }
}

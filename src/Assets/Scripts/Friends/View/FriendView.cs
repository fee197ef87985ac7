/*
 * A friend-list row built on PlayerView. It keeps the Player it was given, shows a place number,
 * and raises an invite event that carries the row itself.
 */
namespace Solitaire.Friends.View
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using Solitaire.Game.Model;
    using Global.View;
    using Global.Sound;

    public class FriendView : PlayerView
    {
        public Player Player { get; private set; }
        public Text PlaceNumberText;
        public Button InviteButton;
        public Text InviteText;

        public override void Init(Player player, Sprite avatar = null)
        {
            Player = player;
            base.Init(player, avatar);
        }

        public void Init(Player player, int place)
        {
            // The avatar is passed as null here because FriendsView sets it later, once
            // AvatarLoader delivers the sprite.
            Init(player, (Sprite)null);
            PlaceNumberText.text = place.ToString();
        }

        public event Action<FriendView> OnInvitePressed;

        /// <summary>
        /// Passing this lets one listener on many rows tell which friend was chosen.
        /// </summary>
        public void CallOnInvitePressed()
        {
            OnInvitePressed.SafeInvoke(this);
        }
    }
}

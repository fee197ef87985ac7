/*
 * Fills name, coin, score and avatar UI from a Player, and shows a placeholder player when none is
 * given. The first sprite seen on Avatar is kept as the default, and any null avatar restores it.
 * With an AvatarLoader the requested avatar name is stored, and the name-and-loader SetAvatar
 * overload applies a sprite only when its name still matches that request.
 */
using System;
using Solitaire.Game.Model;
using Solitaire.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Global.View
{
    public class PlayerView : MonoBehaviour
    {
        public Text NameText;
        public Image Avatar;
        public Text ScoreText;
        public Text Coins;
        private Sprite defaultSprite;
        private string loadAvatar = null;

        public string AvatarName { get; private set; }

        public virtual void Init(Player player, Sprite avatar = null)
        {
            if (player == null)
            {
                // Placeholder whose name reads as a waiting message, so the fields below never see
                // a null player.
                player = new Player(String.Empty, "Waiting for player...", string.Empty, 0, 0, int.MaxValue, false, 0);
            }
            NameText.text = player.Name;
            // Captured once, on the first Init, and kept as the fallback for every later null
            // avatar.
            if (defaultSprite == null)
            {
                defaultSprite = Avatar.sprite;
            }
            if (Coins != null)
            {
                Coins.text = player.Coins.ToString();
            }
            SetAvatar(avatar);
            if (ScoreText != null)
            {
                ScoreText.text = player.Score.ToString();
            }
        }

        public virtual void Init(Player player, AvatarLoader avatarLoader)
        {
            // Shows the text and default avatar at once; a null player clears the pending name so
            // no earlier load can still apply.
            Init(player);
            if (player == null)
            {
                loadAvatar = null;
                return;
            }
            // Recorded before the load starts, so the check in SetAvatar(string, AvatarLoader) can
            // tell which result is still wanted.
            loadAvatar = player.Avatar;
            avatarLoader.LoadImage(player.Avatar, player.Avatar, SetAvatar, true);
        }

        public void SetAvatar(Sprite avatar = null, string name = "")
        {
            if (avatar != null)
            {
                Avatar.sprite = avatar;
            }
            else if (Avatar.sprite != defaultSprite)
            {
                Avatar.sprite = defaultSprite;
            }
            AvatarName = name;
        }

        public void SetAvatar(string name, AvatarLoader al)
        {
            // Drops results for any other name, such as an avatar for a previous player arriving
            // after Init ran again.
            if (loadAvatar == name)
            {
                SetAvatar(al.GetSprite(name), name);
            }
        }
    }
}

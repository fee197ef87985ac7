/*
 * Leaderboard row view that extends the shared player view with the player's rank and a highlight
 * for the local player.
 */
using Solitaire.Game.Model;
using Solitaire.Global.View;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Leaderboard.View
{
    public class LeaderboardPlayerView : PlayerView
    {
        public Text PlaceNumberText;
        public Image Background;
        public Image AvatarBorder;

        public override void Init(Player player, Sprite avatar = null)
        {
            base.Init(player, avatar);
            PlaceNumberText.text = player.Rank.ToString();
        }

        public void SetLocalPlayer(bool isLocal)
        {
            // The local player's row shows its background and a green avatar border. Other rows
            // hide the background and use a white border.
            Background.gameObject.SetActive(isLocal);
            AvatarBorder.color = isLocal ? Color.green : Color.white;
        }
    }

}

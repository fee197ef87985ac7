/*
 * End screen of an online match. Init puts the higher-scoring player in the Player1 slot unless
 * that player left, hides the trophy on a tie where nobody left, and gives each slot an indicator
 * sprite for winner, leaver or not completed. The exit button plays the button sound and raises
 * OnExitPressed.
 */
using System;
using Solitaire.Game.Model;
using Solitaire.Global.Sound;
using Solitaire.Global.View;
using Solitaire.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Game.View
{
    public class OnlineEndView : SlidingMenuWithCards
    {
        public Button ExitButton;
        public Sprite LeaveIndicatorSprite;
        public Sprite DidCompleteIndicatorSprite;
        public Sprite DidNotCompleteIndicatorSprite;
        public EndGamePlayerView Player1;
        public EndGamePlayerView Player2;
        public Image Trophy;

        public event Action OnExitPressed;

        public void CallOnExit()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            OnExitPressed.SafeInvoke();
        }

        private Sprite GetIndicator(Player p)
        {
            // Winner is checked first, so a winner who also left still shows the completed
            // indicator.
            if (p.Winner)
            {
                return DidCompleteIndicatorSprite;
            }
            if (p.HasLeft)
            {
                return LeaveIndicatorSprite;
            }
            return DidNotCompleteIndicatorSprite;
        }

        public void Init(Player player1, Player player2, Sprite avatar1, Sprite avatar2)
        {
            // Players and avatars are swapped together so each avatar stays with its player, e.g.
            // scores 100 and 250 put the 250 player in the Player1 slot; only one swap happens.
            if (player1.Score < player2.Score || player1.HasLeft)
            {
                StaticUtilities.Swap(ref player1, ref player2);
                StaticUtilities.Swap(ref avatar1, ref avatar2);
            }
            // On a tie with nobody having left, the trophy is hidden and both scores are shown in
            // white.
            if (player1.Score == player2.Score && !player1.HasLeft && !player2.HasLeft)
            {
                Trophy.gameObject.SetActive(false);
                Player2.ScoreText.color = Color.white;
                Player1.ScoreText.color = Color.white;
            }
             
            Player1.Init(player1, avatar1);
            Player1.Indicator.sprite = GetIndicator(player1);
            Player2.Init(player2, avatar2);
            Player2.Indicator.sprite = GetIndicator(player2);
        }
    }
}

/*
 * Drives the in-game menu panel. It shows the time of whichever ITimer is attached through
 * InitMainTimer and punches the time text during the last five seconds of a countdown. It sets up
 * both player panels and loads their avatars through AvatarLoader. Each button callback plays the
 * button sound. The local player's avatar comes from StaticModel.Billing and is registered under
 * the key "1", while the opponent's avatar is loaded by its name and the previous one is released
 * when the opponent changes or is cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using Solitaire.Global.Model;
using Solitaire.Utilities;
using Solitaire.Global.Sound;
using DG.Tweening;

namespace Solitaire.Game.View
{
    public class GameMenuView : MonoBehaviour
    {
        public Button UndoButton;
        public Button MagicButton;
        public Button HintButton;
        public GameObject MagicButtonContainer;
        public Toggle MagnetButton;

        public InGamePlayerView Player1View;
        public InGamePlayerView Player2View;
        public Text TimeText;

        public Timer Timer;
        public ITimer MainTimer;
        public NetworkCountdownTimerComponent NetworkTimer;

        public CanvasGroup MenuCanvasGroup;

        public bool Countdown { get; set; }

        public AvatarLoader AvatarLoader;

        #region robot_timer
        
        /// <summary>
        /// Runs on every timer update. When Countdown is set and 5 or fewer seconds remain,
        /// DOKill(true) completes any running punch first, so each tick starts from the normal
        /// scale instead of stacking scale changes.
        /// </summary>
        private void Timer_OnTimeUpdate(ITimer obj)
        {
            TimeText.text = TimerHelper.GetFormattedTime(obj);

            if (Countdown && obj.TotalSeconds <= 5)
            {
                TimeText.transform.DOKill(true);
                TimeText.transform.DOPunchScale(new Vector3(1.1f, 1.1f, 1.1f), 0.5f, 5, 1);
            }
        }

        /// <summary>
        /// Unsubscribes from the previous timer before subscribing to the new one, so only one
        /// timer writes TimeText; passing the same timer again still leaves a single subscription.
        /// The timer passed in must not be null.
        /// </summary>
        public void InitMainTimer(ITimer timer)
        {
            if (MainTimer != null)
            {
                MainTimer.OnTimeUpdate -= Timer_OnTimeUpdate;
            }

            MainTimer = timer;
            MainTimer.OnTimeUpdate += Timer_OnTimeUpdate;
        }

        #endregion

        public void InitPlayer1(Solitaire.Game.Model.Player player)
        {
            Player1View.Init(player, (Sprite)null);
            StaticModel.Billing.LoadAvatarTexture((texture, sprite) =>
                {
                    AvatarLoader.AddTexture(texture, "1", (n, avaLoad) =>
                        {
                            Player1View.SetAvatar(avaLoad.GetSprite(n), "");
                        }, true);
                });
        } //InitPlayer1

        public void InitPlayer2(Solitaire.Game.Model.Player player)
        {
            // Avatar work happens only when the opponent is cleared or its avatar name differs
            // from the one shown. The old texture is released first, and the new image is loaded
            // keyed by its avatar name.
            if (player == null || Player2View.AvatarName != player.Avatar)
            {
                AvatarLoader.RemoveTexture(Player2View.AvatarName);
                if (player != null)
                {
                    AvatarLoader.LoadImage(player.Avatar, player.Avatar, (n, avaLoad) =>
                        {
                            Player2View.SetAvatar(avaLoad.GetSprite(n), n);
                        }, true);
                }
            }

            Player2View.Init(player);
        } //InitPlayer2

        #region Unit_calls

        /// <summary>
        /// These callbacks only play the button sound here.
        /// </summary>
        public void CallOnHint()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
        } //OnHint

        public void CallOnUndo()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
        } //OnUndo

        public void CallOnMagic()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
        } //OnMagic


        public void CallOnMagicStore()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
        }

        public void CallOnMagnet()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
        }

        public void CallOnMenu()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
        } //CallOnMenu

        #endregion
    } //GameMenuView
} //Solitaire.Game.View

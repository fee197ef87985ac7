/*
 * Shows a player's avatar during a match: Init hides the checkmark and, when the player is null,
 * dims the avatar and spins a loading icon until StopLoading restores it.
 */
using DG.Tweening;
using Solitaire.Game.Model;
using Solitaire.Global.View;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Game.View
{
    public class InGamePlayerView : PlayerView
    {
        public Image Checkmark;
        public Image Loading;

        public override void Init(Player player, Sprite avatar = null)
        {
            base.Init(player, avatar);
            Checkmark.gameObject.SetActive(false);
            if (player == null)
            {
                ShowLoading();
            }
            else
            {
                StopLoading();
            }
        }

        public void ShowLoading()
        {
            Loading.gameObject.SetActive(true);
            Avatar.color = new Color(1, 1, 1, .5f);
            // Adds -360 degrees around z every 5 seconds at constant speed and loops forever;
            // StopLoading and OnDestroy end it with DOKill on the same transform.
            Loading.transform.DORotate(new Vector3(0, 0, -360), 5, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
        }

        public void StopLoading()
        {
            Loading.gameObject.SetActive(false);
            Avatar.color = Color.white;
            Loading.transform.DOKill();
        }

        public void ShowCheckmark()
        {
            Checkmark.gameObject.SetActive(true);
        }

        public void HideCheckmark()
        {
            Checkmark.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // Kills the endless rotation so it does not keep targeting this object after it is
            // destroyed.
            Loading.transform.DOKill();
        }
    }
}

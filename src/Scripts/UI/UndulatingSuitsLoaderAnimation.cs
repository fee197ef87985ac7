/*
 * Pulses every image between two scales in an endless yoyo loop, each one offset in phase so the
 * pulses travel across them like a wave. Stop, Pause and Resume act on all tweens on each image's
 * transform.
 */
using DG.Tweening;
using Solitaire.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Global.View
{
    public class UndulatingSuitsLoaderAnimation: LoaderAnimation
    {
        [SerializeField]
        private Image[] images;
        [SerializeField]
        private Vector3 startScale;
        [SerializeField]
        private Vector3 endScale;
        [SerializeField]
        private float halfDuration;
        [SerializeField]
        private float delay;

        public override void Play()
        {
            for(int i = 0; i < images.Length; i++)
            {
                // Goto(i * delay, true) jumps each tween forward and keeps it playing, so with
                // delay 0.2 the third image starts 0.4 s into its cycle.
                images[i].transform.DOScale(endScale, halfDuration).ChangeStartValue(startScale).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).Goto(i * delay, true);
            }
        }

        public override void Stop()
        {
            for (int i = 0; i < images.Length; i++)
            {
                // Kills the loops without resetting scale, so images keep their current size until
                // the next Play restarts them from startScale.
                images[i].transform.DOKill();
            }
        }

        public override void Pause()
        {
            for (int i = 0; i < images.Length; i++)
            {
                images[i].transform.DOPause();
            }
        }

        public override void Resume()
        {
            for (int i = 0; i < images.Length; i++)
            {
                images[i].transform.DOPlay();
            }
        }
    }
}

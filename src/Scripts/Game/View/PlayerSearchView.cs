/*
 * Waiting screen shown while looking for an opponent. AnimateMagnifier moves the magnifier across
 * its resting point in an endless back-and-forth loop, shrinking it toward the centre and growing
 * it again, and StopMagnifier or OnDestroy ends the loop. The exit button plays the button sound
 * and raises OnExitPressed.
 */
using System;
using DG.Tweening;
using Solitaire.Game.Model;
using Solitaire.Global.Sound;
using Solitaire.Global.View;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Game.View
{
    public class PlayerSearchView : SlidingMenuWithCards
    {
        public Button ExitButton;
        public Image Magnifier;
        public Text CountdownText;
        public float MagnifierMoveDistance = 3f;
        public float MagnifierMoveDuration = 3f;
        public float MagnifierScale = .5f;

        /// <summary>
        /// Resting position, captured on the first AnimateMagnifier call and reused, so later calls
        /// centre on the same point wherever the previous loop left the magnifier.
        /// </summary>
        private Vector3? pos = null;

        public event Action OnExitPressed;

        public void CallOnExit()
        {
            SoundManager.PlaySound(SoundManager.Sounds.Button);
            OnExitPressed.SafeInvoke();
        }

        private void InitPos()
        {
            pos = Magnifier.transform.position;
        }

        private float LinearEase(float time, float duration, float overshootOrAmplitude, float period)
        {
            return (time / duration);
        }

        private void OnDestroy()
        {
            StopMagnifier();
        }

        public void AnimateMagnifier()
        {
            if (pos == null)
            {
                InitPos();
            }
            // Starts MagnifierMoveDistance to the left; with distance 3 and duration 3 it spends
            // 1.5 s reaching the centre while shrinking, then 1.5 s moving right while regrowing,
            // and Yoyo plays it back the other way.
            Magnifier.transform.position = new Vector3(pos.Value.x - MagnifierMoveDistance, pos.Value.y, pos.Value.z);
            Magnifier.transform.localScale = Vector3.one;
            Sequence seq = DOTween.Sequence();
            seq.Append(Magnifier.transform.DOMoveX(pos.Value.x, MagnifierMoveDuration * .5f).SetEase(Ease.InCubic));
            seq.Append(Magnifier.transform.DOMoveX(pos.Value.x + MagnifierMoveDistance, MagnifierMoveDuration * .5f).SetEase(Ease.OutCubic));
            seq.Insert(0, Magnifier.transform.DOScale(Vector3.one * MagnifierScale, MagnifierMoveDuration * .5f).SetEase(Ease.InCubic));
            seq.Insert(MagnifierMoveDuration * .5f, Magnifier.transform.DOScale(Vector3.one, MagnifierMoveDuration * .5f).SetEase(Ease.OutCubic));
            seq.SetLoops(-1, LoopType.Yoyo);
            // Targeting the Image lets StopMagnifier's Magnifier.DOKill find and kill this
            // sequence.
            seq.SetTarget(Magnifier);
        }

        public void StopMagnifier()
        {
            Magnifier.DOKill();
        }
    }
}

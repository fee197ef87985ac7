/*
 * Fades this object's CanvasGroup with DOTween. Show activates the object before fading to full
 * opacity, and Hide deactivates it only after fading to zero. Each new fade kills the running one,
 * so the last call decides the end state.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Solitaire.Global.View
{
    [RequireComponent(typeof(CanvasGroup))]
    public class BlurredBackground : MonoBehaviour
    {
        public float FadeDuration = 0.3f;

        public void Show(Action callback = null)
        {
            this.gameObject.SetActive(true);
            this.Fade(1f, callback);
        }

        public void Hide(Action callback = null)
        {
            this.Fade(0f, () =>
            {
                this.gameObject.SetActive(false);
                callback.SafeInvoke();
            });
        }

        private void Fade(float alpha, Action callback)
        {
            CanvasGroup canvasGroup = this.GetComponent<CanvasGroup>();
            canvasGroup.DOKill();
            canvasGroup.DOFade(alpha, this.FadeDuration).OnComplete(() => callback.SafeInvoke());
        }
    }
}

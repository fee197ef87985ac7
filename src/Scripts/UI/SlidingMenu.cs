/*
 * Slides a panel in and out of view with DOTween. The first Init records the panel's placed
 * position as its on-screen target. GetHidePos projects that point to screen space, shifts it one
 * screen width and height scaled by SlideDirection, and projects it back. Show starts from the
 * hidden spot and tweens home. Hide tweens out and deactivates the object once the tween finishes.
 */
using DG.Tweening;
using UnityEngine;

namespace Solitaire.Global.View
{
    public class SlidingMenu : MonoBehaviour
    {
        public Vector2 SlideDirection = new Vector2(0, 1);
        public Ease AnimationEase = Ease.OutBack;
        public float SlideTime = 0.5f;
        private Vector3 startPos;

        public bool IsShowing
        {
            get
            {
                return this.gameObject.activeSelf;
            }
        }
        private bool didInit = false;

        /// <summary>
        /// Returns true only on the first call; overrides can use this to run their own setup once.
        /// </summary>
        protected virtual bool Init()
        {
            if (didInit)
                return false;
            // Must run before any tween moves the transform, or a mid-slide position would become
            // the target.
            startPos = transform.position;
            didInit = true;
            return true;
        }

        void Start()
        {
            Init();
        }

        protected virtual Vector3 GetHidePos()
        {
            Init();
            Vector3 localPos = Camera.main.WorldToScreenPoint(startPos);
            // For example, with a SlideDirection of (0,1) on a 1080-pixel-high screen, the hidden
            // point sits 1080 pixels above the resting point.
            localPos = new Vector3(localPos.x + Screen.width * SlideDirection.x, localPos.y + Screen.height * SlideDirection.y, localPos.z);
            return Camera.main.ScreenToWorldPoint(localPos);
        }

        public virtual void Show()
        {
            gameObject.SetActive(true);
            // Stops a running Hide tween, so its OnComplete cannot deactivate the panel after
            // Show.
            transform.DOKill();
            transform.position = GetHidePos();
            transform.DOMove(startPos, SlideTime).SetEase(AnimationEase);
        }

        public virtual void Hide()
        {
            transform.DOKill();
            Init();
            // Starts from the resting position even if a Show was still in progress.
            transform.position = startPos;
            transform.DOMove(GetHidePos(), SlideTime).SetEase(AnimationEase).OnComplete(
                () =>
                {
                    gameObject.SetActive(false);
                });
        }
    }
}

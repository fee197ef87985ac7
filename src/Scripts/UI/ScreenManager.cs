/*
 * Runs scene changes behind a full-screen cover. A single persistent instance fades a black image
 * in, swaps to the loader, loads the scene asynchronously and keeps the loader up for a minimum
 * time. It then fades back out and hides the container. Every static member goes through Instance,
 * which creates a bare instance on first use if none exists, and a later duplicate destroys itself
 * in Awake. Active stays true for the whole transition, and pause and continue act on both the
 * cover tweens and the loader.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Solitaire.Global.View
{
    public class ScreenManager : MonoBehaviour
    {
        [SerializeField]
        private Image blackScreenCover;
        [SerializeField]
        private LoaderAnimation loaderAnimation;
        /// <summary>
        /// Minimum seconds the loader stays up, counted from just before the scene load starts.
        /// </summary>
        [SerializeField]
        private float minDuration = 1.5f;
        [SerializeField]
        private float fadeDuration = 0.5f;
        [SerializeField]
        private GameObject containerGameObject;

        /// <summary>
        /// Shared by every static member; set either by Awake or by the lazy getter.
        /// </summary>
        private static ScreenManager instance;
        /// <summary>
        /// Init can be reached from both Awake and the lazy getter for the same object; this flag
        /// makes the second call do nothing.
        /// </summary>
        private bool didInit;

        public static float FadeDuration
        {
            get
            {
                return Instance.fadeDuration;
            }
        }

        public static bool IsActive
        {
            get
            {
                return Instance.Active;
            }
        }

        private static ScreenManager Instance
        {
            get
            {
                // A component created here has none of the serialized references, so its
                // transitions run with no cover, loader or container.
                if (instance == null)
                {
                    var go = new GameObject("SceneManager");
                    instance = go.AddComponent<ScreenManager>();
                    instance.Init();
                    DontDestroyOnLoad(instance);
                }
                return instance;
            }
        }

        void Awake()
        {
            // A second ScreenManager, for example one in a reloaded scene, destroys its own
            // GameObject so that the first one survives.
            if (instance != null)
            {
                Destroy(this.gameObject);
                return;
            }

            instance = this;
            Init();
        }

        private void Init()
        {
            if (didInit)
                return;
            if (blackScreenCover != null)
            {
                // The cover starts fully transparent so it hides nothing until a transition
                // begins.
                blackScreenCover.color = new Color(blackScreenCover.color.r, blackScreenCover.color.g, blackScreenCover.color.b, 0);
            }
            DontDestroyOnLoad(gameObject);
            didInit = true;
        }

        public static void GoToScene(string sceneName)
        {
            Instance.StartCoroutine(Instance.LoadSceneAsync(sceneName));
        }

        public bool Active { get; private set; }

        private IEnumerator LoadSceneAsync(string sceneName)
        {
            // Kills every running tween, including those of the outgoing scene, before the cover
            // tweens start.
            DOTween.KillAll();

            Active = true;
            Show();

            if (loaderAnimation != null)
            {
                // Hidden while the cover fades in, so the loader only appears once the screen is
                // black.
                loaderAnimation.gameObject.SetActive(false);
            }

            if (blackScreenCover != null)
            {
                // ChangeStartValue makes the fade begin from transparent, whatever alpha the cover
                // had before.
                yield return blackScreenCover.DOFade(1, fadeDuration).ChangeStartValue(0f).WaitForCompletion();
            }

            if (loaderAnimation != null)
            {
                loaderAnimation.gameObject.SetActive(true);
                loaderAnimation.Play();
            }

            if (blackScreenCover != null)
            {
                yield return blackScreenCover.DOFade(0, fadeDuration).WaitForCompletion();
            }

            // With minDuration 1.5, a load that takes 0.4 s waits about 1.1 s more, while a load
            // longer than 1.5 s adds no wait.
            float endTime = Time.time + minDuration;

            yield return SceneManager.LoadSceneAsync(sceneName);

            while (Time.time < endTime)
            {
                yield return null;
            }

            if (blackScreenCover != null)
            {
                // Covers the loader with black before stopping it, so its removal is not seen.
                yield return blackScreenCover.DOFade(1, fadeDuration).WaitForCompletion();
            }
            if(loaderAnimation != null)
            {
                loaderAnimation.Stop();
                loaderAnimation.gameObject.SetActive(false);
            }
            if (blackScreenCover != null)
            {
                yield return blackScreenCover.DOFade(0, fadeDuration).ChangeStartValue(1f).WaitForCompletion();
            }
            Hide();
            
            // Cleared only after the last fade and Hide, so IsActive reports true until the
            // transition is fully over.
            Active = false;
        }

        /// <summary>
        /// While a cover tween is paused, WaitForCompletion in the transition keeps waiting, so the
        /// transition stalls until continueAnimation resumes it.
        /// </summary>
        void pauseAnimation()
        {
            if (blackScreenCover != null)
            {
                blackScreenCover.DOPause();
            }
            if (loaderAnimation != null)
            {
                loaderAnimation.Pause();
            }
        }

        void continueAnimation()
        {
            if (blackScreenCover != null)
            {
                blackScreenCover.DOPlay();
            }
            if (loaderAnimation != null)
            {
                loaderAnimation.Resume();
            }
        }

        void show()
        {
            if(containerGameObject != null)
            {
                containerGameObject.SetActive(true);
            }
        }

        void hide()
        {
            if (containerGameObject != null)
            {
                containerGameObject.SetActive(false);
            }
        }

        public static void Show()
        {
            Instance.show();
        }

        public static void Hide()
        {
            Instance.hide();
        }

        public static void PauseAnimation()
        {
            Instance.pauseAnimation();
        }

        public static void ContinueAnimation()
        {
            Instance.continueAnimation();
        }
    }
}

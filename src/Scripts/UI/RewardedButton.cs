/*
 * Keeps a button clickable only while AdController reports a rewarded ad as ready. Start sets the
 * initial state and subscribes to the ad's loaded, opening and closed events. Opening disables the
 * button so the ad cannot be started twice. Closing re-reads readiness. Handlers are removed on
 * destroy or on the first active-scene change, whichever comes first.
 */
using Solitaire.Advertisements;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Solitaire.Global.View
{
    [RequireComponent(typeof(Button))]
    public class RewardedButton : MonoBehaviour
    {
        [SerializeField]
        private Button Button = null;

        private void Start()
        {
            if (Button == null)
            {
                Button = GetComponent<Button>();
            }

            // Sets the starting state, because a loaded event may already have fired before this
            // button existed.
            Button.interactable = AdController.Instance.IsRewardedLoaded;
            AdController.Instance.OnRewardedLoaded += OnRewardedLoaded;
            SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
            AdController.Instance.OnRewardedOpening += OnRewardedOpening;
            AdController.Instance.OnRewardedClosed += OnRewardedClosed;
        }

        private void OnRewardedClosed()
        {
            // Re-reads readiness rather than enabling, since the ad that just closed may have been
            // used up.
            Button.interactable = AdController.Instance.IsRewardedLoaded;
        }

        private void OnRewardedOpening()
        {
            Button.interactable = false;
        }

        private void SceneManager_activeSceneChanged(Scene arg0, Scene arg1)
        {
            // Detaches all handlers as soon as the scene switches, before Unity destroys this
            // object.
            OnDestroy();
        }

        private void OnRewardedLoaded()
        {
            // Ignores the event if the button reference compares equal to null.
            if (Button == null)
            {
                return;
            }
            Button.interactable = true;
        }

        private void OnDestroy()
        {
            SceneManager.activeSceneChanged -= SceneManager_activeSceneChanged;
            // Reads Instance only when UnsafeInstance is non-null; otherwise unsubscribing from
            // the ad events is skipped.
            if(AdController.UnsafeInstance == null)
            {
                return;
            }
            AdController.Instance.OnRewardedLoaded -= OnRewardedLoaded;
            AdController.Instance.OnRewardedOpening -= OnRewardedOpening;
            AdController.Instance.OnRewardedClosed -= OnRewardedClosed;
        }
    }
}

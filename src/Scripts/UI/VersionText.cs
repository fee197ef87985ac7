/*
 * Shows the application version as "v.<version>" and turns the same label into a hidden toggle for
 * DebugOut logging. Each click raises a counter and schedules a decrement half a second later.
 * Only clicks made within that half second add up.
 */
using Solitaire.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Solitaire.Global.View
{
    [RequireComponent(typeof(Text))]
    [RequireComponent(typeof(Button))]
    public class VersionText : MonoBehaviour
    {
        public Text Text;
        public Button Button;
        private int clicks;

        void Start()
        {
            if (Text == null)
            {
                Text = GetComponent<Text>();
            }
            if(Button == null)
            {
                Button = GetComponent<Button>();
            }
            Text.text = string.Format("v.{0}",Application.version);
            clicks = 0;
            Button.onClick.AddListener(countClicks);
        }

        private void countClicks()
        {
            // Example: clicks at 0.0, 0.2 and 0.4 s give a count of 3 before any decrement runs.
            // Clicks spaced 0.6 s apart never exceed 1.
            StartCoroutine(Coroutines.WaitAndDo(0.5f, () => { clicks--; }));
            clicks++;
            // Uses equality, so a fourth quick click does not toggle again; the count must drop
            // and reach 3 a second time.
            if(clicks == 3)
            {
                switchDebug();
            }
        }

        private void switchDebug()
        {
            DebugOut.Log("Debug log turning off");
            DebugOut.DebugLogEnabled = !DebugOut.DebugLogEnabled;
            DebugOut.Log("Debug log turned on");
        }
    }
}

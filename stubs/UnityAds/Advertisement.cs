// Stand-in for Unity Ads (UnityEngine.Advertisements): a plain ad service whose ad gets ready and finishes after a second of engine time.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
        public string gamerSid { get; set; }
    }

    public static class Advertisement
    {
        const float Delay = 1f;
        static bool ready;
        static float wait = -1;
        static ShowOptions shown;

        public static bool isShowing { get { return shown != null; } }

        public static bool IsReady(string placementId)
        {
            if (!ready && shown == null && wait < 0)
            {
                Wait();
            }
            return ready;
        }

        public static void Show(string placementId, ShowOptions options)
        {
            ready = false;
            shown = options;
            Wait();
        }

        static void Wait()
        {
            wait = Delay;
            EngineHost.OnFrame -= Frame;
            EngineHost.OnFrame += Frame;
        }

        static void Frame()
        {
            if ((wait -= Time.deltaTime) > 0)
            {
                return;
            }
            wait = -1;
            EngineHost.OnFrame -= Frame;
            var options = shown;
            shown = null;
            if (options != null)
            {
                // Every show ends as Finished after a second here, never as skipped or failed as
                // it can with Unity Ads.
                options.resultCallback(ShowResult.Finished);
            }
            else
            {
                ready = true;
            }
        }
    }
}

/*
 * Holds shared static Vungle placement and app IDs, plus an initialization flag.
 */
using UnityEngine;

namespace Solitaire.Advertisements {
    public class VungleInitCheck {
       public static string Placement = "YOUR_VUNGLE_PLACEMENT_ID";
       public static string AppId = "YOUR_VUNGLE_APP_ID";

        public static bool DidInit = false;
    }
}

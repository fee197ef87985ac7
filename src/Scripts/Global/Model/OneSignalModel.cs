/*
 * Turns push-notification payloads into room invites and sets up OneSignal. A RoomInvite's
 * constructor runs Parse over a key/value dictionary, where "r", "h" and "a" are required and "md"
 * and "p" are optional. CorrectParse records whether the three required keys were all found.
 * OneSignalModel starts OneSignal in its constructor and forwards received and opened
 * notifications to its own events. It keeps the player id in a stored value and raises
 * OnGotPlayerId only when the reported id differs from the stored one.
 */
using System;
using System.Collections.Generic;
using Solitaire.Utilities;

namespace Solitaire.Global.Model
{
    public class RoomInvite
    {
        public RoomInvite(Dictionary<string, object> dict)
        {
            // Parse sets properties as it reads them, so a failed parse can leave some filled:
            // with "h" missing, RoomName is set while ServerName and PlayerName stay null.
            CorrectParse = Parse(dict);
        }

        public bool CorrectParse { get; private set; } 
        public string RoomName { get; private set; }
        public string ServerName { get; private set; }
        public string PlayerName { get; private set; }
        public string Mode { get; private set; }
        public int? Bet { get; private set; }

        bool Parse(Dictionary<string, object> dict)
        {
            object value;

            if (dict.TryGetValue("r", out value))
            {
                RoomName = (string)value;
            }
            else
            {
                return false;
            }

            if (dict.TryGetValue("h", out value))
            {
                ServerName = (string)value;
            }
            else
            {
                return false;
            }
            
            if (dict.TryGetValue("a", out value))
            {
                PlayerName = (string)value;
            }
            else
            {
                return false;
            }
            
            // Mode is optional; without "md" it stays null and the parse still succeeds.
            if (dict.TryGetValue("md", out value))
            {
                Mode = (string)value;
            }
            
            // The bet arrives as a string: "50" gives Bet = 50, while "abc" fails TryParse and
            // leaves Bet null.
            if (dict.TryGetValue("p", out value))
            {
                string stringBet = (string) value;
                int intBet;
                if (Int32.TryParse(stringBet, out intBet))
                {
                    Bet = intBet;
                }
            }   
            DebugOut.Log("Invite info: {0}", Bet);
            return true;
        }
    }

    public class OneSignalModel
    {
        /// <summary>
        /// The stored id starts empty, so the first id OneSignal reports counts as a change.
        /// </summary>
        private PlayerPrefsString playerId = new PlayerPrefsString("oneSignalPlayerId", string.Empty);

        public OneSignalModel()
        {
            OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER")
                .HandleNotificationOpened(HandleNotificationOpened)
                .HandleNotificationReceived(HandleNotificationReceived)
                .EndInit();

            OneSignal.IdsAvailable(IdsAvailable);
            // Notifications that arrive while the app is in focus are still shown as
            // notifications.
            OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
        }

        public event OneSignal.NotificationOpened OnNotificationOpened;
        public event OneSignal.NotificationReceived OnNotificationReceived;

        public event Action<string> OnGotPlayerId;

        public string PlayerId
        {
            get { return playerId.Value; }
            private set { playerId.Value = value; }
        }

        /// <summary>
        /// Neither invite field is assigned anywhere in this class.
        /// </summary>
        public RoomInvite LastRoomInvite;
        public RoomInvite AcceptedRoomInvite;

        void IdsAvailable(string playerId, string pushToken)
        {
            // A repeat report of the same id neither rewrites the stored value nor raises
            // OnGotPlayerId.
            if (PlayerId == playerId) return;
            PlayerId = playerId;
            OnGotPlayerId.SafeInvoke(playerId);
        }

        void HandleNotificationReceived(OSNotification notification)
        {
            DebugOut.Log("OneSignal notification received {0}", notification);
            if (OnNotificationReceived != null)
            {
                OnNotificationReceived(notification);
            }
        }

        void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            DebugOut.Log("OneSignal notification opened {0}", result);
            if (OnNotificationOpened != null)
            {
                OnNotificationOpened(result);
            }
        }
    }
}

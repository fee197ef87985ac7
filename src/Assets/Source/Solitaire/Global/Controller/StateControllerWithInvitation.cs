/*
 * Extends the state controller so that a push notification carrying a room invite, whether it is
 * received or opened, stores the invite and switches to the invitation state. The two notification
 * handlers are attached in Init and detached in ClearAllStates, so these calls need to stay
 * paired.
 */
using Solitaire.Global.Model;

namespace Solitaire.Global.Controller
{
    public class StateControllerWithInvitation : StateController
    {
        public override void Init()
        {
            base.Init();
            StaticModel.OneSignal.OnNotificationOpened += OnNotificationOpened;
            StaticModel.OneSignal.OnNotificationReceived += OnNotificationReceived;
        }

        private void OnNotificationReceived(OSNotification notification)
        {
            ParseInvitation(notification);
        }

        private void OnNotificationOpened(OSNotificationOpenedResult result)
        {
            ParseInvitation(result.notification);
        }

        /// <summary>
        /// Notifications whose additional data does not parse as a room invite are ignored and
        /// leave the current state unchanged. The invite is stored before the state name is set.
        /// </summary>
        private void ParseInvitation(OSNotification notification)
        {
            var roomInvite = new RoomInvite(notification.payload.additionalData);

            if (roomInvite.CorrectParse)
            {
                StaticModel.OneSignal.LastRoomInvite = roomInvite;
                CurrentStateName = InvitationState.StateName;
            }
        }

        protected override void ClearAllStates()
        {
            base.ClearAllStates();
            StaticModel.OneSignal.OnNotificationOpened -= OnNotificationOpened;
            StaticModel.OneSignal.OnNotificationReceived -= OnNotificationReceived;
        }
    }
}

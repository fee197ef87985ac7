// Stand-in for the OneSignal push SDK: no push service here, a host or test delivers a notification with OneSignal.Deliver.
using System;
using System.Collections.Generic;

public class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);
    public delegate void NotificationReceived(OSNotification notification);
    public delegate void IdsAvailableCallback(string playerId, string pushToken);

    public enum OSInFocusDisplayOption { None, Notification }

    public static OSInFocusDisplayOption inFocusDisplayType;

    private static readonly string playerId = Guid.NewGuid().ToString();
    private static NotificationOpened opened;
    private static NotificationReceived received;

    public static UnityBuilder StartInit(string appId, string googleProjectNumber)
    {
        return new UnityBuilder();
    }

    public static void IdsAvailable(IdsAvailableCallback callback)
    {
        callback(playerId, null);
    }

    public static void Deliver(Dictionary<string, object> additionalData, bool tapped = false)
    {
        var notification = new OSNotification { payload = new OSNotificationPayload { additionalData = additionalData } };
        if (tapped && opened != null)
            opened(new OSNotificationOpenedResult { notification = notification });
        else if (!tapped && received != null)
            received(notification);
    }

    public class UnityBuilder
    {
        private NotificationOpened onOpened;
        private NotificationReceived onReceived;

        public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
        {
            this.onOpened = handler;
            return this;
        }

        public UnityBuilder HandleNotificationReceived(NotificationReceived handler)
        {
            this.onReceived = handler;
            return this;
        }

        public void EndInit()
        {
            opened = this.onOpened;
            received = this.onReceived;
        }
    }
}

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationPayload
{
    public Dictionary<string, object> additionalData;
}

public class OSNotificationOpenedResult
{
    public OSNotification notification;
}

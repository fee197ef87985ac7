// Stand-in for the OneSignal push SDK: no push service here, a host or test delivers a notification with OneSignal.Deliver.
using System;
using System.Collections.Generic;

public class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);
    public delegate void NotificationReceived(OSNotification notification);
    public delegate void IdsAvailableCallback(string playerId, string pushToken);

    public enum OSInFocusDisplayOption { Notification }

    public static OSInFocusDisplayOption inFocusDisplayType;

    private static readonly string playerId = Guid.NewGuid().ToString();
    private static NotificationReceived received;

    public static UnityBuilder StartInit(string appId, string googleProjectNumber)
    {
        return new UnityBuilder();
    }

    public static void IdsAvailable(IdsAvailableCallback callback)
    {
        callback(playerId, null);
    }

    public static void Deliver(Dictionary<string, object> additionalData)
    {
        if (received != null)
            received(new OSNotification { payload = new OSNotificationPayload { additionalData = additionalData } });
    }

    public class UnityBuilder
    {
        /// <summary>
        /// The handler is dropped here, so no opened notification is ever reported, unlike
        /// OneSignal, which calls it when a notification is tapped.
        /// </summary>
        public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
        {
            return this;
        }

        public UnityBuilder HandleNotificationReceived(NotificationReceived handler)
        {
            received = handler;
            return this;
        }

        public void EndInit()
        {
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

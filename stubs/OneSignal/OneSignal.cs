// Stand-in for the OneSignal push SDK (OneSignal): after EndInit reports one subscription, with a device id kept in a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using StubServices;
using UnityEngine;

public class OneSignal
{
    public enum OSInFocusDisplayOption
    {
        Notification
    }

    public delegate void NotificationReceived(OSNotification notification);

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public delegate void SubscriptionObservable(OSSubscriptionStateChanges stateChanges);

    private const string DeviceIdFile = "onesignal_device_id.txt";

    private sealed class State
    {
        public bool initialized;
        public readonly List<SubscriptionObservable> observers = new List<SubscriptionObservable>();
    }

    private static readonly PerSession<State> s_State = new PerSession<State>(() => new State());

    private OneSignal()
    {
    }

    /// <summary>
    /// Stored but never read here. In the real SDK it sets how a notification appears while the app
    /// is in focus, with None and InAppAlert as the other choices.
    /// </summary>
    public static OSInFocusDisplayOption inFocusDisplayType { get; set; }

    /// <summary>Raised once, on the frame after EndInit, with the device's subscription.</summary>
    public static event SubscriptionObservable subscriptionObserver
    {
        add { s_State.Value.observers.Add(value); }
        remove { s_State.Value.observers.Remove(value); }
    }

    public static UnityBuilder StartInit(string appID)
    {
        return new UnityBuilder(appID);
    }

    /// <summary>The current subscription; empty (not subscribed) before EndInit.</summary>
    public static OSPermissionSubscriptionState GetPermissionSubscriptionState()
    {
        OSPermissionSubscriptionState state = new OSPermissionSubscriptionState();
        state.subscriptionStatus = CurrentSubscription();
        return state;
    }

    private static OSSubscriptionState CurrentSubscription()
    {
        OSSubscriptionState subscription = new OSSubscriptionState();
        if (s_State.Value.initialized)
        {
            subscription.userId = DeviceId();
            // Made from the device id instead of being issued by a push service as in the real
            // SDK, and subscribed is set true without any permission prompt.
            subscription.pushToken = "push-token-" + subscription.userId;
            subscription.subscribed = true;
        }
        return subscription;
    }

    /// <summary>Generated on first use, then read back from the file.</summary>
    private static string DeviceId()
    {
        string path = Path.Combine(Application.persistentDataPath, DeviceIdFile);
        if (File.Exists(path))
        {
            string saved = File.ReadAllText(path).Trim();
            if (saved.Length > 0) return saved;
        }
        string id = System.Guid.NewGuid().ToString();
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, id);
        return id;
    }

    public class UnityBuilder
    {
        private readonly string m_AppId;
        private NotificationReceived m_Received;
        private NotificationOpened m_Opened;

        internal UnityBuilder(string appId)
        {
            m_AppId = appId;
        }

        /// <summary>Kept; no notification ever arrives.</summary>
        public UnityBuilder HandleNotificationReceived(NotificationReceived inNotificationReceivedDelegate)
        {
            m_Received = inNotificationReceivedDelegate;
            return this;
        }

        /// <summary>Kept; no notification is ever opened.</summary>
        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
        {
            m_Opened = inNotificationOpenedDelegate;
            return this;
        }

        public void EndInit()
        {
            State state = s_State.Value;
            if (state.initialized) return;
            state.initialized = true;
            ServiceRunner.NextFrame(() =>
            {
                OSSubscriptionStateChanges changes = new OSSubscriptionStateChanges();
                changes.to = CurrentSubscription();
                Debug.Log("OneSignal: app " + m_AppId + " subscribed, user id " + changes.to.userId);
                foreach (SubscriptionObservable observer in state.observers.ToArray()) ServiceRunner.Run(() => observer(changes));
            });
        }
    }
}

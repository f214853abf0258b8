// Stand-in for OneSignal's state and notification types (OSSubscriptionState, OSSubscriptionStateChanges, OSPermissionSubscriptionState, OSNotification, OSNotificationOpenedResult).

public class OSSubscriptionState
{
    public string userId;
    public string pushToken;
    public bool subscribed;
}

public class OSSubscriptionStateChanges
{
    public OSSubscriptionState to;
}

public class OSPermissionSubscriptionState
{
    public OSSubscriptionState subscriptionStatus;
}

public class OSNotification
{
}

public class OSNotificationOpenedResult
{
}

/*
 * Keeps one OneSignal push-notification manager alive across scenes and keeps the server informed
 * of this device's OneSignal user ID. Start initialises the SDK and subscribes to subscription
 * changes. When the ID changes, the new ID is stored through GameConfig and sent to the server
 * together with the previous one. Start can also resubmit a stored ID if GameConfig reports it has
 * not been saved. The received and opened notification handlers do nothing.
 */
using System;
using UnityEngine;

public class OneSignalManager : UnityEngine.MonoBehaviour
{
	public static OneSignalManager instance;

	private string APP_ID = "YOUR_ONESIGNAL_APP_ID";

	/// <summary>
	/// The first instance becomes the singleton and survives scene loads. Any later instance
	/// destroys its own GameObject and returns before DontDestroyOnLoad.
	/// </summary>
	void Awake () {
		if (instance == null){
			instance = this;
		}else{
			Destroy (this.gameObject);
			return;
		}
		DontDestroyOnLoad(this.gameObject);
	}

	/// <summary>
	/// Creates a GameObject with the component on first use. AddComponent runs Awake, which
	/// registers the new component as the instance.
	/// </summary>
	public static OneSignalManager getInstance(){
        if (instance == null)
        {
            GameObject go = new GameObject();
            go.name = "OneSignalManager";
            instance = go.AddComponent<OneSignalManager>();
        }        
        return instance;
	}

    // Use this for initialization
    void Start()
    {
		OneSignal.StartInit(APP_ID)
				 .HandleNotificationReceived(HandleNotificationReceived)
				 .HandleNotificationOpened(HandleNotificationOpened)
				 .EndInit();

		OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
        OneSignal.subscriptionObserver += OneSignal_subscriptionObserver;

        string oldUserID = GameConfig.GetOneSignalUserID();
       
        // If a previous user ID is stored but not yet saved on the server, it is submitted as a
        // new key with an empty old key. The outcome is ignored.
        if (!GameConfig.IsSaveOneSignalID() && !oldUserID.Equals(string.Empty))
        {
            APIConfig.getInstance().DoSubmitKeyPush(string.Empty, oldUserID, (requestResult) =>
            {
                // don't care about the result
            });
        }
    }
    private void OneSignal_subscriptionObserver(OSSubscriptionStateChanges stateChanges)
    {
        UnityEngine.Debug.Log("stateChanges: " + stateChanges);
        UnityEngine.Debug.Log("stateChanges.to.userId: " + stateChanges.to.userId);
        UnityEngine.Debug.Log("stateChanges.to.pushToken: " + stateChanges.to.pushToken);
        UnityEngine.Debug.Log("stateChanges.to.subscribed: " + stateChanges.to.subscribed);

        // The push token read here is only logged; the submission below sends user IDs only.
        OSPermissionSubscriptionState status = OneSignal.GetPermissionSubscriptionState();
        var pushToken = status.subscriptionStatus.pushToken;
        UnityEngine.Debug.Log("One signal push token: " + pushToken);

        // The stored ID is read before the new one overwrites it, so the server gets the old to
        // new pair, for example from an empty string on the first subscription.
        string oldUserID = GameConfig.GetOneSignalUserID();
        string newUserID = stateChanges.to.userId;
        GameConfig.SaveOneSignalUserID(newUserID);

        APIConfig.getInstance().DoSubmitKeyPush(oldUserID, newUserID, (requestResult) =>{
            // don't care about the result
        });
    }

    private void HandleNotificationReceived(OSNotification notification)
    {
    }
    
    private static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
	}
	
}

using UnityEngine;

/// <summary>
/// A life pick-up: the ball touching it posts "OnLifeTrigger" (the play scenes add a life), then it
/// is gone.
/// </summary>
public class LifeController : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag(GameTags.Ball))
        {
            return;
        }
        Debug.Log("LifeController: life taken");
        NotificationCenter.DefaultCenter.PostNotification(this, "OnLifeTrigger");
        Destroy(gameObject);
    }
}

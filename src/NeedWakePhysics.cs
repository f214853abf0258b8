using UnityEngine;

/// <summary>
/// A body of a draw-mode hoop that sleeps until the hoop wakes it.
/// </summary>
public class NeedWakePhysics : MonoBehaviour
{
    public void WakeUp(bool wakeUp)
    {
        Rigidbody2D body = GetComponent<Rigidbody2D>();
        if (wakeUp)
        {
            body.WakeUp();
        }
        else
        {
            body.Sleep();
        }
    }
}

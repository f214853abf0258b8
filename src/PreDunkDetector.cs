/*
 * Raises OnPreDunk with true when a ball-tagged collider enters this trigger, but only if a
 * handler is set.
 */
using System;
using UnityEngine;

public class PreDunkDetector : MonoBehaviour
{
    public Action<bool> OnPreDunk;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag(GameTags.Ball) && OnPreDunk != null)
        {
            OnPreDunk(true);
        }
    }
}

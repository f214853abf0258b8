using System;
using UnityEngine;

/// <summary>
/// One trigger of a hoop's hit detector: tells its owner when the ball enters or leaves it.
/// </summary>
public class SubHitDetector : MonoBehaviour
{
    public Action m_OnTriggerEnter;
    public Action m_OnTriggerExit;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag(GameTags.Ball) && m_OnTriggerEnter != null)
        {
            m_OnTriggerEnter();
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag(GameTags.Ball) && m_OnTriggerExit != null)
        {
            m_OnTriggerExit();
        }
    }
}

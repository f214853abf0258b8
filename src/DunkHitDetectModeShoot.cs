/*
 * Uses the same two-zone pass detection as the top-then-bottom scheme: entering the top zone arms
 * it, and entering the bottom while still in the top completes it and records the ball's speed.
 * Here the hit is reported through OnHitted as soon as the ball enters the bottom zone, and
 * reported again with the same speed when it leaves. Exits without a completed pass clear the
 * flags, and Start must run first to connect the SubHitDetector callbacks.
 */
using System;
using UnityEngine;

public class DunkHitDetectModeShoot : MonoBehaviour
{
    bool m_IsHitBegin = false;
    bool m_IsHitEnd = false;
    float m_HitSpeed = 0;

    public Action<float> OnHitted;

    public Rigidbody2D m_BallRigidBody;
    public SubHitDetector m_DetectTop;
    public SubHitDetector m_DetectBottom;

    // Use this for initialization
    void Start()
    {
        ResetState();
        m_DetectTop.m_OnTriggerEnter = OnTriggerEnterTop;
        m_DetectTop.m_OnTriggerExit = OnTriggerExitTop;

        m_DetectBottom.m_OnTriggerEnter = OnTriggerEnterBottom;
        m_DetectBottom.m_OnTriggerExit = OnTriggerExitBottom;
    }

    public void OnTriggerEnterTop()
    {
        if (IsHitted())
        {
            return;
        }

        m_IsHitBegin = true;
    }

    public void OnTriggerEnterBottom()
    {
        // Without a ball body there is no speed to read, so bottom entries are ignored.
        if (m_BallRigidBody == null)
        {
            return;
        }

        if (IsHitted())
        {
            return;
        }

        if (m_IsHitBegin == false)
        {
            return;
        }

        m_IsHitEnd = true;

        m_HitSpeed = m_BallRigidBody.velocity.magnitude;


        // Both flags were just set, so this check always passes and OnHitted fires on entry;
        // OnTriggerExitBottom later fires it a second time with the same speed.
        if (IsHitted())
        {
            if (OnHitted != null)
            {
                OnHitted(m_HitSpeed);
            }

        }
    }

    public void OnTriggerExitTop()
    {
        ResetState();
    }

    public void OnTriggerExitBottom()
    {
        if (IsHitted())
        {
            if (OnHitted != null)
            {
                OnHitted(m_HitSpeed);
            }
        }
        else
        {
            ResetState();
        }
    }

    void ResetState()
    {
        // A completed hit is never cleared here, so it stays latched after the ball leaves the
        // zones.
        if (IsHitted())
        {
            return;
        }

        m_IsHitBegin = false;
        m_IsHitEnd = false;
    }

    public bool IsHitted()
    {
        return m_IsHitBegin && m_IsHitEnd;
    }
}

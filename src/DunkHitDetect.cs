/*
 * Detects a ball passing down through two trigger zones. Start routes the callbacks of the top and
 * bottom SubHitDetector to this class. Entering the top arms the detection, and entering the
 * bottom afterwards completes it and records the ball's speed. Leaving the bottom then reports
 * that speed through OnHitted, and leaving either zone without a completed pass clears the flags.
 */
using System;
using UnityEngine;

public class DunkHitDetect : MonoBehaviour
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
        if (IsHitted())
        {
            return;
        }

        // Leaving the top clears m_IsHitBegin, so this only passes when the ball reaches the
        // bottom zone while still inside the top one.
        if (m_IsHitBegin == false)
        {
            return;
        }

        m_IsHitEnd = true;

        // Speed is taken at the moment of bottom entry and held for the report on exit.
        m_HitSpeed = m_BallRigidBody.velocity.magnitude;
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
        // Once both flags are set they are not cleared here, so a completed hit stays latched.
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

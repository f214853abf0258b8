using System;
using UnityEngine;

/// <summary>
/// Relays a dunk's ball speed to whoever set OnDunkHitted; with none set, the call does nothing.
/// </summary>
public class DunkHitListener : MonoBehaviour
{
    public Action<float> OnDunkHitted;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void DunkHitted(float ballSpeed)
    {
        if (OnDunkHitted != null)
        {
            OnDunkHitted(ballSpeed);
        }
    }
}

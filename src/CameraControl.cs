using System.Collections;
using UnityEngine;

/// <summary>
/// Shakes the main camera by rotating it about z, then puts it back.
/// </summary>
public class CameraControl : MonoBehaviour
{
    /// <summary>
    /// vibrato swings over duration seconds, each up to strength degrees.
    /// </summary>
    public void Shake(float duration, int vibrato, float strength)
    {
        StopAllCoroutines();
        StartCoroutine(DoShake(duration, vibrato, strength));
    }

    IEnumerator DoShake(float duration, int vibrato, float strength)
    {
        Transform target = Camera.main.transform;
        Quaternion origin = Quaternion.identity;
        float time = 0;
        while (time < duration)
        {
            float swing = Mathf.Sin(time / duration * vibrato * Mathf.PI * 2f) * strength * (1f - time / duration);
            target.localRotation = Quaternion.Euler(0, 0, swing);
            time += Time.deltaTime;
            yield return null;
        }
        target.localRotation = origin;
    }
}

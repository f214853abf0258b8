// Stand-in for the Rigidbody2D.AddExplosionForce extension method that the ball shatter uses.
using UnityEngine;

public static class Rigidbody2DExtension
{
    /// <summary>
    /// Pushes the body away from <paramref name="explosionPosition"/>: the full force at the centre,
    /// falling off linearly to none at <paramref name="explosionRadius"/> and beyond.
    /// </summary>
    public static void AddExplosionForce(this Rigidbody2D body, float explosionForce, Vector3 explosionPosition, float explosionRadius)
    {
        if (body == null)
        {
            return;
        }
        Vector2 away = (Vector2)(body.transform.position - explosionPosition);
        float distance = away.magnitude;
        if (explosionRadius <= 0 || distance >= explosionRadius)
        {
            return;
        }
        float falloff = 1f - distance / explosionRadius;
        body.AddForce(away.normalized * explosionForce * falloff);
    }
}

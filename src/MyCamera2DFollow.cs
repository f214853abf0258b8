using UnityEngine;

/// <summary>
/// Moves the main camera up and down with a target. The view's bottom edge is kept at the target's
/// height plus m_Offset.y (FitCamera puts that edge at y 0), so an offset of minus half the visible
/// height keeps the target in the middle of the screen.
/// </summary>
public class MyCamera2DFollow : MonoBehaviour
{
    public Vector3 m_Offset;
    public float m_Damping = 5f;

    private Transform m_Target;

    /// <summary>
    /// Eases the camera toward the target each frame; with snap it jumps there at once.
    /// </summary>
    public void StartFollow(Transform target, bool snap = false)
    {
        m_Target = target;
        if (snap)
        {
            Camera cam = Camera.main;
            cam.transform.position = GetFollowPosition(cam);
        }
    }

    public void StopFollow()
    {
        m_Target = null;
    }

    Vector3 GetFollowPosition(Camera cam)
    {
        Vector3 pos = cam.transform.position;
        return new Vector3(pos.x, m_Target.position.y + m_Offset.y + cam.orthographicSize, pos.z);
    }

    void LateUpdate()
    {
        if (m_Target == null)
        {
            return;
        }

        Camera cam = Camera.main;
        cam.transform.position = Vector3.Lerp(cam.transform.position, GetFollowPosition(cam), Mathf.Clamp01(m_Damping * Time.deltaTime));
    }
}

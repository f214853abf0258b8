using UnityEngine;

/// <summary>
/// Draws a moving hoop's path with this object's LineRenderer.
/// </summary>
public class LineMovePath : MonoBehaviour
{
    public LineRenderer m_LineRenderer;

    /// <summary>
    /// Puts this object at the hoop's origin and draws the line through the path's points.
    /// </summary>
    public void SetMovePoints(Vector3[] points, Vector3 origin)
    {
        transform.position = origin;
        m_LineRenderer.positionCount = points.Length;
        m_LineRenderer.SetPositions(points);
    }

    public void ShowLine()
    {
        m_LineRenderer.enabled = true;
    }

    public void HideLine()
    {
        m_LineRenderer.enabled = false;
    }

    /// <summary>
    /// The hoop removes only this component when it leaves; the drawn line goes with it.
    /// </summary>
    void OnDestroy()
    {
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws physical lines with the finger: while canDraw, a press starts a line, dragging adds points
/// (while ink lasts) to its LineRenderer and EdgeCollider2D, and release ends it. Ink (maxLength) is
/// shared by all lines until ClearLines refills it.
/// </summary>
public class DrawingPhysics2D : MonoBehaviour
{
    public bool canDraw = true;
    public Color startColor = Color.white;
    public Color endColor = Color.white;
    public float maxLength = 10f;
    public float drawLength = 0f;
    public float minPointDistance = 0.1f;
    public float lineWidth = 0.15f;

    public Vector3 initdrawPos;
    public Vector3 lastdrawPos;

    public event Action OnDrawStart;
    /// <summary>The fraction of the ink used so far, 0 to 1.</summary>
    public event Action<float> OnDrawLine;
    public event Action OnDrawEnd;
    public event Action OnDrawClear;
    public event Action OnDrawCancel;

    private List<GameObject> m_ListLine = new List<GameObject>();
    private List<Vector2> m_Points;
    private LineRenderer m_CurrentLine;
    private EdgeCollider2D m_CurrentEdge;

    void Update()
    {
        if (canDraw && m_Points == null && Input.GetMouseButtonDown(0))
        {
            StartLine(GetMouseWorldPos());
        }
        else if (canDraw && m_Points != null && Input.GetMouseButton(0))
        {
            AddPoint(GetMouseWorldPos());
        }

        if (m_Points != null && !Input.GetMouseButton(0))
        {
            EndLine();
        }
    }

    Vector3 GetMouseWorldPos()
    {
        Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        pos.z = 0;
        return pos;
    }

    void StartLine(Vector3 pos)
    {
        GameObject line = new GameObject("DrawLine");
        m_ListLine.Add(line);
        m_CurrentLine = line.AddComponent<LineRenderer>();
        m_CurrentLine.startColor = startColor;
        m_CurrentLine.endColor = endColor;
        m_CurrentLine.positionCount = 1;
        m_CurrentLine.SetPosition(0, pos);
        m_CurrentEdge = null;
        m_Points = new List<Vector2> { pos };

        initdrawPos = pos;
        lastdrawPos = pos;
        Debug.Log("DrawingPhysics2D start line at " + pos);
        if (OnDrawStart != null)
        {
            OnDrawStart();
        }
    }

    /// <summary>
    /// Adds the point when it is far enough from the last one; the last piece is cut short where
    /// the ink runs out.
    /// </summary>
    void AddPoint(Vector3 pos)
    {
        float inkLeft = maxLength - drawLength;
        float distance = Vector3.Distance(pos, lastdrawPos);
        if (inkLeft <= 0 || distance < minPointDistance)
        {
            return;
        }
        if (distance > inkLeft)
        {
            pos = lastdrawPos + (pos - lastdrawPos) * (inkLeft / distance);
            distance = inkLeft;
        }

        drawLength += distance;
        lastdrawPos = pos;
        m_Points.Add(pos);
        m_CurrentLine.positionCount = m_Points.Count;
        m_CurrentLine.SetPosition(m_Points.Count - 1, pos);
        if (m_CurrentEdge == null)
        {
            m_CurrentEdge = m_CurrentLine.gameObject.AddComponent<EdgeCollider2D>();
            m_CurrentEdge.edgeRadius = lineWidth / 2f;
        }
        m_CurrentEdge.SetPoints(m_Points);

        if (OnDrawLine != null)
        {
            OnDrawLine(drawLength / maxLength);
        }
    }

    /// <summary>
    /// A line of one point is removed and reported as cancelled.
    /// </summary>
    void EndLine()
    {
        bool cancelled = m_Points.Count < 2;
        m_Points = null;
        if (cancelled)
        {
            m_ListLine.Remove(m_CurrentLine.gameObject);
            Destroy(m_CurrentLine.gameObject);
            if (OnDrawCancel != null)
            {
                OnDrawCancel();
            }
            return;
        }

        Debug.Log("DrawingPhysics2D end line, ink used " + drawLength + " of " + maxLength);
        if (OnDrawEnd != null)
        {
            OnDrawEnd();
        }
    }

    /// <summary>
    /// Removes every line and refills the ink.
    /// </summary>
    public void ClearLines()
    {
        foreach (GameObject line in m_ListLine)
        {
            Destroy(line);
        }
        m_ListLine.Clear();
        m_Points = null;
        drawLength = 0;
        if (OnDrawClear != null)
        {
            OnDrawClear();
        }
    }
}

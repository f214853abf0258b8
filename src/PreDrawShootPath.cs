using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows where a shot will fly: dots (the Dot prefab) laid along the flight under gravity, folded
/// back at the side bounds as the ball bounces off the walls.
/// </summary>
public class PreDrawShootPath : MonoBehaviour
{
    public float mBoundLeft = -5f;
    public float mBoundRight = 5f;
    public int m_DotCount = 12;
    public float m_TimeStep = 0.04f;

    private List<SpriteRenderer> m_ListDot = new List<SpriteRenderer>();
    private Color m_Color = Color.white;

    public void SetColorDraw(Color color)
    {
        m_Color = color;
        for (int i = 0; i < m_ListDot.Count; i++)
        {
            UpdateDotColor(i);
        }
    }

    /// <summary>
    /// Lays the dots at even times along from + velocity t + gravity t² / 2.
    /// </summary>
    public void StartDrawPath(Vector2 from, Vector3 velocity, float gravityScale)
    {
        CreateDots();
        Vector2 gravity = Physics2D.gravity * gravityScale;
        for (int i = 0; i < m_ListDot.Count; i++)
        {
            float t = (i + 1) * m_TimeStep;
            Vector2 pos = from + (Vector2)velocity * t + gravity * (t * t / 2f);
            pos.x = FoldX(pos.x);
            m_ListDot[i].transform.position = new Vector3(pos.x, pos.y, 0);
            m_ListDot[i].gameObject.SetActive(true);
        }
    }

    public void HidePath()
    {
        foreach (SpriteRenderer dot in m_ListDot)
        {
            if (dot != null)
            {
                dot.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Mirrors x back inside [mBoundLeft, mBoundRight], e.g. bounds ±5 turn 6 into 4.
    /// </summary>
    float FoldX(float x)
    {
        float width = mBoundRight - mBoundLeft;
        if (width <= 0)
        {
            return x;
        }
        float offset = Mathf.Repeat(x - mBoundLeft, width * 2f);
        if (offset > width)
        {
            offset = width * 2f - offset;
        }
        return mBoundLeft + offset;
    }

    void CreateDots()
    {
        if (m_ListDot.Count > 0)
        {
            return;
        }
        GameObject prefDot = Resources.Load<GameObject>("Prefabs/GamePlay/Dot");
        for (int i = 0; i < m_DotCount; i++)
        {
            GameObject dot = Instantiate(prefDot);
            dot.transform.SetParent(transform);
            // Dots shrink along the path.
            dot.transform.localScale = Vector3.one * (1f - 0.5f * i / m_DotCount);
            m_ListDot.Add(dot.GetComponent<SpriteRenderer>());
            UpdateDotColor(i);
        }
    }

    void UpdateDotColor(int index)
    {
        // Dots fade along the path.
        m_ListDot[index].color = new Color(m_Color.r, m_Color.g, m_Color.b, 1f - 0.7f * index / m_DotCount);
    }
}

using UnityEngine;

/// <summary>
/// The net of a hoop; burning darkens its sprites.
/// </summary>
public class NetController : MonoBehaviour
{
    public Color m_ColorBurn = new Color(0.2f, 0.2f, 0.2f);

    public void AnimBurn()
    {
        foreach (SpriteRenderer spr in GetComponentsInChildren<SpriteRenderer>())
        {
            spr.color = m_ColorBurn;
        }
    }
}

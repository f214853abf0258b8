using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class RankNumberTag : MonoBehaviour
{
    public Text m_LbRank;
    public Outline m_RankOutline;

    public Image m_ImgBrown;


    public Color m_ColorRank1;
    public Color m_ColorRank2;
    public Color m_ColorRank3;
    public Color m_ColorDefault;

    public int m_Rank;

    /// <summary>
    /// The outline is always looked up on the label, replacing whatever was set in the inspector.
    /// </summary>
    private void Awake()
    {
        m_RankOutline = m_LbRank.GetComponent<Outline>();
    }

    // Use this for initialization
    void Start ()
    {
		
	}

    public void UpdateRank(int rank)
    {
        m_Rank = rank;
        m_LbRank.text = string.Empty + m_Rank;

        if (m_ImgBrown != null)
        {
            // Ranks 1 to 3 show a cup loaded as "Prefabs/UI/cup1" to "cup3"; a missing sprite
            // keeps the previous one. Zero or below (unranked) shows none.
            if(m_Rank >= 1 && m_Rank <= 3)
            {
                m_ImgBrown.gameObject.SetActive(true);
                Sprite sp = Resources.Load<Sprite>("Prefabs/UI/cup" + m_Rank);
                if (sp != null)
                {
                    m_ImgBrown.sprite = sp;
                }
            }
            else
            {
                m_ImgBrown.gameObject.SetActive(false);
            }
        }

        // Ranks 1 to 3 get their own colour; every other rank, zero and negatives included, uses
        // the default.
        Color c = m_ColorDefault;
        switch(m_Rank)
        {
            case 1:
                c = m_ColorRank1;
                break;
            case 2:
                c = m_ColorRank2;
                break;
            case 3:
                c = m_ColorRank3;
                break;
            default:
                c = m_ColorDefault;
                break;
        }
        if (m_RankOutline != null)
        {
            // Only the hue changes; the outline keeps the alpha it already had.
            c.a = m_RankOutline.effectColor.a;
            m_RankOutline.effectColor = c;
        }
    }
	
    /// <summary>
    /// Keeps the editor preview in step when the rank or colours are edited, once the label is set.
    /// </summary>
    private void OnValidate()
    {
        if (m_LbRank != null)
            UpdateRank(m_Rank);
    }
}

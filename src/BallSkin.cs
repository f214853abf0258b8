/*
 * Holds the display data of a skin: the colour that BallController copies, prices and a
 * description. In the editor, OnValidate keeps m_SkinName equal to the object's name.
 */
using UnityEngine;

[ExecuteInEditMode]
[System.Serializable]
public class BallSkin : MonoBehaviour {
    public Color m_Color;
    public string m_SkinName;
    public int m_PriceCoin;
    public int m_PriceAds;
    public string m_Des;

    public BallSkin(string name, int coin, int ads, string des) {
        m_SkinName = name;
        m_PriceCoin = coin;
        m_PriceAds = ads;
        m_Des = des;
    }

    private void OnValidate() {
        m_SkinName = this.gameObject.name;
    }
}

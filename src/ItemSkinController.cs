/*
 * A skin list entry that shows the skin's sprite, shows a lock overlay while the skin is locked
 * and shows a marker when the skin is the current one, reading that state from BallSkinManager.
 * Because of ExecuteInEditMode, OnValidate refreshes the name, sprite and state when the entry is
 * edited in the inspector. A click is passed to whichever listener SetListener stored.
 */
using UnityEngine;
using UnityEngine.UI;


[ExecuteInEditMode]
public class ItemSkinController : MonoBehaviour
{
    public Image m_ImgBallSkin;
    public Image m_ImgSelect;
    public Image m_ImgLock;

    public IOnSkinChoose m_OnSkinChoose;
    public BallSkin m_BallSkin;

    public bool m_IsUnlocked;
    public bool m_IsSelected;

    void OnValidate()
    {
        // Returning early keeps the name, sprite and state calls below from dereferencing an
        // unassigned skin while editing.
        if (m_BallSkin == null)
        {
            return;
        }
        gameObject.name = "item_skin_" + m_BallSkin.m_SkinName;
        LoadSkinImage();
        UpdateState();
        GetComponent<Image>().enabled = false;
    }

    public void LoadSkinImage()
    {
        m_ImgBallSkin.sprite = BallSkinManager.GetSkinSprite(m_BallSkin.m_SkinName);
    }

    public void SetListener(IOnSkinChoose onChoose)
    {
        m_OnSkinChoose = onChoose;
    }

    public void UpdateState()
    {
        // A free skin, with both coin and ad price zero, counts as unlocked even if
        // BallSkinManager has no record of it.
        m_IsUnlocked = BallSkinManager.IsUnlockSkin(m_BallSkin.m_SkinName)
            || (m_BallSkin.m_PriceCoin == 0 && m_BallSkin.m_PriceAds == 0);
        m_IsSelected = BallSkinManager.GetCurrentSkin().Equals(m_BallSkin.m_SkinName);
        SetSelect(m_IsSelected);
        m_ImgLock.gameObject.SetActive(!m_IsUnlocked);
    }

    public void SetSelect(bool selected)
    {
        m_ImgSelect.gameObject.SetActive(selected);
    }

    public void SetChooseToView(bool choose)
    {
        if (choose)
        {
            iTween.ScaleTo(m_ImgBallSkin.gameObject, Vector3.one * 1.5f, 0.05f);
        }
        else
        {
            iTween.ScaleTo(m_ImgBallSkin.gameObject, Vector3.one * 1f, 0.05f);
        }
    }

    public void ScaleSkinImage(float percent)
    {
        float max = 1.5f;
        float min = 1f;
        // The percent maps linearly onto 1 to 1.5: 100 gives 1.5, 50 gives 1.25 and 0 gives 1.
        // Negative values clamp to 1, but values above 100 are not capped.
        float scale = 1f + ((max - 1f) * percent / 100f);
        if (scale < min)
        {
            scale = min;
        }
        m_ImgBallSkin.transform.localScale = Vector3.one * scale;
    }

    public void OnClickSelect()
    {
        // Without a listener the click is ignored.
        if (m_OnSkinChoose != null)
        {
            m_OnSkinChoose.OnSkinChoose(this);
        }
    }
}

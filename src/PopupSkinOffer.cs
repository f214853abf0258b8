/*
 * Offers one locked ball skin after some game-overs, through a single popup instance that persists
 * across scenes. A caller first runs CheckSkinToOffer, which picks the skin into m_SkinOffer. It
 * then calls Show with a redirect action, and the click handlers read m_SkinOffer, most ending by
 * hiding and invoking that redirect. Unlocking for coin needs enough coin, then a Facebook login,
 * then a server coin update that must succeed before the skin is unlocked and set locally.
 * Watching a reward video or taking the free try only marks the skin as being tried. A pending
 * login handler is kept in a field so Hide can unsubscribe it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupSkinOffer : MonoBehaviour
{
    /// <summary>
    /// Show turns this and the popup panel on, and Hide turns both off; the component's own object
    /// stays active either way.
    /// </summary>
    public GameObject m_LayoutBG;
    public GameObject m_PopupBG;
    public Image m_ImgSkin;
    public Button m_BtnTryFree;
    public Button m_BtnTryAds;
    public Button m_BtnUnlockCoin;
    public Text m_LbPriceCoin;
    /// <summary>
    /// Set by CheckSkinToOffer. Show returns without doing anything while this is unset, and the
    /// click handlers assume Show has already run with it set.
    /// </summary>
    public BallSkin m_SkinOffer = null;
    public Action m_OnRedirect = null; // Hàm gọi lại khi người chơi hoàn thành tương tác popup
    private Action<FBUserInfo> m_OnLoginSuccess = null; // the login of this offer's unlock prompt

    // --------------------------------------------------
    private static PopupSkinOffer instance;
    /// <summary>
    /// Keeps the first instance alive across scene loads and destroys any later copy, so
    /// getInstance and Awake agree on one popup.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Creates the popup from its Resources prefab on first use; later calls return the same
    /// object.
    /// </summary>
    public static PopupSkinOffer getInstance()
    {
        if (instance == null)
        {
            // Instantiating the prefab runs Awake, which registers the copy as the instance, and
            // OnEnable, which hides it.
            instance = Instantiate<PopupSkinOffer>(Resources.Load<PopupSkinOffer>("Prefabs/UI/PopupSkinOffer"));
        }
        return instance;
    }

    // Hidden as soon as it is created, so the Show that follows getInstance in the same frame stays shown
    void OnEnable()
    {
        Hide();
    }

    public bool CheckSkinToOffer()
    {
        // Offers come only on game-over counts one past a multiple of the configured interval, and
        // only after the first interval. With an interval of 3, counts 4, 7 and 10 pass, 1 fails
        // the second test, and 5 fails the first.
        int countGameOver = GameConfig.GetCountGameOver(ApplicationConfig.getInstance().m_GameMode);
        int CF_GAMEOVER_SHOW_SKIN_OFFER = ApplicationConfig.getInstance().CF_GAMEOVER_SHOW_SKIN_OFFER;
        if (countGameOver % CF_GAMEOVER_SHOW_SKIN_OFFER != 1 || countGameOver <= CF_GAMEOVER_SHOW_SKIN_OFFER)
        {
            return false; // Không offer skin
        }
        // Cleared here so that when no locked skin is found, the method returns false with no
        // earlier skin left for Show.
        m_SkinOffer = null;
        // The integer Range excludes its upper bound, so the value is 1 to 29. The affordable-skin
        // search is tried for 20 of the 29 values; otherwise the code goes straight to any locked
        // skin.
        int random = UnityEngine.Random.Range(1, 30);
        if (random >= 10)
        {
            #region Tìm Skin offer vừa với số tiền của người chơi
            // Chọn ngẫu nhiên một skin chưa mở khóa có giá không vượt quá số tiền của người chơi
            int coinUser = GameConfig.GetCoin();
            List<BallSkin> listSkinCheap = new List<BallSkin>();
            foreach (BallSkin skinItem in BallSkinManager.getInstance().m_ListSkin)
            {
                // A skin is affordable when its price is at or under the current coin total: a
                // 500-coin skin qualifies with 500 coins but not with 499.
                if (skinItem.m_PriceCoin <= coinUser && !BallSkinManager.IsUnlockSkin(skinItem.m_SkinName))
                {
                    listSkinCheap.Add(skinItem);
                }
            }
            if (listSkinCheap.Count > 0)
            {
                int indexRandom = UnityEngine.Random.Range(0, listSkinCheap.Count);
                m_SkinOffer = listSkinCheap[indexRandom];
                return true;
            }
            #endregion
        }

        #region Nếu không tìm được skin giá rẻ => Random skin
        {
            // Reached when the roll was under 10 or when no affordable locked skin exists; here
            // any locked skin may be offered, even one the player cannot pay for.
            List<BallSkin> list = new List<BallSkin>();
            foreach (BallSkin skinItem in BallSkinManager.getInstance().m_ListSkin)
            {
                if (!BallSkinManager.IsUnlockSkin(skinItem.m_SkinName))
                {
                    list.Add(skinItem);
                }
            }
            if (list.Count > 0)
            {
                int indexRandom = UnityEngine.Random.Range(0, list.Count);
                m_SkinOffer = list[indexRandom];
                return true;
            }
        }
        #endregion

        // Every skin is already unlocked, so there is nothing to offer.
        return false;
    }

    public void Show(Action redirect)
    {
        if (!m_SkinOffer)
        {
            return;
        }
        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_POPUP_SKIN_SHOW, MyFirebase.EventParam.PARAM_SKIN_NAME, m_SkinOffer.m_SkinName);
        m_LayoutBG.gameObject.SetActive(true);
        m_PopupBG.gameObject.SetActive(true);
        // Stored for the handlers to call once the player is done with the popup; it is replaced
        // on every Show.
        m_OnRedirect = redirect;
        m_ImgSkin.sprite = BallSkinManager.GetSkinSprite(m_SkinOffer.m_SkinName);
        m_LbPriceCoin.text = "" + m_SkinOffer.m_PriceCoin;
        // Each showing resets the buttons: coin unlock and ad try on, free try always off.
        m_BtnUnlockCoin.gameObject.SetActive(true);
        m_BtnTryAds.gameObject.SetActive(true);
        m_BtnTryFree.gameObject.SetActive(false);
    }

    public void Hide()
    {
        m_LayoutBG.gameObject.SetActive(false);
        m_PopupBG.gameObject.SetActive(false);
        // Drops a handler left from a LOGIN tap, so a later login does not run this popup's unlock
        // follow-up. Removing a handler that was already removed does nothing.
        if (m_OnLoginSuccess != null)
            MyFacebookUtil.getInstance().OnLoginSuccess -= m_OnLoginSuccess;
    }

    public void OnClickClose()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_POPUP_SKIN_CLICK_BACK, MyFirebase.EventParam.PARAM_SKIN_NAME, m_SkinOffer.m_SkinName);
        // Hides before redirecting, so the redirect action runs with the popup already closed.
        Hide();
        if (m_OnRedirect != null)
        {
            m_OnRedirect();
        }
    }

    public void OnClickMore()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_POPUP_SKIN_CLICK_MORE, MyFirebase.EventParam.PARAM_SKIN_NAME, m_SkinOffer.m_SkinName);
        Hide();
        // Opens the skin scene instead of calling the redirect; the popup, already hidden,
        // survives the scene load.
        SceneConfig.getInstance().LoadScene(SceneConfig.SCENE_SKIN, true, true);
    }

    public void OnClickTryFree()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_POPUP_SKIN_CLICK_TRY_ADS, MyFirebase.EventParam.PARAM_SKIN_NAME, m_SkinOffer.m_SkinName);
        Hide();
        // Counts a free try and marks the skin as the one being tried; it is not unlocked.
        BallSkinManager.CountTryFree(m_SkinOffer.m_SkinName);
        BallSkinManager.SetSkinTrying(m_SkinOffer.m_SkinName);
        if (m_OnRedirect != null)
        {
            m_OnRedirect();
        }
    }

    public void OnClickTryByAds()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_POPUP_SKIN_CLICK_TRY_ADS, MyFirebase.EventParam.PARAM_SKIN_NAME, m_SkinOffer.m_SkinName);
        if (MyAdsManager.getInstance().CanShowRewardVideo())
        {
            // The loading popup stays up until OnWatchVideoSuccess or OnWatchVideoFail hides it.
            MyPopup.getInstance().ShowPopupLoading("Waiting", false, 2.0f);
            // The callback flag tells whether the reward was earned, and only then is the skin
            // tried.
            MyAdsManager.getInstance().ShowRewardVideo((bool rewarded) =>
            {
                if (rewarded == true)
                {
                    OnWatchVideoSuccess();
                }
                else
                {
                    OnWatchVideoFail();
                }
            });
        }
        else
        {
            // With no video ready, the offer stays open so the player can pick another option.
            MyPopup.getInstance().ShowPopupLoading("Can not load video", true, 2.0f);
        }
    }

    public void OnClickUnlockCoin()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_POPUP_SKIN_CLICK_UNLOCK_COIN, MyFirebase.EventParam.PARAM_SKIN_NAME, m_SkinOffer.m_SkinName);
        int priceSkin = m_SkinOffer.m_PriceCoin;
        // Kiểm tra nếu người chơi không đủ tiền
        if (GameConfig.GetCoin() < priceSkin)
        {
            MyPopup.getInstance().ShowPopupMsg("UNLOCK SKIN",
                    "Not enough coin to unlock this skin. Play and earn more !", () =>
                    {
                        MyPopup.getInstance().HidePopup();
                    });
            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_POPUP_SKIN_CLICK_UNLOCK_COIN_FAIL, MyFirebase.EventParam.PARAM_SKIN_NAME, m_SkinOffer.m_SkinName);
            return;
        }

        // A Facebook login is required before coin is spent; on a tap without it, the coin branch
        // below is not reached.
        if (!MyFacebookUtil.IsLoginFB())
        {
            // Xử lý đăng nhập skin
            #region
            MyPopup.getInstance().ShowPopupMsg("UNLOCK SKIN", "You need log in Facebook to unlock this skin !", "LATER", () =>
            {
                // Bắt sự kiện skip
                MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_POPUP_SKIN_CLICK_LOGIN_CANCEL, MyFirebase.EventParam.PARAM_SKIN_NAME, m_SkinOffer.m_SkinName);
            }, "LOGIN", () =>
                {
                    // Bắt sự kiện login
                    MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_POPUP_SKIN_CLICK_LOGIN, MyFirebase.EventParam.PARAM_SKIN_NAME, m_SkinOffer.m_SkinName);

                    // Removes the handler from an earlier LOGIN tap before building a new one, so
                    // repeated taps leave a single subscription.
                    MyFacebookUtil.getInstance().OnLoginSuccess -= m_OnLoginSuccess;
                    m_OnLoginSuccess = (FBUserInfo user) =>
                    {
                        MyFacebookUtil.getInstance().OnLoginSuccess -= m_OnLoginSuccess; // runs once
                        MyPopup.getInstance().ShowPopupLoading("Waiting...", false, 2.0f);
                        // After login the skin may already be unlocked for this account; if so, it
                        // is made current and the redirect waits on the message's button.
                        // Otherwise only the loading popup is hidden and the offer stays open for
                        // another tap.
                        if (BallSkinManager.IsUnlockSkin(m_SkinOffer.m_SkinName))
                        {
                            Hide();
                            BallSkinManager.SetCurrentSkin(m_SkinOffer.m_SkinName); // Set skin mặc định
                            APIConfig.getInstance().RequestSetUserSkin();

                            MyPopup.getInstance().ShowPopupMsg("UNLOCK SKIN",
                                "You have already unlocked this skin before. Play now !", () =>
                                {
                                    if (m_OnRedirect != null)
                                    {
                                        m_OnRedirect();
                                    }
                                });

                            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_POPUP_SKIN_CLICK_UNLOCK_COIN_SUCCESS, MyFirebase.EventParam.PARAM_SKIN_NAME, m_SkinOffer.m_SkinName);
                        }
                        else
                        {
                            MyPopup.getInstance().HidePopup();
                        }
                    };
                    // Subscribed before the login starts, so a login that completes at once still
                    // reaches the handler.
                    MyFacebookUtil.getInstance().OnLoginSuccess += m_OnLoginSuccess;
                    MyPopup.getInstance().ShowPopupLoading("Waiting...", false, 2.0f);
                    MyFacebookUtil.getInstance().DoLoginFB();
                });
            #endregion
        }
        else
        {
            MyPopup.getInstance().ShowPopupLoading("Unlock skin...", false, 2.0f);
            // Sử lý trừ tiền
            #region
            int coinAfter = GameConfig.GetCoin() - priceSkin;
            APIConfig.getInstance().RequestSetUserCoin(coinAfter, delegate (RequestResult obj)
            {
                MyPopup.getInstance().HidePopup();
                // Local coin, unlock and current skin change only after the server accepts the new
                // total; on failure nothing local changes and the offer stays open.
                if (obj.request_state == true)
                {
                    GameConfig.SaveCoin(coinAfter);
                    UIUserInfoController.UpdateCoinAllInstance();
                    Hide(); // Ẩn popup
                    BallSkinManager.UnlockSkin(m_SkinOffer.m_SkinName); // Mở khóa skin
                    BallSkinManager.SetCurrentSkin(m_SkinOffer.m_SkinName); // Set skin mặc định
                    APIConfig.getInstance().RequestSetUserSkin();
                    MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_POPUP_SKIN_CLICK_UNLOCK_COIN_SUCCESS, MyFirebase.EventParam.PARAM_SKIN_NAME, m_SkinOffer.m_SkinName);

                    if (m_OnRedirect != null)
                    {
                        m_OnRedirect();
                    }
                }
                else
                {
                    MyPopup.getInstance().ShowPopupMsg("Unlock skin", "Can not unlock this skin.Please check your internet connection !", () =>
                    {

                    });
                }

            });
            #endregion
        }
    }

    /// <summary>
    /// Called from the reward video callback. It closes the loading popup and the offer, then sets
    /// the skin as being tried rather than unlocking it.
    /// </summary>
    public void OnWatchVideoSuccess()
    {
        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_POPUP_SKIN_CLICK_TRY_ADS_SUCCESS, MyFirebase.EventParam.PARAM_SKIN_NAME, m_SkinOffer.m_SkinName);
        MyPopup.getInstance().HidePopup();
        Hide();
        BallSkinManager.SetSkinTrying(m_SkinOffer.m_SkinName);

        if (m_OnRedirect != null)
        {
            m_OnRedirect();
        }
    }

    public void OnWatchVideoFail()
    {
        // Only the loading popup closes; the offer stays shown for another choice.
        MyPopup.getInstance().HidePopup();
    }
}

/*
 * Drives the skin selection screen: a horizontal list of ItemSkinController entries, a preview
 * ball wearing the chosen skin, and buttons to select, unlock with coins, unlock through counted
 * reward videos, or try a skin for one game. OnSkinChoose is the hub. Start, the end of a drag,
 * items (given this scene as listener), selecting, unlocking and login all set m_CurrentSkinChoose
 * through it. It then highlights that item, centres it, shows the buttons for its lock state and
 * reskins the ball. Coin unlocks wait for the server before saving coins locally, while select and
 * unlock store the skin locally and then send it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SceneSkin : MyScene, IOnSkinChoose
{
    public UIUserInfoController m_UserInfo;
    public BallController m_CurrentBall;
    public GridLayoutGroup m_LVSkins;
    public ScrollRect m_ScrollRect;
    private bool m_IsDragging;

    private Camera cam;

    /// <summary>
    /// Width of one grid cell, read from cellSize in Start; OnScrollValueChanged scales items by
    /// their distance from the centre in units of this width.
    /// </summary>
    private float m_ItemSize = 180;
    /// <summary>
    /// Screen x that counts as the centre. Start sets it to 320 * Screen.width / 640, which is half
    /// the screen width; for example 540 on a 1080-wide screen.
    /// </summary>
    private float m_ScreenCenter = 320;
    private float m_CanvasScale = 1;
    public GameObject m_LeftWall, m_RightWall, m_Ground, m_Top;
    public FitCamera m_FitCamera;
    public CameraControl m_CameraShake;

    public List<ItemSkinController> listSkins = new List<ItemSkinController>();
    public ItemSkinController m_CurrentSkinChoose;

    public Button m_BtnUnlockCoin, m_BtnUnlockAd, m_BtnSelect, m_BtnTryAds;
    public Text m_LbCountAdsView, m_LbPriceUnlock;

    /// <summary>
    /// Kept in a field so OnDestroy can remove the same delegate it added in Start.
    /// </summary>
    private Action<FBUserInfo> m_OnLoginSuccess;

    void Start()
    {
        base.Start();

        SetupScreenAndCamera();

        cam = Camera.main;
        // Cell width comes from the grid itself, so the scaling follows whatever size the layout
        // uses.
        m_ItemSize = m_LVSkins.cellSize.x;

        //screen is small than canvas
        m_CanvasScale = Screen.width / 640;
        m_ScreenCenter = 320 * Screen.width / 640;

        LoadListSkins();

        //chon default
        OnSkinChoose(m_CurrentSkinChoose);

        // After a login the owned skins are requested again, and once the reply arrives the list
        // is rebuilt and the current choice reapplied, whatever the result.
        m_OnLoginSuccess = (FBUserInfo obj) => {
            MyPopup.getInstance().ShowPopupLoading("Loading...", false, 2.0f);
            APIConfig.getInstance().RequestGetUserSkin((RequestResult res) =>
            {
                LoadListSkins();
                OnSkinChoose(m_CurrentSkinChoose);
                MyPopup.getInstance().HidePopup();
            });
        };
        MyFacebookUtil.getInstance().OnLoginSuccess += m_OnLoginSuccess;

        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SCENE_SKIN_SHOW, string.Empty, 1f);
    }

    void OnDestroy()
    {
        // Removes the handler added in Start so later logins no longer call into this scene.
        MyFacebookUtil.getInstance().OnLoginSuccess -= m_OnLoginSuccess;
    }

    private void SetupScreenAndCamera()
    {
        m_FitCamera.SetupScreenAndCamera(10f);
        float height = m_FitCamera.heightToBeSeen;
        m_LeftWall.transform.position = new Vector3(-m_FitCamera.widthToBeSeen / 2 - 1, 0, 0);
        m_RightWall.transform.position = new Vector3(m_FitCamera.widthToBeSeen / 2 + 1, 0, 0);
        m_Top.transform.position = new Vector3(0, height, 0);
    }

    public void UpdateBallSkin()
    {
        m_CurrentBall.LoadBallSkin(m_CurrentSkinChoose.m_BallSkin.m_SkinName);
        m_CurrentBall.StartEffectCombo(0, 3);
    }

    private void LoadListSkins()
    {
        // The list is rebuilt from the grid's children every time, so calling it again after login
        // does not duplicate entries.
        listSkins.Clear();

        ItemSkinController[] list = m_LVSkins.GetComponentsInChildren<ItemSkinController>();
        foreach (ItemSkinController obj in list)
        {
            listSkins.Add(obj);
            obj.SetListener(this);
            obj.UpdateState();

            //load current
            if (BallSkinManager.IsCurrentSkin(obj.m_BallSkin.m_SkinName))
            {
                // If several items report being current, the last one in child order wins.
                m_CurrentSkinChoose = obj;
            }
        }

        if (m_CurrentSkinChoose == null)
        {
            // With no current skin found, the first item is used; the grid must contain at least
            // one item.
            m_CurrentSkinChoose = listSkins[0];
        }
    }

    public void OnTouchScreenDown()
    {
        m_CurrentBall.DoJump();
    }

    public void ScrollToItem(Transform item)
    {
        // Stopping inertia first keeps the scroll view from fighting the tween.
        m_ScrollRect.StopMovement();

        //canvas muc dinh width: 640. 640 - 1080. can bang khi tung man hinh
        float dis = item.position.x - m_ScreenCenter;
        Vector3 oldPos = m_LVSkins.gameObject.transform.position;
        // The content shifts by the item's offset from the centre over 0.1 s. Example: an item at
        // x 700 with centre 540 moves the list 160 to the left, landing the item at the centre.
        Vector3 newPos = new Vector3(oldPos.x - dis, oldPos.y, 0);
        iTween.MoveTo(m_LVSkins.gameObject, newPos, 0.1f);
    }

    private void UpdateListSkin()
    {
        foreach (ItemSkinController item in listSkins)
        {
            item.UpdateState();
        }
    }

    public void OnClickClose()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);
        SceneConfig.getInstance().DoGoHome(true, true);
    }

    public void OnSkinChoose(ItemSkinController item)
    {
        m_CurrentSkinChoose = item;
        // Every item is unhighlighted and then the chosen one highlighted, so exactly one shows as
        // chosen.
        foreach (ItemSkinController obj in listSkins)
        {
            obj.SetChooseToView(false);
        }

        m_CurrentSkinChoose.SetChooseToView(true);
        ScrollToItem(m_CurrentSkinChoose.transform);

        // Unlocked skins show only Select, and only when not already selected. Locked skins always
        // show Try, and show the ad or coin unlock only when that price is above zero.
        if (m_CurrentSkinChoose.m_IsUnlocked)
        {
            m_BtnSelect.gameObject.SetActive(!m_CurrentSkinChoose.m_IsSelected);
            m_BtnUnlockAd.gameObject.SetActive(false);
            m_BtnTryAds.gameObject.SetActive(false);
            m_BtnUnlockCoin.gameObject.SetActive(false);
        }
        else
        {
            m_BtnSelect.gameObject.SetActive(false);
            m_BtnTryAds.gameObject.SetActive(true);
            m_BtnUnlockAd.gameObject.SetActive(m_CurrentSkinChoose.m_BallSkin.m_PriceAds > 0);
            m_BtnUnlockCoin.gameObject.SetActive(m_CurrentSkinChoose.m_BallSkin.m_PriceCoin > 0);

            m_LbPriceUnlock.text = "" + m_CurrentSkinChoose.m_BallSkin.m_PriceCoin;
            // The label reads watched over required videos, e.g. "2/5".
            m_LbCountAdsView.text = "" + BallSkinManager.GetCountAdsUnclockSkin(m_CurrentSkinChoose.m_BallSkin.m_SkinName) + "/" + m_CurrentSkinChoose.m_BallSkin.m_PriceAds;
        }

        UpdateBallSkin();
    }

    public void OnClickTryAds()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);

        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SCENE_SKIN_CLICK_TRY_ADS, MyFirebase.EventParam.PARAM_SKIN_NAME, m_CurrentSkinChoose.m_BallSkin.m_SkinName);

        if (MyAdsManager.getInstance().CanShowRewardVideo())
        {
            MyPopup.getInstance().ShowPopupLoading("Waiting", false, 2.0f);
            // A rewarded video leads to OnWatchVideoSuccess, which starts a game with the skin on
            // trial; anything else closes the popup through OnWatchVideoFail.
            MyAdsManager.getInstance().ShowRewardVideo((bool rewarded) =>
            {
                if (rewarded)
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
            MyPopup.getInstance().ShowPopupLoading("Can not load video", true, 2.0f);
        }
    }

    public void OnClickUnlockCoin()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);

        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SCENE_SKIN_CLICK_UNLOCK_COIN, MyFirebase.EventParam.PARAM_SKIN_NAME, m_CurrentSkinChoose.m_BallSkin.m_SkinName);

        int priceToUnlock = m_CurrentSkinChoose.m_BallSkin.m_PriceCoin;
        // The balance check uses locally stored coins before any request is made.
        if (GameConfig.GetCoin() < priceToUnlock)
        {
            MyPopup.getInstance().ShowPopupMsg("UNLOCK SKIN", "Not enough coin to unlock this skin. Play and earn more !", () =>
            {
                MyPopup.getInstance().HidePopup();
            });

            MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SCENE_SKIN_CLICK_UNLOCK_COIN_FAIL, MyFirebase.EventParam.PARAM_SKIN_NAME, m_CurrentSkinChoose.m_BallSkin.m_SkinName);
        }

        else
        {
            // Unlocking with coins also requires a login; the method returns without spending
            // anything.
            if (!MyFacebookUtil.IsLoginFB())
            {
                MyPopup.getInstance().ShowPopupMsg("UNLOCK SKIN", "You need log in Facebook to unlock this skin !", () =>
                {
                    MyPopup.getInstance().HidePopup();
                });
                return;
            }


            MyPopup.getInstance().ShowPopupLoading("Unlock skin...", false, 2.0f);
            // The new balance is computed up front and saved locally only when the server accepts
            // it, so a failed request leaves local coins unchanged. Example: 500 coins and price
            // 300 send 200.
            int coin = GameConfig.GetCoin() - priceToUnlock;
            APIConfig.getInstance().RequestSetUserCoin(coin, (RequestResult obj) =>
            {
                MyPopup.getInstance().HidePopup();
                if (obj.request_state)
                {
                    GameConfig.SaveCoin(coin);
                    UIUserInfoController.UpdateCoinAllInstance();
                    MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SCENE_SKIN_CLICK_UNLOCK_COIN_SUCCESS, MyFirebase.EventParam.PARAM_SKIN_NAME, m_CurrentSkinChoose.m_BallSkin.m_SkinName);
                    OnUnlockSuccess();
                }
                else
                {
                    MyPopup.getInstance().ShowPopupMsg("Unlock skin", "Can not unlock this skin.Please check your internet connection !", () => { });
                }
            });

        }
    }

    public void OnClickSelect()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);

        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SCENE_SKIN_CLICK_SELECT, MyFirebase.EventParam.PARAM_SKIN_NAME, m_CurrentSkinChoose.m_BallSkin.m_SkinName);

        // Stores the choice locally and marks the item. It then refreshes every item's state and
        // re-runs OnSkinChoose, which hides Select, before sending the skin to the server without
        // a callback.
        BallSkinManager.SetCurrentSkin(m_CurrentSkinChoose.m_BallSkin.m_SkinName);
        m_CurrentSkinChoose.m_IsSelected = true;
        UpdateListSkin();
        OnSkinChoose(m_CurrentSkinChoose);

        APIConfig.getInstance().RequestSetUserSkin(null);
    }

    public void OnClickUnlockAds()
    {
        SoundManager.getInstance().PlaySound(SoundConfig.sfx_click);

        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SCENE_SKIN_CLICK_TRY_ADS, MyFirebase.EventParam.PARAM_SKIN_NAME, m_CurrentSkinChoose.m_BallSkin.m_SkinName);

        if (MyAdsManager.getInstance().CanShowRewardVideo())
        {
            MyPopup.getInstance().ShowPopupLoading("Waiting", false, 2.0f);
            MyAdsManager.getInstance().ShowRewardVideo((bool rewarded) =>
            {
                if (rewarded)
                {
                    // Each watched video counts toward the skin's price in ads; the last one unlocks it.
                    MyPopup.getInstance().HidePopup();
                    // Below the price, re-running OnSkinChoose redraws the watched count on the
                    // label.
                    if (BallSkinManager.CountAdsUnlockSkin(m_CurrentSkinChoose.m_BallSkin.m_SkinName) >= m_CurrentSkinChoose.m_BallSkin.m_PriceAds)
                    {
                        OnUnlockSuccess();
                    }
                    else
                    {
                        OnSkinChoose(m_CurrentSkinChoose);
                    }
                }
                else
                {
                    OnWatchVideoFail();
                }
            });
        }
        else
        {
            MyPopup.getInstance().ShowPopupLoading("Can not load video", true, 2.0f);
        }
    }

    private void OnUnlockSuccess()
    {
        // Unlock and selection are stored locally and the UI refreshed first. The loading popup
        // then stays until the server replies, and is hidden whatever the result.
        BallSkinManager.UnlockSkin(m_CurrentSkinChoose.m_BallSkin.m_SkinName, true);
        BallSkinManager.SetCurrentSkin(m_CurrentSkinChoose.m_BallSkin.m_SkinName);
        m_CurrentSkinChoose.m_IsUnlocked = true;
        m_CurrentSkinChoose.m_IsSelected = true;
        UpdateListSkin();
        OnSkinChoose(m_CurrentSkinChoose);

        MyPopup.getInstance().ShowPopupLoading("Unlock skin...", false, 2.0f);
        APIConfig.getInstance().RequestSetUserSkin((RequestResult obj) =>
        {
            MyPopup.getInstance().HidePopup();
        });
    }

    public void OnScrollValueChanged(Vector2 value)
    {
        //scale item
        Debug.Log("Scroll value change: " + value);
        // Scaling happens only during a drag.
        if (m_IsDragging)
        {
            foreach (ItemSkinController item in listSkins)
            {
                // The value is 100 at the centre, 0 one item width away and negative beyond.
                // Example: size 180 and an offset of 90 give 50.
                float disToScreenCenter = (m_ItemSize - Mathf.Abs(item.transform.position.x - m_ScreenCenter)) * 100 / m_ItemSize;
                item.ScaleSkinImage(disToScreenCenter);
            }
        }
    }

    public void OnStartDrag()
    {
        m_IsDragging = true;
    }

    public void OnScrollEndDrag()
    {
        m_IsDragging = false;

        //checkk Center
        ItemSkinController nearest = listSkins[0];
        // With the <= comparison a tie goes to the later item in the list; the list must not be
        // empty.
        foreach (ItemSkinController item in listSkins)
        {
            if (Mathf.Abs(item.transform.position.x - m_ScreenCenter) <= Mathf.Abs(nearest.transform.position.x - m_ScreenCenter))
            {
                nearest = item;
            }
        }

        // The nearest item is chosen, which also snaps it to the centre through ScrollToItem.
        OnSkinChoose(nearest);
    }

    //xuli quang cao
    public void OnWatchVideoSuccess()
    {
        // Marks the skin as being tried, then loads the current game scene with it.
        BallSkinManager.SetSkinTrying(m_CurrentSkinChoose.m_BallSkin.m_SkinName);
        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SCENE_SKIN_CLICK_TRY_ADS_SUCCESS, MyFirebase.EventParam.PARAM_SKIN_NAME, m_CurrentSkinChoose.m_BallSkin.m_SkinName);
        SceneConfig.getInstance().LoadScene(SceneConfig.GetSceneGameCurrent(), true, true);
    }

    public void OnWatchVideoFail()
    {
        // Closes the waiting popup left open when the video was requested.
        MyPopup.getInstance().HidePopup();

        MyFirebase.getInstance().TrackEvent(MyFirebase.Event.EVENT_SCENE_SKIN_CLICK_TRY_ADS_FAIL, MyFirebase.EventParam.PARAM_SKIN_NAME, m_CurrentSkinChoose.m_BallSkin.m_SkinName);
    }
}

using UnityEngine;
using System.Collections;
using GoogleMobileAds;
using GoogleMobileAds.Api;
using System;

/// <summary>
/// Admob controller để track các admod banner, video
/// </summary>
public class AdmobController : MonoBehaviour
{
    public Action<bool> m_OnVideoFinish; // call back khi play video xong
    public Action m_OnInterstitialFinish;// call back đóng interstitial
    public static AdmobController instance;// instance của class
    public Hashtable listBannerState = new Hashtable();// lưu lại trạng thái banner, tại sao ko lấy luôn từ đối tượng mà phải lưu lại???
    public Hashtable listBanner = new Hashtable();// lưu lại list banner
    public Hashtable listInterstitial = new Hashtable();// lưu lại list interstitial
    public Hashtable listRewardedVideo = new Hashtable();// lưu lại list video
    private bool m_RewardedVideoHandlersAdded;// the shared rewarded video gets its handlers once

    /// <summary>
    /// setup instance khi game start
    /// </summary>
    void Awake() {
        if (instance == null)
            instance = this;
        else {
            // A second copy from a later scene destroys itself so the static instance and its
            // Hashtables stay the single source of ad state.
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject); 

   
    }
    /// <summary>
    /// lấy instance
    /// </summary>
    /// <returns></returns>
    public static AdmobController getInstance() {
        if (instance == null) {
            // Created lazily when called before any scene object has woken; Awake on the new
            // component then finds instance already set to itself and keeps it.
            instance = new GameObject("Admob").AddComponent<AdmobController>();
        }
        return instance;
    }

    void Start()
    {
    }
    /// <summary>
    /// clear list ads
    /// </summary>
    public void ClearAds()
    {
        // Rewarded videos are not destroyed here because RewardBasedVideoAd.Instance is a shared
        // singleton; only the table entry is dropped, and its event handlers stay attached.
        foreach (object o in listBanner.Keys)
        {
            BannerView banner = (BannerView)listBanner[o];
            if (banner != null)
            {
                banner.Destroy();
            }
        }
        foreach (object o in listInterstitial.Keys)
        {
            InterstitialAd interstitial = (InterstitialAd)listInterstitial[o];
            if (interstitial != null)
            {
                interstitial.Destroy();
            }   
        }
        listBanner.Clear();
        listInterstitial.Clear();
        listRewardedVideo.Clear();
        listBannerState.Clear();
    }
    /// <summary>
    /// tạo reward video
    /// </summary>
    public RewardBasedVideoAd CreateRewardedVideo(MyAdsManager.MyAdType myAdType)
    {

        Debug.Log("Ads create video Admob: " + myAdType.adID + " - " + myAdType.adType);
        // Every call returns the same shared object, so its handlers are added on the first call only.
        RewardBasedVideoAd rewardBasedVideo = RewardBasedVideoAd.Instance;
        if (m_RewardedVideoHandlersAdded)
        {
            return rewardBasedVideo;
        }
        m_RewardedVideoHandlersAdded = true;

        // Called when an ad request has successfully loaded.
        rewardBasedVideo.OnAdLoaded += (sender, args) =>
        {
          
            MyAdsManager.getInstance().TrackAdsLoadSuccess(myAdType,MyAdsManager.AdPlacement.RewaredVideo);
        };
        // Called when an ad request failed to load.
        rewardBasedVideo.OnAdFailedToLoad += (sender, args) =>
        {
            
            MyAdsManager.getInstance().TrackAdsLoadFail(myAdType, MyAdsManager.AdPlacement.RewaredVideo);
        };
        // Called when an ad is shown.
        rewardBasedVideo.OnAdOpening += (sender, args) =>
        {
           
            MyAdsManager.getInstance().TrackAdsShow(myAdType, MyAdsManager.AdPlacement.RewaredVideo);
        };
        // Called when the video starts playing.
        rewardBasedVideo.OnAdStarted += HandleRewardBasedVideoStarted;
        // Called when the user should be rewarded for watching a video.
        rewardBasedVideo.OnAdRewarded += (sender, args) =>
        {
            string type = args.Type;
            double amount = args.Amount;
            Debug.Log("HandleRewardBasedVideoRewarded event received for " + amount.ToString() + " " + type);
            // A rewarded view calls m_OnVideoFinish(true) here and clears it, so the later close
            // reports nothing more.
            if (m_OnVideoFinish != null)
            {
                m_OnVideoFinish(true);
                m_OnVideoFinish = null;
            }
            MyAdsManager.getInstance().TrackAdsRewardedSuccess(myAdType, MyAdsManager.AdPlacement.RewaredVideo);
        };
        // Called when the ad is closed.
        rewardBasedVideo.OnAdClosed += (sender, args) =>
        {
            Debug.Log("Admob HandleRewardBasedVideoClosed event received");
            // Reported as a rewarded fail only on a close that no reward came before.
            if (m_OnVideoFinish != null)
            {
                m_OnVideoFinish(false);
                m_OnVideoFinish = null;
                MyAdsManager.getInstance().TrackAdsRewardedFail(myAdType, MyAdsManager.AdPlacement.RewaredVideo);
            }
        };
        // Called when the user returns from the app after an ad click.
        rewardBasedVideo.OnAdLeavingApplication += (sender, args) =>
        {
            MyAdsManager.getInstance().TrackAdsClick(myAdType, MyAdsManager.AdPlacement.RewaredVideo);
        };
        return rewardBasedVideo;
    }
    ///// <summary>
    ///// tạo banner
    ///// </summary>
    public BannerView CreateBanner(MyAdsManager.MyAdType myAdType)
    {
        Debug.Log("Ads create banner Admob: " + myAdType.adID);
        BannerView bannerView = new BannerView(myAdType.adID, AdSize.Banner, AdPosition.Bottom);
        // Called when an ad request has successfully loaded.
        bannerView.OnAdLoaded += (sender, args) =>
        {
            // This state flag, not the view itself, is what CanShowBanner reads; it stays false
            // until the first successful load.
            listBannerState[myAdType.adID] = true;
            // Loading a banner immediately asks the ad manager to show a banner, so a reload can
            // bring a hidden banner back.
            MyAdsManager.getInstance().ShowBanner();
            MyAdsManager.getInstance().TrackAdsLoadSuccess(myAdType,MyAdsManager.AdPlacement.Banner);
        };
        // Called when an ad request failed to load.
        bannerView.OnAdFailedToLoad += (sender, args) =>
        {
            listBannerState[myAdType.adID] = false;
            MyAdsManager.getInstance().TrackAdsLoadFail(myAdType, MyAdsManager.AdPlacement.Banner);
        };
        // Called when an ad is shown.
        bannerView.OnAdOpening += (sender, args) =>
        {
            MyAdsManager.getInstance().TrackAdsShow(myAdType, MyAdsManager.AdPlacement.Banner);
        };
        // Called when the ad is closed.
        bannerView.OnAdClosed += HandleAdClosed;
        // Called when the user returns from the app after an ad click.
        bannerView.OnAdLeavingApplication += (sender, args) =>
        {
            MyAdsManager.getInstance().TrackAdsClick(myAdType, MyAdsManager.AdPlacement.Banner);
        };
        return bannerView;
    }
    /// <summary>
    /// tạo interstital
    /// </summary>
    public InterstitialAd CreateInterstitial(MyAdsManager.MyAdType myAdType)
    {

        Debug.Log("Ads create interstitial Admob: " + myAdType.adID + " - "  + myAdType.adType);
        InterstitialAd interstitial = new InterstitialAd(myAdType.adID);
        // Called when an ad request failed to load.
        interstitial.OnAdFailedToLoad += (sender, args) =>
        {
            MyAdsManager.getInstance().TrackAdsLoadFail(myAdType, MyAdsManager.AdPlacement.Interstitial);
        };
        // Called when an ad is shown.
        interstitial.OnAdOpening += (sender, args) =>
        {
            MyAdsManager.getInstance().TrackAdsShow(myAdType, MyAdsManager.AdPlacement.Interstitial);
        };
        // Called when the ad is closed.
        interstitial.OnAdClosed += (sender, args) =>
        {
            // Only the callback stored at the time of closing runs, once; each ShowInterstitial
            // call replaces it.
            System.Action onFinish = m_OnInterstitialFinish;
            m_OnInterstitialFinish = null;
            if (onFinish != null)
            {
                onFinish();
            }
        };
        // Called when the user returns from the app after an ad click.
        interstitial.OnAdLeavingApplication += (sender, args) =>
        {
            MyAdsManager.getInstance().TrackAdsClick(myAdType, MyAdsManager.AdPlacement.Interstitial);
        };
        // Called when an ad request has successfully loaded.
        interstitial.OnAdLoaded += (sender, args) =>
        {
            MyAdsManager.getInstance().TrackAdsLoadSuccess(myAdType, MyAdsManager.AdPlacement.Interstitial);
        };        
        return interstitial;
    }
    /// <summary>
    /// tạo ad request
    /// </summary>
    /// <returns></returns>
    public AdRequest CreateAdRequest()
    {
        // A plain request with no targeting; every reload builds a fresh one.
        AdRequest request = new AdRequest.Builder()
                .Build();
        return request;
    }
    
    #region Events handdle
    /// <summary>
    /// events Admob
    /// </summary>
    public void HandleAdLoaded(object sender, EventArgs args)
    {
        Debug.Log("Admob interstitial ad loaded");
    }

    public void HandleAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        Debug.Log("Admob interstitial ad fail to load");
    }

    public void HandleAdOpened(object sender, EventArgs args)
    {

    }

    public void HandleAdClosed(object sender, EventArgs args)
    {

    }

    public void HandleAdLeftApplication(object sender, EventArgs args)
    {
    }
    //////Interstitial
    public void HandleInterstitialLoaded(object sender, EventArgs args)
    {
    }

    public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
    }

    public void HandleInterstitialOpened(object sender, EventArgs args)
    {
    }

    /// <summary>
    /// These handlers are not subscribed by the Create methods; they only act if other code
    /// attaches them.
    /// </summary>
    public void HandleInterstitialClosed(object sender, EventArgs args)
    {
        if (m_OnInterstitialFinish != null)
        {
            m_OnInterstitialFinish();
        }
    }

    public void HandleInterstitialLeftApplication(object sender, EventArgs args)
    {
    }
    //////Video
    public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
    {
    }

    public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
    }

    public void HandleRewardBasedVideoOpened(object sender, EventArgs args)
    {
    }

    public void HandleRewardBasedVideoStarted(object sender, EventArgs args)
    {
    }

    public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        Debug.Log("Admob HandleRewardBasedVideoClosed event received");
        if (m_OnVideoFinish != null)
        {
            m_OnVideoFinish(false);
            m_OnVideoFinish = null;
        }
        
    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        string type = args.Type;
        double amount = args.Amount;
        Debug.Log("HandleRewardBasedVideoRewarded event received for " + amount.ToString() + " " + type);
        if (m_OnVideoFinish != null)
        {
            m_OnVideoFinish(true);
            m_OnVideoFinish = null;
        }        
    }

    public void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
    {
        Debug.Log("Admob HandleRewardBasedVideoLeftApplication event received");
    }   
    #endregion
    #region Private controller
    /// <summary>
    /// show banner
    /// </summary>
    public bool ShowBanner(MyAdsManager.MyAdType myAdType)
    {
        Debug.Log("Admob show banner: " + myAdType.adID);
        // Hashtable indexing returns null for an unknown id, so a missing banner yields false
        // instead of throwing.
        BannerView banner = (BannerView)listBanner[myAdType.adID];
        if (banner == null) return false;
        else
        {
            banner.Show();
        }
        return true;
    }
    /// <summary>
    /// hide banner
    /// </summary>
    /// <returns></returns>
    public bool HideBanner(MyAdsManager.MyAdType myAdType)
    {
        BannerView banner = (BannerView)listBanner[myAdType.adID];
        if (banner == null) return false;
        else
        {
            banner.Hide();
        }
        return true;
    }
    /// <summary>
    /// hide all banner
    /// </summary>
    /// <returns></returns>
    public void HideBannerAll()
    {
        foreach (object o in listBanner.Keys)
        {
            BannerView banner = (BannerView)listBanner[o];
            if (banner != null)
            {
                banner.Hide();
            }
        }
    }
    /// <summary>
    /// check can show banner
    /// </summary>
    /// <returns></returns>
    public bool CanShowBanner(MyAdsManager.MyAdType myAdType)
    {
        BannerView banner = (BannerView)listBanner[myAdType.adID];
        if (banner == null) return false;
        if (!listBannerState.ContainsKey(myAdType.adID))
        {
            // An id never seen by the load callbacks is recorded as not loaded, so the cast below
            // never meets a null.
            listBannerState[myAdType.adID] = false;
        }
        return (bool)listBannerState[myAdType.adID];
    }
    /// <summary>
    /// check show interstitial
    /// </summary>
    /// <returns></returns>
    public bool CanShowInterstitial(MyAdsManager.MyAdType myAdType)
    {
        InterstitialAd interstitial = (InterstitialAd)listInterstitial[myAdType.adID];
        Debug.Log("Admob interstitial check can show:" + myAdType.adID);
        if (interstitial == null)
        {
            Debug.Log("Admob interstitial check can show null: " + myAdType.adID);
            return false;
        }
        Debug.Log("Admob interstitial check can show : " + interstitial.IsLoaded() + " - " + myAdType.adID);
        return interstitial.IsLoaded();
    }
    /// <summary>
    /// reload interstitial
    /// </summary>
    public bool ReloadInterstitial(MyAdsManager.MyAdType myAdType)
    {
        InterstitialAd interstitial = (InterstitialAd)listInterstitial[myAdType.adID];
        if (interstitial == null) return false;
        interstitial.LoadAd(CreateAdRequest());        
        return true;
    }
    /// <summary>
    /// show interstitial
    /// </summary>
    public bool ShowInterstitial(MyAdsManager.MyAdType myAdType, System.Action onFinish)
    {
        Debug.Log("Admob show interstitial: " + myAdType.adID);
        InterstitialAd interstitial = (InterstitialAd)listInterstitial[myAdType.adID];
        // The callback is stored before the null check, so it replaces the previous one even when
        // nothing is shown.
        m_OnInterstitialFinish = onFinish;
        if (interstitial == null)
        {
            return false;
        }
        // Each call adds one more close handler on top of the one from CreateInterstitial; the
        // first to run clears the callback, so a close runs it once.
        interstitial.OnAdClosed += (sender, args) =>
        {
            if (m_OnInterstitialFinish != null)
            {
                m_OnInterstitialFinish();
            }
        };
        interstitial.Show();        
        return true;
    }
    /// <summary>
    /// check can show rewarded video
    /// </summary>
    public bool CanShowRewardedVideo(MyAdsManager.MyAdType myAdType)
    {
        RewardBasedVideoAd ad = (RewardBasedVideoAd)listRewardedVideo[myAdType.adID];
        if (ad == null) return false;
        return ad.IsLoaded();
    }
    /// <summary>
    /// show rewarded video
    /// </summary>
    public bool ShowRewardedVideo(MyAdsManager.MyAdType myAdType, System.Action<bool> onFinish)
    {
        Debug.Log("Admob show reward: " + myAdType.adID);
        RewardBasedVideoAd ad = (RewardBasedVideoAd)listRewardedVideo[myAdType.adID];
        m_OnVideoFinish = onFinish;
        // With no video, the callback is told false at once so the caller does not wait forever.
        if (ad == null)
        {
            if (m_OnVideoFinish != null)
            {
                m_OnVideoFinish(false);
            }
            return false;
        }
        ad.Show();
        return true;
    }
    /// <summary>
    /// reload video
    /// </summary>
    public bool ReloadRewardedVideo(MyAdsManager.MyAdType myAdType)
    {
        RewardBasedVideoAd ad = (RewardBasedVideoAd)listRewardedVideo[myAdType.adID];
        if (ad == null) return false;
        // The rewarded video needs the ad id on every load because the shared instance is not
        // bound to one id.
        ad.LoadAd(CreateAdRequest(), myAdType.adID);
        return true;
    }
    /// <summary>
    /// reload banner
    /// </summary>
    public bool ReloadBanner(MyAdsManager.MyAdType myAdType)
    {
        BannerView banner = (BannerView)listBanner[myAdType.adID];
        if (banner == null) return false;
        banner.LoadAd(CreateAdRequest());
        return true;
    }
    #endregion
}

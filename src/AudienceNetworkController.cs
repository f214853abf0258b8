using UnityEngine;
using System.Collections;
using AudienceNetwork;
using System;
/// <summary>
/// Facebook audience controller để tracking các facebook ads banner, video.., làm trên unity vì trên server facebook chưa đưa phần reward
/// </summary>
public class AudienceNetworkController : MonoBehaviour
{
    public static AudienceNetworkController instance;// instance của class
    public Action<bool> m_OnVideoFinish; // call back khi play video xong
    public Action m_OnInterstitialFinish;// call back đóng interstitial
    private static FBRewardedVideoAdBridgeCallback gp;
    public Hashtable listBannerState = new Hashtable(); // lưu lại trạng thái banner, tại sao ko lấy luôn từ đối tượng mà phải lưu lại???
    public Hashtable listInterstitialState = new Hashtable(); // lưu lại trạng thái interstital, tại sao ko lấy luôn từ đối tượng mà phải lưu lại???
    public Hashtable listRewardedVideoState = new Hashtable(); // lưu lại trạng thái video, tại sao ko lấy luôn từ đối tượng mà phải lưu lại???
    public Hashtable listBanner = new Hashtable(); // lưu lại list banner
    public Hashtable listInterstitial = new Hashtable(); // lưu lại list interstitial
    public Hashtable listRewardedVideo = new Hashtable();// lưu lại list video

    /// <summary>
    /// setup instance khi game start
    /// </summary>
    void Awake()
    {
        //// nếu chưa thiết lập thì thiết lập
        if (instance == null)
	        instance = this;
	    else
	    {
            //// nếu thiết lập rồi hủy object này
            Destroy(gameObject);
            return;
	    }
        DontDestroyOnLoad(gameObject);  //// giữ lại object khi cần hủy scene

    }
    /// <summary>
    /// hàm lấy instance
    /// </summary>
    /// <returns></returns>
    public static AudienceNetworkController getInstance() {
        if (instance == null)
        {
            instance = new GameObject("AudienceNetwork").AddComponent<AudienceNetworkController>();
        }
        return instance;
    }
    /// <summary>
    /// log khi object bị hủy
    /// </summary>
    void OnDestroy()
    {
        Debug.Log("RewardedVideoAdTest was destroyed!");
    }
    /// <summary>
    /// đưa các logic cần kiểm tra vào hàm Start, tự động gọi theo nguyên tắc sequence
    /// </summary>
    void Start()
    {
    }
    /// <summary>
    /// clear các ads, thường gọi khi ta hủy scene như goto scene khác
    /// </summary>
    public void ClearAds()
    {
        foreach (object o in listBanner.Keys)
        {
            AdView banner = (AdView)listBanner[o];
            if (banner != null)
            {
                banner.Dispose();
            }
        }
        foreach (object o in listInterstitial.Keys)
        {
            InterstitialAd interstitial = (InterstitialAd)listInterstitial[o];
            if (interstitial != null)
            {
                interstitial.Dispose();
            }
        }
        // Each of the three formats is disposed before its table is cleared; clearing first would
        // drop the only references.
        foreach (object o in listRewardedVideo.Keys)
        {
            RewardedVideoAd video = (RewardedVideoAd)listRewardedVideo[o];
            if (video != null)
            {
                video.Dispose();
            }
        }
        listBanner.Clear();
        listInterstitial.Clear();
        listRewardedVideo.Clear();
        listBannerState.Clear();
        listInterstitialState.Clear();
        listRewardedVideoState.Clear();
    }
    #region Advertising
    /// <summary>
    /// tạo banner
    /// </summary>
    public AdView CreateBanner(MyAdsManager.MyAdType myAdType)
    {

        Debug.Log("Ads create banner FAN: " + myAdType.adID + " - " + myAdType.adType);
        AdView adView = new AdView(myAdType.adID, AdSize.BANNER_HEIGHT_50);
        // Registering against this object is what lets the SDK deliver callbacks, so the
        // controller must outlive the ads, which DontDestroyOnLoad ensures.
        adView.Register(this.gameObject);
        adView.AdViewDidLoad = delegate ()
        {
            
            Debug.Log("Ad view loaded.");
            listBannerState[myAdType.adID] = true;
            MyAdsManager.getInstance().ShowBanner();
            MyAdsManager.getInstance().TrackAdsLoadSuccess(myAdType, MyAdsManager.AdPlacement.Banner);
        };

        adView.AdViewDidFailWithError = delegate (string error)
        {
            Debug.Log("Ad view failed to load with error: " + error);
            listBannerState[myAdType.adID] = false;
            MyAdsManager.getInstance().TrackAdsLoadFail(myAdType, MyAdsManager.AdPlacement.Banner);
        };

        adView.AdViewWillLogImpression = delegate ()
        {

            Debug.Log("Ad view logged impression.");
            MyAdsManager.getInstance().TrackAdsShow(myAdType, MyAdsManager.AdPlacement.Banner);
        };

        adView.AdViewDidClick = delegate ()
        {
            Debug.Log("Ad view clicked.");
            MyAdsManager.getInstance().TrackAdsClick(myAdType, MyAdsManager.AdPlacement.Banner);
        };

        return adView;
    }
    /// <summary>
    /// hiện banner
    /// </summary>
    public static  bool ShowBanner(AdView adView)
    {
        float dpi = Screen.dpi;
        // Converts the screen height into the SDK's width units by scaling its width by the aspect
        // ratio; e.g. width 360 on a 1080x1920 screen gives 360*1920/1080 = 640.
        double height = AudienceNetwork.Utility.AdUtility.width() * Screen.height / Screen.width;
        Debug.Log("FAN: cal heigh " + height);
        Debug.Log("Banner FAN " + adView.PlacementId + " FAN " + AudienceNetwork.Utility.AdUtility.height() + " Unity " + Screen.height );
        // Places the 50-unit banner flush with the bottom: on that 640 screen it is drawn at 590.
        double position = height - 50;
        return adView.Show(position);
    }
    /// <summary>
    /// hide banner
    /// </summary>
    public static void HideBanner(AdView adView)
    {
        Debug.Log("FAN Hide banner:" + adView.PlacementId );
        float dpi = Screen.dpi;
        double height = AudienceNetwork.Utility.AdUtility.width() * Screen.height / Screen.width;
        // Hiding moves the banner 500 units below the bottom edge rather than removing it, so it
        // stays loaded and can be shown again.
        double position = height + 500;
        adView.Show(position);
    }
    /// <summary>
    /// show banner
    /// </summary>
    public bool ShowBanner(MyAdsManager.MyAdType myAdType)
    {

        AdView adView = (AdView)listBanner[myAdType.adID];
        if (adView == null) return false;
        else return AudienceNetworkController.ShowBanner(adView);
    }
    /// <summary>
    /// hide banner
    /// </summary>
    /// <param name="myAdType"></param>
    /// <returns></returns>
    public bool HideBanner(MyAdsManager.MyAdType myAdType)
    {
        AdView adView = (AdView)listBanner[myAdType.adID];
        if (adView == null) return false;
        else AudienceNetworkController.HideBanner(adView);
        return false;
    }   
    public bool CanShowBanner(MyAdsManager.MyAdType myAdType)
    {
        AdView adView = (AdView)listBanner[myAdType.adID];
        if (adView == null) return false;
        if (!listBannerState.ContainsKey(myAdType.adID))
        {
            listBannerState[myAdType.adID] = false;
        }
        return (bool)listBannerState[myAdType.adID];
    }
    /// <summary>
    /// hide banner
    /// </summary>
    /// <returns></returns>
    public void HideBannerAll()
    {
        foreach (object o in listBanner.Keys)
        {
            AdView banner = (AdView)listBanner[o];
            if (banner != null)
            {
                HideBanner(banner);
            }
        }
    }
    /// <summary>
    /// reload banner
    /// </summary>
    public bool ReloadBanner(MyAdsManager.MyAdType myAdType)
    {
        AdView adView = (AdView)listBanner[myAdType.adID];
        if (adView == null) return false;
        adView.LoadAd();
        return true;
    }
    /// <summary>
    /// tạo interstitial
    /// </summary>
    public  InterstitialAd CreateInterstitial(MyAdsManager.MyAdType myAdType)
    {

        Debug.Log("Ads create interstitial FAN: " + myAdType.adID + " - " + myAdType.adType);
        InterstitialAd interstitial = new InterstitialAd(myAdType.adID);
        interstitial.Register(this.gameObject);
        interstitial.InterstitialAdDidLoad = delegate ()
        {
            Debug.Log("Interstitial ad loaded.");
            // Set on load and cleared on failure and on close, so a shown interstitial must be
            // reloaded before CanShowInterstitial is true again.
            listInterstitialState[myAdType.adID] = true;
            MyAdsManager.getInstance().TrackAdsLoadSuccess(myAdType, MyAdsManager.AdPlacement.Interstitial);
        };

        interstitial.InterstitialAdDidFailWithError = delegate (string error)
        {
            listInterstitialState[myAdType.adID] = false;
            MyAdsManager.getInstance().TrackAdsLoadFail(myAdType, MyAdsManager.AdPlacement.Interstitial);
        };

        interstitial.InterstitialAdDidClose = delegate ()
        {
            listInterstitialState[myAdType.adID] = false;
            if (m_OnInterstitialFinish != null)
            {
                m_OnInterstitialFinish();
            }
        };

        interstitial.InterstitialAdDidClick = delegate ()
        {
            MyAdsManager.getInstance().TrackAdsClick(myAdType, MyAdsManager.AdPlacement.Interstitial);
        };

        interstitial.InterstitialAdWillLogImpression = delegate ()
        {
            MyAdsManager.getInstance().TrackAdsShow(myAdType, MyAdsManager.AdPlacement.Interstitial);
        };

        return interstitial;
    }
    /// <summary>
    /// tạo reward video
    /// </summary>
    public RewardedVideoAd CreateRewardedVideo(MyAdsManager.MyAdType myAdType)
    {

        Debug.Log("Ads create video FAN: " + myAdType.adID + " - " + myAdType.adType);
        RewardedVideoAd rewardedVideoAd = new RewardedVideoAd(myAdType.adID);
        rewardedVideoAd.Register(this.gameObject);

        // Left empty; the reward is handled in RewardedVideoAdComplete instead.
        rewardedVideoAd.RewardedVideoAdDidSucceed = delegate ()
        {
        };

        rewardedVideoAd.RewardedVideoAdComplete = delegate ()
        {
            listRewardedVideoState[myAdType.adID] = false;
            // A completed view calls m_OnVideoFinish(true) and clears it, so the close below
            // reports nothing more.
            if (m_OnVideoFinish != null)
            {
                m_OnVideoFinish(true);
                m_OnVideoFinish = null;
            }
            MyAdsManager.getInstance().TrackAdsRewardedSuccess(myAdType, MyAdsManager.AdPlacement.RewaredVideo);
        };

        rewardedVideoAd.RewardedVideoAdDidFail = delegate ()
        {
            listRewardedVideoState[myAdType.adID] = false;
            if (m_OnVideoFinish != null)
            {
                m_OnVideoFinish(false);
                m_OnVideoFinish = null;
            }
        };

        rewardedVideoAd.RewardedVideoAdDidLoad = delegate ()
        {
            listRewardedVideoState[myAdType.adID] = true;
            MyAdsManager.getInstance().TrackAdsLoadSuccess(myAdType, MyAdsManager.AdPlacement.RewaredVideo);
        };
        // Called when an ad request failed to load.
        rewardedVideoAd.RewardedVideoAdDidFailWithError = delegate (string error)
        {
            listRewardedVideoState[myAdType.adID] = false;
            // A load error also ends any waiting show request with false.
            if (m_OnVideoFinish != null)
            {
                m_OnVideoFinish(false);
                m_OnVideoFinish = null;
            }
            MyAdsManager.getInstance().TrackAdsLoadFail(myAdType, MyAdsManager.AdPlacement.RewaredVideo);
        };

        // Called when the video closes.
        rewardedVideoAd.rewardedVideoAdDidClose = delegate ()
        {
            listRewardedVideoState[myAdType.adID] = false;
            // Reported as a rewarded fail only on a close that no reward came before.
            if (m_OnVideoFinish != null)
            {
                m_OnVideoFinish(false);
                m_OnVideoFinish = null;
                MyAdsManager.getInstance().TrackAdsRewardedFail(myAdType, MyAdsManager.AdPlacement.RewaredVideo);
            }
        };

        // Called whenever the video is clicked.
        rewardedVideoAd.rewardedVideoAdDidClick = delegate ()
        {
            MyAdsManager.getInstance().TrackAdsClick(myAdType, MyAdsManager.AdPlacement.RewaredVideo);
        };

        return rewardedVideoAd;
        }
        #endregion
    #region Private controller
    
    /// <summary>
    /// check show interstitial
    /// </summary>
    public bool CanShowInterstitial(MyAdsManager.MyAdType myAdType)
    {
        InterstitialAd interstitial = (InterstitialAd)listInterstitial[myAdType.adID];
        Debug.Log("FAN interstitial check can show:" + myAdType.adID);
        if (interstitial == null)
        {
            Debug.Log("FAN interstitial check can show null:" + myAdType.adID);
            return false;
        }
        if (!listInterstitialState.ContainsKey(myAdType.adID))
        {
            listInterstitialState[myAdType.adID] = false;
        }
        Debug.Log("FAN interstitial check can show:" + (bool)listInterstitialState[myAdType.adID] + " - " + myAdType.adID);
        return (bool)listInterstitialState[myAdType.adID];
    }
    /// <summary>
    /// reload interstitial
    /// </summary>
    public bool ReloadInterstitial(MyAdsManager.MyAdType myAdType)
    {
        InterstitialAd interstitial = (InterstitialAd)listInterstitial[myAdType.adID];
        if (interstitial == null) return false;
        Debug.Log("Ads load interstitial FAN:" + myAdType.adID);
        interstitial.LoadAd();
        return true;
    }
    /// <summary>
    /// show interstitial
    /// </summary>
    public bool ShowInterstitial(MyAdsManager.MyAdType myAdType, System.Action onFinish)
    {
        InterstitialAd interstitial = (InterstitialAd)listInterstitial[myAdType.adID];
        m_OnInterstitialFinish = onFinish;
        if (interstitial == null)
        {
            // Unlike the Admob version, a missing interstitial still runs the finish callback, so
            // the caller's flow continues.
            if (m_OnInterstitialFinish != null)
            {
                m_OnInterstitialFinish();
            }
            return false;
        }
        return interstitial.Show();
    }
    ///// <summary>
    ///// check can show rewarded video
    ///// </summary>
    public bool CanShowRewardedVideo(MyAdsManager.MyAdType myAdType)
    {
        RewardedVideoAd ad = (RewardedVideoAd)listRewardedVideo[myAdType.adID];
        if (ad == null) return false;
        if (!listRewardedVideoState.ContainsKey(myAdType.adID))
        {
            listRewardedVideoState[myAdType.adID] = false;
        }
        Debug.Log("FAN rewarded video check can show:" + (bool)listRewardedVideoState[myAdType.adID] + " - " + myAdType.adID);
        // State, not the SDK object, decides readiness; it is false until RewardedVideoAdDidLoad
        // and again after every close or failure.
        return (bool)listRewardedVideoState[myAdType.adID];
    }
    /// <summary>
    /// reload video
    /// </summary>
    public bool ReloadRewardedVideo(MyAdsManager.MyAdType myAdType)
    {
        RewardedVideoAd ad = (RewardedVideoAd)listRewardedVideo[myAdType.adID];
        if (ad == null) return false;
            Debug.Log("Ads load video FAN:" + myAdType.adID);
        ad.LoadAd();
        return true;
    }
    /// <summary>
    /// show rewarded video
    /// </summary>
    public bool ShowRewardedVideo(MyAdsManager.MyAdType myAdType, System.Action<bool> onFinish)
    {
        RewardedVideoAd ad = (RewardedVideoAd)listRewardedVideo[myAdType.adID];
        m_OnVideoFinish = onFinish;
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
    #endregion
}

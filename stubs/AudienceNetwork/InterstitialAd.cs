// Stand-in for an Audience Network interstitial (AudienceNetwork.InterstitialAd): loads one frame after LoadAd; a shown ad logs its impression and closes on the next frame.
namespace AudienceNetwork
{
    public class InterstitialAd : FanAd
    {
        public FBInterstitialAdBridgeCallback InterstitialAdDidLoad;
        public FBInterstitialAdBridgeErrorCallback InterstitialAdDidFailWithError;
        public FBInterstitialAdBridgeCallback InterstitialAdWillLogImpression;
        public FBInterstitialAdBridgeCallback InterstitialAdDidClick;
        public FBInterstitialAdBridgeCallback InterstitialAdDidClose;

        public InterstitialAd(string placementId) : base("interstitial", placementId) { }

        public void LoadAd() => Load(() => InterstitialAdDidLoad?.Invoke());

        public bool Show() => ShowToEnd("shown to its end", () => InterstitialAdWillLogImpression?.Invoke(), () => InterstitialAdDidClose?.Invoke());
    }
}

// Stand-in for an Audience Network rewarded video (AudienceNetwork.RewardedVideoAd): loads one frame after LoadAd; a shown video completes (the reward) and closes on the next frame.
namespace AudienceNetwork
{
    public class RewardedVideoAd : FanAd
    {
        public FBRewardedVideoAdBridgeCallback RewardedVideoAdDidLoad;
        public FBRewardedVideoAdBridgeErrorCallback RewardedVideoAdDidFailWithError;
        public FBRewardedVideoAdBridgeCallback RewardedVideoAdComplete;
        public FBRewardedVideoAdBridgeCallback RewardedVideoAdDidSucceed;
        public FBRewardedVideoAdBridgeCallback RewardedVideoAdDidFail;
        public FBRewardedVideoAdBridgeCallback rewardedVideoAdDidClose;
        public FBRewardedVideoAdBridgeCallback rewardedVideoAdDidClick;

        public RewardedVideoAd(string placementId) : base("rewarded video", placementId) { }

        public void LoadAd() => Load(() => RewardedVideoAdDidLoad?.Invoke());

        public bool Show() => ShowToEnd("watched to its end, rewarded", () => RewardedVideoAdComplete?.Invoke(), () => rewardedVideoAdDidClose?.Invoke());
    }
}

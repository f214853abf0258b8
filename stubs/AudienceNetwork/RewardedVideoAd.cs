// Stand-in for an Audience Network rewarded video (AudienceNetwork.RewardedVideoAd): loads one frame after LoadAd; a shown video completes (the reward) and closes on the next frame.
using StubServices;
using UnityEngine;

namespace AudienceNetwork
{
    public class RewardedVideoAd
    {
        private readonly string m_PlacementId;
        private GameObject m_Registered;
        private bool m_Loaded;
        private bool m_Disposed;

        public FBRewardedVideoAdBridgeCallback RewardedVideoAdDidLoad;
        public FBRewardedVideoAdBridgeErrorCallback RewardedVideoAdDidFailWithError;
        public FBRewardedVideoAdBridgeCallback RewardedVideoAdComplete;
        public FBRewardedVideoAdBridgeCallback RewardedVideoAdDidSucceed;
        public FBRewardedVideoAdBridgeCallback RewardedVideoAdDidFail;
        public FBRewardedVideoAdBridgeCallback rewardedVideoAdDidClose;
        public FBRewardedVideoAdBridgeCallback rewardedVideoAdDidClick;

        public RewardedVideoAd(string placementId)
        {
            m_PlacementId = placementId;
        }

        /// <summary>Callbacks are delivered only while this object lives.</summary>
        public void Register(GameObject gameObject)
        {
            m_Registered = gameObject;
        }

        /// <summary>Not disposed, and the registered object (if any) not destroyed.</summary>
        private bool Live
        {
            get { return !m_Disposed && (ReferenceEquals(m_Registered, null) || m_Registered != null); }
        }

        public void LoadAd()
        {
            ServiceRunner.NextFrame(() =>
            {
                if (!Live) return;
                m_Loaded = true;
                Debug.Log("FAN: rewarded video " + m_PlacementId + " loaded");
                if (RewardedVideoAdDidLoad != null) RewardedVideoAdDidLoad();
            });
        }

        /// <summary>Uses up the loaded video; false when none is loaded.</summary>
        public bool Show()
        {
            if (!m_Loaded || m_Disposed)
            {
                Debug.Log("FAN: rewarded video " + m_PlacementId + " not loaded, nothing shown");
                return false;
            }
            m_Loaded = false;
            ServiceRunner.NextFrame(() =>
            {
                if (!Live) return;
                Debug.Log("FAN: rewarded video " + m_PlacementId + " watched to its end, rewarded");
                if (RewardedVideoAdComplete != null) RewardedVideoAdComplete();
            });
            ServiceRunner.NextFrame(() =>
            {
                if (Live && rewardedVideoAdDidClose != null) rewardedVideoAdDidClose();
            });
            return true;
        }

        public void Dispose()
        {
            m_Disposed = true;
            m_Loaded = false;
        }
    }
}

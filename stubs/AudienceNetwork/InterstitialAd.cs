// Stand-in for an Audience Network interstitial (AudienceNetwork.InterstitialAd): loads one frame after LoadAd; a shown ad logs its impression and closes on the next frame.
using StubServices;
using UnityEngine;

namespace AudienceNetwork
{
    public class InterstitialAd
    {
        private readonly string m_PlacementId;
        private GameObject m_Registered;
        private bool m_Loaded;
        private bool m_Disposed;

        public FBInterstitialAdBridgeCallback InterstitialAdDidLoad;
        public FBInterstitialAdBridgeErrorCallback InterstitialAdDidFailWithError;
        public FBInterstitialAdBridgeCallback InterstitialAdWillLogImpression;
        public FBInterstitialAdBridgeCallback InterstitialAdDidClick;
        public FBInterstitialAdBridgeCallback InterstitialAdDidClose;

        public InterstitialAd(string placementId)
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
                Debug.Log("FAN: interstitial " + m_PlacementId + " loaded");
                if (InterstitialAdDidLoad != null) InterstitialAdDidLoad();
            });
        }

        /// <summary>Uses up the loaded ad; false when none is loaded.</summary>
        public bool Show()
        {
            if (!m_Loaded || m_Disposed)
            {
                Debug.Log("FAN: interstitial " + m_PlacementId + " not loaded, nothing shown");
                return false;
            }
            m_Loaded = false;
            ServiceRunner.NextFrame(() =>
            {
                if (!Live) return;
                Debug.Log("FAN: interstitial " + m_PlacementId + " shown to its end");
                if (InterstitialAdWillLogImpression != null) InterstitialAdWillLogImpression();
            });
            ServiceRunner.NextFrame(() =>
            {
                if (Live && InterstitialAdDidClose != null) InterstitialAdDidClose();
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

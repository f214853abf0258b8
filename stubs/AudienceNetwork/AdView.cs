// Stand-in for an Audience Network banner (AudienceNetwork.AdView): loads one frame after LoadAd; Show(position) prints a line and logs one impression per load when on screen.
using StubServices;
using UnityEngine;

namespace AudienceNetwork
{
    public class AdView
    {
        private readonly AdSize m_Size;
        private GameObject m_Registered;
        private bool m_Loaded;
        private bool m_ImpressionLogged;
        private bool m_Disposed;

        public FBAdViewBridgeCallback AdViewDidLoad;
        public FBAdViewBridgeErrorCallback AdViewDidFailWithError;
        public FBAdViewBridgeCallback AdViewWillLogImpression;
        public FBAdViewBridgeCallback AdViewDidClick;

        public AdView(string placementId, AdSize size)
        {
            PlacementId = placementId;
            m_Size = size;
        }

        public string PlacementId { get; private set; }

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
                m_ImpressionLogged = false;
                Debug.Log("FAN: banner " + PlacementId + " loaded");
                if (AdViewDidLoad != null) AdViewDidLoad();
            });
        }

        /// <summary>Places the banner's top edge at y (in AdUtility units); false when not loaded.</summary>
        public bool Show(double y)
        {
            if (!m_Loaded || m_Disposed) return false;
            bool onScreen = y < Utility.AdUtility.height();
            Debug.Log("FAN: banner " + PlacementId + " (" + m_Size + ") placed at " + y + (onScreen ? string.Empty : " (off screen)"));
            if (onScreen && !m_ImpressionLogged)
            {
                m_ImpressionLogged = true;
                if (AdViewWillLogImpression != null) AdViewWillLogImpression();
            }
            return true;
        }

        public void Dispose()
        {
            m_Disposed = true;
            m_Loaded = false;
        }
    }
}

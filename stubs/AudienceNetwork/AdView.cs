// Stand-in for an Audience Network banner (AudienceNetwork.AdView): loads one frame after LoadAd; Show(position) prints a line and logs one impression per load when on screen.
using UnityEngine;

namespace AudienceNetwork
{
    public class AdView : FanAd
    {
        private readonly AdSize m_Size;
        private bool m_ImpressionLogged;

        public FBAdViewBridgeCallback AdViewDidLoad;
        public FBAdViewBridgeErrorCallback AdViewDidFailWithError;
        public FBAdViewBridgeCallback AdViewWillLogImpression;
        public FBAdViewBridgeCallback AdViewDidClick;

        public AdView(string placementId, AdSize size) : base("banner", placementId)
        {
            m_Size = size;
        }

        public void LoadAd()
        {
            Load(() =>
            {
                m_ImpressionLogged = false;
                if (AdViewDidLoad != null) AdViewDidLoad();
            });
        }

        /// <summary>Places the banner's top edge at y (in AdUtility units); false when not loaded.</summary>
        public bool Show(double y)
        {
            if (!m_Loaded || !Live) return false;
            bool onScreen = y < Utility.AdUtility.height();
            Debug.Log("FAN: banner " + PlacementId + " (" + m_Size + ") placed at " + y + (onScreen ? string.Empty : " (off screen)"));
            if (onScreen && !m_ImpressionLogged)
            {
                m_ImpressionLogged = true;
                if (AdViewWillLogImpression != null) AdViewWillLogImpression();
            }
            return true;
        }
    }
}

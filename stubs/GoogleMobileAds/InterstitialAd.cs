// Stand-in for a Google Mobile Ads interstitial (GoogleMobileAds.Api.InterstitialAd): loads one frame after LoadAd; a shown ad opens and closes on the next frame.
using System;
using StubServices;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class InterstitialAd
    {
        private readonly string m_AdUnitId;
        private bool m_Loaded;
        private bool m_Destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public InterstitialAd(string adUnitId)
        {
            m_AdUnitId = adUnitId;
        }

        /// <summary>
        /// Always succeeds, so OnAdFailedToLoad is never raised, and OnAdLeavingApplication is
        /// never raised anywhere here. Unlike the real one-time-use interstitial, this object can
        /// call LoadAd again after Show.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            ServiceRunner.NextFrame(() =>
            {
                if (m_Destroyed) return;
                m_Loaded = true;
                Debug.Log("Admob: interstitial " + m_AdUnitId + " loaded");
                if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
            });
        }

        public bool IsLoaded()
        {
            return m_Loaded;
        }

        /// <summary>Uses up the loaded ad; on the next frame it opens and closes.</summary>
        public void Show()
        {
            if (!m_Loaded || m_Destroyed)
            {
                Debug.Log("Admob: interstitial " + m_AdUnitId + " not loaded, nothing shown");
                return;
            }
            m_Loaded = false;
            ServiceRunner.NextFrame(() =>
            {
                Debug.Log("Admob: interstitial " + m_AdUnitId + " shown to its end");
                if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
            });
            ServiceRunner.NextFrame(() => { if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty); });
        }

        public void Destroy()
        {
            m_Destroyed = true;
            m_Loaded = false;
        }
    }
}

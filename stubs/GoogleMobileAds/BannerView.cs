// Stand-in for a Google Mobile Ads banner (GoogleMobileAds.Api.BannerView): loads one frame after LoadAd; Show and Hide print a line.
using System;
using StubServices;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class BannerView
    {
        private readonly string m_AdUnitId;
        private readonly AdSize m_Size;
        private readonly AdPosition m_Position;
        private bool m_Destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            m_AdUnitId = adUnitId;
            m_Size = adSize;
            m_Position = position;
        }

        /// <summary>
        /// Always succeeds, so OnAdFailedToLoad is never raised. The real banner also shows by
        /// itself once loaded; here it is only shown when Show is called.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            ServiceRunner.NextFrame(() =>
            {
                if (m_Destroyed) return;
                Debug.Log("Admob: banner " + m_AdUnitId + " loaded");
                if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
            });
        }

        public void Show()
        {
            Debug.Log("Admob: banner " + m_AdUnitId + " shown (" + m_Size + ", " + m_Position + ")");
        }

        public void Hide()
        {
            Debug.Log("Admob: banner " + m_AdUnitId + " hidden");
        }

        public void Destroy()
        {
            m_Destroyed = true;
            Debug.Log("Admob: banner " + m_AdUnitId + " destroyed");
        }
    }
}

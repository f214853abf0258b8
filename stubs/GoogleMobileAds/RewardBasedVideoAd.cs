// Stand-in for the Google Mobile Ads rewarded video (GoogleMobileAds.Api.RewardBasedVideoAd): loads one frame after LoadAd; a shown video opens, starts, rewards and closes on the next frame.
using System;
using StubServices;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class RewardBasedVideoAd
    {
        private static readonly PerSession<RewardBasedVideoAd> s_Instance = new PerSession<RewardBasedVideoAd>(() => new RewardBasedVideoAd());

        private string m_LoadedAdUnitId;

        private RewardBasedVideoAd()
        {
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        /// <summary>The one shared video of the app (a fresh one after an engine reset).</summary>
        public static RewardBasedVideoAd Instance
        {
            get { return s_Instance.Value; }
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            ServiceRunner.NextFrame(() =>
            {
                m_LoadedAdUnitId = adUnitId;
                Debug.Log("Admob: rewarded video " + adUnitId + " loaded");
                if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
            });
        }

        public bool IsLoaded()
        {
            return m_LoadedAdUnitId != null;
        }

        /// <summary>Uses up the loaded video; on the next frame it opens, starts, rewards and closes.</summary>
        public void Show()
        {
            string adUnitId = m_LoadedAdUnitId;
            if (adUnitId == null)
            {
                Debug.Log("Admob: rewarded video not loaded, nothing shown");
                return;
            }
            m_LoadedAdUnitId = null;
            // Each event is its own step of the next frame, so a failing handler does not stop the rest.
            ServiceRunner.NextFrame(() =>
            {
                Debug.Log("Admob: rewarded video " + adUnitId + " watched to its end, rewarded");
                if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
            });
            ServiceRunner.NextFrame(() => { if (OnAdStarted != null) OnAdStarted(this, EventArgs.Empty); });
            ServiceRunner.NextFrame(() => { if (OnAdRewarded != null) OnAdRewarded(this, new Reward { Type = "reward", Amount = 1 }); });
            ServiceRunner.NextFrame(() => { if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty); });
        }
    }
}

// Stand-in for what Audience Network's ads share: registration, loading one frame after LoadAd, showing to the end, disposal.
using System;
using StubServices;
using UnityEngine;

namespace AudienceNetwork
{
    public abstract class FanAd
    {
        private readonly string m_Kind;
        private GameObject m_Registered;
        private bool m_Disposed;
        protected bool m_Loaded;

        protected FanAd(string kind, string placementId)
        {
            m_Kind = kind;
            PlacementId = placementId;
        }

        public string PlacementId { get; private set; }

        /// <summary>Callbacks are delivered only while this object lives.</summary>
        public void Register(GameObject gameObject)
        {
            m_Registered = gameObject;
        }

        /// <summary>Not disposed, and the registered object (if any) not destroyed.</summary>
        protected bool Live
        {
            get { return !m_Disposed && (ReferenceEquals(m_Registered, null) || m_Registered != null); }
        }

        protected void Load(Action onLoaded)
        {
            ServiceRunner.NextFrame(() =>
            {
                if (!Live) return;
                m_Loaded = true;
                Debug.Log("FAN: " + m_Kind + " " + PlacementId + " loaded");
                if (onLoaded != null) onLoaded();
            });
        }

        /// <summary>Uses up the loaded ad: on the next frame it runs to its end, then closes; false when none is loaded.</summary>
        protected bool ShowToEnd(string end, Action onEnd, Action onClose)
        {
            if (!m_Loaded || m_Disposed)
            {
                Debug.Log("FAN: " + m_Kind + " " + PlacementId + " not loaded, nothing shown");
                return false;
            }
            m_Loaded = false;
            ServiceRunner.NextFrame(() =>
            {
                if (!Live) return;
                Debug.Log("FAN: " + m_Kind + " " + PlacementId + " " + end);
                if (onEnd != null) onEnd();
            });
            ServiceRunner.NextFrame(() =>
            {
                if (Live && onClose != null) onClose();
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

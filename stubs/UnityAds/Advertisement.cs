// Stand-in for Unity Ads (UnityEngine.Advertisements): every placement is ready one frame after Initialize; a shown ad runs to its end and reports Finished.
using System;
using StubServices;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        private sealed class State
        {
            public string gameId;
            public bool initialized;
        }

        private static readonly PerSession<State> s_State = new PerSession<State>(() => new State());

        /// <summary>Completes on the next frame; from then on every placement is ready.</summary>
        public static void Initialize(string gameId)
        {
            State state = s_State.Value;
            if (state.gameId != null) return;
            state.gameId = gameId;
            ServiceRunner.NextFrame(() =>
            {
                state.initialized = true;
                Debug.Log("Unity Ads: initialized " + gameId + ", placements ready");
            });
        }

        public static bool IsReady(string placementId)
        {
            return s_State.Value.initialized;
        }

        /// <summary>On the next frame the ad runs to its end and the callback gets Finished (Failed when not ready).</summary>
        public static void Show(string placementId, ShowOptions showOptions)
        {
            bool ready = IsReady(placementId);
            ServiceRunner.NextFrame(() =>
            {
                Debug.Log("Unity Ads: " + placementId + (ready ? " shown to its end" : " not ready, nothing shown"));
                if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(ready ? ShowResult.Finished : ShowResult.Failed);
            });
        }
    }
}

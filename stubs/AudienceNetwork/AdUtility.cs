// Stand-in for Audience Network's shared types (AudienceNetwork AdSize, the bridge callback delegates, AudienceNetwork.Utility.AdUtility).
using UnityEngine;

namespace AudienceNetwork
{
    public enum AdSize
    {
        BANNER_HEIGHT_50
    }

    public delegate void FBAdViewBridgeCallback();

    public delegate void FBAdViewBridgeErrorCallback(string error);

    public delegate void FBInterstitialAdBridgeCallback();

    public delegate void FBInterstitialAdBridgeErrorCallback(string error);

    public delegate void FBRewardedVideoAdBridgeCallback();

    public delegate void FBRewardedVideoAdBridgeErrorCallback(string error);
}

namespace AudienceNetwork.Utility
{
    public static class AdUtility
    {
        private const double Density = 3.0;

        /// <summary>The screen width in density-independent units (360 on a 1080 pixel wide screen).</summary>
        public static double width()
        {
            return Screen.width / Density;
        }

        /// <summary>The screen height in density-independent units (640 on a 1920 pixel high screen).</summary>
        public static double height()
        {
            return Screen.height / Density;
        }
    }
}

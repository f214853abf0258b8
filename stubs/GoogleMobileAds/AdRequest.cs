// Stand-in for Google Mobile Ads requests and shapes (GoogleMobileAds.Api AdRequest, AdSize, AdPosition, AdFailedToLoadEventArgs, Reward).
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        private AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    /// <summary>
    /// Unlike the real AdSize, this one offers only Banner and no public width-and-height
    /// constructor.
    /// </summary>
    public class AdSize
    {
        private readonly string m_Name;

        private AdSize(string name)
        {
            m_Name = name;
        }

        public static readonly AdSize Banner = new AdSize("Banner");

        public override string ToString()
        {
            return m_Name;
        }
    }

    public enum AdPosition
    {
        Bottom
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }
}

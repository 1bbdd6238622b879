// Stand-ins for Unity Ads (UnityEngine.Advertisements), Unity Analytics (UnityEngine.Analytics) and
// Google Mobile Ads (GoogleMobileAds.Api). No ad network or analytics service is reached: each prints one
// line for what a player would see or what would be sent, and a load completes at once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        internal static bool initialized;

        public static void Initialize(string gameId, bool testMode)
        {
            initialized = true;
            Console.WriteLine($"Unity Ads: initialised for game {gameId}{(testMode ? " in test mode" : "")}");
        }

        /// <summary>A video loads as soon as the ads are initialised.</summary>
        public static bool IsReady() => initialized;

        public static void Show() => Console.WriteLine("Unity Ads: video ad shown");
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class AnalyticsEvent
    {
        /// <summary>
        /// Unity Analytics sends the event to its service and can return results other than Ok;
        /// this stub only prints it and returns Ok.
        /// </summary>
        public static AnalyticsResult Custom(string customEventName, IDictionary<string, object> eventData)
        {
            Console.WriteLine($"Analytics: {customEventName} " + string.Join(", ", eventData.Select(p => $"{p.Key}={p.Value}")));
            return AnalyticsResult.Ok;
        }
    }
}

#pragma warning disable CS0067 // events that the scripts subscribe and no user of this stand-in raises
namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) => Console.WriteLine($"AdMob: initialised for app {appId}");
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize("320x50 banner"), MediumRectangle = new AdSize("300x250 medium rectangle");
        readonly string name;
        AdSize(string name) => this.name = name;
        public override string ToString() => name;
    }

    public enum AdPosition { TopLeft, BottomLeft }

    /// <summary>A banner shows as soon as it loads, until Hide or Destroy.</summary>
    public class BannerView
    {
        readonly string description;
        bool shown, destroyed;
        public event EventHandler<EventArgs> OnAdLoaded, OnAdLeavingApplication;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) => description = $"{adSize} {adUnitId} at {position}";

        /// <summary>
        /// AdMob loads a banner over the network and raises OnAdLoaded later; here the banner shows
        /// and OnAdLoaded runs at once, inside this call.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            Show();
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Show() => SetShown(true);
        public void Hide() => SetShown(false);

        public void Destroy()
        {
            if (!destroyed)
            {
                destroyed = true;
                Console.WriteLine($"AdMob: {description} destroyed");
            }
        }

        void SetShown(bool value)
        {
            if (!destroyed && shown != value)
            {
                shown = value;
                Console.WriteLine($"AdMob: {description} {(value ? "shown" : "hidden")}");
            }
        }
    }

    /// <summary>An interstitial stays loaded until it is shown.</summary>
    public class InterstitialAd
    {
        readonly string adUnitId;
        bool loaded;
        public event EventHandler<EventArgs> OnAdLoaded, OnAdClosed, OnAdLeavingApplication;

        public InterstitialAd(string adUnitId) => this.adUnitId = adUnitId;

        public void LoadAd(AdRequest request)
        {
            loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded() => loaded;

        /// <summary>
        /// AdMob raises OnAdClosed when the player closes the ad; this stub never does.
        /// </summary>
        public void Show()
        {
            if (loaded)
            {
                loaded = false;
                Console.WriteLine($"AdMob: interstitial {adUnitId} shown");
            }
        }
    }
}

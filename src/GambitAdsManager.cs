/*
 * Wraps AdMob banners and interstitials plus Unity Ads behind one object that survives scene
 * loads. Start initializes only when the device reports a network; InitializeAds starts Unity Ads
 * and MobileAds, then requests a small top banner, a bottom medium rectangle kept hidden, and an
 * interstitial. The public show, hide and destroy methods are gated on the remove_ads preference
 * being 0, and most also on connectivity and CheckInitialization, which retries initialization
 * whenever it has not yet succeeded. Load callbacks set bannerOnce and bannerOnce2, which the
 * banner show and hide calls wait for. Most SDK calls sit in catches that discard exceptions, so a
 * failure only leaves an ad unshown.
 */
using System;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;

public class GambitAdsManager : MonoBehaviour {

    /// <summary>
    /// Points at the single persisted manager that other scripts call into.
    /// </summary>
    public static GambitAdsManager Instance;

    public string admob_AppID;
    public string admob_InterID;
    public string admob_BannerID;

    public string admob_LargeBannerID;
    public string unityID;
    /// <summary>
    /// Result of the last reachability check; IsInternetConnection rewrites it on each call.
    /// </summary>
    private bool isInternetAvailable;
    /// <summary>
    /// True only after InitializeAds ran to its end without an exception.
    /// </summary>
    private bool isAdsInitialized;
    /// <summary>
    /// Set by the first load callback of the small and large banner; the matching show and hide
    /// calls do nothing until then.
    /// </summary>
    private bool bannerOnce, bannerOnce2;

    public BannerView smallBannerView, largeBannerView;
    public InterstitialAd interstitial;


    public bool unityTestAds;

    void Awake()
    {
        // A second copy, for example from a reloaded scene, destroys its own GameObject so that
        // only one manager holds the SDK objects.
        if (Instance != null)
            Destroy(this.gameObject);
        else
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
    }

    void Start()
    {
        bannerOnce = false;
        bannerOnce2 = false;
        // With no network at start nothing is requested; later show calls retry initialization
        // through CheckInitialization.
        if (IsInternetConnection())
        {
            InitializeAds();
        }
        else
        {
            isAdsInitialized = false;
        }
    }

    /// <summary>
    /// Returns true only if already initialized; otherwise it runs InitializeAds and still returns
    /// false, so the ad behind that call is skipped and only a later call can go ahead.
    /// </summary>
    public bool CheckInitialization()
    {
        if (isAdsInitialized)
        {
            isAdsInitialized = true;
            return isAdsInitialized;
        }
        else
        {
            isAdsInitialized = false;
            InitializeAds();
            return false;
        }
    }

    public bool IsInternetConnection()
    {
        // Either a carrier or a local network counts as online; reachability only says a route
        // exists, not that the ad servers answer.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            isInternetAvailable = false;
        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            isInternetAvailable = true;
        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            isInternetAvailable = true;
        }

        return isInternetAvailable;
    }

    //Initialiazing MobileAds
    public void InitializeAds()
    {
        // Each Request method catches its own exceptions, so only a throw from InitUnityAds or
        // MobileAds.Initialize leaves isAdsInitialized false.
        try
        {
            InitUnityAds();
            MobileAds.Initialize(admob_AppID);
            RequestBanner();
            RequestLargeBanner();

            RequestInterstitial();
            isAdsInitialized = true;
        }
        catch (Exception)
        {
        }
    }

    // Returns a default ad request.
    private AdRequest CreateAdRequest()
    {
        return new AdRequest.Builder().Build();
    }

    private void RequestBanner()
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, so ads are requested until remove_ads is
        // stored with a non-zero value.
        if (PlayerPrefs.GetInt("remove_ads") == 0)
        {
            try
            {
                if (smallBannerView != null)
                {
                    smallBannerView.Destroy();
                }

                if (smallBannerView == null)
                {
                    // Create a 320x50 banner at the top of the screen.
                    smallBannerView = new BannerView(admob_BannerID, AdSize.Banner, AdPosition.TopLeft);
                    smallBannerView.OnAdLoaded += HandleAdLoaded;
                    smallBannerView.OnAdLeavingApplication += HandleAdLeftApplication;
                    // Load a banner ad.
                    smallBannerView.LoadAd(CreateAdRequest());
                }
            }
            catch (Exception)
            {
            }
        }
    }

    private void RequestLargeBanner()
    {
        if (PlayerPrefs.GetInt("remove_ads") == 0)
        {
            try
            {
                if (largeBannerView != null)
                {
                    largeBannerView.Destroy();
                }
                if (largeBannerView == null)
                {
                    largeBannerView = new BannerView(admob_LargeBannerID,
                                                        AdSize.MediumRectangle, AdPosition.BottomLeft);
                    // Called when an ad request has successfully loaded.
                    largeBannerView.OnAdLoaded += HandleLargeBannerAdLoaded;
                    // Called when the user should be taken out of the application.
                    largeBannerView.OnAdLeavingApplication += HandleLargeBannerAdLeftApplication;
                    // Load a banner ad.
                    largeBannerView.LoadAd(CreateAdRequest());
                    // Hidden right after the load request so the medium rectangle stays off screen
                    // until ShowLargeAdmobBanner is called.
                    largeBannerView.Hide();

                }
            }
            catch (Exception)
            {
            }
        }
    }

    //==============================================================================================

    public void ShowSmallAdmobBanner() //------------------------------------------------ Admob Banner
    {
        if (PlayerPrefs.GetInt("remove_ads") == 0)
        {
            if (IsInternetConnection())
            {
                // On the first call after a failed start this retries initialization and returns
                // false, so the banner can appear only on a later call, once its load callback has
                // fired.
                if (CheckInitialization())
                {
                    try
                    {
                        if (bannerOnce == true)
                        {
                            smallBannerView.Show();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }

    public void HideSmallAdmobBanner() //------------------------------------------------ Admob Banner
    {
        if (PlayerPrefs.GetInt("remove_ads") == 0)
        {
            try
            {
                // Unlike the show path, the loaded flag is checked before CheckInitialization, so
                // hiding before any banner has loaded never starts an initialization retry.
                if (bannerOnce == true)
                {
                    if (CheckInitialization())
                    {
                        smallBannerView.Hide();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public void ShowLargeAdmobBanner() //---------------------------------------------- Admob Banner
    {
        if (PlayerPrefs.GetInt("remove_ads") == 0)
        {
            if (IsInternetConnection())
            {
                if (CheckInitialization())
                {
                    try
                    {
                        if (bannerOnce2 == true)
                        {
                            largeBannerView.Show();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }

    //----------------------------------------------------------------------- Admob Banner
    public void HideLargeAdmobBanner()
    {
        if (PlayerPrefs.GetInt("remove_ads") == 0)
        {
            try
            {
                if (bannerOnce2 == true)
                {
                    if (CheckInitialization())
                    {
                        largeBannerView.Hide();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public void DestroySmallBanner()
    {
        if (PlayerPrefs.GetInt("remove_ads") == 0)
        {
            try
            {
                if (CheckInitialization())
                {
                    smallBannerView.Destroy();
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public void DestroyLargeBanner()
    {
        if (PlayerPrefs.GetInt("remove_ads") == 0)
        {
            try
            {
                if (CheckInitialization())
                {
                    largeBannerView.Destroy();
                }
            }
            catch (Exception)
            {
            }
        }
    }

    private void RequestInterstitial()
    {
        if (PlayerPrefs.GetInt("remove_ads") == 0)
        {
            try
            {
                // Initialize an InterstitialAd.
                interstitial = new InterstitialAd(admob_InterID);
                // Called when an ad request has successfully loaded.
                interstitial.OnAdLoaded += HandleInterstitialLoaded;
                // Called when the ad is closed.
                interstitial.OnAdClosed += HandleInterstitialClosed;
                interstitial.OnAdLeavingApplication += HandleInterstitialLeftApplication;
                // Load an interstitial ad.
                interstitial.LoadAd(CreateAdRequest());

            }
            catch (Exception)
            {
            }

        }
    }

    public void ShowInterstitial()
    {
        if (PlayerPrefs.GetInt("remove_ads") == 0)
        {
            if (IsInternetConnection())
            {
                if (CheckInitialization())
                {
                    try
                    {
                        // Only a loaded interstitial is shown, and the next one is requested
                        // straight after so a later call can find it loaded.
                        if (interstitial.IsLoaded())
                        {
                            interstitial.Show();
                            RequestInterstitial();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }


    public void HandleAdLoaded(object sender, EventArgs args)
    {
        bannerOnce = true;
    }

    public void HandleAdLeftApplication(object sender, EventArgs args)
    {
        // Once the user leaves the app through the banner, both handlers are detached, so later
        // loads of this view no longer reach HandleAdLoaded; bannerOnce keeps its value.
        smallBannerView.OnAdLoaded -= HandleAdLoaded;
        smallBannerView.OnAdLeavingApplication -= HandleAdLeftApplication;
    }


    public void HandleLargeBannerAdLoaded(object sender, EventArgs args)
    {
        // The first load hides the rectangle, since loading can display it; later loads leave its
        // visibility to the show and hide calls.
        if (!bannerOnce2)
        {
            largeBannerView.Hide();
        }
        bannerOnce2 = true;
    }

    public void HandleLargeBannerAdLeftApplication(object sender, EventArgs args)
    {
        largeBannerView.OnAdLoaded -= HandleLargeBannerAdLoaded;
        largeBannerView.OnAdLeavingApplication -= HandleLargeBannerAdLeftApplication;

    }


    public void HandleInterstitialLoaded(object sender, EventArgs args)
    {
    }

    public void HandleInterstitialClosed(object sender, EventArgs args)
    {
    }

    public void HandleInterstitialLeftApplication(object sender, EventArgs args)
    {
        // Detaches from this interstitial object only; the next RequestInterstitial builds a new
        // object with fresh subscriptions.
        interstitial.OnAdLoaded -= HandleInterstitialLoaded;
        interstitial.OnAdClosed -= HandleInterstitialClosed;
        interstitial.OnAdLeavingApplication -= HandleInterstitialLeftApplication;
    }


    //----------------------------------------------------------------------------------------Unity AD 
    public void InitUnityAds()
    {
        // unityTestAds is passed through as the test-mode flag.
        Advertisement.Initialize(unityID, unityTestAds);
    }

    public void ShowUnityVideo()
    {
        try
        {
            // Shows the default Unity placement when ready; this path checks only
            // Advertisement.IsReady.
            if (Advertisement.IsReady())
            {
                Advertisement.Show();
            }
        }
        catch (Exception)
        {
        }
    }

    //----------------------------------------------------------------------------------------Unity AD 

    public void UnityAdmob()
    {
        try
        {
            // Prefers Unity Ads and falls back to the AdMob interstitial; ShowInterstitial then
            // repeats the remove_ads, network and initialization checks.
            if (Advertisement.IsReady())
            {
                Advertisement.Show();
            }
            else if (interstitial.IsLoaded())
            {
                ShowInterstitial();
            }
        }
        catch (Exception)
        {
        }
    }
    //----------------------------------------------------------------------------------------Unity and Admob AdsManager

    public void AdmobUnity()
    {
        if (IsInternetConnection())
        {
            if (CheckInitialization())
            {
                try
                {
                    // The reverse order from UnityAdmob: the AdMob interstitial first, and Unity
                    // video when none is loaded.
                    if (interstitial.IsLoaded())
                    {
                        ShowInterstitial();
                    }
                    else
                    {
                        ShowUnityVideo();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

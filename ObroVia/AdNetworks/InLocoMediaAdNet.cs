/*
 * Sets up the InLocoMedia ad network on Android through an adapter library. Init calls the
 * adapter's static init with the app id, the logging flag and, in test mode only, a list of test
 * device ids. It then makes a shared banner listener and interstitial listener for FactoryData.
 * Banners are either built once and preloaded, then shown and hidden by visibility, or created and
 * destroyed per use. Each interstitial request builds a fresh interstitial with its own listener
 * and reports the outcome through one shared subject.
 */
using JetBrains.Annotations;
using System;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using UnityEngine;
namespace com.beltelor.ObroVia.AdNetworks {
  class InLocoMediaAdNet : AdNetworkProviderHelpers {
    public const AdNetwork NETWORK = AdNetwork.InLocoMedia;
    /// <summary>
    /// Takes three lambdas: init, a banner builder per banner type, and an interstitial builder.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory = 
      new AdNetworkProvider.Factory<FactoryData>(
        NETWORK, new[] { RuntimePlatform.Android },
        initData => {
          // init
          var cfg = initData.cfg;
          init(
            cfg.inLocoMedia.appId, ObroVia.adNetworkLogging.value,
            ObroVia.adNetworkTestMode.value ? new[] { 
              "TEST_DEVICE_ID_1",
              "TEST_DEVICE_ID_2",
              "TEST_DEVICE_ID_3",
            } : new string[0]
          );

          var bannerListener = new InLocoMediaBannerListener();
          var interstitialListener = new InLocoMediaInterstitialListener();

          // Banner and interstitial start as null on each showing; the hasBanner and
          // hasInterstitial wrappers turn them into an Option, so entries that need an object have
          // something to act on only after a create entry has run.
          DConsole.instance.onShow += dc => {
            var net = dc.registrarFor(NETWORK.ToString());
            InLocoMediaBanner banner = null;
            HasObjFn<InLocoMediaBanner> hasBanner = () => F.opt(banner);
            var isTopBanner = false;
            var preloadBanner = true;
            foreach (var value in DConsole.bools) {
              net.register($"top banner={value}", () => { isTopBanner = value; });
              net.register($"preload banner={value}", () => { preloadBanner = value; });
            }
            // One entry is made per banner type, but the type only labels it; position and
            // preloading come from the two console flags.
            foreach (var type in bannerTypes)
              net.register($"Create Banner {type}", () =>
                banner = new InLocoMediaBanner(isTopBanner, preloadBanner, bannerListener)
              );
            net.register("Banner Loaded?", hasBanner, a => a.isLoaded);
            net.register("Show banner", hasBanner, a => a.setVisibility(true));
            net.register("Hide banner", hasBanner, a => a.setVisibility(false));
            InLocoMediaInterstitial interstitial = null;
            HasObjFn<InLocoMediaInterstitial> hasInterstitial = () => F.opt(interstitial);
            net.register("Create interstitial", () =>
              interstitial = new InLocoMediaInterstitial(interstitialListener)
            );
            net.register("Interstitial failed?", hasInterstitial, a => a.failed);
            net.register("Interstitial ready?", hasInterstitial, a => a.ready);
            net.register("Interstitial show", hasInterstitial, a => a.show());
          };

          return createData(
            new FactoryData(cfg.inLocoMedia.preloadBanner, bannerListener, interstitialListener)
          );
        },
        (data, type) => {
          var listener = data.bannerListener;
          Fn<InLocoMediaBanner> create = () => 
            new InLocoMediaBanner(type == BannerCfg.Type.Top, data.preloadBanner, listener);
          // Logging is attached to the shared banner listener every time this builder runs, and
          // registerBannerLogging checks the flag again.
          if (ObroVia.adNetworkLogging.value) registerBannerLogging(listener);
          // With preloading, a single banner is created at once and reused. Loading, checking,
          // showing and hiding map onto that one object, and load results come from the shared
          // listener's events.
          if (data.preloadBanner) {
            var banner = create();
            return bannerFns(
              NETWORK, banner.load, () => banner.isLoaded, () => banner.setVisibility(true), () => banner.setVisibility(false),
              createCacheResult(listener)
            );
          } else {
            // Without preloading, create builds a new banner each time and the helper handles
            // destroying it.
            return bannerFnsWithoutCachingCreateAndDestroy(
              NETWORK, create
            );
          }
        },
        data => {
          var listener = data.interstitialListener;
          if (ObroVia.adNetworkLogging.value) registerInterstitialLogging(listener);

          // One subject serves every interstitial this builder makes, so results from all attempts
          // arrive on the same stream.
          var cacheResult = new Subject<IAdStatus<ShowInterstitialFn>>();
          // Run by the waterfall for each attempt. It gives a new interstitial a listener of its
          // own instead of the shared one, with logging attached.
          Action createIntertitial = () => {
            var interstitial = new InLocoMediaInterstitial(new InLocoMediaInterstitialListener());
            registerInterstitialLogging(interstitial.listener);
            // The error text is dropped; every failure is reported as the shared general failure.
            interstitial.listener.adError += _ => {
              cacheResult.push(AdStatus<ShowInterstitialFn>.Failure.generalInstance);
            };
            interstitial.listener.adReady += () => {
              // The shown, closed and clicked handlers are attached only when the show function
              // runs, just before show(). Leaving the app is reported as Clicked.
              cacheResult.push(AdStatus<ShowInterstitialFn>.GotAd.a(new ShowInterstitialFn(report => {
                interstitial.listener.adOpened += () => report(AdEvent.Shown);
                interstitial.listener.adClosed += () => report(AdEvent.Closed);
                interstitial.listener.adLeftApplication += () => report(AdEvent.Clicked);
                interstitial.show();
              })));
            };
          };
          // The waterfall gets the network, the create action and the result stream it should
          // watch after each create.
          return new InterstitialFns(AdWaterfallInit.a(NETWORK, createIntertitial, cacheResult));
        }
      );

    /// <summary>
    /// Maps adReady to Ad and adError to Fail, discarding the error text; the subject keeps
    /// emitting for every later event on the listener.
    /// </summary>
    private static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> createCacheResult(InLocoMediaBannerListener listener) {
      var cacheResult = new Subject<CacheResult>();
      listener.adReady += () => cacheResult.push(CacheResult.Ad);
      listener.adError += err => cacheResult.push(CacheResult.Fail);
      return cacheResult;
    }

    static void registerBannerLogging(InLocoMediaBannerListener listener) {
      // The early return lets callers invoke this without their own check; with logging off
      // nothing is attached.
      if (!ObroVia.adNetworkLogging.value) return;
      listener.adError += loggerAct<string>(NETWORK, $"banner  {nameof(listener.adError)}");
      listener.adLeftApplication += logger0(NETWORK, $"banner {nameof(listener.adLeftApplication)}");
      listener.adReady += logger0(NETWORK, $"banner {nameof(listener.adReady)}");
    }

    static void registerInterstitialLogging(InLocoMediaInterstitialListener listener) {
      if (!ObroVia.adNetworkLogging.value) return;
      listener.adError += loggerAct<string>(NETWORK, $"interstitial  {nameof(listener.adError)}");
      listener.adLeftApplication += logger0(NETWORK, $"interstitial {nameof(listener.adLeftApplication)}");
      listener.adReady += logger0(NETWORK, $"interstitial {nameof(listener.adReady)}");
      listener.adClosed += logger0(NETWORK, $"interstitial {nameof(listener.adClosed)}");
      listener.adOpened += logger0(NETWORK, $"interstitial {nameof(listener.adOpened)}");
    }

    /// <summary>
    /// Holds the config's preload setting and the two listeners made during init.
    /// </summary>
    private struct FactoryData {
      public readonly bool preloadBanner;
      public readonly InLocoMediaBannerListener bannerListener;
      public readonly InLocoMediaInterstitialListener interstitialListener;

      public FactoryData(
        bool preloadBanner,
        InLocoMediaBannerListener bannerListener, InLocoMediaInterstitialListener interstitialListener
      ) {
        this.preloadBanner = preloadBanner;
        this.bannerListener = bannerListener;
        this.interstitialListener = interstitialListener;
      }
    }

    /// <summary>
    /// Obtains the adapter's Media Java class and calls its static init; the using block disposes
    /// the class reference afterwards.
    /// </summary>
    private static void init(string appId, bool logging, string[] testAppIds) {
      using(var media = Droid.jc("com.beltelor.inlocomedia_unity_adapter.Media"))
        media.CallStatic("init", appId, logging, testAppIds);
    }
  }

  /// <summary>
  /// Loads one interstitial through the adapter and tracks its state in ready and failed, which the
  /// listener's adReady and adError set.
  /// </summary>
  class InLocoMediaInterstitial {
    /// <summary>
    /// Written by loadInterstitial on the Android UI thread and read by show on the caller's
    /// thread, so it is null until that UI task has run.
    /// </summary>
    volatile AndroidJavaObject interstitialAd;
    public readonly InLocoMediaInterstitialListener listener;

    public bool ready { get; private set; }
    public bool failed { get; private set; }

    public InLocoMediaInterstitial(InLocoMediaInterstitialListener listener) {
      this.listener = listener;
      // The flags are subscribed before the load is scheduled, so a callback raised during loading
      // finds them already attached.
      listener.adReady += () => ready = true;
      listener.adError += err => failed = true;
      AndroidActivity.runOnUI(loadInterstitial);
    }

    void loadInterstitial() {
      var interstitialAd = Droid.jo(
        "com.beltelor.inlocomedia_unity_adapter.Interstitial",
        listener
      );
      interstitialAd.Call("loadAd");
      // The field is set only after loadAd has been called on the new object.
      this.interstitialAd = interstitialAd;
    }

    public void show() {
      // Does nothing until adReady has set ready; a failed or still-loading interstitial is never
      // shown.
      if (ready) interstitialAd.Call("show");
    }
  }

  class InLocoMediaBanner : StandardBanner {
    public InLocoMediaBanner(bool isTopBanner, bool preloadBanner, InLocoMediaBannerListener listener) 
      : base(Droid.jo(
        "com.beltelor.inlocomedia_unity_adapter.Banner",
        isTopBanner, preloadBanner, listener
      )) { }

    /// <summary>
    /// Returns false without calling Java when no Java object is held.
    /// </summary>
    public bool isLoaded => java != null && java.c<bool>("isLoaded");
  }

  /// <summary>
  /// Each callback receives the Java ad view, which is ignored; only adError forwards a value, the
  /// error string.
  /// </summary>
  class InLocoMediaBannerListener : BaseAdListener {
    public InLocoMediaBannerListener() : 
      base("com.beltelor.inlocomedia_unity_adapter.AdViewListenerInterface") { }

    public event Action adReady;
    public event Action adLeftApplication;
    public event Act<string> adError;

    [UsedImplicitly]
    void onAdViewReady(AndroidJavaObject adView) => invoke(() => adReady);

    [UsedImplicitly]
    void onAdLeftApplication(AndroidJavaObject adView) => invoke(() => adLeftApplication);

    [UsedImplicitly]
    void onAdError(AndroidJavaObject adView, string error) => invoke(() => adError, error);
  }

  /// <summary>
  /// Like the banner listener, it ignores the Java ad argument in every callback and forwards only
  /// the error text.
  /// </summary>
  class InLocoMediaInterstitialListener : BaseAdListener {
    public InLocoMediaInterstitialListener() :
      base("com.beltelor.inlocomedia_unity_adapter.InterstitialListenerInterface") { }

    public event Action adReady;
    public event Action adOpened;
    public event Action adClosed;
    public event Action adLeftApplication;
    public event Act<string> adError;

    [UsedImplicitly]
    void onAdReady(AndroidJavaObject ad) => invoke(() => adReady);

    [UsedImplicitly]
    void onAdError(AndroidJavaObject ad, string error) => invoke(() => adError, error);

    [UsedImplicitly]
    void onAdOpened(AndroidJavaObject ad) => invoke(() => adOpened);

    [UsedImplicitly]
    void onAdClosed(AndroidJavaObject ad) => invoke(() => adClosed);

    [UsedImplicitly]
    void onAdLeftApplication(AndroidJavaObject ad) => invoke(() => adLeftApplication);
  }
}

/*
 * Connects the Inneractive ad SDK to the ad-network provider on Android through a static Java
 * bridge. The factory's init function sets up logging, calls the bridge's init, creates one banner
 * listener and one interstitial listener, and packs them with config and targeting into
 * FactoryData, which every later banner or interstitial creation reuses. The listener classes turn
 * Java callbacks into C# events. createCacheResults turns load and failure events into a stream of
 * cache results. Banner and interstitial wrappers build their Java objects through static bridge
 * methods, and banner expand and collapse events switch a reactive flag that disables UI input.
 */
using System;
using com.beltelor.LORVARELLib;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.Configuration;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  class InneractiveAdNet : AdNetworkProviderHelpers {
    public const AdNetwork NETWORK = AdNetwork.Inneractive;

    /// <summary>
    /// Bundle passed to every creation function. Because the listeners live here, all banners built
    /// from one FactoryData report through the same banner listener, and all interstitials through
    /// the same interstitial listener.
    /// </summary>
    struct FactoryData {
      public readonly InneractiveBannerAdListener bannerListener;
      public readonly InneractiveInterstitialAdListener interstitialListener;
      public readonly InneractiveCfg cfg;
      public readonly Option<Age> age;
      public readonly Option<Gender> gender;

      public FactoryData(
        InneractiveBannerAdListener bannerListener, InneractiveInterstitialAdListener interstitialListener,
        InneractiveCfg cfg, Option<Age> age, Option<Gender> gender
      ) {
        this.bannerListener = bannerListener;
        this.interstitialListener = interstitialListener;
        this.cfg = cfg;
        this.age = age;
        this.gender = gender;
      }
    }

    /// <summary>
    /// The arguments are the network, the supported platforms (Android only), the init function,
    /// the banner creation functions and the interstitial creation function.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory = 
      new AdNetworkProvider.Factory<FactoryData>(
        AdNetwork.Inneractive, new [] { RuntimePlatform.Android },
        initData => {
          var cfg = initData.cfg;
          var inneractiveCfg = cfg.inneractive;
          var age = initData.deps.targetingData.age;
          var gender = initData.deps.targetingData.gender;

          // The logging flag is read once during init. Turning it on later does not change the log
          // level and does not attach the debug listeners.
          if (ObroVia.adNetworkLogging.value) {
            InneractiveBridge.setLogLevel(AndroidLogLevel.VERBOSE);
          }

          InneractiveBridge.init();

          var bannerListener = new InneractiveBannerAdListener();
          var interstitialListener = new InneractiveInterstitialAdListener();

          if (ObroVia.adNetworkLogging.value) {
            setupDebugListeners(bannerListener);
            setupDebugListeners(interstitialListener);
          }

          var data = new FactoryData(
            bannerListener, interstitialListener, inneractiveCfg, age, gender
          );

          // Console entries are registered again each time the console is shown. isTopBanner and
          // preloadBanner are new locals on every showing, so they start at false and true each
          // time, and the closures below capture them.
          DConsole.instance.onShow += dc => {
            var registrar = dc.registrarFor(NETWORK.ToString());
            // One entry per log level and one per value in DConsole.bools. Each entry calls the
            // bridge directly when chosen.
            foreach (var level in AndroidLogLevels.levels) 
              registrar.register($"log level={level}", () => InneractiveBridge.setLogLevel(level));
            foreach (var b in DConsole.bools) 
              registrar.register($"video test mode={b}", () => InneractiveBridge.setVideoTestMode(b));
            // Banner
            var isTopBanner = false;
            var preloadBanner = true;
            foreach (var b in DConsole.bools) {
              registrar.register($"top banner={b}", () => isTopBanner = b);
              registrar.register($"preload banner={b}", () => preloadBanner = b);
            }
            // The lambda reads isTopBanner and preloadBanner when the entry is used, so the most
            // recently toggled values apply rather than the values at registration.
            registrar.registerBannerDConsole(
              "banner", () => createBanner(data, isTopBanner, preloadBanner)
            );
            registrar.registerInterstitialDConsole(
              "interstitial", () => createInterstitial(data)
            );
          };

          // Expanded sets this flag to true and collapsed sets it back to false. The second flag
          // given to AdNetworkSignals is a fresh ref that starts at false.
          var disableUiInput = RxRef.a(false);

          // Disable ui input
          bannerListener.onExpanded += () => disableUiInput.value = true;
          bannerListener.onCollapsed += () => disableUiInput.value = false;

          var signals = new AdNetworkSignals(disableUiInput, RxRef.a(false));
          return createData(data, signals);
        },
        new AdNetworkProvider.Factory<FactoryData>.CreateBannerFns(
          (data, type) => bannerFnsWithPreloading(
            NETWORK, () => createBanner(data, type == BannerCfg.Type.Top, data.cfg.preloadBanner),
            () => createCacheResults(data.bannerListener),
            data.cfg.preloadBanner, true
          )
        ),
        data => {
          // Creates one interstitial for this provider and destroys its Java object on app quit.
          // Show, click and dismiss events from the shared listener go into
          // SingleSubscriberAdEventListeners. The show callback subscribes the report handler
          // first and then calls show, so events raised after showing reach the report.
          var listener = data.interstitialListener;
          var interstitial = createInterstitial(data);
          ASync.onAppQuit.subscribe(_ => interstitial.destroy());
          var events = new SingleSubscriberAdEventListeners();
          listener.onShow += () => events.shown.push(F.unit);
          listener.onClick += () => events.clicked.push(F.unit);
          listener.onDismiss += () => events.closed.push(F.unit);
          return interstitialFns(
            NETWORK,
            () => interstitial.load(),
            report => { events.subscribe(report); interstitial.show(); },
            createCacheResults(listener)
          );
        }
      );

    /// <summary>
    /// Attaches log handlers to the events shared by both ad kinds. Each message starts with the
    /// given prefix and the event's name.
    /// </summary>
    static void setupBaseDebugListeners(
      string prefix, InneractiveBaseAdListener listener
    ) {
      listener.onLoaded += logger0(NETWORK, $"{prefix} {nameof(InneractiveBaseAdListener.onLoaded)}");
      listener.onClick += logger0(NETWORK, $"{prefix} {nameof(InneractiveBaseAdListener.onClick)}");
      listener.onAdWillOpenExternalApp += logger0(NETWORK, $"{prefix} {nameof(InneractiveBaseAdListener.onAdWillOpenExternalApp)}");
      listener.onInternalBrowserDismissed += logger0(NETWORK, $"{prefix} {nameof(InneractiveBaseAdListener.onInternalBrowserDismissed)}");
      // Failures are logged together with their error code.
      listener.onFailure += loggerAct<InneractiveBridge.ErrorCode>(
        NETWORK, $"{prefix} {nameof(InneractiveBaseAdListener.onFailure)}"
      );
    }

    static void setupDebugListeners(InneractiveBannerAdListener listener) {
      setupBaseDebugListeners("banner", listener);
      listener.onCollapsed += logger0(NETWORK, $"banner {nameof(InneractiveBannerAdListener.onCollapsed)}");
      listener.onExpanded += logger0(NETWORK, $"banner {nameof(InneractiveBannerAdListener.onExpanded)}");
      listener.onResized += logger0(NETWORK, $"banner {nameof(InneractiveBannerAdListener.onResized)}");
    }

    static void setupDebugListeners(InneractiveInterstitialAdListener listener) {
      setupBaseDebugListeners("interstitial", listener);
      listener.onShow += logger0(NETWORK, $"interstitial {nameof(InneractiveInterstitialAdListener.onShow)}");
      listener.onDismiss += logger0(NETWORK, $"interstitial {nameof(InneractiveInterstitialAdListener.onDismiss)}");
      listener.onVideoCompleted += logger0(NETWORK, $"interstitial {nameof(InneractiveInterstitialAdListener.onVideoCompleted)}");
    }

    /// <summary>
    /// Each call creates a new Subject and adds two handlers to the listener. A load pushes Ad. A
    /// failure with NO_FILL pushes NoFill. Every other code pushes Fail, so failed(5), which is
    /// CONNECTION_TIMEOUT, becomes Fail.
    /// </summary>
    static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> createCacheResults(InneractiveBaseAdListener listener) {
      var sub = new Subject<CacheResult>();
      listener.onLoaded += () => sub.push(CacheResult.Ad);
      listener.onFailure += error => sub.push(
        error == InneractiveBridge.ErrorCode.NO_FILL ? CacheResult.NoFill : CacheResult.Fail
      );
      return sub;
    }

    /// <summary>
    /// Zip code is always None here. preloadBanner is passed in as an argument instead of read from
    /// config, so the debug console can override data.cfg.preloadBanner.
    /// </summary>
    static InneractiveBanner createBanner(
      FactoryData data, bool isTopBanner, bool preloadBanner
    ) =>
      new InneractiveBanner(
        data.cfg.bannerAppId, isTopBanner, data.bannerListener, 
        data.cfg.bannerRefreshInterval, 
        data.age, data.gender, Option<string>.None, data.cfg.keywords, 
        preloadBanner
      );

    /// <summary>
    /// Orientation comes from LORVARELSettings.portrait, and the skip mode is taken from config.
    /// </summary>
    static InneractiveInterstitial createInterstitial(
      FactoryData data
    ) => 
      new InneractiveInterstitial(
        data.cfg.interstitialAppId, 
        data.age, data.gender, Option<string>.None, data.cfg.keywords, 
        data.interstitialListener, LORVARELSettings.portrait,
        data.cfg.skipMode
      );
  }

  /// <summary>
  /// Thin wrapper over static methods of the Java bridge class. Each method calls the Java static
  /// method of the same name through nameof.
  /// </summary>
  public static class InneractiveBridge {
    public enum ErrorCode {
      NO_FILL = 0,
      SERVER_INTERNAL_ERROR = 1,
      SERVER_INVALID_RESPONSE = 2,
      SDK_INTERNAL_ERROR = 3,
      CANCELLED = 4,
      CONNECTION_TIMEOUT = 5,
      CONNECTION_ERROR = 6,
      UNKNOWN_APP_ID = 7,
      INVALID_INPUT = 8,
      ERROR_CODE_NATIVE_VIDEO_NOT_SUPPORTED = 9,
      NATIVE_ADS_NOT_SUPPORTED_FOR_OS = 10,
      UNSPECIFIED = 11
    }

    /// <summary>
    /// This single Java class handle is shared by the bridge methods and by the InneractiveBanner
    /// and InneractiveInterstitial constructors.
    /// </summary>
    public static readonly AndroidJavaClass klass 
      = new AndroidJavaClass("com.beltelor.inneractive.UnityBridge");

    public static void init() => 
      klass.CallStatic(nameof(init));

    /// <summary>
    /// The level is sent as its integer value.
    /// </summary>
    public static void setLogLevel(AndroidLogLevel level) =>
      klass.CallStatic(nameof(setLogLevel), (int) level);

    public static void setVideoTestMode(bool enabled) =>
      klass.CallStatic(nameof(setVideoTestMode), enabled);
  }

  /// <summary>
  /// The public lowercase methods are the callback entry points. Each one forwards to its matching
  /// event through the inherited invoke helper. Subclasses pass their Java interface name to the
  /// base constructor.
  /// </summary>
  public abstract class InneractiveBaseAdListener : BaseAdListener {
    public event Action onLoaded;
    public event Action onClick;
    public event Action onAdWillOpenExternalApp;
    public event Action onInternalBrowserDismissed;
    public event Act<InneractiveBridge.ErrorCode> onFailure;

    protected InneractiveBaseAdListener(string javaInterface) : 
      base(javaInterface) { }

    public void loaded() => invoke(() => onLoaded);

    /// <summary>
    /// The int is cast to ErrorCode without a range check. For example, 0 becomes NO_FILL, while
    /// values outside 0 to 11 pass through as unnamed enum values, which createCacheResults maps to
    /// Fail.
    /// </summary>
    public void failed(int errorCode) => invoke(() => onFailure, (InneractiveBridge.ErrorCode) errorCode);

    public void clicked() => invoke(() => onClick);

    public void adWillOpenExternalApp() => invoke(() => onAdWillOpenExternalApp);

    public void internalBrowserDismissed() => invoke(() => onInternalBrowserDismissed);
  }

  /// <summary>
  /// Adds the expand, collapse and resize events that only banners have. The factory uses expand
  /// and collapse to disable and re-enable UI input.
  /// </summary>
  public class InneractiveBannerAdListener : InneractiveBaseAdListener {
    public event Action onExpanded;
    public event Action onCollapsed;
    public event Action onResized;

    public InneractiveBannerAdListener() : 
      base("com.beltelor.inneractive.banner.IUnityAdListener") { }

    public void expanded() => invoke(() => onExpanded);

    public void collapsed() => invoke(() => onCollapsed);

    public void resized() => invoke(() => onResized);
  }

  /// <summary>
  /// Adds the show, dismiss and video-completed events that only interstitials have. Show and
  /// dismiss drive the ad event reporting in the factory.
  /// </summary>
  public class InneractiveInterstitialAdListener : InneractiveBaseAdListener {
    public event Action onShow;
    public event Action onDismiss;
    public event Action onVideoCompleted;

    public InneractiveInterstitialAdListener() : 
      base("com.beltelor.inneractive.interstitial.IUnityAdListener") { }

    public void shown() => invoke(() => onShow);

    public void dismissed() => invoke(() => onDismiss);

    public void videoCompleted() => invoke(() => onVideoCompleted);
  }

  /// <summary>
  /// Builds the Java banner through the bridge's createBanner and hands it to StandardBanner.
  /// Optional age and gender are converted with toJava, and an empty zip code or empty keywords
  /// become null.
  /// </summary>
  public class InneractiveBanner : StandardBanner {
    public InneractiveBanner(
      string appId, bool isTopBanner, InneractiveBannerAdListener listener, int refreshInterval,
      Option<Age> age, Option<Gender> gender, Option<string> zipCode, Option<string> keywords,
      bool preloadBanner
    ) : base(Droid.csjo(
      InneractiveBridge.klass, "createBanner",
      appId, isTopBanner, listener, refreshInterval, age.toJava(), gender.toJava(),
      zipCode.getOrNull(), keywords.getOrNull(), preloadBanner
    )) { }
  }

  /// <summary>
  /// Builds the Java interstitial through the bridge's createInterstitial. The skip mode is sent as
  /// its integer value.
  /// </summary>
  public class InneractiveInterstitial : StandardInterstitial {
    public InneractiveInterstitial(
      string appId, Option<Age> age, Option<Gender> gender, Option<string> zipCode, Option<string> keywords,
      InneractiveInterstitialAdListener listener, bool isPortrait,
      InneractiveInterstitialSkip.Mode skipMode
    ) : base(Droid.csjo(
      InneractiveBridge.klass, "createInterstitial", appId, age.toJava(), gender.toJava(), zipCode.getOrNull(), keywords.getOrNull(), listener, 
      isPortrait, (int) skipMode
    )) { }

    /// <summary>
    /// Calls the Java object's destroy method. The factory does this on app quit.
    /// </summary>
    public void destroy() => java.Call(nameof(destroy));
  }
}

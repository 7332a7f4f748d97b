/*
 * Sets up the Epom ad network on Android, with banners and interstitials built on Java bridge
 * classes. The factory's init step reads age, gender and the Epom config and makes one listener
 * for banners and one for interstitials. It may hook logging onto them and adds debug console
 * entries, then packs everything into FactoryData for the banner and interstitial builders.
 * Banners are created and destroyed per use, with their position taken from the banner type. The
 * interstitial builder turns the shared listener's callbacks into load results and shown/closed
 * events.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android.Ads;
using UnityEngine;
namespace com.beltelor.ObroVia.AdNetworks {
  class EpomAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// These fully qualified Java names are passed to BaseAdListener and AndroidJavaObject, so they
    /// must match the classes in the bridge library exactly.
    /// </summary>
    public const string AD_LISTENER_INTERFACE =
      "com.beltelor.epom_unity_bridge.IUnityAdListener";
    public const string BANNER_CLASS =
      "com.beltelor.epom_unity_bridge.Banner";
    public const string INTERSTITIAL_CLASS =
      "com.beltelor.epom_unity_bridge.Interstitial";

    public const AdNetwork NETWORK = AdNetwork.Epom;
    /// <summary>
    /// Takes three lambdas: a one-time init that yields FactoryData, a banner builder keyed by
    /// banner type, and an interstitial builder.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory = 
      new AdNetworkProvider.Factory<FactoryData>(
        NETWORK, new[] { RuntimePlatform.Android },
        initData => {
          var targetingData = initData.deps.targetingData;
          var gender = targetingData.gender;
          var age = targetingData.age;
          var cfg = initData.cfg.epom;
          var bannerListener = new EpomAdListener();
          var interstitialListener = new EpomAdListener();

          // Logging handlers are attached only if logging is on when init runs; switching it on
          // later adds none to these listeners.
          if (ObroVia.adNetworkLogging.value) {
            setupDebugListeners("banner", bannerListener);
            setupDebugListeners("interstitial", interstitialListener);
          }

          // Each time the console is shown, new local flags start at false. The create lambdas
          // capture those flags and read them at click time, so toggles made during one showing
          // never reach the next.
          DConsole.instance.onShow += dc => {
            var net = dc.registrarFor(AdNetwork_.name(NETWORK));
            var isChildrenDirected = false;
            var isFamilyDirected = false;
            var isTopBanner = false;
            // For every value in DConsole.bools this registers one setter entry per flag, such as
            // "top banner=True".
            foreach (var value in DConsole.bools) {
              net.register($"children directed={value}", () => isChildrenDirected = value);
              net.register($"family directed={value}", () => isFamilyDirected = value);
              net.register($"top banner={value}", () => isTopBanner = value);
            }
            // Debug banners take children-directed, family-directed and top from the console flags
            // instead of cfg, but still use cfg's placement key, server URL and refresh interval.
            registerBannerDConsole(
              net, "banner", () => new EpomBanner(
                cfg.bannerPlacementKey, cfg.adServerUrl, isTopBanner, cfg.bannerRefreshIntervalInSeconds,
                isChildrenDirected, isFamilyDirected,
                age, gender, bannerListener
              )
            );
            registerInterstitialDConsole(
              net, "interstitial", () => new EpomInterstitial(
                cfg.interstitialPlacementKey, cfg.adServerUrl, isChildrenDirected, isFamilyDirected,
                age, gender, interstitialListener
              )
            );
          };
          // Gender and age are stored as read at init, so later targeting changes do not reach ads
          // built from this data.
          return createData(new FactoryData(bannerListener, interstitialListener, cfg, gender, age));
        },
        (data, type) =>
          bannerFnsWithoutCachingCreateAndDestroy(
            NETWORK, () => new EpomBanner(
              data.cfg.bannerPlacementKey, data.cfg.adServerUrl, type == BannerCfg.Type.Top,
              data.cfg.bannerRefreshIntervalInSeconds, data.cfg.isChildrenDirected,
              data.cfg.isFamilyDirected, data.age, data.gender, data.bannerListener
            )
          ),
        // Note - interstitial listener is shared. This way debug can show proper listeners.
        data => {
          var listener = data.interstitialListener;
          var interstitial = new EpomInterstitial(
            data.cfg.interstitialPlacementKey, data.cfg.adServerUrl, 
            data.cfg.isChildrenDirected, data.cfg.isFamilyDirected,
            data.age, data.gender, listener
          );
          var interstitialLoaded = new Subject<CacheResult>();
          // The loadingAd message is ignored; the result is Ad or Fail depending on
          // interstitial.ready at the moment the callback fires.
          listener.loadingAd += _ => interstitialLoaded.push(interstitial.ready ? CacheResult.Ad : CacheResult.Fail);

          // Shown and closed come from the shared listener's showAdScreen and closeAd and are
          // pushed as unit values.
          var events = new SingleSubscriberAdEventListeners();
          listener.showAdScreen += () => events.shown.push(F.unit);
          listener.closeAd += () => events.closed.push(F.unit);

          return standardInterstitialFns(NETWORK, interstitial, interstitialLoaded, events);
        }
      );

    /// <summary>
    /// Carries init's results to both builders; the listeners here are the same instances the debug
    /// console entries use.
    /// </summary>
    private struct FactoryData {
      public readonly EpomAdListener bannerListener, interstitialListener;
      public readonly Option<Gender> gender;
      public readonly Option<Age> age;
      public readonly EpomCfg cfg;
      public FactoryData(
        EpomAdListener bannerListener, EpomAdListener interstitialListener, EpomCfg cfg,
        Option<Gender> gender, Option<Age> age
      ) {
        this.bannerListener = bannerListener;
        this.interstitialListener = interstitialListener;
        this.cfg = cfg;
        this.gender = gender;
        this.age = age;
      }
    }

    /// <summary>
    /// Logs each event under its prefix and event name, for example "banner closeAd"; loadingAd
    /// also logs its message text.
    /// </summary>
    static void setupDebugListeners(string prefix, EpomAdListener listener) {
      listener.receivedAd += logger0(NETWORK, $"{prefix} {nameof(listener.receivedAd)}");
      listener.closeAd += logger0(NETWORK, $"{prefix} {nameof(listener.closeAd)}");
      listener.failedToReceiveAd += logger0(NETWORK, $"{prefix} {nameof(listener.failedToReceiveAd)}");
      listener.showAdScreen += logger0(NETWORK, $"{prefix} {nameof(listener.showAdScreen)}");
      listener.loadingAd += msg => log(NETWORK, $"{prefix} {nameof(listener.loadingAd)}", $"message: {msg}");
    }
  }

  /// <summary>
  /// Re-raises each callback as a C# event through BaseAdListener.invoke. The on… methods are not
  /// called from C# here; the base is built with the Java listener interface name.
  /// </summary>
  public class EpomAdListener : BaseAdListener {
    public event Action receivedAd;
    public event Action failedToReceiveAd;
    public event Action showAdScreen;
    public event Action closeAd;
    public event Act<string> loadingAd;

    public EpomAdListener() : base(EpomAdNet.AD_LISTENER_INTERFACE) {}

    [UsedImplicitly]
    void onLoadingAd(string message) => invoke(() => loadingAd, message);
    
    [UsedImplicitly]
    void onFailedToReceiveAd() => invoke(() => failedToReceiveAd);

    [UsedImplicitly]
    void onShowAdScreen() => invoke(() => showAdScreen);

    [UsedImplicitly]
    void onCloseAd() => invoke(() => closeAd);

    [UsedImplicitly]
    void onReceivedAd() => invoke(() => receivedAd);
  }

  /// <summary>
  /// The argument order must match the Java Interstitial constructor; age and gender are converted
  /// with toJava before being passed.
  /// </summary>
  public class EpomInterstitial : StandardInterstitial {
    public EpomInterstitial(
      string adPlacementKey, string adServerUrl, 
      bool isChildrenDirected, bool isFamilyDirected,
      Option<Age> age, Option<Gender> gender, EpomAdListener listener
    ): base(new AndroidJavaObject(
      EpomAdNet.INTERSTITIAL_CLASS,
      adPlacementKey, adServerUrl, isChildrenDirected, isFamilyDirected, age.toJava(), gender.toJava(), listener
    )) {}
  }

  public class EpomBanner : StandardBanner {
    /// <summary>
    /// Arguments go to the Java Banner constructor in this order, with the top flag and refresh
    /// interval after the server URL.
    /// </summary>
    public EpomBanner(
      string adPlacementKey, string adServerUrl, 
      bool isTopBanner, int refreshInterval,
      bool isChildrenDirected, bool isFamilyDirected,
      Option<Age> age, Option<Gender> gender, 
      EpomAdListener listener
    ) : base(new AndroidJavaObject(
      EpomAdNet.BANNER_CLASS,
      adPlacementKey, adServerUrl, isTopBanner, refreshInterval,
      isChildrenDirected, isFamilyDirected, age.toJava(), gender.toJava(), listener
    )) { }

    /// <summary>
    /// Asks the Java banner object directly through its "ready" method.
    /// </summary>
    public bool ready() => java.Call<bool>("ready");
  }
}

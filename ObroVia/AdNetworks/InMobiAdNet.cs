/*
 * Builds the InMobi provider factory for Android. The init function sets up the SDK with log
 * level, targeting data and account id. It creates one listener each for banner, interstitial and
 * rewarded ads and packs them with the config into FactoryData. The per-format functions take that
 * FactoryData and attach handlers to the matching listener: load success and failure become
 * CacheResult streams, and display callbacks become events or a future. Debug console entries
 * build extra ads on the same listeners, so every handler attached to a listener sees all ads that
 * share it.
 */
using System;
using System.Collections.Immutable;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  internal class InMobiAdNet : AdNetworkProviderHelpers {
    public const AdNetwork NETWORK = AdNetwork.InMobi;

    /// <summary>
    /// The arguments are the network, its supported platforms, the init function, the banner
    /// functions, the interstitial function, the rewarded function and a final null.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory = new AdNetworkProvider.Factory<FactoryData>(
      AdNetwork.InMobi, new[] { RuntimePlatform.Android },
      initData => {
        var cfg = initData.cfg.inMobi;
        var targetingData = initData.deps.targetingData;

        if (Log.isDebug) InMobiBridge.setLogLevel(InMobiBridge.LogLevel.DEBUG);

        // Each call is made once for each value the targeting data holds; with no value nothing is
        // sent to the SDK.
        foreach (var age in targetingData.age) InMobiBridge.setAge(age);
        foreach (var gender in targetingData.gender) InMobiBridge.setGender(gender);

        InMobiBridge.init(cfg.accountId);

        // Each format gets its own listener so that, for example, an interstitial load failure
        // never reaches banner handlers. The debug console ads reuse these same instances.
        var bannerListener = new InMobiAdListener();
        var interstitialListener = new InMobiAdListener();
        var rewardedListener = new InMobiAdListener();

        // The logging flag is read once, here, so changing it later neither adds nor removes the
        // debug handlers.
        if (ObroVia.adNetworkLogging.value) {
          setupDebugListeners("banner", bannerListener);
          setupDebugListeners("interstitial", interstitialListener);
          setupDebugListeners("rewarded", rewardedListener);
        }

        // This handler runs each time the console is shown. Its entries are registered again and
        // the local settings below start over at their defaults.
        DConsole.instance.onShow += dc => {
          var registrar = dc.registrarFor(AdNetwork.InMobi.ToString());
          registrar.register("SDK version", () => InMobiBridge.version);
          
          // The foreach variable is fresh on each pass, so each entry's lambda sets its own level
          // rather than the last one.
          foreach (var level in new [] {
            InMobiBridge.LogLevel.NONE, InMobiBridge.LogLevel.ERROR, InMobiBridge.LogLevel.DEBUG
          }) registrar.register($"log level={level}", () => InMobiBridge.setLogLevel(level));
          
          foreach (var g in new [] { Gender.Male, Gender.Female }) {
            registrar.register($"gender={g}", () => InMobiBridge.setGender(g));
          }

          // The console entries below write these captured locals, and the banner entry reads them
          // only when it builds a banner.
          var isTopBanner = false;
          var preloadBanner = true;
          foreach (var b in DConsole.bools) {
            registrar.register($"top banner={b}", () => { isTopBanner = b; });
            registrar.register($"preload banner={b}", () => { preloadBanner = b; });
          }

          // Starts at 320 by 50. After the 728 by 90 entry is picked, the next banner built from
          // the console uses that size.
          var bannerSize = new Size(320, 50);
          foreach (var s in new [] { new Size(320, 50), new Size(300, 50), new Size(728, 90) }) {
            registrar.register($"size={s}", () => bannerSize = s);
          }

          registerBannerDConsole(registrar, "banner", () => new InMobiBanner(
            cfg.bannerPlacementId, isTopBanner, bannerSize, cfg.bannerRefreshInterval, preloadBanner, bannerListener
          ));
          registerInterstitialDConsole(registrar, "interstitial", () => new InMobiInterstitial(
            cfg.interstitialPlacementId, interstitialListener
          ));
          registerInterstitialDConsole(registrar, "rewarded", () => new InMobiInterstitial(
            cfg.rewardedPlacementId, rewardedListener
          ));
        };

        return createData(new FactoryData(bannerListener, interstitialListener, rewardedListener, cfg));
      },
      new AdNetworkProvider.Factory<FactoryData>.CreateBannerFns((data, type) => {
        // Only BannerCfg.Type.Top counts as top; every other type uses bottomBannerSize.
        var isTopBanner = type == BannerCfg.Type.Top;
        var bannerSize = isTopBanner ? data.cfg.topBannerSize : data.cfg.bottomBannerSize;
        
        Fn<IStandardBanner> createBanner = () => new InMobiBanner(
          data.cfg.bannerPlacementId,
          isTopBanner: isTopBanner, size: bannerSize, refreshInterval: data.cfg.bannerRefreshInterval,
          listener: data.bannerListener, preloadBanner: data.cfg.preloadBanner
        );
        
        return bannerFnsWithPreloading(AdNetwork.InMobi,
          () => {
            var banner = createBanner();
            if (Log.isDebug)
              Log.rdebug(
                $"Created inmobi banner [top:{isTopBanner}] [account id:{data.cfg.accountId}] " +
                $"[placementId: {data.cfg.bannerPlacementId}] [refresh interval:{data.cfg.bannerRefreshInterval}]"
              );
            return banner;
          },
          () => {
            // Each call makes a new subject whose handlers stay on the shared bannerListener, so
            // it receives load results from every banner that uses that listener.
            var bannerLoaded = new Subject<CacheResult>();
            data.bannerListener.adLoadSucceeded += () => bannerLoaded.push(CacheResult.Ad);
            // A NO_FILL status becomes CacheResult.NoFill and any other status becomes Fail.
            data.bannerListener.adLoadFailed += (status, _) => bannerLoaded.push(statusToCacheResult(status));
            return bannerLoaded;
          },
          data.cfg.preloadBanner, true
        );
      }),
      data => {
        var listener = data.interstitialListener;
        var cacheResults = createCacheResults(listener);

        var interstitial = new InMobiInterstitial(data.cfg.interstitialPlacementId, listener);
        
        // Only displayed, interaction and dismissed are forwarded; the other listener events do
        // not reach these ad events.
        var events = new SingleSubscriberAdEventListeners();
        listener.adDisplayed += () => events.shown.push(F.unit);
        listener.adInteraction += () => events.clicked.push(F.unit);
        listener.adDismissed += () => events.closed.push(F.unit);

        return standardInterstitialFns(AdNetwork.InMobi, interstitial, cacheResults, events);
      },
      data => {
        var listener = data.rewardedListener;
        var rewarded = new InMobiInterstitial(data.cfg.rewardedPlacementId, listener);
        
        var cacheResults = createCacheResults(listener);

        // Each show builds its own future. A completed reward action resolves it true, and a
        // dismiss or display failure resolves it false. Because tryComplete keeps the first
        // result, a reward followed by a dismiss gives true, while a dismiss followed by a reward
        // gives false.
        Fn<Future<bool>> showAd = () => Future<bool>.async((p, f) => {
          Action onCompleted = () => p.tryComplete(true);
          Action onDismiss = () => p.tryComplete(false);

          listener.adDismissed += onDismiss;
          listener.adDisplayFailed += onDismiss;
          listener.adRewardActionCompleted += onCompleted;


          // The handlers come off once the future completes, so later shows on the shared listener
          // cannot resolve this finished promise.
          f.onComplete(_ => {
              listener.adDismissed -= onDismiss;
              listener.adDisplayFailed -= onDismiss;
              listener.adRewardActionCompleted -= onCompleted;
          });

          // show is called only after the handlers are attached, so a callback raised while
          // showing is still caught.
          rewarded.show();
        });
        // Loading calls rewarded.load(), and readiness is read from rewarded.ready on each query.
        return rewardedFns(AdNetwork.InMobi, requestAdLoad: () => rewarded.load(), showAd: showAd,
                           cacheResult: cacheResults, isLoaded: () => rewarded.ready);
      },
      null
    );

    /// <summary>
    /// Attaches a logger to each of the listener's ten events, tagged with the format prefix and
    /// event name. For adLoadFailed the status and message are logged as well.
    /// </summary>
    static void setupDebugListeners(string prefix, InMobiAdListener listener) {
      listener.adLoadSucceeded += logger0(NETWORK, $"{prefix} {nameof(listener.adLoadSucceeded)}");
      listener.adDismissed += logger0(NETWORK, $"{prefix} {nameof(listener.adDismissed)}");
      listener.adDisplayed += logger0(NETWORK, $"{prefix} {nameof(listener.adDisplayed)}");
      listener.adInteraction += logger0(NETWORK, $"{prefix} {nameof(listener.adInteraction)}");
      listener.adLoadFailed += (status, message) =>
        log(NETWORK, $"{prefix} {nameof(listener.adLoadFailed)}", $"{status}: {message}");
      listener.adRewardActionCompleted += logger0(NETWORK, $"{prefix} {nameof(listener.adRewardActionCompleted)}");
      listener.userLeftApplication += logger0(NETWORK, $"{prefix} {nameof(listener.userLeftApplication)}");

      listener.adReceived += logger0(NETWORK, $"{prefix} {nameof(listener.adReceived)}");
      listener.adDisplayFailed += logger0(NETWORK, $"{prefix} {nameof(listener.adDisplayFailed)}");
      listener.adWillDisplay += logger0(NETWORK, $"{prefix} {nameof(listener.adWillDisplay)}");
    }

    /// <summary>
    /// Returns a new subject fed by the listener's load success and failure. Its handlers are never
    /// detached, so it lives as long as the listener.
    /// </summary>
    static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> createCacheResults(InMobiAdListener listener) {
      var onAvailabilityChange = new Subject<CacheResult>();

      listener.adLoadSucceeded += () => { onAvailabilityChange.push(CacheResult.Ad); };
      listener.adLoadFailed += (status, _) => { onAvailabilityChange.push(statusToCacheResult(status)); };

      return onAvailabilityChange;
    }

    /// <summary>
    /// For example, NETWORK_UNREACHABLE or REQUEST_TIMED_OUT map to Fail; only NO_FILL maps to
    /// NoFill.
    /// </summary>
    static CacheResult statusToCacheResult(InMobiAdListener.StatusCode status) =>
      status == InMobiAdListener.StatusCode.NO_FILL ? CacheResult.NoFill : CacheResult.Fail;

    /// <summary>
    /// Carries the three listeners and the InMobi config from the init function to the banner,
    /// interstitial and rewarded functions.
    /// </summary>
    struct FactoryData {
      public readonly InMobiAdListener bannerListener, interstitialListener, rewardedListener;
      public readonly InMobiCfg cfg;

      public FactoryData(
        InMobiAdListener bannerListener, InMobiAdListener interstitialListener, InMobiAdListener rewardedListener,
        InMobiCfg cfg
      ) {
        this.bannerListener = bannerListener;
        this.interstitialListener = interstitialListener;
        this.rewardedListener = rewardedListener;
        this.cfg = cfg;
      }
    }
  }
}

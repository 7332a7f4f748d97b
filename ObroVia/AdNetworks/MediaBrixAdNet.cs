/*
 * Registers MediaBrix as an ad network provider that runs only on Android. The init step builds
 * one shared event listener and an API wrapper. The interstitial and rewarded steps each attach
 * handlers to that listener and ignore events whose target is not their own zone. Ad readiness
 * reaches the provider as CacheResult values. Interstitial clicks, closes and shows go to the
 * report given at show time, and a rewarded show resolves to whether a reward was confirmed before
 * the ad closed.
 */
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  // From: https://mediabrix.zendesk.com/hc/en-us/articles/216262477-Unity-3d
  public class MediaBrixAdNet: AdNetworkProviderHelpers {
    public const AdNetwork NETWORK = AdNetwork.MediaBrix;
    /// <summary>
    /// Carries what the init step builds into the interstitial and rewarded steps.
    /// </summary>
    private struct FactoryData {
      public readonly MediaBrixCfg cfg;
      public readonly IMediabrixAPI api;
      public readonly MediabrixAdEventListener listener;

      public FactoryData(MediaBrixCfg cfg, IMediabrixAPI api, MediabrixAdEventListener listener) {
        this.cfg = cfg;
        this.api = api;
        this.listener = listener;
      }
    }

    public static readonly AdNetworkProvider.IFactory factory = new AdNetworkProvider.Factory<FactoryData>(
      AdNetwork.MediaBrix, new[] { RuntimePlatform.Android },
      initData => {
        var cfg = initData.cfg.mediabrix;

        var mbListener = new MediabrixEventListener();
        // The flag is read once, at init, so turning logging on later attaches no logging
        // handlers.
        if (ObroVia.adNetworkLogging.value) {
          mbListener.apiInitialized += loggerAct<string>(NETWORK, "apiInitialized");
          mbListener.adClicked += loggerAct<string>(NETWORK, "adClicked");
          mbListener.adClosed += loggerAct<string>(NETWORK, "adClosed");
          mbListener.adReady += loggerAct<string>(NETWORK, "adReady");
          mbListener.adRewardConfirmation += loggerAct<string>(NETWORK, "adRewardConfirmation");
          mbListener.adShown += loggerAct<string>(NETWORK, "adShown");
          mbListener.adUnavailable += loggerAct<string>(NETWORK, "adUnavailable");
        }

        // Wrapping the initialize result lets load and show be called before MediaBrix has
        // finished starting.
        var api = new MediabrixSyncAPI(MediabrixAPI.initialize(
          ObroVia.adNetworkTestMode.value, cfg.appId, Log.isDebug, mbListener
        ));

        // This handler runs on every show of the debug console and registers a load and a show
        // command for each of the two zones.
        DConsole.instance.onShow += dc => {
          var reg = dc.registrarFor(NETWORK.ToString());
          registerDConsole(reg, "interstitial", api, cfg.interstitialId);
          registerDConsole(reg, "rewarded", api, cfg.rewardedId);
        };

        return createData(new FactoryData(cfg, api, mbListener));
      },
      null,
      data => {
        var zone = data.cfg.interstitialId;
        var cacheResult = new Subject<CacheResult>();
        registerAdFetchListener(data.listener, zone, cacheResult);
        var events = new SingleSubscriberAdEventListeners();
        data.listener.adClicked += target => { if (zone == target) events.clicked.push(F.unit); };
        data.listener.adClosed += target => { if (zone == target) events.closed.push(F.unit); };
        data.listener.adShown += target => { if (zone == target) events.shown.push(F.unit); };
        return interstitialFns(NETWORK,
          () => data.api.load(zone),
          report => {
            // Subscribing before calling show lets events raised while the ad is showing reach
            // this report.
            events.subscribe(report);
            data.api.show(zone);
          }, cacheResult);
      },
      data => {
        var zone = data.cfg.rewardedId;
        var cacheResult = new Subject<CacheResult>();
        registerAdFetchListener(data.listener, zone, cacheResult);
        // Holds the promise of the show in progress, or None when no show is waiting for its
        // outcome.
        var showFnPromise = Option<Promise<bool>>.None;
        // A confirmation completes the show with true and clears the slot, so a close that follows
        // finds None and changes nothing. A close with no confirmation before it completes the
        // show with false.
        data.listener.adRewardConfirmation += target => {
          if (zone != target) return;
          foreach (var promise in showFnPromise) {
            promise.tryComplete(true);
            showFnPromise = Option<Promise<bool>>.None;
          }
        };
        data.listener.adClosed += target => {
          if (zone != target) return;
          foreach (var promise in showFnPromise) {
            promise.tryComplete(false);
            showFnPromise = Option<Promise<bool>>.None;
          }
        };
        System.Fn<Future<bool>> showFn = () => 
          Future<bool>.async(promise => {
            // The promise is stored before show is called, so events raised during show can
            // already complete it.
            showFnPromise = promise.some();
            data.api.show(zone);
          });
        return rewardedFns(NETWORK,
          () => data.api.load(zone), showFn, cacheResult
        );
      }
    );

    private static void registerDConsole(
      DConsoleRegistrar r, string name, IMediabrixAPI api, string zone
    ) {
      r.register($"load {name}", () => api.load(zone));
      r.register($"show {name}", () => api.show(zone));
    }

    private static void registerAdFetchListener(
      MediabrixAdEventListener listener, string zone, 
      IObserver<CacheResult> cacheResult
    ) {
      // adReady and adUnavailable for this zone become Ad and Fail on the subject that is passed
      // to interstitialFns or rewardedFns.
      listener.adReady += target => {
        if (zone != target) return;
        cacheResult.push(CacheResult.Ad);
      };
      listener.adUnavailable += target => {
        if (zone != target) return;
        cacheResult.push(CacheResult.Fail);
      };
    }
  }
}

/*
 * Helpers a network uses to turn its SDK's load, show, ready checks and load-result stream into
 * the waterfall entries its Provider hands out. Every builder ends in waterfallInit, which
 * subscribes to the network's CacheResult stream and maps each result to an ad status. It also
 * gives the waterfall a load action that reports the ad at once when the SDK says one is loaded,
 * or else asks the SDK to load. The banner builders keep the current banner in a local variable
 * shared by the closures they return, so creating, loading, showing and destroying all act on the
 * same object. The logging helpers prefix messages with the network.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Configuration;

namespace com.beltelor.ObroVia.AdNetworks {
  /// <summary>Turns what an ad SDK offers (load, show, its load results and events) into the waterfall's fns.</summary>
  public abstract class AdNetworkProviderHelpers : AdNetworkProvider {
    public static readonly IEnumerable<BannerCfg.Type> bannerTypes = EnumUtils.GetValues<BannerCfg.Type>();

    /// <summary>
    /// Setup result whose signals stay false, for networks that neither block input nor mute audio.
    /// </summary>
    public static InitResult<A> createData<A>(A data) => createData(data, AdNetworkSignals.empty);
    public static InitResult<A> createData<A>(A data, AdNetworkSignals signals) => new InitResult<A>(data, signals);

    /// <summary>
    /// isLoaded is optional; without it every waterfall load asks the SDK again.
    /// </summary>
    public static InterstitialFns interstitialFns(
      AdNetwork network, Action requestAdLoad, Act<Act<AdEvent>> showAd,
      com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cacheResult, Fn<bool> isLoaded = null
    ) => new InterstitialFns(waterfallInit(network, requestAdLoad, cacheResult, isLoaded, new ShowInterstitialFn(showAd)));

    public static RewardedFns rewardedFns(
      AdNetwork network, Action requestAdLoad, Fn<Future<bool>> showAd,
      com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cacheResult, Fn<bool> isLoaded = null
    ) => new RewardedFns(waterfallInit(network, requestAdLoad, cacheResult, isLoaded, showAd));

    /// <summary>
    /// The waterfall value is Unit, so a loaded result only tells the controller which network has
    /// a banner ready.
    /// </summary>
    public static BannerFns bannerFns(
      AdNetwork network, Action load, Fn<bool> isLoaded, Action show, Action hide,
      com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cacheResult
    ) => new BannerFns(waterfallInit(network, load, cacheResult, isLoaded, F.unit), show, hide);

    /// <summary>
    /// With isLoaded null, each waterfall load calls requestBannerLoad even when a banner is
    /// already loaded.
    /// </summary>
    public static BannerFns bannerFnsWithoutCheck(
      AdNetwork network, Action requestBannerLoad, Action showLoadedBanner, Action hideBanner,
      com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cacheResult
    ) => bannerFns(network, requestBannerLoad, null, showLoadedBanner, hideBanner, cacheResult);

    /// <summary>
    /// show and hide only toggle visibility; the same banner object is kept between them.
    /// </summary>
    public static BannerFns standardBannerFns(
      AdNetwork network, IStandardBanner banner, com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cacheResult
    ) => bannerFnsWithoutCheck(
      network, banner.load, () => banner.setVisibility(true), () => banner.setVisibility(false), cacheResult
    );

    /// <summary>
    /// The banner is made on the first load, or at once when <paramref name="preload"/>, and loaded then;
    /// with <paramref name="destroyOnHide"/> hiding it destroys it and the next load makes a new one.
    /// </summary>
    public static BannerFns bannerFnsWithPreloading(
      AdNetwork network, Fn<IStandardBanner> createBanner,
      Fn<com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult>> createCacheResults,
      bool preload, bool destroyOnHide = false
    ) {
      // banner and loaded are shared by every closure below; banner stays None until current()
      // first runs.
      var banner = Option<IStandardBanner>.None;
      var loaded = false;
      // Makes the banner lazily, so after a destroying hide the next load or show gets a fresh
      // one.
      Fn<IStandardBanner> current = () => {
        if (banner.isNone) banner = createBanner().some();
        return banner.get;
      };
      var cacheResult = createCacheResults();
      // Any result other than Ad, including Expired, clears loaded, so the waterfall's isLoaded
      // check sends the next load to the SDK.
      cacheResult.subscribe(result => loaded = result == CacheResult.Ad);
      // The subscription above is made first, so the preload's result also sets loaded.
      if (preload) current().load();
      return bannerFns(
        network, () => current().load(), () => loaded, () => current().setVisibility(true),
        () => {
          // The loop runs only when a banner exists, so hiding before any load does nothing.
          foreach (var b in banner) {
            b.setVisibility(false);
            if (destroyOnHide) {
              b.destroy();
              banner = Option<IStandardBanner>.None;
              // Cleared so the next waterfall load goes to the SDK instead of reporting the
              // destroyed banner as loaded.
              loaded = false;
            }
          }
        },
        cacheResult
      );
    }

    /// <summary>Nothing to load ahead: showing makes a banner, hiding destroys it.</summary>
    public static BannerFns bannerFnsWithoutCachingCreateAndDestroy(AdNetwork network, Fn<IStandardBanner> createBanner) {
      var banner = Option<IStandardBanner>.None;
      var cacheResult = new Subject<CacheResult>();
      Action hide = () => {
        foreach (var b in banner) b.destroy();
        banner = Option<IStandardBanner>.None;
      };
      return bannerFnsWithoutCheck(
        network, () => cacheResult.push(CacheResult.Ad),
        () => {
          // Destroys any banner still up before making a new one, so repeated shows never leave
          // two banners.
          hide();
          var b = createBanner();
          banner = b.some();
          b.load();
          b.setVisibility(true);
        },
        hide, cacheResult
      );
    }

    public static InterstitialFns standardInterstitialFns(
      AdNetwork network, IStandardInterstitial interstitial,
      com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cacheResult, SingleSubscriberAdEventListeners events = null
    ) => interstitialFns(
      network, interstitial.load,
      report => {
        // With events given, this show's report receives the SDK's shown, clicked and closed
        // events; without them report is not used.
        events?.subscribe(report);
        interstitial.show();
      },
      cacheResult, () => interstitial.ready
    );

    public static RewardedFns standardRewardedFns(
      AdNetwork network, IStandardRewarded rewarded, com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cacheResult
    ) => rewardedFns(
      network, rewarded.load,
      () => Future<bool>.async((p, f) => {
        // tryComplete keeps the first adWatched value; later raises of the event cannot complete
        // the future again.
        Action<bool> onWatched = watched => p.tryComplete(watched);
        rewarded.adWatched += onWatched;
        // Detaches the handler once the future completes, so a later ad's event cannot reach this
        // one.
        f.onComplete(_ => rewarded.adWatched -= onWatched);
        // Shown only after the handler is attached, so a result raised during show is not missed.
        rewarded.show();
      }),
      cacheResult, () => rewarded.ready
    );

    /// <summary>Load asks the SDK, unless it says the ad is loaded already; its load results become the ad's status.</summary>
    static AdWaterfallInit<A> waterfallInit<A>(
      AdNetwork network, Action requestAdLoad, com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> cacheResult,
      Fn<bool> isLoaded, A ad
    ) {
      // A separate status stream per entry; every later SDK load result, including those arriving
      // after the waterfall moved on, is pushed to it.
      var status = new Subject<IAdStatus<A>>();
      cacheResult.subscribe(result => status.push(adStatus(result, ad)));
      return AdWaterfallInit.a(network, () => {
        // A null isLoaded means no check; e.g. an entry from bannerFnsWithoutCheck always calls
        // requestAdLoad.
        if (isLoaded != null && isLoaded()) status.push(AdStatus<A>.GotAd.a(ad));
        else requestAdLoad();
      }, status);
    }

    /// <summary>
    /// NoFill and Fail both become the shared Failure instance; Expired keeps its own status.
    /// </summary>
    static IAdStatus<A> adStatus<A>(CacheResult result, A ad) {
      switch (result) {
        case CacheResult.Ad: return AdStatus<A>.GotAd.a(ad);
        case CacheResult.Expired: return new AdStatus<A>.AdExpired();
        default: return AdStatus<A>.Failure.generalInstance;
      }
    }

    protected static void registerBannerDConsole(DConsoleRegistrar r, string name, Fn<IStandardBanner> create) =>
      r.registerBannerDConsole(name, create);

    protected static void registerInterstitialDConsole(DConsoleRegistrar r, string name, Fn<IStandardInterstitial> create) =>
      r.registerInterstitialDConsole(name, create);

    /// <summary>
    /// Writes at info level with the network in brackets before the message; log adds ": " and the
    /// object.
    /// </summary>
    public static void log0(AdNetwork network, string message) => Log.info($"[{network}] {message}");
    public static void log(AdNetwork network, string message, object obj) => log0(network, $"{message}: {obj}");
    /// <summary>
    /// The logger forms return closures that can be handed straight to SDK callbacks.
    /// </summary>
    public static Action logger0(AdNetwork network, string message) => () => log0(network, message);
    public static Action<A> logger<A>(AdNetwork network, string message) => a => log(network, message, a);
    public static Act<A> loggerAct<A>(AdNetwork network, string message) => a => log(network, message, a);
  }
}

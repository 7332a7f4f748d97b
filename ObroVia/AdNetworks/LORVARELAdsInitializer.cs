/*
 * Builds the game's ad system from config: it collects every network named by the interstitial,
 * rewarded, banner or offerwall setup, runs the matching factories' SDK setup, and hands the
 * resulting providers to LORVARELAdsImpl. The implementation builds one waterfall controller per
 * ad kind from providers that exist and are enabled in that kind's config, then starts fetching:
 * rewarded always, interstitials and banners only while ads are on. Showing takes the ready ad
 * from its controller and reports the attempt to analytics, and the controller refetches on its
 * own schedule. Banner state is shared through bannerWanted and _bannerShowing, so a banner that
 * loads after showBanner is shown at once, and hideBanner cancels that.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using UnityEngine;
using Provider = com.beltelor.ObroVia.AdNetworks.AdNetworkProvider.Provider;

namespace com.beltelor.ObroVia.AdNetworks {
  public static class LORVARELAdsInitializer {
    /// <summary>
    /// Every network the game can use; waterfall order comes from the config, not from this list.
    /// The last eight entries share one factory maker, each with its own network value and config
    /// slot.
    /// </summary>
    static readonly ImmutableList<AdNetworkProvider.IFactory> factories = ImmutableList.Create(
      AmazonAdNet.factory, AppLovinAdNet.factory, EpomAdNet.factory, InLocoMediaAdNet.factory, InMobiAdNet.factory,
      InneractiveAdNet.factory, KidozAdNet.factory, MediaBrixAdNet.factory, RevMobAdNet.factory, UnityAdsAdNet.factory,
      YouAPPiAdNet.factory, YouAPPiVideoAdNet.factory,
      LoopMeAdNet.factory(AdNetwork.LoopMe1, c => c.loopMe._1), LoopMeAdNet.factory(AdNetwork.LoopMe2, c => c.loopMe._2),
      LoopMeAdNet.factory(AdNetwork.LoopMe3, c => c.loopMe._3), LoopMeAdNet.factory(AdNetwork.LoopMe4, c => c.loopMe._4),
      LoopMeAdNet.factory(AdNetwork.LoopMe5, c => c.loopMe._5), LoopMeAdNet.factory(AdNetwork.LoopMe6, c => c.loopMe._6),
      LoopMeAdNet.factory(AdNetwork.LoopMe7, c => c.loopMe._7), LoopMeAdNet.factory(AdNetwork.LoopMe8, c => c.loopMe._8)
    );

    /// <summary>Starts the networks the config names (the editor's own ads when given instead).</summary>
    public static LORVARELAds initialize(
      LORVARELConfig cfg, LORVARELAnalytics analytics, Option<ITiming> timing, ILog log, bool somethingEverPurchased,
      AdTargetingData targetingData, Option<LORVARELAds> editorLORVARELAds
    ) => editorLORVARELAds.getOrElse(() => {
      // The set removes duplicates, so a network named by several ad kinds is set up once.
      var named = cfg.interstitials.waterfallConfig.networks
        .Concat(cfg.rewarded.waterfallConfig.networks)
        .Concat(cfg.banner.waterfallConfig.networks)
        .Concat(cfg.offerwalls.entries.Select(e => e.type))
        .ToImmutableHashSet();
      var initData = new AdNetworkProvider.InitData(cfg, new AdNetworkProvider.InitDeps(targetingData));
      // Factories for unnamed networks are never run; a factory returning None for the platform
      // drops out.
      var providers = factories.Where(f => named.Contains(f.network)).SelectMany(f => {
        // When timing is given, a scope wraps each SDK setup, so its cost is measured per network.
        foreach (var t in timing) t.openScope(f.network.ToString());
        var provider = f.init(initData);
        foreach (var t in timing) t.closeScope();
        if (log.isInfo()) log.info($"Ad network {f.network}: {(provider.isSome ? "initialized" : "not on this platform")}");
        return provider.asEnum();
      }).ToImmutableDictionary(p => p.network);
      return new LORVARELAdsImpl(cfg, analytics, log, somethingEverPurchased, providers);
    });
  }

  /// <summary>
  /// Holds one waterfall per ad kind, plus the banner and interstitial pacing state.
  /// </summary>
  class LORVARELAdsImpl : LORVARELAds {
    readonly LORVARELConfig cfg;
    readonly LORVARELAnalytics analytics;
    readonly ImmutableDictionary<AdNetwork, Provider> providers;
    readonly AdWaterfallController<ShowInterstitialFn> interstitials;
    readonly AdWaterfallController<Fn<Future<bool>>> rewarded;
    readonly AdWaterfallController<Unit> banners;
    /// <summary>
    /// Kept beside the banner waterfall because showing and hiding need each network's show and
    /// hide actions.
    /// </summary>
    readonly Dictionary<AdNetwork, BannerFns> bannerFns;
    readonly IRxRef<Option<AdNetwork>> _bannerShowing = RxRef.a(Option<AdNetwork>.None);
    /// <summary>
    /// True from showBanner until hideBanner; lets a banner that finishes loading later be shown.
    /// </summary>
    bool bannerWanted;
    /// <summary>
    /// Real time before which showInterstitial returns None; set at construction from
    /// firstInterstitialDelay and after each show from the cooldown.
    /// </summary>
    float nextInterstitialAt;

    public AdNetworkSignals signals { get; }
    public bool suicided { get; private set; }
    public Option<LazyVal<LorvarelOfferwall>> offerwall { get; }

    public LORVARELAdsImpl(
      LORVARELConfig cfg, LORVARELAnalytics analytics, ILog log, bool somethingEverPurchased,
      ImmutableDictionary<AdNetwork, Provider> providers
    ) {
      this.cfg = cfg;
      this.analytics = analytics;
      this.providers = providers;
      // A past purchase starts the object with ads off, the same state suicide leads to.
      suicided = somethingEverPurchased;
      // Each combined signal is true while any provider's matching signal is true.
      signals = new AdNetworkSignals(
        RxVal.anyOf(providers.Values.Select(p => p.signals.disableUiInput)),
        RxVal.anyOf(providers.Values.Select(p => p.signals.muteAudio))
      );

      // Takes networks that have an interstitial maker and are enabled in the config, in the order
      // the config lists them.
      interstitials = waterfall(
        cfg.interstitials.waterfallConfig, fnsOf(cfg.interstitials.waterfallConfig, p => p.createInterstitialFns.map(f => f())),
        f => f.waterfall
      );
      rewarded = waterfall(
        cfg.rewarded.waterfallConfig, fnsOf(cfg.rewarded.waterfallConfig, p => p.createRewardedFns.map(f => f())),
        f => f.waterfall
      );
      // Every network's banner is made for the single configured banner type.
      bannerFns = fnsOf(cfg.banner.waterfallConfig, p => p.createBannerFns.map(f => f(cfg.banner.type)));
      banners = waterfall(cfg.banner.waterfallConfig, bannerFns, f => f.waterfall);
      // Whenever the ready banner changes, showLoadedBanner shows it if a banner is wanted; a
      // change to None does nothing.
      banners.ready.subscribe(_ => showLoadedBanner());

      // With a past purchase and disableForNoAds there is no offerwall; otherwise randomType picks
      // a network, which also needs a provider and an offerwall maker. F.lazy defers making the
      // offerwall until first use.
      offerwall = (somethingEverPurchased && cfg.offerwalls.disableForNoAds
        ? Option<AdNetwork>.None : cfg.offerwalls.randomType
      ).flatMap(n => providers.get(n)).flatMap(p => p.createOfferwall).map(create => F.lazy(() => create((n, state) => {
        if (log.isDebug()) log.debug($"Offerwall {n}: {state}");
      })));

      // E.g. a first delay of 30 means no interstitial shows in the first 30 seconds of real time
      // after construction.
      nextInterstitialAt = Time.realtimeSinceStartup + cfg.interstitials.firstInterstitialDelay;
      // Rewarded fetching ignores suicided; interstitials and banners start fetching only while
      // ads are on.
      rewarded.fetch();
      if (!suicided) {
        interstitials.fetch();
        banners.fetch();
      }
    }

    /// <summary>
    /// Keeps providers that are enabled in this waterfall's config and offer the ad kind, keyed by
    /// network.
    /// </summary>
    Dictionary<AdNetwork, Fns> fnsOf<Fns>(AdWaterfallConfig wf, Fn<Provider, Option<Fns>> create) =>
      providers.Values.Where(p => wf.networkEnabled(p.network))
        .SelectMany(p => create(p).map(fns => F.t(p.network, fns)).asEnum())
        .toDict(t => t._1, t => t._2);

    /// <summary>
    /// Walks the config's network order and skips networks without fns; e.g. networks A, B, C with
    /// B missing give a waterfall of A then C.
    /// </summary>
    static AdWaterfallController<A> waterfall<Fns, A>(
      AdWaterfallConfig wf, Dictionary<AdNetwork, Fns> fns, Fn<Fns, AdWaterfallInit<A>> init
    ) => new AdWaterfallController<A>(
      wf.networks.SelectMany(n => fns.get(n).map(init).asEnum()).ToImmutableList(), wf.controllerConfig
    );

    public IRxVal<bool> interstitialLoading => interstitials.fetching;

    public Option<AdNetwork> showInterstitial(string analyticsScreenName) {
      var now = Time.realtimeSinceStartup;
      // While ads are off or the pacing time has not come, returns None without touching the
      // waterfall or analytics.
      if (suicided || now < nextInterstitialAt) return Option<AdNetwork>.None;
      var ad = interstitials.take();
      // Reported on every attempt that gets past the checks, naming the network only when an ad
      // was ready.
      analytics.report(new AE_LORVARELAds_TryShowAd(AdFormat.Interstitial, analyticsScreenName, ad.map(t => t._1)));
      foreach (var t in ad) {
        // The cooldown counts from the moment of showing, not from when the ad closes.
        nextInterstitialAt = now + cfg.interstitials.cooldownBetweenInterstitials;
        t._2.show(evt => analytics.report(new AE_LORVARELAds_InterstitialDisplayed(t._1, analyticsScreenName, evt)));
      }
      // With no ad, a configured fallback interstitial is shown with a callback that ignores its
      // events; the result is still None.
      if (ad.isNone)
        foreach (var fallback in cfg.interstitials.fallbackCfg.flatMap(c => c.fallbackInterstitialFn())) fallback.show(_ => { });
      return ad.map(t => t._1);
    }

    public IRxVal<bool> rewardedAdAvailable => rewarded.ready.map(ad => ad.isSome);

    /// <summary>
    /// Neither paced nor blocked by suicided; the analytics event for the view is sent when the
    /// watched future completes.
    /// </summary>
    public Option<RewardedAdResult> showRewarded(string analyticsScreenName) {
      var ad = rewarded.take();
      analytics.report(new AE_LORVARELAds_TryShowAd(AdFormat.Rewarded, analyticsScreenName, ad.map(t => t._1)));
      return ad.map(t => {
        var watched = t._2();
        watched.onComplete(full => analytics.report(new AE_LORVARELAds_IncentivizedView(t._1, full, analyticsScreenName)));
        return new RewardedAdResult(t._1, watched);
      });
    }

    public bool bannerLoaded => banners.ready.value.isSome;
    public IRxVal<Option<AdNetwork>> bannerShowing => _bannerShowing;

    /// <summary>Shows the banner if one is loaded, else as soon as one loads (until hidden).</summary>
    public Option<AdNetwork> showBanner(string analyticsScreenName) {
      if (suicided) return Option<AdNetwork>.None;
      // Set before showing so that, if no banner is ready, the ready subscription shows one when
      // it arrives.
      bannerWanted = true;
      showLoadedBanner();
      // Starts loading if nothing is ready; the controller returns early when a fetch runs or a
      // banner is ready.
      banners.fetch();
      // Both the event and the result name a network only if a banner is showing right now.
      analytics.report(new AE_LORVARELAds_TryShowAd(AdFormat.Banner, analyticsScreenName, _bannerShowing.value));
      return _bannerShowing.value;
    }

    /// <summary>
    /// Called from showBanner and on every change of the ready banner.
    /// </summary>
    void showLoadedBanner() {
      if (!bannerWanted || suicided) return;
      // The banner is not taken from the waterfall, so ready stays set and bannerLoaded stays true
      // while it shows.
      foreach (var t in banners.ready.value) {
        bannerFns[t._1].show();
        _bannerShowing.value = t._1.some();
      }
    }

    public void hideBanner() {
      bannerWanted = false;
      // Hides only the network that is showing.
      foreach (var n in _bannerShowing.value) bannerFns[n].hide();
      _bannerShowing.value = Option<AdNetwork>.None;
    }

    public bool networkInitialized(AdNetwork network) => providers.ContainsKey(network);

    public void suicide() {
      // hideBanner runs first, clearing the shown banner; afterwards showBanner and
      // showInterstitial return None, while rewarded ads stay available.
      hideBanner();
      suicided = true;
    }
  }
}

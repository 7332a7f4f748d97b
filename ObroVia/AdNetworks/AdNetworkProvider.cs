/*
 * Describes how each ad network is brought up and what it hands to the rest of the ad code. A
 * Factory holds three things: the platforms a network runs on, an SDK setup function, and optional
 * makers for banner, interstitial, rewarded and offerwall functions. Its init checks the running
 * platform, runs the setup and yields a Provider whose makers are closed over the setup's result,
 * so each ad kind is built only when a caller invokes its maker. The waterfall entries wrapped by
 * InterstitialFns, RewardedFns and BannerFns are what the waterfall controllers walk to load ads.
 * AdNetworkSignals let a network ask the game to block input or mute sound while its ad is up.
 */
using System;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Configuration;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  /// <summary>What a network's SDK said about an ad it was asked to load.</summary>
  public enum CacheResult : byte { Ad, Fail, NoFill, Expired }

  /// <summary>
  /// Handed, with the network, to the report callback an offerwall maker receives; the callback the
  /// ads implementation passes only logs it at debug level.
  /// </summary>
  public enum AdFetchReportState : byte { Start, Done }

  /// <summary>
  /// Reaches each network's SDK setup through InitDeps inside InitData; either field is None when
  /// that detail about the player is not given.
  /// </summary>
  public struct AdTargetingData {
    public readonly Option<Age> age;
    public readonly Option<Gender> gender;

    public AdTargetingData(Option<Age> age, Option<Gender> gender) {
      this.age = age;
      this.gender = gender;
    }
  }

  /// <summary>What a network tells the game while its ads are on screen.</summary>
  public class AdNetworkSignals {
    /// <summary>
    /// Signals whose values are fixed at false; createData uses them for networks with nothing to
    /// report, so they never make the combined anyOf signals true.
    /// </summary>
    public static readonly AdNetworkSignals empty = new AdNetworkSignals(RxVal.cached(false), RxVal.cached(false));

    /// <summary>
    /// Each is true while the network wants UI input blocked or audio muted; the ads implementation
    /// combines them over all initialized networks with anyOf.
    /// </summary>
    public readonly IRxVal<bool> disableUiInput, muteAudio;

    public AdNetworkSignals(IRxVal<bool> disableUiInput, IRxVal<bool> muteAudio) {
      this.disableUiInput = disableUiInput;
      this.muteAudio = muteAudio;
    }
  }

  /// <summary>
  /// The value a loaded interstitial entry carries is the function that shows it, which is given a
  /// callback for that ad's events.
  /// </summary>
  public class InterstitialFns {
    public readonly AdWaterfallInit<ShowInterstitialFn> waterfall;
    public InterstitialFns(AdWaterfallInit<ShowInterstitialFn> waterfall) { this.waterfall = waterfall; }
  }

  /// <summary>A loaded rewarded ad is a function showing it: its future says if the ad was watched.</summary>
  public class RewardedFns {
    public readonly AdWaterfallInit<Fn<Future<bool>>> waterfall;
    public RewardedFns(AdWaterfallInit<Fn<Future<bool>>> waterfall) { this.waterfall = waterfall; }
  }

  /// <summary>
  /// Banner entries carry Unit: a loaded result only marks which network has a banner ready, and
  /// show and hide act on the banner that network holds.
  /// </summary>
  public class BannerFns {
    public readonly AdWaterfallInit<Unit> waterfall;
    public readonly Action show, hide;

    public BannerFns(AdWaterfallInit<Unit> waterfall, Action show, Action hide) {
      this.waterfall = waterfall;
      this.show = show;
      this.hide = hide;
    }
  }

  /// <summary>Ad events of the ad being shown, reported to whoever showed it last.</summary>
  public class SingleSubscriberAdEventListeners {
    /// <summary>
    /// The SDK side pushes into these subjects; only the callback given to the latest subscribe
    /// call hears them.
    /// </summary>
    public readonly Subject<Unit> shown = new Subject<Unit>(), clicked = new Subject<Unit>(), closed = new Subject<Unit>();
    ISubscription subscription = Subscription.empty;

    public void subscribe(Act<AdEvent> report) {
      // Drops the earlier callback first, so events of a new ad never reach whoever showed an
      // earlier one.
      subscription.unsubscribe();
      subscription = shown.subscribe(_ => report(AdEvent.Shown)).join(
        clicked.subscribe(_ => report(AdEvent.Clicked)),
        closed.subscribe(_ => report(AdEvent.Closed))
      );
    }
  }

  public abstract class AdNetworkProvider {
    /// <summary>
    /// Lets the initializer keep factories with different setup-result types in one list.
    /// </summary>
    public interface IFactory {
      AdNetwork network { get; }
      /// <summary>Sets the network's SDK up; None on a platform the network does not run on.</summary>
      Option<Provider> init(InitData initData);
    }

    /// <summary>
    /// What the game supplies to SDK setup besides the config: the targeting data.
    /// </summary>
    public struct InitDeps {
      public readonly AdTargetingData targetingData;
      public InitDeps(AdTargetingData targetingData) { this.targetingData = targetingData; }
    }

    public struct InitData {
      public readonly LORVARELConfig cfg;
      public readonly InitDeps deps;

      public InitData(LORVARELConfig cfg, InitDeps deps) {
        this.cfg = cfg;
        this.deps = deps;
      }
    }

    /// <summary>
    /// What a network's SDK setup returns: the data its ad makers need later, typed per network as
    /// A, plus its signals.
    /// </summary>
    public struct InitResult<A> {
      public readonly A data;
      public readonly AdNetworkSignals signals;

      public InitResult(A data, AdNetworkSignals signals) {
        this.data = data;
        this.signals = signals;
      }
    }

    /// <summary>A network that was set up: the ad kinds it has, each made when first wanted.</summary>
    public class Provider {
      public readonly AdNetwork network;
      public readonly AdNetworkSignals signals;
      /// <summary>
      /// Each maker is None when the network does not offer that ad kind; calling one runs the
      /// factory's maker again with the setup data.
      /// </summary>
      public readonly Option<Fn<BannerCfg.Type, BannerFns>> createBannerFns;
      public readonly Option<Fn<InterstitialFns>> createInterstitialFns;
      public readonly Option<Fn<RewardedFns>> createRewardedFns;
      /// <summary>
      /// The offerwall maker takes the callback that receives fetch reports.
      /// </summary>
      public readonly Option<Fn<Act<AdNetwork, AdFetchReportState>, LorvarelOfferwall>> createOfferwall;

      public Provider(
        AdNetwork network, AdNetworkSignals signals, Option<Fn<BannerCfg.Type, BannerFns>> createBannerFns,
        Option<Fn<InterstitialFns>> createInterstitialFns, Option<Fn<RewardedFns>> createRewardedFns,
        Option<Fn<Act<AdNetwork, AdFetchReportState>, LorvarelOfferwall>> createOfferwall
      ) {
        this.network = network;
        this.signals = signals;
        this.createBannerFns = createBannerFns;
        this.createInterstitialFns = createInterstitialFns;
        this.createRewardedFns = createRewardedFns;
        this.createOfferwall = createOfferwall;
      }
    }

    /// <summary>
    /// A is the type of the SDK setup's result, which every maker receives.
    /// </summary>
    public class Factory<A> : IFactory {
      public delegate BannerFns CreateBannerFns(A data, BannerCfg.Type type);

      public AdNetwork network { get; }
      /// <summary>
      /// Where the SDK can run; on any other platform init returns None without calling the setup.
      /// </summary>
      readonly RuntimePlatform[] platforms;
      readonly Fn<InitData, InitResult<A>> initSdk;
      readonly CreateBannerFns createBannerFns;
      readonly Fn<A, InterstitialFns> createInterstitialFns;
      readonly Fn<A, RewardedFns> createRewardedFns;
      readonly Fn<A, Act<AdNetwork, AdFetchReportState>, LorvarelOfferwall> createOfferwall;

      /// <summary>
      /// Only network, platforms and init are required; a maker left null makes the matching
      /// Provider field None.
      /// </summary>
      public Factory(
        AdNetwork network, RuntimePlatform[] platforms, Fn<InitData, InitResult<A>> init,
        CreateBannerFns createBannerFns = null, Fn<A, InterstitialFns> createInterstitialFns = null,
        Fn<A, RewardedFns> createRewardedFns = null,
        Fn<A, Act<AdNetwork, AdFetchReportState>, LorvarelOfferwall> createOfferwall = null
      ) {
        this.network = network;
        this.platforms = platforms;
        initSdk = init;
        this.createBannerFns = createBannerFns;
        this.createInterstitialFns = createInterstitialFns;
        this.createRewardedFns = createRewardedFns;
        this.createOfferwall = createOfferwall;
      }

      public Option<Provider> init(InitData initData) {
        // Application.platform is the running Unity platform; e.g. a factory listing only Android
        // returns None in the editor, and initSdk is not run.
        if (!platforms.Contains(Application.platform)) return Option<Provider>.None;
        var result = initSdk(initData);
        var data = result.data;
        // F.opt turns a null maker into None, and map binds data into each maker, so callers pass
        // only the banner type or the report callback.
        return F.some(new Provider(
          network, result.signals,
          F.opt(createBannerFns).map(f => (Fn<BannerCfg.Type, BannerFns>) (type => f(data, type))),
          F.opt(createInterstitialFns).map(f => (Fn<InterstitialFns>) (() => f(data))),
          F.opt(createRewardedFns).map(f => (Fn<RewardedFns>) (() => f(data))),
          F.opt(createOfferwall).map(f => (Fn<Act<AdNetwork, AdFetchReportState>, LorvarelOfferwall>) (report => f(data, report)))
        ));
      }
    }
  }
}

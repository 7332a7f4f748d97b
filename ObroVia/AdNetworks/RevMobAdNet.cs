/*
 * Wraps an Android Java ad SDK bridge for banners, interstitials and rewarded ads behind the
 * game's ad-network provider factory. The factory's init step creates one listener per ad kind,
 * optionally attaches logging, starts the Java bridge with the app id, pushes targeting data and
 * hooks debug console entries, then packs the config and listeners into a struct. The banner,
 * interstitial and rewarded callbacks reuse those same listeners when they build Java ad objects,
 * and turn listener events into cache-result streams and ad event pushes. The listener methods
 * marked UsedImplicitly have no callers in this code and are reached from the Java side through
 * the interface name given to the base class.
 */
using System;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  class RevMobAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// Tags the factory, the debug console registrar and every log line written by this class.
    /// </summary>
    public const AdNetwork NETWORK = AdNetwork.RevMob;

    /// <summary>
    /// The Java class names below are built from this prefix at compile time, so changing it moves
    /// every class lookup.
    /// </summary>
    public const string PATH = "com.beltelor.revmob_wrapper";
    public const string BRIDGE = PATH + ".UnityBridge";
    public const string IUNITY_AD_LISTENER = PATH + ".IUnityAdListener";
    public const string IUNITY_REWARDED_AD_LISTENER = PATH + ".rewarded.IUnityRewardedAdListener";
    public const string BANNER = PATH + ".banner.Banner";
    public const string INTERSTITIAL = PATH + ".interstitial.Interstitial";
    public const string REWARDED = PATH + ".rewarded.Rewarded";

    public static class Bridge {
      // If changing - change enum in revmob project
      public enum LogLevel {
        NONE, ERROR, DEBUG
      }

      /// <summary>
      /// Created once, when Bridge is first used; the factory below lists only Android as a
      /// platform, where this Java class is looked up.
      /// </summary>
      public static readonly AndroidJavaClass klass = new AndroidJavaClass(BRIDGE);
      public static void init(string appId) =>
        klass.CallStatic("init", appId);
      /// <summary>
      /// The C# gender is converted with toJava before it crosses into Java, and the age setter
      /// below does the same.
      /// </summary>
      public static void setUserGender(Gender gender) => 
        klass.CallStatic("setUserGender", gender.toJava());
      public static void setUserAgeRangeMin(Age age) =>
        klass.CallStatic("setUserAgeRangeMin", age.toJava());
    }

    public class Banner : StandardBanner {
      /// <summary>
      /// The arguments go positionally into the Java constructor, so their order and types must
      /// match its signature.
      /// </summary>
      public Banner(
        string placementId, bool isTopBanner, float bannerWidthPercentage, 
        float bannerHeightPercentage, AdListener listener
      ) : base(new AndroidJavaObject(
        BANNER, placementId, isTopBanner, bannerWidthPercentage, 
        bannerHeightPercentage, listener
      )) {}
    }

    public class Interstitial : StandardInterstitial {
      public Interstitial(string placementId, AdListener listener)
      : base(new AndroidJavaObject(INTERSTITIAL, placementId, listener)) {}
    }

    /// <summary>
    /// Loading and showing come from the interstitial base; adWatched reports false on a failure
    /// and true on a completed video.
    /// </summary>
    public class Rewarded : StandardInterstitial, IStandardRewarded {
      public event Action<bool> adWatched;
      public Rewarded(string placementId, RewardedAdListener listener) 
      : base(new AndroidJavaObject(REWARDED, placementId, listener)) {
        // These handlers attach to the passed listener and are not removed here, so every Rewarded
        // built on one shared listener receives its events.
        listener.adFailed +=
          _ => adWatched?.Invoke(false);
        listener.rewardedVideoCompleted +=
          () => adWatched?.Invoke(true);
      }
    }

    public class AdListener : BaseAdListener, IAdListener {
      public AdListener() : base(IUNITY_AD_LISTENER) {}

      public event Action adReceived;
      public event Action adDisplayed;
      public event Action adDismissed;
      public event Action adClicked;

      /// <summary>
      /// The lambda yields the event's delegate as it stands when invoked, which is null if nothing
      /// subscribed.
      /// </summary>
      [UsedImplicitly] void onAdReceived() => 
        invoke(() => adReceived);
      [UsedImplicitly] void onAdDisplayed() => 
        invoke(() => adDisplayed);
      [UsedImplicitly] void onAdDismissed() => 
        invoke(() => adDismissed);
      [UsedImplicitly] void onAdClicked() => 
        invoke(() => adClicked);

      /// <summary>
      /// These events carry the message string that the Java side sends with the failure.
      /// </summary>
      public event Act<string> adNotReceived;
      public event Act<string> adFailed;

      [UsedImplicitly] void onAdNotReceived(string msg) => 
        invoke(() => adNotReceived, msg);
      [UsedImplicitly] void onAdFailed(string msg) => 
        invoke(() => adFailed, msg);
    }

    /// <summary>
    /// Repeats the common ad events and adds the rewarded completion callback.
    /// </summary>
    public class RewardedAdListener : BaseAdListener, IRewardedAdListener {
      public RewardedAdListener() : base(IUNITY_REWARDED_AD_LISTENER) {}

      public event Action adReceived;
      public event Action adDisplayed;
      public event Action adDismissed;
      public event Action adClicked;

      [UsedImplicitly] void onAdReceived() => 
        invoke(() => adReceived);
      [UsedImplicitly] void onAdDisplayed() => 
        invoke(() => adDisplayed);
      [UsedImplicitly] void onAdDismissed() => 
        invoke(() => adDismissed);
      [UsedImplicitly] void onAdClicked() => 
        invoke(() => adClicked);

      public event Act<string> adNotReceived;
      public event Act<string> adFailed;

      [UsedImplicitly] void onAdNotReceived(string msg) => 
        invoke(() => adNotReceived, msg);
      [UsedImplicitly] void onAdFailed(string msg) => 
        invoke(() => adFailed, msg);

      public event Action rewardedVideoCompleted;
      [UsedImplicitly] void onRewardedVideoCompleted() => 
        invoke(() => rewardedVideoCompleted);
    }

    /// <summary>
    /// Carries what init built into the later banner, interstitial and rewarded callbacks, so they
    /// all share the same listeners.
    /// </summary>
    internal struct RevMobFactoryData {
      public readonly com.beltelor.ObroVia.Configuration.RevMobCfg config;
      public readonly AdListener bannerListener;
      public readonly AdListener interstitialListener;
      public readonly RewardedAdListener rewardedListener;

      public RevMobFactoryData(
        Configuration.RevMobCfg config, AdListener bannerListener, 
        AdListener interstitialListener, RewardedAdListener rewardedListener
      ) {
        this.config = config;
        this.bannerListener = bannerListener;
        this.interstitialListener = interstitialListener;
        this.rewardedListener = rewardedListener;
      }
    }

    public interface IAdListener {
      event Action adReceived;
      event Action adDisplayed;
      event Action adDismissed;
      event Action adClicked;
      event Act<string> adNotReceived;
      event Act<string> adFailed;
    }

    public interface IRewardedAdListener : IAdListener {
      event Action rewardedVideoCompleted;
    }

    /// <summary>
    /// The arguments are, in order: network, supported platforms, init, then the banner,
    /// interstitial and rewarded builders.
    /// </summary>
    public static readonly AdNetworkProvider.Factory<RevMobFactoryData> factory =
      new AdNetworkProvider.Factory<RevMobFactoryData>(
        NETWORK, new[] { RuntimePlatform.Android },
        initData => {
          var config = initData.cfg.revmob;
          var targetingData = initData.deps.targetingData;

          var bannerListener = new AdListener();
          var interstitialListener = new AdListener();
          var rewardedListener = new RewardedAdListener();
          // Logging is attached only if the flag was on when init ran; turning it on later adds
          // nothing to these listeners.
          tryRegisterLogging("banner", bannerListener);
          tryRegisterLogging("interstitial", interstitialListener);
          tryRegisterLogging(rewardedListener);

          // The bridge is started before any targeting value is sent to it.
          Bridge.init(config.appId);

          // Each loop runs once per value present and not at all when the targeting data holds
          // none.
          foreach (var gender in targetingData.gender) Bridge.setUserGender(gender);
          foreach (var age in targetingData.age) Bridge.setUserAgeRangeMin(age);
          // The handler runs on every console show, so each show registers fresh entries with a
          // new isTopBanner that starts false.
          DConsole.instance.onShow += dc => {
            var registrar = dc.registrarFor(NETWORK.ToString());

            bool isTopBanner = false;
            // One entry per value in DConsole.bools; picking one sets the flag that the banner
            // entry reads when it builds its banner.
            foreach (var b in DConsole.bools)
              registrar.register($"top banner={b}", () => { isTopBanner = b; });

            // Console-built ads share the production listeners, so their events also reach the
            // cache streams and loggers.
            registerBannerDConsole(
              registrar, "banner", () =>
                new Banner(
                  config.bannerPlacementId, isTopBanner, 
                  config.bannerWidthPercentage, config.bannerHeightPercentage, bannerListener
                )
            );
            registerInterstitialDConsole(
              registrar, "interstitial", () =>
                new Interstitial(config.interstitialPlacementId, interstitialListener)
            );
            registerInterstitialDConsole(
              registrar, "rewarded",
              () => new Rewarded(config.rewardedPlacementId, rewardedListener)
            );
          };

          // The struct returned here is the data passed to each builder below.
          return createData(
            new RevMobFactoryData(config, bannerListener, interstitialListener, rewardedListener)
          );
        },
        (data, type) => standardBannerFns(
          NETWORK,
          new Banner(
            data.config.bannerPlacementId,
            type == Configuration.BannerCfg.Type.Top,
            data.config.bannerWidthPercentage,
            data.config.bannerHeightPercentage,
            data.bannerListener
          ),
          createCacheResults(data.bannerListener)
        ),
        data => {
          // Only displayed, clicked and dismissed are forwarded as shown, clicked and closed;
          // received and failure events go to the cache stream instead.
          var listener = data.interstitialListener;
          var adEvents = new SingleSubscriberAdEventListeners();
          listener.adDisplayed += () => adEvents.shown.push(F.unit);
          listener.adClicked += () => adEvents.clicked.push(F.unit);
          listener.adDismissed += () => adEvents.closed.push(F.unit);

          return standardInterstitialFns(
            NETWORK,
            new Interstitial(data.config.interstitialPlacementId, listener),
            createCacheResults(listener), adEvents
          );
        },
        data => standardRewardedFns(
          NETWORK, new Rewarded(data.config.rewardedPlacementId, data.rewardedListener), 
          createCacheResults(data.rewardedListener)
        )
      );

    /// <summary>
    /// Each call makes a new subject with its own handlers. For example, received then not received
    /// pushes Ad then Fail; adFailed is not mapped and pushes nothing.
    /// </summary>
    static com.beltelor.LORVARELLib.Reactive.IObservable<CacheResult> createCacheResults(IAdListener listener) {
      var sub = new Subject<CacheResult>();
      listener.adReceived += () => sub.push(CacheResult.Ad);
      listener.adNotReceived += _ => sub.push(CacheResult.Fail);
      return sub;
    }

    static void tryRegisterLogging(string type, IAdListener listener) {
      // When the flag is off, no handler is attached and every event stays silent.
      if (!ObroVia.adNetworkLogging.value) return;

      listener.adReceived += logger0(NETWORK, $"{type}|adReceived");
      listener.adNotReceived += loggerAct<string>(NETWORK, $"{type}|adNotReceived");
      listener.adClicked += logger0(NETWORK, $"{type}|adClicked");
      listener.adDismissed += logger0(NETWORK, $"{type}|adDismissed");
      listener.adDisplayed += logger0(NETWORK, $"{type}|adDisplayed");
      listener.adFailed += loggerAct<string>(NETWORK, $"{type}|adFailed");
    }

    /// <summary>
    /// Checks the flag itself so the completion logger is also skipped when logging is off; the
    /// common events are handled by the overload it calls.
    /// </summary>
    static void tryRegisterLogging(IRewardedAdListener listener) {
      if (!ObroVia.adNetworkLogging.value) return;

      tryRegisterLogging("rewarded", listener);
      listener.rewardedVideoCompleted +=
        logger0(NETWORK, $"rewarded|rewardedVideoCompleted");
    }
  }
}

/*
 * Builds an Android provider factory around LoopMe banner and interstitial objects, with the
 * network id and the config selector passed in by the caller. Init picks the network's config,
 * derives an optional year of birth and gender from targeting data, and creates one listener each
 * for banner, interstitial and rewarded ads. These listeners are shared through FactoryData with
 * each builder, which turns their load, fail and expire events into CacheResult streams. No
 * offerwall builder is given.
 */
using System;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.Configuration;
using UnityEngine;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using System.Collections.Immutable;

namespace com.beltelor.ObroVia.AdNetworks {
  public class LoopMeAdNet : AdNetworkProviderHelpers {
    /// <summary>
    /// Each listener event is logged with the ad-type prefix. adLoadFailed also logs its message.
    /// </summary>
    static void setupDebugListeners(
      AdNetwork NETWORK, string prefix, LoopMeAdListener listener
    ) {
      listener.adLoadSucceeded += logger0(NETWORK, $"{prefix} adLoadSucceeded");
      listener.adDismissed += logger0(NETWORK, $"{prefix} adDismissed");
      listener.adDisplayed += logger0(NETWORK, $"{prefix} adDisplayed");
      listener.adInteraction += logger0(NETWORK, $"{prefix} adInteraction");
      listener.adLoadFailed += message => log(NETWORK, $"{prefix} adLoadFailed", message);
      listener.adRewardActionCompleted += logger0(NETWORK, $"{prefix} adRewardActionCompleted");
      listener.userLeftApplication += logger0(NETWORK, $"{prefix} userLeftApplication");
    }
    
    /// <summary>
    /// NETWORK comes in as a parameter, so the same code can build factories for different network
    /// ids, each with its own config slice.
    /// </summary>
    public static AdNetworkProvider.IFactory factory(
      AdNetwork NETWORK, Fn<LORVARELConfig, LoopMeCfg> getCfg
    ) => new AdNetworkProvider.Factory<FactoryData>(
      NETWORK, new [] { RuntimePlatform.Android },

      initData => {
        var cfg = getCfg(initData.cfg);
        Option<Age> ageOpt = initData.deps.targetingData.age;
        // The year of birth is the current year minus the clamped age. For example, an age of 30
        // gives the current year minus 30. With no age, it stays empty.
        var yearOfBirthOpt = ageOpt.map(age => System.DateTime.Now.Year - age.value.toIntClamped());

        Option<Gender> genderOpt = initData.deps.targetingData.gender;
        
        // Every ad object of a type registers with its type's single listener, so handlers added
        // to that listener see events from each such object.
        var bannerListener = new LoopMeAdListener();
        var interstitialListener = new LoopMeAdListener();
        var rewardedListener = new LoopMeAdListener();

        if (ObroVia.adNetworkLogging.value) {
          setupDebugListeners(NETWORK, "banner", bannerListener);
          setupDebugListeners(NETWORK, "interstitial", interstitialListener);
          setupDebugListeners(NETWORK, "rewarded", rewardedListener);
        }

        DConsole.instance.onShow += dc => {
          var r = dc.registrarFor(NETWORK.ToString());
          // These toggles are reset each time the console is shown. They are read when the banner
          // lambda below runs, so a toggle affects only banners created after it is set.
          bool isTopBanner = false, preloadBanner = true;
          foreach(var topState in DConsole.bools)
          {
            r.register($"top banner={topState}", () => isTopBanner = topState);
            r.register($"preload banner={topState}", () => preloadBanner = topState);
          }


          // The lambda builds a new banner on each use, with the current isTopBanner value and the
          // shared banner listener.
          registerBannerDConsole(
            r, "banner",
            () => new LoopMeBanner(
              cfg.bannerAppKey, isTopBanner, genderOpt, yearOfBirthOpt, bannerListener
            )
          );

          registerInterstitialDConsole(
            r, "interstitial",
            () => new LoopMeInterstitial(cfg.interstitialAppKey, interstitialListener)
          );

          registerInterstitialDConsole(
            r, "rewarded",
            () => new LoopMeInterstitial(cfg.rewardedAppKey, rewardedListener)
          );
        };

        // Gender and year of birth are kept so the banner builder can pass the same targeting data
        // to its banners.
        return createData(new FactoryData(
          bannerListener, interstitialListener, rewardedListener,
          cfg, genderOpt, yearOfBirthOpt
        ));
      },

      new AdNetworkProvider.Factory<FactoryData>.CreateBannerFns((data, type) => {
        var bannerListener = data.bannerListener;
        var bannerCfg = data.cfg.bannerAppKey;
        // Only Top places the banner at the top. Any other type gives false.
        var isTopBanner = type == BannerCfg.Type.Top;
        LoopMeBanner banner = new LoopMeBanner(
          bannerCfg, isTopBanner, data.gender, data.yearOfBirth, bannerListener
        );
        
        // The banner's load success or failure is turned into Ad or Fail for standardBannerFns.
        var bannerLoaded = new Subject<CacheResult>();
        bannerListener.adLoadSucceeded += () => bannerLoaded.push(CacheResult.Ad);
        bannerListener.adLoadFailed += _ => bannerLoaded.push(CacheResult.Fail);
        
        return standardBannerFns(NETWORK, banner, bannerLoaded);
      }),

      data => {
        var cacheResult = new Subject<CacheResult>();
        var interstitial = new LoopMeInterstitial(data.cfg.interstitialAppKey, data.interstitialListener);

        data.interstitialListener.adLoadFailed += _ => cacheResult.push(CacheResult.Fail);
        data.interstitialListener.adLoadSucceeded += () => cacheResult.push(CacheResult.Ad);
        // Expire events are pushed as Expired, so the helper can treat a loaded ad as gone.
        data.interstitialListener.onExpire += () => cacheResult.push(CacheResult.Expired);

        var listeners = new SingleSubscriberAdEventListeners();
        // Display, interaction and dismissal events go to the single-subscriber listeners as
        // shown, clicked and closed.
        data.interstitialListener.adDisplayed += () => listeners.shown.push(F.unit);
        data.interstitialListener.adInteraction += () => listeners.clicked.push(F.unit);
        data.interstitialListener.adDismissed += () => listeners.closed.push(F.unit);
        
        return standardInterstitialFns(NETWORK, interstitial, cacheResult, listeners);
      },

      data => {
        var rewarded = new LoopMeInterstitial(data.cfg.rewardedAppKey, data.rewardedListener);
        var onAvailabilityChange = new Subject<CacheResult>();

        // The first of reward-completed or dismissed settles the promise. A reward before
        // dismissal resolves true, and a dismissal alone resolves false.
        Fn<Future<bool>> showAd = () => Future<bool>.async((p, f) => {
          Action onCompleted = () => p.tryComplete(true);
          Action onDismiss = () => p.tryComplete(false);
          data.rewardedListener.adDismissed += onDismiss;
          data.rewardedListener.adRewardActionCompleted += onCompleted;
          // Both handlers are removed once the future settles, so they don't stack up on the
          // shared rewarded listener.
          f.onComplete(_ => {
            data.rewardedListener.adDismissed -= onDismiss;
            data.rewardedListener.adRewardActionCompleted -= onCompleted;
          });
          rewarded.show();
        });

        data.rewardedListener.adLoadSucceeded += () => onAvailabilityChange.push(CacheResult.Ad);
        data.rewardedListener.adLoadFailed += _ => onAvailabilityChange.push(CacheResult.Fail);
        data.rewardedListener.onExpire += () => onAvailabilityChange.push(CacheResult.Expired);

        // Loading calls rewarded.load(), and readiness is read from rewarded.ready on each check.
        return rewardedFns(
          NETWORK, () => rewarded.load(), showAd, onAvailabilityChange,
          () => rewarded.ready
        );
      },

      null
    );

    /// <summary>
    /// Carries the per-type listeners, config and targeting values from init to every ad builder.
    /// </summary>
    struct FactoryData {
      public readonly LoopMeAdListener bannerListener, interstitialListener, rewardedListener; 
      public readonly Option<Gender> gender;
      public readonly Option<int> yearOfBirth;
      public readonly LoopMeCfg cfg;

      public FactoryData(LoopMeAdListener bannerListener, LoopMeAdListener interstitialListener, 
      LoopMeAdListener rewardedListener, LoopMeCfg cfg, Option<Gender> gender, Option<int> yearOfBirth) {
        this.bannerListener = bannerListener;
        this.interstitialListener = interstitialListener;
        this.rewardedListener = rewardedListener;
        this.cfg = cfg;
        this.gender = gender;
        this.yearOfBirth = yearOfBirth;
      }
    }
  }
}

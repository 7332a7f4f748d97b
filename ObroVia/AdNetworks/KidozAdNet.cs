/*
 * Builds the Android-only provider factory for the Kidoz SDK, whose static events and integer
 * status codes drive every ad type. The init step can attach logging handlers to the SDK events,
 * then calls Kidoz.init with the publisher ID and security token from config, adds debug-console
 * actions, and passes the Kidoz config on as FactoryData. The banner, interstitial and rewarded
 * builders turn SDK ready, fail and no-offers events into CacheResult streams for the shared
 * helpers. The offerwall builder adds the SDK panel lazily and changes its visibility only after
 * the SDK reports the panel ready.
 */
using System;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.LORVARELLib.Concurrent;
using KidozSDK;
using System.Collections.Immutable;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  class KidozAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.Kidoz;

    /// <summary>
    /// A status of 0 counts as success. Any other value is logged with the step name and gives
    /// false. For example, checkStatus("show rewarded", 3) logs "Kidoz show rewarded returned
    /// status 3" and returns false.
    /// </summary>
    static bool checkStatus(string name, int status) {
      if (status != 0) {
        // https://docs.kidoz.net/v1.0/docs/error-codes
        Log.error($"Kidoz {name} returned status {status}");
        return false;
      }
      return true;
    }

    /// <summary>
    /// Reading view.get runs the lazy addPanelToView the first time. If that status is non-zero, no
    /// visibility change is sent. A non-zero result from changePanelVisibility is logged but not
    /// retried.
    /// </summary>
    static void setSdkButtonState(LazyVal<int> view, bool visible) {
      if (!checkStatus("panel init", view.get)) return;
      var result = Kidoz.changePanelVisibility(visible);
      if (result != 0) Log.error($"Error while setting kidoz panel visibility to {visible}: {result}");
    }

    /// <summary>
    /// The arguments after the network and platform list are, in order: init, banner, interstitial,
    /// rewarded and offerwall builders. Each builder after init receives the FactoryData that init
    /// returned.
    /// </summary>
    public static readonly AdNetworkProvider.IFactory factory = new AdNetworkProvider.Factory<FactoryData>(
      NETWORK, new[] { RuntimePlatform.Android },
      initData => {
        Kidoz.lorvarelAdditions();
        var cfg = initData.cfg;
        var kidozCfg = cfg.kidoz;
        // These handlers only log. They are attached only when ad-network logging is on when init
        // runs.
        if (ObroVia.adNetworkLogging.value) {
          Kidoz.viewOpened += logger<string>(NETWORK, nameof(Kidoz.viewOpened));
          Kidoz.viewClosed += logger<string>(NETWORK, nameof(Kidoz.viewClosed));

          Kidoz.feedReady += logger<string>(NETWORK, nameof(Kidoz.feedReady));

          Kidoz.panelExpand += logger<string>(NETWORK, nameof(Kidoz.panelExpand));
          Kidoz.panelCollapse += logger<string>(NETWORK, nameof(Kidoz.panelCollapse));
          Kidoz.panelReady += logger<string>(NETWORK, nameof(Kidoz.panelReady));

          Kidoz.bannerReady += logger<string>(NETWORK, nameof(Kidoz.bannerReady));
          Kidoz.bannerClose += logger<string>(NETWORK, nameof(Kidoz.bannerClose));
          Kidoz.bannerError += logger<string>(NETWORK, nameof(Kidoz.bannerError));
          Kidoz.bannerContentLoaded += logger<string>(NETWORK, nameof(Kidoz.bannerContentLoaded));
          Kidoz.bannerContentLoadFailed += logger<string>(NETWORK, nameof(Kidoz.bannerContentLoadFailed));

          Kidoz.interstitialOpen += logger<string>(NETWORK, nameof(Kidoz.interstitialOpen));
          Kidoz.interstitialReady += logger<string>(NETWORK, nameof(Kidoz.interstitialReady));
          Kidoz.interstitialClose += logger<string>(NETWORK, nameof(Kidoz.interstitialClose));
          Kidoz.interstitialOnLoadFail += logger<string>(NETWORK, nameof(Kidoz.interstitialOnLoadFail));

          Kidoz.playerOpen += logger<string>(NETWORK, nameof(Kidoz.playerOpen));
          Kidoz.playerClose += logger<string>(NETWORK, nameof(Kidoz.playerClose));
          Kidoz.onRewardedDone += logger<string>(NETWORK, nameof(Kidoz.onRewardedDone));
          Kidoz.onRewardedVideoStarted += logger<string>(NETWORK, nameof(Kidoz.onRewardedVideoStarted));

          Kidoz.videoUnitReady += logger<string>(NETWORK, nameof(Kidoz.videoUnitReady));
          Kidoz.videoUnitOpen += logger<string>(NETWORK, nameof(Kidoz.videoUnitOpen));
          Kidoz.videoUnitClose += logger<string>(NETWORK, nameof(Kidoz.videoUnitClose));

          Kidoz.flexiViewHide += logger<string>(NETWORK, nameof(Kidoz.flexiViewHide));
          Kidoz.flexiViewReady += logger<string>(NETWORK, nameof(Kidoz.flexiViewReady));
          Kidoz.flexiViewShow += logger<string>(NETWORK, nameof(Kidoz.flexiViewShow));

          if (Log.isDebug) Log.rdebug("Kidoz offerwall created");
        }
        // Init comes after the logging handlers are attached, so events raised during startup can
        // already be logged.
        Kidoz.init(kidozCfg.publisherID, kidozCfg.securityToken);

        // The actions are registered again each time the console is shown, using the registrar for
        // this network's name.
        DConsole.instance.onShow += dc => {
          var r = dc.registrarFor(NETWORK.ToString());

          r.register("Show Feed View", () => Kidoz.showFeedView());

          // One action is added for every pair of panel type and handle position.
          foreach (var panelType in EnumUtils.GetValues<Kidoz.PANEL_TYPE>())
            foreach (var handlePosition in EnumUtils.GetValues<Kidoz.HANDLE_POSITION>())
              r.register($"Add panel [{panelType}, {handlePosition}]", () => Kidoz.addPanelToView(panelType, handlePosition));

          foreach (var visibility in DConsole.bools)
            r.register($"Panel visibility={visibility}", () => Kidoz.changePanelVisibility(visibility));

          r.register("Expand panel view", () => Kidoz.expandPanelView());
          r.register("Collapse panel view", () => Kidoz.collapsePanelView());

          // The positions are enumerated once into a list, because the two loops below both walk
          // it.
          var bannerpos = EnumUtils.GetValues<Kidoz.BANNER_POSITION>().ToImmutableList();

          foreach(var bp in bannerpos)
            r.register($"Load banner ({bp})", () => Kidoz.loadBanner(false, bp));

          foreach(var bp in bannerpos)
            r.register($"Load banner autoshow ({bp})", () => Kidoz.loadBanner(true, bp));

          r.register("Show banner", showBannerOnUI);

          r.register("Hide banner", hideBannerOnUI);

          r.register(
            "Interstitial loaded?", 
            () => Kidoz.getIsInterstitialLoaded()
          );
          r.register(
            $"Load Interstitial", 
            () => Kidoz.loadInterstitialAd(false)
          );
          r.register(
            $"Show Interstitial", 
            () => Kidoz.showInterstitial()
          );

          r.register(
            "Rewarded loaded?", 
            () => Kidoz.getIsRewardedLoaded()
          );
          r.register(
            $"Load Rewarded", 
            () => Kidoz.loadRewardedAd(false)
          );
          r.register(
            $"Show Rewarded", 
            () => Kidoz.showRewarded()
          );
        };

        return createData(new FactoryData(kidozCfg));
      },

      new AdNetworkProvider.Factory<FactoryData>.CreateBannerFns((data, type) => {
        // Bottom maps to CENTER_BOTTOM. Every other banner type, Top included, maps to CENTER_TOP.
        var kidozPos = type == BannerCfg.Type.Bottom ?
          Kidoz.BANNER_POSITION.CENTER_BOTTOM :
          Kidoz.BANNER_POSITION.CENTER_TOP;

        // SDK banner events are global, so this stream gets bannerReady and bannerError from any
        // banner load.
        var cacheResult = new Subject<CacheResult>();
        Kidoz.bannerReady += _ => cacheResult.push(CacheResult.Ad);
        Kidoz.bannerError += _ => cacheResult.push(CacheResult.Fail);

        return bannerFnsWithoutCheck(
          network: NETWORK,
          requestBannerLoad: () => { Kidoz.loadBanner(false, kidozPos); },
          showLoadedBanner: showBannerOnUI,
          hideBanner: hideBannerOnUI,
          cacheResult: cacheResult
        );
      }),

      data => {
        // Load outcomes are mapped to Ad, Fail and NoFill, so the helper can tell a failed load
        // from an empty one.
        var cacheResult = new Subject<CacheResult>();
        Kidoz.interstitialReady += _ => cacheResult.push(CacheResult.Ad);
        Kidoz.interstitialOnLoadFail += _ => cacheResult.push(CacheResult.Fail);
        Kidoz.interstitialOnNoOffers += _ => cacheResult.push(CacheResult.NoFill);

        var events = new SingleSubscriberAdEventListeners();
        Kidoz.interstitialOpen += _ => events.shown.push(F.unit);
        Kidoz.interstitialClose += _ => events.closed.push(F.unit);

        return interstitialFns(
          NETWORK,
          requestAdLoad: () => { checkStatus("load interstitial", Kidoz.loadInterstitialAd(false)); },
          showAd: report => {
            // The report callback is subscribed before showInterstitial, so the open and close
            // events from this show reach it.
            events.subscribe(report);
            checkStatus("show interstitial", Kidoz.showInterstitial());
          },
          cacheResult: cacheResult,
          isLoaded: Kidoz.getIsInterstitialLoaded
        );
      },

      data => {
        var cacheResult = new Subject<CacheResult>();
        Kidoz.rewardedReady += _ => cacheResult.push(CacheResult.Ad);
        Kidoz.rewardedOnLoadFail += _ => cacheResult.push(CacheResult.Fail);
        Kidoz.rewardedOnNoOffers += _ => cacheResult.push(CacheResult.NoFill);

        // Each call attaches handlers for done and close, then shows the ad. Because tryComplete
        // keeps only the first result, a done before close resolves true and a close alone
        // resolves false.
        Fn<Future<bool>> showAd = () => Future<bool>.async((p, f) => {
          Action<string> onCompleted = _ => p.tryComplete(true);
          Action<string> onDismiss = _ => p.tryComplete(false);
          Kidoz.rewardedClose += onDismiss;
          Kidoz.onRewardedDone += onCompleted;
          // Once the future settles by either path, both handlers are removed, so later shows
          // don't complete this promise.
          f.onComplete(_ => {
            Kidoz.rewardedClose -= onDismiss;
            Kidoz.onRewardedDone -= onCompleted;
          });
          // A non-zero status from showRewarded resolves false at once. This also removes the
          // handlers through onComplete.
          if (!checkStatus("show rewarded", Kidoz.showRewarded())) p.tryComplete(false);
        });

        return rewardedFns(
          NETWORK,
          requestAdLoad: () => { checkStatus("load rewarded", Kidoz.loadRewardedAd(false)); },
          showAd: showAd,
          cacheResult: cacheResult,
          isLoaded: Kidoz.getIsRewardedLoaded
        );
      },

      (data, report) => {
        var kidozCfg = data.cfg;
        var sdkCfg = kidozCfg.sdkButton;

        // Start is reported at once. Done is reported on every panelReady event.
        report(NETWORK, AdFetchReportState.Start);
        Kidoz.panelReady += _ => report(NETWORK, AdFetchReportState.Done);

        // The panel is added to the view only when first needed, and the addPanelToView status
        // code is kept for setSdkButtonState.
        LazyVal<int> view = F.lazy(() => {
          if(ObroVia.adNetworkLogging.value) {
              log(NETWORK, $"Panel inited", $"type: {sdkCfg.panelType}, pos: {sdkCfg.handlePosition}");
          }
          return Kidoz.addPanelToView(sdkCfg.panelType, sdkCfg.handlePosition);
        });

        IRxRef<bool> showPanel = RxRef.a(false);

        // Changes to showPanel reach the SDK only after panelReady has fired. Each panelReady
        // event adds one more subscription.
        Kidoz.panelReady += _ => showPanel.subscribe(show => setSdkButtonState(view, show));

        var wf = new SdkHandledOfferwallFns(
          network: NETWORK,
          show: () => {
            // This makes sure the lazy panel value is evaluated before the requested visibility is
            // recorded.
            view.getM();
            showPanel.value = true;
          },
          hide: () => {
            view.getM();
            // The panel is collapsed before it is marked hidden, so it won't stay expanded the
            // next time it is shown.
            Kidoz.collapsePanelView();
            showPanel.value = false;
          }
        );

        // The flag from config is passed through with the SDK-handled show and hide functions.
        return new LorvarelOfferwall(wf, data.cfg.moreExpensiveThanBanner);
      }
    );

    /// <summary>
    /// Carries the Kidoz config from init to every ad-type builder.
    /// </summary>
    struct FactoryData {
      public readonly KidozCfg cfg;

      public FactoryData(KidozCfg cfg) {
        this.cfg = cfg;
      }
    }

    /// <summary>
    /// The SDK show and hide calls are posted to the Android UI thread through
    /// AndroidActivity.runOnUI.
    /// </summary>
    static void showBannerOnUI() => AndroidActivity.runOnUI(Kidoz.showBanner);

    static void hideBannerOnUI() => AndroidActivity.runOnUI(Kidoz.hideBanner);
  }
}

/*
 * Connects the AppLovin plugin to the ad network provider framework for Android interstitial and
 * rewarded ads. Init creates a persistent GameObject with an AppLovinCallbacks component, names it
 * as the SDK's listener, then sets the SDK key and starts the SDK. AppLovinCallbacks turns the
 * SDK's event strings into typed C# events. The interstitial and rewarded functions subscribe to
 * those events to push load results as CacheResult values and to report shows and rewards.
 */
using System;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using JetBrains.Annotations;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  class AppLovinAdNet : AdNetworkProviderHelpers {
    const AdNetwork NETWORK = AdNetwork.AppLovin;

    /// <summary>
    /// Carries the plugin instance and the callbacks component from init to the interstitial and
    /// rewarded functions.
    /// </summary>
    private struct FactoryData {
      public readonly AppLovin sdk;
      public readonly AppLovinCallbacks callbacks;

      public FactoryData(AppLovin sdk, AppLovinCallbacks callbacks) {
        this.sdk = sdk;
        this.callbacks = callbacks;
      }
    }

    public static readonly AdNetworkProvider.IFactory factory =
      new Factory<FactoryData>(
        NETWORK, new[] {RuntimePlatform.Android},
        (initData) => {
          var cfg = initData.cfg;

          var sdk = AppLovin.getDefaultPlugin();
          // The callbacks live on their own GameObject, and the SDK is told that object's name as
          // its ad listener.
          var go = new GameObject("applovin callbacks");
          var callbacks = go.AddComponent<AppLovinCallbacks>();
          sdk.setAdListener(go.name);
          // Keeps the callbacks object alive across scene loads, so SDK events sent to it still
          // arrive after the scene changes.
          UnityEngine.Object.DontDestroyOnLoad(go);
          
          if (ObroVia.adNetworkLogging.value) {
            // Logs every raw event string, including ones AppLovinCallbacks does not match.
            callbacks.eventReceived += logger<string>(NETWORK, "eventReceived");
          }

          // The SDK key is set before initializeSdk is called.
          sdk.setSdkKey(cfg.appLovin.sdkKey);
          sdk.initializeSdk();

          // Each entry calls the plugin directly, separate from the provider's own load and show
          // flow.
          DConsole.instance.onShow += dc => {
            var registrar = dc.registrarFor(NETWORK.ToString());
            registrar.register("Preload interstitial", sdk.preloadInterstitial);
            registrar.register("Interstitial loaded?", sdk.hasPreloadedInterstitial);
            registrar.register("Show Interstitial", () => sdk.showInterstitial());
            registrar.register("Load Incentivized", sdk.loadIncentInterstitial);
            registrar.register("Has Incentivized?", sdk.isIncentInterstitialReady);
            registrar.register("Show Incentivized", () => sdk.showIncentInterstitial());
          };

          return createData(new FactoryData(sdk, callbacks));
        },
        createInterstitialFns: data => {
          // Every interstitial load result is pushed as Ad when it succeeds or Fail when it does
          // not.
          var cacheResult = new Subject<CacheResult>();
          data.callbacks.onInterstitialLoad += success =>
            cacheResult.push(success ? CacheResult.Ad : CacheResult.Fail);

          var events = new SingleSubscriberAdEventListeners();
          data.callbacks.onInterstitialDisplayed += () => events.shown.push(F.unit);
          data.callbacks.onInterstitialHidden += () => events.closed.push(F.unit);

          return interstitialFns(
            NETWORK,
            () => {
              data.sdk.preloadInterstitial();
            },
            report => {
              // The report is subscribed before showInterstitial, so the displayed and hidden
              // events from this show reach it.
              events.subscribe(report);
              data.sdk.showInterstitial();
            },
            cacheResult,
            data.sdk.hasPreloadedInterstitial
          );
        },
        createRewardedFns: data => {
          // Rewarded load results map to CacheResult in the same way as interstitial load results.
          var cacheResult = new Subject<CacheResult>();
          data.callbacks.onRewardedLoad += success =>
            cacheResult.push(success ? CacheResult.Ad : CacheResult.Fail);

          // Each call makes a new future that completes with true when the reward is approved, or
          // with false when it is rejected, times out, or the user closes early.
          Fn<Future<bool>> showFuture = () => Future<bool>.async((p, f) => {
            Action rewardSuccess = () => p.complete(true);
            Action rewardFailure = () => p.complete(false);
            data.callbacks.onRewardApproved += rewardSuccess;
            data.callbacks.onRewardRejected += rewardFailure;
            data.callbacks.onRewardTimeout += rewardFailure;
            data.callbacks.onUserClosedEarly += rewardFailure;
            // On completion all four handlers are removed again, so a later show does not complete
            // this promise or leave handlers piling up on the shared callbacks.
            f.onComplete(_ => {
              data.callbacks.onRewardApproved -= rewardSuccess;
              data.callbacks.onRewardRejected -= rewardFailure;
              data.callbacks.onRewardTimeout -= rewardFailure;
              data.callbacks.onUserClosedEarly -= rewardFailure;
            });
            // The handlers are attached before the show call, so an event raised by it is not
            // missed.
            data.sdk.showIncentInterstitial();
          });

          return rewardedFns(
            NETWORK,
            () => data.sdk.loadIncentInterstitial(),
            showFuture,
            cacheResult,
            data.sdk.isIncentInterstitialReady
          );
        }
      );
  }

  /// <summary>
  /// Receives event strings from the AppLovin SDK and raises one typed event per known string.
  /// </summary>
  public class AppLovinCallbacks : MonoBehaviour {
    public delegate void RewardInfoApproved(int amount, string currency);

    public event Action<string> eventReceived;

    public event Action<bool> onInterstitialLoad;
    public event Action<bool> onRewardedLoad;
    public event Action onInterstitialDisplayed;
    public event Action onRewardedDisplayed;
    public event Action onAdClicked;
    public event Action onInterstitialHidden;
    public event Action onRewardedHidden;
    public event Action onVideoBegan;
    public event Action onVideoStopped;
    public event Action onRewardApproved;
    public event Action onRewardRejected;
    public event Action onRewardTimeout;
    public event Action onUserClosedEarly;
    public event RewardInfoApproved onRewardInfoApproved;

    /// <summary>
    /// Called by name rather than from C# code, hence the UsedImplicitly mark; strings that match
    /// none of the cases raise only eventReceived.
    /// </summary>
    [UsedImplicitly]
    void onAppLovinEventReceived(string evt) {
      // Every incoming string is passed on raw before any matching.
      eventReceived?.Invoke(evt);

      if (evt == "LOADEDINTER") onInterstitialLoad?.Invoke(true);
      else if (evt == "LOADINTERFAILED") onInterstitialLoad?.Invoke(false);
      else if (evt == "LOADEDREWARDED") onRewardedLoad?.Invoke(true);
      else if (evt == "LOADREWARDEDFAILED") onRewardedLoad?.Invoke(false);
      else if (evt == "DISPLAYEDINTER") onInterstitialDisplayed?.Invoke();
      else if (evt == "DISPLAYEDREWARDED") onRewardedDisplayed?.Invoke();
      else if (evt == "CLICKED") onAdClicked?.Invoke();
      else if (evt == "HIDDENINTER") onInterstitialHidden?.Invoke();
      else if (evt == "HIDDENREWARDED") onRewardedHidden?.Invoke();
      else if (evt == "VIDEOBEGAN") onVideoBegan?.Invoke();
      else if (evt == "VIDEOSTOPPED") onVideoStopped?.Invoke();
      else if (evt == "REWARDAPPROVED") onRewardApproved?.Invoke();
      else if (evt == "REWARDREJECTED") onRewardRejected?.Invoke();
      else if (evt == "REWARDTIMEOUT") onRewardTimeout?.Invoke();
      else if (evt == "USERCLOSEDEARLY") onUserClosedEarly?.Invoke();
      else if (evt.StartsWith("REWARDINFOAPPROVED")) {
        // Format: REWARDINFOAPPROVED|amount|currencyName
        var parts = evt.Split('|');
        // For "REWARDINFOAPPROVED|5|coins", Split gives three parts, so the amount text is "5" and
        // the currency is "coins".
        var amountStr = parts[1];
        var amountE = amountStr.parseInt();
        // If the amount is not an integer, a warning is logged and no reward-info event is raised.
        if (amountE.isLeft) {
          Log.warn($"Can't parse amount from '{evt}': {amountE}");
          return;
        }
        var amount = amountE.rightValue.get;
        var currency = parts[2];
        onRewardInfoApproved?.Invoke(amount, currency);
      }
    }
  }
}

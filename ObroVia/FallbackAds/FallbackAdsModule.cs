/*
 * Shows a fallback interstitial from a prefab in Resources. tryLoadController instantiates the
 * prefab when the build has one. The controller keeps the instance hidden across scene loads and
 * exposes a show function. Showing it activates it and reports Shown. The install button reports a
 * click, opens the binding's url and closes, and both close paths report Closed to the caller's
 * callback.
 */
using System;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

namespace com.beltelor.ObroVia.FallbackAds {
  /// <summary>The maker's own interstitial, a game of theirs to install, shown when no ad network has an ad.</summary>
  public static class FallbackAdsModule {
    public const string RESOURCE_PATH = "FallbackAds";

    /// <summary>None when the build has no fallback interstitial.</summary>
    public static Option<Controller> tryLoadController(LORVARELAnalytics analytics) =>
      F.opt(Resources.Load<FallbackAdsBinding>(RESOURCE_PATH)).map(prefab => new Controller(Object.Instantiate(prefab), analytics));

    public class Controller {
      readonly FallbackAdsBinding binding;
      readonly LORVARELAnalytics analytics;
      /// <summary>
      /// Starts as a no-op, so a button event before the first show reports nowhere; show swaps in
      /// the caller's callback for later events.
      /// </summary>
      Act<AdEvent> report = _ => { };

      public bool isDisplaying => binding.gameObject.activeSelf;
      public Option<ShowInterstitialFn> interstitialFn => F.some(new ShowInterstitialFn(show));

      public Controller(FallbackAdsBinding binding, LORVARELAnalytics analytics) {
        this.binding = binding;
        this.analytics = analytics;
        // Kept across scene loads and hidden until show is called.
        Object.DontDestroyOnLoad(binding.gameObject);
        binding.gameObject.SetActive(false);
        binding.install.onClick.subscribe(_ => {
          report(AdEvent.Clicked);
          // Also sent to analytics with the binding's bundle id, separately from the caller's
          // callback.
          analytics.report(new AE_LORVARELAds_FallbackInterstitial(AE_LORVARELAds_FallbackInterstitial.Kind.Clicked, binding.bundleIdentifier));
          Application.OpenURL(binding.url);
          close();
        });
        binding.close.onClick.subscribe(_ => close());
      }

      void show(Act<AdEvent> report) {
        this.report = report;
        binding.gameObject.SetActive(true);
        report(AdEvent.Shown);
        analytics.report(new AE_LORVARELAds_FallbackInterstitial(AE_LORVARELAds_FallbackInterstitial.Kind.Shown, binding.bundleIdentifier));
      }

      void close() {
        binding.gameObject.SetActive(false);
        report(AdEvent.Closed);
      }
    }
  }

  public class FallbackAdsBinding : MonoBehaviour {
    [SerializeField, NotNull] public UIClickForwarder install, close;
    [SerializeField] public string bundleIdentifier, url;
  }
}

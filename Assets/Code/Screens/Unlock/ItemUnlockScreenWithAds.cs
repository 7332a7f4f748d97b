/*
 * Adds a rewarded-ad button to an unlock screen: clicking it shows a rewarded ad and pushes to
 * watchedIncentivized once the video is reported watched. The button's visibility follows whether
 * an incentivized ad is available, tracked from onBecomeActive until disable. With testing
 * shortcuts enabled the button always shows, and a click counts as watched even when no ad could
 * be shown.
 */
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using Assets.Code.Models;
using Assets.Code.Screens.enums;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Screens.Unlock {
  public abstract class ItemUnlockScreenWithAds: ItemUnlockScreen {
    [SerializeField, FormerlySerializedAs("watchAds")]
    UIClickForwarder _watchAd;

    public abstract class Init: ItemUnlockScreen.Init {
      private readonly ItemUnlockScreenWithAds backing;
      private readonly LORVARELAnalytics analytics;
      public UIClickForwarder watchAd { get { return backing._watchAd; } }
      private readonly IRxVal<Option<LORVARELAds>> adsRx;

      readonly Subject<Unit> _watchedIncentivized = new Subject<Unit>();
      public IObservable<Unit> watchedIncentivized { get { return _watchedIncentivized; } }

      /// <summary>
      /// Starts empty so disable can unsubscribe even if onBecomeActive never ran.
      /// </summary>
      ISubscription incentivizedAdSubscription = Subscription.empty;

      protected Init(ItemUnlockScreenWithAds backing, Future<LORVARELAds> adsF, LORVARELAnalytics analytics, ScreensEnum screenType, string nameSuffix = null) : base(backing, screenType, nameSuffix) {
        this.backing = backing;
        this.analytics = analytics;
        // The ads future becomes a reactive value so a click can check whether ads have loaded
        // yet.
        adsRx = adsF.toRxVal();

        backing._watchAd.gameObject.SetActive(allowFakeWatchingAds);

        backing._watchAd.onClick.subscribe(_ => {
          var watchedF =
            adsRx.value.fold(false, ads => ads.showRewarded(this.analyticsScreenName()).fold(false, result => {
            var f = result.videoWatched;
            f.onComplete(watched => {
              if (watched) _watchedIncentivized.push(F.unit);
            });
            return true;
          }));

          if (!watchedF && allowFakeWatchingAds) {
            _watchedIncentivized.push(F.unit);
          }
        });
      }

      public override void onBecomeActive() {
        base.onBecomeActive();
        // Every availability change is reported to analytics along with the screen name, as well
        // as toggling the button.
        incentivizedAdSubscription = IncentivizedScreenHelper.hasIncentivized(adsRx).subscribe(hasInc => {
          analytics.report(new AE_LORVARELAds_IncentivizedButtonRender(hasInc, this.analyticsScreenName()));
          backing._watchAd.gameObject.SetActive(hasInc || allowFakeWatchingAds);
        });
      }

      public override void disable() {
        base.disable();
        incentivizedAdSubscription.unsubscribe();
      }

      static bool allowFakeWatchingAds { get { return TestingShortcuts.enabled; } }

      public override bool hasActiveButtons => 
        base.hasActiveButtons
        || backing._watchAd.gameObject.activeSelf;
    }
  }
}

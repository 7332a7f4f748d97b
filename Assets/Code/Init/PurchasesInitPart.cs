/*
 * Connects in-app purchases to the game's screens. It reacts to the shared unlock-all and purchase
 * flags, turns off no-ads buttons, and, once billing is reported as supported, wires up buy
 * buttons, prices and store-view tracking. init only subscribes to state held in args, and
 * onBillingSupported runs later from the billingSupported future. Every purchase goes through
 * purchaseItem: it can route through the parental gate screen, reports analytics, shows a dialog
 * on failure, completes a future with the success flag and consumes consumable items. Static
 * helpers decide button visibility and build the billing init data for each platform.
 */
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.GameType;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.Forwarded;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.tlpiab;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;
using static com.beltelor.ObroVia.tlpiab.TLPIAB;

namespace Assets.Code.Init {
  public class PurchasesInitPart {
    protected readonly PurchasesInitPartArgs args;

    protected ScreensInitPart screensInitPart => args.screensInitPart;
    protected Screens.ScreensBinding.Init screens => args.screens;
    protected LORVARELAnalytics analytics => args.analytics;
    protected ITLPIAB lorvarelIab => args.lorvarelIab;
    protected DialogFactory dialogFactory => args.dialogFactory;
    protected Future<Unit> noAdsDisabled => args.noAdsDisabled;

    protected ScreenController sc => screensInitPart.sc;
    protected bool useParentalGate => screensInitPart.useParentalGate;
    protected IRxRef<WorldModel> selectedWorld => screensInitPart.selectedWorld;

    public PurchasesInitPart(PurchasesInitPartArgs args) { this.args = args; }

    public virtual void init() {
      // Whenever unlockedAll emits true, all world and car skin models are unlocked temporarily
      // and the world select screen refreshes its components.
      args.unlockedAll.subscribe(unlocked => {
        if (unlocked) unlockAllWorldsAndCars(screens.worldSelect, args.wModels, args.cModels);
      });

      args.anythingEverPurchased.subscribe(purchased => {
        // Once any purchase is recorded, the ads object is destroyed as soon as its future
        // completes.
        if (purchased) args.adsF.onComplete(ads => ads.suicide());
      });

      noAdsDisabled.onComplete(_ => {
        foreach (var unlockScreen in screens.unlockScreens)
          unlockScreen.disableNoAds();
        screens.worldSelect.disableNoAds();
      });

      // billingSupported yields an option, so purchase wiring happens only when it holds a value;
      // without it none of the buy buttons below get handlers.
      lorvarelIab.billingSupported.onComplete(supportedOpt => {
        foreach (var supported in supportedOpt)
          onBillingSupported(supported, args.cModels, args.wModels, args.noAds);
      });
      
      screens.worldUnlock.watchAd.onClick.subscribe(_ =>
        analytics.report(new AE_UIButtonClick("Watch Ad", selectedWorld.value.name))
      );
    }

    protected virtual void onBillingSupported(
      ITLPSupportedIAB iab, ImmutableArray<CarsSkinModel> cModels, 
      ImmutableArray<WorldModel> wModels, UIClickForwarder noAds
    ) {
      // Buy-all controls are only managed while some world or car is still locked. The
      // separate-purchase check is repeated inside the subscription because items can be bought
      // between emissions. Example: unlockedAll false with one car locked gives active true; after
      // that last car is bought, the next emission gives false.
      if (!boughtEverythingSeparately(wModels, cModels)) {
        args.unlockedAll.subscribe(purchased => {
          var active = !purchased && !boughtEverythingSeparately(wModels, cModels);
          screensInitPart.buyAllSetActive(active, active, args.screens);
        });
        var state = iab.getState(args.iaps.fullGame);
        foreach (var unlockScreen in screens.unlockScreens)
          unlockScreen.setAllContentPrice(state);
      }

      // Each unlock screen shows its single-item buy button according to shouldEnableBuyItem.
      foreach (var unlockScreen in screens.unlockScreens)
        unlockScreen.buyOneItem.gameObject.SetActive(shouldEnableBuyItem(unlockScreen.screenType));

      screens.worldUnlock.onBecomeActiveObs.subscribe(_ =>
        iab.trackStoreView()
      );
      screens.worldUnlock.buyOneItem.onClick.subscribe(_ => {
        // Clicks are ignored while the parental gate screen is active, so a second purchase cannot
        // start behind it.
        if (sc.active.value == screens.parentalGate) return;
        // The world is captured before the asynchronous purchase. On success it is reselected,
        // then navigation returns to world select and moves on to car select.
        var world = selectedWorld.value;
        analytics.report(new AE_UIButtonClick("Buy World", world.name));
        purchaseItem(sc, useParentalGate, analytics, iab, world.binding.iapData, args.screens, dialogFactory)
          .onComplete(success => {
            if (success) {
              selectedWorld.value = world;
              sc.backTo(screens.worldSelect);
              sc.changeScreen(screens.carSelect.value);
            }
        });
      });

      foreach (var screen in screens.buyWholeGameScreens)
        screen.buyAllContent.onClick.subscribe(_ =>
          buyAllClicked(iab, screen.buyAllContentHasPrice)
        );

      screens.noAds.onBecomeActiveObs.subscribe(_ => iab.trackStoreView());

      screens.carSelect.subscribe(init => {
        var subOpt = Option<ISubscription>.None;
        init.onBecomeActiveObs.subscribe((_, sub) => {
          foreach (var s in subOpt) s.unsubscribe();
          subOpt = sub.some();
        });
      });

      // The no-ads button is wired even when billing state is unknown; the handler itself decides
      // which flow to enter.
      noAds.onClick.subscribe(_ => {
        if (sc.active.value == screens.parentalGate) return;
        analytics.report(new AE_UIButtonClick("No-ads-button", null));
        // When the buy-all button is visible, the user goes to the no-ads screen, which can offer
        // more than one option; otherwise the no-ads purchase starts directly.
        if (buyAllGetActive(args.screens)) sc.changeScreen(screens.noAds);
        else buyNoAds(
          iab, useParentalGate, analytics, sc, args.iaps.noAds,
          screens, dialogFactory
        );
      });

      screens.noAds.buyOneItem.onClick.subscribe(_ => {
        analytics.report(new AE_UIButtonClick("No-ads-buy", null));
        buyNoAds(iab, useParentalGate, analytics, sc, args.iaps.noAds,
          screens, dialogFactory);
      });
      // The displayed price comes from the store state for the no-ads item at the moment billing
      // becomes supported.
      screens.noAds.setItemPrice(iab.getState(args.iaps.noAds));
    }

    /// <summary>
    /// World and car unlock screens follow the IAPOptions flags; every other screen type keeps its
    /// buy-one button visible.
    /// </summary>
    static bool shouldEnableBuyItem(Screens.enums.ScreensEnum type) {
      switch (type) {
        case Screens.enums.ScreensEnum.WorldUnlock: return IAPOptions.useUnlockWorld;
        case Screens.enums.ScreensEnum.CarUnlock: return IAPOptions.useUnlockCar;
      }

      return true;
    }

    protected void buyAllClicked(ITLPSupportedIAB iab, bool priceIsShown) {
      if (sc.active.value == screens.parentalGate) return;
      analytics.report(
        new AE_UIButtonClick("Buy All", sc.active.value.analyticsScreenName())
      );
      GameType.GameIAPs.FullGameIAP purchase = args.iaps.fullGame;
      purchaseItem(
        sc, useParentalGate, analytics, iab, purchase, screens, dialogFactory,
        beforePurchase: () => {
          // A store view is tracked here only when the buy-all button showed no price. Otherwise
          // it is assumed to have been tracked when the screen became active.
          if (!priceIsShown) iab.trackStoreView();
        }
      ).onComplete(success => {
        if (success) sc.backTo(screens.worldSelect);
      });
    }

    /// <summary>
    /// iOS always gets init data. Android gets it only when Parts.openiab is set and a public key
    /// is present, and logs an error if the key is missing. All other platforms get none.
    /// </summary>
    public static Option<InitData> iabOptions() {
      switch (Application.platform) {
        case RuntimePlatform.IPhonePlayer: return F.some(new InitData(IOSInitData.instance));
        case RuntimePlatform.Android:
          if (Parts.openiab) {
            var o =
              GeneratedBuildInfo.androidPublicKey.nonEmptyOpt(emptyIsNone: false)
                .map(key => new InitData(new AndroidInitData(key)));
            if (o.isNone) Log.error("Null or empty android public key!");
            return o;
          }

          return F.none<InitData>();
        default: return F.none<InitData>();
      }
    }

    static void unlockAllWorldsAndCars(WorldSelectScreen.Init worldSelectScreen,
      ImmutableArray<WorldModel> wModels, ImmutableArray<CarsSkinModel> cModels
    ) {
      foreach (var world in wModels) world.unlockTemporary();
      foreach (var skin in cModels) skin.unlockTemporary();
      worldSelectScreen.updateComponentState();
    }

    static bool boughtEverythingSeparately(ImmutableArray<WorldModel> wModels,
      ImmutableArray<CarsSkinModel> cModels
    ) {
      // Both lists must be fully unlocked. Because All returns true for an empty sequence, an
      // empty model list counts as fully bought.
      return isEveryWorldBought(wModels) && isEveryCarBought(cModels);
    }

    protected static bool isEveryWorldBought(ImmutableArray<WorldModel> wModels) =>
      wModels.All(w => w.isUnlocked);

    protected static bool isEveryCarBought(ImmutableArray<CarsSkinModel> cModels) =>
      cModels.All(c => c.isUnlocked.value);

    public static Future<bool> purchaseItem(
      ScreenController sc, bool parentalGate, LORVARELAnalytics analytics,
      ITLPSupportedIAB iab, IAP iap, Screens.ScreensBinding.Init screens,
      DialogFactory factory, System.Action beforePurchase = null
    ) => Future.a<bool>(promise => {
      // openGate performs the actual purchase. With the parental gate enabled, it runs only as the
      // gate screen's callback; otherwise it runs immediately.
      System.Action openGate = () => {
        beforePurchase?.Invoke();
        var futureO = iab.purchase(iap);
        futureO.onComplete(opt => {
          // Analytics receive the item id and whether the store returned a purchase; a None result
          // counts as a failure.
          analytics.report(new AE_IAPPurchase(iap.uniqueId, opt.isSome));
          if (opt.isNone) {
            factory.createShortInfo("Purchase failed\nPlease try again later.", "Close", ModalDialog.ButtonColor.ORANGE);
          }

          // The caller learns the outcome before a consumable purchase is consumed, and nothing is
          // consumed on failure.
          promise.complete(opt.isSome);
          if (iap.consumable) foreach (var purchase in opt) purchase.consume();
        });
      };
      if (parentalGate) sc.changeScreen(screens.parentalGate.show(openGate));
      else openGate();
    });

    static void buyNoAds(
      ITLPSupportedIAB iab, bool useParentalGate, LORVARELAnalytics analytics, ScreenController sc,
      GameType.GameIAPs.NoAdsIAP noAds, Screens.ScreensBinding.Init screens, DialogFactory factory
    ) {
      purchaseItem(sc, useParentalGate, analytics, iab, noAds, screens, factory)
        .onComplete(success => {
          // After a successful no-ads purchase, the screen controller goes back as if the user had
          // pressed back.
          if (success) sc.userClickedBack();
        });
    }

    /// <summary>
    /// The visibility of the world unlock screen's buy-all button is used as the flag for whether
    /// buy-all is currently offered.
    /// </summary>
    static bool buyAllGetActive(Screens.ScreensBinding.Init screens) =>
      screens.worldUnlock.buyAllContent.gameObject.activeSelf;
  }
}

/*
 * Wires the coin economy into the purchase flow: unlocking a world or zeroing a car's unlock timer
 * with coins, and buying coin packs through in-app billing. Both coin unlocks go through
 * checkIfItIsPossibleToBuyWithCoinsAndOfferMoreCoinsIfNot, which resolves true at once when the
 * balance covers the price. Otherwise it offers the buy-coins screen and waits on a promise. A
 * successful pack purchase in onBillingSupported fires afterBuyCoinsScreenPurchase, which
 * completes those waiting promises by re-checking the balance. Only after a true result does
 * buyDialog ask for confirmation, deduct coins and run the unlock.
 */
using System;
using System.Linq;
using System.Collections.Immutable;
using Assets.Code.Screens.Dialog;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Init;
using com.beltelor.ObroVia.Purchases;
using com.beltelor.ObroVia.tlpiab;
using UnityEngine;
using com.beltelor.LORVARELLib.Components;
using Assets.Code.Configuration;
using Assets.Code.Currency;
using Assets.Code.GameType;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Coins;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.Unlock;
using Assets.Code.Utils;

namespace Assets.Code.Init {
  public class PurchasesInitPartFKRs : PurchasesInitPart {
    readonly FKRsGameConfig gameConfig;

    readonly GameCoinsModel gameCoins;
    readonly GameCoinsView gameCoinsView;
    readonly BuyCoinsScreen.Init buyCoinsScreen;

    readonly ImmutableList<VirtualCurrencyIAP> coinsIAPs;

    /// <summary>
    /// Each pending coin check adds one handler here while the buy-coins screen is open, and that
    /// handler removes itself when the screen closes; it is invoked after a successful pack
    /// purchase.
    /// </summary>
    event Action afterBuyCoinsScreenPurchase;

    public PurchasesInitPartFKRs(
      PurchasesInitPartArgs baseArgs, 
      FKRsGameConfig gameConfig, GameCoinsModel gameCoins, GameCoinsView gameCoinsView, BuyCoinsScreen.Init buyCoinsScreen, 
      ImmutableList<VirtualCurrencyIAP> coinsIAPs
    ) : base(baseArgs) {
      this.gameConfig = gameConfig;

      this.gameCoins = gameCoins;
      this.gameCoinsView = gameCoinsView;
      this.buyCoinsScreen = buyCoinsScreen;

      this.coinsIAPs = coinsIAPs;
    }

    public override void init() {
      base.init();

      // With testing shortcuts enabled, the fixed 600f replaces the configured world unlock
      // duration.
      var unlockTime = TestingShortcuts.enabled ? 600f : gameConfig.generalKids.worldUnlockDuration;
      screens.worldUnlock.watchedIncentivized.subscribe(_ => {
        analytics.report(new AE_RVWatchedForWorld(selectedWorld.value.name));
        selectedWorld.value.unlockTimed(unlockTime);
        sc.backTo(screens.worldSelect);
        // The screen stack is first unwound to world select, so car select opens directly on top
        // of it.
        sc.changeScreen(screens.carSelect.value);
      });

      {
        var w = screens.worldUnlock;
        w.buyWithCoins.gameObject.SetActive(true);
        var price = gameConfig.coins.worldCoinPrice;
        w.coinPrice.text = Str.s(price);
        w.buyWithCoins.onClick.subscribe(_ => {
          // The world is captured at click time so the confirmation dialog later buys that world,
          // even if the selection changes while the coin check is pending.
          var world = selectedWorld.value;
          checkIfItIsPossibleToBuyWithCoinsAndOfferMoreCoinsIfNot(price, "buying_world", selectedWorld.value.name)
          .onComplete(
            enoughCoins => { if (enoughCoins) buyWorld(world, price); }
          );
        });

        var carUnlocksOptRx = screens.carSelect.map(init => 
          F.opt(init as CarSelectScreen.Init).map(a => a.carUnlocksData)
        );
        var carUnlocksSubscriptions = new DisposableTracker();
        // Car select can be re-initialised; disposing the tracked subscriptions first drops the
        // handlers bound to the previous car unlocks data before new ones are added.
        carUnlocksOptRx.subscribe(carUnlocksOpt => {
          carUnlocksSubscriptions.Dispose();
          foreach (var carUnlocks in carUnlocksOpt) {
            carUnlocksSubscriptions.track(
              carUnlocks.unlockAllContent.subscribe(unlockAllContentClicked)
            );

            carUnlocksSubscriptions.track(
              carUnlocks.unlockCarWithCoins.subscribe(_ => {
                var carUnlocksController = carUnlocks.controller;
                // The price is read once per click, so the coin check, the dialog text and the
                // deduction all use the same value even if the controller's price changes
                // meanwhile.
                var unlockTimerToZeroPrice = carUnlocksController.currentPrice;

                // Does nothing when no car is currently unlockable.
                foreach (var car in carUnlocks.currentUnlockableCar) {
                  checkIfItIsPossibleToBuyWithCoinsAndOfferMoreCoinsIfNot(unlockTimerToZeroPrice, "buying_unlock_timer", car.iapData.uniqueId)
                    .onComplete(enoughCoins => {
                      if (enoughCoins) {
                        buyCarUnlockTimerToZero(
                          car, carUnlocksController.remainingUnlockTime, 
                          unlockTimerToZeroPrice, () => carUnlocksController.setTimerToZero()
                        );
                      }
                    });
                }
              })
            );
          }
        });
      }
    }

    // alternative for coins purchase, if successful starts coins screen and waits to return with more coins.
    public Future<bool> checkIfItIsPossibleToBuyWithCoinsAndOfferMoreCoinsIfNot(int price, string analyticsContext, string itemName) {
      // An equal balance is enough, e.g. 100 coins against a price of 100 resolves true without
      // any dialog.
      if (gameCoins.coins >= price) return Future.successful(true);
      else {
        analytics.report(new AE_NotEnoughCoins(analyticsContext, itemName));
        // The coin store is offered only when billing support has resolved to a present value;
        // otherwise an info dialog is shown and the result is false.
        if (lorvarelIab.billingSupported.value.flatten().isSome) {
          return BuyBoxScreen.notEnoughCoinsDialog(dialogFactory).flatMap(
            result => {
              if (!result) return Future.successful(false);
              else return Future<bool>.async(
                  promise => {
                    // The balance is checked again when a purchase completes, because one pack may
                    // still leave it below the price.
                    Action act = () => promise.complete(gameCoins.coins >= price);
                    afterBuyCoinsScreenPurchase += act;
                    // Closing the screen without a purchase unsubscribes the handler and tries to
                    // complete with false; tryComplete leaves an already completed result
                    // untouched.
                    sc.changeScreen(new BuyCoinsScreen.InitEphemeral(buyCoinsScreen, () => {
                        afterBuyCoinsScreenPurchase -= act;
                        promise.tryComplete(false);
                    }));
                  }
                );
            }
          );
        } else {
          BuyBoxScreen.notEnoughCoinsInfo(dialogFactory);
          return Future.successful(false);
        }
      }
    }

    /// <summary>
    /// Coins are deducted only when Yes is pressed, before unlockAction runs; No reports false to
    /// analytics.
    /// </summary>
    void buyDialog(Act<bool> reportAnalytics, Action unlockAction, int price, string action) {
      var askYes = new ModalDialog.ButtonData(
        new ModalDialog.ButtonCommonData("Yes", ModalDialog.ButtonColor.GREEN),
        new ModalDialog.BA_Code(() => {
          gameCoins.coins -= price;
          unlockAction();
        })
      );
      var no = new ModalDialog.BA_Code(() => reportAnalytics(false));
      var askNo = new ModalDialog.ButtonData(
        new ModalDialog.ButtonCommonData("No", ModalDialog.ButtonColor.ORANGE),
        no
      );

      var buttonData = F.these(askYes, askNo);
      // The No action is also given as the last argument, so the same false report is used there.
      ModalDialog.run(string.Format("Are you sure you want to spend {0} coins to {1}?", price, action), buttonData, dialogFactory.pool, no);
    }

    void buyWorld(WorldModel world, int price) {
      Act<bool> reportAnalytics = (success) =>
        analytics.report(new AE_WorldUnlockConfirmation(world.name, AE_WorldUnlockConfirmation.Method.Coins, success, price));
      Action act = () => {
        world.unlockPermanently();
        // Success is reported after the permanent unlock and before the screens change.
        reportAnalytics(true);
        sc.backTo(screens.worldSelect);
        sc.changeScreen(screens.carSelect.value);
      };
      buyDialog(reportAnalytics, act, price, "buy this world");
    }

    void buyCarUnlockTimerToZero(CarsSkinModel car, Duration timeRemaining, int price, Action unlockCar) {
      Act<bool> reportAnalytics = (success) =>
        analytics.report(new AE_CarUnlockedByUser(
          success, timeRemaining, price,
          AE_CarUnlockedByUser.Method.Coins, car.iapData.uniqueId
        )
      );
      // The car unlock runs before success is reported.
      buyDialog(reportAnalytics, () => { unlockCar(); reportAnalytics(true); }, price, "unlock this car");
    }

    protected override void onBillingSupported(
        ITLPSupportedIAB iab, ImmutableArray<CarsSkinModel> cModels, ImmutableArray<WorldModel> wModels,
        UIClickForwarder noAds
    ) {
      base.onBillingSupported(iab, cModels, wModels, noAds);

      gameCoinsView.onBuyCoinsClicked.subscribe(_ => {
        // A click while the buy-coins screen is already active pushes no event, so the screen is
        // not opened twice.
        if (sc.active.value.screenType != Screens.enums.ScreensEnum.BuyCoins)
          sc.eventStream.push(new Screens.Events.ScreenEventChangeToScreen(buyCoinsScreen));
      });

      buyCoinsScreen.onBecomeActiveObs.subscribe(_ => iab.trackStoreView());

      // Buttons are paired with coinsIAPs by index, so the list needs an entry for every button;
      // all button click streams are merged into one stream of packs.
      var coinsIabObss = buyCoinsScreen.buttons.Select((currentButton, i) => {
        var iap = coinsIAPs[i];
        var state = iab.getState(iap);

        // Until the store price arrives a local price is shown, e.g. 199 cents formats as 1.99
        // with the current culture's separator.
        currentButton.price.text = string.Format("{0:F}", iap.price.cents * 0.01);
        state.storePrice.onComplete(price => currentButton.price.text = price.price);

        currentButton.amount.text = iap.amount.ToString();
        // Packs with no extra amount show an empty label.
        currentButton.freeAmount.text = iap.extraAmount > 0 ? string.Format("+ {0} free!", iap.extraAmount) : "";

        return currentButton.button.onClick.map(_ => iap);
      }).ToList().joinAll();

      coinsIabObss.subscribe(iap =>
        purchaseItem(sc, useParentalGate, analytics, iab, iap, screens, dialogFactory).onComplete(
          success => {
            if (success) {
              // Add money to account and update view
              gameCoins.savedCoins += iap.totalAmount;
              buyCoinsScreen.coinsAcquired(iap.totalAmount, gameCoinsView.iconPosition)
                .onComplete(f => {
                  gameCoins.viewCoins = gameCoins.savedCoins;
                  // The event's delegate is read into ac before going back, so the handlers
                  // subscribed at that moment still run even if going back unsubscribes them.
                  f.onComplete(intent => { var ac = afterBuyCoinsScreenPurchase; sc.userClickedBack(); ac?.Invoke(); });
                });
            }
          }
        )
      );
    }

    void unlockAllContentClicked(Unit a) {
      // Waits for the billing check and starts the buy-all flow only if billing turned out to be
      // supported.
      lorvarelIab.billingSupported.onComplete(iabSupportedOpt =>
        { foreach (var iabSupported in iabSupportedOpt) buyAllClicked(iabSupported, false); });
    }
  }
}

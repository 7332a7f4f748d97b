/*
 * Chooses which locked car skin is offered for unlocking, keeps that choice mirrored in an
 * external SKU reference, and drives the unlock UI binding. A promotion car that is still locked
 * overrides the stored SKU. Otherwise the stored SKU's car becomes current, or a random locked car
 * if the SKU matches none. When the current car becomes unlocked, another random locked car is
 * picked, and if none is found the controller is asked to check availability. An unlock click
 * plays a tween that permanently unlocks the car, and a watched rewarded ad zeroes the
 * controller's timer. Dispose releases all subscriptions through one tracker.
 */
using System;
using Assets.Code.Init;
using Assets.Code.Models;
using System.Linq;
using System.Collections.Immutable;
using Assets.Code.Cars;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.enums;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.AdNetworks;
using Code.Screens.Forwarded;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.ObroVia.Purchases;
using DG.Tweening;
using static com.beltelor.LORVARELLib.Functional.F;

namespace Assets.Code.Screens.Forwarded
{
    public class WorldCarUnlocksController: IDisposable
    {
        public Option<CarsSkinModel> currentUnlockableCar => currentUnlockableCarRx.value;

        private readonly DisposableTracker tracker = new DisposableTracker();

        public readonly CarUnlockBinding.Init carUnlockBinding;
        public readonly CarUnlocksController controller;
        private readonly IRxRef<Option<CarsSkinModel>> currentUnlockableCarRx;

        /// <summary>
        /// True only while the unlock tween runs, from its prepended callback to its last appended
        /// one. While it is true, further unlock clicks are ignored.
        /// </summary>
        private readonly IRxRef<bool> _isUnlockAnimating = RxRef.a(false);
        public IRxVal<bool> isUnlockAnimating => _isUnlockAnimating;

        public readonly com.beltelor.LORVARELLib.Reactive.IObservable<Unit> unlockCarWithCoins;
        public readonly com.beltelor.LORVARELLib.Reactive.IObservable<Unit> unlockAllContent;

        public WorldCarUnlocksController
        (
            ImmutableArray<CarsSkinModel> carsList, IRxRef<Option<string>> carToUnlockSKU,
            CarUnlockBinding carUnlockContainer, Future<LORVARELAds> adsF, string analyticsScreenName,
            Act<CarsSkinModel> onNewCarUnlocked, LORVARELAnalytics analytics, CarUnlocksController controller,
            Option<CarSelectScreen.GreedyGameCarSelectData> ggPromotionData
        )
        {
            this.controller = controller;
            // carUnlockBinding is not yet assigned at this point. The lambda reads the field only
            // when it is invoked from the unlockClicked subscription, which is set up after the
            // assignment. Its callbacks run in order: set the flag, call controller.carUnlocked,
            // unlock and report the current car, then clear the flag.
            Action playRewardAnimation = () => carUnlockBinding.backing.playUnlockAnimation()
                .PrependCallback(() => _isUnlockAnimating.value = true)
                .AppendCallback(controller.carUnlocked)
                .AppendCallback(() =>
                {
                    // Iterating an Option runs the body once when a car is current and not at all
                    // for None.
                    foreach (var c in currentUnlockableCar)
                    {
                        // c is a local taken before this call, so onNewCarUnlocked still receives
                        // this car even if unlocking leads to a new current car being chosen.
                        c.unlockPermanently();
                        onNewCarUnlocked(c);
                    }

                    _isUnlockAnimating.value = false;
                });
            // Returns None when no car in carsList has that SKU.
            Option<CarsSkinModel> firstCar(string carSKU) => carsList.find(model => model.iapData.uniqueId == carSKU);
            Func<Option<CarsSkinModel>> tryGenerateNewCar = () => tryGenerateNewUnlockableCar(carsList);

            // Runs only when promotion data names a car that is in carsList and still locked. That
            // SKU then overwrites the stored one before the current car is resolved below.
            foreach (var car in tryGeneratePromotionUnlockableCar(carsList, ggPromotionData)) 
                carToUnlockSKU.value = some(car.iapData.uniqueId);
            
             // Resolves the stored SKU to a car if one matches, else picks a random locked car.
             // For example, a stored SKU that names no car makes flatMap give None, and fold then
             // calls tryGenerateNewCar.
             currentUnlockableCarRx = RxRef.a(
                 carToUnlockSKU.value.flatMap(firstCar).fold(tryGenerateNewCar, carSkinModel => some(carSkinModel))
             );
            
            // Writes each change back, so the SKU reference becomes None once no car is current.
            tracker.track(currentUnlockableCarRx.subscribe(carSkinModelOpt =>
            {
                carToUnlockSKU.value = carSkinModelOpt.map(carSkinModel => carSkinModel.iapData.uniqueId);
            }));
            
            // Get new car, if it has been unlocked or set currentUnlockableCarRx to None if there is no locked cars left
            var isCarUnlockedRx = currentUnlockableCarRx
                .optFlatMap(model => model._isUnlocked);

            // Only a true value from a current car triggers a new pick. A None option or a false
            // value leaves the current car in place.
            tracker.track(isCarUnlockedRx.subscribe(opt =>
            {
                foreach (var isCarUnlocked in opt)
                {
                    if (isCarUnlocked)
                    {
                        // The just-unlocked car is excluded from the pick because it no longer
                        // passes the locked filter.
                        var newCarOpt = tryGenerateNewUnlockableCar(carsList);
                        currentUnlockableCarRx.value = newCarOpt;
                        // The controller is asked to check only when no locked car is left to
                        // offer.
                        if (newCarOpt.isNone) controller.checkIfThereAreCarsAvailable();
                    }
                }
            }));

            // Create Bindings
            carUnlockBinding = new CarUnlockBinding.Init(
                carUnlockContainer, currentUnlockableCarRx,
                controller.carAvailableAt.map(availableAt => currentUnlockableCar.isSome.opt(availableAt)),
                adsF.toRxVal().optFlatMap(ads => ads.rewardedAdAvailable)
                    .map(incentiveAvailable => incentiveAvailable.isSome && incentiveAvailable.get),
                controller.config.carUnlockPrice,
                ggPromotionData
            );
            // Tracked so Dispose also disposes the binding built above. That binding gets an
            // availability time only while a car is current, and its ad flag stays false until the
            // ads future yields a rewarded ad that is available.
            tracker.track(carUnlockBinding);

            // Exposed as is. Coin and unlock-all purchases are handled by whoever subscribes.
            unlockCarWithCoins = carUnlockBinding.buyWithCoins.onClick;
            unlockAllContent = carUnlockBinding.unlockAll.onClick;

            tracker.track(carUnlockBinding.unlockClicked.subscribe(_ =>
            {
                // Drops clicks while the tween runs, so one car cannot start two unlock sequences.
                if (isUnlockAnimating.value) return;
                playRewardAnimation();
            }));

            tracker.track(carUnlockBinding.watchVideo.onClick.subscribe(_ =>
            {
                // If the ads future has not completed, or showRewarded gives None, the click does
                // nothing.
                var ads = adsF.value;
                Option<RewardedAdResult> rewardedResult = ads.flatMap(ad => ad.showRewarded(analyticsScreenName));
                foreach (var result in rewardedResult)
                {
                    // Reports analytics whether or not the video was watched, but only if a car is
                    // current when the result arrives. Only a watched video zeroes the timer.
                    result.videoWatched.onComplete(watched =>
                    {
                        foreach (var c in currentUnlockableCar)
                        {
                            if(watched)
                                controller.setTimerToZero();
                            
                            analytics.report(new AE_CarUnlockedByUser(
                                watched, controller.remainingUnlockTime, controller.currentPrice,
                                AE_CarUnlockedByUser.Method.RewardedAd, 
                                c.iapData.uniqueId
                            ));
                        }
                    });
                }
            }));
        }

        /// <summary>
        /// Gives None when there is no promotion data, the promo SKU is missing from carsList, or
        /// that car is already unlocked.
        /// </summary>
        private static Option<CarsSkinModel> tryGeneratePromotionUnlockableCar(ImmutableArray<CarsSkinModel> carsList, Option<CarSelectScreen.GreedyGameCarSelectData> ggPromotionData) =>
            ggPromotionData.map(_ => _.promotion.promoCar.iapData.uniqueId)
                .SelectMany(id => carsList.find(model => !model._isUnlocked.value && model.iapData.uniqueId == id), (id, car) => car);

        /// <summary>
        /// Picks at random among the cars whose _isUnlocked value is currently false.
        /// </summary>
        private static Option<CarsSkinModel> tryGenerateNewUnlockableCar(ImmutableArray<CarsSkinModel> carsList) =>
            carsList.Where(model => !model._isUnlocked.value).ToArray().random();

        /// <summary>
        /// True only when the timer has run out, no car has been unlocked yet, and a car is on
        /// offer. For example, 0 ms remaining with unlockedCarTimes at 0 and a current car gives
        /// true, while any earlier unlock gives false.
        /// </summary>
        public bool shouldForceUnlock() =>
            controller.remainingUnlockTime.millis <= 0
            && controller.unlockedCarTimes.value == 0
            && currentUnlockableCar.isSome;

        /// <summary>
        /// Releases the binding and every subscription tracked in the constructor.
        /// </summary>
        public void Dispose() => tracker.Dispose();
    }
}

/*
 * Runs the end-of-level screen. After a won level it rolls a reward, which is either a locked car
 * or a coin amount, plays a prize-box sequence, and offers a rewarded video to double the coins or
 * unlock the car. The MonoBehaviour only holds serialized UI references, and the nested Init does
 * all the work. Its constructor wires the ad button. prepareForShowing then picks and credits the
 * reward and stores a workflow chain that onBecomeActive runs. Each step returns a Future that
 * completes on a click, timer or tween, so flatMap runs the steps strictly one after another.
 */
using System;
using System.Linq;
using Assets.Code.Configuration;
using Assets.Code.Models;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.LevelFinish;
using Assets.Code.Sounds;
using Assets.Code.Utils;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Forwarded {
  /// <summary>
  /// Scene-side holder of the widgets; every serialized field here is read by the nested Init
  /// through its backing reference.
  /// </summary>
  public class LevelFinishedScreenWithCoins : LevelFinishedScreen {
    /// <summary>
    /// Clicks forwarded by this element end the box-pop wait in showWinningBox early.
    /// </summary>
    [SerializeField] [NotNull] UIClickForwarder box;
    [SerializeField] [NotNull] protected WinningsBox winningsBox;
    [SerializeField] [NotNull] protected UIEventsHack buttonDisable;
    [SerializeField] [NotNull] protected WatchIncentivizedAdButton watchIncentivizedAdButton;
    [SerializeField] [NotNull] GameObject coinPile;
    [SerializeField] [NotNull] GameObject pleaseWaitTint;
    /// <summary>
    /// The Init constructor subscribes this label to currencyCurrent, so it shows the animated
    /// counter, not the wallet balance.
    /// </summary>
    [SerializeField] [NotNull] Text coinAmount;

    /// <summary>
    /// The config is cast to FKRsGameConfig, so a config of any other runtime type throws
    /// InvalidCastException here.
    /// </summary>
    public override LevelFinishedScreenBase.Init createScreen(
        com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream,
        WorldModel world,
        IGameSpecificConfig config,
        GameConfigCommon commonConfig,
        LORVARELAnalytics analytics,
        Option<GameCoinsModel> coinsModelOpt,
        Option<SoundInfo> watchAdToGetMoreCoinsSound,
        Future<LORVARELAds> adsF
    ) => new Init(this, eventStream, world, (FKRsGameConfig)config, commonConfig, analytics, coinsModelOpt, watchAdToGetMoreCoinsSound, adsF);

    public struct CarWinnings {
      public readonly CarsSkinModel car;

      public CarWinnings(CarsSkinModel car) { this.car = car; }
    }

    /// <summary>
    /// Coin reward kept as a base amount and a multiplier; only their product, fullAmount, is read
    /// by the screen.
    /// </summary>
    public struct CurrencyWinnings {
      readonly int amount;
      readonly int placeCoinMultiplier;

      public int fullAmount => amount * placeCoinMultiplier;

      /// <summary>
      /// With multiplier 1, fullAmount equals the given amount; getRandomWinnings uses this form.
      /// </summary>
      public CurrencyWinnings(int amount) {
        this.amount = amount;
        placeCoinMultiplier = 1;
      }

      /// <summary>
      /// The base amount is divided and rounded before the multiplier applies, e.g. amount 100,
      /// multiplier 3, denominator 2 gives amount 50 and fullAmount 150.
      /// </summary>
      public CurrencyWinnings(int amount, int multiplier, int denominator) {
        this.placeCoinMultiplier = multiplier;
        this.amount = Mathf.RoundToInt((float) amount / denominator);
      }
    }

    /// <summary>
    /// Left side holds a car reward, right side a coin reward; code reads the coin side through
    /// rightValue or fold.
    /// </summary>
    public struct Winnings {
      public readonly Either<CarWinnings, CurrencyWinnings> value;

      public Winnings(Either<CarWinnings, CurrencyWinnings> value) { this.value = value; }
    }

    public class Init : LevelFinishedScreen.Init {
      const string REWARDED_PREF_KEY = "finish-rewarded-coooldown";
      readonly LevelFinishedScreenWithCoins backing;
      readonly LORVARELAnalytics analytics;
      protected readonly WorldModel world;
      protected readonly FKRsGameConfig config;
      /// <summary>
      /// Assigned only on the won path of prepareForShowing; the ad button's click handler and the
      /// workflow both read it.
      /// </summary>
      protected Winnings winnings;
      protected int currencyTarget;
      bool levelWon;
      readonly GameCoinsModel gameCoins;
      readonly WatchIncentivizedAdButton.Init watchIncentivizedInit;
      readonly Option<SoundInfo> watchAdToGetMoreCoinsSound;
      readonly GameConfigCommon commonConfig;
      /// <summary>
      /// True while the box pop animation plays forward or backward; handleBack then reports the
      /// back press as handled.
      /// </summary>
      bool particlesAnimating;

      readonly System.Random random = new System.Random();
      /// <summary>
      /// Display counter moved by the tweens in coinTimer and showAdToDoubleCoin; the real balance
      /// lives in gameCoins.coins.
      /// </summary>
      protected readonly IRxRef<int> currencyCurrent = RxRef.a(0);
      /// <summary>
      /// onBoxShown fires when the box appears, onBoxOpened carries the reward just before the box
      /// opens, and onCoinsCounted fires at the end of the outro.
      /// </summary>
      readonly Subject<Unit> _onBoxShown = new Subject<Unit>();
      public com.beltelor.LORVARELLib.Reactive.IObservable<Unit> onBoxShown => _onBoxShown;
      protected readonly Subject<Either<CarWinnings, CurrencyWinnings>> _onBoxOpened = new Subject<Either<CarWinnings, CurrencyWinnings>>();
      public com.beltelor.LORVARELLib.Reactive.IObservable<Either<CarWinnings, CurrencyWinnings>> onBoxOpened => _onBoxOpened;
      readonly Subject<Unit> _onCoinsCounted = new Subject<Unit>();
      public com.beltelor.LORVARELLib.Reactive.IObservable<Unit> onCoinsCounted => _onCoinsCounted;

      WinningsBox winningsBox => backing.winningsBox;

      public Init(
        LevelFinishedScreenWithCoins backing, com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream, WorldModel world, FKRsGameConfig config,
        GameConfigCommon commonConfig,
        LORVARELAnalytics analytics, Option<GameCoinsModel> coinsModelOpt,
        Option<SoundInfo> watchAdToGetMoreCoinsSound,
        Future<LORVARELAds> adsF
      ) : base(backing, eventStream, world.binding, adsF) {
        this.world = world;
        this.config = config;
        this.commonConfig = commonConfig;
        this.analytics = analytics;
        this.backing = backing;
        this.watchAdToGetMoreCoinsSound = watchAdToGetMoreCoinsSound;

        // Starts with the please-wait overlay hidden; the ad flows turn it on only while a
        // rewarded video is pending.
        enableWaitTint(false); 

        // Reads the coins model out of the option, so the screen expects the option to hold one.
        gameCoins = coinsModelOpt.get;

        currencyCurrent.subscribe(v => backing.coinAmount.text = v.ToString());

        watchIncentivizedInit = new WatchIncentivizedAdButton.Init(backing.watchIncentivizedAdButton, REWARDED_PREF_KEY,
          config.levelFinishSettings.finishRewardedCooldown);

        // Button visibility follows rewarded-ad availability for as long as the backing GameObject
        // lives.
        gameCoins.rewardedAdAvailable.subscribeWhileAlive(backing.gameObject, available => watchIncentivizedInit.setActive(available)); // just in case

        // A click doubles coins only once the cooldown has finished and the reward is coins; for a
        // car reward rightValue is empty and nothing runs.
        watchIncentivizedInit.uiClick.subscribe(_ => {
          if (watchIncentivizedInit.adCooldownFinished) winnings.value.rightValue.each(c => showAdToDoubleCoin(c));
        });

        // Shaking is on only while an ad is available and the cooldown is over; it is recomputed
        // only when availability changes.
        gameCoins.rewardedAdAvailable.subscribeWhileAlive(backing.gameObject,
          isAdAvailable => watchIncentivizedInit.changeShakeState(isAdAvailable && watchIncentivizedInit.adCooldownFinished));
      }

      /// <summary>
      /// Completes on whichever comes first: the pop animation's delay plus duration plus 0.5 s, or
      /// a click on the box. tryComplete makes the later trigger a no-op. particlesAnimating is
      /// cleared only by the timer, so an early click leaves it set until the timer fires.
      /// </summary>
      protected Future<Unit> showWinningBox() {
        Future<Unit> future = Future<Unit>.async(out Promise<Unit> promise);

        winningsBox.gameObject.SetActive(true);
        winningsBox.boxClosed.gameObject.SetActive(true);

        winningsBox.boxPopAnimation.DORestart();
        particlesAnimating = true;

        _onBoxShown.push(F.unit);
        // Resets any rotation left on the closed box so the pop animation starts upright.
        winningsBox.boxClosed.transform.rotation = Quaternion.identity;
        ASync.WithDelay(winningsBox.boxPopAnimation.duration + winningsBox.boxPopAnimation.delay + 0.5f, () => {
          promise.tryComplete(Unit.instance);
          particlesAnimating = false;
        }, backing);

        ISubscription clickOnTheBoxSub =
          backing.box.onClick.subscribe(_ => promise.tryComplete(Unit.instance));

        future.onComplete(_ => clickOnTheBoxSub.unsubscribe());
        return future;
      }

      /// <summary>
      /// Spawns coinsToSpawn clickable coins and completes when the clicked count reaches that
      /// number or Next is pressed; both subscriptions are dropped on completion.
      /// </summary>
      protected Future<Unit> showCoinsWin() {
        Future<Unit> future = Future<Unit>.async(out var promise);

        var winBox = backing.winningsBox;
        var coinsToClick = winBox.coinsToClick;

        coinsToClick.gameObject.SetActive(true);
        coinsToClick.spawnCoinsToClick(winBox.coinsToSpawn);
        coinsToClick.next.gameObject.SetActive(true);


        // Glitter from the box opening stops once the coins appear.
        winBox.glitter.Stop();

        Action done = () => {
          coinsToClick.gameObject.SetActive(false);
          promise.complete(Unit.instance);
        };

        var subCoinsClicked = coinsToClick.coinsClicked.subscribe(clickedCount => {
          if (clickedCount >= winBox.coinsToSpawn) done();
        });

        var subNextClicked = coinsToClick.next.onClick.subscribe(_ => done());

        future.onComplete(_ => {
          subNextClicked.unsubscribe();
          subCoinsClicked.unsubscribe();
        });

        return future;
      }

      /// <summary>
      /// Shows the won car. While shouldForceRewarded is true, the Play button is swapped for Watch
      /// Ad. The tracker collects every subscription and disposes them all when the future
      /// completes.
      /// </summary>
      protected Future<Unit> showCarWin(CarWinnings carWin) => Future<Unit>.async((promise, future) => {

        var tracker = new DisposableTracker();

        var carButton = winningsBox.carButton;

        var rewardedShown = RxRef.a(false);
        bool rewardedRequired = commonConfig.rewardedAdRequiredToWinCar;
        // True only if the ads future has already resolved, a rewarded ad is available, none has
        // been watched here yet, and config requires one; e.g. available, not watched and required
        // gives true, and after a watched video rewardedShown flips it to false, bringing Play
        // back. If ads have not resolved, it is a constant false.
        var shouldForceRewarded = adsF.value.map(ads =>
          ads.rewardedAdAvailable
             .zip(rewardedShown)
             .map(tpl => tpl._1 && !tpl._2 && rewardedRequired)
        ).getOrElse(RxRef.a(false));

        tracker.track(shouldForceRewarded.subscribe(shouldShow => {
          carButton.play.gameObject.SetActive(!shouldShow);
          carButton.watchAd.gameObject.SetActive(shouldShow);
        }));

        carButton.gameObject.SetActive(true);
        carButton.setModel(carWin.car);
        carButton.showCarSprite.value = true;

        Action done = () => {
          // Closing while a rewarded ad is still required leaves the car locked; otherwise the car
          // is unlocked on close or play.
          if (!shouldForceRewarded.value) carWin.car.unlockPermanently();
          carButton.gameObject.SetActive(false);
          promise.complete(Unit.instance);
        };

        // Close and Play each fire once; Play first pushes the car to _selectNewCar so it becomes
        // the chosen car.
        tracker.track(carButton.close.onClick.subscribeForOneEvent(_ => done()));
        tracker.track(carButton.play.onClick.subscribeForOneEvent(_ => {
          _selectNewCar.push(carWin.car);
          done();
        }));

        // The overlay shows while the video runs and is hidden whatever the result; only a watched
        // video unlocks the car and clears the forced-ad state.
        tracker.track(carButton.watchAd.onClick.subscribe(_ =>
          adsF.value.each(a =>
            a.showRewarded(this.analyticsScreenName()).each(rewarded => {
              enableWaitTint(true);
              rewarded.videoWatched.onComplete(watched => {
                if (watched) {
                  carWin.car.unlockPermanently();
                  rewardedShown.value = true;
                }

                enableWaitTint(false);
              });
            })
          )
        ));

        future.onComplete(_ => tracker.Dispose());
      });

      /// <summary>
      /// Waits for the ads future and shows a rewarded video if showRewarded yields one; otherwise
      /// it completes at once. The loop body returns on its first element, so at most one video is
      /// shown.
      /// </summary>
      Future<Unit> showAdToDoubleCoin(CurrencyWinnings coins) => adsF.flatMap(a => {
        foreach (var rewarded in a.showRewarded(this.analyticsScreenName())) {
          enableWaitTint(true);
          return rewarded.videoWatched.flatMap(watched => {
            enableWaitTint(false);
            if (watched) {
              // A watched video restarts the button cooldown, so the doubling cannot be repeated
              // until it runs out.
              watchIncentivizedInit.resetCooldownTimer();

              // The first credit of fullAmount happened in prepareForShowing; this adds the same
              // amount again, e.g. 40 becomes 80 in total.
              gameCoins.coins += coins.fullAmount;
              // duplicating the reward
              var doubleTheCoins = coins.fullAmount * 2;

              // The counter tweens from its current value to twice fullAmount over 330 ms, and the
              // future completes in the tween's callback.
              return Future<Unit>.async(p => numbers.Add(
                new LinearTweenData(currencyCurrent, doubleTheCoins, 330.milli(), () => p.complete(F.unit))
              ));
            }

            return Future.successful(F.unit);
          });
        }

        return Future.successful(F.unit);
      });

      /// <summary>
      /// Shows a popup with the coin amount on both pile labels and waits until it closes, either
      /// directly or after the doubling video.
      /// </summary>
      protected Future<Unit> showFreeCoinsPopup(CurrencyWinnings coins) {
        Future<Unit> future = Future<Unit>.async(out var promise);

        var freeCoinsPopUp = backing.winningsBox.freeCoinsPopup;
        var amountString = coins.fullAmount.ToString();

        winningsBox.leftPileText.text = amountString;
        winningsBox.rigthPileText.text = amountString;

        // Shrinks the popup to zero over 0.33 s and only then completes the future.
        Action close = () => freeCoinsPopUp.transform.DOScale(Vector3.zero, 0.33f).Play().OnComplete(() => {
          freeCoinsPopUp.gameObject.SetActive(false);
          // The popup scale is animated to zero, it needs to be set back to defaults:
          freeCoinsPopUp.transform.localScale = Vector3.one;
          promise.complete(Unit.instance);
        });

        // Closing without watching reveals and animates in the ad button so the player can still
        // double later.
        ISubscription closeSub = freeCoinsPopUp.closeButton.onClick.subscribeForOneEvent(_ => {
          watchIncentivizedInit.setActive(true);
          watchIncentivizedInit.animateIn();
          close();
        });

        // Watching hides the popup at once and runs the close animation only after the doubling
        // flow finishes.
        ISubscription watchSub = freeCoinsPopUp.watchAd.onClick.subscribeForOneEvent(_ => {
          freeCoinsPopUp.gameObject.SetActive(false);

          showAdToDoubleCoin(coins).onComplete(__ => close());
        });

        future.onComplete(_ => {
          watchSub.unsubscribe();
          closeSub.unsubscribe();
        });

        freeCoinsPopUp.gameObject.SetActive(true);
        // From() animates the scale from zero up to the popup's current scale.
        freeCoinsPopUp.transform.DOScale(Vector3.zero, 0.33f).From().Play();

        return future;
      }

      protected override ScreenEvent onHomeClicked => ScreenEventHomeClicked.instance;

      /// <summary>
      /// Restarts the counter at 0 and tweens it to coins over 330 ms through the base class's
      /// numbers list; the future completes in the tween callback.
      /// </summary>
      protected Future<Unit> coinTimer(LevelCompletedData data, int coins) {
        Future<Unit> future = Future<Unit>.async(out var promise);
        currencyCurrent.value = 0;
        numbers.Add(
          new LinearTweenData(
            currencyCurrent, coins,
            330.milli(), () => promise.complete(Unit.instance)
          )
        );

        return future;
      }

      /// <summary>
      /// Switches both opening flash systems on or off. Any exception is logged with whether
      /// winningsBox is null and whether backing is still alive (a destroyed Unity object converts
      /// to false). It always returns an already completed future, so callers never wait on it.
      /// </summary>
      protected Future<Unit> setParticleSystemsActive(bool value) {
        try {
          winningsBox.openingFlash.gameObject.SetActive(value);
          winningsBox.openingFlashBang.gameObject.SetActive(value);
          if (value) {
            winningsBox.openingFlash.Play();
            winningsBox.openingFlashBang.Play();
          } else {
            winningsBox.openingFlash.Stop();
            winningsBox.openingFlashBang.Stop();
          }
        } catch (Exception ex) {
          // log exception containing winningsBox to verify why it fails in play store:
          Log.error($"Error when activating/deactivating particles {nameof(winningsBox)} {winningsBox == null}"
            + $", LevelFinishedScreenWithCoins {(bool)backing}", ex);
        }

        return Future<Unit>.successful(Unit.instance);
      }

      /// <summary>
      /// Starts the flashes, then after 0.25 s applies the box and glitter visibility, plays
      /// glitter, and completes prizePopDelay seconds later. The workflow passes false, true, 0,
      /// which hides the closed box, shows glitter and completes right after the 0.25 s step.
      /// </summary>
      protected virtual Future<Unit> openWinningBox(bool closedBoxActive, bool glitterActive, float prizePopDelay) {
        Future<Unit> future = Future<Unit>.async(out var promise);

        setParticleSystemsActive(true);
        ASync.WithDelay(0.25f, () => {
          winningsBox.boxClosed.gameObject.SetActive(closedBoxActive);
          winningsBox.glitter.gameObject.SetActive(glitterActive);
          winningsBox.openingFlashBang.gameObject.SetActive(glitterActive);
          winningsBox.glitter.Play();
          ASync.WithDelay(prizePopDelay, () => promise.tryComplete(Unit.instance));
        });

        return future;
      }

      /// <summary>
      /// Reports whether the incentivized button was rendered, then picks one of three paths:
      /// popup, button, or nothing.
      /// </summary>
      protected virtual Future<Unit> currencyBoxOpened(CurrencyWinnings currencyWinnings) {
        Future<Unit> future = Future<Unit>.async(out var promise);

        var availableAdForCoins = gameCoins.rewardedAdAvailable.value;

        analytics.report(new AE_LORVARELAds_IncentivizedButtonRender(availableAdForCoins, nameof(LevelFinishedScreenWithCoins)));

        if (availableAdForCoins) {
          // With the cooldown finished this hides the button, because the popup offers the ad
          // instead; while the cooldown runs, the button is shown.
          watchIncentivizedInit.setActive(!watchIncentivizedInit.adCooldownFinished);

          // Only this branch waits, and only until the popup closes; the other branches complete
          // immediately.
          if (watchIncentivizedInit.adCooldownFinished) {
            watchAdToGetMoreCoinsSound.playIfSet();
            showFreeCoinsPopup(currencyWinnings).onComplete(_ => {
              promise.complete(Unit.instance);
            });
          } else {
            watchIncentivizedInit.animateIn();
            promise.complete(Unit.instance);
          }
        } else {
          promise.complete(Unit.instance);
        }

        return future;
      }

      /// <summary>
      /// Plays the box pop backwards and, after its duration (delay not added), hides every box
      /// element, stops particles, shows rate-us and buttons, and signals onCoinsCounted.
      /// </summary>
      protected virtual Future<Unit> outro() {
        Future<Unit> future = Future<Unit>.async(out var promise);

        winningsBox.boxPopAnimation.DOPlayBackwards();
        particlesAnimating = true;

        ASync.WithDelay(winningsBox.boxPopAnimation.duration, () => {
          _onCoinsCounted.push(F.unit);
          particlesAnimating = false;
          winningsBox.gameObject.SetActive(false);
          winningsBox.carButton.gameObject.SetActive(false);
          backing.buttonDisable.gameObject.SetActive(false);
          setParticleSystemsActive(false);
          winningsBox.glitter.gameObject.SetActive(false);
          winningsBox.glitter.Stop();
          showRateUsDialog();
          showButtons();
          promise.complete(Unit.instance);
        });

        return future;
      }

      /// <summary>
      /// A car is won only if some car is still locked and either finishedTimes is in the
      /// guaranteed list or a roll in [0,1) is at most baseCarWinningChance; e.g. chance 0.1 and
      /// roll 0.07 picks a uniformly random locked car. With no locked cars the reward is always
      /// coins with multiplier 1.
      /// </summary>
      protected virtual Either<CarWinnings, CurrencyWinnings> getRandomWinnings(
        uint finishedTimes, LevelFinishRewards rewards,
        System.Collections.Generic.List<CarsSkinModel> eligibleCars, int currencyWinnings,
        Option<FinishPlace> placeFinishedOpt
      ) {
        if (eligibleCars.Count > 0 &&
            (rewards.guaranteedCarWinningAfter.Contains(finishedTimes) || random.NextDouble() <= rewards.baseCarWinningChance)) {
          return new Either<CarWinnings, CurrencyWinnings>(
            new CarWinnings(eligibleCars[random.Next(0, eligibleCars.Count)])
          );
        }

        return new Either<CarWinnings, CurrencyWinnings>(new CurrencyWinnings(currencyWinnings));
      }

      /// <summary>
      /// Coins scale with distance and a random bonus and inversely with the car's max speed; e.g.
      /// distance 500, coinsPerUnit 0.2, bonus 0.1 and maxSpeed equal to baseMaxSpeed gives
      /// floor(500·0.2·1.1) = 110.
      /// </summary>
      protected int generateCurrencyWinnings(float distance, float maxSpeed, LevelFinishRewards rewards) =>
        Mathf.FloorToInt(
          distance * rewards.coinsPerUnit *
          (1 + random.nextFloat(rewards.randomBar.from, rewards.randomBar.to)) * BaseCar.baseMaxSpeed / maxSpeed
        );

      /// <summary>
      /// Resets every reward widget to hidden so a reused screen starts clean.
      /// </summary>
      protected void hideAll() {
        backing.buttonDisable.gameObject.SetActive(false);
        backing.coinPile.SetActive(false);
        watchIncentivizedInit.setActive(false);
        winningsBox.boxClosed.gameObject.SetActive(false);
        winningsBox.gameObject.SetActive(false);
        winningsBox.freeCoinsPopup.gameObject.SetActive(false);
        winningsBox.coinsToClick.next.gameObject.SetActive(false);
      }

      /// <summary>
      /// Must run before onBecomeActive, since it resets the counter, hides widgets and stores the
      /// workflow that activation runs.
      /// </summary>
      public override void prepareForShowing(
        LevelId levelId, LevelCompletedData data, Option<AdvancedLevelResult> advancedResult, bool firstPlayExperience
        ) {
        base.prepareForShowing(levelId, data, advancedResult, firstPlayExperience);
        currencyCurrent.value = 0;
        hideAll();

        levelWon = data.won;

        if (levelWon) {
          var rewards = config.levelFinishSettings;
          // randomize the winnings
          var eligibleCars = world.carsSkinModels.Where(c => !c.isUnlocked.value).ToList();
          var coinMultiplier = data.coinMultiplier.getOrElse(1f);
          // The level's multiplier defaults to 1 and the int cast truncates, e.g. 110 × 1.5 = 165.
          var currencyWinnings = (int) (generateCurrencyWinnings(data.distance, data.maxSpeed, rewards) * coinMultiplier);
          winnings = new Winnings(getRandomWinnings(data.finishedTimes.value, rewards, eligibleCars, currencyWinnings, data.finishPlaceOpt));

          // do setup
          winnings.value.voidFold(
            car => {
              winningsBox.carButton.setModel(car.car);
              winningsBox.carButton.showCarSprite.value = true;
            },
            currency => {
              // Coins are credited before any animation, so leaving the screen early still keeps
              // them.
              gameCoins.coins += currency.fullAmount;
              currencyTarget = currency.fullAmount;
            }
          );

          backing.coinPile.SetActive(false);
          backing.buttonDisable.gameObject.SetActive(true);
          winningsBox.boxClosed.gameObject.SetActive(true);
          winningsBox.gameObject.SetActive(false);

          // Won path: complete screen, timers with stars, box reveal and opening, then car or coin
          // sequence, outro, and an interstitial unless in test mode.
          workflow = () =>
            showCompleteScreen()
             .flatMap(_ => refreshTimers(data).zip(showStars(), (__, ___) => Unit.instance))
             .flatMap(_ => changeStarsState(false))
             .flatMap(_ => hideBackground())
             .flatMap(_ => showWinningBox())
             .flatMap(_ => {
                // Subscribers learn the reward before the opening animation starts.
                _onBoxOpened.push(winnings.value);
                return openWinningBox(false, true, 0f);
              })
             .flatMap(_ => winnings.value.fold(
                carWinnings => showCarWin(carWinnings)
                              .flatMap(__ => showCompleteScreen())
                              .flatMap(__ => changeStarsState(true)), // complete screen disabled it, enable back
                coinWin => showCoinsWin()
                               .flatMap(__ => showCompleteScreenWithCoins())
                               .flatMap(__ => changeStarsState(true))
                               .flatMap(__ => coinTimer(data, coinWin.fullAmount))
                               .flatMap(__ => currencyBoxOpened(coinWin))
              ))
             .flatMap(_ => outro())
             .flatMap(_ => showAdIfNotTest(data.testModeRestart));
        } else {
          // Lost path: failure screen, timers, then interstitial, buttons and rate-us from the
          // base class.
          workflow = () =>
            showFailedScreen()
             .flatMap(_ => refreshTimers(data))
             .flatMap(_ => showInterstitialAndButtonsAndRateUs());
        }
      }

      /// <summary>
      /// Resolves immediately; the interstitial is only started, not waited on.
      /// </summary>
      protected Future<Unit> showAdIfNotTest(bool testMode) {
        if (!testMode) showInterstitialAd();
        return Future<Unit>.successful(Unit.instance);
      }

      /// <summary>
      /// Shows the coin pile first so it appears with the complete screen on the coin path only.
      /// </summary>
      protected Future<Unit> showCompleteScreenWithCoins() {
        backing.coinPile.SetActive(true);
        return showCompleteScreen();
      }

      /// <summary>
      /// Back presses are handled while the box animates, so they cannot interrupt the sequence.
      /// </summary>
      public override bool handleBack() =>
        particlesAnimating || base.handleBack();

      /// <summary>
      /// Starts whatever workflow prepareForShowing stored.
      /// </summary>
      public override void onBecomeActive() {
        base.onBecomeActive();
        workflow();
      }

      /// <summary>
      /// Toggles the overlay shown while a rewarded video result is pending.
      /// </summary>
      public void enableWaitTint(bool doEnable) => backing.pleaseWaitTint.SetActive(doEnable);
    }
  }
}

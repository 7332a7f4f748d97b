/*
 * Runs the buy-coins screen and its coin reward animation. Init shows the purchase dialog, sends a
 * back event when close is clicked, and hides the no-ads objects once noAdsDisabled completes.
 * coinsAcquired swaps the dialog for a reward box, fires coins at an icon and counts the box's
 * number down, completing one future when the box has opened and an inner one when it has closed.
 * onBecomeActive restores the dialog view, and CoinTransferAnimation spawns and moves the coins
 * using pooled objects.
 */
using System;
using System.Collections.Immutable;
using Assets.Code.Currency;
using Assets.Code.Screens;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Collection;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using static com.beltelor.LORVARELLib.Logger.Log;

namespace Assets.Code.Screens.Coins {
  public class BuyCoinsScreen : ScreenBehaviour {
    #pragma warning disable 649
    [SerializeField] BuyCoinsDialogBinding buyCoinsDialog;
    [SerializeField] CoinTransferWithShineBinding coinTransferWithShineBinding;
    [SerializeField] GameObject[] noAdsObjectsToDisable;
    #pragma warning restore 649

    public class Init : DefaultScreen, IUsableScreen {
      readonly BuyCoinsScreen backing;
      readonly Audio coinCollectSound;

      public Init(BuyCoinsScreen backing, Audio coinCollectSound, com.beltelor.LORVARELLib.Reactive.IObserver<ScreenEvent> eventStream, Future<Unit> noAdsDisabled) : base(ScreensEnum.BuyCoins)
      {
        this.backing = backing;
        this.coinCollectSound = coinCollectSound;

        backing.buyCoinsDialog.gameObject.SetActive(true);
        backing.buyCoinsDialog.closeButton.onClick.subscribe(_ => eventStream.push(ScreenEventBackClicked.default_));

        noAdsDisabled.onComplete(_ => disableNoAds());
      }

      /// <summary>
      /// Resets to the dialog view, hiding any reward box left from before.
      /// </summary>
      public override void onBecomeActive()
      {
        base.onBecomeActive();

        backing.buyCoinsDialog.gameObject.SetActive(true);
        backing.coinTransferWithShineBinding.gameObject.SetActive(false);
      }

      /// <summary>
      /// True only while the purchase dialog is visible, so it is false during a coin animation.
      /// </summary>
      public bool isActive => backing.buyCoinsDialog.gameObject.activeSelf;
      public ImmutableList<BuyCoinsButton> buttons => backing.buyCoinsDialog.buyCoinsButtons;

      /// <summary>
      /// Set when coinsAcquired starts and cleared only at the end of the box's closing tween.
      /// </summary>
      bool animationRunning;

      public Future<Future<Unit>> coinsAcquired(int amount, Vector3 iconPosition) {
        const string funName = nameof(coinsAcquired);
        // A second call during an animation logs an error and returns already-completed futures,
        // so callers continue without an animation.
        if (animationRunning) {
          error($"{nameof(BuyCoinsScreen)}#{funName}: Can't run two animations at once!");
          return Future.successful(Future.successful(F.unit));
        }
        animationRunning = true;
        backing.buyCoinsDialog.gameObject.SetActive(false);
        backing.coinTransferWithShineBinding.gameObject.SetActive(true);

        // The box's amount text follows this counter, which starts at the acquired amount.
        var currencyCurrent = RxRef.a(amount);
        var textUpdateSub = currencyCurrent.subscribe(v => backing.coinTransferWithShineBinding.amount.text = v.ToString());

        return Future<Future<Unit>>.async(boxOpened => {
          // From() makes the box grow from 0.11 of its scale to its full scale over 0.75 s; the
          // outer future completes when that finishes.
          backing.coinTransferWithShineBinding.transform
            .DOScale(Vector3.one*.11f, .75f).From()
            .OnComplete(() => {
              boxOpened.complete(Future<Unit>.async(boxClosed => {
                // 15 coins over 2 seconds, all flying to the fixed iconPosition.
                const int noOfCoinsToSpawn = 15;
                var time = 2.seconds();
                CoinTransferAnimation.spawnNewCoins(noOfCoinsToSpawn, time, coinCollectSound.some(), backing.transform, backing.coinTransferWithShineBinding.coinPool.pool, () => iconPosition);

                var transferAnimationF = Future.fromCoroutine(
                  GameCoinsView.tweenCoins(currencyCurrent, 0, time)
                );
                // Rotates the shine by 1 degree each frame, returning false once the transfer
                // coroutine has finished.
                ASync.EveryFrame(() => {
                  backing.coinTransferWithShineBinding.spinningShine.transform.Rotate(0, 0, 1);
                  return !transferAnimationF.isCompleted;
                });
                // After the transfer, the box shrinks to zero in 0.25 s, then its scale is reset
                // to one so the next run starts from full size, and the flag is cleared before the
                // inner future completes.
                transferAnimationF.onComplete((_) => {
                  textUpdateSub.unsubscribe();
                  backing.coinTransferWithShineBinding.transform
                    .DOScale(Vector3.zero, 0.25f)
                    .OnComplete(() => {
                      backing.coinTransferWithShineBinding.transform.localScale = Vector3.one;
                      animationRunning = false;
                      boxClosed.complete(F.unit);
                    });
                });
              }));
            });
        });
      }

      public void disableNoAds() {
        foreach (var t in backing.noAdsObjectsToDisable) t.SetActive(false);
      }

      public override GameObject gameObject => backing.gameObject;
    }

    /// <summary>
    /// Wraps an Init as a disposable screen whose Dispose runs the given action.
    /// </summary>
    public class InitEphemeral : ForwardedScreen<Init>, IEphemeralScreen {
      readonly Action runOnDispose;
      public InitEphemeral(Init backing, Action runOnDispose) : base(backing) {
        this.runOnDispose = runOnDispose;
      }
      public void Dispose() => runOnDispose();
    }
  }

  /// <summary>
  /// Each coin is borrowed from the pool, scattered from the parent's origin, flown to the target,
  /// then returned to the pool, and the returned stream gets one unit per landed coin.
  /// </summary>
  public static class CoinTransferAnimation {
    [PublicAPI]
    public static Observable<Unit> spawnNewCoins(
      int amount, Duration duration, Option<Audio> audioOpt, [NotNull] Transform parent,
      GameObjectPool<GameObject> pool, Fn<Vector3> target
    ) {
      var animationState = new Subject<Unit>();

      // For a 2 s duration: spawning spreads over 0.8 s, each scatter takes 0.4 s and each flight
      // 0.8 s; with 15 coins the last spawns at about 0.75 s and lands at about 1.95 s, inside the
      // duration.
      var shootTime = duration.seconds / 2.5f;
      var scatterTime = 0.5f * duration.seconds / 2.5f;
      var moveToTargetTime = shootTime;
      for (int i = 0; i < amount; i++) {
        ASync.WithDelay((float) i / amount * shootTime, delegate {
          var newCoin = pool.borrow();
          newCoin.transform.SetParent(parent, false);
          // The coin is reset to the parent's origin because pooled coins keep their old position.
          newCoin.transform.localPosition = Vector3.zero;

          float randomAngle = UnityEngine.Random.value * 360;
          // The scatter point is a random direction at a random radius from 150 to 225 local
          // units.
          float randomScale = 150 + 75 * UnityEngine.Random.value;

          Sequence mySequence = DOTween.Sequence();
          //Add a movement tween at the beginning
          mySequence.Append(
            newCoin.transform.DOLocalMove(
              new Vector3(Mathf.Cos(randomAngle) * randomScale,
                Mathf.Sin(randomAngle) * randomScale), scatterTime));
          // target() is read once, when the coin spawns, and the flight moves in world space.
          mySequence.Append(newCoin.transform.DOMove(target(), moveToTargetTime)
            .SetEase(Ease.InQuad));
          // On landing the sound plays if one was given, then the coin goes back to the pool and
          // one unit is pushed.
          mySequence.OnComplete(() => {
            if (audioOpt.isSome) AudioPlayer.play(audioOpt.get);
            pool.release(newCoin);
            animationState.push(F.unit);
          });
        });
      }

      return animationState;
    }
  }
}

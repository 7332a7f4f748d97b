/*
 * Spawns a batch of clickable coins on a UI layer and counts how many the player collects. Each
 * coin is placed with random jitter around a spawn point and loops along a rotated copy of a
 * shared closed path. spawnCoinsToClick first resets the counter and calls cleanUpUnclickedCoins,
 * so each batch replaces the previous one. Between calls, coinObjects and tracker hold the live
 * coins and their click subscriptions. A click explodes the coin and plays the collect sound; one
 * second later the coin shrinks, and only when that finishes is coinsClicked incremented and the
 * coin removed and destroyed.
 */
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.LORVARELLib.validations;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using com.beltelor.LORVARELLib.Components;
using Assets.Code.Utils;

namespace Assets.Code.Screens.LevelFinish {
public class CoinClicker : MonoBehaviour {
  [SerializeField, NotNull] CoinToClick coinToClickPrefab;
  [SerializeField, NotNull] Transform coinLayer;
  [SerializeField, NonEmpty] List<Vector3> spawnPoints;
  /// <summary>
  /// Half-width of the random jitter in local units; Next(-range, range + 1) gives offsets from
  /// -range to range inclusive, so with 100 each axis moves by up to ±100.
  /// </summary>
  [SerializeField] int range = 100;
  /// <summary>
  /// Holds every coin's click subscription so cleanUpUnclickedCoins can dispose them all in one
  /// call.
  /// </summary>
  readonly DisposableTracker tracker = new DisposableTracker();
  [SerializeField, NotNull] DOTweenPath path;
  /// <summary>
  /// Coins not yet destroyed; a clicked coin stays here until its shrink tween completes.
  /// </summary>
  readonly List<CoinToClick> coinObjects = new List<CoinToClick>();

  [SerializeField, FormerlySerializedAs("next")] UIClickForwarder _next;
  public UIClickForwarder next { get { return _next; } }

  readonly RxRef<int> _coinsClicked = new RxRef<int>(0);
  public IRxVal<int> coinsClicked { get { return _coinsClicked; } }

  readonly System.Random randomNumberGenerator = new System.Random();
  [SerializeField] Audio coinCollectSound;

  public void spawnCoinsToClick(int count) {
    _coinsClicked.value = 0;
    cleanUpUnclickedCoins();
    var pathVector = path.wps.ToArray();
    for (var i = 0; i < count; i++) {
      // Modulo cycles the spawn points: with 3 points and count 5, coins use points 0, 1, 2, 0, 1.
      // spawnPoints must not be empty, since modulo by a zero Count throws.
      var point = spawnPoints[i % spawnPoints.Count];
      var coin = Instantiate(coinToClickPrefab);
      coin.transform.SetParent(coinLayer);
      coin.reset();
      coin.waitToBeClicked();
      coin.transform.localPosition = new Vector3(point.x + randomNumberGenerator.Next(-range, range + 1), point.y + randomNumberGenerator.Next(-range, range + 1), 0);
      var subscription = coin.gameObject.uiClick().subscribeForOneEvent(_ => {
        coin.explode();
        AudioPlayer.play(coinCollectSound);
        // The one-second wait lets explode finish its 0.3 s pulse and start the explosion at 0.4 s
        // before the coin shrinks away.
        ASync.WithDelay(1, () => {
          coin.transform.DOScale(Vector3.zero, 0.1f).Play()
          .OnComplete(() => {
            // The counter rises only when the shrink completes, so observers of coinsClicked see
            // the change as the coin disappears, not at the click.
            _coinsClicked.value += 1;
            coin.transform.localScale = Vector3.one;
            coinObjects.Remove(coin);
            Destroy(coin.gameObject);
          });
        }, coin);
      });

      tracker.track(subscription);
      // A random start index in [0, length) makes each coin begin at a different point on the same
      // path.
      addPath(pathVector, randomNumberGenerator.Next(pathVector.Length), coin);
      coinObjects.Add(coin);
    }
  }

  /// <summary>
  /// Puts the coin's inner transform at the first waypoint, then tweens it through the rotated
  /// waypoints in 5 seconds with linear easing and Catmull-Rom smoothing. SetLoops(-1) repeats the
  /// tween indefinitely.
  /// </summary>
  static void addPath(Vector3[] pathVectors, int pushVectorBy, CoinToClick coin) {
    var startVector = shiftVector(pathVectors, pushVectorBy);
    coin.forMovingLocally.localPosition = pathVectors[0];
    var tween = coin.forMovingLocally.DOLocalPath(startVector, 5, PathType.CatmullRom, PathMode.Full3D, 20).SetEase(Ease.Linear).SetUpdate(UpdateType.Normal).SetLoops(-1, LoopType.Restart);
    // Closing the path joins the last waypoint back to the first, so each restart continues
    // smoothly.
    tween.plugOptions.isClosedPath = true;
    tween.plugOptions.orientType = OrientType.None;
    tween.Play();
  }

  /// <summary>
  /// Rotates the array left by by: for [A, B, C, D] and by = 1 the result is [B, C, D, A]. by must
  /// not be negative, or the index goes below zero.
  /// </summary>
  static Vector3[] shiftVector(Vector3[] pathToTranslate, int by) {
    var result = new Vector3[pathToTranslate.Length];
    for (var i = 0; i < pathToTranslate.Length; i++) {
      result[i] = pathToTranslate[((i + by) % pathToTranslate.Length)];
    }
    return result;
  }

  /// <summary>
  /// Disposes the subscriptions before destroying the coins, so removed coins can no longer report
  /// clicks; the list is then emptied for the next batch.
  /// </summary>
  public void cleanUpUnclickedCoins() {
    tracker.Dispose();
    foreach (var coinObject in coinObjects) {
      Destroy(coinObject.gameObject);
    }
    coinObjects.Clear();
  }
}
}

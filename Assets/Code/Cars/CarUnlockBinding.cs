/*
 * Drives the car-unlock panel. The MonoBehaviour holds the UI references and DOTween animations,
 * and the nested Init wires reactive inputs to them, keeping every subscription in one tracker
 * that Dispose releases. The unlock date stream sets a remaining-time value, and a once-per-second
 * loop started on each enable counts it down. Remaining time plus ad availability decide which
 * buttons show, the coin price and the ready or countdown labels. An optional promotion adds an
 * overlay button whose page, once clicked or timed out, reports an unlock click just like the tap
 * button.
 */
using System;
using Assets.Code.Ads.GreedyGame;
using Assets.Code.Models;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Sounds;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Cars {
  public class CarUnlockBinding : MonoBehaviour, IMB_OnEnable {
    #region Inspector properties
    [SerializeField] Color newCarInTextColor;
    [SerializeField] Color carReadyTextColor;
    [SerializeField, NotNull] Text carCooldownText;
    [SerializeField, NotNull] Text coinUnlockText;
    [SerializeField, NotNull] Text newCarInTextField;
    [SerializeField, NotNull] Transform _carSpritesPosition;
    [SerializeField, NotNull] UIClickForwarder _watchVideo;
    [SerializeField, NotNull] UIClickForwarder _buyWithCoins;
    [SerializeField, NotNull] UIClickForwarder _tapToUnlock;
    [SerializeField, NotNull] UIClickForwarder _unlockAll;
    [SerializeField, NotNull] CarSpritesDisplay _nextUnlockableCar;
    [SerializeField, NotNull] ParticleSystem onUnlockParticles;
    [SerializeField, NotNull] Sprite unlockBackground;
    [SerializeField, NotNull] Sprite normalBackground;
    [SerializeField, NotNull] Image background;
    [SerializeField, NotNull] Transform fingerPointer;
    [SerializeField, NotNull] SoundInfo onCarUnlock;

    /// <summary>
    /// Plays the sound at start, swaps to the unlock background, fires particles, shakes for 2
    /// seconds, restores the normal background, then shrinks it to zero; playAppear scales it back
    /// to one.
    /// </summary>
    public Sequence playUnlockAnimation() =>
      DOTween.Sequence()
        .OnStart(() => onCarUnlock.play(1))
        .AppendCallback(() => {background.sprite = unlockBackground;})
        .AppendCallback(() => onUnlockParticles.Play())
        .Append(background.transform.DOShakeRotation(2, 90, 10, 90))
        .AppendCallback(() => {background.sprite = normalBackground;})
        .Append(playDisappear());

    public Tween playDisappear() => background.transform.DOScale(Vector3.zero, .25f);

    public Tween playAppear() => background.transform.DOScale(Vector3.one, 1);

    /// <summary>
    /// A relative yoyo loop repeated forever (-1) that moves the pointer by (-20, 20) and back, one
    /// second each way; Init rewinds and kills it on dispose.
    /// </summary>
    public Tween playFingerMovement() =>
      fingerPointer.DOLocalMove(new Vector3(-20, 20), 1).SetRelative().SetLoops(-1, LoopType.Yoyo);

    #endregion
    /// <summary>
    /// Raised from OnEnable so Init can start its countdown loop each time the panel is enabled.
    /// </summary>
    event Action onEnable;
    public void OnEnable() {
      onEnable?.Invoke();
    }

    /// <summary>
    /// Callers must Dispose it to drop its subscriptions, the promo overlay and the finger tween.
    /// </summary>
    public class Init : IDisposable {
      public readonly CarUnlockBinding backing;
      readonly DisposableTracker dt = new DisposableTracker();
      readonly Subject<Unit> _unlockClicked = new Subject<Unit>();
      UIClickForwarder tapToUnlock => backing._tapToUnlock;
      public UIClickForwarder watchVideo => backing._watchVideo;
      public UIClickForwarder buyWithCoins => backing._buyWithCoins;
      public UIClickForwarder unlockAll => backing._unlockAll;
      public CarSpritesDisplay nextUnlockableCar => backing._nextUnlockableCar;
      public Transform fingerAnim => backing.fingerPointer;
      public com.beltelor.LORVARELLib.Reactive.IObservable<Unit> unlockClicked => _unlockClicked;

      #region Interface to connect ready to unlock car view components

      public Init(
        CarUnlockBinding backing, IRxVal<Option<CarsSkinModel>> carToUnlock,
        IRxVal<Option<DateTime>> carUnlockedOn, IRxVal<bool> adsAvailable,
        Func<Duration, int> calculateUnlockPrice, Option<CarSelectScreen.GreedyGameCarSelectData> ggPromotionData
      ) {
        this.backing = backing;

        // The latest unlock date, shared by the date subscription and the countdown loop; the UI
        // listens only to remainingUnlockTime.
        var unlockedOnDateOpt = Option<DateTime>.None;
        var remainingUnlockTime = RxRef.a(Option<TimeSpan>.None);

        // The pointer starts hidden while its looping tween is created; callers can show it
        // through fingerAnim.
        fingerAnim.gameObject.SetActive(false);
        var fingerMovement = backing.playFingerMovement();
        dt.track(new Subscription(() => { fingerMovement.Rewind(); fingerMovement.Kill(); }));
        nextUnlockableCar.showCarSprite.value = true;
        nextUnlockableCar.layerOffsetRef.value = new CarSpritesDisplay.LayerOffset(SRSortingLayers.Foreground, 100);

        // A past date gives zero remaining time, meaning ready; a future one gives its difference
        // from now, so a date 90 seconds ahead gives 1 min 30 s. None leaves the remaining time
        // unchanged.
        void refreshUnlockedAtTime(Option<DateTime> unlockedOnOpt) {
          unlockedOnDateOpt = unlockedOnOpt;
          foreach (var unlockedOnDate in unlockedOnDateOpt) {
            var isCarReady = unlockedOnDate < DateTime.Now;
            remainingUnlockTime.value =
              isCarReady ? 0.seconds().toTimeSpan.some() : (unlockedOnDate - DateTime.Now).some();
          }
        }

        #region Manage remaining unlock time

        dt.track(
          carUnlockedOn.subscribeWhileAlive(
            backing.gameObject,
            refreshUnlockedAtTime
          )
        );

        // Runs on each enable and ticks once per second while tied to backing; returning true
        // keeps it going. A missing date clears the remaining time, and time is recomputed only
        // while it is positive, so once it reaches zero it stays there until a new date arrives.
        Action startCountdown = () => {
          ASync.EveryXSeconds(
            1,
            backing,
            () => {
              if (unlockedOnDateOpt.isNone) remainingUnlockTime.value = Option<TimeSpan>.None;
              foreach (var value in remainingUnlockTime.value) {
                if (value.TotalSeconds > 0) {
                  foreach (var unlockedOnDate in unlockedOnDateOpt) {
                    remainingUnlockTime.value = (unlockedOnDate - DateTime.Now).some();
                  }
                }
              }

              return true;
            }
          );
        };
        backing.onEnable += startCountdown;
        // Unhooks the handler on dispose so that a later enable does not start a loop for a
        // disposed Init.
        dt.track(new Subscription(() => backing.onEnable -= startCountdown));
        #endregion
        

        // HACK: Convert [Option<CarsSkinModel>, Option<GreedyGameCarSelectData>] to [Option<Tuple2[Button, CarData]>]
        Option<Tpl<UIClickForwarder, CarSelectScreen.GreedyGameCarSelectData>> promoBtnOpt = ggPromotionData.map(
          data => {
            var spawnPoint = tapToUnlock.transform;
            var promotion = data.promotion;
            // The overlay is cloned at the tap button's position under the same parent and is
            // destroyed on dispose.
            UIClickForwarder promoOverlay = promotion.carUnlockButtonPrefab.clone(
              spawnPoint.position, null, spawnPoint.parent, null, false
            );
            dt.track(new Subscription(() => UnityEngine.Object.Destroy(promoOverlay.gameObject)));

            dt.track(promoOverlay.onClick.subscribe(_ => {
              // Each overlay click opens a new promo page. Whether the page is clicked or the
              // timeout passes, it is destroyed and an unlock click is pushed.
              var promoPage = promotion.carUnlockPromoScreenPrefab.clone(parent: data.promoOverlayParent);
              promoPage.gameObject.SetActive(true);
              promoPage.onClick.toFuture().timeout(
                GreedyGamePromotion.PROMO_SCREEN_TIMEOUT,
                TimeContext.playMode.withBehaviour(promoPage)
              ).onComplete(__ => {
                UnityEngine.Object.Destroy(promoPage.gameObject);
                _unlockClicked.push(F.unit);
              });
            }));
            return F.t(promoOverlay, data);
          }
        );

        dt.track(
          tapToUnlock.onClick.subscribe(_ => _unlockClicked.push(F.unit))
        );

        // Re-evaluated whenever remaining time or ad availability changes. Ready means the
        // remaining time exists and is at most zero; with no time known the car is not ready, so
        // the coin button shows and the tap button hides.
        dt.track(remainingUnlockTime.zip(adsAvailable).subscribeWhileAlive(backing.gameObject, tpl => {
          var (timeLeftOpt, isAdAvailable) = tpl;
          var isCarReady = timeLeftOpt.fold(false, a => a.TotalSeconds <= 0);
          tapToUnlock.gameObject.SetActive(isCarReady);
          buyWithCoins.gameObject.SetActive(!isCarReady);
          watchVideo.gameObject.SetActive(isAdAvailable && !isCarReady);

          // The price is computed from the remaining time, so it changes with each countdown tick.
          foreach (var timeLeft in timeLeftOpt) {
            // Unlock by spending coins
            backing.coinUnlockText.text =
              calculateUnlockPrice(timeLeft.toDuration()).s();

            foreach (var car in carToUnlock.value) {
              // The promo overlay shows only when the promoted car's id matches the car to unlock,
              // and then it replaces all three regular buttons.
              var showPromoBtn = promoBtnOpt.exists(
                promoTpl => promoTpl._2.promotion.promoCar.iapData.uniqueId == car.iapData.uniqueId
              );
              foreach (var promoTpl in promoBtnOpt) promoTpl._1.gameObject.SetActive(showPromoBtn);

              if (showPromoBtn || isCarReady) {
                if (showPromoBtn) {
                  watchVideo.gameObject.SetActive(false);
                  tapToUnlock.gameObject.SetActive(false);
                  buyWithCoins.gameObject.SetActive(false);
                }
                // Ready or promoted cars show READY! with the car's title; otherwise the label
                // shows the countdown.
                refreshCarInfo(
                  newCarText: "READY!",
                  newCarTextColor: backing.carReadyTextColor,
                  carCooldownText: car.iapData.defaultLanguageListing.title
                );
              }
              else {
                refreshCarInfo(
                  newCarText: "NEW CAR IN:",
                  newCarTextColor: backing.newCarInTextColor,
                  carCooldownText: formatTime(timeLeft)
                );
              }
            }
          }
        }));

        // The sprite preview follows the car to unlock; None leaves the previous car shown.
        dt.track(carToUnlock.subscribeWhileAlive(backing.gameObject, carOpt => {
          foreach (var car in carOpt) {
            nextUnlockableCar.setCar(car.prefab);
          }
        }));
      }

      void refreshCarInfo(string newCarText, Color newCarTextColor, string carCooldownText) {
        backing.newCarInTextField.text = newCarText;
        backing.newCarInTextField.color = newCarTextColor;
        backing.carCooldownText.text = carCooldownText;
      }

      /// <summary>
      /// Days fold into hours, so 1 day 2 h 5 min gives 26 h 5 min; under one hour it shows minutes
      /// and seconds, such as 4 min 30 s.
      /// </summary>
      static string formatTime(TimeSpan time) {
        var hours = time.Days * 24 + time.Hours;
        return hours > 0
          ? $"{hours.s()} h {time.Minutes.s()} min"
          : $"{time.Minutes.s()} min {time.Seconds.s()} s";
      }
      #endregion

      /// <summary>
      /// Releases every tracked subscription, including the promo overlay destroy and the finger
      /// tween kill.
      /// </summary>
      public void Dispose() => dt.Dispose();
    }
  }
}

/*
 * A rewarded-ad button whose cooldown is stored as a preference holding the moment it ends. Init
 * wraps the component, and each time the component is enabled it starts a once-per-second update.
 * That update writes the remaining mm:ss into countDown and switches between the active and
 * inactive visuals. Clicks pass through uiClick only after the cooldown has finished, and
 * resetCooldownTimer starts a new one. Init also provides scale-in and scale-out tweens and a
 * paused, looping shake sequence.
 */
using System;
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using static com.beltelor.LORVARELLib.Data.PrefVal;
using static com.beltelor.LORVARELLib.Functional.F;

namespace Assets.Code.Screens.LevelFinish {
  public class WatchIncentivizedAdButton : MonoBehaviour, IMB_OnEnable {

    [SerializeField, NotNull] GameObject active;
    [SerializeField, NotNull] GameObject inactive;
    [SerializeField, NotNull] Text countDown;

    public class Init {
      readonly WatchIncentivizedAdButton backing;
      public readonly com.beltelor.LORVARELLib.Reactive.IObservable<Unit> uiClick;
      readonly Sequence shakeAnimation;
      readonly CooldownPref cooldown;
       
      public bool adCooldownFinished => cooldown.cooldownFinished;
      public void resetCooldownTimer() => cooldown.resetCooldownTimer();

      /// <summary>
      /// Init must exist before the component is enabled, because the countdown starts from the
      /// onEnable handler it subscribes.
      /// </summary>
      public Init(WatchIncentivizedAdButton backing, string prefKey, Duration cooldownDuration) {
        this.backing = backing;
        cooldown = new CooldownPref(prefKey, cooldownDuration);

        backing.onEnable += () => {
          ASync.EveryXSeconds(1, backing, () => {
            var timeToFinished = cooldown.timeToCooldownFinished;
            // Only minutes and seconds are shown: 90 s left gives "01:30", and any whole hours are
            // dropped.
            backing.countDown.text = $"{timeToFinished.Minutes:00}:{timeToFinished.Seconds:00}";
            backing.setButtonActivated(cooldown.cooldownFinished);
            return backing.enabled;
          });
        };
        // Clicks during the cooldown are filtered out; a passing click does not restart the
        // cooldown, so the caller must call resetCooldownTimer.
        uiClick = backing.gameObject.uiClick().filter(_ => adCooldownFinished);
        // No delay, -1 loops (repeat indefinitely), and a 5-degree swing.
        shakeAnimation = createShakeAnimation(0, -1, 5);
      }

      /// <summary>
      /// One cycle tilts to -amplitude in 0.15 s, then runs four 0.05 s yoyo rotations toward
      /// +amplitude. It returns to zero in 0.05 s and waits 1 s, about 1.4 s in all. The sequence
      /// starts paused so changeShakeState controls it.
      /// </summary>
      Sequence createShakeAnimation(float delay, int loops, int amplitude) {
        var t = backing.transform;
        var rotateLeft = t.DORotate(Vector3.forward * -amplitude, 0.15f).SetEase(Ease.InQuad);
        var rotateRight = 
          t.DORotate(Vector3.forward * amplitude, 0.05f)
            .SetLoops(4, LoopType.Yoyo).SetEase(Ease.InOutQuad);
        var rotateToMiddle = t.DORotate(Vector3.zero, 0.05f).SetEase(Ease.OutQuad);
        return DOTween.Sequence()
          .Append(rotateLeft)
          .Append(rotateRight)
          .Append(rotateToMiddle)
          .AppendInterval(1)
          .SetLoops(loops)
          .SetDelay(delay)
          .Pause();
      }
      
      public void setActive(bool active) => backing.gameObject.SetActive(active);

      public void animateIn() {
        backing.transform.localScale = Vector3.zero;
        backing.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBounce).Play();
      }

      public void animateOut() {
        backing.transform.localScale = Vector3.one;
        backing.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InOutQuad).Play();
      }

      /// <summary>
      /// Rewind sends the sequence back to its start, leaving the button upright when shaking is
      /// turned off.
      /// </summary>
      public void changeShakeState(bool enabled) {
        if (enabled) shakeAnimation.Play();
        else shakeAnimation.Rewind();
      }
    }

    public class CooldownPref {
      readonly PrefVal<DateTime> cooldownFinishedAt;
      readonly Duration cooldown;
      public CooldownPref(string prefName, Duration cooldown) {
        this.cooldown = cooldown;
        // Defaulting to DateTime.MinValue means a key with no stored value counts as already
        // finished.
        cooldownFinishedAt = player.dateTime(prefName, DateTime.MinValue, true);
      }

      public bool cooldownFinished => cooldownFinishedAt.value <= DateTime.Now;

      /// <summary>
      /// Negative once the cooldown is over.
      /// </summary>
      public TimeSpan timeToCooldownFinished => cooldownFinishedAt.value - DateTime.Now;

      /// <summary>
      /// Stores the end time rather than the start: a 300-second cooldown stores the current local
      /// time plus 300 seconds.
      /// </summary>
      public void resetCooldownTimer() => cooldownFinishedAt.value = DateTime.Now + cooldown;
    }
    /// <summary>
    /// Raised by OnEnable and subscribed by Init, so each enable starts a fresh countdown.
    /// </summary>
    event Action onEnable;
    public void OnEnable() {
      onEnable?.Invoke();
    }

    void setButtonActivated(bool isActivated) {
      active.SetActive(isActivated);
      inactive.SetActive(!isActivated);
    }
  }
}

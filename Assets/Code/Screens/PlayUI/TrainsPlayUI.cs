/*
 * Extends the standard play UI for the train levels with a speedometer and a tutorial hint tied to
 * the level. Init hooks its own handler into the component's fixed-update event and registers the
 * removal with a tracker, so Dispose unhooks it. On each physics step the car's speed sets the
 * speedometer. The hint text is picked by level number and is hidden when no text exists for that
 * level.
 */
namespace Assets.Code.Screens.PlayUI {
  using JetBrains.Annotations;
  using Models;
  using System;
  using com.beltelor.LORVARELLib.Components.Interfaces;
  using com.beltelor.LORVARELLib.dispose;
  using com.beltelor.LORVARELLib.Extensions;
  using com.beltelor.LORVARELLib.Functional;
  using com.beltelor.LORVARELLib.Logger;
  using com.beltelor.LORVARELLib.Reactive;
  using UI;
  using UnityEngine;
  using UnityEngine.UI;

  public class TrainsPlayUI : StandardPlayUI, IMB_FixedUpdate {
    #region Unity serialized fields

    [SerializeField, NotNull] private SpeedometerBinding speedometer;
    [SerializeField] private float maxSpeed            = 40;
    [SerializeField] private Text tutorialText;

    #endregion

    private event Action onFixedUpdate;
    /// <summary>
    /// Forwards Unity's fixed update to whichever handlers the Init has added.
    /// </summary>
    public void FixedUpdate() => onFixedUpdate?.Invoke();

    /// <summary>
    /// Indexed by level number minus one; only the first two levels get a hint.
    /// </summary>
    private static readonly string[] tutorialTexts = {
      "Tap button to go faster!",
      "Tap to drive at full speed!",
    };

    public new class Init : StandardPlayUI.Init {
      private readonly TrainsPlayUI backing;
      private readonly BaseCar car;

      protected readonly DisposableTracker tracker = new DisposableTracker();

      public void Dispose() => tracker.Dispose();

      public Init(
        TrainsPlayUI backing, StandardPlayUIConstructorParams parameters, LevelNumber levelNumber
      ) : base(backing, parameters) {
        this.backing = backing;
        // Subscribed here and removed by the tracked Subscription on Dispose, so the handler does
        // not outlive the Init.
        backing.onFixedUpdate += onFixedUpdate;
        tracker.track(new Subscription(() => {
          if (Log.isDebug) Log.rdebug($"Unsubscribing from handlers: {this}");
          backing.onFixedUpdate -= onFixedUpdate;
        }));

        this.car = parameters.car;

        foreach (var text in backing.tutorialText.opt()) {
          // Level 1 picks the first text and level 2 the second; level 3 or higher finds nothing,
          // and the text object is then switched off.
          var tutorialText = tutorialTexts.get(levelNumber.value - 1);
          foreach (var t in tutorialText) text.text = t;
          text.gameObject.SetActive(tutorialText.isSome);
        }
      }

      public void onFixedUpdate() {
        // The car's current speed as a fraction of maxSpeed. With maxSpeed 40, a speed of 20 gives
        // 0.5; no clamping is done here.
        backing.speedometer.targetPercentage = car.body.velocity.magnitude / backing.maxSpeed;
      }
    }
  }
}

/*
 * Adds a timed turbo boost and a finishing-place report to the standard play UI. The MonoBehaviour
 * holds the inspector settings and relays Unity's Update through an event. The nested Init wires
 * the car, turbo button, cooldown image and play state together, and disposing it removes its
 * update handler. A turbo press swaps the car's speed parameters for the turbo set, then restores
 * the parameters captured at construction after the turbo duration.
 */
using System;
using Assets.Code.Cars;
using Assets.Code.Models;
using Assets.Code.Sounds;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.dispose;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;

namespace Assets.Code.Screens.PlayUI {
  public class RCPlayUI : StandardPlayUI, IMB_Update {
    [SerializeField] float turboDuration;
    [SerializeField] float turboCooldown;

    [SerializeField, NotNull] UIClickForwarder turbo;

    [SerializeField, NotNull]
    CarSpeedParameters turboParameters;
    [SerializeField, NotNull]
    Image turboImage;

    [SerializeField, NotNull]
    SoundInfo turboSound;
    [SerializeField, NotNull]
    FinishPlaceCounter finishCounter;

    event Action onUpdate;
    public void Update() { if (onUpdate != null) onUpdate(); }

    public new class Init : StandardPlayUI.Init {
      readonly RCPlayUI backing;
      protected readonly DisposableTracker tracker = new DisposableTracker();

      readonly Subject<FinishPlace> _onRCFinished = new Subject<FinishPlace>();
      public com.beltelor.LORVARELLib.Reactive.IObservable<FinishPlace> onRCFinished { get { return _onRCFinished; } }
      /// <summary>
      /// Seconds until turbo may be used again; it starts at zero so the first press works, and it
      /// keeps going negative while idle.
      /// </summary>
      float cooldownLeft;

      public void Dispose() {
        tracker.Dispose();
      }

      void onUpdate() {
        // Decrements once per frame; the fill maps cooldownLeft from turboCooldown down to 0 onto
        // 0..1 and clamps, so a cooldown of 10 with 4 left gives 0.6, and any negative value stays
        // full.
        cooldownLeft -= Time.deltaTime;
        // Update cooldown indicator
        backing.turboImage.fillAmount = Mathf.InverseLerp(backing.turboCooldown, 0, cooldownLeft);
      }

      public Init(
          RCPlayUI backing, StandardPlayUIConstructorParams parameters, 
          IRxVal<PlayScreen.PlayState> playState
      ) : base(backing, parameters) {
        this.backing = backing;
        var car = (Car) parameters.car;
        var ui = backing;
        // Captured once here, so each turbo ends by restoring the car's speed as it was at
        // construction.
        var initialParameters = new CarSpeedParameters(car);
        var rcParticlesOpt = F.opt(car.GetComponentInChildren<RCTurboParticles>());
        Action updateHandler = onUpdate;
        ui.onUpdate += updateHandler;
        if (Log.isDebug) Log.rdebug($"Subscribing to handlers: {this}");

        tracker.track(new Subscription(() => {
          if (Log.isDebug) Log.rdebug($"Unsubscribing from handlers: {this}");
          ui.onUpdate -= updateHandler;
        }));

        // Place starts at 1 and rises once for each auto-play car that reports finished, so two
        // finished opponents make it 3; it resets to 1 after each report.
        uint place = 1;
        var autoPlay = UnityEngine.Object.FindObjectsOfType<CarAutoPlay>();
        foreach (var p in autoPlay) 
          p.finished.subscribeWhileAlive(ui.gameObject, finished => {
            if (finished) place++;
          });

        playState.subscribeWhileAlive(ui.gameObject, state => {
          if (state == PlayScreen.PlayState.FINISHED) {
            _onRCFinished.push(new FinishPlace(place));
            place = 1;
          }
        });

        ui.turbo.onClick.subscribeWhileAlive(ui.gameObject, _ => {
          // Presses during cooldown are ignored; turbo length and cooldown run independently.
          if (cooldownLeft <= 0) {
            cooldownLeft = ui.turboCooldown;
            ui.turboParameters.apply(car);
            foreach (var rcParticles in rcParticlesOpt) rcParticles.setEmission(true);
            if (ui.turboSound) ui.turboSound.play();
            ASync.WithDelay(ui.turboDuration, () => {
              initialParameters.apply(car);
              foreach (var rcParticles in rcParticlesOpt) rcParticles.setEmission(false);
            }, ui, TimeScale.UNITY);
          }
        });
      }
    }
  }
}

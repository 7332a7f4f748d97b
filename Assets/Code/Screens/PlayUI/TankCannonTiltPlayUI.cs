/*
 * Adds a player-steered cannon to the tank HUD: a second tilt module sets a rate, and each physics
 * step integrates that rate into the cannon's rotation angle. The component forwards Unity's
 * FixedUpdate through an event. Init attaches its handler in the constructor and detaches it
 * through its tracker on Dispose. Rotation limits come from the serialized fields, but a
 * TankCannonBinding on the car replaces them with its own.
 */
using Assets.Code.Sounds;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using Assets.modules.code_events.Events;
using UnityEngine;
using com.beltelor.LORVARELLib.dispose;
using JetBrains.Annotations;
using System;
using com.beltelor.LORVARELLib.Components;
using Assets.Code.Screens.Bindings;
using com.beltelor.LORVARELLib.Reactive;
using static com.beltelor.ObroVia.Components.Controller.InputController;

namespace Assets.Code.Screens.PlayUI {
  public class TankCannonTiltPlayUI : TankPlayUI, IMB_FixedUpdate {

    event Action onFixedUpdate;

    /// <summary>
    /// Degrees per second at full tilt; multiplied by the tilt value and fixedDeltaTime on each
    /// physics step.
    /// </summary>
    [SerializeField] float cannonTiltSpeed;
    /// <summary>
    /// Fallback clamp bounds, used only when the car has no TankCannonBinding.
    /// </summary>
    [SerializeField] float minRotateBy;
    [SerializeField] float maxRotateBy;

    [SerializeField, NotNull] DualButtonModule tiltCannon;

    public void FixedUpdate() {
      onFixedUpdate?.Invoke();
    }

    public class Init : TankPlayUI.Init {
      readonly TankCannonTiltPlayUI backing;

      readonly float _minRotate;
      readonly float _maxRotate;
      /// <summary>
      /// Latest output of the cannon tilt module, written by its subscription and read on every
      /// physics step.
      /// </summary>
      float cannonTilt;
      readonly Option<TankCannonBinding> cannonBindingOpt;
      /// <summary>
      /// Accumulated cannon angle in degrees around z; it starts at 0 and is clamped to
      /// [_minRotate, _maxRotate] on every step.
      /// </summary>
      float rotatedBy;

      protected readonly DisposableTracker tracker = new DisposableTracker();

      /// <summary>
      /// Runs the base cleanup first, then detaches the FixedUpdate handler through the tracker.
      /// </summary>
      public override void Dispose() {
        base.Dispose();
        tracker.Dispose();
      }

      public Init(TankCannonTiltPlayUI backing, StandardPlayUIConstructorParams parameters) : base(backing, parameters) {
        this.backing = backing;
        // The tracked Subscription below removes this handler on Dispose; without it, the
        // component's event would keep calling a disposed Init.
        backing.onFixedUpdate += onFixedUpdate;
        tracker.track(
                      new Subscription(
                                       () => {
                                               if (Log.isDebug) Log.rdebug($"Unsubscribing from handlers: {this}");
                                               backing.onFixedUpdate -= onFixedUpdate;
                                             }
                                      )
                     );

        var car = parameters.car;
        // F.opt wraps the lookup, so a car without a cannon binding yields an empty option and the
        // cannon is never rotated.
        cannonBindingOpt =
          F.opt(
            car
              .carSprites.GetComponentInChildren<TankCannonBinding>()
          );

        _minRotate = backing.minRotateBy;
        _maxRotate = backing.maxRotateBy;

        var cannonBindingEnum = cannonBindingOpt.GetEnumerator();
        while (cannonBindingEnum.MoveNext()) {
          TankCannonBinding cannonBinding = cannonBindingEnum.Current;

          // The aiming graphics are turned on only for cars that have the binding.
          cannonBinding.cannonTargetGraphics.SetActive(true);

          _minRotate = cannonBinding.minRotateBy;
          _maxRotate = cannonBinding.maxRotateBy;
        }

        // A separate tilt module, placed under the same UI position, drives the cannon.
        var module = Instantiate(backing.tiltCannon, uiPositionTransform);
        var tiltInit = new DualButtonModule.Init(module, module,
          new[] { playerActions.left, playerActions.leftTrigger },
          new[] { playerActions.right, playerActions.rightTrigger },
          () => tiltActive.value
        );

        tiltInit.outputRx.subscribeWhileAlive(
                                              backing.gameObject,
                                              a => cannonTilt = a
                                             );

        parameters.tiltEnabled.zip(ControllerIsConnected.isConnected)
          .subscribeWhileAlive(backing.gameObject, t => {
             foreach (var image in module.controllerTiltImages) {
               image.enabled = t._1 && t._2;
             }
           });


        // Reassigns the go button's actions to action a alone.
        go.actions = new[] { playerActions.a };
      }

      #region FixedUpdate fields and handlers

      public void onFixedUpdate() {
        var cannonBindingEnum = cannonBindingOpt.GetEnumerator();

        while (cannonBindingEnum.MoveNext()) {
          TankCannonBinding cannonBinding = cannonBindingEnum.Current;
          // For example, speed 90, tilt 1 and a 0.02 s step give 1.8 degrees per step; with limits
          // of -30 and 30 the angle stops changing at 30.
          float rotateBy = backing.cannonTiltSpeed * cannonTilt * Time.fixedDeltaTime;
          rotatedBy = Mathf.Clamp(rotatedBy + rotateBy, _minRotate, _maxRotate);
          cannonBinding.cannon.localRotation = Quaternion.Euler(Vector3.forward * rotatedBy);
        }
      }
      #endregion
    }
  }
}

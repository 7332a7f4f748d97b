/*
 * Adds cannon firing to the standard play HUD for cars that carry a CarProjectileBinding. Init
 * looks up the binding, attaches a muzzle particle effect at the shot position and creates a fire
 * button. A press fires only when the cooldown has run out, and firing restarts the cooldown. The
 * component forwards Unity's Update through an event to Init.onUpdate, which counts the cooldown
 * down and fills the fire image; the handler is removed on Dispose. Firing runs as a coroutine on
 * the component: it plays the sound once and spawns the configured number of projectiles, each
 * with recoil on the car.
 */
using Assets.Code.Sounds;
using com.beltelor.ObroVia.Components.Controller;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using Assets.modules.code_events.Events;
using UnityEngine;
using UnityEngine.UI;
using com.beltelor.LORVARELLib.dispose;
using JetBrains.Annotations;
using System.Collections;
using com.beltelor.LORVARELLib.Components;
using InControl;
using com.beltelor.LORVARELLib.Logger;
using Assets.Code.Screens.Bindings;
using com.beltelor.LORVARELLib.Reactive;
using game_general.Utils.Behaviours;
using System;
using static com.beltelor.ObroVia.Components.Controller.InputController;

namespace Assets.Code.Screens.PlayUI {
  public class TankPlayUI : StandardPlayUI, IMB_Update {

    event Action onUpdate;

    /// <summary>
    /// Click zone for the fire button.
    /// </summary>
    [SerializeField, NotNull] UIClickForwarder fireClick;
    /// <summary>
    /// Its fillAmount shows cooldown progress, from 0 right after a shot to 1 when the cannon is
    /// ready.
    /// </summary>
    [SerializeField, NotNull] Image fireImage;

    public void Update() {
      onUpdate?.Invoke();
    }

    public class Init : StandardPlayUI.Init, IDisposable {
      readonly TankPlayUI backing;
      protected readonly DisposableTracker disposableTracker = new DisposableTracker();

      /// <summary>
      /// Seconds left before the next shot. It starts at 0, and a shot needs a negative value, so
      /// the first shot is possible only after one Update has run.
      /// </summary>
      float currentCooldown;
      Option<float> fireCooldown;
      protected Option<CarProjectileBinding> projectileBindingOpt;
      /// <summary>
      /// Receives a unit on each frame that Keypad0 is held.
      /// </summary>
      readonly Subject<Unit> editorFireClick = new Subject<Unit>();

      public Init(TankPlayUI backing, StandardPlayUIConstructorParams parameters) : base(backing, parameters) {
        this.backing = backing;

        {
          backing.onUpdate += onUpdate;
          disposableTracker.track(
                        new Subscription(
                                         () => {
                                                 if (Log.isDebug) Log.rdebug($"Unsubscribing from handlers: {this}");
                                                 backing.onUpdate -= onUpdate;
                                               }
                                        )
                       );
        }

        var car = parameters.car;
        projectileBindingOpt =
          F.opt(car.carSprites.GetComponentInChildren<CarProjectileBinding>());

        if (projectileBindingOpt.isSome) {
          var binding = projectileBindingOpt.get;
          fireCooldown = F.some(binding.fireCooldown);
          // Parented with worldPositionStays false and reset to zero local position and identity
          // rotation, so the particles sit exactly at shotPosition and move with it.
          var particles = Instantiate(binding.particles);
          particles.transform.SetParent(binding.shotPosition, false);
          particles.transform.localRotation = Quaternion.identity;
          particles.transform.localPosition = Vector3.zero;

          var fireButton = new PlayUIButton(
                                            backing,
                                            new[] { backing.fireClick.gameObject },
                                            new[] { playerActions.x, playerActions.zeroKey },
                                            disabledChecker: () => actionsActive.value
                                           );

          // A press during cooldown is ignored; otherwise the coroutine starts and the cooldown is
          // reset to the binding's full value.
          fireButton.onDown.subscribeWhileAlive(backing.gameObject, _ => {
            if (currentCooldown < 0) {
              backing.StartCoroutine(fireCannon(binding, car));
              currentCooldown = binding.fireCooldown;
              particles.Play(true);
            }
          });
        }
        else {
          // Without the binding, no fire button or particles are created.
          Log.error($"Component '{nameof(CarProjectileBinding)}' not found.");
        }
      }


      #region Dispose

      public virtual void Dispose() {
        disposableTracker.Dispose();
      }

      #endregion

      #region Update and Handlers

      public void onUpdate() {
        var fireCooldownEnum = fireCooldown.GetEnumerator();
        while (fireCooldownEnum.MoveNext()) {
          var realCooldown = fireCooldownEnum.Current;

          currentCooldown -= Time.deltaTime;

          // InverseLerp clamps to [0, 1]: with a 2 s cooldown, 2 s left gives 0, 1.5 s gives 0.25,
          // and anything at or below 0 gives 1.
          backing.fireImage.fillAmount = Mathf.InverseLerp(realCooldown, 0, currentCooldown);
        }

        if (Input.GetKey(KeyCode.Keypad0)) editorFireClick.push(F.unit);
      }

      #endregion

      public IEnumerator fireCannon(CarProjectileBinding binding, BaseCar car) {
        // One WaitForSeconds object is reused between shots, and a wait also follows the last
        // projectile; for example, 3 projectiles at 0.1 s fire at 0, 0.1 and 0.2 s.
        var waitForSeconds = new WaitForSeconds(binding.projectileShootingRate);
        var soundInfoEnumerator = binding.shootingSound.value.GetEnumerator();
        while (soundInfoEnumerator.MoveNext()) {
          SoundInfo sound = soundInfoEnumerator.Current;

          if (Settings.soundsEnabled.value)
            sound.play();
        }
        binding.onShootCodeEvent?.invoke();
        for (int i = 0; i < binding.projectileCount; i++) {
          shootProjectile(binding, car);
          yield return waitForSeconds;
        }
      }

      /// <summary>
      /// Static and uses only its arguments: each call applies recoil, spawns one projectile and
      /// pushes it.
      /// </summary>
      public static void shootProjectile(CarProjectileBinding binding, BaseCar car) {
        // The shot point's local x axis, expressed in world space, gives the firing direction.
        var shotDirection = binding.shotPosition.right;

        // Recoil pushes the car in the opposite direction as an instant impulse.
        car.body.AddForce(-shotDirection * binding.pushBackForce, ForceMode2D.Impulse);

        var projectile = Instantiate(binding.projectilePrefab);
        projectile.transform.position = binding.shotPosition.position;
        projectile.changeImageRotation(binding.shotPosition.rotation);

        // When set, the projectile starts with the car's velocity before the firing impulse is
        // added, so shots from a moving tank keep its speed.
        if (binding.inheritCarVelocity) {
          projectile.body.velocity = car.body.velocity;
        }

        projectile.body.AddForce(shotDirection * binding.fireForce, ForceMode2D.Impulse);
      }
    }
  }
}

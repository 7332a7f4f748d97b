/*
 * Extends the standard play UI with skateboard jumping, tilt, collectible-driven invulnerability
 * and knockdown handling. The nested Init checks that the car is a SkateboardCar with
 * SkateboardAnimations among its sprites, then wires buttons and reactive values to the car. The
 * animation state it builds drives the car's state and sounds, and it blocks driving input while
 * knocked down. The MonoBehaviour relays Update to Init so the jump cooldown counts down each
 * frame.
 */
using System;
using com.beltelor.LORVARELLib.Components;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Reactive;
using com.beltelor.ObroVia.Components.Controller;
using JetBrains.Annotations;
using game_general.Utils.Behaviours;
using UnityEngine;
using UnityEngine.UI;

using CarSpeedParameters = Assets.Code.Cars.CarSpeedParameters;
using SkateboardAnimations = Assets.Code.Cars.SkateboardAnimations;
using SkateboardAnimState = Assets.Code.Cars.SkateboardAnimState;
using com.beltelor.LORVARELLib.Extensions;

namespace Assets.Code.Screens.PlayUI {
  public class SkateboardPlayUI : StandardPlayUI {
    [SerializeField] float jumpForce = 30f;
    [SerializeField] float jumpCooldown = 1;

    [SerializeField, NotNull] UIClickForwarder jumpButton;

    [SerializeField, NotNull] UIClickForwarder invulnerabilityButton;
    [SerializeField] float invulnerabilityDuration = 5f;

    [SerializeField] Vector2 jumpDirection = Vector2.up;

    [SerializeField, NotNull] DualButtonModule skateboardTilt;

    [SerializeField, NotNull] BlockBar collectiblesBar;
    [SerializeField] uint maxCollectibles = 5;

    [SerializeField, NotNull] Image invulnerabilityButtonImage;
    [SerializeField, NotNull] GameObject invulnerabilityContainer;

    [SerializeField] Color inactiveInvulnerabilityColor;
    [SerializeField] Color activeInvulnerabilityColor;

    [SerializeField] CarSpeedParameters invulnerabilityBoostParams;

    event Action onUpdate;
    public void Update() { if (onUpdate != null) onUpdate(); }

    public new class Init : StandardPlayUI.Init {
      /// <summary>
      /// Seconds until the next jump is allowed; it starts at 0, is decremented each frame and is
      /// reset to jumpCooldown on a jump.
      /// </summary>
      float currentJumpCooldown;
      readonly SkateboardAnimations.Init animsInit;

      public Init(
          SkateboardPlayUI backing, StandardPlayUIConstructorParams parameters, 
          BaseCarWithWheels car, IRxRef<uint> collectiblesCount
      ) : base(backing, parameters) {
        var optAnims = F.opt(car.carSprites.GetComponentInChildren<SkateboardAnimations>());
        var optSkateboardCar = F.opt(car as SkateboardCar);
        // If either check fails, the constructor logs and returns before any of the wiring below,
        // including the update hook.
        if (optAnims.isNone) { Log.error($"Component '{nameof(SkateboardAnimations)}' not found."); return; }
        if (optSkateboardCar.isNone) { Log.error($"Car is not '{nameof(SkateboardCar)}'."); return; }

        var skateboardAnims = optAnims.get;
        var skateboardCar = optSkateboardCar.get;

        // Initialize collectible bar
        var maxCollectibles = backing.maxCollectibles;
        backing.collectiblesBar.maxActions = maxCollectibles;
        backing.invulnerabilityButtonImage.color = backing.inactiveInvulnerabilityColor;
        // The bar shows the count capped at the maximum, so 7 collected with a maximum of 5 shows
        // 5 blocks, and the button takes the active colour once the maximum is reached.
        collectiblesCount.subscribeWhileAlive(backing.gameObject, collectibleCount => {
          backing.collectiblesBar.activeActions = 
            collectibleCount < maxCollectibles ? collectibleCount : maxCollectibles;
          backing.invulnerabilityButtonImage.color = collectibleCount >= maxCollectibles ? 
            backing.activeInvulnerabilityColor : backing.inactiveInvulnerabilityColor;
        });

        // Initialize invulnerability
        var isInvulnerable = RxRef.a(false);
        // Captured here so each invulnerability period ends by restoring these speed parameters.
        var initialCarParams = new CarSpeedParameters(skateboardCar);
        // The enabled condition requires actions to be active and at least maxCollectibles to have
        // been collected.
        var invulnerabilityButton = new PlayUIButton(
          backing, new[] { backing.invulnerabilityButton.gameObject },
          new[] { InputController.playerActions.y },
          null, () => actionsActive.value && !(collectiblesCount.value < maxCollectibles)
        );
        actionsActive.subscribeWhileAlive(
          backing.gameObject, isActive => backing.invulnerabilityContainer.SetActive(isActive)
        );
        // A press while already invulnerable does nothing; otherwise it spends all collectibles,
        // boosts speed for invulnerabilityDuration, then restores speed and clears the flag.
        invulnerabilityButton.onClick.subscribeWhileAlive(backing.gameObject, _ => {
          if (isInvulnerable.value) return;
          collectiblesCount.value = 0;
          isInvulnerable.value = true;
          backing.invulnerabilityBoostParams.apply(skateboardCar);
          ASync.WithDelay(backing.invulnerabilityDuration, () => {
            initialCarParams.apply(skateboardCar);
            isInvulnerable.value = false;
          }, backing, TimeScale.UNITY);
        });

        // Every change of the flag is forwarded to the car.
        isInvulnerable.subscribe(invulnerable => skateboardCar.setInvulnerabilityState(invulnerable));

        // The second argument becomes true on each onDown event and false on each onUp event,
        // starting false.
        animsInit = new SkateboardAnimations.Init(
          skateboardAnims, 
          go.onDown.map(_ => true).join(go.onUp.map(_ => false)).toRxVal(false),
          skateboardCar.isRailing, skateboardCar.obstacleHit, skateboardCar.carVelocity,
          isInvulnerable
        );

        // Both KnockedDown and StandingUp count as knocked down; the car is stopped dead then
        // unless it is invulnerable.
        animsInit.animState.subscribe(state => {
          var knockedDown = 
            state == SkateboardAnimState.KnockedDown || state == SkateboardAnimState.StandingUp;
          skateboardCar.setKnockedDownState(knockedDown);
          if (knockedDown && !isInvulnerable.value) car.body.velocity = Vector3.zero;
        });

        // handle sounds
        animsInit.animState.changes().subscribe(tpl => {
          var prev = tpl._1;
          var curr = tpl._2;
          skateboardCar.soundControl(prev, curr);
        });

        // Handle pause sounds
        pauseState.subscribeWhileAlive(backing.gameObject, isPaused => {
          skateboardCar.pauseSounds(isPaused == PlayUI.PauseState.PAUSED);
        });

        // Initialize tilt module
        new DualButtonModule.Init(
          backing, backing.skateboardTilt, 
          new[] { InputController.playerActions.left }, new[] { InputController.playerActions.right },
          () => tiltActive.value
        );

        // Handle skateboard jumping
        var jumpButton = new PlayUIButton(
          backing, new[] { backing.jumpButton.gameObject },
          new[] { InputController.playerActions.x, InputController.playerActions.zeroKey },
          null, () => actionsActive.value
        );
        jumpButton.onDown.subscribeWhileAlive(backing.gameObject, _ => {
          // A jump needs the car not knocked down, no wheels in the air and the cooldown expired;
          // it applies an impulse of jumpForce along the normalized direction, giving (0, 30) for
          // the default settings.
          if (
            animsInit.animState.value != SkateboardAnimState.KnockedDown 
            && !car.wheelsInAir 
            && currentJumpCooldown <= 0
          ) {
            car.body.AddForce(backing.jumpDirection.normalized * backing.jumpForce, ForceMode2D.Impulse);
            currentJumpCooldown = backing.jumpCooldown;
          }
        });

        // Hooked up last, so it runs only after both component checks have passed.
        backing.onUpdate += onUpdate;
      }

      public void onUpdate() { currentJumpCooldown -= Time.deltaTime; }

      public override PlayScreen.CarInput carInput {
        get { 
          // While knocked down the car gets no drive and zero tilt; StandingUp passes the normal
          // input through.
          return animsInit.animState.value == SkateboardAnimState.KnockedDown ? 
            new PlayScreen.CarInput(BaseCar.DriveMode.Nothing, tilt: 0) : _carInput;
        }
      }
    }
  }
}

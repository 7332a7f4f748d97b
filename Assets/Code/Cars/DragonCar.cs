/*
 * Flying car that moves itself forward, climbs or dives on input, and fires projectiles on its
 * own. Forward speed ramps from min to max while auto-moving, vertical speed ramps while the same
 * drive mode is kept, and the fire cooldown shrinks as forward speed rises. Projectile tier,
 * health and the last played level are stored in player prefs, so a directly following level keeps
 * progress while any other level resets the tier. upgradeDragon and downgradeDragon move the tier
 * and shield count, and Start sets the limits and starting speeds the physics step relies on.
 */
using System;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Functional;
using Assets.Code.Models;
using Assets.Code.Transformers;
using Assets.Code.Utils;
using AdvancedInspector;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Cars {
  public class DragonCar : BaseCar, IMB_Start {
    [SerializeField] float verticalSpeedMin = 15f;
    [SerializeField] float verticalSpeedMax = 50f;
    [SerializeField] float verticalSpeedChangeRate = 10f;
    [SerializeField] float forwardSpeedMin = 10f;
    [SerializeField] float forwardSpeedMax = 25f;
    [SerializeField] float forwardSpeedChangeRate = 5f;
    /// <summary>
    /// Lower bound for the cooldown set after each shot.
    /// </summary>
    [SerializeField, Range(0f, 1f)] float fireCooldownBySpeedCap = 0.25f;

    [SerializeField, NotNull] CarProjectileBinding[] projectiles;
    [SerializeField, NotNull] ParticleSystem prefireParticles;
    [SerializeField, NotNull] Shield[] shields;

    [Serializable]
    public struct Shield {
      [NotNull] public GameObject shield;
      public uint enableFromBulletLevel;
    }

    [SerializeField, CreateDerived]
    CodeEvent[] evtAfterFullUpgrade;

    /// <summary>
    /// Persistent player prefs, so tier and level survive between sessions; both are assigned in
    /// init.
    /// </summary>
    private PrefVal<uint> prevPlayedLevelNumber, currentProjectileIndex;
    /// <summary>
    /// Number of active shields, kept between 0 and shields.Length; it is not persisted.
    /// </summary>
    private uint currentAmmountOfShields;
    private uint maxProjectileIndex;
    private uint maxAmmountOfShields;
    private float currentCooldown;
    private float currentVerticalSpeed;
    private float currentForwardSpeed;

    private bool isAutoMoving = true;
    private bool isAutoShooting = true;

    private PrefVal<uint> currentHealth;

    public void setMovingActive(bool active) => isAutoMoving = active;
    public void setShootingActive(bool active) => isAutoShooting = active;

    public void Start() {
      maxProjectileIndex = (uint) (projectiles.Length - 1);
      maxAmmountOfShields = (uint) shields.Length;
      currentVerticalSpeed = verticalSpeedMin;
      currentForwardSpeed = forwardSpeedMin;
      // If the car sprites carry a DragonShootPositionBinding, its transform replaces the
      // binding's spawn point for projectiles.
      carSpritesShootPosition = F.opt(carSprites.GetComponent<DragonShootPositionBinding>()).map(a => a.shootPosition);
    }

    Option<Transform> carSpritesShootPosition;

    public override void init(
      bool realPlayer, Option<WorldBinding.PlayerHp> startingHealth, Option<Tpl<CarBinding, CarSprites, UnityEngine.Audio.AudioMixerGroup>> carSpritesOpt,
      LevelNumber levelNumber
    ) {
      base.init(realPlayer, startingHealth, carSpritesOpt, levelNumber);
      prevPlayedLevelNumber = PrefVal.player.uinteger("prevPlayedLevelNumber");
      currentProjectileIndex = PrefVal.player.uinteger("currentProjectileIndex");
      currentHealth = PrefVal.player.uinteger("currentHealth", startingHealth.fold(() => 1u, (hp) => hp.hp));

      var initialHealthSet = false;
      // Example: prefs hold level 4 and level 5 starts, so stored health is restored; starting
      // level 7 instead resets the projectile tier to 0.
      if (levelNumber.value == prevPlayedLevelNumber.value + 1) {
        initialHealthSet = true;
        foreach (var health in healthOpt) health.value = currentHealth.value;
      }
      else {
        currentProjectileIndex.value = 0;
      }


      // Stored so the next init can tell whether its level directly follows this one.
      prevPlayedLevelNumber.value = (uint) levelNumber.value;

      // The captured flag blocks write-back only while health is being restored, so callbacks in
      // that window do not overwrite the prefs; every later change is persisted.
      foreach (var health in healthOpt)
        health.subscribeWhileAlive(gameObject, u => {
          if (!initialHealthSet) currentHealth.value = u;
        });

      initialHealthSet = false;
    }

    /// <summary>
    /// Does not refresh the shield objects; upgradeDragon calls setActiveShields afterwards.
    /// </summary>
    void upgradeShield() {
      if (currentAmmountOfShields < maxAmmountOfShields)
        ++currentAmmountOfShields;
    }

    void downgradeShield() {
      // Callers keep this above zero: downgradeDragon only calls it when more than one shield is
      // active.
      --currentAmmountOfShields;
      setActiveShields();
    }

    /// <summary>
    /// Activates the first ammount shields; with 2 of 3 active, indices 0 and 1 are on and 2 is
    /// off.
    /// </summary>
    void setActiveShields() {
      var ammount = currentAmmountOfShields;
      for (var ind = 0; ind < maxAmmountOfShields; ind++) {
        shields[ind].shield.SetActive(ind + 1 <= ammount);
      }
    }


    /// <summary>
    /// Raises the tier, or raises evtAfterFullUpgrade once the tier is at maxProjectileIndex.
    /// Example: the tier goes from 1 to 2, so each shield with enableFromBulletLevel 3 adds a slot.
    /// </summary>
    public void upgradeDragon() {
      if (currentProjectileIndex.value < maxProjectileIndex)
        currentProjectileIndex.value++;
      else
        evtAfterFullUpgrade.invoke();

      foreach (var shield in shields) {
        if (currentProjectileIndex.value == shield.enableFromBulletLevel - 1) {
          upgradeShield();
        }
      }

      setActiveShields();
    }

    /// <summary>
    /// Shields are lost first down to one; only then does the tier drop and forward speed reset. At
    /// tier 0 with at most one shield nothing changes.
    /// </summary>
    public void downgradeDragon() {
      if (currentAmmountOfShields > 1)
        downgradeShield();
      else if (currentProjectileIndex.value != 0) {
        currentProjectileIndex.value--;
        currentForwardSpeed = forwardSpeedMin;
      }
    }

    public void reduceForwardSpeed() => currentForwardSpeed = forwardSpeedMin;

    protected override void updatePhysicsInner(DriveMode driveMode, float tilt) {
      // lastDriveMode comes from the base class; any change of input restarts the climb or dive at
      // minimum speed.
      if (driveMode != lastDriveMode) {
        currentVerticalSpeed = verticalSpeedMin;
      }
      else {
        // Example: with min 15, rate 10 and a 0.02 s step, speed grows by 0.2 per step and reaches
        // 50 after 3.5 s of unchanged input.
        currentVerticalSpeed = Mathf.Clamp(currentVerticalSpeed + verticalSpeedChangeRate * Time.deltaTime,
          verticalSpeedMin, verticalSpeedMax);
      }

      var verticalsVelocity = 0.0f;
      if (driveMode == DriveMode.AccelerateForward) verticalsVelocity = currentVerticalSpeed;
      if (driveMode == DriveMode.AccelerateBackward) verticalsVelocity = -currentVerticalSpeed;

      // With auto-moving off, speed stays at minimum, so movement starts slow when it is switched
      // back on.
      currentForwardSpeed = isAutoMoving ? Mathf.Clamp(currentForwardSpeed + forwardSpeedChangeRate * Time.deltaTime,
        forwardSpeedMin, forwardSpeedMax) : forwardSpeedMin;

      body.velocity = new Vector2(isAutoMoving ? currentForwardSpeed : 0f, verticalsVelocity);

      if (isAutoShooting && currentCooldown < 0f) {
        var projectile = projectiles[(int) currentProjectileIndex.value];
        shootProjectile(projectile, this);

        // Example: min 10, max 25, current 17.5 gives ratio 0.5, so a fireCooldown of 1 becomes
        // 0.5; at max speed the ratio is 0 and the cap 0.25 applies.
        var speedRatio = 1.0f - (currentForwardSpeed - forwardSpeedMin) / (forwardSpeedMax - forwardSpeedMin);
        currentCooldown = projectile.fireCooldown * speedRatio > fireCooldownBySpeedCap
          ? projectile.fireCooldown * speedRatio
          : fireCooldownBySpeedCap;
      }

      // Decremented even when not shooting, so a shot fires on the first step shooting is enabled
      // again.
      currentCooldown -= Time.deltaTime;
    }

    /// <summary>
    /// Direction always comes from binding.shotPosition.right, even when the spawn point comes from
    /// the car sprites. The car gets an opposite impulse scaled by pushBackForce.
    /// </summary>
    public void shootProjectile(CarProjectileBinding binding, BaseCar car) {
      if (binding.particles)
        binding.particles.Play();

      var initialVelocity = binding.shotPosition.right;
      car.body.AddForce(-initialVelocity * binding.pushBackForce, ForceMode2D.Impulse);

      var shootPos = carSpritesShootPosition.isSome ? carSpritesShootPosition.get : binding.shotPosition;

      // Prefire particles move only when the car sprites supply a shoot position.
      foreach (var shootPosition in carSpritesShootPosition) {
        prefireParticles.transform.position = shootPosition.position;
      }

      var projObj = Instantiate(binding.projectilePrefab, shootPos.position, Quaternion.identity);
      // The car velocity is copied before the shot impulse, so the projectile starts moving with
      // the car and then gains the impulse.
      if (binding.inheritCarVelocity) {
        projObj.body.velocity = car.body.velocity;
      }

      projObj.body.AddForce(initialVelocity * binding.fireForce, ForceMode2D.Impulse);
    }
  }

  /// <summary>
  /// Placed on car sprites to set where the dragon's projectiles spawn.
  /// </summary>
  class DragonShootPositionBinding : MonoBehaviour {
    [NotNull] public Transform shootPosition;
  }
}

/*
 * Train variant of Car whose locomotive also pulls wagon rigidbodies. For a human player, pressing
 * forward gives a burst of drive steps, and holding forward long enough switches to sustained
 * drive with its own wagon speed cap; backward swaps in a stronger wheel brake. Each step, every
 * wagon below its speed cap gets a fixed force along its local right while the engine drives. init
 * paints wagon parts from the car sprites and enables a skin set chosen by level.
 */
using System;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Components.Interfaces;
using Assets.Code.Models;
using Assets.Code.Utils;
using System.Linq;
using AdvancedInspector;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Logger;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Code.Cars {
  public class TrainCar : Car, IMB_Awake {
    const string TRAIN_GROUP = "Train";
    [Group(TRAIN_GROUP)]
    [SerializeField] Rigidbody2D[] wagons;
    [Group(TRAIN_GROUP)]
    [SerializeField] float wagonForce;
    [Group(TRAIN_GROUP)]
    [SerializeField] float wagonFullMaxSpeed;
    [Group(TRAIN_GROUP)]
    [SerializeField] float wagonMaxSpeedWhileHolding;
    [Group(TRAIN_GROUP)]
    [SerializeField] float trainBrakeForce;
    [Group(TRAIN_GROUP)]
    [SerializeField] ParticleSystem smokeParticles, brakeParticles;
    [Group(TRAIN_GROUP)]
    [SerializeField] TrainWagonPartsBinding trainWagonPartsBinding;
    [Group(TRAIN_GROUP)]
    [SerializeField] WagonSkins[] wagonSkins;


    /// <summary>
    /// Used both as the burst length after a press and as the number of held steps before sustained
    /// drive starts.
    /// </summary>
    const int maxHoldingCount = 25;

    int forwardHoldCount;
    int drivingPower;
    float baseBrakeWheelForce;


    BaseCar.DriveMode lastUserDriveMode = BaseCar.DriveMode.Nothing;
    bool humanPlayer;
    bool isHolding;

    /// <summary>
    /// Keeps the configured brake force so it can be restored once backward input ends.
    /// </summary>
    public void Awake() {
      baseBrakeWheelForce = brakeWheelForce;
    }

    public override void init(
      bool realPlayer, Option<WorldBinding.PlayerHp> startingHealth, Option<Tpl<CarBinding, CarSprites, AudioMixerGroup>> carSpritesOpt,
      LevelNumber levelNumber
    ) {
      humanPlayer = realPlayer;
      base.init(realPlayer, startingHealth, carSpritesOpt, levelNumber);

      foreach (var trainColors in trainWagonPartsBinding.opt()) {
        trainColors.paintTrainWagonParts(carSprites);
      }

      if (wagonSkins.Any()) {
        // The level id picks a skin set; an out-of-range level falls back to the first set.
        var skinSet = wagonSkins.get(((LevelId) levelNumber).value).getOrElse(wagonSkins[0]);
        foreach (var skin in skinSet.skins)
          if (skin) skin.SetActive(true);
      }
    }

    [Serializable]
    class WagonSkins {
      [NotNull] public GameObject[] skins;
    }

    public override void updatePhysicsInner(DriveMode driveMode, float tilt, bool wheelsInAir) {
      var modDriveMode = driveMode;

      if (humanPlayer) {
        if (modDriveMode == DriveMode.AccelerateForward) {
          // A new forward press gives drivingPower maxHoldingCount; it drops by one each step, so
          // a tap drives for that many steps.
          if (lastUserDriveMode != DriveMode.AccelerateForward) {
            drivingPower = maxHoldingCount;
          }
          else {
            // Counts consecutive held steps; once the count is full, isHolding keeps the train
            // driving without the burst.
            if (forwardHoldCount < maxHoldingCount)
              ++forwardHoldCount;
            else
              isHolding = true;
          }
        }
        else {
          forwardHoldCount = 0;
          isHolding = false;
        }

        if (driveMode == DriveMode.Nothing) {
          // Brake particles show only while coasting faster than 1 on the ground after the burst
          // has run out.
          if (body.velocity.magnitude > 1f && !wheelsInAir && drivingPower < 1)
            brakeParticles.Play();
          else
            brakeParticles.Stop();
        }
        else {
          brakeParticles.Stop();
        }

        if (driveMode == DriveMode.AccelerateBackward) {
          forwardHoldCount = 0;
          brakeWheelForce = trainBrakeForce;
        }
        else {
          brakeWheelForce = baseBrakeWheelForce;
        }

        // Raw input is replaced: the engine drives only from a remaining burst or a hold, and
        // stops otherwise.
        modDriveMode = drivingPower > 0 || isHolding ? DriveMode.AccelerateForward : DriveMode.Nothing;
      }

      base.updatePhysicsInner(modDriveMode, tilt, wheelsInAir);

      lost = false;

      var maxSpeed = isHolding ? wagonMaxSpeedWhileHolding : wagonFullMaxSpeed;
      foreach (var w in wagons) {
        var forceFB = Vector2.right * wagonForce;
        // Speed is measured along world right, but the force is applied along the wagon's own
        // right axis.
        var wagonSpeed = Vector2.Dot(w.velocity, Vector2.right);
        Debug.DrawRay(w.position, w.transform.TransformDirection(forceFB), Color.magenta);
        if (wagonSpeed < maxSpeed && modDriveMode == DriveMode.AccelerateForward) {
          w.AddRelativeForce(forceFB);
        }
      }

      if (humanPlayer) {
        // Decremented after the drive mode was decided, so the value set on a press counts in
        // full.
        if (drivingPower > 0)
          --drivingPower;
        lastUserDriveMode = driveMode;
      }

      if (modDriveMode == DriveMode.AccelerateForward) smokeParticles.Play(); else smokeParticles.Stop();
    }

    /// <summary>
    /// Place 0 is the locomotive body and place n is wagons[n - 1]; a place with no wagon only logs
    /// an error.
    /// </summary>
    public void placeToTrain(GameObject objectToPlace, Vector3 offset, float offsetTime, int trainPlace) {
      if (trainPlace == 0) {
        setObjectsParentWithTween(objectToPlace, body.transform, offset, offsetTime);
      }
      else {
        var wagon = wagons.get(trainPlace - 1);
        if (wagon.isSome) {
          setObjectsParentWithTween(objectToPlace, wagon.get.transform, offset, offsetTime);
        }
        else {
          if (Log.isError)
            Log.error($"Train doesn't have {trainPlace} wagons");
        }
      }
    }

    static void setObjectsParentWithTween(GameObject gameObject, Transform parent, Vector3 offset, float offsetTime) {
      // worldPositionStays true keeps the object where it is, and the tween then moves it to the
      // offset in the new parent's space over offsetTime.
      gameObject.transform.SetParent(parent, true);
      gameObject.transform.DOLocalMove(offset, offsetTime);
    }
  }
}

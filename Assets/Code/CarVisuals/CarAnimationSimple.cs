/*
 * Turns a car's motion into one animation speed and hands it to a subclass through setSpeed.
 * update picks a source value (negated left wheel spin or body horizontal velocity), scales it by
 * animatorSpeedRatio under the chosen clamp mode, and limits it to plus or minus
 * animationMaxSpeed. When stopAnimationWhenReleased is set and no input is given, the speed is
 * forced to 0.
 */
using System;
using UnityEngine;

namespace Assets.Code.CarVisuals {

  public abstract class CarAnimationSimple : CarAnimationBase {
    /** Scaline L-wheel rotations to animation speed */
    public CarSprites.AnimatorSpeedType animatorSpeedType = CarSprites.AnimatorSpeedType.LeftWheelRotation;
    public CarSprites.AnimatorClampType animatorClampType = CarSprites.AnimatorClampType.NonClamped;

    public float animatorSpeedRatio;
    public float animationMaxSpeed = 10000f;
    public bool stopAnimationWhenReleased;

    protected abstract void setSpeed(float speed);

    public override void update(BaseCar car, BaseCar.DriveMode driveMode, int lastWheelCollision) {
      var speed = stopAnimationWhenReleased && driveMode == BaseCar.DriveMode.Nothing
        ? 0f
        : Mathf.Clamp(animatorScale(animatorSpeed(animatorSpeedType, car)), -animationMaxSpeed, animationMaxSpeed);
      setSpeed(speed);
    }

    public static float animatorSpeed(CarSprites.AnimatorSpeedType animatorSpeedType, BaseCar car) {
      switch (animatorSpeedType) {
        case CarSprites.AnimatorSpeedType.LeftWheelRotation:
          // A car that is not a BaseCarWithWheels gives 0 here instead of failing.
          return -((car as BaseCarWithWheels)?.leftWheel.angularVelocity ?? 0.0f);
        case CarSprites.AnimatorSpeedType.BodyVelocityX:
          return car.body.velocity.x;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// With animatorSpeedRatio 0.5 and speed -4, NonClamped gives -2, ClampedToZero gives 0 and
    /// Mirrored gives 2.
    /// </summary>
    public float animatorScale(float speed) {
      switch (animatorClampType) {
        case CarSprites.AnimatorClampType.NonClamped:
          return speed * animatorSpeedRatio;

        case CarSprites.AnimatorClampType.ClampedToZero:
          return Mathf.Max(speed * animatorSpeedRatio, 0f);

        case CarSprites.AnimatorClampType.Mirrored:
          return Mathf.Abs(speed * animatorSpeedRatio);

        default:
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}

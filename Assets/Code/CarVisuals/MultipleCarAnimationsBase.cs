/*
 * On each update, chooses between an in-air and a ground animation from lastWheelCollision, and
 * leaves it to subclasses to apply the choice.
 */
using JetBrains.Annotations;
using Spine.Unity;
using UnityEngine;

namespace Assets.Code.CarVisuals {
  public abstract class MultipleCarAnimationsBase : CarAnimationBase {
    const int IN_AIR_AFTER_FRAMES = 3;

    [SerializeField, NotNull] protected SkeletonAnimation skeletonAnimation;
    public bool isEnabled = true;

    protected abstract void setInAirAnimation(BaseCar car);
    protected abstract void setGroundAnimation(BaseCar car);

    public override void inMenuUpdate() { }

    public override void update(BaseCar car, BaseCar.DriveMode driveMode, int lastWheelCollision) {
      if (!isEnabled) return;
      // With lastWheelCollision at 2 the ground animation is set; from 3 upwards the in-air one
      // is.
      if (lastWheelCollision >= IN_AIR_AFTER_FRAMES) setInAirAnimation(car);
      else setGroundAnimation(car);
    }
  }
}

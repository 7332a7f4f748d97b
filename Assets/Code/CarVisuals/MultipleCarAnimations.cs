/*
 * Switches a skeleton animation between a ground clip and an in-air clip, as the base class
 * decides on each update.
 */
using Spine.Unity;

namespace Assets.Code.CarVisuals {
  public class MultipleCarAnimations : MultipleCarAnimationsBase {
    [SpineAnimation] public string groundAnimation, inAirAnimation;

    protected override void setInAirAnimation(BaseCar car) => skeletonAnimation.AnimationName = inAirAnimation;
    protected override void setGroundAnimation(BaseCar car) => skeletonAnimation.AnimationName = groundAnimation;
  }
}

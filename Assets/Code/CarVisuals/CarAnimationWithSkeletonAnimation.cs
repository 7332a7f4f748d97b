/*
 * Feeds the computed car speed into a Spine SkeletonAnimation's timeScale; the menu update leaves
 * the timeScale unchanged.
 */
using Assets.Code.CarVisuals;
using UnityEngine;

namespace Assets.Code.CarVisuals {
  public class CarAnimationWithSkeletonAnimation : CarAnimationSimple {

    public global::Spine.Unity.SkeletonAnimation skeletonAnimation;    

    public override void inMenuUpdate() {
      
    }

    protected override void setSpeed(float speed) {
      this.skeletonAnimation.timeScale = speed;
    }

  }
}

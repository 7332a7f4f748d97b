/*
 * Runs a second, independent Spine AnimationState that loops one animation on the same skeleton
 * with its own time scale. It is advanced and applied from the SkeletonAnimation's UpdateLocal
 * event, which is unsubscribed again in OnDestroy.
 */
using JetBrains.Annotations;
using Spine;
using Spine.Unity;
using UnityEngine;
using AnimationState = Spine.AnimationState;

namespace Assets.Code.Spine {
  public class SpineAnimationSecondTrack : MonoBehaviour {
    public SkeletonAnimation animation;
    [SpineAnimation] public string animationName;
    public float timeScale = 1;

    AnimationState state;

    internal void Start() {
      state = new AnimationState(animation.skeletonDataAsset.GetAnimationStateData());
      state.SetAnimation(0, animationName, true);

      animation.UpdateLocal += update;
    }

    internal void OnDestroy() {
      animation.UpdateLocal -= update;
    }

    private void update(ISkeletonAnimation renderer) {
      float dt = timeScale * Time.deltaTime;
      // The animation uses the scaled delta, while the unscaled delta is passed as the second
      // argument.
      state.Update(dt, Time.deltaTime);
      state.Apply(animation.Skeleton);
    }
  }
}

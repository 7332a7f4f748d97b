/*
 * Turns the SkeletonAnimation off on frames when this object was not rendered, and back on from
 * OnWillRenderObject when a camera is about to render it.
 */
using JetBrains.Annotations;
using Spine.Unity;
using UnityEngine;

namespace Assets.Code.Spine {
  // Usefull, if you're unsing a static animation.
  [RequireComponent(typeof(SkeletonAnimation))]
  public class SpineAnimateOnlyVisible : MonoBehaviour {
    private SkeletonAnimation skeletonAnimation;
    private bool render = true;

    internal void Start() {
      skeletonAnimation = GetComponent<SkeletonAnimation>();
    }

    /// <summary>
    /// Rendering happens after LateUpdate, so the flag reflects the previous frame; it is then
    /// cleared so the next frame starts as unseen.
    /// </summary>
    internal void LateUpdate() {
      if (!render) {
        skeletonAnimation.enabled = false;
      }
      render = false;
    }

    internal void OnWillRenderObject() {
      skeletonAnimation.enabled = true;
      render = true;
    }
  }
}

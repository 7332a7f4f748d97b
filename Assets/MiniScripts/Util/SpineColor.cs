/*
 * In Start tints the referenced Spine skeleton with the configured color through
 * Skeleton.SetColor; later changes to color are not applied.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using JetBrains.Annotations;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  class SpineColor : MonoBehaviour, IMB_Start {
    [SerializeField, NotNull] private SkeletonAnimation skeletonAnimation;
    [SerializeField] private Color color;

    public void Start() {
      skeletonAnimation.Skeleton.SetColor(color);
    }
  }
}

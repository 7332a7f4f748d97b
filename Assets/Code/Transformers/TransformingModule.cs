/*
 * Holds inspector references: a 2D body for the target area, a Spine transformation animation and
 * a non-seeking direction transform.
 */
using JetBrains.Annotations;
using Spine.Unity;
using UnityEngine;

namespace Assets.Code.Transformers {
  public class TransformingModule : MonoBehaviour {
    [NotNull] public Rigidbody2D colliderTargetArea;
    [NotNull] public SkeletonAnimation transformationAnimation;
    [NotNull] public Transform nonSeekingDirection;
  }
}

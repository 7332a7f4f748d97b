/*
 * Holds inspector references to the untransformed and transformed GameObjects.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Transformers {
  public class TransformingSprite : MonoBehaviour {
    [NotNull] public GameObject untransformedGO;
    [NotNull] public GameObject transformedGO;
  }
}

/*
 * Inspector-set cannon transform, target graphic and rotation limits, with no logic of its own.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code {
  public class TankCannonBinding : MonoBehaviour {
    [NotNull] public Transform cannon;
    [NotNull] public GameObject cannonTargetGraphics;
    public float minRotateBy;
    public float maxRotateBy;
  }
}

/*
 * Applies the inherited constant force only while the body's speed stays below speedLimit.
 */
using UnityEngine;

namespace Assets.Code.Utils {
  [RequireComponent(typeof(Rigidbody2D))]
  public class ContinuousForceWithLimit : ContinuousForce,
  com.beltelor.LORVARELLib.Components.Interfaces.IMB_FixedUpdate {
    [SerializeField] float speedLimit = 20f;

    public new void FixedUpdate() {
      // Comparing squared values avoids a square root: with a limit of 20, the force stops once
      // the squared speed reaches 400.
      if (body.velocity.sqrMagnitude < speedLimit * speedLimit) {
        base.FixedUpdate();
      }
    }
  }
}

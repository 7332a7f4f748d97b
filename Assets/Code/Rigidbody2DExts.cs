/*
 * Slows a body linearly to a stop over a duration, taking one step per physics update.
 */
using System.Collections;
using UnityEngine;

namespace Assets.Code {
  public static class Rigidbody2DExts {
    public static IEnumerator breakRoutineV2(this Rigidbody2D body, float duration) {
      var startVelocity = body.velocity;
      // With duration 1 and fixedDeltaTime 0.25, velocity is scaled by 1, 0.75, 0.5 and 0.25, then
      // set to zero; a duration of 0 or less stops the body at once.
      for (var time = 0f; time < duration; time += Time.fixedDeltaTime) {
        body.velocity = startVelocity * (1 - time / duration);
        yield return new WaitForFixedUpdate();
      }
      body.velocity = Vector2.zero;
    }
  }
}

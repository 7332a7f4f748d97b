/*
 * When a collider enters the trigger, replaces its attached rigidbody's velocity with `velocity`,
 * at most once per cooldown seconds. Body and Wheel entries first call gotForce on each play
 * screen.
 */
using Assets.Code.Screens;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using static UnityEngine.Time;

namespace Assets.modules.code_events_fkr.Triggers {
  class VelocityOnTrigger : MonoBehaviour {
    public bool onlyCarBody = true;

    public Vector2 velocity = new Vector2(0, 10);
    public float cooldown = 1f;

    private float lastTrigger = float.MinValue;

    void OnTriggerEnter2D(Collider2D collision) {
      if (!enabled) return;

      if (time - lastTrigger < cooldown) return;

      var isBody = collision.gameObject.layer == (int) SRLayers.Body;
      // With onlyCarBody set, only Body-layer colliders are affected; otherwise every entering
      // collider is.
      if (!onlyCarBody || isBody) {
        if (isBody || collision.gameObject.layer == (int) SRLayers.Wheel) {
          foreach (var i in PlayScreen.instance) i.gotForce();
          if (PlayScreen.instance.isNone && Log.isWarn)
            Log.warn($"{nameof(VelocityOnTrigger)}#{nameof(OnTriggerEnter2D)}({collision}): play screen is empty!");
        }

        lastTrigger = time;
        // Overwrites the whole velocity instead of adding to it, so earlier motion is discarded.
        collision.attachedRigidbody.velocity = velocity;
      }
    }
  }
}

/*
 * When a collider enters the trigger, applies an impulse force and an optional torque to its
 * attached rigidbody, at most once per cooldown seconds. The force can be in world space or
 * rotated by this trigger's or the entering object's transform. Body and Wheel entries notify each
 * play screen through gotForce.
 */
using Assets.Code.Screens;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using static UnityEngine.Time;

namespace Assets.modules.code_events_fkr.Triggers {
  class ForceOnTrigger : MonoBehaviour {
    public bool onlyCarBody = true;

    public Vector2 force = new Vector2(0, 10);
    public ForceMode forceDirection = ForceMode.WORLD;
    public float torque = 0f;
    public float cooldown = 1f;

    private float lastTrigger = float.MinValue;

    void OnTriggerEnter2D(Collider2D collision) {
      if (!enabled) return;

      if (time - lastTrigger < cooldown) return;

      var isBody = collision.gameObject.layer == (int) SRLayers.Body;
      if (!onlyCarBody || isBody) {
        // With onlyCarBody off, wheel entries also notify the play screens.
        if (isBody || collision.gameObject.layer == (int) SRLayers.Wheel) {
          foreach (var i in PlayScreen.instance) i.gotForce();
          if (PlayScreen.instance.isNone && Log.isWarn)
            Log.warn($"{nameof(ForceOnTrigger)}#{nameof(OnTriggerEnter2D)}({collision}): play screen is empty!");
        }

        // Recorded before the rigidbody check, so an entry without a rigidbody still uses up the
        // cooldown.
        lastTrigger = time;

        if (!collision.attachedRigidbody) return;

        Vector2 f = force;
        if (forceDirection == ForceMode.TRIGGER) {
          // For a trigger rotated 90°, the force (0,10) becomes (-10,0).
          f = transform.TransformDirection(f);
        }
        else if (forceDirection == ForceMode.OBJECT) {
          f = collision.gameObject.transform.TransformDirection(f);
        }

        collision.attachedRigidbody.AddForce(f, ForceMode2D.Impulse);
        if (torque != 0) collision.attachedRigidbody.AddTorque(torque, ForceMode2D.Impulse);
      }
    }

    public enum ForceMode {
      WORLD, TRIGGER, OBJECT
    }
  }
}

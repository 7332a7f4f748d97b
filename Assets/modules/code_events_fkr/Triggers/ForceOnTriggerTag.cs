/*
 * When a collider whose tag matches `tag` enters, applies the impulse force and an optional torque
 * to its attached rigidbody, at most once per cooldown seconds. Body and Wheel entries first call
 * gotForce on each play screen.
 */
using System;
using Assets.Code.Screens;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using static UnityEngine.Time;

namespace Assets.modules.code_events_fkr.Triggers {
  public class ForceOnTriggerTag : MonoBehaviour {
    public Vector2 force = new Vector2(0, 10);
    public float torque = 0f;
    public float cooldown = 1f;
    [AdvancedInspector.TextField(AdvancedInspector.TextFieldType.Tags)]
    public String tag;

    private float lastTrigger = float.MinValue;

    void OnTriggerEnter2D(Collider2D collision) {
      if (!enabled) return;
      if (time - lastTrigger < cooldown) return;

      var layer = collision.gameObject.layer;
      // The tag field shows a tag picker in the inspector, and CompareTag tests the entering
      // collider's own GameObject.
      if (collision.CompareTag(tag)) {
        if (layer == (int) SRLayers.Body ||
            layer == (int) SRLayers.Wheel) {
          foreach (var i in PlayScreen.instance) i.gotForce();
          if (PlayScreen.instance.isNone && Log.isWarn)
            Log.warn($"{nameof(ForceOnTriggerTag)}#{nameof(OnTriggerEnter2D)}({collision}): play screen is empty!");
        }

        lastTrigger = time;

        collision.attachedRigidbody.AddForce(force, ForceMode2D.Impulse);
        if (torque != 0) collision.attachedRigidbody.AddTorque(torque, ForceMode2D.Impulse);
      }
    }
  }
}

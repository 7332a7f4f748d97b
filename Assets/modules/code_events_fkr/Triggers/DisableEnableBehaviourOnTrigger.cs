/*
 * Sets the assigned behaviour's enabled flag to enable when a Body or Wheel collider enters the
 * trigger, optionally logging each step. If nothing is assigned at Start, the component removes
 * itself.
 */
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace Assets.modules.code_events_fkr.Triggers {
  public class DisableEnableBehaviourOnTrigger : MonoBehaviour {
    public Behaviour behaviour;
    public bool enable;
    public bool logDebugStatements = false;

    void Start() {
      if (behaviour == null) {
        Log.info("Behaviour not assigned: " + name);
        Destroy(this);
      }
    }

    void OnTriggerEnter2D(Collider2D collision) {
      if (!enabled) return;
      // Logs every entry, including colliders on other layers, before any filtering.
      if (logDebugStatements) Log.rdebug($"{name}: TriggerEnter2D({collision}");
      // Covers behaviour being destroyed after Start.
      if (behaviour == null) return;
      if (collision.gameObject.layer == (int) SRLayers.Body ||
          collision.gameObject.layer == (int) SRLayers.Wheel) {
        if (logDebugStatements)
          Log.rdebug($"{name}: {behaviour} enabled = {behaviour.enabled} -> {enable}");
        behaviour.enabled = enable;
      }
    }
  }
}

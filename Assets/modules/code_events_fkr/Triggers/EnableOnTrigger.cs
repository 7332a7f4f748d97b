/*
 * When a Body or Wheel collider enters, enables every MonoBehaviour on the GameObject that holds
 * behaviour, at most once per cooldown seconds.
 */
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using static UnityEngine.Time;

namespace Assets.modules.code_events_fkr.Triggers {
  public class EnableOnTrigger : MonoBehaviour {
    public float cooldown = 1f;
    public MonoBehaviour behaviour;

    /// <summary>
    /// float.MinValue lets the first entry always pass the cooldown check.
    /// </summary>
    private float lastTrigger = float.MinValue;

    void Start() {
      if (behaviour == null) {
        Log.info("Behaviour not assigned: " + name);
        Destroy(this);
      }
    }

    void OnTriggerEnter2D(Collider2D collision) {
      if (!enabled) return;
      if (time - lastTrigger < cooldown) return;

      if (collision.gameObject.layer == (int) SRLayers.Body ||
          collision.gameObject.layer == (int) SRLayers.Wheel) {
        lastTrigger = time;

        // Gathers all MonoBehaviours on behaviour's GameObject, so siblings of the assigned one
        // are enabled too.
        MonoBehaviour[] behaviours = behaviour.GetComponents<MonoBehaviour>();
        foreach (MonoBehaviour x in behaviours) {
          x.enabled = true;
        }
      }
    }
  }
}

/*
 * Activates or deactivates go, according to enable, when an object on the Body or Wheel layer
 * enters this trigger.
 */
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace Assets.modules.code_events.Triggers {
  public class DisableEnableGOOnTrigger : MonoBehaviour {
    public GameObject go;
    public bool enable = false;

    void Start() {
      if (go == null) {
        Log.info("GameObject not assigned: " + name);
        // Destroys only this component, leaving the GameObject in place.
        Destroy(this);
      }
    }

    void OnTriggerEnter2D(Collider2D collision) {
      if (!enabled) return;
      if (collision.gameObject == null) return;
      if (collision.gameObject.layer == (int) SRLayers.Body ||
          collision.gameObject.layer == (int) SRLayers.Wheel) {
        if (go != null) go.SetActive(enable);
      }
    }
  }
}

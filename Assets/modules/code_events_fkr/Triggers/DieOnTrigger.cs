/*
 * Marks every car in PlayScreen.carInstance as lost when a Body-layer collider enters this
 * trigger.
 */
using Assets.Code.Screens;
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.modules.code_events_fkr.Triggers {
  public class DieOnTrigger : MonoBehaviour, IMB_OnTriggerEnter2D {
    public void OnTriggerEnter2D(Collider2D collision) {
      // Unity still calls trigger callbacks on disabled components, hence this check.
      if (!enabled) return;

      if (collision.gameObject.layer == (int) SRLayers.Body) {
        foreach (var carInstance in PlayScreen.carInstance) {
          carInstance.lost = true;
        }
      }
    }
  }
}

/*
 * When a collider on the Body layer enters, boosts every car in PlayScreen.carInstance by
 * speedMultiplier for boostDuration; with onlyOnce, later entries are ignored.
 */
using Assets.Code;
using Assets.Code.Screens;
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.modules.code_events_fkr.Triggers {
  public class CarBoostOnTrigger : MonoBehaviour, IMB_OnTriggerEnter2D {
    public bool onlyOnce = true;
    public float speedMultiplier = 1.5f;
    public float boostDuration = 2;

    bool triggered = false;

    public void OnTriggerEnter2D(Collider2D collision) {
      if (!enabled) return;
      if (onlyOnce && triggered) return;

      if (collision.gameObject.layer == (int) SRLayers.Body) {
        foreach (BaseCar carInstance in PlayScreen.carInstance) {
          // Set inside the loop, so the trigger stays armed while there are no cars.
          triggered = true;
          carInstance.speedBoost(speedMultiplier, boostDuration);
        }
      }
    }
  }
}

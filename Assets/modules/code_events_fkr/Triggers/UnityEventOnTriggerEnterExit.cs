using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using UnityEngine.Events;
using static Assets.modules.code_events.Events.CodeEventExts;
using UnityEngine.Serialization;
using Assets.modules.code_events.Events;

namespace Assets.modules.code_events_fkr.Triggers {
  /// <summary>
  /// Counts the Body-layer colliders inside the trigger, so that several colliders entering and
  /// leaving produce one enter event and one exit event. Enter events fire when the count goes from
  /// 0 to 1, and exit events fire when it returns to 0. With onlyOnce, each side fires at most
  /// once.
  /// </summary>
  public class UnityEventOnTriggerEnterExit : MonoBehaviour, IMB_OnTriggerEnter2D, IMB_OnTriggerExit2D {
    [SerializeField, AdvancedInspector.CreateDerived] CodeEvent[] onEnterCodeEvent;
    [SerializeField, AdvancedInspector.CreateDerived] CodeEvent[] onExitCodeEvent;
    [SerializeField, AdvancedInspector.CreateDerived] CodeEventGameObject[] onEnterCodeEventCollision;
    [SerializeField, AdvancedInspector.CreateDerived] CodeEventGameObject[] onExitCodeEventCollision;
    [SerializeField, FormerlySerializedAs("onEnter")] UnityEvent onEnterUnityEvent;
    [SerializeField, FormerlySerializedAs("onExit")] UnityEvent onExitUnityEvent;
    [SerializeField] bool onlyOnce = true;

    /// <summary>
    /// Shared by both callbacks, so enter and exit must stay paired for the count to stay right.
    /// </summary>
    int collidersInside = 0;
    bool triggeredEnter = false;
    bool triggeredExit = false;

    public void OnTriggerEnter2D(Collider2D collision) {
      if (!enabled) return;
      if (onEnterUnityEvent == null && !onEnterCodeEvent.isSet()) return;

      if (collision.gameObject.layer == (int) SRLayers.Body) {
        // Counted before the onlyOnce check, so the count stays correct after the first firing.
        collidersInside++;
        if (onlyOnce && triggeredEnter) return;
        // Set before the count test, so with onlyOnce a later entry ends the enter side even if it
        // was not the first collider inside.
        triggeredEnter = true;
        if (collidersInside == 1) {
          onEnterCodeEvent.invoke();
          onEnterCodeEventCollision.invoke(collision.gameObject);
          onEnterUnityEvent?.Invoke();
        }
      }
    }

    public void OnTriggerExit2D(Collider2D collision) {
      if (!enabled) return;
      if (onExitUnityEvent == null && !onExitCodeEvent.isSet()) return;

      if (collision.gameObject.layer == (int) SRLayers.Body) {
        collidersInside--;
        if (onlyOnce && triggeredExit) return;
        // If two colliders enter (count 1, then 2) and one leaves, the count is 1 and nothing
        // fires; when the second leaves, the count is 0 and the exit events fire.
        if (collidersInside == 0) {
          triggeredExit = true;
          onExitCodeEvent.invoke();
          onExitCodeEventCollision.invoke(collision.gameObject);
          onExitUnityEvent?.Invoke();
        }
      }
    }
  }
}

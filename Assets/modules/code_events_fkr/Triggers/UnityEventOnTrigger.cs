using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using UnityEngine.Events;
using static Assets.modules.code_events.Events.CodeEventExts;
using UnityEngine.Serialization;
using Assets.modules.code_events.Events;

namespace Assets.modules.code_events_fkr.Triggers {
  /// <summary>
  /// When a Body-layer collider enters, invokes the code events, the code events that receive the
  /// colliding GameObject, and the UnityEvent, in that order. With onlyOnce, this happens on the
  /// first entry only.
  /// </summary>
  public class UnityEventOnTrigger : MonoBehaviour, IMB_OnTriggerEnter2D {
    [SerializeField, AdvancedInspector.CreateDerived] CodeEvent[] codeEvents;
    [SerializeField, AdvancedInspector.CreateDerived] CodeEventGameObject[] codeEventCollision;
    [SerializeField, FormerlySerializedAs("onTrigger")] UnityEvent unityEvent;
    [SerializeField] bool onlyOnce = true;

    bool triggered = false;

    public void OnTriggerEnter2D(Collider2D collision) {
      if (!enabled) return;
      // Only unityEvent and codeEvents decide whether anything is configured; codeEventCollision
      // alone does not.
      if (unityEvent == null && !codeEvents.isSet()) return;
      if (onlyOnce && triggered) return;

      if (collision.gameObject.layer == (int) SRLayers.Body) {
        // Set only on a Body-layer entry, so entries from other layers never use up the single
        // firing.
        triggered = true;
        codeEvents.invoke();
        codeEventCollision.invoke(collision.gameObject);
        unityEvent?.Invoke();
      }
    }
  }
}

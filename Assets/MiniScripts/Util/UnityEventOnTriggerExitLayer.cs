/*
 * Fires code events and a UnityEvent when a 2D collider whose layer is in layerMask leaves this
 * trigger, once by default; codeEventCollision also receives the leaving GameObject.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.validations;

namespace Assets.MiniScripts.Util {
  public class UnityEventOnTriggerExitLayer : MonoBehaviour, IMB_OnTriggerExit2D {
    [SerializeField] private bool onlyOnce = true;
		[SerializeField] private LayerMask layerMask;
    [SerializeField, CreateDerived] private CodeEvent[] codeEvents;
    [SerializeField, CreateDerived] private CodeEventGameObject[] codeEventCollision;
    [FormerlySerializedAs("onTrigger")] [SerializeField] private UnityEvent unityEvent;
    private bool triggered;

    public void OnTriggerExit2D(Collider2D collision) {
      // Unity sends trigger messages to disabled components too, so this check is what silences a
      // disabled one.
      if (!enabled) return;
      if (unityEvent == null && !codeEvents.isSet()) return;
      if (onlyOnce && triggered) return;
      int layer = collision.gameObject.layer;
      // Layer 8 gives the bit 256; the exit counts only if that bit is set in the mask.
      if ((1 << layer & layerMask) == 0) return;
			triggered = true;
      codeEvents.invoke();
      codeEventCollision.invoke(collision.gameObject);
      unityEvent?.Invoke();
    }
  }
}

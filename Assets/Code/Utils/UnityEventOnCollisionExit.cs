/*
 * Component that fires configured code events and a UnityEvent when a 2D collision with an object
 * on a matching layer ends; by default it fires only the first time.
 */
using System;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace Assets.Code.Utils {
  /** Invokes UnityEvent on c. collision **/
  public class UnityEventOnCollisionExit : MonoBehaviour, IMB_OnCollisionExit2D {
    [SerializeField] bool onlyOnce = true;
    [SerializeField] LayerMask layerMask;
    [SerializeField, CreateDerivedAttribute] CodeEvent[] codeEvents = null;
    [SerializeField, CreateDerivedAttribute] CodeEventGameObject[] codeEventCollision = null;
    [SerializeField, FormerlySerializedAs("onTrigger")] UnityEvent unityEvent = null;
    bool triggered;

    public void OnCollisionExit2D(Collision2D collision) {
      // Unity sends collision messages even to disabled components, so this check is what makes
      // the enabled flag matter.
      if (!enabled) return;
      if (unityEvent == null && ! codeEvents.isSet()) return;
      if (onlyOnce && triggered) return;

      var objLayer = collision.gameObject.layer;

      // Shift binds tighter than &, so an object on layer 8 tests bit 256 of the mask. Objects on
      // layers outside the mask return here without setting triggered.
      if ((1 << objLayer & layerMask) == 0) return;
      triggered = true;
      codeEvents.invoke();
      codeEventCollision.invoke(collision.gameObject);
      unityEvent?.Invoke();
    }
  }
}

/*
 * Runs its code events and then its UnityEvent when this object is destroyed, which in Unity also
 * happens when its scene unloads; a null list or event is skipped.
 */
using AdvancedInspector;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  class UnityEventOnDestroy : MonoBehaviour, IMB_OnDestroy {
    [SerializeField, CreateDerived] private CodeEvent[] codeEvents;
    [SerializeField] private UnityEvent unityEvent;
    public void OnDestroy() {
      codeEvents?.invoke();
      unityEvent?.Invoke();
    }
  }
}

/*
 * In Awake, logs a warning if no events are set; otherwise registers a callback with
 * PlayScreen.onPlayScreenInitialized that invokes codeEvent and then unityEvent.
 */
using Assets.Code.Screens;
using Assets.modules.code_events.Events;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using static com.beltelor.LORVARELLib.Logger.Log;

namespace Assets.modules.code_events_fkr.events {
  public class UnityEventOnPlayScreenInit : MonoBehaviour, IMB_Awake {
    [SerializeField] [AdvancedInspector.CreateDerived] CodeEvent[] codeEvent;
    [SerializeField, FormerlySerializedAs("onPlayScreenInit")] UnityEvent unityEvent;

    public void Awake() {
      if (unityEvent == null && !codeEvent.isSet()) {
        warn(
          $"{nameof(UnityEventOnPlayScreenInit)} no events " +
          $"are set for gameobject '{name}'!"
        );
      }
      else PlayScreen.onPlayScreenInitialized(_ => {
        codeEvent.invoke();
        unityEvent.Invoke();
      });
    }
  }
}

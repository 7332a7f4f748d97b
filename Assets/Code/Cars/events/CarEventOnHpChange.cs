/*
 * Reacts to car health changes: CarEvents subscribes to the playing car's health and passes every
 * new value to a list of inspector-configured handlers. The delayed handler is one such handler
 * that re-sends the value to its own nested handlers after a wait, so handlers can be chained.
 */
using AdvancedInspector;
using Assets.Code;
using Assets.Code.Screens;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Code.Cars.events {
  public abstract class CarEventOnHpChange : ComponentMonoBehaviour {
    public abstract void onHpChanged(uint newHp);
  }
  
  /// <summary>
  /// Wraps other handlers to fire them later on the chosen time scale.
  /// </summary>
  public sealed class CarEventOnHpChangeDelayed : CarEventOnHpChange {
    [SerializeField, CreateDerived] CarEventOnHpChange[] events;
    [SerializeField] float delaySeconds;
    [SerializeField] TimeScale timeScale = TimeScale.GameTime;

    public override void onHpChanged(uint newHp) {
      // With no nested handlers, no delayed call is scheduled.
      if (events == null || events.Length == 0) return;
      // newHp is captured now, so nested handlers receive the value from the moment of the change,
      // not the health at the end of the delay.
      ASync.WithDelay(delaySeconds, () => {
        foreach (var e in events) {
          e.onHpChanged(newHp);
        }
      }, null, timeScale);
    }
  }
  
  public class CarEvents : MonoBehaviour, IMB_Awake, IMB_OnDestroy {
    [SerializeField, CreateDerived] CarEventOnHpChange[] onHpChanged;

    ISubscription hpSubscription;

    public void Awake() {
      // Yields an optional health value: empty while no car runs, otherwise the running car's
      // health stream flattened into one observable.
      var rxListener = PlayScreen.rxCarInstance.optFlatMap(runningCar =>
        runningCar.healthOpt.map(a => a.asVal).extract()
      );

      hpSubscription = rxListener.subscribe(hpOpt => {
        // An empty option skips the loop, so handlers only run when there is an actual health
        // value.
        foreach (var hp in hpOpt) {
          foreach (var hpChangeEvent in onHpChanged) {
            hpChangeEvent.onHpChanged(hp);
          }
        }
      });
    }

    /// <summary>
    /// Ends the subscription taken in Awake, so handlers stop running once this object is gone.
    /// </summary>
    public void OnDestroy() {
      hpSubscription.unsubscribe();
    }
  }
}

/*
 * Republishes each 2D trigger exit on this object as an observable of the leaving collider.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Utils {
  public class TriggerExit2D : MonoBehaviour, IMB_OnTriggerExit2D {
    readonly Subject<Collider2D> _triggerExit = new Subject<Collider2D>();
    public IObservable<Collider2D> triggerExit => _triggerExit;

    public void OnTriggerExit2D(Collider2D collision) => _triggerExit.push(collision);
  }
}

/*
 * Republishes each 2D trigger enter on this object as an observable of the entering collider.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Utils {
  public class TriggerEnter2D : MonoBehaviour, IMB_OnTriggerEnter2D {
    readonly Subject<Collider2D> _triggerEnter = new Subject<Collider2D>();
    public IObservable<Collider2D> triggerEnter => _triggerEnter;

    public void OnTriggerEnter2D(Collider2D collision) => _triggerEnter.push(collision);
  }
}

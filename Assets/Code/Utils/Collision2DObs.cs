/*
 * Exposes 2D collisions as streams: collisionEnter gets enter events, and collisionEnterStay gets
 * both enter and stay events. Each subject is created on first access; until then the
 * null-conditional pushes drop events.
 */
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Utils {
  class Collision2DObs : MonoBehaviour {
    Subject<Collision2D> _collisionEnterStay;
    Subject<Collision2D> _collisionEnter;
    public IObservable<Collision2D> collisionEnterStay => _collisionEnterStay ?? (_collisionEnterStay = new Subject<Collision2D>());

    public IObservable<Collision2D> collisionEnter => _collisionEnter ?? (_collisionEnter = new Subject<Collision2D>());

    void OnCollisionEnter2D(Collision2D collision) {
      _collisionEnter?.push(collision);
      _collisionEnterStay?.push(collision);
    }

    void OnCollisionStay2D(Collision2D collision) {
      _collisionEnterStay?.push(collision);
    }
  }
}

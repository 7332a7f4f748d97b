/*
 * Trigger that moves whatever enters it on the body layer to the target's position. If a velocity
 * is configured, it also sets that velocity on every 2D rigidbody under the hit object.
 */
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Assets.Code.Cars {
  class CarTeleport : MonoBehaviour, IMB_OnTriggerEnter2D {
    [SerializeField] Transform target;   
    [SerializeField] UnityOptionVector2 setVelocityTo;
    
    public void OnTriggerEnter2D(Collider2D collision) {
      if (collision.gameObject.layer == SRLayers.Body) {
        var attachedRigidbody = collision.attachedRigidbody;
        if (!attachedRigidbody) return;
        // Moves the rigidbody's object rather than the collider's, so the whole car moves even
        // when a child collider caused the trigger.
        var gameObject = attachedRigidbody.gameObject;
        gameObject.transform.position = target.position;
        // Iterating the option runs the body once when a velocity is set and not at all when it is
        // empty.
        foreach (var velocity in setVelocityTo.value) {
          var rigidbodies = gameObject.GetComponentsInChildren<Rigidbody2D>();
          foreach (var rigidbody2D in rigidbodies) {
            rigidbody2D.velocity = velocity;
          }
        }
      }
    }
  }
}

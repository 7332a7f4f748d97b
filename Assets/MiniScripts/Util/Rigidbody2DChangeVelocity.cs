/*
 * Each time this component is enabled, sets the velocity of every listed Rigidbody2D to the same
 * configured vector, replacing their current motion.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.validations;
using UnityEngine;

namespace Assets.MiniScripts.Util {
  class Rigidbody2DChangeVelocity : MonoBehaviour, IMB_OnEnable {
    [SerializeField] private Rigidbody2D[] bodies;
    [SerializeField] private Vector2 velocity;
    public void OnEnable() {
      foreach (var body in bodies)
        body.velocity = velocity;
    }
  }
}

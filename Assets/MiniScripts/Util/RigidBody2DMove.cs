using AdvancedInspector;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.validations;
using UnityEngine;

namespace Assets.MiniScripts.Util {
  [RequireComponent(typeof(Rigidbody2D))]
  class RigidBody2DMove : MonoBehaviour, IMB_FixedUpdate, IMB_Start {
    /* Assign which mode to interact with body with. */
    [SerializeField] private ForceMode2D mode;

    /* Move the Rigidbody2D with the set ForceMode. */
    [SerializeField] private Vector2 move;

    /* Choose to limit the RigidbodyVelocity.x or Velocity.y.
       A negative value limits it from below. */
    [SerializeField] public bool limitVelocity = false;

    [SerializeField, Inspect("LimitVelocity")] private Vector2 velocity;
    private Rigidbody2D body;

    /// <summary>
    /// Force is added first, so the limit applies to the velocity that results from it.
    /// </summary>
    public void FixedUpdate() {
      body.AddForce(move, mode);
      if(limitVelocity)
        body.velocity = velocityLimit();
    }

    public void Start() {
      body = GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// Each axis is handled separately. A negative limit acts as a floor and a non-negative one as
    /// a ceiling. With velocity (-3, 5), x below -3 becomes -3 and y above 5 becomes 5.
    /// </summary>
    private Vector2 velocityLimit() => new Vector2(
        velocity.x < 0 ? body.velocity.x < velocity.x ? 
          velocity.x : body.velocity.x : body.velocity.x > velocity.x ? 
            velocity.x : body.velocity.x,
        velocity.y < 0 ? body.velocity.y < velocity.y ? 
            velocity.y : body.velocity.y : body.velocity.y > velocity.y ? 
            velocity.y : body.velocity.y);

    /// <summary>
    /// This method is named by the Inspect attribute on velocity.
    /// </summary>
    private bool LimitVelocity() => limitVelocity == true;
  }
}

/*
 * Applies the same force, movement, to its Rigidbody2D on every physics step. body is protected so
 * that ContinuousForceWithLimit can read its velocity.
 */
using UnityEngine;

namespace Assets.Code.Utils {
  [RequireComponent(typeof(Rigidbody2D))]
  public class ContinuousForce : MonoBehaviour, 
  com.beltelor.LORVARELLib.Components.Interfaces.IMB_Start, 
  com.beltelor.LORVARELLib.Components.Interfaces.IMB_FixedUpdate {
    [SerializeField] Vector2 movement = Vector2.right;

    protected Rigidbody2D body;

    public void Start() {
      body = GetComponent<Rigidbody2D>();
    }

    public void FixedUpdate() {
      body.AddForce(movement);
    }
  }
}

/*
 * Shifts its Rigidbody2D by movement per second on each physics step, writing position directly
 * instead of calling MovePosition.
 */
using UnityEngine;

namespace Assets.Code.Utils {
  [RequireComponent(typeof(Rigidbody2D))]
  public class BodyMoveAnimation : MonoBehaviour {
    [SerializeField] Vector2 movement = Vector2.right;

    private Rigidbody2D body;

    void Start() {
      body = GetComponent<Rigidbody2D>();
    }

    void FixedUpdate() {
      body.position += movement * Time.fixedDeltaTime;
    }
  }
}

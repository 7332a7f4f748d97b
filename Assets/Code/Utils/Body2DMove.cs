/*
 * Moves and rotates its Rigidbody2D at a constant rate on each physics step, using MovePosition
 * and MoveRotation. movement is in units per second, rotationSpeed is in degrees per second, and
 * zero values skip the calls.
 */
using UnityEngine;

namespace Assets.Code.Utils {
  [RequireComponent(typeof(Rigidbody2D))]
  public class Body2DMove : MonoBehaviour {
    [SerializeField] Vector2 movement = Vector2.right;
    [SerializeField] float rotationSpeed = 0f;

    private Rigidbody2D body;

    void Start() {
      body = GetComponent<Rigidbody2D>();
    }

    void FixedUpdate() {
      if (movement.x != 0 || movement.y != 0) {
        body.MovePosition(body.position + movement * Time.fixedDeltaTime);
      }

      if (rotationSpeed != 0) {
        body.MoveRotation(body.rotation + (rotationSpeed * Time.fixedDeltaTime));
      }
    }
  }
}

/*
 * Simulates a spring and damper that holds a rigidbody near the ground. Each physics step casts a
 * ray from an offset point along the body's local down axis. On a hit, compression against
 * suspensionDistance and its change since the last step give a force applied along the ray at that
 * point.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.Code.Cars {
  public class PullToGroundWithSuspension : MonoBehaviour, IMB_FixedUpdate, IMB_OnDrawGizmosSelected {
    [SerializeField] new Rigidbody2D rigidbody;
    [SerializeField] LayerMask layerMask = SRLayers.Terrain.mask;
    [SerializeField] float groundCheckDistance = 10f;
    [SerializeField] float suspensionDistance = 1f;
    [SerializeField] float frequency = 50f;

    [SerializeField] float dampingRatio = 20f;
    [SerializeField] Vector2 offset;

    float prevX;
    bool hasPrevX;

    public void FixedUpdate() {
      var position = getPosition();
      var direction = getDirection();
      var hit = Physics2D.Raycast(position, direction, groundCheckDistance, layerMask);

      if (hit) {
        // Example: suspensionDistance 1, hit at 0.8, previous x 0.1, frequency 50, damping 20, dt
        // 0.02 gives x 0.2, xDot 0.1 and f = -10 - 100 = -110, so the force pushes away from the
        // ground.
        var x = suspensionDistance - hit.distance;
        var xDot = x - prevX;
        // The first hit after a miss uses zero rate, so a stale prevX cannot cause a damping
        // spike.
        if (!hasPrevX) xDot = 0f;
        prevX = x;
        hasPrevX = true;

        var dt = Time.fixedDeltaTime;
        var f = -frequency * x - dampingRatio * xDot / dt;
        rigidbody.AddForceAtPosition(direction * f, position);
        Debug.DrawRay(position, direction * f, Color.blue);
      }
      else {
        hasPrevX = false;
        Debug.DrawRay(position, direction * groundCheckDistance, Color.white);
      }
    }

    Vector3 getPosition() {
      return rigidbody.transform.TransformPoint(offset);
    }

    Vector2 getDirection() {
      // Subtracting 90 degrees turns the body's rotation into its local down: at rotation 0 the
      // direction is (0, -1).
      var currentAngle = rigidbody.transform.eulerAngles.z - 90f;
      var angle = Mathf.Deg2Rad * currentAngle;
      return angleToVector2(angle);
    }

    static Vector2 angleToVector2(float angle) {
      return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
    }

    public void OnDrawGizmosSelected() {
      var position = getPosition();
      Debug.DrawRay(position, getDirection(), Color.red);
    }
  }
}

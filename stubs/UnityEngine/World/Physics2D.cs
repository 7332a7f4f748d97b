// Stand-in for Unity's 2D physics: no simulation; forces change velocities as one step would, queries test collider bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public enum ForceMode2D { Force = 0, Impulse = 1 }
  public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
  public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }

  public sealed class Rigidbody2D : Component {
    public Vector2 velocity { get; set; }
    public float angularVelocity { get; set; }
    public Vector2 centerOfMass { get; set; }
    public float mass { get; set; } = 1;
    public float gravityScale { get; set; } = 1;
    public RigidbodyType2D bodyType { get; set; }
    public RigidbodyInterpolation2D interpolation { get; set; }

    public Vector2 position {
      get { return transform.position; }
      set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
    }
    public float rotation {
      get { return transform.eulerAngles.z; }
      set { transform.rotation = Quaternion.Euler(0, 0, value); }
    }
    public void MovePosition(Vector2 position) => this.position = position;
    public void MoveRotation(float angle) => rotation = angle;

    float step(ForceMode2D mode) => mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1;

    public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) {
      // The velocity changes at once, where Unity applies the force at the next simulation step. A
      // Force is scaled by one fixed step and an Impulse is used as is, so 10 N on a 2 kg body
      // with a 0.02 s step adds 0.1 to the velocity. Kinematic, static and massless bodies are
      // left unchanged, as in Unity.
      if (bodyType == RigidbodyType2D.Dynamic && mass > 0) velocity += force / mass * step(mode);
    }
    public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force) =>
      AddForce(transform.TransformDirection(relativeForce), mode);
    public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force) {
      if (bodyType == RigidbodyType2D.Dynamic && mass > 0) angularVelocity += torque / inertia * step(mode) * Mathf.Rad2Deg;
    }
    public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) {
      AddForce(force, mode);
      var r = position - this.position;
      AddTorque(r.x * force.y - r.y * force.x, mode);
    }

    Collider2D[] colliders => GetComponentsInChildren<Collider2D>().Where(c => c.enabled && c.attachedRigidbody == this).ToArray();

    /// <summary>
    /// Approximates inertia as a solid box over the combined bounds of the body's enabled
    /// colliders, mass·(w²+h²)/12, so 2 kg over a 1×1 box gives about 0.333; with no colliders or a
    /// zero result it uses the mass. Unity derives inertia from the actual collider shapes.
    /// </summary>
    float inertia {
      get {
        var cs = colliders;
        if (cs.Length == 0) return mass;
        var b = cs[0].bounds;
        foreach (var c in cs) b.Encapsulate(c.bounds);
        var i = mass * (b.size.x * b.size.x + b.size.y * b.size.y) / 12;
        return i > 0 ? i : mass;
      }
    }

    /// <summary>
    /// Tests the current overlap of axis-aligned bounds, where Unity reports contacts found in the
    /// last simulation step.
    /// </summary>
    public bool IsTouchingLayers(int layerMask = -1) {
      var mine = colliders;
      return Physics2D.colliders(layerMask).Any(o => o.attachedRigidbody != this
        && mine.Any(c => !Physics2D.GetIgnoreCollision(c, o) && Physics2D.overlap(c.bounds, o.bounds)));
    }
  }

  public sealed class PhysicsMaterial2D : Object {
    public float friction { get; set; } = 0.4f;
    public float bounciness { get; set; }
  }

  public class Collider2D : Behaviour {
    public bool isTrigger { get; set; }
    public Vector2 offset { get; set; }
    public PhysicsMaterial2D sharedMaterial { get; set; }
    public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    public virtual Bounds bounds => new Bounds(transform.TransformPoint(offset), Vector3.zero);

    internal Bounds around(params Vector2[] localPoints) {
      var ps = localPoints.Select(p => transform.TransformPoint(p)).ToArray();
      var min = new Vector3(ps.Min(p => p.x), ps.Min(p => p.y), ps.Min(p => p.z));
      var max = new Vector3(ps.Max(p => p.x), ps.Max(p => p.y), ps.Max(p => p.z));
      return new Bounds((min + max) * 0.5f, max - min);
    }
  }

  public sealed class BoxCollider2D : Collider2D {
    public Vector2 size { get; set; } = Vector2.one;
    public override Bounds bounds {
      get {
        Vector2 h = size * 0.5f, o = offset;
        return around(o + h, o - h, o + new Vector2(h.x, -h.y), o + new Vector2(-h.x, h.y));
      }
    }
  }

  public sealed class CircleCollider2D : Collider2D {
    public float radius { get; set; } = 0.5f;
    public override Bounds bounds {
      get {
        var s = transform.lossyScale;
        var r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
        return new Bounds(transform.TransformPoint(offset), new Vector3(r * 2, r * 2, 0));
      }
    }
  }

  public struct ContactPoint2D {
    public ContactPoint2D(Vector2 point, Vector2 normal) { this.point = point; this.normal = normal; }
    public Vector2 point { get; }
    public Vector2 normal { get; }
  }

  public class Collision2D {
    public Collision2D(Collider2D collider, Vector2 relativeVelocity, params ContactPoint2D[] contacts) {
      this.collider = collider;
      this.relativeVelocity = relativeVelocity;
      this.contacts = contacts;
    }
    public Collider2D collider { get; }
    public Rigidbody2D rigidbody => collider.attachedRigidbody;
    public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
    public ContactPoint2D[] contacts { get; }
    public Vector2 relativeVelocity { get; }
  }

  public struct JointMotor2D {
    public float motorSpeed { get; set; }
    public float maxMotorTorque { get; set; }
  }

  public class Joint2D : Behaviour {
    public Rigidbody2D connectedBody { get; set; }
  }

  public class AnchoredJoint2D : Joint2D {
    public Vector2 anchor { get; set; }
    public Vector2 connectedAnchor { get; set; }
    public bool autoConfigureConnectedAnchor { get; set; } = true;
  }

  public sealed class HingeJoint2D : AnchoredJoint2D {
    public bool useMotor { get; set; }
    public JointMotor2D motor { get; set; }
    public float jointSpeed => Physics2D.relativeSpin(this);
  }

  public sealed class WheelJoint2D : AnchoredJoint2D {
    public bool useMotor { get; set; }
    public JointMotor2D motor { get; set; }
    public float jointSpeed => Physics2D.relativeSpin(this);
  }

  public sealed class SliderJoint2D : AnchoredJoint2D {
    public bool useMotor { get; set; }
    public JointMotor2D motor { get; set; }
    public float jointTranslation { get; internal set; }
  }

  public struct RaycastHit2D {
    public Collider2D collider { get; internal set; }
    public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
    public Vector2 point { get; internal set; }
    public float distance { get; internal set; }
    public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
  }

  public static class Physics2D {
    static readonly HashSet<Tuple<int, int>> ignored = new HashSet<Tuple<int, int>>();

    public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);

    static Tuple<int, int> pair(Collider2D a, Collider2D b) {
      int x = a.GetInstanceID(), y = b.GetInstanceID();
      return Tuple.Create(Math.Min(x, y), Math.Max(x, y));
    }
    public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true) {
      if (ignore) ignored.Add(pair(collider1, collider2)); else ignored.Remove(pair(collider1, collider2));
    }
    public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2) => ignored.Contains(pair(collider1, collider2));

    internal static IEnumerable<Collider2D> colliders(int layerMask) =>
      Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);

    internal static bool overlap(Bounds a, Bounds b) =>
      a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y;

    internal static float relativeSpin(Joint2D joint) {
      var own = joint.GetComponent<Rigidbody2D>();
      return (joint.connectedBody != null ? joint.connectedBody.angularVelocity : 0) - (own != null ? own.angularVelocity : 0);
    }

    /// <summary>
    /// Hits the axis-aligned bounds of each collider rather than its shape, and fills only
    /// collider, point and distance, leaving normal and fraction unset unlike Unity.
    /// </summary>
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) {
      var dir = direction.normalized;
      var best = new RaycastHit2D();
      foreach (var c in colliders(layerMask)) {
        float t;
        if (hitBox(c.bounds, origin, dir, out t) && t <= distance && (best.collider == null || t < best.distance))
          best = new RaycastHit2D { collider = c, distance = t, point = origin + dir * t };
      }
      return best;
    }

    static bool hitBox(Bounds b, Vector2 o, Vector2 d, out float t) {
      float near = float.NegativeInfinity, far = float.PositiveInfinity;
      t = 0;
      for (var axis = 0; axis < 2; axis++) {
        float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
        float lo = axis == 0 ? b.min.x : b.min.y, hi = axis == 0 ? b.max.x : b.max.y;
        if (Math.Abs(da) < 1e-9f) {
          if (oa < lo || oa > hi) return false;
          continue;
        }
        float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
        near = Math.Max(near, Math.Min(t1, t2));
        far = Math.Min(far, Math.Max(t1, t2));
      }
      t = Math.Max(near, 0);
      return far >= t;
    }

    /// <summary>
    /// Tests the circle against collider bounds on every layer. Unity tests the real shapes and,
    /// without a mask, skips the Ignore Raycast layer.
    /// </summary>
    public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
      colliders(-1).Where(c => {
        var b = c.bounds;
        var dx = point.x - Mathf.Clamp(point.x, b.min.x, b.max.x);
        var dy = point.y - Mathf.Clamp(point.y, b.min.y, b.max.y);
        return dx * dx + dy * dy <= radius * radius;
      }).ToArray();
  }
}

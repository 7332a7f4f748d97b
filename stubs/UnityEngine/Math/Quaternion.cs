// Stand-in for UnityEngine: Quaternion (Euler angles in Unity's Z, X, Y order, degrees in 0..360).
using System;

namespace UnityEngine {
  [Serializable]
  public struct Quaternion {
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    internal static Quaternion AngleAxis(float angle, Vector3 axis) {
      var n = axis.normalized;
      var half = angle * Mathf.Deg2Rad * 0.5;
      var s = (float) Math.Sin(half);
      return new Quaternion(n.x * s, n.y * s, n.z * s, (float) Math.Cos(half));
    }

    public static Quaternion Euler(float x, float y, float z) =>
      AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

    public Vector3 eulerAngles {
      get {
        var m12 = 2 * (y * z - w * x);
        float ex, ey, ez;
        if (Math.Abs(m12) < 0.999999f) {
          ex = (float) Math.Asin(-m12);
          ey = (float) Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
          ez = (float) Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
        } else {
          ex = m12 < 0 ? Mathf.PI / 2 : -Mathf.PI / 2;
          ey = (float) Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z));
          ez = 0;
        }
        return new Vector3(deg(ex), deg(ey), deg(ez));
      }
    }

    static float deg(float rad) {
      var d = rad * Mathf.Rad2Deg % 360f;
      return d < 0 ? d + 360f : d + 0f;
    }

    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

    /// <summary>
    /// A zero forward gives identity silently; Unity also logs that the viewing vector is zero.
    /// </summary>
    internal static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
      var f = forward.normalized;
      if (f == Vector3.zero) return identity;
      var r = Vector3.Cross(upwards, f).normalized;
      if (r == Vector3.zero) r = (Vector3.right - f * Vector3.Dot(f, Vector3.right)).normalized;
      if (r == Vector3.zero) r = (Vector3.forward - f * Vector3.Dot(f, Vector3.forward)).normalized;
      var u = Vector3.Cross(f, r);
      return fromBasis(r, u, f);
    }

    static Quaternion fromBasis(Vector3 c0, Vector3 c1, Vector3 c2) {
      float m00 = c0.x, m10 = c0.y, m20 = c0.z, m01 = c1.x, m11 = c1.y, m21 = c1.z, m02 = c2.x, m12 = c2.y, m22 = c2.z;
      var trace = m00 + m11 + m22;
      if (trace > 0) {
        var s = (float) Math.Sqrt(trace + 1) * 2;
        return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
      }
      if (m00 > m11 && m00 > m22) {
        var s = (float) Math.Sqrt(1 + m00 - m11 - m22) * 2;
        return new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
      }
      if (m11 > m22) {
        var s = (float) Math.Sqrt(1 + m11 - m00 - m22) * 2;
        return new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
      }
      var s2 = (float) Math.Sqrt(1 + m22 - m00 - m11) * 2;
      return new Quaternion((m02 + m20) / s2, (m12 + m21) / s2, 0.25f * s2, (m10 - m01) / s2);
    }

    internal static Quaternion Inverse(Quaternion q) {
      var n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
      return n > 0 ? new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n) : identity;
    }

    public static Quaternion operator *(Quaternion l, Quaternion r) => new Quaternion(
      l.w * r.x + l.x * r.w + l.y * r.z - l.z * r.y,
      l.w * r.y + l.y * r.w + l.z * r.x - l.x * r.z,
      l.w * r.z + l.z * r.w + l.x * r.y - l.y * r.x,
      l.w * r.w - l.x * r.x - l.y * r.y - l.z * r.z
    );

    public static Vector3 operator *(Quaternion q, Vector3 v) {
      float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z, xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
      float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
      return new Vector3(
        (1 - 2 * (yy + zz)) * v.x + 2 * (xy - wz) * v.y + 2 * (xz + wy) * v.z,
        2 * (xy + wz) * v.x + (1 - 2 * (xx + zz)) * v.y + 2 * (yz - wx) * v.z,
        2 * (xz - wy) * v.x + 2 * (yz + wx) * v.y + (1 - 2 * (xx + yy)) * v.z
      );
    }
  }
}

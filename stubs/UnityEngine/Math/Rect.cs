// Stand-in for UnityEngine: Rect and Bounds.
using System;

namespace UnityEngine {
  [Serializable]
  public struct Rect {
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height) {
      this.x = x; this.y = y; this.width = width; this.height = height;
    }

    public Vector2 size => new Vector2(width, height);
  }

  [Serializable]
  public struct Bounds {
    public Vector3 center, extents;

    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

    public Vector3 size => extents * 2;
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;

    public void Encapsulate(Bounds b) {
      Vector3 lo = min, hi = max, blo = b.min, bhi = b.max;
      var newMin = new Vector3(Math.Min(lo.x, blo.x), Math.Min(lo.y, blo.y), Math.Min(lo.z, blo.z));
      var newMax = new Vector3(Math.Max(hi.x, bhi.x), Math.Max(hi.y, bhi.y), Math.Max(hi.z, bhi.z));
      extents = (newMax - newMin) * 0.5f;
      center = newMin + extents;
    }
  }
}

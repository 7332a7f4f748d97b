// Stand-in for UnityEngine: Matrix4x4 (row-major, immutable storage; internal TRS, product and inverse serve the engine's Transform).
using System;

namespace UnityEngine {
  public struct Matrix4x4 {
    readonly float[] m;

    Matrix4x4(float[] m) { this.m = m; }

    float at(int row, int col) => m == null ? 0 : m[row * 4 + col];

    internal static Matrix4x4 identity => new Matrix4x4(new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

    internal static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) {
      Vector3 c0 = q * new Vector3(s.x, 0, 0), c1 = q * new Vector3(0, s.y, 0), c2 = q * new Vector3(0, 0, s.z);
      return new Matrix4x4(new[] {
        c0.x, c1.x, c2.x, pos.x,
        c0.y, c1.y, c2.y, pos.y,
        c0.z, c1.z, c2.z, pos.z,
        0, 0, 0, 1f
      });
    }

    internal Matrix4x4 inverse {
      get {
        var a = new float[16];
        var r = identity.m;
        for (var i = 0; i < 16; i++) a[i] = at(i / 4, i % 4);
        for (var col = 0; col < 4; col++) {
          var pivot = col;
          for (var row = col + 1; row < 4; row++)
            if (Math.Abs(a[row * 4 + col]) > Math.Abs(a[pivot * 4 + col])) pivot = row;
          if (a[pivot * 4 + col] == 0) return new Matrix4x4(new float[16]);
          for (var k = 0; k < 4; k++) {
            swap(a, col * 4 + k, pivot * 4 + k);
            swap(r, col * 4 + k, pivot * 4 + k);
          }
          var p = a[col * 4 + col];
          for (var k = 0; k < 4; k++) { a[col * 4 + k] /= p; r[col * 4 + k] /= p; }
          for (var row = 0; row < 4; row++) {
            if (row == col) continue;
            var f = a[row * 4 + col];
            for (var k = 0; k < 4; k++) { a[row * 4 + k] -= f * a[col * 4 + k]; r[row * 4 + k] -= f * r[col * 4 + k]; }
          }
        }
        return new Matrix4x4(r);
      }
    }

    static void swap(float[] a, int i, int j) { var t = a[i]; a[i] = a[j]; a[j] = t; }

    public Vector3 MultiplyVector(Vector3 v) => new Vector3(
      at(0, 0) * v.x + at(0, 1) * v.y + at(0, 2) * v.z,
      at(1, 0) * v.x + at(1, 1) * v.y + at(1, 2) * v.z,
      at(2, 0) * v.x + at(2, 1) * v.y + at(2, 2) * v.z
    );
  }
}

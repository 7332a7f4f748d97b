// Stand-in for UnityEngine: Mathf.
using System;

namespace UnityEngine {
  public static class Mathf {
    public const float PI = (float) Math.PI;
    public const float Deg2Rad = PI / 180f;
    public const float Rad2Deg = 180f / PI;

    public static float Sin(float f) => (float) Math.Sin(f);
    public static float Cos(float f) => (float) Math.Cos(f);
    public static float Atan2(float y, float x) => (float) Math.Atan2(y, x);
    public static float Pow(float f, float p) => (float) Math.Pow(f, p);
    public static float Abs(float f) => Math.Abs(f);
    public static int Abs(int i) => Math.Abs(i);
    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static int RoundToInt(float f) => (int) Math.Round(f);
    public static int FloorToInt(float f) => (int) Math.Floor(f);
    public static int CeilToInt(float f) => (int) Math.Ceiling(f);

    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => v < 0 ? 0 : v > 1 ? 1 : v;

    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0;

    public static float SmoothStep(float from, float to, float t) {
      t = Clamp01(t);
      t = -2f * t * t * t + 3f * t * t;
      return to * t + from * (1f - t);
    }

    public static float MoveTowards(float current, float target, float maxDelta) =>
      Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;

    public static bool Approximately(float a, float b) =>
      Math.Abs(b - a) < Max(1E-06f * Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);

    /// <summary>
    /// Hashes each lattice corner instead of using Unity's table, so values differ from Unity's for
    /// the same x and y; the result is clamped to 0..1, while Unity's may stray slightly outside.
    /// </summary>
    public static float PerlinNoise(float x, float y) {
      var xf = Math.Floor(x);
      var yf = Math.Floor(y);
      var ix = (int) xf;
      var iy = (int) yf;
      var fx = (float) (x - xf);
      var fy = (float) (y - yf);
      var u = fade(fx);
      var v = fade(fy);
      var n0 = lerp(grad(ix, iy, fx, fy), grad(ix + 1, iy, fx - 1, fy), u);
      var n1 = lerp(grad(ix, iy + 1, fx, fy - 1), grad(ix + 1, iy + 1, fx - 1, fy - 1), u);
      return Clamp01(0.5f + lerp(n0, n1, v) * 0.70710678f);
    }

    static float fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);
    static float lerp(float a, float b, float t) => a + (b - a) * t;

    static float grad(int ix, int iy, float dx, float dy) {
      unchecked {
        var h = (uint) (ix * 73856093) ^ (uint) (iy * 19349663);
        h ^= h >> 13;
        h *= 0x5bd1e995;
        h ^= h >> 15;
        var angle = (h & 0xFF) * (2 * Math.PI / 256);
        return (float) (Math.Cos(angle) * dx + Math.Sin(angle) * dy);
      }
    }
  }
}

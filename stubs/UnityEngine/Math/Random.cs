// Stand-in for UnityEngine: Random, backed by System.Random.
using System;

namespace UnityEngine {
  public static class Random {
    static readonly System.Random rng = new System.Random();

    public static float value => (float) rng.NextDouble();

    /// <summary>
    /// Never returns max; Unity's float Range can return max.
    /// </summary>
    public static float Range(float min, float max) => min + (max - min) * value;

    public static int Range(int min, int max) =>
      max > min ? rng.Next(min, max) : max == min ? min : rng.Next(max + 1, min + 1);

    public static Vector3 onUnitSphere {
      get {
        var z = Range(-1f, 1f);
        var t = Range(0f, 2 * Mathf.PI);
        var r = (float) Math.Sqrt(1 - z * z);
        return new Vector3(r * (float) Math.Cos(t), r * (float) Math.Sin(t), z);
      }
    }
  }
}

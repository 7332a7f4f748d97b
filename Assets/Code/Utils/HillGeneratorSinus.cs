/*
 * A hill curve made by summing the enabled SinusData terms, each a sine wave modulated by Perlin
 * noise. A steep slope is added for negative x.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils {
  public class HillGeneratorSinus : HillGeneratorBase {
    public override double hillFunction(double x)
    {
      double y = 0;
      for (var i = 0; i < vars.Length; i++)
      {
        if (!vars[i].enabled) continue;
        // Each enabled term is (sin·sinMult + 1) × ((noise − 0.5)·perlinMult + 1) × totalMult, so
        // with both mults at 0 it adds a constant totalMult.
        y += (Math.Sin(x * vars[i].sinScale) * vars[i].sinMult + 1)
             * ((Mathf.PerlinNoise((float) x * vars[i].perlinScale,
                  vars[i].perlinY) - 0.5f) * vars[i].perlinMult + 1)
             * vars[i].totalMult;
      }
      // Adds 20 height units per unit of negative x; for example, x = -2 adds 40.
      if (x < 0) y += -x * 20;
      return y;
    }

    [System.Serializable]
    public struct SinusData {
      public float sinScale;
      public float sinMult;
      public float perlinScale;
      public float perlinY;
      public float perlinMult;
      public float totalMult;
      public bool enabled;
    }

    public SinusData[] vars;
  }
}

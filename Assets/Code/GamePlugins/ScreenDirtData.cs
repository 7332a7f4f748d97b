/*
 * Attaches a particle effect to a car's body for as long as an Init is alive.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Code.GamePlugins {
  [Serializable]
  public class ScreenDirtData {
    [NotNull] public ParticleSystem particlesPrefab;

    public class Init : IDisposable {
      readonly ParticleSystem particles;

      public Init(ScreenDirtData data, BaseCar car) {
        // Passing false for worldPositionStays keeps the prefab's local offset relative to the
        // body.
        particles = Object.Instantiate(data.particlesPrefab, car.body.transform, false);
      }

      public void Dispose() {
        // Unity's null check skips the destroy when the particles are already gone, for example
        // destroyed along with the car.
        if (particles) Object.Destroy(particles.gameObject);
      }
    }
  }
}

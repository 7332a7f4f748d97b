/*
 * Supplies the base class with wheel particles from two inspector-assigned references, a particle
 * system and an inner transform, and always returns them as a present option.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Cars {
  class WheelParticles : WheelParticlesBase {
    [NotNull, SerializeField, FormerlySerializedAs("mudParticles")]
    private ParticleSystem wheelParticles;
    [NotNull, SerializeField]
    private Transform particlesInner;

    protected override Option<WheelParticlesBase.WheelParticles> getWheelParticlesOpt() {
      return new WheelParticlesBase.WheelParticles(wheelParticles, particlesInner).some();
    }
  }
}

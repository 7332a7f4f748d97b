/*
 * Finds the first particle system on searchIn or its children and supplies it, with its own
 * transform as the inner transform; returns an empty option when there is none.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Cars {
  class WheelParticlesFromComponent : WheelParticlesBase {
    [NotNull, SerializeField] private Transform searchIn;

    protected override Option<WheelParticlesBase.WheelParticles> getWheelParticlesOpt() {
      return searchIn.GetComponentInChildren<ParticleSystem>()
      .opt()
      .map(ps => new WheelParticlesBase.WheelParticles(ps, ps.transform));
    }
  }
}

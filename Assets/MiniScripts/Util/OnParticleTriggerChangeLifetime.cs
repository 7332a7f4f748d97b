/*
 * Overwrites the remaining lifetime of each triggering particle with the configured value on every
 * trigger callback that reports that particle.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  class OnParticleTriggerChangeLifetime : OnParticleTriggerBase {
    [SerializeField] private float remainingLifetime;

    protected override ParticleSystem.Particle doEvent(ParticleSystem.Particle particle) {
      particle.remainingLifetime = remainingLifetime;
      return particle;
    }
  }
}

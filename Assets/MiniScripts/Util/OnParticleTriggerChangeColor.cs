/*
 * Sets startColor of every particle that meets the trigger condition chosen in the base class to
 * the configured color.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  class OnParticleTriggerChangeColor : OnParticleTriggerBase {
    [SerializeField] private Color color;

    protected override ParticleSystem.Particle doEvent(ParticleSystem.Particle particle) {
      particle.startColor = color;
      return particle;
    }
  }
}

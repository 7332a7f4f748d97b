/*
 * Moves each triggering particle toward moveTo's local position by at most speed * Time.deltaTime
 * per callback; with speed 2 and a 0.02 s frame that is 0.04 units.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  class OnParticleTriggerMoveTo : OnParticleTriggerBase {
    [SerializeField] private Transform moveTo;
    [SerializeField] private float speed;

    protected override ParticleSystem.Particle doEvent(ParticleSystem.Particle particle) {
      particle.position = Vector3.MoveTowards(particle.position, moveTo.localPosition, speed * Time.deltaTime);
      return particle;
    }
  }
}

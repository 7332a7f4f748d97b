/*
 * Base for effects on the particles that meet a trigger condition of the attached ParticleSystem:
 * each OnParticleTrigger fetches the particles for eventType, passes each through doEvent and
 * writes the list back. Particle is a struct, so subclasses return the changed copy and the final
 * SetTriggerParticles is what applies it.
 */
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Components.Interfaces;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  [RequireComponent(typeof(ParticleSystem))]
  abstract class OnParticleTriggerBase : MonoBehaviour, IMB_OnParticleTrigger {
    readonly List<ParticleSystem.Particle> particles = new List<ParticleSystem.Particle>();
    [SerializeField] private ParticleSystemTriggerEventType eventType;
    private ParticleSystem ps;

    protected abstract ParticleSystem.Particle doEvent(ParticleSystem.Particle particle);

    public void OnParticleTrigger() {
      if (ps == null) ps = GetComponent<ParticleSystem>();
      // get
      var numEnter = ps.GetTriggerParticles(eventType, particles);

      for (var i = 0; i < numEnter; i++)
        particles[i] = doEvent(particles[i]);

      // set
      ps.SetTriggerParticles(eventType, particles);
    }
  }
}

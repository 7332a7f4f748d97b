// Stand-in for UnityEngine.ParticleSystem: holds what is set (play state, modules, trigger particles); nothing is simulated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public enum ParticleSystemTriggerEventType { Inside = 0, Outside = 1, Enter = 2, Exit = 3 }

  public sealed class ParticleSystem : Component {
    bool playing;
    float duration = 5;
    MinMaxGradient startColor = new MinMaxGradient(Color.white);
    MinMaxCurve startSpeed = 5, rateOverTime = 10;
    bool emissionEnabled = true;
    List<Particle>[] triggerParticles = { new List<Particle>(), new List<Particle>(), new List<Particle>(), new List<Particle>() };

    public bool isPlaying => playing;
    public float time { get; set; }
    public int particleCount { get; private set; }
    public MainModule main => new MainModule(this);
    public EmissionModule emission => new EmissionModule(this);

    IEnumerable<ParticleSystem> children => GetComponentsInChildren<ParticleSystem>().Where(p => p != this);

    public void Play() => Play(true);
    public void Play(bool withChildren) {
      playing = true;
      if (withChildren) foreach (var p in children) p.Play(false);
    }
    public void Stop() {
      playing = false;
      foreach (var p in children) p.playing = false;
    }
    /// <summary>
    /// Only adds to the count. Nothing is simulated and particles never expire, so unlike Unity the
    /// count stays until Clear.
    /// </summary>
    public void Emit(int count) => particleCount += count;
    public void Clear() => particleCount = 0;

    /// <summary>
    /// Returns a copy of the list last passed to SetTriggerParticles for that type, rather than
    /// particles found by the trigger module as in Unity.
    /// </summary>
    public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles) {
      particles.Clear();
      particles.AddRange(triggerParticles[(int) type]);
      return particles.Count;
    }
    public void SetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles) =>
      triggerParticles[(int) type] = new List<Particle>(particles);

    public struct MainModule {
      readonly ParticleSystem system;
      internal MainModule(ParticleSystem system) { this.system = system; }
      public float duration { get { return system.duration; } set { system.duration = value; } }
      public MinMaxGradient startColor { get { return system.startColor; } set { system.startColor = value; } }
      public MinMaxCurve startSpeed { get { return system.startSpeed; } set { system.startSpeed = value; } }
    }

    public struct EmissionModule {
      readonly ParticleSystem system;
      internal EmissionModule(ParticleSystem system) { this.system = system; }
      public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
      public MinMaxCurve rateOverTime { get { return system.rateOverTime; } set { system.rateOverTime = value; } }
    }

    public struct MinMaxCurve {
      public MinMaxCurve(float constant) { this.constant = constant; }
      public float constant { get; set; }
      public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }

    public struct MinMaxGradient {
      public MinMaxGradient(Color color) { this.color = color; }
      public Color color { get; set; }
      public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
    }

    public struct Particle {
      public Vector3 position { get; set; }
      public float remainingLifetime { get; set; }
      public Color32 startColor { get; set; }
    }
  }
}

/*
 * Fades the particle system's start colour alpha linearly from 1 toward 0 over the system's
 * duration, measured from the last OnEnable.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;
using static com.beltelor.LORVARELLib.Extensions.ColorExts;

namespace Assets.Textures.Props.Zombie_Race.miniScripts {
  [RequireComponent(typeof(ParticleSystem))]
  class ChangeParticleStartColorOverTime : MonoBehaviour, IMB_OnEnable, IMB_Update {
    private ParticleSystem.MainModule ps;
    private float time;
    private float savedTime;

    public void OnEnable() {
      ps = gameObject.GetComponent<ParticleSystem>().main;
      time = ps.duration;
      savedTime = Time.time;
    }

    public void Update() {
      var diff = Time.time - savedTime;
      // With a duration of 2, after 0.5 s the alpha is 1 - 0.25 = 0.75.
      ps.startColor = ps.startColor.color.withAlpha(1 - (diff / time));
    }
  }
}

/*
 * Switches a set of particle systems' emission on or off together, starting with emission off once
 * Awake caches their emission modules.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Assets.Code.Screens.PlayUI {
  public class RCTurboParticles : MonoBehaviour, IMB_Awake {
    [SerializeField] ParticleSystem[] particles;
    ParticleSystem.EmissionModule[] emissions;

    public void Awake() {
      emissions = particles.map(p => p.emission);
      setEmission(false);
    }

    public void setEmission(bool enabled) {
      for (int i = 0; i < emissions.Length; i++) {
        emissions[i].enabled = enabled;
      }
    }
  }
}

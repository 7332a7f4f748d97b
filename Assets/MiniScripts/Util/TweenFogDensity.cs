/*
 * Fades the scene's global fog density between a recorded starting value and density over a given
 * number of seconds. StartTween records the current density before fading to density;
 * StartReverseTween fades back to the last recorded value, which Start also sets.
 */
using System.Collections;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  class TweenFogDensity : MonoBehaviour, IMB_Start {
    [SerializeField] private float density;
    private float startingValue;

    public void Start() {
      UpdateStartingValue();
    }

    public void StartTween(float seconds) {
      UpdateStartingValue();
      StartCoroutine(Tween(seconds));
    }

    public void StartReverseTween(float seconds) {
      StartCoroutine(Tween(seconds, true));
    }

    IEnumerator Tween(float seconds, bool reverse = false) {
      foreach (var percentage in new CoroutineInterval(seconds.seconds()))
      {
        // With a start of 0.01 and density 0.05, a percentage of 0.5 gives 0.03 in either
        // direction.
        RenderSettings.fogDensity = reverse
          ? Mathf.Lerp(startingValue, density, 1 - percentage.value)
          : Mathf.Lerp(density, startingValue, 1 - percentage.value);
        yield return null;
      }

      RenderSettings.fogDensity = reverse ? startingValue : density;
    }

    void UpdateStartingValue() {
      startingValue = RenderSettings.fogDensity; 
    }
  }
}

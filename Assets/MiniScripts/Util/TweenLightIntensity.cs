/*
 * Fades the attached light's intensity between its value at Awake and intensity over a given
 * number of seconds, forward with StartTween and back with StartReverseTween. The starting value
 * is read only once, so changes made elsewhere later are not kept as the return point.
 */
using System.Collections;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.MiniScripts.Util {
  [RequireComponent(typeof(Light))]
  class TweenLightIntensity : MonoBehaviour, IMB_Awake {
    [SerializeField] private float intensity;
    private Light light;
    private float startingIntensity;

    public void Awake() {
      light = gameObject.GetComponent<Light>();
      startingIntensity = light.intensity;
    }

    public void StartTween(float seconds) {
      StartCoroutine(Tween(seconds));
    }

    public void StartReverseTween(float seconds) {
      StartCoroutine(Tween(seconds, true));
    }

    IEnumerator Tween(float seconds, bool reverse = false) {
      foreach (var percentage in new CoroutineInterval(seconds.seconds()))
      {
        // With a start of 1 and intensity 3, the forward tween at percentage 0.25 gives Lerp(3, 1,
        // 0.75) = 1.5.
        light.intensity = reverse
          ? Mathf.Lerp(startingIntensity, intensity, 1 - percentage.value)
          : Mathf.Lerp(intensity, startingIntensity, 1 - percentage.value);
        yield return null;
      }

      light.intensity = reverse ? startingIntensity : intensity;
    }
  }
}

/*
 * Passes its configured shake duration and strength to the play screen, and does nothing when no
 * PlayScreen instance is present.
 */
using AdvancedInspector;
using Assets.Code.Screens;
using UnityEngine;

namespace Assets.Code.Utils {
  public class CameraShake : MonoBehaviour {
    [SerializeField] float duration = 0.5f;
    [SerializeField] float strength = 0.2f;

    public void shake() {
      foreach (var init in PlayScreen.instance) {
        init.customShakeSeconds = duration;
        init.customShakeMagnitude = strength;
      }
    }
  }
}

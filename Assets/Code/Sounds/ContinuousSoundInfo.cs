/*
 * Sound asset that plays an optional one-shot intro followed by a loop, and computes a
 * distance-based volume for it.
 */
using AdvancedInspector;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Sounds {
  [CreateAssetMenu]
  [AdvancedInspector(true)]
  public class ContinuousSoundInfo : SoundInfoBase {
    public AudioClip optionalPreloop;
    public AudioClip loop;
    public float maxDistance = 50;
    public AnimationCurve curve;

    public AudioSource play(GameObject go, float volume) {
      float optionalPreloopDuration = 0;
      if (optionalPreloop) {
        optionalPreloopDuration = optionalPreloop.length;
        internalPlay(optionalPreloop, go, 1, volume);
      }
      // The loop is scheduled to start when the preloop ends; with no preloop the delay is 0 and
      // it plays at once. Only the loop's AudioSource is returned.
      return internalPlay(loop, go, 1, volume, true, optionalPreloopDuration);
    }
    
    public float calculateVolume(Vector3 position) =>
      calculateVolume(position, curve, maxDistance);

    public static float calculateVolume(Vector3 position, AnimationCurve curve, float maxDistance) {
      Vector3 listenerPos = CameraFinder.mainCameraPos;
      // The Vector2 cast drops z, so only XY distance counts.
      var distance = ((Vector2)(listenerPos - position)).magnitude;
      // The curve is evaluated at the distance as a fraction of maxDistance, e.g. 25 units with
      // maxDistance 50 evaluates at 0.5; results under 0.02 become silence.
      var volume = curve.Evaluate(distance/maxDistance);
      if(volume < 0.02) volume = 0;
      return volume;
    }
  }
}

/*
 * Keeps a looping sound on its own GameObject, with a volume that follows the target's distance to
 * the camera, a caller-set multiplier and the sound setting. init stores the target, subscribes to
 * the setting for this object's lifetime and starts playback, and LateUpdate recomputes the volume
 * each frame. Once the target is gone or inactive, or stop has cleared it, the volume fades out
 * and the object destroys itself.
 */
using System;
using UnityEngine;
using com.beltelor.LORVARELLib.Extensions;

namespace Assets.Code.Sounds {
  public class ContinuousSoundHelper : MonoBehaviour {
    Transform target;
    ContinuousSoundInfo soundInfo;
    AudioSource audio;

    [NonSerialized] public float volumeMultiplier = 1;
    /// <summary>
    /// Becomes 0 while sounds are disabled in Settings, so the sound keeps playing but is silent.
    /// </summary>
    float settingsVolumeMultiplier = 1;

    public void init(GameObject go, ContinuousSoundInfo soundInfo, float volumeMultiplier) {
      target = go.transform;
      this.soundInfo = soundInfo;
      this.volumeMultiplier = volumeMultiplier;
      
      Settings.soundsEnabled.subscribeWhileAlive(
        gameObject, enabled => settingsVolumeMultiplier = enabled ? 1 : 0
      );

      audio = soundInfo.play(gameObject, calculateVolume());
    }

    float calculateVolume() => 
      soundInfo.calculateVolume(target.position) * volumeMultiplier * settingsVolumeMultiplier;

    internal void LateUpdate() {
      if (target && target.gameObject.activeInHierarchy && audio) {
        audio.volume = calculateVolume();
      } else {
        if (audio.volume < 1e-6) {
          Destroy(gameObject);
        }
        // Fades at 10 per second, so from volume 1 it takes about 0.1 s to get under the 1e-6
        // threshold checked above.
        audio.volume = Mathf.MoveTowards(audio.volume, 0f, Time.deltaTime*10);
      }
    }

    public void stop() {
      target = null;
    }
  }
}

/*
 * Starts and stops a ContinuousSoundHelper that uses this GameObject as the sound's position
 * target. The helper lives on a separate new GameObject, so stopping only clears its target and
 * lets it fade out and destroy itself.
 */
using UnityEngine;

namespace Assets.Code.Sounds {
  public class ContinuousSoundPlayer : MonoBehaviour {
    [SerializeField] ContinuousSoundInfo soundInfo;
    [SerializeField] float defaultPlayVolume = 1;
    [SerializeField] bool playOnEnable;
    ContinuousSoundHelper playingAudio;

    public void init(ContinuousSoundInfo soundInfo, bool playOnEnable = false) {
      this.soundInfo = soundInfo;
      this.playOnEnable = playOnEnable;
    }

    public void play() {
      playWithVolume(defaultPlayVolume);
    }
    
    public void playWithVolume(float volume) {
      // One helper at a time; a call while one is active does nothing, even with a different
      // volume.
      if (playingAudio) return;
      playingAudio = new GameObject("Continuous Sound").AddComponent<ContinuousSoundHelper>();
      playingAudio.init(gameObject, soundInfo, volume);
    }

    public void stop() {
      if (playingAudio) {
        playingAudio.stop();
        // Dropping the reference lets the next play create a fresh helper while the old one fades
        // out.
        playingAudio = null;
      }
    }

    public void OnEnable() {
      if (playOnEnable) {
        play();
      }
    }

    public void setVolume(float volume) {
      if (playingAudio) {
        playingAudio.volumeMultiplier = volume;
      }
    }
  }
}

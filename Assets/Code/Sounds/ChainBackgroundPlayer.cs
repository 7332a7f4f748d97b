/*
 * Plays the clips of a ChainBackgroundAudio one after another without gaps by alternating two
 * AudioSources on this object. init must run before Update: it schedules the first clip now and
 * the second to start when the first ends. Update waits for the current source to stop, schedules
 * the next clip on it after the other source's remaining time, and swaps the two roles.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using UnityEngine;

namespace Assets.Code.Sounds {
  public class ChainBackgroundPlayer : MonoBehaviour, IMB_Update {
    ChainBackgroundAudio chainSO;
    int chainIndex;
    AudioSource currentSource;
    AudioSource nextSource;
    
    public void init(ChainBackgroundAudio chainSO) {
      this.chainSO = chainSO;
      currentSource = createAudioSource();
      nextSource = createAudioSource();

      playNext(currentSource, 0);
      playNext(nextSource, currentSource.clip.length);
    }

    AudioSource createAudioSource() {
      var audio = gameObject.AddComponent<AudioSource>();
      audio.loop = false;
      return audio;
    }

    void playNext(AudioSource audio, float delay) {
      audio.clip = chainSO.chain[chainIndex];
      audio.PlayScheduled(AudioSettings.dspTime + delay);
      
      chainIndex++;
      // Wraps to the first clip, so the chain repeats indefinitely.
      if (chainIndex >= chainSO.chain.Length) chainIndex = 0;
    }

    public void Update() {
      if (!currentSource.isPlaying) {
        playNext(currentSource, nextSource.clip.length - nextSource.time);
        swap();
      }
    }

    void swap() {
      var cur = currentSource;
      currentSource = nextSource;
      nextSource = cur;
    }
  }
}

/*
 * Plays one clip on its AudioSource, then hands itself back through release once the clip length
 * or the requested duration has passed, plus 0.1 seconds. The fading overload stores fade
 * durations, and FixedUpdate ramps the volume from startTime and endTime using unscaled time.
 * reset clears the loop flag and the fades, so a reused binding plays unfaded.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Assets.Code.Utils {
  public class AudioBinding : MonoBehaviour {
    public AudioSource audioSource;
    const float setExponent = 1.660964f;
    const float getExponent = 0.60206f;

    float fadeInDuration, fadeOutDuration;
    float endTime, startTime;
    float maxVolume;
    public Action<AudioBinding> release;

    void Awake() {
      DontDestroyOnLoad(this);
    }

    public void play(Audio audio) {
      var audioLength = audio.clip.length;
      startTime = Time.unscaledTime;
      endTime = Time.unscaledTime + audioLength;

      audioSource.volume = maxVolume = audio.volume;
      audioSource.clip = audio.clip;
      audioSource.Play();

      ASync.WithDelay(audioLength + 0.1f, finish, null, TimeScale.Unity);
    }

    public void play(AudioWithFade audio, float duration) {
      fadeInDuration = audio.fadeInDuration;
      fadeOutDuration = audio.fadeOutDuration;
      startTime = Time.unscaledTime;
      endTime = Time.unscaledTime + duration;

      audioSource.volume = maxVolume = audio.volume;
      audioSource.clip = audio.clip;
      if (audio.startAtRandomAndLoop) {
        audioSource.time = UnityEngine.Random.value * audio.clip.length;
        audioSource.loop = true;
      }
      // Running the fade step before Play sets the starting volume, so a fade-in begins quiet
      // instead of at full volume.
      FixedUpdate();
      audioSource.Play();

      ASync.WithDelay(duration + 0.1f, finish, null, TimeScale.Unity);
    }

    void FixedUpdate() {
      if (fadeOutDuration != 0 || fadeInDuration != 0) {
        // The multiplier is the smaller of the remaining-time and elapsed-time ratios, capped at
        // 1. For example, with fadeInDuration 2, one second in and maxVolume 0.8, it is 0.5 × 0.8
        // = 0.4, and the volume written is 0.4 raised to setExponent.
        var volumeMult = 1f;
        if (fadeOutDuration != 0) {
          volumeMult = Mathf.Min(volumeMult, (endTime - Time.unscaledTime) / fadeOutDuration);
        }
        if (fadeInDuration != 0) {
          volumeMult = Mathf.Min(volumeMult, (Time.unscaledTime - startTime) / fadeInDuration);
        }

        volumeMult *= maxVolume;
        
        if (volumeMult < maxVolume) {
          audioSource.volume = Mathf.Pow(Mathf.Clamp01(volumeMult), setExponent);
        }
      }
    }

    void finish() {
      audioSource.clip = null;
      audioSource.Stop();

      // AudioPlayer sets release to return the binding to its pool, so it must be assigned before
      // finish runs.
      release(this);
    }

    public void reset() {
      audioSource.loop = false;
      fadeInDuration = fadeOutDuration = 0;
    }
  }
}

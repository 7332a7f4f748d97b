/*
 * Defines sound assets and their playback. SoundInfoBase creates and configures an AudioSource and
 * starts it only when sounds are enabled in Settings. SoundInfo picks a random clip, pitch and
 * volume and schedules its temporary object for destruction. SoundSequence queues SoundInfos and
 * plays them one after another, checking every frame whether the current source has stopped.
 */
using System;
using System.Collections.Generic;
using AdvancedInspector;
using Assets.Code.Utils;
using com.beltelor.ObroVia.unity_serialization;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.validations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Code.Sounds {
  [CreateAssetMenu]
  [AdvancedInspector(true)]
  public class SoundInfo : SoundInfoBase {
    /** Can be null, this allows us to have placeholders. **/
    [NotNull, NonEmpty, Expandable(true)]
    public AudioClip[] clips;

    [RangeValue(-3f, 3f)]
    public RangeFloat pitchRange = new RangeFloat(1f, 1f);

    [RangeValue(0f, 1f)]
    public RangeFloat volumeRange = new RangeFloat(1f, 1f);

    public bool customDelay;
    [Inspect(nameof(useCustom))] public int maxSimultaneousSounds = 4;
    [Inspect(nameof(useCustom))] public float delayBetweenSounds = 0.2f;

    bool useCustom => customDelay;
    
    public AudioSource play(float volume = 1) {
      // With go null, internalPlay creates a new "Audio" GameObject, so every call gets its own
      // source.
      var audio = internalPlay(
        clips.random().get, null,
        UnityEngine.Random.Range(pitchRange.min, pitchRange.max),
        UnityEngine.Random.Range(volumeRange.min, volumeRange.max) * volume
      );
      
      // Slower pitches lengthen playback, so the length is divided by pitch magnitudes below 1: a
      // 2 s clip at pitch 0.5 gives 4 s, while pitch 2 keeps 2 s. A missing clip gives 0.
      float clipLength = audio.clip ? audio.clip.length / Mathf.Min(Mathf.Abs(audio.pitch), 1) : 0;
      // Half a second of margin after the expected end before the object is removed.
      Destroy(audio.gameObject, clipLength + 0.5f);

      return audio;
    }

    
    /// <summary>
    /// Callable from the inspector only in play mode.
    /// </summary>
    [Inspect(nameof(isPlaying))]
    public void playFromUnityEvent() {
      play();
    }

    static bool isPlaying() => Application.isPlaying;
  }

  [Serializable]
  public class SoundInfoOption : UnityOption<SoundInfo> { }

  public static class SoundInfoExts {
    /// <summary>
    /// Unity's null check means an unassigned or destroyed asset yields none instead of playing.
    /// </summary>
    public static Option<AudioSource> playIfSet(this SoundInfo sound) =>
      (sound ? sound.play().some() : F.none<AudioSource>());
    public static Option<AudioSource> playIfSet(this Option<SoundInfo> sound) =>
      (sound.isSome ? sound.get.playIfSet() : F.none<AudioSource>());
  }

  public abstract class SoundInfoBase : ScriptableObject {
    public AudioMixerGroup group;

    protected AudioSource internalPlay(
      AudioClip clip, GameObject go = null,
      float pitch = 1, float volume = 1,
      bool loop = false, float delay = 0
    ) {
      // Without a target object a fresh one is created; SoundInfo.play destroys such objects after
      // their clip ends.
      if(go == null) {
        go = new GameObject("Audio");
      }
      var audio = go.AddComponent<AudioSource>();
      audio.clip = clip;
      audio.outputAudioMixerGroup = group;
      audio.volume = volume;
      audio.pitch = pitch;
      audio.loop = loop;

      // With sounds disabled the source is still configured and returned, but not started here.
      if (Settings.soundsEnabled.value) {
        if (delay > 0) {
          // A positive delay schedules the start on the DSP clock, which lets the loop begin right
          // when a preloop ends.
          audio.PlayScheduled(AudioSettings.dspTime + delay);
        }
        else {
          audio.Play();
        }
      }

      return audio;
    }
  }

  public class SoundSequence {
    readonly Queue<SoundInfo> queue = new Queue<SoundInfo>();
    /// <summary>
    /// None while nothing plays; play uses this to decide whether to start the queue.
    /// </summary>
    Option<AudioSource> current = Option<AudioSource>.None;

    void playSequence() {
      if (queue.Count <= 0) return;
      var sound = queue.Dequeue();
      var source = sound.play();

      current = source.some();

      // The callback reports whether the source still plays; once it has stopped or been
      // destroyed, current is cleared and the next queued sound starts.
      ASync.EveryFrame(() => {
        bool isPlaying = source && source.isPlaying;
        if (!isPlaying) {
          current = current.none;
          playSequence();
        }
        return isPlaying;
      });
    }
    
    public void play(SoundInfo sound) {
      queue.Enqueue(sound);
      // Starts playback only when idle; otherwise the sound waits for the ones ahead of it.
      if(current.isNone) playSequence();
    }
  }
}

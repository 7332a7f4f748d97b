// Stand-in for Unity's audio: silent sources that play for their clip's length in scaled game time (AudioSettings.dspTime = Time.time).
using System;

namespace UnityEngine {
  public sealed class AudioClip : Object {
    int samples, frequency;
    AudioClip() { }

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
      new AudioClip { name = name, samples = lengthSamples, frequency = frequency };

    public float length => frequency > 0 ? (float) samples / frequency : 0;
  }

  public static class AudioSettings {
    /// <summary>
    /// Follows scaled game time in this stub; Unity's dspTime is the audio system's own clock and
    /// ignores Time.timeScale.
    /// </summary>
    public static double dspTime => Time.time;
  }

  public sealed class AudioListener : Behaviour { }

  public sealed class AudioSource : Behaviour {
    AudioClip _clip;
    bool playing;
    float startedAt, startPosition, pendingTime;

    public float volume { get; set; } = 1;
    public float pitch { get; set; } = 1;
    public bool loop { get; set; }
    public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

    public AudioClip clip {
      get { return _clip; }
      set { if (_clip != value) Stop(); _clip = value; }
    }

    float position => startPosition + Math.Max(0f, Time.time - startedAt);
    public bool isPlaying => playing && _clip != null && (loop || position < _clip.length);

    public float time {
      get {
        if (!isPlaying) return playing ? 0 : pendingTime;
        return loop && _clip.length > 0 ? position % _clip.length : position;
      }
      set {
        if (playing) { startPosition = value; startedAt = Time.time; }
        else pendingTime = value;
      }
    }

    public void Play() => PlayScheduled(AudioSettings.dspTime);
    public void PlayScheduled(double time) {
      startPosition = playing ? 0 : pendingTime;
      pendingTime = 0;
      startedAt = (float) time;
      playing = true;
    }
    public void Stop() {
      playing = false;
      pendingTime = 0;
    }
  }
}

namespace UnityEngine.Audio {
  public class AudioMixerGroup : Object { }

  public class AudioMixerSnapshot : Object {
    /// <summary>
    /// Does nothing here; in Unity it blends the mixer to this snapshot over the given time.
    /// </summary>
    public void TransitionTo(float timeToReach) { }
  }
}

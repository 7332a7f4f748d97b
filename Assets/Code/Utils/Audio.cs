/*
 * A clip with a 0 to 1 volume, and a variant adding fades and random-start looping.
 */
using System;
using UnityEngine;

namespace Assets.Code.Utils {
  [Serializable]
  public class Audio {
    public AudioClip clip;
    [Range(0, 1)] public float volume = 1;
  }

  [Serializable]
  public class AudioWithFade : Audio {
    public float fadeInDuration, fadeOutDuration;
    public bool startAtRandomAndLoop;
  }
}

/*
 * Global entry point for sounds: init stores the instance that the static play methods forward to,
 * so init must be called before any of them. Each play borrows an AudioBinding from a pool, and
 * skips the sound when sounds are disabled or the clip is null.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using Smooth.Pools;
using UnityEngine;

namespace Assets.Code.Utils {
  public class AudioPlayer {
    static AudioPlayer instance;
    Pool<AudioBinding> pool;

    public static void init(AudioPlayer player) {
      instance = player;
    }

    public static void play(Audio audio) {
      instance.playAudio(audio);
    }

    public static void play(AudioWithFade audio, float duration) {
      instance.playAudio(audio, duration);
    }

    public AudioPlayer(AudioBinding binding) {
      // New bindings are clones of the given prefab, and their release returns them to this pool;
      // the reset hook clears their loop and fade state.
      pool = new Pool<AudioBinding>(
        () => UnityEngine.Object.Instantiate(binding).tap(a => a.release = pool.Release),
        reset: a => a.reset()
      );
    }

    public void playAudio(Audio audio) {
      if (!Settings.soundsEnabled.value) return;
      if (audio.clip != null) pool.Borrow().play(audio);
    }
    
    public void playAudio(AudioWithFade audio, float duration) {
      if (!Settings.soundsEnabled.value) return;
      if (audio.clip != null) pool.Borrow().play(audio, duration);
    }
  }
}

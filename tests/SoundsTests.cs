/*
 * Tests sound playback. SoundInfo.play makes a one-shot audio with one of its clips, a pitch drawn
 * from pitchRange and the given volume, and the object goes away when done. The sounds setting
 * mutes both one-shots and the pooled AudioPlayer. The pooled player fades volume in and out and
 * reuses a finished source for the next sound. Time passes only through EngineLoop.runFor.
 */
using System.Linq;
using AdvancedInspector;
using Assets.Code;
using Assets.Code.Sounds;
using Assets.Code.Utils;
using UnityEngine;
using Xunit;

public class SoundsTests : EngineTest {
  [Fact]
  public void aOneShotSoundPlaysItsClipAtAPitchInRangeAndGoesAwayWhenDone() {
    var sound = ScriptableObject.CreateInstance<SoundInfo>();
    sound.clips = new[] { clip(1) };
    sound.pitchRange = new RangeFloat(1.5f, 2f);

    // 0.5 is the volume the audio should be given.
    var audio = sound.play(0.5f);

    Assert.Same(sound.clips[0], audio.clip);
    Assert.InRange(audio.pitch, 1.5f, 2f);
    Assert.Equal(0.5f, audio.volume);
    Assert.True(audio.isPlaying);
    // The object still exists at 1.4 s and is destroyed by 1.6 s; a destroyed Unity object tests
    // false.
    EngineLoop.runFor(1.4f);
    Assert.True(audio);
    EngineLoop.runFor(0.2f);
    Assert.False(audio);

    // A null clip still gives an audio object, and it is gone within 0.6 s.
    sound.clips = new AudioClip[] { null };
    var placeholder = sound.play();
    EngineLoop.runFor(0.6f);
    Assert.False(placeholder);
  }

  [Fact]
  public void theSoundsSettingSilencesOneShotAndPooledSounds() {
    var sound = ScriptableObject.CreateInstance<SoundInfo>();
    sound.clips = new[] { clip(1) };
    AudioPlayer.init(new AudioPlayer(audioBinding()));
    try {
      // The finally restores the setting, which other tests read.
      Settings.soundsEnabled.value = false;
      Assert.False(sound.play().isPlaying);
      AudioPlayer.play(new Audio { clip = clip(1) });
      // Pooled play while muted adds no binding, so only the one passed to init exists.
      Assert.Single(Object.FindObjectsOfType<AudioBinding>());
    }
    finally { Settings.soundsEnabled.value = true; }
  }

  [Fact]
  public void thePooledPlayerFadesInAndOutAndReusesItsSourceAfterwards() {
    AudioPlayer.init(new AudioPlayer(audioBinding()));
    var music = new AudioWithFade { clip = clip(10), volume = 1, fadeInDuration = 1, fadeOutDuration = 1 };

    AudioPlayer.play(music, 4);
    // The last binding found is taken as the source this play uses.
    var source = Object.FindObjectsOfType<AudioBinding>().Last().audioSource;
    EngineLoop.runFor(0.5f);
    // 0.5 s into the 1 s fade-in the volume sits between 0.2 and 0.45.
    Assert.InRange(source.volume, 0.2f, 0.45f);
    EngineLoop.runFor(2f);
    // At 2.5 s the fade-in is over and volume is 1 to two decimal places.
    Assert.Equal(1f, source.volume, 2);
    EngineLoop.runFor(1f);
    // At 3.5 s the fade-out has begun; by 4.2 s the source has stopped.
    Assert.InRange(source.volume, 0.2f, 0.45f);
    EngineLoop.runFor(0.7f);
    Assert.False(source.isPlaying);

    AudioPlayer.play(new Audio { clip = clip(1), volume = 0.7f });
    // Still two bindings, so the finished source is reused and no new one is made.
    Assert.Equal(2, Object.FindObjectsOfType<AudioBinding>().Length);
    Assert.True(source.isPlaying);
    Assert.Equal(0.7f, source.volume);
  }

  static AudioBinding audioBinding() {
    var binding = new GameObject("audio binding").AddComponent<AudioBinding>();
    binding.audioSource = binding.gameObject.AddComponent<AudioSource>();
    return binding;
  }
}

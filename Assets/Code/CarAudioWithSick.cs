/*
 * Extends the car engine audio with a sick state: while the car's material is changed it loops the
 * sick clip at pitch 1 and a fixed volume, and each switch into or out of that state plays a
 * one-shot sound.
 */
using Assets.Code.Sounds;
using UnityEngine;

namespace Assets.Code {
  public class CarAudioWithSick : CarAudio {
    public AudioClip sickAudio;
    public SoundInfo healSound;
    public SoundInfo gotSickSound;
    public float sickVolume = 1;

    bool previousState;

    public override void Update() {
      if (car == null) return;
      if (car.materialChanged) {
        if (!previousState) {
          changeClipAndPlaySound(sickAudio, gotSickSound);
          audio.pitch = 1;
        }

        audio.volume = sickVolume * volumeMultiplier;
      }
      else {
        if (previousState)
          changeClipAndPlaySound(audioClip, healSound);
        recalculateVolume();
      }

      // Stored after the branch so clip swaps and one-shot sounds happen only on the frame the
      // state flips.
      previousState = car.materialChanged;

    }

    void changeClipAndPlaySound(AudioClip audioClip, SoundInfo sound) {
      changeAudioClip(audioClip);
      if (Settings.soundsEnabled.value)
        sound.playIfSet();
    }
  }
}

/*
 * Plays a SoundInfo on demand or on enable, scaling its volume by position through the PlayScreen
 * level init when one exists.
 */
using Assets.Code.Screens;
using com.beltelor.LORVARELLib.Components.Interfaces;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.Sounds {
  class SoundEffectPlayer : MonoBehaviour, IMB_OnEnable {
    public SoundInfo soundInfo;
    public bool playOnEnable;

    public void play() {
      playAtPosition(transform.position);
    }
    public void playWithVolume(float volume) {
      if (soundInfo) soundInfo.play(volume);
    }

    protected void playAtPosition(Vector3 pos) {
      // PlayScreen.instance is iterated as an option: if it has a value, its volume for the
      // position is used and the method returns; otherwise volume 1 is used.
      foreach (var lInit in PlayScreen.instance) {
        playWithVolume(lInit.soundEffectVolume(pos));
        return;
      }
      playWithVolume(1);
    }

    public void OnEnable() {
      if (playOnEnable) {
        play();
      }
    }
  }
}

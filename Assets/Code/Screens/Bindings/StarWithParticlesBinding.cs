/*
 * Animates a star: animate replays its tween, bursts particles and plays a sound after a delay,
 * while setActive shows a still star without the effects.
 */
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Logger;
using Assets.Code.Sounds;
using DG.Tweening;
using UnityEngine;

namespace Assets.Code.Screens.Bindings {
  public class StarWithParticlesBinding : MonoBehaviour, IMB_OnEnable {
    public DOTweenAnimation animation;
    public ParticleSystem particles;
    public SoundInfo soundEffect;
    public float soundEffectDelay;

    public void animate() {
      animation.DORestart(false);
      animation.DOPlay();
      particles.Play();

      // The sound plays soundEffectDelay seconds after the tween and particles start.
      ASync.WithDelay(soundEffectDelay, () => {
        if (soundEffect) soundEffect.play();
      });
    }

    /// <summary>
    /// Pauses the tween, then jumps it to time 1 when active or rewinds it to its start when
    /// inactive.
    /// </summary>
    public void setActive(bool active) {
      animation.DOPause();
      if (active) {
        animation.DOGoto(1);
      }
      else {
        animation.DORewind();
      }
    }

    /// <summary>
    /// Clearing particles here stops particles left from an earlier burst from showing when the
    /// star is enabled again.
    /// </summary>
    public void OnEnable() {
      particles.Clear();
    }
  }
}

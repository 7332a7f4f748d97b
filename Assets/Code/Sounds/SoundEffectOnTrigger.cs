/*
 * Plays the inherited sound when a collider on the Body layer enters this trigger, with volume
 * based on that collider's position; with onlyOnce set, only the first such entry plays.
 */
using Assets.Code.Utils;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;
using Ex=com.beltelor.LORVARELLib.Extensions.ComponentExts;

namespace Assets.Code.Sounds {
  class SoundEffectOnTrigger : SoundEffectPlayer, IMB_OnTriggerEnter2D {
    public bool onlyOnce;
    bool triggered;

    public void OnTriggerEnter2D(Collider2D collision) {
      if (onlyOnce && triggered) return;

      if (collision.gameObject.layer == (int)SRLayers.Body) {
        triggered = true;
        playAtPosition(collision.transform.position);
      }
    }
  }
}

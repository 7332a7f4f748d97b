/*
 * Takes a random sound from the level part's sound lookup during Awake and plays it when a
 * collider on the Body layer enters this object's 2D trigger.
 */
using System.Collections.Generic;
using Assets.Code;
using Assets.Code.Sounds;
using static Assets.Code.WorldBindingLevelPart;
using com.beltelor.LORVARELLib.Extensions;
using UnityEngine;

namespace Code.AssetSwappers {
  public class SoundOnTriggerSwapped : SwapBase<SoundInfoArray, SoundInfo> {
    /// <summary>
    /// Set on the first body contact, so the sound plays at most once per instance.
    /// </summary>
    bool triggered;
    SoundInfo soundInfo;
    
    public void OnTriggerEnter2D(Collider2D collision) {
      if (triggered) return;

      // Contacts from other layers return without setting the flag, so a later body contact can
      // still play the sound.
      if (collision.gameObject.layer == (int) SRLayers.Body) {
        triggered = true;
        soundInfo.play();
      }
    }

    protected override IDictionary<string, SoundInfoArray> extract(Assets.Code.WorldBindingLevelPart lp) => lp.assetSwapSoundInfo;
    protected override SoundInfo[] extract(SoundInfoArray arrayStruct) => arrayStruct.array;

    protected override void awake(SoundInfo element) {
      // Only stores the pick; playback waits for the trigger.
      soundInfo = element;
    }

    protected override string typeName => "SoundOnTriggerSwapped";
  }
}

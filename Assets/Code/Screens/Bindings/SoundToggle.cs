/*
 * Flips the sound setting on each click, updates the toggle's visuals from the setting while
 * alive, and plays a click sound if one is assigned.
 */
using Assets.Code.Models;
using Assets.Code.Sounds;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Assets.Code.Screens.Bindings {
  public class SoundToggle : ToggleBinding, IMB_Start {
    #pragma warning disable 649
    [SerializeField] SoundInfo clickSound;
    #pragma warning restore 649

    public void Start() {
      uiClick.subscribe(_ => {
        Settings.soundsEnabled.value = !Settings.soundsEnabled.value;
        // The sound plays after the flip and is skipped when no sound is assigned.
        if (clickSound) clickSound.play();
      });
      Settings.soundsEnabled.subscribeWhileAlive(gameObject, setEnabled);
    }
  }
}

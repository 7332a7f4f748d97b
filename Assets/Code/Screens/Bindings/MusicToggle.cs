/*
 * Flips the music setting on each click and updates the toggle's visuals from the setting while
 * this object is alive.
 */
#region

using Assets.Code.Models;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

#endregion

namespace Assets.Code.Screens.Bindings {
  public class MusicToggle : ToggleBinding, IMB_Start {
    public void Start() {
      uiClick.subscribe(_ => Settings.musicEnabled.value = !Settings.musicEnabled.value);
      Settings.musicEnabled.subscribeWhileAlive(gameObject, setEnabled);
    }
  }
}

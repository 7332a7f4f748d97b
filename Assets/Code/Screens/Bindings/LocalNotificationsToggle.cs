/*
 * Flips the local notifications setting on each click; the toggle's visuals follow the setting
 * while this object is alive.
 */
using Assets.Code.Models;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace Assets.Code.Screens.Bindings {
  class LocalNotificationsToggle : ToggleBinding, IMB_Start {
    public void Start() {
      uiClick.subscribe(_ => Settings.localNotificationsEnabled.value = !Settings.localNotificationsEnabled.value);
      // Visuals update from the setting's subscription, so changes to the setting made elsewhere
      // also show.
      Settings.localNotificationsEnabled.subscribeWhileAlive(gameObject, setEnabled);
    }
  }
}

/*
 * Base for on/off toggles: setEnabled swaps two optional objects and uiClick exposes clicks on
 * this object, which subclasses bind to settings.
 */
using System;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens.Bindings {
  public class ToggleBinding : MonoBehaviour {
    [Header("Optional")]
    public GameObject whenEnabled;

    [Header("Optional")]
    public GameObject whenDisabled;

    /// <summary>
    /// Objects left unassigned are skipped, so a toggle may have just one of the two.
    /// </summary>
    public void setEnabled(bool enabled)
    {
      if (whenEnabled) {
        whenEnabled.SetActive(enabled);
      }
      if (whenDisabled) {
        whenDisabled.SetActive(!enabled);
      }
    }

    public com.beltelor.LORVARELLib.Reactive.IObservable<Unit> uiClick => gameObject.uiClick();
  }
}

/*
 * Drives the accelerometer setting from a toggle: clicking writes enablesAccelerometer into the
 * setting, so one toggle can select the accelerometer and another can deselect it.
 */
using Assets.Code.Models;
using com.beltelor.LORVARELLib.Components.Interfaces;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;

namespace Assets.Code.Screens.Bindings {
  public class AccelerometerToggle : ToggleBinding, IMB_Start {
    #pragma warning disable 649
    public bool enablesAccelerometer;
    #pragma warning restore 649

    public void Start() {
      uiClick.subscribe(_ => Settings.accelerometerControls.value = this.enablesAccelerometer);
      // The XOR shows this toggle as on exactly when the setting equals enablesAccelerometer, for
      // example on while the setting is false when enablesAccelerometer is false.
      Settings.accelerometerControls.subscribeWhileAlive(gameObject, b => setEnabled(b ^ !this.enablesAccelerometer));
    }
  }
}

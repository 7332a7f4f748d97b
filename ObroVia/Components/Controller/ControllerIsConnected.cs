/*
 * Keeps a reactive flag that is true while InControl reports at least one device. The static
 * constructor seeds it, and it is recomputed whenever a device is attached or detached or the
 * active device changes.
 */
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Reactive;
using InControl;
using JetBrains.Annotations;

namespace com.beltelor.ObroVia.Components.Controller {
  [UsedImplicitly, PublicAPI]
  public static class ControllerIsConnected {
    static readonly IRxRef<bool> _isConnected;
    public static IRxVal<bool> isConnected => _isConnected;

    static bool hasDevices => InputManager.Devices.Count != 0;
    
    static void updateIsConnected() => _isConnected.value = hasDevices;

    static ControllerIsConnected() {
      _isConnected = RxRef.a(hasDevices);
      
      InputManager.OnDeviceAttached += _ => updateIsConnected();
      InputManager.OnDeviceDetached += _ => updateIsConnected();
      InputManager.OnActiveDeviceChanged += _ => updateIsConnected();
    }
  }
}

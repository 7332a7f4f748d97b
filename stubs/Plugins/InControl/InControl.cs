// Stand-in for the InControl input plug-in: no gamepad is attached unless a test attaches one with InputManager.AttachDevice.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl {
  public interface IInputControl {
    bool IsPressed { get; }
    bool WasPressed { get; }
  }

  public class InputDevice {
    public readonly string Name;
    public InputDevice(string name) { Name = name; }
  }

  public static class InputManager {
    static readonly List<InputDevice> devices = new List<InputDevice>();
    public static readonly ReadOnlyCollection<InputDevice> Devices = devices.AsReadOnly();
    public static event Action<InputDevice> OnDeviceAttached, OnDeviceDetached, OnActiveDeviceChanged;

    public static void AttachDevice(InputDevice device) {
      if (devices.Contains(device)) return;
      devices.Add(device);
      OnDeviceAttached?.Invoke(device);
      if (devices.Count == 1) OnActiveDeviceChanged?.Invoke(device);
    }

    public static void DetachDevice(InputDevice device) {
      if (!devices.Remove(device)) return;
      OnDeviceDetached?.Invoke(device);
      if (devices.Count == 0) OnActiveDeviceChanged?.Invoke(null);
    }
  }

  public class PlayerAction : IInputControl {
    public readonly string Name;
    public PlayerAction(string name, PlayerActionSet owner) { Name = name; }

    public float Value => 0;
    public bool IsPressed => Value != 0;
    public bool WasPressed => false;
    public bool WasReleased => false;
    public static implicit operator bool(PlayerAction action) => action.IsPressed;
  }

  public class PlayerOneAxisAction {
    readonly PlayerAction negative, positive;
    internal PlayerOneAxisAction(PlayerAction negative, PlayerAction positive) { this.negative = negative; this.positive = positive; }
    public float Value => positive.Value - negative.Value;
  }

  public abstract class PlayerActionSet {
    protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);
    protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction) =>
      new PlayerOneAxisAction(negativeAction, positiveAction);
  }
}

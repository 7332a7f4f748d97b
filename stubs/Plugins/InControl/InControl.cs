// Stand-in for the InControl input plug-in: no gamepad is attached unless a test attaches one with InputManager.AttachDevice.
// Actions read their key bindings from UnityEngine.Input and their control bindings from the attached devices, once a frame.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace InControl {
  /// <summary>
  /// Each PlayerActionSet updates its actions at the start of every frame, so Value holds the
  /// highest binding value read then and WasPressed compares it with the previous frame's value.
  /// </summary>
  public enum Key { Pad0 = (int) KeyCode.Keypad0, DownArrow = (int) KeyCode.DownArrow }

  public enum InputControlType {
    Action1, Action2, Action3, Action4, LeftTrigger, RightTrigger, DPadUp, DPadDown, DPadLeft, DPadRight,
    LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight
  }

  public interface IInputControl {
    bool IsPressed { get; }
    bool WasPressed { get; }
  }

  public class InputDevice {
    public readonly string Name;
    readonly Dictionary<InputControlType, float> values = new Dictionary<InputControlType, float>();
    public InputDevice(string name) { Name = name; }

    internal float GetValue(InputControlType control) => values.TryGetValue(control, out var v) ? v : 0;
    public void press(InputControlType control, float value = 1) => values[control] = value;
    public void release(InputControlType control) => values.Remove(control);
  }

  public static class InputManager {
    static readonly List<InputDevice> devices = new List<InputDevice>();
    public static readonly ReadOnlyCollection<InputDevice> Devices = devices.AsReadOnly();
    /// <summary>
    /// In this stub OnActiveDeviceChanged fires only when the first device is attached or, with
    /// null, when the last one is detached; InControl also raises it when input moves to another
    /// device.
    /// </summary>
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
    readonly List<Func<float>> bindings = new List<Func<float>>();
    float value, lastValue;

    public PlayerAction(string name, PlayerActionSet owner) {
      Name = name;
      owner.actions.Add(this);
    }

    public void AddDefaultBinding(Key key) => bindings.Add(() => Input.GetKey((KeyCode) key) ? 1 : 0);
    public void AddDefaultBinding(InputControlType control) =>
      bindings.Add(() => InputManager.Devices.Select(d => d.GetValue(control)).DefaultIfEmpty().Max());

    internal void update() {
      lastValue = value;
      value = bindings.Select(b => b()).DefaultIfEmpty().Max();
    }

    public float Value => value;
    public bool IsPressed => value != 0;
    public bool WasPressed => value != 0 && lastValue == 0;
    public bool WasReleased => value == 0 && lastValue != 0;
    public static implicit operator bool(PlayerAction action) => action.IsPressed;
  }

  public class PlayerOneAxisAction {
    readonly PlayerAction negative, positive;
    internal PlayerOneAxisAction(PlayerAction negative, PlayerAction positive) { this.negative = negative; this.positive = positive; }
    public float Value => positive.Value - negative.Value;
  }

  public abstract class PlayerActionSet {
    internal readonly List<PlayerAction> actions = new List<PlayerAction>();

    protected PlayerActionSet() {
      EngineLoop.beforeFrame += () => { foreach (var a in actions) a.update(); };
    }

    protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);
    protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction) =>
      new PlayerOneAxisAction(negativeAction, positiveAction);
  }
}

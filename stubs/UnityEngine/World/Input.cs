// Stand-in for UnityEngine.Input: the engine's part presses/releases keys (press/release); GetKeyDown holds for the next frame.
using System.Collections.Generic;

namespace UnityEngine {
  public enum KeyCode {
    Escape = 27, A = 97, F = 102, R = 114, S = 115, Keypad0 = 256, UpArrow = 273, DownArrow = 274,
    Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
  }

  public sealed class Gyroscope {
    public bool enabled { get; set; }
  }

  public static class Input {
    static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
    static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

    static Input() {
      EngineLoop.beforeFrame += () => { down = pressed; pressed = new HashSet<KeyCode>(); };
    }

    public static Gyroscope gyro { get; } = new Gyroscope();

    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

    internal static void reset() { held.Clear(); pressed.Clear(); down.Clear(); }

    public static void press(KeyCode key) { if (held.Add(key)) pressed.Add(key); }
    public static void release(KeyCode key) => held.Remove(key);
  }
}

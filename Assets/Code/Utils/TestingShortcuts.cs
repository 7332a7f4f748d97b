using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;

namespace Assets.Code.Utils {
  /// <summary>Developer shortcuts (fake ads, short timers), switched on from the debug console.</summary>
  public static class TestingShortcuts {
    /// <summary>
    /// Stored in player prefs, so the toggle persists between runs.
    /// </summary>
    static readonly PrefVal<bool> pref = PrefVal.player.boolean("testing-shortcuts");
    public static bool enabled => pref.value;

    /// <summary>
    /// Adds the toggle every time the console is shown.
    /// </summary>
    public static void init() =>
      DConsole.instance.onShow += dc => dc.registrarFor(nameof(TestingShortcuts)).registerToggle(nameof(enabled), pref);
  }
}

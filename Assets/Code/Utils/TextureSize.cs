/*
 * Keeps a player-pref flag for forcing the fastest quality setting. registerTextureConsole adds a
 * handler that registers a toggle for it each time the debug console is shown.
 */
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;

namespace Code.Utils {
  public static class TextureSize {
    public static readonly PrefVal<bool> devForcedFastestQualitySetting =
      PrefVal.player.boolean("dev-forced-fastest-quality-setting");

    public static void registerTextureConsole() =>
      DConsole.instance.onShow += dc =>
        dc.registrarFor(nameof(TextureSize)).registerToggle(nameof(devForcedFastestQualitySetting), devForcedFastestQualitySetting);
  }
}

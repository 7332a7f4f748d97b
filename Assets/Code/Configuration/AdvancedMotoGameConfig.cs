/*
 * Wraps the parsed advanced settings in a game-specific config object. The static parser reuses
 * AdvancedSettings.parser and maps each parsed result into a new instance, ignoring the first
 * argument the map callback receives.
 */
using com.beltelor.ObroVia.Init;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Logger;

namespace Assets.Code.Configuration {
    public class AdvancedMotoGameConfig : IGameSpecificConfig, IImmediateConfig {
    /// <summary>
    /// Format version constant; no member of this class reads it.
    /// </summary>
    public const uint version = 2;

    public readonly AdvancedSettings advancedSettings;

    public AdvancedMotoGameConfig(
      AdvancedSettings advancedSettings
    ) {
      this.advancedSettings = advancedSettings;
    }

    public override string ToString() =>
      $"{nameof(AdvancedMotoGameConfig)}["
      + $"{nameof(advancedSettings)}: {advancedSettings}"
      + "]";

    public static readonly Config.Parser<AdvancedMotoGameConfig> parser =
      AdvancedSettings.parser
                      .map((_, s) => new AdvancedMotoGameConfig(s));
  }
}

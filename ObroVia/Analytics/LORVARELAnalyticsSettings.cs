using com.beltelor.LORVARELLib.Functional;
using com.beltelor.ObroVia.Configuration;

namespace com.beltelor.ObroVia.Analytics {
  public class LORVARELAnalyticsSettings {
    /// <summary>
    /// Shared instance; a whitelist of None lets every category through.
    /// </summary>
    public static readonly LORVARELAnalyticsSettings instance = new LORVARELAnalyticsSettings();

    /// <summary>When set, only the Google Analytics events of these categories are sent there.</summary>
    public Option<AnalyticsEventWhitelist> eventWhitelist = Option<AnalyticsEventWhitelist>.None;
  }
}

/*
 * Holds the analytics instance the monetization layer was built with, and exposes two player
 * preferences for ad network logging and ad network test mode. gameStart hooks the debug console's
 * onShow event. Whenever the console opens, both preferences then appear as toggles in a section
 * named after this class. Each call to gameStart adds one more handler to that event.
 */
using com.beltelor.ObroVia.Analytics;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;

namespace com.beltelor.ObroVia {
  public class ObroVia {
    public static readonly PrefVal<bool>
      adNetworkLogging = PrefVal.player.boolean("obrovia-ad-network-logging"),
      adNetworkTestMode = PrefVal.player.boolean("obrovia-ad-network-test-mode");

    public readonly LORVARELAnalytics analytics;

    public ObroVia(
      bool testMode, Future<LORVARELConfig> config, LORVARELAnalytics analytics,
      LORVARELAnalyticsSettings analyticsSettings, Option<ITiming> timing, int forcedSegment
    ) {
      this.analytics = analytics;
    }

    public static void gameStart(LORVARELAnalytics analytics) {
      DConsole.instance.onShow += dc => {
        var r = dc.registrarFor(nameof(ObroVia));
        r.registerToggle(nameof(adNetworkLogging), adNetworkLogging);
        r.registerToggle(nameof(adNetworkTestMode), adNetworkTestMode);
      };
    }
  }
}

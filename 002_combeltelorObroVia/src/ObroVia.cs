using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Components.DebugConsole;
using com.beltelor.LORVARELLib.Data;

namespace com.beltelor.ObroVia {
  public class ObroVia {
    public static readonly PrefVal<bool>
      adNetworkLogging = PrefVal.player.boolean("obrovia-ad-network-logging"),
      adNetworkTestMode = PrefVal.player.boolean("obrovia-ad-network-test-mode");

    public static void gameStart(LORVARELAnalytics analytics) {
      DConsole.instance.onShow += dc => {
        var r = dc.registrarFor(nameof(ObroVia));
        r.registerToggle(nameof(adNetworkLogging), adNetworkLogging);
        r.registerToggle(nameof(adNetworkTestMode), adNetworkTestMode);
      };
    }
  }
}

using System.Collections.Immutable;
using com.beltelor.ObroVia.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.ObroVia {
  /// <summary>
  /// Addresses of the game's servers, all on one local port, plus a few globals read by the
  /// screens.
  /// </summary>
  public static class LORVARELSettings {
    /// <summary>The config server: a server on this machine.</summary>
    public static Url configServerUrl = new Url("http://127.0.0.1:8731/");
    /// <summary>The crunchy analytics server: a server on this machine.</summary>
    public static Url crunchyUrl = new Url("http://127.0.0.1:8731/crunchy");
    /// <summary>The sweet pricing server: a server on this machine.</summary>
    public static Url sweetPricingUrl = new Url("http://127.0.0.1:8731/sweet-pricing/");
    /// <summary>The players' feedback server: a server on this machine.</summary>
    public static Url feedbackUrl = new Url("http://127.0.0.1:8731/feedback/create");
    /// <summary>The geocoding server, answering the device's country code: a server on this machine.</summary>
    public static Url geocoderUrl = new Url("http://127.0.0.1:8731/geocode");
    public static string appName = "Kids Racing";
    public static Option<string> currentScreen = Option<string>.None;
    /// <summary>
    /// True only when the screen is taller than wide, so a square screen counts as landscape.
    /// </summary>
    public static bool portrait => Screen.height > Screen.width;

    /// <summary>
    /// Built anew on every read, so it always uses the current configServerUrl. Only the xpromo
    /// urls are optional.
    /// </summary>
    public static ConfigurationUrls configurationUrls => new ConfigurationUrls(
      urls("game-common.json"), urls("game.json"), urls("obrovia.json"), urls("xpromo/xpromo.json").some()
    );

    /// <summary>
    /// One url per file, under configServerUrl, which is read at call time. Server headers are not
    /// checked.
    /// </summary>
    static LORVARELConfigFetcherUrls urls(string file) =>
      new LORVARELConfigFetcherUrls(ImmutableArray.Create(configServerUrl + new Url(file)), checkServerHeaders: false);

    public struct ConfigurationUrls {
      public readonly LORVARELConfigFetcherUrls gameCommon, game, obroVia;
      public readonly Option<LORVARELConfigFetcherUrls> xpromo;

      public ConfigurationUrls(
        LORVARELConfigFetcherUrls gameCommon, LORVARELConfigFetcherUrls game, LORVARELConfigFetcherUrls obroVia,
        Option<LORVARELConfigFetcherUrls> xpromo
      ) {
        this.gameCommon = gameCommon;
        this.game = game;
        this.obroVia = obroVia;
        this.xpromo = xpromo;
      }
    }
  }
}

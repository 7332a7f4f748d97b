/*
 * Builds the framework's typed config from a parsed config tree. The constructor reads each
 * section by its key and turns it into the matching settings object: the ad placements, each with
 * its own waterfall, and one block per ad network. All the getters run inside the constructor, so
 * any error they raise stops construction. The fallback-ads config is handed on to the
 * interstitial settings.
 */
using System;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Utilities;
using com.beltelor.ObroVia.AdNetworks;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;
using com.beltelor.ObroVia.Data;
using KidozSDK;

namespace com.beltelor.ObroVia.Configuration {
  public struct UnityAdsCfg {
    public readonly string gameId, zoneId, incZoneId;

    public UnityAdsCfg(string gameId, string zoneId, string incZoneId) {
      this.gameId = gameId;
      this.zoneId = zoneId;
      this.incZoneId = incZoneId;
    }

    public override string ToString() =>
      $"{nameof(UnityAdsCfg)}[{nameof(gameId)}: {gameId}, {nameof(zoneId)}: {zoneId}, {nameof(incZoneId)}: {incZoneId}]";
  }

  public struct AppLovinCfg {
    public readonly string sdkKey;
    public AppLovinCfg(string sdkKey) { this.sdkKey = sdkKey; }
    public override string ToString() => $"{nameof(AppLovinCfg)}[{nameof(sdkKey)}: {sdkKey}]";
  }

  public struct RevMobCfg {
    public readonly string appId, bannerPlacementId, interstitialPlacementId, rewardedPlacementId;
    public readonly float bannerWidthPercentage, bannerHeightPercentage;

    public RevMobCfg(
      string appId, string bannerPlacementId, string interstitialPlacementId, string rewardedPlacementId,
      float bannerWidthPercentage, float bannerHeightPercentage
    ) {
      this.appId = appId;
      this.bannerPlacementId = bannerPlacementId;
      this.interstitialPlacementId = interstitialPlacementId;
      this.rewardedPlacementId = rewardedPlacementId;
      this.bannerWidthPercentage = bannerWidthPercentage;
      this.bannerHeightPercentage = bannerHeightPercentage;
    }

    public override string ToString() =>
      $"{nameof(RevMobCfg)}[{nameof(appId)}: {appId}, {nameof(bannerPlacementId)}: {bannerPlacementId}, " +
      $"{nameof(interstitialPlacementId)}: {interstitialPlacementId}, {nameof(rewardedPlacementId)}: {rewardedPlacementId}]";
  }

  /// <summary>The framework's config (obrovia.json): links, ad placements and each ad network's settings.</summary>
  public class LORVARELConfig {
    /// <summary>
    /// Sent as the version query parameter when fetchObroViaCfg fetches this config.
    /// </summary>
    public static readonly CfgVer cfgVer = new CfgVer("1");
    public static readonly CfgSubVer cfgSubVersion = new CfgSubVer(0);

    public readonly LinksCfg links;
    public readonly InterstitialsCfg interstitials;
    public readonly RewardedCfg rewarded;
    public readonly BannerCfg banner;
    public readonly OfferwallsCfg offerwalls;

    public readonly AmazonCfg amazon;
    public readonly AppLovinCfg appLovin;
    public readonly EpomCfg epom;
    public readonly InLocoMediaCfg inLocoMedia;
    public readonly InMobiCfg inMobi;
    public readonly InneractiveCfg inneractive;
    public readonly KidozCfg kidoz;
    public readonly LoopMes<LoopMeCfg> loopMe;
    public readonly MediaBrixCfg mediabrix;
    public readonly RevMobCfg revmob;
    public readonly UnityAdsCfg unityAds;
    public readonly YouAPPiCfg youappi;

    public LORVARELConfig(
      IConfig cfg, Option<GeocodeResult> geocoding, Option<FallbackAdsCfg> fallbackAdsCfg, ITiming timing
    ) {
      // One waterfall parser is shared by the interstitial, rewarded and banner sections.
      var waterfall = AdWaterfallConfig.ignoreUnknownNetworksParser;
      links = new LinksCfg(cfg.get("links", Config.configParser));
      // Each section reads the subtree under its key and builds its settings from it. Nested
      // sections, such as the InMobi banner sizes and the Kidoz button, work the same way one
      // level down.
      interstitials = section(cfg, "interstitials", c => new InterstitialsCfg(
        c.getInt("refresh-period"), c.getInt("first-interstitial-delay"), c.getInt("cooldown-between-interstitials"),
        c.get("waterfall", waterfall), fallbackAdsCfg
      ));
      rewarded = section(cfg, "rewarded", c => new RewardedCfg(c.get("waterfall", waterfall)));
      // The banner "type" string must match a member name of BannerCfg.Type; see enumValue.
      banner = section(cfg, "banner", c => new BannerCfg(enumValue<BannerCfg.Type>(c, "type"), c.get("waterfall", waterfall)));
      offerwalls = section(cfg, "offerwalls", c => new OfferwallsCfg(
        c.get("entries", Config.immutableListParser(OfferwallsCfg.OfferwallEntry.parser)), c.getBool("disable-for-no-ads")
      ));

      amazon = section(cfg, "amazon", c => new AmazonCfg(
        c.getString("app-key"), c.get("banner-size", AmazonAdSize_.parser), c.getBool("preload-banners")
      ));
      appLovin = section(cfg, "applovin", c => new AppLovinCfg(c.getString("sdk-key")));
      epom = section(cfg, "epom", c => new EpomCfg(
        c.getString("banner-placement-key"), c.getString("interstitial-placement-key"), c.getString("ad-server-url"),
        c.getInt("banner-refresh-interval"), c.getBool("children-directed"), c.getBool("family-directed")
      ));
      inLocoMedia = section(cfg, "inlocomedia", c => new InLocoMediaCfg(
        c.getString("app-id"), c.getString("app-secret"), c.getBool("preload-banner")
      ));
      // The three InMobi placement ids are read as longs, unlike the string ids of the other
      // networks.
      inMobi = section(cfg, "inmobi", c => new InMobiCfg(
        c.getString("account-id"), c.getLong("banner-placement-id"), c.getLong("interstitial-placement-id"),
        c.getLong("rewarded-placement-id"), c.getInt("banner-refresh-interval"),
        section(c, "top-banner-size", size), section(c, "bottom-banner-size", size), c.getBool("preload-banner")
      ));
      inneractive = section(cfg, "inneractive", c => new InneractiveCfg(
        c.getString("banner-app-id"), c.getString("interstitial-app-id"), c.getInt("banner-refresh-interval"),
        c.optString("keywords"), c.getBool("portrait"), InneractiveInterstitialSkip.parse(c.getString("skip-mode")),
        c.getBool("preload-banner")
      ));
      kidoz = section(cfg, "kidoz", c => new KidozCfg(
        c.getString("publisher-id"), c.getString("security-token"),
        section(c, "sdk-button", b => new KidozCfg.SdkButton(
          enumValue<Kidoz.PANEL_TYPE>(b, "panel-type"), enumValue<Kidoz.HANDLE_POSITION>(b, "handle-position")
        )),
        c.getBool("more-expensive-than-banner") ? OfferwallMoreExpensiveThanBanner.Yes : OfferwallMoreExpensiveThanBanner.No
      ));
      // "loopme" is a list rather than an object; each entry holds three app keys.
      var loopMes = cfg.getList("loopme", Config.configParser.map(c => new LoopMeCfg(
        c.getString("banner-app-key"), c.getString("interstitial-app-key"), c.getString("rewarded-app-key")
      )));
      // Entries 0 to 7 are used, so the list must hold at least eight; any entries after the
      // eighth are not read.
      loopMe = new LoopMes<LoopMeCfg>(loopMes[0], loopMes[1], loopMes[2], loopMes[3], loopMes[4], loopMes[5], loopMes[6], loopMes[7]);
      mediabrix = section(cfg, "mediabrix", c => new MediaBrixCfg(
        c.getString("app-id"), c.getString("interstitial-id"), c.getString("rewarded-id")
      ));
      revmob = section(cfg, "revmob", c => new RevMobCfg(
        c.getString("app-id"), c.getString("banner-placement-id"), c.getString("interstitial-placement-id"),
        c.getString("rewarded-placement-id"), c.getFloat("banner-width-percentage"), c.getFloat("banner-height-percentage")
      ));
      unityAds = section(cfg, "unity-ads", c => new UnityAdsCfg(
        c.getString("game-id"), c.getString("zone-id"), c.getString("inc-zone-id")
      ));
      youappi = section(cfg, "youappi", c => new YouAPPiCfg(c.getString("app-token")));
    }

    /// <summary>
    /// Parses the subtree at key with the plain config parser and passes it to parse, so the keys
    /// parse reads are relative to that subtree.
    /// </summary>
    static A section<A>(IConfig cfg, string key, Fn<IConfig, A> parse) => parse(cfg.get(key, Config.configParser));

    /// <summary>
    /// Reads "width" and "height" as ints from the given subtree.
    /// </summary>
    static Size size(IConfig cfg) => new Size(cfg.getInt("width"), cfg.getInt("height"));

    /// <summary>
    /// Enum.Parse matches names case-sensitively and throws on an unknown name; it also accepts a
    /// numeric string as the underlying value.
    /// </summary>
    static A enumValue<A>(IConfig cfg, string key) => (A) Enum.Parse(typeof(A), cfg.getString(key));
  }
}

/*
 * Defines immutable settings types for ad networks, banners, links and analytics read from
 * configuration, plus the errors reported when applying fetched configuration fails. The ad
 * settings structs only store their constructor arguments and format them for logs. LinksCfg reads
 * its named links once from an IConfig and also offers optional lookups by key. The analytics
 * structs compare by contents rather than by reference. programmerErrorMessage pulls a message out
 * of the two ApplyError subclasses defined here.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.ObroVia.Analytics;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.ObroVia.AdNetworks.waterfall_controller;

namespace com.beltelor.ObroVia.Configuration {
  public struct InLocoMediaCfg {
    public readonly string appId, appSecret;
    public readonly bool preloadBanner;

    public InLocoMediaCfg(string appId, string appSecret, bool preloadBanner) {
      this.appId = appId;
      this.appSecret = appSecret;
      this.preloadBanner = preloadBanner;
    }
    
    public override string ToString() => $"{nameof(InLocoMediaCfg)}[" +
                                         $"{nameof(appId)}: {appId}, " +
                                         $"{nameof(appSecret)}: {appSecret}, " +
                                         $"{nameof(preloadBanner)}: {preloadBanner}]";
  }
  
  public struct YouAPPiCfg {
    public readonly string appToken;
    public YouAPPiCfg(string appToken) { this.appToken = appToken; }
    
    public override string ToString() => $"{nameof(YouAPPiCfg)}[{nameof(appToken)}: {appToken}]";
  }

  public struct BannerCfg {
    public enum Type { Top, Bottom }
    public readonly Type type;
    public readonly AdWaterfallConfig waterfallConfig;

    public BannerCfg(Type type, AdWaterfallConfig waterfallConfig) {
      this.type = type;
      this.waterfallConfig = waterfallConfig;
    }

    public override string ToString() => $"{nameof(BannerCfg)}[{nameof(type)}: {type}, {nameof(waterfallConfig)}: {waterfallConfig}]";
  }

  public class LinksCfg {
    readonly IConfig links;
    public readonly string googlePlus, twitter, facebook, moreGames, rate, web;

    /// <summary>
    /// Reads the six named links once, here, through get. The indexer instead returns an Option for
    /// keys that may be absent.
    /// </summary>
    public LinksCfg(IConfig links) {
      this.links = links;
      googlePlus = get("g+");
      twitter = get("twitter");
      facebook = get("facebook");
      moreGames = get("more-games");
      rate = get("rate");
      web = get("web");
    }

    public string get(string key) => links.getString(key);
    public Option<string> this[string key] => links.optString(key);

    public override string ToString() => $"Links({links})";
  }

  public struct AirPushCfg {
    public readonly int appId;
    public readonly string apiKey;

    public AirPushCfg(int appId, string apiKey) {
      this.appId = appId;
      this.apiKey = apiKey;
    }

    public override string ToString() =>
      $"{nameof(AirPushCfg)}[{nameof(appId)}: {appId}, {nameof(apiKey)}: {apiKey}, ]";
  }

  public struct AerservCfg {
    public readonly string bannerPlacementId, interstitialPlacementId, rewardedPlacementId;
    public readonly bool preloadBanners;

    public AerservCfg(string bannerPlacementId, string interstitialPlacementId, string rewardedPlacementId, bool preloadBanners) {
      this.bannerPlacementId = bannerPlacementId;
      this.interstitialPlacementId = interstitialPlacementId;
      this.rewardedPlacementId = rewardedPlacementId;
      this.preloadBanners = preloadBanners;
    }

    public override string ToString() =>
      $"{nameof(AerservCfg)}[{nameof(bannerPlacementId)}: {bannerPlacementId}, {nameof(interstitialPlacementId)}: {interstitialPlacementId}, {nameof(rewardedPlacementId)}: {rewardedPlacementId}, ]";
  }

  public struct FyberCfg {
    public readonly string appId, securityToken;

    public FyberCfg(string appId, string securityToken) {
      this.appId = appId;
      this.securityToken = securityToken;
    }

    public override string ToString() => 
      $"{nameof(FyberCfg)}[{nameof(appId)}: {appId}, {nameof(securityToken)}: {securityToken}, ]";
  }

  public struct GADimensionData : IEquatable<GADimensionData> {
    public readonly ImmutableArray<GADimension> dimensions;
    
    public GADimensionData(ImmutableArray<GADimension> dimensions) { this.dimensions = dimensions; }
    
    /// <summary>
    /// Equal only when both hold the same dimensions in the same order.
    /// </summary>
    public bool Equals(GADimensionData other) => dimensions.SequenceEqual(other.dimensions);

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is GADimensionData && Equals((GADimensionData) obj);
    }

    /// <summary>
    /// Order-sensitive to match Equals. Each step multiplies by 397 and XORs the next hash, so
    /// element hashes 1, 2 give 399 while 2, 1 give 795. A default array hashes to 0.
    /// </summary>
    public override int GetHashCode() => dimensions.IsDefault ? 0 : dimensions.Aggregate(0, (h, d) => h * 397 ^ d.GetHashCode());

    public static bool operator ==(GADimensionData left, GADimensionData right) => left.Equals(right);
    public static bool operator !=(GADimensionData left, GADimensionData right) => !left.Equals(right);
    public override string ToString() => $"{nameof(GADimensionData)}[{dimensions.mkString(",")}]";

    /// <summary>
    /// Maps each dimension, cast to the GoogleAnalytics dimension interface, to its value.
    /// </summary>
    public System.Collections.Generic.IDictionary<GoogleAnalytics.IDimension, string> values => 
      dimensions.toDict(a => (GoogleAnalytics.IDimension) a, a => a.value);
  }

  public struct AnalyticsEventWhitelist : IEquatable<AnalyticsEventWhitelist> {
    public readonly ImmutableHashSet<string> gaWhitelist;

    public AnalyticsEventWhitelist(ImmutableHashSet<string> gaWhitelist) {
      this.gaWhitelist = gaWhitelist;
    }

    /// <summary>
    /// Equal when both sets hold the same strings, whatever their order.
    /// </summary>
    public bool Equals(AnalyticsEventWhitelist other) => 
      gaWhitelist.SetEquals(other.gaWhitelist);

    public override bool Equals(object obj) {
      if (ReferenceEquals(null, obj)) return false;
      return obj is AnalyticsEventWhitelist && Equals((AnalyticsEventWhitelist) obj);
    }

    /// <summary>
    /// XOR of element hashes ignores order, matching set equality, so {"a","b"} and {"b","a"} hash
    /// alike. A null set hashes to 0.
    /// </summary>
    public override int GetHashCode() => gaWhitelist != null ? gaWhitelist.Aggregate(0, (h, s) => h ^ s.GetHashCode()) : 0;
    public static bool operator ==(AnalyticsEventWhitelist left, AnalyticsEventWhitelist right) => left.Equals(right);
    public static bool operator !=(AnalyticsEventWhitelist left, AnalyticsEventWhitelist right) => !left.Equals(right);
    public override string ToString() =>
      $"{nameof(AnalyticsEventWhitelist)}[{nameof(gaWhitelist)}: {gaWhitelist.asDebugString()}]";
  }

  public struct ReadError {
    public readonly IConfig config;
    public readonly ConfigLookupError error;

    public ReadError(IConfig config, ConfigLookupError error) {
      this.config = config;
      this.error = error;
    }

    public override string ToString() =>
      $"{nameof(ReadError)}[" + 
      $"{nameof(error)}: {error}," + 
      $"{nameof(config)}: {config}]";
  }

  public static class ApplyErrorExts {
    /// <summary>
    /// Gives the full text of an ApplyInitError. Otherwise it gives the parsing error text of a
    /// ConfigApplyError, and other ApplyError types give no message.
    /// </summary>
    public static Option<string> programmerErrorMessage(this ApplyError err) {
      Option<string> msg = F.opt(err as ApplyInitError).map(a => a.ToString());
      return msg || F.opt(err as ConfigApplyError).map(e => e.error.ToString());
    }
  }

  public class ApplyInitError : ApplyError {
    public readonly ConfigFetcher.Urls url;
    public readonly ReadError error;

    public ApplyInitError(ConfigFetcher.Urls url, ReadError error) {
      this.url = url;
      this.error = error;
    }

    /// <summary>
    /// Puts each field on its own line so the nested ReadError stays readable in logs.
    /// </summary>
    public override string ToString() => $"{nameof(ApplyInitError)}[\n" +
                                         $"{nameof(url)}: {url},\n" +
                                         $"{nameof(error)}: {error}\n]";
  }

  public class ConfigApplyError : ApplyError {
    public readonly Config.ParsingError error;
    public readonly ConfigFetcher.Urls urls;

    public ConfigApplyError(Config.ParsingError error, ConfigFetcher.Urls urls) { 
      this.error = error; this.urls = urls;
    }
    /// <summary>
    /// Prints only the parsing error, leaving out the URLs.
    /// </summary>
    public override string ToString() =>
      $"{nameof(ConfigApplyError)}[{error}]";
  }
}

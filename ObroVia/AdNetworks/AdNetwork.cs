/*
 * Enums for ad networks, ad formats, ad events and ad sizes, with text helpers. Network names are
 * the enum member names. The config parser reads a string and looks up the network whose name
 * equals it exactly, so case must match. Format and event strings are the lower-cased member
 * names.
 */
using System;
using System.Linq;
using com.beltelor.LORVARELLib.Configuration;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.ObroVia.AdNetworks {
  public enum AdNetwork : ushort {
    Amazon, AppLovin, Chartboost, Epom, InLocoMedia, InMobi, Inneractive, Kidoz, MediaBrix, RevMob, UnityAds,
    YouAPPi, YouAPPiVideo, LoopMe1, LoopMe2, LoopMe3, LoopMe4, LoopMe5, LoopMe6, LoopMe7, LoopMe8
  }

  public static class AdNetwork_ {
    public static string name(this AdNetwork network) => network.ToString();

    public static readonly Str<AdNetwork> str = new Str.LambdaStr<AdNetwork>(name);

    /// <summary>Parses a network from its name in a config.</summary>
    public static readonly Config.Parser<AdNetwork> cfgParser = Config.stringParser.flatMap(
      s => Enum.GetValues(typeof(AdNetwork)).Cast<AdNetwork>().find(n => n.name() == s)
    );
  }

  public enum AdFormat : byte { Interstitial, Rewarded, Banner }

  public static class AdFormat_ {
    /// <summary>
    /// Lower-cased member name, so Rewarded gives "rewarded".
    /// </summary>
    public static readonly Str<AdFormat> str = new Str.LambdaStr<AdFormat>(f => f.ToString().ToLowerInvariant());
  }

  public enum AdEvent : byte { Shown, Closed, Clicked }

  public static class AdEvent_ {
    /// <summary>
    /// Lower-cased member name, so Clicked gives "clicked".
    /// </summary>
    public static string asStr(this AdEvent evt) => evt.ToString().ToLowerInvariant();
  }

  public enum AmazonAdSize : byte {
    SIZE_320x50, SIZE_300x250, SIZE_600x90, SIZE_728x90, SIZE_1024x50, SIZE_AUTO, SIZE_AUTO_NO_SCALE
  }

  public enum OfferwallMoreExpensiveThanBanner : byte { No, Yes }

  /// <summary>Shows a loaded interstitial, reporting its ad events.</summary>
  public class ShowInterstitialFn {
    /// <summary>
    /// Takes a callback that receives the ad events as they happen.
    /// </summary>
    public readonly Act<Act<AdEvent>> show;
    public ShowInterstitialFn(Act<Act<AdEvent>> show) { this.show = show; }
  }
}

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
}

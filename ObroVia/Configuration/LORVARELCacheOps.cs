/*
 * Two cache helpers for fetched configs, each with a single shared instance. Each gives the
 * serializer to use and the cache file name. The versioned helper puts the version, and any
 * sub-version, into the file name.
 */
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.ObroVia.Configuration {
  /// <summary>Caches a fetched config with its urls and version; the file name carries the version.</summary>
  public class LORVARELConfigsWithURLAndCfgVerCacheOps : LORVARELCacheOpsBase<ConfigJsonWithURLAndCfgVer> {
    public static readonly LORVARELConfigsWithURLAndCfgVerCacheOps instance = new LORVARELConfigsWithURLAndCfgVerCacheOps();
    LORVARELConfigsWithURLAndCfgVerCacheOps() { }

    public override ISerializedRW<ConfigJsonWithURLAndCfgVer> serializedRW => ConfigJsonWithURLAndCfgVer.serializedRW;

    /// <summary>
    /// Version "1" with sub-version 2 gives "1-2.cfg"; with no sub-version it gives "1.cfg".
    /// </summary>
    public string cacheFileNameFor(CfgVer version, Option<CfgSubVer> subVersion) =>
      $"{version.value}{subVersion.fold("", s => $"-{s.value}")}.cfg";
  }

  /// <summary>Caches a fetched config with its urls.</summary>
  public class LORVARELConfigsWithURLOps : LORVARELCacheOpsBase<ConfigJsonWithURL> {
    public static readonly LORVARELConfigsWithURLOps instance = new LORVARELConfigsWithURLOps();
    LORVARELConfigsWithURLOps() { }

    public override ISerializedRW<ConfigJsonWithURL> serializedRW => ConfigJsonWithURL.serializedRW;

    /// <summary>
    /// The name "x" gives "x.cfg".
    /// </summary>
    public string cacheFileNameFor(string name) => $"{name}.cfg";
  }
}

/*
 * Holds the urls a config is fetched from, and whether the server's Content-Type must be JSON.
 */
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;

namespace com.beltelor.ObroVia.Configuration {
  /// <summary>Where a config is fetched from: the urls, tried in order.</summary>
  public struct LORVARELConfigFetcherUrls {
    public readonly ImmutableArray<Url> urls;
    public readonly bool checkServerHeaders;

    public LORVARELConfigFetcherUrls(ImmutableArray<Url> urls, bool checkServerHeaders) {
      this.urls = urls;
      this.checkServerHeaders = checkServerHeaders;
    }

    public override string ToString() => $"{nameof(LORVARELConfigFetcherUrls)}[{urls.mkStringEnum()}, {nameof(checkServerHeaders)}: {checkServerHeaders}]";
  }

  public static class LORVARELConfigFetcherUrlsExts {
    /// <summary>
    /// Gives the same text as ToString.
    /// </summary>
    public static string asDebugString(this LORVARELConfigFetcherUrls urls) => urls.ToString();
  }
}

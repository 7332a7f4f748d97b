// Stand-in for com.beltelor.LORVARELLib.Configuration.ConfigFetcher: the addresses a config was fetched from.
using System;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Configuration {
  public static class ConfigFetcher {
    public struct Urls : IEquatable<Urls> {
      public readonly Uri fetchUrl;
      /// <summary>The fetch address without its query, for reports.</summary>
      public readonly Uri reportUrl;

      public Urls(Uri fetchUrl) {
        this.fetchUrl = fetchUrl;
        reportUrl = new Uri(fetchUrl.GetLeftPart(UriPartial.Path));
      }

      public bool Equals(Urls o) => Equals(fetchUrl, o.fetchUrl);
      public override bool Equals(object o) => o is Urls && Equals((Urls) o);
      public override int GetHashCode() => fetchUrl?.GetHashCode() ?? 0;
      public override string ToString() => $"{nameof(Urls)}[{fetchUrl}]";

      public static readonly ISerializedRW<Urls> serializedRW =
        SerializedRW.str.map(s => new Urls(new Uri(s)).some(), u => u.fetchUrl.ToString());
    }
  }
}

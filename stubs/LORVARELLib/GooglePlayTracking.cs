// Stand-in for com.beltelor.LORVARELLib.GooglePlayTracking: the Play Store install-referrer query of a cross-promotion link.
using System;

namespace com.beltelor.LORVARELLib {
  public static class GooglePlayTracking {
    public static string queryStringPart(string source, string campaign) =>
      "referrer=" + Uri.EscapeDataString($"utm_source={source}&utm_campaign={campaign}");
  }
}

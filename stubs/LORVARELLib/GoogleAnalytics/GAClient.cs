// Stand-in for the maker's Google Analytics client: Google's servers are not reached; the hits are kept in `sent`.
using System.Collections.Generic;

namespace com.beltelor.GoogleAnalytics {
  public static class GAClient {
    public static readonly List<object> sent = new List<object>();

    public static void send(GAEvent hit) => sent.Add(hit);
    public static void send(GAAppView hit) => sent.Add(hit);
    public static void send(GATiming hit) => sent.Add(hit);
  }
}

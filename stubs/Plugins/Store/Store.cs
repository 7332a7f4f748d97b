// Stand-in for the platform's store billing (App Store / Google Play): it answers unpaid, nothing is owned and
// no price is known, unless a test sets `paying`, `owned` or `prices`.
using System.Collections.Generic;

namespace PlatformStore {
  public static class Store {
    public static bool paying;
    public static readonly HashSet<string> owned = new HashSet<string>();
    public static readonly Dictionary<string, string> prices = new Dictionary<string, string>();

    public static bool purchase(string productId) {
      if (paying) owned.Add(productId);
      return paying;
    }

    public static void consume(string productId) => owned.Remove(productId);
  }
}

// Stand-in for the Flurry Analytics SDK: Flurry's servers are not reached; logged events are kept in `logged`.
using System.Collections.Generic;

namespace FlurrySDK {
  public static class Flurry {
    public static readonly List<KeyValuePair<string, IDictionary<string, string>>> logged =
      new List<KeyValuePair<string, IDictionary<string, string>>>();

    public static void logEvent(string name, IDictionary<string, string> parameters) =>
      logged.Add(new KeyValuePair<string, IDictionary<string, string>>(name, parameters));
  }
}

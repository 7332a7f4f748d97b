// Stand-in for com.beltelor.LORVARELLib.Utilities: enum helpers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.beltelor.LORVARELLib.Utilities {
  public static class EnumUtils {
    public static IEnumerable<A> GetValues<A>() => Enum.GetValues(typeof(A)).Cast<A>();
  }
}

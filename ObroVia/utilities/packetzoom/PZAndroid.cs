/*
 * Calls static methods on a Java bridge class through AndroidJavaClass, which is created when this
 * class first initializes.
 */
using UnityEngine;

namespace com.beltelor.ObroVia.utilities.packetzoom {
  public static class PZAndroid {
    static readonly AndroidJavaClass klass = new AndroidJavaClass("com.lorvarel.packetzoom.UnityBridge");

    public static void EnableDebugLogs() => klass.CallStatic("enableDebugLogs");

    public static void Init(string appId, string apiKey) => klass.CallStatic("init", appId, apiKey);
  }
}

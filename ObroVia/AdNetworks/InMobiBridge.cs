/*
 * Wraps the Java class com.lorvarel.inmobi.UnityBridge. Each member forwards to a static method on
 * it: the log level is sent as an integer, and age and gender are converted through toJava. The
 * banner and interstitial constructors also use klass to build their native objects.
 */
using com.beltelor.LORVARELLib.Android;
using com.beltelor.LORVARELLib.Android.Ads;
using com.beltelor.LORVARELLib.Data;
using UnityEngine;

namespace com.beltelor.ObroVia.AdNetworks {
  public static class InMobiBridge {
    public static readonly AndroidJavaClass klass = new AndroidJavaClass("com.lorvarel.inmobi.UnityBridge");
    
    public enum LogLevel { NONE, ERROR, DEBUG }
    
    public static void init(string accountId) {
      klass.CallStatic("init", accountId);
    }

    public static string version {
      get { return klass.CallStatic<string>("getVersion"); }
    }

    public static void setLogLevel(LogLevel level) {
      // The level is sent as its ordinal, so NONE, ERROR and DEBUG arrive as 0, 1 and 2, and the
      // order must match the Java side.
      klass.CallStatic("setLogLevel", (int) level);
    }

    public static void setAge(Age age) {
      klass.CallStatic("setAge", age.toJava());
    }

    public static void setGender(Gender gender) {
      klass.CallStatic("setGender", gender.toJava());
    }
  }
}

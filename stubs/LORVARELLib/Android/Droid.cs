// Stand-in for com.beltelor.LORVARELLib.Android: shortcuts over Unity's Java bridge, the current activity, log levels.
using System;
using com.beltelor.LORVARELLib.Android.Bindings.android.app;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Android {
  public static class Droid {
    public static AndroidJavaObject jo(string className, params object[] args) => new AndroidJavaObject(className, args);
    public static AndroidJavaObject javaObject(string className, params object[] args) => jo(className, args);
    public static AndroidJavaClass jc(string className) => new AndroidJavaClass(className);
    public static AndroidJavaClass javaClass(string className) => jc(className);

    public static AndroidJavaObject csjo(this AndroidJavaClass c, string method, params object[] args) =>
      c.CallStatic<AndroidJavaObject>(method, args);
    public static AndroidJavaObject gsjo(this AndroidJavaClass c, string field) => c.GetStatic<AndroidJavaObject>(field);
    public static AndroidJavaObject cjo(this AndroidJavaObject o, string method, params object[] args) =>
      o.Call<AndroidJavaObject>(method, args);
    public static A c<A>(this AndroidJavaObject o, string method, params object[] args) => o.Call<A>(method, args);
  }

  public static class AndroidActivity {
    public static Activity current => new Activity(Droid.jc("com.unity3d.player.UnityPlayer").gsjo("currentActivity"));

    public static void runOnUI(Action action) => action();
  }

  public enum AndroidLogLevel { VERBOSE = 2, DEBUG = 3, INFO = 4, WARN = 5, ERROR = 6, ASSERT = 7 }

  public static class AndroidLogLevels {
    public static readonly AndroidLogLevel[] levels = (AndroidLogLevel[]) System.Enum.GetValues(typeof(AndroidLogLevel));
  }
}

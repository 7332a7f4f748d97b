// Stand-in for the binding of Android's com.google.firebase.analytics.FirebaseAnalytics: there is no Firebase here; logged events are kept in `logged`.
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics {
  public static class FirebaseAnalytics {
    public static readonly List<Tpl<string, IDictionary<string, OneOf<string, long, double>>>> logged =
      new List<Tpl<string, IDictionary<string, OneOf<string, long, double>>>>();

    public static void logEvent(string name, IDictionary<string, OneOf<string, long, double>> parameters) =>
      logged.Add(F.t(name, parameters));
  }
}

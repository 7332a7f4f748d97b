// Stand-in for com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics: Firebase event parameters.
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Android.Bindings.com.google.firebase.analytics {
  public interface IFirebaseEvent {
    string eventName { get; }
    IDictionary<string, OneOf<string, long, double>> firebaseParams();
  }

  public static class FirebaseEvent {
    /// <summary>Firebase keeps at most this many characters of a parameter's text.</summary>
    const int MAX_VALUE_LENGTH = 100;

    /// <summary>Which part of a too long text to keep.</summary>
    public enum Trim : byte {
      KeepLeftSide, KeepRightSide, Nothing,
      Yes = KeepLeftSide, JustTrim = KeepLeftSide, No = Nothing
    }

    public static IDictionary<string, OneOf<string, long, double>> createEmptyParams() =>
      new Dictionary<string, OneOf<string, long, double>>();

    public static OneOf<string, long, double> param(long value) => new OneOf<string, long, double>(value);
    public static OneOf<string, long, double> param(double value) => new OneOf<string, long, double>(value);

    public static OneOf<string, long, double> firebaseParam(this string value, Trim trim = Trim.KeepLeftSide) {
      if (value.Length > MAX_VALUE_LENGTH) {
        if (trim == Trim.KeepLeftSide) value = value.Substring(0, MAX_VALUE_LENGTH);
        else if (trim == Trim.KeepRightSide) value = value.Substring(value.Length - MAX_VALUE_LENGTH);
      }
      return new OneOf<string, long, double>(value);
    }

    public static OneOf<string, long, double> firebaseParam(this long value) => param(value);
  }
}

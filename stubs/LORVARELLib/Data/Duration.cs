// Stand-in for com.beltelor.LORVARELLib.Data: Duration (milliseconds) and its number extensions.
using System;
using com.beltelor.LORVARELLib.Data.typeclasses;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Data {
  [Serializable]
  public partial struct Duration : IEquatable<Duration>, IComparable<Duration> {
    public static readonly Duration zero = new Duration(0);

    public readonly int millis;

    public Duration(int millis) { this.millis = millis; }
    public Duration(TimeSpan timeSpan) : this((int) timeSpan.TotalMilliseconds) { }

    public static Duration fromSeconds(int seconds) => new Duration(seconds * 1000);
    public static Duration fromSeconds(float seconds) => new Duration((int) Math.Round(seconds * 1000));

    public float seconds => millis / 1000f;
    public TimeSpan toTimeSpan => TimeSpan.FromMilliseconds(millis);

    public static Duration operator +(Duration a, Duration b) => new Duration(a.millis + b.millis);
    public static Duration operator -(Duration a, Duration b) => new Duration(a.millis - b.millis);
    public static DateTime operator +(DateTime a, Duration b) => a.AddMilliseconds(b.millis);
    public static bool operator <(Duration a, Duration b) => a.millis < b.millis;
    public static bool operator >(Duration a, Duration b) => a.millis > b.millis;
    public static bool operator <=(Duration a, Duration b) => a.millis <= b.millis;
    public static bool operator >=(Duration a, Duration b) => a.millis >= b.millis;

    public bool Equals(Duration o) => millis == o.millis;
    public override bool Equals(object o) => o is Duration && Equals((Duration) o);
    public override int GetHashCode() => millis;
    public int CompareTo(Duration o) => millis.CompareTo(o.millis);
    public override string ToString() => $"{seconds}s";

    public static readonly Numeric<Duration> numeric = new Numeric.Lambda<Duration>(
      (a, b) => a + b, (a, b) => a - b, (a, b) => a.millis.CompareTo(b.millis)
    );
    public static readonly Comparable<Duration> comparable = numeric;
    public static readonly ISerializedRW<Duration> serializedRW = SerializedRW.map(SerializedRW.integer, ms => new Duration(ms).some(), d => d.millis);
  }

  public static class DurationExts {
    public static Duration milli(this int v) => new Duration(v);
    public static Duration millis(this int v) => new Duration(v);
    public static Duration seconds(this int v) => Duration.fromSeconds(v);
    public static Duration seconds(this float v) => Duration.fromSeconds(v);
    public static Duration minutes(this int v) => new Duration(v * 60 * 1000);
    public static Duration hour(this int v) => new Duration(v * 60 * 60 * 1000);
    public static Duration hours(this int v) => new Duration(v * 60 * 60 * 1000);
    public static Duration toDuration(this TimeSpan ts) => new Duration(ts);
  }
}

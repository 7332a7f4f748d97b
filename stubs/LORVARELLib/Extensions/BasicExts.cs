// Stand-in for com.beltelor.LORVARELLib.Extensions: extensions on strings, numbers, dates and any value.
using System;
using System.Globalization;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class AnyExts {
    public static A tap<A>(this A a, Act<A> f) { f(a); return a; }
    public static B mapVal<A, B>(this A a, Fn<A, B> f) => f(a);
    public static B @as<B>(this object a) => (B) a;
    public static CastBuilder cast(this object a) => new CastBuilder(a);
  }

  public struct CastBuilder {
    readonly object o;
    public CastBuilder(object o) { this.o = o; }
    public A to<A>() => (A) o;
  }

  public static class StringExts {
    public static bool isEmpty(this string s) => s.Length == 0;
    public static Option<string> nonEmptyOpt(this string s, bool emptyIsNone = true) =>
      s == null || (emptyIsNone && s.Length == 0) ? Option<string>.None : F.some(s);
    public static string ensureDoesNotEndWith(this string s, string suffix) =>
      s.EndsWith(suffix, StringComparison.Ordinal) ? s.Substring(0, s.Length - suffix.Length) : s;
    public static bool StartsWithFast(this string s, string prefix, bool ignoreCase = false) =>
      s.StartsWith(prefix, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
    public static string joinOpt(this string s, string other, string separator) =>
      string.IsNullOrEmpty(other) ? s : s + separator + other;
    public static Either<string, int> parseInt(this string s) {
      int i;
      return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)
        ? new Either<string, int>(i) : new Either<string, int>($"Can't parse '{s}' as int");
    }
  }

  public static class NumberExts {
    public static int toIntClamped(this uint a) => a > int.MaxValue ? int.MaxValue : (int) a;
    public static uint addClamped(this uint a, int b) {
      var r = (long) a + b;
      return r < 0 ? 0 : r > uint.MaxValue ? uint.MaxValue : (uint) r;
    }
    public static int modPositive(this int a, int b) {
      var r = a % b;
      return r < 0 ? r + b : r;
    }
    public static long toLong(this int a) => a;
    public static long toLong(this uint a) => a;
    public static long roundToLong(this double a) => (long) Math.Round(a);
    public static float nextFloat(this Random r, float from, float to) => from + (float) r.NextDouble() * (to - from);
  }

  public static class DateTimeExts {
    public static long secondsFromNow(this DateTime t) => (long) (DateTime.Now - t).TotalSeconds;
  }
}

// Stand-in for com.beltelor.LORVARELLib.Data.typeclasses: Str, Comparable, Numeric.
using System;
using System.Collections.Generic;
using System.Globalization;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Data.typeclasses {
  public interface Str<in A> { string asString(A a); }

  public static class Str {
    public class LambdaStr<A> : Str<A> {
      readonly Fn<A, string> f;
      public LambdaStr(Fn<A, string> f) { this.f = f; }
      public string asString(A a) => f(a);
    }

    public static string s<A>(this A a, Str<A> str) => str.asString(a);
    public static string s(this bool a) => a ? "true" : "false";
    public static string s(this int a) => a.ToString(CultureInfo.InvariantCulture);
    public static string s(this long a) => a.ToString(CultureInfo.InvariantCulture);
    public static string s(this Url a) => a.url;
    public static string s(this Age a) => a.value.ToString(CultureInfo.InvariantCulture);
    public static string s(this Duration a) => a.ToString();
  }

  public interface Comparable<in A> { int compare(A a1, A a2); }

  public interface Numeric<A> : Comparable<A> {
    A add(A a1, A a2);
    A subtract(A a1, A a2);
  }

  public static class Numeric {
    internal class Lambda<A> : Numeric<A> {
      readonly Fn<A, A, A> _add, _subtract;
      readonly Fn<A, A, int> _compare;
      public Lambda(Fn<A, A, A> add, Fn<A, A, A> subtract, Fn<A, A, int> compare) {
        _add = add; _subtract = subtract; _compare = compare;
      }
      public A add(A a1, A a2) => _add(a1, a2);
      public A subtract(A a1, A a2) => _subtract(a1, a2);
      public int compare(A a1, A a2) => _compare(a1, a2);
    }

    public static readonly Numeric<uint> uInteger = new Lambda<uint>((a, b) => a + b, (a, b) => a - b, (a, b) => a.CompareTo(b));
  }

  public static class ComparableExts {
    public static A max<A>(this A a, A b, Comparable<A> cmp) => cmp.compare(a, b) >= 0 ? a : b;
    public static Option<A> max<A>(this IEnumerable<A> e, Comparable<A> cmp) {
      var res = Option<A>.None;
      foreach (var a in e) res = res.isSome && cmp.compare(res.__unsafeGetValue, a) >= 0 ? res : F.some(a);
      return res;
    }
  }
}

// Stand-in for com.beltelor.LORVARELLib.Extensions: extensions on arrays, lists, dictionaries and enumerables.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Extensions {
  public static class CollectionExts {
    public static Option<A> get<A>(this IList<A> list, int idx) =>
      idx >= 0 && idx < list.Count ? F.some(list[idx]) : Option<A>.None;
    public static Option<A> get<A>(this ImmutableArray<A> arr, int idx) =>
      idx >= 0 && idx < arr.Length ? F.some(arr[idx]) : Option<A>.None;
    public static Option<V> get<K, V>(this IDictionary<K, V> dict, K key) {
      V v;
      return dict.TryGetValue(key, out v) ? F.some(v) : Option<V>.None;
    }

    public static V getOrUpdate<K, V>(this IDictionary<K, V> dict, K key, Fn<V> create) {
      V v;
      if (dict.TryGetValue(key, out v)) return v;
      v = create();
      dict.Add(key, v);
      return v;
    }

    public static IDictionary<K, V> addAnd<K, V>(this IDictionary<K, V> dict, K key, V value) { dict.Add(key, value); return dict; }
    public static Dictionary<K, V> addAnd<K, V>(this Dictionary<K, V> dict, K key, V value) { dict.Add(key, value); return dict; }
    public static IDictionary<K, V> addOptAnd<K, V>(this IDictionary<K, V> dict, K key, Option<V> value) {
      foreach (var v in value) dict.Add(key, v);
      return dict;
    }
    public static Dictionary<K, V> addOptAnd<K, V>(this Dictionary<K, V> dict, K key, Option<V> value) {
      foreach (var v in value) dict.Add(key, v);
      return dict;
    }

    public static Dictionary<K, V> toDict<A, K, V>(this IEnumerable<A> e, Fn<A, K> key, Fn<A, V> value) {
      var d = new Dictionary<K, V>();
      foreach (var a in e) d.Add(key(a), value(a));
      return d;
    }

    public static bool isEmpty<A>(this ICollection<A> c) => c.Count == 0;
    public static bool nonEmpty<A>(this IEnumerable<A> e) => e.Any();

    public static Option<A> random<A>(this IList<A> list) =>
      list.Count == 0 ? Option<A>.None : F.some(list[UnityEngine.Random.Range(0, list.Count)]);

    public static Option<A> randomElementByWeight<A>(this IEnumerable<A> e, Fn<A, float> weight) {
      var list = e.ToList();
      var total = list.Sum(a => weight(a));
      if (list.Count == 0 || total <= 0) return Option<A>.None;
      var roll = UnityEngine.Random.Range(0f, total);
      foreach (var a in list) {
        roll -= weight(a);
        if (roll <= 0) return F.some(a);
      }
      return F.some(list[list.Count - 1]);
    }

    public static Option<A> find<A>(this IEnumerable<A> e, Fn<A, bool> predicate) {
      foreach (var a in e) if (predicate(a)) return F.some(a);
      return Option<A>.None;
    }

    public static Option<int> indexWhere<A>(this IList<A> list, Fn<A, bool> predicate) {
      for (var i = 0; i < list.Count; i++) if (predicate(list[i])) return F.some(i);
      return Option<int>.None;
    }

    public static Option<B> collectFirst<A, B>(this IEnumerable<A> e, Fn<A, Option<B>> f) {
      foreach (var a in e) {
        var b = f(a);
        if (b.isSome) return b;
      }
      return Option<B>.None;
    }

    public static B[] map<A, B>(this A[] arr, Fn<A, B> f) {
      var res = new B[arr.Length];
      for (var i = 0; i < arr.Length; i++) res[i] = f(arr[i]);
      return res;
    }

    public static ImmutableArray<B> map<A, B>(this ImmutableArray<A> arr, Fn<A, B> f) {
      var b = ImmutableArray.CreateBuilder<B>(arr.Length);
      foreach (var a in arr) b.Add(f(a));
      return b.MoveToImmutable();
    }

    public static ImmutableArray<A> filter<A>(this ImmutableArray<A> arr, Fn<A, bool> p) => arr.Where(a => p(a)).ToImmutableArray();
    public static ImmutableArray<A> createByMove<A>(this A[] arr) => ImmutableArray.Create(arr);

    public static void removeAt<A>(this A[] arr, int idx, A fillLast) {
      Array.Copy(arr, idx + 1, arr, idx, arr.Length - idx - 1);
      arr[arr.Length - 1] = fillLast;
    }

    public static IEnumerable<A> Concat<A>(this IEnumerable<A> e, A a) => e.Concat(new[] { a });
    public static IEnumerable<A> Concat2<A>(this IEnumerable<A> e, IEnumerable<A> other) => Enumerable.Concat(e, other);
    public static IEnumerable<A> flatten<A>(this IEnumerable<IEnumerable<A>> e) => e.SelectMany(a => a);
    public static ImmutableList<A> toImmutableList<A>(this IEnumerable<A> e) => e.ToImmutableList();

    public static string mkString<A>(this IEnumerable<A> e, string separator, string start = null, string end = null) =>
      $"{start}{string.Join(separator, e)}{end}";
    public static string mkStringEnum<A>(this IEnumerable<A> e, string separator = ", ", string start = "[", string end = "]") =>
      e.mkString(separator, start, end);

    public static string asDebugString<A>(this IEnumerable<A> e) => e.mkStringEnum();
    public static string asDebugString<K, V>(this IDictionary<K, V> d) => d.Select(kv => $"{kv.Key}: {kv.Value}").mkString(", ", "{", "}");
  }
}

// Stand-in for com.beltelor.LORVARELLib.Functional: F helpers, Unit, Try, LazyVal, These, OneOf.
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Concurrent;

namespace com.beltelor.LORVARELLib.Functional {
  public struct Unit : IEquatable<Unit> {
    public static readonly Unit instance = new Unit();
    public bool Equals(Unit o) => true;
    public override bool Equals(object o) => o is Unit;
    public override int GetHashCode() => 0;
    public override string ToString() => "()";
  }

  public static class F {
    public static readonly Unit unit = Unit.instance;
    public static Option<A> some<A>(A a) => new Option<A>(a);
    public static Option<A> none<A>() => Option<A>.None;
    public static Option<A> opt<A>(A a) where A : class => isNull(a) ? Option<A>.None : new Option<A>(a);
    public static Tpl<A, B> t<A, B>(A a, B b) => new Tpl<A, B>(a, b);
    public static Tpl<A, B, C> t<A, B, C>(A a, B b, C c) => new Tpl<A, B, C>(a, b, c);
    public static Tpl<A, B, C, D> t<A, B, C, D>(A a, B b, C c, D d) => new Tpl<A, B, C, D>(a, b, c, d);
    public static KeyValuePair<K, V> kv<K, V>(K k, V v) => new KeyValuePair<K, V>(k, v);
    public static Dictionary<K, V> dict<K, V>(params Tpl<K, V>[] kvs) {
      var d = new Dictionary<K, V>();
      foreach (var kv in kvs) d.Add(kv._1, kv._2);
      return d;
    }
    public static LazyVal<A> lazy<A>(Fn<A> f) => new LazyVal<A>(f);
    public static Either<L, R> left<L, R>(L l) => new Either<L, R>(l);
    public static These<A, B> these<A, B>(A a, B b) => new These<A, B>(a, b);
    public static These<A, B> thiz<A, B>(A a) => new These<A, B>(a);
    public static A throws<A>(Exception e) { throw e; }
    public static A matchErr<A>(string paramName, string paramValue) {
      throw new ArgumentOutOfRangeException(paramName, paramValue, $"Unknown {paramName} value: '{paramValue}'");
    }
    public static Try<Unit> doTry(Action a) {
      try { a(); return new Try<Unit>(Unit.instance); }
      catch (Exception e) { return new Try<Unit>(e); }
    }

    internal static bool isNull(object o) => o == null || (o is UnityEngine.Object && (UnityEngine.Object) o == null);
  }

  public struct Try<A> {
    readonly A value;
    readonly Exception ex;
    public Try(A value) { this.value = value; ex = null; }
    public Try(Exception ex) { value = default(A); this.ex = ex; }

    bool isSuccess => ex == null;
    public Option<Exception> exception => isSuccess ? Option<Exception>.None : F.some(ex);
    public Either<Exception, A> toEither => isSuccess ? new Either<Exception, A>(value) : new Either<Exception, A>(ex);
    public void voidFold(Act<A> onValue, Act<Exception> onException) { if (isSuccess) onValue(value); else onException(ex); }
    public override string ToString() => isSuccess ? $"Success({value})" : $"Error({ex})";
  }

  public class LazyVal<A> {
    Fn<A> f;
    A value;
    Promise<A> promise;
    Future<A> future;
    public bool initialized { get; private set; }
    public LazyVal(Fn<A> f) { this.f = f; }
    public A get { get {
      if (!initialized) {
        value = f();
        initialized = true;
        f = null;
        promise?.complete(value);
      }
      return value;
    } }
    public A getM() => get;
    public Future<A> asFuture() {
      if (initialized) return Future<A>.successful(value);
      return future ?? (future = Future<A>.async(out promise));
    }
  }

  public struct These<A, B> {
    readonly A a;
    readonly Option<B> b;
    public These(A a) { this.a = a; b = Option<B>.None; }
    public These(A a, B b) { this.a = a; this.b = F.some(b); }
    public Tpl<A, Option<B>> asTuple() => F.t(a, b);
  }

  public struct ThisBuilder<A> {
    readonly A a;
    public ThisBuilder(A a) { this.a = a; }
    public These<A, B> t<B>() => new These<A, B>(a);
    public These<A, A> t() => new These<A, A>(a);
  }

  public struct OneOf<A, B, C> {
    readonly byte which;
    readonly A a;
    readonly B b;
    readonly C c;
    public OneOf(A a) { which = 0; this.a = a; b = default(B); c = default(C); }
    public OneOf(B b) { which = 1; a = default(A); this.b = b; c = default(C); }
    public OneOf(C c) { which = 2; a = default(A); b = default(B); this.c = c; }
    public R fold<R>(Fn<A, R> onA, Fn<B, R> onB, Fn<C, R> onC) => which == 0 ? onA(a) : which == 1 ? onB(b) : onC(c);
    public override string ToString() => fold(x => $"OneOf({x})", x => $"OneOf({x})", x => $"OneOf({x})");
  }

  public static class FunctionalExts {
    public static Option<A> some<A>(this A a) => new Option<A>(a);
    public static Option<A> opt<A>(this A a) where A : class => F.opt(a);
    public static Option<A> opt<A>(this bool cond, A a) => cond ? new Option<A>(a) : Option<A>.None;
    public static ThisBuilder<A> thiz<A>(this A a) => new ThisBuilder<A>(a);
    public static void forSideEffects<A>(this A a) { }
  }
}

// Stand-in for com.beltelor.LORVARELLib.Functional: Option<A>.
using System;
using System.Collections;
using System.Collections.Generic;

namespace com.beltelor.LORVARELLib.Functional {
  public sealed class None {
    public static readonly None _ = new None();
    None() { }
  }

  public struct Option<A> : IEquatable<Option<A>>, IEnumerable<A> {
    public static readonly Option<A> None = new Option<A>();

    readonly A value;
    public readonly bool isSome;

    public Option(A value) { this.value = value; isSome = true; }

    public bool isNone => !isSome;
    public A get { get { if (isSome) return value; throw new InvalidOperationException($"#get on None: Option<{typeof(A)}>"); } }
    public A __unsafeGetValue => value;
    public Option<A> none => None;

    public A getOrElse(A a) => isSome ? value : a;
    public A getOrElse(Func<A> a) => isSome ? value : a();
    public A getOrNull() => isSome ? value : default(A);
    public A getOrThrow(string message) { if (isSome) return value; throw new InvalidOperationException(message); }
    public Option<A> orElse(Option<A> o) => isSome ? this : o;

    public Option<B> map<B>(Fn<A, B> f) => isSome ? new Option<B>(f(value)) : Option<B>.None;
    public Option<B> flatMap<B>(Fn<A, Option<B>> f) => isSome ? f(value) : Option<B>.None;
    public Option<A> filter(Fn<A, bool> p) => isSome && p(value) ? this : None;
    public bool exists(Fn<A, bool> p) => isSome && p(value);
    public bool exists(A a) => isSome && EqualityComparer<A>.Default.Equals(value, a);
    public B fold<B>(B ifNone, Fn<A, B> ifSome) => isSome ? ifSome(value) : ifNone;
    public B fold<B>(Func<B> ifNone, Fn<A, B> ifSome) => isSome ? ifSome(value) : ifNone();
    public void voidFold(Action ifNone, Act<A> ifSome) { if (isSome) ifSome(value); else ifNone(); }
    public void each(Act<A> f) { if (isSome) f(value); }
    public void voreach(Act<A> f) { if (isSome) f(value); }
    public Option<A> tap(Act<A> f) { if (isSome) f(value); return this; }
    public Option<Tpl<A, B>> zip<B>(Option<B> o) => isSome && o.isSome ? F.some(F.t(value, o.value)) : Option<Tpl<A, B>>.None;
    public Either<L, A> toRight<L>(L left) => isSome ? Either<L, A>.Right(value) : Either<L, A>.Left(left);
    public Either<L, A> toRight<L>(Fn<L> left) => isSome ? Either<L, A>.Right(value) : Either<L, A>.Left(left());
    public IEnumerable<A> asEnum() { if (isSome) yield return value; }

    public Option<C> SelectMany<B, C>(Func<A, Option<B>> f, Func<A, B, C> g) {
      if (isNone) return Option<C>.None;
      var b = f(value);
      return b.isSome ? new Option<C>(g(value, b.value)) : Option<C>.None;
    }

    public IEnumerator<A> GetEnumerator() { if (isSome) yield return value; }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public static implicit operator Option<A>(None _) => None;
    public static Option<A> operator |(Option<A> a, Option<A> b) => a.isSome ? a : b;
    public static bool operator true(Option<A> a) => a.isSome;
    public static bool operator false(Option<A> a) => a.isNone;
    public bool Equals(Option<A> o) => isSome == o.isSome && (!isSome || EqualityComparer<A>.Default.Equals(value, o.value));
    public override bool Equals(object o) => o is Option<A> && Equals((Option<A>) o);
    public override int GetHashCode() => isSome ? EqualityComparer<A>.Default.GetHashCode(value) + 1 : 0;
    public override string ToString() => isSome ? $"Some({value})" : "None";
  }

  public static class Option {
    public static Option<A> flatten<A>(this Option<Option<A>> o) => o.isSome ? o.__unsafeGetValue : Option<A>.None;
  }
}

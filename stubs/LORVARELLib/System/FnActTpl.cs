// Stand-in for com.beltelor.LORVARELLib: Fn/Act delegates and Tpl tuples (the maker declares them in namespace System).
using System.Collections.Generic;

namespace System {
  public delegate R Fn<out R>();
  public delegate R Fn<in A, out R>(A a);
  public delegate R Fn<in A, in B, out R>(A a, B b);
  public delegate R Fn<in A, in B, in C, out R>(A a, B b, C c);
  public delegate void Act<in A>(A a);
  public delegate void Act<in A, in B>(A a, B b);
  public delegate void Act<in A, in B, in C>(A a, B b, C c);

  public class Tpl<P1, P2> : IEquatable<Tpl<P1, P2>> {
    public readonly P1 _1;
    public readonly P2 _2;
    public Tpl(P1 _1, P2 _2) { this._1 = _1; this._2 = _2; }
    public void Deconstruct(out P1 p1, out P2 p2) { p1 = _1; p2 = _2; }
    public void ua(Act<P1, P2> f) => f(_1, _2);
    public R ua<R>(Fn<P1, P2, R> f) => f(_1, _2);
    public Tpl<P1, P2, P3> add<P3>(P3 p3) => new Tpl<P1, P2, P3>(_1, _2, p3);
    public bool Equals(Tpl<P1, P2> o) =>
      !ReferenceEquals(o, null) && EqualityComparer<P1>.Default.Equals(_1, o._1) && EqualityComparer<P2>.Default.Equals(_2, o._2);
    public override bool Equals(object o) => Equals(o as Tpl<P1, P2>);
    public override int GetHashCode() => EqualityComparer<P1>.Default.GetHashCode(_1) * 31 + EqualityComparer<P2>.Default.GetHashCode(_2);
    public override string ToString() => $"({_1},{_2})";
  }

  public class Tpl<P1, P2, P3> : IEquatable<Tpl<P1, P2, P3>> {
    public readonly P1 _1;
    public readonly P2 _2;
    public readonly P3 _3;
    public Tpl(P1 _1, P2 _2, P3 _3) { this._1 = _1; this._2 = _2; this._3 = _3; }
    public void Deconstruct(out P1 p1, out P2 p2, out P3 p3) { p1 = _1; p2 = _2; p3 = _3; }
    public void ua(Act<P1, P2, P3> f) => f(_1, _2, _3);
    public bool Equals(Tpl<P1, P2, P3> o) =>
      !ReferenceEquals(o, null) && EqualityComparer<P1>.Default.Equals(_1, o._1) && EqualityComparer<P2>.Default.Equals(_2, o._2)
      && EqualityComparer<P3>.Default.Equals(_3, o._3);
    public override bool Equals(object o) => Equals(o as Tpl<P1, P2, P3>);
    public override int GetHashCode() =>
      (EqualityComparer<P1>.Default.GetHashCode(_1) * 31 + EqualityComparer<P2>.Default.GetHashCode(_2)) * 31
      + EqualityComparer<P3>.Default.GetHashCode(_3);
    public override string ToString() => $"({_1},{_2},{_3})";
  }

  public class Tpl<P1, P2, P3, P4> : IEquatable<Tpl<P1, P2, P3, P4>> {
    public readonly P1 _1;
    public readonly P2 _2;
    public readonly P3 _3;
    public readonly P4 _4;
    public Tpl(P1 _1, P2 _2, P3 _3, P4 _4) { this._1 = _1; this._2 = _2; this._3 = _3; this._4 = _4; }
    public bool Equals(Tpl<P1, P2, P3, P4> o) =>
      !ReferenceEquals(o, null) && EqualityComparer<P1>.Default.Equals(_1, o._1) && EqualityComparer<P2>.Default.Equals(_2, o._2)
      && EqualityComparer<P3>.Default.Equals(_3, o._3) && EqualityComparer<P4>.Default.Equals(_4, o._4);
    public override bool Equals(object o) => Equals(o as Tpl<P1, P2, P3, P4>);
    public override int GetHashCode() =>
      ((EqualityComparer<P1>.Default.GetHashCode(_1) * 31 + EqualityComparer<P2>.Default.GetHashCode(_2)) * 31
      + EqualityComparer<P3>.Default.GetHashCode(_3)) * 31 + EqualityComparer<P4>.Default.GetHashCode(_4);
    public override string ToString() => $"({_1},{_2},{_3},{_4})";
  }
}

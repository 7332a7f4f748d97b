// Stand-in for com.beltelor.LORVARELLib.Reactive: reactive values (IRxVal, IRxRef) and their operators.
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Reactive {
  public interface IRxVal<out A> : IObservable<A> {
    A value { get; }
  }

  public interface IRxRef<A> : IRxVal<A>, Ref<A> {
    new A value { get; set; }
    IRxVal<A> asVal { get; }
  }

  public class RxRef<A> : Observable<A>, IRxRef<A> {
    A _value;
    public RxRef(A value) { _value = value; }
    public A value {
      get { return _value; }
      set {
        if (EqualityComparer<A>.Default.Equals(_value, value)) return;
        _value = value;
        submit(value, () => !EqualityComparer<A>.Default.Equals(_value, value));
      }
    }
    public IRxVal<A> asVal => this;
    public override ISubscription subscribe(IObserver<A> observer) {
      var sub = base.subscribe(observer);
      observer.push(_value);
      return sub;
    }
    public override string ToString() => $"RxRef({_value})";
  }

  public static class RxRef {
    public static IRxRef<A> a<A>(A value) => new RxRef<A>(value);
  }

  public class RxVal<A> : Observable<A>, IRxVal<A> {
    readonly Fn<A> compute;
    readonly Fn<Action, ISubscription> watchSources;
    ISubscription sourcesSub;
    int subscribers;
    A last;

    public RxVal(Fn<A> compute, Fn<Action, ISubscription> watchSources) {
      this.compute = compute;
      this.watchSources = watchSources;
    }

    public A value => sourcesSub != null ? last : compute();

    public override ISubscription subscribe(IObserver<A> observer) {
      var sub = base.subscribe(observer);
      subscribers++;
      if (sourcesSub == null) {
        last = compute();
        sourcesSub = watchSources(() => {
          var v = compute();
          if (EqualityComparer<A>.Default.Equals(v, last)) return;
          last = v;
          submit(v, () => !EqualityComparer<A>.Default.Equals(last, v));
        });
      }
      observer.push(last);
      return new Subscription(() => {
        sub.unsubscribe();
        if (--subscribers == 0 && sourcesSub != null) { var s = sourcesSub; sourcesSub = null; s.unsubscribe(); }
      });
    }
    public override string ToString() => $"RxVal({value})";
  }

  public static class RxVal {
    public static IRxVal<A> cached<A>(A value) => new RxVal<A>(() => value, _ => Subscription.empty);

    internal static Fn<B> memo<A, B>(Fn<A> input, Fn<A, B> f) {
      var has = false;
      var lastIn = default(A);
      var lastOut = default(B);
      return () => {
        var i = input();
        if (!has || !EqualityComparer<A>.Default.Equals(i, lastIn)) { lastOut = f(i); lastIn = i; has = true; }
        return lastOut;
      };
    }

    internal static Fn<Action, ISubscription> watch(params IObservable<object>[] sources) =>
      cb => sources.Select(s => s.subscribe(_ => cb())).ToList().asSubscription();

    internal static IObservable<object> obj<A>(IObservable<A> o) => o.map(a => (object) a);

    public static IRxVal<B> map<A, B>(this IRxVal<A> src, Fn<A, B> f) =>
      new RxVal<B>(memo(() => src.value, f), watch(obj(src)));

    public static IRxVal<B> flatMap<A, B>(this IRxVal<A> src, Fn<A, IRxVal<B>> f) {
      var inner = memo(() => src.value, f);
      return new RxVal<B>(() => inner().value, cb => {
        f(src.value);
        ISubscription innerSub = null;
        var outer = src.subscribe(_ => {
          innerSub?.unsubscribe();
          innerSub = inner().subscribe(__ => cb());
        });
        return new Subscription(() => { outer.unsubscribe(); innerSub?.unsubscribe(); });
      });
    }

    public static IObservable<B> flatMap<A, B>(this IRxVal<A> src, Fn<A, IObservable<B>> f) =>
      new Observable<B>(obs => {
        ISubscription innerSub = null;
        var outer = src.subscribe(a => {
          innerSub?.unsubscribe();
          innerSub = f(a).subscribe(obs);
        });
        return new Subscription(() => { outer.unsubscribe(); innerSub?.unsubscribe(); });
      });

    public static IRxVal<Option<B>> optFlatMap<A, B>(this IRxVal<Option<A>> src, Fn<A, IRxVal<B>> f) =>
      src.flatMap(opt => opt.fold(() => cached(Option<B>.None), a => f(a).map(F.some)));

    public static IRxVal<Option<B>> optFlatMap<A, B>(this IRxVal<Option<A>> src, Fn<A, IRxVal<Option<B>>> f) =>
      src.flatMap(opt => opt.fold(() => cached(Option<B>.None), f));

    public static IRxVal<Option<A>> extract<A>(this Option<IRxVal<A>> opt) =>
      opt.fold(() => cached(Option<A>.None), rx => rx.map(F.some));

    public static IRxVal<bool> anyOf(IEnumerable<IRxVal<bool>> vals, bool searchFor = true) {
      var list = vals.ToArray();
      return new RxVal<bool>(
        () => list.Any(v => v.value == searchFor) == searchFor,
        watch(list.Select(obj).ToArray())
      );
    }

    public static IObservable<Tpl<A, A>> changes<A>(this IRxVal<A> src) =>
      src.changesOpt().collect(t => t._1.map(prev => F.t(prev, t._2)));

    public static IObservable<Tpl<Option<A>, A>> changesOpt<A>(this IRxVal<A> src) =>
      new Observable<Tpl<Option<A>, A>>(obs => {
        var prev = Option<A>.None;
        return src.subscribe(a => {
          var p = prev;
          prev = F.some(a);
          obs.push(F.t(p, a));
        });
      });
  }

  public static class RxValOps {
    public static IRxVal<Tpl<A, B>> zip<A, B>(this IRxVal<A> a, IRxVal<B> b) =>
      new RxVal<Tpl<A, B>>(() => F.t(a.value, b.value), RxVal.watch(RxVal.obj(a), RxVal.obj(b)));
    public static IRxVal<Tpl<A, B, C>> zip<A, B, C>(this IRxVal<A> a, IRxVal<B> b, IRxVal<C> c) =>
      new RxVal<Tpl<A, B, C>>(
        () => F.t(a.value, b.value, c.value),
        RxVal.watch(RxVal.obj(a), RxVal.obj(b), RxVal.obj(c))
      );
  }
}

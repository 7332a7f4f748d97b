// Stand-in for com.beltelor.LORVARELLib.Reactive: the maker's push-based observables, subscriptions, subjects and their operators.
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Reactive {
  public interface IObserver<in A> { void push(A a); }

  class Observer<A> : IObserver<A> {
    readonly Act<A> f;
    public Observer(Act<A> f) { this.f = f; }
    public void push(A a) => f(a);
  }

  public interface ISubscription : IDisposable {
    bool isSubscribed { get; }
    bool unsubscribe();
  }

  public class Subscription : ISubscription {
    public static readonly ISubscription empty = new Subscription(() => { });
    Action onUnsubscribe;
    public Subscription(Action onUnsubscribe) { this.onUnsubscribe = onUnsubscribe; }
    public bool isSubscribed => onUnsubscribe != null;
    public bool unsubscribe() {
      var a = onUnsubscribe;
      if (a == null) return false;
      onUnsubscribe = null;
      a();
      return true;
    }
    public void Dispose() => unsubscribe();
  }

  public static class SubscriptionExts {
    public static ISubscription join(this ISubscription a, params ISubscription[] others) =>
      new Subscription(() => { a.unsubscribe(); foreach (var o in others) o.unsubscribe(); });
    public static ISubscription asSubscription(this IEnumerable<ISubscription> subs) {
      var list = subs.ToList();
      return new Subscription(() => { foreach (var s in list) s.unsubscribe(); });
    }
  }

  public interface IObservable<out A> {
    ISubscription subscribe(IObserver<A> observer);
    ISubscription subscribe(Act<A> onEvent);
    ISubscription subscribe(Act<A, ISubscription> onEvent);
  }

  public class Observable<A> : IObservable<A> {
    public static readonly Observable<A> empty = new Observable<A>();

    readonly List<Tpl<IObserver<A>, Subscription>> observers = new List<Tpl<IObserver<A>, Subscription>>();
    readonly Fn<IObserver<A>, ISubscription> connect;

    public Observable() { }
    internal Observable(Fn<IObserver<A>, ISubscription> connect) { this.connect = connect; }

    public virtual ISubscription subscribe(IObserver<A> observer) {
      if (connect != null) return connect(observer);
      Tpl<IObserver<A>, Subscription> entry = null;
      var sub = new Subscription(() => observers.Remove(entry));
      entry = F.t(observer, sub);
      observers.Add(entry);
      return sub;
    }

    public ISubscription subscribe(Act<A> onEvent) => subscribe(new Observer<A>(onEvent));
    public ISubscription subscribe(Act<A, ISubscription> onEvent) {
      ISubscription sub = null;
      var pending = new List<A>();
      sub = subscribe(new Observer<A>(a => { if (sub == null) pending.Add(a); else if (sub.isSubscribed) onEvent(a, sub); }));
      foreach (var a in pending) if (sub.isSubscribed) onEvent(a, sub);
      return sub;
    }

    protected void submit(A a, Fn<bool> outdated = null) {
      foreach (var o in observers.ToArray()) {
        if (outdated != null && outdated()) return;
        if (o._2.isSubscribed) o._1.push(a);
      }
    }
  }

  public interface ISubject<A> : IObservable<A>, IObserver<A> { }

  public class Subject<A> : Observable<A>, ISubject<A> {
    public void push(A a) => submit(a);
  }

  public class ReplaySubject<A> : Observable<A>, ISubject<A> {
    readonly List<A> events = new List<A>();
    public void push(A a) { events.Add(a); submit(a); }
    public override ISubscription subscribe(IObserver<A> observer) {
      var sub = base.subscribe(observer);
      foreach (var e in events.ToArray()) if (sub.isSubscribed) observer.push(e);
      return sub;
    }
  }

  public static class ObservableOps {
    public static ISubscription subscribeForOneEvent<A>(this IObservable<A> o, Act<A> f) =>
      o.subscribe((a, sub) => { sub.unsubscribe(); f(a); });

    public static IObservable<B> map<A, B>(this IObservable<A> o, Fn<A, B> f) =>
      new Observable<B>(obs => o.subscribe(a => obs.push(f(a))));
    public static IObservable<A> filter<A>(this IObservable<A> o, Fn<A, bool> p) =>
      new Observable<A>(obs => o.subscribe(a => { if (p(a)) obs.push(a); }));
    public static IObservable<B> collect<A, B>(this IObservable<A> o, Fn<A, Option<B>> f) =>
      new Observable<B>(obs => o.subscribe(a => { foreach (var b in f(a)) obs.push(b); }));
    public static IObservable<A> changedValues<A>(this IObservable<A> o) =>
      new Observable<A>(obs => {
        var last = Option<A>.None;
        return o.subscribe(a => {
          if (last.exists(a)) return;
          last = F.some(a);
          obs.push(a);
        });
      });

    public static IObservable<A> join<A>(this IObservable<A> a, IObservable<A> b) => joinAll(new[] { a, b });
    public static IObservable<A> joinAll<A>(this IEnumerable<IObservable<A>> os) {
      var list = os.ToList();
      return new Observable<A>(obs => list.Select(o => o.subscribe(obs)).ToList().asSubscription());
    }

    public static IObservable<A> onceEvery<A>(this IObservable<A> o, Duration d, TimeScale timeScale = TimeScale.Unity) =>
      new Observable<A>(obs => {
        var last = float.NegativeInfinity;
        return o.subscribe(a => {
          var now = timeScale.now();
          if (now - last >= d.seconds) { last = now; obs.push(a); }
        });
      });

    public static IRxVal<A> toRxVal<A>(this IObservable<A> o, A initial) {
      var rx = RxRef.a(initial);
      o.subscribe(a => rx.value = a);
      return rx;
    }

    public static Future<A> toFuture<A>(this IObservable<A> o) =>
      Future<A>.async(p => o.subscribeForOneEvent(a => p.tryComplete(a)));
  }
}

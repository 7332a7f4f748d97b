// Stand-in for com.beltelor.LORVARELLib.Concurrent: Future<A> / Promise<A>.
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;

namespace com.beltelor.LORVARELLib.Concurrent {
  public class Future<A> {
    Option<A> _value;
    List<Act<A>> listeners = new List<Act<A>>();

    Future() { }

    public static Future<A> successful(A a) => new Future<A> { _value = F.some(a), listeners = null };
    public static Future<A> unfulfilled => new Future<A>();

    public static Future<A> async(out Promise<A> promise) {
      var f = new Future<A>();
      promise = new Promise<A>(f);
      return f;
    }
    public static Future<A> async(Act<Promise<A>> body) {
      Promise<A> p;
      var f = async(out p);
      body(p);
      return f;
    }
    public static Future<A> async(Act<Promise<A>, Future<A>> body) {
      Promise<A> p;
      var f = async(out p);
      body(p, f);
      return f;
    }

    public Option<A> value => _value;
    public bool isCompleted => _value.isSome;

    internal bool tryComplete(A a) {
      if (_value.isSome) return false;
      _value = F.some(a);
      var ls = listeners;
      listeners = null;
      foreach (var l in ls) l(a);
      return true;
    }

    public void onComplete(Act<A> f) {
      if (_value.isSome) f(_value.__unsafeGetValue);
      else listeners.Add(f);
    }

    public ISubscription onCompleteCancellable(Act<A> f) {
      if (_value.isSome) { f(_value.__unsafeGetValue); return Subscription.empty; }
      var sub = new Subscription(() => listeners?.Remove(f));
      listeners.Add(f);
      return sub;
    }

    public Future<B> map<B>(Fn<A, B> f) => Future<B>.async(p => onComplete(a => p.complete(f(a))));
    public Future<B> flatMap<B>(Fn<A, Future<B>> f) => Future<B>.async(p => onComplete(a => f(a).onComplete(b => p.complete(b))));
    public Future<C> zip<B, C>(Future<B> fb, Fn<A, B, C> f) =>
      Future<C>.async(p => onComplete(a => fb.onComplete(b => p.complete(f(a, b)))));

    public Future<Either<FutureTimeout, A>> timeout(Duration d, ITimeContext tc = null) =>
      Future<Either<FutureTimeout, A>>.async(p => {
        var timer = tc.orDefault().after(d, () => p.tryComplete(new Either<FutureTimeout, A>(new FutureTimeout(d))));
        onComplete(a => { timer.unsubscribe(); p.tryComplete(new Either<FutureTimeout, A>(a)); });
      });

    public override string ToString() => $"Future({_value})";
  }

  public class Promise<A> {
    readonly Future<A> future;
    internal Promise(Future<A> future) { this.future = future; }
    public void complete(A a) {
      if (!future.tryComplete(a)) throw new InvalidOperationException($"Promise already completed with {future.value}, tried {a}");
    }
    public bool tryComplete(A a) => future.tryComplete(a);
  }

  public struct FutureTimeout {
    public readonly Duration duration;
    public FutureTimeout(Duration duration) { this.duration = duration; }
    public override string ToString() => $"FutureTimeout({duration})";
  }

  public static class Future {
    public static Future<A> successful<A>(A a) => Future<A>.successful(a);
    public static Future<A> unfulfilled<A>() => Future<A>.unfulfilled;
    public static Future<A> a<A>(Act<Promise<A>> body) => Future<A>.async(body);
    public static Future<A> delay<A>(Duration d, A a) => delay(d, () => a);
    public static Future<A> delay<A>(Duration d, Fn<A> f) =>
      Future<A>.async(p => ASync.WithDelay(d, () => p.complete(f())));
    public static Future<Unit> fromCoroutine(Coroutine c) =>
      Future<Unit>.async(p => ASync.EveryFrame(() => { if (!c.finished) return true; p.complete(F.unit); return false; }));
    public static Future<A> firstOf<A>(IEnumerable<Future<A>> futures) =>
      Future<A>.async(p => { foreach (var f in futures.ToList()) f.onComplete(a => p.tryComplete(a)); });
  }

  public static class FutureExts {
    public static IRxVal<Option<A>> toRxVal<A>(this Future<A> f) {
      var rx = RxRef.a(f.value);
      f.onComplete(a => rx.value = F.some(a));
      return rx;
    }

    public static IRxVal<A> toRxVal<A>(this Future<IRxVal<A>> f, A whileNotCompleted) =>
      f.toRxVal().flatMap(opt => opt.fold(() => RxVal.cached(whileNotCompleted), rx => rx));
  }

  public static class FutureEitherExts {
    public static Future<A> dropError<L, A>(this Future<Either<L, A>> f) =>
      Future<A>.async(p => f.onComplete(e => { foreach (var a in e.rightValue) p.complete(a); }));
  }

  public static class WaitForFuture {
    public static System.Collections.IEnumerator coroutineWait<A>(Future<A> f) {
      while (!f.isCompleted) yield return null;
    }
  }
}

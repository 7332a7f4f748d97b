// Stand-in for com.beltelor.LORVARELLib.Reactive / .binding: subscriptions tied to a GameObject's life and observable-to-coroutine binding.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Extensions {
  using Reactive;
  public class OnDestroyUnsubscriber : MonoBehaviour {
    internal readonly List<ISubscription> subscriptions = new List<ISubscription>();
    void OnDestroy() {
      foreach (var s in subscriptions.ToArray()) s.unsubscribe();
      subscriptions.Clear();
    }
  }

  public static class SubscribeWhileAliveOps {
    public static ISubscription subscribeWhileAlive<A>(this IObservable<A> o, GameObject go, Act<A> f) {
      if (!go) return Subscription.empty;
      var sub = o.subscribe((a, s) => {
        if (go) f(a);
        else s.unsubscribe();
      });
      if (sub.isSubscribed) {
        var hook = go.GetComponent<OnDestroyUnsubscriber>();
        if (!hook) hook = go.AddComponent<OnDestroyUnsubscriber>();
        hook.subscriptions.Add(sub);
      }
      return sub;
    }
  }
}

namespace com.beltelor.LORVARELLib.Reactive {
  public static class Observable {
    static readonly Subject<Functional.Unit> _everyFrame = new Subject<Functional.Unit>();
    static Concurrent.Coroutine pump;
    public static IObservable<Functional.Unit> everyFrame { get {
      if (pump == null || pump.finished) pump = Concurrent.ASync.EveryFrame(() => { _everyFrame.push(Functional.F.unit); return true; });
      return _everyFrame;
    } }
  }
}

namespace com.beltelor.LORVARELLib.binding {
  using Reactive;
  using Coroutine = Concurrent.Coroutine;

  public static class Unity {
    public static ISubscription bind<A>(this IObservable<A> o, Fn<A, Coroutine> f) {
      Coroutine last = null;
      return o.subscribe(a => {
        last?.stop();
        last = f(a);
      });
    }
  }
}

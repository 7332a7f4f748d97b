// Stand-in for com.beltelor.LORVARELLib.Collection: a pool of game objects, active while borrowed.
using System;
using System.Collections.Generic;
using Smooth.Dispose;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Collection {
  public static class GameObjectPool {
    public sealed class Init<A> {
      public readonly string name;
      public readonly Func<A> create;
      public readonly Action<A> wakeUp, sleep;
      public readonly bool dontDestroyOnLoad;
      public readonly Transform parent;

      public Init(
        string name, Func<A> create, Action<A> wakeUp = null, Action<A> sleep = null,
        bool dontDestroyOnLoad = false, Transform parent = null
      ) {
        this.name = name; this.create = create; this.wakeUp = wakeUp; this.sleep = sleep;
        this.dontDestroyOnLoad = dontDestroyOnLoad; this.parent = parent;
      }
    }

    public static GameObjectPool<A> a<A>(Init<A> init) where A : UnityEngine.Object => new GameObjectPool<A>(init);
  }

  public sealed class GameObjectPool<A> where A : UnityEngine.Object {
    readonly GameObjectPool.Init<A> init;
    readonly Stack<A> values = new Stack<A>();

    public GameObjectPool(GameObjectPool.Init<A> init) { this.init = init; }

    static GameObject gameObjectOf(A a) => a as GameObject ?? (a as Component)?.gameObject;

    public A Borrow() {
      var a = default(A);
      while (values.Count > 0 && !a) a = values.Pop();
      if (a) gameObjectOf(a).SetActive(true);
      else {
        a = init.create();
        if (init.parent) gameObjectOf(a).transform.SetParent(init.parent, false);
        if (init.dontDestroyOnLoad) UnityEngine.Object.DontDestroyOnLoad(gameObjectOf(a));
      }
      init.wakeUp?.Invoke(a);
      return a;
    }

    public void Release(A a) {
      if (!a) return;
      init.sleep?.Invoke(a);
      gameObjectOf(a).SetActive(false);
      values.Push(a);
    }

    public A borrow() => Borrow();
    public void release(A a) => Release(a);

    public Disposable<A> BorrowDisposable() => Disposable<A>.Borrow(Borrow(), d => Release(d.value));
  }
}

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
      public Init(string name, Func<A> create) { this.name = name; this.create = create; }
    }

    public static GameObjectPool<A> a<A>(Init<A> init) where A : UnityEngine.Object => new GameObjectPool<A>(init);
  }

  public sealed class GameObjectPool<A> where A : UnityEngine.Object {
    readonly GameObjectPool.Init<A> init;
    readonly Stack<A> values = new Stack<A>();

    public GameObjectPool(GameObjectPool.Init<A> init) { this.init = init; }

    static GameObject gameObjectOf(A a) => a as GameObject ?? (a as Component)?.gameObject;

    public A Borrow() {
      while (values.Count > 0) {
        var a = values.Pop();
        if (a) { gameObjectOf(a).SetActive(true); return a; }
      }
      return init.create();
    }

    public void Release(A a) {
      if (!a) return;
      gameObjectOf(a).SetActive(false);
      values.Push(a);
    }

    public Disposable<A> BorrowDisposable() => Disposable<A>.Borrow(Borrow(), d => Release(d.value));
  }
}

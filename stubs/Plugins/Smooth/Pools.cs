// Stand-in for the Smooth.Foundations plug-in: object pools and pooled disposables.
using System;
using System.Collections.Generic;

namespace Smooth.Pools {
  /// <summary>
  /// Borrow pops a released value or calls create; Release resets a value, then stacks it.
  /// </summary>
  public class Pool<T> {
    readonly Stack<T> values = new Stack<T>();
    readonly Func<T> create;
    readonly Action<T> reset;

    public Pool(Func<T> create, Action<T> reset) {
      this.create = create;
      this.reset = reset;
    }

    public T Borrow() => values.Count > 0 ? values.Pop() : create();

    public void Release(T value) {
      reset(value);
      values.Push(value);
    }
  }

  public static class ListPool<T> {
    public static readonly Pool<List<T>> Instance = new Pool<List<T>>(() => new List<T>(), list => list.Clear());
  }
}

namespace Smooth.Dispose {
  public class Disposable<T> : IDisposable {
    public T value;
    Action<Disposable<T>> dispose;

    public static Disposable<T> Borrow(T value, Action<Disposable<T>> dispose) =>
      new Disposable<T> { value = value, dispose = dispose };

    public void Dispose() {
      var d = dispose;
      dispose = null;
      d?.Invoke(this);
    }
  }
}

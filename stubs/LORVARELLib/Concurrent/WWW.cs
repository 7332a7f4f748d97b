// Stand-in for com.beltelor.LORVARELLib.Concurrent: cancellable web fetches (UnityEngine.WWW) and a queue running N jobs at a time.
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Functional;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  public class Cancellable<A> {
    public readonly A value;
    readonly Fn<bool> _cancel;
    public Cancellable(A value, Fn<bool> cancel) { this.value = value; _cancel = cancel; }
    public bool cancel() => _cancel();
  }

  public sealed class Cancelled {
    public static readonly Cancelled instance = new Cancelled();
    Cancelled() { }
    public override string ToString() => nameof(Cancelled);
  }

  public class WWWError {
    public readonly WWW www;
    public readonly string error;
    public WWWError(WWW www, string error) { this.www = www; this.error = error; }
    public override string ToString() => $"WWWError({error})";
  }

  public static class CancellableExts {
    public static Future<A> asNonCancellable<A>(this Cancellable<Future<Either<Cancelled, A>>> c) =>
      Future<A>.async(p => c.value.onComplete(e => { foreach (var a in e.rightValue) p.complete(a); }));
  }

  public static partial class ASync {
    public static Cancellable<Future<Either<Cancelled, Either<WWWError, WWW>>>> wwwFuture(WWW www) {
      Promise<Either<Cancelled, Either<WWWError, WWW>>> promise;
      var future = Future<Either<Cancelled, Either<WWWError, WWW>>>.async(out promise);
      EveryFrame(() => {
        if (future.isCompleted) return false;
        if (!www.isDone) return true;
        promise.complete(new Either<Cancelled, Either<WWWError, WWW>>(
          string.IsNullOrEmpty(www.error) ? new Either<WWWError, WWW>(www) : new Either<WWWError, WWW>(new WWWError(www, www.error))
        ));
        return false;
      });
      return new Cancellable<Future<Either<Cancelled, Either<WWWError, WWW>>>>(future, () => {
        if (!promise.tryComplete(new Either<Cancelled, Either<WWWError, WWW>>(Cancelled.instance))) return false;
        www.Dispose();
        return true;
      });
    }

    public static Cancellable<Future<Either<Cancelled, Either<WWWError, Texture2D>>>> asTexture(
      this Cancellable<Future<Either<Cancelled, Either<WWWError, WWW>>>> c
    ) => new Cancellable<Future<Either<Cancelled, Either<WWWError, Texture2D>>>>(
      c.value.map(e => e.mapRight(e2 => e2.flatMapRight(www => {
        var texture = www.texture;
        return texture ? new Either<WWWError, Texture2D>(texture) : new Either<WWWError, Texture2D>(new WWWError(www, "not a texture"));
      }))),
      c.cancel
    );
  }

  public class ASyncNAtATimeQueue<P, R> {
    readonly Fn<P, Future<R>> execute;
    readonly int maxAtOnce;
    readonly Queue<Tpl<P, Promise<R>>> waiting = new Queue<Tpl<P, Promise<R>>>();
    int running;

    public ASyncNAtATimeQueue(Fn<P, Future<R>> execute, int maxAtOnce) { this.execute = execute; this.maxAtOnce = maxAtOnce; }

    public Future<R> enqueue(P p) {
      Promise<R> promise;
      var f = Future<R>.async(out promise);
      waiting.Enqueue(F.t(p, promise));
      runNext();
      return f;
    }

    void runNext() {
      while (running < maxAtOnce && waiting.Count > 0) {
        var t = waiting.Dequeue();
        running++;
        execute(t._1).onComplete(r => {
          running--;
          t._2.complete(r);
          runNext();
        });
      }
    }
  }

  public static class ASyncNAtATimeQueue {
    public static ASyncNAtATimeQueue<P, R> a<P, R>(Fn<P, Future<R>> execute, int maxAtOnce) => new ASyncNAtATimeQueue<P, R>(execute, maxAtOnce);
  }
}

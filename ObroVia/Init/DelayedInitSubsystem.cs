/*
 * Starts a subsystem lazily. Each tryInit call asks the source for its input and, if it is
 * present, runs init on it. The first Some result completes the future, and every later call
 * returns it without running anything again. Until then each call retries and reports its outcome
 * to analytics.
 */
using System;
using com.beltelor.LORVARELLib.Concurrent;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.ObroVia.Analytics;

namespace com.beltelor.ObroVia.Init {
  /// <summary>A part of the framework that starts once, as soon as what it is made from is there.</summary>
  public interface IDelayedInitSubsystem<A> {
    Future<A> future { get; }
    Option<A> tryInit();
  }

  public static class DelayedInitSubsystem {
    public static IDelayedInitSubsystem<Out> a<In, Out>(
      Fn<Option<In>> source, Fn<In, Option<Out>> init, string name, ILog log, LORVARELAnalytics analytics
    ) => new DelayedInitSubsystem<In, Out>(source, init, name, log, analytics);
  }

  class DelayedInitSubsystem<In, Out> : IDelayedInitSubsystem<Out> {
    readonly Fn<Option<In>> source;
    readonly Fn<In, Option<Out>> init;
    readonly string name;
    readonly ILog log;
    readonly LORVARELAnalytics analytics;
    readonly Promise<Out> promise;

    public Future<Out> future { get; }

    public DelayedInitSubsystem(
      Fn<Option<In>> source, Fn<In, Option<Out>> init, string name, ILog log, LORVARELAnalytics analytics
    ) {
      this.source = source;
      this.init = init;
      this.name = name;
      this.log = log;
      this.analytics = analytics;
      // The promise set here is the only thing that completes this future.
      future = Future<Out>.async(out promise);
    }

    public Option<Out> tryInit() {
      // Once complete, the source and init are not called and no analytics event is sent.
      if (future.isCompleted) return future.value;

      var result = Option<Out>.None;
      AE_Subsystem.Kind kind;
      var sourceOpt = source();
      if (sourceOpt.isNone) kind = AE_Subsystem.Kind.NoSource;
      else {
        // An exception from init is logged and counted as Error rather than rethrown, so a later
        // call can try again.
        try {
          result = init(sourceOpt.get);
          kind = result.isSome ? AE_Subsystem.Kind.Success : AE_Subsystem.Kind.MapperNone;
        }
        catch (Exception e) {
          if (log.isError()) log.error($"Subsystem {name} failed to init", e);
          kind = AE_Subsystem.Kind.Error;
        }
      }
      if (log.isDebug()) log.debug($"Subsystem {name} init: {kind}");
      analytics.report(new AE_Subsystem(name, kind));
      // Completes only on Some, so no source, a None from init, or an error leaves the future
      // pending.
      foreach (var a in result) promise.complete(a);
      return result;
    }
  }
}

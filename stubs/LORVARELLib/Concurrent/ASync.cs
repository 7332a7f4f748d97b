// Stand-in for com.beltelor.LORVARELLib.Concurrent: coroutine helpers run on the engine's frame loop, time scales and contexts.
using System;
using System.Collections;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Reactive;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Concurrent {
  public enum TimeScale : byte {
    Unity = 0, UNITY = 0, GameTime = 0, Regular = 0,
    Realtime = 1, RealTime = 1, unscaled = 1
  }

  public static class TimeScaleExts {
    public static float now(this TimeScale ts) => ts == TimeScale.Realtime ? Time.realtimeSinceStartup : Time.time;
  }

  public interface ITimeContext {
    Duration passedSinceStartup { get; }
  }

  public class TimeContext : ITimeContext {
    public static readonly TimeContext playMode = new TimeContext(TimeScale.Unity, null);
    public static readonly TimeContext realTime = new TimeContext(TimeScale.Realtime, null);

    readonly TimeScale timeScale;
    readonly MonoBehaviour behaviour;

    TimeContext(TimeScale timeScale, MonoBehaviour behaviour) { this.timeScale = timeScale; this.behaviour = behaviour; }

    public Duration passedSinceStartup => Duration.fromSeconds(timeScale.now());
    public TimeContext withBehaviour(MonoBehaviour mb) => new TimeContext(timeScale, mb);

    internal ISubscription after(Duration d, Action a) {
      var c = ASync.WithDelay(d.seconds, a, behaviour, timeScale);
      return new Subscription(() => c.stop());
    }
  }

  public static class TimeContextExts {
    public static ITimeContext orDefault(this ITimeContext tc) => tc ?? TimeContext.playMode;
    internal static ISubscription after(this ITimeContext tc, Duration d, Action a) =>
      (tc as TimeContext ?? TimeContext.playMode).after(d, a);
  }

  public class WaitForSecondsRealtimeReusable : WaitForSecondsRealtime {
    public WaitForSecondsRealtimeReusable(float time) : base(time) { }
  }

  public class CoroutineInterval : IEnumerable<Percentage> {
    readonly Duration duration;
    readonly TimeScale timeScale;
    public CoroutineInterval(Duration duration, TimeScale timeScale = TimeScale.Unity) {
      this.duration = duration;
      this.timeScale = timeScale;
    }
    public IEnumerator<Percentage> GetEnumerator() {
      var start = timeScale.now();
      var total = duration.seconds;
      while (true) {
        var passed = timeScale.now() - start;
        if (total <= 0 || passed >= total) { yield return new Percentage(1); yield break; }
        yield return new Percentage(passed / total);
      }
    }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public abstract class Coroutine {
    public abstract bool finished { get; }
    public abstract void stop();
  }

  public class UnityCoroutine : Coroutine {
    readonly MonoBehaviour behaviour;
    readonly UnityEngine.Coroutine coroutine;
    bool done;
    public UnityCoroutine(MonoBehaviour behaviour, IEnumerator enumerator) {
      this.behaviour = behaviour;
      coroutine = behaviour.StartCoroutine(run(enumerator));
      if (coroutine == null) done = true;
    }
    IEnumerator run(IEnumerator enumerator) {
      yield return enumerator;
      done = true;
    }
    public override bool finished => done || !behaviour;
    public override void stop() {
      if (finished) return;
      done = true;
      behaviour.StopCoroutine(coroutine);
    }
  }

  public class ASyncHelperBehaviour : MonoBehaviour {
    internal bool isMain;
    void OnApplicationPause(bool paused) { if (isMain) ASync.pause.push(paused); }
    void OnApplicationQuit() { if (isMain) ASync.quit.push(F.unit); }
  }

  public static partial class ASync {
    static ASyncHelperBehaviour _behaviour;
    static readonly List<Action> mainThreadQueue = new List<Action>();

    static ASyncHelperBehaviour behaviour { get {
      if (!_behaviour) {
        var go = new GameObject("LORVARELLib ASync helper");
        UnityEngine.Object.DontDestroyOnLoad(go);
        _behaviour = go.AddComponent<ASyncHelperBehaviour>();
        _behaviour.isMain = true;
      }
      return _behaviour;
    } }

    internal static readonly Subject<bool> pause = new Subject<bool>();
    internal static readonly Subject<Unit> quit = new Subject<Unit>();
    public static Reactive.IObservable<bool> onAppPause { get { behaviour.forSideEffects(); return pause; } }
    public static Reactive.IObservable<Unit> onAppQuit { get { behaviour.forSideEffects(); return quit; } }

    public static Coroutine StartCoroutine(IEnumerator coroutine) => start(behaviour, coroutine);

    static Coroutine start(MonoBehaviour mb, IEnumerator routine) => new UnityCoroutine(mb ? mb : behaviour, routine);

    internal static MonoBehaviour runnerOn(GameObject go) =>
      go.GetComponent<ASyncHelperBehaviour>() ?? go.AddComponent<ASyncHelperBehaviour>();

    public static Coroutine WithDelay(float seconds, Action action, MonoBehaviour behaviour = null, TimeScale timeScale = TimeScale.Unity) =>
      start(behaviour, withDelay(seconds, action, timeScale));
    public static Coroutine WithDelay(Duration duration, Action action, MonoBehaviour behaviour = null, TimeScale timeScale = TimeScale.Unity) =>
      WithDelay(duration.seconds, action, behaviour, timeScale);

    static IEnumerator withDelay(float seconds, Action action, TimeScale timeScale) {
      if (timeScale == TimeScale.Realtime) yield return new WaitForSecondsRealtime(seconds);
      else yield return new WaitForSeconds(seconds);
      action();
    }

    public static Coroutine WithDelayFixedUpdate(GameObject go, float seconds, Action action) =>
      start(runnerOn(go), withDelayFixedUpdate(seconds, action));

    static IEnumerator withDelayFixedUpdate(float seconds, Action action) {
      var until = Time.fixedTime + seconds;
      do yield return new WaitForFixedUpdate(); while (Time.fixedTime < until);
      action();
    }

    public static Coroutine NextFrame(Action action) => NextFrame(behaviour, action);
    public static Coroutine NextFrame(this MonoBehaviour mb, Action action) => start(mb, nextFrame(action));
    static IEnumerator nextFrame(Action action) {
      yield return null;
      action();
    }

    public static Coroutine EveryFrame(Fn<bool> f) => start(behaviour, everyFrame(f));
    public static ISubscription EveryFrame(this GameObject go, Fn<bool> f) {
      var mb = runnerOn(go);
      var c = start(mb, everyFrame(f));
      return new Subscription(() => c.stop());
    }
    static IEnumerator everyFrame(Fn<bool> f) {
      while (f()) yield return null;
    }

    public static Coroutine EveryXSeconds(float seconds, Fn<bool> f) => EveryXSeconds(seconds, behaviour, f);
    public static Coroutine EveryXSeconds(float seconds, GameObject go, Fn<bool> f) => EveryXSeconds(seconds, runnerOn(go), f);
    public static Coroutine EveryXSeconds(float seconds, MonoBehaviour mb, Fn<bool> f) => start(mb, everyXSeconds(seconds, f));
    static IEnumerator everyXSeconds(float seconds, Fn<bool> f) {
      do yield return new WaitForSeconds(seconds); while (f());
    }

    public static void OnMainThread(Action action) {
      lock (mainThreadQueue) mainThreadQueue.Add(action);
      StartCoroutine(runMainThreadQueue());
    }
    static IEnumerator runMainThreadQueue() {
      yield return null;
      Action[] actions;
      lock (mainThreadQueue) { actions = mainThreadQueue.ToArray(); mainThreadQueue.Clear(); }
      foreach (var a in actions) a();
    }
  }
}

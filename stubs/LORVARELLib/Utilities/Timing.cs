// Stand-in for com.beltelor.LORVARELLib.Utilities: timing of init stages in nested scopes, reported as each scope closes.
using System;
using System.Collections.Generic;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Utilities {
  public interface ITiming {
    void openScope(string name);
    void closeScope();
    void scopeIteration();
  }

  public struct TimingData {
    public readonly string scope;
    public readonly Duration duration;
    public readonly int iterations;

    public TimingData(string scope, Duration duration, int iterations) {
      this.scope = scope;
      this.duration = duration;
      this.iterations = iterations;
    }

    public string durationStr => iterations == 0 ? $"{duration.millis}ms" : $"{duration.millis}ms, {iterations} iterations";
  }

  public class Timing : ITiming {
    class Scope {
      public string name;
      public float start;
      public int iterations;
    }

    readonly Act<TimingData> report;
    readonly Stack<Scope> scopes = new Stack<Scope>();

    public Timing(Act<TimingData> report) { this.report = report; }

    public void openScope(string name) => scopes.Push(new Scope { name = name, start = Time.realtimeSinceStartup });

    public void closeScope() {
      var s = scopes.Pop();
      report(new TimingData(s.name, Duration.fromSeconds(Time.realtimeSinceStartup - s.start), s.iterations));
    }

    public void scopeIteration() => scopes.Peek().iterations++;
  }

  public class TimingNoOp : ITiming {
    public static readonly ITiming instance = new TimingNoOp();
    TimingNoOp() { }
    public void openScope(string name) { }
    public void closeScope() { }
    public void scopeIteration() { }
  }

  public static class TimingExts {
    /// <summary>Times only while the log shows the level.</summary>
    public static ITiming ifLogLevel(this ITiming timing, Log.Level level, ILog log) =>
      log.level >= level ? timing : TimingNoOp.instance;
  }
}

// Stand-in for com.beltelor.LORVARELLib.Logger: Log (static default logger) and ILog, writing to UnityEngine.Debug.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace com.beltelor.LORVARELLib.Logger {
  public interface ILog {
    Log.Level level { get; set; }
    bool isVerbose();
    bool isDebug();
    bool isInfo();
    bool isWarn();
    bool isError();
    void verbose(object msg, Object context = null);
    void debug(object msg, Object context = null);
    void info(object msg, Object context = null);
    void warn(object msg, Object context = null);
    void error(object msg, Object context = null);
    void error(string msg, Exception e, Object context = null);
    ILog withScope(string scope);
  }

  class UnityLog : ILog {
    readonly string scope;
    readonly UnityLog parent;
    Log.Level _level;

    public UnityLog(Log.Level level) { _level = level; }
    UnityLog(UnityLog parent, string scope) { this.parent = parent; this.scope = scope; }

    public Log.Level level {
      get { return parent?.level ?? _level; }
      set { if (parent != null) parent.level = value; else _level = value; }
    }

    bool willLog(Log.Level l) => l <= level;
    public bool isVerbose() => willLog(Log.Level.VERBOSE);
    public bool isDebug() => willLog(Log.Level.DEBUG);
    public bool isInfo() => willLog(Log.Level.INFO);
    public bool isWarn() => willLog(Log.Level.WARN);
    public bool isError() => willLog(Log.Level.ERROR);
    public void verbose(object msg, Object context = null) => log(Log.Level.VERBOSE, msg, context);
    public void debug(object msg, Object context = null) => log(Log.Level.DEBUG, msg, context);
    public void info(object msg, Object context = null) => log(Log.Level.INFO, msg, context);
    public void warn(object msg, Object context = null) => log(Log.Level.WARN, msg, context);
    public void error(object msg, Object context = null) => log(Log.Level.ERROR, msg, context);
    public void error(string msg, Exception e, Object context = null) => log(Log.Level.ERROR, $"{msg}: {e}", context);
    public ILog withScope(string s) => new UnityLog(this, s);

    void log(Log.Level l, object message, Object context) {
      var msg = $"[{l}]{(scope == null ? "" : $"[{scope}]")} {message}{(context ? $" ({context})" : "")}";
      if (l <= Log.Level.ERROR) UnityEngine.Debug.LogError(msg);
      else if (l == Log.Level.WARN) UnityEngine.Debug.LogWarning(msg);
      else UnityEngine.Debug.Log(msg);
    }
  }

  public static class ReadLogLevel {
    public const string PREF_KEY = "log-level";
    public static void readLogLevel(ILog log) {
      if (PlayerPrefs.HasKey(PREF_KEY)) log.level = (Log.Level) PlayerPrefs.GetInt(PREF_KEY);
    }
  }

  public static class Log {
    public enum Level : byte { NONE, ERROR, WARN, INFO, DEBUG, VERBOSE }

    public static readonly ILog defaultLogger = new UnityLog(Level.INFO);

    public static bool isDebug => defaultLogger.isDebug();
    public static bool isInfo => defaultLogger.isInfo();
    public static bool isWarn => defaultLogger.isWarn();
    public static bool isError => defaultLogger.isError();

    public static void rdebug(object msg, Object context = null) => defaultLogger.debug(msg, context);
    public static void info(object msg, Object context = null) => defaultLogger.info(msg, context);
    public static void warn(object msg, Object context = null) => defaultLogger.warn(msg, context);
    public static void error(object msg, Object context = null) => defaultLogger.error(msg, context);
    public static void error(string msg, Exception e, Object context = null) => defaultLogger.error(msg, e, context);
  }
}

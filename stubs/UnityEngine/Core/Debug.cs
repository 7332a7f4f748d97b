// Stand-in for UnityEngine.Debug: the log goes to standard error; drawing calls draw nothing.
using System;

namespace UnityEngine {
  /// <summary>
  /// Each log call writes one line to standard error, prefixed with its level in square brackets.
  /// </summary>
  public static class Debug {
    public static void Log(object message) => write("Log", message);
    public static void LogWarning(object message) => write("Warning", message);
    public static void LogError(object message) => write("Error", message);
    public static void LogException(Exception exception) => write("Exception", exception);
    public static void DrawLine(Vector3 start, Vector3 end) { }
    public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    public static void DrawRay(Vector3 start, Vector3 dir) { }
    public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

    static void write(string level, object message) => Console.Error.WriteLine($"[{level}] {message}");
  }
}
